/*
 * Wraps one virtual machine for the node manager. The constructor binds a Collector to the machine
 * and fills a map from short keys to vSphere property paths. It also reads the device list once.
 * Most getters fetch their value through Collector.getProperty on first use and cache it in a
 * Hashtable. The reservation, limit and usage getters refetch on every read and turn an empty
 * value into "0". The power methods start a task, wait for it through Utility.WaitForTask, and on
 * success refresh the cached status.
 */
namespace vSphereNodeManager
{
    using System;
    using System.Collections;
    using System.Collections.Generic;

    public class VM
    {
        private Vim25Api.VimService _service;
        private Vim25Api.ServiceContent _sic;
        /// <summary>
        /// Collector bound to this machine's reference; every property read goes through it.
        /// </summary>
        private Collector _propCol = null;
        public Vim25Api.ManagedObjectReference mor;
        /// <summary>
        /// Cache of fetched values keyed by propmap key; values are strings, "" when a read failed.
        /// </summary>
        private Hashtable properties = null;
        /// <summary>
        /// Maps the short keys used by the getters to the vSphere property paths that are fetched.
        /// </summary>
        private Dictionary<string, string> propmap = null;
        private Vim25Api.ManagedObjectReference datacenterMor;
        private String datacenter;
        private Datacenter parentDatacenter;
        private Utility ut;

        /// <summary>
        /// Starts as an empty array, so getDevices returns an empty result when the device read
        /// fails or returns nothing.
        /// </summary>
        private Vim25Api.VirtualDevice[] devs = new Vim25Api.VirtualDevice[0];

        public VM(ref Vim25Api.VimService service, ref Vim25Api.ServiceContent sic, Vim25Api.ManagedObjectReference vmMor, Datacenter dc)
        {
            _service = service;
            _sic = sic;
            this.mor = vmMor;
            this._propCol = new Collector(ref _service, ref _sic, this.mor);
            parentDatacenter = dc;
            this.datacenterMor = dc.mor;
            this.datacenter = dc.Name;

            // Any failure while building the map or reading devices is only logged, so the object
            // still gets built. If the device read fails, devs stays empty.
            try
            {

                this.properties = new Hashtable();

                this.propmap = new Dictionary<string, string>();
                this.propmap.Add("name", "name");
                this.propmap.Add("status", "runtime.powerState");
                this.propmap.Add("id", "config.uuid");
                this.propmap.Add("guestos", "config.alternateGuestName");
                this.propmap.Add("location", "summary.config.vmPathName");
                this.propmap.Add("version", "config.version");
                this.propmap.Add("memory", "summary.config.memorySizeMB");
                this.propmap.Add("memory_allocation", "config.memoryAllocation.shares.shares");
                this.propmap.Add("memory_reservation", "config.memoryAllocation.reservation");
                this.propmap.Add("memory_limit", "config.memoryAllocation.limit");
                this.propmap.Add("cpu_shares", "config.cpuAllocation.shares.shares");
                this.propmap.Add("cpu_reservation","config.cpuAllocation.reservation");
                this.propmap.Add("cpu_limit","config.cpuAllocation.limit");
                this.propmap.Add("processors", "summary.config.numCpu");
                this.propmap.Add("processors_usage", "summary.quickStats.overallCpuUsage");
                this.propmap.Add("maxcpu_usage", "summary.runtime.maxCpuUsage");
                this.propmap.Add("memoryguest_usage", "summary.quickStats.guestMemoryUsage");
                this.propmap.Add("memoryhost_usage", "summary.quickStats.hostMemoryUsage");
                this.propmap.Add("annotation", "summary.config.annotation");
                this.propmap.Add("modified", "config.modified");
                // Devices are read only here, so HD and VirtualNetwork report the hardware as it
                // was when the object was built.
                getVirtualDevices();
            }
            catch (Exception e)
            {
                Utility.SystemLog.printLog(e.Message);
                Utility.SystemLog.printLog(e.StackTrace);
            }
            // Created after the try, so the power methods have a Utility even when the map or
            // device read threw.
            ut = new Utility(ref service,ref sic);
        }

