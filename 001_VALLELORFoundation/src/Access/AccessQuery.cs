using System;
using System.Collections.Generic;
using VALLELOR.Foundation.Infrastructure;

namespace VALLELOR.Foundation.Access
{
    /// <summary>
    /// Defines a structure for how to query access constraints.
    /// </summary>
    public abstract class AccessQuery : DefinitionalObject    
    {
        #region AccessQuery Operations
        /// <summary> Represents the order to evaluate the queries in a compound query.</summary>
        public abstract int GetEvaluationOrder();

        /// <summary>Gets an evaluator that can be used to evaluate this access query.</summary>
        /// <remarks>
        /// This version of <see cref="GetEvaluator()" /> will lookup any evaluation
        /// objects cached in the group.  The group also cache evaluators for reuse by 
        /// other instances.
        /// </remarks>
        public abstract AccessEvaluator GetEvaluator(IServiceProvider timeObserver, EvaluatorGroup group);
     
        /// <summary> Convert query to disjunctive normal form. </summary>        
        public abstract AccessQuery ToDisjunctiveNormalForm();
        #endregion AccessQuery Operations

        #region Construction
        /// <summary>
        /// Initializes a new instance of the <see cref="AccessQuery" /> class.
        /// </summary>
        protected AccessQuery()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AccessQuery" /> class that is a 
        /// shallow copy of an existing one.
        /// </summary>
        /// <param name="existingInstance">The existing instance to copy.</param>
        /// <param name="context">
        /// A <see cref="CopyContext" /> that provides information about the shallow copy and
        /// deep copy procedure.
        /// </param>
        protected AccessQuery(AccessQuery existingInstance, CopyContext context) :
            base(existingInstance, context)
        {
        }
        #endregion

        #region Evaluator Accessors
        /// <summary>
        /// Gets an evaluator that can be used to evaluate this access query.
        /// </summary>        
        public AccessEvaluator GetEvaluator()  
        {
            // The group is disposed when this method returns, so evaluators it caches are shared
            // only among the sub-queries of this one call and never across calls.
            using (ScopedEvaluatorGroup group = new ScopedEvaluatorGroup())
            {
                return GetEvaluator(null, group);        
            }
        }

        /// <summary>
        /// Gets an evaluator that can be used to evaluate this access query at a specific time.
        /// </summary>
        public AccessEvaluator GetEvaluator(IServiceProvider timeObserver)
        {
            // Same pattern as the parameterless overload: a group private to this call, with the
            // given time observer passed down to every sub-evaluator.
            using (ScopedEvaluatorGroup group = new ScopedEvaluatorGroup())
            {
                return GetEvaluator(timeObserver, group);
            }
        }
        #endregion Evaluator Accessors       

        #region IDefinition Members

        /// <summary>
        /// Check to see if the given object has all the same data is this instance.  This is called
        /// by <see cref="IsSameDefinition(object)" />.  This method is overridden by
        /// any class that derives from AccessQuery.  You do not need to check the data in
        /// your base class before checking your derived class's data.
        /// </summary>
        /// <param name="other">The other object to check.</param>
        /// <returns>True if the data in the other object is the same as this one, false otherwise.</returns>
        protected sealed override bool CheckForSameDefinition(DefinitionalObject other)
        {
            AccessQuery otherQuery = other as AccessQuery;
            return otherQuery != null & CheckForSameDefinition(otherQuery);
        }

        /// <summary>
        /// Check to see if the given object has all the same data is this instance.  This
        /// method is overridden by any class that directly derives from AccessQuery.  
        /// You do not need to check the data in your base class before checking your derived 
        /// class's data.
        /// </summary>
        /// <param name="other">The other object to check.</param>
        /// <returns>True if the data in the other object is the same as this one, false otherwise.</returns>
        protected abstract bool CheckForSameDefinition(AccessQuery other);

