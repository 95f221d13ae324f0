// Stand-in for VMware's generated VimService proxy and for the ESX host behind it, a server that
// commands other machines and that can't be had here. At RetrieveServiceContent it reads one host
// from an XML file (the path in VIM25API_HOST_FILE, by default host.xml beside this assembly) and
// keeps it in memory; it answers only for that host's name, accepts only its user and password,
// and does the property collector's and the tasks' work on that host for real.
namespace Vim25Api
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Xml.Linq;

    public class VimService : IDisposable
    {
        /// <summary>
        /// One managed object of the host: its reference and its properties by dotted path.
        /// </summary>
        private class HostObject
        {
            public ManagedObjectReference Ref;
            public readonly Dictionary<string, object> Props = new Dictionary<string, object>();
        }

        private readonly Dictionary<string, HostObject> objects = new Dictionary<string, HostObject>();
        private HostObject hostSystem;
        private VirtualDevice[] defaultDevices;
        private string user, password;
        private bool loggedIn;
        private int lastId;

        public string Url { get; set; }
        public int Timeout { get; set; }
        public CookieContainer CookieContainer { get; set; }

        public void Dispose()
        {
            // Nothing to release: the host lives in memory only.
        }

        #region Sessions

        public ServiceContent RetrieveServiceContent(ManagedObjectReference _this)
        {
            if (_this == null || _this.type != "ServiceInstance")
                throw new InvalidOperationException("The request names no ServiceInstance.");
            var file = Environment.GetEnvironmentVariable("VIM25API_HOST_FILE") ??
                       Path.Combine(Path.GetDirectoryName(new Uri(typeof(VimService).Assembly.CodeBase).LocalPath), "host.xml");
            var host = XElement.Load(file);
            Uri uri;
            if (!Uri.TryCreate(Url, UriKind.Absolute, out uri) ||
                !string.Equals(uri.Host, (string) host.Attribute("name"), StringComparison.OrdinalIgnoreCase))
                throw new WebException("Unable to connect to the remote server", WebExceptionStatus.ConnectFailure);
            load(host);
            return new ServiceContent
            {
                rootFolder = find("ha-folder-root").Ref,
                propertyCollector = add("PropertyCollector", "ha-property-collector").Ref,
                sessionManager = add("SessionManager", "ha-sessionmgr").Ref
            };
        }

        /// <summary>
        /// Returns nothing and ignores locale, where vSphere's Login returns the new UserSession
        /// and uses locale for its messages.
        /// </summary>
        public void Login(ManagedObjectReference _this, string userName, string password, string locale)
        {
            find(_this);
            if (userName != user || password != this.password)
                throw new InvalidOperationException("Cannot complete login due to an incorrect user name or password.");
            loggedIn = true;
        }

        public void Logout(ManagedObjectReference _this)
        {
            checkSession();
            loggedIn = false;
        }

        private void checkSession()
        {
            if (!loggedIn) throw new InvalidOperationException("The session is not authenticated.");
        }

        #endregion

        #region Inventory

        private HostObject add(string type, string id, params object[] pathsAndValues)
        {
            var obj = new HostObject { Ref = new ManagedObjectReference { type = type, Value = id } };
            for (var i = 0; i < pathsAndValues.Length; i += 2)
                obj.Props[(string) pathsAndValues[i]] = pathsAndValues[i + 1];
            objects[id] = obj;
            return obj;
        }

        private HostObject find(string id)
        {
            HostObject obj;
            if (!objects.TryGetValue(id, out obj))
                throw new InvalidOperationException("The object has already been deleted or has not been completely created.");
            return obj;
        }

        private HostObject find(ManagedObjectReference mor)
        {
            var obj = find(mor == null ? "" : mor.Value);
            if (obj.Ref.type != mor.type)
                throw new InvalidOperationException("The object has already been deleted or has not been completely created.");
            return obj;
        }

        private string newId(string prefix)
        {
            return prefix + "-" + ++lastId;
        }

        private void load(XElement host)
        {
            objects.Clear();
            user = (string) host.Attribute("user");
            password = (string) host.Attribute("password");
            var name = (string) host.Attribute("name");
            var hw = host.Element("hardware");
            var stats = host.Element("quickStats");
            var datastores = host.Elements("datastore").Select(d => add("Datastore", newId("datastore"),
                "name", (string) d.Attribute("name"), "summary.accessible", (bool) d.Attribute("accessible")).Ref).ToArray();
            var networks = host.Elements("network").Select(n => add("Network", newId("network"),
                "name", (string) n.Attribute("name")).Ref).ToArray();
            defaultDevices = host.Elements("defaultDevice").Select(d => new VirtualDevice
            {
                deviceInfo = new Description { label = (string) d.Attribute("label"), summary = (string) d.Attribute("summary") }
            }).ToArray();

            hostSystem = add("HostSystem", "ha-host", "name", name,
                "summary.hardware.vendor", (string) hw.Attribute("vendor"),
                "summary.hardware.model", (string) hw.Attribute("model"),
                "summary.hardware.cpuModel", (string) hw.Attribute("cpuModel"),
                "summary.hardware.numCpuPkgs", (short) (int) hw.Attribute("numCpuPkgs"),
                "summary.hardware.numCpuCores", (short) (int) hw.Attribute("numCpuCores"),
                "summary.hardware.cpuMhz", (int) hw.Attribute("cpuMhz"),
                "summary.hardware.memorySize", (long) hw.Attribute("memorySize"),
                "summary.quickStats.overallCpuUsage", (int) stats.Attribute("overallCpuUsage"),
                "summary.quickStats.overallMemoryUsage", (int) stats.Attribute("overallMemoryUsage"),
                "datastore", datastores);
            var computeResource = add("ComputeResource", "ha-compute-res", "name", name,
                "resourcePool", add("ResourcePool", "ha-root-pool", "name", "Resources").Ref,
                "host", new[] {hostSystem.Ref},
                "environmentBrowser", add("EnvironmentBrowser", "ha-env-browser").Ref);
            var vmFolder = add("Folder", "ha-folder-vm", "name", "vm", "childEntity", new ManagedObjectReference[0]);
            var datacenter = add("Datacenter", "ha-datacenter", "name", (string) host.Attribute("datacenter"),
                "hostFolder", add("Folder", "ha-folder-host", "name", "host", "childEntity", new[] {computeResource.Ref}).Ref,
                "networkFolder", add("Folder", "ha-folder-network", "name", "network", "childEntity", networks).Ref,
                "vmFolder", vmFolder.Ref);
            add("Folder", "ha-folder-root", "name", "Datacenters", "childEntity", new[] {datacenter.Ref});

            foreach (var x in host.Elements("vm"))
            {
                var spec = new VirtualMachineConfigSpec
                {
                    name = (string) x.Attribute("name"),
                    annotation = (string) x.Attribute("annotation"),
                    memoryMB = (long) x.Attribute("memoryMB"),
                    memoryMBSpecified = true,
                    numCPUs = (int) x.Attribute("numCPUs"),
                    numCPUsSpecified = true,
                    files = new VirtualMachineFileInfo {vmPathName = "[" + (string) x.Attribute("datastore") + "]"}
                };
                var devices = new List<VirtualDevice> {new VirtualLsiLogicController()};
                devices.AddRange(x.Elements("disk").Select(d => new VirtualDisk
                {
                    capacityInKB = (long) d.Attribute("capacityInKB"),
                    backing = new VirtualDiskFlatVer2BackingInfo {fileName = spec.files.vmPathName, diskMode = "persistent"}
                }));
                devices.AddRange(x.Elements("nic").Select(n =>
                {
                    var nic = (VirtualDevice) Activator.CreateInstance(Type.GetType("Vim25Api." + (string) n.Attribute("type")));
                    nic.backing = new VirtualEthernetCardNetworkBackingInfo {deviceName = (string) n.Attribute("network")};
                    return nic;
                }));
                spec.deviceChange = devices.Select(d => new VirtualDeviceConfigSpec {device = d}).ToArray();

                var vm = createVm(vmFolder, spec);
                vm.Props["config.uuid"] = (string) x.Attribute("uuid");
                vm.Props["config.alternateGuestName"] = (string) x.Attribute("guestOS");
                vm.Props["config.version"] = (string) x.Attribute("version");
                vm.Props["runtime.powerState"] = Enum.Parse(typeof(VirtualMachinePowerState), (string) x.Attribute("powerState"));
                vm.Props["summary.quickStats.overallCpuUsage"] = (int?) x.Attribute("overallCpuUsage") ?? 0;
                vm.Props["summary.quickStats.guestMemoryUsage"] = (int?) x.Attribute("guestMemoryUsage") ?? 0;
                vm.Props["summary.quickStats.hostMemoryUsage"] = (int?) x.Attribute("hostMemoryUsage") ?? 0;
            }
        }

        #endregion

        #region Property collector

        public ObjectContent[] RetrieveProperties(ManagedObjectReference _this, PropertyFilterSpec[] specSet)
        {
            checkSession();
            var contents = new List<ObjectContent>();
            foreach (var filter in specSet)
            {
                var named = new Dictionary<string, TraversalSpec>();
                foreach (var objectSpec in filter.objectSet)
                    nameSpecs(objectSpec.selectSet, named);
                var found = new List<HostObject>();
                foreach (var objectSpec in filter.objectSet)
                {
                    var start = find(objectSpec.obj);
                    walk(start, objectSpec.selectSet, named, found);
                    // With skip set, the start object is walked through but not reported.
                    if (objectSpec.skip) found.Remove(start);
                }
                foreach (var obj in found)
                    foreach (var propertySpec in filter.propSet.Where(p => p.type == obj.Ref.type))
                    {
                        var paths = propertySpec.all ? obj.Props.Keys.ToArray() : propertySpec.pathSet ?? new string[0];
                        contents.Add(new ObjectContent
                        {
                            obj = obj.Ref,
                            propSet = paths.Where(obj.Props.ContainsKey)
                                .Select(p => new DynamicProperty {name = p, val = obj.Props[p]}).ToArray()
                        });
                    }
            }
            return contents.ToArray();
        }

        /// <summary>
        /// Indexes the TraversalSpecs by name, so that a SelectionSpec that only names one stands for it.
        /// </summary>
        private static void nameSpecs(SelectionSpec[] selectSet, Dictionary<string, TraversalSpec> named)
        {
            foreach (var traversal in (selectSet ?? new SelectionSpec[0]).OfType<TraversalSpec>())
            {
                if (traversal.name != null)
                {
                    if (named.ContainsKey(traversal.name)) continue;
                    named[traversal.name] = traversal;
                }
                nameSpecs(traversal.selectSet, named);
            }
        }

        private void walk(HostObject obj, SelectionSpec[] selectSet, Dictionary<string, TraversalSpec> named, List<HostObject> found)
        {
            if (found.Contains(obj)) return;
            found.Add(obj);
            foreach (var selection in selectSet ?? new SelectionSpec[0])
            {
                var traversal = selection as TraversalSpec ?? named[selection.name];
                object target;
                if (traversal.type != obj.Ref.type || !obj.Props.TryGetValue(traversal.path, out target)) continue;
                foreach (var mor in target as ManagedObjectReference[] ?? new[] {(ManagedObjectReference) target})
                    walk(find(mor), traversal.selectSet, named, found);
            }
        }

        #endregion

        #region Environment browser

        public ConfigTarget QueryConfigTarget(ManagedObjectReference _this, ManagedObjectReference host)
        {
            checkSession();
            find(_this);
            return new ConfigTarget
            {
                datastore = ((ManagedObjectReference[]) hostSystem.Props["datastore"]).Select(find).Select(d =>
                    new VirtualMachineDatastoreInfo
                    {
                        datastore = new DatastoreSummary
                        {
                            datastore = d.Ref, name = (string) d.Props["name"], accessible = (bool) d.Props["summary.accessible"]
                        }
                    }).ToArray()
            };
        }

        /// <summary>
        /// Ignores key and host and always gives the devices read from the file, where vSphere
        /// gives the options of the hardware version that key names.
        /// </summary>
        public VirtualMachineConfigOption QueryConfigOption(ManagedObjectReference _this, string key, ManagedObjectReference host)
        {
            checkSession();
            find(_this);
            return new VirtualMachineConfigOption {defaultDevice = defaultDevices};
        }

        #endregion

        #region Tasks

        /// <summary>
        /// Runs the change at once and returns a Task whose info.state tells how it ended.
        /// </summary>
        private ManagedObjectReference task(Action change)
        {
            // The change runs before the task is returned, so info.state is already final; vSphere
            // runs tasks in the background, where a first read may still find them queued or
            // running.
            var task = add("Task", newId("task"));
            try
            {
                change();
                task.Props["info.state"] = TaskInfoState.success;
            }
            catch (Exception e)
            {
                task.Props["info.state"] = TaskInfoState.error;
                task.Props["info.error"] = new LocalizedMethodFault {localizedMessage = e.Message};
            }
            return task.Ref;
        }

        private HostObject virtualMachine(ManagedObjectReference mor)
        {
            checkSession();
            return find(mor);
        }

        private static void requireState(HostObject vm, params VirtualMachinePowerState[] allowed)
        {
            var state = (VirtualMachinePowerState) vm.Props["runtime.powerState"];
            if (!allowed.Contains(state))
                throw new InvalidOperationException("The attempted operation cannot be performed in the current state (" + state + ").");
        }

        private static void setState(HostObject vm, VirtualMachinePowerState state, params VirtualMachinePowerState[] allowed)
        {
            requireState(vm, allowed);
            vm.Props["runtime.powerState"] = state;
        }

        public ManagedObjectReference PowerOnVM_Task(ManagedObjectReference _this, ManagedObjectReference host)
        {
            var vm = virtualMachine(_this);
            return task(() => setState(vm, VirtualMachinePowerState.poweredOn,
                VirtualMachinePowerState.poweredOff, VirtualMachinePowerState.suspended));
        }

        public ManagedObjectReference PowerOffVM_Task(ManagedObjectReference _this)
        {
            var vm = virtualMachine(_this);
            return task(() => setState(vm, VirtualMachinePowerState.poweredOff, VirtualMachinePowerState.poweredOn));
        }

        public ManagedObjectReference SuspendVM_Task(ManagedObjectReference _this)
        {
            var vm = virtualMachine(_this);
            return task(() => setState(vm, VirtualMachinePowerState.suspended, VirtualMachinePowerState.poweredOn));
        }

        public ManagedObjectReference Destroy_Task(ManagedObjectReference _this)
        {
            var vm = virtualMachine(_this);
            return task(() =>
            {
                requireState(vm, VirtualMachinePowerState.poweredOff, VirtualMachinePowerState.suspended);
                var folder = find((ManagedObjectReference) vm.Props["parent"]);
                folder.Props["childEntity"] = children(folder).Where(c => c != vm).Select(c => c.Ref).ToArray();
                objects.Remove(vm.Ref.Value);
            });
        }

        public ManagedObjectReference Rename_Task(ManagedObjectReference _this, string newName)
        {
            var vm = virtualMachine(_this);
            return task(() =>
            {
                checkName(find((ManagedObjectReference) vm.Props["parent"]), newName, vm);
                vm.Props["name"] = newName;
            });
        }

        /// <summary>
        /// Ignores pool and host, where vSphere places the new VM in the given resource pool.
        /// </summary>
        public ManagedObjectReference CreateVM_Task(ManagedObjectReference _this, VirtualMachineConfigSpec config,
                                                    ManagedObjectReference pool, ManagedObjectReference host)
        {
            checkSession();
            var folder = find(_this);
            return task(() => createVm(folder, config));
        }

        public ManagedObjectReference ReconfigVM_Task(ManagedObjectReference _this, VirtualMachineConfigSpec spec)
        {
            var vm = virtualMachine(_this);
            return task(() => reconfigure(vm, spec));
        }

        private IEnumerable<HostObject> children(HostObject folder)
        {
            return ((ManagedObjectReference[]) folder.Props["childEntity"]).Select(find);
        }

        private void checkName(HostObject folder, string name, HostObject self)
        {
            if (string.IsNullOrWhiteSpace(name))
                throw new InvalidOperationException("A specified parameter was not correct: name");
            if (children(folder).Any(c => c != self && (string) c.Props["name"] == name))
                throw new InvalidOperationException("The name '" + name + "' already exists.");
        }

        /// <summary>
        /// Turns "[datastore]" into "[datastore] vm/vm" plus the suffix; a full path stays as it is.
        /// </summary>
        private static string filePath(string path, string vmName, string suffix)
        {
            return path.EndsWith("]") ? path + " " + vmName + "/" + vmName + suffix : path;
        }

        private HostObject createVm(HostObject folder, VirtualMachineConfigSpec spec)
        {
            checkName(folder, spec.name, null);
            var vm = add("VirtualMachine", newId("vm"), "name", spec.name, "parent", folder.Ref,
                "config.uuid", Guid.NewGuid().ToString(), "config.alternateGuestName", "", "config.version", "vmx-07",
                "config.modified", DateTime.Now, "runtime.powerState", VirtualMachinePowerState.poweredOff,
                "summary.config.vmPathName", filePath(spec.files.vmPathName, spec.name, ".vmx"),
                "summary.quickStats.overallCpuUsage", 0, "summary.quickStats.guestMemoryUsage", 0,
                "summary.quickStats.hostMemoryUsage", 0,
                "config.memoryAllocation.reservation", 0L, "config.memoryAllocation.limit", -1L,
                "config.memoryAllocation.shares.level", SharesLevel.normal,
                "config.cpuAllocation.reservation", 0L, "config.cpuAllocation.limit", -1L,
                "config.cpuAllocation.shares.level", SharesLevel.normal);
            if (spec.annotation != null) vm.Props["summary.config.annotation"] = spec.annotation;

            var devices = new List<VirtualDevice>();
            foreach (var change in (spec.deviceChange ?? new VirtualDeviceConfigSpec[0]).Where(c => c != null))
            {
                var device = change.device;
                var disk = device as VirtualDisk;
                var kind = disk != null ? "Hard disk " : device is VirtualEthernetCard ? "Network adapter " : "SCSI controller ";
                var count = devices.Count(d => d.deviceInfo.label.StartsWith(kind));
                string summary;
                if (disk != null)
                {
                    var backing = (VirtualDiskFlatVer2BackingInfo) disk.backing;
                    backing.fileName = filePath(backing.fileName, spec.name, count == 0 ? ".vmdk" : "_" + count + ".vmdk");
                    summary = disk.capacityInKB.ToString("N0", CultureInfo.InvariantCulture) + " KB";
                }
                else if (device is VirtualEthernetCard)
                    summary = ((VirtualEthernetCardNetworkBackingInfo) device.backing).deviceName;
                else
                    summary = "LSI Logic";
                device.deviceInfo = new Description {label = kind + (kind == "SCSI controller " ? count : count + 1), summary = summary};
                devices.Add(device);
            }
            vm.Props["config.hardware.device"] = devices.ToArray();

            reconfigure(vm, spec);
            folder.Props["childEntity"] = children(folder).Select(c => c.Ref).Concat(new[] {vm.Ref}).ToArray();
            return vm;
        }

        private static int number(HostObject vm, string path)
        {
            object value;
            return vm.Props.TryGetValue(path, out value) ? Convert.ToInt32(value) : 0;
        }

        private void reconfigure(HostObject vm, VirtualMachineConfigSpec spec)
        {
            if (spec.memoryMBSpecified) vm.Props["summary.config.memorySizeMB"] = (int) spec.memoryMB;
            if (spec.numCPUsSpecified) vm.Props["summary.config.numCpu"] = spec.numCPUs;
            var cpus = number(vm, "summary.config.numCpu");
            vm.Props["summary.runtime.maxCpuUsage"] = cpus * (int) hostSystem.Props["summary.hardware.cpuMhz"];
            allocate(vm, "config.memoryAllocation", spec.memoryAllocation, 5, number(vm, "summary.config.memorySizeMB"));
            allocate(vm, "config.cpuAllocation", spec.cpuAllocation, 500, cpus);
        }

        /// <summary>
        /// Applies what the allocation specifies, then gives a share level its count: low, normal and
        /// high are one, two and four times lowPerUnit for each MB of memory or each virtual CPU.
        /// </summary>
        private static void allocate(HostObject vm, string path, ResourceAllocationInfo alloc, int lowPerUnit, int units)
        {
            if (alloc != null)
            {
                if (alloc.limitSpecified) vm.Props[path + ".limit"] = alloc.limit;
                if (alloc.reservationSpecified) vm.Props[path + ".reservation"] = alloc.reservation;
                if (alloc.shares != null)
                {
                    vm.Props[path + ".shares.level"] = alloc.shares.level;
                    vm.Props[path + ".shares.shares"] = alloc.shares.shares;
                }
            }
            var level = (SharesLevel) vm.Props[path + ".shares.level"];
            if (level != SharesLevel.custom)
                vm.Props[path + ".shares.shares"] = units * lowPerUnit * (level == SharesLevel.low ? 1 : level == SharesLevel.normal ? 2 : 4);
        }

        #endregion
    }
}
