#region Using Directives

using System;
using VALLELOR.Foundation.Infrastructure;

#endregion

namespace VALLELOR.Foundation.Coordinates
{
    /// <summary>
    /// A class that represents an NxN DiagonalMatrix.
    /// </summary>
    public class DiagonalMatrix : Matrix
    {
        #region Constructor
        /// <summary>
        /// Initializes a new zero matrix with the given dimension.
        /// </summary>
        /// <param name="dimension">The dimension of the matrix.</param>
        public DiagonalMatrix(int dimension)
            : base(dimension, dimension)
        {
            // Only the N diagonal values are stored; every off-diagonal element is an implicit
            // zero. The array starts all zero because that is the default for double.
            m_elements = new double[dimension];

            // m_length always equals the dimension and the array length. The arithmetic below
            // checks it instead of the base dimensions, so it must stay in step with m_elements.
            m_length = m_elements.Length;
        }

        /// <summary>
        /// Initializes a new matrix with the given dimension and all the given
        /// diagonal elements are set to the specified value.
        /// </summary>
        /// <param name="dimension">The dimension of the matrix.</param>
        /// <param name="value">The value to initialize each element.</param>
        public DiagonalMatrix(int dimension, double value)
            : this(dimension)
        {
            // Fills only the diagonal. A dimension of 0 gives an empty matrix and the loop does
            // nothing.
            for (int i = 0; i < dimension; ++i)
            {
                m_elements[i] = value;
            }
        }

        /// <summary>
        /// Initializes a new matrix with the values of the array.
        /// </summary>
        /// <param name="array">An array containing the diagonal values of the matrix.</param>
        public DiagonalMatrix(double[] array)
            : base(array.Length, array.Length)
        {
            // The caller's array is copied, so later changes to it do not reach this matrix. A
            // null array already fails at array.Length in the base call, before this line.
            m_elements = (double[])array.Clone();

            m_length = m_elements.Length;
        }

        /// <summary>
        /// Initializes a new instance as a copy of an existing instance.
        /// </summary>
        /// <param name="existingInstance">The existing instance to copy.</param>
        /// <param name="context">
        /// The context defining how the copy operation should behave.
        /// </param>
        private DiagonalMatrix(DiagonalMatrix existingInstance, CopyContext context)
            : base((Matrix)existingInstance, context)
        {
            // Length and elements are taken together, so the copy keeps the same dimension as the
            // source.
            m_length = existingInstance.m_length;
            // The element array is cloned, so the copy and the source can change independently.
            m_elements = (double[])existingInstance.m_elements.Clone();
        }
        #endregion

        #region Properties
        /// <summary>
        /// Gets or sets the value(s) at the specified index(es).
        /// </summary>
        /// <param name="rowIndex">Index of the row.</param>
        /// <param name="columnIndex">Index of the column.</param>
        /// <returns>The value at the specified index.</returns>
        public override double this[int rowIndex, int columnIndex]
        {
            get
            {
                // Off-diagonal reads return zero without touching the array, so they never check
                // the indexes against the dimension. Only diagonal reads can throw for an index
                // out of range.
                if (rowIndex == columnIndex)
                {
                    return m_elements[rowIndex];
                }
                else
                {
                    return 0;
                }
            }
            set
            {
                // The frozen check runs first, so a frozen matrix rejects every write, even one
                // off the diagonal.
                ThrowIfFrozen();

                // Only diagonal writes are accepted, because this storage has no slot for an
                // off-diagonal value.
                if (rowIndex != columnIndex)
                {
                    throw new InvalidOperationException(CoreLocalization.CannotSetNonDiagonalElement);
                }

                m_elements[rowIndex] = value;
            }
        }

        /// <summary>
        /// Exposes the internal data.
        /// </summary>
        internal double[] Array
        {
            // Returns the live storage rather than a copy, so any change made through it alters
            // this matrix.
            get { return m_elements; }
        }
        #endregion

        #region ICloneable Members
        /// <summary>
        /// Creates a deep copy of this <see cref="Matrix"/>.
        /// </summary>
        /// <param name="context">
        /// The context defining how the copy operation should behave.
        /// </param>
        /// <returns>A copy of this <see cref="Matrix"/>.</returns>
        /// <include file='..\VallelorDocumentation.xml' path='CoordinateDocumentation/Members[@name="CloningWarning"]/docs/*'/>
        public override object Clone(CopyContext context)
        {
            return new DiagonalMatrix(this, context);
        }
        #endregion

        #region DefinitionalObject Members
        /// <summary>
        /// Enumerates all the <see cref="DefinitionalObject"/> objects used by this object.
        /// </summary>
        /// <param name="enumerator">The enumerator to append to.</param>
        /// <remarks>
        /// Fields and properties that return <see cref="DefinitionalObject"/> fall into one
        /// of two categories: those that are part of the definition of this object
        /// and those that are not.  Implementations of this method should call
        /// <see cref="DependencyEnumerator.Append(DefinitionalObject, String)" />
        /// on the enumerator for each <see cref="DefinitionalObject"/> that is part
        /// of the definition of this object.  Base classes should then call this method on
        /// their parent classes to append objects in their parent classes.  This will
        /// happen automatically for classes that override
        /// <see cref="DefinitionalObject.ComputeCurrentDefinitionHashCode" />
        /// and call their base classes.
        /// </remarks>
        protected override void EnumerateDependenciesOfMatrixDerivedObject(DependencyEnumerator enumerator)
        {
        }

