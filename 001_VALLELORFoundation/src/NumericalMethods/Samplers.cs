using System;
using VALLELOR.Foundation.Infrastructure;
using VALLELOR.Foundation.NumericalMethods.Advanced;
using VALLELOR.Foundation.Time;

namespace VALLELOR.Foundation.NumericalMethods
{
    /// <summary>A function of a <see cref="JulianDate"/> explored by a <see cref="JulianDateFunctionExplorer"/>.</summary>
    public delegate double JulianDateSimpleFunction(JulianDate date);

    /// <summary>A function of a <see cref="Duration"/> explored by a <see cref="DurationFunctionExplorer"/>.</summary>
    public delegate double DurationSimpleFunction(Duration duration);

    /// <summary>Gives the next sample of a <see cref="JulianDateFunctionExplorer"/> after <paramref name="lastSample"/>.</summary>
    public delegate JulianDate JulianDateSampleSuggestionCallback(JulianDate start, JulianDate stop, JulianDate lastSample);

    /// <summary>Gives the next sample of a <see cref="DurationFunctionExplorer"/> after <paramref name="lastSample"/>.</summary>
    public delegate Duration DurationSampleSuggestionCallback(Duration start, Duration stop, Duration lastSample);

    /// <summary>Chooses the samples of a function of a double.</summary>
    public interface IDoubleFunctionSampler : IThreadAware
    {
        /// <summary>Gets the sample after <paramref name="lastSample"/> within the interval.</summary>
        double GetNextSample(double intervalStart, double intervalStop, double lastSample);
    }

    /// <summary>Chooses the samples of a function of a <see cref="Duration"/>.</summary>
    public interface IDurationFunctionSampler : IThreadAware
    {
        /// <summary>Gets the sample after <paramref name="lastSample"/> within the interval.</summary>
        Duration GetNextSample(Duration intervalStart, Duration intervalStop, Duration lastSample);
    }

    /// <summary>Chooses the samples of a function of a <see cref="JulianDate"/>.</summary>
    public interface IJulianDateFunctionSampler : IThreadAware
    {
        /// <summary>Gets the sample after <paramref name="lastSample"/> within the interval.</summary>
        JulianDate GetNextSample(JulianDate intervalStart, JulianDate intervalStop, JulianDate lastSample);
    }

    /// <summary>Event arguments for <see cref="JulianDateFunctionExplorer.LocalExtremumFound"/>.</summary>
    public class JulianDateExtremumFoundEventArgs : EventArgs
    {
        private readonly JulianDateFunctionExtremumFound m_finding;

        /// <summary>Initializes a new instance.</summary>
        public JulianDateExtremumFoundEventArgs(JulianDateFunctionExtremumFound finding)
        {
            m_finding = finding;
        }

        /// <summary>Gets the extremum found.</summary>
        public JulianDateFunctionExtremumFound Finding
        {
            get { return m_finding; }
        }
    }

    /// <summary>Event arguments for <see cref="JulianDateFunctionExplorer.ThresholdCrossingFound"/>.</summary>
    public class JulianDateThresholdCrossingFoundEventArgs : EventArgs
    {
        private readonly JulianDateFunctionThresholdCrossingFound m_finding;

        /// <summary>Initializes a new instance.</summary>
        public JulianDateThresholdCrossingFoundEventArgs(JulianDateFunctionThresholdCrossingFound finding)
        {
            m_finding = finding;
        }

        /// <summary>Gets the crossing found.</summary>
        public JulianDateFunctionThresholdCrossingFound Finding
        {
            get { return m_finding; }
        }
    }
}
