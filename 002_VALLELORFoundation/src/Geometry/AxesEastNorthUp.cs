using System;
using VALLELOR.Foundation.Celestial;
using VALLELOR.Foundation.Coordinates;
using VALLELOR.Foundation.Geometry.Shapes;
using VALLELOR.Foundation.Infrastructure;
using VALLELOR.Foundation.Time;

namespace VALLELOR.Foundation.Geometry
{
    /// <summary>
    /// An axes that is oriented with the East-North-Up at a reference point.
    /// </summary>
    public class AxesEastNorthUp : Axes
    {
        #region Fields

        /// <summary>
        /// Null until it is set through the property or the two-argument constructor, and
        /// GetEvaluator throws while it is null.
        /// </summary>
        private Point m_referencePoint;
        private CentralBody m_centralBody;

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the central body this instance will be fixed with respect to.
        /// </summary>
        /// <remarks>
        /// If the east-north-up axes should be relative to the same central body as
        /// its <see cref="AxesEastNorthUp.ReferencePoint"/>, this property is not necessary.
        /// </remarks>
        public CentralBody CentralBody
        {
            get { return m_centralBody; }
            set
            {
                ThrowIfFrozen();
                m_centralBody = value;
            }
        }

        /// <summary>
        /// Defines the reference point being used to calculate this east-north-up axes.
        /// This point is located at the origin of the east-north-up axes (0, 0, 0).
        /// </summary>
        public Point ReferencePoint
        {
            get { return m_referencePoint; }
            set
            {
                ThrowIfFrozen();
                m_referencePoint = value;
            }
        }
        #endregion

        #region Constructors

        /// <summary>
        /// Creates a default <see cref="AxesEastNorthUp"/>.
        /// </summary>
        public AxesEastNorthUp()
        {
            // The default takes Earth from the current context's central bodies facet. The
            // reference point stays null and must be set before GetEvaluator is called.
            m_centralBody = CentralBodiesFacet.GetFromContext().Earth;
        }

        /// <summary>
        /// Creates a fully specified <see cref="AxesEastNorthUp"/>.
        /// </summary>
        /// <param name="centralBody">The central body in which axes are referenced and the point is located.</param>
        /// <param name="referencePoint">The east-north-up origin point.</param>
        public AxesEastNorthUp(CentralBody centralBody, Point referencePoint)
        {
            m_centralBody = centralBody;
            m_referencePoint = referencePoint;
        }

