using System;
using System.Collections.Generic;
using System.Text;
using System.Diagnostics.Contracts;
using VALLELOR.Foundation.Infrastructure;
using VALLELOR.Foundation.Time;

namespace VALLELOR.Foundation.Access
{
    /// <summary>
    /// An access query that represents an atleastn operation in boolean logic.
	/// </summary>
	/// 
	/// <remarks>
	/// The atleastn operation follows the following form and behavior:
	/// <list type="number">
    /// <item>
    /// <b>ATLEASTN(n, Q, ...):</b>
    /// Returns UNKNOWN where unknown intervals of all operands overlap any
    /// interval when fewer than n operands are TRUE,
    /// otherwise returns TRUE when at least n operands are TRUE,
    /// otherwise returns FALSE.
    /// </item>
    /// </list>
    /// </remarks>
    /// 
    [CloneMethod(CloneResultType.NewExtensibleObject)]
    [CloneMethodException(CloneMethodExceptionType.CausesNewExtensibleObject)]
    [CloneException(typeof(InvalidOperationException), CloneFailCondition.Always)]
    [CloneException(typeof(ObjectFrozenException), CloneFailCondition.Always)]
    [EnumerateDependenciesMethodException(EnumerateDependenciesMethodExceptionType.EnumeratesNewlyConstructedDependencies)]
    [FreezeMethodEnumeratesDependenciesException(FreezeMethodEnumeratesDependenciesExceptionType.EnumeratesNewlyConstructedDependencies)]
    [FreezeMethod(FreezeMethodType.FreezesAllDependenciesAndEnumericExtensible)]
    [FreezeMethodTouchesOnlyPropertiesException(FreezeMethodTouchesOnlyPropertiesExceptionType.TouchesNonPropertyInstanceFields)]
    [CSToJavaMethodNameOverride(typeof(AccessQueryAtLeastN), "AccessQueryAtLeastN", ParameterIndices = new[] { 0, 1, 2 })]
    [CSToJavaMethodNameOverride(typeof(AccessQueryAtLeastN), "AccessQueryAtLeastN", ParameterIndices = new[] { 0, 1 })]
    public sealed class AccessQueryAtLeastN : AccessQuery, ICompositeAccessQuery
    {
        // Trivially cloneable
        private int m_n;
        // Initialized here so Queries is never null after either public constructor; only the copy
        // constructor replaces it.
        private AccessQueryCollection m_queries = new AccessQueryCollection();

        #region Properties

        /// <summary>
        /// Gets and sets the N value for the atleastn operation.
        /// </summary>
        /// 
        /// <exception cref="ObjectFrozenException"> Attempted to set a property after definition shared.</exception>
        public int N
        {
            [Pure]
            get { return m_n; }
            set
            {
                // N feeds the definition hash and equality, so it cannot change once frozen. No
                // range check is made: zero, negative values or values above the query count are
                // stored as given.
                ThrowIfFrozen();
                m_n = value;
            }
        }

        /// <summary>
        /// Gets the queries in the logical operation.
        /// </summary>
        /// <value>The query collection.</value>
        /// 
        /// <see cref="AccessQueryCollection"/>
        public AccessQueryCollection Queries
        {
            // No setter: callers edit the collection in place, and it is frozen together with this
            // query.
            [Pure]
            get { return m_queries; }
        }
        #endregion Properties

        #region Constructors

        /// <summary>
        /// Initializes a new instance of this class.
        /// </summary>
        public AccessQueryAtLeastN()
        {
        }

        /// <summary>
        /// Initializes a new instance of this class with n and the given queries.
        /// </summary>
        /// <param name="n">The number of queries we must be true.</param>
        /// <param name="queries">The queries to evaluate in the logical operation.</param>
        public AccessQueryAtLeastN(int n, params AccessQuery[] queries)
            : this(n, (IEnumerable<AccessQuery>)queries)
        {
        }

        /// <summary>
        /// Initializes a new instance of this class with n and the given queries.
        /// </summary>
        /// <param name="n">The number of queries we must be true.</param>
        /// <param name="queries">The queries to evaluate in the logical operation.</param>
        public AccessQueryAtLeastN(int n, IEnumerable<AccessQuery> queries)
        {
            // Same lack of range checking as the N setter.
            m_n = n;
            // With the params overload and no queries, this adds an empty array and leaves the
            // collection empty.
            m_queries.AddRange(queries);
        }
        #endregion Constructors

