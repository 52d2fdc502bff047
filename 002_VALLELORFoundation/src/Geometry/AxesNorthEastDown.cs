using VALLELOR.Foundation.Celestial;
using VALLELOR.Foundation.Coordinates;
using VALLELOR.Foundation.Geometry.Shapes;
using VALLELOR.Foundation.Infrastructure;

namespace VALLELOR.Foundation.Geometry
{
    /// <summary>
    /// Defines an axes such that +X is aligned with North, +Y is aligned with East, and +Z is aligned with Down as determined by the
    /// reference point. More formally, the +X axis is in the direction of the infinitesimally small change in position that would occur
    /// by increasing the latitude defined by the <see cref="ReferencePoint"/>; the +Y axis is in the direction of the infinitesimally
    /// small change in position that would occur by increasing the longitude defined by the <see cref="ReferencePoint"/>; and the +Z
    /// axis is in the direction of decreasing height with respect to the ellipsoid as defined by <see cref="CentralBody"/>, which may
    /// or may not be in the direction of the center of the central body. Such an axes frequently used for a local navigation frame.
    /// </summary>
    public class AxesNorthEastDown : Axes
    {
        private Point m_referencePoint;
        private CentralBody m_centralBody;

        /// <summary>
        /// Gets or sets the celestial body used to define what direction is currently down.
        /// </summary>
        /// <exception cref="ObjectFrozenException">Thrown when attempting to set a property after this object 
        /// has been frozen.  Once an object is frozen, it may no longer be changed.</exception>
        public CentralBody CentralBody
        {
            get
            {
                return m_centralBody;
            }
            set
            {
                ThrowIfFrozen();

                m_centralBody = value;
            }
        }

