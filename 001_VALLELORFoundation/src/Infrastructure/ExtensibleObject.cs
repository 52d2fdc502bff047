namespace VALLELOR.Foundation.Infrastructure
{
    /// <summary>
    /// The overrides here are sealed. Derived types add dependencies, hash input, equality and
    /// freezing through the protected virtual hooks instead.
    /// </summary>
    public class ExtensibleObject : DefinitionalObject, System.IServiceProvider
    {
        private ExtensionCollection m_extensions;

        /// <summary>
        /// Gets the collection of extensions associated with this <see
        /// cref="ExtensibleObject" />.
        /// </summary>
        /// <seealso cref="ObjectExtension"/>
        public ExtensionCollection Extensions
        {
            get { return m_extensions; }
        }
        /// <summary>
        /// Initializes a new instance of the <see cref="ExtensibleObject"/> class.
        /// </summary>
        public ExtensibleObject()
        {
            // The collection receives this object as its owner.
            m_extensions = new ExtensionCollection(this);
        }
        /// <summary>
        /// Initializes a new instance of the <see cref="ExtensibleObject"/> class
        /// using the provided <see cref="ExtensionCollection" />.
        /// </summary>
        /// <param name="extensions">
        /// The collection of extensions to give to this object.
        /// </param>
        protected ExtensibleObject(ExtensionCollection extensions)
        {
            // The supplied collection is stored as given, not copied.
            m_extensions = extensions;
        }
        /// <summary>
        /// Initializes a new instance of the
        /// <see cref="ExtensibleObject"/> class by using another
        /// ExtensibleObject.
        /// </summary>
        /// <param name="existingInstance">The existing instance to copy.</param>
        /// <param name="context">
        /// The object used to control the behavior of the copying process.
        /// </param>
        /// <exception cref="System.ArgumentNullException">
        /// The <paramref name="existingInstance"/> argument is a null reference
        /// (Nothing in VisualBasic).
        /// </exception>
        protected ExtensibleObject(ExtensibleObject existingInstance, CopyContext context)
            : base(existingInstance, context)
        {
            // Extensions are cloned through the same context, so the copy gets its own collection.
            m_extensions = (ExtensionCollection)existingInstance.m_extensions.Clone(context);
        }
        /// <summary>
        /// Clones the current object. The cloned object will be an ExtensibleObject, not a more-derived type.
        /// </summary>
        /// <param name="context">
        /// The object used to control the behavior of the cloning process.
        /// </param>
        /// <returns>
        /// The new <see cref="ExtensibleObject"/> instance that is a copy of the
        /// current instance.
        /// </returns>
        public override object Clone(CopyContext context)
        {
            // Derived types must override this, or cloning yields a plain ExtensibleObject.
            return new ExtensibleObject(this, context);
        }
        /// <summary>
        /// Enumerates any <see cref="DefinitionalObject"/> instances upon which this one relies.
        /// </summary>
        /// <param name="enumerator">The object to call for each dependency of this instance.</param>
        public sealed override void EnumerateDependencies(DependencyEnumerator enumerator)
        {
            // The extension collection is reported before any derived-type dependencies.
            enumerator.Enumerate<ExtensionCollection>(m_extensions);
            EnumerateDependenciesOfExtensibleObjectDerivedObject(enumerator);
        }
        /// <summary>
        /// Enumerates any <see cref="DefinitionalObject"/> instances upon which a derived type of this one relies.
        /// </summary>
        /// <param name="enumerator">The object to call for each dependency of this instance.</param>
        protected virtual void EnumerateDependenciesOfExtensibleObjectDerivedObject(DependencyEnumerator enumerator)
        {
        }
        /// <summary>
        /// If this object itself provides a service of the provided type (<paramref name="serviceType"/>), returns this.  
        /// Otherwise, iterates through all extensions in <see cref="Extensions" />, probing each for a service of the provided type.
        /// </summary>
        /// <param name="serviceType">Type being requested.</param>
        /// <returns>
        /// An object that implements the requested service, or 
        /// null reference (Nothing in VisualBasic) if neither this object nor any attached extension implements it.
        /// </returns>
        /// <exception cref="ArgumentNullException">
        /// The input <paramref name="serviceType"/> is null reference (Nothing in VisualBasic).
        /// </exception>
        public virtual object GetService(System.Type serviceType)
        {
            // Throw if there is no serviceType
            if (serviceType == null)
            {
                throw new System.ArgumentNullException("serviceType");
            }

            // Return this if it implements the serviceType
            if (serviceType.IsAssignableFrom(this.GetType()))
            {
                return this;
            }

            // Probe each extension for the serviceType. 
            // Return the first non-null result, or null if none implement serviceType.
            foreach (ObjectExtension extension in m_extensions)
            {
                object result = extension.GetService(serviceType);
                if (result != null)
                {
                    return result;
                }
            }

            return null;
        }
        /// <summary>
        /// Gets the current hash code of this instance, using the information that defines the object.  Calling this property has no effect on <see cref="Extensible.IsFrozen" />.
        /// If you wish to probe whether the instance is frozen, use <see cref="DefinitionalObject.IsDefinitionFrozen" />.
        /// </summary>
        /// <returns>The hash code computed from this instance's current definition.</returns>
        protected sealed override int ComputeCurrentDefinitionHashCode()
        {
            return VALLELOR.Foundation.Infrastructure.HashCode.Combine(
                ComputeCurrentHashCodeForExtensibleObjectDerivedObject(),
                DefinitionalObject.GetDefinitionHashCode(m_extensions)
                );
        }
        /// <summary>
        /// Computes the current hash code of this instance, using the information that defines a derived object.  Calling this property has no effect on <see cref="Extensible.IsFrozen" />.
        /// If you wish to probe whether the instance is frozen, use <see cref="DefinitionalObject.IsDefinitionFrozen" />.
        /// </summary>
        /// <returns>The currently-computed hash code.</returns>
        protected virtual int ComputeCurrentHashCodeForExtensibleObjectDerivedObject()
        {
            // A fixed value when a derived type adds no defining data of its own.
            return 356461297;
        }
        /// <summary>
        /// Computes whether this instance is the same as the other instance.
        /// </summary>
        /// <param name="other">The other instance to which to compare this instance. <paramref name="other" /> must not be a null reference (Nothing in VisualBasic), and must be the same type as this object, or a derived type.</param>
        /// <returns>True if the instances are the same, or false if they are different.</returns>
        protected sealed override bool CheckForSameDefinition(DefinitionalObject other)
        {
            ExtensibleObject otherExtensible = other as ExtensibleObject;
            // This calls the ExtensibleObject overload, the virtual hook, rather than itself,
            // because overload resolution picks the more specific parameter type.
            return otherExtensible != null && 
                   CheckForSameDefinition(otherExtensible) &&
                   DefinitionalObject.AreSameDefinition(m_extensions, otherExtensible.m_extensions);
        }
        /// <summary>
        /// Computes whether this instance is the same as the other derived object instance.
        /// </summary>
        /// <param name="other">The other instance to which to compare this instance. <paramref name="other" /> should not be a null reference (Nothing in VisualBasic), and should definitely be the same derived type as this one, or a type derived further than this one.</param>
        /// <returns>True if the instances are the same, or false if they are different.</returns>
        protected virtual bool CheckForSameDefinition(ExtensibleObject other)
        {
            // The base check requires the exact base type. An instance of a derived type that does
            // not override this never compares equal here.
            return other != null && other.GetType() == typeof(ExtensibleObject);
        }
        /// <summary>
        /// Freezes all of the objects in the definition of this instance.
        /// </summary>
        protected sealed override void FreezeAggregatedObjects()
        {
            // Extensions are frozen before derived-level objects.
            m_extensions.Freeze();
            FreezeAggregatedObjectsInExtensibleObjectDerivedObject();
        }
        /// <summary>
        /// Freezes object that only exist at the derived object level.
        /// </summary>
        protected virtual void FreezeAggregatedObjectsInExtensibleObjectDerivedObject()
        {
        }
    }
}
