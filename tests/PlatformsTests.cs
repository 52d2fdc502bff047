/*
 * Checks access between a fixed ground site and an orbiting satellite against independently
 * computed geometry, along with platform parent and child bookkeeping, definition hashing,
 * cancellation, constraint evaluators and link-graph path search. Ground, Satellite and Access
 * build the fixtures for most checks: Access makes the ground platform the transmitter with the
 * given constraints and the satellite the receiver, and returns the overall satisfaction intervals
 * over the twelve hours from m_start. Several checks compare those intervals with the same
 * geometry sampled or evaluated directly, so the satellite instance is built once per check and
 * reused for both sides.
 */
using System;
using System.Collections.Generic;
using VALLELOR.Foundation;
using VALLELOR.Foundation.Access;
using VALLELOR.Foundation.Access.Constraints;
using VALLELOR.Foundation.Celestial;
using VALLELOR.Foundation.Coordinates;
using VALLELOR.Foundation.Geometry;
using VALLELOR.Foundation.Geometry.Shapes;
using VALLELOR.Foundation.Platforms;
using VALLELOR.Foundation.Propagators;
using VALLELOR.Foundation.Time;
using Xunit;

namespace VALLELOR.Tests
{
    public class PlatformsTests
    {
        /// <summary>
        /// Length of every search window, 12 × 3600 = 43200 s; the sampling loop below also ends
        /// here.
        /// </summary>
        private const double Span = 12 * 3600.0;
        /// <summary>
        /// Earth supplies the fixed frame, inertial frame and shape used both by the constraints
        /// and by the hand-computed geometry.
        /// </summary>
        private readonly EarthCentralBody m_earth = CentralBodiesFacet.GetFromContext().Earth;
        /// <summary>
        /// Start of every search window and also the epoch of the two-body propagation, so the
        /// orbital elements describe the satellite at this instant.
        /// </summary>
        private readonly JulianDate m_start = new JulianDate(new GregorianDate(2024, 3, 1));
        /// <summary>
        /// Ground site with its angles converted from degrees to radians and zero height; it sets
        /// both the ground platform and the up vector used for the sampled elevation.
        /// </summary>
        private readonly Cartographic m_site = new Cartographic(-75.0 * Constants.RadiansPerDegree, 40.0 * Constants.RadiansPerDegree, 0.0);

        /// <summary>
        /// Returns a new platform on each call, so a check can place one instance under a parent
        /// while another stays free.
        /// </summary>
        private Platform Ground()
        {
            return new Platform("ground", new PointCartographic(m_earth, m_site), Axes.Root);
        }

        // An eccentric orbit (perigee 500 km, apogee 4000 km), so that an elevation limit bounds the
        // low passes over the site and a range limit the high ones.
        private Platform Satellite()
        {
            // Distances from the Earth's centre: 6378137 m plus 500 km and plus 4000 km.
            double rp = 6878137.0, ra = 10378137.0;
            // Semi-major axis (6878137 + 10378137) / 2 = 8628137 m and eccentricity 3500000 /
            // 17256274 ≈ 0.203, at 60° inclination with the other three angles zero.
            var elements = new KeplerianElements((rp + ra) / 2, (ra - rp) / (ra + rp), 60.0 * Constants.RadiansPerDegree,
                0.0, 0.0, 0.0, WorldGeodeticSystem1984.GravitationalParameter);
            // Propagated in the Earth's inertial frame from m_start; the orientation axes play no
            // part in the constraints used here.
            return new Platform("satellite", new TwoBodyPropagator(m_start, m_earth.InertialFrame, elements).CreatePoint(), Axes.Root);
        }

        /// <summary>
        /// Constraints go only on the transmitter side, so every limit is applied as seen from the
        /// ground platform passed in.
        /// </summary>
        private TimeIntervalCollection Access(Platform ground, Platform satellite, params AccessConstraint[] groundConstraints)
        {
            var computation = new AccessComputation { Transmitter = ground, Receiver = satellite };
            foreach (AccessConstraint constraint in groundConstraints)
                computation.TransmitterConstraints.Add(constraint);
            // The window is closed on both ends, from m_start to m_start plus Span.
            return computation.ComputeIntervals(m_start, m_start.AddSeconds(Span)).OverallSatisfactionIntervals;
        }

