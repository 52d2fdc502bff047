namespace VALLELOR.Foundation.Geometry
{
    using System;
    using VALLELOR.Foundation.Infrastructure;
    using VALLELOR.Foundation.Coordinates;
    using VALLELOR.Foundation.Time;

    /// <summary>
    /// A point defined by differentiating position vectors from another point.
    /// </summary>
    public class PointDifferentiator : Point
    {
        /// <summary>
        /// Step in seconds for the finite differences. Its sign does not matter: swapping the two
        /// sample points flips both numerator and denominator of the central difference, and the
        /// second difference uses h squared.
        /// </summary>
        double m_increment;
        Point m_point;
        /// <summary>
        /// Lowest derivative that is replaced by finite differences. Derivatives below it come from
        /// the differentiated point. Zero means starting at the first order that point cannot
        /// supply.
        /// </summary>
        int m_derivativeToCompute;

        /// <summary>
        /// Gets or sets the position to be differentiated.
        /// </summary>
        /// <value>The differentiated position.</value>
        public Point DifferentiatedPoint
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
        /// Gets or sets the differentiation increment in seconds.
        /// </summary>
        /// <value>The differentiation increment in seconds.</value>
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
        /// Gets or sets the derivative to compute.  Setting this property to zero will compute all available derivatives.
        /// Setting it to one will cause this evaluator to output first and second derivatives, two will produce first through third derivatives, etc.
        /// </summary>
        /// <value>The derivative to compute.</value>
        public int DerivativeToCompute
        {
            get { return m_derivativeToCompute; }
            set
            {
                ThrowIfFrozen();
                m_derivativeToCompute = value;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PointDifferentiator"/> class.
        /// </summary>
        public PointDifferentiator()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PointDifferentiator"/> class.
        /// </summary>
        /// <param name="point">The point to differentiate.</param>
        /// <param name="increment">The differentiation increment in seconds.</param>
        public PointDifferentiator(Point point, double increment)
            : this(point,increment,0)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PointDifferentiator"/> class.
        /// </summary>
        /// <param name="point">The point to differentiate.</param>
        /// <param name="increment">The differentiation increment in seconds.</param>
        /// <param name="derivativeToCompute">The derivative to compute. 
        /// Setting this property to zero will compute all available derivatives. 
        /// Setting it to one will cause this evaluator to output first and second 
        /// derivatives, two will produce first through third derivatives, etc.</param>
        public PointDifferentiator(Point point, double increment, int derivativeToCompute)
        {
            m_point = point;
            m_increment = increment;
            m_derivativeToCompute = derivativeToCompute;
        }
        #region CopyConstructor
        /// <summary>
        /// Initializes a new instance of the <see cref="PointDifferentiator"/> class
        /// as a clone of an existing instance.
        /// </summary>
        /// <param name="existingInstance">the existing instance to clone.</param>
        /// <param name="context">The <see cref="CopyContext"/> instance controlling the cloning operation.</param>
        /// <remarks>
        /// This constructor supports the Clone method and would not typically be called from user code.
        /// </remarks>
        protected PointDifferentiator(PointDifferentiator existingInstance, CopyContext context)
            : base(existingInstance, context)
        {
            // Only the point reference is remapped through the context; the increment and
            // derivative setting are plain values.
            m_point = context.UpdateReference(existingInstance.m_point);
            m_increment = existingInstance.m_increment;
            m_derivativeToCompute = existingInstance.m_derivativeToCompute;
        }
        #endregion

        #region Cloning

        /// <summary>
        /// Creates a deep copy of this instance.
        /// </summary>
        /// <param name="context">The <see cref="CopyContext"/> instance controlling the cloning operation.</param>
        /// <returns>
        /// A deep copy of this instance (unless otherwise documented by a specific type).
        /// </returns>
        public override object Clone(CopyContext context)
        {
            return new PointDifferentiator(this, context);
        }

        #endregion

        #region IPointChild Members

        /// <summary>
        /// Enumerates the objects that are referenced to by this instance.
        /// </summary>
        /// <param name="enumerator">The <see cref="DependencyEnumerator"/> used to enumerate referenced objects.</param>
        protected override void EnumerateDependenciesOfPointDerivedObject(DependencyEnumerator enumerator)
        {
            enumerator.Enumerate(m_point);
        }

        #endregion

        #region DefinitionalObject Members

        /// <summary>
        /// Computes the hash code of the current state of the object's definition.
        /// This hash code may be the same for objects that are not exactly the same instance but are still
        /// definitionally the same (for example, two arrows that have the same points at their
        /// head and tail, only clone copies of eachother, etc.)
        /// </summary>
        /// <returns>The hash code of the object's definition.</returns>
        /// <remarks>
        /// It is important that each derived class choose a different starting seed when computing its
        /// definitional hash code.  The simplest way is to start with an integer literal that is different across
        /// all derived implementations.
        /// </remarks>
        protected override int ComputeCurrentDefinitionHashCodeForPointDerivedObject()
        {
            // The seed must differ from every other derived class.
            return HashCode.Combine(-1616869448,
                DefinitionalObject.GetDefinitionHashCode(m_point),
                m_derivativeToCompute.GetHashCode(),
                m_increment.GetHashCode());
        }


        /// <summary>
        /// Test whether another instance is definitionally equivalent to this one. For simplicity sake, we may
        /// assume that the generic 'object' parameter is non-null type and false for object of different type.
        /// </summary>
        /// <param name="other">Other instance to test.</param>
        /// <returns>A value of true if the other instance is definitionally equivalent to this one.</returns>
        protected override bool CheckForSameDefinition(Point other)
        {
            var otherDifferentiator = other as PointDifferentiator;
            return otherDifferentiator != null &&
                   m_increment == otherDifferentiator.m_increment &&
                   m_derivativeToCompute == otherDifferentiator.m_derivativeToCompute &&
                   DefinitionalObject.AreSameDefinition(m_point, otherDifferentiator.m_point);
        }
        #endregion

        #region IEvaluatable<PointEvaluator> Members

        /// <summary>
        /// Gets an evaluator that can compute the translational position of this instance
        /// over a range of <see cref="JulianDate"/>s. 
        /// </summary>
        /// <param name="group">The group of evaluators to contain the created evaluator.</param>
        /// <returns>An evaluator for the translational position of the instance.</returns>
        /// <exception cref="ArgumentNullException">Thrown if parameter <paramref name="group"/> is null.</exception>
        public override PointEvaluator GetEvaluator(EvaluatorGroup group)
        {
            if (group == null)
                throw new ArgumentNullException("group");

            return group.CreateEvaluator(CreateEvaluator);
        }

        /// <exception cref="PropertyInvalidException">
        /// At least one properties of the instance are invalid.Please see the err msg for actual propetry name.
        /// </exception>
        private PointEvaluator CreateEvaluator(EvaluatorGroup group)
        {
            // A zero increment would divide by zero in both difference formulas, so it is rejected
            // when the evaluator is built.
            if (m_increment == 0.0)
                throw new InvalidOperationException(CoreLocalization.DifferentiatorIncrementInvalid);
            if (m_point == null)
                throw new PropertyInvalidException("DifferentiatedPoint", PropertyInvalidException.PropertyCannotBeNull);
            // Negative values are rejected. Zero is valid and selects automatic mode.
            if (m_derivativeToCompute < 0)
                throw new PropertyInvalidException("DerivativeToCompute", CoreLocalization.PropertyMustBePositiveOrZero);

            PointEvaluator pointEval = m_point.GetEvaluator(group);
            return new Evaluator(m_increment, m_derivativeToCompute, pointEval);
        }

        private sealed class Evaluator : PointEvaluator
        {
            #region //private fields
            private double m_increment;
            private PointEvaluator m_point;
            private int m_derivativeToCompute;

            #endregion //private fields

            #region // Properties
            public override TimeIntervalCollection<ReferenceFrame> DefinedInIntervals
            {
                get
                {
                    return m_point.DefinedInIntervals;
                }
            }

            public override bool IsThreadSafe
            {
                get
                {
                    return m_point.IsThreadSafe;
                }
            }

            public override bool IsTimeVarying
            {
                get
                {
                    return m_point.IsTimeVarying;
                }
            }
            #endregion

            public Evaluator(double increment, int derivativeToCompute, PointEvaluator point)
            {
                m_increment = increment;
                m_derivativeToCompute = derivativeToCompute;
                m_point = point;
            }
            private Evaluator(Evaluator existingInstance, CopyContext context)
                : base(existingInstance, context)
            {
                m_increment = existingInstance.m_increment;
                m_derivativeToCompute = existingInstance.m_derivativeToCompute;
                m_point = existingInstance.m_point;

                UpdateEvaluatorReferences(context);
            }
            #region IEvaluatable<PointEvaluator> Members

            public override void UpdateEvaluatorReferences(CopyContext context)
            {
                m_point = context.UpdateReference(m_point);
            }

            public override object Clone(CopyContext context)
            {
                return new Evaluator(this, context);
            }

            /// <summary>
            /// Value-only evaluation passes straight through, with no differencing.
            /// </summary>
            public override Cartesian Evaluate(JulianDate date)
            {
                return m_point.Evaluate(date);
            }

            public override Motion<Cartesian> Evaluate(JulianDate date, int order)
            {
                Motion<Cartesian> curr = m_point.Evaluate(date, order);
                int deriv = m_derivativeToCompute == 0 ? int.MaxValue : m_derivativeToCompute; // you can only compute as many derivatives as the curr derivative
                deriv = Math.Min(deriv, curr.Order + 1);
                // Differencing is needed only when the caller asks for an order the point will not
                // supply, or that DerivativeToCompute says to replace. Otherwise the point's own
                // motion is returned unchanged.
                if (order >= deriv)
                {
                    // The neighbours are requested only up to order deriv - 1, the highest order
                    // that gets differenced. Each Motion holds at least a value, so deriv stays at
                    // least 1 through the clamps that follow.
                    Motion<Cartesian> prev = m_point.Evaluate(date.AddSeconds(-m_increment), deriv - 1);
                    Motion<Cartesian> next = m_point.Evaluate(date.AddSeconds(+m_increment), deriv - 1);
                    deriv = Math.Min(deriv, prev.Order + 1);
                    deriv = Math.Min(deriv, next.Order + 1);

                    // At most two orders are produced numerically, so any request beyond deriv + 1
                    // is truncated. For example, with position-only input, automatic mode and
                    // order 2, deriv is 1 and the result holds the position, the central
                    // difference and the second difference.
                    int finalOrder = Math.Min(order, deriv + 1);
                    Cartesian[] finiteDifference = new Cartesian[finalOrder + 1];
                    // Orders below deriv are taken from the point at the evaluation date itself.
                    for (int i = 0; i < deriv; i++)
                    {
                        finiteDifference[i] = curr[i];
                    }
                    // central difference
                    finiteDifference[deriv] = (next[deriv - 1] - prev[deriv - 1]) / (2.0 * m_increment);
                    deriv++;

                    // The second difference is added only when the caller asked for it. After the
                    // increment, index deriv - 2 is the same order that was central-differenced
                    // above.
                    if (deriv < finiteDifference.Length)
                    {
                        finiteDifference[deriv] = (prev[deriv - 2] - 2.0 * curr[deriv - 2] + next[deriv - 2]) / (m_increment * m_increment);
                    }
                    return new Motion<Cartesian>(finiteDifference);
                }
                else
                {
                    return curr;
                }
            }

            public override bool IsAvailable(JulianDate date)
            {
                return m_point.IsAvailable(date);
            }

            public override TimeIntervalCollection GetAvailabilityIntervals(TimeIntervalCollection consideredIntervals)
            {
                return m_point.GetAvailabilityIntervals(consideredIntervals);
            }
            #endregion

            #region IDisposable Members

            protected override void Dispose(bool disposing)
            {
                if (disposing)
                {
                    // Guards against a null point evaluator.
                    if (m_point != null)
                    {
                        m_point.Dispose();
                    }
                }
            }
            #endregion
        }
        #endregion //IEvaluator
    }
}
