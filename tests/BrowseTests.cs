/*
 * Checks the browsing side of the node manager: connecting and disconnecting the main window, the
 * host summary text, the VM tree with its icons, the per-VM tab, and then the rules of Collector,
 * ESX_Connection and VirtualMachineTreeview. Most tests start from Host.Window or Host.Connect.
 * Both log in as root and find the three VMs web01, db01 and test01, in that order, so the node
 * indices and counts below depend on that starting set. Texts flattens a control tree into a list
 * of texts so the tab checks can look for whole strings.
 */
namespace vSphereNodeManager.Tests
{
    using System;
    using System.Linq;
    using System.Windows.Forms;
    using Vim25Api;
    using Xunit;

    public class BrowseTests
    {
        #region Jobs

        [Fact]
        public void Connect_FillsTheWindow_AgainWhileConnected_AndDisconnectEmptiesIt()
        {
            // Host.Window has already clicked Connect once, so the second click checks that
            // connecting while already connected keeps the status and still shows exactly three VM
            // nodes.
            var form = Host.Window();
            Assert.Equal("Connected to localhost", form.lblStatus.Text);
            Host.Click(form, "Connect");
            Assert.Equal("Connected to localhost", form.lblStatus.Text);
            Assert.Equal(3, form.treeVM.Nodes[0].Nodes.Count);

            // Disconnect must clear the tree and the host summary label as well as the status.
            Host.Click(form, "Disconnect");
            Assert.Equal("Disconnected", form.lblStatus.Text);
            Assert.Empty(form.treeVM.Nodes);
            Assert.Equal("", form.lblHost.Text);
        }

        [Theory]
        [InlineData("localhost", "wrong", "Cannot complete login")]
        [InlineData("esx9", "vmware", "Unable to connect")]
        public void Connect_RefusedLoginOrUnknownHost_ShowsTheErrorAndStaysDisconnected(string host, string password, string error)
        {
            // The window is already connected with good credentials, so this checks that a failed
            // second Connect leaves everything disconnected and empties the earlier tree.
            var form = Host.Window();
            form.txtHost.Text = host;
            form.txtPassword.Text = password;
            Host.Click(form, "Connect");
            Assert.StartsWith("Can't connect: " + error, form.lblStatus.Text);
            Assert.Empty(form.treeVM.Nodes);
            // A new ESX_Connection reports false because the connection is kept in static fields,
            // so this checks the shared state and not only one object.
            Assert.False(new ESX_Connection().isConnected());
        }

        [Fact]
        public void Connect_AfterTheSessionExpired_LogsInAnew_AndARefusedLoginLeavesItDisconnected()
        {
            var connection = Host.Connect();
            // Logging the session out on the server makes it stale behind the connection's back. A
            // wrong password must then throw InvalidOperationException and leave isConnected
            // false, while the right one logs in anew.
            connection.getService().Logout(new ManagedObjectReference {type = "SessionManager", Value = "ha-sessionmgr"});
            Assert.Throws<InvalidOperationException>(() => connection.openConnection("localhost", "root", "wrong"));
            Assert.False(connection.isConnected());

            connection.openConnection("localhost", "root", "vmware");
            Assert.True(connection.isConnected());
            Assert.Equal(3, connection.getVM().Length);
        }

        [Fact]
        public void HostSummary_ShowsTheHostFigures()
        {
            var text = Host.Window().lblHost.Text;
            Assert.Contains("Name: ha-datacenter\nHost name: localhost\nVendor: Dell Inc.\nModel: PowerEdge R710", text);
            // The total is CPUs times cores times speed: 2 x 4 x 2266 = 18128 MHz.
            Assert.Contains("CPUs: 2 x 4 cores\nCPU speed: 2266 MHz (total 18128 MHz)\nCPU usage: 1830 MHz", text);
            Assert.Contains("Memory: 32768 MB\nMemory usage: 6144 MB", text);
            Assert.Contains("Datastores: datastore1, nfs-archive\nNetworks: VM Network, Backup Network", text);
        }

        [Fact]
        public void VmList_ShowsTheVmsUnderTheHostWithTheirPowerStateIcons()
        {
            // Single also asserts that the host is the only root node; its icon index 3 sets it
            // apart from the VM icons.
            var root = Host.Window().treeVM.Nodes.Cast<TreeNode>().Single();
            Assert.Equal("localhost", root.Text);
            Assert.Equal(3, root.ImageIndex);
            var vms = root.Nodes.Cast<TreeNode>();
            Assert.Equal(new[] {"web01", "db01", "test01"}, vms.Select(n => n.Text));
            // The indices follow power state: db01 is poweredOff at 1, and ManageTests shows
            // powering on gives 0 and suspending gives 2.
            Assert.Equal(new[] {0, 1, 2}, vms.Select(n => n.ImageIndex));
        }

