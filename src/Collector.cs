/*
 * Reads properties of one vSphere managed object and finds objects below it through a shared
 * property collector. The constructor stores the service, the object reference and the collector
 * taken from the service content. getObjectContent asks the service for chosen property paths of
 * that object. getProperties lines the answers up with the requested paths. The property and
 * reference helpers build on getProperties. getObjects takes a different route: it walks folders
 * down from the stored object and returns every object of a given type.
 */
using System;
namespace vSphereNodeManager
{
    public class Collector
    {
        /// <summary>
        /// Object whose properties are read, and the point where the getObjects traversal starts;
        /// set only by the constructor.
        /// </summary>
        Vim25Api.ManagedObjectReference mor;
        private Vim25Api.VimService _service;
        private Vim25Api.ServiceContent _sic;
        /// <summary>
        /// Property collector copied from the service content at construction; every
        /// RetrieveProperties call here is made against it.
        /// </summary>
        private Vim25Api.ManagedObjectReference propCol;

        public Collector(ref Vim25Api.VimService service, ref Vim25Api.ServiceContent sic, Vim25Api.ManagedObjectReference mor)
        {
            this._service = service;
            this.mor = mor;
            this._sic = sic;
            this.propCol = sic.propertyCollector;
        }

        /// <summary>
        /// Returns the property collector reference, not the inspected object; getProperties uses
        /// it only as a null check.
        /// </summary>
        public Vim25Api.ManagedObjectReference MOR
        {
            get
            {
                return this.propCol;
            }
        }

        /// <summary>
        /// One path gives getProperties one slot, so the loop runs once and mors becomes the
        /// reference array held in that property, replacing the array allocated above.
        /// </summary>
        public Vim25Api.ManagedObjectReference[] getMORsfromProp(String prop)
        {
            object[] objs = getProperties(new string[] { prop });
            Vim25Api.ManagedObjectReference[] mors = new Vim25Api.ManagedObjectReference[objs.Length];
            for (int i = 0; i < objs.Length; i++)
            {
                mors = (Vim25Api.ManagedObjectReference[])objs[i];
            }
            return mors;
        }

        /// <summary>
        /// Each returned value fills one slot. A single reference is kept as it is. Any other value
        /// is cast to a reference array and only its first element is kept. For example, with paths
        /// A and B, where B holds three references, the result is [A, first of B]. A null value
        /// makes GetType throw, and a value of another type makes the cast throw; neither is caught
        /// here.
        /// </summary>
        public Vim25Api.ManagedObjectReference[] getMORsfromProps(String[] prop)
        {
            object[] objs = getProperties(prop);
            Vim25Api.ManagedObjectReference[] mors = new Vim25Api.ManagedObjectReference[objs.Length];
            for (int i = 0; i < objs.Length; i++)
            {
                if (objs[i].GetType().ToString() == "Vim25Api.ManagedObjectReference")
                {
                    mors[i] = (Vim25Api.ManagedObjectReference)objs[i];
                }
                else
                {
                    Utility.SystemLog.printLog("exception");
                    Vim25Api.ManagedObjectReference[] max = (Vim25Api.ManagedObjectReference[])objs[i];
                    mors[i] = max[0];
                }
            }
            return mors;
        }

        /// <summary>
        /// A null path defaults to "childEntity". The method returns null when getProperties gives
        /// nothing or the value is null, and otherwise returns the reference itself or the first
        /// element of a reference array.
        /// </summary>
        public Vim25Api.ManagedObjectReference getMOR_Prop(String prop)
        {
            if (prop == null)
                prop = "childEntity";
            object[] objs = getProperties(new string[] { prop });
            if (objs == null || objs[0] == null)
                return null;
            Vim25Api.ManagedObjectReference morchild;
            if (objs[0].GetType().ToString() == "Vim25Api.ManagedObjectReference")
            {
                morchild = (Vim25Api.ManagedObjectReference)objs[0];
            }
            else
            {
                Vim25Api.ManagedObjectReference[] max = (Vim25Api.ManagedObjectReference[])objs[0];
                morchild = max[0];
            }
            return morchild;
        }

        /// <summary>
        /// Returns the first Datacenter found under the stored object; an empty result makes
        /// projs[0] throw.
        /// </summary>
        public Vim25Api.ManagedObjectReference getDatacenterMor()
        {
            Vim25Api.ObjectContent[] projs = getObjects("Datacenter");
            return projs[0].obj;
        }

        public Vim25Api.ObjectContent[] getDeviceObj()
        {            
            return getObjects("VirtualDevice");
        }

        public Vim25Api.ObjectContent[] getVmObj()
        {
            return getObjects("VirtualMachine");
        }

