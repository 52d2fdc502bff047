using System;
using System.Collections.Generic;
using System.Globalization;

namespace VALLELOR.Foundation.Infrastructure
{
    /// <summary>
    /// Represents an object that can be cloned and that takes a <see cref="CopyContext"/>
    /// to perform the proper copying.
    /// </summary>
    public interface ICloneWithContext
    {
        /// <summary>
        /// Creates a new object that is a copy of the current instance.
        /// </summary>
        /// <param name="context">The context of this copy operation.</param>
        /// <returns>
        /// A new object that is a copy of this instance.
        /// </returns>
        object Clone(CopyContext context);
    }

    /// <summary>
    /// Maintains a replacement dictionary for use in <see cref="ICloneWithContext.Clone"/>
    /// implementations that provide the mapping of copied objects that may 
    /// be referenced multiple times in the object graph.
    /// <para>
    /// Cloning of an object that derives from <see cref="ICloneWithContext"/> is performed with
    /// an instance of a <see cref="CopyContext"/>.  The collection of mappings objects to their copies
    /// contains all objects that are variable halfway through the cloning process.  The process
    /// begins when <see cref="ICloneWithContext.Clone"/> is called, which recursively makes copies of
    /// references of any <see cref="ICloneWithContext"/> objects it contains.  Finally, <see cref="ICloneWithContext.Clone"/>
    /// copies itself and calls <see cref="UpdateReference{T}"/> for any contained references, which consults
    /// the replacement dictionary for a replacement and replaces the references as necessary.
    /// <see cref="ICloneWithContext.Clone"/> is also expected to register itself as a replacement object in the
    /// mapping so that any objects that have a reference to this object can get a replacement for this object
    /// with <see cref="UpdateReference{T}"/>.
    /// </para>
    /// </summary>
    public class CopyContext
    {
        /// <summary>
        /// Adds a mapping from a passed object to its copy, <paramref name="newObject"/>.
        /// Successive calls to <see cref="GetObjectMapping{T}"/> or <see cref="UpdateReference{T}"/>
        /// will return the copy given in <paramref name="newObject"/>.
        /// </summary>
        /// <typeparam name="T">The type of the object being mapped.</typeparam>
        /// <param name="oldObject">The object to replace.</param>
        /// <param name="newObject">The copy of the object.</param>
        public void AddObjectMapping<T>(T oldObject, T newObject)
            where T : class
        {
            // Indexer assignment lets a repeated mapping overwrite the earlier one instead of
            // throwing. A null oldObject throws ArgumentNullException from the dictionary.
            m_objectMapping[oldObject] = newObject;
        }

        /// <summary>
        /// Gets a mapping of a copied object.
        /// </summary>
        /// <typeparam name="T">The type of object needed.</typeparam>
        /// <param name="oldObject">The object whose mapping is being sought.</param>
        /// <returns>The copy of <paramref name="oldObject"/> or <see langword="null"/> if no mapping exists.</returns>
        /// <remarks>
        /// Either <see cref="AddObjectMapping{T}"/> or <see cref="GetObjectMapping{T}"/> must be called for 
        /// each object being copied and the returned object
        /// must referenced any replacement object used in the future.  Typically, these methods will be called
        /// in the derived implementation of <see cref="ICloneWithContext.Clone"/>.  Then,
        /// when <see cref="UpdateReference{T}"/> is called it will use this map to lookup the replaced object.
        /// </remarks>
        public T GetObjectMapping<T>(T oldObject)
            where T : class
        {
            // Null maps to null without a lookup, because the dictionary does not accept null
            // keys.
            if (oldObject == null)
                return null;

            object result;
            // The cast throws InvalidCastException if the stored copy is not a T.
            return m_objectMapping.TryGetValue(oldObject, out result) ? (T)result : null;
        }

        /// <summary>
        /// Clears the mapping of objects to copies in this <see cref="CopyContext"/>.
        /// </summary>
        public void ClearObjectMapping()
        {
            m_objectMapping.Clear();
        }

        /// <summary>
        /// Returns the mapped object for the provided old object.
        /// <para>
        /// Implementations of <see cref="ICloneWithContext"/> must call this method to update references.</para>
        /// </summary>
        /// <typeparam name="T">The type of the object.</typeparam>
        /// <param name="oldObject">The existing object.</param>
        /// <returns>Either the mapping of <paramref name="oldObject"/> or <paramref name="oldObject"/> if no mapping exists.</returns>
        public virtual T UpdateReference<T>(T oldObject)
            where T : class
        {
            // Falls back to the original, so an unmapped reference stays shared between the source
            // graph and the copy.
            return GetObjectMapping(oldObject) ?? oldObject;
        }

