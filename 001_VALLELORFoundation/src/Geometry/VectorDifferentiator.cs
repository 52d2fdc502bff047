using System;
using VALLELOR.Foundation.Coordinates;
using VALLELOR.Foundation.Infrastructure;

namespace VALLELOR.Foundation.Geometry
{
    /// <summary>
    /// A vector that evaluates the n-th time derivative of a vector.
    /// </summary>
    /// <remarks>
    /// <para>
    /// The second order differentiator computes a differentiated vector whenever the time derivative is requested.
    /// It can compute and return time derivatives up to its native order.
    /// If more time derivatives are requested, it computes them by finite differencing.
    /// </para>
    /// <para>The defining properties are the differentiated vector, the derivative to be computed
    /// and the number, in seconds, by which the spacing between points used be differentiating should be offset.</para>
    /// </remarks>
    public class VectorDifferentiator : Vector
    {
        /// <summary>
        /// Zero is rejected when an evaluator is built, since the differences are divided by it. A
        /// negative value gives the same results, because swapping the two sample times cancels the
        /// sign flip in both formulas.
        /// </summary>
        private double m_increment;
        private Vector m_vector;
        /// <summary>
        /// Zero means difference only beyond what the inner vector supplies. A positive n means
        /// derivatives from n upward are always computed by differencing, even when the inner
        /// vector could supply them. Negative values can be stored but are rejected when an
        /// evaluator is built.
        /// </summary>
        private int m_derivativeToCompute;

        /// <summary>
        /// Gets and sets the expression that creates vector whose time derivative is to be computed.
        /// </summary>
        /// <value>The vector to differentiate.</value>
        public Vector DifferentiatedVector
        {
            get
            {
                return m_vector;
            }
            set
            {
                ThrowIfFrozen();
                m_vector = value;
            }
        }

        /// <summary>
        /// Gets and sets the number, in seconds, by which the spacing between points used be differentiating should be offset.
        /// </summary>
        /// <value>The increment of the computed derivative, in seconds.</value>
        /// <remarks>
        /// Must be a non zero value.  Usually, a small value.
        /// </remarks>
        public double Increment
        {
            get
            {
                return m_increment;
            }
            set
            {
                ThrowIfFrozen();
                m_increment = value;
            }
        }

        /// <summary>
        /// Gets and sets the time derivative to compute.
        /// </summary>
        /// <value>The derivative of the vector that will be computed.</value>
        /// <remarks>
        /// Must be a positive value. A value of zero indicates that the best derivative possible will be computed.
        /// </remarks>
        public int DerivativeToCompute
        {
            get
            {
                return m_derivativeToCompute;
            }
            set
            {
                ThrowIfFrozen();
                m_derivativeToCompute = value;
            }
        }

        /// <summary>
        /// Initializes a new <see cref="VectorDifferentiator"/> instance.
        /// </summary>
        public VectorDifferentiator()
        {
        }

        /// <summary>
        /// Initializes a new <see cref="VectorDifferentiator"/> instance.
        /// </summary>
        /// <param name="vector">The input vector from which to compute differentiated values.</param>
        /// <param name="increment">The amount of seconds by which the spacing between points used be differentiating should be offset.</param>
        public VectorDifferentiator(Vector vector, double increment)
            : this(vector, increment, 0)
        {}

        /// <summary>
        /// Initializes a new <see cref="VectorDifferentiator"/> instance.
        /// </summary>
        /// <param name="vector">The input vector from which to compute differentiated values.</param>
        /// <param name="increment">The amount of seconds by which the spacing between points used be differentiating should be offset.</param>
        /// <param name="derivativeToCompute">Time derivative to compute.</param>
        public VectorDifferentiator(Vector vector, double increment, int derivativeToCompute)
        {
            m_vector = vector;
            m_increment = increment;
            m_derivativeToCompute = derivativeToCompute;
        }

        /// <summary>
        /// Copy constructor for internal Clone() use.
        /// </summary>
        /// <param name="existingInstance">Existing instance to copy.</param>
        /// <param name="context">The <see cref="CopyContext"/> for this copy operation.</param>
        protected VectorDifferentiator(VectorDifferentiator existingInstance, CopyContext context)
            : base(existingInstance, context)
        {
            m_derivativeToCompute = existingInstance.m_derivativeToCompute;
            m_increment = existingInstance.m_increment;
            m_vector = context.UpdateReference<Vector>(existingInstance.m_vector);
        }

