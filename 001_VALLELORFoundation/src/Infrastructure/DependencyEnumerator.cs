using System;
using System.Collections;
using System.Collections.Generic;

namespace VALLELOR.Foundation.Infrastructure
{
	/// <summary>
	/// Enumerates dependencies, passing definitional objects and other objects to
	/// separate handlers implemented by derived classes.
	/// </summary>
	public abstract class DependencyEnumerator
	{
		/// <summary>
		/// An object which is known to be a dependent due to type inspection.
		/// </summary>
		/// <param name="dependency">Single dependent.</param>
		protected abstract void EnumerateDefinitionalObject(object dependency);

		/// <summary>
		/// Receives objects that lack any of the four definitional interfaces, including null.
		/// </summary>
		protected abstract void EnumerateNonDefinitionalObject(object dependency);

		/// <summary>
		/// Enumerate a dependency, which is a DefinitionalObject.
		/// </summary>
		/// <typeparam name="T">Type which derives from ICloneWithContext, IFreezable, IEquatableDefinition, and IEnumerateDependencies.</typeparam>
		/// <param name="dependency">An object which is known to be a dependency.</param>
		public void Enumerate<T>(T dependency) where T : ICloneWithContext, IFreezable, IEquatableDefinition, IEnumerateDependencies
		{
			// The generic constraint already guarantees all four interfaces at compile time, so no
			// runtime check is needed.
			EnumerateDefinitionalObject(dependency);
		}

		public void EnumerateAnyObject(object dependency)
		{
			if (ImplementsDefinitionalObjectInterfaces(dependency))
			{
				EnumerateDefinitionalObject(dependency);
			}
			else
			{
				EnumerateNonDefinitionalObject(dependency);
			}
		}

		public void EnumerateCollection<T>(IEnumerable<T> dependencies) where T : ICloneWithContext, IFreezable, IEquatableDefinition, IEnumerateDependencies
		{
			// A collection that itself implements all four interfaces is passed on whole rather
			// than element by element.
			if (ImplementsDefinitionalObjectInterfaces(dependencies))
			{
				EnumerateDefinitionalObject(dependencies);
			}
			else
			{
				foreach (T dependency in dependencies)
				{
					Enumerate(dependency);
				}
			}
		}

		public void EnumerateAnyObjectCollection(IEnumerable dependencies)
		{
			if (ImplementsDefinitionalObjectInterfaces(dependencies))
			{
				EnumerateDefinitionalObject(dependencies);
			}
			else
			{
				foreach (object dependency in dependencies)
				{
					EnumerateAnyObject(dependency);
				}
			}
		}

		private bool ImplementsDefinitionalObjectInterfaces(object dependency)
		{
			// null fails every "is" test, so a null dependency goes to
			// EnumerateNonDefinitionalObject.
			return (dependency is ICloneWithContext) &&
				   (dependency is IFreezable) &&
				   (dependency is IEquatableDefinition) &&
				   (dependency is IEnumerateDependencies);
		}
	}
}
