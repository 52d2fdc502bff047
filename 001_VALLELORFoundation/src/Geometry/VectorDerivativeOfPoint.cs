using System;
using VALLELOR.Foundation.Coordinates;
using VALLELOR.Foundation.Infrastructure;
using VALLELOR.Foundation.Time;

namespace VALLELOR.Foundation.Geometry
{
    /// <summary>
    ///     A vector given by a derivative of the position of a point observed in a reference frame.
    /// </summary>
    internal class VectorDerivativeOfPoint : Vector 
    {
        /// <summary>
        /// The vector is the m_order-th entry of the point's motion observed in m_frame: order 0
        /// gives the position itself, and 1 gives its first derivative.
        /// </summary>
        private Point m_point;
        private ReferenceFrame m_frame;
        private int m_order;

        /// <summary>
        ///     Gets or sets the point.
        /// </summary>
        /// <value>The point.</value>
        /// <exception cref="DefinitionalObjectFrozenException">
        ///     <see cref="DefinitionalObject.IsFrozen"/> is <see langword="true"/>.
        /// </exception>
        public Point Point
        {
            get { return m_point; }
            set
            {
                ThrowIfFrozen();
                m_point = value;
            }
        }

        /// <summary>
        /// Gets or sets the reference frame.
        /// </summary>
        /// <value>The reference frame.</value>
        /// <exception cref="DefinitionalObjectFrozenException">
        ///     <see cref="DefinitionalObject.IsFrozen" /> is <see langword="true" />.
        /// </exception>
        public ReferenceFrame ReferenceFrame
        {
            get { return m_frame; }
            set
            {
                ThrowIfFrozen();
                m_frame = value;
            }
        }

        /// <summary>
        /// Gets or sets the derivative order.
        /// </summary>
        /// <value>The order.</value>
        /// <exception cref="DefinitionalObjectFrozenException">
        ///     <see cref="DefinitionalObject.IsFrozen" /> is <see langword="true" />.
        /// </exception>
        public int Order
        {
            get { return m_order; }
            set
            {
                ThrowIfFrozen();
                m_order = value;
            }
        }

        /// <summary>
        ///     Initializes a new instance of the <see cref="VectorDerivativeOfPoint"/>.
        /// </summary>
        public VectorDerivativeOfPoint()
        {
        }

        /// <summary>
        ///     Initializes a new instance of the <see cref="VectorDerivativeOfPoint" /> class.
        /// </summary>
        /// <param name="point">The point.</param>
        /// <param name="frame">The reference frame.</param>
        /// <param name="order">The order.</param>
        public VectorDerivativeOfPoint(Point point, ReferenceFrame frame, int order)
        {
            m_point = point;
            m_frame = frame;
            m_order = order;
        }


        /// <summary>
        /// Initializes a new instance from an existing instance.
        /// </summary>
        /// <param name="existingInstance">The existing instance to copy.</param>
        /// <param name="context">
        /// The context to use when copying.  This keeps track of copied references,
        /// such that object references can be properly restored after copying entire graphs of objects.</param>
        protected VectorDerivativeOfPoint(VectorDerivativeOfPoint existingInstance, CopyContext context)
            : base(existingInstance, context)
        {
            m_point    = context.UpdateReference(existingInstance.m_point);
            m_frame    = context.UpdateReference(existingInstance.m_frame);
            // The order is a plain int, so it is copied directly and is not mapped through the
            // context.
            m_order = existingInstance.m_order;
        }

        /// <summary>
        ///     Clones this instance.
        /// </summary>
        /// <param name="context">
        ///     The copy context.  This allows for copies
        ///     to reference other copies, as opposed to the original instance.
        /// </param>
        /// <returns>The clone instance.</returns>
        public override object Clone(CopyContext context)
        {
            return new VectorDerivativeOfPoint(this, context);
        }

        /// <summary>
        /// Enumerates the dependencies of this <see cref="VectorDerivativeOfPoint"/>.
        /// </summary>
        /// <param name="enumerator">The dependency enumerator.</param>
        /// <exception cref="System.ArgumentNullException"><paramref name="enumerator"/> is <see langword="null"/>.</exception>
        protected override void EnumerateDependenciesOfVectorDerivedObject(DependencyEnumerator enumerator)
        {
            // m_order is not enumerated because it is a value and not a definitional object. It
            // still takes part in the hash and the equality check.
            enumerator.Enumerate(m_point);
            enumerator.Enumerate(m_frame);
        }

        /// <summary>
        /// Computes the hash code of the current definition of this <see cref="VectorDerivativeOfPoint"/>
        /// </summary>
        /// <returns>The computed hash code.</returns>
        protected override int ComputeCurrentDefinitionHashCodeForVectorDerivedObject()
        {
            // The order is part of the hash, so vectors that differ only in derivative order hash
            // differently.
            return HashCode.Combine(
                -1360811141,
                DefinitionalObject.GetDefinitionHashCode(m_point),
                DefinitionalObject.GetDefinitionHashCode(m_frame),
                m_order.GetHashCode()
                );
        }

