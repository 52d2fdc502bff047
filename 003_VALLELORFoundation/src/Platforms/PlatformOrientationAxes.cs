using VALLELOR.Foundation.Geometry;
using VALLELOR.Foundation.Infrastructure;

namespace VALLELOR.Foundation.Platforms
{
    /// <summary>
    /// Defines the orientation of a <see cref="Platform"/> using its <see cref="Platform.OrientationAxes"/>.
    /// </summary>
    /// <seealso cref="Platform" />
    /// <seealso cref="Platform.OrientationAxes"/>
    /// <threadsafety static="true" instance="false" />
    public class PlatformOrientationAxes : Axes
    {
        /// <summary>
        /// Held by reference rather than copying its axes, so the evaluator follows whatever
        /// orientation axes the platform has when the evaluator is built, not when this instance
        /// was made.
        /// </summary>
        private Platform m_platform;

        /// <summary>
        /// Gets or sets the platform whose orientation axes define this instance.
        /// </summary>
        /// <value>The platform whose orientation axes define this instance.</value>
        /// <exception cref="DerivedObjectFrozenException">
        /// The instance is frozen and this property cannot be set.
        /// </exception>
        public Platform Platform
        {
            get { return m_platform; }
            set
            {
                // Frozen instances are shared definitions; changing the platform after freezing
                // would alter a definition others may already hash or compare.
                ThrowIfFrozen();
                m_platform = value;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PlatformOrientationAxes"/> class.
        /// </summary>
        /// <param name="platform">The platform whose orientation axes define this instance.</param>
        public PlatformOrientationAxes(Platform platform)
        {
            // Null is accepted here; the missing platform is only reported when an evaluator is
            // requested.
            m_platform = platform;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PlatformOrientationAxes"/> class from an existing instance of the <see cref="PlatformOrientationAxes"/> class.
        /// </summary>
        /// <param name="existingInstance">The existing instance to copy.</param>
        /// <param name="context">Contextual information about the copy operation, primarily for performance enhancement.  Providing <c>null</c> indicates that no context is available.</param>
        /// <remarks>
        /// This method provides the basic copy operation.  Derived classes should follow the copy constructor pattern defined for this
        /// class - implement a single, <c>protected</c> copy constructor that takes an instance of the derived class.  In the constructor,
        /// call the base class's <em>protected</em> constructor.  Finally, override the <see cref="DefinitionalObject.Clone"/> method
        /// to call the derived class's <em>public</em> copy constructor.
        /// </remarks>
        protected PlatformOrientationAxes(PlatformOrientationAxes existingInstance,
            CopyContext context)
            : base(existingInstance, context)
        {
            // The copy context maps the platform to its copy when the platform is copied in the
            // same operation, so the cloned axes point at the cloned platform.
            m_platform = context.UpdateReference(existingInstance.m_platform);
        }

        /// <summary>
        /// Creates a copy of this instance.
        /// </summary>
        /// <param name="context">Contextual information about the copy operation, primarily for performance enhancement.  Providing <c>null</c> indicates that no context is available.</param>
        /// <returns>A copy of this instance.</returns>
        public override object Clone(CopyContext context)
        {
            return new PlatformOrientationAxes(this, context);
        }

        /// <summary>
        /// Enumerates the dependencies of this instance.
        /// </summary>
        /// <param name="enumerator">The enumerator to provide the dependencies to.</param>
        protected override void EnumerateDependenciesOfAxesDerivedObject(DependencyEnumerator enumerator)
        {
            // Only the platform is enumerated; its orientation axes are reached through it, so a
            // change to either reaches this instance's dependents.
            enumerator.Enumerate(m_platform);
        }

        /// <summary>
        /// Computes the current definition hash code for this instance.
        /// </summary>
        /// <returns>The current definition hash code for this instance.</returns>
        protected override int ComputeCurrentDefinitionHashCodeForAxesDerivedObject()
        {
            // The seed keeps this type's hash apart from other axes types that hash the same
            // platform.
            return HashCode.Combine(333007883,
                                    DefinitionalObject.GetDefinitionHashCode(m_platform));
        }

        /// <summary>
        /// Check the object for definitional equivalence on a type-specific basis.  That is, the equivalence comparison has already ensured that
        /// the other object's type is the same type as this object's type, so this method should do the rest of the comparison.
        /// </summary>
        /// <param name="other">the object to check for equivalence. <c>Null</c> is an valid input, and implementations do not have to check for this case.</param>
        /// <returns><c>True</c> if this object is definitionally equivalent on a type-specific basis; <c>false</c> otherwise.</returns>
        protected override bool CheckForSameDefinition(Geometry.Axes other)
        {
            // The platform itself is compared, matching the platform used in the definition hash.
            PlatformOrientationAxes otherAxes = other as PlatformOrientationAxes;
            // A null platform on either side is handled by the definition comparison.
            return otherAxes != null &&
                   DefinitionalObject.AreSameDefinition(m_platform, otherAxes.m_platform);
        }

        /// <summary>
        /// Gets an evaluator for the specified group.
        /// </summary>
        /// <param name="group">The group to use to get the evaluator.</param>
        /// <returns>An evaluator for this instance.</returns>
        /// <exception cref="PropertyInvalidException">Thrown when a valid evaluator cannot be created because a property of this or a dependent object has an invalid value, indicating that the evaluator was not created or is invalid.</exception>
        public override AxesEvaluator GetEvaluator(EvaluatorGroup group)
        {
            // The null checks are done here rather than in the setter, so an instance can be built
            // and filled in before it is valid.
            if (m_platform == null)
            {
                throw new PropertyInvalidException("Platform", PropertyInvalidException.PropertyCannotBeNull);
            }
            else
            {
                // A platform without orientation axes has no orientation to follow, so this is
                // reported against the Platform property.
                if (m_platform.OrientationAxes == null)
                {
                    throw new PropertyInvalidException("Platform", PlatformsLocalization.PlatformHasNullOrientationAxes);
                }
                // The platform's own axes evaluator is returned as is; this class adds no
                // transformation of its own.
                return m_platform.OrientationAxes.GetEvaluator(group);
            }
        }
    }
}
