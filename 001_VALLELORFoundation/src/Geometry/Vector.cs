/*
 * Builds symbolic vector expressions in the same way as Scalar: operations return new VectorSum,
 * VectorScaled, VectorCrossProduct, VectorDerivative or ScalarDotProduct nodes that hold their
 * operands rather than computed values. Sums are flattened when either operand is already a
 * VectorSum, and subtraction is addition of the operand scaled by -1. Division keeps the divisor
 * and marks the scaled node with ScaleByInverse. The sealed overrides pass DefinitionalObject's
 * equality, dependency and hash hooks on to Vector-typed abstract hooks.
 */
using VALLELOR.Foundation.Infrastructure;

namespace VALLELOR.Foundation.Geometry
{
    public abstract class Vector : DefinitionalObject
    {
        protected abstract bool CheckForSameDefinition(Vector other);

        protected abstract void EnumerateDependenciesOfVectorDerivedObject(DependencyEnumerator enumerator);

        protected abstract int ComputeCurrentDefinitionHashCodeForVectorDerivedObject();

        public abstract VectorEvaluator GetEvaluator(EvaluatorGroup group);

        protected Vector()
        {
        }

        protected Vector(Vector existingInstance, CopyContext context) : base(existingInstance, context)
        {
        }

        protected sealed override bool CheckForSameDefinition(DefinitionalObject other)
        {
            Vector vector = other as Vector;
            // Only another Vector can match; anything else, including null, gives false before the
            // typed hook runs.
            return vector != null && CheckForSameDefinition(vector);
        }

        public sealed override void EnumerateDependencies(DependencyEnumerator enumerator)
        {
            EnumerateDependenciesOfVectorDerivedObject(enumerator);
        }

        protected sealed override int ComputeCurrentDefinitionHashCode()
        {
            return ComputeCurrentDefinitionHashCodeForVectorDerivedObject();
        }

        /// <summary>
        /// The axes are passed to the VectorDerivative unchanged and are not checked here; order 0
        /// is allowed and negative orders throw.
        /// </summary>
        public virtual Vector CreateVectorDerivative(int order, Axes axes)
        {
            if (order < 0)
            {
                throw new System.ArgumentOutOfRangeException("order", PropertyInvalidException.PropertyCannotBeNegative);
            }
            return new VectorDerivative(this, order, axes);
        }

        public VectorEvaluator GetEvaluator()
        {
            VectorEvaluator ret;

            // The temporary group is disposed before the evaluator is returned; pass a group to
            // the abstract overload to control its lifetime.
            using (ScopedEvaluatorGroup group = new ScopedEvaluatorGroup())
            {
                ret = GetEvaluator(group);
            }

            return ret;
        }

        [CSToJavaAddModifier("Virtual")]
        public Vector Add(Vector vector)
        {
            if (vector == null)
            {
                throw new System.ArgumentNullException("vector");
            }

            // Terms of a VectorSum operand are copied in place of the sum itself, so (a + b) + (c
            // + d) becomes one VectorSum[a, b, c, d].
            System.Collections.Generic.List<Vector> vectorsToAdd = new System.Collections.Generic.List<Vector>();
            VectorSum sum = this as VectorSum;
            if (sum != null)
            {
                vectorsToAdd.AddRange(sum.VectorsToAdd);
            }
            else
            {
                vectorsToAdd.Add(this);
            }

            sum = vector as VectorSum;
            if (sum != null)
            {
                vectorsToAdd.AddRange(sum.VectorsToAdd);
            }
            else
            {
                vectorsToAdd.Add(vector);
            }

            return new VectorSum(vectorsToAdd);
        }

        [CSToJavaAddModifier("Virtual")]
        public Vector Subtract(Vector vector)
        {
            if (vector == null)
            {
                throw new System.ArgumentNullException("vector");
            }

            // Because the negated operand goes through Add, subtraction also flattens: (a + b) - c
            // gives VectorSum[a, b, VectorScaled(c, -1)].
            VectorScaled newOther = new VectorScaled(vector, -1.0);
            return Add(newOther);
        }

