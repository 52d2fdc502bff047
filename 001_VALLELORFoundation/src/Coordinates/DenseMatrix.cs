using System;

using VALLELOR.Foundation.Infrastructure;

namespace VALLELOR.Foundation.Coordinates
{
    /// <summary>
    /// Dense matrices are stored in memory in a standard row major array of
    /// arrays.
    /// </summary>
    [Serializable]
    public class DenseMatrix : Matrix
    {
        /// <summary>
        /// Array for internal storage of elements.
        /// </summary>
        private double[][] m_data;
        /// <summary>
        /// Number of rows.
        /// </summary>
        private int m_rows;
        /// <summary>
        /// Number of columns.
        /// </summary>
        private int m_columns;

        /// <summary>
        /// Returns the internal data array for efficient operations for computations that use a lot of matrices.
        /// </summary>
        internal double[][] Array
        {
            // Returns the live row arrays, not a copy, so anything written through them changes
            // this matrix directly and does not pass through the frozen check the indexer setter
            // makes; the methods below use it mainly on result matrices they have just created.
            get { return m_data; }
        }

        /// <summary>
        /// Returns a copy of the internal data array stored by this matrix.
        /// </summary>
        internal double[][] ArrayCopy
        {
            get
            {
                // Builds a new jagged array sized from m_rows and m_columns, so the copy shares no
                // row with m_data and later edits to it never reach this matrix; for a 2-by-3
                // matrix this allocates two rows of three doubles, then the nested loop copies the
                // six values one at a time.
                double[][] c = new double[m_rows][];

                for (int i = 0; i < m_rows; i++)
                {
                    c[i] = new double[m_columns];
                }

                for (int j = 0; j < m_rows; j++)
                {
                    for (int k = 0; k < m_columns; k++)
                    {
                        c[j][k] = m_data[j][k];
                    }
                }

                return c;
            }
        }
        
        /// <summary>
        /// Access element i,j of a matrix.
        /// </summary>
        /// <param name="rowIndex">The i,j indicies of the element in the matrix.</param>
        /// <param name="columnIndex">The i,j indicies of the element in the matrix.</param>
        /// <returns>The contents of the requested matrix element.</returns>
        public override double this[int rowIndex, int columnIndex]
        {
            // Reading needs no frozen check; rowIndex selects the row array and columnIndex the
            // slot within it, and an index outside either range throws from the array access
            // itself.
            get { return m_data[rowIndex][columnIndex]; }
            // ThrowIfFrozen runs before the assignment, so a frozen matrix throws with its element
            // unchanged.
            set { ThrowIfFrozen(); m_data[rowIndex][columnIndex] = value; }
        }

        /// <summary>
        /// Constructs an m-by-n matrix of zeros. 
        /// </summary>
        /// <param name="rowDimension">Dimension of the matrix rows (row).</param>
        public DenseMatrix(int rowDimension, int columnDimension)
            : base(rowDimension, columnDimension)
        {
            // The counts are read back from the base class after its constructor has run, so
            // m_rows and m_columns always mirror RowDimension and ColumnDimension; every loop in
            // this class is bounded by these cached copies.
            m_rows = RowDimension;
            m_columns = ColumnDimension;
            // Newly allocated double arrays start at zero, which is what makes this an all-zero
            // matrix without an explicit fill.
            m_data = new double[rowDimension][];
            for (int i = 0; i < rowDimension; i++)
            {
                m_data[i] = new double[columnDimension];
            }
        }

        /// <summary>
        /// Constructs an m-by-n constant matrix.
        /// </summary>
        /// <param name="rowDimension">Dimension of the matrix rows (row).</param>
        /// <param name="elementValue">Fill the matrix with this scalar value..</param>
        public DenseMatrix(int rowDimension, int columnDimension, double elementValue)
            : base(rowDimension, columnDimension)
        {
            // Dimensions are cached from the base class exactly as in the zero-matrix constructor.
            m_rows = RowDimension;
            m_columns = ColumnDimension;
            m_data = new double[rowDimension][];
            for (int i = 0; i < rowDimension; i++)
            {
                m_data[i] = new double[columnDimension];
            }
            // A second pass sets every element to elementValue, so DenseMatrix(2, 2, 1.5) ends up
            // holding four entries of 1.5.
            for (int i = 0; i < rowDimension; i++)
            {
                for (int j = 0; j < columnDimension; j++)
                {
                    m_data[i][j] = elementValue;
                }
            }
        }

        /// <summary>
        /// Constructs a matrix from a 2-d array. 
        /// </summary>
        /// <param name="array">
        /// Two-dimensional array of doubles.
        /// </param>
        /// <exception cref="InvalidOperationException">
        /// All rows must have the same length
        /// </exception>
        /// <see cref="MatrixUtil.CreateRaggedArrayCopy" />
        ///   
        public DenseMatrix(double[][] array)
            : base(array.Length, (array.Length == 0) ? 0 : array[0].Length)
        {
            // The column count came from the first row in the base call; an empty outer array
            // gives a 0-by-0 matrix and no row is ever read.
            m_rows = RowDimension;
            m_columns = ColumnDimension;
            m_data = new double[m_rows][];
            for (int i = 0; i < m_rows; i++)
            {
                // Each row is checked against the first row's width before it is copied; with rows
                // of lengths 3 and 2 the exception is thrown at row 1, after row 0 has already
                // been copied into storage that is then discarded.
                if (array[i].Length != m_columns)
                {
                    throw new InvalidOperationException(CoreLocalization.CannotConstructMatrixFromNonRectangularArray);
                }
                // Values are copied into a fresh row, so later changes to the caller's array do
                // not affect this matrix.
                m_data[i] = new double[m_columns];
                double[] t = m_data[i];
                double[] c = array[i];
                for (int j = 0; j < m_columns; j++)
                {
                    t[j] = c[j];
                }
            }
        }

        /// <summary>
        /// Constructs a matrix from a 2-d array. 
        /// </summary>
        /// <param name="array">
        /// Two-dimensional array of doubles.
        /// </param>
        /// <exception cref="InvalidOperationException">
        /// All rows must have the same length
        /// </exception>
        /// <see cref="MatrixUtil.CreateRaggedArrayCopy" />
        ///   
        [CLSCompliant(false)]
        [CSToJavaExclude("Conflict with DenseMatrix(double[][] A)")]
        public DenseMatrix(double[,] array)
            : base(array.GetLength(0), array.GetLength(1))
        {
            // A rectangular array cannot be ragged, so no width check is needed; GetLength(0)
            // gives the rows, GetLength(1) the columns, and element [i, j] becomes row i, column
            // j.
            m_rows = RowDimension;
            m_columns = ColumnDimension;
            m_data = new double[m_rows][];
            for (int i = 0; i < m_rows; i++)
            {
                m_data[i] = new double[m_columns];
                for (int j = 0; j < m_columns; j++)
                {
                    m_data[i][j] = array[i, j];
                }
            }
        }

