/*
 * Suggests the next time to sample a range-limited constraint, from the length of a displacement
 * vector and its rate of change. GetEvaluator has the group build a RangeSamplingEvaluator from
 * the vector observed in root axes and a snapshot of the settings. For each date, that evaluator
 * picks a distance the range may move, bounded by the gap to the active limit, a fraction of the
 * current range and the tolerance. GetNextStepBasedOnRange then turns that distance into a time by
 * holding the range's first and second derivatives constant.
 */
using System;
using System.Linq;
using VALLELOR.Foundation.Coordinates;
using VALLELOR.Foundation.Geometry;
using VALLELOR.Foundation.Infrastructure;
using VALLELOR.Foundation.NumericalMethods;
using VALLELOR.Foundation.Time;

namespace VALLELOR.Foundation.Access.Constraints
{
    internal class TimeSamplingRange
    {
        /// <summary>
        /// The vector whose magnitude is the range. It is read only when the group builds the
        /// evaluator.
        /// </summary>
        private Vector m_vector;

        /// <summary>
        /// Caps the step distance at range times this value. With the default 99999, a 1000 m range
        /// allows up to 99,999,000 m.
        /// </summary>
        private double m_maximumFractionalChange;
        private double m_boundaryApproachFraction;
        private double m_maximumRange;
        private double m_minimumRange;
        /// <summary>
        /// The lower bound on the step distance, so a zero gap at a limit still yields a nonzero
        /// distance. The default is 1E-8.
        /// </summary>
        private double m_rangeTolerance;

        public double MaximumFractionalRangeChange
        {
            get { return m_maximumFractionalChange; }
            set { m_maximumFractionalChange = value; }
        }

        /// <summary>
        /// Gets or sets a multiplier used to approach the maximum and minimum limits faster.  Greater than or equal to 1.0.
        /// </summary>
        public double BoundaryApproachFraction
        {
            get { return m_boundaryApproachFraction; }
            set { m_boundaryApproachFraction = value; }
        }

        public double MaximumRange
        {
            get { return m_maximumRange; }
            set { m_maximumRange = value; }
        }

        public double MinimumRange
        {
            get { return m_minimumRange; }
            set { m_minimumRange = value; }
        }

        public double RangeTolerance
        {
            get { return m_rangeTolerance; }
            set { m_rangeTolerance = value; }
        }

        public Vector DisplacementVector
        {
            get { return m_vector; }
            set { m_vector = value; }
        }

        public TimeSamplingRange()
        {
            m_maximumFractionalChange = 99999;
            m_boundaryApproachFraction = 1.2;
            m_rangeTolerance = 1E-8;
        }

        /// <summary>
        /// The group calls CreateEvaluator, so the vector and the settings are read at that point,
        /// not here.
        /// </summary>
        public Evaluator<JulianDate> GetEvaluator(EvaluatorGroup group)
        {
            if (group == null)
                throw new ArgumentNullException("group");

            return group.CreateEvaluator(CreateEvaluator);
        }

        private Evaluator<JulianDate> CreateEvaluator(EvaluatorGroup group)
        {
            VectorEvaluator vector = GeometryTransformer.ObserveVector(m_vector, Axes.Root, group);

            return new RangeSamplingEvaluator(vector, m_maximumFractionalChange, m_boundaryApproachFraction,
                                                 m_maximumRange, m_minimumRange, m_rangeTolerance);
        }

        #region Static Methods

