/*
 * Reads one datacenter's inventory from a vSphere server when constructed, and runs virtual
 * machine operations over the same service connection. The constructor calls Initialize.
 * Initialize walks from the datacenter to its folders, then to a compute resource from the host
 * folder and that resource's host system. It caches hardware figures, usage figures and datastore
 * and network names, which the read-only properties return; nothing refreshes them afterwards.
 * Create, delete, reconfigure and rename each build a request, submit a server task, block on
 * Utility's WaitForTask and turn the returned string into true or false.
 */
#region

using System.Collections.Generic;
using System.Windows.Forms;
using Vim25Api;
using System;

#endregion

namespace vSphereNodeManager
{
    /// <summary>
    /// The cached host figures describe a single host: the one held by the compute resource that
    /// Initialize takes from the host folder. VM creation uses the same cached folder, pool and
    /// host references.
    /// </summary>
    public class Datacenter
    {
        #region Attributes

        /// <summary>
        /// The service connection and its ServiceContent are handed to every Collector built here
        /// and to ut; every server call in this class goes through _service.
        /// </summary>
        private VimService _service;
        private ServiceContent _sic;
        private Collector dcc;
        /// <summary>
        /// This is the datacenter reference given to the constructor, from which Initialize reads
        /// the name and the folder references.
        /// </summary>
        public ManagedObjectReference mor;
        /// <summary>
        /// Only used for WaitForTask, which blocks until a submitted task ends and returns a status
        /// string that callers compare with "sucess".
        /// </summary>
        private Utility ut;

        #region DatacenterInfo

        /// <summary>
        /// These are read together in Initialize; vmFolderMor is the folder createNewVM places new
        /// virtual machines in.
        /// </summary>
        private ManagedObjectReference hostFolderMor;

        private ManagedObjectReference networkFolderMor;
        private ManagedObjectReference vmFolderMor;

        #endregion

        #region Host Attributes

        /// <summary>
        /// resourcePoolMor and hostSystemMor are read from computeResourceMor; they are later
        /// passed to CreateVM_Task and to the environment browser queries.
        /// </summary>
        private ManagedObjectReference computeResourceMor;
        private ManagedObjectReference resourcePoolMor;
        private ManagedObjectReference hostSystemMor;

        /// <summary>
        /// These fields are static, so one copy is shared by all Datacenter objects and each
        /// Initialize overwrites what every instance's properties return.
        /// </summary>
        private static string name;
        private static string hostName;
        private static int cpuHost;
        private static int cpuMHz;        
        private static int totalCpuMHz;
        private static int coresHost;
        private static long memoryHost;
        private static string model;
        private static string vendor;
        private static string cpuModel;
        /// <summary>
        /// The usage figures are quickStats snapshots taken once at construction and never updated.
        /// </summary>
        private static int cpuUsage;
        private static int memoryUsage;

        /// <summary>
        /// The arrays run in parallel: networksList[i] is the name of networksMor[i], and the
        /// datastore pair follows the same rule.
        /// </summary>
        private ManagedObjectReference[] networksMor;
        private string[] networksList;

        private ManagedObjectReference[] datastoresMor;
        private string[] datastoresList;

        #endregion

        #endregion

        #region Constructors

        /// <summary>
        /// Runs the whole inventory read synchronously, so construction makes many server round
        /// trips and throws if any lookup or number parse fails.
        /// </summary>
        public Datacenter(ref VimService service, ref ServiceContent sic, ManagedObjectReference mor)
        {
            _service = service;
            _sic = sic;
            this.mor = mor;

            // ut is built from the stored service fields, so those must be assigned before it.
            ut = new Utility(ref _service, ref _sic);
            Initialize();
        }

        #endregion

        #region DatacenterInfo

