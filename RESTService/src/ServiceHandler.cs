using System.Collections.Generic;

namespace RESTService
{
    /// <summary>
    /// The services of the host, in the order they were registered; safe from several threads.
    /// </summary>
    public static class ServiceHandler
    {
        private static readonly object _lock = new object();
        private static readonly List<IRESTService> _services = new List<IRESTService>();

        public static void RegisterService(IRESTService service)
        {
            lock (_lock)
            {
                _services.Add(service);
            }
        }

        /// <summary>
        /// A copy of the registered services, so a request in progress does not see a service
        /// registered meanwhile.
        /// </summary>
        internal static IRESTService[] GetServices()
        {
            lock (_lock)
            {
                return _services.ToArray();
            }
        }
    }
}
