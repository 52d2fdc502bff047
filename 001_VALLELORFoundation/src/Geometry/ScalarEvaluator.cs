using VALLELOR.Foundation.Time;
using VALLELOR.Foundation.Infrastructure;
using VALLELOR.Foundation.Coordinates;

namespace VALLELOR.Foundation.Geometry
{
    /// <summary>
    /// Provides poisiton, velocity, and acceleration evaluation of how a <see cref="Scalar"/> physically changes over time relative to another <see cref="Scalar"/>.
    /// </summary>
    public abstract class ScalarEvaluator : MotionEvaluator<double>
    {
        #region Constructor
        
        /// <summary>
        /// Creates a new ScalarEvaluator instance.
        /// </summary>
        protected ScalarEvaluator()
        {
        }

        /// <summary>
        /// Creates an instance of ScalarEvaluator as a copy of an existing instance.
        /// </summary>
        /// <param name="existingInstance">The ScalarEvaluator instance to be copied.</param>
        /// <param name="context">Contains information about data structures that have already been cloned</param>
        protected ScalarEvaluator(ScalarEvaluator existingInstance, CopyContext context)
            : base(existingInstance, context)
        {
        }

        #endregion

        #region ScalarEvaluator methods

        /// <inheritdoc />
        public override IEvaluator GetCachingWrapper()
        {
            // Returns the scalar-specific cache wrapper instead of the generic motion wrapper.
            return new CachingScalarEvaluator(this);
        }
        
        #endregion
    }
}
