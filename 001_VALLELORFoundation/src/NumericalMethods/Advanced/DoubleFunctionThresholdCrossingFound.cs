namespace VALLELOR.Foundation.NumericalMethods.Advanced
{
    /// <summary>
    /// A threshold crossing of a function of a double, found precisely between the two samples of
    /// the crossing indicated.
    /// </summary>
    public class DoubleFunctionThresholdCrossingFound : DoubleFunctionFinding
    {
        private readonly DoubleFunctionThresholdCrossingIndicated m_indication;
        private readonly double m_crossingVariable;
        private readonly double m_crossingValue;

        /// <summary>Initializes a new instance.</summary>
        public DoubleFunctionThresholdCrossingFound(DoubleFunctionThresholdCrossingIndicated indication,
                                                    double crossingVariable, double crossingValue)
        {
            m_indication = indication;
            m_crossingVariable = crossingVariable;
            m_crossingValue = crossingValue;
        }

        /// <summary>Gets the explorer that found the crossing.</summary>
        public DoubleFunctionExplorer Explorer
        {
            get { return m_indication.Explorer; }
        }

        /// <summary>Gets the variable at the crossing.</summary>
        public double CrossingVariable
        {
            get { return m_crossingVariable; }
        }

        /// <summary>Gets the function value at the crossing.</summary>
        public double CrossingValue
        {
            get { return m_crossingValue; }
        }

        internal override void Raise()
        {
            Explorer.OnThresholdCrossingFound(this);
        }
    }
}
