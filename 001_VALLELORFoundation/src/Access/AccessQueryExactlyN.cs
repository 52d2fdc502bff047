using System;
using System.Collections.Generic;
using System.Text;
using VALLELOR.Foundation.Infrastructure;

namespace VALLELOR.Foundation.Access
{
    /// <summary>
    /// Computes access by determining if the list of sub-queries is satisfied by <see cref="N"/>
    /// AccessMotionEvent objects at any given time.
    /// </summary>
    public sealed class AccessQueryExactlyN : AccessQuery, ICompositeAccessQuery
    {
        #region Properties
        /// <summary>
        /// Gets or sets the count of events to compute access within the evaluation time interval.
        /// </summary>
        public int N
        {
            get { return m_n; }
            set
            {
                ThrowIfFrozen();
                // Frozen instances reject changes. N is not range-checked, so zero or a negative
                // value is stored as given.
                m_n = value;
            }
        }


        /// <summary>
        /// Gets the collection of sub-queries to be evaluated to determine access.
        /// </summary>
        public AccessQueryCollection Queries
        {
            get { return m_queries; }
        }
        #endregion

        #region Methods
        #region ICompositeAccessQuery Implemenation
        #region Construction
        /// <summary>
        /// Initializes a new instance of the <see cref="AccessQueryExactlyN"/> class.
        /// </summary>
        public AccessQueryExactlyN()
        {
        }


        /// <summary>
        /// Initializes a new instance of the <see cref="AccessQueryExactlyN"/> class.
        /// </summary>
        /// <param name="n">The count of events to compute access within the evaluation time interval.</param>
        /// <param name="queries">The collection of sub-queries to be evaluated to determine access.</param>
        public AccessQueryExactlyN(int n, params AccessQuery[] queries)
            : this(n, (IEnumerable<AccessQuery>)queries)
        { }


        /// <summary>
        /// Initializes a new instance of the <see cref="AccessQueryExactlyN"/> class.
        /// </summary>
        /// <param name="n">The count of events to compute access within the evaluation time interval.</param>
        /// <param name="queries">The collection of sub-queries to be evaluated to determine access.</param>
        public AccessQueryExactlyN(int n, IEnumerable<AccessQuery> queries)
        {
            m_n = n;
            // Sub-queries go into this instance's own collection in the given order, which
            // CheckForSameDefinition relies on.
            m_queries.AddRange(queries);
        }
        #endregion // Construction
        #endregion // ICompositeAccessQuery Implementation

        #region Override Methods
        #region DefinitionalObject Overrides
        private AccessQueryExactlyN(AccessQueryExactlyN existingInstance, CopyContext context)
            : base(existingInstance, context)
        {
            m_n = existingInstance.m_n;
            m_queries = context.UpdateReference(existingInstance.m_queries);
            // UpdateReference does not clone a DefinitionalObject - it just copies the reference
            // if the object was already cloned.  Since we do not track isClone, we look for this case
            // to make sure we have cloned the member.  Otherwise the clone of the clone is owned by the
            // parent, and we may modify it.  During Freeze, we will throw an exception, 
            // if the parent is frozen.
            if (ReferenceEquals(m_queries, existingInstance.m_queries))
            {
                m_queries = (AccessQueryCollection)(existingInstance.m_queries.Clone(context));
            }
        }


        ///<inheritdoc />
        public override Object Clone(CopyContext context)
        {
            return new AccessQueryExactlyN(this, context);
        }


        ///<inheritdoc />
        protected override void EnumerateDependenciesOfAccessQueryDerivedObject(DependencyEnumerator enumerator)
        {
            enumerator.Enumerate(m_queries);
        }


        /// <summary>
        /// Computes the hash code of this object based on its equatable data.
        /// </summary>
        /// <returns>
        /// The computed content definition of the class.
        /// </returns>
        protected override int ComputeCurrentDefinitionHashCode()
        {
            // Combines the fixed per-type constant with the inputs CheckForSameDefinition
            // compares: N and the queries.
            return HashCode.Combine(EXACTLY_N_EQUALS_HASH, m_n.GetHashCode(), DefinitionalObject.GetDefinitionHashCode(m_queries));
        }


        /// <summary>
        /// Implements the freeze logic for members that are not <see cref="DefinitionalObject"/>.
        /// </summary>
        protected override void FreezeAggregatedObjects()
        {
            // Freezing the collection locks the sub-query list. N is guarded separately by
            // ThrowIfFrozen.
            m_queries.Freeze();
        }


