/*
 * Implements a dense matrix of doubles with operators for addition, subtraction, scalar and matrix
 * products, powers and inversion, plus 3×1 cross and dot products through Vector. Every operator
 * allocates a new Matrix; only the indexer, Clear and the Row/Col setters change an existing one.
 * Inversion flows from operator ! or Invert to Determinant, which expands cofactors recursively
 * through Minor. It then goes to Adjoint and finally to division, which multiplies by the
 * reciprocal. ATWA_1 builds the weighted normal matrix AᵀWA and inverts it through the same path.
 */
using System;

namespace Basic_Astrodynamics
{
    /// <summary>
    /// 矩阵类，实现矩阵相关的运算
    /// 注意：所有函数里的矩阵均用行$列表示
    /// </summary>
    /// <example>
    ///示例1：声明构造函数：
    ///    Matrix matrix_1 = new Matrix(3,3);
    ///    double[,] matrix_2_array = {{1,2,-1},{2,0,3},{-2,1,-1}};
    ///    Matrix matrix_2 = new Matrix(matrix_2_array);
    ///    double[] matrix_3_array = {1,2,3};
    ///    Matrix matrix_3 = new Matrix(matrix_3_array);
    ///    Vector vector_4 = new Vector(10,20,30);
    ///    Matrix matrix_4 = new Matrix(vector_4);
    ///例2：获得矩阵的行数：    
    ///    Console.WriteLine("matrix_1.Row = "+matrix_1.Row);
    ///例3：设置矩阵元素的值：    
    ///    for(int i = 0; i<matrix_1.Row;i++)
    ///        for(int j = 0; j<matrix_1.Col; j++)
    ///            matrix_1[i,j] = (i+1)*2-j;
    /// 例4：矩阵运算：
    ///    Matrix matrix3 = matrix_1*matrix_2;
    /// </example>
    public class Matrix
    {
        /// <summary>
        /// Row and Col have public setters that change only these counts, not the size of the
        /// stored array.
        /// </summary>
        private int row;        //行数
        private int col;        //列数
        private double[,] matrix;   //一个二维数组,用来保存矩阵中所有的数
        /// <summary>
        /// 构造函数，创建矩阵并将矩阵元素全部置为0
        /// </summary>
        /// <param name="r">矩阵的行数</param>
        /// <param name="c">矩阵的列数</param>
        public Matrix(int r, int c)
        {
            row = r;
            col = c;
            matrix = new double[row, col];
            //初始化矩阵
            for (int i = 0; i < row; i++)
                for (int j = 0; j < col; j++)
                    matrix[i, j] = 0;
        }
        /// <summary>
        /// 构造函数，用已有矩阵创建矩阵
        /// </summary>
        /// <param name="Dou">一个二维数组</param>
        public Matrix(double[,] Dou)
        {
            row = Dou.GetLength(0);
            col = Dou.GetLength(1);
            matrix = new double[row, col];
            // Array.Copy treats a two-dimensional array as one flat row-major sequence, so all
            // row×col values land in the same positions.
            Array.Copy(Dou, matrix, Dou.Length);
        }
        /// <summary>
        /// 构造函数，由矢量创建矩阵
        /// </summary>
        /// <param name="Dou">a vectro to become a Matrix</param>
        public Matrix(double[] Dou)
        {
            // A plain array becomes an n×1 column, so {1,2,3} gives a 3×1 matrix.
            row = Dou.Length;
            col = 1;
            matrix = new double[row, col];
            for (int i = 0; i < row; i++)
                matrix[i, 0] = Dou[i];
        }
        /// <summary>
        /// 构造函数，由矢量创建矩阵
        /// </summary>
        /// <param name="Dou">a vectro to become a Matrix</param>
        public Matrix(double[] Dou, bool isVector)
        {
            // True gives an n×1 column. False gives an n×n diagonal matrix with Dou on the
            // diagonal and zeros elsewhere, e.g. {1,2,3} becomes diag(1,2,3).
            if (isVector)
            {
                row = Dou.Length;
                col = 1;
                matrix = new double[row, col];
                for (int i = 0; i < row; i++)
                    matrix[i, 0] = Dou[i];
            }
            else
            {
                row = Dou.Length;
                col = Dou.Length;
                matrix = new double[row, col];
                for (int i = 0; i < row; i++)
                    matrix[i, i] = Dou[i];
            }

        }
        /// <summary>
        /// 构造函数，由矢量创建矩阵
        /// </summary>
        /// <param name="Vec">a vectro to become a Matrix</param>
        public Matrix(Vector Vec)
        {
            row = Vec.Length;
            col = 1;
            matrix = new double[row, col];
            for (int i = 0; i < row; i++)
                matrix[i, 0] = Vec[i];
        }
        /// <summary>
        /// Same choice as the double[] overload: a column when isVector is true, a diagonal matrix
        /// when it is false.
        /// </summary>
        public Matrix(Vector Vec, bool isVector)
        {
            if (isVector)
            {
                row = Vec.Length;
                col = 1;
                matrix = new double[row, col];
                for (int i = 0; i < row; i++)
                    matrix[i, 0] = Vec[i];
            }
            else
            {
                row = Vec.Length;
                col = Vec.Length;
                matrix = new double[row, col];
                for (int i = 0; i < row; i++)
                    matrix[i, i] = Vec[i];
            }
        }
        /// <summary>
        /// 属性，获取矩阵的行数
        /// </summary>
        public int Row { get { return row; } set { row = value; } }
        /// <summary>
        /// 属性，获取矩阵列数
        /// </summary>
        public int Col { get { return col; } set { col = value; } }
        /// <summary>
        /// 属性，保存矩阵中的所有数据
        /// </summary>
        public double[,] DataArray { get { return matrix; } }
        /// <summary>
        /// 索引器，用于获得或设置矩阵第r行第c列的元素
        /// </summary>
        /// <param name="r">行</param>
        /// <param name="c">列</param>
        /// <returns></returns>
        public double this[int r, int c]
        {
            // Indices are not checked here; out-of-range values fail inside the array access.
            get { return (matrix[r, c]); }
            set { matrix[r, c] = value; }
        }
        /// <summary>
        /// 重载+，实现矩阵相加
        /// </summary>
        /// <param name="MatrixLeft">矩阵1</param>
        /// <param name="MatrixRight">矩阵2</param>
        /// <returns>返回和矩阵</returns>
        public static Matrix operator +(Matrix MatrixLeft, Matrix MatrixRight)
        {
            // Both shapes must match exactly; the result has the left operand's shape.
            if ((MatrixLeft.Row != MatrixRight.Row) || (MatrixLeft.Col != MatrixRight.Col))
                throw new Exception("相加的两矩阵行列数不同");
            Matrix Result = new Matrix(MatrixLeft.Row, MatrixLeft.Col);
            for (int i = 0; i < MatrixLeft.Row; i++)
            {
                for (int j = 0; j < MatrixLeft.Col; j++)
                {
                    Result[i, j] = MatrixLeft[i, j] + MatrixRight[i, j];
                }
            }
            return Result;
        }
        /// <summary>
        /// 重载-，实现矩阵相减
        /// </summary>
        /// <param name="MatrixLeft">矩阵1</param>
        /// <param name="MatrixRight">矩阵2</param>
        /// <returns> 返回差矩阵</returns>
        public static Matrix operator -(Matrix MatrixLeft, Matrix MatrixRight)
        {
            if ((MatrixLeft.Row != MatrixRight.Row) || (MatrixLeft.Col != MatrixRight.Col))
                throw new Exception("相减的两矩阵行列数不同");
            Matrix Result = new Matrix(MatrixLeft.Row, MatrixLeft.Col);
            for (int i = 0; i < MatrixLeft.Row; i++)
            {
                for (int j = 0; j < MatrixLeft.Col; j++)
                {
                    Result[i, j] = MatrixLeft[i, j] - MatrixRight[i, j];
                }
            }
            return Result;
        }
        /// <summary>
        /// 重载*，矩阵左乘一个数
        /// </summary>
        /// <param name="MatrixLeft">矩阵</param>
        /// <param name="value">数</param>
        /// <returns> 返回乘积矩阵</returns>
        public static Matrix operator *(Matrix MatrixLeft, double value)
        {
            Matrix Result = new Matrix(MatrixLeft.Row, MatrixLeft.Col);
            for (int i = 0; i < MatrixLeft.Row; i++)
            {
                for (int j = 0; j < MatrixLeft.Col; j++)
                {
                    Result[i, j] = MatrixLeft[i, j] * value;
                }
            }
            return Result;
        }
        /// <summary>
        /// 重载*，矩阵右乘一个数
        /// </summary>
        /// <param name="value">数</param>
        /// <param name="MatrixRight">矩阵</param>
        /// <returns> 返回乘积矩阵</returns>
        public static Matrix operator *(double value, Matrix MatrixRight)
        {
            // A scalar on the left just reuses the matrix-times-scalar operator, since scalar
            // multiplication commutes.
            return MatrixRight * value;
        }
        /// <summary>
        /// 重载*，实现矩阵相乘
        /// </summary>
        /// <param name="MatrixLeft">矩阵1</param>
        /// <param name="MatrixRight">矩阵2</param>
        /// <returns>返回积矩阵</returns>
        public static Matrix operator *(Matrix MatrixLeft, Matrix MatrixRight)
        {
            // Left columns must equal right rows. A 3×2 times a 2×4 gives a 3×4, and each entry is
            // a sum of 2 products over k.
            if (MatrixLeft.Col != MatrixRight.Row)
                throw new Exception("行和列不匹配的两矩阵试图相乘");//两矩阵相乘规则
            Matrix Result = new Matrix(MatrixLeft.Row, MatrixRight.Col);
            for (int i = 0; i < MatrixLeft.Row; i++)
            {
                for (int j = 0; j < MatrixRight.Col; j++)
                {
                    Result[i, j] = 0.0;
                    for (int k = 0; k < MatrixRight.Row; k++)
                    {
                        Result[i, j] = Result[i, j] + MatrixLeft[i, k] * MatrixRight[k, j];
                    }
                }
            }
            return Result;
        }