        #region Derived Class Helpers

        /// <summary>
        /// Copy constructor for use by the Clone() method.
        /// </summary>
        /// <param name="existingInstance">The item to copy.</param>
        /// <param name="context">Copy context (or null).</param>
        [CLSCompliant(false)]
        private AccessQueryAtLeastN(AccessQueryAtLeastN existingInstance, CopyContext context)
            : base(existingInstance, context)
        {
            m_n = existingInstance.m_n;
            // If the context hands back the original collection, it is cloned so the copy never
            // shares a mutable list with the source.
            m_queries = context.UpdateReference(existingInstance.m_queries);
            if (object.ReferenceEquals(m_queries, existingInstance.m_queries))
            {
                m_queries = (AccessQueryCollection)existingInstance.m_queries.Clone(context);
            }
        }

        /// <summary>
        /// Method to clone an object.
        /// </summary>
        /// <param name="context">Clone context object.</param>
        /// 
        /// <returns>Copy of object.</returns>
        /// 
        /// <seealso cref="ICloneWithContext"/>
        /// 
        /// <remarks>
        /// Do not invoke this method directly.  It is intended to be
        /// invoked by the object's Clone method.
        /// </remarks>
        /// 
        /// <remarks>Always clones because this object is mutable.</remarks>
        [Pure]
        [CSToJavaClone]
        public override object Clone(CopyContext context)
        {
            return new AccessQueryAtLeastN(this, context);
        }

        /// <summary>
        /// Enumerates all dependent items of this object in the ExtensibleObject derived object chain.
        /// </summary>
        /// <param name="enumerator">Enumerator object.</param>
        /// 
        /// <seealso cref="Infrastructure.ExtensibleObject.EnumerateDependenciesOfExtensibleObjectDerivedObject(DependencyEnumerator)"/>
        /// 
        protected override sealed void EnumerateDependenciesOfAccessQueryDerivedObject(DependencyEnumerator enumerator)
        {
            // The query collection is the only dependency of this query.
            enumerator.Enumerate(m_queries);
        }
        #endregion Derived Class Helpers

        #region DefinitionalObject Derived Class Overrides

        /// <summary>
        /// Computes the hash code for the DefinitionalObject.
        /// </summary>
        /// 
        /// <returns>The hash code for DefinitionalObject.</returns>
        /// 
        /// <seealso cref="DefinitionalObject.ComputeCurrentDefinitionHashCode"/> 
        /// 
        protected override int ComputeCurrentDefinitionHashCode()
        {
            // Hashes N and the queries, the same fields CheckForSameDefinition compares, so equal
            // definitions give equal hashes.
            return HashCode.Combine( // Start with salt value
                0x10DD46D6,
                m_n.GetHashCode(),
                // also Combine any other definitional properties
                DefinitionalObject.GetDefinitionHashCode(m_queries));
        }

        /// <summary>
        /// Freezes any other aggregated objects.
        /// </summary>
        /// 
        protected override void FreezeAggregatedObjects()
        {
            // Freezing the collection fixes the operand list along with N.
            m_queries.Freeze();
        }

        /// <summary>
        /// Method to check if two objects are the same.
        /// </summary>
        /// <param name="other">Object to compare to.</param>
        /// <returns>True if both objects are definitional, False otherwise.</returns>
        /// 
        protected override bool CheckForSameDefinition(AccessQuery other)
        {
            AccessQueryAtLeastN thisOther = other as AccessQueryAtLeastN;

            // Count and N are compared first, so a mismatch there skips the per-operand checks.
            bool isSameDefinition = thisOther != null &&
                                    m_queries.Count == thisOther.m_queries.Count &&
                                    m_n == thisOther.m_n;

            // Order-sensitive: the same operands in a different order are not the same definition.
            // The loop stops at the first mismatch.
            for (int queryIndex = 0; isSameDefinition && queryIndex < m_queries.Count; queryIndex++)
            {
                AccessQuery query = m_queries[queryIndex];
                AccessQuery otherQuery = thisOther.m_queries[queryIndex];

                isSameDefinition = DefinitionalObject.AreSameDefinition(query, otherQuery);
            }

            return isSameDefinition;
        }
        #endregion DefinitionalObject Derived Class Overrides

        #region AccessQuery Derived Class Overrides