        private void Initialize()
        {
            new ESX_Connection();

            dcc = new Collector(ref _service, ref _sic, mor);
            name = dcc.getProperty("name");

            // /hostFolder,networkFolder,vmFolder
            var props = new[] {"hostFolder", "networkFolder", "vmFolder"};
            // The three assignments below assume the results follow the order of props; reordering
            // props means reordering them too.
            var mors = dcc.getMORsfromProps(props);
            hostFolderMor = mors[0];
            networkFolderMor = mors[1];
            vmFolderMor = mors[2];

            // /childEntity => Cluster/Standalone Server        
            var hostFolder = new Collector(ref _service, ref _sic, hostFolderMor);
            computeResourceMor = hostFolder.getMOR_Prop(null);

            // in childEntity => host,resourcePool    
            var compResource = new Collector(ref _service, ref _sic, computeResourceMor);
            // The resource pool and host both come from this one compute resource, and later VM
            // creation and configuration queries reuse them.
            resourcePoolMor = compResource.getMOR_Prop("resourcePool");
            hostSystemMor = compResource.getMOR_Prop("host");
            // hostName is the compute resource's name, not a property read from the host system
            // object.
            hostName = compResource.getProperty("name");

            // /hostSystem
            var hostSystem = new Collector(ref _service, ref _sic, hostSystemMor);
            // Each hardware value is read as a property, turned into text and parsed; a missing or
            // non-numeric value throws and aborts construction.
            cpuHost = int.Parse(hostSystem.getProperty("summary.hardware.numCpuPkgs").ToString());
            coresHost = int.Parse(hostSystem.getProperty("summary.hardware.numCpuCores").ToString());
            // This turns the total core count into cores per package, for example 8 cores over 2
            // packages gives 4. Integer division drops any remainder, and zero packages throws
            // DivideByZeroException.
            coresHost = coresHost/cpuHost;
            memoryHost = long.Parse(hostSystem.getProperty("summary.hardware.memorySize").ToString());
            model = hostSystem.getProperty("summary.hardware.model").ToString();
            vendor = hostSystem.getProperty("summary.hardware.vendor").ToString();
            cpuModel = hostSystem.getProperty("summary.hardware.cpuModel").ToString();
            cpuMHz = int.Parse(hostSystem.getProperty("summary.hardware.cpuMhz"));
            // Per-core speed times all cores, for example 2400 MHz over 2 packages of 4 cores gives 19200.
            totalCpuMHz = cpuMHz*cpuHost*coresHost;
            cpuUsage = int.Parse(hostSystem.getProperty("summary.quickStats.overallCpuUsage").ToString());
            memoryUsage = int.Parse(hostSystem.getProperty("summary.quickStats.overallMemoryUsage").ToString());

            // retrieving list datastores
            datastoresMor = hostSystem.getMORsfromProp("datastore");
            // Each datastore needs a separate name lookup, and an empty reference array gives an
            // empty name list.
            datastoresList = new string[datastoresMor.Length];
            for (var i = 0; i < datastoresMor.Length; i++)
            {
                var col = new Collector(ref _service, ref _sic, datastoresMor[i]);
                datastoresList[i] = col.getProperty("name");
            }         

            // retrieving list networks
            var net = new Collector(ref _service, ref _sic, networkFolderMor);
            // Every child of the network folder is listed as a network, and its name is read in
            // the same way as for datastores.
            networksMor = net.getMORsfromProp("childEntity");
            networksList = new string[networksMor.Length];
            for (var i = 0; i < networksList.Length; i++)
            {
                var col = new Collector(ref _service, ref _sic, networksMor[i]);
                networksList[i] = col.getProperty("name");
            }
        }

        #region Properties

        /// <summary>
        /// The properties only return values cached by Initialize; the ones backed by static fields
        /// reflect the most recently constructed instance.
        /// </summary>
        public string Name
        {
            get { return name; }
        }

        public string HostName
        {
            get { return hostName; }
        }

        public int Cpu
        {
            get { return cpuHost; }
        }

        public string CpuModel
        {
            get { return cpuModel; }
        }

        public int CpuMHz
        {
            get { return cpuMHz; }
        }

        public int TotalCpuMHz
        {
            get { return totalCpuMHz; }
        }

