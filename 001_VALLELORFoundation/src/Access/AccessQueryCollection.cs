using VALLELOR.Foundation.Infrastructure;

namespace VALLELOR.Foundation.Access
{
    /// <summary>
    /// Represents a collection of <see cref="AccessQuery"/> objects.
    /// </summary>
    public class AccessQueryCollection : DefinitionalObjectCollection<AccessQuery>
    {
        /// <summary>
        /// Initializes a new <see cref="AccessQueryCollection"/> instance.
        /// </summary>
        public AccessQueryCollection()
        {
        }

        /// <summary>
        /// Initializes a new <see cref="AccessQueryCollection"/> instance as a copy of an existing instance.
        /// </summary>
        /// <param name="existingInstance">The existing instance from which to copy.</param>
        /// <param name="context">The <see cref="CopyContext"/> instance holding the context for the copy operation.</param>
        /// <remarks>This constructor performs a deep copy, so all properties which themselves are reference types are copied recursively.
        /// However, this constructor does not recursively call the <see cref="DefinitionalObject.Freeze"/> method on dependent objects.</remarks>
        protected AccessQueryCollection(AccessQueryCollection existingInstance, CopyContext context)
            : base(existingInstance, context)
        {
        }

        /// <summary>
        /// Creates a deep copy of this instance, such that the new instance shares
        /// no child objects with this instance. Any dependencies on other objects
        /// is also cloned.
        /// </summary>
        /// <param name="context">The <see cref="CopyContext"/> object used to manage the copy operation.</param>
        /// <returns>
        /// The copy of this instance.  The dynamic type of the returned value will be the same as the instance on which
        /// this method is called.
        /// </returns>
        public override object Clone(CopyContext context)
        {
            return new AccessQueryCollection(this, context);
        }
        
        /// <summary>
        /// Does nothing because there are no dependencies for this kind of definitional object collection.
        /// </summary>
        /// <param name="enumerator">The <see cref="DependencyEnumerator"/> to use for the enumeration.</param>
        protected override void EnumerateDependenciesOfDefinitionalObjectCollectionDerivedObject(DependencyEnumerator enumerator)
        {}
        
        /// <summary>
        /// Computes the hash code for this kind of definitional object collection.
        /// </summary>
        /// <returns>Returns an arbitrarily chosen hash code</returns>
        protected override int ComputeCurrentDefinitionHashCodeForDefinitionalObjectCollectionDerivedObject()
        {
            // A single constant keeps this consistent with CheckForSameDefinition, which treats
            // any two AccessQueryCollection instances alike at this level.
            return 261537010;
        }
        
        /// <summary>
        /// Determines whether this instance has the same definition as another instance.
        /// </summary>
        /// <param name="other">The other instance.</param>
        /// <returns>
        ///   <c>true</c> if this instance has the same definition as the <paramref name="other"/> instance; otherwise, <c>false</c>.
        /// </returns>
        protected override bool CheckForSameDefinition(DefinitionalObjectCollection<AccessQuery> other)
        {
            var o = other as AccessQueryCollection;
            // Only the type is compared here. Derived instances pass the check as well.
            return o != null;
        }
    }
}
