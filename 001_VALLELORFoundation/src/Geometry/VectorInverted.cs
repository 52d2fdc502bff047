using System;
using VALLELOR.Foundation.Infrastructure;
using VALLELOR.Foundation.Coordinates;
using System.Diagnostics.CodeAnalysis;
using VALLELOR.Foundation.Time;

namespace VALLELOR.Foundation.Geometry
{
    /// <summary>
    /// This class represents a vector that is an inversion of the vector in the opposite direction.
    /// The inverted vector is defined to be evaluate points on the vector passed in or the position
    /// of the body passed in inverted on X, Y, and Z.
    /// </summary>
    public class VectorInverted : Vector
    {
        #region Fields
        /// <summary>
        /// This stays null after the parameterless constructor until VectorToInvert is set;
        /// GetEvaluator throws while it is null.
        /// </summary>
        Vector m_vector;
        #endregion Fields

        #region Properties

        /// <summary>
        /// Gets the vector to be inverted.
        /// </summary>

        public Vector VectorToInvert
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

        #endregion Properties

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="VectorInverted"/> class.
        /// </summary>
        public VectorInverted()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="VectorInverted"/> class with a
        /// specified vector.
        /// </summary>
        /// <param name="vectorToInvert">The vector to be inverted.</param>
        public VectorInverted(Vector vectorToInvert)
        {
            m_vector = vectorToInvert;
        }

        #endregion Constructor

        #region Clone

        /// <summary>
        /// Copy constructor.
        /// </summary>
        /// <param name="existingInstance">The instance to copy.</param>
        /// <param name="context">The copy context to map previous instances to those generated during this copy.</param>
        protected VectorInverted(VectorInverted existingInstance, CopyContext context) :
            base(existingInstance, context)
        {
            // The vector is mapped through the context, so a clone that shares the vector with
            // other cloned objects refers to the same copy.
            m_vector = context.UpdateReference(existingInstance.m_vector);
        }

        /// <summary>
        /// Copies the <see cref="VectorInverted"/> package component. This method obtains a flag for 
        /// each of the member properties that determines if the source property should be copied.
        /// </summary>
        /// <param name="context">The context that enables the copy constructor to properly map dependencies onto cloned copies.</param>
        /// <returns>A copy of the component.</returns>
        public override object Clone(CopyContext context)
        {
            return new VectorInverted(this, context);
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
        }

        /// <summary>Computes the current definition hash code for this instance.</summary>
        /// <returns>A hash code identity for this instance at the time that this
        /// method is called. The value is subject to change if this instance's definition
        /// changes.</returns>
        protected override int ComputeCurrentDefinitionHashCodeForVectorDerivedObject()
        {
            return HashCode.Combine(
                    -480054500,
                    DefinitionalObject.GetDefinitionHashCode(m_vector));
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
            VectorInverted otherVector = other as VectorInverted;

            // Compare components.
            return
                otherVector != null &&
                DefinitionalObject.AreSameDefinition(m_vector, otherVector.m_vector);
        }

        /// <summary>
        /// Returns an evaluator for the vector that can evaluate points on the
        /// vector passed in or the position of the body passed in inverted on
        /// X, Y, and Z.
        /// </summary>
        /// <param name="group">Evaluator group to which this one should be assigned.</param>
        /// <returns>As an object implementing the <see cref="IEvaluator"/> interface.</returns>
        /// <remarks>
        /// The axes of this object's definition are ignored: the result will always be represented
        /// in the axes of <see cref="VectorToInvert"/>. If you want the result of an evaluator in
        /// particular axes, use <see cref="GeometryTransformer.ObserveVector(Vector,VALLELOR.Foundation.Geometry.Axes,VALLELOR.Foundation.Infrastructure.EvaluatorGroup)"/>
        /// to wrap the result of this method.</remarks>
        public override VectorEvaluator GetEvaluator(EvaluatorGroup group)
        {
            if (group == null)
            {
                throw new ArgumentNullException("group");
            }
            // This is checked here, before the group callback, so a missing vector fails before
            // any evaluator is created.
            if (m_vector == null)
            {
                throw new PropertyInvalidException("VectorToInvert", PropertyInvalidException.PropertyCannotBeNull);
            }

            return group.CreateEvaluator(CreateEvaluator);
        }

        #endregion VectorDerivedObject

        #region Private

        /// <summary>
        /// Creates an evaluator with a specific <see cref="EvaluatorGroup"/>.
        /// </summary>
        private VectorEvaluator CreateEvaluator(EvaluatorGroup group)
        {
            return new Evaluator(this, group);
        }

        #endregion Private

        #region Evaluator

        private sealed class Evaluator : VectorEvaluator
        {
            /// <summary>
            /// Inversion keeps the child's axes, so DefinedInIntervals, IsThreadSafe, IsTimeVarying
            /// and availability all pass straight through to this evaluator.
            /// </summary>
            private VectorEvaluator m_evaluator;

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
                get { return m_evaluator.DefinedInIntervals; }
            }

