using System.Collections.Generic;

namespace VALLELOR.Foundation.NumericalMethods.Advanced
{
    /// <summary>
    /// An object whose partial derivatives with respect to other such objects can be computed.
    /// </summary>
    public interface IPartialDifferentiable
    {
        /// <summary>
        /// Gets the number of components of the object's value.
        /// </summary>
        int Dimension { get; }

        /// <summary>
        /// Gets an evaluator of the partial derivatives of this object with respect to the
        /// independent variables.
        /// </summary>
        /// <param name="independentVariables">The variables to differentiate with respect to.</param>
        /// <param name="group">The group in which to create the evaluator.</param>
        PartialDerivativesEvaluator GetPartialDerivativesEvaluator(IList<IPartialDifferentiable> independentVariables, EvaluatorGroup group);
    }
}