        /// <summary>
        /// Uses a <see cref="Motion{VALLELOR.Foundation.Coordinates.Cartesian}"/> to select the next sample time based on the rate of
        /// change in the length of the next motion.
        /// </summary>
        /// <param name="epoch">The sample time for the current float.</param>
        /// <param name="relativeMotion">The motion function whose length is being analyzed.</param>
        /// <param name="maximumNormalMotion">The maximum normal distance that the length of the motion should be allowed to travel
        /// between the times <paramref name="epoch"/> and the suggested un-evaluated time for the next sample.</param>
        /// <returns>A appropriate suggested sample time for <paramref name="relativeMotion"/>.</returns>
        public static JulianDate GetNextStepBasedOnRange(JulianDate epoch, Motion<Cartesian> relativeMotion,
            double maximumNormalMotion)
        {
            // Only the size of the allowed distance matters, because the sign of the range rate is
            // normalized below.
            maximumNormalMotion = Math.Abs(maximumNormalMotion);


            //This method uses the rate of change in the length of Motion<Cartesian> to estimate the next sampling time.

            if (relativeMotion.Order == 0 || relativeMotion.Value == Cartesian.Zero)
                return epoch;

            // With fewer than two derivatives, the range is treated as changing at a constant
            // rate.
            Cartesian acceleration = Cartesian.Zero;
            if (relativeMotion.Order >= 2)
                acceleration = relativeMotion.SecondDerivative;

            Cartesian velocity = relativeMotion.FirstDerivative;

            double length;

            // Normalize also returns the range in length, which is used below.
            UnitCartesian unit = relativeMotion.Value.Normalize(out length);

            //The speed is the dot product of the velocity with the unit position vector
            double speed = unit.Dot(velocity);

            //The projection of velocity onto unit
            Cartesian normalVelocity = speed * unit;

            //Because the length is a smooth function of time, the best way to
            //predict how it will behave is to look at the normal components of its
            //first two derivatives (speed and acceleration) and assume that they
            //remain constant.
            Cartesian tangentVelocity = velocity - normalVelocity;

            // The second derivative of the range: (|v|² − (u·v)²)/|r| plus u·a. The first term is
            // written as the tangential velocity over the range, dotted with v.
            double acceleration_value = (tangentVelocity / length).Dot(velocity) + unit.Dot(acceleration);

            // With no curvature, time is linear: 600 m at 10 m/s gives 60 s. If the rate is also
            // zero, epoch is returned unchanged.
            if (acceleration_value == 0)
            {
                if (speed == 0)
                    return epoch;
                return epoch.AddSeconds(maximumNormalMotion / Math.Abs(speed));
            }

            // Flipping both signs makes the rate nonnegative, so the same root selection serves
            // shrinking and growing ranges.
            bool negative = speed < 0;
            if (negative)
            {
                speed *= -1;
                acceleration_value *= -1;
            }

            // Its roots are the times t at which 0.5·a·t² + s·t reaches the allowed distance d.
            var inverseFunction = new QuadraticRealPolynomial(0.5 * acceleration_value, speed, -maximumNormalMotion);

            double[] roots = inverseFunction.RealRoots();

            // For a > 0 the roots have product −2d/a ≤ 0, so the larger one is nonnegative. For
            // example, a = 2, s = 10, d = 600 gives roots 20 and −30, so the step is 20 s.
            if (acceleration_value > 0)
            {
                return epoch.AddSeconds(Math.Max(roots[0], roots[1]));
            }

            //Deceleration case must check all cases
            double next_dt = speed / Math.Abs(acceleration_value);

            // next_dt starts as s/|a|, the time at which the rate falls to zero. For a < 0, any
            // roots are both positive, so the smaller is the first crossing of d. With no roots
            // the turn time is kept: a = −2, s = 10, d = 600 gives 5 s.
            if (roots.Length == 1)
            {
                next_dt = Math.Min(next_dt, roots[0]);
            }
            else if (roots.Length == 2)
            {
                next_dt = Math.Min(next_dt, Math.Min(roots[0], roots[1]));
            }

            return epoch.AddSeconds(next_dt);
        }
        #endregion

        /// <summary>
        /// Holds copies of the settings taken at creation, so later property changes on
        /// TimeSamplingRange do not reach it.
        /// </summary>
        private sealed class RangeSamplingEvaluator : Evaluator<JulianDate>
        {
            private VectorEvaluator m_evaluator;
            private double m_maximumFractionalChange;
            private double m_boundaryApproachFraction;
            private double m_maximumRange;
            private double m_minimumRange;
            private double m_rangeTolerance;

            public override bool IsThreadSafe
            {
                get { return m_evaluator.IsThreadSafe; }
            }

