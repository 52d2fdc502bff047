using System;
using VALLELOR.Foundation.Celestial;
using VALLELOR.Foundation.Geometry;
using VALLELOR.Foundation.Geometry.Shapes;
using VALLELOR.Foundation.Infrastructure;
using VALLELOR.Foundation.NumericalMethods;

namespace VALLELOR.Foundation.Celestial
{
    /// <summary>
    /// Represents the moon as a central body.
    /// </summary>
    public class MoonCentralBody : CentralBody
    {
        /// <summary>
        /// The recommended average lunar radius value, taken from IAU Commission 16 on Natural Satellites
        /// 2000 Meeting Report.
        /// </summary>
        public static readonly double Iau2000MeanLunarRadius = 1737400.0;

        private string m_name = ModelsLocalization.Moon;

        private Point m_centerOfMassPoint;
        private ReferenceFrame m_inertialFrame;
        private ReferenceFrame m_fixedFrame;
        private ReferenceFrame m_principalFrame;
        private Ellipsoid m_shape;

        /// <summary>
        /// Creates a new default instance.
        /// 
        /// By default:
        /// <list type="bullet">
        ///   <item>
        ///     The <see cref="Name">Name</see> is set to the localized value of "Moon".
        ///   </item>
        ///   <item>
        ///     The <see cref="Shape">shape</see> is set to a spherical ellipsoid using the <see cref="Iau2000MeanLunarRadius" /> radius.
        ///   </item>
        ///   <item>
        ///     The <see cref="CenterOfMassPoint">point representing the center of mass of the lunar central body</see> is set to 
        ///     <see cref="Simon1994PlanetaryPositions.Moon" />, which uses the high-accuracy Simon 1994 model of planetary positions.
        ///   </item>
        ///   <item>
        ///     The <see cref="FixedFrame"/> and <see cref="PrincipalFrame"/> are set to a frame centered at the <see cref="CenterOfMassPoint" />
        ///     and using <see cref="IauOrientationAxes"/> created from the values provided by the <see cref="Iau2006Orientation.ComputeMoon"/> method.
        ///   </item>
        ///   <item>
        ///     The <see cref="InertialFrame" /> is set to a frame centered at the <see cref="CenterOfMassPoint" /> and using
        ///     <see cref="CentralBodyInertialAxes"/> (TOD-compatible) created from the values provided by the <see cref="Iau2006Orientation.ComputeMoon"/> method.
        ///   </item>
        /// </list>
        /// </summary>
        public MoonCentralBody()
        {
            m_centerOfMassPoint = Simon1994PlanetaryPositions.Moon;
            m_inertialFrame     = new ReferenceFrame(m_centerOfMassPoint, new CentralBodyInertialAxes(Iau2006Orientation.ComputeMoon));
            m_fixedFrame        = new ReferenceFrame(m_centerOfMassPoint, new IauOrientationAxes(Iau2006Orientation.ComputeMoon));
            // The principal frame starts as the very same object as the fixed frame, not a copy,
            // so setting CenterOfMassPoint moves its origin too through the fixed frame's Origin
            // setter.
            m_principalFrame    = m_fixedFrame;
            // Passing a single radius gives a sphere, so every axis is 1737400 m.
            m_shape             = new Ellipsoid(Iau2000MeanLunarRadius);
        }

        /// <summary>
        /// A protected constructor to be used only by the <see cref="ICloneable.Clone"/> method.
        /// </summary>
        /// <param name="existingInstance">The existing instance to copy.</param>
        /// <param name="context">The <see cref="CopyContext"/> instance that keeps track
        /// of previously copied instances, so as to allow for the proper copying of cyclical
        /// dependencies and to avoid the copying of singleton instances.</param>
        protected MoonCentralBody(MoonCentralBody existingInstance, CopyContext context)
            : base(existingInstance, context)
        {
            // A string needs no copy context, so the name is shared directly.
            m_name = existingInstance.m_name;
            m_centerOfMassPoint = context.UpdateReference(existingInstance.m_centerOfMassPoint);
            m_inertialFrame     = context.UpdateReference(existingInstance.m_inertialFrame);
            m_fixedFrame        = context.UpdateReference(existingInstance.m_fixedFrame);
            // Since the copy context tracks copied instances, a principal frame that is the same
            // object as the fixed frame is expected to stay shared in the copy instead of becoming
            // a second frame.
            m_principalFrame    = context.UpdateReference(existingInstance.m_principalFrame);
            m_shape             = context.UpdateReference(existingInstance.m_shape);
        }

