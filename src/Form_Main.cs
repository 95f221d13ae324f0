namespace vSphereNodeManager
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Windows.Forms;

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
        /// <summary>
        /// Empty rather than null before a connection and after clear(), so the tree lookups and
        /// redraws always get an array.
        /// </summary>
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
            // These three buttons share power(), which picks the command by the button's Text, so
            // these captions must stay in step with the strings compared there.
            createButton("Power on", 10, 39, power);
            createButton("Power off", 105, 39, power);
            createButton("Suspend", 200, 39, power);
            createButton("New VM", 295, 39, newVM);
            createButton("Rename", 390, 39, rename);
            createButton("Reconfigure", 485, 39, reconfigure);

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
            // Added before any VM tab: clear() keeps page 0 and removes every page after it, so
            // the host summary must stay first.
            tabMain.TabPages.Add(tabHost);
            Controls.Add(tabMain);

            lblStatus = createLabel("Not connected", 10, 530);

            // connect() only opens the connection; the summary and the tree are filled only when
            // this event is raised.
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
                // Also wipes the tree, tabs and summary left from an earlier connection, so
                // nothing stale stays beside the error.
                clear("Can't connect: " + ex.Message);
            }
        }

        /// <summary>
        /// Reads the host summary and the VMs once the login has succeeded.
        /// </summary>
        private void afterConnect(object sender, ESX_Connection.ConnectionEventArgs e)
        {
            // Clears before filling, so tabs and nodes of a previous host don't remain; the status
            // names the host as typed, not as the server reports it.
            clear("Connected to " + txtHost.Text);
            // Kept ahead of every read of getDatacenter below, including the one inside
            // redrawTree.
            connection.initDatacenterMOR();
            var dc = connection.getDatacenter;
            // Memory is divided by 1024 * 1024 with integer division, so 8589934592 shows as 8192
            // MB and any remainder is dropped; MemoryUsage is printed as it comes.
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
            // Tab pages are keyed by vm.Id, here and in deleteVM's RemoveByKey, so the page that
            // createTabPage builds from vm.Id must keep that Id as its key for both to find it.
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

        /// <summary>
        /// Reads the VMs again, since VM caches its properties, and redraws the tree.
        /// </summary>
        private void reload()
        {
            vms = connection.getVM();
            redraw(ref vms);
        }

        private VM selectedVM()
        {
            var vm = treeVM.getSelectedVirtualMachine(ref vms);
            // Callers return at once on null, so this status line is the only feedback.
            if (vm == null) lblStatus.Text = "Choose a virtual machine in the tree first";
            return vm;
        }

        #endregion

        #region VM commands

        /// <summary>
        /// Powers on, powers off or suspends the VM chosen in the tree, as the button's text says.
        /// </summary>
        private void power(object sender, EventArgs e)
        {
            var vm = selectedVM();
            if (vm == null) return;
            var command = ((Button) sender).Text;
            // suspendVM is the fallback: a caption that matches neither test below suspends.
            powerFunctionsDelegate function = vm.suspendVM;
            if (command == "Power on") function = vm.powerOnVM;
            if (command == "Power off") function = vm.powerOffVM;
            lblStatus.Text = function() ? command + ": " + vm.Name : command + " failed for " + vm.Name;
            redraw(ref vms);
        }

        private void newVM(object sender, EventArgs e)
        {
            // The only command not guarded by selectedVM(), so it checks the connection itself
            // before reading getDatacenter.
            if (!connection.isConnected())
            {
                lblStatus.Text = "Connect first";
                return;
            }
            var dc = connection.getDatacenter;
            // The three arrays line up by index with the keys; datastore and network get
            // drop-downs of the host's lists, the others text boxes.
            var config = askValues("New virtual machine",
                new[] {"name", "annotation", "memory", "cpus", "datastore", "diskSize", "virtualNetwork"},
                new[] {"Name", "Annotation", "Memory (MB)", "CPUs", "Datastore", "Disk size (MB)", "Network"},
                new[] {null, null, null, null, dc.DatastoresList, null, dc.NetworksList});
            if (config == null) return;
            lblStatus.Text = dc.createNewVM(config) ? "Created " + config["name"] : "Can't create " + config["name"];
            reload();
        }

        private void rename(object sender, EventArgs e)
        {
            var vm = selectedVM();
            if (vm == null) return;
            // One null entry per key makes every field a text box.
            var values = askValues("Rename " + vm.Name, new[] {"name"}, new[] {"New name"}, new string[1][]);
            if (values == null) return;
            lblStatus.Text = connection.getDatacenter.changeNameVM(vm, values["name"])
                ? "Renamed " + vm.Name + " to " + values["name"]
                : "Can't rename " + vm.Name + " to " + values["name"];
            reload();
        }

        /// <summary>
        /// Sets each value typed beside the current one; an empty field leaves its setting as it is.
        /// </summary>
        private void reconfigure(object sender, EventArgs e)
        {
            var vm = selectedVM();
            if (vm == null) return;
            var keys = new[] {"memorySize", "memoryAlloc", "memoryLimit", "memoryReservation", "cpuNum", "cpuAlloc", "cpuLimit", "cpuReservation"};
            // The keys and the captions below line up by index, each caption showing the current
            // value; the choices array is all null, so every field is a text box.
            var values = askValues("Reconfigure " + vm.Name, keys, new[]
            {
                "Memory (MB), now " + vm.Memory,
                "Memory shares (low, normal, high or a number), now " + vm.MemoryAllocation,
                "Memory limit (MB), now " + vm.Memory_Limit,
                "Memory reservation (MB), now " + vm.Memory_Reservation,
                "CPUs, now " + vm.Processors,
                "CPU shares (low, normal, high or a number), now " + vm.Cpu_Shares,
                "CPU limit (MHz), now " + vm.Cpu_Limit,
                "CPU reservation (MHz), now " + vm.Cpu_Reservation
            }, new string[keys.Length][]);
            if (values == null) return;
            var failed = new List<string>();
            foreach (var key in keys)
            {
                // Only exactly empty text skips a key; a space is sent as a value.
                if (values[key] == "") continue;
                // Each key is tried on its own, so one failing setting doesn't stop the rest;
                // failures are listed by key, not by caption.
                try
                {
                    if (!connection.getDatacenter.reconfigVM(vm, key, values[key], "")) failed.Add(key);
                }
                catch (Exception ex)
                {
                    failed.Add(key + " (" + ex.Message + ")");
                }
            }
            lblStatus.Text = failed.Count == 0 ? "Reconfigured " + vm.Name : "Can't set " + string.Join(", ", failed);
            // Reloads even after failures, so the tree shows whatever did change.
            reload();
        }

        /// <summary>
        /// Design's Delete command: deletes the VM of a tab, closes the tab and redraws the tree.
        /// </summary>
        internal void deleteVM(VM vm)
        {
            vmManagementDel delete = connection.getDatacenter.deleteVm;
            // Read before the delete, so the tab key and the status text don't need the VM once it
            // is gone.
            var id = vm.Id;
            var name = vm.Name;
            if (!delete(vm))
            {
                lblStatus.Text = "Can't delete " + name;
                return;
            }
            // RemoveByKey does nothing when no tab for this VM is open.
            tabMain.TabPages.RemoveByKey(id);
            lblStatus.Text = "Deleted " + name;
            reload();
        }

        #endregion

        #region Controls

        /// <summary>
        /// Asks for one value for each key in a small dialog; a key with choices gets a drop-down list.
        /// Returns the values by key, or null when the dialog is cancelled.
        /// </summary>
        private Dictionary<string, string> askValues(string title, string[] keys, string[] captions, string[][] choices)
        {
            // keys, captions and choices must be the same length. Each row is 27 pixels: seven
            // keys give a client height of 45 + 7 * 27 = 234, with the buttons at y = 12 + 7 * 27
            // = 201.
            var dialog = new Form
            {
                Text = title, FormBorderStyle = FormBorderStyle.FixedDialog, StartPosition = FormStartPosition.CenterParent,
                MinimizeBox = false, MaximizeBox = false, ClientSize = new Size(510, 45 + keys.Length * 27)
            };
            var fields = new Control[keys.Length];
            for (var i = 0; i < keys.Length; i++)
            {
                dialog.Controls.Add(new Label {AutoSize = true, Text = captions[i], Location = new Point(10, 13 + i * 27)});
                // A null choices entry gives a free-text box; otherwise a list that can't be typed
                // into.
                if (choices[i] == null)
                    fields[i] = new TextBox();
                else
                {
                    var combo = new ComboBox {DropDownStyle = ComboBoxStyle.DropDownList};
                    combo.Items.AddRange(choices[i]);
                    // Preselects the first choice, so a choice list must not be empty:
                    // SelectedIndex = 0 on an empty ComboBox throws ArgumentOutOfRangeException.
                    combo.SelectedIndex = 0;
                    fields[i] = combo;
                }
                fields[i].SetBounds(370, 10 + i * 27, 130, 20);
                dialog.Controls.Add(fields[i]);
            }
            var ok = new Button {Text = "OK", DialogResult = DialogResult.OK, Location = new Point(330, 12 + keys.Length * 27)};
            var cancel = new Button {Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(420, 12 + keys.Length * 27)};
            dialog.Controls.AddRange(new Control[] {ok, cancel});
            dialog.AcceptButton = ok;
            dialog.CancelButton = cancel;
            // Closing the window counts as Cancel too, so any way out other than OK returns null.
            if (dialog.ShowDialog(this) != DialogResult.OK) return null;
            var values = new Dictionary<string, string>();
            // A DropDownList combo's Text is its selected item, so a choice comes back as the
            // chosen string.
            for (var i = 0; i < keys.Length; i++) values[keys[i]] = fields[i].Text;
            return values;
        }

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

        private void createButton(string text, int x, int y, EventHandler click)
        {
            // Every button is 90 by 24; the layout places them 95 pixels apart.
            var btn = new Button {Text = text, Location = new Point(x, y), Size = new Size(90, 24)};
            btn.Click += click;
            Controls.Add(btn);
        }

        #endregion
    }
}
