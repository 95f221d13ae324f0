/*
 * Callback signatures: a VM array by reference, a tab page, a VM, or no arguments.
 */
namespace vSphereNodeManager
{
    public delegate void RedrawDel(ref VM[] vms);
    public delegate void generalFormDel();
    public delegate bool powerFunctionsDelegate();
    public delegate void tabDel(System.Windows.Forms.TabPage tp);
    public delegate bool vmManagementDel(VM vm);
}
