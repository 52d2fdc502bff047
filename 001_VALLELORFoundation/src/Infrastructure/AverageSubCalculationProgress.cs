using System;
using System.Collections.Generic;

namespace VALLELOR.Foundation.Infrastructure
{
    /// <summary>
    /// Combines progress from several weighted subcalculations into one percentage reported to a
    /// parent tracker. Each subcalculation gets its own tracker from ForSubCalculation, and its
    /// reports are merged here under a lock.
    /// </summary>
    public class AverageSubCalculationProgress
    {
        #region Fields
        private ITrackCalculationProgress m_parentProgress;
        private double m_totalWeight;
        /// <summary>
        /// These two lists run in parallel: entry i of each belongs to the subcalculation whose
        /// Index is i. Both lists only grow, and locking m_subCalculations guards both of them.
        /// </summary>
        private List<SubCalculationProgress> m_subCalculations = new List<SubCalculationProgress>();
        private List<int> m_subCalculationProgress = new List<int>();
        private int m_lastProgress;
        /// <summary>
        /// Earliest time at which the next report below 100 percent is passed on. MinValue lets the
        /// first report through.
        /// </summary>
        private DateTime m_nextUpdate = DateTime.MinValue;
        #endregion

        #region Constructor
        /// <summary>
        /// Initializes a new instance of the <see cref="AverageSubCalculationProgress"/> class.
        /// </summary>
        /// <param name="parentProgress">Parent progress interface through which progress updates should be reported and cancellation requests issued.</param>
        public AverageSubCalculationProgress(ITrackCalculationProgress parentProgress)
        {
            m_parentProgress = parentProgress;
        }
        #endregion

        #region Methods
        /// <summary>
        /// Defines a sub calculation progress instance with a specified weight.
        /// The <see cref="ReportProgress"/> method defines the percentage of the overall task that is complete.  However, that percentage is meaningless unless the context in which it is reported is understood.
        /// The <paramref name="weight"/> parameter represents a relative weight of this calculation within several nested calculations.
        /// For example, assume there is 1 calculation that must be computed before 3 others.
        /// The first calculation should have a weight of 25%, since it would be 25% of the overall set of calculations,
        /// and the others should have a weight of 75%, since each would be 25% of the total.
        /// </summary>
        /// <param name="weight">Relative weight of this calculation compared to other calculations that will be computed.</param>
        /// <returns>An object representing progress towards completion of this subcalculation.</returns>
        public ITrackCalculationProgress ForSubCalculation(double weight)
        {
            // Without a real parent, a shared no-op tracker is handed out and the weight is not
            // checked. Nesting under that tracker also yields the no-op tracker, so the whole
            // subtree stays silent.
            if (m_parentProgress == null || m_parentProgress == s_nullCalculation)
            {
                return s_nullCalculation;
            }
            if (weight <= 0.0)
            {
                throw new ArgumentOutOfRangeException("weight");
            }

            lock (m_subCalculations)
            {
                m_totalWeight += weight;
                // The index is the current count, which is the position both new list entries will
                // take.
                SubCalculationProgress subCalculation = new SubCalculationProgress(this, weight, m_subCalculations.Count);
                m_subCalculations.Add(subCalculation);
                m_subCalculationProgress.Add(0);
                return subCalculation;
            }
        }

        private void ReportProgress(int percentProgress, object additionalInformation)
        {
            if (m_parentProgress != null)
            {
                // Reports of 100 always pass. Any other report arriving less than 100 ms after the
                // last forwarded one is dropped without being recorded.
                if (percentProgress == 100 || DateTime.UtcNow >= m_nextUpdate)
                {
                    // SubCalculationProgress.ReportProgress passes itself here so that its index
                    // can be found.
                    SubCalculationProgress subCalculationData = (SubCalculationProgress)additionalInformation;
                    lock (m_subCalculations)
                    {
                        m_subCalculationProgress[subCalculationData.Index] = percentProgress;

                        bool isComplete = true;
                        double overallProgress = 0.0;
                        double totalWeight = 0.0;
                        for (int i = 0; i < m_subCalculations.Count; i++)
                        {
                            if (m_subCalculationProgress[i] != 100)
                            {
                                isComplete = false;
                            }
                            // Weighted average example: weights 1 and 3 at 100 and 50 percent give
                            // 1*100 + 3*50 = 250 out of 400, so 250 * 100 / 400 = 62 after
                            // truncation.
                            overallProgress += m_subCalculations[i].Weight * m_subCalculationProgress[i];
                            totalWeight += m_subCalculations[i].Weight * 100.0;
                        }

                        // When every subcalculation is at 100, exactly 100 is sent.
                        if (isComplete)
                        {
                            m_lastProgress = 100;
                            m_parentProgress.ReportProgress(m_lastProgress, null);
                        }
                        else
                        {
                            m_lastProgress = (int)(overallProgress * 100.0 / totalWeight);
                            m_parentProgress.ReportProgress(m_lastProgress, null);
                        }

                        // At most one report below 100 is forwarded every 100 ms.
                        m_nextUpdate = DateTime.UtcNow + TimeSpan.FromMilliseconds(100.0);
                    }
                }
            }
        }

