namespace VALLELOR.Foundation.Geometry
{
    using VALLELOR.Foundation.Infrastructure;

    /// <summary>
    /// The Double parameter.
    /// </summary>
    public class DoubleParameter : IEvaluatorParameter<Motion<double>>
    {
        #region Type-specific Parameter Access

        /// <summary>
        /// Gets the static instance which describes a parameter 
        /// with a <see cref="Motion{Double}"/> value or evaluator.
        /// </summary>
        public static DoubleParameter Instance
        {
            get { return s_instance; }
        }

        #endregion
        
        #region IEvaluatorParameter Methods

        /// <inheritdoc />
        public ParameterEvaluator<Motion<double>> GetEvaluator(EvaluatorGroup group)
        {
            // There is no null check, so a null group fails when the method is called.
            return group.CreateEvaluator<ParameterEvaluator<Motion<double>>>(CreateEvaluator);
        }

        ParameterEvaluator<Motion<double>> CreateEvaluator(EvaluatorGroup group)
        {
            // Each new evaluator starts empty; the group decides whether one is reused.
            return new ParameterEvaluator<Motion<double>>();
        }

        #endregion

        #region Singleton Construction
        /// <summary>
        /// This is the single shared instance that callers use to identify this parameter.
        /// </summary>
        static readonly DoubleParameter s_instance = new DoubleParameter();
        #endregion
    }
}
