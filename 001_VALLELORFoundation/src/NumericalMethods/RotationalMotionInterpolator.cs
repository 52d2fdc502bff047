using System;
using System.Collections.Generic;
using System.Globalization;

using VALLELOR.Foundation.Coordinates;
using VALLELOR.Foundation.Infrastructure;
using VALLELOR.Foundation.NumericalMethods.Advanced;
using VALLELOR.Foundation.Time;

namespace VALLELOR.Foundation.NumericalMethods {
    /// <summary>
    /// Interpolates rotational motions using rotating vector and rotating vector rate to create interpolated
    /// <see cref="UnitQuaternion"/> and relative rotating vector rate.
    /// </summary>
    public class RotationalMotionInterpolator : DefinitionalObject {
        #region Fields

        /// <summary>
        /// Default used only by the parameterless constructor. The other constructors store their
        /// degree unchecked, so a value below 1 is rejected only when an evaluator is created.
        /// </summary>
        private int m_degree = 5;

        private InterpolationAlgorithm m_interpolationAlgorithm                     ;
        private DateMotionCollection<UnitQuaternion, Cartesian> m_data                              ;
        private IList<JulianDate>      m_segmentBoundaryTimes                 ;
        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the time interval boundaries for this interpolator. If this number is not null, then each element in the list represents the
        /// start of a time interval on which this interpolator considers the source data to be continuous.
        /// The elements in this collection must be sorted in ascending time, and must coincide with elements in the <see cref="Data"/> collection.
        /// </summary>
        public IList<JulianDate> SegmentBoundaryTimes {
            get { return m_segmentBoundaryTimes; }
            set { m_segmentBoundaryTimes = value; }
        }

        /// <summary>
        /// Gets or sets the degree of the interpolating polynomial that will be created by <see cref="GetEvaluator()"/>.
        /// <para>
        /// The degree cannot be less than 1.
        /// </para>
        /// </summary>
        /// <exception cref="FrozenException"><paramref name="value" /> cannot be set because the <see cref="DefinitionalObject"/> is in a frozen state.</exception>
        public int Degree
        {
            get { return m_degree; }
            set {
                // Degree is not range-checked here. Values below 1 are rejected later, in
                // CreateEvaluator.
                ThrowIfFrozen();
                m_degree = value;
            }
        }

        /// <summary>
        /// Gets or sets the interpolation algorithm used in <see cref="GetEvaluator()" />.
        /// </summary>
        /// <exception cref="FrozenException"><paramref name="value" /> cannot be set because the <see cref="DefinitionalObject"/> is in a frozen state.</exception>
        public InterpolationAlgorithm InterpolationAlgorithm
        {
            get { return m_interpolationAlgorithm; }
            set {
                ThrowIfFrozen();
                m_interpolationAlgorithm = value;
            }
        }

        /// <summary>
        /// Gets or sets the <see cref="UnitQuaternion" />/rate data used to create an interpolator in <see cref="GetEvaluator()" />.
        /// </summary>
        public DateMotionCollection<UnitQuaternion, Cartesian> Data
        {
            get { return m_data; }
            set
            {
                ThrowIfFrozen();
                m_data = value;
            }
        }
        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of this class.
        /// </summary>
        public RotationalMotionInterpolator() {}

        /// <summary>
        /// Initializes a new instance of this class.
        /// </summary>
        /// <param name="algorithmType">Type of the interpolation algorithm.</param>
        /// <param name="degree">The degree.</param>
        /// <param name="data">The data.</param>
        public RotationalMotionInterpolator(InterpolationAlgorithmType algorithmType, int degree, DateMotionCollection<UnitQuaternion, Cartesian> data) :
            this(GetInterpolationAlgorithm(algorithmType), degree, data, null) {}

        /// <summary>
        /// Initializes a new instance of this class.
        /// </summary>
        /// <param name="algorithmType">Type of the interpolation algorithm.</param>
        /// <param name="degree">The degree.</param>
        /// <param name="data">The data.</param>
        /// <param name="segmentBoundaryTimes">The <see cref="SegmentBoundaryTimes"/> value.</param>
        public RotationalMotionInterpolator(InterpolationAlgorithmType algorithmType, int degree, DateMotionCollection<UnitQuaternion, Cartesian> data, IList<JulianDate> segmentBoundaryTimes) :
            this(GetInterpolationAlgorithm(algorithmType), degree, data, segmentBoundaryTimes) {
        }

        /// <summary>
        /// Initializes a new instance of this class.
        /// </summary>
        /// <param name="interpolationAlgorithm">The interpolation algorithm.</param>
        /// <param name="degree">The degree.</param>
        /// <param name="data">The data.</param>
        public RotationalMotionInterpolator(InterpolationAlgorithm interpolationAlgorithm, int degree, DateMotionCollection<UnitQuaternion, Cartesian> data) : this(interpolationAlgorithm, degree, data, null) {}

