using System;
using System.Collections.Generic;
using VALLELOR.Foundation.Infrastructure;

namespace VALLELOR.Foundation.Platforms
{
    /// <summary>
    ///   Represents a collection of platforms.
    /// </summary>
    public class PlatformCollection : DefinitionalObjectCollection<Platform>
    {
        #region Public Events

        /// <summary>
        ///   Occurs whenever a platform is added to this collection.
        /// </summary>
        public event EventHandler<PlatformAddedEventArgs> PlatformAdded;

        /// <summary>
        ///   Occurs whenever a platform is removed from this collection.
        /// </summary>
        public event EventHandler<PlatformRemovedEventArgs> PlatformRemoved;

        #endregion

        #region Constructors

        /// <summary>
        ///   Initializes a new instance of the <see cref="PlatformCollection" /> class.  This constructor creates a new
        ///   collection that is initially empty.
        /// </summary>
        public PlatformCollection()
        {
        }

        /// <summary>
        ///   Initializes a new instance of the <see cref="PlatformCollection" /> class.  This constructor creates a new
        ///   collection that contains all of the platforms from the supplied collection.
        /// </summary>
        /// <param name="platformList">A list of platforms that will be contained within the new collection.</param>
        public PlatformCollection(IEnumerable<Platform> platformList)
        {
            // A null list throws at the foreach. Items go through Add, so duplicates are dropped
            // and each distinct platform raises PlatformAdded.
            foreach (Platform platform in platformList)
            {
                Add(platform);
            }
        }

        #endregion Constructors

        #region Constructors: Copy Constructor

        /// <summary>
        ///   Initializes a new instance of the <see cref="PlatformCollection" /> class as a clone of an
        ///   existing instance.
        /// </summary>
        /// <param name="existingInstance">An existing instance of the class from which to clone state.</param>
        /// <param name="context">The context in which the clone operation is being performed.</param>
        /// <exception cref="ArgumentNullException">existingInstance is a null reference.</exception>
        protected PlatformCollection(PlatformCollection existingInstance, CopyContext context)
            : base(existingInstance, context)
        {
        }

        #endregion Constructors: Copy Constructor

        #region Methods

        #region ICloneable Methods

        /// <summary>
        ///   Creates a cloned copy of this object.
        /// </summary>
        /// <param name="context">The context in which the clone operation is being performed.</param>
        public override object Clone(CopyContext context)
        {
            return new PlatformCollection(this, context);
        }

        #endregion ICloneable Methods

        #region DefinitionalObject Methods

        /// <summary>
        ///   Calculates the dependencies of an object derived from DefinitionalObjectCollection.
        /// </summary>
        /// <remarks>
        ///   This method should enumerate each definitional object used to define this object. Methods such as
        ///   <see cref="DefinitionalObject.DependencyEnumerator.EnumerateAnyObject(object)" />,
        ///   <see cref="DefinitionalObject.DependencyEnumerator.EnumerateWeak(DefinitionalObject.IDefinitionalObject)" />
        ///   and <see cref="DefinitionalObject.DependencyEnumerator.Enumerate(object[])" /> can be used.
        /// </remarks>
        /// <param name="enumerator">The enumerator being used to enumerate the dependencies.</param>
        protected override void EnumerateDependenciesOfDefinitionalObjectCollectionDerivedObject(DependencyEnumerator enumerator)
        {
        }

        /// <summary>
        ///   Computes the current definition hash code for an object derived from DefinitionalObjectCollection.
        /// </summary>
        /// <returns>The newly computed definition hash code.</returns>
        protected override int ComputeCurrentDefinitionHashCodeForDefinitionalObjectCollectionDerivedObject()
        {
            // Every PlatformCollection gets this same hash at this level; anything item-based is
            // left to the base class.
            return 503873704;
        }

        /// <summary>
        ///   Checks whether this instance has the same definition as the "other" instance of an object derived from DefinitionalObjectCollection.  This method performs all
        ///   normal tests to ensure the objects are equal except the reference Equals(object, object) test.
        /// </summary>
        /// <param name = "other">The object to compare against.</param>
        /// <returns>Whether this instance has the same definition as the "other" instance.</returns>
        protected override bool CheckForSameDefinition(DefinitionalObjectCollection<Platform> other)
        {
            var otherCast = other as PlatformCollection;
            // At this level, any other PlatformCollection counts as the same definition. Only the
            // runtime type is checked here.
            return otherCast != null;
        }

