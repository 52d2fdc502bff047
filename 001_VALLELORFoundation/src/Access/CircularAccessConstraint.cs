using System;
using System.Diagnostics.CodeAnalysis;
using VALLELOR.Foundation.Geometry;
using VALLELOR.Foundation.Infrastructure;
using VALLELOR.Foundation.Coordinates;
using VALLELOR.Foundation.Time;

namespace VALLELOR.Foundation.Access
{
    /// <summary>
    /// An <see cref="AccessConstraint"/> that represents an angular region
    /// around a circular body or target.  This type is defined in terms
    /// of a start angle and a stop angle rather than StartAngle/HalfSpan used by
    /// many other constraints.  Where an 'angle is ignored' in parent constriant
    /// we use the range [0, 2 π).  This restricts angle spans to the range
    /// (-2π, 2π) excluding zero.  An angle span of 2π implies full 360 degree coverage.
    /// This constraint uses multiple spheres to determine the access state, as 
    /// described in the valueType parameter.
    /// </summary>
    [SuppressMessage("Microsoft.Naming", "CA1710:IdentifiersShouldHaveCorrectSuffix", Justification = "This is the exact name needed for this class")]
    public abstract class CircularAccessConstraint : AccessConstraint
    {
        private double m_startAngle;
        private double m_stopAngle;
        /// <summary>
        /// Default tolerance in radians; the evaluator constructor rejects zero or negative values.
        /// </summary>
        private double m_tolerance = 1e-8;

        // Solved values -- not DefaultConstraintCriteria
        private double m_midPoint;
        /// <summary>
        /// Derived by SetAngularRegion; until it runs, as after the default constructor, both stay
        /// zero and so do the normalized angles.
        /// </summary>
        private double m_halfSpan;

        #region Abstract Methods
        /// <summary>
        /// Called by <see cref="AccessConstraint.ComputeCurrentDefinitionHashCode"/> in order to retrieve the
        /// hash code of the linear constraint.  Overridden by all derived constraints.
        /// </summary>
        /// <returns>The hash code of the fields in the derived class.</returns>
        protected abstract int ComputeCurrentDefinitionHashCodeForCircularAccessConstraintDerivedObject();

        /// <summary>
        /// Determines whether the first <see cref="CircularAccessConstraint"/> is equal to the second
        /// given descendant types of <see cref="CircularAccessConstraint"/>
        /// </summary>
        /// <param name="other">Constraint with which to compare.</param>
        /// <returns>True if they are the same, false otherwise.</returns>
        protected abstract bool CheckForSameDefinition(CircularAccessConstraint other);

        /// <summary>
        /// Enumerates the dependencies of this <see cref="AccessConstraint"/> given the derived type from
        /// CircularAccessConstraint that has this depends on.
        /// </summary>
        /// <param name="enumerator">Enumerator that contains the dependents.</param>
        protected abstract void EnumerateDependenciesOfCircularAccessConstraintDerivedObject(
            DependencyEnumerator enumerator);
        #endregion

        #region Properties
        /// <summary>
        /// Gets or sets the start angle for this constraint.
        /// </summary>
        public double StartAngle
        {
            get
            {
                return m_startAngle;
            }
            set
            {
                // Frozen constraints reject the change before any field is touched.
                ThrowIfFrozen();
                m_startAngle = value;
                // SetAngularRegion overwrites m_startAngle with its shifted start, so reading
                // StartAngle back may not return the value just set; the midpoint and half span
                // are recomputed each time.
                SetAngularRegion(m_startAngle, m_stopAngle);
            }
        }

        /// <summary>
        /// Gets or sets the stop angle for this constraint.
        /// </summary>
        public double StopAngle
        {
            get
            {
                return m_stopAngle;
            }
            set
            {
                ThrowIfFrozen();
                m_stopAngle = value;
                // Recomputes from the stored start, which is already the shifted one, not the
                // start originally passed in.
                SetAngularRegion(m_startAngle, m_stopAngle);
            }
        }

        /// <summary>
        /// Gets the start angle for this constraint, which is half a
        /// constraint span. (radians). A value of zero corresponds to
        /// being aligned with the x-axis of the fixed frame.
        /// </summary>
        /// <remarks>
        /// This property may be a different value that the StartAngle property
        /// depending on that property values.  For a calculated value of the start angle
        /// use the NormalizedStartAngle property.
        /// </remarks>
        public double NormalizedStartAngle
        {
            get
            {
                // Example: start π/2, stop 0 gives midpoint 5π/4 and half span 3π/4, so this is
                // π/2.
                return m_midPoint - m_halfSpan;
            }
        }