        private void updateAllProperties()
        {
            // Iterates over a copy because the loop removes and re-adds entries in properties, and
            // changing a Hashtable while enumerating it throws InvalidOperationException.
            foreach (DictionaryEntry de in new Hashtable(properties))
            {
                if (propmap.ContainsKey((String)de.Key))
                {
                    properties.Remove((String)de.Key);
                    updateProperty((String)de.Key);
                }
                else
                {
                    Utility.SystemLog.printLog("Can't update " + (String)de.Key + " because I don't know it");
                }
            }
        }
        /// <summary>
        /// Fetches one property by key and replaces its cached value.
        /// </summary>
        private void updateProperty(String key)
        {
            // The indexer throws KeyNotFoundException for a key missing from propmap; this happens
            // before the try, so the exception reaches the caller.
            String prop = this.propmap[key];

            if (prop != null)
            {
                try
                {
                    // The old entry is removed first because Hashtable.Add throws on a key that
                    // already exists.
                    if (this.properties.ContainsKey(key))
                        this.properties.Remove(key);
                    // getProperty catches its own failures and returns "", so a property the
                    // server did not return is cached as "".
                    this.properties.Add(key, this._propCol.getProperty(prop));
                }
                catch (Exception e)
                {
                    Utility.SystemLog.printLog("updateProperty key: [" + key + "] error: " + e.Message);
                }
            }
            else
            {
                Utility.SystemLog.printLog("updateProperty key: [" + key + "] error: unknown property");
            }
        }

        private void updateStatus()
        {
            this.updateProperty("status");
        }

        private void updateName()
        {
            this.updateProperty("name");
        }

        public Vim25Api.ManagedObjectReference MOR
        {
            get
            {
                return this.mor;
            }
        }

        public vSphereNodeManager.Datacenter Datacenter
        {
            get
            {
                return parentDatacenter;
            }
        }

        /// <summary>
        /// The first read fetches and caches the value; later reads return the cache until
        /// updateProperty replaces it. Status, Id, GuestOs, Annotation, Location, Version, Memory,
        /// MemoryAllocation, Processors and Cpu_Shares follow the same pattern. For Status, the
        /// power methods are what replace the cached value.
        /// </summary>
        public System.String Name
        {
            get
            {
                if (this.properties.ContainsKey("name"))
                {
                    return (System.String)this.properties["name"];
                }
                else
                {
                    // If updateProperty caught an exception before Add, the key is still missing
                    // and the Hashtable indexer returns null.
                    updateProperty("name");
                    return (System.String)this.properties["name"];
                }
            }
        }

        public System.String Status
        {
            get
            {
                // The cached status is replaced through updateStatus after a successful power on,
                // power off or suspend.
                if (this.properties.ContainsKey("status"))
                {
                    return (System.String)this.properties["status"];
                }
                else
                {
                    updateProperty("status");
                    return (System.String)this.properties["status"];
                }
            }
        }

        public System.String Id
        {
            get
            {
                if (this.properties.ContainsKey("id"))
                {
                    return (System.String)this.properties["id"];
                }
                else
                {
                    updateProperty("id");
                    return (System.String)this.properties["id"];
                }
            }
        }

        public System.String GuestOs
        {
            get
            {
                if (this.properties.ContainsKey("guestos"))
                {
                    return (System.String)this.properties["guestos"];
                }
                else
                {
                    updateProperty("guestos");
                    return (System.String)this.properties["guestos"];
                }
            }
        }

        public System.String Annotation
        {
            get
            {
                if (this.properties.ContainsKey("annotation"))
                {
                    return (System.String)this.properties["annotation"];
                }
                else
                {
                    updateProperty("annotation");
                    return (System.String)this.properties["annotation"];
                }
            }
        }
        public System.String Location
        {
            get
            {
                if (this.properties.ContainsKey("location"))
                {
                    return (System.String)this.properties["location"];
                }
                else
                {
                    updateProperty("location");
                    return (System.String)this.properties["location"];
                }
            }
        }

        public System.String Version
        {
            get
            {
                if (this.properties.ContainsKey("version"))
                {
                    return (System.String)this.properties["version"];
                }
                else
                {
                    updateProperty("version");
                    return (System.String)this.properties["version"];
                }
            }
        }

        public System.String Memory
        {
            get
            {
                if (this.properties.ContainsKey("memory"))
                {
                    return (System.String)this.properties["memory"];
                }
                else
                {
                    updateProperty("memory");
                    return (System.String)this.properties["memory"];
                }
            }
        }

