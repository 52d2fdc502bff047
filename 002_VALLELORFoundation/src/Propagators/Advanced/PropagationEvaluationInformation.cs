using VALLELOR.Foundation.Time;
using VALLELOR.Foundation.NumericalMethods;

namespace VALLELOR.Foundation.Propagators.Advanced
{
    /// <summary>
    /// Contains the state and derivatives of a <see cref="SpacecraftPropagator"/>.  This is a useful class when accessing
    /// the states and derivatives of many <see cref="PropagationStateParameter"/>even when the number of <see
    /// cref="PropagationStateParameter"/> are not known ahead of time.
    /// </summary>
    /// <remarks>
    /// This structure used by the <see cref="PropagationStateParameter"/> to avoid more than one copy 
    /// of the state and derivatives.  It also contains the <see cref="DerivativeMode"/>, the epoch state
    /// and the date which is used to determined the state and derivatives.
    /// </remarks>
    [CSToJavaImmutableValueType]
    public struct PropagationEvaluationInformation
    {
        private readonly DerivativeMode m_mode;
        /// <summary>
        /// Not readonly unlike the other fields, though nothing in this struct changes it after
        /// construction.
        /// </summary>
        private JulianDate m_epoch;
        private readonly double m_independent;
        private readonly double[] m_state;
        private readonly double[] m_derivatives;

        /// <summary>
        /// Gets the mode of derivative evaluation used when the <see cref="State"/> is evaluated.
        /// </summary>
        /// <value>The derivative evaluation mode.</value>
        public DerivativeMode DerivativeMode
        {
            get
            {
                return m_mode;
            }
        }

        /// <summary>
        /// Gets the epoch at which all the information in this structure was evaluated.
        /// </summary>
        /// <value>The epoch date.</value>        
        public JulianDate Epoch
        {
            get
            {
                return m_epoch;
            }
        }

        /// <summary>
        /// Gets the seconds since 'Epoch'.  Used with 'Epoch' to compare if one state's time is
        /// later than another's.  (to see which state is more up to date.)
        /// </summary>        
        public double SecondsSinceEpoch
        {
            get
            {
                return m_independent;
            }
        }

        /// <summary>
        /// Gets the state at the time specified by 'Epoch' and 'SecondsSinceEpoch'.
        /// </summary>
        /// <value>The state at date.</value>        
        public double[] State
        {
            get
            {
                return m_state;
            }
        }

        /// <summary>
        /// Gets the stateDerivatives at the 'Epoch' and 'SecondSinceEpoch'.
        /// </summary>
        /// <value>The state derivatives at date.</value>        
        public double[] Derivatives
        {
            get
            {
                return m_derivatives;
            }
        }

        /// <summary>
        /// Constructs an instance of this structure.
        /// </summary>
        /// <param name="mode">The derivative mode for the state.</param>
        /// <param name="epoch">The epoch of the state.</param>
        /// <param name="epochSeconds">The seconds since epoch of the state.</param>
        /// <param name="state">The state.</param>
        /// <param name="derivatives">The state's derivatives.</param>
        public PropagationEvaluationInformation(DerivativeMode mode, JulianDate epoch, double epochSeconds, double[] state, double[] derivatives)
        {
            m_mode = mode;
            m_epoch = epoch;
            m_independent = epochSeconds;
            // The arrays are stored as passed, not copied; changes by the caller show through
            // State and Derivatives.
            m_state = state;
            m_derivatives = derivatives;
        }
    }
}
