using VALLELOR.Foundation.Infrastructure;
using VALLELOR.Foundation.Time;
using VALLELOR.Foundation.Geometry.Shapes;
using VALLELOR.Foundation.Coordinates;
using System;

namespace VALLELOR.Foundation.Geometry
{
    /// <summary>
    /// A Vector representing the direction from the center of the passed Ellipsoid to the projected point onto the ellipsoid's surface.
    /// </summary>
    public class VectorEllipsoidSurfaceNormal : Vector
    {
        private Ellipsoid m_ellipsoid;
        private ReferenceFrame m_ellipsoidFixedFrame;
        private Point m_point;

        /// <summary>
        /// Gets or sets the Ellipsoid property.
        /// </summary>
        /// <exception cref="InvalidOperationException">
        /// Value cannot be set if this instance is <see cref="DefinitionalObject.Freeze()">frozen</see>.
        /// </exception>
        public Ellipsoid Ellipsoid
        {
            get { return m_ellipsoid; }
            set
            {
                ThrowIfFrozen();
                m_ellipsoid = value;
            }
        }

        /// <summary>
        /// Gets or sets the EllipsoidFixedFrame property.
        /// </summary>
        /// <exception cref="InvalidOperationException">
        /// Value cannot be set if this instance is <see cref="DefinitionalObject.Freeze()">frozen</see>.
        /// </exception>
        public ReferenceFrame EllipsoidFixedFrame
        {
            get { return m_ellipsoidFixedFrame; }
            set
            {
                ThrowIfFrozen();
                m_ellipsoidFixedFrame = value;
            }
        }