        [Fact]
        public void AccessWithElevationAndRangeConstraintsMatchesSampledGeometry()
        {
            // One satellite instance serves both the computed access and the sampled geometry, so
            // both follow the same trajectory.
            Platform satellite = Satellite();
            double minimumElevation = 10.0 * Constants.RadiansPerDegree;
            // A 5000 km range limit cuts the passes near apogee, while the 10° elevation limit
            // cuts the low ones.
            double maximumRange = 5000e3;
            TimeIntervalCollection computed = Access(Ground(), satellite,
                new ElevationAngleConstraint(m_earth, minimumElevation), new RangeConstraint(0.0, maximumRange));

            // The same geometry sampled every 10 s, with the elevation taken from the geodetic normal.
            Cartesian groundPosition = m_earth.Shape.CartographicToCartesian(m_site);
            // Geodetic normal at latitude φ and longitude λ: (cos φ cos λ, cos φ sin λ, sin φ); at
            // 40°, −75° this is about (0.198, −0.740, 0.643).
            Cartesian up = new Cartesian(Math.Cos(m_site.Latitude) * Math.Cos(m_site.Longitude),
                Math.Cos(m_site.Latitude) * Math.Sin(m_site.Longitude), Math.Sin(m_site.Latitude));
            // Observing the satellite in the Earth-fixed frame puts it in the same frame as
            // groundPosition, so their difference is the line of sight from the site.
            PointEvaluator satelliteInFixed = GeometryTransformer.ObservePoint(satellite.LocationPoint, m_earth.FixedFrame);
            Func<JulianDate, double[]> geometry = date =>
            {
                Cartesian toSatellite = satelliteInFixed.Evaluate(date) - groundPosition;
                // g[0] is the elevation, asin of the line of sight's share along up, and g[1] is
                // the range.
                return new[] { Math.Asin(toSatellite.Dot(up) / toSatellite.Magnitude), toSatellite.Magnitude };
            };

            // The sampling step also sets the tolerance allowed between computed and sampled
            // crossings.
            const double step = 10.0;
            var sampled = new List<double>();
            bool wasVisible = false;
            // Records the time of each change in visibility; because wasVisible starts false, a
            // pass already under way at t = 0 records 0 as its start, and 43200 is a whole number
            // of 10 s steps, so t reaches Span exactly.
            for (double t = 0; t <= Span; t += step)
            {
                double[] g = geometry(m_start.AddSeconds(t));
                bool visible = g[0] >= minimumElevation && g[1] <= maximumRange;
                if (visible != wasVisible)
                    sampled.Add(t);
                wasVisible = visible;
            }
            // Closes a pass still open at the end with Span, so the list holds start and stop
            // pairs and has an even count.
            if (wasVisible)
                sampled.Add(Span);

            // Computed interval i must match sampled[2i] and sampled[2i + 1].
            Assert.Equal(sampled.Count / 2, computed.Count);
            // At least two passes are needed for both limits to have a chance to bound an end.
            Assert.True(computed.Count >= 2);
            bool elevationBounds = false, rangeBounds = false;
            for (int i = 0; i < computed.Count; ++i)
            {
                JulianDate[] ends = { computed[i].Start, computed[i].Stop };
                for (int j = 0; j < 2; ++j)
                {
                    double t = m_start.SecondsDifference(ends[j]);
                    // A sampled crossing is the first sample after the true crossing, so a correct
                    // computed end lies within one step of it.
                    Assert.InRange(t - sampled[2 * i + j], -step, step);
                    // Ends at the window edges are set by the window, not by a constraint, and say
                    // nothing about which limit bounds the pass.
                    if (t <= 0.0 || t >= Span)
                        continue;
                    double[] g = geometry(ends[j]);
                    // An end counts as elevation-bounded when the elevation is within 1e-4 rad of
                    // the limit while the range limit still holds.
                    elevationBounds |= Math.Abs(g[0] - minimumElevation) < 1e-4 && g[1] <= maximumRange;
                    // An end counts as range-bounded when the range is within 10 m of 5000 km
                    // while the elevation limit still holds.
                    rangeBounds |= Math.Abs(g[1] - maximumRange) < 10.0 && g[0] >= minimumElevation;
                }
            }
            // Both limits must bound at least one end, which confirms the eccentric orbit
            // exercises each of them.
            Assert.True(elevationBounds && rangeBounds);
        }

