using System.Collections.ObjectModel;

namespace VALLELOR.Foundation.NumericalMethods.Advanced
{
    /// <summary>
    /// Provides notification of when a given double-valued input function crosses a specific value.
    /// If the function crosses a specific value 3 times, you receive 3 notifications.
    /// </summary>
    public class DoubleFunctionThresholdCollection : Collection<DoubleFunctionThresholdDetails>
    {
        /// <summary>
        /// Adds a new threshold to this instance to which the user may subscribe.
        /// </summary>
        /// <param name="threshold">The input value at which to notify when an input-double function has a value of this.</param>
        /// <returns>The details of the added threshold.</returns>
        public DoubleFunctionThresholdDetails Add(double threshold)
        {
            // Duplicate thresholds are not merged, so adding the same value twice yields two
            // entries.
            DoubleFunctionThresholdDetails details = new DoubleFunctionThresholdDetails(threshold);
            this.Add(details);
            // Returned so the caller can subscribe to this particular threshold.
            return details;
        }
    }
}
