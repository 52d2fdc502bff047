using System;
using VALLELOR.Foundation.Geometry;

namespace VALLELOR.Foundation.Coverage.FigureOfMerit
{
    /// <summary>
    /// Defines a figure of merit: a single scalar derived from coverage results for one object,
    /// which is given as a service provider to be queried.
    /// </summary>
    public interface IFigureOfMeritDefinition
    {
        /// <summary>
        /// Gets the figure of merit value
        /// </summary>
        /// <param name="coverageResult">the results of the coverage computation</param>
        /// <param name="coverageObject">the object for which to compute the figure of merit</param>
        /// <returns>Returns the value of the figure of merit</returns>
        Scalar GetScalarFigureOfMerit(CoverageData coverageResult, IServiceProvider coverageObject);
    }
}
