using VALLELOR.Foundation.Coordinates;
using VALLELOR.Foundation.Infrastructure;
using VALLELOR.Foundation.Time;

namespace VALLELOR.Foundation.Propagators
{
    internal sealed partial class PeltanixSgp4Propagator
    {
        /// <summary>
        /// Evaluates the SGP4/SDP4 theory for one element set: position (m) and velocity (m/s) in the
        /// true equator, mean equinox (TEME) frame of <see cref="Sgp4Propagator.ReferenceFrame"/>.
        /// </summary>
        internal sealed class PeltanixOnePointEvaluator : MotionEvaluator<Cartesian>
        {
            private readonly JulianDate m_epoch;
            private readonly PeltanixSgp4Propagator m_theory;

            /// <summary>
            /// Sets up the theory for the given elements.
            /// </summary>
            /// <param name="elements">The elements; angles in degrees, mean motion in revolutions per day.</param>
            public PeltanixOnePointEvaluator(Sgp4Elements elements)
            {
                m_epoch = elements.Epoch;
                JulianDate utc = m_epoch.ToTimeStandard(TimeStandard.CoordinatedUniversalTime);
                m_theory = new PeltanixSgp4Propagator(utc.Day + utc.SecondsOfDay / TimeConstants.SecondsPerDay, elements.BStar,
                    elements.Inclination, elements.RightAscensionOfAscendingNode, elements.Eccentricity,
                    elements.ArgumentOfPerigee, elements.MeanAnomaly, elements.MeanMotion);
            }

            private PeltanixOnePointEvaluator(PeltanixOnePointEvaluator existingInstance, CopyContext context)
                : base(existingInstance, context)
            {
                // The theory holds only values fixed at construction, so copies share it.
                m_epoch = existingInstance.m_epoch;
                m_theory = existingInstance.m_theory;
            }

            public override bool IsThreadSafe
            {
                get { return true; }
            }

            public override bool IsTimeVarying
            {
                get { return true; }
            }

            public override object Clone(CopyContext context)
            {
                return new PeltanixOnePointEvaluator(this, context);
            }

            public override void UpdateEvaluatorReferences(CopyContext context)
            {
            }

            public override bool IsAvailable(JulianDate date)
            {
                return true;
            }

            public override TimeIntervalCollection GetAvailabilityIntervals(TimeIntervalCollection consideredIntervals)
            {
                return TimeIntervalCollection.Infinite;
            }

            public override Cartesian Evaluate(JulianDate date)
            {
                return Evaluate(date, 0).Value;
            }

            /// <summary>
            /// Evaluates the position and, for an order of one or more, the velocity.
            /// </summary>
            public override Motion<Cartesian> Evaluate(JulianDate date, int order)
            {
                double[] r = new double[3], v = new double[3];
                m_theory.Propagate(m_epoch.SecondsDifference(date) / TimeConstants.SecondsPerMinute, r, v);

                Cartesian position = new Cartesian(r[0], r[1], r[2]) * 1000.0;
                if (order < 1)
                    return new Motion<Cartesian>(position);
                return new Motion<Cartesian>(position, new Cartesian(v[0], v[1], v[2]) * 1000.0);
            }

            protected override void Dispose(bool disposing)
            {
            }
        }
    }
}