        public System.String MemoryAllocation
        {
            get
            {
                if (this.properties.ContainsKey("memory_allocation"))
                {
                    return (System.String)this.properties["memory_allocation"];
                }
                else
                {
                    updateProperty("memory_allocation");
                    return (System.String)this.properties["memory_allocation"];
                }
            }
        }

        /// <summary>
        /// Refetches on every read instead of using the cache, and maps both null and "" to "0".
        /// For example, when the fetch fails, getProperty stores "" and this getter returns "0".
        /// Memory_Limit, MaxProcessors_usage, MemoryGuest_usage, MemoryHost_usage, Cpu_Reservation,
        /// Cpu_Limit and Processors_usage work the same way.
        /// </summary>
        public string Memory_Reservation
        {
            get
            {
                updateProperty("memory_reservation");
                if ((String)this.properties["memory_reservation"] == null || (String)this.properties["memory_reservation"] == "")
                    return "0";
                else
                    return (System.String)this.properties["memory_reservation"];
            }
        }

        public string Memory_Limit
        {
            get
            {
                updateProperty("memory_limit");
                if ((String)this.properties["memory_limit"] == null || (String)this.properties["memory_limit"] == "")
                    return "0";
                else
                    return (System.String)this.properties["memory_limit"];
            }
        }

        public string MaxProcessors_usage
        {
            get
            {
                updateProperty("maxcpu_usage");
                if ((String)this.properties["maxcpu_usage"] == null || (String)this.properties["maxcpu_usage"] == "")
                    return "0";
                else
                    return (System.String)this.properties["maxcpu_usage"];
            }
        }        

        public string MemoryGuest_usage
        {
            get
            {
                // Guest and host memory usage come from summary.quickStats, and the refetch means
                // each read asks the server again rather than reusing an earlier value.
                updateProperty("memoryguest_usage");
                if ((String)this.properties["memoryguest_usage"] == null || (String)this.properties["memoryguest_usage"] == "")
                    return "0";
                else
                    return (System.String)this.properties["memoryguest_usage"];
            }
        }

        public string MemoryHost_usage
        {
            get
            {
                updateProperty("memoryhost_usage");
                if ((String)this.properties["memoryhost_usage"] == null || (String)this.properties["memoryhost_usage"] == "")
                    return "0";
                else
                    return (System.String)this.properties["memoryhost_usage"];
            }
        }

        public System.String Processors
        {
            get
            {
                if (this.properties.ContainsKey("processors"))
                {
                    return (System.String)this.properties["processors"];
                }
                else
                {
                    updateProperty("processors");
                    return (System.String)this.properties["processors"];
                }
            }
        }

        public System.String Cpu_Shares
        {
            get
            {
                if (this.properties.ContainsKey("cpu_shares"))
                {
                    return (System.String)this.properties["cpu_shares"];
                }
                else
                {
                    updateProperty("cpu_shares");
                    return (System.String)this.properties["cpu_shares"];
                }
            }
        }

        public string Cpu_Reservation
        {
            get
            {
                updateProperty("cpu_reservation");
                if ((String)this.properties["cpu_reservation"] == null || (String)this.properties["cpu_reservation"] == "")
                    return "0";
                else
                    return (System.String)this.properties["cpu_reservation"];
            }
        }

        public string Cpu_Limit
        {
            get
            {
                updateProperty("cpu_limit");
                if ((String)this.properties["cpu_limit"] == null || (String)this.properties["cpu_limit"] == "")
                    return "0";
                else
                    return (System.String)this.properties["cpu_limit"];
            }
        }

        public string Processors_usage
        {
            get
            {
                // Reads summary.quickStats.overallCpuUsage on every call, like the other usage
                // getters.
                updateProperty("processors_usage");
                if ((String)this.properties["processors_usage"] == null || (String)this.properties["processors_usage"] == "")
                    return "0";
                else
                    return (System.String)this.properties["processors_usage"];
            }
        }

        /// <summary>
        /// Returns one [label, summary] string pair for each device of type VirtualDisk in the
        /// device list read at construction.
        /// </summary>
        public object[] HD
        {   
            get
            {
                return this.getDevices("VirtualDisk");
            }
        }

