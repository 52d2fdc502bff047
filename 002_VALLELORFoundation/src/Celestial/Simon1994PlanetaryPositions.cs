/*
 * Builds time-varying points for seven planets, the Moon, the Earth and the Earth-Moon barycenter
 * from closed-form series in time. Each series gives mean orbital elements that go through one
 * shared Keplerian conversion to Cartesian motion. Each planet, the Moon and the barycenter is a
 * SimonPoint that holds one static Compute method and a Frame tag. The Earth is an EarthPoint that
 * wraps the Moon point and derives its offset from the Moon's position. The Frame tag becomes a
 * reference frame only when an evaluator is built, using the central bodies read from the current
 * context at that moment.
 */
using System;
using VALLELOR.Foundation.Coordinates;
using VALLELOR.Foundation.Geometry;
using VALLELOR.Foundation.Infrastructure;
using VALLELOR.Foundation.Time;

namespace VALLELOR.Foundation.Celestial
{
    /// <summary>
    /// Computes the positions of solar system objects using the low-precision planetary theory
    /// documented in Simon et al (1994), "Numerical expressions for precession formulae and mean
    /// elements for the Moon and the planets."
    /// </summary>
    public static class Simon1994PlanetaryPositions
    {
        /// <summary>
        /// The Earth value is passed only for the Moon's orbit about the Earth, and the Sun value
        /// for every planet and the barycenter. In a Keplerian conversion the position depends only
        /// on the shape and orientation elements, so these values mainly set the scale of the
        /// velocity.
        /// </summary>
        private const double GravitationalParameterOfEarth = 3.98600435e14; // (meters^3)/(seconds^2)
        private const double GravitationalParameterOfSun = 1.3271243959247965e20; // (meters^3)/(seconds^2)
        private const double MetersPerKilometer = 1000.0;
        private const double RadiansPerDegree = 0.017453292519943295;
        /// <summary>
        /// Scales the Moon theory's arcsecond polynomials and periodic sums into radians. The
        /// planetary series are already written in radians, so they do not use it.
        /// </summary>
        private const double RadiansPerArcSecond = 4.84813681109536e-06;
        private const double MetersPerAstronomicalUnit = 149597870000.0;

        /// <summary>
        /// Serves as both the zero of the time argument t in every Compute method and the instant
        /// at which the ecliptic axes of all three frames are frozen.
        /// </summary>
        private static readonly JulianDate s_epoch =
            new JulianDate(2451545.0, TimeStandard.BarycentricDynamicalTime);

        /// <summary>
        /// Defines a point whose position is always at the computed position of the planet
        /// Mercury at the current context date.  The point is defined relative to the
        /// center of the Sun, in mean ecliptic axes fixed at the J2000 epoch.
        /// </summary>
        public static Point Mercury
        {
            // Every access builds a new SimonPoint instance, so two reads of the same property are
            // different objects. Comparing them relies on CheckForSameDefinition rather than on
            // reference identity.
            get { return new SimonPoint(ComputeMercury, Frame.Sun); }
        }

        /// <summary>
        /// Defines a point whose position is always at the computed position of the planet
        /// Venus at the current context date.  The point is defined relative to the
        /// center of the Sun, in mean ecliptic axes fixed at the J2000 epoch.
        /// </summary>
        public static Point Venus
        {
            get { return new SimonPoint(ComputeVenus, Frame.Sun); }
        }

        /// <summary>
        /// Defines a point whose position is always at the computed position of the moon
        /// at the current context date.  The point is defined relative to the center of the
        /// Earth, in mean ecliptic axes fixed at the J2000 epoch.
        /// </summary>
        public static Point Moon
        {
            // Unlike the planets, the Moon is placed relative to the Earth's center, and
            // ComputeMoon passes the Earth's gravitational parameter instead of the Sun's.
            get { return new SimonPoint(ComputeMoon, Frame.Earth); }
        }

        /// <summary>
        /// Defines a point whose position is always at the computed position of the Earth-Moon
        /// barycenter at the current context date.  The point is defined relative to the
        /// center of the Sun, in mean ecliptic axes fixed at the J2000 epoch.
        /// </summary>
        public static Point EarthMoonBarycenter
        {
            // A separate instance of this point also serves as the origin of BarycentricFrame,
            // which the Earth point is expressed in.
            get { return new SimonPoint(ComputeEarthMoonBarycenter, Frame.Sun); }
        }

        /// <summary>
        /// Defines a point whose position is always at the computed position of the Earth
        /// at the current context date.  The point is defined relative to the
        /// Earth-Moon barycenter, in mean ecliptic axes fixed at the J2000 epoch.
        /// </summary>
        public static Point Earth
        {
            // The Earth has no series of its own. Its position comes entirely from a fresh Moon
            // point scaled by the mass ratio in EarthPoint.Evaluator.
            get { return new EarthPoint(Moon); }
        }

        /// <summary>
        /// Defines a point whose position is always at the computed position of the planet
        /// Mars at the current context date.  The point is defined relative to the
        /// center of the Sun, in mean ecliptic axes fixed at the J2000 epoch.
        /// </summary>
        public static Point Mars
        {
            get { return new SimonPoint(ComputeMars, Frame.Sun); }
        }

        /// <summary>
        /// Defines a point whose position is always at the computed position of the planet
        /// Jupiter at the current context date.  The point is defined relative to the
        /// center of the Sun, in mean ecliptic axes fixed at the J2000 epoch.
        /// </summary>
        public static Point Jupiter
        {
            get { return new SimonPoint(ComputeJupiter, Frame.Sun); }
        }

        /// <summary>
        /// Defines a point whose position is always at the computed position of the planet
        /// Saturn at the current context date.  The point is defined relative to the
        /// center of the Sun, in mean ecliptic axes fixed at the J2000 epoch.
        /// </summary>
        public static Point Saturn
        {
            get { return new SimonPoint(ComputeSaturn, Frame.Sun); }
        }

        /// <summary>
        /// Defines a point whose position is always at the computed position of the planet
        /// Uranus at the current context date.  The point is defined relative to the
        /// center of the Sun, in mean ecliptic axes fixed at the J2000 epoch.
        /// </summary>
        public static Point Uranus
        {
            get { return new SimonPoint(ComputeUranus, Frame.Sun); }
        }

        /// <summary>
        /// Defines a point whose position is always at the computed position of the planet
        /// Neptune at the current context date.  The point is defined relative to the
        /// center of the Sun, in mean ecliptic axes fixed at the J2000 epoch.
        /// </summary>
        public static Point Neptune
        {
            get { return new SimonPoint(ComputeNeptune, Frame.Sun); }
        }

        /// <summary>
        /// Reads the Earth and Sun from the context's CentralBodiesFacet on every access. A frame
        /// built under one context therefore keeps that context's bodies. Its origin is the Sun's
        /// center of mass, and its axes are the Earth's mean ecliptic mean equinox axes held fixed
        /// at s_epoch.
        /// </summary>
        private static ReferenceFrame SunFrame
        {
            get
            {
                EarthCentralBody earth = CentralBodiesFacet.GetFromContext().Earth;
                SunCentralBody sun = CentralBodiesFacet.GetFromContext().Sun;
                return new ReferenceFrame(sun.CenterOfMassPoint,
                    new AxesFixedAtJulianDate(earth.MeanEclipticMeanEquinoxFrame.Axes, earth.J2000Frame.Axes, s_epoch));
            }
        }

