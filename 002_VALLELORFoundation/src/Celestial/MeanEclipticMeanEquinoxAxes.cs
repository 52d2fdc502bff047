using System;
using VALLELOR.Foundation.Coordinates;
using VALLELOR.Foundation.Geometry;
using VALLELOR.Foundation.Infrastructure;
using VALLELOR.Foundation.Time;

namespace VALLELOR.Foundation.Celestial
{
    /// <summary>
    /// An axes representing the mean motion of the ecliptic and mean motion of the equinox motions.
    /// </summary>
    internal class MeanEclipticMeanEquinoxAxes : Axes
    {
        #region Fields

        /// <summary>
        /// The axes this one is defined relative to. The evaluator reports them as its constant
        /// defined-in axes, and they are the only input to dependencies, the definition hash,
        /// equality and freezing.
        /// </summary>
        private Axes m_initialAxes;

        #endregion

        public MeanEclipticMeanEquinoxAxes(Axes initialAxes)
        {
            m_initialAxes = initialAxes;
        }

        #region Protected (copy) Constructor

        protected MeanEclipticMeanEquinoxAxes(
            MeanEclipticMeanEquinoxAxes existingInstance,
            CopyContext context)
            : base(existingInstance, context)
        {
            // The initial axes are remapped through the copy context, so a deep copy refers to the
            // copied axes whenever the context holds one.
            m_initialAxes = context.UpdateReference(existingInstance.m_initialAxes);
        }
        #endregion

        /// <summary>
        /// Copies the axes using a CopyContext.
        /// </summary>
        public override object Clone(CopyContext context)
        {
            return new MeanEclipticMeanEquinoxAxes(this, context);
        }

        /// <summary>
        /// Enumerates a list of objects this object depends upon that are not in the global singleton instance.
        /// </summary>
        /// <param name="enumerator">The dependency enumerator to call with each dependency.</param>
        protected override void EnumerateDependenciesOfAxesDerivedObject(DependencyEnumerator enumerator)
        {
            // Only the initial axes are listed. The precession model is looked up from the central
            // bodies facet when an evaluator is built, so it is not a dependency of this object.
            enumerator.Enumerate(m_initialAxes);
        }

        /// <summary>
        /// Computes the definition hash code that is used in the implementation of the IEquatableDefinition interface methods
        /// </summary>
        /// <returns>Hash code</returns>
        protected override int ComputeCurrentDefinitionHashCodeForAxesDerivedObject()
        {
            // The constant keeps this type's hash apart from other axes types that wrap the same
            // initial axes.
            return HashCode.Combine(
                -1972586821,
                DefinitionalObject.GetDefinitionHashCode(m_initialAxes));
        }

        /// <summary>
        /// Gets the axes' evaluator
        /// </summary>
        /// <param name="group">Evaluator management class</param>
        /// <returns>An evaluator which defines the transformation between
        /// this axes and the initial axes.</returns>
        public override AxesEvaluator GetEvaluator(EvaluatorGroup group)
        {
            if (null == group)
                throw new ArgumentNullException("group");

            return group.CreateEvaluator(CreateEvaluator);
        }

        /// <summary>
        /// Helper function used to create delegate
        /// </summary>
        AxesEvaluator CreateEvaluator(EvaluatorGroup group)
        {
            return new Evaluator(group, m_initialAxes);
        }

        /// <summary>
        /// Verifies if the specified object has the same definition as this one.
        /// </summary>
        /// <param name="other">The other object to compare with</param>
        /// <returns><c>true</c> if the two objects have the same definition; otherwise <c>false</c></returns>
        protected override bool CheckForSameDefinition(Axes other)
        {
            MeanEclipticMeanEquinoxAxes otherAsMeanEclipticMeanEquinoxAxes = other as MeanEclipticMeanEquinoxAxes;
            if (otherAsMeanEclipticMeanEquinoxAxes == null)
                return false;
            // Two instances match exactly when their initial axes have the same definition,
            // because this class has no other parameters.
            return DefinitionalObject.AreSameDefinition(m_initialAxes, otherAsMeanEclipticMeanEquinoxAxes.m_initialAxes);
        }

        /// <summary>
        /// Freezes the the objects this one depends on.
        /// </summary>
        protected override void FreezeAggregatedObjects()
        {
            m_initialAxes.Freeze();
        }

        #region Protected Internal Classes

        /// <summary>
        /// Gives the rotation from the initial axes to these axes as a single rotation about the
        /// first axis, by the mean obliquity from Earth's precession model.
        /// </summary>
        sealed class Evaluator : AxesEvaluator
        {
            #region Fields

            private MotionEvaluator<Precession> m_evaluator;
            private Axes m_definedIn;

            #endregion

            #region Properties

            public override TimeIntervalCollection<Axes> DefinedInIntervals
            {
                get
                {
                    // The defined-in axes never change over time, so one constant interval
                    // collection covers every date.
                    return CreateConstantDefinedIn(m_definedIn);
                }
            }

            /// <summary>
            /// Gets an indication of whether or not the Evaluator is valid for use on multiple treads simultaneously.
            /// </summary>
            public sealed override Boolean IsThreadSafe
            {
                // Thread safety and time variation both follow the precession evaluator, because
                // it supplies the only input that changes with time.
                get { return m_evaluator.IsThreadSafe; }
            }

            /// <summary>
            /// Gets an indication of whether or not the evaluator may return different values for a request for two uniquely specified
            /// dates,x1 and x2. This property is independent of a reference quantity.
            /// </summary>
            public override Boolean IsTimeVarying
            {
                get { return m_evaluator.IsTimeVarying; }
            }

            #endregion

            #region Constructors