        /// <summary>
        /// Initializes a new instance of this class.
        /// </summary>
        /// <param name="interpolationAlgorithm">The interpolation algorithm.</param>
        /// <param name="degree">The degree.</param>
        /// <param name="data">The data.</param>
        /// <param name="segmentBoundaryTimes">The <see cref="SegmentBoundaryTimes"/> value.</param>
        public RotationalMotionInterpolator(InterpolationAlgorithm interpolationAlgorithm, int degree, DateMotionCollection<UnitQuaternion, Cartesian> data, IList<JulianDate> segmentBoundaryTimes)
        {
            m_interpolationAlgorithm = interpolationAlgorithm;
            m_degree                 = degree;
            m_data                   = data;
            m_segmentBoundaryTimes   = segmentBoundaryTimes;
        }

        /// <summary>
        /// Maps each supported enumeration value to a new algorithm instance. Any other value
        /// throws UnsupportedCaseException before construction continues.
        /// </summary>
        private static InterpolationAlgorithm GetInterpolationAlgorithm(InterpolationAlgorithmType algorithmType)
        {
            switch (algorithmType) {
                case InterpolationAlgorithmType.Lagrange:
                    return new VALLELOR.Foundation.NumericalMethods.Advanced.LagrangePolynomialApproximation();

                case InterpolationAlgorithmType.Hermite:
                    return new VALLELOR.Foundation.NumericalMethods.Advanced.HermitePolynomialApproximation();

                case InterpolationAlgorithmType.Linear:
                    return new VALLELOR.Foundation.NumericalMethods.Advanced.LinearApproximation();

                default:
                    throw new UnsupportedCaseException();
            }
        }
        #endregion

        #region Copy

        /// <summary>
        /// Initializes a new instance of this class as a copy of an existing instance.
        /// </summary>
        /// <param name="existingInstance">The existing instance to copy.</param>
        /// <param name="context"><inheritdoc cref="C:CopyContext" path="/summary" /></param>
        protected RotationalMotionInterpolator(RotationalMotionInterpolator existingInstance, CopyContext context) : base(existingInstance, context)
        {
            m_data = context.UpdateReference(existingInstance.m_data);
            m_degree = existingInstance.m_degree;
            m_interpolationAlgorithm = context.UpdateReference(existingInstance.m_interpolationAlgorithm);
            m_segmentBoundaryTimes = context.UpdateReference(existingInstance.m_segmentBoundaryTimes);
        }

        /// <summary>
        /// Creates a copy of an existing instance.
        /// </summary>
        /// <param name="context"><inheritdoc cref="C:CopyContext" path="/summary" /></param>
        /// <returns>
        /// <inheritdoc cref="VALLELOR.Foundation.Infrastructure.Copyable.Clone()" />
        /// </returns>
        public override object Clone(CopyContext context)
        {
            return new RotationalMotionInterpolator(this, context);
        }
        #endregion

        #region Dependencies

        /// <summary>
        /// Determines all direct dependencies.
        /// </summary>
        /// <param name="enumerator">The enumerator on which to signal dependencies.</param>
        public override void EnumerateDependencies(DependencyEnumerator enumerator)
        {
        }
        #endregion

        #region Hashable

        /// <summary>
        /// Computes the hash code for the current definition of this instance.  This method should not take into account the <see cref="Frozen"/>
        /// or <see cref="Locked"/> state.  I.e., if you freeze an instance, the hash code from this method should be identical.
        /// </summary>
        /// <returns>
        /// The hash code of the current definition of this instance.
        /// </returns>
        protected override int ComputeCurrentDefinitionHashCode()
        {
            // The constant seed and the fields combined here must match the fields compared in
            // CheckForSameDefinition, so that instances with the same definition hash alike.
            return HashCode.Combine(
                -1534472849,
                DefinitionalObject.GetDefinitionHashCode(m_data),
                DefinitionalObject.GetDefinitionHashCode(m_interpolationAlgorithm),
                m_degree.GetHashCode());
        }

        /// <summary>
        /// Determines if the <see cref="DefinitionalObject"/> has the same definition as the current <see cref="DefinitionalObject"/>.
        /// </summary>
        /// <param name="other">The <see cref="DefinitionalObject"/> to compare with the current <see cref="DefinitionalObject"/>.</param>
        /// <returns>
        /// True if the <see cref="DefinitionalObject"/> has the same definition as the current <see cref="DefinitionalObject"/>.
        /// </returns>
        protected override bool CheckForSameDefinition(DefinitionalObject other)
        {
            var concrete = other as RotationalMotionInterpolator;
            return concrete != null
                && DefinitionalObject.AreSameDefinition(m_data, concrete.m_data)
                && DefinitionalObject.AreSameDefinition(m_interpolationAlgorithm, concrete.m_interpolationAlgorithm)
                && m_degree == concrete.m_degree;
        }
        #endregion

        #region Evaluator

