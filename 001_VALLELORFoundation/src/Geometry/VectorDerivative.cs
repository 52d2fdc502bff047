using System;
using VALLELOR.Foundation.Infrastructure;
using VALLELOR.Foundation.Coordinates;
using System.Diagnostics.CodeAnalysis;
using VALLELOR.Foundation.Time;

namespace VALLELOR.Foundation.Geometry
{
    /// <summary>
    /// This class represents a vector that is defined by the motion derivative of another vector.
    /// For example if you created a <see cref="VectorDerivative"/> instance with the order set to
    /// zero then the derivative vector instance will return the same motion as the geometry vector
    /// passed in. If you created a <see cref="VectorDerivative"/> instance with the order set to
    /// one then the derivative vector instance will return the velocity of the geometry vector
    /// passed in. The velocity is taken with respect to the axes passed in.
    /// </summary>
    /// <remarks>
    /// The instances that get returned by motion methods are derivatives with respect to time
    /// of the target vector passed in. In addition, the instances that get returned are setup to be
    /// observed and expressed with respect to the axes defined by the <see cref="Axes"/> property
    /// on this instance.
    /// </remarks>
    public class VectorDerivative : Vector
    {
        #region Fields
        private Vector m_vector;
        private Axes m_axes;
        /// <summary>
        /// Order 0 reproduces the vector itself, order 1 gives its velocity and so on; a negative
        /// value is rejected only when an evaluator is created.
        /// </summary>
        private int m_order;
        #endregion Fields

        #region Properties

        /// <summary>
        /// Gets the vector instance used to calculate this vector's motion.
        /// </summary>
        public Vector Vector
        {
            get
            {
                return m_vector;
            }

            set
            {
                // A frozen instance keeps its definition, which the definition hash code and
                // CheckForSameDefinition rely on.
                ThrowIfFrozen();
                m_vector = value;
            }
        }

        /// <summary>
        /// Gets the axes instance that will determine how to interpret the vector.
        /// </summary>
        public Axes Axes
        {
            get
            {
                return m_axes;
            }

            set
            {
                ThrowIfFrozen();
                m_axes = value;
            }
        }

