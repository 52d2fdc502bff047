using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using VALLELOR.Foundation.Geometry;
using VALLELOR.Foundation.Infrastructure;
using VALLELOR.Foundation.Coordinates;
using VALLELOR.Foundation.NumericalMethods.Advanced;
using VALLELOR.Foundation.Time;

namespace VALLELOR.Foundation.NumericalMethods
{
    /// <summary>
    /// Computes covariance sigmas and orientation in the same <see cref="Axes"/> over a period of time 
    /// via interpolation of input data.
    /// </summary>
    public class Covariance3By3SizeAndOrientationInterpolator : DynamicCovariance3By3
    {
        InterpolationAlgorithm m_sigmaInterpolationAlgorithm;
        int m_sigmaDegree;
        InterpolationAlgorithm m_rotationInterpolationAlgorithm;
        int m_rotationDegree;
        DateMotionCollection<Covariance3By3SizeAndOrientation, Covariance3By3Derivative> m_data;
        IList<JulianDate> m_segmentBoundaryTimes;
        Axes m_definedInAxes;
        AxesCovarianceOrientationFromInterpolator m_orientationAxes;

        #region Public Properties

        /// <summary>
        /// Gets or sets the collection of times at which to separate all data into smaller segments for interpolating.
        /// </summary>
        /// <value>The collection of times at which to separate all data into smaller segments for interpolating.</value>
        /// <remarks>It is useful to separate into its own segment all maneuvers or other significant events to avoid
        /// creating a discontinuity during the interpolation. This is optional and only applies to pure interpolation; 
        /// it does not apply to the guidable evaluator.</remarks>
        public IList<JulianDate> SegmentBoundaryTimes
        {
            get { return m_segmentBoundaryTimes; }
            set
            {
                ThrowIfFrozen();
                m_segmentBoundaryTimes = value;
            }
        }

        /// <summary>
        /// Gets or sets the time-varying covariance.
        /// </summary>
        /// <value>
        /// The time-varying covariance.
        /// </value>
        public DateMotionCollection<Covariance3By3SizeAndOrientation, Covariance3By3Derivative> CovarianceData
        {
            get { return m_data; }
            set 
            {
                ThrowIfFrozen();
                m_data = value;
            }
        }

        /// <summary>
        /// Gets or sets the time-varying covariance.
        /// </summary>
        /// <value>
        /// The time-varying covariance.
        /// </value>
        [Obsolete("This interpolator class no longer uses a DateMotionCollection of only Covariance3By3SizeAndOrientation, instead use the CovarianceData property that gets and sets a DateMotionCollection of Covariance3By3SizeAndOrientation and Covariance3By3Derivative.")]
        public DateMotionCollection<Covariance3By3SizeAndOrientation> Data
        {
            get
            {
                if (m_data == null)
                    return null;

                // Builds a new values-only collection on each call. Derivatives are not carried,
                // and edits to the result do not reach CovarianceData.
                DateMotionCollection<Covariance3By3SizeAndOrientation> returnValue = new DateMotionCollection<Covariance3By3SizeAndOrientation>();

                for (int idx = 0; idx < m_data.Count; ++idx)
                    returnValue.Add(m_data.Dates[idx], m_data.Values[idx]);

                return returnValue;
            }
            set
            {
                ThrowIfFrozen();

                if (value == null)
                {
                    m_data = null;
                }
                else
                {
                    // Only values are copied; derivative data is not available from this
                    // collection type.
                    m_data = new DateMotionCollection<Covariance3By3SizeAndOrientation, Covariance3By3Derivative>();
                    for (int idx = 0; idx < value.Count; ++idx)
                        m_data.Add(value.Dates[idx], value.Values[idx]);
                }
            }
        }

        /// <summary>
        /// Gets or sets the degree for interpolating the <see cref="Covariance3By3SizeAndOrientation.Sigmas"/>.
        /// </summary>
        /// <value>The sigma degree.</value>
        public int SigmaDegree
        {
            get { return m_sigmaDegree; }
            set
            {
                ThrowIfFrozen();
                m_sigmaDegree = value;
            }
        }

        /// <summary>
        /// Gets or sets the degree for interpolating the <see cref="Covariance3By3SizeAndOrientation.Rotation"/>.
        /// </summary>
        /// <value>The rotation degree.</value>
        public int RotationDegree
        {
            get { return m_rotationDegree; }
            set
            {
                ThrowIfFrozen();
                m_rotationDegree = value;
            }
        }

        /// <summary>
        /// Gets or sets the interpolation algorithm to use to interpolate the sigma values.
        /// </summary>
        /// <value>The sigma interpolation algorithm.</value>
        public InterpolationAlgorithm SigmaInterpolationAlgorithm
        {
            get
            {
                return m_sigmaInterpolationAlgorithm;
            }
            set
            {
                ThrowIfFrozen();
                m_sigmaInterpolationAlgorithm = value;
            }
        }

        /// <summary>
        /// Gets or sets the interpolation algorithm to use to interpolate the rotation to transform from the orientation
        /// axes to the defined in axes.
        /// </summary>
        /// <value>The rotation interpolation algorithm.</value>
        public InterpolationAlgorithm RotationInterpolationAlgorithm
        {
            get
            {
                return m_rotationInterpolationAlgorithm;
            }
            set
            {
                ThrowIfFrozen();
                m_rotationInterpolationAlgorithm = value;
            }
        }

        /// <summary>
        /// Gets or sets the <see cref="Axes"/> in which the <see cref="Covariance3By3"/>s are defined
        /// and the <see cref="Covariance3By3Evaluator.DefinedIn"/>.
        /// </summary>
        /// <remarks>
        /// Specify null to define the covariances in the axes their <see cref="Covariance3By3SizeAndOrientation.Rotation"/> is defined.
        /// </remarks>
        public Axes DefinedInAxes
        {
            get
            {
                return m_definedInAxes;
            }
            set
            {
                ThrowIfFrozen();
                m_definedInAxes = value;
            }
        }