        /// <summary>
        /// Computes the hash code of this object.
        /// </summary>
        /// <returns>
        /// A hash code based on this instance's definition.
        /// </returns>
        /// <remarks>
        /// The definition of this instance in this case is its values.
        /// </remarks>
        protected override int ComputeCurrentDefinitionHashCodeForMatrixDerivedObject()
        {
            // The fixed first term keeps this hash apart from other matrix types that combine the
            // same element hashes.
            return
                HashCode.Combine(
                    1961422182,
                    DefinitionalObject.GetCollectionHashCode(m_elements),
                    m_length.GetHashCode());
        }

        /// <summary>
        /// Test if this object is the same otherObject.
        /// </summary>
        /// <param name="other">
        /// The item to compare this object against.
        /// </param>
        /// <returns>
        /// If the objects are the same, returns <see langword="true"/>,
        /// otherwise returns <see langword="false"/>.
        /// </returns>
        /// <remarks>
        /// The definition of this instance for the comparision is its values.
        /// </remarks>
        protected override bool CheckForSameDefinition(Matrix other)
        {
            // Only another DiagonalMatrix can match. A dense matrix holding the same values is a
            // different definition.
            DiagonalMatrix diagonalMatrix = other as DiagonalMatrix;

            return diagonalMatrix != null &&
                   DefinitionalObject.CollectionItemsAreSameDefinition(m_elements, diagonalMatrix.m_elements) &&
                   m_length == diagonalMatrix.m_length;
        }
        #endregion

        #region Object Overloads
        /// <summary>
        /// Compares this <see cref="DiagonalMatrix"/> with another to see if they
        /// are equal.
        /// </summary>
        /// <param name="obj">The object to compare against.</param>
        /// <returns>
        /// <c>true</c> if the objects are equal; otherwise, <c>false</c>.
        /// </returns>
        public override bool Equals(Object obj)
        {
            DiagonalMatrix m = obj as DiagonalMatrix;
            // Matrices of different length are never equal, even when both are all zero.
            bool ret = (m != null) &&
                       (m_elements.Length == m.m_elements.Length);

            if (ret)
            {
                for (int i = 0; i < m_elements.Length && ret != false; ++i)
                {
                    // Exact == comparison, so a NaN element makes a matrix unequal even to itself.
                    // The loop stops at the first mismatch.
                    ret = (m_elements[i] == m.m_elements[i]);
                }
            }

            return ret;
        }

        /// <summary>
        /// Returns a hash code for this instance.
        /// </summary>
        /// <returns>
        /// A hash code for this instance for use when storing
        /// <see cref="DiagonalMatrix"/> objects in arrays or dictionaries in
        /// .NET.
        /// </returns>
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
        #endregion

        #region Arithmetic Operations
        /// <summary>
        /// Computes the sum of this matrix and the addend.
        /// </summary>
        /// <param name="addend">The object to add to this object.</param>
        /// <returns>A <see cref="Matrix"/> representing the result.</returns>
        internal override Matrix Add(Matrix addend)
        {
            // Double dispatch: the addend's Add(DiagonalMatrix) overload does the work. Swapping
            // the operands is valid because addition commutes.
            return addend.Add(this);
        }

        /// <summary>
        /// Computes the sum of this matrix and the addend.
        /// </summary>
        /// <param name="addend">The object to add to this object.</param>
        /// <returns>A <see cref="Matrix"/> representing the result.</returns>
        internal override Matrix Add(Matrix3By3 addend)
        {
            // The other side's size is fixed at 3 by its type, so only this matrix's length needs
            // checking.
            if (m_length != 3)
            {
                throw new InvalidOperationException(CoreLocalization.MatrixDimensionsInvalid);
            }

            // Only the diagonal of the sum differs from the addend; the off-diagonals are copied.
            // Example: diag(1,2,3) plus a 3x3 with M11 = 5 gives M11 = 6 and every other entry
            // unchanged.
            double[][] returnValue = new double[][]
               { 
                    new double[] { addend.M11 + m_elements[0], addend.M12, addend.M13 },
                    new double[] { addend.M21, addend.M22 + m_elements[1], addend.M23 },
                    new double[] { addend.M31, addend.M32, addend.M33 + m_elements[2] }
               };
            return new DenseMatrix(returnValue, 3, 3);
        }

        /// <summary>
        /// Computes the sum of this matrix and the addend.
        /// </summary>
        /// <param name="addend">The object to add to this object.</param>
        /// <returns>A <see cref="Matrix"/> representing the result.</returns>
        internal override Matrix Add(Matrix6By6 addend)
        {
            // The 6x6 type fixes the other size, so only this length is checked.
            if (m_length != 6)
            {
                throw new InvalidOperationException(CoreLocalization.MatrixDimensionsInvalid);
            }

            // As in the 3x3 case, only M11 through M66 get the diagonal values added.
            double[][] returnValue = new double[][]
               { 
                    new double[] { addend.M11 + m_elements[0], addend.M12, addend.M13, addend.M14, addend.M15, addend.M16 },
                    new double[] { addend.M21, addend.M22 + m_elements[1], addend.M23, addend.M24, addend.M25, addend.M26 },
                    new double[] { addend.M31, addend.M32, addend.M33 + m_elements[2], addend.M34, addend.M35, addend.M36 },
                    new double[] { addend.M41, addend.M42, addend.M43, addend.M44 + m_elements[3], addend.M45, addend.M46 },
                    new double[] { addend.M51, addend.M52, addend.M53, addend.M54, addend.M55 + m_elements[4], addend.M56 },
                    new double[] { addend.M61, addend.M62, addend.M63, addend.M64, addend.M65, addend.M66 + m_elements[5] }
               };
            return new DenseMatrix(returnValue, 6, 6);
        }