        public int CpuUsage
        {
            get { return cpuUsage; }
        }

        public int MemoryUsage
        {
            get { return memoryUsage; }
        }

        /// <summary>
        /// Returns cores per CPU package rather than the host total, because of the division in
        /// Initialize.
        /// </summary>
        public int Cores
        {
            get { return coresHost; }
        }

        public long Memory
        {
            get { return memoryHost; }
        }

        public string Model
        {
            get { return model; }
        }

        public string Vendor
        {
            get { return vendor; }
        }

        public string[] NetworksList
        {
            get { return networksList; }
        }

        public string[] DatastoresList
        {
            get { return datastoresList; }
        }

        public ManagedObjectReference HostFolderMor
        {
            get { return hostFolderMor; }
        }

        public ManagedObjectReference NetworkFolderMor
        {
            get { return networkFolderMor; }
        }

        public ManagedObjectReference VmFolderMor
        {
            get { return vmFolderMor; }
        }

        public ManagedObjectReference ComputeResourceMor
        {
            get { return computeResourceMor; }
        }

        public ManagedObjectReference[] Networks
        {
            get { return networksMor; }
        }

        public ManagedObjectReference[] Datastores
        {
            get { return datastoresMor; }
        }

        public ManagedObjectReference Mor
        {
            get { return mor; }
        }

        public ManagedObjectReference ResourcePoolMor
        {
            get { return resourcePoolMor; }
        }

        #endregion Properties

        #endregion

        #region Operations

        /// <summary>
        /// config must contain name, annotation, memory and cpus; the optional keys are read by
        /// createVmConfigSpec. Any exception, such as a missing key, a bad number or a server
        /// error, is logged and reported as false.
        /// </summary>
        public bool createNewVM(Dictionary<string, string> config)
        {
            try
            {
                VirtualMachineConfigSpec config_spec;
                var create_result = "";

                // The file location and device list are built first, and then name, annotation,
                // memory and CPU count are set on that same spec. The Specified flags must be true
                // or the serializer leaves the numeric fields out.
                config_spec = createVmConfigSpec(config);

                config_spec.name = config["name"];
                config_spec.annotation = config["annotation"];
                // memory is taken as megabytes and cpus as a count; non-numeric text throws
                // FormatException, which the catch below handles.
                config_spec.memoryMB = long.Parse(config["memory"]);
                config_spec.memoryMBSpecified = true;
                config_spec.numCPUs = int.Parse(config["cpus"]);
                config_spec.numCPUsSpecified = true;

                // Creates the VM in the datacenter's VM folder and resource pool with no explicit
                // host, then blocks until the task finishes.
                create_result = ut.WaitForTask(_service.CreateVM_Task(vmFolderMor, config_spec, ResourcePoolMor, null));

                // Only the exact string "sucess" from WaitForTask counts as success; any other
                // result is reported as failure.
                if (create_result.Equals("sucess"))
                {
                    Utility.SystemLog.printLog("Virtual machine : " + config["name"] + " GOOD : Virtual Machine  correct created ");
                    return true;
                }
                Utility.SystemLog.printLog("SORRY : Can't create new Virtual Machine " + config["name"]);
                return false;
            }
            catch (Exception e)
            {
                // The name key may be missing here, because a missing key is one of the failures
                // that lands in this catch.
                Utility.SystemLog.printLog("SORRY : Can't create new Virtual Machine " + (config.ContainsKey("name") ? config["name"] : ""));
                Utility.SystemLog.printLog(e.Message);
                Utility.SystemLog.printLog(e.StackTrace);
                return false;
            }
        }