        /// <summary>
        /// Same frozen ecliptic axes as SunFrame, but centered on the Earth's center of mass. Only
        /// evaluators whose Frame tag is Earth use it, which means the Moon.
        /// </summary>
        private static ReferenceFrame EarthFrame
        {
            get
            {
                EarthCentralBody earth = CentralBodiesFacet.GetFromContext().Earth;
                return new ReferenceFrame(earth.CenterOfMassPoint,
                    new AxesFixedAtJulianDate(earth.MeanEclipticMeanEquinoxFrame.Axes, earth.J2000Frame.Axes, s_epoch));
            }
        }

        /// <summary>
        /// Uses a new EarthMoonBarycenter point as the origin, so the Earth's position chains
        /// through the barycenter series to the Sun.
        /// </summary>
        private static ReferenceFrame BarycentricFrame
        {
            get
            {
                EarthCentralBody earth = CentralBodiesFacet.GetFromContext().Earth;
                return new ReferenceFrame(EarthMoonBarycenter,
                    new AxesFixedAtJulianDate(earth.MeanEclipticMeanEquinoxFrame.Axes, earth.J2000Frame.Axes, s_epoch));
            }
        }

        /// <summary>
        /// Expects the semimajor axis in meters and every angle in radians. Mean, perigee and node
        /// longitudes are measured in the same ecliptic axes. It derives the argument of periapsis
        /// as perigee minus node, and the mean anomaly as mean longitude minus perigee, before
        /// converting to Cartesian.
        /// </summary>
        private static Motion<Cartesian> ElementsToCartesian(
            double semimajorAxis,
            double eccentricity,
            double inclination,
            double longitudeOfPerigee,
            double longitudeOfNode,
            double meanLongitude,
            double gravitationalParameter)
        {
            // Negative inclinations are not supported by the conversion below,
            // as this is a non-standard way to define planetary orbits.  Adjust for that here.
            if (inclination < 0.0)
            {
                // Negating the inclination while turning the node by pi describes the same orbital
                // plane. For example, an inclination of -0.1 with a node of 1.0 becomes 0.1 with a
                // node of 1.0 plus pi, about 4.1416.
                inclination = -inclination;
                // The shifted node is also used below, when the argument of periapsis is formed as
                // longitudeOfPerigee minus longitudeOfNode. The two adjustments must therefore
                // stay together.
                longitudeOfNode += Math.PI;
            }

            // Convert the semimajor axis to the radius of periapsis and the inverse semimajor axis
            var modElems = new ModifiedKeplerianElements(
                semimajorAxis * (1.0 - eccentricity),
                1.0 / semimajorAxis,
                inclination,
                longitudeOfPerigee - longitudeOfNode,
                longitudeOfNode,
                KeplerianElements.MeanAnomalyToTrueAnomaly(meanLongitude - longitudeOfPerigee, eccentricity),
                gravitationalParameter);

            // The order of the returned motion, meaning how many derivatives it carries, is
            // whatever ToCartesian produces. No caller in this class asks for a particular order.
            return modElems.ToCartesian();
        }

        /// <summary>
        /// After Simon et al (1994), Astronomy and Astrophysics, Table 1
        /// </summary>
        private static Motion<Cartesian> ComputeMercury(JulianDate date)
        {
            // Time since s_epoch in Julian millennia. A date 3652.5 days after the epoch gives t =
            // 0.01, and dates before it give negative t.
            double t = (date - s_epoch).TotalDays / (10.0 * TimeConstants.DaysPerJulianCentury);
            // Every periodic term below uses an integer multiple of g1 as its angle, so all the
            // series share this single time argument.
            double g1 = 0.3595362 * t;
            // Sum of a constant plus cosine and sine pairs, passed on as the semimajor axis in
            // meters. At t = 0 every sine is zero and every cosine is one, so only the constant
            // and the cosine amplitudes add up. The final sine term has a zero amplitude and
            // contributes nothing.
            double a = 57909082626.68012 + 59839.147999999994 * Math.Cos(69613 * g1) +
                -433833.823 * Math.Sin(69613 * g1) + -194477.23099999997 * Math.Cos(75645 * g1) +
                -14959.786999999998 * Math.Sin(75645 * g1) + 164557.657 * Math.Cos(88306 * g1) +
                134638.08299999998 * Math.Sin(88306 * g1) + -134638.08299999998 * Math.Cos(59899 * g1) +
                89758.722 * Math.Sin(59899 * g1) + -134638.08299999998 * Math.Cos(15746 * g1) +
                -89758.722 * Math.Sin(15746 * g1) + -44879.361 * Math.Cos(71087 * g1) +
                74798.935 * Math.Sin(71087 * g1) + -14959.786999999998 * Math.Cos(142173 * g1) +
                59839.147999999994 * Math.Sin(142173 * g1) + 59839.147999999994 * Math.Cos(3086 * g1) +
                0 * Math.Sin(3086 * g1);
            // Mean longitude in radians: a constant, a linear rate in t and small periodic terms.
            // It is not reduced to a single turn. For instance, t = 0.1 already gives about 2613
            // radians, and the value goes to the anomaly conversion as is.
            double mnl = 4.402608842461139 + 26087.903141574207 * t + 2.1e-06 * Math.Cos(3086 * g1) +
                -3.42e-05 * Math.Sin(3086 * g1) + -9.499999999999999e-06 * Math.Cos(15746 * g1) +
                1.3599999999999999e-05 * Math.Sin(15746 * g1) + -1.57e-05 * Math.Cos(69613 * g1) +
                -2.3e-06 * Math.Sin(69613 * g1) + 4.1e-06 * Math.Cos(59899 * g1) +
                6.2e-06 * Math.Sin(59899 * g1) + -5e-07 * Math.Cos(75645 * g1) +
                6.5999999999999995e-06 * Math.Sin(75645 * g1) + 4.2e-06 * Math.Cos(88306 * g1) +
                -5.199999999999999e-06 * Math.Sin(88306 * g1) + 2.3e-06 * Math.Cos(12661 * g1) +
                -3.2999999999999997e-06 * Math.Sin(12661 * g1) + 3e-06 * Math.Cos(2658 * g1) +
                1.6999999999999998e-06 * Math.Sin(2658 * g1);
            // Eccentricity varies only linearly in t. At the epoch it is 0.2056317526, which keeps
            // a times (1 - e) in ElementsToCartesian positive.
            double e = 0.2056317526 + 0.0002040653 * t;
            // gam, p and om are linear in t and in radians. They are passed on as longitude of
            // perigee, inclination and longitude of node respectively.
            double gam = 1.3518643030646695 + 0.02772705632171077 * t;
            double p = 0.12226007411943063 - 0.0010387438065577227 * t;
            double om = 0.8435332139772115 - 0.021890391056780496 * t;

            // The argument order here, with p before gam, matches the inclination-then-perigee
            // order of ElementsToCartesian's parameters. Swapping them would silently change the
            // orbit.
            return ElementsToCartesian(
                a,
                e,
                p,
                gam,
                om,
                mnl,
                GravitationalParameterOfSun);
        }

