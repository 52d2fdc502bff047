/*
 * Holds in-phase and out-of-phase longitude and obliquity terms, each scaled once at construction
 * by one shared factor.
 */
namespace VALLELOR.Foundation.Celestial.IcrfData
{
    internal class IcrfPlanetaryData
    {
        public double longitude_inPhase;
        public double longitude_outPhase;
        public double obliquity_inPhase;
        public double obliquity_outPhase;

        public IcrfPlanetaryData(double p, double lonInPhase, double lonOutPhase, double oblInPhase, double oblOutPhase, double pAmplitude)
        {
            // Each input is multiplied by one thousandth of Constants.RadiansPerArcSecond, so an
            // input of 1000 is stored as exactly that constant.
            double amp = Constants.RadiansPerArcSecond * 0.001;
            longitude_inPhase = lonInPhase * amp;
            longitude_outPhase = lonOutPhase * amp;
            obliquity_inPhase = oblInPhase * amp;
            obliquity_outPhase = oblOutPhase * amp;
        }
    }
}
