using System;

namespace VALLELOR.Foundation.Infrastructure
{
    /// <summary>
    /// Provides a consistent pattern for getting a service from a <see cref="IServiceProvider"/>.
    /// </summary>
    public static class ServiceHelper
    {
        /// <summary>
        /// Gets the service of the specified type from the service provider,
        /// throwing an exception if it is not available.
        /// </summary>
        /// <typeparam name="T">The desired type of the service.</typeparam>
        /// <param name="serviceProvider">The service provider whose <see cref="IServiceProvider.GetService"/>
        /// function should be used to retrieve the service.</param>
        /// <returns>The service, guaranteed to be non-null.</returns>
        /// <exception cref="ServiceNotAvailableException">The service is not available.</exception>
        public static T GetService<T>(IServiceProvider serviceProvider) where T : class
        {
            // Always throws if the service is missing, building the exception from the type and
            // the provider.
            return GetService<T>(serviceProvider, true, null);
        }

        /// <summary>
        /// Gets the service of the specified type from the service provider,
        /// throwing the specified exception if it is not available.
        /// </summary>
        /// <typeparam name="T">The desired type of the service.</typeparam>
        /// <param name="serviceProvider">The service provider whose <see cref="IServiceProvider.GetService"/>
        /// function should be used to retrieve the service.</param>
        /// <param name="exceptionMessage">The exception message to use if the service is not available.</param>
        /// <returns>The service, guaranteed to be non-null.</returns>
        /// <exception cref="ServiceNotAvailableException">The service is not available.</exception>
        public static T GetService<T>(IServiceProvider serviceProvider, string exceptionMessage) where T : class
        {
            return GetService<T>(serviceProvider, true, exceptionMessage);
        }

        /// <summary>
        /// Gets the service of the specified type from the service provider,
        /// throwing an exception if it is not available if so requested.
        /// </summary>
        /// <typeparam name="T">The desired type of the service.</typeparam>
        /// <param name="serviceProvider">The service provider whose <see cref="IServiceProvider.GetService"/>
        /// function should be used to retrieve the service.</param>
        /// <param name="throwIfNotAvailable">If true, an exception will be thrown if the service is not available.</param>
        /// <returns>The service.  If null is returned, then the value of
        /// argument <paramref name="throwIfNotAvailable"/> is false.</returns>
        /// <exception cref="ServiceNotAvailableException">The service is not available and
        /// argument <paramref name="throwIfNotAvailable"/> is true.</exception>
        public static T GetService<T>(IServiceProvider serviceProvider, bool throwIfNotAvailable) where T : class
        {
            // Only this overload can return null, and only when throwIfNotAvailable is false.
            return GetService<T>(serviceProvider, throwIfNotAvailable, null);
        }

        /// <summary>
        /// The "as T" cast means a service of another type counts as unavailable and comes back as
        /// null. A null provider throws NullReferenceException. A given message takes precedence
        /// over the type-based exception.
        /// </summary>
        private static T GetService<T>(IServiceProvider serviceProvider, bool throwIfNotAvailable, string errorMessage) where T : class
        {
            T result = serviceProvider.GetService(typeof(T)) as T;
            if (throwIfNotAvailable && result == null)
            {
                if (errorMessage != null)
                {
                    throw new ServiceNotAvailableException(errorMessage);
                }
                else
                {
                    throw new ServiceNotAvailableException(typeof(T), serviceProvider);
                }
            }

            return result;
        }
    }
}