        /// <summary>
        /// Constructs a matrix quickly without checking arguments. 
        /// </summary>
        /// <param name="rowDimension">
        /// Dimension of the matrix rows (row).
        /// </param>
        /// <param name="array">
        /// Two-dimensional array of doubles.
        /// </param>
        public DenseMatrix(double[][] array, int rowDimension, int columnDimension)
            : base(rowDimension, columnDimension)
        {
            // Adopts the caller's jagged array as storage with no copy and no shape check, so the
            // caller must supply rowDimension rows of columnDimension values each, and any later
            // write the caller makes to those rows shows up in this matrix.
            m_data = array;
            m_rows = RowDimension;
            m_columns = ColumnDimension;
        }

        /// <summary>
        /// Constructs a matrix from a one-dimensional packed array
        /// </summary>
        /// <param name="elements">One-dimensional array of doubles, 
        /// packed by rows, multiple of m.</param>
        /// <param name="rowDimension">Number of rows.</param>
        /// <exception cref="ArgumentException">Array length be a multiple of <paramref name="rowDimension"/></exception>
        public DenseMatrix(double[] elements, int rowDimension)
            : base(rowDimension, (rowDimension != 0) ? elements.Length / rowDimension : 0)
        {
            // The column count was derived by integer division in the base call, so the product
            // check catches lengths that do not divide evenly: 6 elements with 2 rows give 3
            // columns and pass, while 7 elements with 2 rows also give 3 columns but 2 * 3 = 6
            // differs from 7 and throws; with 0 rows the column count is 0, so only an empty array
            // passes.
            m_rows = RowDimension;
            m_columns = ColumnDimension;
            if (rowDimension * m_columns != elements.Length)
            {
                throw new ArgumentException("Array length must be a multiple of m.");
            }
            m_data = new double[rowDimension][];
            for (int i = 0; i < rowDimension; i++)
            {
                m_data[i] = new double[m_columns];
                for (int j = 0; j < m_columns; j++)
                {
                    // Elements are packed row after row, so element (i, j) sits at index i *
                    // m_columns + j; with 3 columns, row 1 column 2 is read from index 5.
                    m_data[i][j] = elements[i * m_columns + j];
                }
            }
        }

        /// <summary>
        /// Constructs a dense matrix from a matrix of type Matrix3By3.
        /// </summary>
        public DenseMatrix(Matrix3By3 matrix)
            : base(3, 3)
        {
            // The shape is fixed at 3-by-3 by the base call, and every value is read through the
            // source matrix's indexer into new rows.
            m_rows = RowDimension;
            m_columns = ColumnDimension;
            m_data = new double[m_rows][];
            for (int i = 0; i < m_rows; i++)
            {
                m_data[i] = new double[m_columns];
                for (int j = 0; j < m_columns; j++)
                {
                    m_data[i][j] = matrix[i, j];
                }
            }
        }

        /// <summary>
        /// Constructs a dense matrix from a matrix of type Matrix6By6.
        /// </summary>
        public DenseMatrix(Matrix6By6 matrix)
            : base(6, 6)
        {
            // The shape is fixed at 6-by-6 by the base call, and every value is read through the
            // source matrix's indexer into new rows.
            m_rows = RowDimension;
            m_columns = ColumnDimension;
            m_data = new double[m_rows][];
            for (int i = 0; i < m_rows; i++)
            {
                m_data[i] = new double[m_columns];
                for (int j = 0; j < m_columns; j++)
                {
                    m_data[i][j] = matrix[i, j];
                }
            }
        }

        /// <summary>
        /// Constructs a dense matrix from a matrix.
        /// </summary>
        public DenseMatrix(Matrix matrix)
            : base(matrix.RowDimension, matrix.ColumnDimension)
        {
            // Reads every element through the source's indexer, so this accepts any Matrix
            // subclass and always yields full dense storage regardless of how the source keeps its
            // values.
            m_rows = RowDimension;
            m_columns = ColumnDimension;
            m_data = new double[m_rows][];
            for (int i = 0; i < m_rows; i++)
            {
                m_data[i] = new double[m_columns];
                for (int j = 0; j < m_columns; j++)
                {
                    m_data[i][j] = matrix[i, j];
                }
            }
        }

        #region Core Object Methods

        /// <summary>
        /// Constructs a new instance from an existing instance.
        /// </summary>
        /// <param name="existingInstance">The object to copy.</param>
        /// <param name="context">The copy context.</param>
        private DenseMatrix(DenseMatrix existingInstance, CopyContext context)
            : base(existingInstance, context)
        {
            // The base copy constructor has already run with the same context; the cached
            // dimensions are then taken directly from the source instance.
            this.m_rows = existingInstance.m_rows;
            this.m_columns = existingInstance.m_columns;

            // Make a deep copy of each array
            this.m_data = (double[][])existingInstance.m_data.Clone();
            // The outer Clone above duplicates only references to the rows, so each row is
            // replaced with its own clone; without this loop the copy and the original would share
            // rows and a write to one would appear in the other.
            for (int i = 0; i < m_data.Length; i++)
                m_data[i] = (double[])m_data[i].Clone();
        }

        /// <summary>
        /// Clones the matrix.
        /// </summary>
        /// <param name="context">The context to use to perform the copy.</param>
        /// <returns>A copy of this matrix.</returns>
        public override object Clone(CopyContext context)
        {
            // Delegates to the private copy constructor, so every clone owns separate row arrays;
            // the context is passed on to the base class copy.
            return new DenseMatrix(this, context);
        }

        /// <summary>
        /// Enumerates the dependencies of this instance.
        /// </summary>
        /// <param name="enumerator">An instance of a sub-class of DependencyEnumerator that provides dependency handling behavior.</param>
        protected override void EnumerateDependenciesOfMatrixDerivedObject(DependencyEnumerator enumerator)
        {
        }

        /// <summary>
        /// Computes the definition hash code for this instance based only upon the <strong>current</strong> properties of this instance.
        /// </summary>
        /// <returns>definition hash code that only considers the current properties of this instance.</returns>
        protected override int ComputeCurrentDefinitionHashCodeForMatrixDerivedObject()
        {
            // Mixes a fixed constant with the row count, the column count and a hash taken over
            // the row data, so the definition hash depends on both the shape and the current
            // contents.
            return HashCode.Combine(1058450139, m_rows.GetHashCode(), m_columns.GetHashCode(), DefinitionalObject.GetCollectionHashCode(m_data));
        }