        /// <summary>
        /// Clones a passed in object.  If <paramref name="oldObject"/> is an <see cref="ICloneWithContext"/> then it implements that
        /// interface.  Otherwise it must implement the <see cref="ICloneable"/> interface.  In this case, care should be
        /// taken because other objects may not be copied that are deeped inside this object.
        /// </summary>
        /// <typeparam name="T">The type of the object to copy.</typeparam>
        /// <param name="oldObject">The object to copy.</param>
        /// <returns>A copy of <paramref name="oldObject"/> using the argument provided to obtain information about prior instance copies.</returns>
        /// <remarks>
        /// An <see cref="InvalidOperationException"/> is thrown if <paramref name="oldObject"/> implements neither
        /// <see cref="ICloneWithContext"/> nor <see cref="ICloneable"/>.
        /// </remarks>
        protected T Clone<T>(T oldObject)
            where T : class
        {
            // ICloneWithContext is preferred. An ICloneable copy receives no context, so mappings
            // made so far are not consulted inside it.
            var withContext = oldObject as ICloneWithContext;
            if (withContext != null)
                return (T)withContext.Clone(this);
            var cloneable = oldObject as ICloneable;
            if (cloneable != null)
                return (T)cloneable.Clone();
            // A null oldObject reaches this line and throws NullReferenceException from GetType
            // rather than InvalidOperationException.
            throw new InvalidOperationException(String.Format(CultureInfo.CurrentCulture, CoreLocalization.ObjectToCopyIsNotCloneable, oldObject.GetType().FullName));
        }

        /// <summary>
        /// Keys are matched with the objects' own Equals and GetHashCode. Two distinct objects that
        /// compare equal therefore share one mapping.
        /// </summary>
        private readonly Dictionary<object, object> m_objectMapping = new Dictionary<object, object>();
    }

    /// <summary>
    /// Represents a specialized copy context that multiplexes one <see cref="IServiceProvider"/> onto another as
    /// well as copying all <see cref="Access.AccessQuery"/> and <see cref="Access.ILinkService"/> objects that reference
    /// the given <see cref="IServiceProvider"/>.
    /// </summary>
    public class AccessQueryReplacementCopyContext : CopyContext
    {
        /// <summary>
        /// Kept so that link services can be compared against the provider being replaced.
        /// </summary>
        private IServiceProvider m_oldObject;

        /// <summary>
        /// Initializes a new instance of the <see cref="AccessQueryReplacementCopyContext"/> class.
        /// </summary>
        /// <param name="newObject">Create a copy of all <see cref="Access.AccessQuery"/> and 
        /// <see cref="Access.ILinkService"/> instances replaced with this <see cref="IServiceProvider"/>.</param>
        /// <param name="oldObject">The <see cref="IServiceProvider"/> to replace on <see cref="Access.AccessQuery"/> and
        /// <see cref="Access.ILinkService"/> instances.</param>
        public AccessQueryReplacementCopyContext(IServiceProvider newObject, IServiceProvider oldObject)
        {
            m_oldObject = oldObject;
            // After this mapping, UpdateReference on the old provider returns the new one.
            AddObjectMapping(oldObject, newObject);
        }

        /// <summary>
        /// Returns the mapped object for the provided old object.
        /// <para>
        /// Implementations of <see cref="ICloneWithContext"/> must call this method to update references.</para>
        /// </summary>
        /// <typeparam name="T">The type of the object.</typeparam>
        /// <param name="oldObject">The existing object.</param>
        /// <returns>Either the mapping of <paramref name="oldObject"/> or <paramref name="oldObject"/> if no mapping exists.</returns>
        public override T UpdateReference<T>(T oldObject)
        {
            // The base mapping is applied first, so the checks below see the already-replaced
            // object.
            var result = base.UpdateReference(oldObject);

            var linkService = result as Access.ILinkService;
            if (linkService != null)
            {
                // A link service is cloned only when its receiver or transmitter equals the old
                // provider. The comparison uses Equals, not reference identity.
                if ((linkService.Receiver != null && linkService.Receiver.Equals(m_oldObject))
                    || (linkService.Transmitter != null && linkService.Transmitter.Equals(m_oldObject)))
                {
                    // Cloning with this context lets the clone's own references pass through this
                    // override, so they pick up the new provider.
                    result = (T)linkService.Clone(this);
                }
            }
            else
            {
                // Every AccessQuery reaching this point is cloned without checking which provider
                // it references, unlike link services.
                var query = result as Access.AccessQuery;
                if (query != null)
                    result = (T)query.Clone(this);
            }

            return result;
        }
    }
}