        /// <summary>
        /// Builds the file location and device list from the optional keys datastore, diskSize,
        /// diskMode, virtualNetwork and virtualNetworkAuto. A SCSI controller is always added, a
        /// disk only with a positive diskSize and a NIC only with virtualNetwork.
        /// </summary>
        private VirtualMachineConfigSpec createVmConfigSpec(Dictionary<string, string> config)
        {
            var volName = (string) null;
            // -1 means no disk; only a positive diskSize adds one, so "0" skips the disk as well.
            var diskSizeMB = -1;
            var diskMode = "persistent";
            var virtualNw = (string) null;
            var isDefaultNw = false;

            #region Retrieve Parameters

            if (config.ContainsKey("datastore"))
            {
                volName = config["datastore"];
            }

            if (config.ContainsKey("diskSize"))
            {
                diskSizeMB = int.Parse(config["diskSize"]);
            }

            if (config.ContainsKey("diskMode"))
            {
                diskMode = config["diskMode"];
            }

            if (config.ContainsKey("virtualNetwork"))
            {
                virtualNw = config["virtualNetwork"];
            }

            // Only the presence of this key matters; its value is never read.
            if (config.ContainsKey("virtualNetworkAuto"))
            {
                isDefaultNw = true;
            }

            #endregion

            // Both queries throw when the server returns nothing, which aborts creation before any
            // datastore is chosen.
            var cfgInfo = getConfigTargetForHost(ComputeResourceMor);
            var defaultDevices = getDefaultDevices(ComputeResourceMor);

            var fileLoc = new VirtualMachineConfigSpec();

            ManagedObjectReference dsMor = null;

            // Read the given Datastore, if not mentioned select the first Datastore that is accessible 
            if (volName != null)
            {
                // When a name is given, the first datastore with exactly that name decides: if it
                // is accessible it is selected, and if not this throws at once without looking at
                // later entries.
                var foundDs = false;
                for (var i = 0; i < cfgInfo.datastore.Length; i++)
                {
                    var dsInfo = cfgInfo.datastore[i];
                    var dsSummary = dsInfo.datastore;
                    if (dsSummary.name.Equals(volName))
                    {
                        foundDs = true;
                        if (dsSummary.accessible)
                        {
                            volName = dsSummary.name;
                            dsMor = dsSummary.datastore;
                            Utility.SystemLog.printLog("Datastore found " + dsSummary.name);
                            break;
                        }
                        // Reached only when the name matched but that datastore is not accessible.
                        throw new Exception("Specified Datastore is not accessible");
                    }
                }
                if (!foundDs)
                {
                    throw new Exception("Specified Datastore is not Found");
                }
            }
            else
            {
                // With no name given, the first accessible datastore in the server's list is
                // taken; for example, with ds1 inaccessible and ds2 accessible it picks ds2.
                var foundDs = false;
                for (var i = 0; i < cfgInfo.datastore.Length; i++)
                {
                    var dsInfo = cfgInfo.datastore[i];
                    var dsSummary = dsInfo.datastore;
                    if (dsSummary.accessible)
                    {
                        volName = dsSummary.name;
                        dsMor = dsSummary.datastore;
                        foundDs = true;
                        break;
                    }
                }

                if (!foundDs)
                {
                    throw new Exception("No Datastore found on host");
                }
            }

            // The chosen name is wrapped in brackets, for example "ds2" becomes "[ds2]", so the VM
            // path names the datastore only.
            var datastoreVolume = getVolumeName(volName);

            // Placing the VM
            var vmfi = new VirtualMachineFileInfo();
            vmfi.vmPathName = datastoreVolume;
            fileLoc.files = vmfi;

            // Create a SCSI controller
            var diskCtlrKey = 1;
            var scsiCtlrSpec = new VirtualDeviceConfigSpec();
            scsiCtlrSpec.operation = VirtualDeviceConfigSpecOperation.add;
            scsiCtlrSpec.operationSpecified = true;
            var scsiCtlr = new VirtualLsiLogicController();
            scsiCtlr.busNumber = 0;
            scsiCtlrSpec.device = scsiCtlr;
            scsiCtlr.key = diskCtlrKey;
            scsiCtlr.sharedBus = VirtualSCSISharing.noSharing;
            var className = scsiCtlr.GetType().Name;

            // Creat the Virtual Disk
            VirtualDeviceConfigSpec diskSpec = null;
            if (diskSizeMB > 0)
            {
                diskSpec = createVirtualDisk(volName, diskCtlrKey, dsMor, diskSizeMB, diskMode);
            }

            // Create the Ethernet Card
            VirtualDeviceConfigSpec nicSpec = null;
            if (virtualNw != null)
            {
                nicSpec = new VirtualDeviceConfigSpec();
                nicSpec.operation = VirtualDeviceConfigSpecOperation.add;
                nicSpec.operationSpecified = true;

                var nic = new VirtualPCNet32();
                nic.addressType = "generated";
                var nicBacking = new VirtualEthernetCardNetworkBackingInfo();
                nicBacking.deviceName = virtualNw;
                nic.backing = nicBacking;
                // The NIC uses a fixed device key of 4 and a generated address, and wake-on-LAN is
                // enabled only when virtualNetworkAuto is present.
                nic.key = 4;
                nic.wakeOnLanEnabled = isDefaultNw;
                nicSpec.device = nic;
            }
            var index = 0;

            // Add the device configs
            var deviceConfigSpec = new VirtualDeviceConfigSpec[3];
            deviceConfigSpec[index] = scsiCtlrSpec;
            if (diskSpec != null)
            {
                index++;
                deviceConfigSpec[index] = diskSpec;
            }
            if (nicSpec != null)
            {
                index++;
                deviceConfigSpec[index] = nicSpec;
            }

            fileLoc.deviceChange = deviceConfigSpec;

            return fileLoc;
        }

