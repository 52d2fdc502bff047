using System;
using System.Collections.Generic;
using System.Globalization;

using VALLELOR.Foundation.Infrastructure;
using VALLELOR.Foundation.Time;
using VALLELOR.Foundation.NumericalMethods.Advanced;

namespace VALLELOR.Foundation.NumericalMethods
{
    /// <summary>
    /// Motion interpolation function for <see cref="double"/> values.
    /// </summary>
    /// <threadsafety><para>All public and protected members of this type are safe for multithreaded operations.</para></threadsafety>
    public class DoubleMotionInterpolator : DefinitionalObject
    {
        #region Fields

        /// <summary>
        /// Stays null until assigned; CreateEvaluator rejects a null algorithm.
        /// </summary>
        private InterpolationAlgorithm m_interpolationAlgorithm;
        private DateMotionCollection<double> m_data;
        private IList<JulianDate> m_segmentBoundaryTimes;
        /// <summary>
        /// Degree 5 applies only with the parameterless constructor; CreateEvaluator rejects any
        /// degree below 1.
        /// </summary>
        private int m_degree = 5;

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the times in the <see cref="Data" /> collection at
        /// which each new segment of data begins. The number of specified segment boundaries should be one fewer than the number
        /// of segments in the data. This should be a list of times in increasing order.
        /// A segment starts at each boundary time and ends at the next one.
        /// </summary>
        /// <value>The list of segment boundary times.</value>
        /// <remarks>
        /// Whenever data are being applied from outside segments (prior to the first segment break or after the last
        /// segment break),
        /// the algorithm will not require the data just outside of it.
        /// </remarks>
        /// <threadsafety>
        /// <para>Instance methods on this type are reentrant but not thread-safe.</para>
        /// </threadsafety>
        public IList<JulianDate> SegmentBoundaryTimes
        {
            get
            {
                return m_segmentBoundaryTimes;
            }
            set
            {
                // A frozen instance refuses changes, so its definition hash and equality stay
                // fixed once shared.
                ThrowIfFrozen();
                // The list is kept by reference; evaluators built later take their own copy, and
                // ones already built are unaffected.
                m_segmentBoundaryTimes = value;
            }
        }

        /// <summary>
        /// Gets or sets the data from which to interpolate.
        /// </summary>
        /// <value>The data.</value>
        /// <threadsafety>
        /// <para>Instance methods on this type are reentrant but not thread-safe.</para>
        /// </threadsafety>
        public DateMotionCollection<double> Data
        {
            get
            {
                return m_data;
            }
            set
            {
                ThrowIfFrozen();
                m_data = value;
            }
        }

        /// <summary>
        /// Gets or sets the degree of the interpolating polynomials to use.
        /// </summary>
        /// <value>The degree.</value>
        /// <threadsafety>
        /// <para>Instance methods on this type are reentrant but not thread-safe.</para>
        /// </threadsafety>
        public int Degree
        {
            get
            {
                return m_degree;
            }
            set
            {
                // No range check here; a degree below 1 is only rejected when an evaluator is
                // created.
                ThrowIfFrozen();
                m_degree = value;
            }
        }

        /// <summary>
        /// Gets or sets the interpolation algorithm to use for interpolating the data.
        /// </summary>
        /// <value>The interpolation algorithm.</value>
        /// <threadsafety>
        /// <para>Instance methods on this type are reentrant but not thread-safe.</para>
        /// </threadsafety>
        public InterpolationAlgorithm InterpolationAlgorithm
        {
            get
            {
                return m_interpolationAlgorithm;
            }
            set
            {
                ThrowIfFrozen();
                m_interpolationAlgorithm = value;
            }
        }
        #endregion

        #region Constructor