            /// <summary>
            /// Gets whether or not this evaluator is thread safe.
            /// </summary>
            public override bool IsThreadSafe
            {
                get
                {
                    return m_evaluator.IsThreadSafe;
                }
            }

            /// <summary>
            /// Gets whether or not the evaluator varies with respect to time.
            /// </summary>
            public override bool IsTimeVarying
            {
                get
                {
                    return m_evaluator.IsTimeVarying;
                }
            }

            /// <summary>
            /// For internal use only. Initializes a new instance.
            /// </summary>
            /// <param name="vectorInverted">The vector to invert.</param>
            /// <param name="group">Evaluator group to which this one should be assigned.</param>
            public Evaluator(
                VectorInverted vectorInverted, EvaluatorGroup group)
            {
                // Create evaluator for the vector
                m_evaluator = vectorInverted.m_vector.GetEvaluator(group);
            }

            /// <summary>
            /// Copy constructor.
            /// </summary>
            /// <param name="existingInstance">The instance to copy.</param>
            /// <param name="context">The copy context to map previous instances to those generated during this copy.</param>
            private Evaluator(VectorInverted.Evaluator existingInstance, CopyContext context)
                : base(existingInstance, context)
            {
                // This first holds the original's child evaluator; UpdateEvaluatorReferences then
                // replaces it with the mapped copy.
                m_evaluator = existingInstance.m_evaluator;

                UpdateEvaluatorReferences(context);
            }

            /// <summary>
            /// Updates the references to the child evaluators.
            /// </summary>
            /// <param name="context">The context that manages child evaluators.</param>
            public override void UpdateEvaluatorReferences(CopyContext context)
            {
                m_evaluator = context.UpdateReference(m_evaluator);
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
                return new Evaluator(this, context);
            }

            /// <summary>
            /// Evaluates the Vector instance associated with this evaluator at the given date.
            /// </summary>
            /// <param name="date">The date for which to get the vector instance resulting from the evaluation.</param>
            /// <returns>
            /// The vector instance resulting from the evaluation.
            /// </returns>
            public override Cartesian Evaluate(JulianDate date)
            {
                // Negates X, Y and Z, giving the vector pointing the opposite way in the same
                // axes.
                return m_evaluator.Evaluate(date).Invert();
            }

            /// <summary>
            /// Evaluates the Motion instance associated with this evaluator at the given date and order.
            /// </summary>
            /// <param name="date">The date for which to get the vector instance resulting from the evaluation.</param>
            /// <param name="order">The order for which to get the vector instance resulting from the evaluation.</param>
            /// <returns>
            /// The vector instance resulting from the evaluation.
            /// </returns>
            [CSToJavaLeaveValueTypeArrayContentsUninitialized]
            public override Motion<Cartesian> Evaluate(JulianDate date, int order)
            {
                Motion<Cartesian> motion = m_evaluator.Evaluate(date, order);
                // The child may return fewer derivatives than requested, so the result is capped
                // at what it supplied.
                order = Math.Min(order, motion.Order);

                Cartesian[] vectorMotion = new Cartesian[order + 1];
                for (int i = 0; i <= order; ++i)
                {
                    // The derivative of -v is -v', so each derivative order is negated the same
                    // way as the value.
                    vectorMotion[i] = motion[i].Invert();
                }

                return new Motion<Cartesian>(vectorMotion);
            }

            /// <summary>
            /// Gets an array of <see cref="TimeIntervalCollection"/> corresponding to the specified array of
            /// consideredDateIntervals for which the evaluator is available.
            /// </summary>
            /// <param name="consideredIntervals">The list of intervals to be considered when looking at availability.</param>
            /// <returns>
            /// Returns a collection of <see cref="TimeIntervalCollection"/> instances representing the collections of <see cref="TimeInterval"/> instances for which this instance is available.
            /// </returns>
            public override TimeIntervalCollection GetAvailabilityIntervals(TimeIntervalCollection consideredIntervals)
            {
                return m_evaluator.GetAvailabilityIntervals(consideredIntervals);
            }

            /// <summary>
            /// Determines if the evaluator is available at the specified <see cref="JulianDate"/>.
            /// </summary>
            /// <param name="date">The <see cref="JulianDate"/> at which to determine availability.</param>
            /// <returns>Returns true if the point is available at the specified <see cref="JulianDate"/>.</returns>
            /// <remarks>
            /// This evaluator is unavailable at times at which its dependent evaluators are
            /// unavailable.
            /// </remarks>
            public override bool IsAvailable(JulianDate date)
            {
                return m_evaluator.IsAvailable(date);
            }

            /// <summary>
            /// Disposes of this evaluator freeing any caching resources in use.
            /// </summary>
            /// <param name="disposing">True if we want to dispose.</param>
            protected override void Dispose(bool disposing)
            {
                if (disposing)
                {
                    // This evaluator owns the child evaluator it created from the inverted vector,
                    // so it disposes it.
                    m_evaluator.Dispose();
                }
            }
        }

        #endregion Evaluator
    }
}
