using System;
using System.Globalization;

using VALLELOR.Foundation.Coordinates;
using VALLELOR.Foundation.Infrastructure;
using VALLELOR.Foundation.Time;
using VALLELOR.Foundation.Propagators;

namespace VALLELOR.Foundation.Propagators.Advanced
{
    /// <summary>
    /// Provides conversions of an <see cref="Matrix"/> to and from a numeric state representation.
    /// </summary>
    public class MatrixStateElementConverter : PropagationStateElementConverter
    {
        /// <summary>
        /// Row and column counts come from the order-0 matrix of the initial state, so every order
        /// and every later state must use that same shape.
        /// </summary>
        private int m_rows;

        private int m_cols;

        /// <inheritdoc/>
        public override int Dimension
        {
            // Each matrix becomes one flat block per order, so a 3x3 matrix takes 9 slots of the
            // overall state.
            get { return m_rows * m_cols; }
        }

        /// <summary>
        /// Gets the type of <see cref="Matrix" /> that this converter provides.
        /// </summary>
        /// <value>The type of <see cref="Matrix"/>.</value>
        public override Type TypeOfOutput
        {
            get { return typeof(Matrix); }
        }

        /// <summary>
        /// Converts a initial state from Matrix form into linearized form.
        /// </summary>
        /// <param name="initialState">The initial state as a Matrix</param>
        /// <returns>The initial state as a double[]</returns>
        private static Motion<double[]> ConvertInitialState(Motion<Matrix> initialState)
        {
            // Only the order-0 matrix fixes the shape; a higher-order matrix with other dimensions
            // is not checked here.
            int rows = initialState[0].RowDimension;
            int cols = initialState[0].ColumnDimension;

            // Motion order counts derivatives beyond the value, so order 2 means value, first and
            // second derivative, giving three arrays.
            double[][] linearizedState = new double[initialState.Order + 1][];

            for (int order = 0; order <= initialState.Order; order++)
            {
                linearizedState[order] = new double[rows * cols];

                for (int row = 0; row < rows; row++)
                {
                    for (int col = 0; col < cols; col++)
                    {
                        // Row-major flattening: element (row, col) goes to row * cols + col, so in
                        // a 2x3 matrix, (1, 2) lands at index 5. The reverse conversions must use
                        // the same layout.
                        linearizedState[order][row * cols + col] = initialState[order][row, col];
                    } // end for (int col = 0; col < cols; col++)
                } // end for (int row = 0; row < rows; row++)
            } // end for (int order = 0; order <= initialState.Order; order++)

            return new Motion<double[]>(linearizedState);
        }

        /// <summary>
        /// Initializes a new instance.
        /// </summary>
        /// <param name="identification">Uniquely identifies the converter (the name, or description).</param>
        /// <param name="stateIndices">The variational indices of each element of the state as each order.  The variational index identifies which section of the 
        /// state each element refers to and so should have the same length as the groups of the state vector as described by the propagator providing this converter.</param>
        /// <param name="initialState">The initial value of the state represented by this converter as the order and dimension.</param>
        public MatrixStateElementConverter(
            string identification,
            Motion<int[]> stateIndices,
            Motion<Matrix> initialState)
            : base(
                identification,
                stateIndices,
                ConvertInitialState(initialState))
        {
            // The base constructor runs first and receives the flattened state; the shape is only
            // kept here for rebuilding matrices later.
            m_rows = initialState[0].RowDimension;
            m_cols = initialState[0].ColumnDimension;
        }

