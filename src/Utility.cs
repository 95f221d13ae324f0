namespace vSphereNodeManager
{
    using System;
    using System.Net;
    using System.Security.Cryptography.X509Certificates;
    using System.Threading;
    using Vim25Api;

    /// <summary>
    /// Waits for server tasks, and holds the log and the certificate policy that the other classes use.
    /// </summary>
    public class Utility
    {
        private VimService _service;
        private ServiceContent _sic;

        public Utility(ref VimService service, ref ServiceContent sic)
        {
            _service = service;
            _sic = sic;
        }

        /// <summary>
        /// Reads the task's info.state until it is success or error. Returns "sucess" for success,
        /// else the message of info.error.
        /// </summary>
        public string WaitForTask(ManagedObjectReference task)
        {
            var col = new Collector(ref _service, ref _sic, task);
            while (true)
            {
                var info = col.getProperties(new[] {"info.state", "info.error"});
                var state = (TaskInfoState) info[0];
                if (state == TaskInfoState.success) return "sucess";
                if (state == TaskInfoState.error) return ((LocalizedMethodFault) info[1]).localizedMessage;
                Thread.Sleep(500);
            }
        }

        public class SystemLog
        {
            /// <summary>
            /// Writes one time-stamped line to standard output.
            /// </summary>
            public static void printLog(string message)
            {
                Console.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + message);
            }
        }

        /// <summary>
        /// Accepts the host's certificate, which an ESX host signs itself.
        /// </summary>
        public class CertPolicy : ICertificatePolicy
        {
            public bool CheckValidationResult(ServicePoint srvPoint, X509Certificate certificate, WebRequest request,
                                              int certificateProblem)
            {
                return true;
            }
        }
    }
}