        /// <summary>
        /// Clones an instance of <see cref="VectorDifferentiator"/>.
        ///</summary>
        /// <param name="context">The <see cref="CopyContext"/> that carries the copy context information.</param>
        public override object Clone(CopyContext context)
        {
            return new VectorDifferentiator(this, context);
        }

        /// <summary>
        /// Used by the evaluators of this definition to enumerate the evaluator's dependencies.
        /// </summary>
        /// <param name="enumerator">The <see cref="DependencyEnumerator"/> to use when enumerating the evaluator's dependencies.</param>
        protected override void EnumerateDependenciesOfVectorDerivedObject(DependencyEnumerator enumerator)
        {
            enumerator.Enumerate(m_vector);
        }

        /// <summary>
        /// Returns the definition specific contribution to the HashCode generated for this object.
        /// </summary>
        /// <returns>This object's definition specific hash code.</returns>
        protected override int ComputeCurrentDefinitionHashCodeForVectorDerivedObject()
        {
            return HashCode.Combine(
                -850300261,
                DefinitionalObject.GetDefinitionHashCode(m_vector),
                m_derivativeToCompute.GetHashCode(),
                m_increment.GetHashCode());
        }

        /// <summary>
        /// Checks to see if another <see cref="Vector"/> object
        /// has the same definition as the current instance.
        /// </summary>
        /// <param name="other">Instance to check for equivalent definition.</param>
        /// <returns>True if definitions are the same; false otherwise.</returns>
        protected override bool CheckForSameDefinition(Vector other)
        {
            VectorDifferentiator compare = other as VectorDifferentiator;
            // Increments must match exactly, so two differentiators with nearly equal increments
            // are different definitions.
            return
                compare != null &&
                DefinitionalObject.AreSameDefinition(m_vector, compare.m_vector) &&
                m_increment == compare.m_increment &&
                m_derivativeToCompute == compare.m_derivativeToCompute;
        }

        /// <summary>
        /// Gets a <see cref="VectorEvaluator" /> that represents this <see cref="Vector" /> in <see cref="EvaluatorGroup" />.
        /// </summary>
        /// <param name="group">The evaluator group to obtain the evaluator from.</param>
        /// <returns>An evaluator representing the output of this instance.</returns>
        /// <exception cref="PropertyInvalidException">
        /// The property DifferentiatedVector is null.
        /// </exception>
        /// <exception cref="InvalidOperationException">
        /// The increment is 0.
        /// </exception>
        /// <exception cref="ArgumentNullException">
        /// The value specified for group is null.
        /// </exception>
        /// <exception cref="ObjectDisposedException">
        /// The <see cref="EvaluatorGroup"/> associated with this method has been disposed.
        /// </exception>
        public override VectorEvaluator GetEvaluator(EvaluatorGroup group)
        {
            if (group == null)
                throw new ArgumentNullException("group");

            return group.CreateEvaluator(CreateEvaluator);
        }

        private VectorEvaluator CreateEvaluator(EvaluatorGroup group)
        {
            // These checks run when an evaluator is built, not when properties are set, so an
            // invalid definition can exist until then.
            if (m_increment == 0.0)
            {
                throw new InvalidOperationException(CoreLocalization.DifferentiatorIncrementInvalid);
            }
            if (m_vector == null)
            {
                throw new PropertyInvalidException("DifferentiatedVector", PropertyInvalidException.PropertyCannotBeNull); 
            }
            if (m_derivativeToCompute < 0)
            {
                throw new PropertyInvalidException("DerivativeToCompute", CoreLocalization.PropertyMustBePositiveOrZero);
            }
            VectorEvaluator vector = m_vector.GetEvaluator(group);

            return new Evaluator(m_increment, m_derivativeToCompute, vector);
        }

        private sealed class Evaluator : VectorEvaluator
        {
            private double m_increment;
            private int m_derivativeToCompute;
            private VectorEvaluator m_vector;

            /// <summary>
            /// Availability, axes, thread safety and time variation are forwarded from the inner
            /// evaluator, since differencing adds none of its own.
            /// </summary>
            public override VALLELOR.Foundation.Time.TimeIntervalCollection<Axes> DefinedInIntervals
            {
                get { return m_vector.DefinedInIntervals; }
            }

            public override bool IsThreadSafe
            {
                get { return m_vector.IsThreadSafe; }
            }

            public override bool IsTimeVarying
            {
                get { return m_vector.IsTimeVarying; }
            }

            public Evaluator(double increment, int derivativeToCompute, VectorEvaluator vector)
            {
                m_increment = increment;
                m_derivativeToCompute = derivativeToCompute;
                m_vector = vector;
            }

