// ESX_Connection keeps its connection in static fields, so the tests run one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace vSphereNodeManager.Tests
{
    using System.Linq;
    using System.Windows.Forms;
    using Vim25Api;

    /// <summary>
    /// Connections to the stand-in host of stubs/Vim25Api/host.xml, read anew at each connection.
    /// </summary>
    internal static class Host
    {
        public static ESX_Connection Connect()
        {
            var connection = new ESX_Connection();
            connection.openConnection("localhost", "root", "vmware");
            connection.initDatacenterMOR();
            return connection;
        }

        public static VM Vm(ESX_Connection connection, string name)
        {
            return connection.getVM().Single(vm => vm.Name == name);
        }

        /// <summary>
        /// The main window, shown, after a click on one of its buttons with these host, user and password.
        /// </summary>
        public static Form_Main Window(string host = "localhost", string user = "root", string password = "vmware")
        {
            var form = new Form_Main();
            form.Show();
            form.txtHost.Text = host;
            form.txtUser.Text = user;
            form.txtPassword.Text = password;
            Click(form, "Connect");
            return form;
        }

        public static void Click(Control parent, string text)
        {
            parent.Controls.OfType<Button>().Single(b => b.Text == text).PerformClick();
        }

        public static Collector Collector(ManagedObjectReference mor)
        {
            ServiceContent sic;
            var service = Login(out sic);
            return new Collector(ref service, ref sic, mor ?? sic.rootFolder);
        }

        public static VimService Login(out ServiceContent sic)
        {
            var service = new VimService {Url = "https://localhost/sdk/vimService"};
            sic = service.RetrieveServiceContent(new ManagedObjectReference {type = "ServiceInstance", Value = "ServiceInstance"});
            service.Login(sic.sessionManager, "root", "vmware", null);
            return service;
        }
    }
}