        /// <summary>
        /// Determines if the specified <see cref="DefinitionalObject"/> has the same definition as this instance. Both instances are assumed to be of the same type.
        /// </summary>
        /// <param name="other">The other <see cref="DefinitionalObject"/> to compare for same definition.</param>
        /// <returns><see langword="true"/> if the supplied object has the same definition as this instance; <see langword="false"/> otherwise.</returns>
        protected override bool CheckForSameDefinition(Matrix other)
        {
            // The cast yields null for any type other than DenseMatrix, so this never reports the
            // same definition as another Matrix subclass holding equal values; the shape is
            // compared before the row data.
            DenseMatrix denseMatrix = other as DenseMatrix;
            return denseMatrix != null
                && m_rows == denseMatrix.m_rows
                && m_columns == denseMatrix.m_columns
                && DefinitionalObject.AreSameDefinition(m_data, denseMatrix.m_data);
        }

        /// <summary>
        /// Tests to see if the specified object is a matrix of the same dimensions as this one and with the same contents.
        /// </summary>
        /// <param name="obj">The object to compare for equality.</param>
        /// <returns>Returns <see langword="true" /> if the supplied object is equal to this one; otherwise, <see langword="false" />.</returns>
        public override bool Equals(object obj)
        {
            // Only another DenseMatrix can be equal; the shape is compared first, and when it
            // differs same is already false so neither loop runs.
            DenseMatrix matrix = obj as DenseMatrix;
            bool same = matrix != null;
            if (same)
            {
                same = RowDimension == matrix.RowDimension && ColumnDimension == matrix.ColumnDimension;
                // Both loop conditions test same, so the scan stops at the first mismatching
                // element; the comparison is exact, so values differing only by rounding are
                // unequal and a matrix holding NaN is never equal even to itself.
                for (int i = 0; i < RowDimension && same != false; i++)
                {
                    for (int j = 0; j < ColumnDimension && same != false; j++)
                    {
                        same = this[i, j] == matrix[i, j];
                    }
                }
            }

            return same;
        }

        /// <summary>
        /// Code to quickly tell if this matrix could possibly equal another matrix.
        /// </summary>
        public override int GetHashCode()
        {
            // Defers to the base class, so no element values are read when hashing here.
            return base.GetHashCode();
        }

        #endregion Core Object Methods

        #region Matrix methods

        /// <summary>
        /// Sets the entire matrix to zero.
        /// </summary>
        public void Clear()
        {
            // The frozen check comes before the loop, so a frozen matrix throws with no element
            // changed; otherwise every element is set to 0.0 in place and the shape and row arrays
            // are kept.
            if (IsFrozen)
            {
                throw new ObjectFrozenException(this);
            }

            for (int i = 0; i < m_rows; i++)
            {
                for (int j = 0; j < m_columns; j++)
                {
                    m_data[i][j] = 0.0;
                }
            }
        }

        /// <summary>
        /// Returns the transpose of this matrix.
        /// </summary>
        public override Matrix Transpose()
        {
            // The result has the dimensions swapped, and the outer loop walks result rows, which
            // are source columns, so element (j, i) of this lands at (i, j); a 2-by-3 input gives
            // a 3-by-2 result in which x[2][0] equals m_data[0][2].
            DenseMatrix x = new DenseMatrix(m_columns, m_rows);
            for (int i = 0; i < m_columns; i++)
            {
                double[] xi = x.m_data[i];
                for (int j = 0; j < m_rows; j++)
                {
                    xi[j] = m_data[j][i];
                }
            }
            return x;
        }

        #endregion Matrix methods

        #region Dual dispatch methods

        /// <summary>
        /// First step of the double dispatch: this is statically a DenseMatrix, so the call reaches
        /// the addend's overload for a DenseMatrix, whose own code handles its actual type;
        /// swapping the operands is harmless because addition commutes.
        /// </summary>
        internal override Matrix Add(Matrix addend)
        {
            return addend.Add(this);
        }

        /// <summary>
        /// A 3-by-3 operand requires exactly 3 rows and 3 columns here, otherwise it throws; the
        /// sums go into a new DenseMatrix and neither operand is changed.
        /// </summary>
        internal override Matrix Add(Matrix3By3 addend)
        {
            if (m_rows != 3) { throw new InvalidOperationException(CoreLocalization.MatrixDimensionsInvalid); }
            if (m_columns != 3) { throw new InvalidOperationException(CoreLocalization.MatrixDimensionsInvalid); }
            
            DenseMatrix sumMatrix = new DenseMatrix(m_rows, m_columns);
            for (int elementRow = 0; elementRow < m_rows; elementRow++)
            {
                double[] matrixRow = m_data[elementRow];
                double[] sumRow = sumMatrix.m_data[elementRow];

                for (int elementColumn = 0; elementColumn < m_columns; elementColumn++)
                {
                    sumRow[elementColumn] = matrixRow[elementColumn] + addend[elementRow, elementColumn];
                }
            }
            return sumMatrix;
        }

        /// <summary>
        /// Same as the 3-by-3 case with a fixed 6-by-6 operand, so both dimensions must be exactly
        /// 6.
        /// </summary>
        internal override Matrix Add(Matrix6By6 addend)
        {
            if (m_rows != 6) { throw new InvalidOperationException(CoreLocalization.MatrixDimensionsInvalid); }
            if (m_columns != 6) { throw new InvalidOperationException(CoreLocalization.MatrixDimensionsInvalid); }
            
            DenseMatrix sumMatrix = new DenseMatrix(m_rows, m_columns);
            for (int elementRow = 0; elementRow < m_rows; elementRow++)
            {
                double[] matrixRow = m_data[elementRow];
                double[] sumRow = sumMatrix.m_data[elementRow];

                for (int elementColumn = 0; elementColumn < m_columns; elementColumn++)
                {
                    sumRow[elementColumn] = matrixRow[elementColumn] + addend[elementRow, elementColumn];
                }
            }
            return sumMatrix;
        }

        /// <summary>
        /// After the base dimension check, each row of both operands and of the result is fetched
        /// once so the inner loop works on plain arrays; the result is a new matrix of elementwise
        /// sums.
        /// </summary>
        internal override Matrix Add(DenseMatrix addend)
        {
            CheckMatrixDimensions(addend);

            DenseMatrix sumMatrix = new DenseMatrix(m_rows, m_columns);
            for (int elementRow = 0; elementRow < m_rows; elementRow++)
            {
                double[] matrixRow = m_data[elementRow];
                double[] addendRow = addend.m_data[elementRow];
                double[] sumRow = sumMatrix.m_data[elementRow];
                for (int elementColumn = 0; elementColumn < m_columns; elementColumn++)
                {
                    sumRow[elementColumn] = matrixRow[elementColumn] + addendRow[elementColumn];
                }
            }
            return sumMatrix;
        }

