using VALLELOR.Foundation.Time;

namespace VALLELOR.Foundation.Celestial
{
    /// <summary>
    /// Computes the IAU orientation parameters at a given date.
    /// </summary>
    /// <param name="date">The date at which to compute the parameters.</param>
    /// <returns>The orientation parameters at the given date.</returns>
    public delegate IauOrientationParameters ComputeIauOrientationParameters(JulianDate date);
}