        /// <summary>
        /// Returns all of the objects that this instance depends on.
        /// </summary>
        /// <param name="enumerator">
        /// The <c>DependencyEnumerator</c> that will receive all of the dependencies of this object.
        /// </param>
        public sealed override void EnumerateDependencies(DependencyEnumerator enumerator)
        {
            // Sealed so that derived queries supply only their own dependencies through the
            // abstract hook below; they cannot replace or skip this entry point.
            EnumerateDependenciesOfAccessQueryDerivedObject(enumerator);
        }

        /// <summary>
        /// Enumerates all of the known dependent objects, other than this instance and those in
        /// the base class chain (which are enumerated elsewhere).
        /// </summary>
        /// <param name="enumerator">
        /// The <c>DependencyEnumerator</c> that will receive all of the dependencies of this object.
        /// </param>
        protected abstract void EnumerateDependenciesOfAccessQueryDerivedObject(DependencyEnumerator enumerator);
        #endregion

        #region Operators
        /// <include file='AccessDocs.xml' path='AccessQuery/Operators/operator[@name="AND"]/*' />
        [CSToJavaOperatorName("and")]
        public static AccessQueryAnd operator &(AccessQuery first, AccessQuery second)
        {
            // Each use builds one binary node and nothing here flattens it, so a & b & c becomes
            // And(And(a, b), c). Use And(params) to get one flat node.
            return new AccessQueryAnd(first, second);
        }

        /// <include file='AccessDocs.xml' path='AccessQuery/Operators/operator[@name="OR"]/*' />
        [CSToJavaOperatorName("or")]
        public static AccessQueryOr operator |(AccessQuery first, AccessQuery second)
        {
            // Likewise a | b | c nests as Or(Or(a, b), c).
            return new AccessQueryOr(first, second);
        }

        /// <include file='AccessDocs.xml' path='AccessQuery/Operators/operator[@name="NOT"]/*' />
        public static AccessQueryNot operator !(AccessQuery query)
        {
            return new AccessQueryNot(query);
        }
        #endregion

        #region Factory Methods

        /// <summary>
        /// When the service is present, the object's own constraint collection is returned, not a
        /// copy. The callers here only read it and copy a constraint before binding it.
        /// </summary>
        private static AccessConstraintCollection GetObjectConstraints(IServiceProvider constrainedObject)
        {
            // Check to see if the IServiceProvider offers an IAccessConstraintsService that will provide constraints.
            IAccessConstraintsService service = constrainedObject.GetService(typeof(IAccessConstraintsService)) as IAccessConstraintsService;
            if (service != null)
            {
                return service.Constraints;
            }
            // A new empty collection each time, so an object without the service simply
            // contributes no constraints.
            return new AccessConstraintCollection();
        }

        /// <summary>
        /// Creates an AccessQuery that combines all of the constraints on the specified object.
        /// </summary>
        /// <param name="constrainedObject">The object on which to check for constraints.</param>
        /// <returns>
        /// An AccessQuery object that combines all of the constraints on the specified object.
        /// An &lt;see cref="InvalidOperationException" /&gt; will be thrown if the object
        /// does not have any constraints.  To avoid this exception, use 
        /// &lt;xref href="VALLELOR.Foundation.Access.AccessQuery.FromObjectAllowNoConstraints(System.IServiceProvider)" /&gt;
        /// instead.
        /// </returns>
        /// <exception cref="System.InvalidOperationException">Thrown if the object does not have any constraints.</exception>
        public static AccessQuery FromObject(IServiceProvider constrainedObject)
        {
            // The only difference from FromObjectAllowNoConstraints is that a null result, meaning
            // no constraint applied, becomes an exception.
            AccessQuery returnValue = FromObjectAllowNoConstraints(constrainedObject);
            if (returnValue == null)
            {
                throw new InvalidOperationException(CoreLocalization.ObjectHasNoConstraints);
            }
            return returnValue;
        }