        /// <summary>
        /// Computes whether this object results in the same evaluations as another - regardless of other settings.
        /// </summary>
        /// <param name="other">Another object that may or may not be an <see cref="AccessQuery"/>.</param>
        /// <returns>
        ///     <c>true</c> if the specified <see cref="Object" /> is equal to this instance; otherwise, <c>false</c>.
        /// </returns>
        protected override bool CheckForSameDefinition(AccessQuery other)
        {
            AccessQueryExactlyN exactlyNOther = other as AccessQueryExactlyN;
            // Counts are compared first so the index loop stays within both lists. Order matters:
            // the same queries in a different order are a different definition. The loop stops at
            // the first mismatch.
            bool result = (exactlyNOther != null) && (m_queries.Count == exactlyNOther.m_queries.Count) && (m_n == exactlyNOther.m_n);
            for (int index = 0; result && index < m_queries.Count; index++)
            {
                AccessQuery first = m_queries[index];
                AccessQuery second = exactlyNOther.m_queries[index];
                result = DefinitionalObject.AreSameDefinition(first, second);
            }
            return result;
        }


        /// <inheritdoc/>
        public override int GetEvaluationOrder()
        {
            // Sum of the sub-queries' orders; with no sub-queries the result is 0.
            int order = 0;
            foreach (AccessQuery accessQuery in Queries)
            {
                order += accessQuery.GetEvaluationOrder();
            }
            return order;
        }


        ///<inheritdoc />
        public override AccessEvaluator GetEvaluator(IServiceProvider timeObserver, EvaluatorGroup group)
        {
            if (group == null)
            {
                throw new ArgumentNullException("group");
            }
            // Only group is checked here; timeObserver is passed on as given.
            return group.CreateEvaluator(CreateEvaluator, timeObserver);
        }

        private AccessEvaluator CreateEvaluator(EvaluatorGroup group, IServiceProvider timeObserver)
        {
            // Rewrites into disjunctive normal form first. This type builds its own evaluator only
            // when the same reference comes back; otherwise the rewritten query supplies the
            // evaluator.
            AccessQuery accessQuery = ToDisjunctiveNormalForm();
            if (!ReferenceEquals(accessQuery, this))
            {
                return accessQuery.GetEvaluator(timeObserver, group);
            }
            return new AccessQueryExactlyNEvaluator(group, this, timeObserver);
        }


        /// <inheritdoc />
        public override AccessQuery ToDisjunctiveNormalForm()
        {
            List<AccessQuery> subqueries = new List<AccessQuery>();
            bool wasModified = false;
            foreach (AccessQuery accessQuery in m_queries)
            {
                AccessQuery disjunctiveNormalForm = accessQuery.ToDisjunctiveNormalForm();
                // Change is detected by reference. A sub-query that returns a new object even when
                // already in normal form makes this method always rebuild.
                if (!ReferenceEquals(disjunctiveNormalForm, accessQuery))
                {
                    wasModified = true;
                }
                subqueries.Add(disjunctiveNormalForm);
            }

            if (wasModified)
            {
                // A new, unfrozen instance with the same N. The original is left untouched.
                return new AccessQueryExactlyN(m_n, subqueries);
            }
            // Returning this is the signal that CreateEvaluator tests with ReferenceEquals.
            return this;
        }
        #endregion // DefinitionalObject Overrides

        #region Object Overrides
        /// <inheritdoc />
        public override string ToString()
        {
            StringBuilder queryBuilder = new StringBuilder();
            queryBuilder.Append("ExactlyN(");
            // Example: N = 2 with queries printing as A and B gives "ExactlyN(2, A, B)".
            queryBuilder.Append(m_n);
            foreach (AccessQuery query in m_queries)
            {
                queryBuilder.Append(", ");
                queryBuilder.Append(query.ToString());
            }
            queryBuilder.Append(")");
            return queryBuilder.ToString();
        }
        #endregion // Object Overrides
        #endregion //Override Methods
        #endregion // Methods

        #region Fields
        private const int EXACTLY_N_EQUALS_HASH = -1495638049;
        private int m_n;
        private AccessQueryCollection m_queries = new AccessQueryCollection();
        #endregion
    }
}
