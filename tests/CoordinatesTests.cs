using System;
using VALLELOR.Foundation;
using VALLELOR.Foundation.Coordinates;
using Xunit;

namespace VALLELOR.Tests
{
    public class CoordinatesTests
    {
        private const double Tolerance = 1e-12;

        [Fact]
        public void QuaternionMatrixAndElementaryRotationAgree()
        {
            var rotation = new ElementaryRotation(AxisIndicator.Third, Constants.HalfPi);
            var quaternion = new UnitQuaternion(rotation);
            var matrix = new Matrix3By3(rotation);

            // Rotating the axes by +90 degrees about z puts the old x-axis at -y of the new axes.
            Assert.True(UnitCartesian.UnitX.Rotate(quaternion).EqualsEpsilon(new UnitCartesian(0.0, -1.0, 0.0), Tolerance));
            Assert.True(new Matrix3By3(quaternion).EqualsEpsilon(matrix, Tolerance));
            Assert.True(new UnitQuaternion(matrix).EqualsEpsilon(quaternion, Tolerance));
        }

        [Fact]
        public void CompositionFollowsMatrixProduct()
        {
            var first = new UnitQuaternion(new AngleAxisRotation(0.3, new UnitCartesian(1.0, 2.0, 3.0)));
            var second = new UnitQuaternion(new AngleAxisRotation(-1.1, new UnitCartesian(-2.0, 0.5, 1.0)));
            var product = new Matrix3By3(first) * new Matrix3By3(second);

            Assert.True(new Matrix3By3(first * second).EqualsEpsilon(product, Tolerance));
            var elementary = new ElementaryRotation(AxisIndicator.Second, 0.7);
            Assert.True((elementary * second).EqualsEpsilon(new UnitQuaternion(elementary) * second, Tolerance));

            var v = new Cartesian(1.0, -2.0, 0.5);
            Assert.True(v.Rotate(first * second).EqualsEpsilon(v.Rotate(second).Rotate(first), Tolerance));
            Assert.True(v.Rotate(first).Rotate(first.Conjugate()).EqualsEpsilon(v, Tolerance));
        }

        [Fact]
        public void EulerSequenceRoundTripsThroughMatrix()
        {
            var sequence = new EulerSequence(0.4, -0.2, 1.3, EulerSequenceIndicator.Euler321);
            var back = new EulerSequence(new UnitQuaternion(sequence), EulerSequenceIndicator.Euler321);
            Assert.True(back.EqualsEpsilon(sequence, 1e-10));
        }

        [Fact]
        public void MatrixInverseAndCrossProductMatrix()
        {
            var m = new Matrix3By3(2.0, 1.0, 0.0, -1.0, 3.0, 4.0, 0.5, 0.0, 1.0);
            Assert.True((m * m.Invert()).EqualsEpsilon(Matrix3By3.Identity, Tolerance));

            var a = new Cartesian(1.0, 2.0, 3.0);
            var b = new Cartesian(-4.0, 0.5, 2.0);
            Assert.True((Matrix3By3.CrossProductEquivalentMatrix(a) * b).EqualsEpsilon(a.Cross(b), Tolerance));
        }

        [Fact]
        public void EigenDecompositionRebuildsSymmetricMatrix()
        {
            var symmetric = Matrix3By3Symmetric.FromLowerTriangular(4.0, 1.0, 3.0, 0.5, -0.2, 2.0);
            var decomposition = symmetric.EigenDecomposition();
            var vectors = decomposition.Vectors;

            Assert.True((vectors * decomposition.Values * vectors.Transpose()).EqualsEpsilon(new Matrix3By3(symmetric), 1e-10));
            Assert.True(decomposition.Values.M11 <= decomposition.Values.M22 && decomposition.Values.M22 <= decomposition.Values.M33);
            Assert.Equal(1.0, vectors.Determinant, 10);
        }

        [Fact]
        public void NormalizingZeroVectorThrows()
        {
            Assert.Throws<DivideByZeroException>(() => Cartesian.Zero.Normalize());
        }

        [Fact]
        public void UnitVectorMotionMatchesFiniteDifference()
        {
            Func<double, Cartesian> position = t => new Cartesian(Math.Cos(t) + 2.0, 3.0 * Math.Sin(t), t * t);
            Func<double, Cartesian> velocity = t => new Cartesian(-Math.Sin(t), 3.0 * Math.Cos(t), 2.0 * t);
            Func<double, Cartesian> acceleration = t => new Cartesian(-Math.Cos(t), -3.0 * Math.Sin(t), 2.0);
            const double t0 = 0.8;
            const double h = 1e-5;

            var motion = UnitCartesian.ConvertMotion(new Motion<Cartesian>(position(t0), velocity(t0), acceleration(t0)), 2);
            Cartesian ahead = UnitCartesian.ConvertMotion(new Motion<Cartesian>(position(t0 + h), velocity(t0 + h)), 1).FirstDerivative;
            Cartesian behind = UnitCartesian.ConvertMotion(new Motion<Cartesian>(position(t0 - h), velocity(t0 - h)), 1).FirstDerivative;

            Assert.True(motion.FirstDerivative.EqualsEpsilon((position(t0 + h).Normalize() - position(t0 - h).Normalize()) / (2.0 * h), 1e-8));
            Assert.True(motion.SecondDerivative.EqualsEpsilon((ahead - behind) / (2.0 * h), 1e-7));
        }

        [Fact]
        public void DihedralAngleIsSignedAboutAxis()
        {
            Assert.Equal(Constants.HalfPi, UnitCartesian.DihedralAngle(UnitCartesian.UnitX, UnitCartesian.UnitY, UnitCartesian.UnitZ), 12);
            Assert.Equal(-Constants.HalfPi, UnitCartesian.DihedralAngle(UnitCartesian.UnitX, UnitCartesian.UnitY, -UnitCartesian.UnitZ), 12);
        }

        [Fact]
        public void ExtentUnionCrossesAntimeridianWhenShorter()
        {
            var east = new CartographicExtent(2.5, -0.1, 3.0, 0.2);
            var west = new CartographicExtent(-3.0, -0.3, -2.8, 0.1);
            CartographicExtent union = east.Union(west);

            Assert.Equal(2.5, union.WestLongitude, 12);
            Assert.Equal(-2.8, union.EastLongitude, 12);
            Assert.True(union.IsInsideExtent(Math.PI, 0.0));
            Assert.False(union.IsInsideExtent(0.0, 0.0));
            Assert.False(union.IsInsideExtent(2.7, 0.25));
        }
    }
}
