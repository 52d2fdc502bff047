using System;
using System.Collections.Generic;
using System.Linq;
using VALLELOR.Foundation.Celestial;
using VALLELOR.Foundation.Coordinates;
using VALLELOR.Foundation.Geometry;
using VALLELOR.Foundation.Geometry.Shapes;
using VALLELOR.Foundation.Infrastructure;
using VALLELOR.Foundation.Time;

namespace VALLELOR.Foundation.Platforms
{
    /// <summary>
    /// An extension object that can be added to a <see cref="CentralBody"/> to set and 
    /// retrieve the <see cref="EllipsoidSurfaceCurve"/> on the <see cref="CentralBody"/>. 
    /// </summary>
    /// <seealso cref="ICentralBodySurfaceCurveService"/>
    public class CentralBodySurfaceCurve : ObjectExtension, ICentralBodySurfaceCurveService
    {
        #region Fields

        /// <summary>
        /// Stored as given and never checked against m_centralBody, so the curve may be built on a
        /// shape other than this body's; both fields count toward the definition hash and equality.
        /// </summary>
        private EllipsoidSurfaceCurve m_surfaceCurve;
        /// <summary>
        /// Only the central body is reported as a dependency; the surface curve is hashed and
        /// compared but never enumerated.
        /// </summary>
        private CentralBody m_centralBody;

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets or sets the <see cref="EllipsoidSurfaceCurve"/> on the <see cref="CentralBody"/>. 
        /// </summary>
        /// <exception cref="ObjectFrozenException">This instance is <see cref="ObjectExtensibility.IExtensible.IsFrozen"/> and therefore cannot be changed.</exception>
        /// <seealso cref="ICentralBodySurfaceCurveService.SurfaceCurve"/>
        public EllipsoidSurfaceCurve SurfaceCurve
        {
            get { return m_surfaceCurve; }
            set
            {
                // Throws when the extension is frozen, so a curve already used in a hash or
                // definition comparison cannot change afterwards.
                ThrowIfFrozen();
                m_surfaceCurve = value;
            }
        }

