using System;
using System.Collections.Generic;
using System.Text;
using VALLELOR.Foundation.Infrastructure;

namespace VALLELOR.Foundation.Access
{
    /// <summary>
    /// An <see cref="AccessQuery" /> which is satisfied if at most N nested <see cref="AccessQuery" />
    /// instances are satisfied.
    /// </summary>
    public sealed class AccessQueryAtMostN : AccessQuery, ICompositeAccessQuery
    {
        /// <summary>
        /// Evaluation and DNF go through GetAtLeastNEquivalent. At most N of k queries being
        /// satisfied is the same as at least k - N of them not being satisfied.
        /// </summary>
        private int m_n;

        /// <summary>
        /// Gets or sets the maximum number of <see cref="Queries" /> which may be satisfied.
        /// </summary>
        public int N
        {
            get
            {
                return m_n;
            }
            set
            {
                // N takes part in the definition hash and equality, so it may not change once the
                // instance is frozen.
                ThrowIfFrozen();
                m_n = value;
            }
        }

        /// <summary>
        /// Gets the collection of nested <see cref="AccessQuery" /> instances.
        /// </summary>
        public AccessQueryCollection Queries
        {
            get
            {
                // The live collection is returned, so changes to it change this query.
                // FreezeAggregatedObjects freezes it along with the query.
                return m_queries;
            }
        }

        private AccessQueryCollection m_queries = new AccessQueryCollection();

        /// <summary>
        /// Initializes a new instance of the AccessQueryAtMostN class.
        /// </summary>
        public AccessQueryAtMostN()
        {
        }

        /// <summary>
        /// Initializes a new instance of the AccessQueryAtMostN class.
        /// </summary>
        /// <param name="n">The maximum number of <paramref name="queries" /> which may be satisfied.</param>
        /// <param name="queries">One or more individual <see cref="AccessQuery" /> instances which need to be satisfied to satisfy
        /// this instance.</param>
        public AccessQueryAtMostN(int n, params AccessQuery[] queries)
            : this(n, (IEnumerable<AccessQuery>)queries)
        {
        }


        /// <summary>
        /// Initializes a new instance of the AccessQueryAtMostN class.
        /// </summary>
        /// <param name="n">The maximum number of <paramref name="queries" /> which may be satisfied.</param>
        /// <param name="queries">One or more individual <see cref="AccessQuery" /> instances which need to be satisfied to satisfy
        /// this instance.</param>
        public AccessQueryAtMostN(int n, IEnumerable<AccessQuery> queries)
        {
            // N is not checked against the number of queries. It is used as given in count - N;
            // with 5 queries and N of 7, that is -2.
            m_n = n;
            m_queries.AddRange(queries);
        }

        /// <summary>
        /// Initializes a new instance of the AccessQueryAtMostN class with the same definition as a given instance.
        /// </summary>
        /// <param name="existingInstance">Another instance from which to copy.</param>
        /// <param name="context">The context in which the clone operation is being performed.</param>
        private AccessQueryAtMostN(AccessQueryAtMostN existingInstance, CopyContext context)
            : base(existingInstance, context)
        {
            m_n = existingInstance.m_n;

            // The objects we might be freezing here are potentially shared with much higher level objects that
            // we may not know about.  Using the copy context allows us to manage those references.
            m_queries = context.UpdateReference<AccessQueryCollection>(existingInstance.m_queries);
            // The context hands back the same instance when it has no replacement. Cloning in that
            // case keeps the copy from sharing a mutable collection with the original.
            if (object.ReferenceEquals(m_queries, existingInstance.m_queries))
            {
                m_queries = (AccessQueryCollection)existingInstance.m_queries.Clone(context);
            }
        }

        /// <summary>
        /// Creates a new instance as a copy of the current instance.
        /// </summary>
        /// <param name="context">The context in which the clone operation is being performed.</param>
        /// <returns>A new instance that is a copy of the current instance.</returns>
        public override object Clone(CopyContext context)
        {
            return new AccessQueryAtMostN(this, context);
        }

        /// <summary>
        /// Called after <see cref="DefinitionalObject.Freeze()" /> is called to allow derived types to freeze any
        /// objects they contain.
        /// </summary>
        /// <remarks>
        /// Generally, an object which is frozen with <see cref="DefinitionalObject.Freeze()" /> is no longer mutable
        /// because that object is part of some larger set which implicitly relies on that instance not changing.
        /// This method is called to allow an derived types to interact with <see cref="DefinitionalObject.Freeze()" />
        /// and to ensure any objects contained in that derived type are also frozen to prevent mutation.
        /// </remarks>
        protected override void EnumerateDependenciesOfAccessQueryDerivedObject(DependencyEnumerator enumerator)
        {
            enumerator.Enumerate(m_queries);
        }

