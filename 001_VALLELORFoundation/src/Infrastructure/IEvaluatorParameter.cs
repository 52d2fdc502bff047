namespace VALLELOR.Foundation.Infrastructure
{
    /// <summary>
    /// A parameter of evaluators whose value is given at each evaluation.
    /// </summary>
    /// <typeparam name="T">The type of the parameter's value.</typeparam>
    public interface IEvaluatorParameter<T>
    {
        /// <summary>
        /// Gets the evaluator that stands for this parameter in the group.
        /// </summary>
        /// <param name="group">The group in which the evaluators are created.</param>
        ParameterEvaluator<T> GetEvaluator(EvaluatorGroup group);
    }
}
