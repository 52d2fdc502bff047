using System;
using System.Collections.Generic;
using System.Globalization;
using VALLELOR.Foundation.Infrastructure;
using VALLELOR.Foundation.Coordinates;
using VALLELOR.Foundation.Time;
using VALLELOR.Foundation.Geometry;

namespace VALLELOR.Foundation.NumericalMethods.Advanced
{
    /// <summary>
    /// Represents a partial differentiable quantity that represents the sum of an arbitrary collection
    /// of other partial differentiable quantities.
    /// </summary>
    /// <remarks>
    /// This is useful if a complex partial is made up of several other simpler partials. Each term of the
    /// PartialsToSum collection provides its own partial derivatives evaluator, and the results of those evaluators
    /// are summed, column by column, according to the independent variables of each term.
    /// </remarks>
    public class PartialDerivativesSum : DefinitionalObject, IPartialDifferentiable
    {
        private IPartialDifferentiable m_subject;
        private DefinitionalObjectCollection<IPartialDifferentiable> m_partialsToSum;

        /// <summary>
        /// Gets or sets the quantity to compute partial derivatives of
        /// </summary>
        public IPartialDifferentiable Subject
        {
            get
            {
                return m_subject;
            }
            set
            {
                ThrowIfFrozen();
                m_subject = value;
            }
        }

        /// <summary>
        /// Gets the collection of partial quantities to sum
        /// </summary>
        public DefinitionalObjectCollection<IPartialDifferentiable> PartialsToSum
        {
            get
            {
                return m_partialsToSum;
            }
        }

        /// <summary>
        /// Gets the dimensionality of the motion to sum
        /// </summary>
        public int Dimension
        {
            get
            {
                // Subject must be set before this is read, because the sum takes its row count
                // from the subject.
                return m_subject.Dimension;
            }
        }

        /// <summary>
        /// Creates a new instance of the class
        /// </summary>
        public PartialDerivativesSum()
        {
            m_partialsToSum = new DefinitionalObjectCollection<IPartialDifferentiable>();
        }

        /// <summary>
        /// Constructor used for cloned objects.
        /// </summary>
        /// <param name="existingInstance">Object being cloned.</param>
        /// <param name="context">The context of the clone. This tracks objects that have already been cloned, so that circular references 
        /// or diamond inheritance will not result into a deep clone operation. An ArgumentNullException will be thrown if this value is null.</param>
        protected PartialDerivativesSum(PartialDerivativesSum existingInstance, CopyContext context)
            : base(existingInstance, context)
        {
            // Both references go through the context, so a subject or term shared with other
            // cloned objects stays shared in the copy.
            m_partialsToSum = context.UpdateReference(existingInstance.m_partialsToSum);
            m_subject = context.UpdateReference(existingInstance.m_subject);
        }

        /// <summary>
        /// Creates a copy of this instance. 
        /// </summary>
        /// <param name="context">The context that is tracking which objects have already been cloned and maintains object references.</param>
        /// <returns>The copied object.</returns>   
        public override object Clone(CopyContext context)
        {
            return new PartialDerivativesSum(this, context);
        }

        /// <summary>   
        /// Enumerates the dependencies of this object.   
        /// </summary>   
        /// <param name="enumerator">An enumerator to support the enumeration operation.</param>
        public override void EnumerateDependencies(DependencyEnumerator enumerator)
        {
            enumerator.Enumerate(m_partialsToSum);
            enumerator.EnumerateAnyObject(m_subject);
        }

        /// <summary>
        /// Computes the current hash code.
        /// </summary>
        /// <returns>The current hash code.</returns>
        protected override int ComputeCurrentDefinitionHashCode()
        {
            // Hashes exactly the two members compared in CheckForSameDefinition, so equal
            // definitions always give equal hash codes. The constant only seeds the combination.
            return HashCode.Combine(677648800, DefinitionalObject.GetDefinitionHashCode(m_partialsToSum),
                DefinitionalObject.GetDefinitionHashCode(m_subject));
        }

        /// <summary>
        /// Checks if the other instance has the same definition as this instance. This is invoked after validating that the other instance is not null,
        /// the same type, and has the same hash code.
        /// </summary>
        /// <param name="other">The other instance to compare, guaranteed non-null and the same type.</param>
        /// <returns>True if both instances have the same definition, false otherwise.</returns>
        protected override bool CheckForSameDefinition(DefinitionalObject other)
        {
            PartialDerivativesSum sumOther = other as PartialDerivativesSum;
            return sumOther != null && DefinitionalObject.AreSameDefinition(m_partialsToSum, sumOther.m_partialsToSum) &&
                DefinitionalObject.AreSameDefinition(m_subject, sumOther.m_subject);
        }