        /// <summary>
        /// Gets the order of motion this instance will be representing.
        /// </summary>
        public int Order
        {
            get
            {
                return m_order;
            }

            set
            {
                ThrowIfFrozen();
                m_order = value;
            }
        }
        #endregion Properties

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="VectorDerivative"/> class.
        /// </summary>
        public VectorDerivative()
        {
            m_order = 0;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="VectorDerivative"/> class with a
        /// specified vector, order, and axes.
        /// </summary>
        /// <param name="vector">Vector instance to be observed and expressed with respect to the axes.</param>
        /// <param name="order">Order of motion to evaluate the vector at.</param>
        /// <param name="axes">Axes instance that is used to express the vector with respect to and observed from.</param>
        public VectorDerivative(Vector vector, int order, Axes axes)
        {
            m_vector = vector;
            m_axes = axes;
            m_order = order;
        }

        #endregion Constructor

        #region Clone

        /// <summary>
        /// Copy constructor.
        /// </summary>
        /// <param name="existingInstance">The instance to copy.</param>
        /// <param name="context">The copy context to map previous instances to those generated during this copy.</param>
        protected VectorDerivative(VectorDerivative existingInstance, CopyContext context)
            : base(existingInstance, context)
        {
            m_vector = context.UpdateReference(existingInstance.m_vector);
            // Both the vector and the axes are mapped through the context, so shared references in
            // a cloned graph point at the same copies.
            m_axes = context.UpdateReference(existingInstance.m_axes);
            m_order = existingInstance.m_order;
        }

        /// <summary>
        /// Copies the VectorDerivative package component. This method obtains a flag for each of
        /// the member properties that determines if the source property should be copied.
        /// </summary>
        /// <param name="context">The context that manages the clone, including registering existing
        /// objects with their copies.</param>
        /// <returns>A copy of the component.</returns>
        public override object Clone(CopyContext context)
        {
            return new VectorDerivative(this, context);
        }

        #endregion Clone

        #region VectorDerivedObject

        /// <summary>
        /// Performs the work of enumerating the dependencies for <see cref="Vector"/>derived objects.
        /// </summary>
        /// <param name="enumerator">The dependency enumerator to which each dependency
        /// will be sent.</param>
        protected override void EnumerateDependenciesOfVectorDerivedObject(DependencyEnumerator enumerator)
        {
            // Traverse the vector's dependencies.
            enumerator.Enumerate(m_vector);

            // Traverse the axes's dependencies.
            enumerator.Enumerate(m_axes);
        }

        /// <summary>Computes the current definition hash code for this instance.</summary>
        /// <returns>A hash code identity for this instance at the time that this
        /// method is called. The value is subject to change if this instance's definition
        /// changes.</returns>
        protected override int ComputeCurrentDefinitionHashCodeForVectorDerivedObject()
        {
            return HashCode.Combine(
                    -1349801191,
                    DefinitionalObject.GetDefinitionHashCode(m_vector),
                    DefinitionalObject.GetDefinitionHashCode(m_axes),
                    m_order.GetHashCode());
        }

        ///<summary>Compares the current definition with another instance to determine
        ///if they are the same.</summary>
        /// <returns><c>true</c> if they are the same and <c>false</c> otherwise.</returns>
        [SuppressMessage(
            "Microsoft.Design",
            "CA1062:ValidateArgumentsOfPublicMethods",
            MessageId = "0",
            Justification = "OPS-45: This will not be called with a null parameter.")]
        protected override bool CheckForSameDefinition(Vector other)
        {
            VectorDerivative otherVector = other as VectorDerivative;

            // Compare components.
            return
                otherVector != null &&
                DefinitionalObject.AreSameDefinition(m_vector, otherVector.m_vector) &&
                DefinitionalObject.AreSameDefinition(m_axes, otherVector.m_axes) &&
                m_order == otherVector.m_order;
        }

        /// <summary>
        /// Gets an evaluator for the vector.
        /// </summary>
        /// <param name="group">Evaluator group to which this one should be assigned.</param>
        /// <returns>As an object implementing the <see cref="IEvaluator"/> interface.</returns>
        /// <remarks>
        /// A new <see cref="VectorDerivative.Evaluator"/> instance is returned for
        /// each call to this method if the group does not already contain one with the same definition.
        /// </remarks>
        public override VectorEvaluator GetEvaluator(EvaluatorGroup group)
        {
            if (group == null)
            {
                throw new ArgumentNullException("group");
            }

            // The vector, axes and order checks run inside CreateEvaluator, so they apply only
            // when the group has no matching evaluator yet.
            return group.CreateEvaluator(CreateEvaluator);
        }

        /// <summary>
        /// Creates an evaluator for this object using the specified group.
        /// </summary>
        /// <remarks>
        /// This method does the heavy lifting for <see cref="GetEvaluator"/> in cases
        /// in which the group does not already contain an evaluator for this instance.
        /// Those cases are handled in that method using the group's
        /// <see cref="EvaluatorGroup.CreateEvaluator{T}(EvaluatorGroup.Callback0{T})"/> method,
        /// which will in turn call this method as part of its work.
        /// </remarks>
        /// <param name="group">Evaluator group to which this one should be assigned.</param>
        /// <returns>An evaluator for this object.</returns>
        private VectorEvaluator CreateEvaluator(EvaluatorGroup group)
        {
            if (m_vector == null)
            {
                throw new PropertyInvalidException("Vector", PropertyInvalidException.PropertyCannotBeNull);
            }
            if (m_axes == null)
            {
                throw new PropertyInvalidException("Axes", PropertyInvalidException.PropertyCannotBeNull);
            }
            // Order 0 is allowed and reproduces the observed vector's own value.
            if (m_order < 0)
            {
                throw new PropertyInvalidException("Order", PropertyInvalidException.PropertyCannotBeNegative);
            }
            return new Evaluator(group, this);
        }

        #endregion VectorDerivedObject

        #region Evaluator

        private sealed class Evaluator : VectorEvaluator
        {
            #region Fields

            /// <summary>
            /// This is the vector observed in m_definedIn, so every derivative taken from it is
            /// relative to those axes.
            /// </summary>
            private VectorEvaluator m_zerothVector;
            private Axes m_definedIn;
            private int m_order;

            #endregion Fields

            #region Properties

            /// <summary>
            /// Gets time intervals in which the axes in which this vector has its data defined
            /// are likely to be constant.
            /// </summary>
            /// <value>The defined in intervals.</value>
            /// <remarks>
            /// These intervals are not guaranteed to be non-overlapping.
            /// </remarks>
            public override TimeIntervalCollection<Axes> DefinedInIntervals
            {
                // Results are always expressed in the configured axes, whatever axes the source
                // vector uses.
                get { return CreateConstantDefinedIn(m_definedIn); }
            }

            /// <summary>
            /// Gets whether or not this evaluator is thread safe.
            /// </summary>
            public override bool IsThreadSafe
            {
                get
                {
                    return m_zerothVector.IsThreadSafe;
                }
            }

            /// <summary>
            /// Gets whether or not the evaluator varies with respect to time.
            /// </summary>
            public override bool IsTimeVarying
            {
                get
                {
                    return m_zerothVector.IsTimeVarying;
                }
            }
            #endregion Properties

            #region Constructor

            /// <summary>
            /// For internal use only. Initializes a new instance.
            /// </summary>
            /// <param name="group">Evaluator group to which this one should be assigned.</param>
            /// <param name="vector">The instance of the <see cref="VectorDerivative"/> class to use
            /// to configure the evaluator.</param>
            public Evaluator(
                EvaluatorGroup group, VectorDerivative vector)
            {
                // Observe the vector in the specified axes so that its derivatives are
                // taken with respect to those axes.
                m_zerothVector = GeometryTransformer.ObserveVector(vector.Vector, vector.Axes, group);
                m_definedIn = vector.Axes;
                m_order = vector.Order;
            }

            /// <summary>
            /// Copy constructor.
            /// </summary>
            /// <param name="existingInstance">The instance to copy.</param>
            /// <param name="context">The copy context to map previous instances to those generated during this copy.</param>
            private Evaluator(VectorDerivative.Evaluator existingInstance, CopyContext context)
                : base(existingInstance, context)
            {
                m_zerothVector = existingInstance.m_zerothVector;
                // The axes are a definitional object, not a child evaluator, so they are mapped
                // here and not in UpdateEvaluatorReferences.
                m_definedIn = context.UpdateReference(existingInstance.m_definedIn);
                m_order = existingInstance.m_order;

                UpdateEvaluatorReferences(context);
            }

            #endregion Constructor

            #region ICloneWithContext

            /// <summary>
            /// Updates the references to the child evaluators.
            /// </summary>
            /// <param name="context">The context that manages child evaluators.</param>
            public override void UpdateEvaluatorReferences(CopyContext context)
            {
                m_zerothVector = context.UpdateReference(m_zerothVector);
            }


            /// <summary>
            /// Copies this evaluator for use as a node within another evaluator tree. This copy will have
            /// distinct references to the child evaluators.
            /// </summary>
            /// <param name="context">
            /// The context that enables the copy to properly map evaluator dependencies onto cloned copies.
            /// </param>
            /// <returns>Returns a copy of this evaluator.</returns>
            public override object Clone(CopyContext context)
            {
                return new VectorDerivative.Evaluator(this, context);
            }

            #endregion ICloneWithContext

            #region VectorEvaluator

            /// <summary>
            /// Evaluates the Vector instance associated with this evaluator at the given date.
            /// </summary>
            /// <param name="date">The date for which to get the vector instance resulting from the evaluation.</param>
            /// <returns>
            /// The <see cref="Cartesian"/> instance resulting from the evaluation.
            /// </returns>
            public override Cartesian Evaluate(JulianDate date)
            {
                // Requests exactly m_order derivatives and returns only the highest one. If the
                // source supplies fewer, the value cannot be formed and the call throws.
                Motion<Cartesian> zerothMotion = m_zerothVector.Evaluate(date, m_order);
                if (zerothMotion.Order < m_order)
                {
                    throw new DataUnavailableException(CoreLocalization.VectorDerivativeInfoNotFound);
                }
                return zerothMotion[m_order];
            }

            /// <summary>
            /// Evaluates the Motion instance associated with this evaluator at the given date and order.
            /// </summary>
            /// <param name="date">The date for which to get the vector instance resulting from the evaluation.</param>
            /// <param name="order">The order for which to get the vector instance resulting from the evaluation.</param>
            /// <returns>
            /// The vector instance resulting from the evaluation.
            /// </returns>
            public override Motion<Cartesian> Evaluate(JulianDate date, int order)
            {
                // Each output order i needs source order i + m_order. Example: m_order = 1 and
                // order = 2 request order 3, giving velocity, acceleration and jerk of the source.
                Motion<Cartesian> parentMotion = m_zerothVector.Evaluate(date, (order + m_order));
                if (parentMotion.Order < m_order)
                {
                    throw new DataUnavailableException(CoreLocalization.VectorDerivativeInfoNotFound);
                }
                // The result is capped by what the source supplied. Example: m_order = 1, order =
                // 2 and a source returning order 2 give order 1, that is velocity and
                // acceleration.
                order = Math.Min(order, parentMotion.Order - m_order);
                Cartesian[] resultArray = new Cartesian[order + 1];

                // Take the derivative and store it in the derivatives array
                for (int i = 0; i <= order; i++)
                {
                    // Shifts the source motion down by m_order, so result entry 0 is the
                    // m_order-th derivative.
                    resultArray[i] = parentMotion[i + m_order];
                }

                // Return the resulting motion.
                return new Motion<Cartesian>(resultArray);
            }

            /// <summary>
            /// Determines if the evaluator is available at the specified <see cref="JulianDate"/>.
            /// </summary>
            /// <param name="date">The <see cref="JulianDate"/> at which to determine availability.</param>
            /// <returns>Returns true if the point is available at the specified <see cref="JulianDate"/>.</returns>
            /// <remarks>The derivative of a vector is always available if the vector is available. If the vector
            /// is not available at the given date, an exception will be thrown at the first attempt to evaluate the value.</remarks>
            public override bool IsAvailable(JulianDate date)
            {
                return m_zerothVector.IsAvailable(date);
            }

            /// <summary>
            /// Gets an array of <see cref="TimeIntervalCollection"/> over which the evaluator is available.
            /// </summary>
            /// <param name="consideredIntervals">The list of intervals to be considered when looking at availability.</param>
            /// <returns>Returns a collection of date intervals over which the evaluator is available.</returns>
            /// <remarks>The derivative of a vector is always available if the vector is available.</remarks>
            public override TimeIntervalCollection GetAvailabilityIntervals(TimeIntervalCollection consideredIntervals)
            {
                return m_zerothVector.GetAvailabilityIntervals(consideredIntervals);
            }

            #endregion VectorEvaluator

            #region Dispose

            /// <summary>
            /// Disposes of this evaluator freeing any resources held onto.
            /// </summary>
            /// <param name="disposing">True if we want to dispose.</param>
            protected override void Dispose(bool disposing)
            {
                if (disposing)
                {
                    // The observed vector is disposed only when it was created; this evaluator
                    // owns it.
                    if (m_zerothVector != null)
                    {
                        m_zerothVector.Dispose();
                    }
                }
            }

            #endregion Dispose
        }

        #endregion Evaluator
    }
}
