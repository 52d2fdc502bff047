using System.Linq;

using VALLELOR.Foundation.NumericalMethods;

namespace VALLELOR.Foundation.Propagators
{
    /// <summary>
    /// This class stores useful information about the steps taken by the
    /// numerical integration of a propagator step.
    /// </summary>
    public class NumericalIntegrationInformation
    {
        /// <summary>
        /// Gets or sets step size information produced by the numerical integration.
        /// </summary>
        /// <value>Step size information from the numerical integration.</value>
        public StepSizeInformation StepSizeInformation { get; private set; }

        /// <summary>
        /// Gets or sets the final step size taken by the numerical integrator.
        /// </summary>
        /// <value>The final step size taken by the integrator.</value>
        public double StepSizeTaken { get; private set; }


        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="info">The step size information from the integrator.</param>
        /// <param name="stepSize">The step size taken.</param>
        public NumericalIntegrationInformation(StepSizeInformation info, double stepSize)
        {
            // The integrator's record is held as given, with no copy or null check, so later
            // changes to that object show through this property.
            StepSizeInformation = info;
            // This is only the last step size; the step history, if any, is in
            // StepSizeInformation.
            StepSizeTaken = stepSize;
        }

    }
}