        /// <summary>
        /// Gets an evaluator that can be used to interpolate <see cref="Data" /> to find its value at any point in time within
        /// the time interval that is captured by the <see cref="Data" />. All other <see cref="DefinitionalObject" />s used in
        /// creating the evaluator are obtained from an internally managed <see cref="ThreadSafeContext" />. If this property is
        /// invoked multiple times, each returned <see cref="MotionEvaluator{TPositionType,TDerivativeType}" /> will use <see
        /// cref="DefinitionalObject" />s from the same <see cref="ThreadSafeContext" />. Call multiple times until the desired
        /// number of evaluators are created, then dispose of all.
        /// </summary>
        /// <returns>
        /// The evaluator.
        /// </returns>
        /// <exception cref="VALLELOR.Foundation.PropertyInvalidException">
        /// Either <see cref="Data"/> is null or <see cref="Degree"/> is less than 1.
        /// </exception>
        /// <exception cref="System.InvalidOperationException">
        /// The source derivatives contain insufficient information for the specified interpolation order.
        /// </exception>
        public MotionEvaluator<UnitQuaternion, Cartesian> GetEvaluator()
        {
            MotionEvaluator<UnitQuaternion, Cartesian> evaluator;
            // The temporary group supplies dependencies only while the evaluator is being created
            // and is disposed right after. Per the documentation above, the caller then disposes
            // the returned evaluator.
            using (var group = new ScopedEvaluatorGroup())
                evaluator = GetEvaluator(group);
            return evaluator;
        }

        /// <summary>
        /// Gets an evaluator that can be used to interpolate <see cref="Data" /> to find its value at any point in time within
        /// the time interval that is captured by the <see cref="Data" />. All other <see cref="DefinitionalObject" />s used in
        /// creating the evaluator are obtained from the specified <paramref name="group" />. If this property is invoked
        /// multiple times, each returned <see cref="MotionEvaluator{TPositionType,TDerivativeType}" /> will use <see
        /// cref="DefinitionalObject" />s from the same <see cref="ThreadSafeContext" />. Call multiple times until the desired
        /// number of evaluators are created, then dispose of all.
        /// </summary>
        /// <param name="group">
        /// The group from which to get all other (in addition to the returned instance) <see cref="DefinitionalObject" />s used
        /// directly or indirectly by the returned <see cref="MotionEvaluator{TPositionType,TDerivativeType}" />. This group
        /// must be alive for the life of the result. This group becomes owner (see <see cref="DefinitionalObject.Owner" />) of
        /// the returned <see cref="MotionEvaluator{TPositionType,TDerivativeType}" />; any other existing ownership is
        /// superseded. Because the <paramref name="group" /> is the owner of the result, the caller should <b>not</b> call <see
        /// cref="MotionEvaluator{TPositionType,TDerivativeType}.Dispose" />.
        /// </param>
        /// <exception cref="ArgumentNullException"><paramref name="group"/> is null.</exception>
        /// <returns>
        /// The evaluator.
        /// </returns>
        /// <exception cref="VALLELOR.Foundation.PropertyInvalidException">
        /// Either <see cref="Data"/> is null or <see cref="Degree"/> is less than 1.
        /// </exception>
        /// <exception cref="System.InvalidOperationException">
        /// The source derivatives contain insufficient information for the specified interpolation order.
        /// </exception>
        public MotionEvaluator<UnitQuaternion, Cartesian> GetEvaluator(EvaluatorGroup group)
        {
            if (group == null)
                throw new ArgumentNullException("group");

            // The group invokes CreateEvaluator and becomes owner of the result, so all validation
            // runs inside that callback.
            return group.CreateEvaluator(CreateEvaluator);
        }

        private MotionEvaluator<UnitQuaternion, Cartesian> CreateEvaluator(EvaluatorGroup group)
        {
            // The checks run in this order because the order check below dereferences both m_data
            // and m_interpolationAlgorithm.
            if (m_data == null)
                throw new PropertyInvalidException("Data", PropertyInvalidException.PropertyCannotBeNull);
            if (m_degree < 1)
                throw new PropertyInvalidException("Degree", PropertyInvalidException.PropertyCannotBeLessThanOne);
            if (m_interpolationAlgorithm == null)
                throw new PropertyInvalidException("InterpolationAlgorithm", PropertyInvalidException.PropertyCannotBeNull);
            // The data must carry at least as many derivatives as the algorithm needs. For
            // example, an algorithm requiring order 1 rejects data holding values only, which is
            // order 0.
            if (m_data.Order < m_interpolationAlgorithm.OrderRequired) {
                var message = string.Format(CultureInfo.CurrentCulture, CoreLocalization.InterpolatorRequiresHigherOrderDerivative, m_interpolationAlgorithm.OrderRequired, m_data.Order);
                throw new InvalidOperationException(message);
            }

            // The evaluator gets its own copy of the boundary list, so later changes to the list
            // held by SegmentBoundaryTimes do not reach an evaluator that already exists.
            var boundaryTimes = m_segmentBoundaryTimes == null ? null : new List<JulianDate>(m_segmentBoundaryTimes);
            return new Evaluator(m_interpolationAlgorithm, m_degree, m_data.CreateImmutableView(), boundaryTimes);
        }
        #endregion

        #region Evaluator Class

        /// <summary>
        /// Interpolates rotation vectors taken relative to a reference sample next to the requested
        /// date, then composes the result with that reference. It caches the tables of the last
        /// window between calls.
        /// </summary>
        private class Evaluator : MotionEvaluator<UnitQuaternion, Cartesian>
        {
            #region Fields

            private readonly InterpolationAlgorithm m_interpolationAlgorithm;
            private readonly int m_degree;
            private readonly ImmutableDateMotionCollection<UnitQuaternion, Cartesian> m_data;
            private readonly List<JulianDate> m_segmentBoundaryTimes; 

