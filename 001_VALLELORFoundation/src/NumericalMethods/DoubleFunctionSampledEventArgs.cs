using VALLELOR.Foundation.Infrastructure;
using System;

namespace VALLELOR.Foundation.NumericalMethods
{
    /// <summary>
    /// Event args for the event raised when a function is sampled.
    /// </summary>
    public class DoubleFunctionSampledEventArgs : EventArgs
    {
        /// <summary>
        /// All three fields are set once in the constructor and are exposed only through read-only
        /// properties.
        /// </summary>
        private DoubleFunctionDetails m_function;
        private double m_sampleVariable;
        private double m_sampleValue;

        /// <summary>
        /// Gets the function that was sampled.
        /// </summary>
        /// <value>The function that was sampled.</value>
        public DoubleFunctionDetails Function
        {
            get { return m_function; }
        }

        /// <summary>
        /// Gets the independent variable, or X-axis, of the sample that was added.
        /// </summary>
        /// <value>The independent variable, or X-axis, of the sample that was added.</value>
        public double SampleVariable
        {
            get { return m_sampleVariable; }
        }

        /// <summary>
        /// Gets the value of the sample that was added.
        /// </summary>
        /// <value>The value of the sample that was added.</value>
        public double SampleValue
        {
            get { return m_sampleValue; }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DoubleFunctionSampledEventArgs"/> class.
        /// </summary>
        /// <param name="function">The function that was sampled.</param>
        /// <param name="sampleVariable">The independent variable, or X-axis, of the sample that was added.</param>
        /// <param name="sampleValue">The value of the sample that was added.</param>
        public DoubleFunctionSampledEventArgs(DoubleFunctionDetails function, double sampleVariable, double sampleValue)
        {
            // Stores the arguments as given. The function reference is kept as passed, not copied.
            m_function = function;
            m_sampleVariable = sampleVariable;
            m_sampleValue = sampleValue;
        }
    }
}
