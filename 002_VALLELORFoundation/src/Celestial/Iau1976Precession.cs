using System;
using VALLELOR.Foundation.Coordinates;
using VALLELOR.Foundation.Infrastructure;
using VALLELOR.Foundation.Time;

namespace VALLELOR.Foundation.Celestial
{
    /// <summary>
    /// The Iau1976 Precession model.
    /// </summary>
    /// <remarks>
    /// This model uses the Iau1976 Precession equations, which have been
    /// superseded by the Iau2000 precession equations.  It is recommended
    /// to use the IAU2000 precession model instead.
    /// </remarks>
    [Serializable]
    public class Iau1976Precession : PrecessionModel
    {
        /// <summary>
        /// Polynomial coefficients in T, in Julian centuries of TT from J2000, with arcseconds
        /// turned into radians; the constant term at index 0 is skipped when the three angles are
        /// summed.
        /// </summary>
        private static readonly double[] s_c_zeta = new[]
        {
            Trig.DegreesMinutesSecondsToRadians(0, 0, 0, 0.0),
            Trig.DegreesMinutesSecondsToRadians(0, 0, 0, 2306.2181),
            Trig.DegreesMinutesSecondsToRadians(0, 0, 0, 0.30188),
            Trig.DegreesMinutesSecondsToRadians(0, 0, 0, 0.017998)
        };

        private static readonly double[] s_c_z = new[]
        {
            Trig.DegreesMinutesSecondsToRadians(0, 0, 0, 0.0),
            Trig.DegreesMinutesSecondsToRadians(0, 0, 0, 2306.2181),
            Trig.DegreesMinutesSecondsToRadians(0, 0, 0, 1.09468),
            Trig.DegreesMinutesSecondsToRadians(0, 0, 0, 0.018203)
        };

        private static readonly double[] s_c_theta = new[]
        {
            Trig.DegreesMinutesSecondsToRadians(0, 0, 0, 0.0),
            Trig.DegreesMinutesSecondsToRadians(0, 0, 0, 2004.3109),
            Trig.DegreesMinutesSecondsToRadians(0, 0, 0, -0.42665),
            Trig.DegreesMinutesSecondsToRadians(0, 0, 0, -0.041833)
        };

        /// <summary>
        /// Only the obliquity polynomial uses its constant term, 23°26′21.448″.
        /// </summary>
        private static readonly double[] s_c_meanObliquity = new[]
        {
            Trig.DegreesMinutesSecondsToRadians(0, 23, 26, 21.448),
            Trig.DegreesMinutesSecondsToRadians(0, 0, 0, -46.815),
            Trig.DegreesMinutesSecondsToRadians(0, 0, 0, -0.00059),
            Trig.DegreesMinutesSecondsToRadians(0, 0, 0, 0.001813)
        };

        /// <summary>
        /// J2000.0 in TT is the point where T is zero.
        /// </summary>
        private static readonly JulianDate s_fundamentalEpoch = new JulianDate(2451545,
            0,
            TimeStandard.TerrestrialTime);

        /// <summary>
        /// A negative value means no value was set, and the Earth slow-changing update interval
        /// from the context is used in its place.
        /// </summary>
        private double m_cacheSeconds = -1;

        /// <summary>
        /// Gets or sets the maximum time that Precession values may be cached in seconds. If set to 0 then caching is disabled.
        /// </summary>
        public double CacheSeconds
        {
            get
            {
                if (m_cacheSeconds < 0)
                {
                    // This is read when an evaluator is built, so later changes to the context
                    // interval do not reach evaluators that already exist.
                    return CentralBodiesFacet.GetFromContext().Earth.SlowChangingAxesUpdateInterval;
                }

                return m_cacheSeconds;
            }
            set
            {
                ThrowIfFrozen();
                m_cacheSeconds = value;
            }
        }

        public Iau1976Precession(double cacheSeconds)
        {
            m_cacheSeconds = cacheSeconds;
        }

        public Iau1976Precession()
        {
        }

        /// <summary>
        /// Initializes a new instance of <see cref="Iau1976Precession"/> as a clone of an existing instance.
        /// </summary>
        /// <param name="existingInstance">The existing instance that is being cloned.</param>
        /// <param name="context">The context in which the cloning operation is being performed.</param>
        protected Iau1976Precession(Iau1976Precession existingInstance, CopyContext context) : base(existingInstance, context)
        {
            m_cacheSeconds = existingInstance.m_cacheSeconds;
        }