        /// <summary>
        /// Computes the sum of this matrix and the addend.
        /// </summary>
        /// <param name="addend">The object to add to this object.</param>
        /// <returns>A <see cref="Matrix"/> representing the result.</returns>
        internal override Matrix Add(DenseMatrix addend)
        {
            // Both dimensions are checked because a non-square dense matrix can never match a
            // diagonal one.
            if (m_length != addend.RowDimension)
            {
                throw new InvalidOperationException(CoreLocalization.MatrixDimensionsInvalid);
            }

            if (m_length != addend.ColumnDimension)
            {
                throw new InvalidOperationException(CoreLocalization.MatrixDimensionsInvalid);
            }

            // Works on a copy, so the addend itself is left unchanged.
            DenseMatrix matrix = new DenseMatrix((Matrix)addend);

            for (int i = 0; i < m_length; ++i)
            {
                matrix.Array[i][i] += m_elements[i];
            }

            return matrix;
        }

        /// <summary>
        /// Computes the sum of this matrix and the addend.
        /// </summary>
        /// <param name="addend">The object to add to this object.</param>
        /// <returns>A <see cref="Matrix"/> representing the result.</returns>
        internal override Matrix Add(DiagonalMatrix addend)
        {
            if (m_length != addend.m_length)
            {
                throw new InvalidOperationException(CoreLocalization.MatrixDimensionsInvalid);
            }

            // The sum of two diagonal matrices is diagonal, so the compact form is kept instead of
            // producing a dense result.
            double[] array = new double[m_length];

            for (int i = 0; i < m_length; ++i)
            {
                array[i] = m_elements[i] + addend.m_elements[i];
            }

            return new DiagonalMatrix(array);
        }

        /// <summary>
        /// Computes the difference when this matrix is subtracted by the subtrahend.
        /// </summary>
        /// <param name="subtrahend">The object to subtract from this object.</param>
        /// <returns>
        /// A <see cref="Matrix" /> representing the result.
        /// </returns>
        internal override Matrix SubtractBy(Matrix subtrahend)
        {
            // Double dispatch that keeps the order: the subtrahend's SubtractFrom(DiagonalMatrix)
            // computes this minus subtrahend.
            return subtrahend.SubtractFrom(this);
        }

        /// <summary>
        /// Computes the difference when this matrix is subtracted by the subtrahend.
        /// </summary>
        /// <param name="subtrahend">The object to subtract from this object.</param>
        /// <returns>
        /// A <see cref="Matrix" /> representing the result.
        /// </returns>
        internal override Matrix SubtractBy(Matrix3By3 subtrahend)
        {
            if (m_length != 3)
            {
                throw new InvalidOperationException(CoreLocalization.MatrixDimensionsInvalid);
            }

            // This matrix is zero off the diagonal, so those entries are just the negated
            // subtrahend. Example: with M12 = 4 the result holds -4.
            double[][] returnValue = new double[][]
               { 
                    new double[] { m_elements[0] - subtrahend.M11, -subtrahend.M12, -subtrahend.M13 },
                    new double[] { -subtrahend.M21, m_elements[1] - subtrahend.M22, -subtrahend.M23 },
                    new double[] { -subtrahend.M31, -subtrahend.M32, m_elements[2] - subtrahend.M33 }
               };
            return new DenseMatrix(returnValue, 3, 3);
        }

        /// <summary>
        /// Computes the difference when this matrix is subtracted by the subtrahend.
        /// </summary>
        /// <param name="subtrahend">The object to subtract from this object.</param>
        /// <returns>
        /// A <see cref="Matrix" /> representing the result.
        /// </returns>
        internal override Matrix SubtractBy(Matrix6By6 subtrahend)
        {
            // Only this length is checked; the 6x6 type fixes the other.
            if (m_length != 6)
            {
                throw new InvalidOperationException(CoreLocalization.MatrixDimensionsInvalid);
            }

            double[][] returnValue = new double[][]
               { 
                    new double[] { m_elements[0] - subtrahend.M11, -subtrahend.M12, -subtrahend.M13, -subtrahend.M14, -subtrahend.M15, -subtrahend.M16 },
                    new double[] { -subtrahend.M21, m_elements[1] - subtrahend.M22, -subtrahend.M23, -subtrahend.M24, -subtrahend.M25, -subtrahend.M26 },
                    new double[] { -subtrahend.M31, -subtrahend.M32, m_elements[2] - subtrahend.M33, -subtrahend.M34, -subtrahend.M35, -subtrahend.M36 },
                    new double[] { -subtrahend.M41, -subtrahend.M42, -subtrahend.M43, m_elements[3] - subtrahend.M44, -subtrahend.M45, -subtrahend.M46 },
                    new double[] { -subtrahend.M51, -subtrahend.M52, -subtrahend.M53, -subtrahend.M54, m_elements[4] - subtrahend.M55, -subtrahend.M56 },
                    new double[] { -subtrahend.M61, -subtrahend.M62, -subtrahend.M63, -subtrahend.M64, -subtrahend.M65, m_elements[5] - subtrahend.M66 }
               };
            return new DenseMatrix(returnValue, 6, 6);
        }

        /// <summary>
        /// Computes the difference when this matrix is subtracted from the minuend.
        /// </summary>
        /// <param name="minuend">The object to subtract this object from.</param>
        /// <returns>
        /// A <see cref="Matrix" /> representing the result.
        /// </returns>
        internal override Matrix SubtractFrom(Matrix3By3 minuend)
        {
            if (m_length != 3)
            {
                throw new InvalidOperationException(CoreLocalization.MatrixDimensionsInvalid);
            }

            // Result is minuend minus this, so only the minuend's diagonal changes.
            double[][] returnValue = new double[][]
               { 
                   new double[] { minuend.M11 - m_elements[0], minuend.M12, minuend.M13 },
                   new double[] { minuend.M21, minuend.M22 - m_elements[1], minuend.M23 },
                   new double[] { minuend.M31, minuend.M32, minuend.M33 - m_elements[2] }
               };
            return new DenseMatrix(returnValue, 3, 3);
        }