        /// <summary>
        /// Gets the derivatives evaluator for this integrand with respect to the specified independent variables.
        /// </summary>
        /// <param name="independentVariables">The variables to evaluate derivatives with respect to.</param>
        /// <param name="group">Evaluator group this evaluator is to be a part of. Only evaluators of the same EvaluatorGroup can
        /// be combined into an expression.</param>
        /// <returns>The evaluator that can be used to compute the partial derivatives.</returns>
        public PartialDerivativesEvaluator GetPartialDerivativesEvaluator(IList<IPartialDifferentiable> independentVariables, EvaluatorGroup group)
        {
            // Only null checks are made here. Self-reference and duplicate terms are rejected
            // later, in CreatePartialEvaluator.
            if (group == null) { throw new System.ArgumentNullException("group"); }
            if (independentVariables == null) { throw new System.ArgumentNullException("independentVariables"); }
            if (Subject == null) { throw new PropertyInvalidException("Subject", PropertyInvalidException.PropertyCannotBeNull); }
            for (int ii = 0; ii < m_partialsToSum.Count; ii++)
            {
                if (m_partialsToSum[ii] == null) { throw new PropertyInvalidException("PartialsToSum", PropertyInvalidException.PropertyCannotContainNullElements); }
            }

            // The group calls back into CreatePartialEvaluator. Per the parameter doc, the result
            // can only be combined with evaluators of the same group.
            return group.CreateEvaluator(CreatePartialEvaluator, independentVariables);
        }

        private PartialDerivativesEvaluator CreatePartialEvaluator(EvaluatorGroup group, IList<IPartialDifferentiable> independentVariables)
        {

            // A term that is this object would request this object's own evaluator while it is
            // being built. A repeated term would add its columns twice.
            ValidatePartialsToSum();

            List<PartialDerivativesEvaluator> partialsToSum = new List<PartialDerivativesEvaluator>();
            for (int ii = 0; ii < m_partialsToSum.Count; ii++)
            {
                // Every term is asked for partials with respect to the full independent variable
                // list, in the same group, so its columns can be matched against that list below.
                partialsToSum.Add(m_partialsToSum[ii].GetPartialDerivativesEvaluator(independentVariables, group));
            }

            // After this, each kept term has rows equal to the subject's dimension, only known
            // independent variables, and at least one column.
            partialsToSum = ValidateCreatedPartials(m_subject, partialsToSum, independentVariables, group);

            // Put together all the independent variables used in the partials to sum
            List<IPartialDifferentiable> usedIndependentVariables = new List<IPartialDifferentiable>();
            // One cursor per term into that term's own independent variable list. It advances each
            // time the term's next variable turns up in the full list.
            int[] sumPartialIndependentVariableOffsets = new int[partialsToSum.Count];
            // Walks the full list once, so usedIndependentVariables is the union of the terms'
            // variables in the order of independentVariables. Example: full list [A, B, C], term 0
            // uses [A, C], term 1 uses [B, C]. The union is [A, B, C] and both cursors end at 2.
            for (int ii = 0; ii < independentVariables.Count; ii++)
            {
                IPartialDifferentiable currentIV = independentVariables[ii];
                // Check the independent variables for each partial to see if it matches the next IV under consideration
                for (int jj = 0; jj < partialsToSum.Count; jj++)
                {
                    PartialDerivativesEvaluator currentPartial = partialsToSum[jj];
                    if (sumPartialIndependentVariableOffsets[jj] < currentPartial.IndependentVariables.Count &&
                        ReferenceEquals(currentPartial.IndependentVariables[sumPartialIndependentVariableOffsets[jj]], currentIV))
                    {
                        // Several terms can share a variable. It is listed once, and their columns
                        // for it are added together.
                        if (!usedIndependentVariables.Contains(currentIV))
                        {
                            usedIndependentVariables.Add(independentVariables[ii]);
                        }

                        sumPartialIndependentVariableOffsets[jj]++;
                    }
                }
            }
            // Every variable of a term is known to be in the full list, so a cursor that stops
            // short means the term lists its variables in a different order, e.g. [C, A] against
            // [A, B, C].
            for (int ii = 0; ii < partialsToSum.Count; ii++)
            {
                if (sumPartialIndependentVariableOffsets[ii] != partialsToSum[ii].IndependentVariables.Count)
                {
                    throw new InvalidOperationException(string.Format(CultureInfo.CurrentCulture,
                        CoreLocalization.InvalidIndependentVariableOrderForPartialDerivativesSum, ii));
                }
            }

            // Starting column of each used variable in the summed matrix. With dimensions A = 6, B
            // = 1, C = 3 the offsets are 0, 6, 7 and the sum has 10 columns.
            int[] usedIndependentVariableOffsets = new int[usedIndependentVariables.Count];
            int usedColumnOffset = 0;
            for (int ii = 0; ii < usedIndependentVariableOffsets.Length; ii++)
            {
                usedIndependentVariableOffsets[ii] = usedColumnOffset;
                usedColumnOffset += usedIndependentVariables[ii].Dimension;
            }

            // For each term and each of its variables: the first column in the term's own matrix
            // (source) and in the summed matrix (mapped). Term [A, C] gives source 0, 6 and mapped
            // 0, 7.
            int[][] sourceIndexPerPartial = new int[partialsToSum.Count][];
            int[][] mappedIndexPerPartial = new int[partialsToSum.Count][];
            for (int ii = 0; ii < partialsToSum.Count; ii++)
            {
                sourceIndexPerPartial[ii] = new int[partialsToSum[ii].IndependentVariables.Count];
                mappedIndexPerPartial[ii] = new int[partialsToSum[ii].IndependentVariables.Count];

                int sourceOffset = 0;
                for (int jj = 0; jj < partialsToSum[ii].IndependentVariables.Count; jj++)
                {
                    sourceIndexPerPartial[ii][jj] = sourceOffset;
                    sourceOffset += partialsToSum[ii].IndependentVariables[jj].Dimension;

                    // The merge above matched every variable of each term and added it to
                    // usedIndependentVariables.
                    int usedIVIndex = usedIndependentVariables.IndexOf(partialsToSum[ii].IndependentVariables[jj]);
                    mappedIndexPerPartial[ii][jj] = usedIndependentVariableOffsets[usedIVIndex];

                }
            }

            // The base constructor sizes the columns from usedIndependentVariables. When the
            // subject is itself among independentVariables, it adds the subject's dimension for an
            // identity block. It throws if the subject is among usedIndependentVariables.
            return new PartialsSumEval(m_subject, partialsToSum, usedIndependentVariables, sourceIndexPerPartial,
                mappedIndexPerPartial, independentVariables);
        }

