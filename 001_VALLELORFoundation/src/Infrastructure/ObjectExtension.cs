using System;
using System.Diagnostics.CodeAnalysis;

namespace VALLELOR.Foundation.Infrastructure
{
	/// <summary>
	/// Represents an object that is to be added to the extended properties of an ExtensibleObject.
	/// </summary>
	/// <remarks>Deriving from this class allows the creation of a property that may be attached to any
	/// object that is of type ExtensibleObject.  This feature allows a library feature to be added without
	/// adding a reference to that library to underlying VALLELOR components.</remarks>
	public abstract class ObjectExtension : DefinitionalObject, IServiceProvider
	{
		private ExtensibleObject m_owner;

		/// <summary>
		/// Gets the object that owns the extension.
		/// </summary>
		public ExtensibleObject Owner
		{
			get { return m_owner; }
			// Only this assembly can attach an owner, and not once the extension is frozen.
			internal set
			{
				ThrowIfFrozen();
				m_owner = value;
			}
		}

		/// <summary>
		/// Initialize a new instance
		/// </summary>
		protected ObjectExtension()
		{
		}

		#region ICloneable Implementation

		/// <summary>
		/// Constructor for Clone
		/// </summary>
		/// <param name="existingInstance">The existing instance to copy.</param>
		/// <param name="context">The context to use for copying</param>
		/// <exception cref="ArgumentNullException"><paramref name="existingInstance"/> is null.</exception>
		/// <exception cref="ArgumentNullException"><paramref name="context"/> is null.</exception>
		protected ObjectExtension(ObjectExtension existingInstance, CopyContext context)
			: base(existingInstance, context)
		{
			// An owner outside the copied graph comes back unchanged. The copy is then left
			// without an owner, so it is not attached to the original's owner.
			m_owner = context.UpdateReference(existingInstance.m_owner);
			if (ReferenceEquals(m_owner, existingInstance.m_owner))
				m_owner = null;
		}

		#endregion

		#region IServiceProvider
		/// <summary>
		/// Gets the service object of the specified type.
		/// </summary>
		/// <param name="serviceType">An object that specifies the type of service object to get.</param>
		/// <returns>
		/// A service object of type serviceType.
		/// </returns>
		/// <exception cref="System.ArgumentNullException">
		/// <paramref name="serviceType"/> is null.
		/// </exception>
		public virtual object GetService(Type serviceType)
		{
			if (serviceType == null)
				throw new ArgumentNullException("serviceType");
			// Returns this instance when the requested type is its own type, a base type or an
			// implemented interface; otherwise null.
			return serviceType.IsAssignableFrom(this.GetType())
				? this
				: null;
		}

		#endregion

		#region IEquatable<DefinitionalObject> Unsealing

		/// <summary>
		/// Gets a hash code representing the current definition of the object.
		/// </summary>
		/// <returns>Integer hash code</returns>
		/// <remarks>Calls ComputeCurrentDefinitionHashCodeForObjectExtensionDerivedObject.</remarks>
		[SuppressMessage("Microsoft.Design", "CA1062:Validate arguments before use")]
		protected sealed override int ComputeCurrentDefinitionHashCode()
		{
			// The owner is part of the definition, so equal settings on different owners hash
			// differently.
			return HashCode.Combine(0x43EEB1E6, // randomly-generated constant
				ComputeCurrentDefinitionHashCodeForObjectExtensionDerivedObject(),
				DefinitionalObject.GetDefinitionHashCode(m_owner));
		}

		/// <summary>
		/// Returns a value indicating whether the current instance is the same definition as the specified instance.
		/// </summary>
		/// <param name="other">The instance to compare.</param>
		/// <returns>true if both instances have the same definition, otherwise false.</returns>
		/// <remarks>Calls CheckForSameDefinition(ObjectExtension other).</remarks>
		protected sealed override bool CheckForSameDefinition(DefinitionalObject other)
		{
			ObjectExtension o = other as ObjectExtension;
			// Owners are compared first, so the derived comparison runs only for extensions whose
			// owners have the same definition.
			return (null != o)
				&& DefinitionalObject.AreSameDefinition(m_owner, o.m_owner)
				&& CheckForSameDefinition(o);
		}

		/// <summary>
		/// Causes a graph of dependencies to be enumerated.
		/// </summary>
		/// <param name="enumerator">The dependency enumerator.</param>
		/// <exception cref="ArgumentNullException"><paramref name="enumerator"/> is null.</exception>
		/// <remarks>Enumerates the Owner and then calls
		/// EnumerateDependenciesOfObjectExtensionDerivedObject.</remarks>
		public sealed override void EnumerateDependencies(DependencyEnumerator enumerator)
		{
			// The owner is enumerated first, then the derived class's dependencies.
			enumerator.Enumerate(m_owner);
			EnumerateDependenciesOfObjectExtensionDerivedObject(enumerator);
		}

		#endregion

		#region Virtual/Abstract structure

		/// <summary>
		/// Gets a hash code representing the current definition of the object.
		/// </summary>
		/// <returns>Integer hash code</returns>
		protected abstract int ComputeCurrentDefinitionHashCodeForObjectExtensionDerivedObject();

		/// <summary>
		/// Returns a value indicating whether the current instance is the same definition as the specified instance.
		/// </summary>
		/// <param name="other">The instance to compare.</param>
		/// <returns>true if both instances have the same definition, otherwise false.</returns>
		protected abstract bool CheckForSameDefinition(ObjectExtension other);

		/// <summary>
		/// Causes a graph of dependencies to be enumerated.
		/// </summary>
		/// <param name="enumerator">The dependency enumerator.</param>
		/// <exception cref="ArgumentNullException"><paramref name="enumerator"/> is null.</exception>
		protected abstract void EnumerateDependenciesOfObjectExtensionDerivedObject(DependencyEnumerator enumerator);

		#endregion
	}
}