        /// <summary>
        /// 重载/，矩阵除以一个数
        /// </summary>
        /// <param name="MatrixLeft">矩阵</param>
        /// <param name="value">数</param>
        /// <returns> 返回商矩阵</returns>
        public static Matrix operator /(Matrix MatrixLeft, double value)
        {
            // Any divisor whose absolute value is below 1e-12 is rejected, not only an exact zero.
            double del = Math.Abs(value);
            if (del < 0.000000000001)
                throw new Exception("试图除以零");
            Matrix Result = new Matrix(MatrixLeft.Row, MatrixLeft.Col);
            // Division is done as one multiplication by the reciprocal of value.
            Result = MatrixLeft * (1 / value);
            return Result;
        }
        /// <summary>
        /// 重载^，求矩阵的幂，只有方阵可以
        /// </summary>
        /// <param name="MatrixLeft">矩阵</param>
        /// <param name="value">方次</param>
        /// <returns>返回幂矩阵</returns>
        public static Matrix operator ^(Matrix MatrixLeft, int value)
        {
            // Only square matrices are accepted. The loop multiplies value−1 times, so M^3 becomes
            // M·M·M, and a value of 1 or less returns an unchanged copy.
            if (MatrixLeft.Row != MatrixLeft.Col)
                throw new Exception("试图求非方阵的幂");
            // Starting from a copy keeps the result separate from the caller's matrix even when no
            // multiplication happens.
            Matrix Temp = MatrixLeft.Copy();
            for (int r = 0; r < value - 1; r++)
            {
                Temp = MatrixLeft * Temp;
            }
            return Temp;

        }
        /// <summary>
        /// 重载*，矩阵乘以数组
        /// </summary>
        /// <param name="lmtx"></param>
        /// <param name="rdata"></param>
        /// <returns></returns>
        public static double[] operator *(Matrix lmtx, double[] rdata)
        {
            // Returns a plain array of length Row. The new array starts at zero, so the += sums
            // are correct without clearing.
            int lrow = lmtx.Row;
            int lcol = lmtx.Col;
            if (lcol != rdata.Length)
                throw new Exception("矩阵乘以数组时，矩阵的列必须等于数组维数");
            double[] result = new double[lrow];
            for (int i = 0; i < lrow; i++)
            {
                for (int j = 0; j < lcol; j++)
                {
                    result[i] += lmtx[i, j] * rdata[j];
                }
            }
            return result;
        }
        /// <summary>
        /// 求AT#W#A（#号为乘号[*]，W为对角矩阵的对角线元素组成的数组）的逆矩阵
        ///（# : Multiple use for [*])
        /// </summary>
        /// <param name="A">double A[m,n]二维数组</param>
        /// <param name="W">double W[m]数组</param>
        /// <returns>Matrix类对象</returns>
        public static Matrix ATWA_1(double[,] A, double[] W)
        {
            // Entry (i,j) is Σₖ W[k]·A[k,i]·A[k,j], i.e. AᵀWA with W as a diagonal. For
            // A={{1,0},{0,2}} and W={1,3} this gives diag(1,12), whose inverse is diag(1,1/12).
            int mm = A.GetLength(0);
            if (mm != W.Length)
                throw new Exception("参数一的行数与参数二的元素个数不相等");
            int n = A.GetLength(1);
            Matrix ATWA = new Matrix(n, n);
            for (int i = 0; i < n; i++)
                for (int j = 0; j < n; j++)
                {
                    ATWA[i, j] = 0;
                    for (int k = 0; k < mm; k++)
                        ATWA[i, j] += W[k] * A[k, i] * A[k, j];
                }
            // Inversion goes through operator !, so the singular check there applies here too.
            return !(ATWA);
        }
        /// <summary>
        /// 重载！，矩阵取逆
        /// </summary>
        /// <param name="mtx">矩阵</param>
        /// <returns>返回逆矩阵</returns>
        public static Matrix operator !(Matrix mtx)
        {
            // Only an exactly zero determinant is rejected here; a tiny one can still fail later
            // in the division check.
            if (mtx.Determinant() == 0)
                throw new Exception("试图求奇异矩阵的逆");
            // For 2×2 the closed form swaps the diagonal and negates the off-diagonal.
            // [[4,7],[2,6]] has determinant 10 and gives [[0.6,-0.7],[-0.2,0.4]].
            if ((mtx.Row == 2) && (mtx.Col == 2))
            {
                Matrix result = new Matrix(2, 2);
                result[0, 0] = mtx[1, 1];
                result[0, 1] = -mtx[0, 1];
                result[1, 0] = -mtx[1, 0];
                result[1, 1] = mtx[0, 0];
                return result / mtx.Determinant();
            }
            else
                return mtx.Adjoint() / mtx.Determinant();
        }
        #region 矩阵运算
        /// <summary>
        /// 实现矩阵转置
        /// </summary>
        /// <example>
        ///double[,] A={{0.2,0.2,-0.3},{0.1,0.4,0.3},{0.4,0.2,-0.1}};
        ///Matrix a= new Matrix(3,3);
        ///for(int i=0;i<3;i++)
        ///    for(int j=0;j<3;j++)
        ///        a[i,j]=A[i,j];
        ///Matrix b=a.Tran();
        /// </example>
        /// <returns>返回转置矩阵</returns>
        public Matrix Tran()
        {
            return Tran(this);
        }
        /// <summary>
        /// 求余子式
        /// </summary>
        /// <param name="r">现行</param>
        /// <param name="c">现列</param>
        /// <returns>返回此矩阵余子式</returns>
        public Matrix Minor(int r, int c)
        {
            return Minor(this, r, c);
        }
        /// <summary>
        /// 求方阵的行列式
        /// </summary>
        /// <returns>行列式的值</returns>
        public double Determinant()
        {
            return Determinant(this);
        }
        /// <summary>
        /// 求伴随阵
        /// </summary>
        /// <returns>返回此矩阵的伴随阵</returns>
        public Matrix Adjoint()
        {
            return Adjoint(this);
        }
        /// <summary>
        /// 求方阵的逆矩阵
        /// </summary>
        /// <returns>返回此方阵的逆矩阵</returns>
        public Matrix Invert()
        {
            return Invert(this);
        }
        /// <summary>
        /// 将矩阵元素全部置0
        /// </summary>
        public void Clear()
        {
            // Zeros every element in place; the shape and the array reference stay the same.
            Array.Clear(matrix, 0, matrix.Length);
        }
        /// <summary>
        /// 复制矩阵
        /// </summary>
        /// <returns>返回一个和本矩阵一样的矩阵</returns>
        public Matrix Copy()
        {
            Matrix I = new Matrix(row, col);
            // Copies all row×col values into the new matrix's own array, so later edits to either
            // matrix do not affect the other.
            Array.Copy(DataArray, I.DataArray, row * col);
            return I;
        }
        /// <summary>
        /// 计算矩阵第j的列的模
        /// </summary>
        /// <returns>计算矩阵某一列的模的平方</returns>
        public double Module2(int j)
        {
            // Returns the squared length of column j; Module takes its square root. A column (3,4)
            // gives 25 and 5.
            double sum = 0;
            for (int i = 0; i < row; ++i)
            {
                sum += matrix[i, j] * matrix[i, j];
            }
            return sum;
        }
        public double Module(int j)
        {
            return Math.Sqrt(Module2(j));
        }
        /// <summary>
        /// 求方阵Mat的行列式
        /// </summary>
        /// <param name="Mat">任意矩阵</param>
        /// <returns>返回行列式的值</returns>
        public static double Determinant(Matrix Mat)
        {
            if (Mat.Row != Mat.Col)
                throw new Exception("试图求非方阵的行列式");
            // Expands along the first row: det = Σᵢ (−1)ⁱ·M[0,i]·det(Minor(0,i)), recursing until
            // the 1×1 or 2×2 case. Cost grows factorially with size. For
            // {{1,2,-1},{2,0,3},{-2,1,-1}}: 1·(−3) − 2·4 + (−1)·2 = −13.
            double det = 0;
            int factor;
            // The 1×1 and 2×2 cases are the bases of the recursion below.
            if (Mat.Row == 1)
                return Mat[0, 0];
            if (Mat.Row == 2)
            {
                det = Mat[0, 0] * Mat[1, 1] - Mat[0, 1] * Mat[1, 0];
                return det;
            }
            else
            {
                Matrix temp = new Matrix(Mat.Row - 1, Mat.Col - 1);
                for (int i = 0; i < Mat.Col; ++i)
                {
                    // Row 0 is fixed, so the cofactor sign depends only on the column: +, −, +, …
                    if (i % 2 == 0)
                        factor = 1;
                    else
                        factor = -1;
                    temp = Mat.Minor(0, i);
                    det = det + factor * Mat[0, i] * temp.Determinant();
                }
                return det;
            }
        }
        /// <summary>
        /// 求矩阵Mat的转置矩阵
        /// </summary>
        /// <param name="Mat">任意矩阵</param>
        /// <returns>返回Mat的转置矩阵</returns>
        public static Matrix Tran(Matrix Mat)
        {
            int rowM = Mat.Row;
            int colM = Mat.Col;
            // The result has the swapped shape, so a 2×3 input yields a 3×2 matrix.
            Matrix Result = new Matrix(colM, rowM);
            for (int col = 0; col < colM; col++)
            {
                for (int row = 0; row < rowM; row++)
                {
                    Result[col, row] = Mat[row, col];
                }
            }
            return Result;
        }