        /// <summary>
        /// Reads the compute resource's environment browser and asks it for the configuration
        /// target of the host cached in Initialize, so the argument only chooses the browser.
        /// Throws when no target comes back; createVmConfigSpec picks its datastore from the
        /// result.
        /// </summary>
        public ConfigTarget getConfigTargetForHost(ManagedObjectReference computeResMor)
        {
            var crCollector = new Collector(ref _service, ref _sic, computeResMor);
            var envBrowser = crCollector.getMOR_Prop("environmentBrowser");

            var retrCfgTarget = _service.QueryConfigTarget(envBrowser, hostSystemMor);

            if (retrCfgTarget == null)
            {
                throw new Exception("No Configuration Target found in ComputeResource");
            }

            return retrCfgTarget;
        }

        /// <summary>
        /// Uses the same environment browser lookup and queries configuration options with no key
        /// for the cached host. Throws when the options or their default device list are null.
        /// </summary>
        public VirtualDevice[] getDefaultDevices(ManagedObjectReference computeResMor)
        {
            var crCollector = new Collector(ref _service, ref _sic, computeResMor);
            var envBrowser = crCollector.getMOR_Prop("environmentBrowser");

            var defaultDevices = _service.QueryConfigOption(envBrowser, null, hostSystemMor);
            VirtualDevice[] devices = null;

            if (defaultDevices == null)
            {
                throw new Exception("No VirtualHardwareInfo found in ComputeResource");
            }
            devices = defaultDevices.defaultDevice;
            if (devices == null)
            {
                throw new Exception("No Datastore found in ComputeResource");
            }
            return devices;
        }

        /// <summary>
        /// Wraps the name in brackets, for example "ds1" gives "[ds1]"; a null or empty name gives
        /// "[Local]".
        /// </summary>
        private string getVolumeName(string volName)
        {
            string datastoreVolume = null;
            if (volName != null && volName.Length > 0)
            {
                datastoreVolume = "[" + volName + "]";
            }
            else
            {
                datastoreVolume = "[Local]";
            }
            return datastoreVolume;
        }