        /// <summary>
        /// After Simon et al (1994), Astronomy and Astrophysics, Table 1
        /// </summary>
        private static Motion<Cartesian> ComputeVenus(JulianDate date)
        {
            // Uses the same millennium time argument and series layout as Mercury. Only the
            // coefficients and multiples of g2 differ.
            double t = (date - s_epoch).TotalDays / (10.0 * TimeConstants.DaysPerJulianCentury);
            double g2 = 0.3595362 * t;
            double a = 108208600379.4834 + -2333726.772 * Math.Cos(21863 * g2) +
                -718069.776 * Math.Sin(21863 * g2) + 882627.433 * Math.Cos(32794 * g2) +
                -1869973.3749999998 * Math.Sin(32794 * g2) + -628311.0539999999 * Math.Cos(26934 * g2) +
                -388954.46199999994 * Math.Sin(26934 * g2) + 89758.722 * Math.Cos(10931 * g2) +
                -553512.119 * Math.Sin(10931 * g2) + 284235.953 * Math.Cos(26250 * g2) +
                269276.16599999997 * Math.Sin(26250 * g2) + -299195.74 * Math.Cos(43725 * g2) +
                -194477.23099999997 * Math.Sin(43725 * g2) + -149597.87 * Math.Cos(53867 * g2) +
                -299195.74 * Math.Sin(53867 * g2) + -179517.444 * Math.Cos(28939 * g2) +
                -29919.573999999997 * Math.Sin(28939 * g2);
            double mnl = 3.1761466969560757 + 10213.285546210993 * t + -1.6e-05 * Math.Cos(21863 * g2) +
                5.24e-05 * Math.Sin(21863 * g2) + -3.13e-05 * Math.Cos(32794 * g2) +
                -1.49e-05 * Math.Sin(32794 * g2) + -2.35e-05 * Math.Cos(10931 * g2) +
                -3.5e-06 * Math.Sin(10931 * g2) + 6e-06 * Math.Cos(73 * g2) +
                1.17e-05 * Math.Sin(73 * g2) + -7.3999999999999995e-06 * Math.Cos(4387 * g2) +
                1.51e-05 * Math.Sin(4387 * g2) + -7.6e-06 * Math.Cos(26934 * g2) +
                1.22e-05 * Math.Sin(26934 * g2) + -2.7e-06 * Math.Cos(1473 * g2) +
                -7.1e-06 * Math.Sin(1473 * g2) + 3.3999999999999996e-06 * Math.Cos(2157 * g2) +
                -6.2e-06 * Math.Sin(2157 * g2);
            double e = 0.0067719164 - 0.0004776521 * t;
            double gam = 2.296219793465941 + 0.0008507820756866048 * t;
            double p = 0.05924802697247357 - 0.0001495377256120454 * t;
            double om = 1.338317077481976 - 0.04852248777724238 * t;

            return ElementsToCartesian(
                a,
                e,
                p,
                gam,
                om,
                mnl,
                GravitationalParameterOfSun);
        }

        /// <summary>
        /// After Simon et al (1994), Astronomy and Astrophysics, Table 1
        /// </summary>
        private static Motion<Cartesian> ComputeEarthMoonBarycenter(JulianDate date)
        {
            // Same millennium scheme as the planets. The result is the barycenter relative to the
            // Sun, and the Earth point builds on it through BarycentricFrame.
            double t = (date - s_epoch).TotalDays / (10.0 * TimeConstants.DaysPerJulianCentury);
            double g4 = 0.3595362 * t;
            double a = 149598022260.7121 + 957426.3679999999 *
                Math.Cos(16002 * g4) + -2243968.05 * Math.Sin(16002 * g4) +
                -2273887.624 * Math.Cos(21863 * g4) + -688150.202 * Math.Sin(21863 * g4) +
                927506.794 * Math.Cos(32004 * g4) + 1017265.516 * Math.Sin(32004 * g4) +
                -119678.29599999999 * Math.Cos(10931 * g4) + 807828.498 * Math.Sin(10931 * g4) +
                478713.18399999995 * Math.Cos(14529 * g4) + 209437.01799999998 * Math.Sin(14529 * g4) +
                -613351.267 * Math.Cos(16368 * g4) + 359034.888 * Math.Sin(16368 * g4) +
                284235.953 * Math.Cos(15318 * g4) + -418874.03599999996 * Math.Sin(15318 * g4) +
                -164557.657 * Math.Cos(32794 * g4) + 329115.314 * Math.Sin(32794 * g4);
            double mnl = 1.753470459496245 + 6283.075849991417 * t + -3.25e-05 * Math.Cos(10 * g4) +
                -1.05e-05 * Math.Sin(10 * g4) + -3.22e-05 * Math.Cos(16002 * g4) +
                -1.37e-05 * Math.Sin(16002 * g4) + -7.899999999999999e-06 * Math.Cos(21863 * g4) +
                2.58e-05 * Math.Sin(21863 * g4) + 2.3199999999999998e-05 * Math.Cos(10931 * g4) +
                3.5e-06 * Math.Sin(10931 * g4) + -5.199999999999999e-06 * Math.Cos(1473 * g4) +
                -1.1599999999999999e-05 * Math.Sin(1473 * g4) + 9.7e-06 * Math.Cos(32004 * g4) +
                -8.8e-06 * Math.Sin(32004 * g4) + 5.5e-06 * Math.Cos(4387 * g4) +
                -1.12e-05 * Math.Sin(4387 * g4) + -4.1e-06 * Math.Cos(73 * g4) +
                -8e-06 * Math.Sin(73 * g4);
            double e = 0.0167086342 - 0.0004203654 * t;
            double gam = 1.7965956472674636 + 0.056298275557919955 * t;
            // The inclination here has no constant term, so it is exactly zero at the epoch and
            // negative before it. For example, t = -0.1 gives about -0.000228, which
            // ElementsToCartesian turns positive while adding pi to om.
            double p = 0.0022784928682258706 * t;
            double om = 3.05211269060527 - 0.04207829002880214 * t;

            return ElementsToCartesian(
                a,
                e,
                p,
                gam,
                om,
                mnl,
                GravitationalParameterOfSun);
        }