        #region IClonable
        /// <summary>
        /// Provides a new copy of the instance.
        /// </summary>
        /// <param name="context">The context that specifies how to copy references to other objects.</param>
        public override object Clone(CopyContext context)
        {
            return new Iau1976Precession(this, context);
        }
        #endregion

        #region IDefinition
        /// <summary>
        /// Enumerate the dependencies of the <see cref="Iau1976Precession"/> object.
        /// </summary>
        protected override void EnumerateDependenciesOfPrecessionModelDerivedObject(DependencyEnumerator enumerator)
        {
        }

        /// <summary>
        /// Computes the hash code represents the <see cref="Iau1976Precession"/>.
        /// </summary>
        /// <returns>The hash code.</returns>
        protected override int ComputeCurrentDefinitionHashCodeForPrecessionModelDerivedObject()
        {
            // The raw field is hashed, so "use the default" (negative) and an explicit value equal
            // to the default count as different definitions.
            return HashCode.Combine(-1288316502, m_cacheSeconds.GetHashCode());
        }
        #endregion

        /// <summary>
        /// Gets an evaluator for precession.
        /// </summary>
        /// <param name="group">The evaluator group within which to create the evaluator.</param>
        public override MotionEvaluator<Precession> GetEvaluator(EvaluatorGroup group)
        {
            if (group == null)
                throw new ArgumentNullException("group");

            return group.CreateEvaluator(CreateEvaluator);
        }

        private MotionEvaluator<Precession> CreateEvaluator(EvaluatorGroup group)
        {
            return new Evaluator(CacheSeconds);
        }

        protected override bool CheckForSameDefinition(PrecessionModel other)
        {
            Iau1976Precession castOther = other as Iau1976Precession;
            return castOther != null && m_cacheSeconds == castOther.m_cacheSeconds;
        }

        /// <summary>
        /// Computes the number of Julian centuries between the fundamental epoch and the given date.
        /// </summary>
        /// <param name="epoch">The date.</param>
        /// <returns>The elapsed Julian centuries.</returns>
        private static double ComputeT(JulianDate epoch)
        {
            // For example, 2010-01-01 00:00 TT is 3653.5 days after J2000, and 3653.5 / 36525
            // gives about 0.1000 centuries.
            return (epoch - s_fundamentalEpoch).TotalDays / TimeConstants.DaysPerJulianCentury;
        }

        /// <summary>
        /// Keeps a single cached result and reuses it while requested dates stay within half a
        /// cache window of the date it was computed for.
        /// </summary>
        private class Evaluator : MotionEvaluator<Precession>
        {
            private double m_cacheSeconds;

            /// <summary>
            /// Before the first call, m_lastDate is the default date, so the first call is expected
            /// to fail the window check and fill the cache.
            /// </summary>
            private JulianDate m_lastDate;
            private Precession m_lastPrecession;

            /// <summary>
            /// Gets whether calling the <see cref="Function{TArgument,TValue}.Evaluate(TArgument)"/> method from multiple
            /// threads simultaneously will result in any thread contention.
            /// </summary>
            public override bool IsThreadSafe
            {
                // Usually this evaluator WOULD be thread safe, except that in that rare case where someone has
                // changed their cache seconds back to 0, the fact that we have codepaths with a lazy cache
                // indicates that this method will be not be thread safe.
                get { return false; }
            }

            /// <summary>
            /// Gets whether this evaluator will ever produce different values if it is given the same date at different times.
            /// </summary>
            public override bool IsTimeVarying
            {
                get { return true; }
            }

            public Evaluator(double cacheSeconds)
            {
                m_cacheSeconds = cacheSeconds;
            }

            /// <summary>
            /// Initializes a new instance of <see cref="Evaluator"/> as a clone of an existing instance.
            /// </summary>
            /// <param name="existingInstance">The existing instance that is being cloned.</param>
            /// <param name="context">The context in which the cloning operation is being performed.</param>
            protected Evaluator(Evaluator existingInstance, CopyContext context)
                : base(existingInstance, context)
            {
                if (existingInstance == null)
                {
                    throw new ArgumentNullException("existingInstance");
                }

                m_cacheSeconds = existingInstance.m_cacheSeconds;
            }

            /// <summary>
            /// Updates references to other evaluators according to the provided copy context.
            /// </summary>
            /// <param name="context">The context that specifies how to copy evaluator references.</param>
            public override void UpdateEvaluatorReferences(CopyContext context)
            {
            }

            /// <summary>
            /// Creates a exact copy of this instance.
            /// </summary>
            /// <param name="context">The context that specifies how to copy references to other objects.</param>
            /// <returns>The newly created copy.</returns>
            public override object Clone(CopyContext context)
            {
                return new Evaluator(this, context);
            }