        /// <summary>
        /// Builds one filter from a type to collect, a start object and traversal specs, and sends
        /// it to the property collector in a single call.
        /// </summary>
        public Vim25Api.ObjectContent[] getObjects(string objectType)
        {
            Vim25Api.PropertySpec pSpec = new Vim25Api.PropertySpec();
            pSpec.type = objectType;
            Vim25Api.SelectionSpec ss = new Vim25Api.SelectionSpec();
            ss.name = "folderchildEntity";
            Vim25Api.TraversalSpec rpts = new Vim25Api.TraversalSpec();
            rpts.type = "Folder";
            rpts.path = "childEntity";
            // The traversal takes the name that ss points at, which makes it recursive: after
            // following childEntity out of a Folder, it is applied again to each child that is a
            // Folder, so nested folders are walked to any depth.
            rpts.name = ss.name;
            rpts.selectSet = new Vim25Api.SelectionSpec[] { ss };

            Vim25Api.ObjectSpec oSpec = new Vim25Api.ObjectSpec();
            oSpec.obj = this.mor;
            // The start object is not reported itself; only objects reached by the traversal and
            // matching objectType are returned.
            oSpec.skip = true;
            oSpec.selectSet = new Vim25Api.SelectionSpec[] { rpts };

            // For virtual machines the walk first goes from a Datacenter into its vmFolder, then
            // applies the recursive folder walk. This replaces the selectSet set above, so the
            // direct folder walk from the start object is not used.
            if (objectType == "VirtualMachine")
            {
                Vim25Api.TraversalSpec tSpec = new Vim25Api.TraversalSpec();
                tSpec.type = "Datacenter";
                tSpec.path = "vmFolder";
                tSpec.selectSet = new Vim25Api.SelectionSpec[] { rpts };
                oSpec.selectSet = new Vim25Api.SelectionSpec[] { tSpec };
            }
            Vim25Api.PropertyFilterSpec pfSpec = new Vim25Api.PropertyFilterSpec();
            pfSpec.propSet = new Vim25Api.PropertySpec[] { pSpec };
            pfSpec.objectSet = new Vim25Api.ObjectSpec[] { oSpec };
            Vim25Api.ObjectContent[] ocs = this._service.RetrieveProperties(this.propCol, new Vim25Api.PropertyFilterSpec[] { pfSpec });
            return ocs;
        }

        /// <summary>
        /// Asks only for the listed paths (all is false) of the stored object itself, with no
        /// traversal. A failure is logged and null is returned.
        /// </summary>
        public Vim25Api.ObjectContent[] getObjectContent(string[] prop)
        {
            Vim25Api.ObjectContent[] ocs;
            try
            {
                Vim25Api.PropertySpec pSpec = new Vim25Api.PropertySpec();
                pSpec.all = false;
                pSpec.pathSet = prop;
                pSpec.type = this.mor.type;
                Vim25Api.PropertySpec[] pset = new Vim25Api.PropertySpec[] { pSpec };

                Vim25Api.ObjectSpec oSpec = new Vim25Api.ObjectSpec();
                oSpec.obj = this.mor;
                oSpec.skip = false;

                Vim25Api.ObjectSpec[] oSpecs = new Vim25Api.ObjectSpec[] { oSpec };

                Vim25Api.PropertyFilterSpec pfSpec = new Vim25Api.PropertyFilterSpec();
                pfSpec.propSet = pset;
                pfSpec.objectSet = oSpecs;
                ocs = this._service.RetrieveProperties(this.propCol, new Vim25Api.PropertyFilterSpec[] { pfSpec });
            }
            catch(Exception e)
            {
                Utility.SystemLog.printLog(e.StackTrace);
                ocs = null;
            }
            return ocs;
        }

        public object getPropertyObj(string prop)
        {
            string[] temp = {prop};
            return getProperties(temp)[0];
        }

        /// <summary>
        /// Returns one slot per requested path, in request order. A slot stays null when no
        /// returned property has that name, for example when getObjectContent failed and returned
        /// null. Any exception while matching is logged and null is returned.
        /// </summary>
        public object[] getProperties(string[] prop)
        {
            if (this.MOR == null)
            {
                return null;
            }

            object[] ret = new object[prop.Length];
            try
            {
                Vim25Api.ObjectContent[] ocs = getObjectContent(prop);
                if (ocs != null)
                {
                    for (int j = 0; j < ocs.Length; j++)
                    {
                        Vim25Api.ObjectContent oc = ocs[j];
                        Vim25Api.DynamicProperty[] dps = oc.propSet;
                        if (dps != null)
                        {
                            for (int i = 0; i < dps.Length; i++)
                            {
                                Vim25Api.DynamicProperty dp = dps[i];

                                // Matching is by exact path name. If a path is requested twice,
                                // both slots get the same value.
                                for (int cont = 0; cont < prop.Length; cont++)
                                    if(prop[cont].Equals(dp.name))
                                        ret[cont] = dp.val;
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Utility.SystemLog.printLog(e.StackTrace);
                return null;
            }

            return ret;
        }

        /// <summary>
        /// Always returns a string. A null result from getProperties, or a null value that cannot
        /// call ToString, throws inside the try; the method then logs it and returns "".
        /// </summary>
        public string getProperty(string prop)
        {
            string ret;
            try
            {
                String[] s = { prop };
                ret = getProperties(s)[0].ToString();
            }
            catch (Exception e)
            {
                Utility.SystemLog.printLog("getProperty Error on param " + prop + ": " + e.Message);
                ret = "";
            }
            return ret;
        }
    }
}