            /// <summary>
            /// The data index the current tables were built around. Together with
            /// m_lastBoundaryTimeIndex it forms the cache key.
            /// </summary>
            private int m_lastIndex;
            private int m_lastBoundaryTimeIndex;
            /// <summary>
            /// Reference attitude of the current tables. Every table row and every interpolated
            /// result is relative to it.
            /// </summary>
            private UnitQuaternion m_quaternion0;
            /// <summary>
            /// Derivative order of the data as captured at the last table allocation. It fixes the
            /// row layout of m_yTableDouble.
            /// </summary>
            private int m_inputOrder;

            private double[] m_xTableDouble;
            private double[] m_yTableDouble;
            #endregion

            #region Constructors

            public Evaluator(InterpolationAlgorithm interpolationAlgorithm, int degree, ImmutableDateMotionCollection<UnitQuaternion, Cartesian> data, List<JulianDate> segmentBoundaryTimes)
            {
                m_interpolationAlgorithm = interpolationAlgorithm;
                m_degree = degree;
                m_data = data;
                m_segmentBoundaryTimes = segmentBoundaryTimes;

                // -1 means no tables exist yet. Neither search result can be negative, so the
                // first CreateInterpolationTables call always builds.
                m_lastIndex = -1;
                m_lastBoundaryTimeIndex = -1;
            }
            #endregion

            #region Copy
            /// <summary>
            /// Initializes a new instance of this class as a copy of an existing instance.
            /// </summary>
            /// <param name="existingInstance">The existing instance to copy.</param>
            /// <param name="context"><inheritdoc cref="C:CopyContext" path="/summary" /></param>
            protected Evaluator(Evaluator existingInstance, CopyContext context) : base(existingInstance, context)
            {
                m_interpolationAlgorithm = context.UpdateReference(existingInstance.m_interpolationAlgorithm);
                m_degree = existingInstance.m_degree;
                m_data = context.UpdateReference(existingInstance.m_data);
                m_segmentBoundaryTimes = context.UpdateReference(existingInstance.m_segmentBoundaryTimes);

                m_inputOrder = existingInstance.m_inputOrder;
                m_quaternion0 = existingInstance.m_quaternion0;

                m_lastIndex = -1;
                m_lastBoundaryTimeIndex = -1;
            }

            /// <inheritdoc />
            public override void UpdateEvaluatorReferences(CopyContext context)
            {
            }

            /// <summary>
            /// Creates a copy of an existing instance.
            /// </summary>
            /// <param name="context"><inheritdoc cref="C:CopyContext" path="/summary" /></param>
            /// <returns>
            /// <inheritdoc cref="VALLELOR.Foundation.Infrastructure.Copyable.Clone()" />
            /// </returns>
            public override object Clone(CopyContext context)
            {
                return new Evaluator(this, context);
            }
            #endregion

            #region IsThreadSafe

            /// <summary>
            /// Gets a value indicating whether <see cref="ThreadSafeObject.IsThreadSafe"/> is true.
            /// </summary>
            /// <value>
            /// Whether the evaluator can be safely used by multiple threads concurrently (<c>true</c>) or not (<c>false</c>).
            /// </value>
            /// <remarks>
            /// Implementations of <see cref="MotionEvaluator{TDerivativeType,TPositionType}"/> should override this property
            /// unless they are safe to be used from multiple threads concurrently. Even if
            /// <see cref="ThreadSafeObject.IsThreadSafe"/> returns <c>true</c> for the parent element, it must also return
            /// <c>true</c> to ensure it is safe to access child elements. If it returns <c>false</c>, the child element can not
            /// be assumed to be safe for concurrent access.
            /// </remarks>
            public override bool IsThreadSafe
            {
                // Each Evaluate call may rebuild the shared tables and the reference quaternion.
                // Concurrent calls on one instance would therefore overwrite each other's state.
                get { return false; } // Mutable (m_lastIndex & cached interpolation tables).
            }
            #endregion

            #region IsTimeVarying
            /// <summary>
            /// Gets a value indicating whether this <see cref="RotationalMotionInterpolator.Evaluator"/> varies with time.
            /// </summary>
            /// <value>
            /// always <c>true</c>.  The source data may not be changing but the interpolator evaluation of the data
            /// always changes at something other then a data point.
            /// </value>
            public override bool IsTimeVarying
            {
                get { return true; }
            }
            #endregion

            #region DisposeResources

            /// <summary>
            /// Disposes the managed resources used by this evaluator.
            /// </summary>
            /// <param name="disposing">True if the <see cref="MotionEvaluator{TPositionType,TDerivativeType}.Dispose()"/> method has been called.
            /// False if the finalize method has been called.</param>
            protected override void Dispose(bool disposing)
            {
            }
            #endregion

