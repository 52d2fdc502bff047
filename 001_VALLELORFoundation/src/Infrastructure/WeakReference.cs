using System;
using System.Collections.Generic;

namespace VALLELOR.Foundation.Infrastructure
{
    /// <summary>
    /// Allows the referencing of an object while still allowing that object to be garbage collected.
    /// </summary>
    /// <typeparam name="T">The type of the target object.</typeparam>
    [CSToJavaExclude("This class has a manually translated version.")]
    [Serializable]
    public class WeakReference<T> : IEquatable<WeakReference<T>> where T : class
    {
        #region Fields

        /// <remarks>
        /// We construct an untyped weak reference that has the overhead of casting the target
        /// each time it is accessed. An alternative is to construct the weak reference with
        /// reference our <see cref="T"/> field to remove the overhead of casting the target
        /// each time it is accessed. However, there will be additional complexity needed in
        /// the Java, making it harder to verify the code. This could be revisited in the
        /// future if it turns out that casting is an bottleneck.
        /// </remarks>
        private System.WeakReference m_weakRef;

        #endregion Fields

        #region Properties

        /// <summary>
        /// Gets whether the object this instance points to is still alive.
        /// </summary>
        public bool IsAlive
        {
            get
            {
                // A true result can go stale as soon as it is returned if a collection runs;
                // reading Target once and testing it for null is the dependable check.
                return m_weakRef.IsAlive;
            }
        }

        /// <summary>
        /// Gets the object that this weak reference points to.
        /// </summary>
        public T Target
        {
            get
            {
                // Returns null once the target has been collected, because casting null to a
                // reference type succeeds. A target that is not a T, which the object-typed
                // constructor allows, makes this cast throw.
                return (T)m_weakRef.Target;
            }

            set
            {
                m_weakRef.Target = value;
            }
        }

        /// <summary>
        /// Gets whether the object that this weak reference points to will be tracked after finalization.
        /// </summary>
        public bool TrackResurrection
        {
            get
            {
                return m_weakRef.TrackResurrection;
            }
        }

        #endregion Properties

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="WeakReference&lt;T&gt;"/> class, referencing the
        /// specified target. Resurrection tracking will be turned off.
        /// </summary>
        /// <param name="target">An object to reference.</param>
        public WeakReference(T target)
        {
            m_weakRef = new System.WeakReference(target);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="WeakReference&lt;T&gt;"/> class,
        /// referencing the specified object and using the specified resurrection tracking.
        /// </summary>
        /// <param name="target">An object to track.</param>
        /// <param name="trackResurrection">
        /// true to track the object after finalization; false to track the object only until it
        /// is finalized.
        /// </param>
        public WeakReference(object target, bool trackResurrection)
        {
            // The target is typed object, so callers must pass a T or null for Target to read back
            // without a cast failure.
            m_weakRef = new System.WeakReference(target, trackResurrection);
        }

        #endregion Constructor

        #region Public Methods

        /// <summary>
        /// Indicates whether the current object is equal to another object of the same type.
        /// </summary>
        /// <param name="other">An object to compare with this object.</param>
        /// <returns>
        /// True if the current object is equal to the other parameter; otherwise, false.
        /// </returns>
        public bool Equals(WeakReference<T> other)
        {
            // Equality compares the current targets, not the references. Two instances whose
            // targets have both been collected compare equal, because both targets read as null.
            return other != null && EqualityComparer<T>.Default.Equals(Target, other.Target);
        }

        /// <summary>
        /// Determines whether the specified object is equal to the current object.
        /// </summary>
        /// <param name="obj">The object to compare with the current object.</param>
        /// <returns>true if the specified object is equal to the current object; otherwise, false.</returns>
        public override bool Equals(object obj)
        {
            WeakReference<T> other = obj as WeakReference<T>;
            return other != null && Equals(other);
        }

        /// <summary>
        /// Serves as a hash function for a particular type.
        /// </summary>
        /// <returns>A hash code for the current instance.</returns>
        public override int GetHashCode()
        {
            // The hash follows the current target, so it can change once the target is collected;
            // keys in hashed collections depend on the target staying alive.
            return EqualityComparer<T>.Default.GetHashCode(Target);
        }

        #endregion Public Methods
    }
}
