using System;
using System.Diagnostics.CodeAnalysis;
using System.Security.Permissions;
using VALLELOR.Foundation.Coordinates;
using VALLELOR.Foundation.Geometry;
using VALLELOR.Foundation.Geometry.Shapes;
using VALLELOR.Foundation.Infrastructure;

namespace VALLELOR.Foundation.Celestial
{
    /// <summary>
    /// Defines the Sun as a central body, including its center (center of mass), frames, and
    /// surface shape (<see cref="CentralBody.Shape"/>).
    /// </summary>
    [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification = "This is a specialization of the base class and (especially because of the inertial frame) needs references to the classes used in the base class.")]
    public class SunCentralBody : CentralBody
    {
        /// <summary>
        /// Mean solar radius, published by Seidelmann in (Seidelmann, 1992). 
        /// </summary>
        public static readonly double MeanSolarRadius1992Seidelmann = 6.96e8;

        /// <summary>
        /// Mean solar radius, published by Prussing in (Prussing and Conway, 1993). 
        /// </summary>
        public static readonly double MeanSolarRadius1993Prussing = 6.9599e8;

        /// <summary>
        /// Mean solar radius, published by Carroll in (Carroll and Ostlie, 2007). 
        /// </summary>
        public static readonly double MeanSolarRadius2007Carroll = 6.95508e8;

        /// <summary>
        /// Mean solar radius, published by Seidelmann in (Seidelmann, 1992). 
        /// </summary>
        /// <remarks>
        /// This field is obsolete.  Use either <see cref="MeanSolarRadius1992Seidelmann"/>, <see cref="MeanSolarRadius1993Prussing"/>, or <see cref="MeanSolarRadius2007Carroll"/>.
        /// </remarks>
        [Obsolete("Use either MeanSolarRadius1992Seidelmann, MeanSolarRadius1993Prussing, or MeanSolarRadius2007Carroll.")]
        public static readonly double MeanSolarRadius = MeanSolarRadius1992Seidelmann;

        /// <summary>
        /// Each of the five frames and the center is held in its own field, so replacing one
        /// through a setter leaves the others pointing at whatever they pointed at before.
        /// </summary>
        private Point        m_center;
        private ReferenceFrame m_inertialFrame;
        private ReferenceFrame m_fixedFrame;
        private ReferenceFrame m_principalFrame;
        private ReferenceFrame m_j2000Frame;
        private Ellipsoid      m_shape;

        /// <summary>
        /// Instantiates a new SunCentralBody instance.  By default, the body will have mean radius equal to <see cref="MeanSolarRadius2007Carroll"/>.
        /// </summary>
        public SunCentralBody()
        {
            // The facet is read from the current context, so the Sun is built against whichever
            // barycenter and Earth that context holds at construction time.
            CentralBodiesFacet bodies = CentralBodiesFacet.GetFromContext();
            SolarSystemBarycenter ssBarycenter = bodies.SolarSystemBarycenter;

            // The default center has a zero offset in the barycenter inertial frame, so it
            // coincides with the solar system barycenter, not a separately modelled solar
            // position.
            m_center = new PointFixedOffset(ssBarycenter.InertialFrame, Cartesian.Zero);
            // The inertial frame reuses the barycenter inertial axes and only moves the origin to
            // this body's center.
            m_inertialFrame = new ReferenceFrame(m_center, ssBarycenter.InertialFrame.Axes);
            // The fixed frame rotates with the IAU 2006 orientation model for the Sun, evaluated
            // through the supplied compute delegate.
            m_fixedFrame = new ReferenceFrame(m_center, new IauOrientationAxes(new ComputeIauOrientationParameters(Iau2006Orientation.ComputeSun)));

            // The principal frame starts as the very same object as the fixed frame, so until
            // either is replaced, a change to one frame object's origin is seen through both
            // properties.
            m_principalFrame = m_fixedFrame;

            // A single radius gives a sphere; the default is the 2007 value even though the
            // obsolete MeanSolarRadius field still equals the 1992 value.
            m_shape = new Ellipsoid(MeanSolarRadius2007Carroll);

            // The facet is fetched from the context a second time here, so the Earth used is the
            // one in the context at this point.
            ReferenceFrame earthJ2000 = CentralBodiesFacet.GetFromContext().Earth.J2000Frame;
            // An intermediate frame at the barycenter with Earth J2000 axes, used only to place
            // the point below.
            ReferenceFrame ssBarycenterJ2000Frame = new ReferenceFrame(ssBarycenter.CenterOfMassPoint, earthJ2000.Axes);
            Point ssBarycenterJ2000Point = new PointFixedOffset(ssBarycenterJ2000Frame, Cartesian.Zero);

            // The J2000 frame has its origin at the barycenter and borrows Earth's J2000 axes, so
            // it is not centered on m_center until SynchronizeOrigins runs.
            m_j2000Frame = new ReferenceFrame(ssBarycenterJ2000Point, earthJ2000.Axes);
        }

        /// <summary>
        /// A protected constructor, primarily used for copying.
        /// </summary>
        /// <param name="existingInstance">The existing instance to copy.</param>
        /// <param name="context">An object that provides options for guiding the copy process.</param>
        protected SunCentralBody(SunCentralBody existingInstance, CopyContext context)
            : base(existingInstance, context)
        {
            // The name is copied directly rather than through UpdateReference.
            m_name = existingInstance.m_name;
            m_center = context.UpdateReference(existingInstance.m_center);
            m_inertialFrame = context.UpdateReference(existingInstance.m_inertialFrame);
            m_fixedFrame = context.UpdateReference(existingInstance.m_fixedFrame);
            // The principal frame is taken from the source's principal frame, so a copy keeps a
            // replaced principal frame, and shares the copied fixed frame when the source did.
            m_principalFrame = context.UpdateReference(existingInstance.m_principalFrame);
            m_shape = context.UpdateReference(existingInstance.m_shape);
            m_j2000Frame = context.UpdateReference(existingInstance.m_j2000Frame);
        }

        /// <summary>
        /// A virtual method to return a clone of the instance.
        /// </summary>
        /// <param name="context">An object that provides options for guiding the copy process.</param>
        /// <returns>The returned clone, as an object.</returns>
        public override object Clone(CopyContext context)
        {
            return new SunCentralBody(this, context);
        }

        private string m_name = ModelsLocalization.Sun;
        /// <summary>
        /// Gets or sets the name of the central body.
        /// </summary>
        /// <value>By default, the value is <see cref="ModelsLocalization.Sun"/>.</value>
        public override string Name
        {
            get
            {
                return m_name;
            }
            set
            {
                // Every setter refuses changes once the object is frozen.
                ThrowIfFrozen();
                m_name = value;
            }
        }

        /// <summary>Gets or sets the center of the celestial body.</summary>
        public override Point CenterOfMassPoint
        {
            get{ return m_center;}
            // Moving the center also moves the inertial and fixed frames by mutating their origins
            // in place. The J2000 and principal frames are not touched here; the principal frame
            // follows only while it is the same object as the fixed frame.
            set
            {
                ThrowIfFrozen();
                m_center = value;

                // The frames can be null if a setter cleared them, so their origins are only
                // updated when present.
                if (m_inertialFrame != null)
                {
                    m_inertialFrame.Origin = value;
                }

                if (m_fixedFrame != null)
                {
                    m_fixedFrame.Origin = value;
                }
            }
        }

        /// <summary>Gets or sets the <see cref="ReferenceFrame"/> that is fixed to this central body.</summary>
        public override ReferenceFrame FixedFrame
        {
            get{return m_fixedFrame; }
            set 
            {
                ThrowIfFrozen();
                m_fixedFrame = value;
            }
        }

        /// <summary>Gets or sets the non-rotating <see cref="ReferenceFrame"/> that is centered at this central body.</summary>
        public override ReferenceFrame InertialFrame
        {
            get{ return m_inertialFrame; }
            set 
            {
                ThrowIfFrozen();
                m_inertialFrame = value;
            }
        }

        /// <summary>
        /// Gets or sets a principal-axes frame centered at the center of mass of the celestial object, and aligned such 
        /// the X, Y, and Z axes are aligned with this body's major, semi-major, and minor axis, respectively.
        /// By default, it is equal to <see cref="CentralBody.FixedFrame"/>.
        /// </summary>
        public override ReferenceFrame PrincipalFrame
        {
            get { return m_principalFrame; }
            set
            {
                ThrowIfFrozen();
                m_principalFrame = value;
            }
        }

        /// <summary>
        /// Gets or sets the <see cref="ReferenceFrame"/> with axes at J2000. By default, its axes are those of the
        /// Earth's J2000 frame and its origin is at the center of mass of the solar system barycenter.
        /// </summary>
        /// <remarks>
        /// This member is cloned when the CentralBodiesFacet is cloned.
        /// </remarks>
        public ReferenceFrame J2000Frame
        {
            get { return m_j2000Frame; }
            set
            {
                ThrowIfFrozen();
                m_j2000Frame = value;
            }
        }

        /// <summary>Gets or sets the surface (<see cref="Ellipsoid"/>) that defines the central body, in terms of having a center and radii.</summary>
        public override Ellipsoid Shape
        {
            get { return m_shape; }
            set
            {
                ThrowIfFrozen();
                m_shape = value;
            }
        }

        /// <summary>
        /// When creating a <see cref="DefinitionalObject.GetDefinitionHashCode" />, this abstract object must
        /// compute the hash code from its members and all sub-objects that it depends on.
        /// </summary>
        /// <returns>A hash code for the current definition of the object.</returns>
        protected override int ComputeCurrentDefinitionHashCodeForCentralBodyDerivedObject()
        {
            // The seed constant distinguishes this type's hash from other central bodies with
            // equal members. A null m_name makes GetHashCode throw.
            return HashCode.Combine(-1337667100,
                                    DefinitionalObject.GetDefinitionHashCode(m_center),
                                    DefinitionalObject.GetDefinitionHashCode(m_fixedFrame),
                                    DefinitionalObject.GetDefinitionHashCode(m_inertialFrame),
                                    DefinitionalObject.GetDefinitionHashCode(m_j2000Frame),
                                    m_name.GetHashCode(),
                                    DefinitionalObject.GetDefinitionHashCode(m_principalFrame),
                                    DefinitionalObject.GetDefinitionHashCode(m_shape));
        }

        /// <summary>
        /// Ensures the frames use the same origin.
        /// </summary>
        public override void SynchronizeOrigins()
        {
            // Frames whose origin differs are replaced by new frames at m_center rather than
            // mutated, so the frame objects held elsewhere keep their old origin. Each check
            // dereferences its frame, so a null frame throws here.
            if (!m_inertialFrame.Origin.Equals(m_center))
            {
                m_inertialFrame = new ReferenceFrame(m_center, m_inertialFrame.Axes);
            }

            if (!m_j2000Frame.Origin.Equals(m_center))
            {
                m_j2000Frame = new ReferenceFrame(m_center, m_j2000Frame.Axes);
            }

            if (!m_fixedFrame.Origin.Equals(m_center))
            {
                m_fixedFrame = new ReferenceFrame(m_center, m_fixedFrame.Axes);
            }

            if (!m_principalFrame.Origin.Equals(m_center))
            {
                m_principalFrame = new ReferenceFrame(m_center, m_principalFrame.Axes);
            }
        }

        /// <summary>
        /// Compares this object to the specified central body to determine if they are the same
        /// definitionally (i.e. that all components and sub-objects are the same either by reference
        /// or by value).
        /// </summary>
        /// <param name="other">The central body to compare to this object.</param>
        /// <returns>
        /// true if this object and other are the same type and have definitionally identical members;
        /// otherwise, false.
        /// </returns>
        protected override bool CheckForSameDefinition(CentralBody other)
        {
            // Any other type, including a null argument, is never the same definition.
            SunCentralBody  sunCB = other as SunCentralBody;
            if (sunCB == null)
            {
                return false;
            }

            return (DefinitionalObject.AreSameDefinition(m_shape, sunCB.m_shape) &&
                    DefinitionalObject.AreSameDefinition(m_center, sunCB.m_center) &&
                    DefinitionalObject.AreSameDefinition(m_fixedFrame, sunCB.m_fixedFrame) &&
                    DefinitionalObject.AreSameDefinition(m_inertialFrame, sunCB.m_inertialFrame) &&
                    DefinitionalObject.AreSameDefinition(m_j2000Frame, sunCB.m_j2000Frame) &&
                    DefinitionalObject.AreSameDefinition(m_name, sunCB.m_name) &&
                    DefinitionalObject.AreSameDefinition(m_principalFrame, sunCB.m_principalFrame));
        }

        /// <summary>
        /// When implemented in a derived type, enumerates all dependencies that takes place in the CollectDependencies method.
        /// This method is used internally by the base class and should rarely need to be called directly.  Instead
        /// use the <see cref="DefinitionalObject.Dependencies" /> property.
        /// </summary>
        /// <param name="enumerator">The DependencyEnumerator instance that is used to enumerate the dependencies of the current instance.</param>
        protected override void EnumerateDependenciesOfCentralBodyDerivedObject(DependencyEnumerator enumerator)
        {
            // The shape is compared and hashed but not enumerated as a dependency here.
            enumerator.Enumerate(m_center);
            enumerator.Enumerate(m_fixedFrame);
            enumerator.Enumerate(m_inertialFrame);
            enumerator.Enumerate(m_j2000Frame);
            enumerator.Enumerate(m_principalFrame);
        }
    }
}
