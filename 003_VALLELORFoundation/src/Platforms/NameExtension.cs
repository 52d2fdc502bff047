using VALLELOR.Foundation.Infrastructure;

namespace VALLELOR.Foundation.Platforms
{
    /// <summary>
    /// An object extension which stores a readable name for the object to which it is added.
    /// </summary>
    public class NameExtension : ObjectExtension, INameService
    {
        private string m_name;
        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        public string Name
        {
            get
            {
                return m_name;
            }
            set
            {
                // A frozen extension cannot be renamed.
                ThrowIfFrozen();
                m_name = value;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="NameExtension"/> class.
        /// </summary>
        public NameExtension()
        {

        }
        /// <summary>
        /// Initializes a new instance of the <see cref="NameExtension"/> class.
        /// </summary>
        /// <param name="name">The name to assign to this extension.</param>
        public NameExtension(string name)
        {
            m_name = name;
        }
        /// <summary>
        /// Initializes a new instance of the <see cref="NameExtension"/> class as a copy of an existing instance.
        /// </summary>
        /// <param name="existingInstance">An existing instance of the object to copy into this instance.</param>
        /// <param name="context">The <see cref="CopyContext"/> to use when copying the object.</param>
        protected NameExtension(NameExtension existingInstance, CopyContext context)
            : base(existingInstance, context)
        {
            // The name string is shared with the existing instance rather than duplicated; the
            // copy context is not involved.
            m_name = existingInstance.Name;
        }
        /// <inheritdoc cref="VALLELOR.Foundation.Infrastructure.DefinitionalObject.Clone"/>
        public override object Clone(CopyContext context)
        {
            return new NameExtension(this, context);
        }

        /// <inheritdoc cref="ObjectExtension.EnumerateDependenciesOfObjectExtensionDerivedObject"/>
        protected override void EnumerateDependenciesOfObjectExtensionDerivedObject(DependencyEnumerator enumerator)
        {
        }

        /// <inheritdoc cref="ObjectExtension.ComputeCurrentDefinitionHashCodeForObjectExtensionDerivedObject"/>
        protected override int ComputeCurrentDefinitionHashCodeForObjectExtensionDerivedObject()
        {
            // A null name hashes as 0. The leading constant separates this type's hash from other
            // extensions.
            return HashCode.Combine(-13932283, m_name == null ? 0 : m_name.GetHashCode());
        }
        /// <inheritdoc cref="ObjectExtension.CheckForSameDefinition"/>
        protected override bool CheckForSameDefinition(ObjectExtension other)
        {
            NameExtension otherTyped = other as NameExtension;
            // Comparison is ordinal and case-sensitive. Two null names count as equal.
            return otherTyped != null && string.Equals(m_name, otherTyped.m_name);
        }
    }
}