        /// <summary>
        /// Creates an AccessQuery that combines all of the constraints on the specified object.
        /// </summary>
        /// <param name="constrainedObject">The object on which to check for constraints.</param>
        /// <returns>
        /// An AccessQuery object that combines all of the constraints on the specified object.
        /// If the object does not have any constraints, null will be returned.
        /// </returns>
        public static AccessQuery FromObjectAllowNoConstraints(IServiceProvider constrainedObject)
        {
            List<AccessQuery> constraints = new List<AccessQuery>();

            // A non-null link service marks the object as a link. It decides how each constraint
            // is bound and whether the constraints of both ends are folded in.
            ILinkService linkService = constrainedObject.GetService(typeof(ILinkService)) as ILinkService;
            AccessConstraintCollection objectConstraints = GetObjectConstraints(constrainedObject);
            foreach (AccessConstraint objectConstraint in objectConstraints)
            {
                // This local may be swapped for a bound copy below; the element held in the
                // object's own collection is never modified here.
                AccessConstraint constraint = objectConstraint;
                ISingleObjectConstraint singleObjectConstraint = constraint as ISingleObjectConstraint;
                ILinkConstraint linkConstraint = constraint as ILinkConstraint;

                // The constraint 'may' not set the relevant constrained object or link property.
                if (singleObjectConstraint != null)
                {
                    // On an ordinary object, a single-object constraint is either unbound, and is
                    // then bound to this object, or must already name this very object.
                    if (linkService == null)
                    {
                        if (Object.ReferenceEquals(singleObjectConstraint.ConstrainedObject, null))
                        {
                            // Copy before binding so the constraint stored on the object stays
                            // unbound and can be bound again on later calls, possibly to another
                            // object.
                            constraint = CopyConstraint(constraint);
                            singleObjectConstraint = (ISingleObjectConstraint)constraint;
                            singleObjectConstraint.ConstrainedObject = constrainedObject;
                        }
                        else if (!Object.ReferenceEquals(singleObjectConstraint.ConstrainedObject, constrainedObject))
                        {
                            throw new InvalidOperationException(CoreLocalization.SingleObjectConstrainedObjectIsInvalid);
                        }
                    }
                    else if (!Object.ReferenceEquals(singleObjectConstraint.ConstrainedObject, linkService.Transmitter) &&
                             !Object.ReferenceEquals(singleObjectConstraint.ConstrainedObject, linkService.Receiver))
                    {
                        // A single-object constraint on a link is never bound here. It must
                        // already name the transmitter or the receiver, compared by reference.
                        throw new InvalidOperationException(CoreLocalization.LinkConstrainedObjectIsInvalid);
                    }
                }
                else if (linkConstraint != null)
                {
                    if (linkService == null)
                    {
                        // Link constraints are ignored on objects that are not links.
                        constraint = null;
                    }
                    else if (Object.ReferenceEquals(linkConstraint.ConstrainedLink, null))
                    {
                        // An unbound link constraint is copied and bound to this link; one already
                        // bound must name this very link or the throw below follows.
                        constraint = CopyConstraint(constraint);
                        linkConstraint = (ILinkConstraint)constraint;
                        linkConstraint.ConstrainedLink = constrainedObject;
                    }
                    else if (!Object.ReferenceEquals(linkConstraint.ConstrainedLink, constrainedObject))
                    {
                        throw new InvalidOperationException(CoreLocalization.LinkConstrainedLinkIsInvalid);
                    }
                }

                // A null here means a link constraint on an object that is not a link. It is
                // dropped rather than reported.
                if (constraint != null)
                {
                    constraints.Add(constraint);
                }
            }

            // In the case of a Link, we query with the Link's ends instead to get the constraints.
            if (linkService != null)
            {
                // The transmitter end is added before the receiver end, and both after the link's
                // own constraints; this fixes the operand order of the resulting And.
                AddLinkEndConstraints(constraints, constrainedObject, LinkRole.Transmitter, linkService.Transmitter);
                AddLinkEndConstraints(constraints, constrainedObject, LinkRole.Receiver, linkService.Receiver);
            }

            // Zero constraints give null rather than an empty And. FromObject turns that null into
            // an exception and AnyPath replaces it with an always-satisfied constraint.
            if (constraints.Count == 0)
            {
                return null;
            }
            if (constraints.Count == 1)
            {
                // A single constraint is returned unwrapped, so the result is not always an
                // AccessQueryAnd.
                return (AccessQuery)constraints[0];
            }
            return new AccessQueryAnd(constraints);
        }

