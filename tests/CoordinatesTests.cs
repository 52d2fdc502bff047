/*
 * Unit tests for the coordinate, rotation, motion and geometry types. Each fact builds small
 * inputs, runs one conversion or composition, and checks the result against a closed-form value, a
 * second route through the library, or a central finite difference. The rate checks evaluate at t0
 * ± h and divide the difference by 2h, so each tolerance has to absorb truncation error of order
 * h² and rounding error of order ε/h. The two Near helpers compare matrices and quaternions entry
 * by entry, and ToCartesian gives a spherical reference for the longitude-latitude-radius
 * conversion. The facts share no state, so they can run in any order.
 */
using System;
using VALLELOR.Foundation;
using VALLELOR.Foundation.Coordinates;
using VALLELOR.Foundation.Geometry;
using VALLELOR.Foundation.Geometry.Shapes;
using VALLELOR.Foundation.Time;
using Xunit;

namespace VALLELOR.Tests
{
    /// <summary>
    /// Holds only independent facts with no shared fixture; every test builds its own inputs.
    /// </summary>
    public class CoordinatesTests
    {
        /// <summary>
        /// Default absolute bound for checks that involve no iteration or differencing; the other
        /// tests pass their own, looser bounds.
        /// </summary>
        private const double Tolerance = 1e-12;