        /// <summary>
        /// Gets an evaluation order for reordering the containing And and Or
        /// operations to ensure the less computationally intensive queries are
        /// evaluated first.
        /// </summary>
        /// <returns>The cost of evaluation this query.</returns>
        public override int GetEvaluationOrder()
        {
            // N is not part of the cost; an empty query collection costs 0.
            int cost = 0;

            // Sums up all the sub-evaluation orders.
            foreach (AccessQuery query in Queries)
            {
                cost += query.GetEvaluationOrder();
            }

            return cost;
        }

        /// <summary>
        /// Gets an evaluator for this query.
        /// </summary>
        /// <param name="timeObserver">Evaluates to the application time passed to evaluate as a Julian date.</param>
        /// <param name="group">Grouping container for evaluators used in the computation.</param>
        /// <returns>Evaluator that can evaluate this query.</returns>
        /// <exception cref="System.ArgumentNullException">If <paramref name="group"/> is null.</exception>
        [Pure]
        public override AccessEvaluator GetEvaluator(System.IServiceProvider timeObserver, EvaluatorGroup group)
        {
            // Checked here because CreateEvaluator is only reached through the group.
            if (group == null)
            {
                throw new ArgumentNullException("group");
            }
            return group.CreateEvaluator(CreateEvaluator, timeObserver);
        }

        /// <summary>
        /// Called by IExtensibleEnvironment to create an evaluator and store it in a group.
        /// </summary>
        /// 
        /// <param name="group">Grouping container for evaluators used in the computation.</param>
        /// <param name="timeObserver">Evaluates to the application time passed to evaluate as a Julian date.</param>
        /// 
        /// <returns>An evaluator.</returns>
        ///
        /// <seealso cref="EvaluatorGroup"/>
        /// 
        private AccessEvaluator CreateEvaluator(EvaluatorGroup group, System.IServiceProvider timeObserver)
        {
            // A rewritten query gets its own evaluator; only when no operand changed does this
            // query build AccessQueryAtLeastNEvaluator directly.
            AccessQuery dnfQuery = ToDisjunctiveNormalForm();
            if (!object.ReferenceEquals(dnfQuery, this))
            {
                return dnfQuery.GetEvaluator(timeObserver, group);
            }

            return new AccessQueryAtLeastNEvaluator(group, this, timeObserver);
        }

        /// <summary>
        /// Returns an equivalent access query, in disjunctive normal form.
        /// </summary>
        /// <returns>A query in disjunctive normal form.
        /// If this query is in disjunctive normal form, or cannot be converted into a
        /// disjunctive normal form then it will return the this pointer.  
        /// The resulting query is then owned by the caller and can be
        /// modified as a own standalone query.
        /// </returns>
        public override AccessQuery ToDisjunctiveNormalForm()
        {
            List<AccessQuery> dnfQueries = new List<AccessQuery>();
            // Set only when some operand's conversion returned a different instance; without it
            // this method would always allocate, and the identity test in CreateEvaluator would
            // never see this.
            bool mustCloneThis = false;

            foreach (AccessQuery query in m_queries)
            {
                AccessQuery converted = query.ToDisjunctiveNormalForm();
                // Reference comparison, not definitional: an operand counts as changed only if its
                // conversion returned a new object.
                if (!object.ReferenceEquals(converted, query))
                    mustCloneThis = true;

                dnfQueries.Add(converted);
            }

            // The rebuilt query keeps N and the operand order, with each operand replaced by its
            // converted form; this query is left untouched.
            if (mustCloneThis)
            {
                // Logically, AtLeastN is an 'OR' operation on the combination of
                // every sub-query combinatorially possible such that at least 'n'
                // of the subqueries are true, in each combination.
                return new AccessQueryAtLeastN(m_n, dnfQueries);
            }

            return this;
        }
        #endregion AccessQuery Derived Class Overrides

        #region Object Overrides

        /// <summary>
        /// Gets a string representing this query.
        /// </summary>
        /// 
        /// <returns>The string representing this query.</returns>
        public override string ToString()
        {
            // Example: N of 2 with queries q1 and q2 gives "AtLeastN(2, q1, q2)"; with no queries
            // it gives "AtLeastN(2)".
            StringBuilder returnValue = new StringBuilder();

            returnValue.Append("AtLeastN(");
            returnValue.Append(m_n);
            
            foreach (AccessQuery query in m_queries)
            {
                returnValue.Append(", ");
                returnValue.Append(query.ToString());
            }
            returnValue.Append(")");

            return returnValue.ToString();
        }
        #endregion Object Overrides
    }
}