        /// <summary>
        /// Gets the axes in which the covariance orientation is defined.
        /// </summary>
        /// <value>The covariance orientation axes.</value>
        public override Axes OrientationAxes
        {
            get { return m_orientationAxes; }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="Covariance3By3SizeAndOrientationInterpolator"/> class.
        /// </summary>
        public Covariance3By3SizeAndOrientationInterpolator()
            : this(new LinearApproximation(), 1, new LagrangePolynomialApproximation(), 1, (DateMotionCollection<Covariance3By3SizeAndOrientation, Covariance3By3Derivative>)null, null)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Covariance3By3SizeAndOrientationInterpolator"/> class.
        /// </summary>
        /// <param name="data">The time-varying covariance.</param>
        [Obsolete("This interpolator class no longer uses a DateMotionCollection of only Covariance3By3SizeAndOrientation, instead use the equivalent constructor that accepts a DateMotionCollection of Covariance3By3SizeAndOrientation and Covariance3By3Derivative.")]
        public Covariance3By3SizeAndOrientationInterpolator(DateMotionCollection<Covariance3By3SizeAndOrientation> data)
            : this(new LinearApproximation(), 1, new LagrangePolynomialApproximation(), 1, data, null)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Covariance3By3SizeAndOrientationInterpolator"/> class.
        /// </summary>
        /// <param name="sigmaInterpolationAlgorithm">The interpolation algorithm to use to interpolate the sigma values.</param>
        /// <param name="sigmaDegree">The degree for interpolating the sigmas.</param>
        /// <param name="rotationInterpolationAlgorithm">The interpolation algorithm to use to interpolate the rotation to transform
        /// from the orientation axes to the defined in axes.</param>
        /// <param name="rotationDegree">The degree for interpolating the rotation.</param>
        /// <param name="data">The time-varying covariance.</param>
        [Obsolete("This interpolator class no longer uses a DateMotionCollection of only Covariance3By3SizeAndOrientation, instead use the equivalent constructor that accepts a DateMotionCollection of Covariance3By3SizeAndOrientation and Covariance3By3Derivative.")]
        public Covariance3By3SizeAndOrientationInterpolator(InterpolationAlgorithm sigmaInterpolationAlgorithm, int sigmaDegree, 
            InterpolationAlgorithm rotationInterpolationAlgorithm, int rotationDegree,
            DateMotionCollection<Covariance3By3SizeAndOrientation> data)
            : this(sigmaInterpolationAlgorithm, sigmaDegree, rotationInterpolationAlgorithm, rotationDegree, data, null)
        { }
       
        /// <summary>
        /// Initializes a new instance of the <see cref="Covariance3By3SizeAndOrientationInterpolator"/> class.
        /// </summary>
        /// <param name="sigmaInterpolationAlgorithm">The interpolation algorithm to use to interpolate the sigma values.</param>
        /// <param name="sigmaDegree">The degree for interpolating the sigmas.</param>
        /// <param name="rotationInterpolationAlgorithm">The interpolation algorithm to use to interpolate the rotation to transform
        /// from the orientation axes to the defined in axes.</param>
        /// <param name="rotationDegree">The degree for interpolating the rotation.</param>
        /// <param name="data">The time-varying covariance.</param>
        /// <param name="segmentBoundaryTimes">The times at which to separate all data into smaller segments for interpolating. May be <c>null</c>.</param>
        [Obsolete("This interpolator class no longer uses a DateMotionCollection of only Covariance3By3SizeAndOrientation, instead use the equivalent constructor that accepts a DateMotionCollection of Covariance3By3SizeAndOrientation and Covariance3By3Derivative.")]
        public Covariance3By3SizeAndOrientationInterpolator(InterpolationAlgorithm sigmaInterpolationAlgorithm, int sigmaDegree,
            InterpolationAlgorithm rotationInterpolationAlgorithm, int rotationDegree,
            DateMotionCollection<Covariance3By3SizeAndOrientation> data, IList<JulianDate> segmentBoundaryTimes)
        {
            m_sigmaInterpolationAlgorithm = sigmaInterpolationAlgorithm;
            m_sigmaDegree = sigmaDegree;
            m_rotationInterpolationAlgorithm = rotationInterpolationAlgorithm;
            m_rotationDegree = rotationDegree;
            // Goes through the Data setter to convert the values-only collection into the two-type
            // collection used internally.
            Data = data;
            m_segmentBoundaryTimes = segmentBoundaryTimes;
            // The orientation axes hold this instance and are exposed through OrientationAxes.
            m_orientationAxes = new AxesCovarianceOrientationFromInterpolator(this);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Covariance3By3SizeAndOrientationInterpolator"/> class.
        /// </summary>
        /// <param name="data">The time-varying covariance.</param>
        public Covariance3By3SizeAndOrientationInterpolator(DateMotionCollection<Covariance3By3SizeAndOrientation, Covariance3By3Derivative> data)
            : this(new LinearApproximation(), 1, new LagrangePolynomialApproximation(), 1, data, null)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Covariance3By3SizeAndOrientationInterpolator"/> class.
        /// </summary>
        /// <param name="sigmaInterpolationAlgorithm">The interpolation algorithm to use to interpolate the sigma values.</param>
        /// <param name="sigmaDegree">The degree for interpolating the sigmas.</param>
        /// <param name="rotationInterpolationAlgorithm">The interpolation algorithm to use to interpolate the rotation to transform
        /// from the orientation axes to the defined in axes.</param>
        /// <param name="rotationDegree">The degree for interpolating the rotation.</param>
        /// <param name="data">The time-varying covariance.</param>
        public Covariance3By3SizeAndOrientationInterpolator(InterpolationAlgorithm sigmaInterpolationAlgorithm, int sigmaDegree,
            InterpolationAlgorithm rotationInterpolationAlgorithm, int rotationDegree,
            DateMotionCollection<Covariance3By3SizeAndOrientation, Covariance3By3Derivative> data)
            : this(sigmaInterpolationAlgorithm, sigmaDegree, rotationInterpolationAlgorithm, rotationDegree, data, null)
        { }
       
        /// <summary>
        /// Initializes a new instance of the <see cref="Covariance3By3SizeAndOrientationInterpolator"/> class.
        /// </summary>
        /// <param name="sigmaInterpolationAlgorithm">The interpolation algorithm to use to interpolate the sigma values.</param>
        /// <param name="sigmaDegree">The degree for interpolating the sigmas.</param>
        /// <param name="rotationInterpolationAlgorithm">The interpolation algorithm to use to interpolate the rotation to transform
        /// from the orientation axes to the defined in axes.</param>
        /// <param name="rotationDegree">The degree for interpolating the rotation.</param>
        /// <param name="data">The time-varying covariance.</param>
        /// <param name="segmentBoundaryTimes">The times at which to separate all data into smaller segments for interpolating. May be <c>null</c>.</param>
        public Covariance3By3SizeAndOrientationInterpolator(InterpolationAlgorithm sigmaInterpolationAlgorithm, int sigmaDegree,
            InterpolationAlgorithm rotationInterpolationAlgorithm, int rotationDegree,
            DateMotionCollection<Covariance3By3SizeAndOrientation, Covariance3By3Derivative> data, IList<JulianDate> segmentBoundaryTimes)
        {
            m_sigmaInterpolationAlgorithm = sigmaInterpolationAlgorithm;
            m_sigmaDegree = sigmaDegree;
            m_rotationInterpolationAlgorithm = rotationInterpolationAlgorithm;
            m_rotationDegree = rotationDegree;
            m_data = data;
            m_segmentBoundaryTimes = segmentBoundaryTimes;
            m_orientationAxes = new AxesCovarianceOrientationFromInterpolator(this);
        }

        // This constructor is needed for copy behavior.
        protected Covariance3By3SizeAndOrientationInterpolator(Covariance3By3SizeAndOrientationInterpolator existingInstance, CopyContext context)
            : base(existingInstance, context)
        {
            m_data = context.UpdateReference(existingInstance.m_data);
            m_rotationDegree = existingInstance.m_rotationDegree;
            m_rotationInterpolationAlgorithm = context.UpdateReference(existingInstance.m_rotationInterpolationAlgorithm);
            m_segmentBoundaryTimes = context.UpdateReference(existingInstance.m_segmentBoundaryTimes);
            m_sigmaDegree = existingInstance.m_sigmaDegree;
            m_sigmaInterpolationAlgorithm = context.UpdateReference(existingInstance.m_sigmaInterpolationAlgorithm);
            m_definedInAxes = context.UpdateReference(existingInstance.m_definedInAxes);
            m_orientationAxes = context.UpdateReference(existingInstance.m_orientationAxes);
            // The orientation axes are built around a specific interpolator. If the copy context
            // kept the original object, a new one bound to the copy is made, so the copy does not
            // report the original's orientation.
            if (m_orientationAxes == existingInstance.m_orientationAxes)
                m_orientationAxes = new AxesCovarianceOrientationFromInterpolator(this);
        }

        #endregion

        /// <summary>
        /// Creates a copy of the current instance.
        /// </summary>
        /// <param name="context">Context for managing the copy process.</param>
        /// <returns>A copy of the current instance.</returns>
        public override object Clone(CopyContext context)
        {
            return new Covariance3By3SizeAndOrientationInterpolator(this, context);
        }

        #region DefinitionalObject easiness

        protected override void EnumerateDependenciesOfDynamicCovariance3By3DerivedObject(DependencyEnumerator enumerator)
        {
            // The orientation axes depend on this object's definition and are reported with the
            // defined-in axes.
            enumerator.Enumerate(m_orientationAxes);
            enumerator.Enumerate(m_definedInAxes);
        }

        protected override int ComputeCurrentDefinitionHashCodeForDynamicCovariance3By3DerivedObject()
        {
            // The fields must match those compared in CheckForSameDefinition so that equal
            // definitions hash equally. The orientation axes are left out because they are derived
            // from this instance.
            return HashCode.Combine(
                -149226350,
                DefinitionalObject.GetDefinitionHashCode(m_data),
                m_rotationDegree.GetHashCode(),
                DefinitionalObject.GetDefinitionHashCode(m_rotationInterpolationAlgorithm),
                DefinitionalObject.GetCollectionHashCode(m_segmentBoundaryTimes),
                m_sigmaDegree.GetHashCode(),
                DefinitionalObject.GetDefinitionHashCode(m_sigmaInterpolationAlgorithm),
                DefinitionalObject.GetDefinitionHashCode(m_definedInAxes));
        }

        /// <summary>
        /// Indicates whether or not the current instance and the specified instance are the same definition.
        /// </summary>
        /// <param name="other">The other object to which this object is being compared.</param>
        /// <returns>true if the definitions are the same definition; otherwise, false.</returns>
        public override bool CheckForSameDefinition(DynamicCovariance3By3 other)
        {
            Covariance3By3SizeAndOrientationInterpolator other2 = other as Covariance3By3SizeAndOrientationInterpolator;
            return other2 != null &&
                DefinitionalObject.AreSameDefinition(m_data, other2.m_data) &&
                DefinitionalObject.AreSameDefinition(m_definedInAxes, other2.m_definedInAxes) &&
                m_sigmaDegree == other2.m_sigmaDegree &&
                m_rotationDegree == other2.m_rotationDegree &&
                DefinitionalObject.CollectionItemsAreSameDefinition(m_segmentBoundaryTimes, other2.m_segmentBoundaryTimes) &&
                DefinitionalObject.AreSameDefinition(m_sigmaInterpolationAlgorithm, other2.m_sigmaInterpolationAlgorithm) &&
                DefinitionalObject.AreSameDefinition(m_rotationInterpolationAlgorithm, other2.m_rotationInterpolationAlgorithm);
        }

        #endregion

        #region GetEvaluator

        /// <inheritdoc/>
        public override Covariance3By3Evaluator GetEvaluator(EvaluatorGroup group)
        {
            if (group == null)
                throw new ArgumentNullException("group");
            
            return group.CreateEvaluator(CreateEvaluator);
        }

        /// <summary>
        /// Validates the configuration only when an evaluator is requested. Property setters accept
        /// any value.
        /// </summary>
        private CovarianceEvaluatorInDefaultAxes CreateEvaluator(EvaluatorGroup group)
        {
            if (m_data == null)
                throw new PropertyInvalidException("Data", PropertyInvalidException.PropertyCannotBeNull);

            // A degree below 1 would leave a window of a single point, which cannot interpolate
            // between samples.
            if (m_sigmaDegree < 1)
                throw new PropertyInvalidException("SigmaDegree", PropertyInvalidException.PropertyCannotBeLessThanOne);

            if (m_rotationDegree < 1)
                throw new PropertyInvalidException("RotationDegree", PropertyInvalidException.PropertyCannotBeLessThanOne);

            if (m_sigmaInterpolationAlgorithm == null)
                throw new PropertyInvalidException("SigmaInterpolationAlgorithm", PropertyInvalidException.PropertyCannotBeNull);

            if (m_rotationInterpolationAlgorithm == null)
                throw new PropertyInvalidException("RotationInterpolationAlgorithm", PropertyInvalidException.PropertyCannotBeNull);

            // Ensure the order of the input data is high enough to provide the requested interpolation order.
            string reason;
            // Algorithms that use derivatives need the data to carry at least that many, for
            // example first derivatives for an algorithm whose OrderRequired is 1.
            if (m_data.Order < m_sigmaInterpolationAlgorithm.OrderRequired)
            {
                reason = string.Format(CultureInfo.CurrentCulture, CoreLocalization.InterpolatorRequiresHigherOrderDerivative, m_sigmaInterpolationAlgorithm.OrderRequired, m_data.Order);
                throw new InvalidOperationException(reason);
            }

            if (m_data.Order < m_rotationInterpolationAlgorithm.OrderRequired)
            {
                reason = string.Format(CultureInfo.CurrentCulture, CoreLocalization.InterpolatorRequiresHigherOrderDerivative, m_rotationInterpolationAlgorithm.OrderRequired, m_data.Order);
                throw new InvalidOperationException(reason);
            }

            DateMotionCollection<Covariance3By3SizeAndOrientation, Covariance3By3Derivative> decomposedData = DecomposeSizeAndOrientationList(m_data);

            // The boundary list is copied, so later changes to the caller's list do not shift
            // segments in an evaluator already created.
            List<JulianDate> segmentBoundaryTimes = m_segmentBoundaryTimes == null ? null : new List<JulianDate>(m_segmentBoundaryTimes);
            return new CovarianceEvaluatorInDefaultAxes(m_sigmaInterpolationAlgorithm, m_sigmaDegree, m_rotationInterpolationAlgorithm, m_rotationDegree, decomposedData.CreateImmutableView(), segmentBoundaryTimes, m_definedInAxes);
        }

        /// <inheritdoc/>
        public override Covariance3By3Evaluator GetEvaluator(Axes definedIn, EvaluatorGroup group)
        {
            // The axes are required here. Use the other overload for the axes the data is defined
            // in.
            if (definedIn == null)
                throw new ArgumentNullException("definedIn");
            if (group == null)
                throw new ArgumentNullException("group");

            return group.CreateEvaluator(CreateEvaluator, definedIn);
        }

        /// <summary>
        /// Pairs the sigmas with the rotation from OrientationAxes into definedIn, so the result is
        /// in the caller's axes and not the data's own.
        /// </summary>
        private CovarianceEvaluatorInCustomAxes CreateEvaluator(EvaluatorGroup group, Axes definedIn)
        {
            return new CovarianceEvaluatorInCustomAxes(GetStandardDeviationEvaluator(group),
                new AxesInAxes(definedIn, OrientationAxes).GetEvaluator(group), definedIn);
        }
        #endregion

        #region Helpers

        // Rebuilds the list of covariances so that the orientation of each entry is as consistent as possible
        // with the orientation of the entry before it.
        static DateMotionCollection<Covariance3By3SizeAndOrientation, Covariance3By3Derivative> DecomposeSizeAndOrientationList(
            DateMotionCollection<Covariance3By3SizeAndOrientation, Covariance3By3Derivative> covariances)
        {
            DateMotionCollection<Covariance3By3SizeAndOrientation, Covariance3By3Derivative> output =
                new DateMotionCollection<Covariance3By3SizeAndOrientation, Covariance3By3Derivative>();
            UnitQuaternion previous = UnitQuaternion.Undefined;

            for (int idx = 0; idx < covariances.Count; ++idx)
            {
                Covariance3By3SizeAndOrientation sizeAndOrientation = covariances.Values[idx];
                output.Add(covariances.Dates[idx], DecomposeCovariance(sizeAndOrientation, previous));
                // The adjusted rotation, not the input one, becomes the reference for the next
                // entry, so adjustments chain along the list. Empty input gives an empty output.
                previous = output.Values[idx].Rotation;
            }

            return output;
        }

        /// <summary>
        /// Returns the covariance with its orientation replaced by an equivalent one closest to
        /// previous, so the rotation tables change smoothly between samples. When previous is
        /// undefined, the entry is returned unchanged.
        /// </summary>
        private static Covariance3By3SizeAndOrientation DecomposeCovariance(Covariance3By3SizeAndOrientation covariance,
            UnitQuaternion previous)
        {
            Cartesian sigmas = covariance.Sigmas;
            UnitQuaternion orientation = covariance.Rotation;
            if (!previous.IsUndefined)
            {
                // Check if a reflection of the orientation would make it more consistent with the previous rotation.
                double opposite = UpdateQuaternionForReflection(previous, ref orientation);

                // Also test whether a quarter turn about the X axis yields a more consistent rotation.
                UnitQuaternion leftHanded = new UnitQuaternion(-1.0 / Math.Sqrt(2.0), -1.0 / Math.Sqrt(2.0), 0.0, 0.0);
                // A quarter turn about the body X axis moves the old Y axis onto Z and Z onto Y.
                // It is then checked for half-turn reflections as well before being compared.
                UnitQuaternion update = orientation * leftHanded;
                double updatedOpposite = UpdateQuaternionForReflection(previous, ref update);
                // Only taken when strictly closer than the reflected original; the sigmas must
                // then be swapped to match.
                if (updatedOpposite > opposite)
                {
                    orientation = update;

                    // Lastly, we swap the Z and Y sigma values to maintain the correspondence between which
                    // sigma should match with which axis since the direction this axis points in has changed.
                    sigmas = new Cartesian(sigmas.X, sigmas.Z, sigmas.Y);
                }
            }
            return new Covariance3By3SizeAndOrientation(sigmas, orientation);
        }

        /// <summary>
        /// Tests whether a half turn about one of the covariance's own principal axes brings the
        /// orientation closer to the reference. Such a turn leaves the uncertainty ellipsoid
        /// unchanged. The orientation is replaced only when it gets closer. The return value is |W|
        /// of reference⁻¹·orientation for the chosen result: 1 means identical and 0 means a half
        /// turn apart.
        /// </summary>
        private static double UpdateQuaternionForReflection(UnitQuaternion reference, ref UnitQuaternion orientation)
        {
            // This is the conjugate of the reference, which is its inverse for a unit quaternion,
            // so difference is the rotation left between reference and orientation.
            UnitQuaternion negatedYZ = new UnitQuaternion(reference.W, -reference.X, -reference.Y, -reference.Z);
            UnitQuaternion difference = negatedYZ * orientation;

            double closest = Math.Abs(difference.W);
            double w = 0.0;
            double x = 0.0;
            double y = 0.0;
            double z = 0.0;

            // Picks the largest vector component of the difference, which is the body axis the
            // difference mostly turns about. A tie between X and Y falls to the Y/Z comparison.
            if (Math.Abs(difference.X) > Math.Abs(difference.Y))
            {
                if (Math.Abs(difference.X) > Math.Abs(difference.Z))
                    x = 1.0;
                else
                    z = 1.0;
            }
            else
            {
                if (Math.Abs(difference.Y) > Math.Abs(difference.Z))
                    y = 1.0;
                else
                    z = 1.0;
            }
            // This is a pure unit quaternion, a 180° turn about the chosen X, Y or Z axis.
            // Example: if orientation equals the reference turned half way about X, the difference
            // is (0,1,0,0) and closest is 0. Applying (0,1,0,0) gives |W| = 1, so the turned
            // version is kept and 1 is returned.
            UnitQuaternion opposite = new UnitQuaternion(w, x, y, z);

            // Applied on the right, so the turn is about the covariance's body axis and not about
            // the reference frame.
            difference = orientation * opposite;
            UnitQuaternion updated = negatedYZ * difference;
            // Strictly greater, so on a tie the orientation is left as it was.
            if (Math.Abs(updated.W) > closest)
            {
                closest = Math.Abs(updated.W);
                orientation = difference;
            }

            return closest;
        }
        #endregion

        #region CovarianceEvaluatorInDefaultAxes

        /// <summary>
        /// Interpolates sigmas and rotation from the samples in the axes the data is defined in. It
        /// caches interpolation tables between calls, so one instance must not be shared across
        /// threads.
        /// </summary>
        class CovarianceEvaluatorInDefaultAxes : Covariance3By3Evaluator
        {
            readonly InterpolationAlgorithm m_sigmaInterpolator;
            readonly int m_sigmaDegree;
            readonly InterpolationAlgorithm m_rotationInterpolator;
            readonly int m_rotationDegree;
            readonly ImmutableDateMotionCollection<Covariance3By3SizeAndOrientation, Covariance3By3Derivative> m_data;
            readonly List<JulianDate> m_segmentBoundaryTimes;

            int m_inputOrder;

            double[] m_xTableSigmaDouble;
            double[] m_xTableRotDouble; 
            double[] m_yTableSigmaDouble;
            double[] m_yTableRotDouble; 
            int m_lastIndex = -1;
            int m_lastBoundaryTimeIndex = -1;

            UnitQuaternion m_quaternion0;

            Axes m_definedIn;

            /// <inheritdoc/>
            public override Axes DefinedIn
            {
                get { return m_definedIn; }
            }

            public override bool IsThreadSafe
            {
                get { return false; }
            }

            /// <inheritdoc/>
            public override bool IsTimeVarying
            {
                get { return true; }
            }

            public CovarianceEvaluatorInDefaultAxes(InterpolationAlgorithm sigmaInterpolator, int sigmaDegree, InterpolationAlgorithm rotationInterpolator, int rotationDegree, ImmutableDateMotionCollection<Covariance3By3SizeAndOrientation, Covariance3By3Derivative> data, List<JulianDate> segmentBoundaryTimes, Axes definedIn)
            {
                m_sigmaInterpolator = sigmaInterpolator;
                m_sigmaDegree = sigmaDegree;
                m_rotationInterpolator = rotationInterpolator;
                m_rotationDegree = rotationDegree;
                m_data = data;
                m_segmentBoundaryTimes = segmentBoundaryTimes;
                m_definedIn = definedIn;
            }

            // This constructor is needed for copy behavior.
            protected CovarianceEvaluatorInDefaultAxes(CovarianceEvaluatorInDefaultAxes existingInstance, CopyContext context)
                : base(existingInstance, context)
            {
                m_sigmaInterpolator = context.UpdateReference(existingInstance.m_sigmaInterpolator);
                m_sigmaDegree = existingInstance.m_sigmaDegree;
                m_rotationInterpolator = context.UpdateReference(existingInstance.m_rotationInterpolator);
                m_rotationDegree = existingInstance.m_rotationDegree;
                m_data = context.UpdateReference(existingInstance.m_data);
                m_segmentBoundaryTimes = context.UpdateReference(existingInstance.m_segmentBoundaryTimes);
                m_definedIn = context.UpdateReference(existingInstance.m_definedIn);
                m_inputOrder = existingInstance.m_inputOrder;
            }

            /// <inheritdoc/>
            public override void UpdateEvaluatorReferences(CopyContext context)
            {
                // Nothing to do
            }

            /// <inheritdoc/>
            public override object Clone(CopyContext context)
            {
                return new CovarianceEvaluatorInDefaultAxes(this, context);
            }

            /// <inheritdoc/>
            protected override void Dispose(bool disposing)
            {
                // Nothing to do
            }

            /// <inheritdoc/>
            public override Motion<Covariance3By3SizeAndOrientation, Covariance3By3Derivative> Evaluate(JulianDate date, int order)
            {
                order = 0; // we can't do derivatives
                // The derivative array is always empty, so every motion returned here has order 0.
                Covariance3By3Derivative[] derivatives = new Covariance3By3Derivative[0];

                // With no samples there is nothing to search or interpolate.
                if (m_data.Dates.Count == 0)
                    throw new DataUnavailableException();

                // An exact match returns the stored sample directly and skips both interpolation
                // and segment handling.
                int index = CollectionAlgorithms.BinarySearch(m_data.Dates, date);
                if (index < 0)
                {
                    // The complement is the first sample after the date, 0 for dates before all
                    // data.
                    index = ~index;
                    // Past the last sample the window is anchored to the final sample.
                    if (index >= m_data.Count)
                        index = m_data.Count - 1;

                    int boundaryTimeIndex = 0;
                    if (m_segmentBoundaryTimes != null && m_segmentBoundaryTimes.Count > 0)
                    {
                        // For a date equal to a boundary this is that boundary's position.
                        // Otherwise it is the count of boundaries before the date. Segment k
                        // therefore runs from boundary k-1 to boundary k.
                        boundaryTimeIndex = CollectionAlgorithms.BinarySearch(m_segmentBoundaryTimes, date);
                        if (boundaryTimeIndex < 0)
                            boundaryTimeIndex = ~boundaryTimeIndex;
                    }

                    // See if it's time to update the segment.
                    if (m_lastIndex != index || m_lastBoundaryTimeIndex != boundaryTimeIndex)
                    {
                        m_lastIndex = index;
                        m_lastBoundaryTimeIndex = boundaryTimeIndex;

                        // The sigma and rotation windows keep separate bounds, because
                        // GetIndicesFromCenter narrows them in place and the two algorithms can
                        // need different numbers of points.
                        int firstIndex = 0;
                        int lastIndex = m_data.Count - 1;
                        
                        int firstIndexRot = 0;
                        int lastIndexRot = m_data.Count - 1;

                        // Check if segments are defined. If they are, they may limit the amount of points that will be
                        // eligible for interpolation purposes. We need to be sure we remain inside the segment.
                        if (m_segmentBoundaryTimes != null && m_segmentBoundaryTimes.Count > 0)
                        {
                            // Check if the index falls after the boundary.
                            if (m_lastBoundaryTimeIndex < m_segmentBoundaryTimes.Count)
                            {
                                JulianDate nextBoundaryTime = m_segmentBoundaryTimes[m_lastBoundaryTimeIndex];
                                // The segment ends at the sample at or just after the next
                                // boundary, clamped to the last sample.
                                lastIndexRot = lastIndex = CollectionAlgorithms.BinarySearch(m_data.Dates, nextBoundaryTime);
                                if (lastIndex < 0)
                                    lastIndexRot = lastIndex = ~lastIndex;
                                if (lastIndex >= m_data.Count)
                                    lastIndexRot = lastIndex = m_data.Count - 1;

                                // search backwards to the first instance of this particular boundary time
                                if (lastIndex > 0 && m_data.Dates[lastIndex].IsIdentical(m_data.Dates[lastIndex - 1]))
                                {
                                    --lastIndex;
                                    --lastIndexRot;
                                }
                            }

                            // Check if the index falls before the boundary.
                            if (m_lastBoundaryTimeIndex > 0)
                            {
                                JulianDate lastBoundaryTime = m_segmentBoundaryTimes[m_lastBoundaryTimeIndex - 1];
                                // The segment starts at the sample at or just after the previous
                                // boundary.
                                firstIndexRot = firstIndex = CollectionAlgorithms.BinarySearch(m_data.Dates, lastBoundaryTime);
                                if (firstIndex < 0)
                                    firstIndexRot = firstIndex = ~firstIndex;

                                // Search forwards to the last instance of this particular boundary time.
                                if(firstIndex + 1 < m_data.Count && m_data.Dates[firstIndex].IsIdentical(m_data.Dates[firstIndex + 1]))
                                {
                                    ++firstIndex;
                                    ++firstIndexRot;
                                }
                            }
                        }

                        int indexCountSigma = m_sigmaInterpolator.GetRequiredDataPoints(m_sigmaDegree, m_inputOrder);
                        int indicesUsedSigma = GetIndicesFromCenter(index, indexCountSigma - 1, ref firstIndex, ref lastIndex);

                        int indexCountRot = m_rotationInterpolator.GetRequiredDataPoints(m_rotationDegree, m_inputOrder);
                        int indicesUsedRot = GetIndicesFromCenter(index, indexCountRot - 1, ref firstIndexRot, ref lastIndexRot);

                        // Arrays are reallocated only when a window size changes. Otherwise they
                        // are overwritten in place.
                        if (m_xTableSigmaDouble == null || m_xTableSigmaDouble.Length != indicesUsedSigma ||
                            m_xTableRotDouble == null || m_xTableRotDouble.Length != indicesUsedRot)
                        {
                            m_inputOrder = m_data.Order;
                            m_xTableSigmaDouble = new double[indicesUsedSigma];
                            m_yTableSigmaDouble = new double[indicesUsedSigma * 3 * (m_inputOrder + 1)];

                            m_xTableRotDouble = new double[indicesUsedRot];
                            m_yTableRotDouble = new double[indicesUsedRot * 3 * (m_inputOrder + 1)];
                        }

                        for (int idx = 0; idx < indicesUsedSigma; ++idx)
                        {
                            // Times are seconds measured from the sample at m_lastIndex.
                            // EvaluateSigma and EvaluateRotation must use the same origin for the
                            // query time.
                            m_xTableSigmaDouble[idx] = m_data.Dates[m_lastIndex].SecondsDifference(m_data.Dates[firstIndex + idx]);
                            for (int derivIdx = 0; derivIdx <= m_inputOrder; ++derivIdx)
                            {
                                // Each point takes 3 * (m_inputOrder + 1) slots: the value, then
                                // each derivative, three components each. With m_inputOrder 1,
                                // point 2's first derivative starts at 2*6 + 3 = 15.
                                int offset = idx * 3 * (m_inputOrder + 1) + derivIdx * 3;
                                Cartesian sigmas;
                                if (derivIdx == 0)
                                {
                                    sigmas = m_data.Values[firstIndex + idx].Sigmas;
                                }
                                else
                                {
                                    Covariance3By3Derivative deriv = m_data[derivIdx][firstIndex + idx];
                                    sigmas = deriv.SigmaDerivatives;
                                }
                                m_yTableSigmaDouble[offset + 0] = sigmas.X;
                                m_yTableSigmaDouble[offset + 1] = sigmas.Y;
                                m_yTableSigmaDouble[offset + 2] = sigmas.Z;
                            }
                        }
                        
                        m_quaternion0 = m_data.Values[m_lastIndex].Rotation;

                        for (int idx = 0; idx < indicesUsedRot; ++idx)
                        {
                            m_xTableRotDouble[idx] = m_data.Dates[m_lastIndex].SecondsDifference(m_data.Dates[firstIndexRot + idx]);
                            // Each rotation is stored as a rotation vector (angle times axis)
                            // relative to the sample at m_lastIndex. This makes the interpolated
                            // quantity three plain numbers that are zero at that sample. This must
                            // stay consistent with the composition order in EvaluateRotation.
                            UnitQuaternion diffQuaternion = m_data.Values[firstIndexRot + idx].Rotation * m_quaternion0.Conjugate();

                            // q and -q describe the same rotation. Negating when W is negative
                            // picks the shorter way round, which keeps the angle at most π and
                            // avoids jumps of 2π in the table.
                            AngleAxisRotation axis = diffQuaternion.W < 0 ? new AngleAxisRotation(-diffQuaternion) : new AngleAxisRotation(diffQuaternion);
                            Cartesian changeInRotation = axis.Angle * axis.Axis;
                            int offset = idx * 3 * (m_inputOrder + 1);
                            m_yTableRotDouble[offset + 0] = changeInRotation.X;
                            m_yTableRotDouble[offset + 1] = changeInRotation.Y;
                            m_yTableRotDouble[offset + 2] = changeInRotation.Z;
                        }
                        
                    }
                    Cartesian interpolatedSigmas = EvaluateSigma(date, order);
                    UnitQuaternion interpolatedRotation = EvaluateRotation(date, order);
                    Covariance3By3SizeAndOrientation interpolatedValue = new Covariance3By3SizeAndOrientation(interpolatedSigmas, interpolatedRotation);
                    return new Motion<Covariance3By3SizeAndOrientation, Covariance3By3Derivative>(interpolatedValue, derivatives);
                }
                return new Motion<Covariance3By3SizeAndOrientation, Covariance3By3Derivative>(m_data.Motions[index].Value, derivatives);
            }

            [CSToJavaLeaveValueTypeArrayContentsUninitialized]
            Cartesian EvaluateSigma(JulianDate date, int order)
            {
                double timeD = m_data.Dates[m_lastIndex].SecondsDifference(date);
                double[] yValuesD = m_sigmaInterpolator.Interpolate(timeD, m_xTableSigmaDouble, m_yTableSigmaDouble, 3, m_inputOrder, order);
                
                int i;
                // The interpolator returns one triple per requested order, value first.
                int numElements = yValuesD.Length / 3;
                Cartesian[] retValues = new Cartesian[numElements];
                for (i = 0; i < numElements; i++)
                {
                    retValues[i] = new Cartesian(yValuesD[i * 3 + 0], yValuesD[i * 3 + 1], yValuesD[i * 3 + 2]);
                }
                // Only the value block is returned. With order forced to 0 it is also the only
                // block.
                return retValues[0];
            }

            UnitQuaternion EvaluateRotation(JulianDate date, int order)
            {
                double timeD = m_data.Dates[m_lastIndex].SecondsDifference(date);
                double[] yValuesD = m_rotationInterpolator.Interpolate(timeD, m_xTableRotDouble, m_yTableRotDouble, 3, m_inputOrder, order);

                Cartesian xyz = new Cartesian(yValuesD[0], yValuesD[1], yValuesD[2]);
                // A zero vector has no direction to normalize, so it maps straight to the identity
                // rotation.
                AngleAxisRotation axis = xyz.HasZeroMagnitude ? AngleAxisRotation.Zero : new AngleAxisRotation(xyz.Magnitude, xyz.Normalize());
                UnitQuaternion interpolatedRotation = new UnitQuaternion(axis);
                // Left multiplication undoes the Rotation * conjugate(m_quaternion0) used to build
                // the table, so a zero vector returns exactly the sample at m_lastIndex.
                return interpolatedRotation * m_quaternion0;
            }

            /// <inheritdoc/>
            public override TimeIntervalCollection GetAvailabilityIntervals(TimeIntervalCollection consideredIntervals)
            {
                if (m_data.Count == 0)
                    return TimeIntervalCollection.Empty;

                // Availability spans the first to the last sample, regardless of segment
                // boundaries.
                JulianDate start = m_data.Dates[0];
                JulianDate stop = m_data.Dates[m_data.Count - 1];
                return new TimeIntervalCollection(new TimeInterval(start, stop));
            }

            /// <inheritdoc/>
            public override bool IsAvailable(JulianDate date)
            {
                // Both ends are inclusive, matching the interval reported by
                // GetAvailabilityIntervals.
                return m_data.Count != 0 && m_data.Dates[0] <= date && m_data.Dates[m_data.Count - 1] >= date;
            }

            /// <summary>
            /// Narrows firstIndex and lastIndex in place to a window of degree + 1 samples around
            /// centerIndex, inside the range they held on entry. Returns the number of samples in
            /// the final window.
            /// </summary>
            static int GetIndicesFromCenter(int centerIndex, int degree, ref int firstIndex, ref int lastIndex)
            {
                int count = lastIndex - firstIndex + 1;
                // When the allowed range holds fewer points than the window needs, the whole range
                // is used unchanged. The returned count can then be smaller than requested, and
                // the tables below are sized from that count.
                if (count >= degree + 1)
                {
                    // The window starts so that the query date sits near its middle. The index is
                    // the first sample after the date. With a span of 3 (four points) and index 5,
                    // the window is 3 to 6, two samples on each side. With a span of 1 and index
                    // 5, it is the bracketing pair 4 and 5.
                    int newFirstIndex = centerIndex - degree / 2 - 1;
                    if (newFirstIndex < firstIndex)
                        newFirstIndex = firstIndex;

                    int newLastIndex = newFirstIndex + degree;
                    // Near the end of the allowed range the window slides back instead of
                    // shrinking, so it keeps its full width whenever the range allows it.
                    if (newLastIndex > lastIndex)
                    {
                        newLastIndex = lastIndex;
                        newFirstIndex = newLastIndex - degree;

                        if (newFirstIndex < firstIndex)
                            newFirstIndex = firstIndex;
                    }

                    firstIndex = newFirstIndex;
                    lastIndex = newLastIndex;
                }
                return lastIndex - firstIndex + 1;
            }
        }
        #endregion

        #region CovarianceEvaluatorInCustomAxes

        /// <summary>
        /// Combines a sigma evaluator with an axes evaluator into covariances expressed in
        /// caller-chosen axes. Availability, thread safety and time variation follow both parts.
        /// </summary>
        class CovarianceEvaluatorInCustomAxes : Covariance3By3Evaluator
        {
            MotionEvaluator<Cartesian> m_sigmasEval;

            AxesEvaluator m_bodyToDefined;
            Axes m_definedIn;

            public override Axes DefinedIn 
            {
                get { return m_definedIn; }
            }

            public override bool IsTimeVarying
            {
                get { return m_sigmasEval.IsTimeVarying || m_bodyToDefined.IsTimeVarying; }
            }

            public override bool IsThreadSafe
            {
                get { return m_sigmasEval.IsThreadSafe && m_bodyToDefined.IsThreadSafe; }
            }

            public CovarianceEvaluatorInCustomAxes(MotionEvaluator<Cartesian> sigmasEval, AxesEvaluator bodyToDefined, Axes definedIn)
            {
                m_sigmasEval = sigmasEval;
                m_bodyToDefined = bodyToDefined;
                m_definedIn = definedIn;
            }

            // This constructor is needed for copy behavior.
            CovarianceEvaluatorInCustomAxes(CovarianceEvaluatorInCustomAxes existingInstance, CopyContext context)
                : base(existingInstance, context)
            {
                // References are copied first and then remapped by UpdateEvaluatorReferences, so
                // one routine handles both copying and later updates.
                m_sigmasEval = existingInstance.m_sigmasEval;
                m_bodyToDefined = existingInstance.m_bodyToDefined;
                m_definedIn = context.UpdateReference(existingInstance.m_definedIn);
                UpdateEvaluatorReferences(context);
            }

            public override bool IsAvailable(JulianDate date)
            {
                return m_sigmasEval.IsAvailable(date) && m_bodyToDefined.IsAvailable(date);
            }

            public override TimeIntervalCollection GetAvailabilityIntervals(TimeIntervalCollection consideredIntervals)
            {
                // Chaining the calls limits the sigma availability to times when the rotation is
                // also available.
                return m_sigmasEval.GetAvailabilityIntervals(m_bodyToDefined.GetAvailabilityIntervals(consideredIntervals));
            }

            /// <inheritdoc />
            public override void UpdateEvaluatorReferences(CopyContext context)
            {
                m_sigmasEval = context.UpdateReference(m_sigmasEval);
                m_bodyToDefined = context.UpdateReference(m_bodyToDefined);
            }

            /// <inheritdoc />
            public override Motion<Covariance3By3SizeAndOrientation, Covariance3By3Derivative> Evaluate(JulianDate x, int order)
            {
                Motion<Cartesian> sigmaMotion = m_sigmasEval.Evaluate(x, order);
                Motion<UnitQuaternion, Cartesian> orientationMotion = m_bodyToDefined.Evaluate(x, order);

                int sigmaOrder = sigmaMotion.Order;
                int orientationOrder = orientationMotion.Order;
                // The reported order is the higher of the two parts. A part that supplied fewer
                // derivatives gets Cartesian.Undefined for the missing ones. For example, sigmas
                // of order 0 with orientation of order 1 yield one derivative whose sigma part is
                // undefined.
                order = Math.Max(sigmaOrder, orientationOrder);

                Covariance3By3SizeAndOrientation sizeAndOrientation = new Covariance3By3SizeAndOrientation(
                    sigmaMotion.Value, orientationMotion.Value);

                Covariance3By3Derivative[] derivatives = new Covariance3By3Derivative[order];
                for (int idx = 0; idx < order; ++idx)
                {
                    Cartesian sigmaDerivative = idx < sigmaOrder ? sigmaMotion[idx + 1] : Cartesian.Undefined;
                    Cartesian orientationDerivative = idx < orientationOrder ? orientationMotion[idx + 1] : Cartesian.Undefined;

                    // Derivative entry idx holds order idx + 1, matching index idx + 1 in the
                    // source motions.
                    derivatives[idx] = new Covariance3By3Derivative(sigmaDerivative, orientationDerivative, idx + 1);
                }
                return new Motion<Covariance3By3SizeAndOrientation, Covariance3By3Derivative>(sizeAndOrientation, derivatives);
            }

            /// <inheritdoc />
            public override object Clone(CopyContext context)
            {
                return new CovarianceEvaluatorInCustomAxes(this, context);
            }

            /// <inheritdoc />
            protected override void Dispose(bool disposing)
            {
                // This evaluator disposes both child evaluators it was given.
                if (disposing)
                {
                    m_sigmasEval.Dispose();
                    m_bodyToDefined.Dispose();
                }
            }
        }
        #endregion
    }
}
