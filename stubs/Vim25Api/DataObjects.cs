// Stand-in for the data objects of VMware's generated Vim25Api proxy (vSphere Web Services API),
// which no package registry here serves. It holds only the types and members that the program
// calls, under the same names, since the program compares runtime type names such as
// "Vim25Api.VirtualDisk".
namespace Vim25Api
{
    public class ManagedObjectReference
    {
        public string type;
        public string Value;
    }

    public class ServiceContent
    {
        public ManagedObjectReference rootFolder;
        public ManagedObjectReference propertyCollector;
        public ManagedObjectReference sessionManager;
    }

    #region Property collector

    public class PropertySpec
    {
        public string type;
        public bool all;
        public string[] pathSet;
    }

    public class SelectionSpec
    {
        public string name;
    }

    public class TraversalSpec : SelectionSpec
    {
        public string type;
        public string path;
        public SelectionSpec[] selectSet;
    }

    public class ObjectSpec
    {
        public ManagedObjectReference obj;
        public bool skip;
        public SelectionSpec[] selectSet;
    }

    public class PropertyFilterSpec
    {
        public PropertySpec[] propSet;
        public ObjectSpec[] objectSet;
    }

    public class ObjectContent
    {
        public ManagedObjectReference obj;
        public DynamicProperty[] propSet;
    }

    public class DynamicProperty
    {
        public string name;
        public object val;
    }

    #endregion

    #region Tasks and states

    /// <summary>
    /// Only the two end states, where vSphere also has queued and running.
    /// </summary>
    public enum TaskInfoState { success, error }

    public class LocalizedMethodFault
    {
        public string localizedMessage;
    }

    public enum VirtualMachinePowerState { poweredOff, poweredOn, suspended }

    #endregion

    #region Configuration

    public class VirtualMachineConfigSpec
    {
        public string name;
        public string annotation;
        public long memoryMB;
        public bool memoryMBSpecified;
        public int numCPUs;
        public bool numCPUsSpecified;
        public VirtualMachineFileInfo files;
        public VirtualDeviceConfigSpec[] deviceChange;
        public ResourceAllocationInfo memoryAllocation;
        public ResourceAllocationInfo cpuAllocation;
    }

    public class VirtualMachineFileInfo
    {
        public string vmPathName;
    }

    public class ResourceAllocationInfo
    {
        public long reservation;
        public bool reservationSpecified;
        public long limit;
        public bool limitSpecified;
        public SharesInfo shares;
    }

    public class SharesInfo
    {
        public int shares;
        public SharesLevel level;
    }

    public enum SharesLevel { low, normal, high, custom }

    public class ConfigTarget
    {
        public VirtualMachineDatastoreInfo[] datastore;
    }

    public class VirtualMachineDatastoreInfo
    {
        public DatastoreSummary datastore;
    }

    public class DatastoreSummary
    {
        public ManagedObjectReference datastore;
        public string name;
        public bool accessible;
    }

    public class VirtualMachineConfigOption
    {
        public VirtualDevice[] defaultDevice;
    }

    #endregion

    #region Devices

    public class VirtualDeviceConfigSpec
    {
        public VirtualDeviceConfigSpecOperation operation;
        public bool operationSpecified;
        public VirtualDeviceConfigSpecFileOperation fileOperation;
        public bool fileOperationSpecified;
        public VirtualDevice device;
    }

    /// <summary>
    /// Only add, where vSphere also has remove and edit.
    /// </summary>
    public enum VirtualDeviceConfigSpecOperation { add }

    /// <summary>
    /// Only create, where vSphere also has destroy and replace.
    /// </summary>
    public enum VirtualDeviceConfigSpecFileOperation { create }

    public class Description
    {
        public string label;
        public string summary;
    }

    public class VirtualDevice
    {
        public int key;
        public Description deviceInfo;
        public object backing;
        public int controllerKey;
        public bool controllerKeySpecified;
        public int unitNumber;
        public bool unitNumberSpecified;
    }

    public enum VirtualSCSISharing { noSharing }

    public class VirtualLsiLogicController : VirtualDevice
    {
        public int busNumber;
        public VirtualSCSISharing sharedBus;
    }

    public class VirtualDisk : VirtualDevice
    {
        public long capacityInKB;
    }

    public class VirtualDiskFlatVer2BackingInfo
    {
        public string fileName;
        public string diskMode;
    }

    public class VirtualEthernetCard : VirtualDevice
    {
        public string addressType;
        public bool wakeOnLanEnabled;
    }

    public class VirtualPCNet32 : VirtualEthernetCard
    {
    }

    public class VirtualE1000 : VirtualEthernetCard
    {
    }

    public class VirtualEthernetCardNetworkBackingInfo
    {
        public string deviceName;
    }

    #endregion
}
