using VALLELOR.Foundation.Time;

namespace VALLELOR.Foundation.Geometry
{
    /// <summary>
    /// A <see cref="Scalar"/> defined as a particular <see cref="Base">Scalar</see> or fixed value raised to
    /// a particular <see cref="Exponent">Scalar</see> or fixed value.
    /// </summary>
    /// <threadsafety static="true" instance="false"/>
    public class ScalarExponent : Scalar,
        NumericalMethods.Advanced.IPartialDifferentiable,
        Infrastructure.IEquatableDefinition
    {
        #region Fields & Properties

        private Scalar m_base;
        private Scalar m_exponent;

        /// <summary>
        /// Gets or sets the exponent.
        /// </summary>
        /// <value>The exponent of the <see cref="Scalar"/></value>
        public Scalar Exponent
        {
            get { return m_exponent; }
            set
            {
                ThrowIfFrozen();
                m_exponent = value;
            }
        }

        /// <summary>
        /// Gets the dimension of the scalar.
        /// </summary>
        /// <value>This value is always 1.</value>
        public int Dimension
        {
            get { return 1; }
        }

        /// <summary>
        /// Gets or sets the scalar being raised to the exponent.
        /// </summary>
        /// <value>
        /// The base <see cref="Scalar">scalar</see>. 
        /// </value>
        public Scalar Base
        {
            get { return m_base; }
            set
            {
                ThrowIfFrozen();
                m_base = value;
            }
        }

        #endregion Fields & Properties

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ScalarExponent"/> class.
        /// </summary>
        public ScalarExponent()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ScalarExponent"/> class.
        /// </summary>
        /// <param name="value">The <see cref="Base"/> scalar or fixed value.</param>
        /// <param name="exponent">The <see cref="Exponent"/> scalar or fixed value.</param>
        public ScalarExponent(Scalar value, Scalar exponent)
        {
            m_exponent = exponent;
            m_base = value;
        }

        #endregion Constructors

        #region Cloning
        /// <summary>
        /// Initializes a new instance of the <see cref="ScalarExponent"/> class,
        /// copying the data from an existing instance.
        /// </summary>
        /// <param name="existingInstance">The existing instance to copy data from.</param>
        /// <param name="context">The context of the copy.</param>
        protected ScalarExponent(ScalarExponent existingInstance, Infrastructure.CopyContext context)
            : base(existingInstance, context)
        {
            // The children are mapped through the copy context rather than assigned straight from
            // the existing instance, so the copy's references follow the handling of that copy
            // operation.
            m_base = context.UpdateReference(existingInstance.m_base);
            m_exponent = context.UpdateReference(existingInstance.m_exponent);
        }

        /// <summary>
        /// Creates a new instance of <see cref="ScalarExponent"/>
        /// that is a copy of the current instance.
        /// </summary>
        /// <param name="context">The state of the copy operation in cases of cloning a tree or graph.</param>
        /// <returns>A new instance that is a copy of this instance.</returns>
        public override object Clone(Infrastructure.CopyContext context)
        {
            return new ScalarExponent(this, context);
        }
        #endregion Cloning

        #region Dependancy Traversing and Definition
        /// <summary>
        /// Enumerates any uncomputed dependencies that must be computed first
        /// before this <see cref="Infrastructure.DefinitionalObject"/> can be computed.
        /// </summary>
        /// <param name="enumerator">The dependency enumerator that is coordinating dependency
        /// enumeration.  The enumerator returns other requested objects,
        /// and is also used to report those objects' own uncomputed dependencies.</param>
        protected override void EnumerateDependenciesOfScalarDerivedObject(Infrastructure.DependencyEnumerator enumerator)
        {
            // Both operands are reported so that both are computed before this scalar; leaving one
            // out would let evaluation start before that operand is ready.
            enumerator.Enumerate(m_base);
            enumerator.Enumerate(m_exponent);
        }

        /// <summary>
        /// Receives the object's definition hash code, which the class should fill in
        /// with its own contribution (if not frozen) or returns
        /// a cached value that was provided earlier (if frozen).  It should
        /// combines together the results of calling <see cref="Infrastructure.DefinitionalObject.GetDefinitionHashCode" />
        /// on any <see cref="Infrastructure.IEquatableDefinition"/>
        /// dependencies with any hash codes returned for other objects by EnumerateDependenciesOfScalarDerivedObject.
        /// </summary>
        /// <returns>The object's definition hash code, if not frozen.  If the object is frozen,
        /// the cached hash code (as computed previously) is returned when this property is called.</returns>
        protected override int ComputeCurrentDefinitionHashCodeForScalarDerivedObject()
        {
            // Equal definitions must give equal hashes, so any field compared in
            // CheckForSameDefinition also has to feed this hash, and the reverse.
            return Infrastructure.HashCode.Combine(
                0x3ef97758,
                GetDefinitionHashCode(m_base),
                GetDefinitionHashCode(m_exponent));
        }

        /// <summary>
        /// Checks for a value equality on the scalar's definition.
        /// </summary>
        /// <param name="other">The other instance to compare to.</param>
        /// <returns>
        /// true if the instances are equal
        /// </returns>
        protected override bool CheckForSameDefinition(Scalar other)
        {
            // A match needs both the base and the exponent to have the same definition. A Scalar
            // that is not a ScalarExponent never matches, even if it describes the same value.
            ScalarExponent varE = other as ScalarExponent;
            return varE != null
                && AreSameDefinition(m_base, varE.m_base)
                && AreSameDefinition(m_exponent, varE.m_exponent);
        }
        #endregion Dependancy Traversing and Definition

        /// <summary>
        /// Returns an instance of a class derived from <see cref="ScalarEvaluator"/>, used to evaluate instances
        /// of <see cref="Scalar"/> or its descendants.
        /// </summary>
        /// <param name="group">The <see cref="EvaluatorGroup"/> in which evaluators should check
        /// for previously-created shared instances, and in which new shared evaluators should be
        /// created if needed.</param>
        /// <returns>The evaluator instance.</returns>
        public override ScalarEvaluator GetEvaluator(EvaluatorGroup group)
        {
            if (group == null)
                throw new System.ArgumentNullException("group");

            // Null and direct self-reference checks run before any evaluator is built. A base or
            // exponent that is this same instance would make CreateEvaluator request this
            // instance's evaluator while building it. Only a direct self-reference is caught.
            if (m_base == null)
                throw new PropertyInvalidException("Base", PropertyInvalidException.PropertyCannotBeNull);
            if (ReferenceEquals(m_base, this))
                throw new PropertyInvalidException("Base", CoreLocalization.ScalarCannotOperateOnItself);
            if (m_exponent == null)
                throw new PropertyInvalidException("Exponent", PropertyInvalidException.PropertyCannotBeNull);
            if (ReferenceEquals(m_exponent, this))
                throw new PropertyInvalidException("Exponent", CoreLocalization.ScalarCannotOperateOnItself);

            // The group receives a factory rather than a finished evaluator so it can hand back a
            // previously created shared evaluator. That reuse depends on the definition hash and
            // CheckForSameDefinition agreeing.
            return group.CreateEvaluator(CreateEvaluator);
        }

        private ScalarEvaluator CreateEvaluator(EvaluatorGroup group)
        {
            return new Evaluator(m_base.GetEvaluator(group), m_exponent.GetEvaluator(group));
        }

        /// <summary>
        /// Gets an evaluator for the partial derivatives of this scalar with respect to the independent variables.
        /// </summary>
        /// <param name="independentVariables">The independent variables.</param>
        /// <param name="group">The <see cref="EvaluatorGroup"/> in which evaluators should check
        /// for previously-created shared instances, and in which new shared evaluators should be
        /// created if needed.</param>
        /// <returns>The partial derivatives evaluator.</returns>
        public NumericalMethods.Advanced.PartialDerivativesEvaluator GetPartialDerivativesEvaluator(
            System.Collections.Generic.IList<NumericalMethods.Advanced.IPartialDifferentiable> independentVariables,
            EvaluatorGroup group)
        {
            if (group == null)
            {
                throw new System.ArgumentNullException("group");
            }

            if (independentVariables == null)
            {
                throw new System.ArgumentNullException("independentVariables");
            }

            return group.CreateEvaluator(CreatePartialEvaluator, independentVariables);
        }

        private NumericalMethods.Advanced.PartialDerivativesEvaluator CreatePartialEvaluator(
            EvaluatorGroup group,
            System.Collections.Generic.IList<NumericalMethods.Advanced.IPartialDifferentiable> independentVariables)
        {
            // Both operands must support partial derivatives. This is checked only when the group
            // actually creates the partial evaluator, not in GetPartialDerivativesEvaluator.
            NumericalMethods.Advanced.IPartialDifferentiable basePartials = m_base as NumericalMethods.Advanced.IPartialDifferentiable;
            if (basePartials == null)
            {
                throw new PropertyInvalidException("Base", CoreLocalization.PropertyDoesNotImplementIPartialDifferentiable);
            }

            NumericalMethods.Advanced.IPartialDifferentiable exponentPartials = m_exponent as NumericalMethods.Advanced.IPartialDifferentiable;
            if (exponentPartials == null)
            {
                throw new PropertyInvalidException("Exponent", CoreLocalization.PropertyDoesNotImplementIPartialDifferentiable);
            }

            // the total derivative is the sum of the base term and the exponent term
            NumericalMethods.Advanced.PartialDerivativesSum sum = new NumericalMethods.Advanced.PartialDerivativesSum();
            sum.Subject = this;
            // The base term is e * b^(e-1) * (partials of b); for b = 2, e = 3 the factor is 12.
            sum.PartialsToSum.Add(new BasePartials(m_base, m_exponent, basePartials));
            // The exponent term b^e * ln(b) * (partials of e) is handed this whole ScalarExponent,
            // so b^e is evaluated through this scalar's own evaluator instead of being rebuilt
            // from its parts.
            sum.PartialsToSum.Add(new ExponentPartials(this, exponentPartials));
            return sum.GetPartialDerivativesEvaluator(independentVariables, group);
        }

        /// <summary>
        /// This evaluator computes b^e and up to two time derivatives from the evaluators of the
        /// base and the exponent.
        /// </summary>
        private class Evaluator : ScalarEvaluator
        {
            private ScalarEvaluator m_base;
            private ScalarEvaluator m_exponent;

            #region Properties
            /// <summary>
            /// Gets a flag indicating whether or not this instance is thread-safe, i.e. use of this
            /// instance and any of its descendants is not tied to a particular thread.
            /// </summary>
            /// <value><c>true</c> if this instance is thread-safe; otherwise, <c>false</c>.</value>
            public override bool IsThreadSafe
            {
                get
                {
                    // It is thread-safe only if both child evaluators are.
                    return m_base.IsThreadSafe && m_exponent.IsThreadSafe;
                }
            }

            /// <summary>
            /// Gets a flag indicating whether or not this instance is time varying.
            /// A time varying instance has <see cref="Call.Evaluate(JulianDate)">Evaluate</see> functions
            /// that accept parameters, usually a <see cref="JulianDate">JulianDate</see>.
            /// </summary>
            /// <value><c>true</c> if this instance is time varying; otherwise, <c>false</c>.</value>
            public override bool IsTimeVarying
            {
                get
                {
                    // The result is time varying if either child is; a constant base with a
                    // time-varying exponent still varies.
                    return m_base.IsTimeVarying || m_exponent.IsTimeVarying;
                }
            }
            #endregion

            #region Constructors
            /// <summary>
            /// Initializes a new instance of the <see cref="ScalarExponent.Evaluator"/> class.
            /// </summary>
            /// <param name="value">The base evaluator.</param>
            /// <param name="exponent">The exponent evaluator.</param>
            public Evaluator(ScalarEvaluator value, ScalarEvaluator exponent)
            {
                m_exponent = exponent;
                m_base = value;
            }

            #region Cloning
            /// <summary>
            /// Initializes a new instance of the <see cref="ScalarExponent.Evaluator"/> class,
            /// copying the data from an existing instance.
            /// </summary>
            /// <param name="existingInstance">The existing instance to copy data from.</param>
            /// <param name="context">The context of the copy.</param>
            protected Evaluator(Evaluator existingInstance, Infrastructure.CopyContext context)
                : base(existingInstance, context)
            {
                m_exponent = existingInstance.m_exponent;
                m_base = existingInstance.m_base;
                // The fields are copied first because UpdateEvaluatorReferences reads and replaces
                // them; calling it earlier would leave it nothing to remap.
                UpdateEvaluatorReferences(context);
            }

            /// <summary>
            /// Updates the references of this instance to other <see cref="Call"/> derived instances.
            /// Called as part of <see cref="ICloneable.Clone"/>.
            /// </summary>
            /// <param name="context">The state of the copy operation.</param>
            public override void UpdateEvaluatorReferences(Infrastructure.CopyContext context)
            {
                m_base = context.UpdateReference(m_base);
                m_exponent = context.UpdateReference(m_exponent);
            }

            /// <summary>
            /// Creates a new instance of <see cref="ScalarExponent.Evaluator"/>
            /// that is a copy of the current instance.
            /// </summary>
            /// <param name="context">The state of the copy operation in cases of cloning a tree or graph.</param>
            /// <returns>A new instance that is a copy of this instance.</returns>
            public override object Clone(Infrastructure.CopyContext context)
            {
                return new Evaluator(this, context);
            }
            #endregion Cloning
            #endregion Constructors

            #region Functions

            /// <summary>
            /// Evaluates the scalar expression using the specified date.
            /// </summary>
            /// <param name="date">The julian date.</param>
            /// <returns>The scalar for the specified date.</returns> 
            public override double Evaluate(JulianDate date)
            {
                double first = m_base.Evaluate(date);
                double second = m_exponent.Evaluate(date);
                return System.Math.Pow(first, second);
            }

            /// <summary>
            /// Evaluates the <see cref="Motion{Scalar}"/> for the scalar expression. 
            /// </summary> 
            /// <param name="date">The julian date.</param> 
            /// <param name="order">The desired order of the motion.</param>
            /// <returns>
            /// An instance of <see cref="Motion{Scalar}"/> that matches the scalar expression and
            /// achieves the specified order, up to at most the second derivative.
            /// </returns>
            public override Motion<double> Evaluate(JulianDate date, int order)
            {
                Motion<double> baseMotion = m_base.Evaluate(date, order);
                Motion<double> expoMotion = m_exponent.Evaluate(date, order);

                // The result cannot have a higher order than either input provides. If a child
                // returns fewer derivatives than requested, the returned motion is shortened to
                // match instead of reading derivatives that are not there.
                order = System.Math.Min(order, baseMotion.Order);
                order = System.Math.Min(order, expoMotion.Order);
                // Second derivative is the largest actually implemented
                order = System.Math.Min(order, 2);

                // values holds the value and up to two derivatives; order 0 gives only the value.
                double[] values = new double[order + 1];
                // System.Math.Pow returns NaN for a negative base with a non-integer exponent, and
                // positive infinity for a zero base with a negative exponent. Those values pass
                // through unchanged.
                values[0] = System.Math.Pow(baseMotion.Value, expoMotion.Value);
                if (order >= 1)
                {
                    // correction factor to prevent singularities
                    double xminus = 0.0;
                    // When the base is zero, xminus stays 0 instead of dividing by zero. Every
                    // term scaled by it (the base's share of the derivatives) then drops out
                    // rather than becoming NaN or infinite.
                    if (baseMotion.Value != 0.0)
                    {
                        // Dividing the already computed b^e by b gives b^(e-1) without a second
                        // Pow call. For b = 2, e = 3 this is 8 / 2 = 4.
                        xminus = values[0] / baseMotion.Value;
                    }
                    // Log is NaN for a negative base and negative infinity for a zero base. It is
                    // multiplied in below only where the factor it scales is nonzero, so a
                    // constant exponent never picks up that NaN or infinity.
                    double lnbase0 = System.Math.Log(baseMotion.Value);

                    // This is the power-rule term e * b^(e-1) * db/dt. With b = 2, e = 3 and db/dt
                    // = 1 it is 3 * 4 * 1 = 12.
                    double a = expoMotion.Value * xminus * baseMotion.FirstDerivative;
                    // This is the exponent term b^e * ln(b) * de/dt. For a constant exponent de/dt
                    // is 0, so the term stays exactly 0 even for a zero or negative base; (-2)^3
                    // therefore still gets a finite first derivative.
                    double b = values[0] * expoMotion.FirstDerivative;
                    if (b != 0.0)
                    {
                        b *= lnbase0;
                    }
                    // First derivative of b^e is e * b^(e-1) * b' + b^e * ln(b) * e'.
                    values[1] = a + b;
                    if (order >= 2)
                    {
                        // correction factor to prevent singularities
                        double xminus2 = 0.0;
                        // xminus2 is b^(e-2), again left at 0 for a zero base. For b = 2, e = 3 it
                        // is 4 / 2 = 2.
                        if (baseMotion.Value != 0.0)
                        {
                            xminus2 = xminus / baseMotion.Value;
                        }

                        // This is e * (e - 1) * b^(e-2) * (b')^2. For b = t at t = 2 with e = 3 it
                        // is 3 * 2 * 2 * 1 = 12, which matches d²(t³)/dt² = 6t = 12 because b'' =
                        // 0 and the exponent is constant.
                        a = expoMotion.Value * (expoMotion.Value - 1.0);
                        a *= xminus2 * baseMotion.FirstDerivative * baseMotion.FirstDerivative;

                        // This is e * b^(e-1) * b''; like a, it vanishes for a zero base because
                        // xminus is 0.
                        b = expoMotion.Value * xminus * baseMotion.SecondDerivative;

                        // The first part of c is 2 * e * b^(e-1) * b' * e' * ln(b). The logarithm
                        // is applied only when that product is nonzero, for the same reason as in
                        // the first derivative.
                        double c = xminus * expoMotion.Value * 2.0;
                        c *= baseMotion.FirstDerivative * expoMotion.FirstDerivative;
                        if (c != 0.0)
                        {
                            c *= lnbase0;
                        }
                        // This adds two copies of e' * b^(e-1) * b'. One comes from
                        // differentiating e in the power-rule term and the other from
                        // differentiating ln(b) in the exponent term; neither carries a logarithm.
                        c = 2.0 * baseMotion.FirstDerivative * expoMotion.FirstDerivative * xminus + c;

                        // d is b^e * (e')^2 * ln(b)^2 and e is b^e * e'' * ln(b). Both vanish for
                        // a constant exponent, and the zero checks keep them at exactly 0 even
                        // where ln(b) is not finite.
                        double d = values[0] * expoMotion.FirstDerivative * expoMotion.FirstDerivative;
                        if (d != 0.0)
                        {
                            d *= lnbase0 * lnbase0;
                        }
                        double e = values[0] * expoMotion.SecondDerivative;
                        if (e != 0.0)
                        {
                            e *= lnbase0;
                        }
                        // The full second derivative of b^e is a + b + c + d + e. With a constant
                        // exponent only a and b are nonzero.
                        values[2] = a + b + c + d + e;
                    }
                }
                return new Motion<double>(values);
            }

            /// <summary>
            /// Releases unmanaged and - optionally - managed resources.
            /// </summary>
            /// <param name="disposing">if set to <c>true</c> [disposing], then release the managed resources.</param>
            protected override void Dispose(bool disposing)
            {
                if (disposing)
                {
                    m_base.Dispose();
                    m_exponent.Dispose();
                }
            }
            #endregion Functions
            
            #region Availability

            /// <summary>
            /// Gets the availability, i.e. time intervals of validity, of evaluator.
            /// </summary>
            /// <param name="consideredIntervals">Time intervals for which availability should
            /// be determined.</param>
            /// <returns>The time intervals, within the consideredInterval parameter, for
            /// which the instance is valid, i.e. for which Evaluate will return valid results.</returns>
            /// <remarks>The boundaries of the intervals that are returned should be treated as
            /// approximations and should not be relied on for high precision
            /// to determine if the instance is available (use <see cref="IsAvailable"/> instead).
            /// The availability determined by this function may include additional error such that
            /// the actual available interval may be wider than indicated but never less wide.</remarks>
            public override TimeIntervalCollection GetAvailabilityIntervals(TimeIntervalCollection consideredIntervals)
            {
                TimeIntervalCollection baseCollection = m_base.GetAvailabilityIntervals(consideredIntervals);
                // The power exists only where both base and exponent can be evaluated, so
                // availability is the intersection. An empty result from either side gives an
                // empty result.
                return baseCollection.Intersect(m_exponent.GetAvailabilityIntervals(consideredIntervals));
            }

            /// <summary>
            /// Gets a value indicating whether this instance is available at the specified date.
            /// </summary>
            /// <param name="date">The date for which to check availability.</param>
            /// <returns><c>true</c> if this instance is available at the specified date, otherwise <c>false</c>.</returns>
            public override bool IsAvailable(JulianDate date)
            {
                // The check short-circuits, so the exponent is not queried at dates where the base
                // is unavailable.
                return m_base.IsAvailable(date) && m_exponent.IsAvailable(date);
            }

            #endregion Availability
        }

        #region IPartialDifferentiable Derivatives

        // This is the derivative with respect to the base:
        // given b ^ e, this is e * b ^ (e - 1) * db,
        // where db are the partials of the base.
        private class BasePartials : NumericalMethods.Advanced.IPartialDifferentiable, Infrastructure.IEquatableDefinition
        {
            private Scalar m_base;
            private Scalar m_exponent;
            private NumericalMethods.Advanced.IPartialDifferentiable m_basePartials;
            private int m_hashCode;

            #region Properties

            /// <summary>
            /// Gets the dimension of this object.
            /// </summary>
            /// <value>This value is always 1.</value>
            public int Dimension
            {
                get { return 1;}
            }
            #endregion Properties

            #region Constructors

            /// <summary>
            /// Initializes a new instance of the <see cref="ScalarExponent.BasePartials" />
            /// class.
            /// </summary>
            /// <param name="value">The base scalar to raise to the power.</param>
            /// <param name="exponent">The exponent scalar representing the power.</param>
            /// <param name="basePartials">The derivatives of the base.</param>
            public BasePartials(
                Scalar value,
                Scalar exponent,
                NumericalMethods.Advanced.IPartialDifferentiable basePartials)
            {
                m_base = value;
                m_exponent = exponent;
                m_basePartials = basePartials;
            }

            #endregion Constructors


            #region Functions

            /// <summary>
            /// Determines whether the current scalar expression has the same mathematical definition as another
            /// object in the <see cref="IndependentVariables"/>.
            /// </summary>
            /// <param name="other">The other object to compare definition to.</param>
            /// <returns><c>true</c> if the expressions have the same definition, otherwise <c>false</c>.</returns>
            public bool IsSameDefinition(object other)
            {
                // A match needs another BasePartials with the same base, exponent and base
                // partials.
                ScalarExponent.BasePartials otherBase = other as ScalarExponent.BasePartials;
                return otherBase != null
                    && Infrastructure.DefinitionalObject.AreSameDefinition(m_base, otherBase.m_base)
                    && Infrastructure.DefinitionalObject.AreSameDefinition(m_exponent, otherBase.m_exponent)
                    && Infrastructure.DefinitionalObject.AreSameDefinition(m_basePartials, otherBase.m_basePartials);
            }

            /// <summary>
            /// Retrieves a hash code (that may be a 'definition hash code') for the scalar's definition.
            /// This is identical to the object's <see cref="System.Object.GetHashCode"/> result,
            /// unless the object has been frozen and an object with the same definition has earlier
            /// been found to exist in the system.  In that case, the definition hash code for the instance
            /// will be that of the pre-existing object, and it must equal the return
            /// value of <see cref="System.Object.GetHashCode"/>, except there are very rare hash code
            /// collisions for objects with different definitions that we mainly guard against within
            /// CalculationEngine itself by testing more substantively in IsSameDefinition.
            /// </summary>
            /// <returns>The definition hash code, which may instead be the instance hash code</returns>
            public int GetDefinitionHashCode()
            {
                // 0 marks "not yet computed". A hash that happens to be 0 is therefore fetched
                // again on each call, while any nonzero value is kept once stored.
                if (m_hashCode == 0)
                {
                    m_hashCode = GetHashCode();
                }

                return m_hashCode;
            }

            /// <summary>
            /// use to get a derivative evaluator based on this one.
            /// </summary>
            /// <param name="independentVariables">The independent variables.</param>
            /// <param name="group">The <see cref="EvaluatorGroup"/> in which evaluators should check
            /// for previously-created shared instances, and in which new shared evaluators should be
            /// created if needed.</param>
            /// <returns>NumericalMethods.Advanced.PartialDerivativesEvaluator.</returns>
            /// <exception cref="ArgumentNullException">group</exception>
            /// <exception cref="System.ArgumentNullException">independentVariables</exception>
            /// <exception cref="ArgumentNullException">independentVariables</exception>
            public NumericalMethods.Advanced.PartialDerivativesEvaluator GetPartialDerivativesEvaluator(
                System.Collections.Generic.IList<NumericalMethods.Advanced.IPartialDifferentiable> independentVariables,
                EvaluatorGroup group)
            {
                if (group == null)
                {
                    throw new System.ArgumentNullException("group");
                }

                if (independentVariables == null)
                {
                    throw new System.ArgumentNullException("independentVariables");
                }

                return group.CreateEvaluator(CreatePartialEvaluator, independentVariables);
            }

            private NumericalMethods.Advanced.PartialDerivativesEvaluator CreatePartialEvaluator(
                EvaluatorGroup group,
                System.Collections.Generic.IList<NumericalMethods.Advanced.IPartialDifferentiable> independentVariables)
            {
                return new BasePartialsEval(
                    this,
                    m_base.GetEvaluator(group),
                    m_exponent.GetEvaluator(group),
                    m_basePartials.GetPartialDerivativesEvaluator(independentVariables, group),
                    independentVariables);
            }


            #region Evaluator Class

            /// <seealso cref="VALLELOR.Foundation.NumericalMethods.Advanced.PartialDerivativesEvaluator" />
            private class BasePartialsEval : NumericalMethods.Advanced.PartialDerivativesEvaluator
            {
                private ScalarEvaluator m_exponent;
                private ScalarEvaluator m_base;
                private NumericalMethods.Advanced.PartialDerivativesEvaluator m_basePartials;

                /// <summary>
                /// Gets a flag indicating whether or not this instance is thread-safe, i.e. use of this
                /// instance and any of its descendants is not tied to a particular thread.
                /// </summary>
                /// <value><c>true</c> if this instance is thread-safe; otherwise, <c>false</c>.</value>
                public override bool IsThreadSafe
                {
                    get
                    {
                        return m_exponent.IsThreadSafe && m_base.IsThreadSafe && m_basePartials.IsThreadSafe;
                    }
                }

                /// <summary>
                /// Gets a flag indicating whether or not this instance is time varying.
                /// A time varying instance has <see cref="Call.Evaluate(JulianDate)">Evaluate</see> functions
                /// that accept parameters, usually a <see cref="JulianDate">JulianDate</see>.
                /// </summary>
                /// <value><c>true</c> if this instance is time varying; otherwise, <c>false</c>.</value>
                public override bool IsTimeVarying
                {
                    get
                    {
                        return m_exponent.IsTimeVarying || m_base.IsTimeVarying || m_basePartials.IsTimeVarying;
                    }
                }

                /// <summary>
                /// Initializes a new instance of the <see cref="BasePartialsEval" /> class.
                /// </summary>
                /// <param name="subject">The subject.</param>
                /// <param name="value">The base.</param>
                /// <param name="exponent">The exponent.</param>
                /// <param name="basePartials">The base partials.</param>
                /// <param name="independentVariables">The independent variables.</param>
                public BasePartialsEval(
                    NumericalMethods.Advanced.IPartialDifferentiable subject,
                    ScalarEvaluator value,
                    ScalarEvaluator exponent,
                    NumericalMethods.Advanced.PartialDerivativesEvaluator basePartials,
                    System.Collections.Generic.IList<NumericalMethods.Advanced.IPartialDifferentiable> independentVariables)
                    : base(independentVariables, subject, basePartials.IndependentVariables)
                {
                    m_base = value;
                    m_exponent = exponent;
                    m_basePartials = basePartials;
                }

                #region Cloning

                /// <summary>
                /// Initializes a new instance of the <see cref="BasePartialsEval" /> class,
                /// copying the data from an existing instance.
                /// </summary>
                /// <param name="existingInstance">The existing instance to copy data from.</param>
                /// <param name="context">The context of the copy.</param>
                private BasePartialsEval(BasePartialsEval existingInstance, Infrastructure.CopyContext context)
                    : base(existingInstance, context)
                {
                    m_base = existingInstance.m_base;
                    m_exponent = existingInstance.m_exponent;
                    m_basePartials = existingInstance.m_basePartials;
                    // The fields are assigned before remapping because UpdateEvaluatorReferences
                    // reads them.
                    UpdateEvaluatorReferences(context);
                }

                /// <summary>
                /// Updates the references of this instance to other <see cref="Call" /> derived instances.
                /// Called as part of <see cref="ICloneable.Clone" />.
                /// </summary>
                /// <param name="context">The state of the copy operation.</param>
                public override void UpdateEvaluatorReferences(Infrastructure.CopyContext context)
                {
                    m_base = context.UpdateReference(m_base);
                    m_exponent = context.UpdateReference(m_exponent);
                    m_basePartials = context.UpdateReference(m_basePartials);
                }

                /// <summary>
                /// Creates a new instance of <see cref="BasePartialsEval" />
                /// that is a copy of the current instance.
                /// </summary>
                /// <param name="context">The state of the copy operation in cases of cloning a tree or graph.</param>
                /// <returns>A new instance that is a copy of this instance.</returns>
                public override object Clone(Infrastructure.CopyContext context)
                {
                    return new BasePartialsEval(this, context);
                }
                
                #endregion Cloning

                /// <summary>Releases unmanaged and - optionally - managed resources.</summary>
                /// <param name="disposing">if set to <c>true</c> [disposing], then release the managed resources.</param>
                protected override void Dispose(bool disposing)
                {
                    if (disposing)
                    {
                        m_base.Dispose();
                        m_exponent.Dispose();
                        m_basePartials.Dispose();
                    }
                }
                /// <summary>
                /// Evaluates an evaluator's partial derivatives of its children.
                /// </summary>
                /// <param name="date">The julian date.</param>
                /// <returns>A matrix representing an evaluator's partial derivatives of its children with respect to the independent variables.</returns>
                public override Coordinates.Matrix EvaluatePartialsOfChildren(JulianDate date)
                {
                    // given b ^ e, this is e * b ^ (e - 1) times the partials of b
                    double exponent = m_exponent.Evaluate(date);
                    double value = m_base.Evaluate(date);
                    
                    // With b = 2 and e = 3 the factor is 3 * 2^2 = 12. A zero base with exponent 1
                    // gives Pow(0, 0) = 1, so the factor is 1, while a zero base with an exponent
                    // below 1 makes Pow infinite.
                    double leftside = exponent * System.Math.Pow(value, exponent - 1.0);
                    Coordinates.Matrix basePartials = m_basePartials.Evaluate(date);

                    // Every entry of the base's partials is scaled by the same factor, keeping the
                    // shape of the base partials matrix.
                    return leftside * basePartials;
                }

                /// <summary>
                /// Gets a value indicating whether this instance is available at the specified date.
                /// </summary>
                /// <param name="date">The date for which to check availability.</param>
                /// <returns><c>true</c> if this instance is available at the specified date, otherwise <c>false</c>.</returns>
                public override bool IsAvailable(JulianDate date)
                {
                    return m_base.IsAvailable(date) && m_exponent.IsAvailable(date) && m_basePartials.IsAvailable(date);
                }
                /// <summary>
                /// Gets the availability, i.e. time intervals of validity, of evaluator.
                /// </summary>
                /// <param name="consideredIntervals">Time intervals for which availability should
                /// be determined.</param>
                /// <returns>
                /// The time intervals, within the consideredInterval parameter, for
                /// which the instance is valid, i.e. for which <see cref="VALLELOR.Foundation.NumericalMethods.Advanced.PartialDerivativesEvaluator.EvaluatePartialsOfChildren(VALLELOR.Foundation.Time.JulianDate)" /> will return valid results.
                /// </returns>
                public override TimeIntervalCollection GetAvailabilityIntervals(TimeIntervalCollection consideredIntervals)
                {

                    TimeIntervalCollection baseRet = m_base.GetAvailabilityIntervals(consideredIntervals);
                    // The factor and the base partials are valid only where all three children are
                    // available, so the three sets are intersected.
                    return baseRet.Intersect(
                        m_exponent.GetAvailabilityIntervals(consideredIntervals).Intersect(
                        m_basePartials.GetAvailabilityIntervals(consideredIntervals)));
                }
            }
            #endregion Evaluator Class

            #endregion Functions
        }

        // This is the derivative with respect to the exponent:
        // f ^ (g(t) * h(t)) e.g. f ^ (y), we need dy/dt
        // for 2 ^ (3*t), this is equal to 2 ^ (3 * t) * Ln(2) * 3
        // for 2 ^ g(t) , this is equal to 2 ^ (g(t)) * Ln(2) * dg/dt
        private class ExponentPartials : NumericalMethods.Advanced.IPartialDifferentiable, Infrastructure.IEquatableDefinition
        {
            private NumericalMethods.Advanced.IPartialDifferentiable m_exponentPartials;
            private ScalarExponent m_scalar;
            private int m_hashCode;

            #region Properties

            /// <summary>
            /// Gets the dimension of this object.
            /// </summary>
            /// <value>This value is always 1.</value>
            public int Dimension
            {
                get { return 1; }
            }

            #endregion Properties

            #region Constructors

            /// <summary>
            /// Initializes a new instance of the <see cref="ScalarExponent.ExponentPartials" />
            /// class.
            /// </summary>
            /// <param name="entire">including exponent and base.</param>
            /// <param name="exponentPartials">The exponent partials.</param>
            public ExponentPartials(
                ScalarExponent entire,
                NumericalMethods.Advanced.IPartialDifferentiable exponentPartials)
            {
                m_scalar = entire;
                m_exponentPartials = exponentPartials;
            }

            #endregion Constructors
            
            #region Functions

            /// <summary>
            /// Determines whether the current scalar expression has the same mathematical definition as another
            /// object in the <see cref="IndependentVariables"/>.
            /// </summary>
            /// <param name="other">The other object to compare definition to.</param>
            /// <returns><c>true</c> if the expressions have the same definition, otherwise <c>false</c>.</returns>
            public bool IsSameDefinition(object other)
            {
                ScalarExponent.ExponentPartials otherDerivative = other as ScalarExponent.ExponentPartials;
                // A match needs another ExponentPartials whose whole scalar and exponent partials
                // have the same definitions.
                return otherDerivative != null
                    && Infrastructure.DefinitionalObject.AreSameDefinition(m_scalar, otherDerivative.m_scalar)
                    && Infrastructure.DefinitionalObject.AreSameDefinition(m_exponentPartials, otherDerivative.m_exponentPartials);
            }

            /// <summary>
            /// Retrieves a hash code (that may be a 'definition hash code') for the scalar's definition.
            /// This is identical to the object's <see cref="System.Object.GetHashCode"/> result,
            /// unless the object has been frozen and an object with the same definition has earlier
            /// been found to exist in the system.  In that case, the definition hash code for the instance
            /// will be that of the pre-existing object, and it must equal the return
            /// value of <see cref="System.Object.GetHashCode"/>, except there are very rare hash code
            /// collisions for objects with different definitions that we mainly guard against within
            /// CalculationEngine itself by testing more substantively in IsSameDefinition.
            /// </summary>
            /// <returns>The definition hash code, which may instead be the instance hash code</returns>
            public int GetDefinitionHashCode()
            {
                if (m_hashCode == 0)
                {
                    m_hashCode = GetHashCode();
                }

                return m_hashCode;
            }

            /// <summary>
            /// use to get a derivative evaluator based on this one.
            /// </summary>
            /// <param name="independentVariables">The independent variables.</param>
            /// <param name="group">The <see cref="EvaluatorGroup"/> in which evaluators should check
            /// for previously-created shared instances, and in which new shared evaluators should be
            /// created if needed.</param>
            /// <returns>NumericalMethods.Advanced.PartialDerivativesEvaluator.</returns>
            /// <exception cref="ArgumentNullException">group</exception>
            /// <exception cref="System.ArgumentNullException">independentVariables</exception>
            /// <exception cref="ArgumentNullException">independentVariables</exception>
            public NumericalMethods.Advanced.PartialDerivativesEvaluator GetPartialDerivativesEvaluator(
                System.Collections.Generic.IList<NumericalMethods.Advanced.IPartialDifferentiable> independentVariables,
                EvaluatorGroup group)
            {
                if (group == null)
                {
                    throw new System.ArgumentNullException("group");
                }

                if (independentVariables == null)
                {
                    throw new System.ArgumentNullException("independentVariables");
                }

                return group.CreateEvaluator(CreatePartialEvaluator, independentVariables);
            }

            private NumericalMethods.Advanced.PartialDerivativesEvaluator CreatePartialEvaluator(
                EvaluatorGroup group,
                System.Collections.Generic.IList<NumericalMethods.Advanced.IPartialDifferentiable> independentVariables)
            {
                // The whole scalar is obtained through its GetEvaluator, so its null and
                // self-reference checks apply here too.
                return new ExponentPartialsEval(
                    this,
                    m_scalar.m_base.GetEvaluator(group),
                    m_scalar.GetEvaluator(group),
                    m_exponentPartials.GetPartialDerivativesEvaluator(independentVariables, group),
                    independentVariables);
            }
            
            #region Evaluator Class

            /// <seealso cref="VALLELOR.Foundation.NumericalMethods.Advanced.PartialDerivativesEvaluator" />
            private class ExponentPartialsEval : NumericalMethods.Advanced.PartialDerivativesEvaluator
            {
                private ScalarEvaluator m_base;
                private ScalarEvaluator m_entire;
                private NumericalMethods.Advanced.PartialDerivativesEvaluator m_exponentPartials;

                /// <summary>
                /// Gets a flag indicating whether or not this instance is thread-safe, i.e. use of this
                /// instance and any of its descendants is not tied to a particular thread.
                /// </summary>
                /// <value><c>true</c> if this instance is thread-safe; otherwise, <c>false</c>.</value>
                public override bool IsThreadSafe
                {
                    get
                    {
                        return m_base.IsThreadSafe && m_entire.IsThreadSafe && m_exponentPartials.IsThreadSafe;
                    }
                }

                /// <summary>
                /// Gets a flag indicating whether or not this instance is time varying.
                /// A time varying instance has <see cref="Call.Evaluate(JulianDate)">Evaluate</see> functions
                /// that accept parameters, usually a <see cref="JulianDate">JulianDate</see>.
                /// </summary>
                /// <value><c>true</c> if this instance is time varying; otherwise, <c>false</c>.</value>
                public override bool IsTimeVarying
                {
                    get
                    {
                        return m_base.IsTimeVarying || m_entire.IsTimeVarying || m_exponentPartials.IsTimeVarying;
                    }
                }

                /// <summary>
                /// Initializes a new instance of the <see cref="ExponentPartialsEval" /> class.
                /// </summary>
                /// <param name="subject">The subject.</param>
                /// <param name="value">The value.</param>
                /// <param name="entire">The entire.</param>
                /// <param name="exponentPartials">The exponent partials.</param>
                /// <param name="independentVariables">The independent variables.</param>
                public ExponentPartialsEval(
                    NumericalMethods.Advanced.IPartialDifferentiable subject,
                    ScalarEvaluator value,
                    ScalarEvaluator entire,
                    NumericalMethods.Advanced.PartialDerivativesEvaluator exponentPartials,
                    System.Collections.Generic.IList<NumericalMethods.Advanced.IPartialDifferentiable> independentVariables)
                    : base(independentVariables, subject, exponentPartials.IndependentVariables)
                {
                    m_base = value;
                    m_entire = entire;
                    m_exponentPartials = exponentPartials;
                }

                #region Cloning

                /// <summary>
                /// Initializes a new instance of the <see cref="ExponentPartialsEval" /> class,
                /// copying the data from an existing instance.
                /// </summary>
                /// <param name="existingInstance">The existing instance to copy data from.</param>
                /// <param name="context">The context of the copy.</param>
                private ExponentPartialsEval(ExponentPartialsEval existingInstance, Infrastructure.CopyContext context)
                    : base(existingInstance, context)
                {
                    m_base = existingInstance.m_base;
                    m_entire = existingInstance.m_entire;
                    m_exponentPartials = existingInstance.m_exponentPartials;
                    // The fields are assigned before remapping because UpdateEvaluatorReferences
                    // reads them.
                    UpdateEvaluatorReferences(context);
                }

                public override void UpdateEvaluatorReferences(Infrastructure.CopyContext context)
                {
                    m_base = context.UpdateReference(m_base);
                    m_entire = context.UpdateReference(m_entire);
                    m_exponentPartials = context.UpdateReference(m_exponentPartials);
                }

                /// <summary>
                /// Creates a new instance of <see cref="ExponentPartialsEval" />
                /// that is a copy of the current instance.
                /// </summary>
                /// <param name="context">The state of the copy operation in cases of cloning a tree or graph.</param>
                /// <returns>A new instance that is a copy of this instance.</returns>
                public override object Clone(Infrastructure.CopyContext context)
                {
                    return new ExponentPartialsEval(this, context);
                }
                
                #endregion Cloning

                /// <summary>
                /// Releases unmanaged and - optionally - managed resources.
                /// </summary>
                /// <param name="disposing">if set to <c>true</c> [disposing], then release the managed resources.</param>
                protected override void Dispose(bool disposing)
                {
                    if (disposing)
                    {
                        m_base.Dispose();
                        m_entire.Dispose();
                        m_exponentPartials.Dispose();
                    }
                }

                /// <summary>
                ///     Evaluates an evaluator's partial derivatives of its children.
                /// </summary>
                /// <param name="date">The julian date.</param>
                /// <returns>
                ///     A matrix representing an evaluator's partial derivatives of its children with respect to the
                ///     independent variables.
                /// </returns>
                public override Coordinates.Matrix EvaluatePartialsOfChildren(JulianDate date)
                {
                    double value = m_base.Evaluate(date);
                    double lnvalue = System.Math.Log(value); // LOG base e
                    // f is the whole b^e from this scalar's own evaluator; with ln(b) and the
                    // exponent's partials it gives b^e * ln(b) * de. For 2^(3t) at t = 1 this is 8
                    // * 0.693 * 3, about 16.6.
                    double f = m_entire.Evaluate(date);
                    Coordinates.Matrix exponentPartials = m_exponentPartials.Evaluate(date);

                    // distribute the left side value f
                    Coordinates.Matrix newMatrix = f * exponentPartials;

                    // Only row 0 is read because this object has dimension 1. The result is a new
                    // one-row matrix with one column per independent variable.
                    Coordinates.DenseMatrix newDenseMatrix = new Coordinates.DenseMatrix(1, newMatrix.ColumnDimension);

                    // multiply by ln of the base value
                    for (int i = 0; i < newMatrix.ColumnDimension; i++)
                    {
                        // An entry that is already 0 stays exactly 0 instead of being multiplied
                        // by ln(b), which is negative infinity for a zero base and NaN for a
                        // negative one. So an independent variable the exponent does not depend on
                        // keeps a zero partial.
                        newDenseMatrix[0, i] = newMatrix[0, i] == 0.0 ? 0 : lnvalue * newMatrix[0, i];
                    }
                    return newDenseMatrix;
                }

                /// <summary>
                /// Gets a value indicating whether this instance is available at the specified date.
                /// </summary>
                /// <param name="date">The date for which to check availability.</param>
                /// <returns><c>true</c> if this instance is available at the specified date, otherwise <c>false</c>.</returns>
                public override bool IsAvailable(JulianDate date)
                {

                    return m_base.IsAvailable(date) && m_entire.IsAvailable(date) && m_exponentPartials.IsAvailable(date);
                }

                /// <summary>
                /// Gets the availability, i.e. time intervals of validity, of evaluator.
                /// </summary>
                /// <param name="consideredIntervals">Time intervals for which availability should
                /// be determined.</param>
                /// <returns>
                /// The time intervals, within the consideredInterval parameter, for
                /// which the instance is valid, i.e. for which <see cref="VALLELOR.Foundation.NumericalMethods.Advanced.PartialDerivativesEvaluator.EvaluatePartialsOfChildren(VALLELOR.Foundation.Time.JulianDate)" /> will return valid results.
                /// </returns>
                public override TimeIntervalCollection GetAvailabilityIntervals(TimeIntervalCollection consideredIntervals)
                {
                    TimeIntervalCollection baseRet = m_base.GetAvailabilityIntervals(consideredIntervals);
                    // The result is valid only where the base, the whole scalar and the exponent
                    // partials are all available.
                    return baseRet.Intersect(
                        m_entire.GetAvailabilityIntervals(consideredIntervals).Intersect(
                        m_exponentPartials.GetAvailabilityIntervals(consideredIntervals)));   
                }
            }
            #endregion Evaluator Class

            #endregion Functions
        }
        #endregion IPartialDifferentiable Derivatives
    }
}