        /// <summary>
        /// Computes an analytic approximation for the position of the moon relative to the Earth.
        /// After Simon et al (1994), Astronomy and Astrophysics, Table 2
        /// </summary>
        /// <param name="date">Date at which compute the position of the moon.</param>
        /// <returns>The position of the moon at the given date.</returns>
        private static Motion<Cartesian> ComputeMoon(JulianDate date)
        {
            // These series are in Julian centuries of 36525 days, not Julian millennia of 365250 days
            double t = (date - s_epoch).TotalDays / TimeConstants.DaysPerJulianCentury;
            // Powers of t are computed once because every secular polynomial and node-dependent
            // term below reuses them.
            double t2 = t * t;
            double t3 = t2 * t;
            double t4 = t3 * t;

            // Mean distance (kilometers), eccentricity, and secular angle terms (arc seconds)
            double distance = 383397.7725 + 0.004 * t;
            // The starting eccentricity is nearly constant. Most of its variation comes from the
            // periodic cosine sum added later.
            double e = 0.055545526 - 1.6e-8 * t;
            // The Moon's inclination, perigee, node and mean longitude start as arcsecond
            // polynomials with no constant part. Their constant radian offsets are added only in
            // the final conversion below.
            double inclination = -8e-5 * t + 0.02966 * t2 - 4.2e-5 * t3 - 1.3e-7 * t4;
            // Perigee advances by about 14.6 million arcseconds per century. This accumulated
            // angle is later multiplied by RadiansPerArcSecond, so it must stay in arcseconds
            // until then.
            double perigee = 14643420.2669 * t - 38.2702 * t2 - 0.045047 * t3 + 0.00021301 * t4;
            // The negative leading rate makes the node move backward as t grows.
            double node = -6967919.3631 * t + 6.3602 * t2 + 0.007625 * t3 - 3.586e-5 * t4;
            // Mean longitude gains about 1.73 billion arcseconds per century. Kept in arcseconds
            // here, it is only converted once all corrections are in.
            double mnl = 1732559343.4847 * t - 6.391 * t2 + 0.006588 * t3 - 3.169e-5 * t4;

            // Fundamental arguments (radians)
            double elongation = 5.1984665886601995 +
                RadiansPerArcSecond * (1602961601.209 * t - 6.3706 * t2 + 0.006593 * t3 - 3.169e-5 * t4);
            // Each fundamental argument is a radian constant plus an arcsecond polynomial scaled
            // to radians. These values are arguments to Cos and Sin only; they never feed the
            // elements directly.
            double argumentOfLatitude = 1.6279050815375191 +
                RadiansPerArcSecond * (1739527262.8478 * t - 12.7512 * t2 - 0.001037 * t3 + 4.17e-6 * t4);
            // Together with the other fundamental arguments, this one builds the combined angles
            // of every periodic term below.
            double moonAnomaly = 2.355555743493879 +
                RadiansPerArcSecond * (1717915923.2178 * t + 31.8792 * t2 + 0.051635 * t3 - 0.0002447 * t4);
            double sunAnomaly = 6.240060126913283 +
                RadiansPerArcSecond * (129596581.0481 * t - 0.5532 * t2 + 0.000136 * t3 - 1.149e-5 * t4);
            // The polynomial is subtracted, so this argument decreases with time, like the node.
            double moonNode = 5.413511812142789 -
                RadiansPerArcSecond * (6967051.436 * t + 6.2068 * t2 + 0.007618 * t3 - 3.219e-5 * t4);

            // Integer multiples are formed once because many periodic terms combine them, for
            // example d2 - l2 or d4 - l3.
            double d2 = 2.0 * elongation;
            double d4 = 4.0 * elongation;
            double d6 = 6.0 * elongation;
            double l2 = 2.0 * moonAnomaly;
            double l3 = 3.0 * moonAnomaly;
            double l4 = 4.0 * moonAnomaly;
            double f2 = 2.0 * argumentOfLatitude;

            // Periodic terms
            distance += 3400.4 * Math.Cos(d2) - 635.6 * Math.Cos(d2 - moonAnomaly) - 235.6 * Math.Cos(moonAnomaly) +
                218.1 * Math.Cos(d2 - sunAnomaly) + 181.0 * Math.Cos(d2 + moonAnomaly);

            // A dimensionless correction to the eccentricity, built only from cosines of the
            // combined arguments.
            e += 0.014216 * Math.Cos(d2 - moonAnomaly) + 0.008551 * Math.Cos(d2 - l2) -
                0.001383 * Math.Cos(moonAnomaly) + 0.001356 * Math.Cos(d2 + moonAnomaly) -
                0.001147 * Math.Cos(d4 - l3) - 0.000914 * Math.Cos(d4 - l2) +
                0.000869 * Math.Cos(d2 - sunAnomaly - moonAnomaly) - 0.000627 * Math.Cos(d2) -
                0.000394 * Math.Cos(d4 - l4) + 0.000282 * Math.Cos(d2 - sunAnomaly - l2) -
                0.000279 * Math.Cos(elongation - moonAnomaly) - 0.000236 * Math.Cos(l2) +
                0.000231 * Math.Cos(d4) + 0.000229 * Math.Cos(d6 - l4) - 0.000201 * Math.Cos(l2 - f2);

            // Adds in arcseconds, matching the polynomial above, before the final scaling to
            // radians.
            inclination += 486.26 * Math.Cos(d2 - f2) - 40.13 * Math.Cos(d2) + 37.51 * Math.Cos(f2) +
                25.73 * Math.Cos(l2 - f2) + 19.97 * Math.Cos(d2 - sunAnomaly - f2);

            // The perigee corrections are sines measured in arcseconds. The largest amplitude
            // alone is 55609 arcseconds, about 15.4 degrees.
            perigee += -55609.0 * Math.Sin(d2 - moonAnomaly) - 34711.0 * Math.Sin(d2 - l2) -
                9792.0 * Math.Sin(moonAnomaly) + 9385.0 * Math.Sin(d4 - l3) + 7505.0 * Math.Sin(d4 - l2) +
                5318.0 * Math.Sin(d2 + moonAnomaly) + 3484.0 * Math.Sin(d4 - l4) -
                3417.0 * Math.Sin(d2 - sunAnomaly - moonAnomaly) - 2530.0 * Math.Sin(d6 - l4) -
                2376.0 * Math.Sin(d2) - 2075.0 * Math.Sin(d2 - l3) - 1883.0 * Math.Sin(l2) -
                1736.0 * Math.Sin(d6 - 5.0 * moonAnomaly) + 1626.0 * Math.Sin(sunAnomaly) -
                1370.0 * Math.Sin(d6 - l3);

            // Node corrections are in arcseconds and depend mainly on d2 - f2 and the Sun's
            // anomaly.
            node += -5392.0 * Math.Sin(d2 - f2) - 540.0 * Math.Sin(sunAnomaly) - 441.0 * Math.Sin(d2) +
                423.0 * Math.Sin(f2) - 288.0 * Math.Sin(l2 - f2);

            // Corrections to mean longitude. Because the mean anomaly is mnl minus perigee, these
            // and the perigee terms both shape that anomaly.
            mnl += -3332.9 * Math.Sin(d2) + 1197.4 * Math.Sin(d2 - moonAnomaly) - 662.5 * Math.Sin(sunAnomaly) +
                396.3 * Math.Sin(moonAnomaly) - 218.0 * Math.Sin(d2 - sunAnomaly);

            // Terms depending on the longitude of the ascending node of the moon
            double n2 = 2.0 * moonNode;
            // The multiples of moonNode feed the t-weighted terms below, which vanish at the epoch
            // and grow with distance from it.
            double n3 = 3.0 * moonNode;

            // Every term carries a factor of t or higher, so at t = 0 these node-dependent
            // inclination terms are all zero.
            inclination += 46.997 * Math.Cos(moonNode) * t - 0.614 * Math.Cos(d2 - f2 + moonNode) * t +
                0.614 * Math.Cos(d2 - f2 - moonNode) * t - 0.0297 * Math.Cos(n2) * t2 -
                0.0335 * Math.Cos(moonNode) * t2 + 0.0012 * Math.Cos(d2 - f2 + n2) * t2 -
                0.00016 * Math.Cos(moonNode) * t3 + 4e-5 * Math.Cos(n3) * t3 + 4e-5 * Math.Cos(n2) * t3;

            // A single correction, in arcseconds, applied identically to perigee and mean
            // longitude.
            double nodeTerms = 2.116 * Math.Sin(moonNode) * t - 0.111 * Math.Sin(d2 - f2 - moonNode) * t -
                0.0015 * Math.Sin(moonNode) * t2;
            perigee += nodeTerms;
            // Adding the same amount to both mnl and perigee leaves the mean anomaly, mnl minus
            // perigee, unchanged. This correction therefore only turns the orbit within its plane,
            // relative to the node.
            mnl += nodeTerms;

            // Every term is again scaled by t, t2 or t3, so at the epoch the node is unaffected.
            node += -520.77 * Math.Sin(moonNode) * t + 13.66 * Math.Sin(d2 - f2 + moonNode) * t +
                1.12 * Math.Sin(d2 - moonNode) * t - 1.06 * Math.Sin(f2 - moonNode) * t +
                0.66 * Math.Sin(n2) * t2 + 0.371 * Math.Sin(moonNode) * t2 -
                0.035 * Math.Sin(d2 - f2 + n2) * t2 - 0.015 * Math.Sin(d2 - f2 + moonNode) * t2 +
                0.0014 * Math.Sin(moonNode) * t3 - 0.0011 * Math.Sin(n3) * t3 - 0.0009 * Math.Sin(n2) * t3;

            // Distance in meters
            distance *= MetersPerKilometer;

            // Angles in radians
            double inclinationRadians = 0.09000121603760668 + inclination * RadiansPerArcSecond;
            // Converts the accumulated arcsecond sum to radians and adds the radian constant that
            // the polynomial above leaves out.
            double perigeeRadians = 1.454788534659311 + perigee * RadiansPerArcSecond;
            double mnlRadians = 3.8103442781531904 + mnl * RadiansPerArcSecond;
            double nodeRadians = 2.182439196615671 + node * RadiansPerArcSecond;

            // The kilometer distance, already scaled to meters, is passed as the semimajor axis.
            // The Earth's gravitational parameter is given here because the orbit is relative to
            // the Earth.
            return ElementsToCartesian(
                distance,
                e,
                inclinationRadians,
                perigeeRadians,
                nodeRadians,
                mnlRadians,
                GravitationalParameterOfEarth);
        }

