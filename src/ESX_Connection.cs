using System;
using System.Net;
using Vim25Api;
using System.Collections.Generic;

namespace vSphereNodeManager
{
    using static Utility;

    /// <summary>
    /// The service, service content and cached references are static, so every instance shares one
    /// session; connecting through any instance logs out and replaces the session of the others.
    /// _svcRef and _state stay per instance.
    /// </summary>
    public class ESX_Connection
    {
        private static VimService _service;
        private static ServiceContent _sic;
        protected ManagedObjectReference _svcRef = null;
        protected ConnectionState _state = ConnectionState.Disconnected;

        private static ManagedObjectReference _propCol;
        private static ManagedObjectReference _rootFolder;
        private static ManagedObjectReference _datacenter;

        private Datacenter datacenter;

        // Custom event: this will be triggered once the client is connected to Virtual Center Server
        public event ConnectionEventHandler AfterConnect;

        public ESX_Connection()
        { }

        public void openConnection(string hostName, string userName, string password)
        {
            // This replaces the process-wide ServicePointManager certificate policy, so it affects
            // every HTTPS request in the application domain, not only this connection.
            CreateServiceRef("ServiceInstance");

            string urlToConnect = "https://";

            if (hostName.Contains("http://") || hostName.Contains("https://"))
            {
                urlToConnect = hostName + "/sdk/vimService";
            }
            else
            {
                urlToConnect = urlToConnect + hostName + "/sdk/vimService";
            }
            SystemLog.printLog("You're going to connect to: " + urlToConnect);
            try
            {
                connect(urlToConnect, userName, password);
            }

            catch (Exception ex)
            {
                // The static session is torn down before rethrowing, so a failed attempt leaves no
                // half-open service for the other instances to use.
                SystemLog.printLog("ATTENTION!!!! You have the following connection error : " + ex.Message);
                // Clean up dangling _service
                if (_service != null)
                {
                    _service.Dispose();
                    _service = null;
                }
                _sic = null;
                throw ex;
            }
        }

        /// <summary>
        /// The method connect to the VMware Server or ESX Server, passing the needed parameters as inputs.
        /// </summary>
        /// <param name="url"> It is the uniform resource locator: basically it is a reference that specifies a web resource's location on a computer network and a mechanism for retrieving it, 
        /// in a word it is a web address </param>
        /// <param name="userName">It is the vSphere's username needed for the authentication</param>
        /// <param name="password">It is the vSphere's password needed for the authentication</param>
        private void connect(string url, string userName, string password)
        {
            //If a service already exists, let's clean it up
            if (_service != null)
            {
                try
                {
                    SystemLog.printLog("Service is not null, I force a disconnect...");
                    // If this logout throws, the old static references are not cleared here. The
                    // assignments below overwrite _service and _sic, but _propCol, _rootFolder and
                    // _datacenter keep their old values until the service content arrives.
                    _service.Logout(_sic.sessionManager); //Trying to logout
                    _state = ConnectionState.Disconnected;
                    _service = null;
                    _sic = null;
                    _propCol = null;
                    _rootFolder = null;
                    _datacenter = null;
                    SystemLog.printLog("Forced disconnection executed.");
                }
                catch (Exception ex)
                {
                    SystemLog.printLog("Service is not null but You can't disconnect!" + ex.Message);
                }
            }
            //Create the service
            _service = new VimService();
            _service.Url = url;
            // 600000 ms is a 10-minute timeout for each SOAP call.
            _service.Timeout = 600000;

            //Here I create the cookie's container
            _service.CookieContainer = new CookieContainer();
            try
            {
                // The service content must come first, because it supplies the session manager
                // used for login and the property collector and root folder used by the helper
                // classes.
                _sic = _service.RetrieveServiceContent(_svcRef);
                _propCol = _sic.propertyCollector;
                _rootFolder = _sic.rootFolder;

            }
            catch (Exception ex)
            {
                SystemLog.printLog("Service content not found: " + ex.Message);

                // Cleanup
                _service.Dispose();
                _service = null;
                _sic = null;
                _propCol = null;
                _rootFolder = null;
                _datacenter = null;
                _svcRef = null;

                _state = ConnectionState.Disconnected;

                throw ex;
            }

            // Login if we have a session manager
            if (_sic.sessionManager != null)
            {
                try
                {
                    _service.Login(_sic.sessionManager, userName, password, null);
                    _state = ConnectionState.Connected;
                }
                catch (Exception ex)
                {
                    SystemLog.printLog("ATTENTION!!! Login Error: " + ex.Message);

                    // Cleanup
                    _service.Dispose();
                    _service = null;
                    _sic = null;
                    _propCol = null;
                    _rootFolder = null;
                    _datacenter = null;
                    _svcRef = null;
                    _state = ConnectionState.Disconnected;

                    throw ex;
                }
            }


            // Call the AfterConnect event to notify the WinForms client
            if (AfterConnect != null)
                AfterConnect(this, new ConnectionEventArgs());
        }

