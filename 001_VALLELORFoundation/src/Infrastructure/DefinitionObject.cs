using System;
using System.Collections.Generic;
using VALLELOR.Foundation.Time;

namespace VALLELOR.Foundation.Infrastructure
{
    /// <summary>
    /// Deprecated. Please use <see cref="DefinitionalObject"/> instead.
    /// </summary>
    [Obsolete("Please use DefinitionalObject instead.")]
    public static class DefinitionObject
    {
        /// <summary>
        /// Deprecated. Please use <see cref="DefinitionalObject.AreSameDefinition(IEquatableDefinition, object)"/> instead.
        /// </summary>
        public static bool AreSameDefinition(IEquatableDefinition first, object second)
        {
            // Every member forwards unchanged to DefinitionalObject, so results always match
            // calling it directly. The Obsolete attribute makes each use raise a compiler warning.
            return DefinitionalObject.AreSameDefinition(first, second);
        }

        /// <summary>
        /// Deprecated. Please use <see cref="DefinitionalObject.AreSameDefinition(object, object)"/> instead.
        /// </summary>
        public static bool AreSameDefinition(object first, object second)
        {
            return DefinitionalObject.AreSameDefinition(first, second);
        }

        /// <summary>
        /// Deprecated. Please use <see cref="DefinitionalObject.GetDefinitionHashCode"/> instead.
        /// </summary>
        public static int GetHashCode(IEquatableDefinition o)
        {
            // The hash comes from GetDefinitionHashCode, not object.GetHashCode, so it agrees with
            // AreSameDefinition.
            return DefinitionalObject.GetDefinitionHashCode(o);
        }

        /// <summary>
        /// Deprecated. Please use <see cref="DefinitionalObject.GetDefinitionHashCode(object)"/> instead.
        /// </summary>
        public static int GetHashCode(object o)
        {
            return DefinitionalObject.GetDefinitionHashCode(o);
        }

        /// <summary>
        /// Deprecated. Please use <see cref="DefinitionalObject.GetCollectionHashCode(IEnumerable{T})"/> instead.
        /// </summary>
        public static int GetHashCode<T>(IEnumerable<T> collection)
        {
            // Forwards to GetCollectionHashCode, which hashes the collection's elements.
            return DefinitionalObject.GetCollectionHashCode(collection);
        }
    }
}