        /// <summary>
        /// After Simon et al (1994), Astronomy and Astrophysics, Table 1
        /// </summary>
        private static Motion<Cartesian> ComputeMars(JulianDate date)
        {
            // Returns to the millennium time argument, unlike ComputeMoon's centuries.
            double t = (date - s_epoch).TotalDays / (10.0 * TimeConstants.DaysPerJulianCentury);
            double g4 = 0.3595362 * t;
            // Mars has a small secular term in t in its semimajor axis series, which Mercury and
            // Venus lack.
            double a = 227939184111.24176 + 44.879361 * t + 1855013.588 * Math.Cos(6345 * g4) +
                -9290027.726999998 * Math.Sin(6345 * g4) + 9290027.726999998 * Math.Cos(7818 * g4) +
                7958606.683999999 * Math.Sin(7818 * g4) + -2169169.115 * Math.Cos(15636 * g4) +
                -10382092.178 * Math.Sin(15636 * g4) + 3111635.6959999995 * Math.Cos(7077 * g4) +
                -299195.74 * Math.Sin(7077 * g4) + 807828.498 * Math.Cos(8184 * g4) +
                2872279.104 * Math.Sin(8184 * g4) + -852707.8589999999 * Math.Cos(14163 * g4) +
                -1406219.978 * Math.Sin(14163 * g4) + 448793.61 * Math.Cos(1107 * g4) +
                1062144.8769999999 * Math.Sin(1107 * g4) + 224396.805 * Math.Cos(4872 * g4) +
                -1092064.451 * Math.Sin(4872 * g4);
            double mnl = 6.203476112910622 + 3340.6124266998163 * t + 0.00022679999999999998 * Math.Cos(10 * g4) +
                8.54e-05 * Math.Sin(10 * g4) + -9.79e-05 * Math.Cos(6345 * g4) +
                -2.05e-05 * Math.Sin(6345 * g4) + 8.02e-05 * Math.Cos(7818 * g4) +
                -9.36e-05 * Math.Sin(7818 * g4) + 6.02e-05 * Math.Cos(1107 * g4) +
                -2.4e-05 * Math.Sin(1107 * g4) + -6.68e-05 * Math.Cos(15636 * g4) +
                1.4e-05 * Math.Sin(15636 * g4) + -3.2999999999999997e-06 * Math.Cos(7077 * g4) +
                -3.4099999999999995e-05 * Math.Sin(7077 * g4) + 3.45e-05 * Math.Cos(8184 * g4) +
                -9.7e-06 * Math.Sin(8184 * g4) + 2.01e-05 * Math.Cos(532 * g4) +
                -2.3199999999999998e-05 * Math.Sin(532 * g4);
            double e = 0.0934006477 + 0.0009048438 * t;
            double gam = 5.865357567449929 + 0.0774754519239511 * t;
            double p = 0.03228381733732504 - 0.0014220420116101563 * t;
            double om = 0.8649518975247457 - 0.051491580523323095 * t;

            return ElementsToCartesian(
                a,
                e,
                p,
                gam,
                om,
                mnl,
                GravitationalParameterOfSun);
        }

        /// <summary>
        /// After Simon et al (1994), Astronomy and Astrophysics, Table 1
        /// </summary>
        private static Motion<Cartesian> ComputeJupiter(JulianDate date)
        {
            // Same layout as Mars. Jupiter's periodic amplitudes reach hundreds of millions of
            // meters, which is small against its roughly 7.8e11-meter constant.
            double t = (date - s_epoch).TotalDays / (10.0 * TimeConstants.DaysPerJulianCentury);
            double g4 = 0.3595362 * t;
            double a = 778298358551.4845 + 286210.644884 * t +
                -350612527.91899997 * Math.Cos(1760 * g4) + -218622327.21799996 * Math.Sin(1760 * g4) +
                -39404078.958000004 * Math.Cos(1454 * g4) + -296622656.636 * Math.Sin(1454 * g4) +
                98749553.98699999 * Math.Cos(1167 * g4) + -87798989.903 * Math.Sin(1167 * g4) +
                93633306.833 * Math.Cos(880 * g4) + 28139359.347 * Math.Sin(880 * g4) +
                -22544399.009 * Math.Cos(287 * g4) + -65404188.764 * Math.Sin(287 * g4) +
                -27241772.126999997 * Math.Cos(2640 * g4) + -33734319.684999995 * Math.Sin(2640 * g4) +
                39194641.94 * Math.Cos(19 * g4) + 11698553.433999998 * Math.Sin(19 * g4) +
                -31639949.505 * Math.Cos(2047 * g4) + 13912601.91 * Math.Sin(2047 * g4);
            double mnl = 0.599547105073534 + 529.690962640642 * t + 0.000761 * Math.Cos(19 * g4) +
                -0.005698 * Math.Sin(19 * g4) + -0.0004997 * Math.Cos(1760 * g4) +
                0.0008016 * Math.Sin(1760 * g4) + -0.0007689 * Math.Cos(1454 * g4) +
                0.0001012 * Math.Sin(1454 * g4) + -0.0005840999999999999 * Math.Cos(287 * g4) +
                0.0001448 * Math.Sin(287 * g4) + -0.00026169999999999996 * Math.Cos(1167 * g4) +
                -0.0003024 * Math.Sin(1167 * g4) + 0.0001115 * Math.Cos(880 * g4) +
                -0.00037099999999999996 * Math.Sin(880 * g4) + -7.48e-05 * Math.Cos(574 * g4) +
                3.18e-05 * Math.Sin(574 * g4) + -6.07e-05 * Math.Cos(2640 * g4) +
                5.0299999999999996e-05 * Math.Sin(2640 * g4);
            double e = 0.0484979255 + 0.0016322542 * t;
            double gam = 0.25012674566593096 + 0.03761548938554912 * t;
            double p = 0.02274629983352309 - 0.00034692733725149173 * t;
            double om = 1.7534346835627046 + 0.03084401903434052 * t;

            return ElementsToCartesian(
                a,
                e,
                p,
                gam,
                om,
                mnl,
                GravitationalParameterOfSun);
        }

