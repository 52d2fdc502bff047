/*
 * Builds symbolic scalar expressions: each arithmetic method or operator returns a new node
 * (ScalarSum, ScalarProduct, ScalarExponent, ScalarFixed) that holds its operands instead of
 * computing a number, and doubles become ScalarFixed nodes. Subtraction becomes a sum with the
 * right operand multiplied by -1. Division becomes a product with the divisor raised to -1, or,
 * for a double divisor, a product with its reciprocal. The sealed overrides route
 * DefinitionalObject's equality, dependency and hash hooks to Scalar-typed abstract hooks.
 * Evaluation goes through GetEvaluator, either in a temporary group or in a caller-supplied
 * EvaluatorGroup.
 */
using System.Collections.Generic;
using VALLELOR.Foundation.Infrastructure;

namespace VALLELOR.Foundation.Geometry
{
    public abstract class Scalar : DefinitionalObject
    {
        /// <summary>
        /// Called only after the other object is known to be a non-null Scalar, so implementations
        /// compare against Scalars only.
        /// </summary>
        protected abstract bool CheckForSameDefinition(Scalar other);

        protected abstract void EnumerateDependenciesOfScalarDerivedObject(DependencyEnumerator enumerator);

        protected abstract int ComputeCurrentDefinitionHashCodeForScalarDerivedObject();

        public abstract ScalarEvaluator GetEvaluator(EvaluatorGroup group);

        protected Scalar()
        {
        }

        /// <summary>
        /// The base constructor records the mapping from the existing instance to this copy in the
        /// context and carries over its cached hash code.
        /// </summary>
        protected Scalar(Scalar existingInstance, CopyContext context) : base(existingInstance, context)
        {
        }

        protected sealed override bool CheckForSameDefinition(DefinitionalObject other)
        {
            Scalar scalar = other as Scalar;
            // A non-Scalar, including null, is never the same definition, so the typed hook is not
            // reached for it.
            return scalar != null && CheckForSameDefinition(scalar);
        }

        public sealed override void EnumerateDependencies(DependencyEnumerator enumerator)
        {
            EnumerateDependenciesOfScalarDerivedObject(enumerator);
        }

        protected sealed override int ComputeCurrentDefinitionHashCode()
        {
            return ComputeCurrentDefinitionHashCodeForScalarDerivedObject();
        }

        public ScalarEvaluator GetEvaluator()
        {
            ScalarEvaluator ret;

            // The group exists only for this call and is disposed before the evaluator is
            // returned; to build an evaluator in a group you control, call the overload that takes
            // one.
            using (ScopedEvaluatorGroup group = new ScopedEvaluatorGroup())
            {
                ret = GetEvaluator(group);
            }

            return ret;
        }

        public virtual Scalar CreateScalarDerivative(int order)
        {
            // Order 0 is accepted; only negative orders are rejected.
            if (order < 0)
            {
                throw new System.ArgumentOutOfRangeException("order", PropertyInvalidException.PropertyCannotBeNegative);
            }
            return new ScalarDerivative(this, order);
        }

        public Scalar Add(Scalar scalar)
        {
            if (scalar == null)
            {
                throw new System.ArgumentNullException("scalar");
            }

            // Operands that are already sums are spliced in term by term, so chained additions
            // stay one flat ScalarSum: if s = a + b is ScalarSum[a, b], then s + (c + d) gives
            // ScalarSum[a, b, c, d] rather than nested sums.
            System.Collections.Generic.List<Scalar> vectorsToAdd = new System.Collections.Generic.List<Scalar>();
            ScalarSum sum = this as ScalarSum;
            if (sum != null)
            {
                vectorsToAdd.AddRange(sum.ScalarsToAdd);
            }
            else
            {
                vectorsToAdd.Add(this);
            }

            sum = scalar as ScalarSum;
            if (sum != null)
            {
                vectorsToAdd.AddRange(sum.ScalarsToAdd);
            }
            else
            {
                vectorsToAdd.Add(scalar);
            }

            return new ScalarSum(vectorsToAdd);
        }

        public Scalar Add(double scalar)
        {
            // Unlike the Scalar overload this does not flatten: (a + b) + 2.0 yields
            // ScalarSum[ScalarSum[a, b], ScalarFixed(2)].
            return new ScalarSum(new Scalar[] { this, new ScalarFixed(scalar) });
        }

        public Scalar Subtract(Scalar scalar)
        {
            if (scalar == null)
            {
                throw new System.ArgumentNullException("scalar");
            }
            // a - b is stored as ScalarSum[a, ScalarProduct(b, -1)].
            return new ScalarSum(new Scalar[] { this, new ScalarProduct(scalar, new ScalarFixed(-1.0)) });
        }

