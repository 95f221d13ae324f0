namespace vSphereNodeManager
{
    using System;
    using System.Drawing;
    using System.Windows.Forms;
    using static Utility;

    /// <summary>
    /// Main window: the connection bar, the tree of VMs under the host, and a tab control whose first
    /// page shows the host summary and whose other pages show one VM each. Errors go to the status line.
    /// </summary>
    public class Form_Main : Form
    {
        #region private variables

        internal TextBox txtHost, txtUser, txtPassword;
        internal VirtualMachineTreeview treeVM;
        internal TabControl tabMain;
        internal Label lblHost, lblStatus;

        private ESX_Connection connection = new ESX_Connection();
        private VM[] vms = new VM[0];
        private RedrawDel redraw;
        private tabDel addTab;

        #endregion private variables

        public Form_Main()
        {
            Text = "vSphere Node Manager";
            ClientSize = new Size(1110, 560);

            createLabel("Host:", 10, 13);
            txtHost = createTextBox(50, 10, 130);
            createLabel("User:", 190, 13);
            txtUser = createTextBox(230, 10, 100);
            createLabel("Password:", 340, 13);
            txtPassword = createTextBox(405, 10, 100);
            txtPassword.PasswordChar = '*';
            createButton("Connect", 515, 9, connect);
            createButton("Disconnect", 610, 9, disconnect);

            // Image indexes as VirtualMachineTreeview expects them: powered on, powered off, suspended, host.
            var images = new ImageList();
            images.Images.Add(Properties.Resources.vm_poweron);
            images.Images.Add(Properties.Resources.vm_poweroff);
            images.Images.Add(Properties.Resources.vm_suspend);
            images.Images.Add(Properties.Resources.vmware);
            treeVM = new VirtualMachineTreeview {ImageList = images, Location = new Point(10, 70), Size = new Size(230, 450)};
            treeVM.AfterSelect += openVM;
            Controls.Add(treeVM);

            tabMain = new TabControl {Location = new Point(250, 70), Size = new Size(850, 450)};
            var tabHost = new TabPage("Host");
            lblHost = new Label {AutoSize = true, Location = new Point(10, 10)};
            lblHost.Font = new Font("Calibri", 11.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte) (0)));
            tabHost.Controls.Add(lblHost);
            tabMain.TabPages.Add(tabHost);
            Controls.Add(tabMain);

            lblStatus = createLabel("Not connected", 10, 530);

            connection.AfterConnect += afterConnect;
            redraw = redrawTree;
            addTab = showTab;
        }

        #region Connection

        private void connect(object sender, EventArgs e)
        {
            try
            {
                connection.openConnection(txtHost.Text, txtUser.Text, txtPassword.Text);
            }
            catch (Exception ex)
            {
                clear("Can't connect: " + ex.Message);
            }
        }

        /// <summary>
        /// Reads the host summary and the VMs once the login has succeeded.
        /// </summary>
        private void afterConnect(object sender, ESX_Connection.ConnectionEventArgs e)
        {
            clear("Connected to " + txtHost.Text);
            connection.initDatacenterMOR();
            var dc = connection.getDatacenter;
            lblHost.Text = "Name: " + dc.Name +
                           "\nHost name: " + dc.HostName +
                           "\nVendor: " + dc.Vendor +
                           "\nModel: " + dc.Model +
                           "\nCPU model: " + dc.CpuModel +
                           "\nCPUs: " + dc.Cpu + " x " + dc.Cores + " cores" +
                           "\nCPU speed: " + dc.CpuMHz + " MHz (total " + dc.TotalCpuMHz + " MHz)" +
                           "\nCPU usage: " + dc.CpuUsage + " MHz" +
                           "\nMemory: " + dc.Memory / (1024 * 1024) + " MB" +
                           "\nMemory usage: " + dc.MemoryUsage + " MB" +
                           "\nDatastores: " + string.Join(", ", dc.DatastoresList) +
                           "\nNetworks: " + string.Join(", ", dc.NetworksList);
            vms = connection.getVM();
            redraw(ref vms);
        }

        private void disconnect(object sender, EventArgs e)
        {
            connection.disconnect();
            clear("Disconnected");
        }

        /// <summary>
        /// Empties the tree, the summary and the VM tabs, and shows the message.
        /// </summary>
        private void clear(string message)
        {
            vms = new VM[0];
            treeVM.Nodes.Clear();
            while (tabMain.TabPages.Count > 1) tabMain.TabPages.RemoveAt(1);
            lblHost.Text = "";
            lblStatus.Text = message;
        }

        #endregion

        #region Tree and tabs

        private void redrawTree(ref VM[] machines)
        {
            treeVM.Redraw(ref machines, connection.getDatacenter.HostName);
        }

        /// <summary>
        /// Opens the tab of the VM chosen in the tree, or selects it when it is open already.
        /// </summary>
        private void openVM(object sender, TreeViewEventArgs e)
        {
            var vm = treeVM.getSelectedVirtualMachine(ref vms);
            if (vm == null) return;
            if (tabMain.TabPages.ContainsKey(vm.Id))
                tabMain.SelectTab(vm.Id);
            else
                addTab(new Design("tabPage").createTabPage(vm.Id, "tabVM", vm, this));
        }

        private void showTab(TabPage tp)
        {
            tabMain.TabPages.Add(tp);
            tabMain.SelectedTab = tp;
        }

        #endregion

        #region Controls

        private Label createLabel(string text, int x, int y)
        {
            var lbl = new Label {AutoSize = true, Text = text, Location = new Point(x, y)};
            Controls.Add(lbl);
            return lbl;
        }

        private TextBox createTextBox(int x, int y, int width)
        {
            var txt = new TextBox {Location = new Point(x, y), Width = width};
            Controls.Add(txt);
            return txt;
        }

        private Button createButton(string text, int x, int y, EventHandler click)
        {
            var btn = new Button {Text = text, Location = new Point(x, y), Size = new Size(90, 24)};
            btn.Click += click;
            Controls.Add(btn);
            return btn;
        }

        #endregion
    }
}
