namespace VALLELOR.Foundation.Geometry
{
    using VALLELOR.Foundation.Coordinates;
    using VALLELOR.Foundation.Infrastructure;

    /// <summary>
    /// An abstract class that defines the functionality of a covariance that computes a 3-by-3 covariance matrix.
    /// </summary>
    public abstract class Covariance3By3Evaluator : 
        MotionEvaluator<Covariance3By3SizeAndOrientation, Covariance3By3Derivative>
    {
        /// <summary>
        /// Gets the axes that define in which frame or space this evaluator outputs its covariance.
        /// </summary>
        /// <value>A value representing the reference frame or inertial space in which output is given.</value>
        public abstract Axes DefinedIn
        {
            // Each derived evaluator must report the axes in which its covariance output is
            // expressed. No default is provided.
            get;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Covariance3By3Evaluator"/> class.
        /// </summary>
        public Covariance3By3Evaluator()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Covariance3By3Evaluator"/> class
        /// as a clone of an existing instance.
        /// </summary>
        /// <param name="existingInstance">the existing instance to clone.</param>
        /// <param name="context">The <see cref="CopyContext"/> instance controlling the cloning operation.</param>
        /// <remarks>
        /// This constructor supports the Clone method and would not typically be called from user code.
        /// </remarks>
        protected Covariance3By3Evaluator(Covariance3By3Evaluator existingInstance, CopyContext context)
            : base(existingInstance, context)
        {
        }

        /// <summary>
        /// Implements wrapper that enables caching of results
        /// </summary>
        /// <returns>Caching evaluator</returns>
        /// <remarks>
        /// This method is called by the <see cref="CachingWrapper"/> class and would not typically be called from user code.
        /// </remarks>
        public override IEvaluator GetCachingWrapper()
        {
            // Every derived covariance evaluator gets this caching wrapper type unless it
            // overrides this method.
            return new CachingCovariance3By3Evaluator(this);
        }
    }
}