        /// <summary>
        /// Only the diagonal is added: in each row the columns before the diagonal are copied, the
        /// diagonal column gets addend.Array[row] added, and the remaining columns are copied; for
        /// row 1 of a 3-by-3, column 0 is copied, column 1 becomes m[1][1] + d[1] and column 2 is
        /// copied. Writing at column elementRow needs at least as many columns as rows.
        /// </summary>
        internal override Matrix Add(DiagonalMatrix addend)
        {
            CheckMatrixDimensions(addend);
            DenseMatrix sumMatrix = new DenseMatrix(m_rows, m_columns);
            for (int elementRow = 0; elementRow < m_rows; elementRow++)
            {
                double[] matrixRow = m_data[elementRow];
                double[] sumRow = sumMatrix.m_data[elementRow];
                int elementColumn = 0;
                for (; elementColumn < elementRow; elementColumn++)
                {
                    sumRow[elementColumn] = matrixRow[elementColumn];
                }
                sumRow[elementColumn] = matrixRow[elementColumn] + addend.Array[elementRow];
                elementColumn++;
                for (; elementColumn < m_columns; elementColumn++)
                {
                    sumRow[elementColumn] = matrixRow[elementColumn];
                }
            }
            return sumMatrix;
        }

        /// <summary>
        /// Dispatches with this as the minuend: subtrahend.SubtractFrom(this) returns this minus
        /// subtrahend, and the two method names carry the operand order because subtraction does
        /// not commute.
        /// </summary>
        internal override Matrix SubtractBy(Matrix subtrahend)
        {
            return subtrahend.SubtractFrom(this);
        }

        /// <summary>
        /// Computes this minus the 3-by-3 operand element by element, so an element of 5 here and 2
        /// in the subtrahend gives 3; both dimensions must be exactly 3.
        /// </summary>
        internal override Matrix SubtractBy(Matrix3By3 subtrahend)
        {
            if (m_rows != 3) { throw new InvalidOperationException(CoreLocalization.MatrixDimensionsInvalid); }
            if (m_columns != 3) { throw new InvalidOperationException(CoreLocalization.MatrixDimensionsInvalid); }
            
            DenseMatrix differenceMatrix = new DenseMatrix(m_rows, m_columns);
            for (int elementRow = 0; elementRow < m_rows; elementRow++)
            {
                double[] matrixRow = m_data[elementRow];
                double[] differenceRow = differenceMatrix.m_data[elementRow];
                for (int elementColumn = 0; elementColumn < m_columns; elementColumn++)
                {
                    differenceRow[elementColumn] = matrixRow[elementColumn] - subtrahend[elementRow, elementColumn];
                }
            }
            return differenceMatrix;
        }

        /// <summary>
        /// Reverse order of the method above: the 3-by-3 operand is the minuend, so an element of 5
        /// there and 2 here gives 3 in the result.
        /// </summary>
        internal override Matrix SubtractFrom(Matrix3By3 minuend)
        {
            if (m_rows != 3) { throw new InvalidOperationException(CoreLocalization.MatrixDimensionsInvalid); }
            if (m_columns != 3) { throw new InvalidOperationException(CoreLocalization.MatrixDimensionsInvalid); }
            
            DenseMatrix differenceMatrix = new DenseMatrix(m_rows, m_columns);
            for (int elementRow = 0; elementRow < m_rows; elementRow++)
            {
                double[] matrixRow = m_data[elementRow];
                double[] differenceRow = differenceMatrix.m_data[elementRow];

                for (int elementColumn = 0; elementColumn < m_columns; elementColumn++)
                {
                    differenceRow[elementColumn] = minuend[elementRow, elementColumn] - matrixRow[elementColumn];
                }
            }
            return differenceMatrix;
        }

        /// <summary>
        /// Computes this minus the 6-by-6 operand element by element; both dimensions must be
        /// exactly 6.
        /// </summary>
        internal override Matrix SubtractBy(Matrix6By6 subtrahend)
        {
            if (m_rows != 6) { throw new InvalidOperationException(CoreLocalization.MatrixDimensionsInvalid); }
            if (m_columns != 6) { throw new InvalidOperationException(CoreLocalization.MatrixDimensionsInvalid); }
            
            DenseMatrix differenceMatrix = new DenseMatrix(m_rows, m_columns);
            for (int elementRow = 0; elementRow < m_rows; elementRow++)
            {
                double[] matrixRow = m_data[elementRow];
                double[] differenceRow = differenceMatrix.m_data[elementRow];
                for (int elementColumn = 0; elementColumn < m_columns; elementColumn++)
                {
                    differenceRow[elementColumn] = matrixRow[elementColumn] - subtrahend[elementRow, elementColumn];
                }
            }
            return differenceMatrix;
        }

        /// <summary>
        /// The 6-by-6 operand is the minuend here, so each result element is its value minus the
        /// matching element of this matrix.
        /// </summary>
        internal override Matrix SubtractFrom(Matrix6By6 minuend)
        {
            if (m_rows != 6) { throw new InvalidOperationException(CoreLocalization.MatrixDimensionsInvalid); }
            if (m_columns != 6) { throw new InvalidOperationException(CoreLocalization.MatrixDimensionsInvalid); }
            
            DenseMatrix differenceMatrix = new DenseMatrix(m_rows, m_columns);
            for (int elementRow = 0; elementRow < m_rows; elementRow++)
            {
                double[] matrixRow = m_data[elementRow];
                double[] differenceRow = differenceMatrix.m_data[elementRow];
                for (int elementColumn = 0; elementColumn < m_columns; elementColumn++)
                {
                    differenceRow[elementColumn] = minuend[elementRow, elementColumn] - matrixRow[elementColumn];
                }
            }
            return differenceMatrix;
        }

        /// <summary>
        /// Reached when the other operand dispatches here, so the result is minuend minus this: a
        /// minuend element of 4 and an element of 1 here give 3.
        /// </summary>
        internal override Matrix SubtractFrom(DenseMatrix minuend)
        {
            CheckMatrixDimensions(minuend);

            DenseMatrix differenceMatrix = new DenseMatrix(m_rows, m_columns);
            for (int elementRow = 0; elementRow < m_rows; elementRow++)
            {
                double[] minuendRow = minuend.m_data[elementRow];
                double[] matrixRow = m_data[elementRow];
                double[] differenceRow = differenceMatrix.m_data[elementRow];
                for (int elementColumn = 0; elementColumn < m_columns; elementColumn++)
                {
                    differenceRow[elementColumn] = minuendRow[elementColumn] - matrixRow[elementColumn];
                }
            }

            return differenceMatrix;
        }