            // Called by Clone, which has been fully documented in the parent class.  The context parameter here holds
            // the shared state from potentially other objects that helps us determine how to copy this instance.
            // See the CopyContext class for more on how it is used.
            private Evaluator(Evaluator existingInstance, CopyContext context)
                : base(existingInstance, context)
            {
                m_increment = existingInstance.m_increment;
                m_derivativeToCompute = existingInstance.m_derivativeToCompute;
                // The reference is copied first; UpdateEvaluatorReferences then swaps in the
                // copied evaluator when the context maps it.
                m_vector = existingInstance.m_vector;
                UpdateEvaluatorReferences(context);
            }

            // Called by the copy constructor to update references to other evaluators or definitional objects if this was a deep copy.
            public override void UpdateEvaluatorReferences(CopyContext context)
            {
                m_vector = context.UpdateReference<VectorEvaluator>(m_vector);
            }

            public override object Clone(CopyContext context)
            {
                return new Evaluator(this, context);
            }

            public override bool IsAvailable(Foundation.Time.JulianDate date)
            {
                return m_vector.IsAvailable(date);
            }

            public override Foundation.Time.TimeIntervalCollection GetAvailabilityIntervals(VALLELOR.Foundation.Time.TimeIntervalCollection consideredIntervals)
            {
                return m_vector.GetAvailabilityIntervals(consideredIntervals);
            }

            public override Cartesian Evaluate(Foundation.Time.JulianDate date)
            {
                // The value itself needs no differencing, so it comes straight from the inner
                // vector.
                return m_vector.Evaluate(date);
            }

            public override Motion<Cartesian> Evaluate(Foundation.Time.JulianDate date, int order)
            {
                Motion<Cartesian> cartesian = m_vector.Evaluate(date, order);

                // Zero means no limit. The cap then makes this the first derivative the inner
                // vector did not return. For example, if the inner vector returns order 1
                // (position, velocity), this becomes 2.
                int derivativeToCompute = m_derivativeToCompute == 0 ? int.MaxValue : m_derivativeToCompute;
                derivativeToCompute = Math.Min(derivativeToCompute, cartesian.Order + 1);
                // Requests below that derivative are served entirely by the inner vector, and
                // order 0 never reaches the differencing.
                if(order >= derivativeToCompute)
                {
                    // compute the motion by finite differencing
                    Motion<Cartesian> previous = m_vector.Evaluate(date.AddSeconds(-m_increment), derivativeToCompute - 1);
                    Motion<Cartesian> next = m_vector.Evaluate(date.AddSeconds(m_increment), derivativeToCompute - 1);
                    derivativeToCompute = Math.Min(derivativeToCompute, previous.Order + 1);
                    derivativeToCompute = Math.Min(derivativeToCompute, next.Order + 1);

                    // At most two derivatives are added: the central first difference and the
                    // second difference of the highest kept derivative. For example, with an inner
                    // order of 1, a requested order of 3 and increment h, length is 3 and the
                    // array holds 4 entries. Indices 0 and 1 are copied. Index 2 is (v(t+h) −
                    // v(t−h))/(2h) and index 3 is (v(t−h) − 2v(t) + v(t+h))/h², where v is the
                    // velocity. A request for order 2 fills only index 2. The result never exceeds
                    // the first differenced index plus one.
                    int length = Math.Min(order, derivativeToCompute + 1);
                    Cartesian[] computedMotion = new Cartesian[length + 1];
                    for(int i=0;i<derivativeToCompute;++i)
                    {
                        computedMotion[i] = cartesian[i];
                    }

                    computedMotion[derivativeToCompute] = (next[derivativeToCompute - 1] - previous[derivativeToCompute - 1])/2.0/m_increment;
                    derivativeToCompute++;

                    // This branch runs only when the request reaches one order above the first
                    // differenced derivative. It reuses the same two neighbours plus the centre
                    // value.
                    if(derivativeToCompute < computedMotion.Length)
                    {
                        // second derivative
                        computedMotion[derivativeToCompute] = (previous[derivativeToCompute - 2] - 2 * cartesian[derivativeToCompute - 2] + next[derivativeToCompute - 2]) / m_increment / m_increment;
                    }
                    
                    return new Motion<Cartesian>(computedMotion);
                }

                return cartesian;
            }

            protected override void Dispose(bool disposing)
            {
                // The inner evaluator is owned by this one and is disposed with it.
                if (disposing && m_vector != null)
                    m_vector.Dispose();
            }
        }
    }
}