        /// <summary>
        /// Returns true only if all nine entries differ by less than epsilon, and stops at the
        /// first larger difference. The test is written as !(x &lt; epsilon), so a NaN difference
        /// fails the check instead of passing.
        /// </summary>
        private static bool Near(Matrix3By3 a, Matrix3By3 b, double epsilon)
        {
            for (int i = 0; i < 3; i++)
            {
                for (int j = 0; j < 3; j++)
                {
                    if (!(Math.Abs(a[i, j] - b[i, j]) < epsilon))
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Compares W, X, Y and Z directly, so q and -q, which stand for the same rotation, count
        /// as different here; a caller must expect the sign that the library produces.
        /// </summary>
        private static bool Near(UnitQuaternion a, UnitQuaternion b, double epsilon)
        {
            return Math.Abs(a.W - b.W) < epsilon && Math.Abs(a.X - b.X) < epsilon && Math.Abs(a.Y - b.Y) < epsilon && Math.Abs(a.Z - b.Z) < epsilon;
        }

        /// <summary>
        /// Spherical conversion with latitude measured from the xy-plane: longitude 0, latitude 0
        /// and radius r give (r, 0, 0), and latitude π/2 gives (0, 0, r).
        /// </summary>
        private static Cartesian ToCartesian(LongitudeLatitudeRadius p)
        {
            return new Cartesian(p.Radius * Math.Cos(p.Latitude) * Math.Cos(p.Longitude), p.Radius * Math.Cos(p.Latitude) * Math.Sin(p.Longitude), p.Radius * Math.Sin(p.Latitude));
        }

        [Fact]
        public void QuaternionMatrixAndElementaryRotationAgree()
        {
            // A quarter turn about the third axis, built three ways so that each representation
            // can be checked against the others.
            var rotation = new ElementaryRotation(AxisIndicator.Third, Constants.HalfPi);
            var quaternion = new UnitQuaternion(rotation);
            var matrix = new Matrix3By3(rotation);

            // Rotating the axes by +90 degrees about z puts the old x-axis at -y of the new axes.
            Assert.True(UnitCartesian.UnitX.Rotate(quaternion).EqualsEpsilon(new UnitCartesian(0.0, -1.0, 0.0), Tolerance));
            // Converting the quaternion to a matrix, and the matrix back to a quaternion, must
            // both match the direct conversions. Because Near is sign-sensitive, this also fixes
            // the quaternion sign that the matrix constructor chooses.
            Assert.True(Near(new Matrix3By3(quaternion), matrix, Tolerance));
            Assert.True(Near(new UnitQuaternion(matrix), quaternion, Tolerance));
        }

        [Fact]
        public void CompositionFollowsMatrixProduct()
        {
            // Two rotations about unrelated axes, so their products do not commute and a mistake
            // in order would show.
            var first = new UnitQuaternion(new AngleAxisRotation(0.3, new UnitCartesian(1.0, 2.0, 3.0)));
            var second = new UnitQuaternion(new AngleAxisRotation(-1.1, new UnitCartesian(-2.0, 0.5, 1.0)));
            var product = new Matrix3By3(first) * new Matrix3By3(second);

            // The quaternion product must map to the matrix product in the same order: M(first *
            // second) = M(first) · M(second).
            Assert.True(Near(new Matrix3By3(first * second), product, Tolerance));
            var elementary = new ElementaryRotation(AxisIndicator.Second, 0.7);
            // Multiplying an elementary rotation by a quaternion directly must equal converting it
            // to a quaternion first.
            Assert.True(Near(elementary * second, new UnitQuaternion(elementary) * second, Tolerance));

            var v = new Cartesian(1.0, -2.0, 0.5);
            // Rotating by first * second equals rotating by second and then by first, so the
            // right-hand factor acts on the vector first.
            Assert.True(v.Rotate(first * second).EqualsEpsilon(v.Rotate(second).Rotate(first), Tolerance));
            Assert.True(v.Rotate(first).Rotate(first.Conjugate()).EqualsEpsilon(v, Tolerance));
        }

        [Fact]
        public void EulerSequenceRoundTripsThroughMatrix()
        {
            // The middle angle of -0.2 stays well away from ±π/2, where a 3-2-1 sequence is
            // singular and the outer angles cannot be separated, so the round trip has one answer.
            var sequence = new EulerSequence(0.4, -0.2, 1.3, EulerSequenceIndicator.Euler321);
            var back = new EulerSequence(new UnitQuaternion(sequence), EulerSequenceIndicator.Euler321);
            Assert.True(back.EqualsEpsilon(sequence, 1e-10));
        }

        [Fact]
        public void MatrixInverseAndCrossProductMatrix()
        {
            // Taking the arguments as rows [2, 1, 0], [-1, 3, 4], [0.5, 0, 1], the determinant is
            // 2·3 - 1·(-1 - 2) = 9, which is nonzero, so the matrix has an inverse.
            var m = new Matrix3By3(2.0, 1.0, 0.0, -1.0, 3.0, 4.0, 0.5, 0.0, 1.0);
            Assert.True(Near(m * m.Invert(), Matrix3By3.DiagonalMatrix(1.0, 1.0, 1.0), Tolerance));

            var a = new Cartesian(1.0, 2.0, 3.0);
            var b = new Cartesian(-4.0, 0.5, 2.0);
            // The cross-product matrix of a, times b, must equal a × b = (2·2 - 3·0.5, 3·(-4) -
            // 1·2, 1·0.5 - 2·(-4)) = (2.5, -14, 8.5).
            Assert.True((Matrix3By3.CrossProductEquivalentMatrix(a) * b).EqualsEpsilon(a.Cross(b), Tolerance));
        }

        [Fact]
        public void EigenDecompositionRebuildsSymmetricMatrix()
        {
            // Six lower-triangle entries define the whole symmetric matrix.
            var symmetric = Matrix3By3Symmetric.FromLowerTriangular(4.0, 1.0, 3.0, 0.5, -0.2, 2.0);
            var decomposition = symmetric.EigenDecomposition();
            var vectors = decomposition.Vectors;

            // Rebuilding V·D·Vᵀ checks that Vectors and Values belong together and that the
            // decomposition reproduces the input.
            Assert.True(Near(vectors * decomposition.Values * vectors.Transpose(), new Matrix3By3(symmetric), 1e-10));
            // The eigenvalues must come back sorted in ascending order along the diagonal.
            Assert.True(decomposition.Values.M11 <= decomposition.Values.M22 && decomposition.Values.M22 <= decomposition.Values.M33);
            // The scalar triple product of the three rows is the determinant of Vectors. Requiring
            // +1 rather than -1 makes the basis right-handed, so Vectors is a proper rotation.
            Assert.Equal(1.0, new Cartesian(vectors.M11, vectors.M12, vectors.M13).Dot(new Cartesian(vectors.M21, vectors.M22, vectors.M23).Cross(new Cartesian(vectors.M31, vectors.M32, vectors.M33))), 10);
        }

        [Fact]
        public void NormalizingZeroVectorThrows()
        {
            // A zero vector has no direction, so Normalize must throw rather than return a result.
            Assert.Throws<DivideByZeroException>(() => Cartesian.Zero.Normalize());
        }

        [Fact]
        public void UnitRectangularFromAnArrayLeavesTheArrayAsItWas()
        {
            double[] elements = { 3.0, 4.0 };
            // The array (3, 4) has length 5, so X is 3/5 = 0.6. The constructor reads the array
            // but must leave its contents unchanged.
            UnitRectangular unit = new UnitRectangular(elements);

            Assert.Equal(0.6, unit.X, 15);
            Assert.Equal(new[] { 3.0, 4.0 }, elements);
        }

        [Fact]
        public void UnitRectangularAngleToItselfAndItsInverseIsZeroAndPi()
        {
            UnitRectangular unit = new UnitRectangular(5.0, 0.3);

            // Both comparisons are exact, with no tolerance: the angle to itself must be exactly
            // 0, and the angle to its negation exactly π.
            Assert.Equal(0.0, unit.AngleBetween(unit));
            Assert.Equal(Math.PI, unit.AngleBetween(-unit));
        }

        [Fact]
        public void UnitVectorMotionMatchesFiniteDifference()
        {
            // Velocity and acceleration are the exact derivatives of position, so any mismatch in
            // the checks comes from ConvertMotion or from the difference quotient.
            Func<double, Cartesian> position = t => new Cartesian(Math.Cos(t) + 2.0, 3.0 * Math.Sin(t), t * t);
            Func<double, Cartesian> velocity = t => new Cartesian(-Math.Sin(t), 3.0 * Math.Cos(t), 2.0 * t);
            Func<double, Cartesian> acceleration = t => new Cartesian(-Math.Cos(t), -3.0 * Math.Sin(t), 2.0);
            const double t0 = 0.8;
            // With h = 1e-5, truncation error is about h² = 1e-10 and rounding error about 1e-16 /
            // 1e-5 = 1e-11, both well inside the 1e-8 and 1e-7 bounds.
            const double h = 1e-5;

            // Order 2 asks for the unit vector together with its first and second derivatives.
            var motion = UnitCartesian.ConvertMotion(new Motion<Cartesian>(position(t0), velocity(t0), acceleration(t0)), 2);
            // At t0 ± h only first derivatives are needed, so order 1 with two-term motions is
            // enough; differencing them gives the reference second derivative.
            Cartesian ahead = UnitCartesian.ConvertMotion(new Motion<Cartesian>(position(t0 + h), velocity(t0 + h)), 1).FirstDerivative;
            Cartesian behind = UnitCartesian.ConvertMotion(new Motion<Cartesian>(position(t0 - h), velocity(t0 - h)), 1).FirstDerivative;

            // The reference first derivative differences the normalized positions at t0 ± h.
            // Wrapping the first one in Cartesian makes the subtraction a plain vector difference.
            Assert.True(motion.FirstDerivative.EqualsEpsilon((new Cartesian(position(t0 + h).Normalize()) - position(t0 - h).Normalize()) / (2.0 * h), 1e-8));
            Assert.True(motion.SecondDerivative.EqualsEpsilon((ahead - behind) / (2.0 * h), 1e-7));
        }

        [Fact]
        public void AlignedConstrainedAngularAccelerationMatchesFiniteDifference()
        {
            // Builds axes from two vector motions at time t, asking for derivatives up to the
            // given order. One vector traces a helix and the other a parabola, each with exact
            // derivatives.
            Func<double, int, Motion<UnitQuaternion, Cartesian>> axes = (t, order) => AlignedConstrained.GetMotion(
                new Motion<Cartesian>(new Cartesian(Math.Cos(t), Math.Sin(t), 0.5 * t), new Cartesian(-Math.Sin(t), Math.Cos(t), 0.5), new Cartesian(-Math.Cos(t), -Math.Sin(t), 0.0)),
                new Motion<Cartesian>(new Cartesian(t, 1.0, t * t), new Cartesian(1.0, 0.0, 2.0 * t), new Cartesian(0.0, 0.0, 2.0)), order);
            const double t0 = 0.4;
            const double h = 1e-5;

            // A central difference of the angular velocity at t0 ± h approximates the angular
            // acceleration that the order-2 call returns.
            Cartesian rate = (axes(t0 + h, 1).FirstDerivative - axes(t0 - h, 1).FirstDerivative) / (2.0 * h);
            Assert.True(axes(t0, 2).SecondDerivative.EqualsEpsilon(rate, 1e-7));
        }

        [Fact]
        public void ComposingWithConstantRotationCarriesTheRates()
        {
            var axis = new UnitCartesian(1.0, 2.0, 3.0);
            // The angular velocity 0.5·axis points along the rotation axis.
            var a = new Motion<UnitQuaternion, Cartesian>(new UnitQuaternion(new AngleAxisRotation(0.3, axis)), 0.5 * axis);
            // Central finite differences of A(t)·B, with B a constant 0.7 rad about y.
            var expected = new Cartesian(0.3605, 0.2673, 0.2205);

            // The fixed 0.7 rad rotation about y is given once as an elementary rotation and once
            // as an angle-axis rotation; both must carry A's rate into the same result. The
            // expected values have only four decimals, hence the 1e-4 bound.
            Assert.True(RotationalTransformation.Compose(a, new ElementaryRotation(AxisIndicator.Second, 0.7), 1).FirstDerivative.EqualsEpsilon(expected, 1e-4));
            Assert.True(RotationalTransformation.Compose(a, new AngleAxisRotation(0.7, UnitCartesian.UnitY), 1).FirstDerivative.EqualsEpsilon(expected, 1e-4));
        }

        [Fact]
        public void DihedralAngleIsSignedAboutAxis()
        {
            // From x to y about +z is +π/2, and flipping the reference axis to -z flips the sign.
            Assert.Equal(Constants.HalfPi, UnitCartesian.DihedralAngle(UnitCartesian.UnitX, UnitCartesian.UnitY, UnitCartesian.UnitZ), 12);
            Assert.Equal(-Constants.HalfPi, UnitCartesian.DihedralAngle(UnitCartesian.UnitX, UnitCartesian.UnitY, new UnitCartesian(0.0, 0.0, -1.0)), 12);

            // Its rates agree with finite differences of the angle.
            Func<double, Motion<UnitCartesian, Cartesian>[]> at = t => new[]
            {
                UnitCartesian.ConvertMotion(new Motion<Cartesian>(new Cartesian(Math.Cos(t), Math.Sin(t), 0.3 * t), new Cartesian(-Math.Sin(t), Math.Cos(t), 0.3), new Cartesian(-Math.Cos(t), -Math.Sin(t), 0.0)), 2),
                UnitCartesian.ConvertMotion(new Motion<Cartesian>(new Cartesian(t * t, 1.0, 0.5), new Cartesian(2.0 * t, 0.0, 0.0), new Cartesian(2.0, 0.0, 0.0)), 2),
                UnitCartesian.ConvertMotion(new Motion<Cartesian>(new Cartesian(0.1 * t, 0.2, 1.0), new Cartesian(0.1, 0.0, 0.0), Cartesian.Zero), 2),
            };
            // Order 2 returns the angle and its first two rates, computed from the three
            // unit-vector motions at time t.
            Func<double, Motion<double>> angle = t => { var m = at(t); return UnitCartesian.DihedralAngle(m[0], m[1], m[2], 2); };
            const double t0 = 0.4;
            const double h = 1e-5;
            // The first derivative is checked to 6 places and the second to 5, because
            // differencing rates loses more digits.
            Assert.Equal((angle(t0 + h).Value - angle(t0 - h).Value) / (2.0 * h), angle(t0).FirstDerivative, 6);
            Assert.Equal((angle(t0 + h).FirstDerivative - angle(t0 - h).FirstDerivative) / (2.0 * h), angle(t0).SecondDerivative, 5);
        }

        [Fact]
        public void ExtentUnionCrossesAntimeridianWhenShorter()
        {
            var east = new CartographicExtent(2.5, -0.1, 3.0, 0.2);
            var west = new CartographicExtent(-3.0, -0.3, -2.8, 0.1);
            // East spans 2.5 to 3.0 and west spans -3.0 to -2.8. Joining them through 0 would
            // cover 5.5 rad, while joining across ±π covers (π - 2.5) + (-2.8 + π) ≈ 0.98 rad. The
            // union therefore takes the antimeridian route and ends with WestLongitude greater
            // than EastLongitude.
            CartographicExtent union = east.Union(west);

            Assert.Equal(2.5, union.WestLongitude, 12);
            Assert.Equal(-2.8, union.EastLongitude, 12);
            // π lies in the crossed span and 0 does not. Longitude 2.7 is inside, but latitude
            // 0.25 exceeds the larger north bound of 0.2, so that point is outside.
            Assert.True(union.IsInsideExtent(Math.PI, 0.0));
            Assert.False(union.IsInsideExtent(0.0, 0.0));
            Assert.False(union.IsInsideExtent(2.7, 0.25));
        }

        [Fact]
        public void KinematicTransformationInverseUndoesTransform()
        {
            var translation = new Motion<Cartesian>(new Cartesian(1.0, -2.0, 3.0), new Cartesian(0.1, 0.2, -0.3), new Cartesian(0.01, 0.0, 0.02));
            var rotation = new Motion<UnitQuaternion, Cartesian>(
                new UnitQuaternion(new AngleAxisRotation(0.7, new UnitCartesian(1.0, 1.0, 0.0))),
                new Cartesian(0.0, 0.0, 0.5), new Cartesian(0.05, 0.0, 0.0));
            // Translation and rotation each carry a value and two derivatives, so an order-2
            // transform has every term it needs.
            var transformation = new KinematicTransformation(translation, rotation);
            var point = new Motion<Cartesian>(new Cartesian(4.0, 5.0, 6.0), new Cartesian(-1.0, 0.0, 2.0), new Cartesian(0.3, 0.3, 0.3));

            // Transforming to order 2 and then applying the inverse must restore position,
            // velocity and acceleration.
            Motion<Cartesian> back = transformation.Invert().Transform(transformation.Transform(point, 2), 2);
            // Index 0 is the value, and 1 and 2 are the first and second derivatives, in the order
            // they were passed to the Motion constructor.
            for (int i = 0; i <= 2; i++)
            {
                Assert.True(back[i].EqualsEpsilon(point[i], 1e-12));
            }
        }

        [Fact]
        public void FixedPointSeenFromSpinningAxesMovesBackward()
        {
            // Axes spinning at 1 rad/s about z: a point fixed on the x-axis appears to move toward -y.
            var transformation = new KinematicTransformation(
                new Motion<Cartesian>(Cartesian.Zero, Cartesian.Zero),
                new Motion<UnitQuaternion, Cartesian>(UnitQuaternion.Identity, new Cartesian(0.0, 0.0, 1.0)));
            // With zero translation and identity orientation only the rotation rate acts: -ω × r =
            // -(0, 0, 1) × (2, 0, 0) = -(0, 2, 0) = (0, -2, 0).
            Motion<Cartesian> seen = transformation.Transform(new Motion<Cartesian>(new Cartesian(2.0, 0.0, 0.0), Cartesian.Zero));
            Assert.True(seen.FirstDerivative.EqualsEpsilon(new Cartesian(0.0, -2.0, 0.0), Tolerance));
        }

        [Fact]
        public void LongitudeLatitudeRadiusMotionMatchesFiniteDifference()
        {
            // Longitude, latitude and radius as functions of t. The rates in the motion below are
            // their exact first and second derivatives.
            Func<double, LongitudeLatitudeRadius> llr = t => new LongitudeLatitudeRadius(0.3 + 0.2 * t, -0.4 + 0.1 * t * t, 7000.0 + 5.0 * t);
            Func<double, Motion<LongitudeLatitudeRadius>> motion = t => new Motion<LongitudeLatitudeRadius>(
                llr(t), new LongitudeLatitudeRadius(0.2, 0.2 * t, 5.0), new LongitudeLatitudeRadius(0.0, 0.2, 0.0));
            const double t0 = 0.7;
            const double h = 1e-4;

            // Order-2 conversion to Cartesian: the value is checked against ToCartesian, and both
            // rates against central differences.
            Motion<Cartesian> converted = Cartesian.ConvertMotion(motion(t0), 2);
            Cartesian ahead = Cartesian.ConvertMotion(motion(t0 + h), 1).FirstDerivative;
            Cartesian behind = Cartesian.ConvertMotion(motion(t0 - h), 1).FirstDerivative;

            Assert.True(converted.Value.EqualsEpsilon(ToCartesian(llr(t0)), 1e-9));
            Assert.True(converted.FirstDerivative.EqualsEpsilon((ToCartesian(llr(t0 + h)) - ToCartesian(llr(t0 - h))) / (2.0 * h), 1e-5));
            Assert.True(converted.SecondDerivative.EqualsEpsilon((ahead - behind) / (2.0 * h), 1e-5));
        }

        [Fact]
        public void CartographicAndCartesianRoundTripOnEllipsoid()
        {
            const double a = 6378137.0;
            const double b = 6356752.314245;
            // An oblate ellipsoid whose symmetry axis is the third axis.
            var earth = new Ellipsoid(a, b, AxisIndicator.Third);
            var position = new Cartographic(0.5, 0.7, 1234.0);

            // The textbook geodetic formula: N is the prime vertical radius of curvature.
            double e2 = 1.0 - b * b / (a * a);
            double n = a / Math.Sqrt(1.0 - e2 * Math.Sin(0.7) * Math.Sin(0.7));
            // The z term uses N(1 - e²) instead of N, because the meridian section is flattened;
            // longitude 0.5, latitude 0.7 and height 1234 feed each term.
            var expected = new Cartesian((n + 1234.0) * Math.Cos(0.7) * Math.Cos(0.5), (n + 1234.0) * Math.Cos(0.7) * Math.Sin(0.5), (n * (1.0 - e2) + 1234.0) * Math.Sin(0.7));
            Cartesian cartesian = earth.CartographicToCartesian(position);
            Assert.True(cartesian.EqualsEpsilon(expected, 1e-6));
            // Converting back must recover longitude, latitude and height to within 1e-6.
            Assert.True(earth.CartesianToCartographic(cartesian).EqualsEpsilon(position, 1e-6));

            var rates = new Cartographic(1e-5, -2e-5, 3.0);
            // The rates go through both conversions at order 1 and must come back unchanged.
            Motion<Cartographic> back = earth.CartesianToCartographic(earth.CartographicToCartesian(new Motion<Cartographic>(position, rates), 1), 1);
            Assert.True(back.FirstDerivative.EqualsEpsilon(rates, 1e-9));
        }

        [Fact]
        public void AxesInOtherAxesComposeAlongTheirChains()
        {
            var first = new UnitQuaternion(new ElementaryRotation(AxisIndicator.Third, 0.3));
            var second = new UnitQuaternion(new ElementaryRotation(AxisIndicator.First, 0.4));
            var other = new UnitQuaternion(new ElementaryRotation(AxisIndicator.Second, -0.2));
            // a hangs from the root, b hangs from a, and c hangs from the root, so b and c share
            // only the root.
            var a = new AxesFixedOffset(Axes.Root, first);
            var b = new AxesFixedOffset(a, second);
            var c = new AxesFixedOffset(Axes.Root, other);

            // b seen from c: up b's chain to the root, then down c's.
            UnitQuaternion q = GeometryTransformer.GetAxesTransformation(c, b).Evaluate(new JulianDate(2451545.0));
            // The rightmost factor acts first. other.Conjugate() undoes c's offset, then first and
            // second apply the offsets along b's chain. The comparison is made as matrices, so the
            // quaternion sign does not matter.
            Assert.True(Near(new Matrix3By3(q), new Matrix3By3(second * first * other.Conjugate()), 1e-12));
        }

        [Fact]
        public void PlaneThroughExteriorPointMeetsVisibleSurfaceBetweenTangents()
        {
            var sphere = new Ellipsoid(1.0, 1.0, 1.0);
            var origin = new Cartesian(3.0, 0.0, 0.0);
            // The part of the unit sphere that can be seen from (3, 0, 0).
            var visible = new EllipsoidVisibleSurface(new EllipsoidSurface(sphere), origin);

            var arc = visible.Intersect(new HalfSpaceSurface(null), origin, UnitQuaternion.Identity);
            // The tangent lines from (3, 0, 0) touch the unit circle at (1/3, ±√8/3); the arc runs the short way in
            // increasing clock angle, across the point nearest the origin.
            Assert.True(arc.InitialPoint.EqualsEpsilon(new Cartesian(1.0 / 3.0, Math.Sqrt(8.0) / 3.0, 0.0), 1e-12));
            Assert.True(arc.FinalPoint.EqualsEpsilon(new Cartesian(1.0 / 3.0, -Math.Sqrt(8.0) / 3.0, 0.0), 1e-12));
            // Halfway along the arc lies (1, 0, 0), the surface point closest to the origin point
            // (3, 0, 0).
            Assert.True(arc.InterpolateUsingFraction(0.5).EqualsEpsilon(new Cartesian(1.0, 0.0, 0.0), 1e-9));
            // Moving the point to z = 2 lifts the plane to z = 2, clear of the unit sphere, so no
            // arc exists and Intersect returns null.
            Assert.Null(visible.Intersect(new HalfSpaceSurface(null), new Cartesian(3.0, 0.0, 2.0), UnitQuaternion.Identity));
        }

        [Fact]
        public void LimbProjectedIntoSpaceKeepsItsOwnInitialAndFinalClockAngles()
        {
            var origin = new Cartesian(3.0, 0.0, 0.0);
            var visible = new EllipsoidVisibleSurface(new EllipsoidSurface(new Ellipsoid(1.0, 1.0, 1.0)), origin);
            // The last two arguments are the initial and final clock angles. With 2.0 given before
            // 1.0, the curve must keep them as passed.
            var limb = new EllipsoidTangentCurveProjectedIntoSpace(visible, origin, UnitCartesian.UnitX, SensorSpaceProjection.ProjectToSphere, 10.0, 2.0, 1.0);

            Assert.Equal(2.0, limb.InitialClockAngle);
            Assert.Equal(1.0, limb.FinalClockAngle);
        }

        [Fact]
        public void WideConicSensorProjectsOntoSurfaceAndLimb()
        {
            var sphere = new Ellipsoid(1.0, 1.0, 1.0);
            // Sensor at (3, 0, 0) looking at the center: its z-axis is the ellipsoid's -x.
            var toSensor = new UnitQuaternion(new Matrix3By3(0.0, 0.0, 1.0, 0.0, 1.0, 0.0, -1.0, 0.0, 0.0));
            // The empty derivative array gives a rotation motion with no rates, and the position
            // (3, 0, 0) has no rates either.
            var transformation = new KinematicTransformation(new Motion<Cartesian>(new Cartesian(3.0, 0.0, 0.0)), new Motion<UnitQuaternion, Cartesian>(toSensor, new Cartesian[0]));

            // A half angle of 0.5 rad exceeds the limb's asin(1/3), so the cone's rim misses the sphere.
            SensorProjection projection = new ComplexConic(0.0, 0.5, 0.0, Constants.TwoPi).GetProjection(sphere, transformation);
            // A point 30% of the way along the first surface boundary must lie on the unit sphere,
            // checked to 9 places.
            Cartesian point = projection.SurfaceBoundaries[0].BoundaryCurve.InterpolateUsingFraction(0.3);
            Assert.Equal(1.0, point.Magnitude, 9);
        }

        [Fact]
        public void AngleBetweenVectorsSecondDerivativeMatchesFiniteDifference()
        {
            var epoch = new JulianDate(2451545.0);
            // Axes that start at identity at the epoch and turn at 0.01 rad/s about (1, 0, 2).
            var turning = new AxesLinearRate(Axes.Root, epoch, UnitQuaternion.Identity, new UnitCartesian(1.0, 0.0, 2.0), 0.01, 0.0);
            // The angle between root z and a vector fixed in the turning axes, so the angle
            // changes over time.
            ScalarEvaluator angle = new ScalarAngleBetweenVectors(new VectorFixed(Axes.Root, new Cartesian(0.0, 0.0, 1.0)),
                new VectorFixed(turning, new Cartesian(1.0, 2.0, 0.5))).GetEvaluator();
            Func<double, Motion<double>> at = t => angle.Evaluate(epoch.AddSeconds(t), 2);
            // Differencing the first derivatives at 100 ± 0.1 s gives the reference second
            // derivative, matched to 10 places.
            Assert.Equal((at(100.1).FirstDerivative - at(99.9).FirstDerivative) / 0.2, at(100.0).SecondDerivative, 10);
        }

        [Fact]
        public void CovarianceSizeRateIncludesTheFactorRate()
        {
            var epoch = new JulianDate(2451545.0);
            var turning = new AxesLinearRate(Axes.Root, epoch, UnitQuaternion.Identity, UnitCartesian.UnitZ, 0.01, 0.0);
            // The x-axis of axes turning at 0.01 rad/s, dotted with the fixed x-axis: a factor cos(0.01 t).
            var factor = new ScalarDotProduct(new VectorFixed(Axes.Root, new Cartesian(1.0, 0.0, 0.0)), new VectorFixed(turning, new Cartesian(1.0, 0.0, 0.0)));
            var sigmas = new Cartesian(1.0, 2.0, 3.0);
            // The size is sigmas scaled by the factor. At t = 100 s the factor is cos(0.01·100) =
            // cos(1.0), whose rate is -0.01·sin(1.0), so the size rate is sigmas times that value.
            Motion<Cartesian> size = new ConstantCovariance3By3(sigmas, Axes.Root).GetEllipsoidSizeEvaluator(factor).Evaluate(epoch.AddSeconds(100.0), 1);
            Assert.True(size.FirstDerivative.EqualsEpsilon(sigmas * (-0.01 * Math.Sin(1.0)), 1e-12));
        }

        [Fact]
        public void GeodesicHeadingRateFollowsClairaut()
        {
            // r is the sphere's radius and the oblate ellipsoid's equatorial radius; v is the
            // speed along the path.
            const double r = 6378137.0, v = 200.0;
            // At the vertex of a sphere's great circle heading east from 30° N, the heading turns at v·tan β / R.
            var sphere = new EllipsoidGeodesic(new Ellipsoid(r), new Cartographic(0.0, Math.PI / 6.0, 0.0), Constants.HalfPi, 1e6);
            // A heading of π/2 from latitude π/6 is due east. With tan(π/6) ≈ 0.577, the rate is
            // 200·0.577 / 6378137 ≈ 1.81e-5 rad/s.
            Assert.Equal(v * Math.Tan(Math.PI / 6.0) / r, sphere.HeadingMotion(sphere.InitialPoint, v).FirstDerivative, 12);

            // Elsewhere, on an oblate ellipsoid: central differences of the heading along the path.
            var oblate = new EllipsoidGeodesic(new Ellipsoid(r, 6356752.314245, AxisIndicator.Third), new Cartographic(0.3, 0.5, 0.0), 0.7, 2e6);
            // Heading as a function of distance travelled, so its change over 20 m, times v, gives
            // the time rate.
            Func<double, double> heading = s => oblate.Heading(oblate.InterpolateUsingSurfaceDistance(s));
            Assert.Equal(v * (heading(5e5 + 10.0) - heading(5e5 - 10.0)) / 20.0, oblate.HeadingMotion(oblate.InterpolateUsingSurfaceDistance(5e5), v).FirstDerivative, 11);
        }

        [Fact]
        public void ApparentAngularSizeAlongALineOfSymmetry()
        {
            // From twice the radius, the half-angle is asin(1/2) = π/6 in both directions.
            double[] sphere = new Ellipsoid(1.0).ApparentAngularSize(new Cartesian(2.0, 0.0, 0.0));
            Assert.Equal(Math.PI / 6.0, sphere[0], 12);
            Assert.Equal(Math.PI / 6.0, sphere[1], 12);

            // From (0, 0, 4) the horizon of a (3, 2, 1) ellipsoid lies at (±3√15/4, 0, 1/4) and (0, ±2√15/4, 1/4).
            double[] ellipsoid = new Ellipsoid(3.0, 2.0, 1.0).ApparentAngularSize(new Cartesian(0.0, 0.0, 4.0));
            // Each angle is measured from the -z view direction to a horizon point, which lies 4 -
            // 1/4 = 15/4 below the viewer and 2√15/4 or 3√15/4 to the side. That gives atan(2/√15)
            // for index 0 and atan(3/√15) for index 1.
            Assert.Equal(Math.Atan(2.0 / Math.Sqrt(15.0)), ellipsoid[0], 12);
            Assert.Equal(Math.Atan(3.0 / Math.Sqrt(15.0)), ellipsoid[1], 12);
        }

        [Fact]
        public void PointInAFrameTurningAboutTheRootIsSeenInTheRootFrame()
        {
            var epoch = new JulianDate(2451545.0);
            // A frame at the root origin whose axes start at identity at the epoch and turn at 0.1
            // rad/s about z.
            var turning = new ReferenceFrame(Point.Root, new AxesLinearRate(Axes.Root, epoch, UnitQuaternion.Identity, UnitCartesian.UnitZ, 0.1, 0.0));
            var point = new PointFixedOffset(turning, new Cartesian(2.0, 0.0, 0.0));
            // The point is observed in the root frame five seconds after the epoch, at order 1.
            Motion<Cartesian> seen = GeometryTransformer.ObservePoint(point, new ReferenceFrame(Point.Root, Axes.Root)).Evaluate(epoch.AddSeconds(5.0), 1);
            // Turned by 0.5 rad about z, moving at 0.2 m/s.
            Assert.True(seen.Value.EqualsEpsilon(new Cartesian(2.0 * Math.Cos(0.5), 2.0 * Math.Sin(0.5), 0.0), 1e-12));
            Assert.True(seen.FirstDerivative.EqualsEpsilon(new Cartesian(-0.2 * Math.Sin(0.5), 0.2 * Math.Cos(0.5), 0.0), 1e-12));
        }

        // At e = 0.99 these Newton iterations do not settle, and the fallback root search must solve Kepler's equation.
        [Fact]
        public void KeplerEquationIsSolvedWhereNewtonDoesNotSettle()
        {
            // Each result is checked by substituting it back into E - e·sin E = M, which must give
            // a residual within 1e-7.
            double f = EquinoctialElements.MeanLongitudeToEccentricLongitude(0.25, 0.0, 0.99);
            Assert.InRange(f - 0.99 * Math.Sin(f) - 0.25, -1e-7, 1e-7);
            // A second case, with mean anomaly 5.25 rad at the same eccentricity.
            double e = KeplerianElements.MeanAnomalyToEccentricAnomaly(5.25, 0.99);
            Assert.InRange(e - 0.99 * Math.Sin(e) - 5.25, -1e-7, 1e-7);
        }

        // One degree less thirty seconds is 0°59'30", and ranks below 0°59'40".
        [Fact]
        public void AngleLessSecondsEqualsItsBorrowedForm()
        {
            DegreesMinutesSeconds angle = new DegreesMinutesSeconds(0, 1, 0, 0.0) - new DegreesMinutesSeconds(0, 0, 0, 30.0);
            Assert.Equal(new DegreesMinutesSeconds(0, 0, 59, 30.0), angle);
            Assert.True(angle < new DegreesMinutesSeconds(0, 0, 59, 40.0));
        }

        [Fact]
        public void RhumbLineDueNorthOnASphereIsAMeridianArc()
        {
            const double r = 6371000.0;
            // Due north along longitude 0 from the equator to π/6. On a sphere the length is R·Δφ
            // = 6371000·π/6 ≈ 3335848 m.
            var line = new EllipsoidRhumbLine(new Ellipsoid(r), new Cartographic(0.0, 0.0, 0.0), new Cartographic(0.0, Math.PI / 6.0, 0.0));
            Assert.Equal(r * Math.PI / 6.0, line.SurfaceDistance, 6);
        }

        [Fact]
        public void RhumbLineFromHeadingAndDistanceOnASphereEndsAtTheRightLatitude()
        {
            const double r = 6371000.0;
            // 1000 km at a heading of 60°: 500 km along the meridian.
            var line = new EllipsoidRhumbLine(new Ellipsoid(r), new Cartographic(0.0, 0.2, 0.0), Math.PI / 3.0, 1e6);
            // cos 60° = 0.5 of the 1e6 m is northward, which changes latitude by 5e5 / R ≈ 0.0785
            // rad.
            Assert.Equal(0.2 + 5e5 / r, line.FinalPoint.Latitude, 12);
        }

        [Fact]
        public void ConeFromAnExteriorPointTouchesTheEllipsoidOnTheCone()
        {
            var position = new Cartesian(5.0, 1.0, 2.0);
            UnitCartesian axis = (-position).Normalize();
            // Lines from the position that make 0.3 rad with the axis toward the origin and touch
            // the ellipsoid; exactly two are expected.
            Cartesian[] tangents = new Ellipsoid(3.0, 2.0, 1.0).Tangents(position, axis, 0.3);
            Assert.Equal(2, tangents.Length);
            foreach (Cartesian tangent in tangents)
            {
                // Each touch point lies on the cone, so its direction from the position makes an
                // angle of 0.3 with the axis.
                Assert.Equal(Math.Cos(0.3), axis.Dot((tangent - position).Normalize()), 6);
            }
        }

        [Fact]
        public void SarVolumeWithSideConesInsideAWideOuterConeHasOneBoundaryWithAHole()
        {
            // Looking away from the unit sphere. The 40° fore and aft cones cross the 55° inner cone and lie inside
            // the 140° outer cone, so the space boundary is the outer circle, and inner, fore and aft cones cut one hole.
            var transformation = new KinematicTransformation(new Motion<Cartesian>(new Cartesian(0.0, 0.0, 5.0)), new Motion<UnitQuaternion, Cartesian>(UnitQuaternion.Identity, new Cartesian[0]));
            double degree = Math.PI / 180.0;
            // The constructor takes radians, so each angle is converted from degrees here.
            SensorProjection projection = new SyntheticApertureRadarVolume(55.0 * degree, 140.0 * degree, 40.0 * degree, 40.0 * degree).GetProjection(new Ellipsoid(1.0), transformation);
            Assert.Equal(1, projection.SpaceBoundaries.Count);
            Assert.Equal(1, projection.SpaceBoundaries[0].Holes.Count);
        }
    }
}
