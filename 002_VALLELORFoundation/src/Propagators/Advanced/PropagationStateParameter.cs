using VALLELOR.Foundation.Coordinates;
using VALLELOR.Foundation.Geometry;
using VALLELOR.Foundation.Infrastructure;
using VALLELOR.Foundation.Time;

namespace VALLELOR.Foundation.Propagators.Advanced
{
    /// <summary>
    /// Contains information about the current state of the evaluation.
    /// </summary>
    public class PropagationStateParameter : IEvaluatorParameter<PropagationEvaluationInformation>
    {
        #region Singleton

        /// <summary>
        /// One shared instance. The parameter carries no state, so every caller can use the same
        /// object.
        /// </summary>
        private static PropagationStateParameter s_instance = new PropagationStateParameter();

        /// <summary>
        /// Gets the default instance for this evaluator parameter.
        /// </summary>
        /// <value>The default instance.</value>
        public static PropagationStateParameter DefaultInstance
        {
            get
            {
                return s_instance;
            }
        }

        #endregion

        #region IEvaluatorParameter Implementation
        /// <summary>
        /// Constructs the evaluator for this parameter.
        /// </summary>
        /// <param name="group">The group usd to control the lifetime of the evaluator.</param>
        /// <returns>The integration evaluator</returns>
        public ParameterEvaluator<PropagationEvaluationInformation> GetEvaluator(EvaluatorGroup group)
        {
            // The instance is passed as a key so that the group can reuse the one evaluator for
            // this parameter. A null group throws NullReferenceException here, not
            // ArgumentNullException.
            return group.CreateEvaluator(CreateEvaluator, this);
        }

        private static ParameterEvaluator<PropagationEvaluationInformation> CreateEvaluator(EvaluatorGroup group,
                                                                                            PropagationStateParameter
                                                                                                integrationParameter)
        {
            // The evaluator starts empty. Its value is presumably set by the code running the
            // propagation, not by this parameter.
            return new ParameterEvaluator<PropagationEvaluationInformation>();
        }

        #endregion
    }
}