            public override bool IsTimeVarying
            {
                get { return m_evaluator.IsTimeVarying; }
            }

            public RangeSamplingEvaluator(VectorEvaluator vector, double maximumFractionalChange,
                double boundaryApproachFraction, double maximumRange, double minimumRange, double rangeTolerance)
            {
                m_evaluator = vector;
                m_maximumFractionalChange = maximumFractionalChange;
                m_boundaryApproachFraction = boundaryApproachFraction;
                m_maximumRange = maximumRange;
                m_minimumRange = minimumRange;
                m_rangeTolerance = rangeTolerance;
            }

            private RangeSamplingEvaluator(RangeSamplingEvaluator existingInstance,
                CopyContext context)
                : base(existingInstance, context)
            {
                m_evaluator = existingInstance.m_evaluator;
                m_maximumFractionalChange = existingInstance.m_maximumFractionalChange;
                m_boundaryApproachFraction = existingInstance.m_boundaryApproachFraction;
                m_maximumRange = existingInstance.m_maximumRange;
                m_minimumRange = existingInstance.m_minimumRange;
                m_rangeTolerance = existingInstance.m_rangeTolerance;
                UpdateEvaluatorReferences(context);
            }

            public override void UpdateEvaluatorReferences(CopyContext context)
            {
                m_evaluator = context.UpdateReference(m_evaluator);
            }

            public override JulianDate Evaluate(JulianDate date)
            {
                // Only the first derivative is requested, so the step normally uses the range rate
                // alone.
                Motion<Cartesian> centerMotion = m_evaluator.Evaluate(date, 1);

                // With no rate available, no step can be predicted, so the given date is returned.
                if (centerMotion.Order == 0)
                    return date;

                double range = centerMotion.Value.Magnitude;
                double maximumAllowedNormalDistance = range * m_maximumFractionalChange;
                double minimumStepSize = m_rangeTolerance;

                // This stays at MaxValue when the range is not decreasing and is above
                // MaximumRange. Scaling it by 1.2 then overflows to infinity, and the fractional
                // cap decides the distance.
                double maximumStepSize = double.MaxValue;

                // True when r·v < 0, that is, when the range is decreasing.
                bool ascending = centerMotion.Value.Dot(centerMotion.FirstDerivative) < 0;

                // The range is not decreasing and is at or below the maximum, so the distance is
                // the gap up to MaximumRange, for example 1500 − 1000 = 500.
                if (!ascending && m_maximumRange >= range)
                {
                    maximumStepSize = m_maximumRange - range;
                }

                // For a decreasing range, the gap down to MinimumRange is used, or the range plus
                // MinimumRange once it is already below that minimum.
                if (ascending)
                {
                    if (range >= m_minimumRange)
                    {
                        maximumStepSize = range - m_minimumRange;
                    }
                    else
                    {
                        maximumStepSize = range + m_minimumRange;
                    }
                }

                // Trace: a gap of 500 times 1.2 gives 600. The min with 1000·99999 keeps 600, and
                // the max with 1E-8 keeps 600.
                double boundaryStepSize = maximumStepSize * m_boundaryApproachFraction;
                boundaryStepSize = Math.Min(boundaryStepSize, maximumAllowedNormalDistance);
                boundaryStepSize = Math.Max(boundaryStepSize, minimumStepSize);


                return GetNextStepBasedOnRange(date, centerMotion, boundaryStepSize);
            }

            public override bool IsAvailable(JulianDate date)
            {
                return m_evaluator.IsAvailable(date);
            }

            public override TimeIntervalCollection GetAvailabilityIntervals(TimeIntervalCollection consideredIntervals)
            {
                return m_evaluator.GetAvailabilityIntervals(consideredIntervals);
            }

            public override object Clone(CopyContext context)
            {
                return new RangeSamplingEvaluator(this, context);
            }

            protected override void Dispose(bool disposing)
            {
                if (disposing && m_evaluator != null)
                    m_evaluator.Dispose();
            }
        }
    }
}