        /// <summary>
        /// Gets or sets the point used to define the +X (North), +Y (East) and +Z (Down) vectors of this axes.
        /// </summary>
        /// <exception cref="ObjectFrozenException">Thrown when attempting to set a property after this object 
        /// has been frozen.  Once an object is frozen, it may no longer be changed.</exception>
        public Point ReferencePoint
        {
            get
            {
                return m_referencePoint;
            }
            set
            {
                ThrowIfFrozen();

                m_referencePoint = value;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AxesNorthEastDown"/> class.
        /// </summary>
        public AxesNorthEastDown()
        {
            // Earth is taken from the current context at construction; the reference point stays
            // null until set.
            m_centralBody = CentralBodiesFacet.GetFromContext().Earth;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AxesNorthEastDown"/> class.
        /// </summary>
        /// <param name="centralBody">The central body used to define what direction is currently down.</param>
        /// <param name="referencePoint">The reference point used to define the northeast down vectors.</param>
        public AxesNorthEastDown(CentralBody centralBody, Point referencePoint)
        {
            m_centralBody = centralBody;
            m_referencePoint = referencePoint;
        }

        #region Coping

        /// <summary>
        /// Initializes a new instance of the <see cref="AxesNorthEastDown"/> class based
        /// on an existing instance.
        /// </summary>
        /// <param name="existingInstance">The existing instance to use when populating members of
        /// a new clone of the instance.</param>
        /// <param name="context">The context to use when updating references and tracking objects already cloned
        /// for this operation.</param>
        /// <remarks>
        /// If a copy constructor on a derived class has other members to populate, it must pass
        /// the <paramref name="existingInstance"/> and <paramref name="context"/> parameters
        /// to a copy constructor of its base class to ensure proper functioning of reference
        /// updates.
        /// </remarks>
        protected AxesNorthEastDown(AxesNorthEastDown existingInstance, CopyContext context)
            : base(existingInstance, context)
        {
            // Central body and point go through the context so shared clones are reused.
            m_centralBody = context.UpdateReference(existingInstance.m_centralBody);
            m_referencePoint = context.UpdateReference(existingInstance.m_referencePoint);
        }

        /// <summary>
        /// Clones the instance.
        /// </summary>
        /// <param name="context">Context for resolving references of objects are cloning.</param>
        /// <returns>A new object that a deep clone of all the instance's data.</returns>
        /// <exception cref="AggregateException">Aggregate exception is thrown if any exception is encountered
        /// when updating object references through injected delegates.</exception>
        public override object Clone(CopyContext context)
        {
            return new AxesNorthEastDown(this, context);
        }

        #region Equality and Hash Code

        /// <summary>
        /// Enumerates all definitional dependencies of this axes instance to the provided enumerator.
        /// </summary>
        /// <param name="enumerator">The enumerator that dependencies will be provided to.</param>
        /// <remarks>
        /// This method must enumerate only definitionally significant dependencies of objects derived
        /// from <see cref="Axes"/>.
        /// </remarks>
        protected override void EnumerateDependenciesOfAxesDerivedObject(DependencyEnumerator enumerator)
        {
            enumerator.Enumerate(m_centralBody);
            enumerator.Enumerate(m_referencePoint);
        }

        /// <summary>
        /// Computes the hash code based upon the current definition of the object.
        /// </summary>
        /// <returns>A hash code for the current object.</returns>
        protected override int ComputeCurrentDefinitionHashCodeForAxesDerivedObject()
        {
            // The seed keeps this hash apart from other axes types built from the same body and
            // point.
            return HashCode.Combine(-802418456,
                DefinitionalObject.GetDefinitionHashCode(m_centralBody),
                DefinitionalObject.GetDefinitionHashCode(m_referencePoint));
        }

        /// <summary>
        /// Determines whether this instance of the the object has the same definition as the provided
        /// instance of the object.
        /// </summary>
        /// <param name="other">The other instance to compare to this one.</param>
        /// <returns><see langword="true"/> if <paramref name="other"/> describes the same object;
        /// otherwise, <see langword="false"/>.</returns>
        protected override bool CheckForSameDefinition(Axes other)
        {
            AxesNorthEastDown typedOther = other as AxesNorthEastDown;

            return typedOther != null &&
                   DefinitionalObject.AreSameDefinition(m_centralBody, typedOther.m_centralBody) &&
                   DefinitionalObject.AreSameDefinition(m_referencePoint, typedOther.m_referencePoint);
        }

        #endregion

        #endregion

        /// <summary>
        /// Computes the rotation of the NORTH, EAST, DOWN axes with respect to the fixed ellipsoid's axes
        /// with the rotation component and its derivatives specified by the requested <paramref name="order"/>.
        /// </summary>
        /// <param name="shape">The shape of the fixed ellipsoid.</param>
        /// <param name="fixedReferencePoint">A position with arbitrary order of motion representing the point to
        /// get the north, east, down axes at with respect to the fixed axes.</param>
        /// <param name="order">The requested order of the rotation.</param>
        /// <returns>The rotation.</returns>
        /// <remarks>
        /// Note that the axes directions and their derivatives are singular when the input position is at the poles of the fixed
        /// ellipsoid.  At the poles of a sphere, the derivatives are undefined.
        /// </remarks>
        public static Motion<UnitQuaternion, Cartesian> ComputeFixedToNorthEastDownRotation(Ellipsoid shape,
            Motion<Cartesian> fixedReferencePoint, int order)
        {
            Motion<UnitQuaternion, Cartesian> start = AxesUpEastNorth.ComputeFixedToUpEastNorthRotation( shape,
                fixedReferencePoint, order );
            
            // Minus a quarter turn about Y carries Up-East-North onto North-East-Down: Up becomes
            // Down and North becomes +X.
            ElementaryRotation t = new ElementaryRotation(AxisIndicator.Y, -Constants.HalfPi);
            
            // Composing to the requested order carries the fixed rotation into every derivative of
            // the result.
            return RotationalTransformation.Compose( t, start, order );
        }

        /// <summary>
        ///  Computes the rotation of the NORTH, EAST, DOWN axes with respect to the fixed ellipsoid's axes.
        /// </summary>
        /// <param name="shape">The shape of the fixed ellipsoid.</param>
        /// <param name="fixedReferencePoint">The point to get the axes at in fixed coordinates.</param>
        /// <returns>The rotation.</returns>
        /// <remarks>
        /// Note that the axes directions are singular when the input position is at the poles of the fixed
        /// ellipsoid.  At the poles of a sphere, the rotation is undefined.
        /// </remarks>
        public static UnitQuaternion ComputeFixedToNorthEastDownRotation(Ellipsoid shape, Cartesian fixedReferencePoint)
        {
            // A motion of order 0 gives only the rotation, so no derivatives are computed.
            return ComputeFixedToNorthEastDownRotation(shape, new Motion<Cartesian>(fixedReferencePoint), 0).Value;
        }

        #region Evaluators

        /// <summary>
        /// Gets the evaluator used to evaluate the instance.
        /// </summary>
        /// <param name="group">The evaluator group to contribute the evaluator to.</param>
        /// <returns>An <see cref="AxesEvaluator"/> that can be used to evaluate the instance.</returns>
        /// <remarks>
        /// The caller is responsible for <see cref="System.IDisposable.Dispose">disposing</see> of the
        /// evaluator when it is no longer needed.
        /// </remarks>
        public override AxesEvaluator GetEvaluator(EvaluatorGroup group)
        {
            if (group == null)
                throw new System.ArgumentNullException("group");

            // Null checks run at evaluator creation, so properties may be filled in any order
            // before then.
            if (m_referencePoint == null)
                throw new PropertyInvalidException("ReferencePoint", PropertyInvalidException.PropertyCannotBeNull);
            
            if (m_centralBody == null)
                throw new PropertyInvalidException("CentralBody", PropertyInvalidException.PropertyCannotBeNull);

            AxesUpEastNorth upEastNorthAxes = new AxesUpEastNorth(m_centralBody, m_referencePoint);
            ElementaryRotation t = new ElementaryRotation(AxisIndicator.Y, -Constants.HalfPi);
            // The Y rotation is a fixed offset on Up-East-North axes, so its evaluator does all
            // time-varying work.
            AxesFixedOffset fixedRotationAxes = new AxesFixedOffset(upEastNorthAxes, new UnitQuaternion(t));

            // Replaced with a constant evaluator when the result does not vary with time.
            return fixedRotationAxes.GetEvaluator(group).SimplifyIfNotTimeVarying(group);
        }

        #endregion
    }
}
