using System;
using System.Collections.Generic;
using VALLELOR.Foundation.Infrastructure;

namespace VALLELOR.Foundation.Access
{
    /// <summary>
    /// An AccessQuery that is satisfied only when at least one of the AccessQueries that are aggregated
    /// by it is satisfied.
    /// </summary>
    public sealed class AccessQueryOr :
        AccessQuery,
        ICompositeAccessQuery
    {
        #region AccessQuery Members

        /// <summary>
        /// The collection of AccessQueries that are aggregated by this instance.
        /// </summary>
        /// <remarks>
        /// At least one of the queries in this collection must be satisfied in
        /// order for this instance to be satisfied.
        /// </remarks>
        public AccessQueryCollection Queries
        {
            get
            {
                return m_queries;
            }
        }

        #endregion

        /// <summary>
        /// Created with the instance, so Queries is never null after any of the shown constructors.
        /// </summary>
        AccessQueryCollection m_queries = new AccessQueryCollection();

        /// <summary>
        /// Initializes a new instance of the <see cref="AccessQueryOr"/> class.
        /// </summary>
        public AccessQueryOr()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AccessQueryOr"/> class.
        /// </summary>
        /// <param name="first">The first query to logically or.</param>
        /// <param name="second">The second query to logically or.</param>
        public AccessQueryOr(AccessQuery first,
                             AccessQuery second)
        {
            m_queries.Add(first);
            m_queries.Add(second);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AccessQueryOr"/> class.
        /// </summary>
        /// <param name="queries">The queries to logically or together.</param>
        public AccessQueryOr(params AccessQuery[] queries)
            : this((IEnumerable<AccessQuery>)queries)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AccessQueryOr"/> class.
        /// </summary>
        /// <param name="queries">The queries to logically or together.</param>
        public AccessQueryOr(IEnumerable<AccessQuery> queries)
        {
            m_queries.AddRange(queries);
        }

        /// <summary>
        /// Constructor to create a copy.
        /// </summary>
        /// <param name="existingInstance">Instance to clone.</param>
        /// <param name="context">Defines which objects (if any) are to be cloned along with this instance.</param>
        AccessQueryOr(AccessQueryOr existingInstance, CopyContext context)
            : base(existingInstance, context)
        {
            // The context may map the collection to an existing copy; when it returns the same
            // reference, the collection is cloned anyway so the two instances never share one
            // list.
            m_queries = context.UpdateReference(existingInstance.m_queries);

            if (object.ReferenceEquals(m_queries, existingInstance.m_queries))
            {
                m_queries = (AccessQueryCollection)existingInstance.m_queries.Clone(context);
            }
        }

        #region Dependencies

        /// <summary>
        /// Returns all dependencies for objects derived from <see cref="AccessQuery"/>.
        /// </summary>
        /// <param name="enumerator">
        /// The enumerator that is used to enumerate dependencies created by
        /// <see cref="M:VALLELOR.Foundation.Infrastructure.DependencyObject.CreateDependencyEnumerator"/>.
        /// </param>
        protected override void EnumerateDependenciesOfAccessQueryDerivedObject(DependencyEnumerator enumerator)
        {
            enumerator.Enumerate(m_queries);
        }

        #endregion

        #region DefinitionalObject Members

        /// <summary>
        /// Returns the hash code representing the current definition state of this instance.
        /// </summary>
        /// <returns>The definition hash code.</returns>
        protected override int ComputeCurrentDefinitionHashCode()
        {
            // The constant keeps this type's hash apart from other queries holding the same
            // collection.
            return HashCode.Combine(
                1934690463,
                DefinitionalObject.GetDefinitionHashCode(m_queries));
        }

        /// <summary>
        /// Creates a copy of the current instance.
        /// </summary>
        /// <returns>
        /// The newly created object that is a copy of the current instance if this instance and 
        /// <paramref name="context"/> do not prevent that; otherwise, the current instance. 
        /// </returns>
        /// <param name="context">Defines which objects (if any) are to be cloned along with this instance.</param>
        public override Object Clone(CopyContext context)
        {
            return new AccessQueryOr(this, context);
        }

        /// <summary>
        /// Ensures that all objects that are aggregated by this are frozen to be the same as
        /// this instance is frozen.
        /// </summary>
        /// <remarks>
        /// Only derived classes that aggregate objects know how to access the aggregations.
        /// Only those derived classes should override this method.
        /// </remarks>
        protected override void FreezeAggregatedObjects()
        {
            // Freezing this instance also freezes the collection, so both share one frozen state.
            m_queries.Freeze();
        }

        /// <summary>
        /// Determines whether the definition of this instance is the same as the definition of another instance.
        /// </summary>
        /// <remarks>This method does not check base types or interfaces.</remarks>
        /// <returns>True if the definitions are the same; otherwise, false.</returns>
        /// <param name="other">The instance to compare to this instance.</param>
        protected override bool CheckForSameDefinition(AccessQuery other)
        {
            AccessQueryOr otherTyped = other as AccessQueryOr;
            // Order matters: the same queries in a different order compare as different
            // definitions. Two empty instances compare as the same.
            bool result = otherTyped != null && m_queries.Count == otherTyped.m_queries.Count;
            for (int i = 0; result && i < m_queries.Count; ++i)
            {
                AccessQuery myQuery = m_queries[i];
                AccessQuery otherQuery = otherTyped.m_queries[i];

                result = DefinitionalObject.AreSameDefinition(myQuery, otherQuery);
            }

            return result;
        }
        #endregion

        #region Evaluators

        /// <summary>
        /// Gets the evaluation order of this query, which is the sum of the evaluation orders of its queries.
        /// </summary>
        /// <returns>The evaluation order.</returns>
        public override int GetEvaluationOrder()
        {
            // Each child's order adds to the total; an instance with no queries returns 0.
            int result = 0;
            foreach (var query in Queries)
            {
                result += query.GetEvaluationOrder();
            }
            return result;
        }

        /// <summary>
        /// Gets an evaluator that evaluates the access query.
        /// </summary>
        /// <param name="timeObserver">
        /// The source of the current time for the evaluation.
        /// This instance must implement <see cref="IServiceProvider.GetService"/> such that
        /// it returns an instance of <see cref="T:VALLELOR.Foundation.Time.TimeInstant"/>
        /// when the argument <see cref="T:System.Type"/> is equal to the static method
        /// IServiceProvider.GetService(typeof(TimeInstant)).
        /// </param>
        /// <param name="group">The evaluator group to assign the returned evaluator to.</param>
        /// <returns>An evaluator.</returns>
        /// <exception cref="ArgumentNullException">
        ///     <paramref name="group"/> is null.
        /// </exception>
        public override AccessEvaluator GetEvaluator(IServiceProvider timeObserver, EvaluatorGroup group)
        {
            if (group == null)
            {
                throw new ArgumentNullException("group");
            }

            return group.CreateEvaluator(CreateEvaluator, timeObserver);
        }

        private AccessEvaluator CreateEvaluator(EvaluatorGroup group, IServiceProvider timeObserver)
        {
            // Evaluation always works on the normal form; only when this instance is already
            // normal does it get its own evaluator, otherwise the work passes to the equivalent
            // query.
            AccessQuery disjunctiveMe = ToDisjunctiveNormalForm();
            if (object.ReferenceEquals(disjunctiveMe, this))
            {
                return new AccessQueryOrEvaluator(group, this, timeObserver);
            }

            return disjunctiveMe.GetEvaluator(timeObserver, group);
        }
        #endregion

        #region NormalForm

        /// <summary>
        /// Converts a query to disjunctive normal form and returns the results.
        /// </summary>
        /// <returns>
        /// This instance, if this instance is already in disjunctive normal form, or an equivalent query that
        /// is in disjunctive normal form.
        /// </returns>
        public override AccessQuery ToDisjunctiveNormalForm()
        {
            List<AccessQuery> normalizedQueries = new List<AccessQuery>(m_queries.Count);

            bool iChangedSomething = false;
            foreach (AccessQuery query in m_queries)
            {
                AccessQuery normalQuery = query.ToDisjunctiveNormalForm();
                // A nested or counts as a change even when it is unchanged itself, so it gets
                // flattened into the result. Example: (A | (B | C)) becomes (A | B | C).
                if (!object.ReferenceEquals(normalQuery, query) ||
                    normalQuery is AccessQueryOr)
                {
                    iChangedSomething = true;
                }

                normalizedQueries.Add(normalQuery);
            }

            if (iChangedSomething)
            {
                // A new query is built; this instance and its collection are left as they were.
                AccessQueryOr result = new AccessQueryOr();
                foreach (AccessQuery query in normalizedQueries)
                {
                    AddQuery(result, query);
                }
                return result;
            }

            // Returned when no child changed and none is an or, so callers can detect the
            // no-change case by reference.
            return this;
        }

        /// <summary>
        /// Recursion flattens ors nested at any depth, adding the leaves in their original
        /// left-to-right order.
        /// </summary>
        static void AddQuery(AccessQueryOr query, AccessQuery subQuery)
        {
            AccessQueryOr xQuery = subQuery as AccessQueryOr;
            if (xQuery != null)
            {
                foreach (AccessQuery subXQuery in xQuery.Queries)
                {
                    AddQuery(query, subXQuery);
                }
            }
            else
            {
                query.Queries.Add(subQuery);
            }
        }

        #endregion

        #region Misc
        /// <summary>
        /// A human-readable string representation of this instance.
        /// </summary>
        /// <returns>A human-readable string representation of this instance.</returns>
        public override string ToString()
        {
            System.Text.StringBuilder result = new System.Text.StringBuilder();
            // The output is the children joined by " | " inside parentheses, for example "(A |
            // B)"; an empty query prints "()".
            result.Append("(");
            for (int i = 0; i < m_queries.Count; ++i)
            {
                if (i != 0)
                {
                    result.Append(" | ");
                }
                result.Append(m_queries[i].ToString());
            }
            result.Append(")");
            return result.ToString();
        }

        #endregion
    }
}
