using System;
using System.Collections.Generic;

namespace VALLELOR.Foundation.Access
{
    /// <summary>
    /// An access query that is satisfied whenever another access query is not.
    /// </summary>
    public sealed class AccessQueryNot : AccessQuery
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="AccessQueryNot"/> class. 
        /// </summary>
        public AccessQueryNot()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AccessQueryNot"/> class. 
        /// </summary>
        /// <param name="invertedQuery">The access query to invert.</param>
        public AccessQueryNot(AccessQuery invertedQuery)
        {
            // The default constructor leaves this null; GetEvaluationOrder tolerates that.
            m_query = invertedQuery;
        }

        /// <summary>
        /// Copy constructor for creating a copy of a <see cref="AccessQueryNot"/>.
        /// </summary>
        /// <param name="existingInstance">The existing object to copy.</param>
        /// <param name="context">Context information regarding the copy operation.</param>
        private AccessQueryNot(AccessQueryNot existingInstance, Infrastructure.CopyContext context)
            : base(existingInstance, context)
        {
            // The context decides whether the copy shares the inner query or points at its copy.
            m_query = context.UpdateReference(existingInstance.m_query);
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// Gets or sets the access query to invert.
        /// </summary>
        public AccessQuery InvertedQuery
        {
            get { return m_query; }
            set
            {
                // A frozen query rejects changes, because its definition hash must stay fixed.
                ThrowIfFrozen();
                m_query = value;
            }
        }

        #endregion

        #region AccessQueryNot Overrides

        /// <inheritdoc />
        public override Object Clone(Infrastructure.CopyContext context)
        {
            return new AccessQueryNot(this, context);
        }

        /// <inheritdoc />
        protected override void EnumerateDependenciesOfAccessQueryDerivedObject(Infrastructure.DependencyEnumerator enumerator)
        {
            enumerator.Enumerate(m_query);
        }

        /// <inheritdoc />
        protected override Int32 ComputeCurrentDefinitionHashCode()
        {
            // The fixed seed keeps this hash apart from other wrappers around the same inner
            // query.
            return Infrastructure.HashCode.Combine(
                -2088353776,
                Infrastructure.DefinitionalObject.GetDefinitionHashCode(m_query));
        }

        /// <inheritdoc />
        protected override Boolean CheckForSameDefinition(AccessQuery other)
        {
            var not = other as AccessQueryNot;
            // Same definition requires the other query to be a Not with an equal inner query.
            return  not != null && Infrastructure.DefinitionalObject.AreSameDefinition(m_query, not.m_query);
        }

        /// <inheritdoc />
        public override int GetEvaluationOrder()
        {
            // Inversion does not change when the inner query is best evaluated.
            return m_query == null ? 0 : m_query.GetEvaluationOrder();
        }

        /// <inheritdoc />
        public override AccessQuery ToDisjunctiveNormalForm()
        {
            // First create DNF version of the inner queries
            AccessQuery queryDNF = m_query.ToDisjunctiveNormalForm();

            // Invert OR and AND queries
            AccessQueryOr or = queryDNF as AccessQueryOr;
            AccessQueryAnd and = queryDNF as AccessQueryAnd;
            AccessQueryNot not = queryDNF as AccessQueryNot;

            // De Morgan: !(A+B) = !A*!B. A negated term unwraps instead of nesting two Nots.
            if (or != null)
            {
                List<AccessQuery> queries = new List<AccessQuery>();

                // Flip the + to * and invert them all
                foreach (var query in or.Queries)
                {
                    AccessQueryNot inverted = query as AccessQueryNot;

                    if (inverted != null)
                    {
                        queries.Add(inverted.InvertedQuery);
                    }
                    else
                    {
                        queries.Add(new AccessQueryNot(query));
                    }
                }

                // The result should be [(!Query1)*(!Query2)...] since the outer query is already
                // in DNF.  But there may be more levels of inverses/conjunctions below, so we redo DNF.
                return ((new AccessQueryAnd(queries)).ToDisjunctiveNormalForm());
            }
            // !(A*B) = !A+!B. The inner terms are already DNF literals, so their negations form a
            // DNF sum without another pass.
            if (and != null)
            {
                List<AccessQuery> queries = new List<AccessQuery>();

                // Flip the * to + and invert them all
                foreach (var query in and.Queries)
                {
                    AccessQueryNot inverted = query as AccessQueryNot;

                    if (inverted != null)
                    {
                        queries.Add(inverted.InvertedQuery);
                    }
                    else
                    {
                        queries.Add(new AccessQueryNot(query));
                    }
                }

                return new AccessQueryOr(queries);
            }
            // Double negation: the inner query was normalised already, so it is returned as is.
            if (not != null)
            {
                // If the sub is a not, just return the inner query.
                return not.InvertedQuery;
            }

           // Returning this when nothing changed is the signal CreateEvaluator tests by reference.
           if (ReferenceEquals(queryDNF, m_query))
            {
                return this;
            }

            // The inner query changed under normalisation but is not And, Or or Not, so it is
            // wrapped again.
            return new AccessQueryNot(queryDNF);
        }

        /// <inheritdoc />
        public override AccessEvaluator GetEvaluator(IServiceProvider timeObserver, EvaluatorGroup group)
        {
            if (group == null)
            {
                throw new ArgumentNullException("group");
            }

            return group.CreateEvaluator<AccessEvaluator, IServiceProvider>(CreateEvaluator, timeObserver);
        }

        /// <summary>
        /// Creates the evaluator for this query.
        /// </summary>
        /// <param name="group">The group to which this evaluator ought to belong.</param>
        /// <param name="timeObserver">The observer of the time used in the evaluation.</param>
        /// <returns>An AccessEvaluator.</returns>
        private AccessEvaluator CreateEvaluator(EvaluatorGroup group, IServiceProvider timeObserver)
        {
            // A different object means the inversion was pushed inward, so that query's own
            // evaluator is used. Only an irreducible Not gets the dedicated inverting evaluator.
            AccessQuery dnf = ToDisjunctiveNormalForm();
            if (ReferenceEquals(dnf, this)) // Inversion conversion not possible
            {
                return new AccessQueryNotEvaluator(group, this, timeObserver);
            }

            return dnf.GetEvaluator(timeObserver, group);
        }

        #endregion AccessQueryNot Overrides

        #region Fields

        /// <summary>
        /// The access query to invert.
        /// </summary>
        private AccessQuery m_query;
        #endregion Fields
    }
}
