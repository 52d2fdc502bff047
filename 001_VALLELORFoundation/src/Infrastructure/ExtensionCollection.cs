using System;

namespace VALLELOR.Foundation.Infrastructure
{
    /// <summary>
    /// A collection of <see cref="ObjectExtension"/> instances for an <see cref="ExtensibleObject"/>.
    /// </summary>
    public class ExtensionCollection : DefinitionalObjectCollection<ObjectExtension>
    {
        // The extensible object that owns this collection.
        private readonly ExtensibleObject m_owner;

        /// <summary>
        /// Gets the object that owns this collection of extensions.
        /// </summary>
        /// <value>The object that owns this collection.</value>
        public ExtensibleObject Owner
        {
            get { return m_owner; }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ExtensionCollection"/> class.
        /// </summary>
        /// <param name="owner">The extensible object that owns this collection.</param>
        /// <exception cref="System.ArgumentNullException"><paramref name="owner"/> is <see langword="null"/>.</exception>
        public ExtensionCollection(ExtensibleObject owner)
        {
            // A null owner is rejected here. The protected parameterless constructor still leaves
            // Owner null, and the insert and replace rules below handle that case.
            if (owner == null)
            {
                throw new ArgumentNullException(nameof(owner));
            }
            m_owner = owner;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ExtensionCollection"/> class.
        /// </summary>
        protected ExtensionCollection()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ExtensionCollection"/> instance to be a copy of an existing instance.
        /// </summary>
        /// <param name="existingInstance">The existing instance to copy.</param>
        /// <param name="context">The context to use when copying the instance.</param>
        protected ExtensionCollection(ExtensionCollection existingInstance, CopyContext context)
            : base(existingInstance, context, true)
        {
            // The owner is remapped through the context first. That lets the extensions placed in
            // this collection by the base constructor be pointed at the copied owner rather than
            // the original one.
            m_owner = context.UpdateReference(existingInstance.m_owner);

            // Now that we have updated the owner, fix all of our children's owner references.
            foreach (ObjectExtension extension in this)
            {
                // Every extension in the copy gets the remapped owner. Without this loop they
                // would still name the owner they had before copying.
                extension.Owner = Owner;
            }
        }

        /// <summary>
        /// Creates a duplicate of this instance.
        /// </summary>
        /// <param name="context">
        /// A context object that indicates how copying should be done. Warning: Not all object
        /// copying will work properly with every possible CopyContext. Please see the documentation
        /// for the various CopyContext objects, such as CopyForAnotherThread.
        /// </param>
        /// <returns>
        /// A copy of this instance. The returned value is typed as object and can be cast back to
        /// what ever type of object is being copied.
        /// </returns>
        public override object Clone(CopyContext context)
        {
            return new ExtensionCollection(this, context);
        }

        /// <summary>
        /// Enumerate dependencies -- that is, component parts of this object that are also
        /// DefinitionalObjects -- for a type derived from DefinitionalObjectCollection.
        /// </summary>
        /// <remarks>
        /// This method should call enumerator.Enumerate(item) once for each component part of this
        /// object. The ordering of the parts should not change once it has been defined for a class.
        /// In addition, if there are any important flags (beyond the definition) that should be used
        /// to differentiate between instances, these flags should also be enumerated with additional
        /// calls to enumerator.Enumerate.
        /// </remarks>
        /// <param name="enumerator">The enumerator to use to enumerate dependencies.</param>
        protected override void EnumerateDependenciesOfDefinitionalObjectCollectionDerivedObject(DependencyEnumerator enumerator)
        {
            // Note that we do not enumerate the extensions themselves since doing so
            // will cause infinite recursion. Each extension enumerates its owner.
            enumerator.Enumerate(m_owner);
        }

        /// <summary>
        /// Computes the new definition hash code for this instance, which identifies the
        /// hash code for this instance, without considering anything except for the current
        /// hash code. For performance reasons, it is best to determine the hash code
        /// simply by combining the hash codes of everything that has been enumerated
        /// in EnumerateDependencies.
        /// </summary>
        /// <returns>An integer that can be used to combine with other hash codes.</returns>
        protected override int
            ComputeCurrentDefinitionHashCodeForDefinitionalObjectCollectionDerivedObject()
        {
            // The owner does not feed the hash, since CheckForSameDefinition does not compare it
            // (the owner compares itself, and each extension compares its owner). The integer is a
            // fixed per-type seed; the base class combines the items after it.
            return 802695068;
        }

        /// <summary>
        /// When overridden in a derived class, determines whether or not another <see cref="DefinitionalObjectCollection{TypeInCollection}"/>
        /// is the same definition as this instance.
        /// </summary>
        /// <param name="other">The other definitional object collection to compare.</param>
        /// <returns>
        /// Returns <see langword="true" /> if the two definitional object collections are the same definition;
        /// otherwise <see langword="false" />. The method should only return <see langword="true" />
        /// if it can guarantee that the definitions are the same.
        /// </returns>
        /// <remarks>
        /// This method might be given another definitional object collection that cannot be compared
        /// safely with this one, for example because it is of an unexpected (but still derived)
        /// type. It is the responsibility of this method to check appropriately and 
        /// return <see langword="false" /> if the other definitional object collection instance 
        /// cannot be compared safely with this one.  Also, this method may assume that if
        /// its method is ever called that "other" is not <see langword="null" />
        /// </remarks>
        protected override bool CheckForSameDefinition(DefinitionalObjectCollection<ObjectExtension> other)
        {
             // Only the type is compared in this method. The owner and the items are not examined
             // here.
             return (other is ExtensionCollection);
        }

        /// <summary>
        /// Gets the first extension in this collection that is of a given type.
        /// </summary>
        /// <typeparam name="T">The type of the extension being sought.</typeparam>
        /// <returns>The extension in this collection that is of type T, or <see langword="null"/> if there is no extension of type T in this collection.</returns>
        public T GetByType<T>()
            where T : class
        {
            // Returns the first match in collection order, so if two extensions are of type T, the
            // earlier one wins. An empty collection returns null.
            foreach (ObjectExtension extension in this)
            {
                var t = extension as T;
                if (t != null)
                {
                    return t;
                }
            }
            return null;
        }

        /// <summary>
        /// Removes all extensions from this collection, clearing their owner.
        /// </summary>
        protected override void ClearItems()
        {
            // Checked before any owner is touched, so a frozen collection leaves its extensions'
            // owners intact.
            ThrowIfFrozen();
            // Owners are cleared before the base call because the collection is empty afterwards
            // and its extensions could no longer be reached.
            foreach (ObjectExtension extension in this)
            {
                extension.Owner = null;
            }
            base.ClearItems();
        }

        /// <summary>
        /// Inserts an extension into this collection and sets its owner.
        /// </summary>
        /// <param name="index">The index to use to insert the item.</param>
        /// <param name="item">The object to insert.</param>
        protected override void InsertItem(int index, ObjectExtension item)
        {
            ThrowIfFrozen();
            // An extension that already belongs to this same owner may be inserted again. When
            // this collection has no owner, the check is skipped and the extension's owner becomes
            // null.
            if (item.Owner != null && Owner != null && !ReferenceEquals(item.Owner, Owner))
            {
                throw new InvalidOperationException(CoreLocalization.ExtensionCannotBeAddedToMultipleObjects);
            }
            item.Owner = Owner;
            base.InsertItem(index, item);
        }

        /// <summary>
        /// Removes the extension at the given index from this collection, clearing its owner.
        /// </summary>
        /// <param name="index">The index to use to remove the item.</param>
        protected override void RemoveItem(int index)
        {
            ThrowIfFrozen();
            // Read through the indexer before the base removal, since nothing is left at this
            // index afterwards. An out-of-range index throws here before any owner changes.
            this[index].Owner = null;
            base.RemoveItem(index);
        }

        /// <summary>
        /// Replaces the extension at the given index, updating the owners of the old and new extensions.
        /// </summary>
        /// <param name="index">The index to use to set the item.</param>
        /// <param name="item">The object to set.</param>
        protected override void SetItem(int index, ObjectExtension item)
        {
            ThrowIfFrozen();
            // When this collection has no owner, any extension that already has an owner is
            // rejected here.
            if (item.Owner != null && !ReferenceEquals(item.Owner, Owner))
            {
                throw new InvalidOperationException(CoreLocalization.ExtensionCannotBeAddedToMultipleObjects);
            }

            // The old extension is cleared before the new one is set. Passing the extension
            // already at this index therefore ends with its owner restored; the reverse order
            // would leave it null.
            this[index].Owner = null;
            item.Owner = Owner;
            base.SetItem(index, item);
        }
    }
}