        /// <summary>
        /// Computes a hash code for the <see cref="AccessQuery" />. This function is used to provide a hash value which
        /// is independant of the order in which clauses are added. 
        /// </summary>
        /// <returns>
        /// A hash code for the current <see cref="AccessQuery" />.
        /// </returns>
        protected override int ComputeCurrentDefinitionHashCode()
        {
            // The constant seeds the hash so this type differs from other queries holding the same
            // N and queries.
            return HashCode.Combine(0x4215C499, m_n.GetHashCode(), DefinitionalObject.GetDefinitionHashCode(m_queries));
        }

        /// <summary>
        /// When overridden in a derived class this is called prior to
        /// <see cref="AccessQuery.ComputeCurrentDefinitionHashCode" /> when computing a hash value for the
        /// clause.  It allows the derived class to freeze any inner objects that might impact
        /// <see cref="AccessQuery.ComputeCurrentDefinitionHashCode" /> or
        /// <see cref="AccessQuery.CheckForSameDefinition" />.
        /// </summary>
        protected override void FreezeAggregatedObjects()
        {
            m_queries.Freeze();
        }

        /// <summary>
        /// Compares two clauses for equality independant of the order in which clauses were added to composite types.
        /// If the clauses are composite, recursive calls will be made on the individual clauses.
        /// </summary>
        /// <param name="other">The other clause to compare against for equality.</param>
        /// <returns>True if the clauses are equal. Otherwise false.</returns>
        protected override bool CheckForSameDefinition(AccessQuery other)
        {
            AccessQueryAtMostN atMostNOther = other as AccessQueryAtMostN;
            // Equal only with the same N, the same count and matching queries at each position.
            // The same queries in a different order are not equal here.
            bool sameDefinition = (atMostNOther != null) && (m_queries.Count == atMostNOther.m_queries.Count) && (m_n == atMostNOther.m_n);
            for (int i = 0; sameDefinition && i < m_queries.Count; i++)
            {
                AccessQuery thisQuery = m_queries[i];
                AccessQuery otherQuery = atMostNOther.m_queries[i];
                sameDefinition = DefinitionalObject.AreSameDefinition(thisQuery, otherQuery);
            }
            return sameDefinition;
        }

        /// <summary>
        /// Gets the approximate ordering of the evaluation of this instance versus all other AccessQuery instances.
        /// </summary>
        /// <returns>The approximate ordering of the evaluation of this instance versus all other AccessQuery instances..
        /// </returns>
        public override int GetEvaluationOrder()
        {
            // The sum of the nested queries' orders; an empty collection gives 0.
            int evaluationCost = 0;
            foreach (AccessQuery query in Queries)
            {
                evaluationCost += query.GetEvaluationOrder();
            }
            return evaluationCost;
        }

        #region Evaluation

        /// <summary>
        /// Gets an evaluator which produces an enumeration indicating if the access constraint is satisfied.
        /// </summary>
        /// <param name="timeObserver">The object corresponding to the time
        /// at which this link is to evaluate.</param>
        /// <param name="group">The set of evaluators to use in the evaluation.</param>
        /// <returns>An evaluator used to evaluate the constraint.</returns>
        public override AccessEvaluator GetEvaluator(IServiceProvider timeObserver, EvaluatorGroup group)
        {
            if (group == null)
            {
                throw new ArgumentNullException("group");
            }
            
            // A new equivalent is built on every call, so changes to Queries or N show up in the
            // next evaluator.
            return this.GetAtLeastNEquivalent().GetEvaluator(timeObserver, group);
        }

        #endregion
        /// <summary>
        /// Gets the DNF form of the access query.
        /// </summary>
        public override AccessQuery ToDisjunctiveNormalForm()
        {
            return GetAtLeastNEquivalent().ToDisjunctiveNormalForm();
        }

        /// <summary>
        /// Returns a string representation of the access query.
        /// </summary>
        public override String ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("AtMostN(");
            sb.Append(m_n);
            foreach (AccessQuery query in Queries)
            {
                sb.Append(", ");
                sb.Append(query.ToString());
            }
            sb.Append(")");
            return sb.ToString();
        }



        private AccessQueryAtLeastN GetAtLeastNEquivalent()
        {
            List<AccessQuery> notQueries = new List<AccessQuery>();
            foreach (AccessQuery query in Queries)
            {
                notQueries.Add(new AccessQueryNot(query));
            }
            // Example: 5 queries with N of 2 becomes at least 3 of the 5 negated queries.
            return new AccessQueryAtLeastN(notQueries.Count - m_n, notQueries);
        }

    }
}