        /// <summary>
        /// Gets or sets the <see cref="VALLELOR.Foundation.Celestial.CentralBody"/> instance.
        /// </summary>
        /// <exception cref="ObjectFrozenException">This instance is <see cref="ObjectExtensibility.IExtensible.IsFrozen"/> and therefore cannot be changed.</exception>
        public CentralBody CentralBody
        {
            get { return m_centralBody; }
            set
            {
                // Same frozen check as SurfaceCurve; replacing the body does not rebuild a curve
                // that was made from the old body's shape.
                ThrowIfFrozen();
                m_centralBody = value;
            }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new <see cref="CentralBodySurfaceCurve"/> instance.
        /// </summary>
        public CentralBodySurfaceCurve()
        {
        }

        /// <summary>
        /// Initializes a new <see cref="CentralBodySurfaceCurve"/> instance.
        /// </summary>
        /// <param name="centralBody">
        /// Specifies the <see cref="CentralBody"/> instance.
        /// </param>
        /// <param name="points">
        /// Curve representation of the <see cref="CentralBody"/>.
        /// </param>
        public CentralBodySurfaceCurve(CentralBody centralBody, IEnumerable<Cartographic> points)
        {
            // The native interpreter will take into account the oblateness of the body.
            // When 'CurveType="geodesic"' is set, the native interpreter will randomly give you either a rhumb or a geodesic path.
            // The Ellipsoid math will give you a geodesic path, though.  
            m_surfaceCurve = EllipsoidComplexSurfaceCurve.CreateGeodesic(centralBody.Shape, points);
            // The curve is built from centralBody.Shape before this field is set, so a null
            // centralBody fails on the Shape access and nothing is stored.
            m_centralBody = centralBody;
        }

        /// <summary>
        /// Initializes a new <see cref="CentralBodySurfaceCurve"/> instance.
        /// </summary>
        /// <param name="centralBody">
        /// Specifies the <see cref="CentralBody"/> instance.
        /// </param>
        /// <param name="surfaceCurve">
        /// Curve representation of the <see cref="CentralBody"/>.
        /// </param>
        public CentralBodySurfaceCurve(CentralBody centralBody, EllipsoidSurfaceCurve surfaceCurve)
        {
            // Both arguments are stored as given, with no null check and no check that the curve
            // lies on this body's shape.
            m_surfaceCurve = surfaceCurve;
            m_centralBody = centralBody;
        }

        #endregion

        #region Cloning

        /// <summary>
        /// Initializes a new <see cref="CentralBodySurfaceCurve"/> instance that is a deep copy, or clone, of an existing instance.
        /// </summary>
        /// <param name="existingInstance">
        /// The <see cref="CentralBodySurfaceCurve"/> instance to clone.
        /// </param>
        /// <param name="context">
        /// The context for the cloning operation.
        /// </param>
        protected CentralBodySurfaceCurve(CentralBodySurfaceCurve existingInstance, CopyContext context)
            : base(existingInstance, context)
        {
            // UpdateReference goes through the copy context, so a curve shared by several cloned
            // objects maps to one copy and is not duplicated.
            m_surfaceCurve = context.UpdateReference(existingInstance.m_surfaceCurve);
            // The body passes through the same context, so it stays the same object as any other
            // clone made in this copy that refers to it.
            m_centralBody = context.UpdateReference(existingInstance.m_centralBody);
        }

        /// <summary>
        /// Initializes a new <see cref="CentralBodySurfaceCurve"/> instance that is a deep copy, or clone, of this instance.  All
        /// members will be copied recursively.  If member objects themselves are cloneable, they will also be cloned.
        /// If a context is passed in and a particular member will be cloned, the context will be consulted to see 
        /// if the member has already been cloned.  If so, cloning of that member is skipped and a reference to the
        /// already-clone object will be used.  
        /// </summary>
        /// <param name="context">
        /// Stores information about the objects that have been cloned so far.  If <c>null</c> is passed in,
        /// a new <see cref="CopyContext"/> will be created.
        /// </param>
        /// <returns>
        /// Returns a deep copy, or clone, of this object.
        /// </returns>
        public override object Clone(CopyContext context)
        {
            // Every clone goes through the protected copy constructor, so fields added later must
            // also be copied there.
            return new CentralBodySurfaceCurve(this, context);
        }
        #endregion

        /// <summary>
        /// Enumerates all of the dependencies of the object passed into this method. The dependencies are enumerated via the
        /// methods on the <see cref="DependencyEnumerator"/> class.
        /// </summary>
        /// <param name="enumerator">
        /// The object enumerator.
        /// </param>
        /// <seealso cref="DependencyCollector"/>
        protected override void EnumerateDependenciesOfObjectExtensionDerivedObject(DependencyEnumerator enumerator)
        {
            // Only m_centralBody is enumerated; m_surfaceCurve takes part in hashing and equality
            // but is not reported as a dependency.
            enumerator.Enumerate(m_centralBody);
        }

        /// <summary>
        /// When overridden in a derived class, computes the current definitional hash code for this object.  That is, the hash
        /// code for the current state of this object, not accounting for the possibility for a hash code change in the future due
        /// to a public property change.
        /// </summary>
        /// <remarks>
        /// This method is called only when needed by <see cref="ObjectExtension.DefinitionHashCode"/>, whose documentation should be
        /// consulted for important details regarding hash codes.  Furthermore, it is recommended that all directly derived 
        /// classes of <see cref="ObjectExtension"/> call this method to combine their fields
        /// into a hash code.  Use the utility method <see cref="HashCode.Combine(int,int,int,int,int,int,object,object,object,object,object)" /> 
        /// or <see cref="HashCode.Combine(int,int)" /> to combine together hash codes from the fields that contribute 
        /// to this object's definitional equality.  This method will always be called on an object before 
        /// that object has ever been hashed, but that might occur in a different thread, so <see cref="DefinitionHashCodes.NoDefinitionHashCode"/>
        /// should be avoided where possible.  If it is needed due to no other information being available, 
        /// or any subsequent changes in the object or its dependencies, the same result should be returned.  
        /// The result should also have the same value on every computer, so <see cref="Object.GetHashCode"/> cannot be directly called 
        /// because it may give different results on different computers.
        /// </remarks>
        /// <returns>
        /// The definitional hash code of this object.
        /// </returns>
        protected override int ComputeCurrentDefinitionHashCodeForObjectExtensionDerivedObject()
        {
            // The leading constant sets this type apart from other extensions whose fields hash
            // the same; it must stay fixed so hashes match from run to run.
            return HashCode.Combine(-1204253793, DefinitionalObject.GetDefinitionHashCode(m_centralBody),
                DefinitionalObject.GetDefinitionHashCode(m_surfaceCurve));
        }

        /// <summary>
        /// When overridden in a derived class, returns <c>true</c> if this object has the same definition as the given object.
        /// This method is only called after it has been verified that the objects are on the same hash chain by comparing their
        /// <see cref="ObjectExtension.DefinitionHashCode"/> and their <see cref="DefinitionalObject.DefinitionInfo"/>.  
        /// </summary>
        /// <param name="other">
        /// The other object to compare for equality.  This parameter will not be null, and will be of the same derived type as this object.
        /// The base method checks this and returns <c>false</c> if it is not true.
        /// </param>
        /// <returns>
        /// True if the objects have the same definition, false if otherwise.
        /// </returns>
        protected override bool CheckForSameDefinition(ObjectExtension other)
        {
            // The base class already ensures the same derived type; the as-cast and null test
            // return false instead of throwing if that ever fails.
            CentralBodySurfaceCurve otherObj = other as CentralBodySurfaceCurve;
            if (otherObj == null)
                return false;

            // Must compare the same fields hashed above, or objects that count as equal could get
            // different definition hash codes.
            return DefinitionalObject.AreSameDefinition(m_centralBody, otherObj.m_centralBody) &&
                DefinitionalObject.AreSameDefinition(m_surfaceCurve, otherObj.m_surfaceCurve);
        }
    }
}
