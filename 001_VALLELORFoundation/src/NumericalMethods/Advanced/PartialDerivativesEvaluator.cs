using System;
using System.Collections.Generic;
using System.Globalization;
using VALLELOR.Foundation.Geometry;
using VALLELOR.Foundation.Coordinates;
using VALLELOR.Foundation.Time;
using VALLELOR.Foundation.Infrastructure;

namespace VALLELOR.Foundation.NumericalMethods.Advanced
{
    /// <summary>
    /// Represents a matrix that results from the evaluation of partial derivatives.
    /// </summary>
    public abstract class PartialDerivativesEvaluator : DynamicMatrixEvaluator
    {
        private IPartialDifferentiable m_partialsOf;
        private IList<IPartialDifferentiable> m_withRespectTo;
        private TypeOfPartialDifferential m_typeOfPartial;
        /// <summary>
        /// First column of the identity block for the dependent variable, or -1 when it is not
        /// among the independent variables.
        /// </summary>
        private int m_columnIndexOfPartialsOf;

        /// <summary>
        /// These four arrays are only built for PartialWithRespectToChildrenAndSelf. In every other
        /// case they stay null.
        /// </summary>
        private int[] m_rowArray;
        private int[] m_columnIndicesBeforePartialsOf;
        private int[] m_childColumnIndicesAfterPartialsOf;
        private int[] m_totalColumnIndicesAfterPartialsOf;

        /// <summary>
        /// Evaluates the partial derivatives of all of the children of this object. Differs from Evaluate in that the partial
        /// derivatives with respect to the dependent variable itself are not included.
        /// </summary>
        /// <param name="date">The JulianDate at which to evaluate</param>
        /// <returns>The partial derivatives</returns>
        public abstract Matrix EvaluatePartialsOfChildren(JulianDate date);

        /// <summary>
        /// Gets the dependent variable the partial differential is taken of.
        /// </summary>
        public IPartialDifferentiable DependentVariable
        {
            get { return m_partialsOf; }
        }

        /// <summary>
        /// Gets the independent variables of the partial extention.
        /// </summary>      
        public IList<IPartialDifferentiable> IndependentVariables
        {
            get { return m_withRespectTo; }
        }

        /// <summary>
        /// Initializes a new instance.
        /// </summary>        
        /// <param name="independentVariables">Collection of all the independent variables to be used in the equations of motion</param>
        /// <param name="partialsOf">The quantity getting partial derivatives of.</param>
        /// <param name="withRespectTo">List of integrands being taken partials with respect to. If the independent variables contain
        /// the partialsOf variable, then the partial derivatives with respect to that partialsOf variable
        /// will be taken to be the identity.</param>
        protected PartialDerivativesEvaluator(IList<IPartialDifferentiable> independentVariables, IPartialDifferentiable partialsOf,
            IList<IPartialDifferentiable> withRespectTo)
            : base(partialsOf.Dimension, GetColumnDimensionFromIndependentVariableList(withRespectTo) + 
            (independentVariables.Contains(partialsOf) ? partialsOf.Dimension : 0))
        {
            // The base call has already sized the matrix and rejected duplicate withRespectTo
            // entries. The rest is checked here before any field is set.
            ValidateIndependentVariablesAndWithRespectTo(independentVariables, partialsOf, withRespectTo);

            m_partialsOf = partialsOf;
            // A copy, because the next call inserts partialsOf into it and the caller's list must
            // stay unchanged.
            m_withRespectTo = new List<IPartialDifferentiable>(withRespectTo);
            m_columnIndexOfPartialsOf = GetColumnIndexOfDependentVariableAndInsertIntoIndependentVariable(independentVariables, partialsOf, 
                m_withRespectTo);

            // With no children, the whole result is the identity of the dependent variable's
            // dimension.
            if (withRespectTo.Count == 0 && m_columnIndexOfPartialsOf >= 0)
            {
                m_typeOfPartial = TypeOfPartialDifferential.OnlyPartialWithRespectToSelf;
                return;
            }

            if (m_columnIndexOfPartialsOf >= 0)
            {
                m_typeOfPartial = TypeOfPartialDifferential.PartialWithRespectToChildrenAndSelf;

                // Worked example for the index arrays: dependent variable X of dimension 3,
                // withRespectTo [A(2), B(4)], independent variables [A, X, B]. The matrix is 3 x 9
                // and X starts at column 2. The arrays are before = [0, 1], child after = [2, 3,
                // 4, 5], total after = [5, 6, 7, 8].
                m_rowArray = new int[RowDimension];
                for (int ii = 0; ii < RowDimension; ii++) { m_rowArray[ii] = ii; }

                int columnIndex = 0;

                m_columnIndicesBeforePartialsOf = new int[m_columnIndexOfPartialsOf];
                for (; columnIndex < m_columnIndexOfPartialsOf; columnIndex++) { m_columnIndicesBeforePartialsOf[columnIndex] = columnIndex; }

                // Child columns after the identity block keep their index in the child matrix and
                // move right by the dependent variable's dimension in the result.
                m_childColumnIndicesAfterPartialsOf = new int[ColumnDimension - partialsOf.Dimension - columnIndex];
                m_totalColumnIndicesAfterPartialsOf = new int[ColumnDimension - partialsOf.Dimension - columnIndex];
                for (; columnIndex < ColumnDimension - partialsOf.Dimension; columnIndex++)
                {
                    m_childColumnIndicesAfterPartialsOf[columnIndex - m_columnIndexOfPartialsOf] = columnIndex;
                    m_totalColumnIndicesAfterPartialsOf[columnIndex - m_columnIndexOfPartialsOf] = columnIndex + partialsOf.Dimension;
                }
                return;                
            }

            // The dependent variable is not an independent variable, so the subclass matrix is
            // returned as is.
            m_typeOfPartial = TypeOfPartialDifferential.OnlyPartialWithRespectToChildren;            
        }

