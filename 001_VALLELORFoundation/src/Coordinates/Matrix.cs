using System;
using System.Text;
using VALLELOR.Foundation.Infrastructure;

namespace VALLELOR.Foundation.Coordinates
{
    /// <summary>
    /// Defines the interface for a N by M mathematical matrix, which are typically used to describe various
    /// types of geometric and localization transformations.  Matrices can be used in a variety 
    /// of linear algebra calculations, which alter or describe mathematical elements in a coordinate
    /// system
    /// </summary>
    /// <seealso cref="MatrixExtensions"/>
    public abstract class Matrix : DefinitionalObject
    {
        /// <summary>
        /// Gets/Sets the matrix value in the indicated row and column number
        /// </summary>
        /// <remarks>indexed from 0</remarks>
        public abstract double this[int rowIndex, int columnIndex] { get; set; }

        #region Internal methods
        /// <summary>
        /// The abstract methods called by the public operators and static methods. The override
        /// that runs is chosen by the runtime type of the receiver, and the overload by the static
        /// type of the argument, so both operand types take part in the choice.
        /// </summary>
        internal abstract Matrix Add(Matrix addend);
        internal abstract Matrix Add(DenseMatrix addend);
        internal abstract Matrix Add(DiagonalMatrix addend);
        internal abstract Matrix Add(Matrix3By3 addend);
        internal abstract Matrix Add(Matrix6By6 addend);

        /// <summary>
        /// SubtractBy computes this minus the argument, and SubtractFrom computes the argument
        /// minus this. The pair lets either operand be the receiver while keeping the order of the
        /// subtraction.
        /// </summary>
        internal abstract Matrix SubtractBy(Matrix subtrahend);
        internal abstract Matrix SubtractBy(Matrix3By3 subtrahend);
        internal abstract Matrix SubtractBy(Matrix6By6 subtrahend);
        internal abstract Matrix SubtractFrom(DenseMatrix minuend);
        internal abstract Matrix SubtractFrom(DiagonalMatrix minuend);
        internal abstract Matrix SubtractFrom(Matrix3By3 minuend);
        internal abstract Matrix SubtractFrom(Matrix6By6 minuend);

        /// <summary>
        /// PostMultiply computes this times the argument, and PreMultiply computes the argument
        /// times this. The operators use them to keep multiplicand × multiplier whichever operand
        /// receives the call.
        /// </summary>
        internal abstract Matrix PostMultiply(Matrix multiplier);
        internal abstract Matrix PostMultiply(Matrix3By3 multiplier);
        internal abstract Matrix PostMultiply(Matrix6By6 multiplier);
        internal abstract Matrix PreMultiply(DenseMatrix multiplicand);
        internal abstract Matrix PreMultiply(DiagonalMatrix multiplicand);
        internal abstract Matrix PreMultiply(Matrix3By3 multiplicand);
        internal abstract Matrix PreMultiply(Matrix6By6 multiplicand);

        /// <summary>
        /// The element-wise product does not depend on operand order, so callers pass the operands
        /// either way round.
        /// </summary>
        internal abstract Matrix ElementMultiply(Matrix matrix);
        internal abstract Matrix ElementMultiply(DenseMatrix matrix);
        internal abstract Matrix ElementMultiply(DiagonalMatrix matrix);
        internal abstract Matrix ElementMultiply(Matrix3By3 matrix);
        internal abstract Matrix ElementMultiply(Matrix6By6 matrix);

        /// <summary>
        /// In ElementRightDivide this is the dividend, and in ElementLeftDivide this is the
        /// divisor. The operators pick one to keep dividend and divisor in their roles.
        /// </summary>
        internal abstract Matrix ElementRightDivide(Matrix divisor);
        internal abstract Matrix ElementRightDivide(Matrix3By3 divisor);
        internal abstract Matrix ElementRightDivide(Matrix6By6 divisor);
        internal abstract Matrix ElementLeftDivide(DenseMatrix dividend);
        internal abstract Matrix ElementLeftDivide(DiagonalMatrix dividend);
        internal abstract Matrix ElementLeftDivide(Matrix3By3 dividend);
        internal abstract Matrix ElementLeftDivide(Matrix6By6 dividend);
        #endregion

        #region Abstract Methods

        /// <summary>
        /// Transposes a matrix.
        /// </summary>
        /// <returns>
        /// The transposed matrix.
        /// </returns>
        public abstract Matrix Transpose();

        /// <summary>
        /// Multiplies a matrix by a scalar factor.
        /// </summary>
        /// <param name="factor">
        /// The scalar factor by which to multiply the given matrix.
        /// </param>
        /// <returns>
        /// This matrix multiplied by the factor.
        /// </returns>
        public abstract Matrix Multiply(double factor);

        #endregion

        #region Base class abstract definitional overrides

        /// <summary>
        /// This is the derived part of the definition hash; ComputeCurrentDefinitionHashCode
        /// combines it with the row and column counts.
        /// </summary>
        protected abstract int ComputeCurrentDefinitionHashCodeForMatrixDerivedObject();

        /// <summary>
        /// This is called only after the other matrix has been found to have the same row and
        /// column counts, so overrides may rely on equal shapes.
        /// </summary>
        protected abstract bool CheckForSameDefinition(Matrix other);

        protected abstract void EnumerateDependenciesOfMatrixDerivedObject(DependencyEnumerator enumerator);

        /// <summary>
        /// Gets the number of rows in this matrix.
        /// </summary>
        public int RowDimension => m_rowDimension;

        /// <summary>
        /// Gets the number of columns in this matrix.
        /// </summary>
        public int ColumnDimension => m_columnDimension;

        #endregion
        #region Constructors

        /// <summary>
        /// Constructs a matrix with the given row and column dimensions.
        /// </summary>
        /// <param name="rowDimension">
        /// The dimension of the rows, or the number of rows that this matrix will contain.
        /// </param>
        /// <param name="columnDimension">
        /// The dimension of the columns, or the number of columns that this matrix will contain.
        /// </param>
        /// <exception cref="ArgumentOutOfRangeException">
        /// <paramref name="rowDimension"/> is less than zero.
        /// </exception>
        /// <exception cref="ArgumentOutOfRangeException">
        /// <paramref name="columnDimension"/> is less than zero.
        /// </exception>
        public Matrix(int rowDimension, int columnDimension)
        {
            // Zero is accepted for either dimension; only negative values throw, so 0×0 and 0×n
            // matrices can be built.
            if (rowDimension < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(rowDimension), CoreLocalization.ValueMustBeGreaterThanZero);
            }

            if (columnDimension < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(columnDimension), 
                                                      CoreLocalization.ValueMustBeGreaterThanZero);
            }

