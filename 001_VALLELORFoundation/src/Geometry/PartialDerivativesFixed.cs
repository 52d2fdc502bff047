using System;
using System.Collections.Generic;
using VALLELOR.Foundation.Coordinates;
using VALLELOR.Foundation.Infrastructure;
using VALLELOR.Foundation.Time;

namespace VALLELOR.Foundation.NumericalMethods.Advanced
{
    /// <summary>
    /// The partial derivatives of an object that depends on no independent variable: its only
    /// partials are those with respect to itself, when it is itself an independent variable.
    /// </summary>
    public class PartialDerivativesFixed : DefinitionalObject, IPartialDifferentiable
    {
        private IPartialDifferentiable m_subject;

        private PartialDerivativesFixed(IPartialDifferentiable subject)
        {
            m_subject = subject;
        }

        /// <summary>Initializes a copy of another instance.</summary>
        protected PartialDerivativesFixed(PartialDerivativesFixed existingInstance, CopyContext context)
            : base(existingInstance, context)
        {
            m_subject = context.UpdateReference(existingInstance.m_subject);
        }

        /// <summary>
        /// Creates the partial derivatives of <paramref name="subject"/>, which depends on no
        /// independent variable.
        /// </summary>
        public static PartialDerivativesFixed CreatePartialDerivativesWithRespectToNothing(IPartialDifferentiable subject)
        {
            return new PartialDerivativesFixed(subject);
        }

        /// <summary>Gets the dimension of the subject.</summary>
        public int Dimension
        {
            get { return m_subject.Dimension; }
        }

        /// <inheritdoc/>
        public override object Clone(CopyContext context)
        {
            return new PartialDerivativesFixed(this, context);
        }

        /// <inheritdoc/>
        public override void EnumerateDependencies(DependencyEnumerator enumerator)
        {
            enumerator.EnumerateAnyObject(m_subject);
        }

        /// <inheritdoc/>
        protected override int ComputeCurrentDefinitionHashCode()
        {
            return HashCode.Combine(1183604951, GetDefinitionHashCode(m_subject));
        }

        /// <inheritdoc/>
        protected override bool CheckForSameDefinition(DefinitionalObject other)
        {
            PartialDerivativesFixed conv = other as PartialDerivativesFixed;
            return conv != null && AreSameDefinition(m_subject, conv.m_subject);
        }

        /// <summary>
        /// Gets an evaluator of the partial derivatives with respect to <paramref name="independentVariables"/>:
        /// the identity for the subject's own columns when it is among them, and no other columns.
        /// </summary>
        public PartialDerivativesEvaluator GetPartialDerivativesEvaluator(IList<IPartialDifferentiable> independentVariables, EvaluatorGroup group)
        {
            if (group == null)
            {
                throw new ArgumentNullException("group");
            }
            if (independentVariables == null)
            {
                throw new ArgumentNullException("independentVariables");
            }
            return group.CreateEvaluator(CreateEvaluator, independentVariables);
        }

        private PartialDerivativesEvaluator CreateEvaluator(EvaluatorGroup group, IList<IPartialDifferentiable> independentVariables)
        {
            return new Evaluator(independentVariables, m_subject);
        }

        private sealed class Evaluator : PartialDerivativesEvaluator
        {
            public Evaluator(IList<IPartialDifferentiable> independentVariables, IPartialDifferentiable subject)
                : base(independentVariables, subject, new List<IPartialDifferentiable>())
            {
            }

            private Evaluator(Evaluator existingInstance, CopyContext context)
                : base(existingInstance, context)
            {
            }

            public override bool IsTimeVarying
            {
                get { return false; }
            }

            public override bool IsThreadSafe
            {
                get { return true; }
            }

            public override Matrix EvaluatePartialsOfChildren(JulianDate date)
            {
                // No children: a matrix with the subject's rows and no columns.
                return new DenseMatrix(RowDimension, 0);
            }

            public override void UpdateEvaluatorReferences(CopyContext context)
            {
            }

            public override object Clone(CopyContext context)
            {
                return new Evaluator(this, context);
            }

            public override bool IsAvailable(JulianDate date)
            {
                return true;
            }

            public override TimeIntervalCollection GetAvailabilityIntervals(TimeIntervalCollection consideredIntervals)
            {
                return consideredIntervals;
            }

            protected override void Dispose(bool disposing)
            {
            }
        }
    }
}
