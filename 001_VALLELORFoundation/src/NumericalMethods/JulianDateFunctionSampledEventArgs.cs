using System;
using VALLELOR.Foundation.Time;

namespace VALLELOR.Foundation.NumericalMethods
{
    /// <summary>
    /// Event arguments for functions sampled through the <see cref="JulianDateFunctionDetails"/> class.
    /// </summary>
    public class JulianDateFunctionSampledEventArgs : EventArgs
    {
        /// <summary>
        /// These fields are set only by the constructor, so an instance cannot change after it is
        /// raised.
        /// </summary>
        private JulianDateFunctionDetails m_function;
        private JulianDate m_sampleDate;
        /// <summary>
        /// Holds whatever the function returned, including NaN or infinity. It is not checked.
        /// </summary>
        private double m_sampleValue;

        /// <summary>
        /// Gets the function that was sampled.
        /// </summary>
        public JulianDateFunctionDetails Function
        {
            get
            {
                return m_function;
            }
        }

        /// <summary>
        /// Gets the time at which the function was sampled.
        /// </summary>
        public JulianDate SampleDate
        {
            get
            {
                return m_sampleDate;
            }
        }

        /// <summary>
        /// Gets the value obtained at time <see cref="SampleDate"/> from function <see cref="Function"/>.
        /// </summary>
        public double SampleValue
        {
            get
            {
                return m_sampleValue;
            }
        }

        /// <summary>
        /// Initializes a new instance of <see cref="JulianDateFunctionSampledEventArgs"/>.
        /// </summary>
        /// <param name="function">The function that was sampled.</param>
        /// <param name="sampleDate">The time at which the function was sampled.</param>
        /// <param name="sampleValue">The value obtained from the function at the sample time.</param>
        public JulianDateFunctionSampledEventArgs(JulianDateFunctionDetails function, JulianDate sampleDate, double sampleValue)
        {
            // Values are stored as given. No null check is made on function.
            m_function = function;
            m_sampleDate = sampleDate;
            m_sampleValue = sampleValue;
        }
    }
}