        /// <summary>
        /// This constructor is used by the Clone methods.
        /// </summary>
        /// <param name="existingInstance">Existing instanced being cloned</param>
        /// <param name="context">The context of the clone. This object keeps track of objects that have already been cloned and maintains object references.</param>
        protected PartialDerivativesEvaluator(PartialDerivativesEvaluator existingInstance, CopyContext context)
            : base(existingInstance, context)
        {
            m_partialsOf = context.UpdateReference(existingInstance.m_partialsOf);
            m_typeOfPartial = existingInstance.m_typeOfPartial;
            m_columnIndexOfPartialsOf = existingInstance.m_columnIndexOfPartialsOf;
            m_withRespectTo = new List<IPartialDifferentiable>(existingInstance.m_withRespectTo);
            EvaluatorHelper.UpdateCollectionReferences(m_withRespectTo, context);
            m_rowArray = existingInstance.m_rowArray;
            m_columnIndicesBeforePartialsOf = existingInstance.m_columnIndicesBeforePartialsOf;
            m_childColumnIndicesAfterPartialsOf = existingInstance.m_childColumnIndicesAfterPartialsOf;
            m_totalColumnIndicesAfterPartialsOf = existingInstance.m_totalColumnIndicesAfterPartialsOf;
        }

        /// <summary>
        /// Initializes a new instance that only takes partial derivatives with respect to the given variables,
        /// without any partial derivatives with respect to the dependent variable itself.
        /// </summary>        
        /// <param name="partialsOf">The quantity getting partial derivatives of.</param>
        /// <param name="withRespectTo">List of integrands being taken partials with respect to.</param>
        internal PartialDerivativesEvaluator(IPartialDifferentiable partialsOf, IList<IPartialDifferentiable> withRespectTo)
            : base(partialsOf.Dimension, GetColumnDimensionFromIndependentVariableList(withRespectTo))
        {
            // Never adds an identity block and skips the ordering checks, so the result is exactly
            // what EvaluatePartialsOfChildren returns.
            m_partialsOf = partialsOf;
            m_withRespectTo = new List<IPartialDifferentiable>(withRespectTo);

            m_typeOfPartial = TypeOfPartialDifferential.OnlyPartialWithRespectToChildren;
        }

        /// <summary>
        /// Sums the dimensions and rejects a variable listed twice by reference. It runs inside the
        /// base constructor call, so it is the first check made. Dimensions [6, 1, 3] give 10.
        /// </summary>
        private static int GetColumnDimensionFromIndependentVariableList(IList<IPartialDifferentiable> withRespectTo)
        {
            int columnDimension = 0;
            for (int ii = 0; ii < withRespectTo.Count; ii++)
            {
                columnDimension += withRespectTo[ii].Dimension;
                for (int jj = 0; jj < ii; jj++)
                {
                    if (ReferenceEquals(withRespectTo[ii], withRespectTo[jj]))
                    {
                        throw new InvalidOperationException(string.Format(CultureInfo.CurrentCulture, 
                            CoreLocalization.DuplicateWRTVariablesForPDE, ii, jj));
                    }
                }
            }
            return columnDimension;
        }

        private static void ValidateIndependentVariablesAndWithRespectTo(IList<IPartialDifferentiable> independentVariables, 
            IPartialDifferentiable partialsOf, IList<IPartialDifferentiable> withRespectTo)
        {
            // No null entries and no entry twice by reference, since each one maps to its own
            // block of columns.
            for (int ii = 0; ii < independentVariables.Count; ii++)
            {
                if (independentVariables[ii] == null) 
                { 
                    throw new InvalidOperationException(CoreLocalization.IndependentVariableCannotBeNull); 
                }
                for (int jj = 0; jj < ii; jj++)
                {
                    if (ReferenceEquals(independentVariables[ii], independentVariables[jj]))
                    {
                        throw new InvalidOperationException(string.Format(CultureInfo.CurrentCulture,
                            CoreLocalization.DuplicateIndependentVariablesForPDE, ii, jj)); 
                    }
                }
            }

            // Columns for the dependent variable are added by this class itself, so listing it
            // here would count them twice.
            if (withRespectTo.Contains(partialsOf))
            {
                throw new InvalidOperationException(CoreLocalization.PDEDVAndIVHandledInSubclass);
            }            

            // We only have to do the check of the withRespectTo array once
            int k = 0;
            // withRespectTo must be a subsequence of independentVariables in the same order, and k
            // counts the entries matched so far. Example: independent variables [A, B, C] with
            // withRespectTo [C, A] matches only C, leaves k = 1 and fails the order check.
            for (int ii = 0; ii < independentVariables.Count; ii++)
            {
                if (k < withRespectTo.Count)
                {
                    if (ReferenceEquals(independentVariables[ii], withRespectTo[k]))
                    {
                        k++;
                    }
                    else if (!independentVariables.Contains(withRespectTo[k]))
                    {
                        throw new InvalidOperationException(CoreLocalization.WithRespectToWasNotAnIndependentVariable);
                    }
                }
            }
            if (withRespectTo.Count != 0 && k < withRespectTo.Count)
            {
                throw new InvalidOperationException(CoreLocalization.WithRespectToOrderDoesNotMatchIVs);
            }                
        }

