using VALLELOR.Foundation.Infrastructure;

namespace VALLELOR.Foundation.Propagators.Advanced
{
    /// <summary>
    /// The evaluator parameter used for getting the PropagationStage of a propagator.
    /// </summary>
    public class PropagationStageParameter : IEvaluatorParameter<PropagationStage>
    {
        /// <summary>
        /// One shared instance lets all evaluators look up the same key in a group and so share a
        /// single stage evaluator.
        /// </summary>
        private static PropagationStageParameter s_instance = new PropagationStageParameter();

        /// <summary>
        /// Gets the shared instance of this parameter.
        /// </summary>
        public static PropagationStageParameter DefaultInstance
        {
            get { return s_instance; }
        }

        /// <summary>
        /// Gets an evaluator that can be used to evaluate the particular integration parameter object type for
        /// the specified group. It will share information with other evaluators created with the same parameters
        /// in the same group. This allows the evaluation of a single integration parameter object to be used
        /// quickly by many evaluators.
        /// </summary>
        /// <param name="group">The group in which to evaluate.</param>
        /// <returns>An evaluator that can be used to evaluate the particular integration parameter object.</returns>
        public VALLELOR.Foundation.Infrastructure.ParameterEvaluator<PropagationStage> GetEvaluator(EvaluatorGroup group)
        {
            // Passing this instance as the key makes the group return the existing evaluator for
            // it rather than building a new one each call.
            return group.CreateEvaluator<ParameterEvaluator<PropagationStage>, PropagationStageParameter>(CreateEvaluator, this);
        }

        /// <summary>
        /// Creates a new ParameterEvaluator that returns the propagation stage.
        /// </summary>
        /// <param name="group">Not used.</param>
        /// <param name="integrationParameter">Not used.</param>
        /// <returns>A new ParameterEvaluator that returns the propagation stage.</returns>
        static ParameterEvaluator<PropagationStage> CreateEvaluator(EvaluatorGroup group,
            PropagationStageParameter integrationParameter)
        {
            // The evaluator starts with no stage of its own; the stage value is held by the
            // returned ParameterEvaluator, not chosen here.
            return new ParameterEvaluator<PropagationStage>();
        }
    }
}
