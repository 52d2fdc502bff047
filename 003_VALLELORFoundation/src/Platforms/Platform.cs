using System;
using VALLELOR.Foundation.Geometry;
using VALLELOR.Foundation.Infrastructure;
using Point=VALLELOR.Foundation.Geometry.Point;

namespace VALLELOR.Foundation.Platforms
{
    /// <summary>
    /// An entity that can be given position and orientation that can be part of larger
    /// composite structures.
    /// </summary>
    /// <threadsafety static="true" instance="true" />
    public class Platform : ExtensibleObject, IServiceProvider, IKinematicStateService, ILocationPointService, IOrientationAxesService, ISetOrientationAxesService, IParentService, INameService
    {
        #region Fields

        private string m_name;
        private Platform m_parent;
        private readonly ChildPlatformCollection m_children;
        private readonly ReferenceFrame m_referenceFrame = new ReferenceFrame(null, null);

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets or sets the name that describes this platform.
        /// </summary>
        /// <value>The name that describes this platform or <see langword="null" /> if no name has been set.</value>
        /// <exception cref="FrozenException">This instance is frozen.</exception>
        public string Name
        {
            get { return m_name; }
            set
            {
                ThrowIfFrozen();
                m_name = value;
            }
        }

        /// <summary>
        /// Gets the parent of this instance, if any.
        /// </summary>
        public Platform Parent
        {
            get { return m_parent; }
            internal set
            {
                ThrowIfFrozen();
                m_parent = value;
            }
        }

        /// <summary>
        /// This explicit implementation exposes the typed parent through the IParentService
        /// interface as a plain IServiceProvider.
        /// </summary>
        [CSToJavaExclude("Unnecessary because of covariant return types in Java.")]
        IServiceProvider IParentService.Parent
        {
            get { return m_parent; }
        }

        /// <summary>
        /// Gets the collection of children of this platform.
        /// </summary>
        public PlatformCollection Children
        {
            get { return m_children; }
        }

        /// <summary>
        /// Gets or sets the point associated with the platform, in this platform's parent's
        /// reference frame.
        /// </summary>
        /// <value>
        /// The point associated with the platform, in this platform's parent's reference frame.
        /// </value>
        /// <exception cref="FrozenException">This instance is frozen.</exception>
        public Point LocationPoint
        {
            get { return ReferenceFrame.Origin; }
            set
            {
                ThrowIfFrozen();
                // The location is stored as the origin of this platform's own reference frame, so
                // it is expressed in the parent's coordinate system.
                ReferenceFrame.Origin = value;
            }
        }

        /// <summary>
        /// Gets or sets the axes associated with the platform, in this platform's parent's
        /// reference frame.
        /// </summary>
        /// <value>
        /// The axes associated with the platform, in this platform's parent's reference frame.
        /// </value>
        /// <remarks>
        /// This property is frozen if this instance is frozen.
        /// </remarks>
        /// <exception cref="FrozenException">This instance is frozen.</exception>
        public Axes OrientationAxes
        {
            get { return ReferenceFrame.Axes; }
            set
            {
                ThrowIfFrozen();
                // The orientation is stored as the axes of this platform's reference frame, which
                // is the same object returned by ReferenceFrame.
                ReferenceFrame.Axes = value;
            }
        }

        /// <summary>
        /// Gets the reference frame for the platform, which defines the position and orientation of the
        /// platform in the coordinate system of its parent.
        /// </summary>
        /// <value>
        /// The reference frame for the platform, which defines the position and orientation of the
        /// platform in the coordinate system of its parent.
        /// </value>
        public ReferenceFrame ReferenceFrame
        {
            get { return m_referenceFrame; }
        }

        #endregion

        #region Constructor

        /// <summary>
        /// Instantiates a new instance.
        /// </summary>
        public Platform()
            : this(null)
        {
        }