            /// <summary>
            /// Evaluates the function for the specified date and returns only the value.
            /// </summary>
            /// <param name="date">The time at which to evaluate the function.</param>
            /// <returns>The value of the function at the specified date.</returns>
            /// <remarks>Calling this method is equivalent to calling <code>Evaluate(date, 0).Value</code>.</remarks>
            public override Precession Evaluate(JulianDate date)
            {
                date = date.ToTimeStandard(TimeStandard.TerrestrialTime);
                // With a cache of 0, any nonzero difference triggers a new computation. A cached
                // result can be off by up to half a window in time.
                if (Math.Abs(date.SecondsDifference(m_lastDate)) > (m_cacheSeconds / 2.0))
                {
                    // Snapping to the centre of a fixed window anchored at J2000 means every date
                    // in the same window gives the same result, whatever order the dates come in.
                    date =
                        JulianDate.GetCenterOfWindow(s_fundamentalEpoch,
                            m_cacheSeconds,
                            date);

                    // t is taken from the window centre and not from the requested date.
                    double t = ComputeT(date);

                    // Horner form of c1·t + c2·t² + c3·t³.
                    double zeta = t*(s_c_zeta[1] + t*(s_c_zeta[2] + t*s_c_zeta[3]));
                    double z = t*(s_c_z[1] + t*(s_c_z[2] + t*s_c_z[3]));
                    double theta = t*(s_c_theta[1] + t*(s_c_theta[2] + t*s_c_theta[3]));
                    double meanObliquity = s_c_meanObliquity[0] + t*(s_c_meanObliquity[1] + t*(s_c_meanObliquity[2] + t*s_c_meanObliquity[3]));

                    // Writing the two cache fields without a lock is why this evaluator reports
                    // itself as not thread safe.
                    m_lastDate = date;
                    m_lastPrecession = new Precession(zeta, z, theta, meanObliquity);
                }

                return m_lastPrecession;
            }

            /// <summary>
            /// Evaluates the function for the specified date.
            /// </summary>
            /// <param name="date">The time at which to evaluate the function.</param>
            /// <param name="order">
            /// The number of time derivatives to compute. For example, 0 means to evaluate the value only, 1 means to evaluate the value
            /// and the first time-derivative, 2 means to evaluate the value and the first and second time-derivatives, etc.
            /// </param>
            public override Motion<Precession> Evaluate(JulianDate date, int order)
            {
                // Only the value is returned, whatever order is asked for; no rates are given.
                return new Motion<Precession>(new[] {Evaluate(date)});
            }

            protected override void Dispose(bool disposing)
            {
            }

            /// <summary>
            /// Gets whether this evaluator can provide data for the specified time.
            /// </summary>
            /// <param name="date">The date on which to perform the check.</param>
            /// <returns>Whether this evaluator can provide data for the specified time.</returns>
            public override bool IsAvailable(JulianDate date)
            {
                return true;
            }

            /// <summary>
            /// Returns the set of time intervals for which this evaluator can provide data.
            /// </summary>
            /// <param name="consideredIntervals">A set of time intervals over which to evaluate the availability of this evaluator, or null to consider all available intervals.</param>
            /// <returns>
            /// An interval collection specifying the times when data is available. The set of times is equal to  those within the provided
            /// <paramref name="consideredIntervals"/> minus any gaps in which data is not available.
            /// </returns>
            /// <remarks>
            /// If the time interval returned by this function is null, it signifies that this
            /// evaluator is always available.
            /// In the case of a freezable <see cref="AxesEvaluator"/> this time interval becomes immutable.
            /// Any attempt to modify it will cause an exception to be thrown.
            /// </remarks>
            public override TimeIntervalCollection GetAvailabilityIntervals(TimeIntervalCollection consideredIntervals)
            {
                return TimeIntervalCollection.Infinite;
            }

            /// <summary>
            /// Gets this evaluator, or a wrapper around this evaluator which caches its results.
            /// </summary>
            /// <returns>An evaluator that caches values returned by this evaluator.</returns>
            /// <remarks>
            /// If the <see cref="IEvaluator.IsTimeVarying"/> property is false, this method returns this evaluator.
            /// Otherwise, a implementation-specific subclass of <see cref="EvaluatorCachingWrapper{T}"/> is returned.
            /// </remarks>
            public override IEvaluator GetCachingWrapper()
            {
                // No caching wrapper is used because this evaluator already caches its own
                // results.
                return this;
            }
        }
    }
}
