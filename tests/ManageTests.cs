/*
 * Checks the changes the manager makes on the host: power actions, the power buttons of the main
 * window, and creating, renaming, reconfiguring and deleting VMs, followed by the rules for
 * refused input and server faults. Each test starts from Host.Connect or Host.Window with web01,
 * db01 and test01 present. Config builds the settings createNewVM takes, and Names reads the VM
 * names in host order so tests can check that a refused change added or renamed nothing.
 */
namespace vSphereNodeManager.Tests
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reflection;
    using System.Windows.Forms;
    using Xunit;

    public class ManageTests
    {
        /// <summary>
        /// Only name, memory and datastore vary. A null datastore leaves the key out, which lets
        /// createNewVM pick the datastore itself, as the last test checks.
        /// </summary>
        private static Dictionary<string, string> Config(string name, string memory, string datastore)
        {
            var config = new Dictionary<string, string>
            {
                {"name", name}, {"annotation", "App server"}, {"memory", memory}, {"cpus", "2"},
                {"diskSize", "2048"}, {"virtualNetwork", "VM Network"}
            };
            if (datastore != null) config["datastore"] = datastore;
            return config;
        }

        private static string[] Names(ESX_Connection connection)
        {
            return connection.getVM().Select(vm => vm.Name).ToArray();
        }

        #region Jobs

        [Fact]
        public void Power_OnOffSuspend_FollowTheHostsStates()
        {
            // db01 starts poweredOff. Each call returns true only when it changes the state: a
            // second power on fails, suspending a suspended VM fails, and powering off a suspended
            // VM fails, so it is powered on again first.
            var db = Host.Vm(Host.Connect(), "db01");
            Assert.True(db.powerOnVM());
            Assert.Equal("poweredOn", db.Status);
            Assert.False(db.powerOnVM());
            Assert.True(db.suspendVM());
            Assert.Equal("suspended", db.Status);
            Assert.False(db.suspendVM());
            Assert.False(db.powerOffVM());
            Assert.True(db.powerOnVM());
            Assert.True(db.powerOffVM());
            Assert.Equal("poweredOff", db.Status);
        }

        [Fact]
        public void PowerButtons_ActOnTheSelectedVm_AndRedrawItsIcon()
        {
            var form = Host.Window();
            // With nothing selected, the button only puts a hint in the status.
            Host.Click(form, "Power on");
            Assert.Equal("Choose a virtual machine in the tree first", form.lblStatus.Text);
            form.treeVM.SelectedNode = form.treeVM.Nodes[0].Nodes[1];
            Host.Click(form, "Power on");
            Assert.Equal(0, form.treeVM.Nodes[0].Nodes[1].ImageIndex);
            form.treeVM.SelectedNode = form.treeVM.Nodes[0].Nodes[1];
            Host.Click(form, "Power on");
            // db01 is already on, so the second power on fails and the status names the VM.
            Assert.Equal("Power on failed for db01", form.lblStatus.Text);
            Host.Click(form, "Suspend");
            Assert.Equal(2, form.treeVM.Nodes[0].Nodes[1].ImageIndex);
        }

        [Fact]
        public void CreateVM_AddsAPoweredOffVmWithItsMemoryCpusDiskAndNetwork()
        {
            var connection = Host.Connect();
            Assert.True(connection.getDatacenter.createNewVM(Config("app01", "512", "datastore1")));
            var vm = Host.Vm(connection, "app01");
            Assert.Equal("poweredOff", vm.Status);
            Assert.Equal("512", vm.Memory);
            Assert.Equal("2", vm.Processors);
            Assert.Equal("App server", vm.Annotation);
            Assert.Equal("[datastore1] app01/app01.vmx", vm.Location);
            // The 2048 MB disk size reads back as 2,097,152 KB, that is 2048 x 1024.
            Assert.Equal(new[] {"Hard disk 1", "2,097,152 KB"}, vm.HD.Single());
            Assert.Equal(new[] {"Network adapter 1", "VM Network"}, vm.VirtualNetwork.Single());

            // Non-numeric memory and the existing name web01 are both refused, so the list only
            // gains app01 at its end.
            Assert.False(connection.getDatacenter.createNewVM(Config("app02", "abc", "datastore1")));
            Assert.False(connection.getDatacenter.createNewVM(Config("web01", "512", "datastore1")));
            Assert.Equal(new[] {"web01", "db01", "test01", "app01"}, Names(connection));
        }

        [Fact]
        public void RenameVM_ChangesTheName_AndRefusesATakenOrEmptyName()
        {
            var connection = Host.Connect();
            var dc = connection.getDatacenter;
            // After the rename, a taken name or an empty name is refused and the list keeps web02.
            Assert.True(dc.changeNameVM(Host.Vm(connection, "web01"), "web02"));
            Assert.False(dc.changeNameVM(Host.Vm(connection, "web02"), "db01"));
            Assert.False(dc.changeNameVM(Host.Vm(connection, "web02"), ""));
            Assert.Equal(new[] {"web02", "db01", "test01"}, Names(connection));
        }

        [Fact]
        public void ReconfigVM_ChangesEachMemoryAndCpuSetting()
        {
            var connection = Host.Connect();
            var dc = connection.getDatacenter;
            var settings = new Dictionary<string, string>
            {
                {"memorySize", "1024"}, {"memoryAlloc", "7000"}, {"memoryLimit", "2048"}, {"memoryReservation", "256"},
                {"cpuNum", "2"}, {"cpuAlloc", "3000"}, {"cpuLimit", "4000"}, {"cpuReservation", "500"}
            };
            // Each setting goes through its own reconfigVM call on a freshly fetched VM.
            foreach (var setting in settings)
                Assert.True(dc.reconfigVM(Host.Vm(connection, "test01"), setting.Key, setting.Value, null));

            var vm = Host.Vm(connection, "test01");
            // The read-back properties are listed in the same order as the settings; memoryAlloc
            // 7000 coming back unchanged shows a custom share count is stored as given.
            Assert.Equal(settings.Values, new[]
            {
                vm.Memory, vm.MemoryAllocation, vm.Memory_Limit, vm.Memory_Reservation,
                vm.Processors, vm.Cpu_Shares, vm.Cpu_Limit, vm.Cpu_Reservation
            });
        }

        [Fact]
        public void DeleteInAVmTab_RemovesAVmThatIsNotOn_AndRefusesOneThatIs()
        {
            var form = Host.Window();
            form.treeVM.SelectedNode = form.treeVM.Nodes[0].Nodes[0];
            // The delete control exists both as a label and as a button, each named from the VM. A
            // Label has no PerformClick, so the protected Control.OnClick is invoked by reflection
            // to raise its Click event.
            var label = Find(form.tabMain.SelectedTab, "lblweb01Delete");
            typeof(Control).GetMethod("OnClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(label, new object[] {EventArgs.Empty});
            // web01 is on, so deleting it is refused and its tab stays open.
            Assert.Equal("Can't delete web01", form.lblStatus.Text);
            Assert.Equal(2, form.tabMain.TabPages.Count);

            form.treeVM.SelectedNode = form.treeVM.Nodes[0].Nodes[1];
            ((Button) Find(form.tabMain.SelectedTab, "btndb01Delete")).PerformClick();
            Assert.Equal("Deleted db01", form.lblStatus.Text);
            // Deleting db01 closes its tab and removes its tree node, while web01's tab stays.
            Assert.Equal(new[] {"Host", "web01"}, form.tabMain.TabPages.Cast<TabPage>().Select(t => t.Text));
            Assert.Equal(new[] {"web01", "test01"}, form.treeVM.Nodes[0].Nodes.Cast<TreeNode>().Select(n => n.Text));
        }

        private static Control Find(Control parent, string name)
        {
            return parent.Controls.Find(name, true).Single();
        }

        #endregion

        #region Rules

        [Fact]
        public void ReconfigVM_RefusesAValueThatIsNoNumberAndAnUnknownSetting_AndLetsAServerFaultThrough()
        {
            var connection = Host.Connect();
            var dc = connection.getDatacenter;
            var vm = Host.Vm(connection, "test01");
            // Non-numeric values and the unknown setting diskSize return false and leave memory at
            // 512.
            Assert.False(dc.reconfigVM(vm, "memorySize", "abc", null));
            Assert.False(dc.reconfigVM(vm, "cpuAlloc", "abc", null));
            Assert.False(dc.reconfigVM(vm, "diskSize", "10", null));
            Assert.Equal("512", Host.Vm(connection, "test01").Memory);

            Assert.True(dc.deleteVm(vm));
            // Once the VM is deleted, the server fault from reconfigVM is not caught and reaches
            // the caller.
            Assert.ThrowsAny<Exception>(() => dc.reconfigVM(vm, "cpuNum", "2", null));
        }

        /// <summary>
        /// Memory levels scale with test01's 512 MB: low, normal and high give 5, 10 and 20 shares
        /// per MB, that is 2560, 5120 and 10240. Changing one kind of shares leaves the other at
        /// 5120 or 1000.
        /// </summary>
        [Theory]
        [InlineData("memoryAlloc", "low", "2560", "1000")]
        [InlineData("memoryAlloc", "normal", "5120", "1000")]
        [InlineData("memoryAlloc", "high", "10240", "1000")]
        [InlineData("cpuAlloc", "high", "5120", "2000")]
        [InlineData("cpuAlloc", "1234", "5120", "1234")]
        public void ReconfigVM_SharesByLevelOrCustomCount(string setting, string value, string memoryShares, string cpuShares)
        {
            var connection = Host.Connect();
            Assert.True(connection.getDatacenter.reconfigVM(Host.Vm(connection, "test01"), setting, value, null));
            var vm = Host.Vm(connection, "test01");
            Assert.Equal(memoryShares, vm.MemoryAllocation);
            Assert.Equal(cpuShares, vm.Cpu_Shares);
        }

        [Fact]
        public void CreateVM_TakesTheFirstAccessibleDatastore_AndRefusesAnUnknownOrInaccessibleOne()
        {
            var connection = Host.Connect();
            var dc = connection.getDatacenter;
            // nfs-archive (inaccessible) and datastore9 (unknown) are refused. With no datastore
            // given, datastore1 is taken, and only app01 is added, so there are 4 VMs.
            Assert.False(dc.createNewVM(Config("app01", "512", "nfs-archive")));
            Assert.False(dc.createNewVM(Config("app01", "512", "datastore9")));
            Assert.True(dc.createNewVM(Config("app01", "512", null)));
            Assert.Equal("[datastore1] app01/app01.vmx", Host.Vm(connection, "app01").Location);
            Assert.Equal(4, Names(connection).Length);
        }

        #endregion
    }
}