        [Fact]
        public void ConstraintsOfAParentPlatformApplyToItsChildren()
        {
            Platform satellite = Satellite();
            var constraint = new ElevationAngleConstraint(m_earth, 20.0 * Constants.RadiansPerDegree);
            // Reference result with the constraint placed directly on the transmitter.
            TimeIntervalCollection direct = Access(Ground(), satellite, constraint);

            // Inherited constraints are evaluated at the platform that carries them, here a site at
            // the same place as its child.
            Platform site = Ground();
            // Here the constraint rides on the parent as an extension, and the child gets no
            // constraint of its own.
            site.Extensions.Add(new AccessConstraintsExtension(constraint));
            Platform ground = Ground();
            // Adding to Children sets the child's Parent, as the next assertion checks.
            site.Children.Add(ground);
            Assert.Same(site, ground.Parent);
            // No constraints are passed, so anything applied must come from the parent site.
            TimeIntervalCollection inherited = Access(ground, satellite);

            Assert.True(direct.Count >= 2);
            // The parent sits at the same place as its child, so evaluating the elevation at the
            // parent gives the same intervals as evaluating it directly.
            Assert.Equal(direct, inherited);
            // Without the parent the same platform has no constraints at all.
            Assert.Throws<InvalidOperationException>(() => Access(Ground(), satellite));
        }

        // The parent is not part of a platform's definition, so it is not part of its hash either.
        [Fact]
        public void EqualPlatformsUnderDifferentParentsHaveEqualDefinitionHashCodes()
        {
            // Two platforms that differ only in their parents, named a and b.
            Platform first = new Platform("child"), second = new Platform("child");
            new Platform("a").Children.Add(first);
            new Platform("b").Children.Add(second);
            Assert.True(first.IsSameDefinition(second));
            Assert.Equal(first.GetDefinitionHashCode(), second.GetDefinitionHashCode());
            // The parents themselves differ, yet their children collections compare equal, so
            // collection definitions depend only on the children they hold.
            Assert.True(first.Parent.Children.IsSameDefinition(second.Parent.Children));
            Assert.Equal(first.Parent.Children.GetDefinitionHashCode(), second.Parent.Children.GetDefinitionHashCode());
        }

        // Setting a child into the slot it already holds leaves the children as they were; into
        // a later slot, it moves there and replaces only the child that was in that slot.
        [Fact]
        public void SettingAChildAlreadyInTheCollectionReplacesOnlyTheChildInThatSlot()
        {
            Platform parent = new Platform("parent"), first = new Platform("first"), second = new Platform("second"), third = new Platform("third");
            parent.Children.Add(first);
            parent.Children.Add(second);
            parent.Children.Add(third);
            // Writing the child back into its own slot keeps the order and its Parent.
            parent.Children[0] = first;
            Assert.Equal(new[] { first, second, third }, parent.Children);
            Assert.Same(parent, first.Parent);
            // first leaves slot 0 and takes slot 2, displacing third, so three children become
            // two.
            parent.Children[2] = first;
            Assert.Equal(new[] { second, first }, parent.Children);
            Assert.Same(parent, first.Parent);
            // The displaced child loses its parent.
            Assert.Null(third.Parent);
        }

        // Light time: a received signal sees the transmitter where it was one light travel time earlier.
        [Fact]
        public void ReceivedSignalSeesTheTransmitterOneLightTimeEarlier()
        {
            Point ground = Ground().LocationPoint, satellite = Satellite().LocationPoint;
            JulianDate date = m_start.AddSeconds(3000.0);
            // Apparent line of sight from the ground to the satellite in the inertial frame, 3000
            // s after start.
            Cartesian apparent = new VectorApparentDisplacement(ground, satellite, m_earth.InertialFrame).GetEvaluator().Evaluate(date);

            // Light time is the apparent distance over the speed of light; at 3000 km that is
            // about 0.01 s.
            double lightTime = apparent.Magnitude / Constants.SpeedOfLight;
            // The satellite is taken one light time earlier and the ground at reception, both in
            // the inertial frame, and the difference is the displacement the apparent vector
            // should match.
            Cartesian expected = GeometryTransformer.ObservePoint(satellite, m_earth.InertialFrame).Evaluate(date.AddSeconds(-lightTime))
                - GeometryTransformer.ObservePoint(ground, m_earth.InertialFrame).Evaluate(date);
            // The two vectors must agree within 1e-3 in the frame's units.
            Assert.True((apparent - expected).Magnitude < 1e-3);
        }

        [Fact]
        public void AnInvalidConstraintIsReportedWithItsPropertyName()
        {
            // A minimum of 2000 above a maximum of 1000 is rejected once access is computed, and
            // the message names the offending property.
            var ex = Assert.Throws<PropertyInvalidException>(() => Access(Ground(), Satellite(), new RangeConstraint(2000.0, 1000.0)));
            Assert.Contains("MaximumValue", ex.Message);
        }

