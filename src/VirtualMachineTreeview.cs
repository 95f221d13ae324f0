/*
 * Shows a host's virtual machines as a two-level tree and maps the selected node back to its VM.
 * Redraw rebuilds every node from an array and stores each VM's Id as the node's Name.
 * getSelectedVirtualMachine later searches the caller's array for that Id, so both calls should be
 * given the same array. Node images follow power state through fixed image indexes.
 */
#region

using System;
using System.Windows.Forms;

#endregion

namespace vSphereNodeManager
{
    public class VirtualMachineTreeview : TreeView
    {
        private System.ComponentModel.IContainer components;

        #region Constructors

        public VirtualMachineTreeview()
        {
            InitializeComponent();
        }

        #endregion

        protected override void OnPaint(PaintEventArgs pe)
        {
            base.OnPaint(pe);
        }

        /// <summary>
        /// Clears the tree first, so an empty array leaves it empty and only writes a log line. The
        /// root node uses image 3 for both its normal and selected states.
        /// </summary>
        public void Redraw(ref VM[] vms, string hostname)
        {
            Nodes.Clear();
            if (vms.Length != 0)
            {
                var rootNode = new TreeNode(hostname.Trim(), 3, 3);
                Nodes.Add(rootNode);

                foreach (var vm in vms)
                {
                    var subNode = new TreeNode(vm.Name);
                    // The Id stored in the node's Name is the key getSelectedVirtualMachine
                    // searches for.
                    subNode.Name = vm.Id;
                    drawNodeImage(ref subNode, vm.Status);
                    rootNode.Nodes.Add(subNode);
                }

                rootNode.Expand();
                Refresh();
            }
            else
            {
                Utility.SystemLog.printLog("vms is empty!");
            }
        }

        /// <summary>
        /// Indexes 0, 1 and 2 are used for on, off and suspended; any other state string leaves the
        /// node's image indexes as they were.
        /// </summary>
        private void drawNodeImage(ref TreeNode node, string state)
        {
            switch (state)
            {
                case "poweredOn":
                    node.ImageIndex = 0;
                    node.SelectedImageIndex = 0;
                    node.StateImageIndex = 0;
                    break;
                case "poweredOff":
                    node.ImageIndex = 1;
                    node.SelectedImageIndex = 1;
                    node.StateImageIndex = 1;
                    break;
                case "suspended":
                    node.ImageIndex = 2;
                    node.SelectedImageIndex = 2;
                    node.StateImageIndex = 2;
                    break;
            }
        }

        /// <summary>
        /// Searches the array in order for the first VM whose Id equals the selected node's Name,
        /// and returns null when nothing is selected or nothing matches.
        /// </summary>
        public VM getSelectedVirtualMachine(ref VM[] vms)
        {
            var selectedNode = SelectedNode;
            if (selectedNode != null)
            {
                for (var i = 0; i < vms.Length; i++)
                    if (vms[i].Id == selectedNode.Name)
                        return vms[i];
            }
            return null;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary>
        ///     Required method for Designer support - do not modify
        ///     the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
        }

        #endregion
    }
}
