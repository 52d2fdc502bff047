namespace VALLELOR.Foundation.NumericalMethods.Advanced
{
    /// <summary>
    /// Base class for results found while exploring a function of a double value.
    /// </summary>
    public abstract class DoubleFunctionFinding
    {
        /// <summary>
        /// Initializes a new instance.
        /// </summary>
        protected DoubleFunctionFinding()
        { }

        /// <summary>
        /// Each subclass passes itself to the matching handler on its explorer; only this assembly
        /// can raise it.
        /// </summary>
        internal abstract void Raise();
    }
}