            public Evaluator(EvaluatorGroup group, Axes definedIn)
            {
                m_definedIn = definedIn;
                // The precession model comes from Earth in the central bodies facet of the current
                // context. The evaluator obtained here is kept for the life of this object, so
                // later facet changes do not reach it.
                m_evaluator = CentralBodiesFacet.GetFromContext().Earth.PrecessionModel.GetEvaluator(group);
            }

            /// <summary>
            /// Constructor exposed for cloning purposes.
            /// </summary>
            /// <param name="existingInstance">instance to copy</param>
            /// <param name="context">The context of the copy</param>
            private Evaluator(Evaluator existingInstance, CopyContext context)
                : base(existingInstance, context)
            {
                m_definedIn = context.UpdateReference(existingInstance.m_definedIn);
                // The shared reference is copied first and then remapped by
                // UpdateEvaluatorReferences, so the copy uses the cloned precession evaluator when
                // the context has one.
                m_evaluator = existingInstance.m_evaluator;

                UpdateEvaluatorReferences(context);
            }

            #endregion

            #region MotionEvaluator<double> Overrides

            /// <summary>
            /// Updates references to evaluators during a copy operation.
            /// </summary>
            /// <param name="context">The copy context to use for translating references.</param>
            /// <remarks>
            /// <para>
            /// Derived classes generally will not override this method.  It exists for use during a Copy operation.
            /// This method is functionally offered during the copy process, rather than a constructor) since the evaluators
            /// themselves may have been cloned during the copy operation.
            /// </para>
            /// </remarks>
            public override void UpdateEvaluatorReferences(CopyContext context)
            {
                m_evaluator = context.UpdateReference(m_evaluator);
            }

            #endregion

            #region AxesEvaluator Overrides

            /// <summary>
            /// Gets the quaternion that rotates the axes at a specified time.
            /// </summary>
            /// <param name="date">The time at which to obtain the quaternion</param>
            /// <returns>A Quaternion describing the rotation from the initial axes to this axes</returns>
            public override UnitQuaternion Evaluate(JulianDate date)
            {
                var precession = m_evaluator.Evaluate(date);
                // The first axis is unchanged by this rotation, and only the other two tilt by the
                // mean obliquity. The negative sign sets the direction of that tilt from the
                // initial axes to these axes.
                ElementaryRotation rotation = new ElementaryRotation(AxisIndicator.First,
                    -precession.MeanObliquity);
                return new UnitQuaternion(rotation);
            }

            /// <summary>
            /// Gets the quaternion that rotates the axes and any derivatives of that rotation at a specified time.
            /// </summary>
            /// <param name="x">The time at which to obtain the quaternion</param>
            /// <param name="order">The number of derivatives of quaternion to evaluate. If zero, then only the quaternion is returned.</param>
            /// <returns>A  Motion object that contains the quaternion at a specified time, as well as any derivatives</returns>
            /// <remarks>If <paramref name="order"/> is set to zero, then only the quaternion is returned</remarks>
            public override Motion<UnitQuaternion, Cartesian> Evaluate(JulianDate x, int order)
            {
                UnitQuaternion q = Evaluate(x);
                if (order > 0)
                {
                    Cartesian[] derivatives = new Cartesian[order];
                    return new Motion<UnitQuaternion, Cartesian>(q, derivatives);
                }

                // An order of zero or less gives a motion with no derivatives, only the rotation.
                return new Motion<UnitQuaternion, Cartesian>(q, new Cartesian[0]);
            }

            /// <summary>
            /// Copies the <see cref="Evaluator"/> using a <see cref="CopyContext" />.
            /// </summary>
            /// <param name="context">The context of the copy</param>
            /// <returns>A new copy of the <see cref="Evaluator"/></returns>
            public override object Clone(CopyContext context)
            {
                return new Evaluator(this, context);
            }
            #endregion

            #region Dispose support

            /// <summary>
            /// Releases unmanaged resources and performs other cleanup operations before the
            /// evaluator is reclaimed by garbage collection.
            /// </summary>
            /// <param name="disposing">A value of true if managed resources should be cleaned up</param>
            protected override void Dispose(Boolean disposing)
            {
                if (disposing)
                {
                    // The precession evaluator is disposed only on an explicit Dispose call, not
                    // during finalization, as the standard dispose pattern requires.
                    m_evaluator.Dispose();
                }
            }

            #endregion

            #region Availability

            /// <summary>
            /// Gets the date/time intervals where a evaluation of a function can be performed.
            /// </summary>
            /// <param name="consideredIntervals">The considered intervals.</param>
            /// <returns>
            /// A <see cref="TimeIntervalCollection" />
            /// indicating times where a evaluation of a function with respect to a moving 
            /// central body can be performed.
            /// </returns>
            /// <exception cref="ArgumentNullException">
            ///   The <see cref="ArgumentNullException" /> exception is thrown when
            ///   <list type="bullet">
            ///     <item>
            ///       <description><paramref name="consideredIntervals" /> is <see langword="null" />.</description>
            ///     </item>
            ///   </list>
            ///   </exception>
            public override TimeIntervalCollection GetAvailabilityIntervals(TimeIntervalCollection consideredIntervals)
            {
                // Availability is exactly that of the precession evaluator, because it is the only
                // input that can be unavailable.
                return m_evaluator.GetAvailabilityIntervals(consideredIntervals);
            }

            /// <summary>
            /// Determines whether a evaluation of a function can be performed for a given date.
            /// </summary>
            /// <param name="date">The date.</param>
            /// <returns>
            /// <see langword="true" /> if the specified date is available; otherwise, <see langword="false" />.
            /// </returns>
            public override bool IsAvailable(JulianDate date)
            {
                return m_evaluator.IsAvailable(date);
            }
            #endregion
        }
        #endregion
    }
}
