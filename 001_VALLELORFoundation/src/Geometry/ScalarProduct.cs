using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using VALLELOR.Foundation;
using VALLELOR.Foundation.Coordinates;
using VALLELOR.Foundation.Infrastructure;
using VALLELOR.Foundation.NumericalMethods;
using VALLELOR.Foundation.NumericalMethods.Advanced;
using VALLELOR.Foundation.Time;

namespace VALLELOR.Foundation.Geometry
{
    /// <summary>
    /// A <see cref="Scalar"/> that is defined by the product operation on <see cref="Scalar"/>s.
    /// </summary>
    public class ScalarProduct : Scalar, IPartialDifferentiable
    {
        DefinitionalObjectCollection<Scalar> m_scalars;

        /// <summary>
        /// Gets the <see cref="Scalar"/>s that are multiplied together in the operation.
        /// </summary>
        /// <value>The <see cref="Scalar"/>s for the operation.</value>
        public DefinitionalObjectCollection<Scalar> ScalarsToMultiply
        {
            get { return m_scalars; }
        }

        /// <inheritdoc/>
        public int Dimension
        {
            get { return 1; }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ScalarProduct"></see> class.
        /// </summary>
        [SuppressMessage("Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors")]
        public ScalarProduct()
        {
            m_scalars = new DefinitionalObjectCollection<Scalar>();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ScalarProduct"></see> class.
        /// </summary>
        /// <param name="scalars">The <see cref="Scalar"/>s to add.</param>
        [SuppressMessage("Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors")]
        public ScalarProduct(params Scalar[] scalars)
            : this((IList<Scalar>)scalars)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ScalarProduct"></see> class.
        /// </summary>
        /// <param name="scalars">The <see cref="Scalar"/>s to add.</param>
        [SuppressMessage("Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors")]
        public ScalarProduct(IList<Scalar> scalars)
        {
            // Every entry is checked before any is added, so a null at any index leaves the
            // collection unbuilt. The failing index goes into the message.
            if (scalars == null)
                throw new ArgumentNullException("scalars");

            for (int i = 0; i < scalars.Count; i++)
            {
                if (scalars[i] == null)
                    throw new ArgumentNullException("scalars", String.Format(CultureInfo.CurrentCulture, CoreLocalization.CannotOperateOnNullScalars, i));
            }

            m_scalars = new DefinitionalObjectCollection<Scalar>();
            m_scalars.AddRange(scalars);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ScalarProduct"/> class.
        /// </summary>
        /// <param name="existingInstance">The existing instance to copy.</param>
        /// <param name="context">The context.</param>
        [SuppressMessage("Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors")]
        protected ScalarProduct(ScalarProduct existingInstance, CopyContext context)
            : base(existingInstance, context)
        {
            // Routing the collection through the copy context keeps scalars shared with other
            // copied objects shared in the copy.
            m_scalars = context.UpdateReference(existingInstance.m_scalars);
        }

        /// <summary>
        /// Creates a new object that is a copy of the current instance.
        /// </summary>
        /// <param name="context">An instance of <see cref="VALLELOR.Foundation.Infrastructure.CopyContext"/> that allows the new copy
        /// to leverage the context when copying child objects. The context ensures that if multiple objects reference a common object
        /// that that single instance is copied such that the new object retains this relationship. Sharing the context is required
        /// for proper copies when the state of any objects has been <see cref="VALLELOR.Foundation.ICloneable.Freeze()">frozen</see>.
        /// Be sure to check that any object that calls this method is still valid to return pending whether or not
        /// the method can leverage the <paramref name="context"/>.</param>
        /// <returns>
        /// A new object that is a copy of this instance.
        /// </returns>
        public override object Clone(CopyContext context)
        {
            return new ScalarProduct(this, context);
        }

        /// <summary>
        /// Recursively enumerates all sub <see cref="ICloneable"/> objects that are considered a part of this object's
        /// definition. This is useful for making frozen copies of objects, see <see cref="ICloneable.Freeze"/>.
        /// </summary>
        /// <param name="enumerator">The enumerator that is responsible for keeping track of what objects
        /// are enumerated.</param>
        protected override void EnumerateDependenciesOfScalarDerivedObject(DependencyEnumerator enumerator)
        {
            enumerator.Enumerate(m_scalars);
        }

        /// <summary>
        /// Computes the definition hash code using the current state. The computed hash code is not
        /// cached and may return different values for a single instance as the instance's
        /// properties are changed.
        /// </summary>
        /// <returns>A hash code computed from properties that determine the overall
        /// definition/state of the instance.</returns>
        protected override int ComputeCurrentDefinitionHashCodeForScalarDerivedObject()
        {
            return HashCode.Combine(688584002, DefinitionalObject.GetDefinitionHashCode(m_scalars));
        }

        /// <summary>
        /// Protected method that allows for derived classes to skip some validation when freezing an instance by copying.
        /// </summary>
        protected override void FreezeAggregatedObjects()
        {
            m_scalars.Freeze();
        }

        /// <summary>
        /// Returns true if the <paramref name="other"/> scalar is the same definition (product of same scalars) as this instance.
        /// </summary>
        /// <param name="other">The <see cref="Scalar"/> to compare to this object.</param>
        /// <returns>True if both instances' definition are the same.</returns>
        protected override bool CheckForSameDefinition(Scalar other)
        {
            ScalarProduct castObject = other as ScalarProduct;
            return castObject != null &&
                   DefinitionalObject.AreSameDefinition(m_scalars, castObject.m_scalars);
        }

        /// <summary>
        /// Returns an evaluator which determines the double value of the product of the input Scalars.
        /// </summary>
        /// <param name="group">The group used to ensure thread safety and performance.</param>
        /// <returns>A <see cref="ScalarEvaluator"/> that returns the result of multiplying each of the input scalars.</returns>
        public override ScalarEvaluator GetEvaluator(EvaluatorGroup group)
        {
            if (group == null)
                throw new ArgumentNullException("group");

            // An empty product is rejected rather than evaluated as 1.
            if (m_scalars.Count == 0)
                throw new PropertyInvalidException("ScalarsToMultiply", PropertyInvalidException.PropertyCannotHaveZeroElements);

            for (int i = 0; i < m_scalars.Count; i++)
            {
                if (m_scalars[i] == null)
                    throw new PropertyInvalidException("ScalarsToMultiply", String.Format(CultureInfo.CurrentCulture, CoreLocalization.CannotOperateOnNullScalars, i));

                // A product that lists itself would make RecursivelyFindScalarsToMultiply call
                // itself without end. Only a direct self-reference is checked here.
                if (m_scalars[i] == this)
                    throw new PropertyInvalidException("ScalarsToMultiply", CoreLocalization.ScalarCannotOperateOnItself);
            }

            return group.CreateEvaluator<ScalarEvaluator>(CreateEvaluator);
        }

        private ScalarEvaluator CreateEvaluator(EvaluatorGroup group)
        {
            List<ScalarEvaluator> scalars = new List<ScalarEvaluator>();
            RecursivelyFindScalarsToMultiply(group, scalars);

            return new Evaluator(scalars);
        }

        /// <summary>
        /// Nested ScalarProducts are flattened: their factors are added in place, depth first and
        /// in order. For a * (b * c) this yields evaluators for a, b and c, and no evaluator is
        /// made for the inner product. Only factors that are not products get their own evaluator.
        /// </summary>
        private void RecursivelyFindScalarsToMultiply(EvaluatorGroup group, List<ScalarEvaluator> scalars)
        {
            for (int i = 0; i < m_scalars.Count; i++)
            {
                ScalarProduct product = m_scalars[i] as ScalarProduct;

                if (product != null)
                    product.RecursivelyFindScalarsToMultiply(group, scalars);
                else
                    scalars.Add(m_scalars[i].GetEvaluator(group));
            }
        }

        /// <summary>
        /// Gets an evaluator which evaluates this ScalarProduct's partial derivatives 
        /// with respect to the provided independentVariables.
        /// </summary>
        /// <param name="group">The group used to ensure thread safety and performance.</param>
        /// <param name="independentVariables">An ordered collection of quantities to use as the independent variables for the partial derivatives calculations.</param>
        /// <returns>The new PartialDerivativesEvaluator.</returns>
        public PartialDerivativesEvaluator GetPartialDerivativesEvaluator(IList<IPartialDifferentiable> independentVariables, EvaluatorGroup group)
        {
            if (group == null)
                throw new ArgumentNullException("group");

            if (independentVariables == null)
                throw new ArgumentNullException("independentVariables");

            if (m_scalars.Count == 0)
                throw new PropertyInvalidException("ScalarsToMultiply", PropertyInvalidException.PropertyCannotHaveZeroElements);

            for (int i = 0; i < m_scalars.Count; i++)
            {
                if (m_scalars[i] == this)
                    throw new PropertyInvalidException("ScalarsToMultiply", CoreLocalization.ScalarCannotOperateOnItself);

                if (m_scalars[i] == null)
                    throw new PropertyInvalidException("ScalarsToMultiply", String.Format(CultureInfo.CurrentCulture, CoreLocalization.CannotOperateOnNullScalars, i));

                // CreatePartialEvaluator casts each factor with as, so a factor without
                // IPartialDifferentiable would reach DerivativesOfSingleTerm as null. This check
                // rejects it up front. Unlike GetEvaluator, nested products are not flattened
                // here, because ScalarProduct is itself IPartialDifferentiable.
                if (!(m_scalars[i] is IPartialDifferentiable))
                    throw new PropertyInvalidException("ScalarsToMultiply", CoreLocalization.PropertyDoesNotImplementIPartialDifferentiable);
            }

            return group.CreateEvaluator<PartialDerivativesEvaluator, IList<IPartialDifferentiable>>(CreatePartialEvaluator, independentVariables);
        }

        /// <summary>
        /// Recursively determines partial derivatives of the product with respect to the ordered
        /// collection of IPartialDifferentiables (independentVariables). The recursion strategy used
        /// is derived from the Wikipedia entry on General Leibniz Rule.
        /// </summary>
        /// <param name="group">The group.</param>
        /// <param name="independentVariables">The ordered collection of quantities to independent variables with which to compute the Gaussian matrix of partials.</param>
        /// <returns>The new PartialDerivativesEvaluator.</returns>
        private PartialDerivativesEvaluator CreatePartialEvaluator(EvaluatorGroup group, IList<IPartialDifferentiable> independentVariables)
        {
            // First-order product rule: the partials of s0 * s1 * ... * sn-1 are the sum over i of
            // the product of every factor except si, times the partials of si. Each term is one
            // DerivativesOfSingleTerm. For a * b * c, term 1 is a * c * (partials of b).
            PartialDerivativesSum pds = new PartialDerivativesSum();

            pds.Subject = this;
            Scalar[] scalars = new Scalar[m_scalars.Count];
            
            // The factors are copied into one array that every term shares, so the terms see a
            // fixed list even if ScalarsToMultiply changes later.
            m_scalars.CopyTo(scalars, 0);

            for (int i = 0; i < m_scalars.Count; i++)
            {
                IPartialDifferentiable partialDifferentiable = m_scalars[i] as IPartialDifferentiable;
                pds.PartialsToSum.Add(new DerivativesOfSingleTerm(scalars, partialDifferentiable,  i));
            }
        
            return pds.GetPartialDerivativesEvaluator(independentVariables, group);
        }

        /// <summary>
        /// An inner product is a sum of products whereby the term of interest is always
        /// the "first term" of the product and cross products of all other terms are
        /// performed with every other term. This class handles the products of all terms
        /// other than the term of interest.
        /// </summary>
        private class DerivativesOfSingleTerm: IPartialDifferentiable, IEquatableDefinition
        {
            public int Dimension
            {
                get
                {
                    return 1;
                }
            }

            private Scalar[] m_scalars;
            private IPartialDifferentiable m_derivative;
            private int m_indexOfDerivative; // IndexOfDerivative == 0 means the derivative term is the first term
            int m_hashCode = 0;

            public DerivativesOfSingleTerm(Scalar[] scalars, IPartialDifferentiable derivative, int indexOfDerivative)
            {
                m_scalars = scalars;
                m_derivative = derivative;
                m_indexOfDerivative = indexOfDerivative;
            }

            public PartialDerivativesEvaluator GetPartialDerivativesEvaluator(IList<IPartialDifferentiable> independentVariables, EvaluatorGroup group)
            {
                if (group == null)
                    throw new ArgumentNullException("group");

                if (independentVariables == null)
                    throw new ArgumentNullException("independentVariables");

                return group.CreateEvaluator<PartialDerivativesEvaluator, IList<IPartialDifferentiable>>(CreatePartialEvaluator, independentVariables);
            }

            public bool IsSameDefinition(object other)
            {
                DerivativesOfSingleTerm castObject = other as DerivativesOfSingleTerm;

                // Two terms match only when they differentiate the same factor at the same index
                // and every factor in their arrays has the same definition, in the same order.
                bool sameDefinition = (castObject != null &&
                                       DefinitionalObject.AreSameDefinition(m_derivative, castObject.m_derivative) &&
                                       m_indexOfDerivative == castObject.m_indexOfDerivative &&
                                       m_scalars.Length == castObject.m_scalars.Length);

                for (int i = 0; sameDefinition && i < m_scalars.Length; i++)
                {
                    sameDefinition = DefinitionalObject.AreSameDefinition(m_scalars[i],
                                                                          castObject.m_scalars[i]);
                }

                return sameDefinition;
            }

            public int GetDefinitionHashCode()
            {
                // Zero marks a hash not yet computed. Once it is stored, the value is reused for
                // the life of the instance.
                if (m_hashCode == 0)
                    m_hashCode = GetHashCode();

                return m_hashCode;
            }

            private PartialDerivativesEvaluator CreatePartialEvaluator(EvaluatorGroup group, IList<IPartialDifferentiable> independentVariables)
            {
                // Create evaluators for all the children Scalars, except the one
                // which is being partially derived
                ScalarEvaluator[] scalarEvals = new ScalarEvaluator[m_scalars.Length];
                int i;
                // The slot at m_indexOfDerivative stays null. That factor enters only through its
                // partials evaluator, and DerivativeEvaluator skips that index when multiplying.
                for (i = 0; i < m_scalars.Length; i++)
                {
                    if (i != m_indexOfDerivative)
                    {
                        scalarEvals[i] = m_scalars[i].GetEvaluator(group);
                    }
                }

                PartialDerivativesEvaluator derivativeEval = m_derivative.GetPartialDerivativesEvaluator(independentVariables, group);
                return new DerivativeEvaluator(this, scalarEvals, derivativeEval, m_indexOfDerivative, independentVariables);
            }

            private class DerivativeEvaluator : PartialDerivativesEvaluator
            {
                public override bool IsThreadSafe
                {
                    // Thread safe only if the partials evaluator and all other factors are; time
                    // varying if any one of them is.
                    get { return m_derivativeEval.IsThreadSafe && EvaluatorHelper.EvaluatorCollectionIsThreadSafe(m_scalarEvals); }
                }

                public override bool IsTimeVarying
                {
                    get { return m_derivativeEval.IsTimeVarying || EvaluatorHelper.EvaluatorCollectionIsTimeVarying(m_scalarEvals); }
                }

                private ScalarEvaluator[] m_scalarEvals;
                private PartialDerivativesEvaluator m_derivativeEval;
                private int m_indexOfDerivative;  // IndexOfDerivative == 0 means the derivative term is the first term

                public DerivativeEvaluator(IPartialDifferentiable subject,
                    ScalarEvaluator[] scalarEvals, PartialDerivativesEvaluator derivativeEval, int indexOfDerivative, 
                    IList<IPartialDifferentiable> independentVariables)
                    : base(independentVariables, subject, derivativeEval.IndependentVariables)
                {
                    m_scalarEvals = scalarEvals;
                    m_derivativeEval = derivativeEval;
                    m_indexOfDerivative = indexOfDerivative;
                }

                public DerivativeEvaluator(DerivativeEvaluator existingInstance, CopyContext context)
                    : base(existingInstance, context)
                {
                    m_derivativeEval = existingInstance.m_derivativeEval;
                    m_indexOfDerivative = existingInstance.m_indexOfDerivative;
                    // A new array is made so that replacing entries through the copy context below
                    // does not change the array of the instance being copied.
                    m_scalarEvals = new ScalarEvaluator[existingInstance.m_scalarEvals.Length];
                    for (int i = 0; i < m_scalarEvals.Length; i++)
                    {
                        m_scalarEvals[i] = existingInstance.m_scalarEvals[i];
                    }

                    UpdateEvaluatorReferences(context);
                }

                public override void UpdateEvaluatorReferences(CopyContext context)
                {
                    m_derivativeEval = context.UpdateReference(m_derivativeEval);
                    EvaluatorHelper.UpdateCollectionReferences(m_scalarEvals, context);
                }

                public override object Clone(CopyContext context)
                {
                    return new DerivativeEvaluator(this, context);
                }

                protected override void Dispose(bool disposing)
                {
                    // m_derivativeEval is disposed only when disposing is true; the scalar
                    // evaluators receive the flag as passed.
                    if (disposing)
                        m_derivativeEval.Dispose();

                    EvaluatorHelper.Dispose(m_scalarEvals, disposing);
                }

                public override Matrix EvaluatePartialsOfChildren(JulianDate date)
                {
                    double product = 1.0;
                    for (int i = 0; i < m_scalarEvals.Length; i++)
                    {
                        // Multiply the children Scalars which are NOT being derived
                        if (i != m_indexOfDerivative)
                        {
                            product *= m_scalarEvals[i].Evaluate(date);
                        }
                    }

                    // Evaluate the derivative
                    Matrix derivative = m_derivativeEval.Evaluate(date);

                    // The product of the other factors scales every entry of the partials matrix.
                    // With a = 2, c = 3 and partials of b equal to [1, 0], this term is [6, 0].
                    // With only one factor the scale stays 1.0.
                    return product * derivative;
                }

                public override bool IsAvailable(JulianDate date)
                {
                    // The term is available only where its partials and every other factor are
                    // available.
                    return m_derivativeEval.IsAvailable(date)
                        && EvaluatorHelper.IsAvailable(date, m_scalarEvals);
                }

                public override TimeIntervalCollection GetAvailabilityIntervals(TimeIntervalCollection consideredIntervals)
                {
                    return m_derivativeEval.GetAvailabilityIntervals(consideredIntervals)
                        .Intersect(EvaluatorHelper.AvailabilityIntervals(consideredIntervals, m_scalarEvals));
                }
            }

        }

        private sealed class Evaluator : ScalarEvaluator
        {
            #region Construction

            public Evaluator(List<ScalarEvaluator> evaluators)
            {
                m_evaluators = evaluators;
            }

            #endregion

            #region Overrides

            private Evaluator(Evaluator existingInstance, CopyContext context)
                : base(existingInstance, context)
            {
                // The list is copied so that replacing entries through the copy context does not
                // change the list of the instance being copied.
                m_evaluators = new List<ScalarEvaluator>(existingInstance.m_evaluators);

                UpdateEvaluatorReferences(context);
            }

            public override void UpdateEvaluatorReferences(CopyContext context)
            {
                EvaluatorHelper.UpdateCollectionReferences(m_evaluators, context);
            }

            public override double Evaluate(JulianDate date)
            {
                // Starts from 1.0, the multiplicative identity, so each factor value scales it in
                // turn.
                double value = 1.0;

                for (int i = 0; i < m_evaluators.Count; i++)
                {
                    value *= m_evaluators[i].Evaluate(date);
                }

                return value;
            }

            public override Motion<double> Evaluate(JulianDate x, int order)
            {
                List<Motion<double>> evaluatedMotions = new List<Motion<double>>();
                for (int i = 0; i < m_evaluators.Count; i++)
                {
                    evaluatedMotions.Add(m_evaluators[i].Evaluate(x, order));
                }

                // A factor may return fewer derivatives than requested, and the n-th derivative of
                // a product needs the n-th derivative of every factor. The result is therefore
                // limited to the smallest order any factor returned. If the factors return orders
                // 3, 1 and 2, only the value and first derivative are produced.
                for (int j = 0; j < m_evaluators.Count; j++)
                {
                    order = Math.Min(order, evaluatedMotions[j].Order);
                }

                double[] derivatives = ProductRule(evaluatedMotions, order);

                return new Motion<double>(derivatives);
            }

            private static double[] ProductRule(List<Motion<double>> motionList, int order)
            {
                // Index 0 holds the value and index i the i-th derivative, so order + 1 entries
                // are needed.
                double[] derivativesArray = new double[order + 1];
                double[] previousDerivativesArray = new double[order + 1];

                for (int i = 0; i < derivativesArray.Length; i++)
                {
                    // Reading motionList[0][i] up to order relies on the caller having already
                    // lowered order to what every factor supplied.
                    previousDerivativesArray[i] = motionList[0][i];
                }

                // A single factor is its own product, so its value and derivatives are returned
                // unchanged.
                if (motionList.Count == 1)
                    return previousDerivativesArray;

                // Each pass folds one more factor into the running product, so n factors take n -
                // 1 passes.
                for (int termIndex = 1; termIndex < motionList.Count; termIndex++)
                {
                    // On the first pass the running product is the first factor, which is already
                    // loaded, and derivativesArray is still all zeros. Later passes move the last
                    // result into previousDerivativesArray and clear derivativesArray before
                    // summing into it again.
                    if (termIndex != 1)
                    {
                        for (int i = 0; i < derivativesArray.Length; i++)
                        {
                            previousDerivativesArray[i] = derivativesArray[i];
                            derivativesArray[i] = 0.0;
                        }
                    }

                    for (int j = 0; j <= order; j++)
                    {
                        for (int k = 0; k <= j; k++)
                        {
                            int derivativeIndexF = k;
                            int derivativeIndexD = j - k;

                            // Leibniz rule for the running product f times the next factor g: the
                            // j-th derivative is the sum over k of C(j,k) f^(k) g^(j-k). With f =
                            // t^2 at t = 1 giving [1, 2, 2] and g = t giving [1, 1, 0], the result
                            // is [1, 3, 6], which is the value and first two derivatives of t^3.
                            derivativesArray[j] += Binomial.BinomialCoefficient(j, k) * (previousDerivativesArray[derivativeIndexF] * motionList[termIndex][derivativeIndexD]);
                        }
                    }
                }

                return derivativesArray;
            }

            public override object Clone(CopyContext context)
            {
                return new Evaluator(this, context);
            }

            protected override void Dispose(bool disposing)
            {
                if (disposing)
                    EvaluatorHelper.Dispose(m_evaluators, disposing);
            }

            public override TimeIntervalCollection GetAvailabilityIntervals(TimeIntervalCollection consideredIntervals)
            {
                return EvaluatorHelper.AvailabilityIntervals(consideredIntervals, m_evaluators);
            }

            public override bool IsAvailable(JulianDate date)
            {
                return EvaluatorHelper.IsAvailable(date, m_evaluators);
            }
            #endregion

            #region Private data

            List<ScalarEvaluator> m_evaluators;

            #endregion

            #region Properties

            /// <inheritdoc />
            public override bool IsThreadSafe
            {
                get { return EvaluatorHelper.EvaluatorCollectionIsThreadSafe(m_evaluators); }
            }

            /// <inheritdoc />
            public override bool IsTimeVarying
            {
                get { return EvaluatorHelper.EvaluatorCollectionIsTimeVarying(m_evaluators); }
            }
            #endregion // Properties
        }

    }
}