        // Only the satellite is uncertain: the separation is the distance from the site to its
        // covariance ellipsoid, whose axes here are the Earth-fixed ones.
        [Fact]
        public void CovarianceSeparationToOneUncertainEndIsMeasuredInThatEndsAxes()
        {
            Platform satellite = Satellite();
            // Per-axis sigmas of 10, 20 and 100 km along the Earth-fixed axes.
            var sigmas = new Cartesian(10e3, 20e3, 100e3);
            // The covariance goes on the satellite only; the ground platform has none.
            satellite.Extensions.Add(new LocationPointCovarianceExtension(new ConstantCovariance3By3(sigmas, m_earth.FixedFrame.Axes)));
            const double maximum = 4000e3;
            TimeIntervalCollection computed = Access(Ground(), satellite, new CovarianceSeparationConstraint { MaximumValue = maximum });

            // The expected ellipsoid scales each sigma by this factor, giving a 10 km sigma a
            // semi-axis of about 27.95 km.
            var ellipsoid = new Ellipsoid(sigmas * 2.7954832077026364);
            // Evaluated in the Earth-fixed frame because the covariance axes, and so the
            // ellipsoid's axes, are Earth-fixed.
            PointEvaluator satelliteInFixed = GeometryTransformer.ObservePoint(satellite.LocationPoint, m_earth.FixedFrame);
            Cartesian site = m_earth.Shape.CartographicToCartesian(m_site);
            Assert.True(computed.Count >= 2);
            foreach (TimeInterval interval in computed)
                foreach (JulianDate end in new[] { interval.Start, interval.Stop })
                    Assert.Equal(maximum, ellipsoid.PointSeparationDistance(satelliteInFixed.Evaluate(end) - site), 25.0);
        }

        // Near the nadir the in-plane angle turns far faster than the line of sight. The interval
        // is the one found independently by sampling and bisection (python sgp4).
        [Fact]
        public void AngleInPlaneFindsAnIntervalWhereTheLineOfSightTurnsSlowly()
        {
            // The satellite is propagated with SGP4 from a two-line element set rather than with
            // two-body motion.
            var iss = new Platform("iss", new Sgp4Propagator(new TwoLineElementSet(
                "1 25544U 98067A   24061.00000000  .00016717  00000-0  30375-3 0  9996\n" +
                "2 25544  51.6416 247.4627 0006703 130.5360 325.0288 15.49815823441239")).CreatePoint(), Axes.Root);
            var point = new PointCartographic(m_earth, new Cartographic(5.0 * Constants.RadiansPerDegree, 52.0 * Constants.RadiansPerDegree, 0.0));
            // The angle is measured in the XY plane of the site's east-north-up axes, which are
            // set as the site platform's axes below.
            var constraint = new AngleInPlaneConstraint { Plane = PlaneIndicator.XY };
            // Admits projected angles from zero to a quarter turn.
            constraint.SetAngularRegion(0.0, Constants.HalfPi);
            TimeIntervalCollection computed = Access(new Platform("site", point, new AxesEastNorthUp(m_earth, point)), iss, constraint);

            // Expects one interval from about 41449.8 s to 41731.2 s after start, each end within
            // 1 s, so about 281 s long.
            Assert.Contains(computed, i => Math.Abs(m_start.SecondsDifference(i.Start) - 41449.8) < 1.0
                && Math.Abs(m_start.SecondsDifference(i.Stop) - 41731.2) < 1.0);
        }

        [Fact]
        public void RangeConstraintRateIsTheDerivativeOfItsValue()
        {
            var builder = new ConstraintQueryBuilder();
            // Building the query adds the range constraint's evaluators to builder, and the count
            // check expects two of them.
            new RangeConstraint(new LinkInstantaneous(Ground(), Satellite()), 1000e3, 5000e3).BuildQueryEvaluator(builder, new EvaluatorGroup());
            JulianDate date = m_start.AddSeconds(3000.0);
            Assert.Equal(2, builder.Evaluators.Count);
            // A central difference over 1 s, (f(t + 0.5) − f(t − 0.5)) / 1, must match the
            // reported first derivative within 1e-3.
            foreach (AccessConstraintEvaluator evaluator in builder.Evaluators)
                Assert.Equal(evaluator.Evaluate(date.AddSeconds(0.5)) - evaluator.Evaluate(date.AddSeconds(-0.5)),
                    evaluator.Evaluate(date, 1).FirstDerivative, 1e-3);
        }

