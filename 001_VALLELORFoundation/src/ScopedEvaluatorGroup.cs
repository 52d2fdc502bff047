using System;

namespace VALLELOR.Foundation
{
    /// <summary>
    /// This class is similar to the EvaluatorGroup, but is used as an interface for the using statement to explicitly
    /// call the OptimizeEvaluators method on all created evaluators, but using syntax like the following:
    /// <code>
    ///           using (ScopedEvaluatorGroup group = new ScopedEvaluatorGroup()) 
    ///           {
    ///           }
    /// </code>
    /// </summary>
    public sealed class ScopedEvaluatorGroup : IDisposable
    {
        /// <summary>
        /// Gets the underlying <see cref="EvaluatorGroup"/> being used by this instance to group evaluators.
        /// </summary>
        public EvaluatorGroup Group { get { return m_group; } }
        /// <summary>
        /// Each scope owns one group. Evaluators are created through Group or through the implicit
        /// conversion.
        /// </summary>
        private EvaluatorGroup m_group = new EvaluatorGroup();

        /// <summary>
        /// Calls OptimizeEvaluators on the underlying group.
        /// </summary>
        public void Dispose()
        {
            // Disposing only runs OptimizeEvaluators and releases nothing. A second Dispose runs
            // it again.
            m_group.OptimizeEvaluators();
        }

        /// <summary>
        /// Converts an instance of the class into the underlying group.
        /// </summary>
        /// <param name="group">The scoped group to convert.</param>
        /// <returns>The underlying evaluator group.</returns>
        public static implicit operator EvaluatorGroup(ScopedEvaluatorGroup group)
        {
            // Converting a null instance throws NullReferenceException.
            return group.Group;
        }
    }
}
