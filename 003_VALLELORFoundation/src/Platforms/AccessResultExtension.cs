using System;
using VALLELOR.Foundation.Access;
using VALLELOR.Foundation.Infrastructure;

namespace VALLELOR.Foundation.Platforms
{
    /// <summary>
    /// Gets and sets the <see cref="AccessQueryResult"/> that is associated to
    /// the <see cref="ServiceProvider"/> in which this <see cref="ObjectExtension"/>
    /// is a member.
    /// </summary>
    /// <threadsafety static="true" instance="false"/>
    public class AccessResultExtension : ObjectExtension,
                                         IAccessResultService
    {
        /// <summary>
        /// The result is stored by reference; two extensions holding equivalent results compare as
        /// the same definition.
        /// </summary>
        private AccessQueryResult m_access;

        /// <summary>
        /// <see cref="IAccessResultService.AccessResult"/>
        /// </summary>
        public AccessQueryResult AccessResult
        {
            // The getter and setter back IAccessResultService, so a service provider holding this
            // extension exposes the stored result through that service.
            get { return m_access; }
            set
            {
                // Setting is blocked after freezing because a frozen extension may already be
                // hashed or compared by its definition.
                ThrowIfFrozen();
                m_access = value;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AccessResultExtension"/> class.
        /// </summary>
        public AccessResultExtension()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AccessResultExtension"/> class.
        /// </summary>
        /// <param name="access"> The <see cref="AccessQueryResult"/>.</param>
        public AccessResultExtension(AccessQueryResult access)
        {
            // Null is allowed; the stored result simply stays empty until assigned.
            m_access = access;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AccessResultExtension"/> class from an existing instance.
        /// </summary>
        /// <param name="existingInstance">The existing instance to copy.</param>
        /// <param name="context">Contextual information about the copy operation, primarily for performance enhancement.  Providing <c>null</c> indicates that no context is available.</param>
        /// <remarks>
        /// This method provides the basic copy operation.  Derived classes should follow the copy constructor pattern defined for this class -
        /// implement a single, <c>protected</c> copy constructor that takes an instance of the derived class.  In the constructor, call the
        /// base class's <em>protected</em> constructor.  Finally, override the <see cref="DefinitionalObject.Clone"/> method
        /// to call the derived class's <em>public</em> copy constructor.
        /// </remarks>
        protected AccessResultExtension(AccessResultExtension existingInstance,
            CopyContext context)
            : base(existingInstance, context)
        {
            // If the result object is copied in the same operation, the clone refers to that copy;
            // otherwise the context decides which reference is kept.
            m_access = context.UpdateReference(existingInstance.m_access);
        }

        /// <summary>
        /// Creates a copy of this instance.
        /// </summary>
        /// <param name="context">Contextual information about the copy operation, primarily for performance enhancement.  Providing <c>null</c> indicates that no context is available.</param>
        /// <returns>A copy of this instance.</returns>
        public override object Clone(CopyContext context)
        {
            // Clone always goes through the copy constructor so the context can remap the stored
            // result.
            return new AccessResultExtension(this, context);
        }

        /// <summary>
        /// Enumerates the dependencies of this instance.
        /// </summary>
        /// <param name="enumerator">The enumerator to provide the dependencies to.</param>
        protected override void EnumerateDependenciesOfObjectExtensionDerivedObject(
            DependencyEnumerator enumerator)
        {
        }

        /// <summary>
        /// Computes the current definition hash code for this instance.
        /// </summary>
        /// <returns>The current definition hash code for this instance.</returns>
        protected override int ComputeCurrentDefinitionHashCodeForObjectExtensionDerivedObject()
        {
            // The seed sets this type's hash apart from other extensions; the result's definition
            // hash makes equal results hash alike.
            return HashCode.Combine(821424437,
                                    DefinitionalObject.GetDefinitionHashCode(m_access));
        }

        /// <summary>
        /// Check the object for definitional equivalence on a type-specific basis.
        /// That is, the equivalence comparison has already ensured that
        /// the other object's type is the same type as this object's type,
        /// so this method should do the rest of the comparison.
        /// </summary>
        /// <param name="other">the object to check for equivalence.
        /// <c>Null</c> is an valid input, and implementations do not have to check for this case.</param>
        /// <returns>
        /// <c>True</c> if this object is definitionally equivalent on a type-specific basis;
        /// <c>false</c> otherwise.
        /// </returns>
        protected override bool CheckForSameDefinition(ObjectExtension other)
        {
            // The cast gives null for any other type, making the whole test false before the
            // result is compared.
            AccessResultExtension otherAccessResultExtensions = other as AccessResultExtension;
            // Equivalence rests only on the stored result, matching what the hash code includes.
            return otherAccessResultExtensions != null &&
                DefinitionalObject.AreSameDefinition(m_access, otherAccessResultExtensions.m_access);
        }
    }
}
