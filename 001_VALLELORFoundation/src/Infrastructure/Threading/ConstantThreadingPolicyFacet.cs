using System;

namespace VALLELOR.Foundation.Infrastructure.Threading
{
    /// <summary>
    /// Deprecated, please use <see cref="ThreadingPolicy"/> instead.
    /// </summary>
    [Obsolete("Please use ThreadingPolicy instead.")]
    public class ConstantThreadingPolicyFacet : ThreadingPolicyFacet
    {
        #region Fields

        /// <summary>
        /// Immutable number of threads to use.
        /// </summary>
        private readonly int m_numberOfThreads;

        #endregion

        #region Properties

        /// <summary>
        /// Gets the constant number of threads to use.
        /// </summary>
        /// <value>The constant number of threads to use.</value>
        public override int NumberOfThreads
        {
            get { return m_numberOfThreads; }
        }

        #endregion

        #region Construction

        /// <summary>
        /// Initializes a new instance of the <see cref="ConstantThreadingPolicyFacet"/> class.
        /// </summary>
        /// <param name="numberOfThreads">The constant number of threads to be exposed by this policy.</param>
        /// <exception cref="ArgumentException">If <paramref name="numberOfThreads"/> is less than 1.</exception>
        public ConstantThreadingPolicyFacet(int numberOfThreads)
        {
            // Zero and negative counts are rejected here, so NumberOfThreads is always at least 1.
            if (numberOfThreads < 1)
            {
                throw new ArgumentException(CoreLocalization.NumberOfThreadsMustBeGreaterThanZero);
            }
            m_numberOfThreads = numberOfThreads;
        }

        #endregion

        #region Cloning

        /// <summary>
        /// Makes a copy of an existing instance.
        /// </summary>
        /// <param name="existingInstance">The object to copy.</param>
        /// <param name="context">Contains a mapping of <see cref="ICloneWithContext"/> instances to their copies.</param>
        protected ConstantThreadingPolicyFacet(ConstantThreadingPolicyFacet existingInstance, CopyContext context)
            : base(existingInstance, context)
        {
            if (existingInstance == null)
            {
                throw new ArgumentNullException("existingInstance");
            }
            // The count is readonly and set only in constructors, so a copy reports the same count
            // as its source for its whole life.
            m_numberOfThreads = existingInstance.m_numberOfThreads;
        }

        /// <summary>
        /// Makes a copy of an existing instance.
        /// </summary>
        /// <param name="context">Contains a mapping of <see cref="ICloneWithContext"/> instances to their copies.</param>
        /// <returns>A copy of the current instance.</returns>
        public override object Clone(CopyContext context)
        {
            // The copy goes through the base constructor first, then copies the count.
            return new ConstantThreadingPolicyFacet(this, context);
        }

        #endregion
    }
}
