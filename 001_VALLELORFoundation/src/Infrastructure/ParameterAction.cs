using System;

namespace VALLELOR.Foundation.Infrastructure
{
    /// <summary>
    /// What <see cref="EvaluatorGroup"/> Parameterize does when the supplied parameters do not
    /// match the parameters of the evaluator.
    /// </summary>
    [Flags]
    public enum ParameterAction
    {
        /// <summary>Throw for surplus parameters and for missing parameters.</summary>
        ThrowForAllSpecialCases = 0,

        /// <summary>Allow parameters that the evaluator does not use.</summary>
        AllowSurplusParameters = 1,

        /// <summary>Allow parameters without default value that are not supplied.</summary>
        AllowMissingParameters = 2,

        /// <summary>Allow both: the supplied parameters may be any range of those the evaluator uses, and more.</summary>
        Range = AllowSurplusParameters | AllowMissingParameters
    }
}