        /// <summary>
        /// A diagonal minuend is zero off the diagonal, so those result elements are just the
        /// negated elements of this, and the diagonal is d[i] - m[i][i]; with d[0] = 5 and row 0 of
        /// this equal to [2, 3], row 0 of the result is [3, -3].
        /// </summary>
        internal override Matrix SubtractFrom(DiagonalMatrix minuend)
        {
            CheckMatrixDimensions(minuend);
            DenseMatrix differenceMatrix = new DenseMatrix(m_rows, m_columns);
            for (int elementRow = 0; elementRow < m_rows; elementRow++)
            {
                double[] matrixRow = m_data[elementRow];
                double[] differenceRow = differenceMatrix.m_data[elementRow];
                int elementColumn = 0;
                for (; elementColumn < elementRow; elementColumn++)
                {
                    differenceRow[elementColumn] = -matrixRow[elementColumn];
                }
                differenceRow[elementColumn] = minuend.Array[elementRow] - matrixRow[elementColumn];
                elementColumn++;
                for (; elementColumn < m_columns; elementColumn++)
                {
                    differenceRow[elementColumn] = -matrixRow[elementColumn];
                }
            }
            return differenceMatrix;
        }

        /// <summary>
        /// Dispatches to the other operand's overload for a DenseMatrix; swapping the operands is
        /// harmless because the elementwise product commutes.
        /// </summary>
        internal override Matrix ElementMultiply(Matrix matrix)
        {
            return matrix.ElementMultiply(this);
        }

        /// <summary>
        /// Elementwise, not linear algebraic, product with a 3-by-3 operand; each result element is
        /// the product of the elements at the same position, and both dimensions must be 3.
        /// </summary>
        internal override Matrix ElementMultiply(Matrix3By3 matrix)
        {
            if (m_rows != 3) { throw new InvalidOperationException(CoreLocalization.MatrixDimensionsInvalid); }
            if (m_columns != 3) { throw new InvalidOperationException(CoreLocalization.MatrixDimensionsInvalid); }
            
            DenseMatrix productMatrix = new DenseMatrix(m_rows, m_columns);
            for (int elementRow = 0; elementRow < m_rows; elementRow++)
            {
                double[] matrixRow = m_data[elementRow];
                double[] productRow = productMatrix.m_data[elementRow];
                for (int elementColumn = 0; elementColumn < m_columns; elementColumn++)
                {
                    productRow[elementColumn] = matrixRow[elementColumn] * matrix[elementRow, elementColumn];
                }
            }
            return productMatrix;
        }

        /// <summary>
        /// Elementwise product with a 6-by-6 operand; both dimensions must be exactly 6.
        /// </summary>
        internal override Matrix ElementMultiply(Matrix6By6 matrix)
        {
            if (m_rows != 6) { throw new InvalidOperationException(CoreLocalization.MatrixDimensionsInvalid); }
            if (m_columns != 6) { throw new InvalidOperationException(CoreLocalization.MatrixDimensionsInvalid); }
            
            DenseMatrix productMatrix = new DenseMatrix(m_rows, m_columns);
            for (int elementRow = 0; elementRow < m_rows; elementRow++)
            {
                double[] matrixRow = m_data[elementRow];
                double[] productRow = productMatrix.m_data[elementRow];
                for (int elementColumn = 0; elementColumn < m_columns; elementColumn++)
                {
                    productRow[elementColumn] = matrixRow[elementColumn] * matrix[elementRow, elementColumn];
                }
            }
            return productMatrix;
        }

        /// <summary>
        /// Elementwise product of two dense matrices of matching shape, with each row fetched once
        /// per pass of the outer loop.
        /// </summary>
        internal override Matrix ElementMultiply(DenseMatrix matrix)
        {
            CheckMatrixDimensions(matrix);

            DenseMatrix productMatrix = new DenseMatrix(m_rows, m_columns);
            for (int elementRow = 0; elementRow < m_rows; elementRow++)
            {
                double[] matrixRow = m_data[elementRow];
                double[] multiplierRow = matrix.m_data[elementRow];
                double[] productRow = productMatrix.m_data[elementRow];
                for (int elementColumn = 0; elementColumn < m_columns; elementColumn++)
                {
                    productRow[elementColumn] = matrixRow[elementColumn] * multiplierRow[elementColumn];
                }
            }

            return productMatrix;
        }

        /// <summary>
        /// Returns a DiagonalMatrix rather than a dense one: only the diagonal products m[i][i] *
        /// d[i] are kept, as the diagonal operand has no off-diagonal values; with d = [2, 3] and
        /// this = [[1, 4], [5, 6]] the result diagonal is [2, 18].
        /// </summary>
        internal override Matrix ElementMultiply(DiagonalMatrix matrix)
        {
            CheckMatrixDimensions(matrix);
            double[] elementArray = new double[RowDimension];
            for (int i = 0; i < RowDimension; i++)
            {
                elementArray[i] = matrix.Array[i] * m_data[i][i];
            }

            return new DiagonalMatrix(elementArray);
        }

        /// <summary>
        /// Dispatches with this as the dividend: divisor.ElementLeftDivide(this) returns this
        /// divided element by element by the divisor, the method names keeping the order since
        /// division does not commute.
        /// </summary>
        internal override Matrix ElementRightDivide(Matrix divisor)
        {
            return divisor.ElementLeftDivide(this);
        }

        /// <summary>
        /// Divides each element of this by the matching element of the 3-by-3 divisor; a zero
        /// divisor gives infinity or NaN under floating-point rules rather than an exception.
        /// </summary>
        internal override Matrix ElementRightDivide(Matrix3By3 divisor)
        {
            if (m_rows != 3) { throw new InvalidOperationException(CoreLocalization.MatrixDimensionsInvalid); }
            if (m_columns != 3) { throw new InvalidOperationException(CoreLocalization.MatrixDimensionsInvalid); }
            
            DenseMatrix quotientMatrix = new DenseMatrix(m_rows, m_columns);
            for (int elementRow = 0; elementRow < m_rows; elementRow++)
            {
                double[] matrixRow = m_data[elementRow];
                double[] quotientRow = quotientMatrix.m_data[elementRow];
                
                for (int elementColumn = 0; elementColumn < m_columns; elementColumn++)
                {
                    quotientRow[elementColumn] = matrixRow[elementColumn] / divisor[elementRow, elementColumn];
                }
            }
            return quotientMatrix;
        }

