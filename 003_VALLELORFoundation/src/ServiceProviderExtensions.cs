using System;
using VALLELOR.Foundation.Infrastructure;

namespace VALLELOR.Foundation
{
    /// <summary>
    /// Typed service lookup on any <see cref="IServiceProvider"/>.
    /// </summary>
    internal static class ServiceProviderExtensions
    {
        /// <summary>
        /// Gets the service of type <typeparamref name="T"/> from the provider.
        /// </summary>
        /// <returns>The service, or <see langword="null"/> if the provider does not offer it.</returns>
        public static T GetService<T>(this IServiceProvider serviceProvider) where T : class
        {
            return ServiceHelper.GetService<T>(serviceProvider, false);
        }
    }
}