        /// <summary>
        /// Creates an <see cref="AxesEastNorthUp"/> from an existing instance.
        /// Used in the cloning process
        /// </summary>
        protected AxesEastNorthUp(AxesEastNorthUp existingInstance, CopyContext context)
            : base(existingInstance, context)
        {
            // Both references are remapped, so a deep copy refers to the copied central body and
            // point when the context holds them.
            m_centralBody = context.UpdateReference(existingInstance.m_centralBody);
            m_referencePoint = context.UpdateReference(existingInstance.m_referencePoint);
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Copies the <see cref="AxesEastNorthUp"/> using a <see cref="CopyContext" />.
        /// </summary>
        /// <param name="context">The context of the copy</param>
        /// <returns>A new copy of the <see cref="AxesEastNorthUp"/></returns>
        public override object Clone(CopyContext context)
        {
            return new AxesEastNorthUp(this, context);
        }

        /// <summary>
        /// Enumerates a list of objects this object depends upon that are not in the global singleton instance.
        /// </summary>
        /// <param name="enumerator">The dependency enumerator to call with each dependency.</param>
        protected override void EnumerateDependenciesOfAxesDerivedObject(DependencyEnumerator enumerator)
        {
            enumerator.Enumerate(m_centralBody);
            enumerator.Enumerate(m_referencePoint);
        }

        /// <summary>
        /// Computes a hash code based on the definition of this object.
        /// </summary>
        /// <returns>Hash code</returns>
        protected override int ComputeCurrentDefinitionHashCodeForAxesDerivedObject()
        {
            // The constant keeps this type's hash apart from other axes types built from the same
            // body and point.
            return HashCode.Combine(
                758247708,
                DefinitionalObject.GetDefinitionHashCode(m_centralBody),
                DefinitionalObject.GetDefinitionHashCode(m_referencePoint));
        }

        /// <summary>
        /// Verifies if the specified object has the same definition as this one.
        /// </summary>
        /// <param name="other">The other object to compare with</param>
        /// <returns><c>true</c> if the two objects have the same definition; otherwise <c>false</c></returns>
        protected override bool CheckForSameDefinition(Axes other)
        {
            AxesEastNorthUp otherAsAxesEastNorthUp = other as AxesEastNorthUp;
            if (otherAsAxesEastNorthUp == null)
                return false;
            // Two instances match only when both the central body and the reference point have the
            // same definitions.
            return DefinitionalObject.AreSameDefinition(m_centralBody, otherAsAxesEastNorthUp.m_centralBody) &&
                   DefinitionalObject.AreSameDefinition(m_referencePoint, otherAsAxesEastNorthUp.m_referencePoint);
        }

        /// <summary>
        /// Computes the relationship of East-North-Up oriented axes relative to a desired planetocentric location on an ellipsoid.
        /// </summary>
        /// <param name="shape">The ellipsoid on which the fixed reference point resides.</param>
        /// <param name="fixedReferencePoint">The planetocentric fixed position on the ellipsoid.</param>
        /// <returns>A <see cref="UnitQuaternion" /> representing the rotation from a planetocentric fixed axes to the East-North-Up axes.</returns>
        /// <seealso cref="AxesEastNorthUp.ComputeFixedToEastNorthUpRotation(Ellipsoid, Motion{Cartesian}, Int32)"/>
        /// <exception cref="ArgumentNullException"><paramref name="shape"/> or <paramref name="fixedReferencePoint"/> are <c>null</c>.</exception>
        /// <remarks>
        /// The coordinates used to compute the region are latitude and longitude computed using a specified ellipsoid.
        /// </remarks>
        public static UnitQuaternion ComputeFixedToEastNorthUpRotation(Ellipsoid shape, Cartesian fixedReferencePoint)
        {
            // Wraps the point as a motion with no derivatives and returns only the rotation.
            return ComputeFixedToEastNorthUpRotation(shape, new Motion<Cartesian>(fixedReferencePoint), 0).Value;
        }

        /// <summary>
        /// Computes the relationship of East-North-Up oriented axes relative to a desired planetocentric location on an ellipsoid.
        /// </summary>
        /// <param name="shape">The ellipsoid on which the fixed reference point resides.</param>
        /// <param name="fixedReferencePoint">The planetocentric fixed position on the ellipsoid.</param>
        /// <param name="order">The number of derivatives of the planetocentric point for which the derivatives of the 
        /// axes transformation should be computed. If zero, only the transformation to the fixed point is computed.</param>
        /// <returns>A <see cref="UnitQuaternion" /> representing the rotation from a planetocentric fixed axes to the East-North-Up axes,
        ///          and <see cref="Cartesian"/> which represent the derivatives of the rotation.</returns>
        /// <remarks>
        /// The coordinates used to compute the region are latitude and longitude computed using a specified ellipsoid.
        /// </remarks>
        /// <exception cref="ArgumentNullException"><paramref name="shape"/> or <paramref name="fixedReferencePoint"/> are <c>null</c>.</exception>
        public static Motion<UnitQuaternion, Cartesian> ComputeFixedToEastNorthUpRotation(
            Ellipsoid shape, Motion<Cartesian> fixedReferencePoint, int order)
        {
            // The up-east-north rotation and its derivatives up to the requested order are
            // computed first. This method then only reorders the axes.
            Motion<UnitQuaternion, Cartesian> upEastNorthToFixed = AxesUpEastNorth.ComputeFixedToUpEastNorthRotation(shape, fixedReferencePoint, order);
            // A rotation of 2π/3 (120 degrees) about (1, 1, 1) cyclically permutes the three axes.
            // This turns the up-east-north ordering into east-north-up without any further tilt.
            AngleAxisRotation upEastNorthToEastNorthUp = new AngleAxisRotation(Constants.TwoPi / 3, new UnitCartesian(1, 1, 1));
            // Axes arguments are reversed below because the inputs to the 
            // ComputeFixedToEastNorthUpRotation are reversed in the definition of the rotation: 
            // up-east-north -> fixed-> east-north-up.  The arguments in the call need to
            // represent these actual relationships.
            return RotationalTransformation.Compose(upEastNorthToEastNorthUp, upEastNorthToFixed, order);
        }

        /// <summary>
        /// Creates an evaluator for evaluating the axes relative to its reference axes.
        /// </summary>
        /// <param name="group">The evaluator group to add the evaluator to.</param>
        /// <returns>
        /// The evaluator for evaluating the axes.
        /// </returns>
        /// <exception cref="ArgumentNullException">
        ///   The <see cref="ArgumentNullException" /> exception is thrown when
        ///   <list type="bullet">
        ///     <item>
        ///       <description><paramref name="group" /> is <see langword="null" />.</description>
        ///     </item>
        ///   </list>
        ///   </exception>
        /// <exception cref="PropertyInvalidException">
        ///   The <see cref="PropertyInvalidException" /> exception is thrown when
        ///   <list type="bullet">
        ///     <item>
        ///       <description><see cref="CentralBody" /> is <see langword="null" />.</description>
        ///     </item>
        ///     <item>
        ///       <description><see cref="ReferencePoint" /> is <see langword="null" />.</description>
        ///     </item>
        ///   </list>
        ///   </exception>
        public override AxesEvaluator GetEvaluator(EvaluatorGroup group)
        {
            if (null == group)
                throw new ArgumentNullException("group");
            // The reference point is checked before the central body, so when both are null the
            // error names ReferencePoint.
            if (null == m_referencePoint)
                throw new PropertyInvalidException("ReferencePoint", PropertyInvalidException.PropertyCannotBeNull);
            if (null == m_centralBody)
                throw new PropertyInvalidException("CentralBody", PropertyInvalidException.PropertyCannotBeNull);
            
            // East-north-up is built as a fixed reordering of the up-east-north axes at the same
            // point and body.
            AxesUpEastNorth upEastNorth = new AxesUpEastNorth(m_centralBody, m_referencePoint);

            // This is the same 120 degree rotation about (1, 1, 1) as in the static method, so
            // both paths give the same axes.
            AngleAxisRotation upEastNorthToEastNorthUp = new AngleAxisRotation(Constants.TwoPi / 3, new UnitCartesian(1, 1, 1));
            AxesFixedOffset result = new AxesFixedOffset(upEastNorth, new UnitQuaternion(upEastNorthToEastNorthUp));

            // The up-east-north and fixed-offset axes are temporaries that hold the current body
            // and point. Assigning new properties afterwards does not change an evaluator already
            // returned.
            return result.GetEvaluator(group).SimplifyIfNotTimeVarying(group);
        }

		#endregion
    }
}