        #endregion DefinitionalObject Methods

        #region Collection Methods

        /// <summary>
        ///   Clears the items from this collection, causing the <see cref="PlatformRemoved" /> event to fire for each item.
        /// </summary>
        protected override void ClearItems()
        {
            // The removal events fire while the items are still in the collection, so handlers can
            // still see them. The list is emptied only afterwards.
            foreach (Platform platform in this)
            {
                OnPlatformRemoved(platform);
            }

            base.ClearItems();
        }

        /// <summary>
        ///   Inserts an item into this collection, causing the <see cref="PlatformAdded" /> event to fire for the item.
        ///   <para>
        ///     <b>Warning:</b> Any class deriving from this collection and overriding this method is responsible for firing
        ///     new version of the events with the appropriate references.
        ///   </para>
        /// </summary>
        /// <param name="index">The index at which to insert the specified item.</param>
        /// <param name="item">The object to insert in this collection.</param>
        /// <exception cref="ArgumentNullException">item is a null reference.</exception>
        protected override void InsertItem(int index, Platform item)
        {
            // We don't allow the same item to be added twice in this class
            if (!Contains(item))
            {
                // A platform already in the collection is ignored silently: no exception is thrown
                // and no event is raised. The event fires only after the insert has succeeded.
                base.InsertItem(index, item);
                OnPlatformAdded(item);
            }
        }

        /// <summary>
        ///   Removes the specified item from this collection, which causes the <see cref="PlatformRemoved" /> event to fire
        ///   for the item.
        /// </summary>
        /// <param name="index">The index of the object to remove.</param>
        /// <exception cref="ArgumentOutOfRangeException">index is outside the list's range.</exception>
        protected override void RemoveItem(int index)
        {
            // The item is captured before removal so the event can report it. The event fires
            // after the platform has left the collection.
            Platform platform = this[index];
            base.RemoveItem(index);
            OnPlatformRemoved(platform);
        }

        /// <summary>
        ///   Replaces an item in this collection at specified index with another, which causes
        ///   the <see cref="PlatformRemoved" /> and <see cref="PlatformAdded" />
        ///   events to fire for both of the items.
        /// </summary>
        /// <param name="index">The index of the object to replace.</param>
        /// <param name="item">The new object to place at the specified index.</param>
        /// <exception cref="ArgumentNullException">item is a null reference.</exception>
        /// <exception cref="ArgumentException">item is already contained in this collection.</exception>
        protected override void SetItem(int index, Platform item)
        {
            Platform oldPlatform = this[index];
            // If the base throws, no event fires. Assigning the same reference to its own slot is
            // treated as no change and raises nothing.
            base.SetItem(index, item);

            if (oldPlatform != item)
            {
                // Removed is raised before Added, so handlers see the old platform leave before
                // the new one arrives.
                OnPlatformRemoved(oldPlatform);
                OnPlatformAdded(item);
            }
        }

        /// <summary>
        ///   Fires the <see cref="PlatformAdded" /> event.
        /// </summary>
        /// <param name="platform">The platform that was added.</param>
        protected void OnPlatformAdded(Platform platform)
        {
			// The handler is copied to a local so that an unsubscribe between the null check and
			// the call cannot cause a null invocation.
			var handler = PlatformAdded;
		    if (handler != null)
		    { 
				handler(this, new PlatformAddedEventArgs(platform));
			}
        }

        /// <summary>
        ///   Fires the <see cref="PlatformRemoved" /> event.
        /// </summary>
        /// <param name="platform">The platform that was removed.</param>
        protected void OnPlatformRemoved(Platform platform)
        {
			// Same local copy as in OnPlatformAdded, for the same reason.
			var handler = PlatformRemoved;
		    if (handler != null)
		    {
				handler(this, new PlatformRemovedEventArgs(platform));
			}
        }

        #endregion Collection Methods

        #endregion Methods
    }
}