        /// <overloads>
        /// <summary>
        /// Initializes a new instance of <see cref="DoubleMotionInterpolator"/>.
        /// </summary>
        /// </overloads>
        public DoubleMotionInterpolator()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DoubleMotionInterpolator"/> class.
        /// </summary>
        /// <param name="algorithmType">The specific algorithm to use for interpolation.</param>
        /// <param name="degree">The degree of interpolating polynomials to use.</param>
        /// <param name="data">The data to interpolate.</param>
        public DoubleMotionInterpolator(InterpolationAlgorithmType algorithmType, int degree, DateMotionCollection<double> data)
            : this(GetInterpolationAlgorithm(algorithmType), degree, data, null)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DoubleMotionInterpolator"/> class.
        /// </summary>
        /// <param name="algorithmType">The specific algorithm to use for interpolation.</param>
        /// <param name="degree">The degree of interpolating polynomials to use.</param>
        /// <param name="data">The data to interpolate.</param>
        /// <param name="segmentBoundaryTimes">The times in the <paramref name="data"/> collection at
        /// which each new segment of data begins. This should be a list of times in increasing order.</param>
        public DoubleMotionInterpolator(InterpolationAlgorithmType algorithmType, int degree, DateMotionCollection<double> data,
            IList<JulianDate> segmentBoundaryTimes)
            : this(GetInterpolationAlgorithm(algorithmType), degree, data, segmentBoundaryTimes)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DoubleMotionInterpolator"/> class.
        /// </summary>
        /// <param name="interpolationAlgorithm">The interpolation algorithm to use to interpolate the data.</param>
        /// <param name="degree">The degree of interpolating polynomials to use.</param>
        /// <param name="data">The data to interpolate.</param>
        public DoubleMotionInterpolator(InterpolationAlgorithm interpolationAlgorithm, int degree, DateMotionCollection<double> data)
            : this(interpolationAlgorithm, degree, data, null)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DoubleMotionInterpolator"/> class.
        /// </summary>
        /// <param name="interpolationAlgorithm">The interpolation algorithm to use to interpolate the data.</param>
        /// <param name="degree">The degree of interpolating polynomials to use.</param>
        /// <param name="data">The data to interpolate.</param>
        /// <param name="segmentBoundaryTimes">The times in the <paramref name="data"/> collection at
        /// which each new segment of data begins. This should be a list of times in increasing order.</param>
        public DoubleMotionInterpolator(InterpolationAlgorithm interpolationAlgorithm, int degree, DateMotionCollection<double> data,
            IList<JulianDate> segmentBoundaryTimes)
        {
            // Nothing is validated here, because properties may also be set one by one; all checks
            // happen in CreateEvaluator.
            m_interpolationAlgorithm = interpolationAlgorithm;
            m_degree = degree;
            m_data = data;
            m_segmentBoundaryTimes = segmentBoundaryTimes;
        }
        #endregion

        #region Helper Methods

