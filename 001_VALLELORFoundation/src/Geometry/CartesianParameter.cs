using VALLELOR.Foundation.Coordinates;
using VALLELOR.Foundation.Infrastructure;

namespace VALLELOR.Foundation.Geometry
{
    /// <summary>
    /// A parameter that supplies a Cartesian motion value to evaluators.
    /// </summary>
    public class CartesianParameter : IEvaluatorParameter<Motion<Cartesian>>
    {
        /// <summary>
        /// A single shared instance serves all callers.
        /// </summary>
        public static CartesianParameter Instance
        {
            get { return s_instance; }
        }

        /// <summary>
        /// Within one group, CreateEvaluator runs through the group, so the evaluators it makes are
        /// managed by that group.
        /// </summary>
        public ParameterEvaluator<Motion<Cartesian>> GetEvaluator(EvaluatorGroup group)
        {
            return group.CreateEvaluator<ParameterEvaluator<Motion<Cartesian>>>(
                new EvaluatorGroup.Callback0<ParameterEvaluator<Motion<Cartesian>>>(CreateEvaluator));
        }

        private ParameterEvaluator<Motion<Cartesian>> CreateEvaluator(EvaluatorGroup group)
        {
            // The evaluator is created holding no value of its own.
            return new ParameterEvaluator<Motion<Cartesian>>();
        }

    private static readonly CartesianParameter s_instance = new CartesianParameter();

    /// <summary>
    /// Initializes a new instance of the <see cref="CartesianParameter"/> class.
    /// </summary>
        public CartesianParameter()
        {
        }
    }
}
