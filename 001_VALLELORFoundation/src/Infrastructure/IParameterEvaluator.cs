namespace VALLELOR.Foundation.Infrastructure
{
    /// <summary>
    /// A placeholder evaluator in an <see cref="EvaluatorGroup"/> whose value is supplied when the
    /// group's evaluator is parameterized.
    /// </summary>
    public interface IParameterEvaluator
    {
        /// <summary>
        /// Gets whether the parameter has a default value, used when none is supplied.
        /// </summary>
        bool HasDefaultValue { get; }

        /// <summary>
        /// Gets the evaluator, holding a settable value, that replaces this placeholder.
        /// </summary>
        IParameterEvaluator GetEvaluatableInstance();
    }
}