        /// <summary>
        /// 求余子式
        /// </summary>
        /// <param name="Mat">方阵</param>
        /// <param name="r">现行</param>
        /// <param name="c">现列</param>
        /// <returns>返回矩阵Mat的r行c列的余子式</returns>
        public static Matrix Minor(Matrix Mat, int r, int c)
        {
            // Needs at least 2×2 but does not require a square matrix.
            if (Mat.Row <= 1 || Mat.Col <= 1)
                throw new Exception("余子式无效");
            Matrix Minor = new Matrix(Mat.Row - 1, Mat.Col - 1);
            int i, j = 0;
            // Rows before r and columns before c keep their index, and later ones shift down by
            // one. Removing (0,1) from a 3×3 keeps rows 1,2 and columns 0,2.
            for (int m = 0; m < Minor.Row; ++m)
            {
                if (m < r) i = m;
                else i = m + 1;
                for (int n = 0; n < Minor.Col; ++n)
                {
                    if (n < c) j = n;
                    else j = n + 1;

                    Minor[m, n] = Mat[i, j];
                }
            }
            return Minor;
        }
        /// <summary>
        /// 求方阵的伴随阵
        /// </summary>
        /// <param name="Mat">方阵</param>
        /// <returns>返回Mat的伴随阵</returns>
        public static Matrix Adjoint(Matrix Mat)
        {
            // The adjugate is built transposed: Adjoint[j,i] = (−1)^(i+j)·det(Minor(i,j)).
            // Dividing it by the determinant gives the inverse.
            if (Mat.Row <= 1 || Mat.Col <= 1 || Mat.Row != Mat.Col)
                throw new Exception("伴随矩阵无效");
            int factor;
            Matrix temp = new Matrix(Mat.Row - 1, Mat.Col - 1);
            Matrix Adjoint = new Matrix(Mat.Col, Mat.Row);
            for (int i = 0; i < Mat.Row; i++)
                for (int j = 0; j < Mat.Col; j++)
                {
                    if ((i + j) % 2 == 0)
                        factor = 1;
                    else
                        factor = -1;
                    temp = Mat.Minor(i, j);
                    Adjoint[j, i] = factor * temp.Determinant();
                }
            return Adjoint;
        }
        /// <summary>
        /// 求方阵的逆
        /// </summary>
        /// <param name="Mat">方阵</param>
        /// <returns>返回Mat的逆矩阵</returns>
        public static Matrix Invert(Matrix Mat)
        {
            // Unlike operator !, there is no exact-zero determinant test here. A singular input
            // instead fails in the division's 1e-12 check.
            if (Mat.Row != Mat.Col)
                throw new Exception("只能对方阵求逆");
            Matrix I = new Matrix(Mat.Row, Mat.Col);
            I = Adjoint(Mat) / Determinant(Mat);
            return I;
        }
        #endregion

        #region 向量运算

        public static Matrix Cross(Matrix MatrixLeft, Matrix MatrixRight)
        {
            // Both operands must be 3×1 columns. They become Vectors, and Vector's ^ operator
            // gives the product, which is turned back into a 3×1 column.
            if ((MatrixLeft.Row != 3) || (MatrixLeft.Col != 1) || (MatrixRight.Row != 3) || (MatrixRight.Col != 1))
                throw new Exception("叉乘向量的维数必须为3*1");
            Vector vecleft = new Vector(MatrixLeft);
            Vector vecright = new Vector(MatrixRight);
            Vector vecresult = vecleft ^ vecright;
            Matrix ResultMatrix = new Matrix(vecresult);
            return ResultMatrix;
        }

        /// <summary>
        /// No shape check is done here; the Vector constructor and Vector's * operator decide what
        /// inputs are accepted.
        /// </summary>
        public static double Dot(Matrix MatrixLeft, Matrix MatrixRight)
        {
            Vector vecleft = new Vector(MatrixLeft);
            Vector vecright = new Vector(MatrixRight);
            double dotresult = vecleft * vecright;
            return dotresult;
        }
        #endregion
    }
}