        /// <summary>
        /// Initializes a new instance.
        /// </summary>
        /// <param name="identification">Uniquely identifies the converter (the name, or description).</param>
        /// <param name="stateIndices">The variational indices of each element of the state as each order.  The variational index identifies which section of the 
        /// state each element refers to and so should have the same length as the groups of the state vector as described by the propagator providing this converter.</param>
        /// <param name="initialState">The initial value of the state represented by this converter as the order and dimension.</param>
        /// <param name="weights">The initial weights on each element of the state as the order and dimension.</param>
        public MatrixStateElementConverter(
            string identification,
            Motion<int[]> stateIndices,
            Motion<Matrix> initialState,
            Motion<Matrix> weights)
            : base(
                identification,
                stateIndices,
                ConvertInitialState(initialState),
                ConvertInitialState(weights))
        {
            // Shape is taken from the initial state, not the weights, so both are expected to have
            // the same dimensions.
            m_rows = initialState[0].RowDimension;
            m_cols = initialState[0].ColumnDimension;
        }

        /// <summary>
        /// Initializes a new instance.
        /// </summary>
        /// <param name="existingInstance">Instance from which to copy values.</param>
        /// <param name="context">The context.</param>
        protected MatrixStateElementConverter(MatrixStateElementConverter existingInstance, CopyContext context)
            : base(existingInstance, context)
        {
            // The shape is copied as plain integers, so the copy needs no context mapping for it.
            m_rows = existingInstance.m_rows;
            m_cols = existingInstance.m_cols;
        }

        /// <inheritdoc />
        public override object Clone(CopyContext context)
        {
            return new MatrixStateElementConverter(this, context);
        }

        /// <summary>
        /// Converts the provided state of the propagator into the appropriate <see cref="Motion{T}" />.
        /// </summary>
        /// <param name="overallState">The state of the propagator for this element as well as other elements.</param>
        /// <returns>A state encapsulating a Matrix with appropriate order.</returns>
        /// <exception cref="ArgumentException">Thrown if <paramref name="overallState" /> does
        /// not have the correct number of elements to process for this converter.</exception>
        public Motion<Matrix> ConvertState(double[] overallState)
        {
            return this.ConvertState<Matrix>(overallState);
        }

        /// <summary>
        /// Converts the provided state of the propagator into the appropriate <see cref="Motion{T}" />.
        /// </summary>
        /// <param name="overallState">The state of the propagator for this element as well as other elements.</param>
        /// <returns>A state encapsulating the appropriate type <typeparamref name="T"/>.</returns>
        /// <exception cref="InvalidOperationException">
        /// Thrown if T is not the appropriate struct that this converter converts into.
        /// </exception>
        /// <exception cref="ArgumentException">Thrown if <paramref name="overallState" /> does
        /// not have the correct number of elements to process for this converter.</exception>
        [CSToJavaLeaveValueTypeArrayContentsUninitialized]
        public override Motion<T> ConvertState<T>(double[] overallState)
        {
            // Only Matrix is supported; the cast at the end of this method would otherwise fail
            // for any other T.
            if (typeof(T) != typeof(Matrix))
            {
                throw new InvalidOperationException(
                    string.Format(CultureInfo.CurrentCulture, ModelsLocalization.StateOutputIncorrectType, Identification, typeof(Matrix)));
            }

            // Order here is the converter's count of stored orders, used as an exclusive bound,
            // unlike Motion.Order which is inclusive.
            Matrix[] matrices = new DenseMatrix[Order];

            for (int order = 0; order < Order; order++)
            {
                double[] currentArray = new double[Dimension];

                for (int i = 0; i < Dimension; i++)
                {
                    // StateIndices maps each element of each order to its slot in the overall
                    // state, so the elements need not be contiguous there.
                    currentArray[i] = overallState[StateIndices[order][i]];
                }

                // The flat array is handed to the matrix together with the row count, which must
                // read it back in the same layout used when flattening.
                matrices[order] = new DenseMatrix(currentArray, m_rows);
            }

            // The cast through object is needed because the compiler cannot convert Motion<Matrix>
            // to Motion<T> directly, even after the type check above.
            return (Motion<T>)(object)new Motion<Matrix>(matrices);
        }

