namespace VALLELOR.Foundation.NumericalMethods.Advanced
{
    /// <summary>
    /// Base class for results found while exploring a function of <see cref="VALLELOR.Foundation.Time.Duration"/>.
    /// </summary>
    public abstract class DurationFunctionFinding
    {
        /// <summary>
        /// Initializes a new instance.
        /// </summary>
        protected DurationFunctionFinding()
        { }

        /// <summary>
        /// Each subclass passes itself to the matching handler on its explorer; only this assembly
        /// can raise it.
        /// </summary>
        internal abstract void Raise();
    }
}
