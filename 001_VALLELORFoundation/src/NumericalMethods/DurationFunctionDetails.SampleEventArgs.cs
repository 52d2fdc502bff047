using System;
using VALLELOR.Foundation.Time;

namespace VALLELOR.Foundation.NumericalMethods
{
    /// <summary>
    /// Event arguments used in the <see cref="DurationFunctionDetails.DurationFunctionSampled"/> event.
    /// </summary>
    /// <threadsafety static="true" instance="false"/>
    public class DurationFunctionSampledEventArgs : EventArgs
    {
        /// <summary>
        /// All three values are fixed at construction so every handler sees the same sample. The
        /// function reference is not checked for null.
        /// </summary>
        private readonly DurationFunctionDetails m_function;
        private readonly Duration m_sampleDuration;
        private readonly double m_sampleValue;

        /// <summary>
        /// Gets the <see cref="DurationFunctionDetails"/> associated with this <see cref="DurationFunctionSampledEventArgs"/>.
        /// </summary>
        public DurationFunctionDetails Function
        {
            get { return m_function; }
        }

        /// <summary>
        /// Gets the <see cref="Duration"/> which the <see cref="SampleValue"/> was sampled.
        /// </summary>
        public Duration SampleDuration
        {
            get { return m_sampleDuration; }
        }

        /// <summary>
        /// Gets the value of the sample.
        /// </summary>
        public double SampleValue
        {
            get { return m_sampleValue; }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DurationFunctionSampledEventArgs"/> class given the
        /// <paramref name="function"/>, <paramref name="sampleDuration"/>, and <paramref name="sampleValue"/>.
        /// </summary>
        /// <param name="function">The <see cref="DurationFunctionDetails"/> which generated the sample.</param>
        /// <param name="sampleDuration">The <see cref="Duration"/> that the <paramref name="sampleValue"/> was sampled at.</param>
        /// <param name="sampleValue">The value of the sample.</param>
        public DurationFunctionSampledEventArgs(DurationFunctionDetails function, Duration sampleDuration, double sampleValue)
        {
            m_function = function;
            m_sampleDuration = sampleDuration;
            m_sampleValue = sampleValue;
        }
    }
}
