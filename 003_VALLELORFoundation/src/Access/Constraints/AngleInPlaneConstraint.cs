using System;
using VALLELOR.Foundation;
using VALLELOR.Foundation.Coordinates;
using VALLELOR.Foundation.Geometry;
using VALLELOR.Foundation.Infrastructure;
using VALLELOR.Foundation.Time;

namespace VALLELOR.Foundation.Access.Constraints
{
    /// <summary>
    /// Defines an interval of access between a <see cref="Point"/> and a <see cref="Point"/> or a <see cref="CentralBody"/> based on the bearing angle in a defined plane.
    /// </summary>
    public class AngleInPlaneConstraint :
        CircularAccessConstraint,
        ILinkConstraint
    {
        /// <summary>
        /// The default value is PlaneIndicator's default, and the angle is measured in that plane
        /// of the link end's orientation axes.
        /// </summary>
        private PlaneIndicator m_plane;
        /// <summary>
        /// Reverses the angle's sign, so a bearing of 0.5 rad is tested as -0.5 rad.
        /// </summary>
        private bool m_invert;
        private IServiceProvider m_constrainedLink;
        /// <summary>
        /// Picks which end of the link provides the orientation axes the angle is measured in.
        /// </summary>
        private LinkRole m_constrainedLinkEnd;

        /// <summary>
        /// Gets or sets the plane.
        /// </summary>
        /// <value>The plane.</value>
        /// <wiki defaultValue="PlaneIndicator.XY" />
        /// <exception cref="DerivedObjectFrozenException">The instance is frozen and this property cannot be set.</exception>
        public PlaneIndicator Plane
        {
            get { return m_plane; }
            set
            {
                ThrowIfFrozen();
                m_plane = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to invert the bearing angle value's sign.
        /// </summary>
        /// <value><c>true</c> if the angle sign is to be inverted; otherwise, <c>false</c>.</value>
        /// <exception cref="DerivedObjectFrozenException">The instance is frozen and this property cannot be set.</exception>
        public bool Invert
        {
            get { return m_invert; }
            set
            {
                ThrowIfFrozen();
                m_invert = value;
            }
        }

        /// <summary>
        /// <see cref="ILinkConstraint.ConstrainedLink"/>
        /// </summary>
        /// <exception cref="DerivedObjectFrozenException">The instance is frozen and this property cannot be set.</exception>
        public IServiceProvider ConstrainedLink
        {
            get { return m_constrainedLink; }
            set
            {
                ThrowIfFrozen();
                m_constrainedLink = value;
            }
        }

        /// <summary>
        /// <see cref="ILinkConstraint.ConstrainedLinkEnd"/>
        /// </summary>
        /// <exception cref="DerivedObjectFrozenException">The instance is frozen and this property cannot be set.</exception>
        public LinkRole ConstrainedLinkEnd
        {
            get { return m_constrainedLinkEnd; }
            set
            {
                ThrowIfFrozen();
                m_constrainedLinkEnd = value;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AngleInPlaneConstraint"/> class.
        /// </summary>
        public AngleInPlaneConstraint()
        {
            // This specific spec wants this to occur before other access computations
            EvaluationOrder = 20;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AngleInPlaneConstraint"/> class from an existing instance of the <see cref="AngleInPlaneConstraint"/> class.
        /// </summary>
        /// <param name="existingInstance">The existing instance to copy.</param>
        /// <param name="context">Contextual information about the copy operation, primarily for performance enhancement.  Providing <c>null</c> indicates that no context is available.</param>
        /// <remarks>
        /// This method provides the basic copy operation.  Derived classes should follow the copy constructor pattern defined for this
        /// class - implement a single, <c>protected</c> copy constructor that takes an instance of the derived class.  In the constructor,
        /// call the base class's <em>protected</em> constructor.  Finally, override the <see cref="DefinitionalObject.Clone"/> method
        /// to call the derived class's <em>public</em> copy constructor.
        /// </remarks>
        protected AngleInPlaneConstraint(AngleInPlaneConstraint existingInstance, CopyContext context)
            : base(existingInstance, context)
        {
            // Plane, invert flag and link end are value types and are copied directly; only the
            // link goes through the context.
            m_plane = existingInstance.m_plane;
            m_invert = existingInstance.m_invert;
            m_constrainedLink = context.UpdateReference(existingInstance.m_constrainedLink);
            m_constrainedLinkEnd = existingInstance.m_constrainedLinkEnd;
        }

        /// <summary>
        /// Check the object for definitional equivalence on a type-specific basis.  That is, the equivalence comparison has already ensured that
        /// the other object's type is the same type as this object's type, so this method should do the rest of the comparison.
        /// </summary>
        /// <param name="other">the object to check for equivalence. <c>Null</c> is an valid input, and implementations do not have to check for this case.</param>
        /// <returns><c>True</c> if this object is definitionally equivalent on a type-specific basis; <c>false</c> otherwise.</returns>
        protected override bool CheckForSameDefinition(CircularAccessConstraint other)
        {
            AngleInPlaneConstraint otherConstraint = other as AngleInPlaneConstraint;

            // Every field stored by this type takes part, matching the fields in the hash code.
            return otherConstraint != null &&
                DefinitionalObject.AreSameDefinition(m_constrainedLink, otherConstraint.m_constrainedLink) &&
                m_constrainedLinkEnd == otherConstraint.m_constrainedLinkEnd &&
                m_invert == otherConstraint.m_invert &&
                m_plane == otherConstraint.m_plane;
        }

        /// <summary>
        /// Build a query evaluator that will be used to determine access over an interval of time.
        /// </summary>
        /// <param name="builder">The builder that will contain the query evaluator.</param>
        /// <param name="group">The group for which the evaluators are being created.  It is the caller's responsibility to
        /// manage its <see cref="EvaluatorGroup.StartEvaluation"/> and <see cref="EvaluatorGroup.EndEvaluation"/> state.</param>
        /// <exception cref="ArgumentNullException">Thrown when either <paramref name="group"/> or <paramref name="builder"/> are <c>null</c>.</exception>
        /// <exception cref="PropertyInvalidException">Thrown when a valid evaluator cannot be created because a property of this or a dependent object has an invalid value, indicating that the evaluator was not created or is invalid.</exception>
        public override void BuildQueryEvaluator(ConstraintQueryBuilder builder, EvaluatorGroup group)
        {
            if (group == null)
                throw new ArgumentNullException("group");
            if (builder == null)
                throw new ArgumentNullException("builder");

            // Only the link is checked here; a missing orientation service on the chosen end shows
            // up when the evaluator is created.
            if (ConstrainedLink == null)
                throw new PropertyInvalidException("ConstrainedLink", PropertyInvalidException.PropertyCannotBeNull);

            // A single function covers the whole angular range; the circular base class handles
            // the bounds and wrap-around.
            AccessConstraintEvaluator distanceEval =
                group.CreateEvaluator(CreateEvaluator);

            builder.AddConstraintFunction(distanceEval);
        }

        private AccessConstraintEvaluator CreateEvaluator(EvaluatorGroup group)
        {
            return new Evaluator(group, this);
        }

        /// <summary>
        /// Creates a copy of this instance.
        /// </summary>
        /// <param name="context">Contextual information about the copy operation, primarily for performance enhancement.  Providing <c>null</c> indicates that no context is available.</param>
        /// <returns>A copy of this instance.</returns>
        public override object Clone(CopyContext context)
        {
            return new AngleInPlaneConstraint(this, context);
        }

        /// <summary>
        /// Enumerates dependencies of the circular access constraint.
        /// </summary>
        /// <param name="enumerator">The enumerator to provide the dependencies to.</param>
        protected override void EnumerateDependenciesOfCircularAccessConstraintDerivedObject(DependencyEnumerator enumerator)
        {
            // Only the link is a dependency; the other fields are plain values.
            enumerator.EnumerateAnyObject(m_constrainedLink);
        }

        /// <summary>
        /// Computes the current hash code of this object.
        /// </summary>
        /// <returns>
        /// The definition has code for this object, in its current state.
        /// </returns>
        protected override int ComputeCurrentDefinitionHashCodeForCircularAccessConstraintDerivedObject()
        {
            return HashCode.Combine(-1391227053,
                                    DefinitionalObject.GetDefinitionHashCode(m_constrainedLink),
                                    m_constrainedLinkEnd.GetHashCode(),
                                    m_invert.GetHashCode(),
                                    m_plane.GetHashCode());
        }

        /// <summary>
        /// Gets the angle in a plane.
        /// </summary>
        /// <param name="vector">The vector.</param>
        /// <param name="plane">The plane.</param>
        /// <returns>Angle in plane represented by vector.</returns>
        public static double GetAngleInPlane(
            UnitCartesian vector,
            PlaneIndicator plane)
        {
            // Atan2 gives an angle in (-pi, pi] measured from the first named axis toward the
            // second; for example (X=0, Y=1) in XY gives pi/2.
            switch (plane)
            {
                case PlaneIndicator.XY:
                    return Math.Atan2(vector.Y, vector.X);
                case PlaneIndicator.XZ:
                    return Math.Atan2(vector.Z, vector.X);
                case PlaneIndicator.YZ:
                    return Math.Atan2(vector.Z, vector.Y);
                default:
                    // Any plane value outside the three listed throws here, at evaluation time.
                    throw new UnsupportedCaseException();
            }
        }

        /// <summary>
        /// Evaluates the link's bearing angle in the chosen plane of the link end's orientation
        /// axes.
        /// </summary>
        private sealed class Evaluator : CircularAccessConstraintEvaluator
        {
            private VectorEvaluator m_evaluator;
            private PlaneIndicator m_plane;
            private bool m_invert;
            private Evaluator<JulianDate> m_sampling;

            public override bool IsThreadSafe
            {
                // Both held evaluators are called during evaluation and sampling, so both must be
                // thread safe.
                get { return m_evaluator.IsThreadSafe && m_sampling.IsThreadSafe; }
            }

            public override bool IsTimeVarying
            {
                get { return m_evaluator.IsTimeVarying; }
            }

            // this evaluator is used in AngleInPlaneConstraint
            public Evaluator(
                EvaluatorGroup group,
                AngleInPlaneConstraint constraint)
                : base(constraint)
            {
                VectorDisplacement displacementVector =
                    AccessConstraintHelper.GetDisplacementVectorForLinkConstraint(constraint);

                IServiceProvider connectedObject = AccessConstraintHelper.GetConstrainedLinkEnd(constraint);

                // The connected end must offer orientation axes; the displacement is seen in those
                // axes so the angle turns with the end's attitude.
                IOrientationAxesService constrainedObjectService = ServiceHelper.GetService<IOrientationAxesService>(connectedObject);

                m_evaluator = GeometryTransformer.ObserveVector(displacementVector, constrainedObjectService.OrientationAxes, group);
                // Plane and invert are copied at construction; changing the constraint later does
                // not change an evaluator already built.
                m_plane = constraint.Plane;
                m_invert = constraint.Invert;

                // Sampling steps come from the relative motion of the link ends; the suggestion
                // below shortens them for the faster turning of the in-plane angle.
                m_sampling = AccessConstraintSampling.GetNextStepFromRelativeMotionEvaluator(constraint, AccessConstraintSampling.StandardMaximumMotionPerSample, group);
            }

            // Copy constructor
            private Evaluator(
                Evaluator existingInstance,
                CopyContext context)
                : base(existingInstance, context)
            {
                m_evaluator = existingInstance.m_evaluator;
                m_plane = existingInstance.m_plane;
                m_invert = existingInstance.m_invert;
                m_sampling = existingInstance.m_sampling;
                UpdateEvaluatorReferences(context);
            }

            public override void UpdateEvaluatorReferences(CopyContext context)
            {
                m_evaluator = context.UpdateReference(m_evaluator);
                m_sampling = context.UpdateReference(m_sampling);
            }

            public override double Evaluate(JulianDate date)
            {
                // Normalizing keeps only the direction; Atan2 itself does not depend on the
                // vector's length.
                UnitCartesian vector = m_evaluator.Evaluate(date).Normalize();
                double angle = GetAngleInPlane(vector, m_plane);

                if (m_invert)
                {
                    angle = -angle;
                }

                // The base class puts the angle into the domain its circular bounds use.
                return GetFunctionValueInDomain(angle);
            }

            public override Motion<double> Evaluate(JulianDate date, int order)
            {
                return new Motion<double>(new double[] { Evaluate(date) });
            }

            public override JulianDate GetNextSampleSuggestion(JulianDate date)
            {
                // When sampling is unavailable the same date is returned, leaving the step to the
                // sampler.
                if (!m_sampling.IsAvailable(date))
                    return date;
                // The in-plane angle turns faster than the line of sight by 1/cos of the
                // out-of-plane angle, so the step is shortened by that cosine.
                JulianDate next = m_sampling.Evaluate(date);
                UnitCartesian vector = m_evaluator.Evaluate(date).Normalize();
                double normal = m_plane == PlaneIndicator.XY ? vector.Z : m_plane == PlaneIndicator.XZ ? vector.Y : vector.X;
                return next == JulianDate.MaxValue ? next : date.AddSeconds(date.SecondsDifference(next) * Math.Sqrt(1.0 - normal * normal));
            }

            public override bool IsAvailable(JulianDate date)
            {
                return m_evaluator.IsAvailable(date);
            }

            public override object Clone(CopyContext context)
            {
                return new Evaluator(this, context);
            }

            protected override void Dispose(bool disposing)
            {
                if (disposing)
                {
                    m_evaluator.Dispose();

                    // The sampling evaluator is checked for null before disposal, unlike the main
                    // evaluator.
                    if (m_sampling != null)
                        m_sampling.Dispose();
                }
            }

            public override TimeIntervalCollection GetAvailabilityIntervals(TimeIntervalCollection consideredIntervals)
            {
                return m_evaluator.GetAvailabilityIntervals(consideredIntervals);
            }
        }
    }
}