        private static void AddLinkEndConstraints(List<AccessQuery> allConstraints, IServiceProvider link, LinkRole linkEndRole, IServiceProvider linkEnd)
        {
            // Each end contributes its own constraints, bound where needed so that they apply to
            // that end while the link is evaluated.
            AccessConstraintCollection linkEndConstraints = GetObjectConstraints(linkEnd);
            foreach (AccessConstraint linkEndConstraint in linkEndConstraints)
            {
                AccessConstraint constraint = linkEndConstraint;
                ISingleObjectConstraint singleObjectConstraint = constraint as ISingleObjectConstraint;
                ILinkConstraint linkConstraint = constraint as ILinkConstraint;

                // The constraint 'may' not set the relevant constrained object or link property.
                if (singleObjectConstraint != null)
                {
                    if (Object.ReferenceEquals(singleObjectConstraint.ConstrainedObject, null))
                    {
                        // An unbound single-object constraint is copied and bound to the end; one
                        // bound to another object is an error, as for the link itself.
                        constraint = CopyConstraint(constraint);
                        singleObjectConstraint = (ISingleObjectConstraint)constraint;
                        singleObjectConstraint.ConstrainedObject = linkEnd;
                    }
                    else if (!Object.ReferenceEquals(singleObjectConstraint.ConstrainedObject, linkEnd))
                    {
                        throw new InvalidOperationException(CoreLocalization.SingleObjectConstrainedObjectIsInvalid);
                    }
                }
                else if (linkConstraint != null)
                {
                    // Link constraints found on an end are always copied and rebound to this link
                    // with the end's role, overwriting any link or role they already carried. The
                    // constraint stored on the end keeps its own values.
                    constraint = CopyConstraint(constraint);
                    linkConstraint = (ILinkConstraint)constraint;
                    linkConstraint.ConstrainedLink = link;
                    linkConstraint.ConstrainedLinkEnd = linkEndRole;
                }

                if (linkEndConstraint != null)
                {
                    allConstraints.Add(constraint);
                }
            }
        }

        private static AccessConstraint CopyConstraint(AccessConstraint constraint)
        {
            // A fresh CopyContext per call, so each copy shares no object mappings with other
            // copies made while building the same query.
            return (AccessConstraint)constraint.Clone(new CopyContext());
        }

        /// <summary>
        /// Creates an AccessQueryOr that considers whether it's possible to transmit something from a transmitter
        /// to a receiver along any of the provided links.
        /// </summary>
        /// <remarks>
        /// This method is simply a convenience method that uses a LinkGraph internally.  This method
        /// correctly handles constraints on links and objects in the sense that if the constraint is a link
        /// constraint, then the link is checked.  But if the constraint is a single object constraint, then
        /// both ends of the link are checked since an object constraint may constrain movement on either link.
        /// </remarks>
        /// <param name="transmitter">The object that starts the transmission along the link.</param>
        /// <param name="receiver">The object that receives the transmission along the link.</param>
        /// <param name="links">The set of links that are used to transmit from the transmitter to the receiver.</param>
        /// <returns>
        /// An AccessQuery object that encapsulates the complete access query to find all of the
        /// different possible paths of objects from the transmitter to the receiver.
        /// </returns>
        /// <seealso cref="LinkGraph" />
        public static AccessQuery AnyPath(IServiceProvider transmitter, IServiceProvider receiver, params IServiceProvider[] links)
        {
            // Int32.MaxValue is the largest length an int can hold, so path length is in effect
            // not limited.
            return AnyPath(transmitter, receiver, Int32.MaxValue, links);
        }