        /// <summary>
        /// Gets the stop angle for this constraint, which is half a
        /// constraint span. (radians). A value of zero corresponds to
        /// being aligned with the x-axis of the fixed frame.
        /// </summary>
        /// <remarks>
        /// This property may be a different value that the StopAngle property
        /// depending on that property values.  For a calculated value of the stop angle
        /// use the NormalizedStopAngle property.
        /// </remarks>
        public double NormalizedStopAngle
        {
            get
            {
                // For the same example this is 2π; the normalized stop always lies in [0, 2π].
                return m_midPoint + m_halfSpan;
            }
        }

        /// <summary>
        /// Allowed tolerance in the constraint; a larger value will result in
        /// faster computation (but less accurate times). radians
        /// </summary>
        public double Tolerance
        {
            get { return m_tolerance; }
            set
            {
                ThrowIfFrozen();
                // Not checked here; a non-positive tolerance is only rejected when an evaluator is
                // built.
                m_tolerance = value;
            }
        }

        #endregion

        #region Constructors
        /// <summary>
        /// Creates a default instance of this object
        /// </summary>
        protected CircularAccessConstraint()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CircularAccessConstraint"/> class.
        /// </summary>
        protected CircularAccessConstraint(CircularAccessConstraint existingInstance, CopyContext context)
            : base(existingInstance, context)
        {
            // Copies the derived midpoint and half span as well, so the copy need not call
            // SetAngularRegion.
            m_midPoint = existingInstance.m_midPoint;
            m_stopAngle = existingInstance.m_stopAngle;
            m_startAngle = existingInstance.m_startAngle;
            m_halfSpan = existingInstance.m_halfSpan;
            m_tolerance = existingInstance.m_tolerance;
        }
        #endregion

        /// <summary>
        /// Sets the region surrounding a body modeled as a sphere that does
        /// not provide access or does not contain the target.
        /// </summary>
        /// <remarks>
        /// <para>
        /// This method is useful when using faster methods for
        /// computing a constraint region.  This method ensures that a
        /// (startAngle, startAngle+half) pair have the same interpretation as the
        /// provided startAngle and stopAngle values.
        /// </para>
        /// <para>
        /// If the stop angle is more than a complete revolution from the start angle
        /// a complete revolution is assumed to be the range, that is a range of 2π.
        /// If the start angle is less than the stop angle the range is the difference
        /// between the angle truncated at full revolutions. So an angle of 3π would be a
        /// one π range while 5π would have a 3π range.  Any start angle stop angle pair that
        /// specifies a 0 degree range will be interpretted as a full revolutions access condition.
        /// The maximal range you can specify is 2π, this is a full 360 degree coverage. 
        /// </para>
        /// </remarks>
        public void SetAngularRegion(double startAngle, double stopAngle)
        {
            // we need to correct start angle to be within
            // [0, 2PI) region in all cases whether it is stred through
            // this method or not.
            double difference = stopAngle - startAngle;
            // C# % keeps the sign of the dividend, so a negative difference gives a negative
            // remainder. Examples: start 0, stop 3π gives π; start 0, stop 5π also gives π; start
            // π/2, stop 0 gives -π/2, which the branch below turns into 3π/2.
            double angularSpan = difference % VALLELOR.Foundation.Constants.TwoPi;

            // stop > start is required so that equal angles, whose remainder is also zero, are not
            // read as a full turn; they keep a span of zero. Example: start 0, stop 4π gives 2π.
            if(stopAngle > startAngle && angularSpan == 0.0)
            {
                // they are different by a multiple of 2 PI
                // indicating full access
                angularSpan = VALLELOR.Foundation.Constants.TwoPi;
            }
            else if(stopAngle < startAngle)
            {
                // we had stop-start < 0, so we got a negative angularSpan,
                // the range will always be positive though.
                angularSpan = VALLELOR.Foundation.Constants.TwoPi + angularSpan;
            }

            // Only starts below -2π are moved; a start of exactly -2π stays.
            while(startAngle < -VALLELOR.Foundation.Constants.TwoPi)
            {
                startAngle += VALLELOR.Foundation.Constants.TwoPi;
            }
            
            // Shifts down by whole turns until the range ends at or before 2π. Example: start 7,
            // span 1 becomes start about 0.717, end about 1.717.
            while(startAngle + angularSpan > VALLELOR.Foundation.Constants.TwoPi)
            {
                startAngle -= VALLELOR.Foundation.Constants.TwoPi;
            }
            
            // Shifts up until the range ends at or after 0. Together these loops leave the end in
            // [0, 2π] and the start in [-2π, 2π].
            while(startAngle + angularSpan < 0.0)
            {
                startAngle += VALLELOR.Foundation.Constants.TwoPi;
            }

            // Save the start and stop angles used for interpreted
            // endpoints of the constraint.
            m_startAngle = startAngle;
            // The stop is stored shifted with the start, so the pair bounds the same range as the
            // midpoint and half span, which the evaluator tests against.
            m_stopAngle = startAngle + angularSpan;

            // Save the normalized version of the angular limits
            m_halfSpan = angularSpan / 2.0;
            // The midpoint lies half a span past the shifted start; NormalizedStartAngle and
            // NormalizedStopAngle are rebuilt from these two.
            m_midPoint = startAngle + m_halfSpan;
        }