        public Scalar Subtract(double scalar)
        {
            // The negation happens here on the double, so x - 3.0 becomes ScalarSum[x,
            // ScalarFixed(-3)].
            return new ScalarSum(new Scalar[] { this, new ScalarFixed(-scalar) });
        }

        /// <summary>
        /// Backs the double-minus-Scalar operator; 2.0 - x becomes ScalarSum[ScalarFixed(2),
        /// ScalarProduct(x, -1)].
        /// </summary>
        private static Scalar Subtract(double left, Scalar right)
        {
            if (right == null)
            {
                throw new System.ArgumentNullException("right");
            }
            return new ScalarSum(new Scalar[] { new ScalarFixed(left), new ScalarProduct(right, new ScalarFixed(-1.0)) });
        }

        public Scalar Multiply(Scalar scalar)
        {
            if (scalar == null)
            {
                throw new System.ArgumentNullException("scalar");
            }
            return new ScalarProduct(this, scalar);
        }

        public Scalar Multiply(double scalar)
        {
            return new ScalarProduct(this, new ScalarFixed(scalar));
        }

        public Scalar Divide(Scalar scalar)
        {
            if (scalar == null)
            {
                throw new System.ArgumentNullException("scalar");
            }
            // The -1.0 passes through the implicit double-to-Scalar conversion, giving a
            // ScalarFixed exponent, so a / b is stored as ScalarProduct(a, ScalarExponent(b, -1)).
            return new ScalarProduct(this, new ScalarExponent(scalar, (Scalar)(-1.0)));
        }

        public Scalar Divide(double scalar)
        {
            // The reciprocal is taken immediately in floating point: dividing by 4.0 stores a
            // factor of 0.25, and dividing by 0.0 stores an infinite factor rather than throwing.
            return new ScalarProduct(this, new ScalarFixed(1.0 / scalar));
        }

        private static Scalar Divide(double numerator, Scalar denominator)
        {
            // There is no null check here; the public operator that calls this checks the
            // denominator first.
            return new ScalarProduct(new ScalarFixed(numerator), new ScalarExponent(denominator, (Scalar)(-1.0)));
        }

        public Scalar Power(double exponent)
        {
            return new ScalarExponent(this, (Scalar)exponent);
        }

        public static Scalar operator +(Scalar left, Scalar right)
        {
            if (left == null)
            {
                throw new System.ArgumentNullException("left");
            }
            return left.Add(right);
        }

        /// <summary>
        /// The operands are swapped when delegating, so 2.0 + x is stored as ScalarSum[x,
        /// ScalarFixed(2)] with the double last.
        /// </summary>
        public static Scalar operator +(double left, Scalar right)
        {
            if (right == null)
            {
                throw new System.ArgumentNullException("right");
            }
            return right.Add(left);
        }

        public static Scalar operator +(Scalar left, double right)
        {
            if (left == null)
            {
                throw new System.ArgumentNullException("left");
            }
            return left.Add(right);
        }

        public static Scalar operator -(Scalar left, Scalar right)
        {
            if (left == null)
            {
                throw new System.ArgumentNullException("left");
            }
            return left.Subtract(right);
        }

        [CSToJavaExclude]
        public static Scalar operator -(double left, Scalar right)
        {
            // The null check for right happens inside the private Subtract.
            return Subtract(left, right);
        }

        public static Scalar operator -(Scalar left, double right)
        {
            if (left == null)
            {
                throw new System.ArgumentNullException("left");
            }
            return left.Subtract(right);
        }

        public static Scalar operator *(Scalar left, Scalar right)
        {
            if (left == null)
            {
                throw new System.ArgumentNullException("left");
            }
            return left.Multiply(right);
        }

        /// <summary>
        /// As with addition, 3.0 * x becomes ScalarProduct(x, ScalarFixed(3)) with the double
        /// second.
        /// </summary>
        public static Scalar operator *(double left, Scalar right)
        {
            if (right == null)
            {
                throw new System.ArgumentNullException("right");
            }
            return right.Multiply(left);
        }

        public static Scalar operator *(Scalar left, double right)
        {
            if (left == null)
            {
                throw new System.ArgumentNullException("left");
            }
            return left.Multiply(right);
        }

        public static Scalar operator /(Scalar left, Scalar right)
        {
            if (left == null)
            {
                throw new System.ArgumentNullException("left");
            }
            return left.Divide(right);
        }

        public static Scalar operator /(Scalar left, double right)
        {
            if (left == null)
            {
                throw new System.ArgumentNullException("left");
            }
            return left.Divide(right);
        }

        [CSToJavaExclude]
        public static Scalar operator /(double left, Scalar right)
        {
            if (right == null)
            {
                throw new System.ArgumentNullException("right");
            }
            return Divide(left, right);
        }

        public static implicit operator Scalar(double fixedValue)
        {
            return new ScalarFixed(fixedValue);
        }
    }
}
