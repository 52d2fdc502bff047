using System;

using VALLELOR.Foundation.Time;

namespace VALLELOR.Foundation.Geometry
{
    /// <summary>
    /// An evaluator of link delays, which is a length of time rather than an absolute epoch.
    /// </summary>
    public abstract class LinkDelayEvaluator : Evaluator<Duration>
    {
        /// <summary>
        /// Gets a list of <see cref="TimeInterval"/> for which this link delay is available.
        /// This depends both on what is available at the start of the link and
        /// what is available in the interval of the link (from the start
        /// of the link to the end of the link).
        /// This is computed once during a calculation and result is assumed to be
        /// a constant.
        /// </summary>
        /// <param name="consideredIntervals">
        /// The <see cref="TimeInterval"/> <see cref="Collection"/> representing the time intervals over which
        /// the availability intervals are computed.
        /// </param>
        /// <param name="finalPointAvailability">
        /// The epochs over which the dependent point is available.  This may be used
        /// to reduce the availability intervals even for delays that are available
        /// for a point that doesn't exist.  This adjustment should only be done
        /// if it can be assumed that the delays are all time-varying, for example
        /// because they are light time delays.
        /// </param>
        /// <returns>
        /// A Collection of <see cref="TimeInterval"/> where this delay is available or <see langword="null" />,
        /// if the delay is always available.
        /// </returns>
        public abstract TimeIntervalCollection GetAvailability(
            TimeIntervalCollection consideredIntervals,
            TimeIntervalCollection finalPointAvailability);

        /// <summary>
        /// Initializes a new <see cref="LinkDelayEvaluator"/> instance.
        /// </summary>
        protected LinkDelayEvaluator() {}

        /// <summary>
        /// Initializes this instance as a copy of another instance.
        /// </summary>
        /// <param name="existingInstance">The instance from which this instance is to be initialized.</param>
        /// <param name="context">The context of the cloning operation.</param>
        /// <seealso cref="IAdvanced.Clone"/>
        protected LinkDelayEvaluator(LinkDelayEvaluator existingInstance, Infrastructure.CopyContext context)
            : base(existingInstance, context)
        { }

        /// <summary>
        /// Gets an evaluator that caches the value of the last evaluation.  If
        /// this evaluator is already caching, this method returns it unchanged.
        /// </summary>
        /// <returns>The caching wrapper.</returns>
        public override IEvaluator GetCachingWrapper()
        {
            // Returns this instance itself. No separate caching wrapper is built at this level, so
            // any caching is left to a derived class.
            return this;
        }

        /// <summary>
        /// Adjusts the specified epoch with the evaluated delay and remembers
        /// the evaluated delay in the adjusted result so that the opposite adjustment
        /// can later be made with the remembered delay.  This will be used, for
        /// example, to repeatedly perform the aberration correction process
        /// until the change from iteration to iteration is small.
        /// </summary>
        /// <remarks>
        /// The evaluated delay is remembered only for the specific <see cref="JulianDate"/> provided.  If
        /// the date changes slightly, for example during a finite differencing
        /// process, the new date will not have the remembered delay.
        /// </remarks>
        /// <param name="date">The epoch to adjust.</param>
        /// <returns>The demanded adjustment.</returns>
        public virtual Duration EvaluateAndRemember(JulianDate date)
        {
            // At this level nothing is remembered. The delay is only evaluated and returned, so
            // the remembering described above depends on a derived override.
            return Evaluate(date);
        }

        /// <summary>
        /// Adjusts the specified epoch with the evaluated delay.
        /// </summary>
        /// <param name="date">The epoch to adjust.</param>
        /// <param name="remember">Specifies whether the link delay should be remembered on the <see cref="JulianDate"/> so that
        /// it can be used later for the opposite adjustment.</param>
        /// <returns>The adjusted epoch.</returns>
        /// <seealso cref="EvaluateAndRemember"/>
        public JulianDate AdjustDate(JulianDate date, bool remember)
        {
            // The delay is added to the epoch, so its sign sets the direction: a negative delay
            // moves the epoch earlier.
            if (remember)
            {
                // The remembered and plain paths differ only in which evaluation is used; the
                // arithmetic on the date is the same.
                return date.Add(EvaluateAndRemember(date));
            }
            return date.Add(Evaluate(date));
        }

        /// <summary>
        /// Adjusts the specified epoch with the evaluated delay.
        /// </summary>
        /// <param name="interval">The interval to adjust.</param>
        /// <param name="remember">Specifies whether the link delay should be remembered on the <see cref="JulianDate"/> so that
        /// it can be used later for the opposite adjustment.</param>
        /// <returns>The adjusted interval.</returns>
        /// <seealso cref="EvaluateAndRemember"/>
        public TimeInterval AdjustInterval(TimeInterval interval, bool remember)
        {
            // Start and stop each get the delay evaluated at their own epoch, so the length can
            // change. With 2 s at the start and 3 s at the stop, the interval grows by 1 s. The
            // inclusion flags are carried over unchanged.
            return new TimeInterval(AdjustDate(interval.Start, remember), AdjustDate(interval.Stop, remember),
                                           interval.IsStartIncluded, interval.IsStopIncluded);
        }

        /// <summary>
        /// Adjusts the specified time intervals with the evaluated delay.
        /// </summary>
        /// <param name="intervals">The interval to adjust.</param>
        /// <param name="remember">Specifies whether the link delay should be remembered on the <see cref="JulianDate"/> so that
        /// it can be used later for the opposite adjustment.</param>
        /// <returns>The adjusted intervals.</returns>
        /// <seealso cref="EvaluateAndRemember"/>
        public TimeIntervalCollection AdjustIntervals(TimeIntervalCollection intervals, bool remember)
        {
            // A new collection is built and the input is left as it is. An empty input gives an
            // empty result.
            TimeIntervalCollection result = new TimeIntervalCollection();
            foreach (TimeInterval interval in intervals)
            {
                result.Add(AdjustInterval(interval, remember));
            }
            return result;
        }

        /// <summary>
        /// Pushes the current state of the adjustment cache onto the stack.  This saves the remembered
        /// link delays against which future adjustments will take place, starting them with an empty
        /// cache.  The adjustment cache that is pushed onto the stack can be reactivated by disposing
        /// the object that is returned from this method.
        /// </summary>
        /// <returns>An IDisposable object that will restore this adjustment cache to the link delay
        /// when it is disposed.</returns>
        public virtual IDisposable PushAdjustmentCache()
        {
            // Disposing the returned object calls PopAdjustmentCache once. The base
            // PopAdjustmentCache does nothing, so at this level the push and pop pair has no
            // effect unless a derived class overrides both.
            return new AdjustmentCachePopper(this);
        }

        /// <summary>
        /// Pops the current adjustment cache off the link delay.
        /// </summary>
        public virtual void PopAdjustmentCache()
        {
        }

        /// <summary>
        /// Restores one evaluator's adjustment cache on Dispose, so a using block pairs each push
        /// with exactly one pop.
        /// </summary>
        private class AdjustmentCachePopper : IDisposable
        {
            private LinkDelayEvaluator m_evaluator;

            public AdjustmentCachePopper(LinkDelayEvaluator evaluator)
            {
                m_evaluator = evaluator;
            }

            #region IDisposable Members

            public void Dispose()
            {
                if (m_evaluator != null)
                {
                    m_evaluator.PopAdjustmentCache();
                    // Clearing the reference makes a second Dispose a no-op, so one popper never
                    // pops the cache twice.
                    m_evaluator = null;
                }
            }

            #endregion
        }
    }
}