        /// <summary>
        /// Gets the list of the progress of each sub calculation.
        /// </summary>
        public int[] GetSubCalculationProgress()
        {
            // Returns a copy, so callers can read it while reports keep arriving.
            lock (m_subCalculations)
            {
                return m_subCalculationProgress.ToArray();
            }
        }
        #endregion

        #region Inner Classes
        private class SubCalculationProgress : ITrackCalculationProgress
        {
            private AverageSubCalculationProgress m_parent;
            private double m_weight;
            private int m_index;
            /// <summary>
            /// Gets the weight.
            /// </summary>
            /// <value>The weight.</value>
            public double Weight
            {
                get
                {
                    return m_weight;
                }
            }
            /// <summary>
            /// Gets the index.
            /// </summary>
            /// <value>The index.</value>
            public int Index
            {
                get
                {
                    return m_index;
                }
            }

            /// <summary>
            /// Gets a value indicating whether the calculation has been interrupted.
            /// </summary>
            /// <value>
            /// 	<c>true</c> if cancellation has been requested; otherwise, <c>false</c>.
            /// </value>
            public bool CancellationPending
            {
                get
                {
                    return m_parent.CancellationPending;
                }
            }

            /// <summary>
            /// Initializes a new instance of the <see cref="SubCalculationProgress"/> class.
            /// </summary>
            /// <param name="parent">The parent.</param>
            /// <param name="weight">The weight.</param>
            /// <param name="index">The index.</param>
            public SubCalculationProgress(AverageSubCalculationProgress parent, double weight, int index)
            {
                m_parent = parent;
                m_weight = weight;
                m_index = index;
            }

            /// <summary>
            /// Reports the progress.
            /// </summary>
            /// <param name="percentProgress">The percent progress.</param>
            /// <param name="additionalInformation">The additional information.</param>
            public void ReportProgress(int percentProgress, object additionalInformation)
            {
                // The caller's additional information is replaced by this tracker so the parent
                // can locate its slot.
                m_parent.ReportProgress(percentProgress, this);
            }
        }

        /// <summary>
        /// Tracker handed out when there is no parent: it is never cancelled and it ignores
        /// reports.
        /// </summary>
        private class NullCalculationProgress : ITrackCalculationProgress
        {

            /// <summary>
            /// Gets a value indicating whether the calculation has been interrupted.
            /// </summary>
            /// <value>
            /// 	<c>true</c> if cancellation has been requested; otherwise, <c>false</c>.
            /// </value>
            public bool CancellationPending
            {
                get
                {
                    return false;
                }
            }

            public void ReportProgress(int percentProgress, object additionalInformation)
            {
            }
        }
        #endregion

        private static readonly NullCalculationProgress s_nullCalculation = new NullCalculationProgress();

        /// <summary>
        /// Gets a value indicating whether the calculation has been interrupted.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if cancellation has been requested; otherwise, <c>false</c>.
        /// </value>
        public bool CancellationPending
        {
            get
            {
                // False when there is no parent.
                return m_parentProgress != null && m_parentProgress.CancellationPending;
            }
        }

        /// <summary>
        /// Gets the amount of the most recently reported progress.
        /// </summary>
        public int LastProgress
        {
            get
            {
                // This is 0 until the first report is forwarded. Only values passed on to the
                // parent are kept.
                return m_lastProgress;
            }
        }
    }
}
