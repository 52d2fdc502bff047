using System.Collections.ObjectModel;

namespace VALLELOR.Foundation.NumericalMethods.Advanced
{
    /// <summary>
    /// A collection holding all the <see cref="DurationFunctionThresholdDetails"/>s to be
    /// explored for a given <see cref="DurationFunctionDetails"/>.
    /// </summary>
    public class DurationFunctionThresholdCollection : Collection<DurationFunctionThresholdDetails>
    {
        #region Methods

        /// <summary>
        /// Add a new <see cref="DurationFunctionThresholdDetails"/>
        /// to this collection with the specified threshold value.
        /// </summary>
        /// <param name="threshold">Value for the new threshold.</param>
        /// <returns>The newly added threshold details.</returns>
        public DurationFunctionThresholdDetails Add(double threshold)
        {
            // Adding the same value twice gives two separate details objects. Going through
            // base.Add runs the collection's InsertItem, and the new details are returned so the
            // caller can configure them further.
            var thresholdDetails = new DurationFunctionThresholdDetails(threshold);
            base.Add(thresholdDetails);

            return thresholdDetails;
        }
        #endregion
    }
}
