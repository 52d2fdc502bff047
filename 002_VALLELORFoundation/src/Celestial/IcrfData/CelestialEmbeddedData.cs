/*
 * Holds coefficient and phase value types and opens a compressed table embedded in the assembly.
 * TrigCoeff converts both inputs to radians when constructed, and EmbeddedData wraps a named
 * manifest resource in a decompressing stream, so each property read opens a new stream.
 */
using System.IO;
using System.IO.Compression;
using VALLELOR.Foundation.Infrastructure;

namespace VALLELOR.Foundation.Celestial.IcrfData
{
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Maintainability", "CA1815:OverrideEqualsAndOperatorEqualsOnValueTypes", Justification = "No extra overrides or operators are needed.")]
    internal struct TrigCoeff
    {
        public double Sine;
        public double Cosine;

        public TrigCoeff(double sin, double cos)
        {
            // Inputs are in micro-arcseconds: sin = 2.0 becomes 2.0e-6 arcseconds, stored as
            // 2.0e-6 * RadiansPerArcSecond radians.
            double mu = Constants.RadiansPerArcSecond * 1.0e-6;

            Sine = sin * mu;
            Cosine = cos * mu;
        }
    }

    internal class IcrfPhase
    {
        public double inPhase;
        public double inPhaseDot;
        public double outPhase;
        public double outPhaseDot;
    }

    internal static class EmbeddedData
    {
        #region Declaration of Static Members and Access to Resource

        // IAU2006_XYS.dat.gz: X, Y, s in arcseconds, daily (TT) 1900-2100, written once from IcrfXYSDataFromDeltaEpsilonPsi.ComputeXYS.
        public static Stream IAU2006_XYS
        {
            get { return GetResource(@"IAU2006_XYS.dat.gz"); }
        }

        private static GZipStream GetResource(string file)
        {
            // The resource name is resolved relative to the namespace of EmbeddedData; a missing
            // resource yields null, which GZipStream rejects with ArgumentNullException.
            return new GZipStream(System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream(typeof(EmbeddedData), file), CompressionMode.Decompress);
        }
        #endregion
    }
}