        // An azimuth region given across north, or a whole turn up, is the same region as its plain form.
        [Fact]
        public void AzimuthRegionAcrossNorthOrATurnUpMatchesItsPlainForm()
        {
            Platform satellite = Satellite();
            Func<double, double, TimeIntervalCollection> azimuth = (start, stop) =>
                Access(Ground(), satellite, new AzimuthAngleConstraint(m_earth, start, stop));
            // West is the half turn from π to 2π and east the half turn from 0 to π.
            TimeIntervalCollection west = azimuth(Math.PI, Constants.TwoPi), east = azimuth(0.0, Math.PI);
            Assert.True(west.Count >= 2 && east.Count >= 2);
            // π to 0 runs across north and wraps to π to 2π.
            Assert.Equal(west, azimuth(Math.PI, 0.0));
            // 2π to 3π is 0 to π shifted by one whole turn.
            Assert.Equal(east, azimuth(Constants.TwoPi, 3.0 * Math.PI));
        }

        // Cancels once the search has polled it 50 times.
        private class CancelAfterFiftyPolls : ITrackCalculationProgress
        {
            /// <summary>
            /// Counts reads of CancellationPending on this instance.
            /// </summary>
            private int m_polls;
            /// <summary>
            /// Each read increments the count: the first 50 reads return false, and the 51st and
            /// every later read return true.
            /// </summary>
            public bool CancellationPending { get { return ++m_polls > 50; } }
            /// <summary>
            /// Progress reports are ignored.
            /// </summary>
            public void ReportProgress(int percentProgress, object additionalInformation) { }
        }

        // A cancelled search caches nothing, so running the same evaluator again finds every interval.
        [Fact]
        public void AnEvaluatorRunAgainAfterACancelFindsEveryInterval()
        {
            var computation = new AccessComputation { Transmitter = Ground(), Receiver = Satellite() };
            computation.TransmitterConstraints.Add(new ElevationAngleConstraint(m_earth, 10.0 * Constants.RadiansPerDegree));
            var span = new TimeIntervalCollection(new TimeInterval(m_start, m_start.AddSeconds(Span)));
            // One evaluator is created up front and run twice, first cancelled and then to
            // completion.
            AccessEvaluator evaluator = computation.GetEvaluator();
            // A cancelled run returns null rather than partial intervals.
            Assert.Null(evaluator.Evaluate(span, new CancelAfterFiftyPolls()));
            // A fresh evaluator gives the reference intervals.
            TimeIntervalCollection expected = computation.GetEvaluator().Evaluate(span, null).SatisfactionIntervals;
            Assert.True(expected.Count >= 2);
            // The reused evaluator must match the reference, so nothing left over from the
            // cancelled run may change its result.
            Assert.Equal(expected, evaluator.Evaluate(span, null).SatisfactionIntervals);
        }

        // Searching against the links, from C back to A over A->B->C, passes by C's own outbound link C->D.
        [Fact]
        public void PathsAgainstTheLinksFollowInboundLinks()
        {
            // Platforms without locations serve only as graph nodes.
            Platform a = new Platform("a"), b = new Platform("b"), c = new Platform("c"), d = new Platform("d");
            var ab = new LinkInstantaneous(a, b);
            var bc = new LinkInstantaneous(b, c);
            var graph = new LinkGraph();
            graph.AddLink(ab);
            graph.AddLink(bc);
            graph.AddLink(new LinkInstantaneous(c, d));
            // Receive follows links backwards from c, so the single path lists bc first and then
            // ab.
            LinkPath[] paths = graph.FindAllPaths(c, a, LinkGraphDirection.Receive);
            Assert.Single(paths);
            Assert.Equal(2, paths[0].Count);
            Assert.Same(bc, paths[0][0]);
            Assert.Same(ab, paths[0][1]);
            // d is reached only by c's outbound link, so walking inbound links from b never gets
            // there.
            Assert.Empty(graph.FindAllPaths(b, d, LinkGraphDirection.Receive));
        }

        // Without sampling suggestions a zone constraint on a satellite still follows it through the zone.
        [Fact]
        public void CartographicZoneWithoutSamplingSuggestionsFollowsTheSatellite()
        {
            Platform satellite = Satellite();
            Func<bool, TimeIntervalCollection> zone = suggest =>
            {
                // Both runs use the same zone bounds and differ only in whether the function's
                // sampling suggestions are used.
                var constraint = new CartographicZoneConstraint(satellite, m_earth, 0.2, 0.6, -2.0, -1.0, true);
                constraint.Sampling.UseFunctionSamplingSuggestion = suggest;
                return constraint.GetEvaluator().Evaluate(new TimeIntervalCollection(new TimeInterval(m_start, m_start.AddSeconds(Span))), null).SatisfactionIntervals;
            };
            TimeIntervalCollection suggested = zone(true);
            Assert.NotEmpty(suggested);
            // The two results must agree within an epsilon of 0.1.
            Assert.True(suggested.EqualsEpsilon(zone(false), 0.1));
        }
    }
}
