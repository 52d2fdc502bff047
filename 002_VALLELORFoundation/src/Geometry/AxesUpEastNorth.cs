using System;
using VALLELOR.Foundation;
using VALLELOR.Foundation.Celestial;
using VALLELOR.Foundation.Coordinates;
using VALLELOR.Foundation.Geometry;
using VALLELOR.Foundation.Geometry.Shapes;
using VALLELOR.Foundation.Infrastructure;

namespace VALLELOR.Foundation.Geometry
{
    /// <summary>
    /// An axes with the Z axis aligned along the surface normal of the central body.  The X axis is aligned along the 
    /// East direction, and the Y axis is aligned along the North direction.
    /// </summary>
    internal class AxesUpEastNorth : Axes
    {
        private Point m_referencePoint;
        private CentralBody m_centralBody;

        /// <summary>
        /// Gets or sets the reference body
        /// </summary>
        /// <value>The reference body.</value>
        public CentralBody CentralBody
        {
            get { return m_centralBody; }
            set
            {
                // Properties cannot change once the object is frozen, which keeps definition
                // hashes and evaluators valid.
                ThrowIfFrozen();
                m_centralBody = value;
            }
        }

        /// <summary>
        /// Gets or sets the reference point.
        /// </summary>
        /// <value>The reference point.</value>
        public Point ReferencePoint
        {
            get { return m_referencePoint; }
            set
            {
                ThrowIfFrozen();
                m_referencePoint = value;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AxesUpEastNorth"/> class.
        /// </summary>
        public AxesUpEastNorth()
        {
            // The default body comes from the current context and the reference point stays null
            // until set; GetEvaluator rejects it until then.
            m_centralBody = CentralBodiesFacet.GetFromContext().Earth;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AxesUpEastNorth"/> class.
        /// </summary>
        /// <param name="centralBody">The central body.</param>
        /// <param name="referencePoint">The reference point.</param>
        public AxesUpEastNorth(CentralBody centralBody, Point referencePoint)
        {
            m_centralBody = centralBody;
            m_referencePoint = referencePoint;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AxesUpEastNorth" /> class.
        /// </summary>
        /// <param name="existingInstance">The existing instance from which to copy.</param>
        /// <param name="context">Defines the behavior of the copy operation and manages the mapping of references.</param>
        protected AxesUpEastNorth(AxesUpEastNorth existingInstance, CopyContext context)
            : base(existingInstance, context)
        {
            // References go through the copy context so that shared dependencies map to the same
            // copied objects.
            m_centralBody = context.UpdateReference(existingInstance.m_centralBody);
            m_referencePoint = context.UpdateReference(existingInstance.m_referencePoint);
        }

        /// <summary>
        /// Clones this instance.
        /// </summary>
        /// <param name="context">Defines the behavior of the copy operation.</param>
        /// <returns>The copy.</returns>
        public override object Clone(CopyContext context)
        {
            return new AxesUpEastNorth(this, context);
        }

        /// <summary>
        /// Enumerates the dependencies.
        /// </summary>
        /// <param name="enumerator">The enumerator.</param>
        protected override void EnumerateDependenciesOfAxesDerivedObject(DependencyEnumerator enumerator)
        {
            enumerator.Enumerate(m_centralBody);
            enumerator.Enumerate(m_referencePoint);
        }

        /// <summary>
        /// Internal method for getting the hash code if this entire object and its dependencies
        /// do not change.  Only useful for equality comparison by exactly type.  The value is not 
        /// useful as a unique identifier for an object since two objects with the same definition
        /// will return the same value.
        /// </summary>
        protected override int ComputeCurrentDefinitionHashCodeForAxesDerivedObject()
        {
            // The constant seeds the hash so this type differs from other axes types with similar
            // dependencies; it must stay consistent with CheckForSameDefinition.
            return HashCode.Combine(-685814500,
                                    DefinitionalObject.GetDefinitionHashCode(m_centralBody),
                                    DefinitionalObject.GetDefinitionHashCode(m_referencePoint));
        }

        /// <summary>
        /// Checks for same definition if the HashCodes and Types are identical.
        /// </summary>
        protected override bool CheckForSameDefinition(Axes other)
        {
            AxesUpEastNorth castOther = other as AxesUpEastNorth;
            return (castOther != null) &&
                   (DefinitionalObject.AreSameDefinition(m_centralBody, castOther.m_centralBody)) &&
                   (DefinitionalObject.AreSameDefinition(m_referencePoint, castOther.m_referencePoint));
        }      

        /// <summary>
        /// Computes the transformation of the <see cref="AxesUpEastNorth"/> to a referenced axes (as defined by "parent").
        /// </summary>
        /// <param name="shape">The shape.</param>
        /// <param name="fixedReferencePoint">The fixed position of the reference point.</param>
        /// <returns>The rotation.</returns>
        public static UnitQuaternion ComputeFixedToUpEastNorthRotation(Ellipsoid shape, Cartesian fixedReferencePoint)
        {
            // A static position is wrapped as a zero-order motion, so only the rotation value is
            // computed and returned.
            return ComputeFixedToUpEastNorthRotation(shape, new Motion<Cartesian>(fixedReferencePoint), 0).Value;
        }

        /// <summary>
        /// Computes the transformation of the <see cref="AxesUpEastNorth"/> to a referenced axes (as defined by "parent").
        /// </summary>
        /// <param name="shape">The shape.</param>
        /// <param name="fixedReferencePoint">The fixed position of the reference point.</param>
        /// <param name="order">The order.</param>
        /// <returns>The rotation, as a motion.</returns>
        public static Motion<UnitQuaternion, Cartesian> ComputeFixedToUpEastNorthRotation(Ellipsoid shape, Motion<Cartesian> fixedReferencePoint, int order)
        {
            // The derivative order requested can never exceed what the input motion carries;
            // asking the projection and normal for more would read derivatives the reference point
            // does not supply.
            order = Math.Min(order, fixedReferencePoint.Order);

            // The normal is taken at the surface projection rather than at the point itself, so a
            // point above or below the surface gets the same orientation as its footprint.
            Motion<Cartesian> positionSurface = shape.SurfaceProjection(fixedReferencePoint, order);

            // The surface normal becomes the Z (up) axis; ComputeTransformation aligns it with
            // UnitZ and fixes the remaining axes by its own constraint.
            Motion<UnitCartesian, Cartesian> discribingVector = shape.SurfaceNormalMotion(positionSurface, order);
            // The constraining vector is a constant unit Z with zero first and second derivatives,
            // so it adds no rate terms to the result.
            Motion<UnitCartesian, Cartesian> discribedVector = new Motion<UnitCartesian, Cartesian>(UnitCartesian.UnitZ, Cartesian.Zero, Cartesian.Zero);

            return AxesAlignedConstrained.ComputeTransformation(discribingVector, discribedVector, order);
        }

        /// <summary>
        /// Gets the evaluator.
        /// </summary>
        /// <param name="group">The group.</param>
        /// <returns>The axes evaluator.</returns>
        public override AxesEvaluator GetEvaluator(EvaluatorGroup group)
        {
            // Every required input is checked before any vector is built, so a missing property
            // fails here rather than during evaluation.
            if (group == null)
                throw new ArgumentNullException("group");
            if (m_referencePoint == null)
                throw new PropertyInvalidException("ReferencePoint", PropertyInvalidException.PropertyCannotBeNull);
            if (m_centralBody == null)
                throw new PropertyInvalidException("CentralBody", PropertyInvalidException.PropertyCannotBeNull);

            // The principal column is the ellipsoid normal at the reference point, expressed in
            // the body's fixed frame; this becomes up.
            VectorEllipsoidSurfaceNormal column1 = new VectorEllipsoidSurfaceNormal(m_centralBody.Shape, m_centralBody.FixedFrame, m_referencePoint);
            // The body's fixed Z axis (the pole) constrains the second axis, which is what makes
            // the remaining axes point east and north. At a pole the normal and this vector are
            // nearly parallel.
            VectorFixed column2 = new VectorFixed(m_centralBody.FixedFrame.Axes, UnitCartesian.UnitZ);
            AxesAlignedConstrained column = new AxesAlignedConstrained(column1, column2);

            // The evaluator comes from the composed aligned-constrained axes, so its time
            // behaviour follows the reference point's motion.
            return column.GetEvaluator(group);
        }
    }
}