        [CSToJavaAddModifier("Virtual")]
        public Vector Multiply(Scalar factor)
        {
            if (factor == null)
            {
                throw new System.ArgumentNullException("factor");
            }

            return new VectorScaled(this, factor);
        }

        [CSToJavaAddModifier("Virtual")]
        public Vector Multiply(double factor)
        {
            return new VectorScaled(this, factor);
        }

        [CSToJavaAddModifier("Virtual")]
        public Vector Divide(Scalar factor)
        {
            if (factor == null)
            {
                throw new System.ArgumentNullException("factor");
            }

            // The divisor is stored as given with ScaleByInverse set on the new node, unlike
            // Scalar.Divide(double), which takes the reciprocal up front.
            return new VectorScaled(this, factor)
            {
                ScaleByInverse = true
            };
        }

        [CSToJavaAddModifier("Virtual")]
        public Vector Divide(double factor)
        {
            // As in the Scalar overload, the double factor is kept and ScaleByInverse is set, so
            // no division happens here and a zero factor does not throw at this point.
            return new VectorScaled(this, factor)
            {
                ScaleByInverse = true
            };
        }

        public static Vector operator +(Vector left, Vector right)
        {
            if (left == null)
            {
                throw new System.ArgumentNullException("left");
            }
            return left.Add(right);
        }

        public static Vector operator -(Vector left, Vector right)
        {
            if (left == null)
            {
                throw new System.ArgumentNullException("left");
            }
            return left.Subtract(right);
        }

        public static Vector operator *(Vector vector, Scalar factor)
        {
            if (vector == null)
            {
                throw new System.ArgumentNullException("vector");
            }
            if (factor == null)
            {
                throw new System.ArgumentNullException("factor");
            }
            return vector.Multiply(factor);
        }

        /// <summary>
        /// Scalar-first multiplication builds the same VectorScaled(vector, factor) node as
        /// vector-first, so operand order does not affect the result.
        /// </summary>
        public static Vector operator *(Scalar factor, Vector vector)
        {
            if (vector == null)
            {
                throw new System.ArgumentNullException("vector");
            }
            if (factor == null)
            {
                throw new System.ArgumentNullException("factor");
            }
            return vector.Multiply(factor);
        }

        public static Vector operator *(Vector vector, double factor)
        {
            if (vector == null)
            {
                throw new System.ArgumentNullException("vector");
            }
            return vector.Multiply(factor);
        }

        public static Vector operator *(double factor, Vector vector)
        {
            if (vector == null)
            {
                throw new System.ArgumentNullException("vector");
            }
            return vector.Multiply(factor);
        }

        public static Vector operator /(Vector vector, Scalar factor)
        {
            if (vector == null)
            {
                throw new System.ArgumentNullException("vector");
            }
            if (factor == null)
            {
                throw new System.ArgumentNullException("factor");
            }
            return vector.Divide(factor);
        }

        public static Vector operator /(Vector vector, double factor)
        {
            if (vector == null)
            {
                throw new System.ArgumentNullException("vector");
            }
            return vector.Divide(factor);
        }

        /// <summary>
        /// Only a node is produced; the cross product is not computed here, and the operand order
        /// (this, vector) is kept in the node.
        /// </summary>
        public Vector Cross(Vector vector)
        {
            if (vector == null)
            {
                throw new System.ArgumentNullException("vector");
            }
            return new VectorCrossProduct(this, vector);
        }

        /// <summary>
        /// The result is a Scalar node, so it can be combined further with the Scalar operators.
        /// </summary>
        public Scalar Dot(Vector vector)
        {
            if (vector == null)
            {
                throw new System.ArgumentNullException("vector");
            }
            return new ScalarDotProduct(this, vector);
        }
    }
}