        [Fact]
        public void VmTab_OpensOnceWithDetailsPerformanceAndDevices()
        {
            var form = Host.Window();
            var node = form.treeVM.Nodes[0].Nodes[1];
            // Selecting db01, then the host, then db01 again must reuse db01's tab, so there are
            // two pages: the host page and one VM page.
            form.treeVM.SelectedNode = node;
            form.treeVM.SelectedNode = form.treeVM.Nodes[0];
            form.treeVM.SelectedNode = node;
            Assert.Equal(2, form.tabMain.TabPages.Count);

            var tab = form.tabMain.SelectedTab;
            Assert.Equal("db01", tab.Text);
            var texts = Texts(tab);
            // Assert.Contains on a string array matches whole elements exactly, which is why both
            // "4 X 2266MHz" and "4 x 2266MHz" must appear. The disk 41,943,040 KB is 40 x 1024 x
            // 1024.
            foreach (var expected in new[] {"db01", "poweredOff", "Debian GNU/Linux 5 (64-bit)", "[datastore1] db01/db01.vmx",
                                            "vmx-07", "Database", "Performance", "4 X 2266MHz", "4096 MB", "4 x 2266MHz", "Devices", "Commands",
                                            "Delete", "Hard disk 1", "41,943,040 KB", "Network adapter 1", "Backup Network"})
                Assert.Contains(expected, texts);
        }

        [Fact]
        public void VmTab_OfAVmDeletedAfterItWasListed_OpensWithNoDevices()
        {
            // Builds Datacenter and Collector directly over a raw login, without touching
            // ESX_Connection's static state.
            ServiceContent sic;
            var service = Host.Login(out sic);
            var dc = new Datacenter(ref service, ref sic, new ManagedObjectReference {type = "Datacenter", Value = "ha-datacenter"});
            // Keeps the reference of the second listed VM, so the VM built after the delete points
            // at an object the host no longer has.
            var listed = new Collector(ref service, ref sic, dc.mor).getVmObj()[1].obj;
            Assert.True(dc.deleteVm(new VM(ref service, ref sic, listed, dc)));

            var gone = new VM(ref service, ref sic, listed, dc);
            // A VM built for a deleted object gets empty disk and network lists instead of
            // failing, and createTabPage still draws its Devices section.
            Assert.Empty(gone.HD);
            Assert.Empty(gone.VirtualNetwork);
            Assert.Contains("Devices", Texts(new Design("tabPage").createTabPage("gone", "tabVM", gone, null)));
        }

        /// <summary>
        /// Recurses depth first, adding each child's text and then its descendants' texts, so
        /// labels inside panels are found; the control passed in contributes no text of its own.
        /// </summary>
        internal static string[] Texts(Control control)
        {
            return control.Controls.Cast<Control>().SelectMany(c => new[] {c.Text}.Concat(Texts(c))).ToArray();
        }

        #endregion

        #region Rules

        [Fact]
        public void Collector_AlignsResultsWithTheNamesAsked_NullWhereNoneCame()
        {
            // getProperties returns one slot per requested path, in the order asked, with null
            // where the server returned nothing; getProperty gives "" for such a path.
            var col = Host.Collector(new ManagedObjectReference {type = "HostSystem", Value = "ha-host"});
            var values = col.getProperties(new[] {"summary.hardware.cpuMhz", "no.such.path", "summary.hardware.vendor"});
            Assert.Equal(new object[] {2266, null, "Dell Inc."}, values);
            Assert.Equal("", col.getProperty("no.such.path"));
            Assert.Equal("Dell Inc.", col.getProperty("summary.hardware.vendor"));
        }

        [Fact]
        public void Collector_GetMORProp_TakesAnArraysFirstElement_AndDefaultsToChildEntity()
        {
            // With null, Host.Collector starts at the root folder, and getMOR_Prop(null) reads
            // childEntity and takes its first element, the datacenter.
            var root = Host.Collector(null);
            Assert.Equal("ha-datacenter", root.getMOR_Prop(null).Value);
            var computeResource = Host.Collector(new ManagedObjectReference {type = "ComputeResource", Value = "ha-compute-res"});
            Assert.Equal("ha-host", computeResource.getMOR_Prop("host").Value);
            Assert.Equal("ha-root-pool", computeResource.getMOR_Prop("resourcePool").Value);
        }

        [Fact]
        public void Connection_GetMORProp_RefusesANullObject()
        {
            var connection = Host.Connect();
            // Assert.Throws<Exception> requires exactly System.Exception, not a subclass.
            Assert.Throws<Exception>(() => connection.getMOR_Prop(null, "vmFolder"));
            Assert.Equal("ha-folder-vm", connection.getMOR_Prop(connection.getDatacenter.mor, "vmFolder").Value);
        }

        [Fact]
        public void Tree_SelectionLooksUpTheVmById_AndNothingSelectedGivesNull()
        {
            // getSelectedVirtualMachine matches the selected node to a VM in the array passed in.
            // It returns null with nothing selected or when the array lacks that VM, and otherwise
            // the same instance.
            var connection = Host.Connect();
            var vms = connection.getVM();
            var tree = new VirtualMachineTreeview();
            tree.Redraw(ref vms, "localhost");
            Assert.Null(tree.getSelectedVirtualMachine(ref vms));
            tree.SelectedNode = tree.Nodes[0].Nodes[2];
            Assert.Same(vms[2], tree.getSelectedVirtualMachine(ref vms));
            var others = vms.Take(2).ToArray();
            Assert.Null(tree.getSelectedVirtualMachine(ref others));

            // Redrawing with an empty array removes the host root node too.
            var none = new VM[0];
            tree.Redraw(ref none, "localhost");
            Assert.Empty(tree.Nodes);
        }

        #endregion
    }
}
