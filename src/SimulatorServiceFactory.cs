using System;
using System.Collections.Generic;

namespace SimulatorService
{
    /// <summary>
    /// Singleton factory for creation of services that shares the same static parameterfile
    /// </summary>
    public class SimulatorServiceFactory
    {

        #region Constructors -------------------------------------------------

        /// <summary>
        /// Cannot be called from outside
        /// </summary>
        private SimulatorServiceFactory() { }

        #endregion ////////////////////////////////////////////////////////////////////////////////


        #region Public methods and properties --------------------------------

        /// <summary>
        /// Returns the singleton instance of the factory
        /// </summary>
        public static SimulatorServiceFactory Instance
        {
            get { return _instance; }
        }

        /// <summary>
        /// Created once when the type is initialized, so all callers share the same service
        /// dictionary.
        /// </summary>
        static readonly SimulatorServiceFactory _instance = new SimulatorServiceFactory();

        /// <summary>
        /// Gets or creates an instance of the specified service
        /// </summary>
        /// <typeparam name="T">The type of the service</typeparam>
        /// <returns>The specified service type</returns>
        public T GetService<T>() where T : class, new()
        {
            object service;
            Type serviceType = typeof (T);
            if ( !_services.TryGetValue( serviceType, out service ) )
            {
                // Create if it does not exist
                service = new T();
                // The dictionary has no locking, so concurrent calls may create and store separate
                // instances.
                _services[serviceType] = service;
            }

            return (T) service;
        }

        /// <summary>
        /// Registers and instance of a service to be returned from GetService
        /// </summary>
        public void RegisterService<T>(T instance) where T : class
        {
            // Registration replaces any existing instance for T, including one that GetService
            // created.
            _services[typeof(T)] = instance ?? throw new ArgumentNullException(nameof(instance));
        }

        /// <summary>
        /// Resets the factory by clearing it of all its services
        /// </summary>
        public void Reset()
        {
            // Later GetService calls create new instances; callers still hold the old ones and any
            // subscriptions those made.
            _services.Clear();
        }

        #endregion ////////////////////////////////////////////////////////////////////////////////

        
        #region Private methods / utilities ----------------------------------

        /// <summary>
        /// Dictionary of all services created
        /// </summary>
        private readonly Dictionary<Type, object> _services = new Dictionary<Type, object>();

        #endregion ////////////////////////////////////////////////////////////////////////////////

    }
}