        /// <summary>
        /// Compares by reference only, so two distinct terms with equal definitions are both kept.
        /// </summary>
        private void ValidatePartialsToSum()
        {
            for (int ii = 0; ii < m_partialsToSum.Count; ii++)
            {
                if (ReferenceEquals(this, m_partialsToSum[ii]))
                {
                    throw new PropertyInvalidException("PartialsToSum", CoreLocalization.PartialDerivativesSumCannotSumItself);
                }
                for (int jj = 0; jj < m_partialsToSum.Count; jj++)
                {
                    if (ii != jj && ReferenceEquals(m_partialsToSum[ii], m_partialsToSum[jj]))
                    {
                        throw new PropertyInvalidException("PartialsToSum", CoreLocalization.PartialDerivativesSumCannotHaveDuplicateTerms);
                    }
                }
            }
        }

        private List<PartialDerivativesEvaluator> ValidateCreatedPartials(IPartialDifferentiable subject, IList<PartialDerivativesEvaluator> partialsToSum,
            IList<IPartialDifferentiable> independentVariables, EvaluatorGroup group)
        {
            List<PartialDerivativesEvaluator> ret = new List<PartialDerivativesEvaluator>();

            for (int ii = 0; ii < partialsToSum.Count; ii++)
            {
                // All term matrices are added into one matrix with the subject's row count, so
                // each row dimension must match it.
                if (partialsToSum[ii].RowDimension != subject.Dimension)
                {
                    throw new InvalidOperationException(CoreLocalization.SummedPartialsMustMatchSubjectID);
                }

                for (int jj = 0; jj < partialsToSum[ii].IndependentVariables.Count; jj++)
                {
                    // A variable outside the full list could never be matched by the merge in
                    // CreatePartialEvaluator.
                    if (!independentVariables.Contains(partialsToSum[ii].IndependentVariables[jj]))
                    {
                        throw new InvalidOperationException(string.Format(CultureInfo.CurrentCulture,
                            CoreLocalization.PartialToBeSummedHasExtraIndependentVariables, ii));
                    }
                }

                // A term with no columns contributes nothing. It is dropped, and the group is told
                // to forget it as a dependency instead of evaluating it each time.
                if (partialsToSum[ii].ColumnDimension > 0)
                {
                    ret.Add(partialsToSum[ii]);
                }
                else
                {
                    // It's not used
                    group.ForgetDependency(partialsToSum[ii]);
                }
            }
            return ret;
        }