        /// <summary>
        /// Computes the difference when this matrix is subtracted from the minuend.
        /// </summary>
        /// <param name="minuend">The object to subtract this object from.</param>
        /// <returns>
        /// A <see cref="Matrix" /> representing the result.
        /// </returns>
        internal override Matrix SubtractFrom(Matrix6By6 minuend)
        {
            if (m_length != 6)
            {
                throw new InvalidOperationException(CoreLocalization.MatrixDimensionsInvalid);
            }

            double[][] returnValue = new double[][]
               { 
                   new double[] { minuend.M11 - m_elements[0], minuend.M12, minuend.M13, minuend.M14, minuend.M15, minuend.M16 },
                   new double[] { minuend.M21, minuend.M22 - m_elements[1], minuend.M23, minuend.M24, minuend.M25, minuend.M26 },
                   new double[] { minuend.M31, minuend.M32, minuend.M33 - m_elements[2], minuend.M34, minuend.M35, minuend.M36 },
                   new double[] { minuend.M41, minuend.M42, minuend.M43, minuend.M44 - m_elements[3], minuend.M45, minuend.M46 },
                   new double[] { minuend.M51, minuend.M52, minuend.M53, minuend.M54, minuend.M55 - m_elements[4], minuend.M56 },
                   new double[] { minuend.M61, minuend.M62, minuend.M63, minuend.M64, minuend.M65, minuend.M66 - m_elements[5] }
               };
            return new DenseMatrix(returnValue, 6, 6);
        }

        /// <summary>
        /// Computes the difference when this matrix is subtracted from the minuend.
        /// </summary>
        /// <param name="minuend">The object to subtract this object from.</param>
        /// <returns>
        /// A <see cref="Matrix" /> representing the result.
        /// </returns>
        /// <exception cref="InvalidOperationException">Matrix dimensions are invalid for the operation.</exception>
        internal override Matrix SubtractFrom(DenseMatrix minuend)
        {
            if (m_length != minuend.RowDimension)
            {
                throw new InvalidOperationException(CoreLocalization.MatrixDimensionsInvalid);
            }

            if (m_length != minuend.ColumnDimension)
            {
                throw new InvalidOperationException(CoreLocalization.MatrixDimensionsInvalid);
            }

            // Copy first so the minuend is not modified; then only its diagonal is reduced.
            DenseMatrix matrix = new DenseMatrix((Matrix)minuend);

            for (int i = 0; i < m_length; ++i)
            {
                matrix.Array[i][i] -= m_elements[i];
            }

            return matrix;
        }

        /// <summary>
        /// Computes the difference when this matrix is subtracted from the minuend.
        /// </summary>
        /// <param name="minuend">The object to subtract this object from.</param>
        /// <returns>
        /// A <see cref="Matrix" /> representing the result.
        /// </returns>
        /// <exception cref="InvalidOperationException">Matrix dimensions are invalid for the operation.</exception>
        internal override Matrix SubtractFrom(DiagonalMatrix minuend)
        {
            if (m_length != minuend.m_length)
            {
                throw new InvalidOperationException(CoreLocalization.MatrixDimensionsInvalid);
            }

            // Computes minuend minus this, element by element. Example: diag(5,5) minus diag(1,2)
            // gives diag(4,3).
            double[] result = new double[m_length];
            for (int i = 0; i < m_length; ++i)
            {
                result[i] = minuend.m_elements[i] - m_elements[i];
            }
            return new DiagonalMatrix(result);
        }

        /// <summary>
        /// Computes the product of this matrix with the multiplier (i.e. (this matrix) * multiplier).
        /// </summary>
        /// <param name="multiplier">The multiplier.</param>
        /// <returns>A <see cref="Matrix"/> representing the result.</returns>
        internal override Matrix PostMultiply(Matrix multiplier)
        {
            // Double dispatch that keeps the order: the multiplier's PreMultiply(DiagonalMatrix)
            // computes this times multiplier.
            return multiplier.PreMultiply(this);
        }

        /// <summary>
        /// Computes the product of this matrix with the multiplier (i.e. (this matrix) * multiplier).
        /// </summary>
        /// <param name="multiplier">The multiplier.</param>
        /// <returns>A <see cref="Matrix"/> representing the result.</returns>
        internal override Matrix PostMultiply(Matrix3By3 multiplier)
        {
            if (m_length != 3)
            {
                throw new InvalidOperationException(CoreLocalization.MatrixDimensionsInvalid);
            }

            // A diagonal matrix on the left scales row i by element i. Example: diag(2,3,4) times
            // all-ones gives rows of 2s, 3s and 4s.
            double[][] returnValue = new double[][]
               { 
                    new double[] { m_elements[0] * multiplier.M11, m_elements[0] * multiplier.M12, m_elements[0] * multiplier.M13, },
                    new double[] { m_elements[1] * multiplier.M21, m_elements[1] * multiplier.M22, m_elements[1] * multiplier.M23 },
                    new double[] { m_elements[2] * multiplier.M31, m_elements[2] * multiplier.M32, m_elements[2] * multiplier.M33 },
               };
            return new DenseMatrix(returnValue, 3, 3);
        }