        /// <summary>
        /// Instantiates a new instance.
        /// </summary>
        /// <param name="name">The name that is given to the platform.</param>
        public Platform(string name)
        {
            m_name = name;
            // The collection gets this instance as its owner, which lets children added to it be
            // linked back to this platform.
            m_children = new ChildPlatformCollection(this);
        }

        /// <summary>
        /// Instantiates a new instance with the given location and orientation.
        /// </summary>
        /// <param name="name">The name that is given to the platform.</param>
        /// <param name="locationPoint">The point to use as the location for this platform.</param>
        /// <param name="orientationAxes">The axes to use as the orientation for this platform.</param>
        public Platform(string name, Point locationPoint, Axes orientationAxes)
            : this(name)
        {
            // These assignments go straight to the frame fields and skip the freeze check, since a
            // new instance cannot be frozen yet.
            m_referenceFrame.Origin = locationPoint;
            m_referenceFrame.Axes = orientationAxes;
        }

        /// <summary>
        /// Constructs a new instance as a duplicate of an existing instance.
        /// </summary>
        /// <param name="existingInstance">The instance to duplicate.</param>
        /// <param name="context">The context controlling the copy operation.</param>
        protected Platform(Platform existingInstance, CopyContext context)
            : base(existingInstance, context)
        {
            m_name = existingInstance.Name;
            // UpdateReference returns the copy already made in this context for the parent, or the
            // same parent object when none was made.
            m_parent = context.UpdateReference(existingInstance.m_parent);
            // Getting back the original parent means the parent is not being copied along with
            // this platform. Keeping it would link this copy to a parent whose Children collection
            // does not list it, so the link is dropped and only a parent copied in the same
            // context relinks it.
            if (m_parent == existingInstance.m_parent)
            {
                m_parent = null; //prevent circular reference; parent can sort itself out.
            }
            m_children = new ChildPlatformCollection(this);
            // Only children that the context maps to a different object are added. A child that
            // comes back unchanged still belongs to the original platform and is left out, so a
            // copy may have fewer children than its source.
            foreach (Platform child in existingInstance.m_children)
            {
                Platform newChild = context.UpdateReference(child);
                if (!ReferenceEquals(child, newChild))
                {
                    m_children.Add(newChild);
                }
            }
            // A reference frame copied elsewhere in the same context is shared. Otherwise the
            // frame is cloned here, so the copy never shares a mutable frame with the source.
            m_referenceFrame = context.UpdateReference(existingInstance.m_referenceFrame);
            if (m_referenceFrame == existingInstance.m_referenceFrame)
            {
                m_referenceFrame = (ReferenceFrame)existingInstance.m_referenceFrame.Clone(context);
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Returns a new instance that is a copy of the current instance.
        /// </summary>
        /// <param name="context">The context controlling the copy operation.</param>
        /// <returns>
        /// A new instance that is a copy of this instance.
        /// </returns>
        public override object Clone(CopyContext context)
        {
            return new Platform(this, context);
        }

        /// <summary>
        /// Enumerates the dependencies of this instance, such as its parent, its children and its
        /// reference frame, so that algorithms like freeze can function correctly.
        /// </summary>
        /// <param name="enumerator">The enumerate functor called on each reference within the instance.</param>
        protected override void EnumerateDependenciesOfExtensibleObjectDerivedObject(
            DependencyEnumerator enumerator)
        {
            // Parent, children and frame are all reported, so operations that walk dependencies
            // also reach the tree linked to this platform.
            enumerator.Enumerate(m_parent);
            enumerator.Enumerate(m_children);
            enumerator.Enumerate(m_referenceFrame);
        }

        #endregion

        #region Protected Methods

        /// <summary>
        /// Checks the provided instance for the same definition as this instance.
        /// </summary>
        /// <returns>
        /// True if both instances describe the same definition; false otherwise.
        /// </returns>
        protected sealed override bool CheckForSameDefinition(
            ExtensibleObject other)
        {
            Platform otherPlatform = other as Platform;

            // The Platform-typed overload runs before the field comparisons, so a derived type can
            // reject a mismatch on its own data or type before names, frames and children are
            // compared. The parent is not compared, so equal platforms may sit under different
            // parents.
            return otherPlatform != null
                   && CheckForSameDefinition(otherPlatform)
                   && this.m_name == otherPlatform.m_name
                   && AreSameDefinition(this.m_referenceFrame, otherPlatform.m_referenceFrame)
                   && AreSameDefinition(this.m_children, otherPlatform.m_children);
        }

        /// <summary>
        /// Checks the provided instance for the same definition as this instance.
        /// </summary>
        /// <returns>
        /// True if both instances describe the same definition; false otherwise.
        /// </returns>
        /// <remarks>
        /// Derived types of Platform should override this method instead of the identically named but protected method
        /// that takes a <see cref="ExtensibleObject"/> argument instead.This method only needs to handle the additional
        /// database derived from Platform. 
        /// </remarks>
        protected virtual bool CheckForSameDefinition(Platform other)
        {
            // This base version accepts only an exact Platform. A derived type that does not
            // override it therefore never matches another instance, not even one of its own type.
            return other != null
                && other.GetType() == typeof(Platform);
        }

        /// <summary>
        /// Computes the hash code of only the additional data derived from ExtensibleObject by the derived object.
        /// </summary>
        /// <returns>
        /// The hash code of only the additional data derived from ExtensibleObject by the derived object.
        /// </returns>
        protected override int ComputeCurrentHashCodeForExtensibleObjectDerivedObject()
        {
            // The derived-type hook goes first, followed by the same fields the equality check
            // compares. The parent is left out, since CheckForSameDefinition ignores it.
            return HashCode.Combine(
                ComputeCurrentPlatformDerivedObjectHashCode(),
                HashCode.GetHashCode(m_name),
                GetDefinitionHashCode(m_referenceFrame),
                GetDefinitionHashCode(m_children));
        }

        /// <summary>
        /// Freezes all aggregated objects of the derived object that do not promise immutability in their <see cref="IFreezable"/>
        /// interface but whose definition is still considered part of this type and are therefore accessible only in
        /// <see cref="IEquatableDefinition.AreSameDefinition"/> or other methods for reasoning about or manipulating only the
        /// definitional aspects of an object.
        /// </summary>
        protected override void FreezeAggregatedObjectsInExtensibleObjectDerivedObject()
        {
            // The frame and the children are mutable and hold this platform's position and
            // structure, so they are frozen with it. Once frozen, LocationPoint and
            // OrientationAxes can no longer be changed through the frame either.
            m_referenceFrame.Freeze();
            m_children.Freeze();
            FreezePlatformDerivedObjectAggregatedObjects();
        }

        /// <summary>
        /// Computes the hash code of only the additional data derived from ExtensibleObject by the derived object.
        /// </summary>
        /// <returns>
        /// The hash code of only the additional data derived from ExtensibleObject by the derived object.
        /// </returns>
        /// <remarks>
        /// Derived types of Platform should override this method instead of the identically named but protected method
        /// that takes no arguments instead.This method only needs to handle the additional
        /// database derived from Platform. The override should not resolve to its base which would cause double counting of hash codes.
        /// One level of base class resolution is handeled in this type already.
        /// </remarks>
        protected virtual int ComputeCurrentPlatformDerivedObjectHashCode()
        {
            // This is the fixed seed for a plain Platform. An override replaces it and, as the
            // remarks say, should not call this base, so the seed is not counted twice.
            return 677765220;
        }

        /// <summary>
        /// Freezes all aggregated objects of the derived type derived from IFreezable..
        /// </summary>
        protected virtual void FreezePlatformDerivedObjectAggregatedObjects()
        {
        }

        #endregion
    }
}