        /// <summary>
        /// Gets just this state element (out of its larger, overall state) in terms of the natural, <c>double[]</c> representation.
        /// </summary>
        /// <param name="overallState">The state of the propagator for this element as well as other elements.</param>
        /// <returns>The current value of this state element.</returns>
        public override Motion<double[]> GetElementFromState(double[] overallState)
        {
            // This returns the raw flat blocks without rebuilding matrices, so it works without
            // any knowledge of the matrix shape.
            double[][] currentArray = new double[Order][];

            for (int order = 0; order < Order; order++)
            {
                currentArray[order] = new double[Dimension];

                for (int i = 0; i < Dimension; i++)
                {
                    currentArray[order][i] = overallState[StateIndices[order][i]];
                }
            }

            return new Motion<double[]>(currentArray);
        }

        /// <summary>
        /// This is like <see cref="PropagationStateElementConverter.AdjustStateWithType{T}" />, but instead takes
        /// a value of the natural state type, not a raw <c>double[]</c>.
        /// </summary>
        /// <typeparam name="T">The type of the new state element.</typeparam>
        /// <param name="overallRawState">The overall state that will be processed in a later step.</param>
        /// <param name="newStateElement">The new state element in its natural, double[] representation.</param>
        /// <returns><c>true</c> if the new state element's order matches this state element's; otherwise, <c>false</c>.</returns>
        public override bool AdjustStateWithType<T>(double[] overallRawState, Motion<T> newStateElement)
        {
            // Only orders present in both are written; if the new element has fewer derivatives,
            // the higher-order slots keep their previous values.
            for (int order = 0; (order < Order) && (order <= newStateElement.Order); order++)
            {
                // A non-Matrix element turns into null here and is reported as a wrong type rather
                // than an invalid cast.
                Matrix currentElement = newStateElement[order] as Matrix;

                if (currentElement == null)
                {
                    throw new InvalidOperationException(
                        string.Format(ModelsLocalization.StateOutputIncorrectType, Identification, typeof(Matrix)));
                }

                for (int row = 0; row < m_rows; row++)
                {
                    for (int col = 0; col < m_cols; col++)
                    {
                        // Uses the same row-major offset as ConvertInitialState, so the index for
                        // (row, col) matches the one read in ConvertState.
                        int index = StateIndices[order][row * m_cols + col];
                        overallRawState[index] = currentElement[row, col];
                    }
                }
            }

            // return "true" if the new state element's order is one less than our order so that values relative to
            // that point in time (which are no longer valid) are invalidated.
            return newStateElement.Order == (Order - 1);
        }

        /// <summary>
        /// This method allows the state element to potentially adjust the overall state because it is changing this element's
        /// initial value. If the new value has either more or less derivatives (Motion) than the state that this element represents, then
        /// the remainder of the state needs to be filled in. Since the propagator no longer knows (a priori) how to compute 
        /// such parts of the initial value of its overall state, the propagator should invalidate the initial value of its overall state, just based on
        /// the return value that this method returns. This parameter is passed in as <paramref name="overallRawState"/>.
        /// </summary>
        /// <param name="overallRawState">The overall state that will be processed in a later step; it will be adjusted by this element in this method.</param>
        /// <param name="stateElementValues">The new state element in its raw, <c>double[]</c> representation.</param>
        /// <returns>
        ///   <c>true</c> if the new state element's order matches this state element's; otherwise, <c>false</c>.
        /// </returns>
        public override bool AdjustStateFromElement(double[] overallRawState, Motion<double[]> stateElementValues)
        {
            // Same truncation as AdjustStateWithType: the copy stops at whichever of the two
            // orders is lower.
            for (int order = 0; (order < Order) && (order <= stateElementValues.Order); order++)
            {
                for (int index = 0; index < Dimension; index++)
                {
                    int overallStateIndex = StateIndices[order][index];
                    // Each stateElementValues[order] must have at least Dimension entries, or this
                    // read goes out of range.
                    overallRawState[overallStateIndex] = stateElementValues[order][index];
                }
            }

            // return "true" if the new state element's order is one less than our order so that values relative to
            // that point in time (which are no longer valid) are invalidated.
            return stateElementValues.Order == (Order - 1);
        }
    }
}