        /// <summary>
        /// Here this matrix is the divisor: each result element is the 3-by-3 dividend's element
        /// over the matching element of this.
        /// </summary>
        internal override Matrix ElementLeftDivide(Matrix3By3 dividend)
        {
            if (m_rows != 3) { throw new InvalidOperationException(CoreLocalization.MatrixDimensionsInvalid); }
            if (m_columns != 3) { throw new InvalidOperationException(CoreLocalization.MatrixDimensionsInvalid); }
            
            DenseMatrix quotientMatrix = new DenseMatrix(m_rows, m_columns);
            for (int elementRow = 0; elementRow < m_rows; elementRow++)
            {
                double[] matrixRow = m_data[elementRow];
                double[] quotientRow = quotientMatrix.m_data[elementRow];
                for (int elementColumn = 0; elementColumn < m_columns; elementColumn++)
                {
                    quotientRow[elementColumn] = dividend[elementRow, elementColumn] / matrixRow[elementColumn];
                }
            }
            return quotientMatrix;
        }

        /// <summary>
        /// Divides each element of this by the matching element of the 6-by-6 divisor; both
        /// dimensions must be exactly 6.
        /// </summary>
        internal override Matrix ElementRightDivide(Matrix6By6 divisor)
        {
            if (m_rows != 6) { throw new InvalidOperationException(CoreLocalization.MatrixDimensionsInvalid); }
            if (m_columns != 6) { throw new InvalidOperationException(CoreLocalization.MatrixDimensionsInvalid); }
            
            DenseMatrix quotientMatrix = new DenseMatrix(m_rows, m_columns);
            for (int elementRow = 0; elementRow < m_rows; elementRow++)
            {
                double[] matrixRow = m_data[elementRow];
                double[] quotientRow = quotientMatrix.m_data[elementRow];
                for (int elementColumn = 0; elementColumn < m_columns; elementColumn++)
                {
                    quotientRow[elementColumn] = matrixRow[elementColumn] / divisor[elementRow, elementColumn];
                }
            }
            return quotientMatrix;
        }

        /// <summary>
        /// This matrix is the divisor for the 6-by-6 dividend, so each result element is the
        /// dividend's element over the matching element of this.
        /// </summary>
        internal override Matrix ElementLeftDivide(Matrix6By6 dividend)
        {
            if (m_rows != 6) { throw new InvalidOperationException(CoreLocalization.MatrixDimensionsInvalid); }
            if (m_columns != 6) { throw new InvalidOperationException(CoreLocalization.MatrixDimensionsInvalid); }
            
            DenseMatrix quotientMatrix = new DenseMatrix(m_rows, m_columns);
            for (int elementRow = 0; elementRow < m_rows; elementRow++)
            {
                double[] matrixRow = m_data[elementRow];
                double[] quotientRow = quotientMatrix.m_data[elementRow];
                for (int elementColumn = 0; elementColumn < m_columns; elementColumn++)
                {
                    quotientRow[elementColumn] = dividend[elementRow, elementColumn] / matrixRow[elementColumn];
                }
            }
            return quotientMatrix;
        }

        /// <summary>
        /// Reached through dispatch from the dividend, so each result element is the dividend's
        /// element over this one's: 6 over 3 gives 2.
        /// </summary>
        internal override Matrix ElementLeftDivide(DenseMatrix dividend)
        {
            CheckMatrixDimensions(dividend);

            DenseMatrix quotientMatrix = new DenseMatrix(m_rows, m_columns);
            for (int elementRow = 0; elementRow < m_rows; elementRow++)
            {
                double[] matrixRow = m_data[elementRow];
                double[] dividendRow = dividend.m_data[elementRow];
                double[] quotientRow = quotientMatrix.m_data[elementRow];
                for (int elementColumn = 0; elementColumn < m_columns; elementColumn++)
                {
                    quotientRow[elementColumn] = dividendRow[elementColumn] / matrixRow[elementColumn];
                }
            }

            return quotientMatrix;
        }

        /// <summary>
        /// The diagonal dividend is zero off the diagonal, and 0 over a non-zero element is 0,
        /// which the newly zeroed result already holds; the loops write only where this matrix
        /// holds 0.0, recording 0 over 0 as NaN, and the diagonal is computed directly. With d[0] =
        /// 4 and row 0 of this equal to [2, 0], row 0 of the result is [2, NaN].
        /// </summary>
        internal override Matrix ElementLeftDivide(DiagonalMatrix dividend)
        {
            CheckMatrixDimensions(dividend);

            DenseMatrix quotientMatrix = new DenseMatrix(m_rows, m_columns);
            for (int elementRow = 0; elementRow < m_rows; elementRow++)
            {
                double[] quotientRow = quotientMatrix.Array[elementRow];
                double[] matrixRow = m_data[elementRow];
                int elementColumn = 0;
                for (; elementColumn < elementRow; elementColumn++)
                {
                    if (matrixRow[elementColumn] == 0.0)
                    {
                        quotientRow[elementColumn] = Double.NaN;
                    }
                }
                quotientRow[elementColumn] = dividend.Array[elementRow] / matrixRow[elementColumn];
                elementColumn++;
                for (; elementColumn < m_columns; elementColumn++)
                {
                    if (matrixRow[elementColumn] == 0.0)
                    {
                        quotientRow[elementColumn] = Double.NaN;
                    }
                }
            }

            return quotientMatrix;
        }

        /// <summary>
        /// Multiply a matrix by a scalar, <strong>r*A</strong>.
        /// </summary>
        /// <param name="factor">Scalar factor.</param>
        public override Matrix Multiply(double factor)
        {
            // Scaling builds a new matrix and writes through its live storage, leaving this matrix
            // unchanged; MultiplyAssign below is the in-place form.
            DenseMatrix productMatrix = new DenseMatrix(m_rows, m_columns);
            double[][] c = productMatrix.Array;
            for (int i = 0; i < m_rows; i++)
            {
                for (int j = 0; j < m_columns; j++)
                {
                    c[i][j] = factor * m_data[i][j];
                }
            }
            return productMatrix;
        }

        /// <summary>
        /// Linear algebraic matrix multiplication, <strong>S * this</strong>.
        /// </summary>
        /// <param name="s">Scalar factor.</param>
        public DenseMatrix MultiplyAssign(double s)
        {
            // The frozen check comes before any write, so a frozen matrix throws with no element
            // scaled; otherwise every element is multiplied in place and this same instance is
            // returned so calls can be chained.
            if (this.IsFrozen)
            {
                throw new ObjectFrozenException(this);
            }

            for (int i = 0; i < m_rows; i++)
            {
                for (int j = 0; j < m_columns; j++)
                {
                    m_data[i][j] = s * m_data[i][j];
                }
            }
            return this;
        }

