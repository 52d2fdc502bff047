using System;
using VALLELOR.Foundation.Coordinates;
using VALLELOR.Foundation.Geometry;
using VALLELOR.Foundation.Infrastructure;
using VALLELOR.Foundation.Time;

namespace VALLELOR.Foundation.Celestial
{
    /// <summary>
    /// Earth-fixed axes found by rotating the pseudo-fixed axes through the Greenwich hour angle,
    /// with a spin rate corrected for length of day.
    /// </summary>
    internal class EarthFixedAxes : Axes
    {
        private Axes m_pseudoFixedAxes;

        public EarthFixedAxes(Axes pseudoFixedAxes)
        {
            m_pseudoFixedAxes = pseudoFixedAxes;
        }

        /// <summary>
        /// Clones an existing instance.
        /// </summary>
        /// <param name="existingInstance">The existing instance that is being cloned.</param>
        /// <param name="context">The context in which the cloning operation is being performed.</param>
        protected EarthFixedAxes(EarthFixedAxes existingInstance, CopyContext context) : base(existingInstance, context)
        {
            m_pseudoFixedAxes = context.UpdateReference(existingInstance.m_pseudoFixedAxes);
        }

        #region IClonable

        /// <summary>
        /// Provides a new copy of the instance.
        /// </summary>
        /// <param name="context">The context that specifies how to copy references to other objects.</param>
        public override object Clone(CopyContext context)
        {
            return new EarthFixedAxes(this, context);
        }

        #endregion

        #region IDefinition

        protected override void EnumerateDependenciesOfAxesDerivedObject(DependencyEnumerator enumerator)
        {
            enumerator.Enumerate(m_pseudoFixedAxes);
        }

        protected override int ComputeCurrentDefinitionHashCodeForAxesDerivedObject()
        {
            return HashCode.Combine(
                424752581,
                DefinitionalObject.GetDefinitionHashCode(m_pseudoFixedAxes)
            );
        }

        #endregion

        protected override bool CheckForSameDefinition(Axes other)
        {
            EarthFixedAxes castOther = other as EarthFixedAxes;
            return castOther != null && DefinitionalObject.AreSameDefinition(m_pseudoFixedAxes, castOther.m_pseudoFixedAxes);
        }

        /// <summary>
        /// Gets an evaluator for orientation angles.
        /// </summary>
        /// <param name="group">The evaluator group within which to create the evaluator.</param>
        public override AxesEvaluator GetEvaluator(EvaluatorGroup group)
        {
            if (group == null)
                throw new ArgumentNullException("group");
            // Earth orientation parameters are read from the context here and handed to the group
            // together with the axes, so that evaluators can be shared by these inputs.
            EarthOrientationParameters eop = CentralBodiesFacet.GetFromContext().Earth.OrientationParameters;
            return group.CreateEvaluator(CreateEvaluator, m_pseudoFixedAxes, eop);
        }

        private AxesEvaluator CreateEvaluator(EvaluatorGroup group, Axes axes, EarthOrientationParameters eop)
        {
            return new Evaluator(axes, eop);
        }

        private class Evaluator : AxesEvaluator
        {
            private Axes m_pseudoFixedAxes;
            private EarthOrientationParameters m_eop;

            /// <summary>
            /// Gets the intervals for which this Axes is defined with respect to some other axes.
            /// </summary>
            public override TimeIntervalCollection<Axes> DefinedInIntervals
            {
                get { return CreateConstantDefinedIn(m_pseudoFixedAxes); }
            }

            /// <summary>
            /// Gets whether calling the Evaluate method from multiple threads simultaneously will result in any thread contention.
            /// </summary>
            public override bool IsThreadSafe
            {
                get { return false; }
            }

            /// <summary>
            /// Gets whether this evaluator will ever produce different values if it is given the same date at different times.
            /// </summary>
            public override bool IsTimeVarying
            {
                get { return true; }
            }

            public Evaluator(Axes pseudoFixedAxes, EarthOrientationParameters eop)
            {
                m_pseudoFixedAxes = pseudoFixedAxes;
                m_eop = eop;
            }