        /// <summary>
        /// After Simon et al (1994), Astronomy and Astrophysics, Table 1
        /// </summary>
        private static Motion<Cartesian> ComputeSaturn(JulianDate date)
        {
            double t = (date - s_epoch).TotalDays / (10.0 * TimeConstants.DaysPerJulianCentury);
            double g4 = 0.3595362 * t;
            // The term with Cos(0 * g4) always evaluates to its coefficient, and its Sin(0 * g4)
            // partner to zero. Together they act as a fixed offset added to the constant.
            double a = 1429394063091.822 + -3199838.600152 * t +
                941135159.957 * Math.Cos(574 * g4) + 2090435756.0189998 * Math.Sin(574 * g4) +
                -1793962697.253 * Math.Cos(0 * g4) + 0 * Math.Sin(0 * g4) +
                1186849661.432 * Math.Cos(880 * g4) + 369013065.929 * Math.Sin(880 * g4) +
                266493645.61799997 * Math.Cos(287 * g4) + 764789190.801 * Math.Sin(287 * g4) +
                -362640196.667 * Math.Cos(19 * g4) + -76324833.27399999 * Math.Sin(19 * g4) +
                180534709.51599997 * Math.Cos(1760 * g4) + 111136257.623 * Math.Sin(1760 * g4) +
                124255990.82199998 * Math.Cos(1167 * g4) + -61260327.76499999 * Math.Sin(1167 * g4) +
                -73198237.79100001 * Math.Cos(306 * g4) + -29560539.111999996 * Math.Sin(306 * g4);
            double mnl =
                0.8740162840190671 + 213.29910496032255 * t + -0.0018548999999999998 * Math.Cos(19 * g4) +
                0.013860599999999999 * Math.Sin(19 * g4) + 0.0030125 * Math.Cos(574 * g4) +
                -0.0013478 * Math.Sin(574 * g4) + 0.0020012 * Math.Cos(287 * g4) +
                -0.0004964 * Math.Sin(287 * g4) + -7.3e-05 * Math.Cos(306 * g4) +
                0.0001441 * Math.Sin(306 * g4) + 8.24e-05 * Math.Cos(1760 * g4) +
                -0.00013189999999999998 * Math.Sin(1760 * g4) + 2.3e-06 * Math.Cos(12 * g4) +
                -0.0001482 * Math.Sin(12 * g4) + 0.0001289 * Math.Cos(31 * g4) +
                4.27e-05 * Math.Sin(31 * g4) + -3.52e-05 * Math.Cos(38 * g4) +
                0.0001236 * Math.Sin(38 * g4);
            double e = 0.0555481426 - 0.0034664062 * t;
            double gam = 1.624155186836271 + 0.0988801471326479 * t;
            double p = 0.043439129394019595 + 0.00044531081996589046 * t;
            double om = 1.983837264907912 - 0.044797750949964 * t;

            return ElementsToCartesian(
                a,
                e,
                p,
                gam,
                om,
                mnl,
                GravitationalParameterOfSun);
        }

        /// <summary>
        /// After Simon et al (1994), Astronomy and Astrophysics, Table 1
        /// </summary>
        private static Motion<Cartesian> ComputeUranus(JulianDate date)
        {
            double t = (date - s_epoch).TotalDays / (10.0 * TimeConstants.DaysPerJulianCentury);
            double g4 = 0.3595362 * t;
            // Like Saturn, this series has a zero-multiple pair. It adds a constant of about
            // -3.9e9 meters and nothing from the sine.
            double a = 2875038595555.1685 + -55590.568492000006 *
                t + 5820269690.007 * Math.Cos(204 * g4) + -2065662348.747 * Math.Sin(204 * g4) +
                -3921334167.375 * Math.Cos(0 * g4) + 0 * Math.Sin(0 * g4) +
                -659547089.256 * Math.Cos(177 * g4) + 556578875.3349999 * Math.Sin(177 * g4) +
                125467733.56899999 * Math.Cos(1265 * g4) + -733612994.693 * Math.Sin(1265 * g4) +
                -343716066.112 * Math.Cos(4 * g4) + -626830035.0869999 * Math.Sin(4 * g4) +
                -31310834.191 * Math.Cos(385 * g4) + -506717905.264 * Math.Sin(385 * g4) +
                -9200269.004999999 * Math.Cos(200 * g4) + -404467761.11899996 * Math.Sin(200 * g4) +
                -145409129.64 * Math.Cos(208 * g4) + -186608383.038 * Math.Sin(208 * g4);
            double mnl =
                5.481293871537117 + 74.78159856728898 * t + -0.0135245 * Math.Cos(4 * g4) +
                0.007123399999999999 * Math.Sin(4 * g4) + -0.0014594 * Math.Cos(204 * g4) +
                -0.0041116 * Math.Sin(204 * g4) + 0.00041969999999999996 * Math.Cos(177 * g4) +
                0.0005334 * Math.Sin(177 * g4) + -0.000403 * Math.Cos(8 * g4) +
                -0.0004935 * Math.Sin(8 * g4) + -0.000563 * Math.Cos(31 * g4) +
                -0.0001848 * Math.Sin(31 * g4) + -0.0002898 * Math.Cos(200 * g4) +
                6.5999999999999995e-06 * Math.Sin(200 * g4) + 0.000254 * Math.Cos(1265 * g4) +
                4.34e-05 * Math.Sin(1265 * g4) + -3.06e-05 * Math.Cos(102 * g4) +
                -0.0001748 * Math.Sin(102 * g4);
            double e = 0.0463812221 - 0.0002729293 * t;
            double gam = 3.0195119523681107 + 0.015589486342851405 * t;
            double p = 0.01349483149668042 - 0.00029441391919885444 * t;
            double om = 1.291647615913878 + 0.012940405969220328 * t;

            return ElementsToCartesian(
                a,
                e,
                p,
                gam,
                om,
                mnl,
                GravitationalParameterOfSun);
        }