        /// <summary>
        /// Called by <see cref="ComputeCurrentDefinitionHashCode"/> in order to retrieve the
        /// hash code of the circular constraint.  This function cannot be overridden by
        /// derived classes -- they should rely on <see cref="ComputeCurrentDefinitionHashCodeForCircularAccessConstraintDerivedObject"/>
        /// to return their own hashing values instead.
        /// </summary>
        /// <returns>
        /// The hash code of the fields in the <see cref="AccessConstraint"/> base class and derived
        /// classes.
        /// </returns>
        sealed protected override int ComputeCurrentDefinitionHashCodeForAccessConstraintDerivedObject()
        {
            // Must cover the same fields that CheckForSameDefinition compares, so equal
            // definitions hash alike; the derived type's hash is folded in first.
            return HashCode.Combine(ComputeCurrentDefinitionHashCodeForCircularAccessConstraintDerivedObject(),
                m_halfSpan.GetHashCode(),
                m_midPoint.GetHashCode(),
                m_startAngle.GetHashCode(),
                m_stopAngle.GetHashCode(),
                m_tolerance.GetHashCode());
        }

        /// <summary>
        /// Determines whether the first <see cref="CircularAccessConstraint"/> is equal to the second
        /// <see cref="CircularAccessConstraint"/>.  This function cannot be overridden by
        /// derived classes -- they should rely on <see cref="CheckForSameDefinition"/>
        /// to return their own check for specific fields in the derived class.
        /// </summary>
        /// <param name="other">The second <see cref="AccessConstraint"/> to compare.</param>
        /// <returns>
        /// True if they are the same, false otherwise.
        /// </returns>
        sealed protected override bool CheckForSameDefinition(AccessConstraint other)
        {
            CircularAccessConstraint otherCircular = other as CircularAccessConstraint;
            // A constraint that is not circular gives false through the null check. Doubles are
            // compared exactly, so ranges equal only within rounding count as different.
            return  otherCircular != null &&
                    m_startAngle == otherCircular.m_startAngle &&
                    m_stopAngle == otherCircular.m_stopAngle &&
                    m_tolerance == otherCircular.m_tolerance &&
                    m_midPoint == otherCircular.m_midPoint &&
                    m_halfSpan == otherCircular.m_halfSpan &&
                    CheckForSameDefinition(otherCircular);
        }

        /// <summary>
        /// Enumerate the dependencies for this <see cref="AccessConstraint"/>.
        /// This interface cannot be overridden by derived types - rather derived types
        /// should rely on <see cref="EnumerateDependenciesOfCircularAccessConstraintDerivedObject"/> for
        /// dependency information that is specific to the derived type.
        /// </summary>
        /// <param name="enumerator">Enumerator object that contains the list of dependencies.</param>
        sealed protected override void EnumerateDependenciesOfAccessConstraintDerivedObject(DependencyEnumerator enumerator)
        {
            // The circular part adds no dependencies of its own, so this only forwards to the
            // derived type.
            EnumerateDependenciesOfCircularAccessConstraintDerivedObject(enumerator);
        }