            #region Evaluate
            /// <summary>
            /// Interpolates the source data to find the value at the specified date.
            /// </summary>
            /// <param name="date">The <see cref="JulianDate" /> containing the time at which to interpolate.</param>
            /// <returns>
            /// The value of the source <see cref="Motion.Position" /> at the specified date.
            /// </returns>
            public override UnitQuaternion Evaluate(JulianDate date)
            {
                // With no samples there is nothing to search or interpolate.
                if (m_data.Dates.Count == 0)
                    throw new DataUnavailableException();

                // A non-negative result is an exact hit. Otherwise the result is the complement of
                // the insertion point, which is why it is complemented below.
                int index = CollectionAlgorithms.BinarySearch(m_data.Dates, date);

                if (index >= 0)
                {
                    // An exact match returns the stored attitude as is, without interpolation.
                    return m_data.Motions[index].Value;
                }

                // Translate the index to the item greater than the desired date
                // rather than the item before the desired date.
                index = ~index;

                // Desired date is past the end of the collection - remap index so that the last item is used.
                if (index >= m_data.Count)
                    index = m_data.Count - 1;

                // index is the first sample after date, or the last sample when date is past the
                // end. Dates before the first sample get index 0. The window is built around this
                // index, and it becomes the reference.
                CreateInterpolationTables(date, index);

                // Compute the date difference between the data time and the requested time.
                var xValue = m_data.Dates[m_lastIndex].SecondsDifference(date);

                // Interpolate the position (returns an array of interpolated Cartesians built from the array of Quaternion).
                var interpolatedValue = m_interpolationAlgorithm.Interpolate(xValue, m_xTableDouble, m_yTableDouble, 3, m_inputOrder, 0);

                // The first three values are the interpolated rotation vector relative to
                // m_quaternion0.
                var axis = new Cartesian(interpolatedValue[0], interpolatedValue[1], interpolatedValue[2]);

                // A zero vector has no direction to normalize, so it maps to the identity
                // rotation.
                var angle =  axis.HasZeroMagnitude ? AngleAxisRotation.Zero : new AngleAxisRotation(axis.Magnitude, axis.Normalize());

                var relativeQuaternion = new UnitQuaternion(angle);

                // Undoes the relative form used when building the tables, where sample = relative
                // * reference.
                return relativeQuaternion * m_quaternion0;
            }

            /// <summary>
            /// Interpolates the source data to find the value at the specified date.
            /// </summary>
            /// <param name="date">The <see cref="JulianDate" /> containing the time at which to interpolate.</param>
            /// <param name="order">The order of derivative to interpolate.</param>
            /// <returns>
            /// The value of the source <see cref="Motion.Position" /> at the specified date.
            /// </returns>
            public override Motion<UnitQuaternion,Cartesian> Evaluate(JulianDate date, int order)
            {
                if (m_data.Dates.Count == 0)
                    throw new DataUnavailableException();

                int index = CollectionAlgorithms.BinarySearch(m_data.Dates, date);
                if (index < 0) {
                    index = ~index;

                    // Desired date is past the end of the collection - remap index so that the last item is used.
                    if (index >= m_data.Count)
                        index = m_data.Count - 1;
                }
                else if(order <= m_data.Order) {
                    // Stored motions are returned only when they already hold the requested
                    // derivative order. Otherwise the exact sample is still interpolated, so the
                    // higher derivatives come from the fit.
                    return m_data.Motions[index];
                }

                CreateInterpolationTables(date, index);

                // Compute the date difference between the data time and the requested time.
                var xValue = m_data.Dates[m_lastIndex].SecondsDifference(date);

                // Interpolate the position (returns an array of interpolated Cartesians built from the array of Quaternion).
                var interpolatedValue = m_interpolationAlgorithm.Interpolate(xValue, m_xTableDouble, m_yTableDouble, 3, m_inputOrder, order);

                var axis = new Cartesian(interpolatedValue[0], interpolatedValue[1], interpolatedValue[2]);

                var angleAxis =  axis.HasZeroMagnitude ? AngleAxisRotation.Zero : new AngleAxisRotation(axis.Magnitude, axis.Normalize());

                var relativeQuaternion = new UnitQuaternion(angleAxis);

                var quaternion = relativeQuaternion * m_quaternion0;

                // There are three values per derivative order, starting at order 0. Nine values
                // mean order 2. At most rate and acceleration are converted and returned, even
                // when resultOrder is larger.
                int resultOrder = interpolatedValue.Length/3 - 1;

                if (resultOrder <= 0)
                {
                    // Attitude only. The derivative array is empty rather than null.
                    return new Motion<UnitQuaternion, Cartesian>(quaternion, new Cartesian[0]);
                }
                else
                {
                    //See AstroStandards.pdf "14.3.26 Derivatives of Quaternion in terms of Angular Rate" 
                    var angularRateQ12q = new Cartesian(interpolatedValue, 3);
                    // Converts the interpolated rotation-vector rate back to angular rate. This
                    // inverts the conversion made in CreateInterpolationTables, so both must
                    // change together.
                    var angle = angleAxis.Angle;
                    var angle2 = angle / 2d;
                    var axD = angleAxis.Axis;
                    var q0 = relativeQuaternion.W;
                    var mQ = Math.Sqrt(relativeQuaternion.X * relativeQuaternion.X + relativeQuaternion.Y * relativeQuaternion.Y + relativeQuaternion.Z * relativeQuaternion.Z);
                    // If the relative quaternion has scalar part cos(angle/2) and vector length
                    // sin(angle/2), tan here is sin(angle)/angle. For a quarter turn, q0 and mQ
                    // are both about 0.7071 and angle2 is pi/4, giving about 0.637. mQ * mQ /
                    // angle2 gives the same 0.637.
                    var tan = mQ * q0 / angle2;
                    var xyz = axD.Dot(angularRateQ12q);
                    var angularRateq12q = angle == 0.0 ? angularRateQ12q : (tan) * angularRateQ12q + (1 - tan) * xyz * axD + mQ * mQ / angle2 * axD.Cross(angularRateQ12q);

                    // Rates were rotated by m_quaternion0 when the tables were built. Rotating by
                    // its conjugate returns the result to the frame of the source derivatives.
                    var derivativeRates = angularRateq12q.Rotate(m_quaternion0.Conjugate());
                    if (resultOrder > 1)
                    {
                        var angularAccelerationQ12q = new Cartesian(interpolatedValue, 6);
                        // p and omegaw2q are shared terms of the differentiated rate expression.
                        // The acceleration is rotated back by the same conjugate as the rate.
                        var p = (angularRateQ12q.MagnitudeSquared - xyz * xyz) / angle + axD.Dot(angularAccelerationQ12q);
                        var omegaw2q = (angularRateQ12q - xyz * axD) / angle2;
                        var angularAccelerationq12q = angle == 0.0 ? angularAccelerationQ12q : p * axD + xyz * q0 * q0 * omegaw2q + xyz * tan * axD.Cross(angularRateQ12q)
                            + tan * (angularAccelerationQ12q - p * axD - xyz * omegaw2q)
                            + mQ * mQ / angle2 * (axD.Cross(angularAccelerationQ12q) - xyz * axD.Cross(angularRateQ12q) / angle2);
                        var derivativeAccelerations = angularAccelerationq12q.Rotate(m_quaternion0.Conjugate());
                        return new Motion<UnitQuaternion, Cartesian>(quaternion, new Cartesian[] { derivativeRates, derivativeAccelerations });
                    }
                    else
                    {
                        return new Motion<UnitQuaternion, Cartesian>(quaternion, new Cartesian[] { derivativeRates });
                    }
                }
            }
            #endregion

