using VALLELOR.Foundation.Coordinates;
using VALLELOR.Foundation.Infrastructure;
using VALLELOR.Foundation.Time;

namespace VALLELOR.Foundation.Geometry
{
    #region DynamicMatrixEvaluator Class
    /// <summary>
    /// Defines a dynamic matrix that can be evaluated at any time.
    /// </summary>
    /// <seealso cref="Matrix"/>
    /// <seealso cref="IEvaluator{Matrix}"/>   
    public abstract class DynamicMatrixEvaluator : MotionEvaluator<Matrix>
    {
        /// <summary>
        /// Fixed at construction and never changed afterwards. Subclasses must work out both sizes
        /// before calling this constructor, as PartialDerivativesEvaluator does in its base call.
        /// </summary>
        private int m_rowDimension;
        private int m_colDimension;

        /// <summary>
        /// Constructs a new instance.
        /// </summary>
        /// <param name="rowDimension">The number of rows of the matrix this evaluates to.</param>
        /// <param name="columnDimension">The number of columns of the matrix this evaluates to.</param>
        protected DynamicMatrixEvaluator(int rowDimension, int columnDimension)
        {
            m_rowDimension = rowDimension;
            m_colDimension = columnDimension;
        }

        /// <summary>
        /// This constructor is used by the Clone methods.
        /// </summary>
        /// <param name="existingInstance">Object being cloned.</param>
        /// <param name="context">The context of the clone.</param>
        protected DynamicMatrixEvaluator(DynamicMatrixEvaluator existingInstance, CopyContext context)
            : base(existingInstance, context)
        {
            m_rowDimension = existingInstance.m_rowDimension;
            m_colDimension = existingInstance.m_colDimension;
        }

        /// <summary>
        /// Gets the number of rows of the matrix this evaluates to.
        /// </summary>
        public int RowDimension
        {
            get { return m_rowDimension; }
        }

        /// <summary>
        /// Gets the number of columns of the matrix this evaluates to.
        /// </summary>
        public int ColumnDimension
        {
            get { return m_colDimension; }
        }

        /// <summary>
        /// Gets the caching wrapper for this evaluator.
        /// </summary>
        public override IEvaluator GetCachingWrapper()
        {
            // Wraps this instance. Subclasses with their own caching type override this, as
            // PartialDerivativesEvaluator does.
            return new CachingDynamicMatrixEvaluator(this);
        }
    }
    #endregion
}