        /// <summary>
        /// Describes a new flat disk file to be created in the bracketed datastore path, as unit 0
        /// on the controller whose key is diskCtlrKey, with the given disk mode.
        /// </summary>
        public VirtualDeviceConfigSpec createVirtualDisk(string volName, int diskCtlrKey, ManagedObjectReference datastoreRef, int diskSizeMB,
                                                         string diskMode)
        {
            var datastoreVolume = getVolumeName(volName);

            var diskSpec = new VirtualDeviceConfigSpec();
            diskSpec.fileOperation = VirtualDeviceConfigSpecFileOperation.create;
            diskSpec.fileOperationSpecified = true;
            diskSpec.operation = VirtualDeviceConfigSpecOperation.add;
            diskSpec.operationSpecified = true;

            var virtualDisk = new VirtualDisk();
            var diskfileBacking = new VirtualDiskFlatVer2BackingInfo();
            diskfileBacking.fileName = datastoreVolume;
            diskfileBacking.diskMode = diskMode;

            virtualDisk.key = 0;
            virtualDisk.controllerKey = diskCtlrKey;
            virtualDisk.unitNumber = 0;
            virtualDisk.backing = diskfileBacking;
            // The long multiplier keeps the product in long arithmetic, for example 2048 MB gives
            // 2097152 KB, and large sizes do not wrap around int range.
            virtualDisk.capacityInKB = diskSizeMB * 1024L;
            virtualDisk.controllerKeySpecified = true;
            virtualDisk.unitNumberSpecified = true;

            diskSpec.device = virtualDisk;

            return diskSpec;
        }

        /// <summary>
        /// Destroys the VM on the server and waits for the task. Any exception, from the call or
        /// from the wait, is logged and returns false.
        /// </summary>
        public bool deleteVm(VM vm)
        {
            // The name is read before the try block so that the catch can still log it.
            var vmName = vm.Name;
            try
            {
                var task = ut.WaitForTask(_service.Destroy_Task(vm.MOR));
                // Uses the same success check as the other operations: only "sucess" counts.
                if (task.Equals("sucess"))
                {
                    Utility.SystemLog.printLog("Virtual machine : " + vmName + " Deleted  ");
                    return true;
                }
                Utility.SystemLog.printLog("Can't Delete : " + vmName);
                return false;
            }
            catch (Exception e)
            {
                Utility.SystemLog.printLog("Can't Delete  " + vmName + ": " + e.Message);
                return false;
            }
        }