        /// <summary>
        /// Computes the product of this matrix with the multiplier (i.e. (this matrix) * multiplier).
        /// </summary>
        /// <param name="multiplier">The multiplier.</param>
        /// <returns>A <see cref="Matrix"/> representing the result.</returns>
        internal override Matrix PostMultiply(Matrix6By6 multiplier)
        {
            if (m_length != 6)
            {
                throw new InvalidOperationException(CoreLocalization.MatrixDimensionsInvalid);
            }

            // Same rule as the 3x3 case: row i of the multiplier is scaled by m_elements[i].
            double[][] returnValue = new double[][]
               { 
                    new double[] { m_elements[0] * multiplier.M11, m_elements[0] * multiplier.M12, m_elements[0] * multiplier.M13, m_elements[0] * multiplier.M14, m_elements[0] * multiplier.M15, m_elements[0] * multiplier.M16 },
                    new double[] { m_elements[1] * multiplier.M21, m_elements[1] * multiplier.M22, m_elements[1] * multiplier.M23, m_elements[1] * multiplier.M24, m_elements[1] * multiplier.M25, m_elements[1] * multiplier.M26 },
                    new double[] { m_elements[2] * multiplier.M31, m_elements[2] * multiplier.M32, m_elements[2] * multiplier.M33, m_elements[2] * multiplier.M34, m_elements[2] * multiplier.M35, m_elements[2] * multiplier.M36 },
                    new double[] { m_elements[3] * multiplier.M41, m_elements[3] * multiplier.M42, m_elements[3] * multiplier.M43, m_elements[3] * multiplier.M44, m_elements[3] * multiplier.M45, m_elements[3] * multiplier.M46 },
                    new double[] { m_elements[4] * multiplier.M51, m_elements[4] * multiplier.M52, m_elements[4] * multiplier.M53, m_elements[4] * multiplier.M54, m_elements[4] * multiplier.M55, m_elements[4] * multiplier.M56 },
                    new double[] { m_elements[5] * multiplier.M61, m_elements[5] * multiplier.M62, m_elements[5] * multiplier.M63, m_elements[5] * multiplier.M64, m_elements[5] * multiplier.M65, m_elements[5] * multiplier.M66 },
               };

            return new DenseMatrix(returnValue, 6, 6);
        }

        /// <summary>
        /// Computes the product of the multiplicand and this matrix (i.e. multiplicand * (this matrix)).
        /// </summary>
        /// <param name="multiplicand">The multiplicand.</param>
        /// <returns>A <see cref="Matrix"/> representing the result.</returns>
        internal override Matrix PreMultiply(Matrix3By3 multiplicand)
        {
            if (m_length != 3)
            {
                throw new InvalidOperationException(CoreLocalization.MatrixDimensionsInvalid);
            }

            // A diagonal matrix on the right scales column i by element i. Example: all-ones times
            // diag(2,3,4) gives columns of 2s, 3s and 4s.
            double[][] returnValue = new double[][]
               { 
                    new double[] { multiplicand.M11 * m_elements[0], multiplicand.M12 * m_elements[1], multiplicand.M13 * m_elements[2] },
                    new double[] { multiplicand.M21 * m_elements[0], multiplicand.M22 * m_elements[1], multiplicand.M23 * m_elements[2] },
                    new double[] { multiplicand.M31 * m_elements[0], multiplicand.M32 * m_elements[1], multiplicand.M33 * m_elements[2] }
               };
            return new DenseMatrix(returnValue, 3, 3);
        }

        /// <summary>
        /// Computes the product of the multiplicand and this matrix (i.e. multiplicand * (this matrix)).
        /// </summary>
        /// <param name="multiplicand">The multiplicand.</param>
        /// <returns>A <see cref="Matrix"/> representing the result.</returns>
        internal override Matrix PreMultiply(Matrix6By6 multiplicand)
        {
            if (m_length != 6)
            {
                throw new InvalidOperationException(CoreLocalization.MatrixDimensionsInvalid);
            }

            double[][] returnValue = new double[][]
               { 
                    new double[] { multiplicand.M11 * m_elements[0], multiplicand.M12 * m_elements[1], multiplicand.M13 * m_elements[2], multiplicand.M14 * m_elements[3], multiplicand.M15 * m_elements[4], multiplicand.M16 * m_elements[5] },
                    new double[] { multiplicand.M21 * m_elements[0], multiplicand.M22 * m_elements[1], multiplicand.M23 * m_elements[2], multiplicand.M24 * m_elements[3], multiplicand.M25 * m_elements[4], multiplicand.M26 * m_elements[5] },
                    new double[] { multiplicand.M31 * m_elements[0], multiplicand.M32 * m_elements[1], multiplicand.M33 * m_elements[2], multiplicand.M34 * m_elements[3], multiplicand.M35 * m_elements[4], multiplicand.M36 * m_elements[5] },
                    new double[] { multiplicand.M41 * m_elements[0], multiplicand.M42 * m_elements[1], multiplicand.M43 * m_elements[2], multiplicand.M44 * m_elements[3], multiplicand.M45 * m_elements[4], multiplicand.M46 * m_elements[5] },
                    new double[] { multiplicand.M51 * m_elements[0], multiplicand.M52 * m_elements[1], multiplicand.M53 * m_elements[2], multiplicand.M54 * m_elements[3], multiplicand.M55 * m_elements[4], multiplicand.M56 * m_elements[5] },
                    new double[] { multiplicand.M61 * m_elements[0], multiplicand.M62 * m_elements[1], multiplicand.M63 * m_elements[2], multiplicand.M64 * m_elements[3], multiplicand.M65 * m_elements[4], multiplicand.M66 * m_elements[5] }
               };
            return new DenseMatrix(returnValue, 6, 6);
        }