        /// <summary>
        /// After Simon et al (1994), Astronomy and Astrophysics, Table 1
        /// </summary>
        private static Motion<Cartesian> ComputeNeptune(JulianDate date)
        {
            double t = (date - s_epoch).TotalDays / (10.0 * TimeConstants.DaysPerJulianCentury);
            double g4 = 0.3595362 * t;
            // The zero-multiple pair again adds a fixed offset, here about -6.17e9 meters.
            double a = 4504449740538.208 + -248856.056745 *
                t + -6166947793.945 * Math.Cos(0 * g4) + 0 * Math.Sin(0 * g4) +
                -2349374709.2019997 * Math.Cos(102 * g4) + 426234251.204 * Math.Sin(102 * g4) +
                -470186105.40999997 * Math.Cos(106 * g4) + 1993182180.7319999 * Math.Sin(106 * g4) +
                565734264.979 * Math.Cos(4 * g4) + 1042009003.698 * Math.Sin(4 * g4) +
                -145708325.38 * Math.Cos(98 * g4) + 782725975.4139999 * Math.Sin(98 * g4) +
                -194477.23099999997 * Math.Cos(1367 * g4) + -741661360.099 * Math.Sin(1367 * g4) +
                -111435453.36299999 * Math.Cos(487 * g4) + -395387170.40999997 * Math.Sin(487 * g4) +
                144272185.82799998 * Math.Cos(204 * g4) + -53750514.691 * Math.Sin(204 * g4);
            double mnl =
                5.311886286676809 + 38.133035637778484 * t + 0.008994799999999999 * Math.Cos(4 * g4) +
                -0.0047645 * Math.Sin(4 * g4) + 0.0002103 * Math.Cos(102 * g4) +
                0.0011646999999999998 * Math.Sin(102 * g4) + 0.0008962999999999999 * Math.Cos(106 * g4) +
                0.00021659999999999998 * Math.Sin(106 * g4) + 0.0002695 * Math.Cos(8 * g4) +
                0.0003194 * Math.Sin(8 * g4) + 0.0003682 * Math.Cos(98 * g4) +
                6.79e-05 * Math.Sin(98 * g4) + 0.0001648 * Math.Cos(1367 * g4) +
                0 * Math.Sin(1367 * g4) + 8.659999999999999e-05 * Math.Cos(487 * g4) +
                -2.44e-05 * Math.Sin(487 * g4) + -1.5399999999999998e-05 * Math.Cos(204 * g4) +
                -4.1899999999999995e-05 * Math.Sin(204 * g4);
            double e = 0.009455747 + 0.0000603263 * t;
            double gam = 0.8398572451398923 + 0.005094030043793722 * t;
            double p = 0.030891500299701263 + 0.000039383015201675265 * t;
            double om = 2.3000656966349466 - 0.001076011094855036 * t;

            return ElementsToCartesian(
                a,
                e,
                p,
                gam,
                om,
                mnl,
                GravitationalParameterOfSun);
        }

        /// <summary>
        /// A Point whose evaluation calls one static Compute method. It carries only the callback
        /// and a Frame tag; the actual reference frame is resolved when an evaluator is created.
        /// </summary>
        private class SimonPoint : Point
        {
            /// <summary>
            /// The callback is all that distinguishes one body from another among points sharing
            /// the same Frame tag.
            /// </summary>
            private readonly ComputationCallback m_callback;
            private readonly Frame m_definedIn;

            /// <summary>
            /// Any Frame value is accepted here. Unsupported ones only fail later, when an
            /// evaluator is built.
            /// </summary>
            public SimonPoint(ComputationCallback callback, Frame frame)
            {
                m_callback = callback;
                m_definedIn = frame;
            }

            /// <summary>
            /// The enum tag is a value and is copied directly, while the callback reference goes
            /// through the copy context.
            /// </summary>
            protected SimonPoint(SimonPoint existingInstance, CopyContext context)
                : base(existingInstance, context)
            {
                m_callback = context.UpdateReference(existingInstance.m_callback);
                m_definedIn = existingInstance.m_definedIn;
            }

            public override object Clone(CopyContext context)
            {
                return new SimonPoint(this, context);
            }

            /// <summary>
            /// Nothing is enumerated because the point holds no other definitional objects, only a
            /// delegate and an enum value.
            /// </summary>
            protected override void EnumerateDependenciesOfPointDerivedObject(DependencyEnumerator enumerator)
            {
            }

            /// <summary>
            /// The hash combines a fixed seed with the callback's definition hash and the frame
            /// tag. It must stay consistent with CheckForSameDefinition, which compares the same
            /// two fields.
            /// </summary>
            protected override int ComputeCurrentDefinitionHashCodeForPointDerivedObject()
            {
                return HashCode.Combine(-1697295401, GetDefinitionHashCode(m_callback),
                    m_definedIn.GetHashCode());
            }

            /// <summary>
            /// Routes creation through the group so the group can manage the evaluator's lifetime
            /// and sharing.
            /// </summary>
            public override PointEvaluator GetEvaluator(EvaluatorGroup group)
            {
                return group.CreateEvaluator(CreateEvaluator);
            }

            private PointEvaluator CreateEvaluator(EvaluatorGroup group)
            {
                return new Evaluator(this);
            }

            /// <summary>
            /// Two points match only if both are SimonPoints with the same callback definition and
            /// the same frame tag. A Moon point never matches a Mercury point, even though both are
            /// SimonPoints.
            /// </summary>
            protected override bool CheckForSameDefinition(Point other)
            {
                var otherSimonPoint = other as SimonPoint;
                return otherSimonPoint != null && AreSameDefinition(m_callback, otherSimonPoint.m_callback) &&
                       m_definedIn == otherSimonPoint.m_definedIn;
            }

            /// <summary>
            /// Evaluates the callback directly at any date. It has no cache and no dependent
            /// evaluators.
            /// </summary>
            private sealed class Evaluator : PointEvaluator
            {
                private readonly ComputationCallback m_callback;
                private readonly ReferenceFrame m_definedIn;

                public override TimeIntervalCollection<ReferenceFrame> DefinedInIntervals
                {
                    // The frame never changes over time, so a single constant interval reports it.
                    get { return CreateConstantDefinedIn(m_definedIn); }
                }

                public override bool IsThreadSafe
                {
                    // Reports true. Evaluate only calls the stored callback.
                    get { return true; }
                }

                public override bool IsTimeVarying
                {
                    get { return true; }
                }

                public Evaluator(SimonPoint point)
                {
                    m_callback = point.m_callback;
                    // The Frame tag is resolved here, so the context current at evaluator creation
                    // decides which Earth and Sun objects the frame uses.
                    switch (point.m_definedIn)
                    {
                        case Frame.Earth:
                            m_definedIn = EarthFrame;
                            break;
                        case Frame.Sun:
                            m_definedIn = SunFrame;
                            break;
                        default:
                            // Reached for any Frame value other than Earth and Sun. The exception
                            // surfaces from GetEvaluator, not from the SimonPoint constructor.
                            throw new UnsupportedCaseException();
                    }
                }

                /// <summary>
                /// Both the callback and the resolved frame go through the copy context so a copied
                /// evaluator can be remapped together with its group.
                /// </summary>
                private Evaluator(Evaluator existingInstance, CopyContext context)
                    : base(existingInstance, context)
                {
                    m_callback = context.UpdateReference(existingInstance.m_callback);
                    m_definedIn = context.UpdateReference(existingInstance.m_definedIn);
                }