        #region Circular Evaluator
        /// <summary>
        /// This provides the common evaluator functionality for all circular
        /// constraints.
        /// </summary>
        /// <remarks>
        /// Derived classes must override:
        /// Satisfied
        /// </remarks>
        protected abstract class CircularAccessConstraintEvaluator : AccessConstraintEvaluator
        {
            #region Fields
            private double m_startAngle;
            private double m_stopAngle;

            // Solved values -- not DefaultConstraintCriteria
            private double m_midPoint;
            /// <summary>
            /// Snapshot of the constraint's solved values, taken when the evaluator is built.
            /// </summary>
            private double m_halfSpan;

            #endregion

            #region Properties
            /// <summary>
            /// Gets minimum allowed value for the Azimuth; radians
            /// </summary>
            public double StartAngle
            {
                get { return m_startAngle; }
            }

            /// <summary>
            /// Gets maximum allowed value for the Azimuth; radians
            /// </summary>
            public double StopAngle
            {
                get { return m_stopAngle; }
            }
            #endregion

            #region Constructor
            /// <summary>
            /// Initializes a new instance of the <see cref="CircularAccessConstraintEvaluator"/> class.
            /// </summary>
            /// <param name="constraint"> A constraint containing a lot of
            /// the data used to perform the evaluation.</param>
            ///
            /// <exception cref="PropertyInvalidException">
            /// Thrown when the constraint property Tolerance is created
            /// with a non-positive value.
            /// </exception>
            protected CircularAccessConstraintEvaluator(CircularAccessConstraint constraint)
            {
                if (constraint == null)
                {
                    throw new ArgumentNullException("constraint");
                }

                // Checked before any field is copied, so a rejected constraint yields no partly
                // built evaluator.
                if (constraint.m_tolerance <= 0.0)
                {
                    throw new PropertyInvalidException("Tolerance", PropertyInvalidException.PropertyMustBePositive);
                }

                // Values are copied, so changing the constraint later does not alter an evaluator
                // already made.
                m_stopAngle = constraint.m_stopAngle;
                m_startAngle = constraint.m_startAngle;
                m_midPoint = constraint.m_midPoint;
                m_halfSpan = constraint.m_halfSpan;
                // Tolerance is held by the base evaluator, not by a field of this type.
                Tolerance = constraint.m_tolerance;
            }

            /// <summary>
            /// Initializes a new instance of the <see cref="CircularAccessConstraintEvaluator"/> class.
            /// </summary>
            protected CircularAccessConstraintEvaluator(CircularAccessConstraintEvaluator existingInstance, CopyContext context)
                : base(existingInstance, context)
            {
                m_startAngle = existingInstance.m_startAngle;
                m_stopAngle = existingInstance.m_stopAngle;
                m_midPoint = existingInstance.m_midPoint;
                m_halfSpan = existingInstance.m_halfSpan;
            }
            #endregion

            #region Methods

            #region GetFunctionValueInDomain
            /// <summary>
            /// Takes the provided angle and determines how much greater
            /// or less than the derived start or stop angle it is.
            /// </summary>
            /// <param name="value">
            /// The value to get the function value of.
            /// </param>
            /// <returns>The function value</returns>
            protected double GetFunctionValueInDomain(double value)
            {
                // Modify the input azimuth to an equivalent
                // azimuth adjacent to the constraint's
                // azimuth range if needed
                double adjustedAzimuth = GetAdjustedValue(value);

                // Computer penalty value
                // If not satisfied this should be negative

                if (adjustedAzimuth > StopAngle)
                {
                    // Over towards stop angle
                    // subtract to get negative value
                    return StopAngle - adjustedAzimuth;
                }
                
                // Reached only when the adjusted value is at most StopAngle; a value below
                // StartAngle gives a negative distance to the start.
                if (adjustedAzimuth < StartAngle)
                {
                    // Over towards start angle
                    return adjustedAzimuth - StartAngle;
                }

                // This is the farthest away that we could be
                // and be in the constraint.
                if (adjustedAzimuth == StopAngle ||
                    adjustedAzimuth == StartAngle)
                {
                    // A boundary value counts as satisfied with no margin.
                    return 0.0;
                }

                // Compute by how much we satisfy being towards the start angle from the stop
                double insideStopAngle = StopAngle - adjustedAzimuth;
                // Inside the range the result is the positive distance to the nearer boundary.
                // Example: start 0, stop π/2, value π/4 gives π/4; value -0.1 gives -0.1. The
                // limits used are StartAngle and StopAngle, not the midpoint and half span.
                double insideStartAngle = adjustedAzimuth - StartAngle;
                return Math.Min(insideStopAngle, insideStartAngle);
            }
            #endregion