        /// <summary>
        /// Changes one setting chosen by deviceType, using deviceValue. A parse failure or an
        /// unknown deviceType logs and returns false before anything is sent; otherwise the spec
        /// carries only that one field.
        /// </summary>
        public bool reconfigVM(VM vm, string deviceType, string deviceValue, string ops)
        {
            var task = "";
            VirtualMachineConfigSpec spec = null;
            try
            {
                spec = new VirtualMachineConfigSpec();
            }
            catch (Exception e)
            {
                Utility.SystemLog.printLog("Can't reconfig the Virtual Machine [" + vm.Name + "]");
                Utility.SystemLog.printLog(e.Message);
                Utility.SystemLog.printLog(e.StackTrace);
                return false;
            }

            #region Memory

            // Each branch sets its value together with its Specified flag, and each catch covers
            // only that branch's conversion.
            if (deviceType.Equals("memorySize"))
            {
                Utility.SystemLog.printLog("Reconfiguring The Virtual Machine For Memory Size Update [" + vm.Name + "]");
                try
                {
                    spec.memoryMB = long.Parse(deviceValue);
                    spec.memoryMBSpecified = true;
                }
                catch (Exception e)
                {
                    Utility.SystemLog.printLog("Can't reconfig the Virtual Machine [" + vm.Name + "]");
                    Utility.SystemLog.printLog("Value of Memory Size update not valid");
                    Utility.SystemLog.printLog(e.Message);
                    Utility.SystemLog.printLog(e.StackTrace);
                    return false;
                }
            }
            else if (deviceType.Equals("memoryAlloc"))
            {
                Utility.SystemLog.printLog("Reconfiguring The Virtual Machine For Memory Allocation Update [" + vm.Name + "]");
                try
                {
                    spec.memoryAllocation = getShares(deviceValue);
                }
                catch (Exception e)
                {
                    Utility.SystemLog.printLog("Can't reconfig the Virtual Machine [" + vm.Name + "]");
                    Utility.SystemLog.printLog("Value of Memory Allocation update not valid");
                    Utility.SystemLog.printLog(e.Message);
                    Utility.SystemLog.printLog(e.StackTrace);
                    return false;
                }
            }
            else if (deviceType.Equals("memoryLimit"))
            {
                Utility.SystemLog.printLog("Reconfiguring The Virtual Machine For Memory Limit Update [" + vm.Name + "]");
                try
                {
                    // A fresh allocation object is created so that only the limit is specified and
                    // shares and reservation stay unset; the reservation and CPU branches do the
                    // same.
                    spec.memoryAllocation = new ResourceAllocationInfo();
                    spec.memoryAllocation.limit = long.Parse(deviceValue);
                    spec.memoryAllocation.limitSpecified = true;
                }
                catch (Exception e)
                {
                    Utility.SystemLog.printLog("Can't reconfig the Virtual Machine [" + vm.Name + "]");
                    Utility.SystemLog.printLog("Value of Memory Limit update not valid");
                    Utility.SystemLog.printLog(e.Message);
                    Utility.SystemLog.printLog(e.StackTrace);
                    return false;
                }
            }
            else if (deviceType.Equals("memoryReservation"))
            {
                Utility.SystemLog.printLog("Reconfiguring The Virtual Machine For Memory Reservation Update [" + vm.Name + "]");
                try
                {
                    spec.memoryAllocation = new ResourceAllocationInfo();
                    spec.memoryAllocation.reservation = long.Parse(deviceValue);
                    spec.memoryAllocation.reservationSpecified = true;
                }
                catch (Exception e)
                {
                    Utility.SystemLog.printLog("Can't reconfig the Virtual Machine [" + vm.Name + "]");
                    Utility.SystemLog.printLog("Value of Memory Reservation update not valid");
                    Utility.SystemLog.printLog(e.Message);
                    Utility.SystemLog.printLog(e.StackTrace);
                    return false;
                }
            }

            #endregion
            #region CPU

            else if (deviceType.Equals("cpuNum"))
            {
                Utility.SystemLog.printLog("Reconfiguring The Virtual Machine For CPU Number Update [" + vm.Name + "]");
                try
                {
                    spec.numCPUs = int.Parse(deviceValue);
                    spec.numCPUsSpecified = true;
                }
                catch (Exception e)
                {
                    Utility.SystemLog.printLog("Can't reconfig the Virtual Machine [" + vm.Name + "]");
                    Utility.SystemLog.printLog("Value of CPU Number update not valid");
                    Utility.SystemLog.printLog(e.Message);
                    Utility.SystemLog.printLog(e.StackTrace);
                    return false;
                }
            }
            else if (deviceType.Equals("cpuAlloc"))
            {
                Utility.SystemLog.printLog("Reconfiguring The Virtual Machine For CPU Allocation Update [" + vm.Name + "]");
                try
                {
                    spec.cpuAllocation = getShares(deviceValue);
                }
                catch (Exception e)
                {
                    Utility.SystemLog.printLog("Can't reconfig the Virtual Machine [" + vm.Name + "]");
                    Utility.SystemLog.printLog("Value of CPU Allocation update not valid");
                    Utility.SystemLog.printLog(e.Message);
                    Utility.SystemLog.printLog(e.StackTrace);
                    return false;
                }
            }
            else if (deviceType.Equals("cpuLimit"))
            {
                Utility.SystemLog.printLog("Reconfiguring The Virtual Machine For CPU Limit Update [" + vm.Name + "]");
                try
                {
                    spec.cpuAllocation = new ResourceAllocationInfo();
                    spec.cpuAllocation.limit = long.Parse(deviceValue);
                    spec.cpuAllocation.limitSpecified = true;
                }
                catch (Exception e)
                {
                    Utility.SystemLog.printLog("Can't reconfig the Virtual Machine [" + vm.Name + "]");
                    Utility.SystemLog.printLog("Value of CPU Limit update not valid");
                    Utility.SystemLog.printLog(e.Message);
                    Utility.SystemLog.printLog(e.StackTrace);
                    return false;
                }
            }
            else if (deviceType.Equals("cpuReservation"))
            {
                Utility.SystemLog.printLog("Reconfiguring The Virtual Machine For CPU Reservation Update [" + vm.Name + "]");
                try
                {
                    spec.cpuAllocation = new ResourceAllocationInfo();
                    spec.cpuAllocation.reservation = long.Parse(deviceValue);
                    spec.cpuAllocation.reservationSpecified = true;
                }
                catch (Exception e)
                {
                    Utility.SystemLog.printLog("Can't reconfig the Virtual Machine [" + vm.Name + "]");
                    Utility.SystemLog.printLog("Value of CPU Reservation update not valid");
                    Utility.SystemLog.printLog(e.Message);
                    Utility.SystemLog.printLog(e.StackTrace);
                    return false;
                }
            }
            else
            {
                Utility.SystemLog.printLog("Invalid device type [memorySize|memoryAlloc|memoryLimit|memoryReservation|cpuAlloc|cpuLimit|" +
                                   "cpuReservation]");
                return false;
            }

            #endregion

            // The submit and the wait are outside any try block, so a server error here reaches
            // the caller as an exception instead of returning false.
            task = ut.WaitForTask(_service.ReconfigVM_Task(vm.mor, spec));
            if (task.Equals("sucess"))
            {
                Utility.SystemLog.printLog("Virtual machine: [" + vm.Name + "] GOOD : Virtual Machine  correct reconfigured");
                return true;
            }
            Utility.SystemLog.printLog("SORRY: Can't reconfigure the Virtual Machine [" + vm.Name + "]");
            return false;
        }

