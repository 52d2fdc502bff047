using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace VALLELOR.Foundation.Access
{
    /// <summary>
    /// A collection of <see cref="AccessConstraintEvaluationResult"/> instances.
    /// </summary>
    public class AccessConstraintEvaluationResultCollection : Collection<AccessConstraintEvaluationResult>
    {
        /// <summary>
        /// Initializes a new, empty instance.
        /// </summary>
        public AccessConstraintEvaluationResultCollection()
        {
        }

        /// <summary>
        /// Initializes a new instance that wraps the specified list.
        /// </summary>
        /// <param name="list">The list to wrap.</param>
        public AccessConstraintEvaluationResultCollection(IList<AccessConstraintEvaluationResult> list)
            : base(list)
        {
        }
    }
}