        /// <summary>
        /// Gets or sets the Point property.
        /// </summary>
        /// <exception cref="InvalidOperationException">
        /// Value cannot be set if this instance is <see cref="DefinitionalObject.Freeze()">frozen</see>.
        /// </exception>
        public Point Point
        {
            get
            {
                return m_point;
            }
            set
            {
                ThrowIfFrozen();
                m_point = value;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="VectorEllipsoidSurfaceNormal"/> class.
        /// </summary>
        public VectorEllipsoidSurfaceNormal()
            :
            base()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="VectorEllipsoidSurfaceNormal"/> class.
        /// </summary>
        /// <param name="ellipsoid"> The ellisoid to project the point onto.</param>
        /// <param name="ellipsoidFixedFrame">The Ellipsoid's parent frame.</param>
        /// <param name="point">The point to find the surface normal from.</param>
        public VectorEllipsoidSurfaceNormal(Ellipsoid ellipsoid, ReferenceFrame ellipsoidFixedFrame, Point point)
        {
            m_ellipsoid = ellipsoid;
            m_ellipsoidFixedFrame = ellipsoidFixedFrame;
            m_point = point;
        }

        /// <summary>
        /// Copy constructor for this object.
        /// </summary>
        /// <param name="existingInstance">
        /// The existing object that is being copied.
        /// </param>
        /// <param name="context">
        /// Context for the copy.
        /// </param>
        protected VectorEllipsoidSurfaceNormal(VectorEllipsoidSurfaceNormal existingInstance, CopyContext context)
            :
            base(existingInstance, context)
        {
            // UpdateReference lets the copy context map each referenced object to its counterpart
            // in the copy.
            m_ellipsoid = context.UpdateReference(existingInstance.m_ellipsoid);
            m_ellipsoidFixedFrame = context.UpdateReference(existingInstance.m_ellipsoidFixedFrame);
            m_point = context.UpdateReference(existingInstance.m_point);
        }

        /// <summary>
        /// Creates a new object that is a copy of the current instance.
        /// </summary>
        /// <param name="context">
        /// Context for the copy.
        /// </param>
        /// <returns>
        /// A new object that is a copy of this instance.
        /// </returns>
        public override object Clone(CopyContext context)
        {
            return new VectorEllipsoidSurfaceNormal(this, context);
        }

        /// <summary>
        /// Enumerates the dependencies of this object.
        /// </summary>
        ///
        /// <param name="enumerator">
        /// Called back once for each dependency.
        /// </param>
        protected override void EnumerateDependenciesOfVectorDerivedObject(DependencyEnumerator enumerator)
        {
            enumerator.Enumerate(m_ellipsoidFixedFrame);
            enumerator.Enumerate(m_point);
        }

        /// <summary>
        /// Computes the hash code for definition.
        /// </summary>
        ///
        /// <returns>
        /// A hash code for this instance.
        /// </returns>
        protected override int ComputeCurrentDefinitionHashCodeForVectorDerivedObject()
        {
            // A type-specific seed is combined with the definition hashes of ellipsoid, frame and
            // point, in that order.
            return HashCode.Combine(0xbd5a607, GetDefinitionHashCode(m_ellipsoid), 
                GetDefinitionHashCode(m_ellipsoidFixedFrame), GetDefinitionHashCode(m_point));
        }

        /// <summary>
        /// Checks if this definitional instance has the same definition as another.
        /// </summary>
        /// <param name="other">
        /// The other instance of this definitional instance type to check.
        /// </param>
        ///
        /// <returns>
        /// true if both instances are equal; false otherwise.
        /// </returns>
        protected override bool CheckForSameDefinition(Vector other)
        {
            VectorEllipsoidSurfaceNormal castedOther = other as VectorEllipsoidSurfaceNormal;

            // References are compared by definition, so separately built but equal ellipsoids,
            // points and frames still match.
            return
                castedOther != null &&
                AreSameDefinition(m_ellipsoid, castedOther.m_ellipsoid) &&
                AreSameDefinition(m_point, castedOther.m_point) &&
                AreSameDefinition(m_ellipsoidFixedFrame, castedOther.m_ellipsoidFixedFrame);
        }
        
        /// <summary>
        /// Builds an <see cref="VectorEvaluator"/> for the current state of this <see cref="Vector"/> instance.
        /// </summary>
    	/// <param name="group">
		/// The <see cref="EvaluatorGroup"/> that should be used for sharing of evaluators that also include this object
		/// as a dependency.
        /// </param>
		/// <returns>
		/// An evaluator that can be used to perform computations on this instance.
		/// </returns>
		/// <exception cref="ArgumentNullException"><paramref name="group"/> is null.</exception>
        public override VectorEvaluator GetEvaluator(EvaluatorGroup group)
        {
            if (group == null)
            {
                throw new ArgumentNullException("group");
            }

            return group.CreateEvaluator(CreateEvaluator);
        }

        private VectorEvaluator CreateEvaluator(EvaluatorGroup group)
        {
            // Properties may be null while the definition is being built. They are checked only
            // when an evaluator is requested.
            if (m_ellipsoid == null)
            {
                throw new PropertyInvalidException("Ellipsoid", PropertyInvalidException.PropertyCannotBeNull);
            }
            if (m_point == null)
            {
                throw new PropertyInvalidException("Point", PropertyInvalidException.PropertyCannotBeNull);
            }
            if (m_ellipsoidFixedFrame == null)
            {
                throw new PropertyInvalidException("EllipsoidFixedFrame", PropertyInvalidException.PropertyCannotBeNull);
            }

            // SimplifyIfNotTimeVarying receives this evaluator, whose IsTimeVarying follows the
            // point alone.
            return new Evaluator(group, this).SimplifyIfNotTimeVarying(group);
        }

        /// <summary>
        /// Observes the point in the ellipsoid-fixed frame, projects it onto the surface and takes
        /// the normal there. Results are expressed in that frame's axes.
        /// </summary>
        private sealed class Evaluator : VectorEvaluator
        {
            private PointEvaluator m_point;
            private readonly Ellipsoid m_ellipsoid;
            private readonly Axes m_definedIn;
            /// <summary>
            /// Gets a value indicating whether the value of this evaluator, and thus
            /// calls to <see cref="Evaluate()"/>, vary with respect to
            /// <see cref="JulianDate"/> time.
            /// </summary>
            public override bool IsTimeVarying
            {
                // Only the point evaluator can vary with time; the ellipsoid is held as a fixed
                // shape.
                get { return m_point.IsTimeVarying; }
            }
            
            /// <summary>
            /// Gets the time intervals that this instance is defined in.
            /// </summary>
            public override TimeIntervalCollection<Axes> DefinedInIntervals
            {
                get
                {
                    // Results are always in the fixed frame's axes, for all times.
                    return CreateConstantDefinedIn(m_definedIn);
                }
            }

            /// <summary>
            /// Gets a value indicating whether this evaluator is safe to call
            /// from multiple threads simultaneously.  If this property returns false,
            /// a thread will need to create, initialize and use an <see cref="Object.MemberwiseClone()"/>
            /// of this evaluator to be thread-safe.
            /// </summary>
            public override bool IsThreadSafe
            {
                // Thread safety follows the point evaluator, the only evaluator this one holds.
                get { return m_point.IsThreadSafe; }
            }

            public Evaluator(EvaluatorGroup group, VectorEllipsoidSurfaceNormal vector)
            {
                // The point is observed in EllipsoidFixedFrame, so Evaluate gets coordinates in
                // the frame where the ellipsoid is defined.
                m_point = GeometryTransformer.ObservePoint(vector.Point,
                         vector.EllipsoidFixedFrame, group);
                m_ellipsoid = vector.Ellipsoid;
                // Captured now, so assigning different Axes to the frame later does not affect
                // this evaluator.
                m_definedIn = vector.EllipsoidFixedFrame.Axes;
            }

            /// <summary>
            /// Copy constructor for this object.
            /// </summary>
            /// <param name="existingInstance">
            /// The existing object that is being copied.
            /// </param>
            /// <param name="context">
            /// Context for the copy.
            /// </param>
            private Evaluator(Evaluator existingInstance, CopyContext context)
                :
                base(existingInstance, context)
            {
                // DO not call UpdateEvaluatorReferences with all evaluators. This will cause unfrozen evaluators to become Unavailable when
                // an instance they depend on gets disposed.
                m_point = existingInstance.m_point;
                m_ellipsoid = context.UpdateReference(existingInstance.m_ellipsoid);
                m_definedIn = context.UpdateReference(existingInstance.m_definedIn);
                // The point evaluator is remapped here through the override, after the plain copy
                // above.
                UpdateEvaluatorReferences(context);
            }

            /// <summary>
            /// Updates the evaluators that are dependencies of this evaluator.
            /// </summary>
            ///
            /// <param name="context">
            /// Context for the copy.
            /// </param>
            public override void UpdateEvaluatorReferences(CopyContext context)
            {
                // Only the point evaluator is remapped here; the ellipsoid and axes are handled in
                // the copy constructor.
                m_point = context.UpdateReference(m_point);
            }

            /// <summary>
            /// Gets a value indicating whether this evaluator provides a value
            /// for the specified date.
            /// </summary>
            public override bool IsAvailable(JulianDate date)
            {
                // Availability comes entirely from the point; the projection adds no limits.
                return m_point.IsAvailable(date);
            }

            /// <summary>
            /// Gets a collection of time intervals for which this evaluator will be
            /// available to provide values.
            /// </summary>
            public override TimeIntervalCollection GetAvailabilityIntervals(TimeIntervalCollection consideredIntervals)
            {
                return m_point.GetAvailabilityIntervals(consideredIntervals);
            }
            
            /// <summary>
            /// Calculates the value of this evaluator at a specified date.
            /// </summary>
            ///
            /// <param name="date">
            /// Date used to calculate the value.
            /// </param>
            /// <returns>
            /// The calculated value.
            /// </returns>
            public override Cartesian Evaluate(JulianDate date)
            {
                // The location is in ellipsoid-fixed coordinates, as set up in the constructor.
                Cartesian location = m_point.Evaluate(date);
                Cartesian ellipsoidSurfaceProjection = m_ellipsoid.SurfaceProjection(location);
                // The normal is taken at the projected surface point rather than at the location
                // itself.
                Cartesian normalXYZ = m_ellipsoid.SurfaceNormalMotion(ellipsoidSurfaceProjection);
                return normalXYZ;
            }

            /// <summary>
            /// Calculates the specified order motion of this evaluator at a specified date.
            /// </summary>
            /// <param name="x">
            /// The date used to calculate the value.
            /// </param>
            /// <param name="order">
            /// The order, greater than or equal to zero, of the motion to calculate.
            /// </param>
            /// <returns>
            /// The calculated value.
            /// </returns>
            /// <exception cref="ArgumentOutOfRangeException">
            /// <paramref name="order"/> is less than zero.
            /// </exception>
            [CSToJavaLeaveValueTypeArrayContentsUninitialized]
            public override Motion<Cartesian> Evaluate(JulianDate x, int order)
            {
                Motion<Cartesian> xMotion = m_point.Evaluate(x, order);
                Motion<Cartesian> surfaceMotion = m_ellipsoid.SurfaceProjection(xMotion, order);
                // The normal motion has a UnitCartesian value and Cartesian derivatives, so a
                // Motion<Cartesian> is rebuilt from its parts below.
                Motion<UnitCartesian, Cartesian> surfaceNormalMotion = m_ellipsoid.SurfaceNormalMotion(surfaceMotion, order);

                // The array size follows the order actually returned, not the one requested; e.g.
                // order 2 gives three entries: value, first and second derivative.
                Cartesian[] values = new Cartesian[surfaceNormalMotion.Order + 1];
                values[0] = surfaceNormalMotion.Value;
                for (int i = 1; i <= surfaceNormalMotion.Order; ++i)
                {
                    values[i] = surfaceNormalMotion[i];
                }
                return new Motion<Cartesian>(values);
            }

            /// <summary>
            /// Returns a new object that is a copy of the current instance.
            /// </summary>
            /// <param name="context">
            /// Context for the copy.
            /// </param>
            /// <returns>
            /// A new object that is a copy of this instance.
            /// </returns>
            public override object Clone(CopyContext context)
            {
                return new Evaluator(this, context);
            }

            /// <summary>
            /// Releases the unmanaged resources used by this instance and optionally releases
            /// the managed resources.
            /// </summary>
            /// <param name="disposing">Indicates whether to release managed as well as unmanaged resources.</param>
            protected override void Dispose(bool disposing)
            {
                if (disposing)
                {
                    // Disposing this evaluator disposes the point evaluator as well.
                    m_point.Dispose();
                }
            }
        }
    }
}