            #region GetAdjustedAzimuth
            /// <summary>
            /// Takes an input azimuth or azimuth rate and returns an equivalent azimuth that is
            /// inside or nearest to the range between the start and stop angles.
            /// </summary>
            /// <param name="value">The azimuth or azmiuth rate to transform.</param>
            /// <returns>Equivalent azimuth or azimuth rate</returns>
            private double GetAdjustedValue(double value)
            {
                // All the constraint angles are on a flat plane, which means that the startAngle
                // and stopAngle do not rotate around indefinitely.  As a result, this is a finite
                // range of angles.  However, because we use the same coordinate system for the input
                // azimuth as we do internally [-2π, 2π], we need to be sure that all our azimuth
                // inputs are within that finite range.
                //
                // For example, an azimuth value of +2π is exactly equal to the value -2π and
                // exactly equal to the value 0.  If all our azimuth angles are within range [-2π, 2π]
                // (note that exactly -π can be adjusted to +π if necessary), it is possible
                // to determine whether it is closer to go from the azimuth to the startAngle
                // or the stopAngle and adjust as necessary.

                // Check if azimuth larger than upper azimuth
                if (value > StopAngle)
                {
                    // If converting from an angle smaller than the start angle to an angle
                    // larger than the start angle, go the fewest number of angles.  Eg,
                    // if StartAngle - 10 degrees and value = 355 degrees, we should convert value
                    // to -5 degrees, not 365 degrees
                    double lowerAngle = value;
                    // The loop below runs at least once, since the value is above StopAngle, so
                    // initialValue ends as the last value still above StopAngle. The value must be
                    // finite: infinity stays above StopAngle after every subtraction.
                    double initialValue = value;

                    // Steps down whole turns; the number of steps grows with how far the value
                    // lies above the range.
                    while (lowerAngle > StopAngle)
                    {
                        initialValue = lowerAngle;
                        lowerAngle -= (Constants.TwoPi);
                    }

                    // Landing inside the range needs no choice. With a strict comparison, landing
                    // exactly on StartAngle falls through to the distance check, where diff2 is
                    // zero.
                    if (lowerAngle > StartAngle)
                    {
                        return lowerAngle;
                    }

                    // Otherwise the value sits in the gap outside the range, and the candidate
                    // above StopAngle and the one below StartAngle are compared by distance to the
                    // nearer end. Example: start 10°, stop 20°, value 355°: diff1 is 335°, diff2
                    // is 15°, so -5° is returned.
                    double diff1 = initialValue - StopAngle;
                    double diff2 = StartAngle - lowerAngle;

                    // If they are the same distance to the pattern, return the initial value
                    if (diff1 == diff2)
                    {
                        // A tie keeps the candidate above StopAngle.
                        return initialValue;
                    }

                    return (diff1 < diff2) ? initialValue : lowerAngle;
                }

                // Check if azimuth smaller than lower azimuth
                if (value >= StartAngle)
                {
                    // Values within [StartAngle, StopAngle] are returned unchanged.
                    return value;
                }

                // We must be closer to the ending azimuth so add 2p as required
                double igorneredInitialValue = value;
                double finalValue = value;

                // Mirror of the loop above: steps up whole turns, keeping the last value still
                // below StartAngle. It runs at least once here, since the value is below
                // StartAngle.
                while (finalValue < StartAngle)
                {
                    igorneredInitialValue = finalValue;
                    finalValue += Constants.TwoPi;
                }

                // With a strict comparison, landing exactly on StopAngle goes to the distance
                // check, where distance1 is zero.
                if (finalValue < StopAngle)
                {
                    return finalValue;
                }

                double distance1 = finalValue - StopAngle;
                double distance2 = StartAngle - igorneredInitialValue;

                // If they are the same distance to the pattern, return the initial value
                if (distance1 == distance2)
                {
                    // A tie keeps the candidate below StartAngle.
                    return igorneredInitialValue;
                }

                return (distance1 < distance2) ? finalValue : igorneredInitialValue;
            }
            #endregion
            #endregion
        }
        #endregion
    }
}