            // The dimensions are set only in the constructors, and every range check in this class
            // is taken against them.
            m_rowDimension = rowDimension;
            m_columnDimension = columnDimension;
        }

        /// <summary>
        /// Initializes a new instance as a copy of an existing instance.
        /// </summary>
        /// <param name="existingInstance">The existing instance to copy.</param>
        /// <param name="context">
        /// A <see cref="CopyContext"/> that controls the depth of the copy.
        /// </param>
        protected Matrix(Matrix existingInstance, CopyContext context)
            : base(existingInstance, context)
        {
            // Only the shape is carried over here; element storage belongs to the derived class.
            m_rowDimension = existingInstance.m_rowDimension;
            m_columnDimension = existingInstance.m_columnDimension;
        }

        #endregion

        #region Public Non-Static Non-Abstract Methods

        /// <summary>
        /// Returns a frozen copy of this matrix.
        /// </summary>
        /// <returns>
        /// If this matrix is Frozen, returns this matrix, otherwise, a frozen copy
        /// of this matrix.
        /// </returns>
        public Matrix GetFrozenCopy()
        {
            // An already frozen matrix is returned as is, so the caller may receive this very
            // instance rather than a copy.
            if (IsFrozen)
            {
                return this;
            }

            // The copy gets a fresh CopyContext. Only the copy is frozen, and this matrix keeps
            // its current state.
            Matrix result = (Matrix)Clone(new CopyContext());

            result.Freeze();

            return result;
        }

        /// <summary>
        /// Determines if the elements of a matrix are equal to the elements of another matrix, 
        /// within the specified epsilon.
        /// </summary>
        /// <param name="other">The matrix to compare.</param>
        /// <param name="epsilon">The maximum "distance" between all 
        /// elements of both matrices that would signify equality.</param>
        /// <returns>
        /// True if both matrices are equal within the given epsilon, false otherwise.
        /// </returns>
        public bool EqualsEpsilon(Matrix other, double epsilon)
        {
            // A null argument or a shape mismatch gives false without reading any element. Two
            // matrices of the same shape with no elements give true for any epsilon.
            bool returnValue = other != null && RowDimension == other.RowDimension && ColumnDimension == other.ColumnDimension;

            for (int i = 0; returnValue && i < RowDimension; i++)
            {
                for (int j = 0; returnValue && j < ColumnDimension; j++)
                {
                    // The comparison is strict, so a difference exactly equal to epsilon counts as
                    // unequal. Epsilon 1e-9 rejects a difference of exactly 1e-9, and epsilon 0 or
                    // less makes every non-empty pair unequal. A NaN on either side makes the
                    // difference NaN, and NaN < epsilon is false, so such matrices are never equal
                    // here. The loop conditions stop at the first failing element.
                    returnValue = Math.Abs(this[i, j] - other[i, j]) < epsilon;
                }
            }

            return returnValue;
        }

        /// <summary>
        /// Returns a matrix as a sub matrix of this matrix.
        /// </summary>
        /// <param name="firstRow">
        /// The beginning row index of this matrix.
        /// </param>
        /// <param name="numberOfRows">
        /// The number of rows to include in the sub matrix that will
        /// be constructed starting from the first row parameter.
        /// </param>
        /// <param name="firstColumn">
        /// The beginning column index of this matrix.
        /// </param>
        /// <param name="numberOfColumns">
        /// The number of columns to include in the sub matrix that will
        /// be constructed starting from the first column parameter.
        /// </param>
        /// <returns>
        /// The extracted sub matrix.
        /// </returns>
        /// <exception cref="ArgumentOutOfRangeException">
        /// <paramref name="numberOfRows"/> is less than zero.
        /// </exception>
        /// <exception cref="ArgumentOutOfRangeException">
        /// <paramref name="numberOfColumns"/> is less than zero.
        /// </exception>
        /// <remarks>
        /// firstRow, and firstColumn must be valid indices of
        /// rows and columns in this matrix, indices that are after firstRow in the matrix
        /// will be included in the returned sub matrix.
        /// </remarks>
        public Matrix GetMatrix(int firstRow, int numberOfRows, int firstColumn, int numberOfColumns)
        {
            // Only the counts are checked before the result is built with them. Start indices and
            // ranges are checked by the overload that fills it.
            if (numberOfRows < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(numberOfRows), CoreLocalization.NumberOfRowsCannotBeNegative);
            }

            if (numberOfColumns < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(numberOfColumns), CoreLocalization.NumberOfColumnsCannotBeNegative);
            }

            // The result is always a DenseMatrix, whatever the runtime type of this matrix.
            DenseMatrix result = new DenseMatrix(numberOfRows, numberOfColumns);

            GetMatrix(firstRow, numberOfRows, firstColumn, numberOfColumns, result);

            return result;
        }

        /// <summary>
        /// Sets the values in the destination matrix, as a sub matrix of this matrix.
        /// </summary>
        /// <param name="firstRow">
        /// The beginning row index of this matrix.
        /// </param>
        /// <param name="numberOfRows">
        /// The number of rows to include in the sub matrix that will
        /// be constructed starting from the first row parameter.
        /// </param>
        /// <param name="firstColumn">
        /// The beginning column index of this matrix.
        /// </param>
        /// <param name="numberOfColumns">
        /// The number of columns to include in the sub matrix that will
        /// be constructed starting from the first column parameter.
        /// </param>
        /// <param name="destination">
        /// The matrix that will contain the extracted sub matrix.
        /// </param>
        /// <exception cref="ArgumentOutOfRangeException">
        /// <paramref name="numberOfRows"/> is less than zero.
        /// </exception>
        /// <exception cref="ArgumentOutOfRangeException">
        /// <paramref name="firstRow"/> is less than zero.
        /// </exception>
        /// <exception cref="ArgumentOutOfRangeException">
        /// <paramref name="firstRow"/> plus <paramref name="numberOfRows"/> exceeds the row dimension of this matrix.
        /// </exception>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="destination"/> is null.
        /// </exception>
        /// <exception cref="InvalidOperationException">
        /// The row dimension of the <paramref name="destination"/> is not equal to <paramref name="numberOfRows"/>.
        /// </exception>
        /// <exception cref="ArgumentOutOfRangeException">
        /// <paramref name="numberOfColumns"/> is less than zero.
        /// </exception>
        /// <exception cref="ArgumentOutOfRangeException">
        /// <paramref name="firstColumn"/> is less than zero.
        /// </exception>
        /// <exception cref="ArgumentOutOfRangeException">
        /// <paramref name="firstColumn"/> plus <paramref name="numberOfColumns"/> exceeds the column dimension of this matrix.
        /// </exception>
        /// <exception cref="InvalidOperationException">
        /// The column dimension of the <paramref name="destination"/> is not equal to <paramref name="numberOfColumns"/>.
        /// </exception>
        /// <remarks>
        /// firstRow, and firstColumn must be valid indices of
        /// rows and columns in this matrix, indices that are after firstRow in the matrix
        /// will be included in the returned sub matrix.
        /// </remarks>
        public void GetMatrix(int firstRow, int numberOfRows, int firstColumn, int numberOfColumns, Matrix destination)
        {
            // The checks run in a fixed order: row arguments first, then the destination null test
            // and row count, then the column arguments. When several arguments are bad, the
            // exception reports the first one in this order.
            if (numberOfRows < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(numberOfRows), CoreLocalization.NumberOfRowsCannotBeNegative);
            }

            if (firstRow < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(firstRow), CoreLocalization.ValueMustBeGreaterThanZero);
            }

            // The sum may equal RowDimension. On a 4-row matrix, firstRow 1 with numberOfRows 3
            // reaches the last row, while numberOfRows 4 throws. With numberOfRows 0, firstRow may
            // be 4 itself, and nothing is copied.
            if (firstRow + numberOfRows > m_rowDimension)
            {
                throw new ArgumentOutOfRangeException(CoreLocalization.FirstRowPlusNumberOfRowsCannotExceedRowDimension);
            }

            if (destination == null)
            {
                throw new ArgumentNullException(nameof(destination));
            }

            // The destination must already have exactly the requested shape; it is not resized.
            if (destination.RowDimension != numberOfRows)
            {
                throw new InvalidOperationException(String.Format(System.Globalization.CultureInfo.CurrentCulture, 
                                                                  CoreLocalization.GivenMatrixHasInvalidRowDimension, 
                                                                  nameof(destination)));
            }

            if (numberOfColumns < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(numberOfColumns), CoreLocalization.NumberOfColumnsCannotBeNegative);
            }

            if (firstColumn < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(firstColumn), CoreLocalization.ValueMustBeGreaterThanZero);
            }

            // The same bound applies to columns. firstColumn may equal ColumnDimension only when
            // numberOfColumns is 0.
            if (firstColumn + numberOfColumns > m_columnDimension)
            {
                throw new ArgumentOutOfRangeException(CoreLocalization.FirstColumnPlusNumberOfColumnsCannotExceedColumnDimension);
            }

            if (destination.ColumnDimension != numberOfColumns)
            {
                throw new InvalidOperationException(String.Format(System.Globalization.CultureInfo.CurrentCulture, 
                                                                  CoreLocalization.GivenMatrixHasInvalidColumnDimension, 
                                                                  nameof(destination)));
            }

            // Source indices advance alongside destination indices, so destination[r, c] receives
            // this[firstRow + r, firstColumn + c]. For example, firstRow 1 with firstColumn 2 puts
            // this[1, 2] into destination[0, 0] and this[2, 3] into destination[1, 1].
            int currentRow = firstRow;

            for (int row = 0; row < numberOfRows; row++)
            {
                int currentColumn = firstColumn;

                for (int column = 0; column < numberOfColumns; column++)
                {
                    // An element is written only when its value differs, so an element that
                    // already holds the source value is never passed to the indexer setter. The
                    // comparison uses IEEE equality. A NaN source compares unequal to everything
                    // and is always written. -0.0 equals 0.0, so a destination holding 0.0 keeps
                    // its sign when the source is -0.0.
                    if (destination[row, column] != this[currentRow, currentColumn])
                    {
                        destination[row, column] = this[currentRow, currentColumn];
                    }

                    currentColumn++;
                }

                currentRow++;
            }
        }

        /// <summary>
        /// Returns a matrix as a sub matrix of this matrix.
        /// </summary>
        /// <param name="rowArray">
        /// An array of indices of rows in this matrix.
        /// </param>
        /// <param name="firstColumn">
        /// The beginning column index of this matrix.
        /// </param>
        /// <param name="numberOfColumns">
        /// The number of columns to include in the sub matrix that will
        /// be constructed starting from the first column parameter.
        /// </param>
        /// <returns>
        /// The extracted sub matrix.
        /// </returns>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="rowArray"/> is null.
        /// </exception>
        /// <exception cref="ArgumentOutOfRangeException">
        /// <paramref name="numberOfColumns"/> is less than zero.
        /// </exception>
        /// <remarks>
        /// The rows to be extracted are specified in <paramref name="rowArray"/>.
        /// <para/>
        /// firstColumn must be a valid column index of
        /// this matrix, indices that are after firstColumn in the matrix
        /// will be included in the returned sub matrix.
        /// </remarks>
        public Matrix GetMatrix(int[] rowArray, int firstColumn, int numberOfColumns)
        {
            if (rowArray == null)
            {
                throw new ArgumentNullException(nameof(rowArray));
            }

            if (numberOfColumns < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(numberOfColumns), CoreLocalization.NumberOfColumnsCannotBeNegative);
            }

            // The row count follows the array length, so an empty rowArray gives a result with no
            // rows. Entries are validated only in the filling overload.
            DenseMatrix result = new DenseMatrix(rowArray.Length, numberOfColumns);

            GetMatrix(rowArray, firstColumn, numberOfColumns, result);

            return result;
        }

        /// <summary>
        /// Returns a matrix as a sub matrix of this matrix.
        /// </summary>
        /// <param name="rowArray">
        /// An array of indices of rows in this matrix.
        /// </param>
        /// <param name="firstColumn">
        /// The beginning column index of this matrix.
        /// </param>
        /// <param name="numberOfColumns">
        /// The number of columns to include in the sub matrix that will
        /// be constructed starting from the first column parameter.
        /// </param>
        /// <param name="destination">
        /// The destination matrix that will contain the sub matrix.
        /// </param>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="rowArray"/> is null.
        /// </exception>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="destination"/> is null.
        /// </exception>
        /// <exception cref="InvalidOperationException">
        /// The row dimension of the <paramref name="destination"/> is not equal to the length of the <paramref name="rowArray"/>.
        /// </exception>
        /// <exception cref="ArgumentOutOfRangeException">
        /// <paramref name="numberOfColumns"/> is less than zero.
        /// </exception>
        /// <exception cref="ArgumentOutOfRangeException">
        /// <paramref name="firstColumn"/> plus <paramref name="numberOfColumns"/> exceeds the column dimension of this matrix.
        /// </exception>
        /// <exception cref="InvalidOperationException">
        /// The column dimension of the <paramref name="destination"/> is not equal to <paramref name="numberOfColumns"/>.
        /// </exception>
        /// <remarks>
        /// The rows to be extracted are specified in <paramref name="rowArray"/>.
        /// <para/>
        /// firstColumn must be a valid column index of
        /// this matrix, indices that are after firstColumn in the matrix
        /// will be included in the returned sub matrix.
        /// </remarks>
        public void GetMatrix(int[] rowArray, int firstColumn, int numberOfColumns, Matrix destination)
        {
            if (rowArray == null)
            {
                throw new ArgumentNullException(nameof(rowArray));
            }

            if (destination == null)
            {
                throw new ArgumentNullException(nameof(destination));
            }

            // The destination must have one row for each entry of rowArray, not one for each
            // distinct row index.
            if (destination.RowDimension != rowArray.Length)
            {
                throw new InvalidOperationException(String.Format(System.Globalization.CultureInfo.CurrentCulture, 
                                                                  CoreLocalization.GivenMatrixHasInvalidRowDimension, 
                                                                  nameof(destination)));
            }

            if (numberOfColumns < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(numberOfColumns), CoreLocalization.NumberOfColumnsCannotBeNegative);
            }

            if (firstColumn < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(firstColumn), CoreLocalization.ValueMustBeGreaterThanZero);
            }

            if (firstColumn + numberOfColumns > m_columnDimension)
            {
                throw new ArgumentOutOfRangeException(CoreLocalization.FirstColumnPlusNumberOfColumnsCannotExceedColumnDimension);
            }

            if (destination.ColumnDimension != numberOfColumns)
            {
                throw new InvalidOperationException(String.Format(System.Globalization.CultureInfo.CurrentCulture,
                                                                  CoreLocalization.GivenMatrixHasInvalidColumnDimension,
                                                                  nameof(destination)));
            }

            // Each row index is validated just before its row is copied. A negative or too-large
            // entry therefore throws after the earlier destination rows have been written.
            for (int row = 0; row < rowArray.Length; row++)
            {
                // Entries may repeat and come in any order. Destination row k takes source row
                // rowArray[k], so rowArray {2, 0, 2} fills destination rows 0 and 2 from source
                // row 2 and destination row 1 from source row 0.
                int currentRow = rowArray[row];

                if (currentRow < 0)
                {
                    throw new InvalidOperationException(String.Format(System.Globalization.CultureInfo.CurrentCulture, 
                                                                      CoreLocalization.ArrayContainsValuesLessThanZero, 
                                                                      nameof(rowArray)));
                }

                if (currentRow >= m_rowDimension)
                {
                    throw new InvalidOperationException(String.Format(System.Globalization.CultureInfo.CurrentCulture, 
                                                                      CoreLocalization.ArrayContainsValuesLargerThanDimension, 
                                                                      nameof(rowArray)));
                }

                // Columns are contiguous from firstColumn for every selected row.
                int currentColumn = firstColumn;

                for (int column = 0; column < numberOfColumns; column++)
                {
                    if (destination[row, column] != this[currentRow, currentColumn])
                    {
                        destination[row, column] = this[currentRow, currentColumn];
                    }

                    currentColumn++;
                }
            }
        }

        /// <summary>
        /// Returns a matrix as a sub matrix of this matrix.
        /// </summary>
        /// <param name="firstRow">
        /// The beginning row index of this matrix.
        /// </param>
        /// <param name="numberOfRows">
        /// The number of rows to include in the sub matrix that will
        /// be constructed starting from the first row parameter.
        /// </param>
        /// <param name="columnArray">
        /// An array of indices of columns in this matrix.
        /// </param>
        /// <returns>
        /// The extracted sub matrix.
        /// </returns>
        /// <exception cref="ArgumentOutOfRangeException">
        /// <paramref name="numberOfRows"/> is less than zero.
        /// </exception>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="columnArray"/> is null.
        /// </exception>
        /// <remarks>
        /// firstRow must be a valid row index of
        /// this matrix, indices that are after firstRow in the matrix
        /// will be included in the returned sub matrix.
        /// <para/>
        /// The columns to be extracted are specified in <paramref name="columnArray"/>.
        /// </remarks>
        public Matrix GetMatrix(int firstRow, int numberOfRows, int[] columnArray)
        {
            if (numberOfRows < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(numberOfRows), CoreLocalization.NumberOfRowsCannotBeNegative);
            }

            if (columnArray == null)
            {
                throw new ArgumentNullException(nameof(columnArray));
            }

            // The column count follows the array length. Index checks on columnArray happen in the
            // filling overload.
            DenseMatrix result = new DenseMatrix(numberOfRows, columnArray.Length);

            GetMatrix(firstRow, numberOfRows, columnArray, result);

            return result;
        }

        /// <summary>
        /// Returns a matrix as a sub matrix of this matrix.
        /// </summary>
        /// <param name="firstRow">
        /// The beginning row index of this matrix.
        /// </param>
        /// <param name="numberOfRows">
        /// The number of rows to include in the sub matrix that will
        /// be constructed starting from the first row parameter.
        /// </param>
        /// <param name="columnArray">
        /// An array of indices of columns in this matrix.
        /// </param>
        /// <param name="destination">
        /// The destination matrix that will contain the sub matrix.
        /// </param>
        /// <exception cref="ArgumentOutOfRangeException">
        /// <paramref name="numberOfRows"/> is less than zero.
        /// </exception>
        /// <exception cref="ArgumentOutOfRangeException">
        /// <paramref name="firstRow"/> is less than zero.
        /// </exception>
        /// <exception cref="ArgumentOutOfRangeException">
        /// <paramref name="firstRow"/> plus <paramref name="numberOfRows"/>
        /// exceeds the row dimension of this matrix.
        /// </exception>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="destination"/> is null.
        /// </exception>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="columnArray"/> is null.
        /// </exception>
        /// <exception cref="InvalidOperationException">
        /// The row dimension of the <paramref name="destination"/> is not equal to <paramref name="numberOfRows"/>.
        /// </exception>
        /// <exception cref="InvalidOperationException">
        /// The column dimension of the <paramref name="destination"/> is not equal to the length of the <paramref name="columnArray"/>.
        /// </exception>
        /// <remarks>
        /// firstRow must be a valid row index of
        /// this matrix, indices that are after firstRow in the matrix
        /// will be included in the returned sub matrix.
        /// <para/>
        /// The columns to be extracted are specified in <paramref name="columnArray"/>.
        /// </remarks>
        public void GetMatrix(int firstRow, int numberOfRows, int[] columnArray, Matrix destination)
        {
            if (numberOfRows < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(numberOfRows), CoreLocalization.NumberOfRowsCannotBeNegative);
            }

            if (destination == null)
            {
                throw new ArgumentNullException(nameof(destination));
            }

            if (firstRow < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(firstRow), CoreLocalization.ValueMustBeGreaterThanZero);
            }

            if (firstRow + numberOfRows > m_rowDimension)
            {
                throw new ArgumentOutOfRangeException(CoreLocalization.FirstRowPlusNumberOfRowsCannotExceedRowDimension);
            }

            if (destination.RowDimension != numberOfRows)
            {
                throw new InvalidOperationException(String.Format(System.Globalization.CultureInfo.CurrentCulture,
                                                                  CoreLocalization.GivenMatrixHasInvalidRowDimension,
                                                                  nameof(destination)));
            }

            if (columnArray == null)
            {
                throw new ArgumentNullException(nameof(columnArray));
            }

            // The destination must have one column for each entry of columnArray, duplicates
            // included.
            if (destination.ColumnDimension != columnArray.Length)
            {
                throw new InvalidOperationException(String.Format(System.Globalization.CultureInfo.CurrentCulture,
                                                                  CoreLocalization.GivenMatrixHasInvalidColumnDimension,
                                                                  nameof(destination)));
            }

            // The loop runs column by column, and each column index is validated just before that
            // column is copied. A bad entry throws after the earlier destination columns have been
            // written.
            for (int column = 0; column < columnArray.Length; column++)
            {
                int currentColumn = columnArray[column];

                if (currentColumn < 0)
                {
                    throw new InvalidOperationException(String.Format(System.Globalization.CultureInfo.CurrentCulture, 
                                                                      CoreLocalization.ArrayContainsValuesLessThanZero, 
                                                                      nameof(columnArray)));
                }

                if (currentColumn >= m_columnDimension)
                {
                    throw new InvalidOperationException(String.Format(System.Globalization.CultureInfo.CurrentCulture, 
                                                                      CoreLocalization.ArrayContainsValuesLargerThanDimension, 
                                                                      nameof(columnArray)));
                }

                // Within a column, rows run contiguously, so destination[r, column] receives
                // this[firstRow + r, columnArray[column]].
                int currentRow = firstRow;

                for (int row = 0; row < numberOfRows; row++)
                {
                    if (destination[row, column] != this[currentRow, currentColumn])
                    {
                        destination[row, column] = this[currentRow, currentColumn];
                    }

                    currentRow++;
                }
            }
        }

        /// <summary>
        /// Returns a matrix as a sub matrix of this matrix.
        /// </summary>
        /// <param name="rowArray">
        /// An array of indices of rows in this matrix.
        /// </param>
        /// <param name="columnArray">
        /// An array of indices of columns in this matrix.
        /// </param>
        /// <returns>
        /// The extracted sub matrix.
        /// </returns>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="rowArray"/> is null.
        /// </exception>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="columnArray"/> is null.
        /// </exception>
        /// <remarks>
        /// The rows to be extracted are specified in <paramref name="rowArray"/>.
        /// <para/>
        /// The columns to be extracted are specified in <paramref name="columnArray"/>.
        /// </remarks>
        public Matrix GetMatrix(int[] rowArray, int[] columnArray)
        {
            if (rowArray == null)
            {
                throw new ArgumentNullException(nameof(rowArray));
            }

            if (columnArray == null)
            {
                throw new ArgumentNullException(nameof(columnArray));
            }

            // An empty array on either side gives a result with no rows or no columns, and nothing
            // is copied.
            DenseMatrix result = new DenseMatrix(rowArray.Length, columnArray.Length);

            GetMatrix(rowArray, columnArray, result);

            return result;
        }

        /// <summary>
        /// Sets the values of the given destination matrix as an extracted sub 
        /// matrix of this matrix.
        /// </summary>
        /// <param name="rowArray">
        /// An array of indices of rows in this matrix.
        /// </param>
        /// <param name="columnArray">
        /// An array of indices of columns in this matrix.
        /// </param>
        /// <param name="destination">The matrix into which the values of the sub matrix are placed.</param>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="rowArray"/> is null.
        /// </exception>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="destination"/> is null.
        /// </exception>
        /// <exception cref="InvalidOperationException">
        /// The row dimension of the <paramref name="destination"/> is not equal to the length of the <paramref name="rowArray"/>.
        /// </exception>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="columnArray"/> is null.
        /// </exception>
        /// <exception cref="InvalidOperationException">
        /// The column dimension of the <paramref name="destination"/> is not equal to the length of the <paramref name="columnArray"/>.
        /// </exception>
        /// <remarks>
        /// The rows to be extracted are specified in <paramref name="rowArray"/>.
        /// <para/>
        /// The columns to be extracted are specified in <paramref name="columnArray"/>.
        /// </remarks>
        public void GetMatrix(int[] rowArray, int[] columnArray, Matrix destination)
        {
            if (rowArray == null)
            {
                throw new ArgumentNullException(nameof(rowArray));
            }

            if (destination == null)
            {
                throw new ArgumentNullException(nameof(destination));
            }

            if (destination.RowDimension != rowArray.Length)
            {
                throw new InvalidOperationException(String.Format(System.Globalization.CultureInfo.CurrentCulture,
                                                                  CoreLocalization.GivenMatrixHasInvalidRowDimension,
                                                                  nameof(destination)));
            }

            if (columnArray == null)
            {
                throw new ArgumentNullException(nameof(columnArray));
            }

            if (destination.ColumnDimension != columnArray.Length)
            {
                throw new InvalidOperationException(String.Format(System.Globalization.CultureInfo.CurrentCulture,
                                                                  CoreLocalization.GivenMatrixHasInvalidColumnDimension,
                                                                  nameof(destination)));
            }
            
            // All column indices are validated before the row loop, so a bad column entry throws
            // with the destination untouched. A bad row entry is found only when its turn comes,
            // after the earlier destination rows are already written.
            for (int col = 0; col < columnArray.Length; col++)
            {
                if (columnArray[col] < 0)
                {
                    throw new InvalidOperationException(String.Format(System.Globalization.CultureInfo.CurrentCulture,
                                                                      CoreLocalization.ArrayContainsValuesLessThanZero,
                                                                      nameof(columnArray)));
                }

                if (columnArray[col] >= m_columnDimension)
                {
                    throw new InvalidOperationException(String.Format(System.Globalization.CultureInfo.CurrentCulture, 
                                                                      CoreLocalization.ArrayContainsValuesLargerThanDimension, 
                                                                      nameof(columnArray)));
                }
            }

            for (int row = 0; row < rowArray.Length; row++)
            {
                int currentRow = rowArray[row];

                if (currentRow < 0)
                {
                    throw new InvalidOperationException(String.Format(System.Globalization.CultureInfo.CurrentCulture,
                                                                      CoreLocalization.ArrayContainsValuesLessThanZero,
                                                                      nameof(rowArray)));
                }

                if (currentRow >= m_rowDimension)
                {
                    throw new InvalidOperationException(String.Format(System.Globalization.CultureInfo.CurrentCulture,
                                                                      CoreLocalization.ArrayContainsValuesLargerThanDimension,
                                                                      nameof(rowArray)));
                }

                for (int col = 0; col < columnArray.Length; col++)
                {
                    // destination[row, col] receives this[rowArray[row], columnArray[col]].
                    // Indices may repeat and come in any order. For example, rowArray {1, 3} with
                    // columnArray {0, 0} gives a 2×2 result whose two columns both hold this[1, 0]
                    // and this[3, 0].
                    if (destination[row, col] != this[currentRow, columnArray[col]])
                    {
                        destination[row, col] = this[currentRow, columnArray[col]];
                    }
                }
            }
        }

        /// <summary>
        /// Sets the values of the sub matrix of this matrix to the values
        /// contained in the given origin matrix.
        /// </summary>
        /// <param name="firstRow">
        /// The beginning row index of this matrix.
        /// </param>
        /// <param name="numberOfRows">
        /// The number of rows to include in the sub matrix that will
        /// be constructed starting from the first row parameter.
        /// </param>
        /// <param name="firstColumn">
        /// The beginning column index of this matrix.
        /// </param>
        /// <param name="numberOfColumns">
        /// The number of columns to include in the sub matrix that will
        /// be constructed starting from the first column parameter.
        /// </param>
        /// <param name="origin">The matrix from which to set the sub matrix.</param>
        /// <exception cref="ArgumentOutOfRangeException">
        /// <paramref name="numberOfRows"/> is less than zero.
        /// </exception>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="origin"/> is null.
        /// </exception>
        /// <exception cref="InvalidOperationException">
        /// The row dimension of the <paramref name="origin"/> is not equal to <paramref name="numberOfRows"/>.
        /// </exception>
        /// <exception cref="ArgumentOutOfRangeException">
        /// <paramref name="firstRow"/> is less than zero.
        /// </exception>
        /// <exception cref="ArgumentOutOfRangeException">
        /// <paramref name="firstRow"/> plus <paramref name="numberOfRows"/>
        /// exceeds the row dimension of this matrix.
        /// </exception>
        /// <exception cref="ArgumentOutOfRangeException">
        /// <paramref name="numberOfColumns"/> is less than zero.
        /// </exception>
        /// <exception cref="ArgumentOutOfRangeException">
        /// <paramref name="firstColumn"/> is less than zero.
        /// </exception>
        /// <exception cref="ArgumentOutOfRangeException">
        /// <paramref name="firstColumn"/> plus <paramref name="numberOfColumns"/>
        /// exceeds the column dimension of this matrix.
        /// </exception>
        /// <exception cref="InvalidOperationException">
        /// The column dimension of the <paramref name="origin"/> is not equal to <paramref name="numberOfColumns"/>.
        /// </exception>
        /// <remarks>
        /// firstRow, and firstColumn must be valid rows and column
        /// indices of this matrix, indices that are after firstRow and firstColumn in 
        /// the matrix will be included in the set sub matrix.
        /// </remarks>
        public void SetMatrix(int firstRow, int numberOfRows, int firstColumn, int numberOfColumns, Matrix origin)
        {
            // Checks run in a fixed order: the row count, origin null, the origin row count, the
            // row range, then the column arguments. The first failing check decides which
            // exception the caller sees.
            if (numberOfRows < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(numberOfRows), CoreLocalization.NumberOfRowsCannotBeNegative);
            }

            if (origin == null)
            {
                throw new ArgumentNullException(nameof(origin));
            }

            if (origin.RowDimension != numberOfRows)
            {
                throw new InvalidOperationException(String.Format(System.Globalization.CultureInfo.CurrentCulture,
                                                                  CoreLocalization.GivenMatrixHasInvalidRowDimension,
                                                                  nameof(origin)));
            }

            if (firstRow < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(firstRow), CoreLocalization.ValueMustBeGreaterThanZero);
            }

            // numberOfRows 0 with firstRow equal to RowDimension passes this check and sets
            // nothing.
            if (firstRow + numberOfRows > m_rowDimension)
            {
                throw new ArgumentOutOfRangeException(CoreLocalization.FirstRowPlusNumberOfRowsCannotExceedRowDimension);
            }

            if (numberOfColumns < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(numberOfColumns), CoreLocalization.NumberOfColumnsCannotBeNegative);
            }

            if (firstColumn < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(firstColumn), CoreLocalization.ValueMustBeGreaterThanZero);
            }

            if (firstColumn + numberOfColumns > m_columnDimension)
            {
                throw new ArgumentOutOfRangeException(CoreLocalization.FirstColumnPlusNumberOfColumnsCannotExceedColumnDimension);
            }

            if (origin.ColumnDimension != numberOfColumns)
            {
                throw new InvalidOperationException(String.Format(System.Globalization.CultureInfo.CurrentCulture,
                                                                  CoreLocalization.GivenMatrixHasInvalidColumnDimension,
                                                                  nameof(origin)));
            }

            // this[firstRow + r, firstColumn + c] receives origin[r, c]. Because origin must match
            // the block exactly, origin can only be this matrix when the block is the whole matrix
            // at offset 0. In that case each element is compared with itself and nothing changes.
            int currentRow = firstRow;

            for (int row = 0; row < numberOfRows; row++)
            {
                int currentColumn = firstColumn;

                for (int column = 0; column < numberOfColumns; column++)
                {
                    if (this[currentRow, currentColumn] != origin[row, column])
                    {
                        this[currentRow, currentColumn] = origin[row, column];
                    }

                    currentColumn++;
                }

                currentRow++;
            }
        }

        /// <summary>
        /// Sets the values of the sub matrix of this matrix to the values
        /// contained in the given origin matrix.
        /// </summary>
        /// <param name="rowArray">An array of row indices of the matrix referenced by origin.</param>
        /// <param name="firstColumn"> The beginning column index of this matrix. </param>
        /// <param name="numberOfColumns">
        /// The number of columns to include in the sub matrix that will
        /// be constructed starting from the first column parameter.
        /// </param>
        /// <param name="origin">The matrix from which to set the sub matrix.</param>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="rowArray"/> is null.
        /// </exception>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="origin"/> is null.
        /// </exception>
        /// <exception cref="InvalidOperationException">
        /// <paramref name="rowArray"/> length is not equal to the row dimension of <paramref name="origin"/>.
        /// </exception>
        /// <exception cref="ArgumentOutOfRangeException">
        /// <paramref name="numberOfColumns"/> is less than zero.
        /// </exception>
        /// <exception cref="ArgumentOutOfRangeException">
        /// <paramref name="firstColumn"/> is less than zero.
        /// </exception>
        /// <exception cref="ArgumentOutOfRangeException">
        /// <paramref name="firstColumn"/> plus <paramref name="numberOfColumns"/>
        /// exceeds the column dimension of this matrix.
        /// </exception>
        /// <exception cref="InvalidOperationException">
        /// The column dimension of the <paramref name="origin"/> is not equal to <paramref name="numberOfColumns"/>.
        /// </exception>
        /// <remarks>
        /// firstColumn must be a valid column index of
        /// this matrix, indices that are after firstColumn in 
        /// the matrix will be included in the set sub matrix.  The given indices in rowArray
        /// specify which rows specified by this matrix will be set.
        /// </remarks>
        public void SetMatrix(int[] rowArray, int firstColumn, int numberOfColumns, Matrix origin)
        {
            if (rowArray == null)
            {
                throw new ArgumentNullException(nameof(rowArray));
            }

            if (origin == null)
            {
                throw new ArgumentNullException(nameof(origin));
            }

            // The row count of origin must equal the number of listed rows; origin row i goes to
            // this row rowArray[i].
            if (origin.RowDimension != rowArray.Length)
            {
                throw new InvalidOperationException(String.Format(System.Globalization.CultureInfo.CurrentCulture, 
                                                                  CoreLocalization.GivenMatrixHasInvalidRowDimension, 
                                                                  nameof(origin)));
            }

            if (numberOfColumns < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(numberOfColumns), CoreLocalization.NumberOfColumnsCannotBeNegative);
            }

            if (firstColumn < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(firstColumn), CoreLocalization.ValueMustBeGreaterThanZero);
            }

            if (firstColumn + numberOfColumns > m_columnDimension)
            {
                throw new ArgumentOutOfRangeException(CoreLocalization.FirstColumnPlusNumberOfColumnsCannotExceedColumnDimension);
            }

            if (origin.ColumnDimension != numberOfColumns)
            {
                throw new InvalidOperationException(String.Format(System.Globalization.CultureInfo.CurrentCulture,
                                                                  CoreLocalization.GivenMatrixHasInvalidColumnDimension,
                                                                  nameof(origin)));
            }

            // Each row index is validated when its turn comes, so a bad entry throws after the
            // earlier rows of this matrix have been overwritten. A repeated index writes the same
            // row more than once, and the last write wins. With rowArray {0, 0}, row 0 first takes
            // origin row 0 and then origin row 1.
            for (int i = 0; i < rowArray.Length; i++)
            {
                int currentRow = rowArray[i];

                if (currentRow < 0)
                {
                    throw new InvalidOperationException(String.Format(System.Globalization.CultureInfo.CurrentCulture, 
                                                                      CoreLocalization.ArrayContainsValuesLessThanZero, 
                                                                      nameof(rowArray)));
                }

                if (currentRow >= m_rowDimension)
                {
                    throw new InvalidOperationException(String.Format(System.Globalization.CultureInfo.CurrentCulture, 
                                                                      CoreLocalization.ArrayContainsValuesLargerThanDimension, 
                                                                      nameof(rowArray)));
                }

                int currentColumn = firstColumn;

                for (int column = 0; column < numberOfColumns; column++)
                {
                    // This uses the same write-only-on-change rule as the other copies. A NaN from
                    // origin is always written, and a signed zero is not replaced by the opposite
                    // sign.
                    if (this[currentRow, currentColumn] != origin[i, column])
                    {
                        this[currentRow, currentColumn] = origin[i, column];
                    }

                    currentColumn++;
                }
            }
        }

        /// <summary>
        /// Sets the values of the given destination matrix to the values
        /// contained in the given origin matrix.
        /// </summary>
        /// <param name="firstRow">
        /// The beginning row index of this matrix.
        /// </param>
        /// <param name="numberOfRows">
        /// The number of rows to include in the sub matrix that will
        /// be constructed starting from the first row parameter.
        /// </param>
        /// <param name="columnArray">
        /// An array of column indices of the matrix referenced by origin.
        /// </param>
        /// <param name="origin">The matrix from which to set this matrix.</param>
        /// <exception cref="ArgumentOutOfRangeException">
        /// <paramref name="numberOfRows"/> is less than zero.
        /// </exception>
        /// <exception cref="ArgumentOutOfRangeException">
        /// <paramref name="firstRow"/> is less than zero.
        /// </exception>
        /// <exception cref="ArgumentOutOfRangeException">
        /// <paramref name="firstRow"/> plus <paramref name="numberOfRows"/>
        /// exceeds the row dimension of this matrix.
        /// </exception>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="columnArray"/> is null.
        /// </exception>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="origin"/> is null.
        /// </exception>
        /// <exception cref="InvalidOperationException">
        /// The row dimension of the <paramref name="origin"/> is not equal to <paramref name="numberOfRows"/>.
        /// </exception>
        /// <exception cref="InvalidOperationException">
        /// The column dimension of the <paramref name="origin"/> is not equal to the length of the <paramref name="columnArray"/>.
        /// </exception>
        /// <exception cref="ArgumentOutOfRangeException">
        /// <paramref name="firstRow"/> is less than zero.
        /// </exception>
        /// <remarks>
        /// firstRow, and firstColumn must be valid rows and column
        /// indices of this matrix, indices that are after firstRow and firstColumn in 
        /// the matrix will be included in the set sub matrix. The given indices in columnArray
        /// specify which columns specified by this matrix will be set.
        /// </remarks>
        public void SetMatrix(int firstRow, int numberOfRows, int[] columnArray, Matrix origin)
        {
            if (numberOfRows < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(numberOfRows), CoreLocalization.NumberOfRowsCannotBeNegative);
            }

            if (firstRow < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(firstRow), CoreLocalization.ValueMustBeGreaterThanZero);
            }

            if (firstRow + numberOfRows > m_rowDimension)
            {
                throw new ArgumentOutOfRangeException(CoreLocalization.FirstRowPlusNumberOfRowsCannotExceedRowDimension);
            }

            if (origin == null)
            {
                throw new ArgumentNullException(nameof(origin));
            }

            if (origin.RowDimension != numberOfRows)
            {
                throw new InvalidOperationException(String.Format(System.Globalization.CultureInfo.CurrentCulture,
                                                                  CoreLocalization.GivenMatrixHasInvalidRowDimension,
                                                                  nameof(origin)));
            }

            if (columnArray == null)
            {
                throw new ArgumentNullException(nameof(columnArray));
            }

            // The column count of origin must equal the number of listed columns; origin column k
            // goes to this column columnArray[k].
            if (origin.ColumnDimension != columnArray.Length)
            {
                throw new InvalidOperationException(String.Format(System.Globalization.CultureInfo.CurrentCulture,
                                                                  CoreLocalization.GivenMatrixHasInvalidColumnDimension,
                                                                  nameof(origin)));
            }

            // The loop runs column by column, each index validated before its column is written. A
            // bad entry throws after the earlier columns have changed, and a repeated column index
            // keeps the value from its last occurrence.
            for (int column = 0; column < columnArray.Length; column++)
            {
                int currentColumn = columnArray[column];

                if (currentColumn < 0)
                {
                    throw new InvalidOperationException(String.Format(System.Globalization.CultureInfo.CurrentCulture, 
                                                                      CoreLocalization.ArrayContainsValuesLessThanZero, 
                                                                      nameof(columnArray)));
                }

                if (currentColumn >= m_columnDimension)
                {
                    throw new InvalidOperationException(String.Format(System.Globalization.CultureInfo.CurrentCulture, 
                                                                      CoreLocalization.ArrayContainsValuesLargerThanDimension, 
                                                                      nameof(columnArray)));
                }

                int currentRow = firstRow;

                for (int row = 0; row < numberOfRows; row++)
                {
                    if (this[currentRow, currentColumn] != origin[row, column])
                    {
                        this[currentRow, currentColumn] = origin[row, column];
                    }

                    currentRow++;
                }
            }
        }

        /// <summary>
        /// Sets the values of the sub matrix of this matrix to the values
        /// contained in the given origin matrix.
        /// </summary>
        /// <param name="rowArray">
        /// An array of indices of rows in this matrix.
        /// </param>
        /// <param name="columnArray">
        /// An array of indices of columns in this matrix.
        /// </param>
        /// <param name="origin">The matrix from which to set the sub matrix.</param>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="rowArray"/> is null.
        /// </exception>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="origin"/> is null.
        /// </exception>
        /// <exception cref="InvalidOperationException">
        /// The row dimension of the <paramref name="origin"/> is not equal to the length of the <paramref name="rowArray"/>.
        /// </exception>
        /// <exception cref="InvalidOperationException">
        /// The column dimension of the <paramref name="origin"/> is not equal to the length of the <paramref name="columnArray"/>.
        /// </exception>
        /// <remarks>
        /// The given indices in rowArray and columnArray
        /// specify which row and columns specified by this matrix will be set.
        /// </remarks>
        public void SetMatrix(int[] rowArray, int[] columnArray, Matrix origin)
        {
            if (rowArray == null)
            {
                throw new ArgumentNullException(nameof(rowArray));
            }

            if (origin == null)
            {
                throw new ArgumentNullException(nameof(origin));
            }

            if (origin.RowDimension != rowArray.Length)
            {
                throw new InvalidOperationException(String.Format(System.Globalization.CultureInfo.CurrentCulture,
                                                                  CoreLocalization.GivenMatrixHasInvalidRowDimension,
                                                                  nameof(origin)));
            }

            if (columnArray == null)
            {
                throw new ArgumentNullException(nameof(columnArray));
            }

            if (origin.ColumnDimension != columnArray.Length)
            {
                throw new InvalidOperationException(String.Format(System.Globalization.CultureInfo.CurrentCulture,
                                                                  CoreLocalization.GivenMatrixHasInvalidColumnDimension,
                                                                  nameof(origin)));
            }

            // Column indices are all validated before any write, but row indices are validated
            // inside the row loop below. A bad row entry therefore leaves the earlier rows already
            // set.
            for (int column = 0; column < columnArray.Length; column++)
            {
                if (columnArray[column] < 0)
                {
                    throw new InvalidOperationException(String.Format(System.Globalization.CultureInfo.CurrentCulture,
                                                                      CoreLocalization.ArrayContainsValuesLessThanZero,
                                                                      nameof(columnArray)));
                }

                if (columnArray[column] >= m_columnDimension)
                {
                    throw new InvalidOperationException(String.Format(System.Globalization.CultureInfo.CurrentCulture, 
                                                                      CoreLocalization.ArrayContainsValuesLargerThanDimension, 
                                                                      nameof(columnArray)));
                }
            }

            for (int row = 0; row < rowArray.Length; row++)
            {
                int currentRow = rowArray[row];

                if (currentRow < 0)
                {
                    throw new InvalidOperationException(String.Format(System.Globalization.CultureInfo.CurrentCulture,
                                                                      CoreLocalization.ArrayContainsValuesLessThanZero,
                                                                      nameof(rowArray)));
                }

                if (currentRow >= m_rowDimension)
                {
                    throw new InvalidOperationException(String.Format(System.Globalization.CultureInfo.CurrentCulture,
                                                                      CoreLocalization.ArrayContainsValuesLargerThanDimension,
                                                                      nameof(rowArray)));
                }

                for (int column = 0; column < columnArray.Length; column++)
                {
                    // this[rowArray[row], columnArray[column]] receives origin[row, column].
                    // Repeated index pairs are written more than once, and the later origin
                    // element wins.
                    if (this[currentRow, columnArray[column]] != origin[row, column])
                    {
                        this[currentRow, columnArray[column]] = origin[row, column];
                    }
                }
            }
        }

        /// <summary>
        /// Sets a given destination matrix to a sub matrix of the given origin matrix.
        /// </summary>
        /// <param name="destinationRowArray">
        /// An array of indices of rows in the destination matrix.
        /// </param>
        /// <param name="destinationColumnArray">
        /// An array of indices of columns in the destination matrix.
        /// </param>
        /// <param name="origin">
        /// The source matrix from which to set the sub matrix.
        /// </param>
        /// <param name="originRowArray">
        /// An array of row indices of the source matrix.
        /// </param>
        /// <param name="originColumnArray">
        /// An array of column indices of the origin matrix.
        /// </param>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="destinationRowArray"/> is null.
        /// </exception>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="destinationColumnArray"/> is null.
        /// </exception>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="origin"/> is null.
        /// </exception>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="originRowArray"/> is null.
        /// </exception>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="originColumnArray"/> is null.
        /// </exception>
        /// <exception cref="InvalidOperationException">
        /// The length of the <paramref name="destinationRowArray"/> is not equal
        /// to the length of the <paramref name="originRowArray"/>.
        /// </exception>
        /// <exception cref="InvalidOperationException">
        /// The length of the <paramref name="destinationColumnArray"/> is not equal
        /// to the length of the <paramref name="originColumnArray"/>.
        /// </exception>
        /// <remarks>
        /// The given indices in destinationRowArray and destinationColumnArray 
        /// specify the row and columns in this matrix that are to be set.  The 
        /// 
        /// originRowArray and originColumnArray specify the row and column 
        /// indices in the given origin matrix from which to set the specified destination.
        /// 
        /// The lengths of the destinationRowArray and the originRowArray must
        /// be the same.  The lengths of the destinationColumnArray and the originColumnArray
        /// must also be the same.
        /// 
        /// Simply put, this method can be used to extract a sub matrix of any matrix,
        /// not just a block matrix.
        /// </remarks>
        public void SetMatrix(int[] destinationRowArray, int[] destinationColumnArray, Matrix origin, int[] originRowArray, int[] originColumnArray)
        {
            if (destinationRowArray == null)
            {
                throw new ArgumentNullException(nameof(destinationRowArray));
            }

            if (destinationColumnArray == null)
            {
                throw new ArgumentNullException(nameof(destinationColumnArray));
            }

            if (origin == null)
            {
                throw new ArgumentNullException(nameof(origin));
            }

            if (originRowArray == null)
            {
                throw new ArgumentNullException(nameof(originRowArray));
            }

            if (originColumnArray == null)
            {
                throw new ArgumentNullException(nameof(originColumnArray));
            }

            // The length checks must come before the index loops. Those loops walk the origin
            // arrays and use the same counter on the destination arrays.
            if (destinationRowArray.Length != originRowArray.Length)
            {
                throw new InvalidOperationException(CoreLocalization.RowArrayLengthMismatch);
            }

            if (destinationColumnArray.Length != originColumnArray.Length)
            {
                throw new InvalidOperationException(CoreLocalization.ColumnArrayLengthMismatch);
            }

            // All column indices in both column arrays are validated before any element is
            // written, so a bad column entry leaves this matrix untouched. The loop indexes
            // destinationColumnArray with the origin counter c, which is only in range because the
            // length check above has already passed.
            for (int c = 0; c < originColumnArray.Length; c++)
            {
                if (originColumnArray[c] < 0)
                {
                    throw new InvalidOperationException(String.Format(System.Globalization.CultureInfo.CurrentCulture, 
                                                                      CoreLocalization.ArrayContainsValuesLessThanZero, 
                                                                      nameof(originColumnArray)));
                }

                if (destinationColumnArray[c] < 0)
                {
                    throw new InvalidOperationException(String.Format(System.Globalization.CultureInfo.CurrentCulture,
                                                                      CoreLocalization.ArrayContainsValuesLessThanZero,
                                                                      nameof(destinationColumnArray)));
                }

                if (originColumnArray[c] >= origin.ColumnDimension)
                {
                    throw new InvalidOperationException(String.Format(System.Globalization.CultureInfo.CurrentCulture, 
                                                                      CoreLocalization.ArrayContainsValuesLargerThanDimension, 
                                                                      nameof(originColumnArray)));
                }

                if (destinationColumnArray[c] >= m_columnDimension)
                {
                    throw new InvalidOperationException(String.Format(System.Globalization.CultureInfo.CurrentCulture, 
                                                                      CoreLocalization.ArrayContainsValuesLargerThanDimension, 
                                                                      nameof(destinationColumnArray)));
                }
            }

            // When origin is this matrix, reads come from a copy, so a later read never sees an
            // earlier write, as MultiplyAssign does for an aliased product.
            if (ReferenceEquals(origin, this))
            {
                origin = new DenseMatrix(origin);
            }

            // Row indices are validated row by row, just before that row is written. A bad entry
            // in either row array therefore throws after the earlier rows have already been
            // changed.
            for (int r = 0; r < originRowArray.Length; r++)
            {
                if (originRowArray[r] < 0)
                {
                    throw new InvalidOperationException(String.Format(System.Globalization.CultureInfo.CurrentCulture,
                                                                      CoreLocalization.ArrayContainsValuesLessThanZero,
                                                                      nameof(originRowArray)));
                }

                if (destinationRowArray[r] < 0)
                {
                    throw new InvalidOperationException(String.Format(System.Globalization.CultureInfo.CurrentCulture,
                                                                      CoreLocalization.ArrayContainsValuesLessThanZero,
                                                                      nameof(destinationRowArray)));
                }

                // This reads the private row count of the other instance directly, which C# allows
                // within the same class.
                if (originRowArray[r] >= origin.m_rowDimension)
                {
                    throw new InvalidOperationException(String.Format(System.Globalization.CultureInfo.CurrentCulture, 
                                                                      CoreLocalization.ArrayContainsValuesLargerThanDimension, 
                                                                      nameof(originRowArray)));
                }

                if (destinationRowArray[r] >= m_rowDimension)
                {
                    throw new InvalidOperationException(String.Format(System.Globalization.CultureInfo.CurrentCulture, 
                                                                      CoreLocalization.ArrayContainsValuesLargerThanDimension, 
                                                                      nameof(destinationRowArray)));
                }

                for (int c = 0; c < originColumnArray.Length; c++)
                {
                    // this[destinationRowArray[r], destinationColumnArray[c]] receives
                    // origin[originRowArray[r], originColumnArray[c]]. The shape of origin is
                    // independent of this matrix; only each index must fit its own matrix. For
                    // example, destinationRowArray {0}, destinationColumnArray {2}, originRowArray
                    // {5} and originColumnArray {1} copy origin[5, 1] into this[0, 2].
                    if (this[destinationRowArray[r], destinationColumnArray[c]]
                        != origin[originRowArray[r], originColumnArray[c]])
                    {
                        this[destinationRowArray[r], destinationColumnArray[c]]
                            = origin[originRowArray[r], originColumnArray[c]];
                    }
                }
            }
        }

        /// <summary>
        /// Determines if a matrix is equal to another matrix.
        /// </summary>
        /// <param name="left">One matrix to compare against right.</param>
        /// <param name="right">One matrix to compare against left.</param>
        /// <returns>
        /// <b>true</b> if the two matrices are equal, <b>false</b> otherwise.
        /// </returns>
        public static bool Equals(Matrix left, Matrix right)
        {
            // Null cases are settled first, because the dimension reads below would dereference a
            // null argument. Two nulls are equal; one null against a matrix is not.
            if ((left == null && right != null) || (left != null && right == null))
            {
                return false;
            }
            if (left == null && right == null)
            {
                return true;
	        }

            // A shape mismatch gives false without reading elements, so a 2×3 and a 3×2 matrix
            // differ even with the same values in storage order.
            bool returnValue = left.RowDimension == right.RowDimension && left.ColumnDimension == right.ColumnDimension;

            for (int i = 0; returnValue && i < left.RowDimension; i++)
            {
                for (int j = 0; returnValue && j < left.ColumnDimension; j++)
                {
                    // Equality is exact, so values that differ only by rounding count as
                    // different: 0.1 + 0.2 against 0.3 gives false. A NaN element makes a matrix
                    // unequal even to itself, and -0.0 matches 0.0. EqualsEpsilon is the tolerant
                    // form.
                    returnValue = left[i, j] == right[i, j];
                }
            }

            return returnValue;
        }

        #endregion

        #region Public Static Methods

        /// <summary>
        /// Returns two matrices added together.
        /// </summary>
        /// <param name="leftAddend">The left matrix to add to the right.</param>
        /// <param name="rightAddend">The right matrix to add to the left.</param>
		[CSToJavaExclude]
		public static Matrix Add(Matrix leftAddend, Matrix rightAddend)
        {
            return leftAddend + rightAddend;
        }

        /// <summary>
        /// Returns two matrices added together.
        /// </summary>
        /// <param name="leftAddend">The left matrix to add to the right.</param>
        /// <param name="rightAddend">The right matrix to add to the left.</param>
        [CSToJavaExclude]
		public static Matrix Add(Matrix leftAddend, Matrix3By3 rightAddend)
        {
            return leftAddend + rightAddend;
        }

        /// <summary>
        /// Returns two matrices added together.
        /// </summary>
        /// <param name="leftAddend">The left matrix to add to the right.</param>
        /// <param name="rightAddend">The right matrix to add to the left.</param>
        [CSToJavaExclude]
		public static Matrix Add(Matrix3By3 leftAddend, Matrix rightAddend)
        {
            // This goes through operator+ (Matrix3By3, Matrix), which makes the right operand the
            // receiver.
            return leftAddend + rightAddend;
        }

        /// <summary>
        /// Returns two matrices added together.
        /// </summary>
        /// <param name="leftAddend">The left matrix to add to the right.</param>
        /// <param name="rightAddend">The right matrix to add to the left.</param>
        [CSToJavaExclude]
		public static Matrix Add(Matrix leftAddend, Matrix6By6 rightAddend)
        {
            return leftAddend + rightAddend;
        }

        /// <summary>
        /// Returns two matrices added together.
        /// </summary>
        /// <param name="leftAddend">The left matrix to add to the right.</param>
        /// <param name="rightAddend">The right matrix to add to the left.</param>
        [CSToJavaExclude]
		public static Matrix Add(Matrix6By6 leftAddend, Matrix rightAddend)
        {
            return leftAddend + rightAddend;
        }

        /// <summary>
        /// Adds two matrices together and places the result in a sum matrix
        /// </summary>
        /// <param name="leftAddend">The left matrix to add to the right.</param>
        /// <param name="rightAddend">The right matrix to add to the left.</param>
        /// <param name="sum">The matrix which will store the result of the addition.</param>
        /// <exception cref="ArgumentNullException"> 
        /// <paramref name="sum"/> is null.
        /// </exception>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="leftAddend"/> is null.
        /// </exception>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="rightAddend"/> is null.
        /// </exception>
        public static void AddAssign(Matrix leftAddend, Matrix rightAddend, Matrix sum)
        {
            // Nulls are checked in the order sum, left addend, right addend, before any dimension
            // is read.
            if (sum == null)
            {
                throw new ArgumentNullException(nameof(sum));
            }
            if (leftAddend == null)
            {
                throw new ArgumentNullException(nameof(leftAddend));
            }
	        if (rightAddend == null) 
	        {
		        throw new ArgumentNullException(nameof(rightAddend));
	        }

            // Both addends are checked against the shape of sum, so all three must have identical
            // dimensions; sum is never resized.
            sum.CheckMatrixDimensions(leftAddend);
            sum.CheckMatrixDimensions(rightAddend);

            // Each element reads both inputs at [i, j] before writing sum[i, j], and no other
            // position is read later. sum may therefore be the same object as either addend, as in
            // A = A + B.
            for (int i = 0; i < sum.RowDimension; i++)
            {
                for (int j = 0; j < sum.ColumnDimension; j++)
                {
                    double value = leftAddend[i, j] + rightAddend[i, j];

                    if (value != sum[i, j])
                    {
                        sum[i, j] = value;
                    }
                }
            }
        }

        /// <summary>
        /// Subtracts one matrix from another and returns the difference.
        /// </summary>
        /// <param name="minuend">The matrix to be subtracted from.</param>
        /// <param name="subtrahend">The matrix to subtract.</param>
		[CSToJavaExclude]
		public static Matrix Subtract(Matrix minuend, Matrix subtrahend)
        {
            return minuend - subtrahend;
        }

        /// <summary>
        /// Subtracts one matrix from another and returns the difference.
        /// </summary>
        /// <param name="minuend">The matrix to be subtracted from.</param>
        /// <param name="subtrahend">The matrix to subtract.</param>
		[CSToJavaExclude]
		public static Matrix Subtract(Matrix minuend, Matrix3By3 subtrahend)
        {
            return minuend - subtrahend;
        }

        /// <summary>
        /// Subtracts one matrix from another and returns the difference.
        /// </summary>
        /// <param name="minuend">The matrix to be subtracted from.</param>
        /// <param name="subtrahend">The matrix to subtract.</param>
		[CSToJavaExclude]
		public static Matrix Subtract(Matrix3By3 minuend, Matrix subtrahend)
        {
            // This goes through operator- (Matrix3By3, Matrix), which calls SubtractFrom on the
            // subtrahend.
            return minuend - subtrahend;
        }

        /// <summary>
        /// Subtracts one matrix from another and returns the difference.
        /// </summary>
        /// <param name="minuend">The matrix to be subtracted from.</param>
        /// <param name="subtrahend">The matrix to subtract.</param>
		[CSToJavaExclude]
		public static Matrix Subtract(Matrix minuend, Matrix6By6 subtrahend)
        {
            return minuend - subtrahend;
        }

        /// <summary>
        /// Subtracts one matrix from another and returns the difference.
        /// </summary>
        /// <param name="minuend">The matrix to be subtracted from.</param>
        /// <param name="subtrahend">The matrix to subtract.</param>
		[CSToJavaExclude]
		public static Matrix Subtract(Matrix6By6 minuend, Matrix subtrahend)
        {
            return minuend - subtrahend;
        }

        /// <summary>
        /// Subtracts one matrix from another and returns the difference,
        /// placing the difference in the given matrix difference.
        /// </summary>
        /// <param name="minuend">The matrix to be subtracted from.</param>
        /// <param name="subtrahend">The matrix to subtract.</param>
        /// <param name="difference">The given matrix that receives the subtraction result.</param>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="difference"/> is null.
        /// </exception>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="minuend"/> is null.
        /// </exception>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="subtrahend"/> is null.
        /// </exception>
        public static void SubtractAssign(Matrix minuend, Matrix subtrahend, Matrix difference)
        {
            if (difference == null)
            {
                throw new ArgumentNullException(nameof(difference));
            }
            if (minuend == null)
            {
                throw new ArgumentNullException(nameof(minuend));
            }
            if (subtrahend == null)
            {
                throw new ArgumentNullException(nameof(subtrahend));
            }

            // The minuend and subtrahend must both match the shape of difference exactly.
            difference.CheckMatrixDimensions(minuend);
            difference.CheckMatrixDimensions(subtrahend);

            // Each element is read before it is written, so difference may be the minuend or the
            // subtrahend itself.
            for (int i = 0; i < difference.RowDimension; i++)
            {
                for (int j = 0; j < difference.ColumnDimension; j++)
                {
                    double value = minuend[i, j] - subtrahend[i, j];

                    if (value != difference[i,j])
                    {
                        difference[i, j] = value;
                    }
                }
            }
        }

        /// <summary>
        /// Performs element-by-element multiplication.
        /// </summary>
        /// <param name="multiplicand">The first matrix in element-by-element multiplication.</param>
        /// <param name="multiplier">The second matrix in element-by-element multiplication.</param>
        /// <returns>
        /// A new matrix with the result of the element-by-element multiplication.
        /// </returns>
        public static Matrix ElementMultiply(Matrix multiplicand, Matrix multiplier)
        {
            // A null multiplicand fails here with NullReferenceException, not
            // ArgumentNullException.
            return multiplicand.ElementMultiply(multiplier);
        }

        /// <summary>
        /// Performs element-by-element multiplication.
        /// </summary>
        /// <param name="multiplicand">The first matrix in element-by-element multiplication.</param>
        /// <param name="multiplier">The second matrix in element-by-element multiplication.</param>
        /// <returns>
        /// A new matrix with the result of the element-by-element multiplication.
        /// </returns>
        public static Matrix ElementMultiply(Matrix multiplicand, Matrix3By3 multiplier)
        {
            return multiplicand.ElementMultiply(multiplier);
        }

        /// <summary>
        /// Performs element-by-element multiplication.
        /// </summary>
        /// <param name="multiplicand">The first matrix in element-by-element multiplication.</param>
        /// <param name="multiplier">The second matrix in element-by-element multiplication.</param>
        /// <returns>
        /// A new matrix with the result of the element-by-element multiplication.
        /// </returns>
        public static Matrix ElementMultiply(Matrix3By3 multiplicand, Matrix multiplier)
        {
            // The element-wise product commutes, so the operands are swapped to make the general
            // matrix the receiver with the Matrix3By3 as argument.
            return multiplier.ElementMultiply(multiplicand);
        }

        /// <summary>
        /// Performs element-by-element multiplication.
        /// </summary>
        /// <param name="multiplicand">The first matrix in element-by-element multiplication.</param>
        /// <param name="multiplier">The second matrix in element-by-element multiplication.</param>
        /// <returns>
        /// A new matrix with the result of the element-by-element multiplication.
        /// </returns>
        public static Matrix ElementMultiply(Matrix multiplicand, Matrix6By6 multiplier)
        {
            return multiplicand.ElementMultiply(multiplier);
        }

        /// <summary>
        /// Performs element-by-element multiplication.
        /// </summary>
        /// <param name="multiplicand">The first matrix in element-by-element multiplication.</param>
        /// <param name="multiplier">The second matrix in element-by-element multiplication.</param>
        /// <returns>
        /// A new matrix with the result of the element-by-element multiplication.
        /// </returns>
        public static Matrix ElementMultiply(Matrix6By6 multiplicand, Matrix multiplier)
        {
            // The operands are swapped for the same reason, with the Matrix6By6 as argument.
            return multiplier.ElementMultiply(multiplicand);
        }

        /// <summary>
        /// Performs element-by-element multiplication.
        /// </summary>
        /// <param name="multiplicand">The first matrix in element-by-element multiplication.</param>
        /// <param name="multiplier">The second matrix in element-by-element multiplication.</param>
        /// <param name="product">The Matrix to store the computed product.</param>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="product"/> is null.
        /// </exception>
	    /// <exception cref="ArgumentNullException">
        /// <paramref name="multiplicand"/> is null.
        /// </exception>
	    /// <exception cref="ArgumentNullException">
        /// <paramref name="multiplier"/> is null.
        /// </exception>
        public static void ElementMultiplyAssign(Matrix multiplicand, Matrix multiplier, Matrix product)
        {
            if (product == null)
            {
                throw new ArgumentNullException(nameof(product));
            }
            if (multiplicand == null)
            {
                throw new ArgumentNullException(nameof(multiplicand));
            }
            if (multiplier == null)
            {
                throw new ArgumentNullException(nameof(multiplier));
            }

            // All three matrices must have the same shape; this is an element-wise product, not a
            // matrix product.
            product.CheckMatrixDimensions(multiplicand);
            product.CheckMatrixDimensions(multiplier);

            // difference, product or quotient may each share an object with an input, since each
            // element reads only its own position.
            for (int i = 0; i < product.RowDimension; i++)
            {
                for (int j = 0; j < product.ColumnDimension; j++)
                {
                    double value = multiplicand[i, j] * multiplier[i, j];

                    if (value != product[i, j])
                    {
                        product[i, j] = value;
                    }
                }
            }
        }

        /// <summary>
        /// Performs element-by-element division.
        /// </summary>
        /// <param name="dividend">The first matrix in element-by-element division.</param>
        /// <param name="divisor">The second matrix in element-by-element division.</param>
        /// <returns>
        /// A new matrix with the result of the element-by-element division.
        /// </returns>
        public static Matrix ElementDivide(Matrix dividend, Matrix divisor)
        {
            // A null dividend fails here with NullReferenceException.
            return dividend.ElementRightDivide(divisor);
        }

        /// <summary>
        /// Performs element-by-element division.
        /// </summary>
        /// <param name="dividend">The first matrix in element-by-element division.</param>
        /// <param name="divisor">The second matrix in element-by-element division.</param>
        /// <returns>
        /// A new matrix with the result of the element-by-element division.
        /// </returns>
        public static Matrix ElementDivide(Matrix dividend, Matrix3By3 divisor)
        {
            return dividend.ElementRightDivide(divisor);
        }

        /// <summary>
        /// Performs element-by-element division.
        /// </summary>
        /// <param name="dividend">The first matrix in element-by-element division.</param>
        /// <param name="divisor">The second matrix in element-by-element division.</param>
        /// <returns>
        /// A new matrix with the result of the element-by-element division.
        /// </returns>
        public static Matrix ElementDivide(Matrix3By3 dividend, Matrix divisor)
        {
            // Element division does not commute. The divisor is the receiver, and the dividend
            // goes to ElementLeftDivide to keep its role.
            return divisor.ElementLeftDivide(dividend);
        }

        /// <summary>
        /// Performs element-by-element division.
        /// </summary>
        /// <param name="dividend">The first matrix in element-by-element division.</param>
        /// <param name="divisor">The second matrix in element-by-element division.</param>
        /// <returns>
        /// A new matrix with the result of the element-by-element division.
        /// </returns>
        public static Matrix ElementDivide(Matrix dividend, Matrix6By6 divisor)
        {
            return dividend.ElementRightDivide(divisor);
        }

        /// <summary>
        /// Performs element-by-element division.
        /// </summary>
        /// <param name="dividend">The first matrix in element-by-element division.</param>
        /// <param name="divisor">The second matrix in element-by-element division.</param>
        /// <returns>
        /// A new matrix with the result of the element-by-element division.
        /// </returns>
        public static Matrix ElementDivide(Matrix6By6 dividend, Matrix divisor)
        {
            // The divisor is again the receiver, with the Matrix6By6 dividend passed to
            // ElementLeftDivide.
            return divisor.ElementLeftDivide(dividend);
        }

        /// <summary>
        /// Performs element-by-element division, placing the result
        /// in the given quotient matrix.
        /// </summary>
        /// <param name="dividend">The dividend matrix in element-by-element division.</param>
        /// <param name="divisor">The divisor matrix in element-by-element division.</param>
        /// <param name="quotient">The quotient matrix that will result from the operation.</param>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="quotient"/> is null.
        /// </exception>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="dividend"/> is null.
        /// </exception>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="divisor"/> is null.
        /// </exception>
        /// <remarks>
        /// The division, which generates the quotient, will be performed by using
        /// the dividend as the dividend matrix, and the divisor
        /// as the divisor matrix.
        /// </remarks>
        public static void ElementDivideAssign(Matrix dividend, Matrix divisor, Matrix quotient)
        {
            if (quotient == null)
            {
                throw new ArgumentNullException(nameof(quotient));
            }
	        if (dividend == null) 
	        {
		        throw new ArgumentNullException(nameof(dividend));
	        }
            if (divisor == null)
            {
                throw new ArgumentNullException(nameof(divisor));
            }

            // The dividend and divisor must both match the shape of quotient.
            quotient.CheckMatrixDimensions(dividend);
            quotient.CheckMatrixDimensions(divisor);

            for (int i = 0; i < quotient.RowDimension; i++)
            {
                for (int j = 0; j < quotient.ColumnDimension; j++)
                {
                    // IEEE division raises no exception. A nonzero value divided by 0 gives
                    // ±Infinity, and 0 / 0 gives NaN. A NaN quotient element is always written,
                    // because NaN never equals the current value.
                    double value = dividend[i, j] / divisor[i, j];

                    if (value != quotient[i, j])
                    {
                        quotient[i, j] = value;
                    }
                }
            }
        }

        
        /// <summary>
        /// Multiplies two matrices and returns the result.
        /// </summary>
        /// <param name="multiplicand">
        /// The left matrix in the matrix multiplication.
        /// </param>
        /// <param name="multiplier">
        /// The right matrix in the matrix multiplication.
        /// </param> 
        /// <returns>
        /// The product of the matrix multiplication.
        /// </returns>
        /// <remarks>
        /// When the number of columns of the multiplier is not equal to the 
        /// number of rows in the multiplicand, and den exception will be thrown.
        /// </remarks>
		[CSToJavaExclude]
		public static Matrix Multiply(Matrix multiplicand, Matrix multiplier)
        {
            return multiplicand * multiplier;
        }

        /// <summary>
        /// Multiplies two matrices and returns the result.
        /// </summary>
        /// <param name="multiplicand">
        /// The left matrix in the matrix multiplication.
        /// </param>
        /// <param name="multiplier">
        /// The right matrix in the matrix multiplication.
        /// </param> 
        /// <returns>
        /// The product of the matrix multiplication.
        /// </returns>
        /// <remarks>
        /// When the number of columns of the multiplier is not equal to the 
        /// number of rows in the multiplicand, and den exception will be thrown.
        /// </remarks>
		[CSToJavaExclude]
		public static Matrix Multiply(Matrix multiplicand, Matrix3By3 multiplier)
        {
            return multiplicand * multiplier;
        }

        /// <summary>
        /// Multiplies two matrices and returns the result.
        /// </summary>
        /// <param name="multiplicand">
        /// The left matrix in the matrix multiplication.
        /// </param>
        /// <param name="multiplier">
        /// The right matrix in the matrix multiplication.
        /// </param> 
        /// <returns>
        /// The product of the matrix multiplication.
        /// </returns>
        /// <remarks>
        /// When the number of columns of the multiplier is not equal to the 
        /// number of rows in the multiplicand, and den exception will be thrown.
        /// </remarks>
		[CSToJavaExclude]
		public static Matrix Multiply(Matrix3By3 multiplicand, Matrix multiplier)
        {
            // This goes through operator* (Matrix3By3, Matrix), which calls PreMultiply on the
            // multiplier.
            return multiplicand * multiplier;
        }

        /// <summary>
        /// Multiplies two matrices and returns the result.
        /// </summary>
        /// <param name="multiplicand">
        /// The left matrix in the matrix multiplication.
        /// </param>
        /// <param name="multiplier">
        /// The right matrix in the matrix multiplication.
        /// </param> 
        /// <returns>
        /// The product of the matrix multiplication.
        /// </returns>
        /// <remarks>
        /// When the number of columns of the multiplier is not equal to the 
        /// number of rows in the multiplicand, and den exception will be thrown.
        /// </remarks>
		[CSToJavaExclude]
		public static Matrix Multiply(Matrix multiplicand, Matrix6By6 multiplier)
        {
            return multiplicand * multiplier;
        }

        /// <summary>
        /// Multiplies two matrices and returns the result.
        /// </summary>
        /// <param name="multiplicand">
        /// The left matrix in the matrix multiplication.
        /// </param>
        /// <param name="multiplier">
        /// The right matrix in the matrix multiplication.
        /// </param> 
        /// <returns>
        /// The product of the matrix multiplication.
        /// </returns>
        /// <remarks>
        /// When the number of columns of the multiplier is not equal to the 
        /// number of rows in the multiplicand, and den exception will be thrown.
        /// </remarks>
		[CSToJavaExclude]
		public static Matrix Multiply(Matrix6By6 multiplicand, Matrix multiplier)
        {
            return multiplicand * multiplier;
        }

        /// <summary>
        /// Multiplies two matrices and places the result in the given
        /// product matrix.
        /// </summary>
        /// <param name="multiplicand">
        /// The left matrix in the matrix multiplication.
        /// </param>
        /// <param name="multiplier">
        /// The right matrix in the matrix multiplication.
        /// </param>
        /// <param name="product">
        /// The matrix which will contain the product of the matrix multiplication.
        /// </param>
        /// <exception cref="ArgumentNullException"> 
        /// <paramref name="product"/> is null.
        /// </exception> 
        /// <exception cref="ArgumentNullException"> 
        /// <paramref name="multiplicand"/> is null.
        /// </exception>  
        /// <exception cref="ArgumentNullException"> 
        /// <paramref name="multiplier"/> is null.
        /// </exception>
        /// <exception cref="InvalidOperationException">
        /// The row dimension of the multiplier is not equal to the column dimension of multiplicand.
        /// </exception>
        /// <exception cref="InvalidOperationException">
        /// The row dimension of product is not equal to the row dimension of multiplicand.
        /// </exception>
	    /// <exception cref="InvalidOperationException">
        /// The column dimension of product is not equal to the column dimension of multiplier.
        /// </exception>
        /// <remarks>
        /// When the number of columns of the multiplier is not equal to the 
        /// number of rows in the multiplicand, and InvalidOperationException will be thrown.
        /// When the number of rows of the given product matrix are not equal to the number of 
        /// rows in the multiplicand, and InvalidOperationException will be thrown.
        /// When the number of columns of the given product matrix are not equal to the number of 
        /// columns in the multiplier, and den InvalidOperationException will be thrown.
        /// </remarks>
        public static void MultiplyAssign(Matrix multiplicand, Matrix multiplier, Matrix product)
        {
            if (product == null)
            {
                throw new ArgumentNullException(nameof(product));
            }
            if (multiplicand == null)
            {
                throw new ArgumentNullException(nameof(multiplicand));
            }
            if (multiplier == null)
            {
                throw new ArgumentNullException(nameof(multiplier));
            }
            // The shapes must chain: an m×n multiplicand times an n×p multiplier needs an m×p
            // product. For example, 2×3 times 3×4 needs a 2×4 product, and each element sums 3
            // terms. All three checks use the same message, so the exception does not say which
            // dimension failed.
            if (multiplier.RowDimension != multiplicand.ColumnDimension)
            {
                throw new InvalidOperationException(CoreLocalization.MatrixDimensionsInvalid);
            }
            if (product.RowDimension != multiplicand.RowDimension)
            {
                throw new InvalidOperationException(CoreLocalization.MatrixDimensionsInvalid);
            }
            if (product.ColumnDimension != multiplier.ColumnDimension)
            {
                throw new InvalidOperationException(CoreLocalization.MatrixDimensionsInvalid);
            }

            // The product may be the same object as an input, as in A = A * A or A = A * B. Each
            // product[i, j] is written while later elements still read row i of the multiplicand
            // and column j of the multiplier. Writing into an aliased input would therefore feed
            // overwritten values into the remaining sums. For example, with product and
            // multiplicand the same 2×2 object, writing product[0, 0] changes multiplicand[0, 0]
            // before product[0, 1] = m[0, 0] * b[0, 1] + m[0, 1] * b[1, 1] reads it. Replacing the
            // alias with a new DenseMatrix built from it makes the loop read from a separate
            // object from the one it writes.
            if (ReferenceEquals(product, multiplicand))
            {
                multiplicand = new DenseMatrix(multiplicand);
            }

            // This is tested separately from the multiplicand, so when product, multiplicand and
            // multiplier are all one object, both inputs are replaced, each by its own new
            // DenseMatrix. The product variable itself keeps pointing at the caller's object,
            // which is the one that receives the result.
            if (ReferenceEquals(product, multiplier))
            {
                multiplier = new DenseMatrix(multiplier);
            }

            for (int i = 0; i < multiplicand.RowDimension; i++)
            {
                for (int j = 0; j < multiplier.ColumnDimension; j++)
                {
                    // When the multiplicand has no columns, the sum stays 0.0, so every product
                    // element becomes zero.
                    double value = 0.0;

                    for (int k = 0; k < multiplicand.ColumnDimension; k++)
                    {
                        value += multiplicand[i, k] * multiplier[k, j];
                    }

                    // The value is written only when it differs. A NaN sum is always written,
                    // since NaN compares unequal to everything.
                    if (product[i, j] != value)
                    {
                        product[i, j] = value;
                    }
                }
            }
        }

        #endregion

        #region Operator Overload Methods

        /// <summary>
        /// Returns two matrices added together.
        /// </summary>
        /// <param name="leftAddend">The left matrix to add to the right.</param>
        /// <param name="rightAddend">The right matrix to add to the left.</param>
		public static Matrix operator+ (Matrix leftAddend, Matrix rightAddend)
        {
            // A null left addend throws NullReferenceException from this call.
            return leftAddend.Add(rightAddend);
        }

        /// <summary>
        /// Returns two matrices added together.
        /// </summary>
        /// <param name="leftAddend">The left matrix to add to the right.</param>
        /// <param name="rightAddend">The right matrix to add to the left.</param>
		public static Matrix operator+ (Matrix leftAddend, Matrix3By3 rightAddend)
        {
            return leftAddend.Add(rightAddend);
        }

        /// <summary>
        /// Returns two matrices added together.
        /// </summary>
        /// <param name="leftAddend">The left matrix to add to the right.</param>
        /// <param name="rightAddend">The right matrix to add to the left.</param>
		public static Matrix operator+ (Matrix3By3 leftAddend, Matrix rightAddend)
        {
            // Addition is commutative, so the general matrix becomes the receiver and the
            // Matrix3By3 is passed as the argument, which selects Add(Matrix3By3).
            return rightAddend.Add(leftAddend);
        }

        /// <summary>
        /// Returns two matrices added together.
        /// </summary>
        /// <param name="leftAddend">The left matrix to add to the right.</param>
        /// <param name="rightAddend">The right matrix to add to the left.</param>
		public static Matrix operator+ (Matrix leftAddend, Matrix6By6 rightAddend)
        {
            return leftAddend.Add(rightAddend);
        }

        /// <summary>
        /// Returns two matrices added together.
        /// </summary>
        /// <param name="left">The left matrix to add to the right.</param>
        /// <param name="rightAddend">The right matrix to add to the left.</param>
		public static Matrix operator+ (Matrix6By6 left, Matrix rightAddend)
        {
            // Addition is commutative, so the operands are swapped to let Add(Matrix6By6) be
            // chosen by the argument's static type.
            return rightAddend.Add(left);
        }

        /// <summary>
        /// Subtracts one matrix from another and returns the difference.
        /// </summary>
        /// <param name="minuend">The matrix to be subtracted from.</param>
        /// <param name="subtrahend">The matrix to subtract.</param>
		public static Matrix operator- (Matrix minuend, Matrix subtrahend)
        {
            return minuend.SubtractBy(subtrahend);
        }

        /// <summary>
        /// Subtracts one matrix from another and returns the difference.
        /// </summary>
        /// <param name="minuend">The matrix to be subtracted from.</param>
        /// <param name="subtrahend">The matrix to subtract.</param>
		public static Matrix operator- (Matrix minuend, Matrix3By3 subtrahend)
        {
            return minuend.SubtractBy(subtrahend);
        }

        /// <summary>
        /// Subtracts one matrix from another and returns the difference.
        /// </summary>
        /// <param name="minuend">The matrix to be subtracted from.</param>
        /// <param name="subtrahend">The matrix to subtract.</param>
		public static Matrix operator- (Matrix3By3 minuend, Matrix subtrahend)
        {
            // Subtraction does not commute. The subtrahend becomes the receiver and SubtractFrom
            // takes the minuend, so the result is still minuend minus subtrahend.
            return subtrahend.SubtractFrom(minuend);
        }

        /// <summary>
        /// Subtracts one matrix from another and returns the difference.
        /// </summary>
        /// <param name="minuend">The matrix to be subtracted from.</param>
        /// <param name="subtrahend">The matrix to subtract.</param>
		public static Matrix operator- (Matrix minuend, Matrix6By6 subtrahend)
        {
            return minuend.SubtractBy(subtrahend);
        }

        /// <summary>
        /// Subtracts one matrix from another and returns the difference.
        /// </summary>
        /// <param name="minuend">The matrix to be subtracted from.</param>
        /// <param name="subtrahend">The matrix to subtract.</param>
		public static Matrix operator- (Matrix6By6 minuend, Matrix subtrahend)
        {
            // Subtraction does not commute. SubtractFrom on the subtrahend keeps the Matrix6By6 as
            // the minuend.
            return subtrahend.SubtractFrom(minuend);
        }

        /// <summary>
        /// Multiplies two matrices and returns the result.
        /// </summary>
        /// <param name="multiplicand">
        /// The left matrix in the matrix multiplication.
        /// </param>
        /// <param name="multiplier">
        /// The right matrix in the matrix multiplication.
        /// </param> 
        /// <returns>
        /// The product of the matrix multiplication.
        /// </returns>
        /// <remarks>
        /// When the number of columns of the multiplier is not equal to the 
        /// number of rows in the multiplicand, and den exception will be thrown.
        /// </remarks>
        public static Matrix operator* (Matrix multiplicand, Matrix multiplier)
        {
            // The runtime type of the multiplicand picks the PostMultiply override, and the static
            // type Matrix of the multiplier picks PostMultiply(Matrix). A null multiplicand throws
            // NullReferenceException.
            return multiplicand.PostMultiply(multiplier);
        }

        /// <summary>
        /// Multiplies two matrices and returns the result.
        /// </summary>
        /// <param name="multiplicand">
        /// The left matrix in the matrix multiplication.
        /// </param>
        /// <param name="multiplier">
        /// The right matrix in the matrix multiplication.
        /// </param> 
        /// <returns>
        /// The product of the matrix multiplication.
        /// </returns>
        /// <remarks>
        /// When the number of columns of the multiplier is not equal to the 
        /// number of rows in the multiplicand, and den exception will be thrown.
        /// </remarks>
        public static Matrix operator* (Matrix multiplicand, Matrix3By3 multiplier)
        {
            return multiplicand.PostMultiply(multiplier);
        }

        /// <summary>
        /// Multiplies two matrices and returns the result.
        /// </summary>
        /// <param name="multiplicand">
        /// The left matrix in the matrix multiplication.
        /// </param>
        /// <param name="multiplier">
        /// The right matrix in the matrix multiplication.
        /// </param> 
        /// <returns>
        /// The product of the matrix multiplication.
        /// </returns>
        /// <remarks>
        /// When the number of columns of the multiplier is not equal to the 
        /// number of rows in the multiplicand, and den exception will be thrown.
        /// </remarks>
        public static Matrix operator* (Matrix3By3 multiplicand, Matrix multiplier)
        {
            // Matrix products do not commute. PreMultiply on the right operand, with the left
            // operand as argument, keeps the order multiplicand × multiplier.
            return multiplier.PreMultiply(multiplicand);
        }

        /// <summary>
        /// Multiplies two matrices and returns the result.
        /// </summary>
        /// <param name="multiplicand">
        /// The left matrix in the matrix multiplication.
        /// </param>
        /// <param name="multiplier">
        /// The right matrix in the matrix multiplication.
        /// </param> 
        /// <returns>
        /// The product of the matrix multiplication.
        /// </returns>
        /// <remarks>
        /// When the number of columns of the multiplier is not equal to the 
        /// number of rows in the multiplicand, and den exception will be thrown.
        /// </remarks>
        public static Matrix operator* (Matrix multiplicand, Matrix6By6 multiplier)
        {
            return multiplicand.PostMultiply(multiplier);
        }

        /// <summary>
        /// Multiplies two matrices and returns the result.
        /// </summary>
        /// <param name="multiplicand">
        /// The left matrix in the matrix multiplication.
        /// </param>
        /// <param name="multiplier">
        /// The right matrix in the matrix multiplication.
        /// </param> 
        /// <returns>
        /// The product of the matrix multiplication.
        /// </returns>
        /// <remarks>
        /// When the number of columns of the multiplier is not equal to the 
        /// number of rows in the multiplicand, and den exception will be thrown.
        /// </remarks>
        public static Matrix operator* (Matrix6By6 multiplicand, Matrix multiplier)
        {
            // PreMultiply on the right operand, with the Matrix6By6 as argument, keeps the
            // Matrix6By6 on the left of the product.
            return multiplier.PreMultiply(multiplicand);
        }

        /// <summary>
        /// Scalar multiplies a matrix.
        /// </summary>
        /// <param name="factor">
        /// The scalar factor by which to multiply the given matrix.
        /// </param>
        /// <param name="matrix">
        /// The matrix to be scalar multiplied.
        /// </param>
        /// <returns>
        /// The scalar product of the given matrix and scalar factor.
        /// </returns>
        public static Matrix operator* (double factor, Matrix matrix)
        {
            // Both scalar orders reach the same Multiply(double), since scalar multiplication
            // commutes.
            return matrix.Multiply(factor);
        }

        /// <summary>
        /// Multiplies a matrix by a scalar factor.
        /// </summary>
        /// <param name="matrix">The matrix to multiply by the scalar factor.</param>
        /// <param name="factor">
        /// The scalar factor by which to multiply the given matrix.
        /// </param>
        /// <returns>
        /// This matrix multiplied by the factor.
        /// </returns>
        public static Matrix operator* (Matrix matrix, double factor)
        {
            return matrix.Multiply(factor);
        }
        #endregion

        #region Protected Methods

        /// <summary>
        /// Compares the current matrix dimensions to those of another matrix.
        /// </summary>
        /// <param name="other">The other matrix to which to compare.</param>
        /// <exception cref="InvalidOperationException">
        /// The matrix dimensions are not equal.
        /// </exception>
        internal void CheckMatrixDimensions(Matrix other)
        {
            // Both counts must match exactly, so a transposed shape fails even with the same
            // element count: 2×3 against 3×2. A null argument throws NullReferenceException.
            if (other.RowDimension != RowDimension || other.ColumnDimension != ColumnDimension)
            {
                throw new InvalidOperationException(CoreLocalization.MatrixDimensionsInvalid);
            }
        }

        #endregion

        #region Other Methods

        /// <summary>
        /// Returns a string representation of this Matrix.
        /// </summary>
        /// <returns>
        /// The string representation of this Matrix.
        /// </returns>
        public override string ToString()
        {
            // A matrix with no rows gives an empty string; rows with no columns give only line
            // breaks.
            StringBuilder stringBuilder = new StringBuilder();
            for (int row = 0; row < RowDimension; ++row)
            {
                for (int column = 0; column < ColumnDimension; ++column)
                {
                    // AppendFormat without a provider uses the current culture, so the decimal
                    // separator may vary. "E" writes six decimals with an exponent, so 1.5 becomes
                    // 1.500000E+000. Each element is followed by one space, including the last.
                    stringBuilder.AppendFormat("{0:E} ", this[row, column]);
                }
                // Rows end with "\n" on every platform, not Environment.NewLine.
                stringBuilder.Append("\n");
            }
            return stringBuilder.ToString();
        }

        #region Base class overrides

        protected sealed override int ComputeCurrentDefinitionHashCode()
        {
            // The dimensions are combined with the derived hash, so matrices whose derived part
            // hashes alike but whose shapes differ, such as 2×3 and 3×2, can still get different
            // codes. This stays consistent with CheckForSameDefinition below, which also requires
            // equal dimensions, so same-definition matrices produce the same hash.
            return HashCode.Combine(ComputeCurrentDefinitionHashCodeForMatrixDerivedObject(),
                                    m_rowDimension.GetHashCode(), m_columnDimension.GetHashCode());
        }

        protected sealed override bool CheckForSameDefinition(DefinitionalObject other)
        {
            Matrix otherMatrix = other as Matrix;
            // The shape is compared before the derived check, and && short-circuits.
            // CheckForSameDefinition(Matrix) is therefore reached only with another Matrix of the
            // same row and column counts, and a non-Matrix argument gives false.
            return otherMatrix != null && m_rowDimension == otherMatrix.m_rowDimension && m_columnDimension == otherMatrix.m_columnDimension && CheckForSameDefinition(otherMatrix);
        }

        /// <summary>
        /// This override is sealed; derived types report their dependencies through
        /// EnumerateDependenciesOfMatrixDerivedObject instead. The base itself adds none.
        /// </summary>
        public sealed override void EnumerateDependencies(DependencyEnumerator enumerator)
        {
            EnumerateDependenciesOfMatrixDerivedObject(enumerator);
        }

        #endregion

        #endregion

        // The number of rows this matrix holds.
        private int m_rowDimension;

        // The number of columns this matrix holds.
        private int m_columnDimension;
    }
}