        /// <summary>
        /// "high", "normal" and "low" are matched exactly and case-sensitively against the enum
        /// names. Any other text is parsed as a custom share count, for example "2000" gives custom
        /// 2000. Text such as "High" makes int.Parse throw, and reconfigVM catches that.
        /// </summary>
        private ResourceAllocationInfo getShares(string val)
        {
            var alloc = new ResourceAllocationInfo();
            var shareInfo = new SharesInfo();

            if (val.Equals(SharesLevel.high.ToString()))
            {
                shareInfo.level = SharesLevel.high;
            }
            else if (val.Equals(SharesLevel.normal.ToString()))
            {
                shareInfo.level = SharesLevel.normal;
            }
            else if (val.Equals(SharesLevel.low.ToString()))
            {
                shareInfo.level = SharesLevel.low;
            }
            else
            {
                shareInfo.level = SharesLevel.custom;
                shareInfo.shares = int.Parse(val);
            }

            alloc.shares = shareInfo;

            return alloc;
        }

        /// <summary>
        /// Renames the VM through a server task and waits. On failure it logs both names and
        /// returns false, and an exception also logs its message, full text and stack trace.
        /// </summary>
        public bool changeNameVM(VM vm, string newName)
        {
            var task = "";

            try
            {
                task = ut.WaitForTask(_service.Rename_Task(vm.mor, newName));
                if (task.Equals("sucess"))
                {
                    Utility.SystemLog.printLog("Virtual machine : [" + newName + "] GOOD : Virtual Machine  correct renamed  ");
                    return true;
                }
                Utility.SystemLog.printLog("SORRY : Can't rename the Virtual Machine [" + vm.Name + "] in [" + newName + "]");
                return false;
            }
            catch (Exception e)
            {
                Utility.SystemLog.printLog("SORRY : Can't rename the Virtual Machine [" + vm.Name + "] in [" + newName + "]");
                Utility.SystemLog.printLog(e.Message);
                Utility.SystemLog.printLog(e.ToString());
                Utility.SystemLog.printLog(e.StackTrace);
                return false;
            }
        }

        #endregion
    }
}
