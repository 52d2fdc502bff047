namespace VALLELOR.Foundation.Infrastructure
{
	/// <summary>
	/// A collection of <see cref="ExtensibleObject"/> instances.
	/// </summary>
	public class ExtensibleObjectCollection : DefinitionalObjectCollection<ExtensibleObject>
	{
		/// <summary>
		/// Initializes a new instance of the
		/// <see cref="ExtensibleObjectCollection"/> class.
		/// </summary>
		public ExtensibleObjectCollection()
		{
		}

        /// <summary>
        /// Initializes a new instance of the
        /// <see cref="ExtensibleObjectCollection"/> class as a copy of an existing instance.
        /// </summary>
        /// <param name="existingInstance">The instance to copy.</param>
        /// <param name="context">Any objects that have already been cloned for copying.</param>
        public ExtensibleObjectCollection(ExtensibleObjectCollection existingInstance, CopyContext context)
			: base(existingInstance, context)
		{
        }

        /// <summary>
        /// Creates a copy of this instance with respect to the specified context.
        /// </summary>
        /// <param name="context">Any objects that have already been cloned for copying.</param>
        /// <returns>A copy of this instance.</returns>
        public override object Clone(CopyContext context)
        {
            // Derived collections must override Clone, or their clones become plain
            // ExtensibleObjectCollection instances.
            return new ExtensibleObjectCollection(this, context);
        }
    }
}
