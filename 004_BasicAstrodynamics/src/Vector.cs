/*
 * Implements a dense vector of doubles with arithmetic operators, construction from Matrix rows,
 * columns or whole matrices, and text output. Each vector owns a private array whose length is
 * fixed at construction. Operators that combine two operands check their lengths first, and every
 * operator returns a new Vector. The indexer and DoubleArray, by contrast, act directly on the
 * stored array.
 */
using System;
using System.Text;

namespace Basic_Astrodynamics
{
    /// <summary>
    /// 空间(VectorOfNum),NX1维矩阵(Matrix)
    /// </summary>
    public  class Vector
    {
        #region 成员定义
        #region "定义行列向量"
        /// <summary>
        /// The backing array keeps its size for the vector's lifetime, and length mirrors that
        /// size.
        /// </summary>
        private double[] vector;
        /// <summary>
        /// 向量长度
        /// </summary>
        private int length = 0;
        #endregion
        #endregion
        #region 构造方法
        #region 指定长度构造函数
        /// <summary>
        /// len维的零向量
        /// </summary>
        /// <param name="len"></param>
        public Vector(int len)
        {
            //判断长度
            if (len < 0)
                throw new Exception("使用负数的维数构造向量为非法操作");
            //初始化向量，构造len维的空向量
            vector = new double[len];
            length = len;
        }
        #endregion
        #region 含数组参数构造Vector
        /// <summary>
        /// 根据指定的1维数组构造Vector
        /// </summary>
        /// <param name="dou">构造向量的1维数组</param>
        public Vector(double[] dou)
        {
            length = dou.Length;
            vector = new double[length];
            // Copies the values, so later changes to dou do not reach this vector.
            Array.Copy(dou, vector, length);
        }
        #endregion
        #region 从矩阵获取
        /// <summary>
        /// 由矩阵构造一个单行或单列向量,缺省为列形式
        /// </summary>
        /// <param name="MatrixLeft">列向量</param>
        public Vector(Matrix MatrixLeft)
        {
            int rows = MatrixLeft.Row;
            int cols = MatrixLeft.Col;
            length = rows * cols;
            vector = new double[length];
            // Flattens in column-major order: element (j, i) goes to index i * rows + j. In a 2 by
            // 3 matrix, element (1, 2) therefore lands at 2 * 2 + 1 = 5.
            for (int i = 0; i < cols; i++)
            {
                for (int j = 0; j < rows; j++)
                {
                    vector[i * rows + j] = MatrixLeft[j, i];
                }
            }
        }
        /// <summary>
        /// 列向量
        /// </summary>
        /// <param name="MatrixLeft"></param>
        /// <param name="iscolumn"></param>
        public Vector(Matrix MatrixLeft, bool iscolumn)
        {
            int rows = MatrixLeft.Row;
            int cols = MatrixLeft.Col;
            length = rows * cols;
            vector = new double[length];
            if (iscolumn)
            {
                for (int i = 0; i < cols; i++)
                {
                    for (int j = 0; j < rows; j++)
                    {
                        vector[i * rows + j] = MatrixLeft[j, i];
                    }
                }
            }
            else
            {
                // When iscolumn is false, flattens in row-major order: element (i, j) goes to i *
                // cols + j. Element (1, 0) of a 2 by 3 matrix lands at 3, and element (1, 2) lands
                // at 1 * 3 + 2 = 5.
                for (int i = 0; i < rows; i++)
                {
                    for (int j = 0; j < cols; j++)
                    {
                        vector[i * cols + j] = MatrixLeft[i, j];
                    }
                }
            }
        }
        #region 指定行、列构造向量
        /// <summary>
        /// 以矩阵的第item行或第item列构造一个Vector
        /// </summary>
        /// <param name="mtx">构造向量的矩阵</param>
        /// <param name="item">指定的行或列</param>
        /// <param name="iscolumn">如果指定的行则为false，如果指定列则为true</param>
        public Vector(Matrix mtx, int item, bool iscolumn)
        {//根据行列确定生成的行列向量
            if (iscolumn)
            {
                // Column mode takes Row entries from column item. An out-of-range index throws
                // before anything is allocated, and row mode applies the same check against Row.
                if (item < 0 || item >= mtx.Col)
                    throw new Exception("指定的列在矩阵中不存在");
                length = mtx.Row;
                vector = new double[length];
                for (int i = 0; i < length; i++)
                {
                    vector[i] = mtx[i, item];
                }
            }
            else
            {
                if (item < 0 || item >= mtx.Row)
                    throw new Exception("指定的行在矩阵中不存在");
                //把要生成的向量初始化为mtx矩阵的列数
                length = mtx.Col;
                vector = new double[length];
                for (int i = 0; i < length; i++)
                {
                    //按mtx矩阵的指定行构造向量
                    vector[i] = mtx[item, i];
                }
            }
        }
        #endregion
        #region  其他Vector数据构造
        public Vector(double x, double y, double z)
        {
            vector = new double[] { x, y, z };
            length = 3;
        }
        #endregion
        #endregion
        #endregion
        #region 属性描述
        /// <summary>
        /// Has no range check of its own, so an index outside 0 to Length - 1 raises the array's
        /// IndexOutOfRangeException.
        /// </summary>
        public double this[int item]
        {
            get
            {
                return vector[item];
            }
            set
            {
                vector[item] = value;
            }
        }
        public int Length
        {
            get
            {
                return length;
            }
        }
        /// <summary>
        /// 返回向量的成员
        /// </summary>
        public double[] DoubleArray
        {
            // Returns the stored array itself rather than a copy, so writing through it changes
            // this vector.
            get
            {
                return vector;
            }
        }
        #endregion
        #region 重载运算符
        #region 加减乘除(Plus,Minus,multiply,and divide)
        /// <summary>
        /// 向量VectorLeft同实数value相乘
        /// </summary>
        /// <param name="VectorLeft"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public static Vector operator *(Vector VectorLeft, double value)
        {
            // Builds a fresh vector and never modifies the operand. The scalar-first operator
            // below reuses this method.
            Vector vectorreturn = new Vector(VectorLeft.Length);
            for (int i = 0; i < VectorLeft.Length; i++)
            {
                vectorreturn[i] = VectorLeft[i] * value;
            }
            return vectorreturn;
        }
        /// <summary>
        /// 实数value同向量VectorLeft相乘
        /// </summary>
        /// <param name="value"></param>
        /// <param name="VectorRight"></param>
        /// <returns></returns>
        public static Vector operator *(double value, Vector VectorRight)
        {
            //直接调用方法即可
            return VectorRight * value;
        }
        /// <summary>
        /// 向量对应元素做点乘：返回值
        /// </summary>
        /// <param name="VectorLeft"></param>
        /// <param name="VectorRight"></param>
        /// <returns></returns>
        public static double operator *(Vector VectorLeft, Vector VectorRight)
        {
            // The lengths must match. Two empty vectors yield 0.0.
            if (VectorLeft.Length != VectorRight.Length)
                throw new Exception("点乘的两个向量维数不相等");
            double value = 0.0;
            for (int i = 0; i < VectorLeft.Length; i++)
            {
                value = value + VectorLeft[i] * VectorRight[i];
            }
            return value;
        }
        /// <summary>
        /// 向量VectorLeft同向量VectorRight做叉积
        /// 返回向量(3维向量)
        /// </summary>
        /// <param name="VectorLeft"></param>
        /// <param name="VectorRight"></param>
        /// <returns></returns>
        public static Vector operator ^(Vector VectorLeft, Vector VectorRight)
        {//直接乘的意义

            // The cross product is defined only for three components. For example, (1,0,0) ^
            // (0,1,0) gives (0,0,1).
            if (VectorLeft.Length != 3 || VectorRight.Length != 3)
                throw new Exception("叉乘向量的维数必须为3");
            Vector vectorreturn = new Vector(3);
            vectorreturn[0] = VectorLeft[1] * VectorRight[2] - VectorLeft[2] * VectorRight[1];
            vectorreturn[1] = VectorLeft[2] * VectorRight[0] - VectorLeft[0] * VectorRight[2];
            vectorreturn[2] = VectorLeft[0] * VectorRight[1] - VectorLeft[1] * VectorRight[0];
            return vectorreturn;
        }
        /// <summary>
        /// 矩阵同列向量相乘,返回一个向量;
        /// 矩阵的列数须等于向量的维数
        /// </summary>
        /// <param name="MatrixLeft"></param>
        /// <param name="VectorRight"></param>
        /// <returns></returns>
        public static Vector operator *(Matrix MatrixLeft, Vector VectorRight)
        {
            int rows = MatrixLeft.Row;
            int cols = MatrixLeft.Col;
            // Each result entry is the dot product of one matrix row with the vector, so the
            // result has Row entries. A 3 by 2 matrix needs a 2-entry vector and yields 3 entries.
            if (cols != VectorRight.Length)
            {
                throw new Exception("矩阵的列数与列向量的维数不相等");
            }
            //初始化
            Vector vectorreturn = new Vector(rows);
            for (int newrow = 0; newrow < rows; newrow++)
            {
                vectorreturn[newrow] = 0;
                for (int newcol = 0; newcol < cols; newcol++)
                {
                    vectorreturn[newrow] = vectorreturn[newrow] + MatrixLeft[newrow, newcol] * VectorRight[newcol];
                }
            }
            return vectorreturn;
        }
        /// <summary>
        /// 向量除以实数
        /// </summary>
        /// <param name="VectorLeft"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public static Vector operator /(Vector VectorLeft, double value)
        {
            // Only an exact zero is rejected. The vector is then scaled by the reciprocal, so
            // dividing by 4 multiplies each entry by 0.25.
            if (value == 0)
                throw new Exception("0作为除数为非法");
            return VectorLeft * (1.0 / value);
        }
        /// <summary>
        /// 向量相加
        /// </summary>
        /// <param name="VectorLeft"></param>
        /// <param name="VectorRight"></param>
        /// <returns></returns>
        public static Vector operator +(Vector VectorLeft, Vector VectorRight)
        {
            // The lengths must match, and the sum is built entry by entry into a new vector.
            if (VectorLeft.Length != VectorRight.Length)
                throw new Exception("相加的两向量的维数不相等");
            Vector vectorreturn = new Vector(VectorLeft.Length);
            for (int i = 0; i < VectorLeft.Length; i++)
            {
                vectorreturn[i] = VectorLeft[i] + VectorRight[i];
            }
            return vectorreturn;
        }
        /// <summary>
        /// 作差
        /// </summary>
        /// <param name="VectorLeft"></param>
        /// <param name="VectorRight"></param>
        /// <returns></returns>
        public static Vector operator -(Vector VectorLeft, Vector VectorRight)
        {
            // Subtracts VectorRight from VectorLeft entry by entry, so (3,5) - (1,2) gives (2,3).
            if (VectorLeft.Length != VectorRight.Length)
                throw new Exception("相减的两向量的维数不相等");
            Vector vectorreturn = new Vector(VectorLeft.Length);
            for (int i = 0; i < VectorLeft.Length; i++)
            {
                vectorreturn[i] = VectorLeft[i] - VectorRight[i];
            }
            return vectorreturn;
        }
        #endregion
        #region 向量的2范数
        /// <summary>
        /// 求向量的2范数
        /// </summary>
        /// <returns></returns>
        public double Module()
        {
            // Returns the Euclidean length as the square root of Module2. For (3, 4), Module2
            // gives 25 and this method gives 5.
            return Math.Sqrt(this.Module2());
        }
        /// <summary>
        /// 求向量长度的平方
        /// </summary>
        /// <returns></returns>
        public double Module2()
        {
            double result = 0;
            for (int i = 0; i < this.Length; i++)
            {
                result += this.DoubleArray[i] * this.DoubleArray[i];
            }
            return result;
        }
        #endregion
        /// <summary>
        /// 组合向量
        /// </summary>
        /// <param name="iscolumn"></param>
        /// <returns></returns>
        public string ToString(bool iscolumn)
        {
            // The column form puts each value on its own line, right-aligned to the widest text.
            // For example, 1.5 and 10 give a width of 3 and the lines "1.5" and " 10".
            if (iscolumn)
            {
                //把每个数都放在一个1行1列的矩阵中		
                string[] strarray = new string[length];
                //用来保存矩阵中最宽数字的长度，用于给数字赋予合适的存储空间（合适的宽度）
                int maxlen = 0;
                for (int i = 0; i < length; i++)
                {
                    //每个数放在一个1行1列的单独矩阵中，但都形式同一格式
                    strarray[i] = vector[i].ToString();
                    if (strarray[i].Length > maxlen)
                    {
                        maxlen = strarray[i].Length;
                    }
                }
                // The capacity is only an estimate of the final size, and the builder grows if it
                // needs to.
                StringBuilder mystr = new StringBuilder((maxlen + Environment.NewLine.Length) * length);
                //{0,10}是格式定义，0表示要格式化的数表中的第一个数，10表示其格式化后的长度，0和10之间要有“，”分割，前面只能写“0”表示格式化参数列表中的第一个数
                string mystrformat = "{0," + maxlen.ToString() + "}";
                for (int i = 0; i < length; i++)
                {
                    mystr.AppendFormat(mystrformat, strarray[i]);
                    mystr.Append(Environment.NewLine);
                }
                return mystr.ToString();
            }
            else
            {
                // The row form joins values with single spaces and adds no trailing space, as in
                // "1.5 10". An empty vector gives an empty string in both forms.
                string strreturn = "";
                for (int i = 0; i < length; i++)
                {
                    strreturn += vector[i].ToString();
                    if (i != length - 1)//输入行一定
                    {
                        strreturn += " ";
                    }
                }
                return strreturn;
            }
        }
        #endregion
    }
}