        /// <summary>
        /// Returns an independent copy of this instance.
        /// </summary>
        /// <param name="context">The <see cref="CopyContext"/> instance that keeps track 
        /// of previously copied instances, so as to allow for the proper copying of cyclical 
        /// dependencies and to avoid the copying of singleton instances.</param>
        /// <returns>A new instance that is an independent copy of this instance.</returns>
        public override object Clone(CopyContext context)
        {
            return new MoonCentralBody(this, context);
        }

        /// <summary>
        /// A user-specified name for display purposes (i.e. "Moon").
        /// The default value is the localized name "Moon". 
        /// </summary>
        /// <seealso cref="CentralBody"/>
        public override string Name
        {
            get { return m_name; }

            set
            {
                // Each setter checks the frozen state first, so a frozen instance keeps its
                // current value and the assignment does not happen.
                ThrowIfFrozen();
                m_name = value;
            }
        }

        /// <summary>
        /// Gets or sets a point representing the center of mass of the lunar central body.
        /// The default is an instance of <see cref="Simon1994PlanetaryPositions.Moon"/>.
        /// </summary>
        public override Point CenterOfMassPoint
        {
            get { return m_centerOfMassPoint; }
            set
            {
                ThrowIfFrozen();
                // The principal frame is not touched here directly. It follows the new point only
                // while it is still the same object as the fixed frame; after PrincipalFrame has
                // been assigned separately, call SynchronizeOrigins to realign it.
                m_centerOfMassPoint = value;

                // Make sure that our reference frames have the new center of mass point as their origin
                if (m_inertialFrame != null)
                {
                    // The frames are updated in place rather than rebuilt, so any other holder of
                    // these frame objects sees the new origin as well.
                    m_inertialFrame.Origin = value;
                }
                if (m_fixedFrame != null)
                {
                    m_fixedFrame.Origin = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets a reference frame centered at the central body's center of mass
        /// which rotates with the central body. The default is the moon equatorial 
        /// frame defined by <see cref="Iau2006Orientation.ComputeMoon"/>.
        /// </summary>
        public override ReferenceFrame FixedFrame
        {
            get { return m_fixedFrame; }
            set
            {
                ThrowIfFrozen();
                m_fixedFrame = value;
            }
        }

        /// <summary>
        /// Gets or sets a reference frame centered at the central body's center of mass. 
        /// The default is the moon mean equator, mean equinox frame defined by
        /// <see cref="Iau2006Orientation.ComputeMoon"/>.
        /// </summary>
        public override ReferenceFrame InertialFrame
        {
            get { return m_inertialFrame; }
            set
            {
                ThrowIfFrozen();
                m_inertialFrame = value;
            }
        }

        /// <summary>
        /// Gets or sets the principal frame (i.e. global frame of reference)
        /// for this celestial body. The default is the <see cref="MoonCentralBody.FixedFrame" />.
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
        /// Gets or sets the shape of the central body. The default is a spherical
        /// ellipsoid modeled on the IAU 2000 recommended mean radius value.
        /// </summary>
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
        /// Enumerates the dependencies of this <see cref="DefinitionalObject"/> instance.
        /// </summary>
        /// <param name="enumerator">The <see cref="DependencyEnumerator"/> instance with which to enumerate the dependencies.</param>
        protected override void EnumerateDependenciesOfCentralBodyDerivedObject(DependencyEnumerator enumerator)
        {
            // The shape and name are not enumerated as dependencies, though both take part in the
            // hash and the definition check.
            enumerator.Enumerate(m_centerOfMassPoint);
            enumerator.Enumerate(m_fixedFrame);
            enumerator.Enumerate(m_inertialFrame);

            enumerator.Enumerate(m_principalFrame);
        }

        /// <summary>
        /// Computes the current hash code of this instance when its <see cref="DefinitionalObject.ComputeDefinitionHashCode"/> method 
        /// is called.  This is the implementation of the abstract method called by the non-virtual <see cref="DefinitionalObject.ComputeDefinitionHashCode"/> 
        /// method of the <see cref="DefinitionalObject"/> base class.  Dependent classes override this method to incorporate the hash code for
        /// the dependencies of this object.
        /// </summary>
        /// <returns>the hash code of this instance.</returns>
        protected override int ComputeCurrentDefinitionHashCodeForCentralBodyDerivedObject()
        {
            // Every field that CheckForSameDefinition compares is folded in here, so two bodies
            // that compare as identical yield the same hash. Keep this list and that method in
            // step when adding fields.
            return VALLELOR.Foundation.Infrastructure.HashCode.Combine(
                -591197749, // Signature so that same-type-but-different-assignment intances will have different definition hashcodes.
                DefinitionalObject.GetDefinitionHashCode(m_centerOfMassPoint),
                DefinitionalObject.GetDefinitionHashCode(m_fixedFrame),
                DefinitionalObject.GetDefinitionHashCode(m_inertialFrame),
                m_name.GetHashCode(),
                DefinitionalObject.GetDefinitionHashCode(m_principalFrame),
                DefinitionalObject.GetDefinitionHashCode(m_shape)
            );
        }

        /// <summary>
        /// Synchronizes the origins of all properties to the <see cref="CenterOfMassPoint" />.
        /// </summary>
        public override void SynchronizeOrigins()
        {
            // Frames with a different origin are replaced with new frames on the same axes instead
            // of being mutated, so frame objects held elsewhere keep their old origin. This also
            // breaks any sharing between the fixed and principal frames. A null frame makes this
            // throw.
            if (!m_inertialFrame.Origin.Equals(m_centerOfMassPoint))
            {
                m_inertialFrame = new ReferenceFrame(m_centerOfMassPoint, m_inertialFrame.Axes);
            }

            if (!m_fixedFrame.Origin.Equals(m_centerOfMassPoint))
            {
                m_fixedFrame = new ReferenceFrame(m_centerOfMassPoint, m_fixedFrame.Axes);
            }

            // This runs after the fixed frame may already have been replaced, so a principal frame
            // that was shared with the old fixed frame is now compared on its own and gets a
            // separate new frame.
            if (!m_principalFrame.Origin.Equals(m_centerOfMassPoint))
            {
                m_principalFrame = new ReferenceFrame(m_centerOfMassPoint, m_principalFrame.Axes);
            }
        }

        /// <summary>
        /// Determines whether the specified <see cref="CentralBody"/> 
        /// is definitionally identical to this instance.
        /// </summary>
        /// <param name="other">The other <see cref="CentralBody"/> to test.</param>
        /// <returns>
        /// True if the specified <see cref="CentralBody"/> is definitionally identical, otherwise false.
        /// </returns>
        /// <seealso cref="IEquatableDefinition&lt;T&gt;.IsDefinitionallyIdenticalTo"/>
        /// <seealso cref="CentralBody.IsDefinitionallyIdenticalTo"/>
        protected override bool CheckForSameDefinition(CentralBody other)
        {
            // Only another MoonCentralBody can match; a different CentralBody type, or null, is
            // never definitionally identical.
            var cbOther = other as MoonCentralBody;
            return (cbOther != null &&
                    DefinitionalObject.AreSameDefinition(m_centerOfMassPoint, cbOther.m_centerOfMassPoint) &&
                    DefinitionalObject.AreSameDefinition(m_fixedFrame, cbOther.m_fixedFrame) &&
                    DefinitionalObject.AreSameDefinition(m_inertialFrame, cbOther.m_inertialFrame) &&
                    DefinitionalObject.AreSameDefinition(m_name, cbOther.m_name) &&
                    DefinitionalObject.AreSameDefinition(m_principalFrame, cbOther.m_principalFrame) &&
                    DefinitionalObject.AreSameDefinition(m_shape, cbOther.m_shape)
                   );
        }

    }
}