                /// <summary>
                /// Nothing to update because this evaluator holds no other evaluators.
                /// </summary>
                public override void UpdateEvaluatorReferences(CopyContext context)
                {
                }

                public override TimeIntervalCollection GetAvailabilityIntervals(
                    TimeIntervalCollection consideredIntervals)
                {
                    // The series accept any date, so availability is infinite regardless of the
                    // intervals considered.
                    return TimeIntervalCollection.Infinite;
                }

                public override bool IsAvailable(JulianDate date)
                {
                    return true;
                }

                public override object Clone(CopyContext context)
                {
                    return new Evaluator(this, context);
                }

                public override Cartesian Evaluate(JulianDate date)
                {
                    return base.Evaluate(date);
                }

                public override Motion<Cartesian> Evaluate(JulianDate date, int order)
                {
                    // Only the date reaches the callback. The requested order is not passed on,
                    // and the returned motion's length is whatever ElementsToCartesian produces.
                    return m_callback.Invoke(date);
                }

                protected override void Dispose(bool disposing)
                {
                }
            }
        }

        /// <summary>
        /// The Earth expressed relative to the Earth-Moon barycenter, derived from a Moon point
        /// rather than from a series of its own.
        /// </summary>
        private class EarthPoint : Point
        {
            private readonly Point m_moon;

            public EarthPoint(Point moon)
            {
                m_moon = moon;
            }

            protected EarthPoint(EarthPoint existingInstance, CopyContext context)
                : base(existingInstance, context)
            {
                m_moon = context.UpdateReference(existingInstance.m_moon);
            }

            public override object Clone(CopyContext context)
            {
                return new EarthPoint(this, context);
            }

            protected override void EnumerateDependenciesOfPointDerivedObject(DependencyEnumerator enumerator)
            {
                // The Moon point is the one dependency, so changes to it are seen as changes to
                // this point's definition.
                enumerator.Enumerate(m_moon);
            }

            protected override int ComputeCurrentDefinitionHashCodeForPointDerivedObject()
            {
                // The hash uses only the Moon point's definition hash because that is the single
                // field CheckForSameDefinition compares.
                return HashCode.Combine(-1101355717,
                    GetDefinitionHashCode(m_moon));
            }

            public override PointEvaluator GetEvaluator(EvaluatorGroup group)
            {
                return group.CreateEvaluator(CreateEvaluator);
            }

            private PointEvaluator CreateEvaluator(EvaluatorGroup group)
            {
                // The group is passed through so the Moon evaluator is created in the same group
                // as this one.
                return new Evaluator(this, group);
            }

            protected override bool CheckForSameDefinition(Point other)
            {
                var otherEarthPoint = other as EarthPoint;
                return otherEarthPoint != null && AreSameDefinition(m_moon, otherEarthPoint.m_moon);
            }

            /// <summary>
            /// Scales and negates the Moon's position relative to the Earth, which places the Earth
            /// relative to the barycenter.
            /// </summary>
            private sealed class Evaluator : PointEvaluator
            {
                /// <summary>
                /// The Moon-to-Earth mass ratio. The Earth's offset from the barycenter is the Moon
                /// vector times ratio divided by (1 + ratio), in the opposite direction.
                /// </summary>
                private const double MoonEarthMassRatio = 0.012300034;
                /// <summary>
                /// Left non-readonly because UpdateEvaluatorReferences replaces it after a copy.
                /// </summary>
                private PointEvaluator m_moonEvaluator;

                private readonly ReferenceFrame m_definedIn;

                public override TimeIntervalCollection<ReferenceFrame> DefinedInIntervals
                {
                    get { return CreateConstantDefinedIn(m_definedIn); }
                }

                public override bool IsThreadSafe
                {
                    // Thread safety and time dependence are taken from the Moon evaluator, since
                    // every result is computed from its output.
                    get { return m_moonEvaluator.IsThreadSafe; }
                }

                public override bool IsTimeVarying
                {
                    get { return m_moonEvaluator.IsTimeVarying; }
                }

                public Evaluator(EarthPoint point, EvaluatorGroup group)
                {
                    // Reads the context when the evaluator is created, like the SimonPoint frames
                    // do.
                    m_definedIn = BarycentricFrame;
                    m_moonEvaluator = point.m_moon.GetEvaluator(group);
                }

                private Evaluator(Evaluator existingInstance, CopyContext context)
                    : base(existingInstance, context)
                {
                    m_definedIn = context.UpdateReference(existingInstance.m_definedIn);
                    // The reference is first copied as is, then remapped through the copy context
                    // by UpdateEvaluatorReferences on the next line.
                    m_moonEvaluator = existingInstance.m_moonEvaluator;
                    UpdateEvaluatorReferences(context);
                }

                public override void UpdateEvaluatorReferences(CopyContext context)
                {
                    m_moonEvaluator = context.UpdateReference(m_moonEvaluator);
                }

                public override Cartesian Evaluate(JulianDate date)
                {
                    Cartesian moon = m_moonEvaluator.Evaluate(date);
                    // For example, a Moon position of 384000 km along x gives a factor of about
                    // 0.0121506. The Earth then sits near -4666 km along x from the barycenter.
                    return moon.Multiply(MoonEarthMassRatio / (1.0 + MoonEarthMassRatio)).Invert();
                }

                [CSToJavaLeaveValueTypeArrayContentsUninitialized]
                public override Motion<Cartesian> Evaluate(JulianDate date, int order)
                {
                    Motion<Cartesian> moon = m_moonEvaluator.Evaluate(date, order);
                    // The array is sized from the order the Moon evaluator actually returns, not
                    // the requested order, so every derivative it provides is transformed.
                    Cartesian[] result = new Cartesian[moon.Order + 1];
                    // The map is linear, so each derivative is scaled by the same factor and
                    // negated, just as the position is.
                    for (int i = 0; i <= moon.Order; i++)
                        result[i] = moon[i].Multiply(MoonEarthMassRatio / (1.0 + MoonEarthMassRatio)).Invert();
                    return new Motion<Cartesian>(result);
                }

                public override bool IsAvailable(JulianDate date)
                {
                    // Availability is forwarded to the Moon evaluator because the Earth is defined
                    // exactly where the Moon is.
                    return m_moonEvaluator.IsAvailable(date);
                }

                public override TimeIntervalCollection GetAvailabilityIntervals(
                    TimeIntervalCollection consideredIntervals)
                {
                    return m_moonEvaluator.GetAvailabilityIntervals(consideredIntervals);
                }

                public override object Clone(CopyContext context)
                {
                    return new Evaluator(this, context);
                }

                protected override void Dispose(bool disposing)
                {
                    if (disposing)
                    {
                        // This evaluator disposes the Moon evaluator it created in its
                        // constructor.
                        m_moonEvaluator.Dispose();
                    }
                }
            }
        }

        /// <summary>
        /// Shared signature of every Compute method. A SimonPoint stores one of them and calls it
        /// with the date alone.
        /// </summary>
        private delegate Motion<Cartesian> ComputationCallback(JulianDate date);

        /// <summary>
        /// Selects the origin for SimonPoint. It is resolved to EarthFrame or SunFrame in the
        /// evaluator constructor, and any other value throws there.
        /// </summary>
        private enum Frame
        {
            Earth,
            Sun
        }
    }
}