        public void disconnect()
        {
            SystemLog.printLog("LOGGING OUT...");
            try
            {
                // If there is no open service, this call throws. The exception is caught and only
                // _state is reset, so the static service and content stay in place.
                _service.Logout(_sic.sessionManager);
                SystemLog.printLog("LOGGED OUT ");
                _state = ConnectionState.Disconnected;
                _service = null;
                _sic = null;
                _propCol = null;
                _rootFolder = null;
                _datacenter = null;
                _svcRef = null;

                _datacenter = null;
            }
            catch (Exception ex)
            {
                SystemLog.printLog("ATTENTION!!!! Can't LOG OUT!!!! " + ex.Message);
                _state = ConnectionState.Disconnected;
            }
        }

        /// <summary>
        /// This reports only the last recorded state. It does not check whether the server session
        /// is still valid.
        /// </summary>
        public bool isConnected()
        {
            if (_state == ConnectionState.Disconnected) return false;

            return true;

        }

        public VimService getService()
        {
            return _service;
        }

        private void CreateServiceRef(String svcRefVal)
        {
            ServicePointManager.CertificatePolicy = new CertPolicy();

            _svcRef = new ManagedObjectReference();
            _svcRef.type = "ServiceInstance";
            _svcRef.Value = svcRefVal;
        }

        /// <summary>
        /// This must run after a successful connect. On failure _datacenter becomes null, and the
        /// cached datacenter object from an earlier call is kept.
        /// </summary>
        public void initDatacenterMOR()
        {
            try
            {
                Collector col = new Collector(ref _service, ref _sic, _rootFolder);
                _datacenter = col.getDatacenterMor();
                datacenter = new Datacenter(ref _service, ref _sic, _datacenter);
            }
            catch (Exception e)
            {
                SystemLog.printLog(e.StackTrace);
                _datacenter = null;
            }
        }


        /// <summary>
        /// Get a Datacenter Object (we need only one because we are working with a SINGLE standalone esx)
        /// </summary>
        public Datacenter getDatacenter
        {
            get
            {
                // The first Datacenter built is cached for the life of this instance. If it is
                // built before initDatacenterMOR succeeds, it holds a null reference until
                // initDatacenterMOR replaces it.
                if (datacenter != null) return datacenter;
                else
                {
                    datacenter = new Datacenter(ref _service, ref _sic, _datacenter);
                    return datacenter;
                }
            }
        }

        public VM[] getVM()
        {
            List<VM> listVM = new List<VM>();
            Datacenter dtc = getDatacenter;
            // This is read outside the try, so a failure while fetching the datacenter reaches the
            // caller. A failure inside the try returns only the VMs collected so far.
            string dtcName = dtc.Name;
            try
            {
                Collector col = new Collector(ref _service, ref _sic, dtc.mor);

                ObjectContent[] arrayObjCnt = col.getVmObj();

                if (arrayObjCnt != null)
                {
                    for (int i = 0; i < arrayObjCnt.Length; i++)
                    {
                        ManagedObjectReference obj_mor = arrayObjCnt[i].obj;
                        // This relies on the datacenter field having been filled by the
                        // getDatacenter call above.
                        listVM.Add(new VM(ref _service, ref _sic, obj_mor, datacenter));

                    }
                }
            }
            catch (Exception e)
            {
                SystemLog.printLog(e.StackTrace);
            }
            return listVM.ToArray();
        }


        /// <summary>
        /// Gets the MOR held by a property of the given object.
        /// </summary>
        /// <param name="objMor"> The MOR of the object we would like to get the children (vmFolder, datastoreFolder, computeResource, hostFolder) </param>
        /// <param name="prop_Name"> If null I use "childEntity" as propName, otherwise I use the string you provide me </param>
        /// <returns> The MOR we get using prop_Name as Property of objMor: we get MOR with name -> prop_Name of objMor </returns>
        public ManagedObjectReference getMOR_Prop(ManagedObjectReference objMor, string prop_Name)
        {
            // A null objMor is the only case that throws. Any other failure, including a missing
            // property, is logged and returns null.
            if (objMor == null) throw new Exception("Need an Object Reference to get Contents from.");

            try
            {
                if (prop_Name == null) prop_Name = "childEntity";

                //adding childEntity property
                Collector col = new Collector(ref _service, ref _sic, objMor);

                ManagedObjectReference mor_reference = null;

                SystemLog.printLog("Requested object with property name: " + prop_Name);
                mor_reference = col.getMOR_Prop(prop_Name);

                if (mor_reference == null) throw new Exception("Did not find " + prop_Name + " in " + objMor.type);

                SystemLog.printLog("Retrieved:\n\t - value: " + mor_reference.Value +
                                    "\n\t - type: " + mor_reference.type);

                return mor_reference;
            }
            catch (Exception ex)
            {
                SystemLog.printLog("Error: " + ex.Message);
                return null;
            }

        }

        //Delegate for the connection established event
        public delegate void ConnectionEventHandler(object sender, ConnectionEventArgs e);
        public enum ConnectionState { Connected, Disconnected };

        //Creating the custom event arguments class based on the EventArgs class (inherit from it)
        public class ConnectionEventArgs : EventArgs
        {
            public ConnectionEventArgs()
            { }
        }


    }
}