            /// <summary>
            /// Initializes a new instance of <see cref="Evaluator"/> as a clone of an existing instance.
            /// </summary>
            /// <param name="existingInstance">The existing instance that is being cloned.</param>
            /// <param name="context">The context in which the cloning operation is being performed.</param>
            protected Evaluator(Evaluator existingInstance, CopyContext context) : base(existingInstance, context)
            {
                m_pseudoFixedAxes = context.UpdateReference(existingInstance.m_pseudoFixedAxes);
                m_eop = context.UpdateReference(existingInstance.m_eop);
            }

            /// <summary>
            /// Updates references to other evaluators according to the provided copy context.
            /// </summary>
            /// <param name="context">The context that specifies how to copy evaluator references.</param>
            public override void UpdateEvaluatorReferences(CopyContext context)
            {
            }

            #region IClonable

            /// <summary>
            /// Creates a exact copy of this instance.
            /// </summary>
            /// <param name="context">The context that specifies how to copy references to other objects.</param>
            /// <returns>The newly created copy.</returns>
            public override object Clone(CopyContext context)
            {
                return new Evaluator(this, context);
            }

            #endregion

            /// <summary>
            /// Evaluates the function for the specified date and returns only the value.
            /// </summary>
            /// <param name="date">The time at which to evaluate the function.</param>
            /// <returns>The value of the function at the specified date.</returns>
            /// <remarks>Calling this method is equivalent to calling <code>Evaluate(date, 0).Value</code>.</remarks>
            public override UnitQuaternion Evaluate(JulianDate date)
            {
                // Evaluate (IERS TN 21, equation 5.2)
                double gha = IersTechnicalNote21.GetGreenwichHourAngle(date);

                // A negative angle about Z matches the sign convention used for the pseudo-fixed
                // axes.
                ElementaryRotation zRotation = new ElementaryRotation(AxisIndicator.Third, -gha);

                UnitQuaternion quaternion = new UnitQuaternion(zRotation);

                return quaternion;
            }

            /// <summary>
            /// Evaluates the function for the specified date.
            /// </summary>
            /// <param name="date">The time at which to evaluate the function.</param>
            /// <param name="order">
            /// The number of time derivatives to compute. For example, 0 means to evaluate the value only, 1 means to evaluate the value
            /// and the first time-derivative, 2 means to evaluate the value and the first and second time-derivatives, etc.
            /// </param>
            public override Motion<UnitQuaternion, Cartesian> Evaluate(JulianDate date, int order)
            {
                // Evaluate (IERS TN 21, equation 5.2)
                double gha = IersTechnicalNote21.GetGreenwichHourAngle(date);
                ElementaryRotation zRotation = new ElementaryRotation(AxisIndicator.Third, -gha);

                UnitQuaternion quaternion = new UnitQuaternion(zRotation);

                if (order > 0)
                {
                    // The array is sized to the requested order, but only the first entry is set;
                    // any higher derivatives stay at their default value.
                    Cartesian[] array = new Cartesian[order];

                    // The length-of-day correction is in seconds per day.
                    double lengthOfDayCorrection = m_eop.ComputeLengthOfDayCorrection(date);

                    // Adjust just the Z axis - this doesn't change the length of the day overall, just what we're doing
                    // by adjusting the rotation rate from what the basic model gives
                    Cartesian bodyFixedRotationRate = new Cartesian(0, 0, -7.29211514670698e-05*(1.0 - lengthOfDayCorrection/TimeConstants.SecondsPerDay));

                    array[0] = bodyFixedRotationRate;
                    return new Motion<UnitQuaternion, Cartesian>(quaternion, array);
                }
                return new Motion<UnitQuaternion, Cartesian>(quaternion, new Cartesian[0]);
            }

            protected override void Dispose(bool disposing)
            {
            }

            /// <summary>
            /// Returns the set of time intervals for which this evaluator can provide data.
            /// </summary>
            /// <param name="consideredIntervals">A set of time intervals over which to evaluate the availability of this evaluator.</param>
            /// <returns>
            /// An interval collection specifying the times when data is available. The set of times is equal to those within the provided
            /// <paramref name="consideredIntervals"/> minus any gaps in which data is not available.
            /// </returns>
            public override TimeIntervalCollection GetAvailabilityIntervals(TimeIntervalCollection consideredIntervals)
            {
                return TimeIntervalCollection.Infinite;
            }

            /// <summary>
            /// Gets whether this evaluator can provide data for the specified time.
            /// </summary>
            /// <param name="date">The date on which to perform the check.</param>
            public override bool IsAvailable(JulianDate date)
            {
                return true;
            }
        }
    }
}
