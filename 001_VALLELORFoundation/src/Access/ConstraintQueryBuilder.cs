using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using VALLELOR.Foundation.Infrastructure;

namespace VALLELOR.Foundation.Access
{
    /// <summary>
    /// Builds a series of <see cref="AccessConstraintEvaluator" /> instances to define a constraint function to execute.
    /// </summary>
    public class ConstraintQueryBuilder
    {
        /// <summary>
        /// Gets or sets the time observer that dictates the time range specific to the evaluators added to this builder.
        /// </summary>
        public IServiceProvider InputTimeObserver
        {
            get { return m_timeObserver; }
            set { m_timeObserver = value; }
        }

        /// <summary>
        /// The evaluators used to determine access.
        /// </summary>
        public ReadOnlyCollection<AccessConstraintEvaluator> Evaluators
        {
            // Wraps the live list, so later additions show through a collection returned earlier.
            get { return m_evaluators.AsReadOnly(); }
        }

        /// <summary>
        /// The gets required time observers that are associated with the constraints in the query builder.
        /// </summary>
        public ReadOnlyCollection<IServiceProvider> RequiredTimeObservers
        {
            get { return m_requiredTimeObservers.AsReadOnly(); }
        }

        /// <summary>
        /// Adds the constraint function in the form of an <see cref="AccessConstraintEvaluator" /> instance to the list of evaluators used to determine access.
        /// </summary>
        /// <param name="evaluator">The evaluator.</param>
        public void AddConstraintFunction(AccessConstraintEvaluator evaluator)
        {
            // Records null as this evaluator's required time observer.
            AddConstraintFunction(evaluator, null);
        }

        /// <summary>
        /// Adds the constraint function in the form of an <see cref="AccessConstraintEvaluator" /> instance to the list of evaluators used to determine access.
        /// </summary>
        /// <param name="evaluator">The evaluator.</param>
        /// <param name="requiredTimeObserver">The required time observer to associate with the added evaluator.  This provider is required
        /// to be in the collection of time observers used for the overall constraint query.</param>
        public void AddConstraintFunction(AccessConstraintEvaluator evaluator, IServiceProvider requiredTimeObserver)
        {
            // The two lists are parallel: entry i of RequiredTimeObservers belongs to evaluator i,
            // so both adds must stay together. Nothing here rejects nulls or duplicates.
            m_evaluators.Add(evaluator);
            m_requiredTimeObservers.Add(requiredTimeObserver);
        }

        private IServiceProvider m_timeObserver;
        private List<AccessConstraintEvaluator> m_evaluators = new List<AccessConstraintEvaluator>();
        private List<IServiceProvider> m_requiredTimeObservers = new List<IServiceProvider>();
    }
}
