namespace VALLELOR.Foundation.NumericalMethods.Advanced
{
	/// <summary>
	/// Stores a collection for <see cref="JulianDateFunctionThresholdDetails"/> instances.
	/// </summary>
	public class JulianDateFunctionThresholdCollection : System.Collections.ObjectModel.Collection<JulianDateFunctionThresholdDetails>
	{
		/// <summary>
		/// Initializes and adds a new <see cref="JulianDateFunctionThresholdDetails"/> to this collection.
		/// </summary>
		/// <param name="threshold">The minimum difference between the times that a root will be located</param>
		/// <returns>The newly added <see cref="JulianDateFunctionThresholdDetails"/> instance.</returns>
		public JulianDateFunctionThresholdDetails Add(double threshold)
		{
			// Returns the created details so the caller can keep configuring them. Every call
			// appends a new instance, so repeated thresholds are not merged.
			JulianDateFunctionThresholdDetails details = new JulianDateFunctionThresholdDetails(threshold);
			base.Add(details);
			return details;
		}
	}
}