        /// <summary>
        /// Dispatches with this on the left: multiplier.PreMultiply(this) returns this times
        /// multiplier, and the names keep the order since matrix products do not commute.
        /// </summary>
        internal override Matrix PostMultiply(Matrix multiplier)
        {
            return multiplier.PreMultiply(this);
        }

        /// <summary>
        /// Only the column count must be 3, since the right factor is 3-by-3, and the result keeps
        /// this matrix's shape; each entry sums three products of a row of this with a column of
        /// the multiplier, so a 2-by-3 matrix times a 3-by-3 gives 2-by-3.
        /// </summary>
        internal override Matrix PostMultiply(Matrix3By3 multiplier)
        {
            if (m_columns != 3) { throw new InvalidOperationException(CoreLocalization.MatrixDimensionsInvalid); }
            
            DenseMatrix productMatrix = new DenseMatrix(m_rows, m_columns);
            for (int elementRow = 0; elementRow < m_rows; elementRow++)
            {
                double[] matrixRow = m_data[elementRow];
                double[] productRow = productMatrix.m_data[elementRow];

                for (int j = 0; j < m_columns; j++)
                {
                    double product = 0;
                    for (int k = 0; k < 3; k++)
                        product += matrixRow[k] * multiplier[k, j];
                    productRow[j] = product;
                }
            }
            return productMatrix;
        }

        /// <summary>
        /// Computes the 3-by-3 multiplicand times this, so this must have 3 rows and the result is
        /// 3 by m_columns; result entry (i, j) is the sum over k of multiplicand[i, k] *
        /// m_data[k][j].
        /// </summary>
        internal override Matrix PreMultiply(Matrix3By3 multiplicand)
        {
            if (m_rows != 3) { throw new InvalidOperationException(CoreLocalization.MatrixDimensionsInvalid); }
            
            DenseMatrix productMatrix = new DenseMatrix(m_rows, m_columns);
            for (int i = 0; i < 3; i++)
            {
                double[] multiplicandRow = productMatrix.m_data[i];
                for (int j = 0; j < m_columns; j++)
                {
                    double product = 0;
                    for (int k = 0; k < 3; k++)
                        product += multiplicand[i, k] * m_data[k][j];
                    multiplicandRow[j] = product;
                }
            }
            return productMatrix;
        }

        /// <summary>
        /// Same as the 3-by-3 post-multiplication with a 6-by-6 right factor, so only the column
        /// count must be 6 and each entry sums six products.
        /// </summary>
        internal override Matrix PostMultiply(Matrix6By6 multiplier)
        {
            if (m_columns != 6) { throw new InvalidOperationException(CoreLocalization.MatrixDimensionsInvalid); }
            
            DenseMatrix productMatrix = new DenseMatrix(m_rows, m_columns);
            for (int elementRow = 0; elementRow < m_rows; elementRow++)
            {
                double[] matrixRow = m_data[elementRow];
                double[] productRow = productMatrix.m_data[elementRow];

                for (int j = 0; j < m_columns; j++)
                {
                    double product = 0;
                    for (int k = 0; k < 6; k++)
                        product += matrixRow[k] * multiplier[k, j];
                    productRow[j] = product;
                }
            }
            return productMatrix;
        }

        /// <summary>
        /// Computes the 6-by-6 multiplicand times this, so this must have 6 rows; each result entry
        /// sums six products.
        /// </summary>
        internal override Matrix PreMultiply(Matrix6By6 multiplicand)
        {
            if (m_rows != 6) { throw new InvalidOperationException(CoreLocalization.MatrixDimensionsInvalid); }
            
            DenseMatrix productMatrix = new DenseMatrix(m_rows, m_columns);
            for (int i = 0; i < 6; i++)
            {
                double[] multiplicandRow = productMatrix.m_data[i];
                for (int j = 0; j < m_columns; j++)
                {
                    double product = 0;
                    for (int k = 0; k < 6; k++)
                        product += multiplicand[i, k] * m_data[k][j];
                    multiplicandRow[j] = product;
                }
            }
            return productMatrix;
        }

        /// <summary>
        /// Computes multiplicand times this, so the multiplicand's column count must equal this
        /// matrix's row count; the result has the multiplicand's rows and this matrix's columns, so
        /// 2-by-3 times 3-by-4 gives 2-by-4, each entry a sum of 3 products.
        /// </summary>
        internal override Matrix PreMultiply(DenseMatrix multiplicand)
        {
            if (m_rows != multiplicand.m_columns) { throw new InvalidOperationException(CoreLocalization.MatrixDimensionsInvalid); }

            DenseMatrix productMatrix = new DenseMatrix(multiplicand.RowDimension, ColumnDimension);
            for (int multiplicandRowIndex = 0; multiplicandRowIndex < multiplicand.RowDimension; multiplicandRowIndex++)
            {
                double[] multiplicandRow = multiplicand.m_data[multiplicandRowIndex];
                double[] productRow = productMatrix.m_data[multiplicandRowIndex];
                for (int productColumnIndex = 0; productColumnIndex < ColumnDimension; productColumnIndex++)
                {
                    double product = 0;
                    for (int multiplicandColumnIndex = 0; multiplicandColumnIndex < multiplicand.ColumnDimension; multiplicandColumnIndex++)
                        product += multiplicandRow[multiplicandColumnIndex] * m_data[multiplicandColumnIndex][productColumnIndex];
                    productRow[productColumnIndex] = product;
                }
            }

            return productMatrix;
        }

        /// <summary>
        /// A diagonal left factor scales each row of this by its diagonal value: with d = [2, 3]
        /// and rows [1, 1] and [4, 5], the result rows are [2, 2] and [12, 15]; the row count is
        /// taken from the multiplicand.
        /// </summary>
        internal override Matrix PreMultiply(DiagonalMatrix multiplicand)
        {
            if (m_rows != multiplicand.ColumnDimension) { throw new InvalidOperationException(CoreLocalization.MatrixDimensionsInvalid); }

            DenseMatrix productMatrix = new DenseMatrix(multiplicand.RowDimension, ColumnDimension);
            for (int multiplicandRowIndex = 0; multiplicandRowIndex < multiplicand.RowDimension; multiplicandRowIndex++)
            {
                double[] productRow = productMatrix.Array[multiplicandRowIndex];
                double[] matrixRow = m_data[multiplicandRowIndex];
                double multiplicandElement = multiplicand.Array[multiplicandRowIndex];
                for (int productColumnIndex = 0; productColumnIndex < ColumnDimension; productColumnIndex++)
                {
                    productRow[productColumnIndex] = multiplicandElement * matrixRow[productColumnIndex];
                }
            }

            return productMatrix;
        }