        /// <summary>
        /// Creates an AccessQuery that considers whether it's possible to transmit something from a transmitter
        /// to a receiver along any of the provided links.  This version allows specification of the maximum
        /// length of paths to check.
        /// </summary>
        /// <remarks>
        /// <para>
        /// This method is simply a convenience method that uses a LinkGraph internally.  This method
        /// correctly handles constraints on links and objects in the sense that if the constraint is a link
        /// constraint, then the link is checked.  But if the constraint is a single object constraint, then
        /// both ends of the link are checked since an object constraint may constrain movement on either link.
        /// </para><para>
        /// The maximum length of paths in this method allows limiting of all the potential query paths for both
        /// performance reasons and to match real world hardware constraints.  For example, with four satellites
        /// all capable of transmitting to each other, there are 20 possible paths (all but one of them being invalid)
        /// from one satellite to another including paths like (a-b-c-d-a-b-c-d-b) which are clearly never used.
        /// If the maximum length is only 2, then there are a total of 6 paths (although one of them is invalid).
        /// </para>
        /// </remarks>
        /// <param name="transmitter">The object that starts the transmission along the link.</param>
        /// <param name="receiver">The object that receives the transmission along the link.</param>
        /// <param name="maximumLength">
        /// The maximum length of paths to check in the resulting AccessQuery.
        /// </param>
        /// <param name="links">The set of links that are used to transmit from the transmitter to the receiver.</param>
        /// <returns>
        /// An AccessQuery object that encapsulates the complete access query to find all of the
        /// different possible paths of objects from the transmitter to the receiver.
        /// </returns>
        /// <seealso cref="LinkGraph" />
        public static AccessQuery AnyPath(IServiceProvider transmitter, IServiceProvider receiver, int maximumLength, params IServiceProvider[] links)
        {
            // The array is handed to the generic overload as an IEnumerable of IServiceProvider.
            return AnyPath<IServiceProvider>(transmitter, receiver, maximumLength, links);
        }

        /// <summary>
        /// Creates an AccessQueryOr that considers whether it's possible to transmit something from a transmitter
        /// to a receiver along any of the provided links.
        /// </summary>
        /// <remarks>
        /// This method is simply a convenience method that uses a LinkGraph internally.  This method
        /// correctly handles constraints on links and objects in the sense that if the constraint is a link
        /// constraint, then the link is checked.  But if the constraint is a single object constraint, then
        /// both ends of the link are checked since an object constraint may constrain movement on either link.
        /// </remarks>
        /// <param name="transmitter">The object that starts the transmission along the link.</param>
        /// <param name="receiver">The object that receives the transmission along the link.</param>
        /// <param name="links">The set of links that are used to transmit from the transmitter to the receiver.</param>
        /// <returns>
        /// An AccessQuery object that encapsulates the complete access query to find all of the
        /// different possible paths of objects from the transmitter to the receiver.
        /// </returns>
        /// <seealso cref="LinkGraph" />
        public static AccessQuery AnyPath<T>(IServiceProvider transmitter, IServiceProvider receiver, IEnumerable<T> links)
            where T : IServiceProvider
        {
            return AnyPath<T>(transmitter, receiver, Int32.MaxValue, links);
        }

        /// <summary>
        /// Creates an AccessQuery that considers whether it's possible to transmit something from a transmitter
        /// to a receiver along any of the provided links.  This version allows specification of the maximum
        /// length of paths to check.
        /// </summary>
        /// <remarks>
        /// <para>
        /// This method is simply a convenience method that uses a LinkGraph internally.  This method
        /// correctly handles constraints on links and objects in the sense that if the constraint is a link
        /// constraint, then the link is checked.  But if the constraint is a single object constraint, then
        /// both ends of the link are checked since an object constraint may constrain movement on either link.
        /// </para><para>
        /// The maximum length of paths in this method allows limiting of all the potential query paths for both
        /// performance reasons and to match real world hardware constraints.  For example, with four satellites
        /// all capable of transmitting to each other, there are 20 possible paths (all but one of them being invalid)
        /// from one satellite to another including paths like (a-b-c-d-a-b-c-d-b) which are clearly never used.
        /// If the maximum length is only 2, then there are a total of 6 paths (although one of them is invalid).
        /// </para>
        /// </remarks>
        /// <param name="transmitter">The object that starts the transmission along the link.</param>
        /// <param name="receiver">The object that receives the transmission along the link.</param>
        /// <param name="maximumLength">
        /// The maximum length of paths to check in the resulting AccessQuery.
        /// </param>
        /// <param name="links">The set of links that are used to transmit from the transmitter to the receiver.</param>
        /// <returns>
        /// An AccessQuery object that encapsulates the complete access query to find all of the
        /// different possible paths of objects from the transmitter to the receiver.
        /// </returns>
        /// <seealso cref="LinkGraph" />
        public static AccessQuery AnyPath<T>(IServiceProvider transmitter, IServiceProvider receiver, int maximumLength, IEnumerable<T> links)
            where T : IServiceProvider
        {
            // A new graph is built on every call from the given links only; nothing is kept
            // between calls.
            LinkGraph linkGraph = new LinkGraph();
            foreach(T link in links)
            {
                linkGraph.AddLink(link);
            }
            return AnyPath(transmitter, receiver, maximumLength, linkGraph);
        }