        /// <summary>
        /// Returns [label, summary] pairs for devices of exactly the two adapter types listed in
        /// getDevices; adapters of other types are not included.
        /// </summary>
        public object[] VirtualNetwork
        {
            get
            {
                return this.getDevices("VirtualNetwork");
            }
        }


        /// <summary>
        /// Success requires the string returned by WaitForTask to equal the literal compared below
        /// exactly. Any other string, or an exception, is logged and gives false. Only on success
        /// is the cached status refreshed, so Status reads the new power state.
        /// </summary>
        public bool powerOnVM()
        {
            try
            {
                String res = ut.WaitForTask(_service.PowerOnVM_Task(mor, null));
                if (res.Equals("sucess"))
                {
                    updateStatus();
                    Utility.SystemLog.printLog("Success! " + Name + " powered on.");
                    return true;
                }
                else
                {
                    Utility.SystemLog.printLog("Can't power on " + Name);
                    return false;
                }
            }
            catch (Exception e)
            {
                Utility.SystemLog.printLog("Can't power on " + Name + ": " + e.Message);
                return false;
            }
        }

        /// <summary>
        /// Same flow as powerOnVM, using the power-off task.
        /// </summary>
        public bool powerOffVM()
        {
            try
            {
                String res = ut.WaitForTask(_service.PowerOffVM_Task(mor));
                if (res.Equals("sucess"))
                {
                    updateStatus();
                    Utility.SystemLog.printLog("Success! " + Name + " powered off.");
                    return true;
                }
                else
                {
                    Utility.SystemLog.printLog("Can't power off " + Name);
                    return false;
                }
            }
            catch (Exception e)
            {
                Utility.SystemLog.printLog("Can't power off " + Name + ": " + e.Message);
                return false;
            }  
        }

        /// <summary>
        /// Same flow as powerOnVM, using the suspend task.
        /// </summary>
        public bool suspendVM()
        {
            try
            {
                String res = ut.WaitForTask(_service.SuspendVM_Task(mor));
                if (res.Equals("sucess"))
                {
                    updateStatus();
                    Utility.SystemLog.printLog("Success! " + Name + " suspended.");
                    return true;
                }
                else
                {
                    Utility.SystemLog.printLog("Can't suspend " + Name);
                    return false;
                }
            }
            catch (Exception e)
            {
                Utility.SystemLog.printLog("Can't suspend " + Name + ": " + e.Message);
                return false;
            }
        }

        /// <summary>
        /// Uses its own Collector to read config.hardware.device. The first property value of the
        /// first result is cast to the device array. When there is no result or no property, devs
        /// keeps its previous value.
        /// </summary>
        private void getVirtualDevices()
        {
            Collector getDevicesColletor = new Collector(ref _service, ref _sic, mor);
            Vim25Api.ObjectContent[] res = getDevicesColletor.getObjectContent(new string[] { "config.hardware.device" });
            //first element is the VM
            if (res != null && res.Length > 0)
            {
                Vim25Api.ObjectContent oc = res[0];
                Vim25Api.DynamicProperty[] dp = oc.propSet;
                if (dp != null && dp.Length > 0)
                {
                    this.devs = (Vim25Api.VirtualDevice[])dp[0].val;
                }
            }
        }

        /// <summary>
        /// Selects devices by comparing each device's ToString, which by default is the full type
        /// name, with up to two type names. An unknown device name keeps both finders at "#", which
        /// no full type name equals, so the result is empty.
        /// </summary>
        private object[] getDevices(String device)
        {
            String finder = "#";
            String finder2 = "#";
            switch (device)
            {
                case "VirtualDisk":
                    finder = "Vim25Api.VirtualDisk";
                    break;
                case "VirtualNetwork":
                    finder = "Vim25Api.VirtualE1000";
                    finder2 = "Vim25Api.VirtualPCNet32";
                    break;
            }

            List<object> devices = new List<object>();
            for (int i = 0; i < this.devs.Length; i++)
            {
                // Matching is by exact name, so only devices whose type is exactly one of the
                // finders are returned, and derived types are left out.
                if (this.devs[i].ToString() == finder || this.devs[i].ToString() == finder2)
                {
                    // Each match becomes a two-element string array holding the device's label and
                    // summary, in that order.
                    String[] single = { this.devs[i].deviceInfo.label, this.devs[i].deviceInfo.summary };
                    devices.Add(single);
                }
            }
            return devices.ToArray();
        }
    }
}