        /// <summary>
        ///     Checks for equivalent definition to <paramref name="other"/>
        /// </summary>
        /// <param name="other">The other instance to check against.</param>
        /// <returns><see langword="true"/> if the specified <paramref name="other"/> is of the same type and has the same mutable definition
        /// as this instance, <see langword="false"/> otherwise.</returns>
        protected override bool CheckForSameDefinition(Vector other)
        {
            var castedOther = other as VectorDerivativeOfPoint;
            return castedOther != null
                   && DefinitionalObject.AreSameDefinition(m_point, castedOther.m_point)
                   && DefinitionalObject.AreSameDefinition(m_frame, castedOther.m_frame)
                   && m_order == castedOther.m_order ;
        }

        /// <summary>
        /// Gets the vector evaluators used by this <see cref="VectorDerivativeOfPoint" />.
        /// </summary>
        /// <param name="group">The evaluator group to use.</param>
        /// <returns>The evaluator.</returns>
        public override VectorEvaluator GetEvaluator(EvaluatorGroup group)
        {
            if (group == null) {
                throw new ArgumentNullException("group");
            }

            return group.CreateEvaluator(CreateEvaluator);
        }

        private VectorEvaluator CreateEvaluator(EvaluatorGroup group)
        {
            return new Evaluator(group, this);
        }


        /// <summary>
        ///     Evaluates the vector and determines the axes where the vector is defined.
        /// </summary>
        private sealed class Evaluator : VectorEvaluator
        {

            private PointEvaluator m_positionVector;
            private readonly Axes m_definedIn;
            private int m_order;

            /// <summary>
            /// Gets the intervals during which the vector changes its axes of definition.
            /// </summary>
            /// <value>The intervals during which the vector changes its axes of definition.</value>
            public override TimeIntervalCollection<Axes> DefinedInIntervals
            {
                // A new constant collection is built on every get, using the frame's axes for all
                // time.
                get { return CreateConstantDefinedIn(m_definedIn); }
            }

            /// <summary>
            /// Gets a value indicating whether methods of this evaluator are thread safe.
            /// </summary>
            /// <value>
            /// <see langword="true"/> if methods of this evaluator are thread safe; otherwise, <see langword="false"/>.
            /// </value>
            public override bool IsThreadSafe
            {
                get { return m_positionVector.IsThreadSafe; }
            }

            /// <summary>
            /// Gets a value indicating whether this instance is time-varying.
            /// </summary>
            /// <value>
            /// <see langword="true"/> if this instance is time-varying; otherwise, <see langword="false"/>.
            /// </value>
            public override bool IsTimeVarying
            {
                get { return m_positionVector.IsTimeVarying; }
            }

            /// <summary>
            /// Initializes a new instance of the <see cref="Evaluator"/> class.
            /// </summary>
            /// <param name="group">The evaluator group to which this instance belongs.</param>
            /// <param name="vector">The vector to be evaluated.</param>
            /// <exception cref="ArgumentNullException">
            ///     <paramref name="vector" /> is <see langword="null" /> -or-
            ///     <paramref name="group" /> is <see langword="null" />.
            /// </exception>
            /// <exception cref="InvalidOperationException">
            ///     A single axes for the motion of the point <c>vector</c> could not be determined - -or-
            ///     A single reference frame for the axes of the point <c>vector</c> could not be determined - -or-
            ///     The <see cref="ReferenceFrame" /> of <c>point</c> is <see langword="null" /> - -or-
            ///     An unexpected error occurred while creating an AxesTransformation.
            /// </exception>
            public Evaluator(EvaluatorGroup group, VectorDerivativeOfPoint vector)
            {
                // The position is observed in the given frame, so its derivatives are taken
                // relative to that frame. The result is expressed in that frame's axes.
                m_positionVector = GeometryTransformer.ObservePoint(vector.Point, vector.ReferenceFrame, group);              
                m_definedIn = vector.ReferenceFrame.Axes;
                // The order is captured when the evaluator is created. Changing Order on the
                // vector later does not affect an existing evaluator.
                m_order = vector.Order;
            }

            /// <summary>
            /// Initializes a new instance from an existing instance.
            /// </summary>
            /// <param name="existingInstance">The existing instance to copy.</param>
            /// <param name="context">
            /// The context to use when copying.  This keeps track of copied references,
            /// such that object references can be properly restored after copying entire graphs of objects.</param>
            private Evaluator(Evaluator existingInstance, CopyContext context)
                : base(existingInstance, context)
            {
                // This is set to the source's evaluator first and then remapped by
                // UpdateEvaluatorReferences, so the clone uses the copied position evaluator when
                // the context holds one.
                m_positionVector = existingInstance.m_positionVector;
                m_definedIn = context.UpdateReference(existingInstance.m_definedIn);
                m_order = existingInstance.m_order;
                UpdateEvaluatorReferences(context);
            }