        // Returns the column index in the result matrix of the partialsOf entry
        private int GetColumnIndexOfDependentVariableAndInsertIntoIndependentVariable(IList<IPartialDifferentiable> independentVariables,
            IPartialDifferentiable partialsOf, IList<IPartialDifferentiable> withRespectTo)
        {
            // Incorporates the addition of new var into the withrespect array
            int columnIndex = 0;
            // Counts the withRespectTo entries matched before partialsOf is reached. That count is
            // where partialsOf is inserted, which keeps the list in the order of
            // independentVariables.
            int columnIndexWithRespect = 0;
            
            for (int ii = 0; ii < independentVariables.Count; ii++)
            {            
                if (columnIndexWithRespect < withRespectTo.Count && ReferenceEquals(
                    withRespectTo[columnIndexWithRespect], independentVariables[ii]))
                {                    
                        columnIndexWithRespect++;                    
                        columnIndex += independentVariables[ii].Dimension;
                }
                if (ReferenceEquals(partialsOf, independentVariables[ii]))
                {
                    withRespectTo.Insert(columnIndexWithRespect, partialsOf);
                    // After the insertion, IndependentVariables also lists the dependent variable,
                    // matching the column count given to the base class.
                    return columnIndex;
                }
            }
            return -1;
        }

        /// <summary>
        /// Gets a caching wrapper around this evaluator.
        /// </summary>
        /// <returns>Evaluator</returns>
        public override IEvaluator GetCachingWrapper()
        {
            return new CachingPartialEvaluator(this);
        }
       
        /// <summary>
        /// Evaluates the matrix
        /// </summary>
        /// <param name="date">JulianDate</param>       
        /// <param name="order">Order is ignored, always uses 0.</param>        
        /// <returns>Motion</returns>
        /// <exception cref="JulianDateInvalidException">If this result is not available at the given time.</exception> 
        public override Motion<Matrix> Evaluate(JulianDate date, int order)
        {
            // Only the value is produced. There are no higher orders.
            return new Motion<Matrix>(Evaluate(date));
        }

        /// <summary>
        /// Evaluates the matrix
        /// </summary>
        /// <param name="date">JulianDate</param>       
        /// <returns>Matrix</returns>
        /// <exception cref="JulianDateInvalidException">If this result is not available at the given time.</exception> 
        public override Matrix Evaluate(JulianDate date)
        {                        
            Matrix matrix = EvaluatePartialsOfChildren(date);
            switch (m_typeOfPartial)
            {
                case TypeOfPartialDifferential.OnlyPartialWithRespectToChildren:
                    return matrix;
                case TypeOfPartialDifferential.OnlyPartialWithRespectToSelf:
                    // Identity of the dependent variable's dimension. With no children, this is
                    // the whole matrix.
                    return new DiagonalMatrix(m_partialsOf.Dimension, 1);
                case TypeOfPartialDifferential.PartialWithRespectToChildrenAndSelf:
                    {
                        DenseMatrix ret = new DenseMatrix(RowDimension, ColumnDimension);

                        // This is the same whether or not partialsOf is before or after the children in the WRTs collection
                        // We are putting the child evaluation into the larger matrix
                        ret.SetMatrix(m_rowArray, m_columnIndicesBeforePartialsOf, matrix, m_rowArray, m_columnIndicesBeforePartialsOf);
                        // Row ii gets a 1 in column start + ii. In the example, rows 0-2 get ones
                        // in columns 2-4.
                        for (int ii = 0; ii < m_partialsOf.Dimension; ii++) { ret[ii, m_columnIndexOfPartialsOf + ii] = 1; }

                        // In the example, child columns 2-5 go to result columns 5-8.
                        ret.SetMatrix(m_rowArray, m_totalColumnIndicesAfterPartialsOf, matrix, m_rowArray, m_childColumnIndicesAfterPartialsOf);
                        return ret;
                    }
            }
            // Should never execute this because all cases are handled above
            throw new InvalidOperationException();
        }

        /// <summary>
        /// Differentiate everything into one of three posssible cases
        /// </summary>
        private enum TypeOfPartialDifferential
        {            
            OnlyPartialWithRespectToChildren,
            OnlyPartialWithRespectToSelf,
            PartialWithRespectToChildrenAndSelf
        }

    }
}
