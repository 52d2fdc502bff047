using System;
using System.Diagnostics.CodeAnalysis;

namespace VALLELOR.Foundation
{
    /// <summary>
    /// Gets version information for the platforms library.
    /// </summary>
    public static class StkComponentsPlatforms
    {
        /// <summary>
        /// Gets the full version.
        /// </summary>
        public static readonly string Version = "12.7.340.0";

        /// <summary>
        /// Gets the short version for display.
        /// </summary>
        public static readonly string DisplayVersion = "2012 r7";
    }
}
