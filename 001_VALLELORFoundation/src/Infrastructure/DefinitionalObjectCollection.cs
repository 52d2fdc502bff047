using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace VALLELOR.Foundation.Infrastructure
{
    /// <summary>
    /// Represents a collection that is a <see cref="IDefinitionalObject" />.
    /// This class is a strongly-typed list of objects that can be accessed by index,
    /// which provides methods to search, sort, and manipulate lists.
    /// </summary>
    /// <typeparam name="T">
    /// The <see cref="System.Type"/> of objects to store in the collection.
    /// This type should be a reference type.
    /// </typeparam>
    /// <seealso cref="System.Collections.ObjectModel.Collection{T}" />
    public class DefinitionalObjectCollection<T> : Collection<T>, ICloneWithContext, IFreezable, IEquatableDefinition, IEnumerateDependencies
         where T : class
    {
        #region Fields
        /// <summary>
        /// Guards the one-time computation of m_hashCode. It also lets a copy wait for a hash that
        /// is still being computed on its source.
        /// </summary>
        private readonly object m_lockObj = new object();       // A lock object that is used when getting the hashCode.
        private bool m_isFrozen;                                // Indicates whether or not the object has been frozen.
        /// <summary>
        /// 0 means not yet computed and 1 means a computation is in progress; any other value is
        /// the cached hash.
        /// </summary>
        private int m_hashCode;                                 // The computed hashCode for this collection
        #endregion

        #region Properties
        /// <summary>
        /// Gets a value indicating whether this collection has been frozen.
        /// </summary>
        public bool IsFrozen
        {
            get
            {
                return m_isFrozen;
            }
        }
        #endregion

        #region Construction
        /// <summary>
        /// Initializes a new instance of the <see cref="DefinitionalObjectCollection{T}"/> class that is empty.
        /// </summary>
        public DefinitionalObjectCollection()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DefinitionalObjectCollection{T}"/> class as a
        /// wrapper for the elements in the specified IList.  A copy is NOT made of the IList.  Instead
        /// the new collection wraps the existing list.  This also means that values added to and
        /// removed from the collection will also be immediately added and removed from the underlying
        /// IList.
        /// </summary>
        /// <param name="list">The IList that should be used as the source of elements.</param>
        public DefinitionalObjectCollection(IList<T> list)
            : base(list)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DefinitionalObjectCollection{T}" /> class as a shallow copy of a
        /// existing instance.
        /// </summary>
        /// <param name="existingInstance">
        /// The existing <see cref="DefinitionalObjectCollection{T}" /> instance to copy.
        /// </param>
        /// <param name="context">
        /// A <see cref="CopyContext" /> that provides information about the shallow copy.
        /// </param>
        protected DefinitionalObjectCollection(DefinitionalObjectCollection<T> existingInstance, CopyContext context)
            : this(existingInstance, context, false)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DefinitionalObjectCollection{T}" /> class as a shallow copy of a
        /// existing instance.
        /// </summary>
        /// <param name="existingInstance">
        /// The existing <see cref="DefinitionalObjectCollection{T}" /> instance to copy.
        /// </param>
        /// <param name="context">
        /// A <see cref="CopyContext" /> that provides information about the shallow copy.
        /// </param>
        /// <param name="copyContainedObjects">
        /// If <c>true</c>, each contained object will also be cloned into the context.  If the
        /// contained object is null, no cloning will be performed.  If the contained object is not
        /// null, the context is checked first to see if a copy has to be made, and if not, then
        /// <see cref="ICloneWithContext.Clone" /> will be called on the contained object.
        /// </param>
        /// <remarks>
        /// <para>
        /// If copyContainedObjects is passed in as <c>true</c>, all of the contained objects in this
        /// collection are assumed to implement <see cref="ICloneWithContext" />.  If one of the
        /// contained objects does not, then an <see cref="InvalidOperationException" /> will be thrown.
        /// </para>
        /// <para>
        /// To allow the overloaded constructor to set private members, use the public constructor
        /// and specify <c>false</c>.
        /// </para>
        /// </remarks>
        protected DefinitionalObjectCollection(DefinitionalObjectCollection<T> existingInstance, CopyContext context, bool copyContainedObjects)
        {
            if (existingInstance == null)
            {
                throw new ArgumentNullException("existingInstance");
            }

            if (context == null)
            {
                throw new ArgumentNullException("context");
            }

            // Mapping this copy before copying the elements lets an element that refers back to
            // this collection resolve to the copy instead of being cloned again.
            context.AddObjectMapping(existingInstance, this);

            // Copy the contained objects
            foreach (T instance in existingInstance)
            {
                // When the context already holds a copy of the element, that copy is used. Getting
                // back the same reference means no mapping exists. Only then, and only when
                // copyContainedObjects is set, is a clone made.
                T copiedInstance = context.UpdateReference(instance);

                // In order for copyContainedObjects to be 'valid' the context instance object must be set as well as the stored
                // instance object.
                if (copyContainedObjects && !Object.ReferenceEquals(instance, null) && Object.ReferenceEquals(copiedInstance, instance))
                {
                    // Copy the constraint.
                    ICloneWithContext copyable = instance as ICloneWithContext;
                    if (Object.ReferenceEquals(copyable, null))
                    {
                        // Thrown partway through the copy, after earlier elements have already
                        // been added.
                        throw new InvalidOperationException("Objects contained in DefinitionalObjectCollection should implement ICloneWithContext.");
                    }
                    copiedInstance = (T)copyable.Clone(context);
                }

                // base.Add still goes through the virtual InsertItem. The frozen state is never
                // copied, so the new collection accepts the element, and a copy of a frozen
                // collection can be modified.
                base.Add(copiedInstance);
            }

            // Duplicate the hashCode. This will still maintain the definition equality
            // check even if the values have not yet been calculated.
            m_hashCode = existingInstance.m_hashCode;
            // If the existing collection is in the middle of calculating its hashCode, wait for the calculated value.
            if (m_hashCode == 1)
            {
                // Taking the lock waits for another thread that is computing the source's hash,
                // then reads the finished value. On the thread that is itself computing it, the
                // lock is re-entered and 1 is kept.
                lock (existingInstance.m_lockObj)
                {
                    m_hashCode = existingInstance.m_hashCode;
                }
            }

        }
        #endregion

        #region Service Provider Public Methods
        #region ICloneWithContext Interface


        /// <summary>
        /// Creates a deep copy of this instance using the specified context.
        /// </summary>
        /// <param name="context">
        /// A <see cref="CopyContext" /> that provides information about the deep copy and is required
        /// to prevent stack overflow errors and to preserve the cloning of objects that are
        /// referenced multiple times.
        /// </param>
        /// <returns>A new object that is a deep copy of the current instance.</returns>
        public virtual object Clone(CopyContext context)
        {
            // Copies with copyContainedObjects false, so elements are shared with this collection
            // unless the context already maps them to copies.
            return new DefinitionalObjectCollection<T>(this, context);
        }

        #endregion ICloneWithContext Interface

        #region IEnumerateDependencies Interface

        /// <summary>
        /// Returns all of the objects that this instance depends on.
        /// </summary>
        /// <param name="enumerator">
        /// The <c>DependencyEnumerator</c> that will receive all of the dependencies of this object.
        /// </param>
        public void EnumerateDependencies(DependencyEnumerator enumerator)
        {
            // Null elements are skipped, and the derived hook runs after all elements.
            foreach (T value in this)
            {
                if (!Object.ReferenceEquals(value, null))
                {
                    enumerator.EnumerateAnyObject(value);
                }
            }

            EnumerateDependenciesOfDefinitionalObjectCollectionDerivedObject(enumerator);
        }

        /// <summary>
        /// Enumerates all of the known dependent objects, other than this instance and those in
        /// the base class chain (which are enumerated elsewhere).
        /// </summary>
        /// <param name="enumerator">
        /// The <c>DependencyEnumerator</c> that will receive all of the dependencies of this object.
        /// </param>
        protected virtual void EnumerateDependenciesOfDefinitionalObjectCollectionDerivedObject(DependencyEnumerator enumerator)
        {
        }
        #endregion IEnumerateDependencies Interface

        #region IFreezable Interface

        /// <summary>
        /// Freezes this collection to prevent values from being added or removed.
        /// </summary>
        public void Freeze()
        {
            // Freeze the collection.
            m_isFrozen = true;

            // Freeze any aggregated objects
            FreezeAggregatedObjects();
        }

        /// <summary>
        /// Inheriting classes should override this method to call freeze on any aggregated objects.
        /// </summary>
        /// <remarks>
        /// The base implementation does nothing.
        /// </remarks>
        protected virtual void FreezeAggregatedObjects()
        {
        }

        #endregion IFreezable Interface

        #region IEquatableDefinition Interface

        /// <summary>
        /// Determines if this object is the same as the other by checking unique properties that determine
        /// the object's definition.  This method is useful for cloning, to ensure that an object
        /// is not copied twice.
        /// </summary>
        /// <param name="other">The object to compare to for definitional equality.</param>
        /// <returns>True if the two objects are clones of one another, false if they are not close.</returns>
        public bool IsSameDefinition(Object other)
        {
            // A reference comparison, since no equality operator is defined for these operand
            // types.
            if (this == other)
            {
                return true;
            }
            DefinitionalObjectCollection<T> other2 = other as DefinitionalObjectCollection<T>;

            // Check to see if the other object is not the same type, and that it should even be considered
            // for equality.
            if (other2 == null || !CheckForSameDefinition(other2))
            {
                return false;
            }

            // Check all of the values in the collection to see if they match.
            if (Count != other2.Count)
            {
                return false;
            }

            // Elements are compared in order, so the same elements in another order are not the
            // same definition.
            for (int i = 0; i < Count; i++)
            {
                if (!DefinitionalObject.AreSameDefinition(this[i], other2[i]))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Gets the hash code for the definition of this object.
        /// </summary>
        /// <remarks>
        /// The value is computed by <see cref="ComputeCurrentDefinitionHashCode"/> when it is
        /// requested, and cached once the collection is frozen.
        /// </remarks>
        public int GetDefinitionHashCode()
        {
            // Fast path without the lock once a real value is cached.
            if (m_hashCode == 0 || m_hashCode == 1 || !m_isFrozen)
            {
                lock (m_lockObj)
                {
                    // If we are in the process of calculating the value, return the incomplete
                    // value so that it becomes part of the computed value of upstream object hash compututions.
                    if (m_hashCode == 1)
                    {
                        // Monitor locks are re-entrant, so a reference cycle leading back to this
                        // collection on the computing thread lands here. It gets the placeholder 1
                        // instead of recursing forever, and that 1 is folded into the outer hash.
                        return 1;
                    }

                    // Asks whether to actually compute the hashCode if it has not been computed yet.
                    if (m_hashCode == 0 || !m_isFrozen)
                    {
                        // The placeholder is written before computing so that re-entry is
                        // detected.
                        m_hashCode = 1;
                        int hashCode = ComputeCurrentDefinitionHashCode();
                        // Only a frozen collection keeps its hash, since an unfrozen one can still change.
                        m_hashCode = m_isFrozen ? hashCode : 0;
                        return hashCode;
                    }
                }
            }

            return m_hashCode;
        }

        /// <summary>
        /// Computes and hash code of this object as it currently appears.
        /// </summary>
        /// <returns>
        /// Hash code of this object.
        /// </returns>
        protected int ComputeCurrentDefinitionHashCode()
        {
            // The derived seed comes first, then each element in order, so reordering changes the
            // hash just as it changes IsSameDefinition.
            var hashCode = ComputeCurrentDefinitionHashCodeForDefinitionalObjectCollectionDerivedObject();

            foreach (T value in this)
            {
                hashCode = HashCode.Combine(hashCode, DefinitionalObject.GetDefinitionHashCode(value));
            }

            return hashCode;
        }

        /// <summary>
        /// Generate a hash code value for the properties specific to this derived class.
        /// </summary>
        /// <returns>computed hash code</returns>
        /// <remarks>
        /// Derived classes must implement this method, and must include the
        /// base hash code value (computed by the base class) into the computation of the returned hash code.
        /// </remarks>
        protected virtual int ComputeCurrentDefinitionHashCodeForDefinitionalObjectCollectionDerivedObject()
        {
            // Seed used when no derived class overrides this method.
            return 0x43720B72;
        }
        #endregion IEquatableDefinition Interface
        #endregion
        #region Service Provider Internal Methods
        /// <summary>
        /// Throws an <see cref="ObjectFrozenException" /> if this service provider is frozen.
        /// </summary>
        protected void ThrowIfFrozen()
        {
            // m_isFrozen is only ever set to true, so a frozen collection stays frozen.
            if (m_isFrozen)
            {
                throw new ObjectFrozenException(this);
            }
     
        }

        /// <summary>
        /// Check to see if the given collection has all the same data is this instance.  This is called
        /// by <see cref="IsSameDefinition(object)" />.  This method is overridden by
        /// any class that derives from DefinitionalObjectCollection.  You do not need to check the data in
        /// the base classes before checking your own data.  All of the data in the base class
        /// will be checked first before this method is called.
        /// </summary>
        /// <param name="other">The other collection to check.</param>
        /// <returns>True if the data in the other object is the same as this one, false otherwise.</returns>
        protected virtual bool CheckForSameDefinition(DefinitionalObjectCollection<T> other)
        {
            return !Object.ReferenceEquals(other, null);
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Adds the elements of the specified collection to the end of the <see cref="Collection{T}"/>.
        /// </summary>
        /// <param name="values">The values to add at the end of the <see cref="Collection{T}"/>.  The collection
        /// itself cannot be null, but it can contain elements that are null, if type T is a reference type.</param>
        /// <exception cref="ArgumentNullException"><c>values</c> is <c>null</c>.</exception>
        public void AddRange(IEnumerable<T> values)
        {
            if (values == null)
            {
                throw new ArgumentNullException("values");
            }

            foreach (T instance in values)
            {
                // This goes through InsertItem, so adding to a frozen collection throws on the
                // first element and any derived insert handling runs for each element.
                base.Add(instance);
            }
        }
        #endregion


        /// <summary>
        /// Removes all elements from the <see cref="Collection{T}"/>.
        /// </summary>
        protected override void ClearItems()
        {
            ThrowIfFrozen();
            base.ClearItems();
        }

        /// <summary>
        /// Inserts an element into the <see cref="Collection{T}"/> at the specified index.
        /// </summary>
        /// <param name="index">The zero-based index at which <c>item</c> should be inserted.</param>
        /// <param name="item">The object to insert. The value can be <c>null</c> for reference types.</param>
        /// <exception cref="ArgumentOutOfRangeException"><c>index</c> is less than zero.-or- <c>index</c> is greater than <see cref="Collection{T}.Count"/>.</exception>
        protected override void InsertItem(int index, T item)
        {
            ThrowIfFrozen();
            base.InsertItem(index, item);
        }

        /// <summary>
        /// Removes the element at the specified index of the <see cref="Collection{T}"/>.
        /// </summary>
        /// <param name="index">The zero-based index of the element to remove.</param>
        /// <exception cref="ArgumentOutOfRangeException"><c>index</c> is less than zero.-or- <c>index</c> is greater than <see cref="Collection{T}.Count"/>.</exception>
        protected override void RemoveItem(int index)
        {
            ThrowIfFrozen();
            base.RemoveItem(index);
        }

        /// <summary>
        /// Replaces the element at the specified index.
        /// </summary>
        /// <param name="index">The zero-based index of the element to replace.</param>
        /// <param name="item">The new value for the element at the specified index. The value can be <c>null</c> for reference types.</param>
        /// <exception cref="ArgumentOutOfRangeException"><c>index</c> is less than zero.-or- <c>index</c> is greater than <see cref="Collection{T}.Count"/>.</exception>
        protected override void SetItem(int index, T item)
        {
            ThrowIfFrozen();
            base.SetItem(index, item);
        }
    }
}
