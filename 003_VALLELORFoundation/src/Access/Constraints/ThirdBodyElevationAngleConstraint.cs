using System;
using System.Globalization;
using VALLELOR.Foundation;
using VALLELOR.Foundation.Celestial;
using VALLELOR.Foundation.Coordinates;
using VALLELOR.Foundation.Geometry;
using VALLELOR.Foundation.Infrastructure;
using VALLELOR.Foundation.Time;

namespace VALLELOR.Foundation.Access.Constraints
{
    /// <summary>
    /// Defines an interval of access between an observing <see cref="Point"/> and a <see cref="CentralBody"/> with respect to a third body.
    /// </summary>
    /// <qualifier name="Ascending"/>
    /// <qualifier name="Descending"/>
    /// <threadsafety static="true" instance="false" />
    public class ThirdBodyElevationAngleConstraint :
        MinimumMaximumAccessConstraint,
        ISingleObjectConstraint
    {
        /// <summary>
        /// This constant is not used by the hash code below, which uses its own seed.
        /// </summary>
        private const int TypeHashCode = -1986275933;

        /// <summary>
        /// All three references may be null after construction; BuildQueryEvaluator checks the
        /// central body and third body point before use.
        /// </summary>
        private CentralBody m_centralBody;
        private Point m_thirdBodyPoint;
        /// <summary>
        /// Must support ILocationPointService by the time a query is built; its location point is
        /// where elevation is measured from.
        /// </summary>
        private IServiceProvider m_constrainedObject;

        /// <summary>
        /// Gets or sets the central body used in the elevation angle computation.
        /// </summary>
        /// <value>
        /// The central body used in the elevation angle computation. The default value is <see cref="VALLELOR.Foundation.Celestial.CentralBodiesFacet.Earth"/>.
        /// </value>
        /// <seealso cref="MinimumMaximumAccessConstraint.EvaluationOrder">
        /// This should be evaluated before other constraints and its time may be
        /// modified by the returned values of other constraints.
        /// </seealso>
        /// <exception cref="DerivedObjectFrozenException">
        /// The instance is frozen and this property cannot be set.
        /// </exception>
        public CentralBody CentralBody
        {
            get { return m_centralBody; }
            set
            {
                // Frozen constraints may already be part of a built query, so their central body
                // cannot change.
                ThrowIfFrozen();
                m_centralBody = value;
            }
        }

        /// <summary>
        /// Gets or sets the point used to determine the earth's third body.
        /// </summary>
        /// <value>
        /// The third body point.
        /// </value>
        /// <wiki defaultValue="Sun.CenterOfMassPoint">The point used to determined the defaultValue.</wiki>
        /// <exception cref="DerivedObjectFrozenException">
        /// The instance is frozen and this property cannot be set.
        /// </exception>
        public Point ThirdBodyPoint
        {
            get { return m_thirdBodyPoint; }
            set
            {
                // The point is only checked for null and availability when the query is built, not
                // when assigned.
                ThrowIfFrozen();
                m_thirdBodyPoint = value;
            }
        }

        /// <summary>
        /// Gets or sets the service provider of the point that is being constrained.
        /// The service provider is expected to support <see cref="VALLELOR.Foundation.Geometry.ILocationPointService"/>.
        /// </summary>
        /// <value>The constrained object.</value>
        /// <qualifier name="ServiceProvider"/>
        /// <qualifier name="ObservesPort"/>
        /// <qualifier name="Platform"/>
        /// <qualifier name="Sensor"/>
        /// <wiki defaultValue="null">
        /// If such an object cannot be determined, then it will remain <c>null</c>.  Similarly, if this
        /// value is assigned an object that doesn't exist within the same <see cref="IInstanceServiceFacet"/> specified by <c>constrainedObjectContext</c> in the
        /// <see cref="AccessConstraintFilter.Resolve">resolution process</see>, then it will remain unchanged.
        /// </wiki>
        /// <exception cref="DerivedObjectFrozenException">
        /// The instance is frozen and this property cannot be set.
        /// </exception>
        public IServiceProvider ConstrainedObject
        {
            get { return m_constrainedObject; }
            set
            {
                // The constrained object may be assigned later, during resolution, instead of at
                // construction.
                ThrowIfFrozen();
                m_constrainedObject = value;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ThirdBodyElevationAngleConstraint"/> class.
        /// </summary>
        public ThirdBodyElevationAngleConstraint()
            : this(null, CentralBodiesFacet.GetFromContext().Earth,
                CentralBodiesFacet.GetFromContext().Sun.CenterOfMassPoint, 0.0)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ThirdBodyElevationAngleConstraint"/> class.
        /// </summary>
        /// <param name="thirdBodyPoint">
        /// The point to use to determine the third body.
        /// Most scenarios have this as <see cref="CentralBodiesFacet.SolarSystemBarycenter"/>.
        /// In this case the third body is defined as the sun.
        /// </param>
        /// <param name="minimumValue">
        /// The minimum value of the constraint in radians.
        /// </param>
        public ThirdBodyElevationAngleConstraint(
            Point thirdBodyPoint,
            double minimumValue)
            : this(null, CentralBodiesFacet.GetFromContext().Earth, thirdBodyPoint, minimumValue)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ThirdBodyElevationAngleConstraint"/> class.
        /// </summary>
        /// <param name="constrainedObject">
        /// The <see cref="IServiceProvider"/> of the point that is being constrained.
        /// The <see cref="IServiceProvider"/> must support <see cref="VALLELOR.Foundation.Geometry.ILocationPointService"/>.
        /// </param>
        /// <param name="thirdBodyPoint">
        /// The point to use to determine the third body.
        /// Most scenarios have this as <see cref="CentralBodiesFacet.SolarSystemBarycenter"/>.
        /// In this case the third body is defined as the sun.
        /// </param>
        /// <param name="minimumValue">
        /// The minimum value of the constraint in radians.
        /// </param>
        public ThirdBodyElevationAngleConstraint(
            IServiceProvider constrainedObject,
            Point thirdBodyPoint,
            double minimumValue)
            : this(constrainedObject, CentralBodiesFacet.GetFromContext().Earth, thirdBodyPoint, minimumValue)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ThirdBodyElevationAngleConstraint"/> class.
        /// </summary>
        /// <param name="thirdBodyPoint">
        /// The point to use to determine the third body.
        /// Most scenarios have this as <see cref="CentralBodiesFacet.SolarSystemBarycenter"/>.
        /// In this case the third body is defined as the sun.
        /// </param>
        /// <param name="minimumValue">The minimum value of the constraint in radians.</param>
        /// <param name="maximumValue">The maximum value of the constraint in radians.</param>
        public ThirdBodyElevationAngleConstraint(
            Point thirdBodyPoint,
            double minimumValue,
            double maximumValue)
            : this(null, CentralBodiesFacet.GetFromContext().Earth, thirdBodyPoint, minimumValue, maximumValue)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ThirdBodyElevationAngleConstraint"/> class.
        /// </summary>
        /// <param name="constrainedObject">
        /// The <see cref="IServiceProvider"/> of the point that is being constrained.
        /// The <see cref="IServiceProvider"/> must support <see cref="VALLELOR.Foundation.Geometry.ILocationPointService"/>.
        /// </param>
        /// <param name="thirdBodyPoint">
        /// The point to use to determine the third body.
        /// Most scenarios have this as <see cref="CentralBodiesFacet.SolarSystemBarycenter"/>.
        /// In this case the third body is defined as the sun.
        /// </param>
        /// <param name="minimumValue">The minimum value of the constraint in radians.</param>
        /// <param name="maximumValue">The maximum value of the constraint in radians.</param>
        public ThirdBodyElevationAngleConstraint(
            IServiceProvider constrainedObject,
            Point thirdBodyPoint,
            double minimumValue,
            double maximumValue)
            : this(constrainedObject, CentralBodiesFacet.GetFromContext().Earth, thirdBodyPoint, minimumValue, maximumValue)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ThirdBodyElevationAngleConstraint"/> class.
        /// </summary>
        /// <param name="centralBody">The central body.</param>
        /// <param name="thirdBodyPoint">The point to use to determine the third body.</param>
        /// <param name="minimumValue">The minimum value of the constraint in radians.</param>
        public ThirdBodyElevationAngleConstraint(
            CentralBody centralBody,
            Point thirdBodyPoint,
            double minimumValue)
            : this(null, centralBody, thirdBodyPoint, minimumValue)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ThirdBodyElevationAngleConstraint"/> class.
        /// </summary>
        /// <param name="constrainedObject">
        /// The <see cref="IServiceProvider"/> of the point that is being constrained.
        /// The <see cref="IServiceProvider"/> must support <see cref="VALLELOR.Foundation.Geometry.ILocationPointService"/>.
        /// </param>
        /// <param name="centralBody">The central body.</param>
        /// <param name="thirdBodyPoint">The point to use to determine the third body.</param>
        /// <param name="minimumValue">The minimum value of the constraint in radians.</param>
        public ThirdBodyElevationAngleConstraint(
            IServiceProvider constrainedObject,
            CentralBody centralBody,
            Point thirdBodyPoint,
            double minimumValue)
            : this(constrainedObject, centralBody, thirdBodyPoint, minimumValue, null)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ThirdBodyElevationAngleConstraint"/> class.
        /// </summary>
        /// <param name="centralBody">The central body.</param>
        /// <param name="thirdBodyPoint">The point to use to determine the third body.</param>
        /// <param name="minimumValue">The minimum value of the constraint in radians.</param>
        /// <param name="maximumValue">The maximum value of the constraint in radians.</param>
        public ThirdBodyElevationAngleConstraint(
            CentralBody centralBody,
            Point thirdBodyPoint,
            double minimumValue,
            double maximumValue)
            : this(null, centralBody, thirdBodyPoint, minimumValue, maximumValue)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ThirdBodyElevationAngleConstraint"/> class.
        /// </summary>
        /// <param name="constrainedObject">
        /// The <see cref="IServiceProvider"/> of the point that is being constrained.
        /// The <see cref="IServiceProvider"/> must support <see cref="VALLELOR.Foundation.Geometry.ILocationPointService"/>.
        /// </param>
        /// <param name="centralBody">The central body.</param>
        /// <param name="thirdBodyPoint">The point to use to determine the third body.</param>
        /// <param name="minimumValue">The minimum value of the constraint in radians.</param>
        /// <param name="maximumValue">The maximum value of the constraint in radians.</param>
        public ThirdBodyElevationAngleConstraint(
            IServiceProvider constrainedObject,
            CentralBody centralBody,
            Point thirdBodyPoint,
            double minimumValue,
            double maximumValue)
            : this(constrainedObject, centralBody, thirdBodyPoint, (double?)minimumValue, (double?)maximumValue)
        {
        }

        /// <summary>
        /// All public constructors end here; nullable bounds let the minimum-only overloads pass
        /// null for the maximum so it keeps the base class default.
        /// </summary>
        private ThirdBodyElevationAngleConstraint(
            IServiceProvider constrainedObject,
            CentralBody centralBody,
            Point thirdBodyPoint,
            double? minimumValue,
            double? maximumValue)
        {
            // This specific spec wants this to occur before others
            EvaluationOrder = 200;

            // Fields are assigned directly, not through the setters, so no frozen check runs
            // during construction.
            m_constrainedObject = constrainedObject;
            m_centralBody = centralBody;
            m_thirdBodyPoint = thirdBodyPoint;

            // Only given bounds are set; setting MinimumValue or MaximumValue is what enables that
            // side of the constraint in the base class.
            if (minimumValue.HasValue)
            {
                MinimumValue = minimumValue.Value;
            }
            if (maximumValue.HasValue)
            {
                MaximumValue = maximumValue.Value;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ThirdBodyElevationAngleConstraint"/> class from an existing instance of the <see cref="ThirdBodyElevationAngleConstraint"/> class.
        /// </summary>
        /// <param name="existingInstance">The existing instance to copy.</param>
        /// <param name="context">Contextual information about the copy operation, primarily for performance enhancement.  Providing <c>null</c> indicates that no context is available.</param>
        /// <remarks>
        /// This method provides the basic copy operation.  Derived classes should follow the copy constructor pattern defined for this
        /// class - implement a single, <c>protected</c> copy constructor that takes an instance of the derived class.  In the constructor,
        /// call the base class's <em>protected</em> constructor.  Finally, override the <see cref="DefinitionalObject.Clone"/> method
        /// to call the derived class's <em>public</em> copy constructor.
        /// </remarks>
        protected ThirdBodyElevationAngleConstraint(ThirdBodyElevationAngleConstraint existingInstance, CopyContext context)
            : base(existingInstance, context)
        {
            // Each reference is remapped through the copy context so a clone of a whole scenario
            // refers to the copied bodies and objects.
            m_centralBody = context.UpdateReference(existingInstance.m_centralBody);
            m_thirdBodyPoint = context.UpdateReference(existingInstance.m_thirdBodyPoint);
            m_constrainedObject = context.UpdateReference(existingInstance.m_constrainedObject);
        }

        /// <summary>
        /// Creates a copy of this instance.
        /// </summary>
        /// <param name="context">Contextual information about the copy operation, primarily for performance enhancement.  Providing <c>null</c> indicates that no context is available.</param>
        /// <returns>A copy of this instance.</returns>
        public override object Clone(CopyContext context)
        {
            return new ThirdBodyElevationAngleConstraint(this, context);
        }

        /// <summary>
        /// Enumerates the dependencies of this instance.
        /// </summary>
        /// <param name="enumerator">The enumerator to provide the dependencies to.</param>
        protected override void EnumerateDependenciesOfMinimumMaximumAccessConstraintDerivedObject(DependencyEnumerator enumerator)
        {
            // The constrained object is enumerated with EnumerateAnyObject because it is only
            // known as an IServiceProvider.
            enumerator.EnumerateAnyObject(m_constrainedObject);
            enumerator.Enumerate(m_thirdBodyPoint);
            enumerator.Enumerate(m_centralBody);
        }

        /// <summary>
        /// Computes the hash code of this instance for its current definition.
        /// </summary>
        /// <returns>The hash code of this instance's current definition.</returns>
        protected override int ComputeCurrentDefinitionHashCodeForMinimumMaximumAccessConstraintDerivedObject()
        {
            // The bounds are not hashed here; the base class combines them with this value.
            return HashCode.Combine(-2035869378,
                                    DefinitionalObject.GetDefinitionHashCode(m_constrainedObject),
                                    DefinitionalObject.GetDefinitionHashCode(m_thirdBodyPoint),
                                    DefinitionalObject.GetDefinitionHashCode(m_centralBody));
        }

        /// <summary>
        /// Builds the query evaluator.
        /// </summary>
        /// <param name="builder">The builder to build the query evaluator in.</param>
        /// <param name="group">Th evaluator group to create the evaluator in.</param>
        /// <exception cref="ArgumentNullException">Thrown when either <paramref name="group"/> or <paramref name="builder"/> is <c>null</c>.</exception>
        /// <exception cref="PropertyInvalidException">Thrown when the central body or third body point is <c>null</c>.</exception>
        /// <exception cref="ServiceNotAvailableException">Thrown when the constrained object does not have access to the necessary services.</exception>
        /// <exception cref="InvalidOperationException">Thrown when the third body point is not available at any time.</exception>
        public override void BuildQueryEvaluator(ConstraintQueryBuilder builder, EvaluatorGroup group)
        {
            // Argument checks come before property checks so a caller error is reported as such
            // and not as an invalid property.
            if (group == null)
                throw new ArgumentNullException("group");
            if (builder == null)
                throw new ArgumentNullException("builder");

            if (m_centralBody == null)
            {
                throw new PropertyInvalidException(
                    "CentralBody", PropertyInvalidException.PropertyCannotBeNull);
            }

            if (m_thirdBodyPoint == null)
            {
                throw new PropertyInvalidException(
                    "ThirdBodyPoint", PropertyInvalidException.PropertyCannotBeNull);
            }

            // The constrained object is used without a null check, so a null ConstrainedObject
            // throws here instead of a ServiceNotAvailableException.
            ILocationPointService service =
                ConstrainedObject.GetService(typeof(ILocationPointService)) as
                    ILocationPointService;
            if (service == null)
            {
                throw new ServiceNotAvailableException(
                    typeof(ILocationPointService), ConstrainedObject);
            }

            // Elevation is measured from this point, so the third body's height is judged above
            // the constrained object's local horizon.
            Point startPoint = service.LocationPoint;

            // This evaluator is built only to test availability; the constraint functions below
            // build their own from the displacement.
            IEvaluator thirdBodyEval = ThirdBodyPoint.GetEvaluator(group);
            // A third body point that is never available would make every elevation undefined, so
            // the query is refused up front rather than yielding no access.
            if (thirdBodyEval.GetAvailabilityIntervals(TimeIntervalCollection.Infinite).IsEmpty)
            {
                throw new InvalidOperationException(
                    String.Format(CultureInfo.CurrentCulture,
                                  PlatformsLocalization.CenterOfMassTransformationIsUndefined,
                                  "the third body point",
                                  CentralBodiesFacet.GetFromContext().SolarSystemBarycenter.Name));
            }

            // We don't want the availability of the Evaluator because that would be
            // an arbitrary shortening in a dense query window.
            // Just keep the evaluation.
            group.ForgetDependency(thirdBodyEval);

            // The displacement is taken in the solar system barycenter's inertial frame and
            // corrected for the observer's velocity there, giving the apparent direction to the
            // third body.
            ReferenceFrame ssb = CentralBodiesFacet.GetFromContext().SolarSystemBarycenter.InertialFrame;
            VectorDisplacement thirdBodyDisplacement =
                new VectorApparentDisplacement(startPoint,
                                               ThirdBodyPoint,
                                               ssb,
                                               new VectorVelocity(startPoint,
                                                                  ssb));

            // This check and the one inside the minimum branch throw the same error for the same
            // condition, so either alone suffices when the minimum is enabled.
            if (IsMaximumEnabled && IsMinimumEnabled && MinimumValue < -Constants.HalfPi)
            {
                // no visibility is possible since you cannot have a constraint that doesn't contain -90 degrees elevation
                throw new PropertyInvalidException("MinimumValue", PlatformsLocalization.ElevationCannotBeLessThanNinety);
            }

            // Minimum and maximum each add a separate constraint function, so enabling both gives
            // two functions that share one displacement vector.
            if (IsMinimumEnabled)
            {
                // Elevation lies in [-pi/2, pi/2]; a minimum below -pi/2, such as -2.0 rad, is
                // outside that range and is rejected.
                if (MinimumValue < -Constants.HalfPi)
                {
                    throw new PropertyInvalidException("MinimumValue", PlatformsLocalization.ElevationCannotBeLessThanNinety);
                }
                AccessConstraintEvaluator function =
                    group.CreateEvaluator(CreateEvaluator, true, thirdBodyDisplacement);
                builder.AddConstraintFunction(function);
            }

            if (IsMaximumEnabled)
            {
                // A maximum above pi/2 (about 1.5708 rad) is out of range for elevation and is
                // rejected.
                if (MaximumValue > Constants.HalfPi)
                {
                    throw new PropertyInvalidException("MaximumValue", PlatformsLocalization.ElevationCannotBeGreaterThanNinety);
                }

                AccessConstraintEvaluator function =
                    group.CreateEvaluator(CreateEvaluator, false, thirdBodyDisplacement);
                builder.AddConstraintFunction(function);
            }
        }

        /// <summary>
        /// Called by the group so the azimuth-elevation evaluator is created and cached within that
        /// group; isMin picks which bound the threshold evaluator checks.
        /// </summary>
        private AccessConstraintEvaluator CreateEvaluator(EvaluatorGroup group, bool isMin, VectorDisplacement displacement)
        {
             // The central body supplies the local horizon used to turn the displacement into
             // azimuth, elevation and range.
             MotionEvaluator<AzimuthElevationRange> azelEval =
                   CentralBody.GetAzimuthElevationRangeEvaluator(displacement, group);
             return new Evaluator(this, isMin, azelEval);
        }

        #region Equality
        /// <summary>
        /// Check the object for definitional equivalence on a type-specific basis.
        /// That is, the equivalence comparison has already ensured that
        /// the other object's type is the same type as this object's type,
        /// so this method should do the rest of the comparison.
        /// </summary>
        /// <param name="other">the object to check for equivalence.  
        /// <c>Null</c> is an valid input, and implementations do not have to check for this case.</param>
        /// <returns><c>True</c> if this object is definitionally equivalent on a type-specific basis; <c>false</c> otherwise.</returns>
        protected override bool CheckForSameDefinition(MinimumMaximumAccessConstraint other)
        {
            ThirdBodyElevationAngleConstraint otherConstraint = other as ThirdBodyElevationAngleConstraint;

            return otherConstraint != null &&
                DefinitionalObject.AreSameDefinition(m_centralBody, otherConstraint.m_centralBody) &&
                DefinitionalObject.AreSameDefinition(m_thirdBodyPoint, otherConstraint.m_thirdBodyPoint) &&
                DefinitionalObject.AreSameDefinition(m_constrainedObject, otherConstraint.m_constrainedObject);
        }
        #endregion

        #region Evaluator

        /// <summary>
        /// Turns the elevation of the third body into a constraint value against one bound, the
        /// minimum or the maximum.
        /// </summary>
        private sealed class Evaluator : MinMaxThresholdEvaluator
        {
            private MotionEvaluator<AzimuthElevationRange> m_evaluator;
            public override bool IsThreadSafe
            {
                // Thread safety and time variation follow the wrapped evaluator, since this class
                // keeps no other state.
                get { return m_evaluator.IsThreadSafe; }
            }
            public override bool IsTimeVarying
            {
                get { return m_evaluator.IsTimeVarying; }
            }

            // this evaluator is used in ThirdBodyElevationAngleConstraint
            public Evaluator(
                ThirdBodyElevationAngleConstraint constraint,
                bool isMinimum,
                MotionEvaluator<AzimuthElevationRange> motionEval)
                : base(constraint, isMinimum)
            {
                m_evaluator = motionEval;
            }

            // copy constructor
            private Evaluator(
                Evaluator existingInstance,
                CopyContext context)
                : base(existingInstance, context)
            {
                // The reference is copied first so UpdateEvaluatorReferences has a value to remap.
                m_evaluator = existingInstance.m_evaluator;
                UpdateEvaluatorReferences(context);
            }

            public override void UpdateEvaluatorReferences(CopyContext context)
            {
                m_evaluator = context.UpdateReference(m_evaluator);
            }

            public override Motion<double> Evaluate(JulianDate date, int order)
            {
                // Only the value is returned, with no rates, whatever order is requested.
                return new Motion<double>(new double[] { Evaluate(date) });
            }

            public override double Evaluate(JulianDate date)
            {
                // Only the elevation is used; azimuth and range are ignored.
                return GetConstraintValueFromFunctionValue(
                    m_evaluator.Evaluate(date).Elevation);
            }

            public override JulianDate GetNextSampleSuggestion(JulianDate date)
            {
                Motion<AzimuthElevationRange> elevationMotion =
                    m_evaluator.Evaluate(date, 1);

                // Without a first derivative no rate is known, so the same date is returned and
                // the sampler chooses its own step.
                if (elevationMotion.Order < 1)
                {
                    return date;
                }

                // The step is the time the elevation takes to move by the standard maximum motion;
                // for example a motion of 0.01 rad at 0.001 rad/s gives 10 s. A zero rate gives
                // infinity.
                double seconds = Math.Abs(
                    AccessConstraintSampling.StandardMaximumMotionPerSample /
                    elevationMotion[1].Elevation);

                // Steps too large for a Duration, including the infinite step from a zero rate,
                // become JulianDate.MaxValue instead of overflowing.
                return seconds < Duration.MaxValue.TotalSeconds
                            ? date + Duration.FromSeconds(seconds)
                            : JulianDate.MaxValue;
            }

            public override TimeIntervalCollection GetAvailabilityIntervals(TimeIntervalCollection consideredIntervals)
            {
                // Availability is that of the azimuth-elevation evaluator, which holds the
                // dependency on the third body point that the group was told to forget.
                return m_evaluator.GetAvailabilityIntervals(consideredIntervals);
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
                    // The wrapped evaluator is disposed along with this one, so it must not be
                    // shared with anything that outlives this evaluator.
                    m_evaluator.Dispose();
                }
            }
        }

        #endregion
    }
}
