using System;

namespace VALLELOR.Foundation.Diagnostics
{
    /// <summary>
    /// Argument checks shared by the methods that validate their parameters.
    /// </summary>
    internal static class ArgumentChecks
    {
        /// <summary>
        /// Throws an <see cref="ArgumentNullException"/> naming <paramref name="parameterName"/> when <paramref name="value"/> is null.
        /// </summary>
        public static void ThrowIfNull<T>(this T value, string parameterName) where T : class
        {
            if (value == null)
            {
                throw new ArgumentNullException(parameterName);
            }
        }
    }
}