        /// <summary>
        /// Computes the product of the multiplicand and this matrix (i.e. multiplicand * (this matrix)).
        /// </summary>
        /// <param name="multiplicand">The multiplicand.</param>
        /// <returns>A <see cref="Matrix"/> representing the result.</returns>
        internal override Matrix PreMultiply(DenseMatrix multiplicand)
        {
            // Only the column count has to match. The multiplicand may have any number of rows, so
            // the result can be non-square.
            if (m_length != multiplicand.ColumnDimension)
            {
                throw new InvalidOperationException(CoreLocalization.MatrixDimensionsInvalid);
            }

            // The result has the multiplicand's rows and this matrix's columns.
            DenseMatrix matrix = new DenseMatrix(multiplicand.RowDimension, m_length);
            int i;
            int j;

            for (j = 0; j < multiplicand.RowDimension; ++j)
            {
                double[] matrixArray = matrix.Array[j];
                double[] multiplicandArray = multiplicand.Array[j];

                for (i = 0; i < m_length; ++i)
                {
                    // Column i is scaled by m_elements[i]. Example: [[1,2],[3,4]] times
                    // diag(10,100) gives [[10,200],[30,400]].
                    matrixArray[i] = multiplicandArray[i] * m_elements[i];
                }
            }

            return matrix;
        }

        /// <summary>
        /// Computes the product of the multiplicand and this matrix (i.e. multiplicand * (this matrix)).
        /// </summary>
        /// <param name="multiplicand">The multiplicand.</param>
        /// <returns>A <see cref="Matrix"/> representing the result.</returns>
        internal override Matrix PreMultiply(DiagonalMatrix multiplicand)
        {
            if (m_length != multiplicand.m_length)
            {
                throw new InvalidOperationException(CoreLocalization.MatrixDimensionsInvalid);
            }

            // The product of two diagonal matrices is diagonal and does not depend on operand
            // order.
            double[] returnValue = new double[m_length];
            int i;

            for (i = 0; i < m_length; ++i)
            {
                returnValue[i] = multiplicand.m_elements[i] * m_elements[i];
            }

            return new DiagonalMatrix(returnValue);
        }

        /// <summary>
        /// Multiplies each element of a matrix by the corresponding element of another matrix.
        /// </summary>
        /// <param name="matrix">The matrix whose elements will be multiplied by this one.</param>
        /// <returns>A <see cref="Matrix"/> instance containing the element wise product.</returns>
        internal override Matrix ElementMultiply(Matrix matrix)
        {
            // Element-wise multiplication commutes, so handing the work to the other operand is
            // valid.
            return matrix.ElementMultiply(this);
        }

        /// <summary>
        /// Multiplies each element of a matrix by the corresponding element of another matrix.
        /// </summary>
        /// <param name="matrix">The matrix whose elements will be multiplied by this one.</param>
        /// <returns>A <see cref="Matrix"/> instance containing the element wise product.</returns>
        internal override Matrix ElementMultiply(Matrix3By3 matrix)
        {
            if (m_length != 3)
            {
                throw new InvalidOperationException(CoreLocalization.MatrixDimensionsInvalid);
            }

            // Off-diagonal products are taken as zero, so only the diagonal of the other matrix is
            // read and the result stays diagonal.
            double[] returnValue = new double[] { matrix.M11 * m_elements[0], matrix.M22 * m_elements[1], matrix.M33 * m_elements[2] };
            return new DiagonalMatrix(returnValue);
        }

        /// <summary>
        /// Multiplies each element of a matrix by the corresponding element of another matrix.
        /// </summary>
        /// <param name="matrix">The matrix whose elements will be multiplied by this one.</param>
        /// <returns>A <see cref="Matrix"/> instance containing the element wise product.</returns>
        internal override Matrix ElementMultiply(Matrix6By6 matrix)
        {
            if (m_length != 6)
            {
                throw new InvalidOperationException(CoreLocalization.MatrixDimensionsInvalid);
            }

            double[] returnValue = new double[] { matrix.M11 * m_elements[0], matrix.M22 * m_elements[1], matrix.M33 * m_elements[2], matrix.M44 * m_elements[3], matrix.M55 * m_elements[4], matrix.M66 * m_elements[5] };
            return new DiagonalMatrix(returnValue);
        }

        /// <summary>
        /// Multiplies each element of a matrix by the corresponding element of another matrix.
        /// </summary>
        /// <param name="matrix">The matrix whose elements will be multiplied by this one.</param>
        /// <returns>A <see cref="Matrix"/> instance containing the element wise product.</returns>
        internal override Matrix ElementMultiply(DenseMatrix matrix)
        {
            // Both dimensions must equal this length, or the element-wise pairing is undefined.
            if (m_length != matrix.RowDimension)
            {
                throw new InvalidOperationException(CoreLocalization.MatrixDimensionsInvalid);
            }
            if (m_length != matrix.ColumnDimension)
            {
                throw new InvalidOperationException(CoreLocalization.MatrixDimensionsInvalid);
            }

            double[] returnValue = new double[m_length];

            for (int i = 0; i < m_length; ++i)
            {
                // Only the dense matrix's diagonal is used, because the other products are taken
                // as zero.
                returnValue[i] = m_elements[i] * matrix.Array[i][i];
            }

            return new DiagonalMatrix(returnValue);
        }

        /// <summary>
        /// Multiplies each element of a matrix by the corresponding element of another matrix.
        /// </summary>
        /// <param name="matrix">The matrix whose elements will be multiplied by this one.</param>
        /// <returns>A <see cref="Matrix"/> instance containing the element wise product.</returns>
        internal override Matrix ElementMultiply(DiagonalMatrix matrix)
        {
            if (m_length != matrix.m_length)
            {
                throw new InvalidOperationException(CoreLocalization.MatrixDimensionsInvalid);
            }

            double[] returnValue = new double[m_length];

            for (int i = 0; i < m_length; ++i)
            {
                returnValue[i] = m_elements[i] * matrix.m_elements[i];
            }
            return new DiagonalMatrix(returnValue);
        }

