namespace VALLELOR.Foundation.NumericalMethods.Advanced
{
    /// <summary>
    /// Base class for results found while exploring a function of <see cref="VALLELOR.Foundation.Time.JulianDate"/>.
    /// </summary>
    public abstract class JulianDateFunctionFinding
    {
        /// <summary>
        /// Initializes a new instance.
        /// </summary>
        protected JulianDateFunctionFinding()
        { }

        /// <summary>
        /// Each subclass passes itself to the matching handler on its explorer. Being internal,
        /// notifications can only be raised from within this assembly.
        /// </summary>
        internal abstract void Raise();
    }
}