        /// <summary>
        /// Each call builds a fresh algorithm instance, and an enum value without a case throws
        /// rather than falling back to a default.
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
                default:
                    throw new UnsupportedCaseException();
            }
        }
        #endregion

        #region DefinitionalObject Implementation

        /// <summary>
        /// Initializes a new instance of the <see cref="DoubleMotionInterpolator"/> class
        /// by copying an existing <see cref="DoubleMotionInterpolator"/> instance.
        /// </summary>
        /// <param name="existingInstance">The existing instance to copy.</param>
        /// <param name="context">The context to use when copying sub-objects that make up this instance.</param>
        protected DoubleMotionInterpolator(DoubleMotionInterpolator existingInstance, CopyContext context)
            : base(existingInstance, context)
        {
            // The copy context decides whether each sub-object is shared or replaced; the degree
            // is a value and is copied directly.
            m_data = context.UpdateReference(existingInstance.m_data);
            m_degree = existingInstance.m_degree;
            m_interpolationAlgorithm = context.UpdateReference(existingInstance.m_interpolationAlgorithm);
            m_segmentBoundaryTimes = context.UpdateReference(existingInstance.m_segmentBoundaryTimes);
        }

        /// <summary>
        /// Called when the instance is being duplicated. Derived classes must override this method to create a new
        /// instance of the derived type and copy whatever values are necessary from this instance.
        /// </summary>
        /// <param name="context">The context to use when copying sub-objects that make up this instance.</param>
        /// <returns>A new instance that is a copy of this instance.</returns>
        public override object Clone(CopyContext context)
        {
            return new DoubleMotionInterpolator(this, context);
        }

        /// <summary>
        /// Called when enumerating dependencies on this resource.  Any <see cref="Resource" /> this object depends on should
        /// be added to the enumerator.
        /// </summary>
        /// <param name="enumerator">The enumerator to which to add the <see cref="Resource" /> dependencies.</param>
        public override void EnumerateDependencies(DependencyEnumerator enumerator)
        {
            // No dependencies.
        }

        /// <summary>
        /// Gets a hash code defined by the object's current definition.
        /// </summary>
        /// <returns>
        /// A hash code for the current definition.
        /// </returns>
        protected override int ComputeCurrentDefinitionHashCode()
        {
            // Every field compared in CheckForSameDefinition must feed this hash too, or equal
            // definitions could hash differently.
            return HashCode.Combine(2055962239, GetDefinitionHashCode(m_data), GetDefinitionHashCode(m_interpolationAlgorithm),
                GetCollectionHashCode(m_segmentBoundaryTimes), m_degree.GetHashCode());
        }

        /// <summary>
        /// Called to determine whether this instance is defined in the same way as another instance.
        /// Derived classes must override this if they define additional properties that impact the definition.
        /// </summary>
        /// <param name="other">The other instance to which to compare this instance.</param>
        protected override bool CheckForSameDefinition(DefinitionalObject other)
        {
            DoubleMotionInterpolator motion = other as DoubleMotionInterpolator;
            // Boundary times are compared item by item, so two separate lists with the same times
            // count as the same definition.
            return motion != null && m_degree == motion.m_degree && CollectionItemsAreSameDefinition(m_segmentBoundaryTimes, motion.m_segmentBoundaryTimes) &&
                AreSameDefinition(m_data, motion.m_data) && AreSameDefinition(m_interpolationAlgorithm, motion.m_interpolationAlgorithm);
        }
        #endregion

        #region Create Evaluator
        /// <summary>
        /// Creates an evaluator that can be used to interpolate the motion.
        /// </summary>
        /// <returns>An evaluator that can be used to interpolate the motion.</returns>
        /// <remarks>This method returns an <see cref="MotionEvaluator{T}" /> that can be used
        /// to determine the value of the data
        /// at instants in time not defined in the original <see cref="Data" /> collection.
        /// When this method is called, a snapshot of the current data is used to create the evaluator.
        /// If the original data are changed afterward, the evaluator will continue to use the previous data.</remarks>
        public MotionEvaluator<double> GetEvaluator()
        {
            // The group lives only for this call, so dependent evaluators are shared only while
            // this one evaluator is being built.
            using (ScopedEvaluatorGroup group = new ScopedEvaluatorGroup())
            {
                return GetEvaluator(group);
            }
        }

        /// <summary>
        /// Creates an evaluator that can be used to interpolate the motion.
        /// </summary>
        /// <param name="group">The group to be used to share common dependent evaluators.</param>
        /// <returns>An evaluator that can be used to interpolate the motion.</returns>
        /// <remarks>This method returns an <see cref="MotionEvaluator{T}" /> that can be used
        /// to determine the value of the data
        /// at instants in time not defined in the original <see cref="Data" /> collection.
        /// When this method is called, a snapshot of the current data is used to create the evaluator.
        /// If the original data are changed afterward, the evaluator will continue to use the previous data.</remarks>
        public MotionEvaluator<double> GetEvaluator(EvaluatorGroup group)
        {
            if (group == null)
            {
                throw new ArgumentNullException("group");
            }

            // The group decides whether CreateEvaluator runs or an evaluator it already holds is
            // used.
            return group.CreateEvaluator<MotionEvaluator<double>>(CreateEvaluator);
        }

        private MotionEvaluator<double> CreateEvaluator(EvaluatorGroup group)
        {
            // Validation waits until here because the properties may be set in any order
            // beforehand.
            if (m_data == null)
            {
                throw new PropertyInvalidException("Data", PropertyInvalidException.PropertyCannotBeNull);
            }
            if (m_degree < 1)
            {
                throw new PropertyInvalidException("Degree", PropertyInvalidException.PropertyCannotBeLessThanOne);
            }
            if (m_interpolationAlgorithm == null)
            {
                throw new PropertyInvalidException("InterpolationAlgorithm", PropertyInvalidException.PropertyCannotBeNull);
            }
            // The data must carry at least as many derivative orders as the algorithm consumes, or
            // the Y table would lack inputs it reads.
            if (m_data.Order < m_interpolationAlgorithm.OrderRequired)
            {
                string message = string.Format(CultureInfo.CurrentCulture, CoreLocalization.InterpolatorRequiresHigherOrderDerivative, m_interpolationAlgorithm.OrderRequired,
                    m_data.Order);
                throw new InvalidOperationException(message);
            }

            // Copying the list keeps later edits to the caller's list out of the evaluator; null
            // stays null and means one segment covering all data.
            List<JulianDate> breakTimes = m_segmentBoundaryTimes == null ? null : new List<JulianDate>(m_segmentBoundaryTimes);
            return new Evaluator(m_interpolationAlgorithm, m_degree, m_data.CreateImmutableView(), breakTimes);
        }
        #endregion

        #region Evaluator
        /// <summary>
        /// Caches the sample window chosen for the last date and reuses its tables while later
        /// dates fall in the same gap and segment.
        /// </summary>
        private class Evaluator : MotionEvaluator<double>
        {
            private readonly InterpolationAlgorithm m_interpolationAlgorithm;
            private readonly int m_degree;
            private readonly ImmutableDateMotionCollection<double> m_data;
            private readonly List<JulianDate> m_segmentBoundaryTimes;
            /// <summary>
            /// Starting at -1 ensures the first Evaluate builds the tables, since no real index
            /// equals it.
            /// </summary>
            private int m_lastIndex = -1;
            private int m_lastBoundaryTimeIndex = -1;

            private int m_inputOrder;
            /// <summary>
            /// X holds each window sample's offset in seconds from the sample at m_lastIndex.
            /// </summary>
            private double[] m_xTableDouble;
            /// <summary>
            /// Y is interleaved per sample: the value followed by each stored derivative,
            /// m_inputOrder + 1 entries per sample.
            /// </summary>
            private double[] m_yTableDouble;

            /// <summary>
            /// Evaluate rewrites the cached indexes and tables, so one instance must not be shared
            /// across threads.
            /// </summary>
            public override bool IsThreadSafe
            {
                get { return false; }
            }

            public override bool IsTimeVarying
            {
                get { return true; }
            }

            public Evaluator(InterpolationAlgorithm interpolationAlgorithm, int degree, ImmutableDateMotionCollection<double> data, List<JulianDate> segmentBoundaryTimes)
            {
                m_interpolationAlgorithm = interpolationAlgorithm;
                m_degree = degree;
                m_data = data;
                m_segmentBoundaryTimes = segmentBoundaryTimes;
            }

            /// <summary>
            /// The cache indexes restart at -1 and the tables at null, so the copy's first Evaluate
            /// rebuilds them from its own data.
            /// </summary>
            protected Evaluator(Evaluator existingInstance, CopyContext context)
                : base(existingInstance, context)
            {
                m_interpolationAlgorithm = context.UpdateReference(existingInstance.m_interpolationAlgorithm);
                m_degree = existingInstance.m_degree;
                m_data = context.UpdateReference(existingInstance.m_data);
                m_segmentBoundaryTimes = context.UpdateReference(existingInstance.m_segmentBoundaryTimes);

                m_inputOrder = existingInstance.m_inputOrder;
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

            public override double Evaluate(JulianDate date)
            {
                const int zero = 0;
                // With no samples there is nothing to interpolate or extrapolate from, so this
                // throws instead.
                if (m_data.Dates.Count == 0)
                {
                    throw new DataUnavailableException();
                }

                // Figure out if we have the identical time in the collection (and can thus return it as is).
                int setIndex = CollectionAlgorithms.BinarySearch(m_data.Dates, date);
                // A date matching a stored sample returns its value without interpolating.
                // Otherwise the complement is the first later sample; past the last date it clamps
                // to the last index, so extrapolation reuses the final window.
                if (setIndex < 0)
                {
                    // No, we don't, so change it to the index of the first entry whose value is greater than the specified date.
                    setIndex = ~setIndex;
                    if (setIndex >= m_data.Count)
                    {
                        setIndex = m_data.Count - 1;
                    }
                }
                else if (zero <= m_data.Order)
                {
                    // Yes, we do have it, and it is sufficient to just return it as-is.
                    return m_data.Motions[setIndex].Value;
                }

                int segmentBreakIndex = 0;
                // With no boundaries the index stays 0 and the whole collection is one segment.
                // Index k means the segment between boundary k-1 and boundary k; a date exactly on
                // boundary k gets index k, joining the segment that ends there, and an index equal
                // to Count means after the last boundary.
                if (m_segmentBoundaryTimes != null && m_segmentBoundaryTimes.Count > 0)
                {
                    // Find the next segment break after this date.
                    segmentBreakIndex = CollectionAlgorithms.BinarySearch((IList<JulianDate>)m_segmentBoundaryTimes, date);
                    if (segmentBreakIndex < 0)
                    {
                        // Return the first break greater than specified date.
                        segmentBreakIndex = ~segmentBreakIndex;
                    }
                }

                // Tables are rebuilt only when the bracketing sample or the segment changes; dates
                // in the same gap reuse them.
                if (m_lastIndex != setIndex || m_lastBoundaryTimeIndex != segmentBreakIndex)
                {
                    // Find the data points we need to interpolate (typically 2n, but depends on the interpolation method).

                    m_lastIndex = setIndex;
                    m_lastBoundaryTimeIndex = segmentBreakIndex;

                    int beginningIndex = zero;
                    int endingIndex = m_data.Count - 1;

                    if (m_segmentBoundaryTimes != null && m_segmentBoundaryTimes.Count > 0)
                    {
                        // Only a segment with a boundary after it needs an upper limit; past the
                        // last boundary the window may run to the last sample.
                        if (m_lastBoundaryTimeIndex < m_segmentBoundaryTimes.Count)
                        {
                            // We are not past the last segment in the data, so
                            // see if we need to limit the interpolation to the end of this segment.
                            JulianDate nextSegmentBreakUpper = m_segmentBoundaryTimes[m_lastBoundaryTimeIndex];
                            // When the boundary is not a sample date, the complement is the first
                            // sample after it, so the window keeps that one sample beyond the
                            // boundary.
                            endingIndex = CollectionAlgorithms.BinarySearch(m_data.Dates, nextSegmentBreakUpper);
                            if (endingIndex < 0)
                            {
                                // Not stopping at a specific date, so find the the first one greater than the segment break.
                                endingIndex = ~endingIndex;
                            }

                            if (endingIndex >= m_data.Count)
                            {
                                endingIndex = m_data.Count - 1;
                            }

                            if (endingIndex > 0)
                            {
                                // If we are stopping the interpolation at a segment break, don't include another point at that
                                // date if there is another point in the original data at that date.
                                JulianDate endingDate = m_data.Dates[endingIndex];
                                // When two samples share the boundary date, the earlier one ends
                                // this segment and the later one starts the next, so the window
                                // keeps only one of them.
                                if (endingDate.IsIdentical(m_data.Dates[endingIndex - 1]))
                                {
                                    endingIndex--;
                                }
                            }
                        }

                        // The first segment has no boundary before it and keeps starting at index
                        // 0.
                        if (m_lastBoundaryTimeIndex > 0)
                        {
                            // We are not in the first segment, so limit the interpolation from one segment break
                            // to the next.
                            JulianDate nextSegmentBreakLower = m_segmentBoundaryTimes[m_lastBoundaryTimeIndex - 1];
                            beginningIndex = CollectionAlgorithms.BinarySearch(m_data.Dates, nextSegmentBreakLower);
                            if (beginningIndex < 0)
                            {
                                // Not stopping at a specific date, so find the first one greater than the segment break.
                                beginningIndex = ~beginningIndex;
                            }

                            if (beginningIndex < m_data.Count - 1)
                            {
                                JulianDate beginningDate = m_data.Dates[beginningIndex];
                                // Mirrors the upper-end rule: of two samples on the boundary date,
                                // this segment starts at the later one.
                                if (beginningDate.IsIdentical(m_data.Dates[beginningIndex + 1]))
                                {
                                    // Two points share the segment break date, so start at the later one.
                                    beginningIndex++;
                                }
                            }
                        }
                    }

                    // Make sure we have the right amount of data points; we sometimes only have available the exact
                    // number of points implied above, even in cases where we'd like a few more data points.
                    m_inputOrder = m_data.Order;
                    int pointsNeeded = m_interpolationAlgorithm.GetRequiredDataPoints(m_degree, m_inputOrder);
                    // The algorithm decides how many samples the degree and input order call for.
                    int pointsMinusOne = pointsNeeded - 1; // Used below.
                    int totalDataForInterpolation = endingIndex - beginningIndex + 1;
                    // If the segment holds fewer samples than that, this block is skipped and the
                    // whole segment is passed, so the algorithm gets fewer points than it asked
                    // for.
                    if (totalDataForInterpolation >= pointsMinusOne + 1)
                    {
                        // We have at least the number of points required for this interpolator.
                        // Figure out the beginning index such that 1/2 of the points are before the start of this segment and 1/2 are after
                        // We may have to adjust a little bit if the segment is near its upper or lower bounds.
                        int newBeginningIndex = setIndex - (pointsMinusOne / 2) - 1;
                        // Centres the window on the gap before setIndex. Example: 6 points needed,
                        // setIndex 10 gives samples 7 to 12, three on each side of the gap between
                        // 9 and 10; with 5 points it gives 7 to 11.
                        if (newBeginningIndex < beginningIndex)
                        {
                            newBeginningIndex = beginningIndex;
                        }

                        int newEndingIndex = newBeginningIndex + pointsMinusOne;
                        // Near the segment's end the window slides back rather than shrinking,
                        // keeping pointsNeeded samples.
                        if (newEndingIndex > endingIndex)
                        {
                            // Put the harder condition first, the ending index.
                            newEndingIndex = endingIndex;
                            newBeginningIndex = newEndingIndex - pointsMinusOne;
                            if (newBeginningIndex < beginningIndex)
                            {
                                newBeginningIndex = beginningIndex;
                            }
                        }

                        beginningIndex = newBeginningIndex;
                        endingIndex = newEndingIndex;
                    }

                    // Compute the total number of points to interpolate.
                    int toInterpolate = endingIndex - beginningIndex + 1;

                    // Only create a new buffer if we have to because most time points will produce the same result.
                    // i.e. only allocate the buffers once per segment.
                    if (m_xTableDouble == null || m_xTableDouble.Length != toInterpolate)
                    {
                        // Determine the order of the input data (higher order implies better accuracy for algorithms that can handle the higher
                        // order).
                        m_inputOrder = m_data.Order;

                        // Make our reference input buffers.
                        m_xTableDouble = new double[toInterpolate];
                        // When the window length matches the existing tables they are reused and
                        // only overwritten.
                        // Example: 6 samples at order 1 give a Y table of 12 entries.
                        m_yTableDouble = new double[toInterpolate * (m_inputOrder + 1)];
                    }

                    // Form the input buffers.
                    for (int i = 0; i < toInterpolate; ++i)
                    {
                        // The origin is the sample at m_lastIndex; dx below uses the same origin,
                        // so table and query offsets stay consistent.
                        m_xTableDouble[i] = m_data.Dates[m_lastIndex].SecondsDifference(m_data.Dates[beginningIndex + i]);

                        for (int j = 0; j <= m_inputOrder; ++j)
                        {
                            // Example: with m_inputOrder 1, sample 2's first derivative sits at
                            // index 2 * 2 + 1 = 5.
                            int index = i * (m_inputOrder + 1) + j;
                            // m_data[j] is indexed by derivative order j, from 0 up to the data's
                            // order.
                            m_yTableDouble[index] = m_data[j][beginningIndex + i];
                        }
                    }
                }

                // Compute the seconds difference from the index to the specified point.
                double dx = m_data.Dates[m_lastIndex].SecondsDifference(date);

                // The last argument 0 asks for the value only, so outputs[0] is that value.
                double[] outputs = m_interpolationAlgorithm.Interpolate(dx, m_xTableDouble, m_yTableDouble, 1, m_inputOrder, zero);

                // Create the state.
                return outputs[0];
            }

            public override Motion<double> Evaluate(JulianDate date, int order)
            {
                if (m_data.Dates.Count == 0)
                {
                    throw new DataUnavailableException();
                }

                // Figure out if we have the identical time in the collection (and can thus return it as is).
                int setIndex = CollectionAlgorithms.BinarySearch(m_data.Dates, date);
                // An exact sample is returned as stored only when it already holds the requested
                // order; a higher order is interpolated even at a sample date. Window selection
                // below follows the same rules as the other overload.
                if (setIndex < 0)
                {
                    // No, we don't, so change it to the index of the first entry whose value is greater than the specified date.
                    setIndex = ~setIndex;
                    if (setIndex >= m_data.Count)
                    {
                        setIndex = m_data.Count - 1;
                    }
                }
                else if (order <= m_data.Order)
                {
                    // Yes, we do have it, and it is sufficient to just return it as-is.
                    return m_data.Motions[setIndex];
                }

                int segmentBreakIndex = 0;
                if (m_segmentBoundaryTimes != null && m_segmentBoundaryTimes.Count > 0)
                {
                    // Find the next segment break after this date.
                    segmentBreakIndex = CollectionAlgorithms.BinarySearch((IList<JulianDate>)m_segmentBoundaryTimes, date);
                    if (segmentBreakIndex < 0)
                    {
                        // Return the first break greater than specified date.
                        segmentBreakIndex = ~segmentBreakIndex;
                    }
                }

                if (m_lastIndex != setIndex || m_lastBoundaryTimeIndex != segmentBreakIndex)
                {
                    // Find the data points we need to interpolate (typically 2n, but depends on the interpolation method).

                    m_lastIndex = setIndex;
                    m_lastBoundaryTimeIndex = segmentBreakIndex;

                    int beginningIndex = 0;
                    int endingIndex = m_data.Count - 1;

                    if (m_segmentBoundaryTimes != null && m_segmentBoundaryTimes.Count > 0)
                    {
                        if (m_lastBoundaryTimeIndex < m_segmentBoundaryTimes.Count)
                        {
                            // We are not past the last segment in the data, so
                            // see if we need to limit the interpolation to the end of this segment.
                            JulianDate nextSegmentBreakUpper = m_segmentBoundaryTimes[m_lastBoundaryTimeIndex];
                            endingIndex = CollectionAlgorithms.BinarySearch(m_data.Dates, nextSegmentBreakUpper);
                            if (endingIndex < 0)
                            {
                                // Not stopping at a specific date, so find the the first one greater than the segment break.
                                endingIndex = ~endingIndex;
                            }

                            if (endingIndex >= m_data.Count)
                            {
                                endingIndex = m_data.Count - 1;
                            }

                            if (endingIndex > 0)
                            {
                                // If we are stopping the interpolation at a segment break, don't include another point at that
                                // date if there is another point in the original data at that date.
                                JulianDate endingDate = m_data.Dates[endingIndex];
                                if (endingDate.IsIdentical(m_data.Dates[endingIndex - 1]))
                                {
                                    endingIndex--;
                                }
                            }
                        }

                        if (m_lastBoundaryTimeIndex > 0)
                        {
                            // We are not in the first segment, so limit the interpolation from one segment break
                            // to the next.
                            JulianDate nextSegmentBreakLower = m_segmentBoundaryTimes[m_lastBoundaryTimeIndex - 1];
                            beginningIndex = CollectionAlgorithms.BinarySearch(m_data.Dates, nextSegmentBreakLower);
                            if (beginningIndex < 0)
                            {
                                // Not stopping at a specific date, so find the first one greater than the segment break.
                                beginningIndex = ~beginningIndex;
                            }

                            if (beginningIndex < m_data.Count - 1)
                            {
                                JulianDate beginningDate = m_data.Dates[beginningIndex];
                                if (beginningDate.IsIdentical(m_data.Dates[beginningIndex + 1]))
                                {
                                    // Two points share the segment break date, so start at the later one.
                                    beginningIndex++;
                                }
                            }
                        }
                    }

                    // Make sure we have the right amount of data points; we sometimes only have available the exact
                    // number of points implied above, even in cases where we'd like a few more data points.
                    m_inputOrder = m_data.Order;
                    int pointsNeeded = m_interpolationAlgorithm.GetRequiredDataPoints(m_degree, m_inputOrder);
                    int pointsMinusOne = pointsNeeded - 1; // Used below.
                    int totalDataForInterpolation = endingIndex - beginningIndex + 1;
                    if (totalDataForInterpolation >= pointsMinusOne + 1)
                    {
                        // We have at least the number of points required for this interpolator.
                        // Figure out the beginning index such that 1/2 of the points are before the start of this segment and 1/2 are after
                        // We may have to adjust a little bit if the segment is near its upper or lower bounds.
                        int newBeginningIndex = setIndex - (pointsMinusOne / 2) - 1;
                        if (newBeginningIndex < beginningIndex)
                        {
                            newBeginningIndex = beginningIndex;
                        }

                        int newEndingIndex = newBeginningIndex + pointsMinusOne;
                        if (newEndingIndex > endingIndex)
                        {
                            // Put the harder condition first, the ending index.
                            newEndingIndex = endingIndex;
                            newBeginningIndex = newEndingIndex - pointsMinusOne;
                            if (newBeginningIndex < beginningIndex)
                            {
                                newBeginningIndex = beginningIndex;
                            }
                        }

                        beginningIndex = newBeginningIndex;
                        endingIndex = newEndingIndex;
                    }

                    // Compute the total number of points to interpolate.
                    int toInterpolate = endingIndex - beginningIndex + 1;

                    // Only create a new buffer if we have to because most time points will produce the same result.
                    // i.e. only allocate the buffers once per segment.
                    if (m_xTableDouble == null || m_xTableDouble.Length != toInterpolate)
                    {
                        // Determine the order of the input data (higher order implies better accuracy for algorithms that can handle the higher
                        // order).
                        m_inputOrder = m_data.Order;

                        // Make our reference input buffers.
                        m_xTableDouble = new double[toInterpolate];
                        m_yTableDouble = new double[toInterpolate * (m_inputOrder + 1)];
                    }

                    // Form the input buffers.
                    for (int i = 0; i < toInterpolate; ++i)
                    {
                        m_xTableDouble[i] = m_data.Dates[m_lastIndex].SecondsDifference(m_data.Dates[beginningIndex + i]);

                        for (int j = 0; j <= m_inputOrder; ++j)
                        {
                            int index = i * (m_inputOrder + 1) + j;
                            m_yTableDouble[index] = m_data[j][beginningIndex + i];
                        }
                    }
                }

                // Compute the seconds difference from the index to the specified point.
                double dx = m_data.Dates[m_lastIndex].SecondsDifference(date);

                // The requested order is passed through, so outputs holds the value and
                // derivatives up to that order.
                double[] outputs = m_interpolationAlgorithm.Interpolate(dx, m_xTableDouble, m_yTableDouble, 1, m_inputOrder, order);

                // Create the state.
                return new Motion<double>(outputs);
            }

            /// <summary>
            /// consideredIntervals is ignored; availability spans the first to last sample
            /// regardless of segment boundaries.
            /// </summary>
            public override TimeIntervalCollection GetAvailabilityIntervals(TimeIntervalCollection consideredIntervals)
            {
                if (m_data.Count == 0)
                {
                    return TimeIntervalCollection.Empty;
                }

                JulianDate start = m_data.Dates[0];
                JulianDate end = m_data.Dates[m_data.Count - 1];
                return new TimeIntervalCollection(new TimeInterval(start, end));
            }

            public override bool IsAvailable(JulianDate date)
            {
                // Both ends are inclusive. Evaluate does not consult this and still returns
                // extrapolated values outside the span.
                return m_data.Count != 0 && m_data.Dates[0] <= date && m_data.Dates[m_data.Count - 1] >= date;
            }
        }
        #endregion
    }
}
