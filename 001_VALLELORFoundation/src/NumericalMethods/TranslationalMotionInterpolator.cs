using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using VALLELOR.Foundation.Coordinates;
using VALLELOR.Foundation.Infrastructure;
using VALLELOR.Foundation.NumericalMethods.Advanced;
using VALLELOR.Foundation.Time;

namespace VALLELOR.Foundation.NumericalMethods
{
    /// <summary>
    /// Prepares date/motion pairs for Lagrange-style interpolation.  For more information on interpolation see
    /// <see cref="AlgorithmPrimer"/>.
    /// </summary>
    /// <threadsafety static="true" instance="true" />
    [Serializable]
    [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification = "Designed for high functionality.")]
    public class TranslationalMotionInterpolator : DefinitionalObject
    {
        #region Fields

        /// <summary>
        /// Each Cartesian is packed into the y-table as three consecutive doubles, X then Y then Z.
        /// The table sizes and the unpacking of results both depend on this count.
        /// </summary>
        private const int s_doublesPerCartesian = 3;

        private InterpolationAlgorithm m_interpolationAlgorithm = null;
        private DateMotionCollection<Cartesian> m_data = null;
        /// <summary>
        /// Null or empty means the data has no discontinuities, so the whole collection is one
        /// segment.
        /// </summary>
        private IList<JulianDate> m_segmentBoundaryTimes = null;

        #endregion

        #region Public Properties
        /// <summary>
        /// Gets or sets the times in increasing order at which there are discontinuities in the data.
        /// </summary>
        /// <exception cref="FrozenException">The method is changed when the object is in a frozen state (<see cref="DefinitionalObject.IsFrozen"/> is <see langword="true" />).</exception>
        public IList<JulianDate> SegmentBoundaryTimes
        {
            get { return m_segmentBoundaryTimes; }
            set { ThrowIfFrozen(); m_segmentBoundaryTimes = value; }
        }

        /// <summary>
        /// Access the interpolation values.  The collection must be in increasing date order.
        /// </summary>
        /// <exception cref="FrozenException">The method is changed when the object is in a frozen state (<see cref="DefinitionalObject.IsFrozen"/> is <see langword="true" />).</exception>
        public DateMotionCollection<Cartesian> Data
        {
            get { return m_data; }
            set { ThrowIfFrozen(); m_data = value; }
        }

        private int m_degree = 5;
        /// <summary>
        /// Gets or sets the degree of the interpolating polynomial.  The default is 5.
        /// </summary>
        /// <exception cref="FrozenException">The method is changed when the object is in a frozen state (<see cref="DefinitionalObject.IsFrozen"/> is <see langword="true" />).</exception>
        public int Degree
        {
            get { return m_degree; }
            set { ThrowIfFrozen(); m_degree = value; }
        }

        /// <summary>
        /// Gets or sets the <see cref="InterpolationAlgorithm"/> to use when interpolating.  The default value is
        /// <see cref="LagrangePolynomialApproximation"/>.
        /// </summary>
        /// <exception cref="FrozenException">The method is changed when the object is in a frozen state (<see cref="DefinitionalObject.IsFrozen"/> is <see langword="true" />).</exception>
        public InterpolationAlgorithm InterpolationAlgorithm
        {
            get { return m_interpolationAlgorithm; }
            set { ThrowIfFrozen(); m_interpolationAlgorithm = value; }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="TranslationalMotionInterpolator"/> class.
        /// </summary>
        public TranslationalMotionInterpolator()
        {
        }
        /// <summary>
        /// Initializes a new instance of the <see cref="TranslationalMotionInterpolator"/> class with the specified
        /// algorithm and interpolation order.
        /// </summary>
        /// <param name="algorithmType">The type of interpolation algorithm to use when interpolating.</param>
        /// <param name="degree">The degree of the interpolating polynomial.</param>
        /// <param name="data">The interpolation values.  The collection must be in increasing date order.</param>
        public TranslationalMotionInterpolator(InterpolationAlgorithmType algorithmType,
            int degree,
            DateMotionCollection<Cartesian> data)
            : this(GetInterpolationAlgorithm(algorithmType), degree, data, null)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TranslationalMotionInterpolator"/> class with the specified
        /// algorithm and interpolation order.
        /// </summary>
        /// <param name="algorithmType">The type of interpolation algorithm to use when interpolating.</param>
        /// <param name="degree">The degree of the interpolating polynomial.</param>
        /// <param name="data">The interpolation values.  The collection must be in increasing date order.</param>
        /// <param name="segmentBoundaryTimes">The times in increasing order at which there
        ///  are discontinuities in the data. This value may be set to null to indicate that there are
        ///  no discontinuities in the data.</param>
        public TranslationalMotionInterpolator(InterpolationAlgorithmType algorithmType,
            int degree,
            DateMotionCollection<Cartesian> data,
            IList<JulianDate> segmentBoundaryTimes)
            : this(GetInterpolationAlgorithm(algorithmType), degree, data, segmentBoundaryTimes)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TranslationalMotionInterpolator"/> class with the specified
        /// algorithm and interpolation order.
        /// </summary>
        /// <param name="interpolationAlgorithm">The <see cref="InterpolationAlgorithm"/> to use when interpolating.</param>
        /// <param name="degree">The degree of the interpolating polynomial.</param>
        /// <param name="data">The interpolation values.  The collection must be in increasing date order.</param>
        public TranslationalMotionInterpolator(
            InterpolationAlgorithm interpolationAlgorithm,
            int degree,
            DateMotionCollection<Cartesian> data)
            : this(interpolationAlgorithm, degree, data, null)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TranslationalMotionInterpolator"/> class with the specified
        /// algorithm and interpolation order.
        /// </summary>
        /// <param name="interpolationAlgorithm">The <see cref="InterpolationAlgorithm"/> to use when interpolating.</param>
        /// <param name="degree">The degree of the interpolating polynomial.</param>
        /// <param name="data">The interpolation values.  The collection must be in increasing date order.</param>
        /// <param name="segmentBoundaryTimes">The times in increasing order at which there
        ///  are discontinuities in the data. This value may be set to null to indicate that there are
        ///  no discontinuities in the data.</param>
        public TranslationalMotionInterpolator(
            InterpolationAlgorithm interpolationAlgorithm,
            int degree,
            DateMotionCollection<Cartesian> data,
            IList<JulianDate> segmentBoundaryTimes)
        {
            m_interpolationAlgorithm = interpolationAlgorithm;
            m_degree = degree;
            m_data = data;
            m_segmentBoundaryTimes = segmentBoundaryTimes;
        }

        /// <summary>
        /// Maps the public enum to a new algorithm instance. Any value not listed throws
        /// UnsupportedCaseException.
        /// </summary>
        private static InterpolationAlgorithm GetInterpolationAlgorithm(InterpolationAlgorithmType algorithmType)
        {
            switch (algorithmType)
            {
                case InterpolationAlgorithmType.Lagrange:
                    return new LagrangePolynomialApproximation();
                case InterpolationAlgorithmType.Hermite:
                    return new HermitePolynomialApproximation();
                case InterpolationAlgorithmType.Linear:
                    return new LinearApproximation();
            }
            throw new UnsupportedCaseException();
        }

        #endregion

        #region Copy and Definitions

        /// <summary> Used for cloning.</summary>
        /// <remarks>Derived types should implement a similar protected copy constructor, which takes an existing instance as a parameter,
        /// as well as a <see cref="CopyContext"/>. They should also implement a public override of <see cref="DefinitionalObject.Clone(CopyContext)"/>
        /// that calls this method with a new <see cref="CopyContext"/>. Examples of such an implementation would be
        ///     <code>
        ///     return new DerivedClass(this, context);
        ///     </code>
        /// </remarks>
        [CLSCompliant(false)]
        protected TranslationalMotionInterpolator(TranslationalMotionInterpolator existingInstance, CopyContext context)
            : base(existingInstance, context)
        {
            // Reference members are remapped through the context so that a cloned graph stays
            // consistent. The degree is a plain value.
            m_data = context.UpdateReference(existingInstance.m_data);
            m_degree = existingInstance.m_degree;
            m_interpolationAlgorithm = context.UpdateReference(existingInstance.m_interpolationAlgorithm);
            m_segmentBoundaryTimes = context.UpdateReference(existingInstance.m_segmentBoundaryTimes);
        }

        /// <summary />
        [CLSCompliant(false)]
        public override object Clone(CopyContext context)
        {
            return new TranslationalMotionInterpolator(this, context);
        }

        /// <summary>
        /// Enumerates all of the children objects on which this instance's definition depends.
        /// </summary>
        /// <param name="enumerator">The enumerator through which the children are enumerated.</param>
        public override void EnumerateDependencies(DependencyEnumerator enumerator)
        {
        }
        
        /// <summary />
        protected override int ComputeCurrentDefinitionHashCode()
        {
            // Must combine the same members that CheckForSameDefinition compares, or equal
            // definitions could hash differently.
            return HashCode.Combine(1599684771,
                GetDefinitionHashCode(m_data),
                GetDefinitionHashCode(m_interpolationAlgorithm),
                GetCollectionHashCode(m_segmentBoundaryTimes),
                m_degree.GetHashCode());
        }

        /// <summary />
        protected override bool CheckForSameDefinition(DefinitionalObject other)
        {
            TranslationalMotionInterpolator tmi = other as TranslationalMotionInterpolator;
            if (tmi == null)
                return false;

            return AreSameDefinition(m_data, tmi.m_data)
                && AreSameDefinition(m_interpolationAlgorithm, tmi.m_interpolationAlgorithm)
                && CollectionItemsAreSameDefinition(m_segmentBoundaryTimes, tmi.m_segmentBoundaryTimes)
                && m_degree == tmi.m_degree;
        }

        #endregion

        #region Implementation

        /// <summary>
        /// Gets a <see cref="MotionEvaluator{T}"/> representing the current interpolation values in the
        /// <see cref="Data"/> collection.
        /// </summary>
        /// <returns>
        /// A <see cref="MotionEvaluator{T}"/> representing the current interpolation values in the
        /// <see cref="Data"/> collection.
        /// </returns>
        public MotionEvaluator<Cartesian> GetEvaluator()
        {
            // The group exists only for this call and is disposed before the evaluator is
            // returned. The Evaluator's own Dispose does nothing.
            using (ScopedEvaluatorGroup group = new ScopedEvaluatorGroup())
            {
                return GetEvaluator(group);
            }
        }

        /// <summary>
        /// Gets a <see cref="MotionEvaluator{T}"/> representing the current interpolation values in the
        /// <see cref="Data"/> collection.
        /// </summary>
        /// <param name="group">The <see cref="EvaluatorGroup"/> that manages the new evaluator.</param>
        /// <returns>
        /// A <see cref="MotionEvaluator{T}"/> representing the current interpolation values in the
        /// <see cref="Data"/> collection.
        /// </returns>
        /// <exception cref="ArgumentNullException"><paramref name="group"/> is <see langword="null"/>.</exception>
        [SuppressMessage("Microsoft.Reliability", "CA2000:DisposeObjectsBeforeLosingScope", Justification = "Evaluator is Disposed by the evaluator group.")]
        public MotionEvaluator<Cartesian> GetEvaluator(EvaluatorGroup group)
        {
            if (group == null)
                throw new ArgumentNullException("group");

            return group.CreateEvaluator<MotionEvaluator<Cartesian>>(CreateEvaluator);
        }

        /// <summary>
        /// Properties are validated here, when an evaluator is built, not when they are set.
        /// </summary>
        private MotionEvaluator<Cartesian> CreateEvaluator(EvaluatorGroup group)
        {
            if (m_data == null)
                throw new PropertyInvalidException("Data", PropertyInvalidException.PropertyCannotBeNull);
            if (m_degree < 1)
                throw new PropertyInvalidException("Degree", PropertyInvalidException.PropertyCannotBeLessThanOne);
            if (m_interpolationAlgorithm == null)
                throw new PropertyInvalidException("InterpolationAlgorithm", PropertyInvalidException.PropertyCannotBeNull);

            // Data.Order counts the derivatives supplied per sample. An algorithm that needs more
            // than that cannot run, so this fails before any tables are built.
            if (m_data.Order < m_interpolationAlgorithm.OrderRequired)
            {
                string message = string.Format(CultureInfo.CurrentCulture,
                    CoreLocalization.InterpolatorRequiresHigherOrderDerivative,
                    m_interpolationAlgorithm.OrderRequired,
                    m_data.Order);
                throw new InvalidOperationException(message);
            }

            // Copy the boundary list so that later edits to SegmentBoundaryTimes do not change an
            // evaluator already handed out.
            List<JulianDate> segmentBoundaryTimesCopy = m_segmentBoundaryTimes == null ? null : new List<JulianDate>(m_segmentBoundaryTimes);
            return new Evaluator(
                m_interpolationAlgorithm,
                m_degree,
                m_data.CreateImmutableView(),
                segmentBoundaryTimesCopy);
        }

        #endregion

        /// <summary>
        /// Not thread-safe: every evaluation may rewrite the shared x/y tables and the last-index
        /// cache.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1034:NestedTypesShouldNotBeVisible", Justification = "This is an implementation detail, not needed publically.")]
        private class Evaluator : MotionEvaluator<Cartesian>
        {
            private readonly InterpolationAlgorithm m_interpolationAlgorithm;
            private readonly int m_degree;
            private readonly ImmutableDateMotionCollection<Cartesian> m_data;
            private readonly List<JulianDate> m_segmentBoundaryTimes;

            /// <summary>
            /// Window size for one interpolation, taken from the algorithm for this degree and
            /// input order.
            /// </summary>
            private readonly int m_numberOfPoints;
            private readonly int m_inputOrder;

            /// <summary>
            /// -1 means no tables have been built yet. Sample indices are never negative, so the
            /// first call always rebuilds.
            /// </summary>
            private int m_lastIndex = -1;
            /// <summary>
            /// Number of table entries filled by the last rebuild. It is below m_numberOfPoints
            /// when a segment holds fewer samples.
            /// </summary>
            private int m_length = -1;
            private int m_lastBoundaryTimeIndex = -1;

            /// <summary>
            /// Sized for the largest window. Only the first m_length entries are valid after a
            /// rebuild.
            /// </summary>
            private readonly double[] m_xTableDouble;
            private readonly double[] m_yTableDouble;

            public override bool IsThreadSafe
            {
                get { return false; }
            }

            public override bool IsTimeVarying
            {
                get { return true; }
            }

            public Evaluator(
                InterpolationAlgorithm interpolationAlgorithm,
                int degree,
                ImmutableDateMotionCollection<Cartesian> data,
                List<JulianDate> segmentBoundaryTimes)
            {
                m_interpolationAlgorithm = interpolationAlgorithm;
                m_degree = degree;
                m_data = data;
                m_inputOrder = m_data.Order;
                m_numberOfPoints = m_interpolationAlgorithm.GetRequiredDataPoints(m_degree, m_inputOrder);
                m_segmentBoundaryTimes = segmentBoundaryTimes;

                m_xTableDouble = new double[m_numberOfPoints];
                // Example: 6 points with position and velocity (order 1) need 6 * 3 * 2 = 36
                // doubles.
                m_yTableDouble = new double[m_numberOfPoints * s_doublesPerCartesian * (m_inputOrder + 1)];
            }

            /// <summary>
            /// The scratch tables are cloned so the copy never shares mutable buffers with the
            /// source. The last-index fields restart at -1, so the copy rebuilds its tables on
            /// first use.
            /// </summary>
            protected Evaluator(Evaluator existingInstance, CopyContext context)
                : base(existingInstance, context)
            {
                m_interpolationAlgorithm = context.UpdateReference(existingInstance.m_interpolationAlgorithm);
                m_degree = existingInstance.m_degree;
                m_data = context.UpdateReference(existingInstance.m_data);
                m_segmentBoundaryTimes = context.UpdateReference(existingInstance.m_segmentBoundaryTimes);
                m_inputOrder = existingInstance.m_inputOrder;
                m_numberOfPoints = existingInstance.m_numberOfPoints;

                m_xTableDouble = (double[])existingInstance.m_xTableDouble.Clone();
                m_yTableDouble = (double[])existingInstance.m_yTableDouble.Clone();
            }

            public override void UpdateEvaluatorReferences(CopyContext context)
            {
            }

            public override object Clone(CopyContext context)
            {
                return new Evaluator(this, context);
            }

            protected override void Dispose(bool disposing)
            {
            }

            public override Cartesian Evaluate(JulianDate date)
            {
                if (m_data.Dates.Count == 0)
                    throw new DataUnavailableException();

                // Find the index of the users request, return immediately if found
                int foundIndex = CollectionAlgorithms.BinarySearch(m_data.Dates, date);
                // On an exact sample date the stored value is returned without interpolating.
                if (foundIndex >= 0)
                {
                    // Where two samples share a date (a discontinuity), the later one is used.
                    // That is the sample that starts the following segment.
                    if (foundIndex < m_data.Count - 1 &&
                        m_data.Dates[foundIndex] == m_data.Dates[foundIndex + 1])
                        foundIndex++;

                    return m_data.Motions[foundIndex].Value;
                }
                // The complement gives the insertion point, which is the first sample after the
                // date. Past the last sample it is clamped to a valid index. Dates before the
                // first sample get index 0.
                foundIndex = ~foundIndex;

                if (foundIndex >= m_data.Count)
                    foundIndex = (m_data.Count - 1);

                CreateInterpolationTables(date, foundIndex);

                // The x-table holds seconds measured from the sample at m_lastIndex, so the target
                // must be measured from that same sample.
                double secondsDifference = m_data.Dates[m_lastIndex].SecondsDifference(date);
                // Requests order 0 (position only) over the first m_length entries, reading three
                // values per point.
                double[] result = m_interpolationAlgorithm.Interpolate(
                    secondsDifference, m_xTableDouble,
                    m_yTableDouble, s_doublesPerCartesian, m_inputOrder, 0, 0, m_length);

                // Convert back from doubles to Cartesians
                return new Cartesian(result[0], result[1], result[2]);
            }

            [CSToJavaLeaveValueTypeArrayContentsUninitialized]
            [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0", Justification = "The constructor verifies that s_doublesPerCartesian is greater than zero.")]
            public override Motion<Cartesian> Evaluate(JulianDate date, int order)
            {
                if (m_data.Dates.Count == 0)
                    throw new DataUnavailableException();

                // Find the index of the users request, return immediately if found
                int foundIndex = CollectionAlgorithms.BinarySearch(m_data.Dates, date);
                // Unlike the position-only overload, an exact date hit is returned directly only
                // when order does not exceed the data's order. Otherwise the sample's index
                // becomes the centre for interpolation.
                if (foundIndex < 0)
                {
                    foundIndex = ~foundIndex;
                    if (foundIndex >= m_data.Count)
                        foundIndex = (m_data.Count - 1);
                }
                else if (order <= m_data.Order)
                {
                    // On duplicate dates the later sample is returned, as in the position-only
                    // overload.
                    if (foundIndex < m_data.Count - 1 &&
                        m_data.Dates[foundIndex] == m_data.Dates[foundIndex + 1])
                        foundIndex++;

                    return m_data.Motions[foundIndex];
                }

                CreateInterpolationTables(date, foundIndex);

                double secondsDifference = m_data.Dates[m_lastIndex].SecondsDifference(date);
                double[] result = m_interpolationAlgorithm.Interpolate(
                    secondsDifference, m_xTableDouble,
                    m_yTableDouble, s_doublesPerCartesian, m_inputOrder, order, 0, m_length);

                // The result packs three doubles per derivative, position first, so its length
                // divided by three is the number of derivatives returned.
                int motionCount = result.Length / s_doublesPerCartesian;
                // Convert back from doubles to Cartesians
                Cartesian[] cartesians = new Cartesian[motionCount];
                for (int i = 0; i < motionCount; ++i)
                {
                    cartesians[i] = new Cartesian(
                        result[i * s_doublesPerCartesian],
                        result[i * s_doublesPerCartesian + 1],
                        result[i * s_doublesPerCartesian + 2]);
                }

                return new Motion<Cartesian>(cartesians);
            }

            /// <summary>
            /// Builds the x/y tables for a window of samples around index. The window never crosses
            /// a segment boundary. The work is skipped when neither the index nor the segment has
            /// changed since the last call.
            /// </summary>
            private void CreateInterpolationTables(JulianDate date, int index)
            {
                // Find the index of the segment boundary time, if it exists.
                int boundaryTimeIndex = 0;
                if (m_segmentBoundaryTimes != null && m_segmentBoundaryTimes.Count > 0)
                {
                    // The insertion point is the first boundary at or after the date, so the
                    // segment runs from boundary[i-1] to boundary[i]. A value equal to Count means
                    // the date lies after the last boundary.
                    boundaryTimeIndex = CollectionAlgorithms.BinarySearch(m_segmentBoundaryTimes, date);
                    if (boundaryTimeIndex < 0)
                        boundaryTimeIndex = ~boundaryTimeIndex;
                }

                // If the index and segment boundaries are the same as the last time, we don't need to recompute everything again.
                if (m_lastIndex != index || m_lastBoundaryTimeIndex != boundaryTimeIndex)
                {
                    m_lastIndex = index;
                    m_lastBoundaryTimeIndex = boundaryTimeIndex;

                    // Compute extents of interpolation.
                    int start = 0;
                    int end = m_data.Count - 1;

                    if (m_segmentBoundaryTimes != null && m_segmentBoundaryTimes.Count > 0)
                    {
                        // Limit time range to end time segment containing the specified date.
                        if (m_lastBoundaryTimeIndex < m_segmentBoundaryTimes.Count)
                        {
                            // The window ends at the first sample at or after the segment's
                            // closing boundary.
                            JulianDate endBoundaryTime = m_segmentBoundaryTimes[m_lastBoundaryTimeIndex];
                            // Find the index of the interval containing this time.
                            end = CollectionAlgorithms.BinarySearch(m_data.Dates, endBoundaryTime);
                            if (end < 0)
                                end = ~end;

                            // Let data go ahead of boundary date to ensure interval containing target and all data for
                            // falls in the same segment.
                            if (end >= m_data.Count)
                                end = m_data.Count - 1;
                            // If that sample shares its date with the one before, the boundary is
                            // stored as two samples. Step back so this segment keeps the first of
                            // the pair.
                            if (end > 0)
                            {
                                JulianDate aheadTarget = m_data.Dates[end];
                                if (aheadTarget.IsIdentical(m_data.Dates[end - 1]))
                                    end--;
                            }
                        }
                        // Limit time range to start at beginning of time segment containing the specified date.
                        if (m_lastBoundaryTimeIndex > 0)
                        {
                            // The window starts at the first sample at or after the segment's
                            // opening boundary.
                            JulianDate startBoundaryTime = m_segmentBoundaryTimes[m_lastBoundaryTimeIndex - 1];
                            // Find the index of the interval containing this time.
                            start = CollectionAlgorithms.BinarySearch(m_data.Dates, startBoundaryTime);
                            if (start < 0)
                                start = ~start;

                            // Let data go behind boundary date to ensure interval containing target and all data for
                            // falls in the same segment.
                            if (start < m_data.Count - 1)
                            {
                                // When the boundary is stored as two samples with the same date,
                                // skip the first so this segment takes the second. That is the
                                // same sample Evaluate returns on an exact hit.
                                JulianDate aheadTarget = m_data.Dates[start];
                                if (aheadTarget.IsIdentical(m_data.Dates[start + 1]))
                                    start++;
                            }
                        }
                    }

                    // Centre a window of m_numberOfPoints samples on index. Example: with 6 points
                    // and index 10, maxCount is 5 and newStart is 10 - 2 - 1 = 7, giving samples 7
                    // to 12. That is three samples before the date and three after, since index is
                    // the first sample after it.
                    int maxCount = m_numberOfPoints - 1;
                    int availableCount = end - start + 1;
                    // If the segment holds fewer samples than that, the whole segment is used and
                    // m_length ends up smaller than m_numberOfPoints.
                    if (availableCount >= maxCount + 1)
                    {
                        int newStart = index - maxCount / 2 - 1;
                        if (newStart < start)
                            newStart = start;

                        int newEnd = newStart + maxCount;
                        // Near the segment end, slide the window back so it keeps its full size,
                        // but never before the segment start.
                        if (newEnd > end)
                        {
                            newEnd = end;
                            newStart = newEnd - maxCount;
                            if (newStart < start)
                                newStart = start;
                        }

                        start = newStart;
                        end = newEnd;
                    }

                    m_length = end - start + 1;

                    for (int i = 0; i < m_length; ++i)
                    {
                        // Offsets are relative to the sample at m_lastIndex, so nearby points get
                        // small x values.
                        m_xTableDouble[i] = m_data.Dates[m_lastIndex].SecondsDifference(m_data.Dates[start + i]);

                        // Cycle through the remaining motion derivatives.
                        for (int inputOrderIndex = 0; inputOrderIndex <= m_inputOrder; ++inputOrderIndex)
                        {
                            // The order of data in the y-table is { D0 P0, D0 P1, D1 P0, D1 P1, D2 P0, D2 P1 }
                            // where Di is the ith derivative and Pj is the jth point
                            int startIndex = (i * s_doublesPerCartesian * (m_inputOrder + 1)) + (inputOrderIndex * s_doublesPerCartesian);
                            // Each point occupies a block of (m_inputOrder + 1) * 3 doubles, with
                            // derivatives in increasing order within it. Example: with order 1,
                            // point 2's first-derivative X sits at 2 * 6 + 3 = 15.
                            Cartesian nextPoint = m_data[inputOrderIndex][start + i];
                            m_yTableDouble[startIndex] = nextPoint.X;
                            m_yTableDouble[startIndex + 1] = nextPoint.Y;
                            m_yTableDouble[startIndex + 2] = nextPoint.Z;
                        }
                    }
                }
            }

            /// <summary>
            /// Gets the intervals during which this date/motion collection is valid.
            /// </summary>
            public override TimeIntervalCollection GetAvailabilityIntervals(TimeIntervalCollection consideredIntervals)
            {
                // Availability spans the first to the last sample date, inclusive. Segment
                // boundaries do not split it.
                if (m_data.Count == 0)
                    return TimeIntervalCollection.Empty;

                JulianDate start = m_data.Dates[0];
                JulianDate end = m_data.Dates[m_data.Count - 1];

                return new TimeIntervalCollection(new TimeInterval(start, end));
            }

            /// <summary>
            /// Gets whether data is available for this date/motion collection at the specified date.
            /// </summary>
            /// <param name="date">The date to test for data availability.</param>
            /// <returns>True if data is available for <paramref name="date"/>, False if it is not.</returns>
            public override bool IsAvailable(JulianDate date)
            {
                // Same span as GetAvailabilityIntervals, inclusive at both ends. Returns false for
                // empty data.
                return m_data.Count != 0 && m_data.Dates[0] <= date && m_data.Dates[m_data.Count - 1] >= date;
            }
        }
    }
}