            /// <summary>
            /// Updates the evaluator references to evaluators that have been cloned.
            /// </summary>
            /// <param name="context">The context.</param>
            public override void UpdateEvaluatorReferences(CopyContext context)
            {
                m_positionVector = context.UpdateReference(m_positionVector);
            }

            /// <summary>
            ///     Clones this instance.
            /// </summary>
            /// <param name="context">
            ///     The context to use while copying. This allows for copies to reference other
            ///     copies, as opposed to the original instance.
            /// </param>
            /// <returns>The copy.</returns>
            public override object Clone(CopyContext context)
            {
                return new Evaluator(this, context);
            }

            /// <summary>
            ///     Computes the vector at specified date.
            /// </summary>
            /// <param name="date">The date.</param>
            /// <returns>The vector value.</returns>
            /// <exception cref="DataUnavailableException">
            ///     The vector information is not available at time <paramref name="date" />.
            /// </exception>
            public override Cartesian Evaluate(JulianDate date)
            {
                // Exactly m_order derivatives are requested. The point evaluator may return a
                // lower order than asked, which the next check catches.
                Motion<Cartesian> pointInfo = m_positionVector.Evaluate(date, m_order);

                // For example, with m_order 2, a point that supplies only order 1 (position and
                // velocity) cannot give the requested entry, so this throws.
                if (pointInfo.Order < m_order) {
                    throw new DataUnavailableException(CoreLocalization.PointDerivativeInfoNotFound);
                }

                return pointInfo[m_order];
            }

            /// <summary>
            /// Evaluates the vector and its derivatives to the specified order at the specified date.
            /// </summary>
            /// <param name="date">The date to evaluate.</param>
            /// <param name="order">The derivative order to compute.</param>
            /// <returns>The vector value and its derivatives to the specified <paramref name="order"/>.</returns>
            /// <exception cref="DataUnavailableException">The vector information is not available at date <paramref name="date"/>.</exception>
            /// <exception cref="ArgumentOutOfRangeException">
            ///     <paramref name="order"/> is less than zero -or-
            ///     <paramref name="order"/> is greater than the <see cref="EvaluatorBase.MaximumSupportedDerivativeOrder"/>.
            /// </exception>
            [CSToJavaLeaveValueTypeArrayContentsUninitialized]
            public override Motion<Cartesian> Evaluate(JulianDate date, int order)
            {
                // Giving order derivatives of the m_order-th derivative needs the point's motion
                // up to order + m_order. For m_order 1 and order 2, the point is asked for order
                // 3.
                Motion<Cartesian> pointInfo = m_positionVector.Evaluate(date, order + m_order);

                if (pointInfo.Order < m_order) {
                    throw new DataUnavailableException(CoreLocalization.PointDerivativeInfoNotFound);
                }

                // If the point returned fewer derivatives, the result is shortened instead of
                // failing. For m_order 1, order 2 and a point order of 2, order becomes 1 and the
                // result holds entries 1 and 2.
                order = Math.Min(order, pointInfo.Order - m_order);
                var value = new Cartesian[order + 1];

                for (int i = 0; i <= order; i++) {
                    // The point's motion is shifted down by m_order, so entry 0 of the result is
                    // the m_order-th derivative of position.
                    value[i] = pointInfo[i + m_order];
                }

                return new Motion<Cartesian>(value);
            }


            /// <summary>
            /// Returns whether or not the vector information is available at the specified date.
            /// </summary>
            /// <param name="date">The date to evaluate.</param>
            /// <returns>
            /// <see langword="true"/> if vector information is available at the specified date; otherwise, <see langword="false"/>.
            /// </returns>
            public override bool IsAvailable(JulianDate date)
            {
                // Availability comes only from the point's position data. The derivative depth is
                // checked only when evaluating.
                return m_positionVector.IsAvailable(date);
            }

            /// <summary>
            /// Gets the availability intervals.
            /// </summary>
            /// <param name="consideredIntervals">The intervals to use for getting the availability.</param>
            /// <returns>The availability intervals.</returns>
            public override TimeIntervalCollection GetAvailabilityIntervals(TimeIntervalCollection consideredIntervals)
            {
                return m_positionVector.GetAvailabilityIntervals(consideredIntervals);
            }

            /// <summary>
            /// Releases unmanaged and - optionally - managed resources.
            /// </summary>
            /// <param name="disposing"><see langword="true"/> to release both managed and unmanaged resources; <see langword="false"/> to release only unmanaged resources.</param>
            protected override void Dispose(bool disposing)
            {
                // The null guard lets Dispose run without throwing when no position evaluator was
                // assigned.
                if (disposing && m_positionVector != null) {
                    m_positionVector.Dispose();
                }
            }
        }

    }
}