        /// <summary>
        /// Divides each element of a matrix by the corresponding element.
        /// </summary>
        /// <param name="divisor">The matrix divisors.</param>
        /// <returns>A <see cref="Matrix"/> instance containing the element wise division.</returns>
        internal override Matrix ElementRightDivide(Matrix divisor)
        {
            // Double dispatch that keeps the order: the divisor's
            // ElementLeftDivide(DiagonalMatrix) computes this divided element-wise by the divisor.
            return divisor.ElementLeftDivide(this);
        }

        /// <summary>
        /// Divides each element of a matrix by the corresponding element.
        /// </summary>
        /// <param name="divisor">The matrix divisors.</param>
        /// <returns>A <see cref="Matrix"/> instance containing the element wise division.</returns>
        internal override Matrix ElementRightDivide(Matrix3By3 divisor)
        {
            if (m_length != 3)
            {
                throw new InvalidOperationException(CoreLocalization.MatrixDimensionsInvalid);
            }

            // Off the diagonal this matrix is zero. Zero divided by a nonzero divisor is taken as
            // 0, and zero divided by zero gives NaN. The diagonal divides normally, so a zero
            // there gives infinity or NaN rather than an exception.
            double[][] returnValue = new double[][]
               { 
                   new double[] { m_elements[0] / divisor.M11, divisor.M12 == 0 ? Double.NaN : 0, divisor.M13 == 0 ? Double.NaN : 0 },
                   new double[] { divisor.M21 == 0 ? Double.NaN : 0, m_elements[1] / divisor.M22, divisor.M23 == 0 ? Double.NaN : 0 },
                   new double[] { divisor.M31 == 0 ? Double.NaN : 0, divisor.M32 == 0 ? Double.NaN : 0, m_elements[2] / divisor.M33 }
               };
            return new DenseMatrix(returnValue, 3, 3);
        }

        /// <summary>
        /// Divides each element of a matrix by the corresponding element.
        /// </summary>
        /// <param name="divisor">The matrix divisors.</param>
        /// <returns>A <see cref="Matrix"/> instance containing the element wise division.</returns>
        internal override Matrix ElementRightDivide(Matrix6By6 divisor)
        {
            if (m_length != 6)
            {
                throw new InvalidOperationException(CoreLocalization.MatrixDimensionsInvalid);
            }

            // Same rule as the 3x3 case, applied to all 30 off-diagonal entries.
            double[][] returnValue = new double[][]
               { 
                   new double[] { m_elements[0] / divisor.M11, divisor.M12 == 0 ? Double.NaN : 0, divisor.M13 == 0 ? Double.NaN : 0, divisor.M14 == 0 ? Double.NaN : 0, divisor.M15 == 0 ? Double.NaN : 0, divisor.M16 == 0 ? Double.NaN : 0 },
                   new double[] { divisor.M21 == 0 ? Double.NaN : 0, m_elements[1] / divisor.M22, divisor.M23 == 0 ? Double.NaN : 0, divisor.M24 == 0 ? Double.NaN : 0, divisor.M25 == 0 ? Double.NaN : 0, divisor.M26 == 0 ? Double.NaN : 0 },
                   new double[] { divisor.M31 == 0 ? Double.NaN : 0, divisor.M32 == 0 ? Double.NaN : 0, m_elements[2] / divisor.M33, divisor.M34 == 0 ? Double.NaN : 0, divisor.M35 == 0 ? Double.NaN : 0, divisor.M36 == 0 ? Double.NaN : 0 },
                   new double[] { divisor.M41 == 0 ? Double.NaN : 0, divisor.M42 == 0 ? Double.NaN : 0, divisor.M43 == 0 ? Double.NaN : 0, m_elements[3] / divisor.M44, divisor.M45 == 0 ? Double.NaN : 0, divisor.M46 == 0 ? Double.NaN : 0 },
                   new double[] { divisor.M51 == 0 ? Double.NaN : 0, divisor.M52 == 0 ? Double.NaN : 0, divisor.M53 == 0 ? Double.NaN : 0, divisor.M54 == 0 ? Double.NaN : 0, m_elements[4] / divisor.M55, divisor.M56 == 0 ? Double.NaN : 0 },
                   new double[] { divisor.M61 == 0 ? Double.NaN : 0, divisor.M62 == 0 ? Double.NaN : 0, divisor.M63 == 0 ? Double.NaN : 0, divisor.M64 == 0 ? Double.NaN : 0, divisor.M65 == 0 ? Double.NaN : 0, m_elements[5] / divisor.M66 }
               };
            return new DenseMatrix(returnValue, 6, 6);
        }

        /// <summary>
        /// Divides each element of a matrix by the corresponding element.
        /// </summary>
        /// <param name="dividend">The matrix dividend.</param>
        /// <returns>A <see cref="Matrix"/> instance containing the element wise division.</returns>
        internal override Matrix ElementLeftDivide(Matrix3By3 dividend)
        {
            if (m_length != 3)
            {
                throw new InvalidOperationException(CoreLocalization.MatrixDimensionsInvalid);
            }

            // The dividend is divided by this matrix. Off the diagonal the divisor is the implicit
            // zero, so double division gives plus or minus infinity for a nonzero dividend and NaN
            // for zero or NaN. No exception is thrown.
            double[][] returnValue = new double[][]
               { 
                   new double[] { dividend.M11 / m_elements[0], dividend.M12 / 0, dividend.M13 / 0 },
                   new double[] { dividend.M21 / 0, dividend.M22 / m_elements[1], dividend.M23 / 0 },
                   new double[] { dividend.M31 / 0, dividend.M32 / 0, dividend.M33 / m_elements[2] }
               };
            return new DenseMatrix(returnValue, 3, 3);
        }

