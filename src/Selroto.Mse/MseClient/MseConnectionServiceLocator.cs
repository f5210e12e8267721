/*
 * Keeps at most one service object per Type for a connection, as a minimal IServiceProvider.
 */
using System;
using System.Collections.Generic;

namespace Selroto.Mse.MseClient
{
    public class MseConnectionServiceLocator : IServiceProvider
    {
        private readonly Dictionary<Type, object> serviceRepository;

        public MseConnectionServiceLocator()
        {
            serviceRepository = new Dictionary<Type, object>();
        }

        /// <summary>
        /// A null type or a null service throws. Registering a type a second time replaces the
        /// earlier service, since the indexer assigns rather than adds.
        /// </summary>
        public void AddService(Type type, object service)
        {
            if (type == null)
            {
                throw new ArgumentNullException("type");
            }

            if (service == null)
            {
                throw new ArgumentNullException("service");
            }

            serviceRepository[type] = service;
        }

        /// <summary>
        /// An unregistered type yields null instead of throwing. A null serviceType makes
        /// TryGetValue throw ArgumentNullException.
        /// </summary>
        public object GetService(Type serviceType)
        {
            object result;
            return serviceRepository.TryGetValue(serviceType, out result) ? result : null;
        }
    }
}
