using System;

namespace VALLELOR.Foundation
{
	/// <summary>
	/// Version information for the STK Components .
	/// </summary>
	public static class StkComponentsModels
	{
		/// <summary>
		/// Gets the display name for the current version.
		/// </summary>
		public static readonly String DisplayVersion = "2012 r7";

		/// <summary>
		/// Gets the version for the current version.
		/// </summary>
		public static readonly String Version = "12.7.340.0";
	}
}