        /// <summary>
        /// Divides each element of a matrix by the corresponding element.
        /// </summary>
        /// <param name="dividend">The matrix dividend.</param>
        /// <returns>A <see cref="Matrix"/> instance containing the element wise division.</returns>
        internal override Matrix ElementLeftDivide(Matrix6By6 dividend)
        {
            if (m_length != 6)
            {
                throw new InvalidOperationException(CoreLocalization.MatrixDimensionsInvalid);
            }

            // Same zero-divisor rule as the 3x3 case for every off-diagonal entry.
            double[][] returnValue = new double[][]
               { 
                   new double[] { dividend.M11 / m_elements[0], dividend.M12 / 0, dividend.M13 / 0, dividend.M14 / 0, dividend.M15 / 0, dividend.M16 / 0 },
                   new double[] { dividend.M21 / 0, dividend.M22 / m_elements[1], dividend.M23 / 0, dividend.M24 / 0, dividend.M25 / 0, dividend.M26 / 0 },
                   new double[] { dividend.M31 / 0, dividend.M32 / 0, dividend.M33 / m_elements[2], dividend.M34 / 0, dividend.M35 / 0, dividend.M36 / 0 },
                   new double[] { dividend.M41 / 0, dividend.M42 / 0, dividend.M43 / 0, dividend.M44 / m_elements[3], dividend.M45 / 0, dividend.M46 / 0 },
                   new double[] { dividend.M51 / 0, dividend.M52 / 0, dividend.M53 / 0, dividend.M54 / 0, dividend.M55 / m_elements[4], dividend.M56 / 0 },
                   new double[] { dividend.M61 / 0, dividend.M62 / 0, dividend.M63 / 0, dividend.M64 / 0, dividend.M65 / 0, dividend.M66 / m_elements[5] }
               };
            return new DenseMatrix(returnValue, 6, 6);
        }

        /// <summary>
        /// Divides each element of a matrix by the corresponding element.
        /// </summary>
        /// <param name="dividend">The matrix dividend.</param>
        /// <returns>A <see cref="Matrix"/> instance containing the element wise division.</returns>
        internal override Matrix ElementLeftDivide(DenseMatrix dividend)
        {
            if (m_length != dividend.RowDimension)
            {
                throw new InvalidOperationException(CoreLocalization.MatrixDimensionsInvalid);
            }

            if (m_length != dividend.ColumnDimension)
            {
                throw new InvalidOperationException(CoreLocalization.MatrixDimensionsInvalid);
            }

            // A fresh matrix is written in full below, so nothing from the dividend leaks through
            // unchanged.
            DenseMatrix matrix = new DenseMatrix(dividend.RowDimension, dividend.ColumnDimension);

            int i;
            int j;

            for (j = 0; j < m_length; ++j)
            {
                double[] matrixArray = matrix.Array[j];
                double[] dividendArray = dividend.Array[j];

                // Entries left of the diagonal divide by the implicit zero. When this loop ends, i
                // equals j.
                for (i = 0; i < j; ++i)
                {
                    matrixArray[i] = dividendArray[i] / 0;
                }
                // The diagonal entry, the only one divided by a stored value.
                matrixArray[i] = dividendArray[j] / m_elements[j];
                ++i;

                // Entries right of the diagonal, again divided by the implicit zero.
                for (; i < m_length; ++i)
                {
                    matrixArray[i] = dividendArray[i] / 0;
                }
            }

            return matrix;
        }

        /// <summary>
        /// Divides each element of a matrix by the corresponding element.
        /// </summary>
        /// <param name="dividend">The matrix dividend.</param>
        /// <returns>A <see cref="Matrix"/> instance containing the element wise division.</returns>
        internal override Matrix ElementLeftDivide(DiagonalMatrix dividend)
        {
            if (m_length != dividend.m_length)
            {
                throw new InvalidOperationException(CoreLocalization.MatrixDimensionsInvalid);
            }

            // Off-diagonal elements are zero divided by zero, so start from a DenseMatrix filled with NaN's
            DenseMatrix matrix = new DenseMatrix(dividend.RowDimension, dividend.ColumnDimension, Double.NaN);

            for (int i = 0; i < m_length; ++i)
            {
                // Only the diagonal needs computing. Example: diag(6,8) divided by diag(2,4) gives
                // 3 and 2 there, with NaN everywhere else.
                matrix.Array[i][i] = dividend.m_elements[i] / m_elements[i];
            }

            return matrix;
        }
        #endregion

        #region Matrix Overloads
        /// <summary>
        /// Computes the transpose of the matrix (i.e. this matrix with its rows and columns reversed).
        /// </summary>
        /// <returns>A <see cref="Matrix"/> representing the result.</returns>
        public override Matrix Transpose()
        {
            // A diagonal matrix is its own transpose. The constructor clones the array, so the
            // result does not share storage with this matrix.
            return new DiagonalMatrix(m_elements);
        }

        /// <summary>
        /// Computes the product of this matrix and the given scalar.
        /// </summary>
        /// <param name="factor">The scalar factor.</param>
        /// <returns>A <see cref="Matrix"/> representing the result.</returns>
        public override Matrix Multiply(double factor)
        {
            // Scaling keeps the matrix diagonal; a new matrix is returned and this one is left
            // unchanged.
            double[] multiplier = new double[m_length];

            for (int i = 0; i < m_length; ++i)
            {
                multiplier[i] = factor * m_elements[i];
            }

            return new DiagonalMatrix(multiplier);
        }
        #endregion

        #region Fields
        private double[] m_elements;
        private int m_length;
        #endregion
    }
}
