using System.Collections.Generic;
using VALLELOR.Foundation.Infrastructure;

namespace VALLELOR.Foundation.Platforms
{
    /// <summary>
    ///  A collection of Platform objects that are children of a parent platform. 
    /// </summary>
    public class ChildPlatformCollection
        : PlatformCollection
    {
        Platform m_parent;

        /// <summary>
        /// Initializes a new instance of the <see cref="ChildPlatformCollection"/> class.
        /// </summary>
        /// <param name="parent">The platform to own this collection.</param>
        public ChildPlatformCollection(Platform parent)
        {
            // The parent becomes the Parent of every platform added to this collection.
            m_parent = parent;
        }

        /// <summary>
        /// Initializes a new ChildPlatformCollection as a copy of an existing one.
        /// </summary>
        /// <param name="existingInstance">The ChildPlatformCollection to duplicate.</param>
        /// <param name="context">The CopyContext for the copy operation.</param>
        protected ChildPlatformCollection(ChildPlatformCollection existingInstance, CopyContext context)
            :base(existingInstance, context)
        {
            // The parent must be remapped before the loop so the children point at the copied
            // parent.
            m_parent = context.UpdateReference(existingInstance.m_parent);

            // Item added to collection notifies item that it now belongs there, 
            //  must reset this relationship now that the item is cloned.
            foreach (Platform platform in this)
                platform.Parent = m_parent;
        }

        /// <summary>
        /// Returns a copy of this ChildPlatformCollection.
        /// </summary>
        public override object Clone(CopyContext context)
        {
            return new ChildPlatformCollection(this, context);
        }

        /// <summary>
        /// Enumerates the dependencies.
        /// </summary>
        /// <param name="enumerator">The enumerator.</param>
        protected override void EnumerateDependenciesOfDefinitionalObjectCollectionDerivedObject(DependencyEnumerator enumerator)
        {
            enumerator.Enumerate(m_parent);
        }

        /// <summary>
        /// Computes the current definition hash code for the
        /// DefinitionalObjectCollection-derived portion of this object.
        /// </summary>
        /// <returns>The definition hash code</returns>
        protected override int ComputeCurrentDefinitionHashCodeForDefinitionalObjectCollectionDerivedObject()
        {
            // The parent does not feed the hash, since CheckForSameDefinition does not compare it.
            return 1258444747;
        }

        /// <summary>
        /// Determines if the two DefinitionalObjectCollection objects are the same.
        /// </summary>
        /// <param name="other">The other DefinitionalObjectCollection.</param>
        /// <returns>Whether the arguments are the same.</returns>
        protected override bool CheckForSameDefinition(DefinitionalObjectCollection<Platform> other)
        {
            ChildPlatformCollection otherPlatformCollection = other as ChildPlatformCollection;
            // Any two child collections count as the same; the parent and the items are not
            // compared here.
            return (otherPlatformCollection != null);
        }

        /// <summary>
        /// Adds the platform to the collection, ensuring a tree structure.
        /// </summary>
        protected override void InsertItem(int index, Platform item)
        {
            // If the child isn't unique in the tree then reparent it.
            if (item.Parent != null && !object.ReferenceEquals(item.Parent, m_parent))
                item.Parent.Children.Remove(item);
            // The old parent link is removed first so the platform is never listed under two
            // parents.
            base.InsertItem(index, item);
			// Parent is set after insertion, so the item is already in the list when the parent
			// changes.
			item.Parent = m_parent;
        }

        /// <summary>
        /// Removes the platform from the collection, ensuring a tree structure.
        /// </summary>
        protected override void RemoveItem(int index)
        {
            // The child is read before removal because the index is invalid afterward.
            Platform removedChild = this[index];
            base.RemoveItem(index);
            // Clearing the parent keeps a removed platform from still pointing at this
            // collection's owner.
            removedChild.Parent = null;
        }

        /// <summary>
        /// Sets the platform to the collection, ensuring a tree structure.
        /// </summary>
        protected override void SetItem(int index, Platform item)
        {
            Platform removedChild = this[index];
        	// If the child isn't unique in the tree then reparent it.
            if (item.Parent != null && !object.ReferenceEquals(item, removedChild))
                item.Parent.Children.Remove(item);

            // The removal shifts the replaced child's index if the item came from this collection.
            base.SetItem(IndexOf(removedChild), item);
			// The replaced child loses its parent before the new item gains it.
			removedChild.Parent = null;
			item.Parent = m_parent;
        }

        /// <summary>
        /// Clear the platform collection, ensuring a tree structure.
        /// </summary>
        protected override void ClearItems()
        {
            // Parents are cleared before the list is emptied, while the items can still be
            // enumerated.
            foreach (Platform child in this)
                child.Parent = null;
            base.ClearItems();
        }
    }
}