        /// <summary>
        /// Adds the kept terms' matrices column by column into the children block. The base
        /// Evaluate then places the subject's identity block, if there is one.
        /// </summary>
        private class PartialsSumEval : PartialDerivativesEvaluator
        {
            private List<PartialDerivativesEvaluator> m_partialsToSum;
            // Equals total number of columns the sum should have
            private int m_withRespectDimensions;
            private int[][] m_sourceIndices;
            private int[][] m_newIndices;

            public override bool IsTimeVarying
            {
                get
                {
                    // The sum holds no time-dependent state of its own, so this and IsThreadSafe
                    // come from the terms alone.
                    return EvaluatorHelper.EvaluatorCollectionIsTimeVarying(m_partialsToSum);
                }
            }

            public override bool IsThreadSafe
            {
                get { return EvaluatorHelper.EvaluatorCollectionIsThreadSafe(m_partialsToSum); }
            }

            public PartialsSumEval(IPartialDifferentiable subject, List<PartialDerivativesEvaluator> partialsToSum, List<IPartialDifferentiable> withRespectTo,
                int[][] sourceIndices, int[][] newIndices, IList<IPartialDifferentiable> independentVariables)
                : base(independentVariables, subject, withRespectTo)
            {
                m_partialsToSum = partialsToSum;
                m_sourceIndices = sourceIndices;
                m_newIndices = newIndices;

                m_withRespectDimensions = 0;
                for (int ii = 0; ii < withRespectTo.Count; ii++)
                {
                    m_withRespectDimensions += withRespectTo[ii].Dimension;
                }
            }

            private PartialsSumEval(PartialsSumEval existingInstance, CopyContext context)
                : base(existingInstance, context)
            {
                // A separate list, so updating references for the clone leaves the source
                // instance's list unchanged. The index arrays are only read after construction and
                // are shared.
                m_partialsToSum = new List<PartialDerivativesEvaluator>(existingInstance.m_partialsToSum);
                m_withRespectDimensions = existingInstance.m_withRespectDimensions;
                m_sourceIndices = existingInstance.m_sourceIndices;
                m_newIndices = existingInstance.m_newIndices;

                UpdateEvaluatorReferences(context);
            }

            public override void UpdateEvaluatorReferences(CopyContext context)
            {
                EvaluatorHelper.UpdateCollectionReferences(m_partialsToSum, context);
            }

            public override object Clone(CopyContext context)
            {
                return new PartialsSumEval(this, context);
            }

            protected override void Dispose(bool disposing)
            {
                EvaluatorHelper.Dispose(m_partialsToSum, disposing);
            }

            public override VALLELOR.Foundation.Coordinates.Matrix EvaluatePartialsOfChildren(Time.JulianDate date)
            {
                // Each call starts from a new matrix because terms are accumulated into it with
                // +=. Reusing one would carry over the previous date's sum.
                DenseMatrix ret = new DenseMatrix(RowDimension, m_withRespectDimensions);
                double[][] dat = ret.Array;

                for (int ii = 0; ii < m_partialsToSum.Count; ii++)
                {
                    PartialDerivativesEvaluator pde = m_partialsToSum[ii];
                    Matrix evaledPDE = pde.Evaluate(date);
                    IList<IPartialDifferentiable> ivs = pde.IndependentVariables;
                    for (int jj = 0; jj < ivs.Count; jj++)
                    {
                        IPartialDifferentiable iv = ivs[jj];
                        for (int kk = 0; kk < iv.Dimension; kk++)
                        {
                            for (int rr = 0; rr < RowDimension; rr++)
                            {
                                // Column kk of variable jj moves from its term offset to its sum
                                // offset. In the example above, term [A, C] column 6 + kk goes to
                                // sum column 7 + kk.
                                dat[rr][m_newIndices[ii][jj] + kk] += evaledPDE[rr, m_sourceIndices[ii][jj] + kk];
                            }
                        }
                    }
                }
                return ret;
            }

            public override bool IsAvailable(JulianDate date)
            {
                return EvaluatorHelper.IsAvailable(date, m_partialsToSum);
            }

            public override TimeIntervalCollection GetAvailabilityIntervals(TimeIntervalCollection consideredIntervals)
            {
                return EvaluatorHelper.AvailabilityIntervals(consideredIntervals, m_partialsToSum);
            }
        }

    }
}
