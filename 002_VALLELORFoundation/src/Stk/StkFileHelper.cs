/*
 * Converts between geometry objects and the short text names used in STK files: frame axes to
 * names and back, body names to central bodies, and file versions to header strings. The
 * two-argument AxesToStkName walks every central body from the current context and returns the
 * first name the per-body overload produces, reporting that body through the out parameter. The
 * per-body overload tests Earth-specific axes first, then the Sun's ICRF, then the body's fixed
 * and inertial axes. StkNameToReferenceFrame is the reverse lookup, and StkNameToAxes keeps only
 * its axes. Unrecognized axes or names give null rather than an exception.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using VALLELOR.Foundation.Celestial;
using VALLELOR.Foundation.Geometry;
using VALLELOR.Foundation.Infrastructure;

namespace VALLELOR.Foundation.Stk
{
    internal static class StkFileHelper
    {
        /// <summary>
        /// Common prefix of every version string in the two tables below.
        /// </summary>
        public static string VersionPrefix = "stk.v.";
        
        public static readonly string STK_BEGIN = "BEGIN";
        public static readonly string STK_END = "END";

        /// <summary>
        /// Ordered pairs of ephemeris format version and header text; V410 maps to "stk.v.4.0", so
        /// enum names and strings do not always line up.
        /// </summary>
        public static readonly List<KeyValuePair<StkEphemerisFileVersion, string>> StkEphemerisFileVersions = new List<KeyValuePair<StkEphemerisFileVersion, string>>() {
            new KeyValuePair<StkEphemerisFileVersion, string>(StkEphemerisFileVersion.V410, "stk.v.4.0"),
            new KeyValuePair<StkEphemerisFileVersion, string>(StkEphemerisFileVersion.V42, "stk.v.4.2"),
            new KeyValuePair<StkEphemerisFileVersion, string>(StkEphemerisFileVersion.V43, "stk.v.4.3"),
            new KeyValuePair<StkEphemerisFileVersion, string>(StkEphemerisFileVersion.V62, "stk.v.6.2"),
            new KeyValuePair<StkEphemerisFileVersion, string>(StkEphemerisFileVersion.V80, "stk.v.8.0"),
            new KeyValuePair<StkEphemerisFileVersion, string>(StkEphemerisFileVersion.V90, "stk.v.9.0")
        };

        /// <summary>
        /// Attitude versions share the strings "stk.v.4.3", "stk.v.8.0" and "stk.v.9.0" with
        /// ephemeris versions, so a string alone does not say which file kind it belongs to.
        /// </summary>
        public static readonly List<KeyValuePair<StkAttitudeFileVersion, string>> StkAttitudeFileVersions = new List<KeyValuePair<StkAttitudeFileVersion, string>>() {
          new KeyValuePair<StkAttitudeFileVersion, string>(StkAttitudeFileVersion.V43, "stk.v.4.3"),
          new KeyValuePair<StkAttitudeFileVersion, string>(StkAttitudeFileVersion.V60, "stk.v.6.0"),
          new KeyValuePair<StkAttitudeFileVersion, string>(StkAttitudeFileVersion.V80, "stk.v.8.0"),
          new KeyValuePair<StkAttitudeFileVersion, string>(StkAttitudeFileVersion.V90, "stk.v.9.0")
        };

        /// <summary>
        /// The first body in enumeration order whose overload returns a name wins; Earth's ICRF
        /// axes match both Earth and Sun, so that order decides which body is reported.
        /// </summary>
        public static string AxesToStkName(Axes axes, out CentralBody centralBody)
        {
            foreach (CentralBody body in VALLELOR.Foundation.Celestial.CentralBodiesFacet.GetFromContext())
            {
                string name = AxesToStkName(body, axes);
                if (name != null)
                {
                    centralBody = body;
                    return name;
                }
            }

            // A null body together with a null name means no body recognized the axes.
            centralBody = null;
            return null;
        }

        public static string AxesToStkName(CentralBody centralBody, Axes axes)
        {
            // Null axes return null before centralBody is used.
            if (axes == null)
            {
                return null;
            }

            // Checks run in a fixed order, so if two frames share a definition, the earlier name
            // is returned.
            EarthCentralBody earth = centralBody as EarthCentralBody;
            if (earth != null)
            {
                if (DefinitionalObject.AreSameDefinition(axes, earth.InternationalCelestialReferenceFrame.Axes))
                {
                    return "ICRF";
                }
                if (DefinitionalObject.AreSameDefinition(axes, earth.J2000Frame.Axes))
                {
                    return "J2000";
                }
                if (DefinitionalObject.AreSameDefinition(axes, earth.TrueEquatorTrueEquinoxFrame.Axes))
                {
                    return "TrueOfDate";
                }

                if (DefinitionalObject.AreSameDefinition(axes, earth.MeanEquatorMeanEquinoxFrame.Axes))
                {
                    return "MeanOfDate";
                }

                if (DefinitionalObject.AreSameDefinition(axes, earth.TrueEquatorMeanEquinoxFrame.Axes))
                {
                    return "TEMEOfDate";
                }
                
                // Only the fixed axes are compared, not the epoch, so any epoch yields the same
                // name; TryGetFixedEpoch recovers the actual date.
                AxesFixedAtJulianDate fixedAxes = axes as AxesFixedAtJulianDate;
                if (fixedAxes != null)
                {
                    if(DefinitionalObject.AreSameDefinition(fixedAxes.FixedAxes, earth.TrueEquatorMeanEquinoxFrame.Axes))
                    {
                        return  "TEMEOfEpoch";
                    }

                    if(DefinitionalObject.AreSameDefinition(fixedAxes.FixedAxes, earth.TrueEquatorTrueEquinoxFrame.Axes))
                    {
                        return "TrueOfEpoch";
                    }

                    if(DefinitionalObject.AreSameDefinition(fixedAxes.FixedAxes, earth.MeanEquatorMeanEquinoxFrame.Axes))
                    {
                        return "MeanOfEpoch";
                    }
                }
            }

            SunCentralBody sun = centralBody as SunCentralBody;
            // The Sun's ICRF axes are Earth's ICRF axes, the same pairing StkNameToReferenceFrame
            // uses when it builds a Sun ICRF frame.
            earth = CentralBodiesFacet.GetFromContext().Earth;
            if (sun != null && DefinitionalObject.AreSameDefinition(axes, earth.InternationalCelestialReferenceFrame.Axes))
            {
                return "ICRF";
            }

            // Reached for every body, including Earth when none of its specific names matched;
            // centralBody must be non-null here.
            if (centralBody.FixedFrame != null && DefinitionalObject.AreSameDefinition(axes, centralBody.FixedFrame.Axes))
            {
                return "Fixed";
            }

            if (centralBody.InertialFrame != null && DefinitionalObject.AreSameDefinition(axes, centralBody.InertialFrame.Axes))
            {
                return "Inertial";
            }

            return null;
        }

        public static ReferenceFrame StkNameToReferenceFrame(CentralBody centralBody, string name)
        {
            // Invariant upper-casing makes "fixed", "Fixed" and "FIXED" equivalent; these two
            // names apply to any body and are tried before body-specific names.
            switch (name.ToUpper(CultureInfo.InvariantCulture))
            {
                case "FIXED": return centralBody.FixedFrame;
                case "INERTIAL": return centralBody.InertialFrame;
            }
            
            EarthCentralBody earth = centralBody as EarthCentralBody;
            if (earth != null)
            {
                switch (name.ToUpper(CultureInfo.InvariantCulture))
                {
                    case "J2000": return earth.J2000Frame;
                    case "ICRF": return earth.InternationalCelestialReferenceFrame;
                    case "TEMEOFDATE": return earth.TrueEquatorMeanEquinoxFrame;
                    // Each OfEpoch name builds a new frame at Earth's center with axes fixed at
                    // J2000, whatever epoch the file intended.
                    case "TEMEOFEPOCH": return new ReferenceFrame(earth.CenterOfMassPoint, new AxesFixedAtJulianDate(earth.TrueEquatorMeanEquinoxFrame.Axes, null, Foundation.Time.TimeConstants.J2000));
                    case "TRUEOFDATE": return earth.TrueEquatorTrueEquinoxFrame;
                    case "TRUEOFEPOCH": return new ReferenceFrame(earth.CenterOfMassPoint, new AxesFixedAtJulianDate(earth.TrueEquatorTrueEquinoxFrame.Axes, null, Foundation.Time.TimeConstants.J2000));
                    case "MEANOFDATE": return earth.MeanEquatorMeanEquinoxFrame;
                    case "MEANOFEPOCH": return new ReferenceFrame(earth.CenterOfMassPoint, new AxesFixedAtJulianDate(earth.MeanEquatorMeanEquinoxFrame.Axes, null, Foundation.Time.TimeConstants.J2000));
                }
            }

            // For the Sun, only J2000 and ICRF are recognized.
            SunCentralBody sun = centralBody as SunCentralBody;
            if (sun != null)
            {
                switch (name.ToUpper(CultureInfo.InvariantCulture))
                {
                    case "J2000": return sun.J2000Frame;
                    case "ICRF": return new ReferenceFrame(sun.CenterOfMassPoint, CentralBodiesFacet.GetFromContext().Earth.InternationalCelestialReferenceFrame.Axes);
                }
            }

            // Unknown names, and Earth-only names given for another body, return null.
            return null;
        }

        public static Axes StkNameToAxes(CentralBody centralBody, string name)
        {
            // For example, Earth with "meanofdate" gives the mean-equator mean-equinox axes; an
            // unrecognized name gives null.
            ReferenceFrame frame = StkNameToReferenceFrame(centralBody, name);
            return frame != null ? frame.Axes : null;
        }

        /// <summary>
        /// Reports an epoch only for AxesFixedAtJulianDate; any other axes give the default date
        /// and false.
        /// </summary>
        public static bool TryGetFixedEpoch(Axes axes, out Foundation.Time.JulianDate epoch)
        {
            AxesFixedAtJulianDate fixedAxes = axes as AxesFixedAtJulianDate;
            if (fixedAxes != null)
            {
                epoch = fixedAxes.FixedAt;
                return true;
            }

            epoch = default(Foundation.Time.JulianDate);
            return false;
        }

        /// <summary>
        /// Only Earth, Sun and Moon are recognized, in any letter case; other names return null.
        /// </summary>
        public static CentralBody StkNameToCentralBody(string name)
        {
            switch (name.ToUpper(CultureInfo.InvariantCulture))
            {
                case "EARTH": return VALLELOR.Foundation.Celestial.CentralBodiesFacet.GetFromContext().Earth;
                case "SUN": return VALLELOR.Foundation.Celestial.CentralBodiesFacet.GetFromContext().Sun;
                case "MOON": return VALLELOR.Foundation.Celestial.CentralBodiesFacet.GetFromContext().Moon;
            }

            return null;
        }
    }
}