        #endregion Dual dispatch methods

        #region extra methods

        /// <summary>
        /// Multiply a matrix by a vector returning a vector, <strong>A * v</strong>.
        /// </summary>
        /// <param name="vector">The vector to multiply.</param>
        /// <exception cref="InvalidOperationException">Matrix and vector dimensions must agree.</exception>
        public double[] Multiply(double[] vector)
        {
            // The vector's length must equal the column count, and the result has one entry per
            // row: [[1, 2, 3], [4, 5, 6]] times [1, 0, 1] gives [4, 10].
            if (vector.Length != m_columns)
            {
                throw new InvalidOperationException(CoreLocalization.MatrixDimensionsInvalid);
            }

            double[] productVector = new double[m_rows];
            for (int rowIndex = 0; rowIndex < m_rows; rowIndex++)
            {
                double[] matrixRow = m_data[rowIndex];
                double product = 0.0;
                for (int columnIndex = 0; columnIndex < m_columns; columnIndex++)
                {
                    product += matrixRow[columnIndex] * vector[columnIndex];
                }
                productVector[rowIndex] = product;
            }

            return productVector;
        }

        /// <summary>
        /// Calculates the product <strong>A*v</strong> where <strong>A</strong> is this matrix and <strong>v</strong> is a vector.
        /// </summary>
        /// <param name="matrix">The matrix that multiplies the vector.</param>
        /// <param name="vector">The vector that is being multiplied by the matrix.</param>
        public static double[] operator *(DenseMatrix matrix, double[] vector)
        {
            // The operator only forwards to Multiply, so it throws the same exception on a length
            // mismatch.
            return matrix.Multiply(vector);
        }

        /// <summary>
        /// Solves system of linear equation <strong>A*x = b</strong> for <strong>x</strong> where <strong>A</strong> is this matrix and <strong>b</strong> is a vector. Uses LUDecomposition for square matrices, uses QRDecomposition for all others.
        /// </summary>
        /// <param name="vectorB">The vector <strong>b</strong>.</param>
        public double[] Solve(double[] vectorB)
        {
            // A non-square matrix is solved through QRDecomposition and a square one through
            // LUDecomposition; the result and any failure come from those classes.
            if (m_rows != m_columns)
            {
                return new QRDecomposition(this).Solve(vectorB);
            }
            return new LUDecomposition(this).Solve(vectorB);
        }

        /// <summary>
        /// Identity Matrix
        /// </summary>
        /// <param name="m">Dimension of the matrix rows (row).</param>
        /// <param name="n">Dimension of the matrix columns (column).</param>
        public static DenseMatrix Identity(int m, int n)
        {
            // Rectangular shapes are allowed, with 1.0 wherever the row and column indices match:
            // Identity(2, 3) puts ones at (0, 0) and (1, 1) and zeros elsewhere.
            DenseMatrix result = new DenseMatrix(m, n);
            double[][] x = result.Array;
            for (int i = 0; i < m; i++)
            {
                for (int j = 0; j < n; j++)
                {
                    x[i][j] = (i == j ? 1.0 : 0.0);
                }
            }
            return result;
        }

        /// <summary>
        /// One norm
        /// </summary>
        /// <returns>Maximum column sum.</returns>
        internal double Norm1()
        {
            // Takes the largest column sum of absolute values: for [[1, -2], [3, 4]] the column
            // sums are 4 and 6, giving 6. An empty matrix gives 0.0 because the running maximum
            // starts there and sums are never negative.
            double result = 0.0;
            for (int j = 0; j < m_columns; j++)
            {
                double sum = 0.0;
                for (int i = 0; i < m_rows; i++)
                {
                    sum += System.Math.Abs(m_data[i][j]);
                }
                result = System.Math.Max(result, sum);
            }
            return result;
        }

        /// <summary>
        /// Infinity norm
        /// </summary>
        /// <returns>Maximum row sum.</returns>
        internal double NormInf()
        {
            // Takes the largest row sum of absolute values: for [[1, -2], [3, 4]] the row sums are
            // 3 and 7, giving 7; an empty matrix gives 0.0.
            double result = 0.0;
            for (int i = 0; i < m_rows; i++)
            {
                double sum = 0.0;
                for (int j = 0; j < m_columns; j++)
                {
                    sum += System.Math.Abs(m_data[i][j]);
                }
                result = System.Math.Max(result, sum);
            }
            return result;
        }

        /// <summary>
        /// Frobenius(uclidean) norm
        /// </summary>
        /// <returns>Sqrt of sum of squares of all elements.</returns>
        internal double NormF()
        {
            // Each element is folded into the running value with Maths.Hypot, one element at a
            // time, instead of summing squares first and taking a single root at the end.
            double sum = 0d;
            for (int i = 0; i < m_rows; i++)
            {
                for (int j = 0; j < m_columns; j++)
                {
                    sum = Maths.Hypot(sum, m_data[i][j]);
                }
            }
            return sum;
        }

        /// <summary>
        /// Unary minus
        /// </summary>
        /// <returns>-A</returns>
        internal DenseMatrix UnaryMinus()
        {
            // Builds a new matrix holding the negated elements and leaves this matrix unchanged.
            DenseMatrix x = new DenseMatrix(m_rows, m_columns);
            double[][] c = x.Array;
            for (int i = 0; i < m_rows; i++)
            {
                for (int j = 0; j < m_columns; j++)
                {
                    c[i][j] = -m_data[i][j];
                }
            }
            return x;
        }

        /// <summary>
        /// Solve A*X = B
        /// </summary>
        /// <param name="B">right hand side.</param>
        /// <returns>the solution vector, X.</returns>
        internal DenseMatrix Solve(DenseMatrix B)
        {
            // Uses the same routing as the vector form, QR for non-square and LU for square, with
            // each column of B treated as a separate right-hand side.
            if (m_rows != m_columns)
            {
                return new QRDecomposition(this).Solve(B);
            }
            return new LUDecomposition(this).Solve(B);
        }

        /// <summary>
        /// Matrix inverse or pseudoinverse
        /// </summary>
        /// <returns>inverse(A) if A is square, pseudoinverse otherwise.</returns>
        internal DenseMatrix Inverse()
        {
            // Solves this matrix times X equals an identity with m_rows rows and columns, so for a
            // square matrix the LU path yields the inverse, while a non-square matrix goes through
            // the QR path in Solve.
            return Solve(Identity(m_rows, m_rows));
        }
        
        #endregion extra methods
    }
}