        /// <summary>
        /// Creates an AccessQuery that considers whether it's possible to transmit something from a transmitter
        /// to a receiver along any of the provided links.
        /// </summary>
        /// <remarks>
        /// This method is simply a convenience method that uses a LinkGraph internally.  This method
        /// correctly handles constraints on links and objects in the sense that if the constraint is a link
        /// constraint, then the link is checked.  But if the constraint is a single object constraint, then
        /// both ends of the link are checked since an object constraint may constrain movement on either link.
        /// </remarks>
        /// <param name="transmitter">The object that starts the transmission along the link.</param>
        /// <param name="receiver">The object that receives the transmission along the link.</param>
        /// <param name="linkGraph">The graph of all available links from transmitter to receiver.</param>
        /// <returns>
        /// An AccessQuery object that encapsulates the complete access query to find all of the
        /// different possible paths of objects from the transmitter to the receiver.
        /// </returns>
        /// <seealso cref="LinkGraph" />
        public static AccessQuery AnyPath(IServiceProvider transmitter, IServiceProvider receiver, LinkGraph linkGraph)
        {
            return AnyPath(transmitter, receiver, Int32.MaxValue, linkGraph);
        }

        /// <summary>
        /// Creates an AccessQuery that considers whether it's possible to transmit something from a transmitter
        /// to a receiver along any of the provided links.  This version allows specification of the maximum
        /// length of paths to check.
        /// </summary>
        /// <remarks>
        /// <para>
        /// This method is simply a convenience method that uses a LinkGraph internally.  This method
        /// correctly handles constraints on links and objects in the sense that if the constraint is a link
        /// constraint, then the link is checked.  But if the constraint is a single object constraint, then
        /// both ends of the link are checked since an object constraint may constrain movement on either link.
        /// </para><para>
        /// The maximum length of paths in this method allows limiting of all the potential query paths for both
        /// performance reasons and to match real world hardware constraints.  For example, with four satellites
        /// all capable of transmitting to each other, there are 20 possible paths (all but one of them being invalid)
        /// from one satellite to another including paths like (a-b-c-d-a-b-c-d-b) which are clearly never used.
        /// If the maximum length is only 2, then there are a total of 6 paths (although one of them is invalid).
        /// </para>
        /// </remarks>
        /// <param name="transmitter">The object that starts the transmission along the link.</param>
        /// <param name="receiver">The object that receives the transmission along the link.</param>
        /// <param name="maximumLength">
        /// The maximum length of paths to check in the resulting AccessQuery.
        /// </param>
        /// <param name="linkGraph">The graph of all available links from transmitter to receiver.</param>
        /// <returns>
        /// An AccessQuery object that encapsulates the complete access query to find all of the
        /// different possible paths of objects from the transmitter to the receiver.
        /// </returns>
        /// <seealso cref="LinkGraph" />
        public static AccessQuery AnyPath(IServiceProvider transmitter, IServiceProvider receiver, int maximumLength, LinkGraph linkGraph)
        {
            // Paths run from transmitter to receiver in the transmit direction. Each path lists
            // its points, objects and links alike, in path order.
            LinkPath[] paths = linkGraph.FindAllPaths(transmitter, receiver, LinkGraphDirection.Transmit, maximumLength);
            List<AccessQuery> pathQueries = new List<AccessQuery>();
            foreach(LinkPath path in paths)
            {
                List<AccessQuery> constraints = new List<AccessQuery>();
                foreach(IServiceProvider point in path)
                {
                    // A point with no constraints still gets an operand, an always-satisfied one,
                    // so every point of the path stays represented in the query.
                    AccessQuery pointQuery = FromObjectAllowNoConstraints(point);
                    if(pointQuery == null)
                    {
                        pointQuery = new AlwaysSatisfiedLinkConstraint(point);
                    }
                    constraints.Add(pointQuery);
                }
                // A path of one point needs no And wrapper.
                if(constraints.Count == 1)
                {
                    pathQueries.Add(constraints[0]);
                }
                else
                {
                    pathQueries.Add(new AccessQueryAnd(constraints));
                }
            }

            // With one path the result is that path's query itself. With no path at all, an Or
            // with no operands is returned.
            if(pathQueries.Count == 1)
            {
                return pathQueries[0];
            }
            return new AccessQueryOr(pathQueries);
        }

