/*
 * A plain holder of fourteen public double fields with no behavior: callers write and read each
 * field directly, and a new instance starts with every field at 0.0.
 */
namespace VALLELOR.Foundation.Celestial.IcrfData
{
    /// <summary>
    /// Class to hold nutation series fundamental argument values.
    /// </summary>
    internal class IcrfFundArgValues
    {
        public double l;
        public double lp;
        public double F;
        public double D;
        public double Om;
        public double L_Me;
        public double L_Ve;
        public double L_E;
        public double L_Ma;
        public double L_J;
        public double L_Sa;
        public double L_U;
        public double L_Ne;
        public double p_A;
    }
}
