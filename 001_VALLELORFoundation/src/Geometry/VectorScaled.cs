namespace VALLELOR.Foundation.Geometry
{
    using System;
    using VALLELOR.Foundation.Infrastructure;
    using VALLELOR.Foundation.NumericalMethods;
    using VALLELOR.Foundation.NumericalMethods.Advanced;
    using VALLELOR.Foundation.Coordinates;
    using VALLELOR.Foundation.Time;

    /// <summary>
    /// Scales the magnitude of an input <see cref="Vector"/> instance, without changing the reference point
    /// or the direction in which it points.
    /// </summary>
    public class VectorScaled : Vector
    {
        /// <summary>
        /// When true, the vector is divided by the scale factor instead of multiplied by it. The
        /// flag is part of the definition, so it takes part in both the hash and the equality test
        /// below.
        /// </summary>
        private bool m_isInverse;
        private Vector m_vector;
        private Scalar m_scaleFactor;

        /// <summary>
        /// Gets or sets the vector to be scaled.
        /// </summary>
        /// <value>The vector to be scaled.</value>
        public Vector Vector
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
        /// Gets or sets the scale factor by which to scale the vector's magnitude.
        /// </summary>
        /// <value>The scale factor by which to scale the vector's magnitude.</value>
        public Scalar ScaleFactor
        {
            get
            {
                return m_scaleFactor;
            }
            set
            {
                ThrowIfFrozen();
                m_scaleFactor = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the <see cref="ScaleFactor"/> is an
        /// inverse multiplier of vector magnitude, i.e. dividing the magnitude by the <see cref="ScaleFactor"/>.
        /// </summary>
        /// <value>
        /// <c>true</c> if the <see cref="ScaleFactor"/> is an inverse multiplier of vector magnitude;
        /// otherwise, <c>false</c>.
        /// </value>
        public bool ScaleByInverse
        {
            get
            {
                return m_isInverse;
            }
            set
            {
                ThrowIfFrozen();
                m_isInverse = value;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="VectorScaled"/> class.
        /// </summary>
        public VectorScaled()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="VectorScaled"/> class.
        /// </summary>
        /// <param name="vectorToScale">The vector to scale.</param>
        /// <param name="scaleFactor">The factor to scale the vector.</param>
        public VectorScaled(Vector vectorToScale, Scalar scaleFactor)
        {
            m_vector = vectorToScale;
            m_scaleFactor = scaleFactor;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="VectorScaled"/> class.
        /// </summary>
        /// <param name="vectorToScale">The vector to scale.</param>
        /// <param name="scaleFactor">The factor to scale the vector.</param>
        public VectorScaled(Vector vectorToScale, double scaleFactor)
            : this(vectorToScale, new ScalarFixed(scaleFactor))
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="VectorScaled"/> class
        /// as a clone of an existing instance.
        /// </summary>
        /// <param name="existingInstance">the existing instance to clone.</param>
        /// <param name="context">The <see cref="CopyContext"/> instance controlling the cloning operation.</param>
        /// <remarks>
        /// This constructor supports the Clone method and would not typically be called from user code.
        /// </remarks>
        protected VectorScaled(VectorScaled existingInstance, CopyContext context)
            : base(existingInstance, context)
        {
            // Both references go through the copy context, so the clone points at whatever the
            // context maps them to. The inverse flag is a plain value and is copied as is.
            m_vector = context.UpdateReference(existingInstance.m_vector);
            m_scaleFactor = context.UpdateReference(existingInstance.m_scaleFactor);
            m_isInverse = existingInstance.m_isInverse;
        }

        /// <summary>
        /// Creates a deep copy of this instance.
        /// </summary>
        /// <param name="context">The <see cref="CopyContext"/> instance controlling the cloning operation.</param>
        /// <returns>
        /// A deep copy of this instance (unless otherwise documented by a specific type).
        /// </returns>
        public override object Clone(CopyContext context)
        {
            return new VectorScaled(this, context);
        }

        /// <summary>
        /// Enumerates the objects that are referenced to by this instance.
        /// </summary>
        /// <param name="enumerator">The <see cref="DependencyEnumerator"/> used to enumerate referenced objects.</param>
        protected override void EnumerateDependenciesOfVectorDerivedObject(DependencyEnumerator enumerator)
        {
            enumerator.Enumerate(m_vector);
            enumerator.Enumerate(m_scaleFactor);
        }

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
        protected override int ComputeCurrentDefinitionHashCodeForVectorDerivedObject()
        {
            // The seed must differ from every other derived class. The inverse flag is included,
            // so a scaled and an inverse-scaled instance built on the same inputs hash
            // differently.
            return HashCode.Combine(-2032806682,
                    DefinitionalObject.GetDefinitionHashCode(m_vector),
                    DefinitionalObject.GetDefinitionHashCode(m_scaleFactor),
                    m_isInverse.GetHashCode());
        }

        /// <summary>
        /// Test whether another instance is definitionally equivalent to this one. For simplicity sake, we may
        /// assume that the generic 'object' parameter is non-null type and false for object of different type.
        /// </summary>
        /// <param name="other">Other instance to test.</param>
        /// <returns>A value of true if the other instance is definitionally equivalent to this one.</returns>
        protected override bool CheckForSameDefinition(Vector other)
        {
            // A Vector of any other type gives null here, and the test then returns false.
            var otherScaleY = other as VectorScaled;
            return otherScaleY != null &&
                   m_isInverse == otherScaleY.m_isInverse &&
                   DefinitionalObject.AreSameDefinition(m_scaleFactor, otherScaleY.m_scaleFactor) &&
                   DefinitionalObject.AreSameDefinition(m_vector, otherScaleY.m_vector);
        }

        /// <summary>
        /// Gets an evaluator that can compute the product of the vector and scale factor.
        /// </summary>
        /// <param name="group">The <see cref="EvaluatorGroup"/> with which to register the new evaluator.</param>
        /// <returns>An evaluator for the vector.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="group"/> is <c>null</c>.</exception>
        /// <exception cref="PropertyInvalidException">
        /// One or both property of this instance is invalid.  For example, if the <see cref="Vector"/> is null.
        /// Most commonly, this exception is thrown when one or more dependent properties have not been set.
        /// </exception>
        public override VectorEvaluator GetEvaluator(EvaluatorGroup group)
        {
            if (group == null)
                throw new ArgumentNullException("group");

            return group.CreateEvaluator(CreateEvaluator);
        }

        private VectorEvaluator CreateEvaluator(EvaluatorGroup group)
        {
            // Nothing is checked in the setters, so an instance can stay incomplete until an
            // evaluator is built. Here a null scale factor or vector becomes a
            // PropertyInvalidException.
            if (m_scaleFactor == null)
                throw new PropertyInvalidException("ScaleFactor", PropertyInvalidException.PropertyCannotBeNull);
            if (m_vector == null)
                throw new PropertyInvalidException("Vector", PropertyInvalidException.PropertyCannotBeNull);

            VectorEvaluator vector = m_vector.GetEvaluator(group);
            ScalarEvaluator factor = m_scaleFactor.GetEvaluator(group);

            // The choice between multiplying and dividing is made once, when the evaluator is
            // built. Setting ScaleByInverse afterwards does not affect evaluators that already
            // exist.
            if (m_isInverse)
                return new InverseEvaluator(vector, factor);
            
            return new ScaledEvaluator(vector, factor);
        }

        /// <summary>
        /// Evaluator for the product of a vector and a scalar. The scalar has no axes, so the
        /// output is defined in the vector's axes only.
        /// </summary>
        private class ScaledEvaluator : VectorEvaluator
        {
            #region // Fields
            // all protected so that the inverse case can access them.
            protected VectorEvaluator           m_vector;
            protected ScalarEvaluator           m_scaleFactor;
            #endregion

            #region // Properties
            public override TimeIntervalCollection<Axes> DefinedInIntervals
            {
                get
                {
                    return m_vector.DefinedInIntervals;
                }
            }

            public override bool IsThreadSafe
            {
                get
                {
                    // The evaluator is thread safe only when both inputs are, and time varying
                    // when either input is.
                    return m_vector.IsThreadSafe
                        && m_scaleFactor.IsThreadSafe;
                }
            }

            public override bool IsTimeVarying
            {
                get
                {
                    return m_vector.IsTimeVarying
                        || m_scaleFactor.IsTimeVarying;
                }
            }
            #endregion

            #region // Constructor / Destructor / CopyConstructor
            public ScaledEvaluator(VectorEvaluator vector, ScalarEvaluator factor)
            {
                m_vector = vector;
                m_scaleFactor = factor;
            }

            /// <summary>
            /// The references are copied first and then remapped through the context by
            /// UpdateEvaluatorReferences.
            /// </summary>
            protected ScaledEvaluator(ScaledEvaluator existingInstance, CopyContext context)
                : base(existingInstance, context)
            {
                m_scaleFactor = existingInstance.m_scaleFactor;
                m_vector = existingInstance.m_vector;

                UpdateEvaluatorReferences(context);
            }
            #endregion

            #region // Interface/Override
            public override void UpdateEvaluatorReferences(CopyContext context)
            {
                m_scaleFactor = context.UpdateReference(m_scaleFactor);
                m_vector = context.UpdateReference(m_vector);
            }

            public override Cartesian Evaluate(JulianDate date)
            {
                Cartesian vec = m_vector.Evaluate(date);
                double factor = m_scaleFactor.Evaluate(date);
                return vec.Multiply(factor);
            }

            public override Motion<Cartesian> Evaluate(JulianDate x, int order)
            {
                Motion<Cartesian> vector = m_vector.Evaluate(x, order);
                Motion<double> factor = m_scaleFactor.Evaluate(x, order);
                // An inner evaluator may return fewer derivatives than were asked for. Clamping to
                // the smallest order keeps ProductRule from indexing past the end of either
                // Motion. The result can therefore hold fewer orders than requested.
                order = Math.Min(order, vector.Order);
                order = Math.Min(order, factor.Order);
                Cartesian[] scaledVector = ProductRule(factor, vector, order);
                return new Motion<Cartesian>(scaledVector); 
            }

            [CSToJavaLeaveValueTypeArrayContentsUninitialized]
            protected static Cartesian[] ProductRule(Motion<double> scalar, Motion<Cartesian> vector, int order)
            {
                Cartesian[] result = new Cartesian[order + 1];
                for (int i = 0; i <= order; i++)
                {
                    // Each entry starts at zero and then accumulates its i + 1 terms.
                    result[i] = Cartesian.Zero;
                    for (int j = 0; j <= i; j++)
                    {
                        int f1deriv = j;
                        int f2deriv = i - j;
                        result[i] += Binomial.BinomialCoefficient(i, j) * scalar[f1deriv] * vector[f2deriv];
                    }
                }

                return result;
            }

            public override object Clone(CopyContext context)
            {
                return new ScaledEvaluator(this, context);
            }

            /// <summary>
            /// This evaluator disposes both input evaluators, so it owns them once it has been
            /// constructed.
            /// </summary>
            protected override void Dispose(bool disposing)
            {
                if (disposing)
                {
                    m_scaleFactor.Dispose();
                    m_vector.Dispose();
                }
            }

            public override TimeIntervalCollection GetAvailabilityIntervals(TimeIntervalCollection consideredIntervals)
            {
                // The result is available only where both the vector and the factor are available.
                return m_vector.GetAvailabilityIntervals(consideredIntervals)
                    .Intersect(m_scaleFactor.GetAvailabilityIntervals(consideredIntervals));
            }

            public override bool IsAvailable(JulianDate date)
            {
                return m_vector.IsAvailable(date) 
                    && m_scaleFactor.IsAvailable(date);
            }
            #endregion
        }

        /// <summary>
        /// Reuses the product rule, but with the derivatives of 1/f in place of the derivatives of
        /// f.
        /// </summary>
        private sealed class InverseEvaluator : ScaledEvaluator
        {
            #region // construct/destruct
            public InverseEvaluator(VectorEvaluator vector, ScalarEvaluator factor)
                : base(vector, factor)
            {
            }

            private InverseEvaluator(InverseEvaluator existingInstance, CopyContext context)
                : base(existingInstance, context)
            {
            }
            #endregion

            #region // Interface / Override
            public override Cartesian Evaluate(JulianDate date)
            {
                Cartesian vector = m_vector.Evaluate(date);
                double scaleFactor = m_scaleFactor.Evaluate(date);

                return vector.Divide(scaleFactor);
            }

            public override Motion<Cartesian> Evaluate(JulianDate x, int order)
            {
                Motion<Cartesian> vector = m_vector.Evaluate(x, order);
                Motion<double> factor = m_scaleFactor.Evaluate(x, order);
                // Invert returns at most the value and three derivatives. The order clamp that
                // follows therefore limits the inverse case to the third derivative, however high
                // an order was requested.
                factor = Invert(factor);
                order = Math.Min(order, vector.Order);
                order = Math.Min(order, factor.Order);
                Cartesian[] scaledVector = ProductRule(factor, vector, order);
                return new Motion<Cartesian>(scaledVector);
            }

            /// <summary>
            /// Derivatives of g = 1/f up to the third order. For f = 2 + t at t = 0 (f = 2, f' = 1,
            /// f'' = 0, f''' = 0), this gives g = 0.5, g' = -0.25, g'' = 0.25 and g''' = -0.375.
            /// </summary>
            private static Motion<double> Invert(Motion<double> factor)
            {
                double[] motion = new double[Math.Min(4, factor.Order + 1)];
                motion[0] = 1.0 / factor.Value;
                if (factor.Order > 0)
                {
                    double f = factor.Value;
                    double fp = factor.FirstDerivative;
                    double f2 = f * f;
                    motion[1] = -fp / f2;
                    if (factor.Order > 1)
                    {
                        double fp2 = fp * fp;
                        double f3 = f2 * f;
                        double fpp = factor.SecondDerivative;
                        // g'' = 2f'^2/f^3 - f''/f^2.
                        motion[2] = ((2.0 * fp2) / f3) - (fpp / f2);
                        if (factor.Order > 2)
                        {
                            double fppp = factor[3];
                            // g''' = -6f'^3/f^4 + 6f'f''/f^3 - f'''/f^2.
                            motion[3] = (6.0 * (-(fp2 * fp) / (f2 * f2) + (fp * fpp) / f3) - fppp / f2);
                        }
                    }
                }
                return new Motion<double>(motion);
            }

            public override object Clone(CopyContext context)
            {
                return new InverseEvaluator(this, context);
            }
            #endregion
        }
    }
}
