using VALLELOR.Foundation.Infrastructure;
using System;

namespace VALLELOR.Foundation.Access
{
    /// <summary>
    /// Represents a collection of <see cref="AccessConstraint" /> objects.
    /// </summary>
    public class AccessConstraintCollection : DefinitionalObjectCollection<AccessConstraint>
    {
        #region Events
        /// <summary>
        /// Event raised when a constraint is added to this collection.
        /// </summary>
        public event EventHandler<ConstraintAddedEventArgs> ConstraintAdded;

        /// <summary>
        /// Event raised when a constraint is removed from this collection.
        /// </summary>
        public event EventHandler<ConstraintRemovedEventArgs> ConstraintRemoved;
        #endregion

        #region Public Methods
        /// <summary>
        /// Initializes a new instance of the <see cref="AccessConstraintCollection" /> class that is empty.
        /// </summary>
        public AccessConstraintCollection()
        {
        }
        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="AccessConstraintCollection" /> class as a shallow copy of an
        /// existing instance.
        /// </summary>
        /// <param name="existingInstance">
        /// The existing <see cref="AccessConstraintCollection" /> instance to copy.
        /// </param>
        /// <param name="context">
        /// A <see cref="CopyContext" /> that provides information about the shallow copy.
        /// </param>
        protected AccessConstraintCollection(AccessConstraintCollection existingInstance, CopyContext context)
            : base(existingInstance, context)
        {
        }

        #region DefinitionalObject Overrides
        /// <summary>
        /// Creates a deep copy of this instance.
        /// </summary>
        /// <returns>A new object that is a deep copy of the current instance.</returns>
        public override object Clone(CopyContext context)
        {
            // No copyContainedObjects flag is passed, so constraints are shared with the source
            // unless the context already maps them to copies.
            return new AccessConstraintCollection(this, context);
        }

        /// <summary>
        /// Enumerates all of the known dependent objects, other than this instance and those in
        /// the base class chain (which are enumerated elsewhere).
        /// </summary>
        /// <param name="enumerator">
        /// The <c>DependencyEnumerator</c> that will receive all of the dependencies of this object.
        /// </param>
        protected override void EnumerateDependenciesOfDefinitionalObjectCollectionDerivedObject(DependencyEnumerator enumerator)
        {
        }

        /// <summary>
        /// Generate a hash code value for the properties specific to this derived class.
        /// </summary>
        /// <returns>computed hash code</returns>
        /// <remarks>
        /// Derived classes must implement this method, and must include the
        /// base hash code value (computed by the base class) into the computation of the returned hash code.
        /// </remarks>
        protected override int ComputeCurrentDefinitionHashCodeForDefinitionalObjectCollectionDerivedObject()
        {
            // Hash seed for this type, used in place of the base class seed.
            return 0x3663BC66;
        }

        /// <summary>
        /// Check to see if the given collection has all the same data is this instance.  This is called
        /// by <see cref="IsSameDefinition(object)" />.  This method is overridden by
        /// any class that derives from ConstraintCollection.  You do not need to check the data in
        /// the base classes before checking your own data.  All of the data in the base class
        /// will be checked before this method is called.
        /// </summary>
        /// <param name="other">The other collection to check.</param>
        /// <returns>True if the data in the other object is the same as this one, false otherwise.</returns>
        protected override bool CheckForSameDefinition(DefinitionalObjectCollection<AccessConstraint> other)
        {
            // Only another AccessConstraintCollection can match. A plain
            // DefinitionalObjectCollection holding the same constraints is not the same
            // definition.
            return !Object.ReferenceEquals(other as AccessConstraintCollection, null);
        }
        #endregion DefinitionalObject Overrides

        #region Events Handlers
        /// <summary>
        /// Removes all elements from the <see cref="System.Collections.ObjectModel.Collection{T}"/>.
        /// </summary>
        protected override void ClearItems()
        {
            // Removal events are raised for each constraint while it is still in the collection,
            // before the base clears it.
            foreach (AccessConstraint constraint in this)
            {
                OnConstraintRemoved(constraint);
            }

            base.ClearItems();
        }

        /// <summary>
        /// Inserts an element into the <see cref="System.Collections.ObjectModel.Collection{T}"/> at the specified index.
        /// </summary>
        /// <param name="index">The zero-based index at which <c>item</c> should be inserted.</param>
        /// <param name="item">The object to insert. The value can be <c>null</c> for reference types.</param>
        /// <exception cref="System.ArgumentOutOfRangeException"><c>index</c> is less than zero.-or- <c>index</c> is greater than <see cref="System.Collections.ObjectModel.Collection{T}.Count"/>.</exception>
        protected override void InsertItem(int index, AccessConstraint item)
        {
            // The base call runs first, so a frozen collection throws before ConstraintAdded is
            // raised.
            base.InsertItem(index, item);
            OnConstraintAdded(item);
        }

        /// <summary>
        /// Removes the element at the specified index of the <see cref="System.Collections.ObjectModel.Collection{T}"/>.
        /// </summary>
        /// <param name="index">The zero-based index of the element to remove.</param>
        /// <exception cref="System.ArgumentOutOfRangeException"><c>index</c> is less than zero.-or- <c>index</c> is greater than <see cref="System.Collections.ObjectModel.Collection{T}.Count"/>.</exception>
        protected override void RemoveItem(int index)
        {
            // Captured before removal, since the index no longer refers to this constraint
            // afterwards.
            AccessConstraint constraint = this[index];
            base.RemoveItem(index);
            OnConstraintRemoved(constraint);
        }

        /// <summary>
        /// Replaces the element at the specified index.
        /// </summary>
        /// <param name="index">The zero-based index of the element to replace.</param>
        /// <param name="item">The new value for the element at the specified index. The value can be <c>null</c> for reference types.</param>
        /// <exception cref="System.ArgumentOutOfRangeException"><c>index</c> is less than zero.-or- <c>index</c> is greater than <see cref="System.Collections.ObjectModel.Collection{T}.Count"/>.</exception>
        protected override void SetItem(int index, AccessConstraint item)
        {
            AccessConstraint constraint = this[index];
            base.SetItem(index, item);
            // Replacing a constraint with the same instance raises no events. Otherwise the
            // removal is reported before the addition.
            if (!Object.ReferenceEquals(constraint, item))
            {
                OnConstraintRemoved(constraint);
                OnConstraintAdded(item);
            }
        }

        private void OnConstraintAdded(AccessConstraint constraint)
        {
            // The handler is read into a local so that a handler unsubscribing between the null
            // check and the call cannot lead to a call on null.
            EventHandler<ConstraintAddedEventArgs> handler = ConstraintAdded;
            if (handler != null)
            {
                handler(this, new ConstraintAddedEventArgs(constraint));
            }
        }

        private void OnConstraintRemoved(AccessConstraint constraint)
        {
            EventHandler<ConstraintRemovedEventArgs> handler = ConstraintRemoved;
            if (handler != null)
            {
                handler(this, new ConstraintRemovedEventArgs(constraint));
            }
        }        
        #endregion
    }
}
