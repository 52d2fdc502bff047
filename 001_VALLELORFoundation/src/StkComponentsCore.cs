namespace VALLELOR.Foundation
{
    /// <summary>
    /// Public display strings for the Foundation Core component.
    /// </summary>
    public static class StkComponentsCore
    {
        /// <summary>
        /// The version string.
        /// </summary>
        public static readonly string Version = "12.7.340.0";

        /// <summary>
        /// The display version string.
        /// </summary>
        public static readonly string DisplayVersion = "2012 r7";
    }
}
