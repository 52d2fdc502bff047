using VALLELOR.Foundation.Access;
using VALLELOR.Foundation.Infrastructure;

namespace VALLELOR.Foundation.Platforms
{
    /// <summary>
    /// Extension to the <c>Platform</c> type containing access constraints that must be met
    /// for a <see cref="PlatformPair"/> to have an <see cref="AccessCondition"/>.
    /// </summary>
    public class AccessConstraintsExtension : ObjectExtension, IAccessConstraintsService
    {
        /// <summary>
        /// Starts as an empty collection, so the parameterless and single-constraint constructors
        /// always have a collection to fill.
        /// </summary>
        private AccessConstraintCollection m_constraints = new AccessConstraintCollection();

        /// <summary>
        /// Collection of constraints.
        /// </summary>
        public AccessConstraintCollection Constraints
        {
            get { return m_constraints; }
        }

        #region Constructors

        /// <summary>
        /// Parameterless constructor.
        /// </summary>
        public AccessConstraintsExtension()
        {
        }

        /// <summary>
        /// Constructor that takes one access constraint.
        /// </summary>
        /// <param name="singleConstraint">The constraint added to the collection.</param>
        public AccessConstraintsExtension(AccessConstraint singleConstraint)
        {
            m_constraints.Add(singleConstraint);
        }

        /// <summary>
        /// Constructor that takes an access constraint collection.
        /// </summary>
        /// <param name="constraints">The constraint collection.</param>
        public AccessConstraintsExtension(AccessConstraintCollection constraints)
        {
            // The caller's collection is stored as given, not copied, so later changes the caller
            // makes to it are seen by this extension.
            m_constraints = constraints;
        }
        #endregion

        #region ICloneable

        /// <summary>
        /// Initializes a new instance of the <c>AccessConstraintsExtension</c> class as a copy
        /// of an existing object.
        /// </summary>
        /// <param name="existingInstance">The existing object to be copied.</param>
        /// <param name="context">The <see cref="VALLELOR.Foundation.Infrastructure.CopyContext"/> object to keep track of the copied
        /// object's references(pointers). Can't be null.</param>
        protected AccessConstraintsExtension(AccessConstraintsExtension existingInstance, CopyContext context)
            : base(existingInstance, context)
        {
            foreach (AccessConstraint constraint in existingInstance.Constraints)
            {
                // Each constraint is remapped through the context and added to the fresh
                // collection made by the field initializer, so the copy never shares the
                // original's collection object.
                m_constraints.Add(context.UpdateReference(constraint));
            }
        }

        /// <inheritdoc />
        public override object Clone(CopyContext context)
        {
            return new AccessConstraintsExtension(this, context);
        }
        #endregion

        #region DefinitionalObject Overrides

        /// <inheritdoc />
        protected override void EnumerateDependenciesOfObjectExtensionDerivedObject(DependencyEnumerator enumerator)
        {
            enumerator.Enumerate(m_constraints);
        }

        /// <inheritdoc />
        protected override int ComputeCurrentDefinitionHashCodeForObjectExtensionDerivedObject()
        {
            // The seed constant separates this type's hash from other extensions; the constraints
            // contribute through their definition hash.
            return HashCode.Combine(-25236986,
                                    GetDefinitionHashCode(m_constraints));
        }

        /// <inheritdoc />
        protected override bool CheckForSameDefinition(ObjectExtension other)
        {
            AccessConstraintsExtension otherAsThis = other as AccessConstraintsExtension;
            return (otherAsThis != null) &&
                AreSameDefinition(m_constraints, otherAsThis.m_constraints);
        }
        #endregion
    }
}