        /// <summary>
        /// Creates an AccessQueryAtLeastN that combines all of the access constraints into a single object.
        /// </summary>
        /// <include file='AccessDocs.xml' path='AccessQuery/AtLeastN/params[@name="n"]/*' />
        /// <include file='AccessDocs.xml' path='AccessQuery/operands/params[@name="queries"]/*' />
        /// <seealso cref="AccessQueryAtLeastN"/>
        public static AccessQueryAtLeastN AtLeastN(int n, params AccessQuery[] queries)
        {
            // The count n and the operands are passed on as given; this method checks neither.
            return new AccessQueryAtLeastN(n, queries);
        }

        /// <summary>
        /// Creates an AccessQueryAtMostN that combines all of the access constraints into a single object.
        /// </summary>
        /// <include file='AccessDocs.xml' path='AccessQuery/AtMostN/params[@name="n"]/*' />
        /// <include file='AccessDocs.xml' path='AccessQuery/operands/params[@name="queries"]/*' />
        /// <seealso cref="AccessQueryAtMostN"/>
        public static AccessQueryAtMostN AtMostN(int n, params AccessQuery[] queries)
        {
            return new AccessQueryAtMostN(n, queries);
        }

        /// <summary>
        /// Creates an AccessQueryExactlyN that combines all of the access constraints into a single object.
        /// </summary>
        /// <include file='AccessDocs.xml' path='AccessQuery/ExactlyN/params[@name="n"]/*' />
        /// <include file='AccessDocs.xml' path='AccessQuery/operands/params[@name="queries"]/*' />
        /// <seealso cref="AccessQueryExactlyN"/>
        public static AccessQueryExactlyN ExactlyN(int n, params AccessQuery[] queries)
        {
            return new AccessQueryExactlyN(n, queries);
        }

        /// <summary>
        /// Creates an AccessQueryAnd that combines all of the access constraints into a single object.
        /// </summary>
        /// <include file='AccessDocs.xml' path='AccessQuery/operands/params[@name="queries"]/*' />
        /// <seealso cref="AccessQueryAnd"/>
        public static AccessQueryAnd And(params AccessQuery[] queries)
        {
            return new AccessQueryAnd(queries);
        }

        /// <summary>
        /// Creates an AccessQueryOr that combines all of the access constraints into a single object.
        /// </summary>
        /// <include file='AccessDocs.xml' path='AccessQuery/operands/params[@name="queries"]/*' />
        /// <seealso cref="AccessQueryOr"/>
        public static AccessQueryOr Or(params AccessQuery[] queries)
        {
            return new AccessQueryOr(queries);
        }

        /// <summary>
        /// Creates an AccessQueryNot that combines all of the access constraints into a single object.
        /// </summary>
        /// <include file='AccessDocs.xml' path='AccessQuery/Not/params[@name="query"]/*' />
        /// <seealso cref="AccessQueryNot"/>
        [CSToJavaExclude("! operator will be named the same as this.")]
        public static AccessQueryNot Not(AccessQuery query)
        {
            return new AccessQueryNot(query);
        }
        #endregion Factory Methods
    }
}