            #region CreateInterpolationTables

            /// <summary>
            /// Creates the interpolation tables.
            /// </summary>
            /// <param name="date">The date.</param>
            /// <param name="index">The index.</param>
            private void CreateInterpolationTables(JulianDate date, int index) {
                // Insertion position of date among the segment boundaries, or 0 when there are
                // none. It is part of the cache key below.
                int boundaryTimeIndex = 0;
                if (m_segmentBoundaryTimes != null && m_segmentBoundaryTimes.Count > 0) {
                    boundaryTimeIndex = CollectionAlgorithms.BinarySearch(m_segmentBoundaryTimes, date);
                    if (boundaryTimeIndex < 0)
                        boundaryTimeIndex = ~boundaryTimeIndex;
                }

                // Tables depend only on the bracketing sample and the segment. Consecutive dates
                // between the same two samples therefore reuse them without any rework.
                if (m_lastIndex != index || m_lastBoundaryTimeIndex != boundaryTimeIndex) {
                    m_lastIndex = index;
                    m_lastBoundaryTimeIndex = boundaryTimeIndex;

                    int startIndex, endIndex;
                    int segmentStart = 0, segmentEnd = m_data.Count - 1;
                    if (m_segmentBoundaryTimes != null && m_segmentBoundaryTimes.Count > 0) {
                        // Find the start index. The item returned from the binary search may not be the first index, as there may be multiple indices pointing to the
                        // the same non-unique date (account for this by finding the latest date that's the same as the segment boundary date).
                        if (m_lastBoundaryTimeIndex < m_segmentBoundaryTimes.Count) {
                            var boundaryDate = m_segmentBoundaryTimes[m_lastBoundaryTimeIndex];
                            startIndex = CollectionAlgorithms.BinarySearch(m_data.Dates, boundaryDate);
                            if (startIndex < 0)
                                startIndex = ~startIndex;
                            if (startIndex >= m_data.Count)
                                startIndex = m_data.Count - 1;

                            if (startIndex > 0) {
                                var dateAtStartIndex = m_data.Dates[startIndex];
                                if (dateAtStartIndex.IsIdentical(m_data.Dates[startIndex - 1]))
                                    --startIndex;
                            }
                            segmentEnd = startIndex;
                        }

                        // Find the end index. The item returned from the binary search may not be the last index, as there may be multiple indices pointing to
                        // the same non-unique date (account for this by finding the earliest date that's the same as the segment boundary date).
                        if (m_lastBoundaryTimeIndex > 0) {
                            var boundaryDate = m_segmentBoundaryTimes[m_lastBoundaryTimeIndex - 1];
                            endIndex = CollectionAlgorithms.BinarySearch(m_data.Dates, boundaryDate);
                            if (endIndex < 0)
                                endIndex = ~endIndex;
                            if (endIndex + 1 < m_data.Count) {
                                var dateAtEndIndex = m_data.Dates[endIndex];
                                if (dateAtEndIndex.IsIdentical(m_data.Dates[endIndex + 1]))
                                    ++endIndex;
                            }
                            segmentStart = endIndex;
                        }
                    }

                    // Set the number of interpolation data points
                    var numberOfPoints = m_interpolationAlgorithm.GetRequiredDataPoints(m_degree, m_data.Order);
                    // numberPoints is the index span of the window, one less than the point count.
                    // Six required points give a span of 5.
                    var numberPoints = numberOfPoints - 1; // Number of points is one less than the number of data points.
                    var numberItems = segmentEnd - segmentStart + 1;
                    // With too few samples for the requested degree, every sample of the segment is used rather
                    // than failing. The table length then differs from a full window, which forces
                    // reallocation below.
                    if (numberItems < numberPoints + 1) {
                        // The number of points required is greater than the number of points available
                        // so just take all the points, even though it will not be optimal.
                        startIndex = segmentStart;
                        endIndex = segmentEnd;
                    }
                    else {
                        // Define the bounding indices.
                        startIndex = index - numberPoints / 2 - 1;
                        // This centres the window on the bracketing samples. For numberPoints 5
                        // and index 10, startIndex is 7 and endIndex 12, so a date between samples
                        // 9 and 10 sits mid-window. Near the start the window is pinned at the segment start.
                        if (startIndex < segmentStart) {
                            startIndex = segmentStart;
                        }
                        endIndex = startIndex + numberPoints;
                        // At the end the whole window shifts back and keeps numberPoints + 1
                        // samples. With 12 samples, numberPoints 5 and index 11, endIndex 13
                        // becomes 11 and startIndex 6. This branch guarantees enough samples, so
                        // startIndex cannot go negative.
                        if (endIndex > segmentEnd) {
                            endIndex = segmentEnd;
                            startIndex = endIndex - numberPoints;
                        }
                    }

                    // Set the size of the tables.
                    var count = endIndex - startIndex + 1;
                    // Tables are reallocated only when the window length changes, and m_inputOrder
                    // is refreshed only then. The y table holds count * 3 * (m_inputOrder + 1)
                    // doubles, so 6 points with first derivatives need 36.
                    if ((m_xTableDouble == null) || (m_xTableDouble.Length != count)) {
                        m_inputOrder = m_data.Order;
                        m_xTableDouble = new double[count];
                        m_yTableDouble = new double[count * 3 * (m_inputOrder + 1)];
                    }

                    // Establish the reference point.
                    m_quaternion0 = m_data.Values[m_lastIndex];

                    int i;

                    // Initialize the interpolation tables with produce of relative motion of Quaternions and their time differences from data point to be interpolated at.
                    for (i = 0; i < count; i++) {
                        // The sample at m_lastIndex is the reference, with x value 0 and identity
                        // relative rotation. The other x values are seconds from it, in the same
                        // direction as xValue in Evaluate.
                        m_xTableDouble[i] = m_data.Dates[m_lastIndex].SecondsDifference(m_data.Dates[startIndex + i]);

                        // Establish a relative quaternion with respect to the reference point.
                        double angle;
                        Cartesian axis;
                        {
                            // Rotation of this sample relative to the reference, such that sample
                            // = relative * reference. Evaluate composes in the same order, so the
                            // two must change together.
                            var tmpQuaternion = m_data.Values[startIndex + i] * m_quaternion0.Conjugate();
                            // q and -q describe the same rotation. Using the one with non-negative
                            // W gives every sample one representation, so the rotation vectors do
                            // not flip between the two forms from sample to sample.
                            var angleAxis = tmpQuaternion.W < 0.0
                                ? new AngleAxisRotation(-tmpQuaternion)
                                : new AngleAxisRotation(tmpQuaternion);
                            angle = angleAxis.Angle;
                            // The table stores rotation vectors, angle times unit axis. Evaluate
                            // reads the interpolated vector back, using its magnitude as the angle
                            // and its direction as the axis.
                            axis = angle * angleAxis.Axis;
                        }

                        // Each point owns 3 * (m_inputOrder + 1) consecutive doubles: value xyz,
                        // then first derivative xyz, then second derivative xyz. With m_inputOrder
                        // 2, point 1 starts at 9 and its rate at 12.
                        var index1 = i * 3 * (m_inputOrder + 1)	;
                        m_yTableDouble[index1] = axis.X;
                        m_yTableDouble[index1 + 1] = axis.Y;
                        m_yTableDouble[index1 + 2] = axis.Z;

                        if (m_inputOrder > 0)
                        {
                            var index2 = index1 + 3;

                            // First Derivative
                            Cartesian angularRateQ12q;
                            {
                                var angularRate = m_data.FirstDerivatives[startIndex + i];
                                angularRateQ12q = angularRate.Rotate(m_quaternion0);
                                // The conversion in the else branch divides by mQ, the vector
                                // length of the relative quaternion, which is zero when there is
                                // no relative rotation. In this case the rates, rotated like the
                                // others, are stored without that conversion.
                                if (axis == Cartesian.Zero) {
                                    m_yTableDouble[index2] = angularRateQ12q.X;
                                    m_yTableDouble[index2 + 1] = angularRateQ12q.Y;
                                    m_yTableDouble[index2 + 2] = angularRateQ12q.Z;
                                    if (m_inputOrder > 1) {
                                        index2 = index1 + 6;
                                        var angularAccelerationQ12q = m_data.SecondDerivatives[startIndex + i].Rotate(m_quaternion0);
                                        m_yTableDouble[index2] = angularAccelerationQ12q.X;
                                        m_yTableDouble[index2 + 1] = angularAccelerationQ12q.Y;
                                        m_yTableDouble[index2 + 2] = angularAccelerationQ12q.Z;
                                    }
                                }
                                else {
                                    //See AstroStandards.pdf "14.3.26 Derivatives of Quaternion in terms of Angular Rate" 
                                    var relativeQuaternion = m_data.Values[startIndex + i] * m_quaternion0.Conjugate();
                                    var angleAxis = relativeQuaternion.W < 0.0
                                        ? new AngleAxisRotation(-relativeQuaternion)
                                        : new AngleAxisRotation(relativeQuaternion);
                                    var angle1 = angleAxis.Angle;
                                    var axD = angleAxis.Axis;
                                    var angle2 = angle1 / 2d;
                                    var angularRateq12q = angularRate.Rotate(m_quaternion0);
                                    var q0 = relativeQuaternion.W;
                                    var mQ = Math.Sqrt(relativeQuaternion.X * relativeQuaternion.X + relativeQuaternion.Y * relativeQuaternion.Y + relativeQuaternion.Z * relativeQuaternion.Z);
                                    // tan is q0 / mQ. y = (angle / 2) * tan weights the full
                                    // angular rate, and z = 1 - y weights its component x along
                                    // the axis.
                                    var tan = q0 / mQ;
                                    var x = axD.Dot(angularRateq12q);
                                    var y = angle2 * tan;
                                    var z = 1 - y;
                                    // Converts the rotated angular rate into the time derivative
                                    // of the rotation vector, because that derivative is what the
                                    // interpolator fits alongside the rotation vectors.
                                    var derivativeRate = z * x * axD + angle2 * angularRateq12q.Cross(axD) + y * angularRateq12q;
                                    m_yTableDouble[index2] = derivativeRate.X;
                                    m_yTableDouble[index2 + 1] = derivativeRate.Y;
                                    m_yTableDouble[index2 + 2] = derivativeRate.Z;
                                    if (m_inputOrder > 1) {
                                        index2 = index1 + 6;
                                        // Second derivative of the rotation vector, obtained by
                                        // differentiating the rate expression above. It reuses x,
                                        // y, z and tan, so changes there must be carried here and
                                        // into the inverse in Evaluate.
                                        var angularAccelerationq12q = m_data.SecondDerivatives[startIndex + i].Rotate(m_quaternion0);
                                        var a = angularRateq12q.MagnitudeSquared / 2d;
                                        var b = derivativeRate.MagnitudeSquared;
                                        var c = b / 2d;
                                        var d = angularAccelerationq12q.Dot(axD) + tan * (a - c);
                                        var e = d * z - a * y - b * tan + c * y * (1 + 2 * tan * tan);
                                        var derivativeAcceleration = (e) * axD +
                                                                        (x * z) * angularRateq12q.Cross(axD) +
                                                                        (angle2) * angularAccelerationq12q.Cross(axD) +
                                                                        (x * z * tan) * angularRateq12q +
                                                                        (y) * angularAccelerationq12q;
                                        m_yTableDouble[index2] = derivativeAcceleration.X;
                                        m_yTableDouble[index2 + 1] = derivativeAcceleration.Y;
                                        m_yTableDouble[index2 + 2] = derivativeAcceleration.Z;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            #endregion

            #region GetAvailabilityIntervals

            /// <summary>
            /// Gets a collection of intervals for which data is available to be interpolated.
            /// </summary>
            /// <param name="consideredIntervals">The intervals to consider.  Only data in these intervals
            /// that is available will be returned from this method.</param>
            /// <returns>
            /// A collection of intervals during which data is available.
            /// </returns>
            public override TimeIntervalCollection GetAvailabilityIntervals(TimeIntervalCollection consideredIntervals)
            {
                // No samples gives an empty collection rather than a zero-length interval.
                if (m_data.Count == 0)
                    return TimeIntervalCollection.Empty;

                var startDate = m_data.Dates[0];
                var endDate = m_data.Dates[m_data.Count - 1];

                // One interval from the first to the last sample. Segment boundaries do not split
                // it.
                return new TimeIntervalCollection(new TimeInterval(startDate, endDate));
            }

            /// <summary>
            /// Determines whether data is available to be interpolated at the specified <see cref="JulianDate" />.
            /// </summary>
            /// <param name="date">The <see cref="JulianDate" /> to test for data availability.</param>
            /// <returns>
            ///   <c>true</c> if available.
            /// </returns>
            public override bool IsAvailable(JulianDate date)
            {
                // Bounds are inclusive, matching GetAvailabilityIntervals. Evaluate does not check
                // this, and for dates outside the span it still returns a value from the nearest
                // window.
                return m_data.Count != 0
                       && m_data.Dates[0] <= date
                       && m_data.Dates[m_data.Count - 1] >= date;
            }
            #endregion
        }
        #endregion
    }
}
