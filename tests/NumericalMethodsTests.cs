/*
 * Unit tests that check numerical routines against closed-form answers: Brent root and extremum
 * searches, threshold crossings over durations, Runge-Kutta-Fehlberg 7(8) and Gauss-Jackson
 * integration, rotational and scalar motion interpolation, Hermite approximation, dense matrix
 * solving, partial-derivative assembly, polynomial roots and NextAfter. Each test builds its own
 * objects and shares no state with the others. Private nested classes supply the inputs: two
 * oscillator systems, a variable stub, a partials evaluator and a tolerance comparer.
 */
using System;
using VALLELOR.Foundation;
using VALLELOR.Foundation.Coordinates;
using VALLELOR.Foundation.Infrastructure;
using VALLELOR.Foundation.NumericalMethods;
using VALLELOR.Foundation.NumericalMethods.Advanced;
using VALLELOR.Foundation.Time;
using Xunit;

namespace VALLELOR.Tests
{
    public class NumericalMethodsTests
    {
        [Fact]
        public void BrentFindsRootWithinVariableTolerance()
        {
            // f(0) = 1 and f(1) = cos 1 - 1 ≈ -0.46, so the pair brackets the single root of cos x
            // = x near 0.739085.
            var finder = new BrentFindRoot(x => Math.Cos(x) - x, 1e-12, 0.0,
                BrentSolutionType.AboveOrBelowZero, ConvergenceCriteria.Variable);
            finder.SetInitialBracketingPoints(0.0, 1.0);
            Assert.True(finder.FindRoot(100));
            // Checked to 11 decimal places, which the 1e-12 setting given with the Variable
            // criterion must deliver.
            Assert.Equal(0.7390851332151607, finder.Root, 11);
        }

        [Theory]
        [InlineData(BrentSolutionType.OnOrAboveZero)]
        [InlineData(BrentSolutionType.OnOrBelowZero)]
        public void BrentOneSidedRootLiesOnTheRequestedSide(BrentSolutionType type)
        {
            // f(0) = -2 and f(2) = 2 bracket √2. The one-sided types must also return a point
            // whose function value lies on the requested side, checked below.
            var finder = new BrentFindRoot(x => x * x - 2.0, 1e-6, 0.0, type, ConvergenceCriteria.Variable);
            finder.SetInitialBracketingPoints(0.0, 2.0);
            Assert.True(finder.FindRoot(100));
            Assert.Equal(Math.Sqrt(2.0), finder.Root, 5);
            if (type == BrentSolutionType.OnOrAboveZero)
                Assert.True(finder.Value >= 0.0);
            else
                Assert.True(finder.Value <= 0.0);
        }

        [Fact]
        public void BrentFunctionCriterionStopsOnFunctionValue()
        {
            // The 1.0 spans the whole bracket, so the assertion rests only on |f| ≤ 1e-3, the
            // bound given with the Function criterion; Root itself is not checked.
            var finder = new BrentFindRoot(x => x - 0.3, 1.0, 1e-3,
                BrentSolutionType.AboveOrBelowZero, ConvergenceCriteria.Function);
            finder.SetInitialBracketingPoints(0.0, 1.0);
            Assert.True(finder.FindRoot(100));
            Assert.True(Math.Abs(finder.Value) <= 1e-3);
        }

        [Fact]
        public void BrentRejectsPointsThatDoNotBracket()
        {
            // x² + 1 equals 2 at both ends, so there is no sign change. Check reports false while
            // Set throws.
            var finder = new BrentFindRoot(x => x * x + 1.0, 1e-6, 0.0,
                BrentSolutionType.AboveOrBelowZero, ConvergenceCriteria.Variable);
            Assert.False(finder.CheckInitialBracketingPoints(-1.0, 1.0));
            Assert.Throws<ArithmeticException>(() => finder.SetInitialBracketingPoints(-1.0, 1.0));
        }

        [Fact]
        public void BrentFindsMinimum()
        {
            // f(0) = 5, f(1) = 2 and f(5) = 10: the middle point is lower than both ends, so the
            // triple brackets the minimum at x = 2, where f = 1.
            var finder = new BrentFindExtremum(x => (x - 2.0) * (x - 2.0) + 1.0, 1e-8, 0.0, ConvergenceCriteria.Variable);
            finder.SetInitialBracketingPoints(0.0, 1.0, 5.0);
            Assert.True(finder.FindExtremum(100));
            Assert.Equal(ExtremumKind.Minimum, finder.ExtremumKind);
            // The abscissa is checked more loosely than the value because f is quadratic near a
            // minimum: an error of 1e-5 in x changes f by only 1e-10.
            Assert.Equal(2.0, finder.Extremum, 6);
            Assert.Equal(1.0, finder.Value, 10);
        }

        [Fact]
        public void DurationExplorerFindsThresholdCrossingsPrecisely()
        {
            var explorer = new DurationFunctionExplorer();
            // sin t = 0.5 at π/6 ≈ 0.524, 5π/6 ≈ 2.618 and 13π/6 ≈ 6.807 in [0, 7]; the next one,
            // 17π/6 ≈ 8.9, is past the stop.
            explorer.Functions.Add(d => Math.Sin(d.TotalSeconds), 0.5);
            // Ignores start and stop and always places the next sample 0.7 s after the last one.
            explorer.SampleSuggestionCallback = (start, stop, last) => last + Duration.FromSeconds(0.7);
            explorer.FindAllCrossingsPrecisely = true;
            explorer.CrossingDurationTolerance = Duration.FromSeconds(1e-8);
            var crossings = new System.Collections.Generic.List<double>();
            // Records crossings in the order the event fires; the indexed comparison below assumes
            // that order is ascending.
            explorer.ThresholdCrossingFound += (sender, e) => crossings.Add(e.Finding.CrossingDuration.TotalSeconds);
            explorer.Explore(Duration.FromSeconds(0.0), Duration.FromSeconds(7.0), null);

            double[] expected = { Math.PI / 6, 5 * Math.PI / 6, 2 * Math.PI + Math.PI / 6 };
            Assert.Equal(expected.Length, crossings.Count);
            for (int i = 0; i < expected.Length; ++i)
                Assert.Equal(expected[i], crossings[i], 7);
        }

        /// <summary>
        /// Harmonic oscillator y0' = y1, y1' = -y0. From (1, 0) it gives y0 = cos t, y1 = -sin t;
        /// from (0, 1) it gives y0 = sin t, y1 = cos t.
        /// </summary>
        private sealed class Oscillator : DependentVariableDerivatives
        {
            public Oscillator() : base(new[] { 2, 1 }) { }
            public override bool IsThreadSafe { get { return true; } }
            /// <summary>
            /// Holds no state, so a fresh instance is a full copy.
            /// </summary>
            public override object Clone(CopyContext context) { return new Oscillator(); }
            /// <summary>
            /// Adds into the derivative array instead of assigning, so whatever the caller already
            /// placed there is kept.
            /// </summary>
            public override void AddDerivatives(double x, double[] y, DerivativeMode mode, double[] derivatives)
            {
                derivatives[0] += y[1];
                derivatives[1] -= y[0];
            }
        }

        [Fact]
        public void Rkf78IntegratesOscillatorToTolerance()
        {
            var integrator = new RungeKuttaFehlberg78Integrator(new Oscillator(), 0.5);
            integrator.Initialize(0.0, new[] { 1.0, 0.0 });
            // Each step is clamped to the distance left, so the last step lands exactly on 20.
            while (integrator.FinalIndependentVariableValue < 20.0)
                integrator.Integrate(Math.Min(integrator.CurrentStepSize, 20.0 - integrator.FinalIndependentVariableValue));

            Assert.Equal(20.0, integrator.FinalIndependentVariableValue, 12);
            Assert.Equal(Math.Cos(20.0), integrator.FinalDependentVariableValues[0], 9);
            Assert.Equal(-Math.Sin(20.0), integrator.FinalDependentVariableValues[1], 9);
        }

        [Fact]
        public void Rkf78FixedStepErrorFallsWithTheEighthPowerOfStep()
        {
            // Integrates with a fixed step to t = 4 and returns the error in y0 against cos 4.
            // That takes 10 steps for h = 0.4 and 20 for h = 0.2; Round keeps a quotient that
            // falls just below an integer from dropping a step.
            double ErrorWithStep(double h)
            {
                var integrator = new RungeKuttaFehlberg78Integrator(new Oscillator(), h) { StepSizeBehavior = KindOfStepSize.Fixed };
                integrator.Initialize(0.0, new[] { 1.0, 0.0 });
                for (int i = 0; i < (int)Math.Round(4.0 / h); ++i)
                    integrator.Integrate(h);
                return Math.Abs(integrator.FinalDependentVariableValues[0] - Math.Cos(4.0));
            }

            // An error that goes as h⁸ shrinks by 2⁸ = 256 when h is halved; the range 100 to 400
            // leaves room around that.
            double ratio = ErrorWithStep(0.4) / ErrorWithStep(0.2);
            Assert.InRange(ratio, 100.0, 400.0);
        }

        [Fact]
        public void GaussJacksonIntegratesBackwardLikeForward()
        {
            var integrator = new GaussJacksonIntegrator { SystemOfEquations = new Oscillator(), InitialStepSize = 0.1 };
            integrator.Initialize(0.0, new[] { 0.0, 1.0 });
            // Set after Initialize. Integrate is still passed a positive 0.1, and twenty such
            // steps reach -2, where sin(-2) = -sin 2 and cos(-2) = cos 2.
            integrator.Direction = IntegrationSense.Decreasing;
            for (int i = 0; i < 20; ++i)
                integrator.Integrate(0.1);

            Assert.Equal(-2.0, integrator.FinalIndependentVariableValue, 12);
            Assert.Equal(-Math.Sin(2.0), integrator.FinalDependentVariableValues[0], 12);
            Assert.Equal(Math.Cos(2.0), integrator.FinalDependentVariableValues[1], 12);
        }

        [Fact]
        public void RotationalInterpolatorTurnsTheReferenceSampleRateLikeTheOthers()
        {
            // q(t) = Rz(0.002 (t - 360)) * c, whose angular rate is the z rate turned back through c.
            // The sample at 360 s, the reference for 330 s, is exactly c.
            var c = new UnitQuaternion(0.5, 0.5, 0.5, 0.5);
            var rate = new Cartesian(0.0, 0.0, 0.002).Rotate(c.Conjugate());
            var epoch = new JulianDate(2451545.0);
            var data = new DateMotionCollection<UnitQuaternion, Cartesian>();
            // Eleven samples, 0 to 600 s, each carrying the same constant rate.
            for (int t = 0; t <= 600; t += 60)
                data.Add(epoch.AddSeconds(t), new UnitQuaternion(new ElementaryRotation(AxisIndicator.Third, 0.002 * (t - 360))) * c, rate);

            // At 330 s the rotation angle is 0.002 × (330 - 360) = -0.06, matching the expected
            // value below.
            var result = new RotationalMotionInterpolator(InterpolationAlgorithmType.Hermite, 5, data).GetEvaluator().Evaluate(epoch.AddSeconds(330.0), 1);
            var expected = new UnitQuaternion(new ElementaryRotation(AxisIndicator.Third, -0.06)) * c;
            // |W| of q times the conjugate of the expected quaternion is 1 exactly when the two
            // agree, and this test accepts either sign of q, since q and -q give the same
            // rotation.
            Assert.True(Math.Abs(Math.Abs((result.Value * expected.Conjugate()).W) - 1.0) < 1e-12);
            Assert.True(result.FirstDerivative.EqualsEpsilon(rate, 1e-10));
        }

        /// <summary>
        /// Values are laid out point by point, two components each: (5, 0), (5, 1), (5, 8), (5,
        /// 27).
        /// </summary>
        [Fact]
        public void HermiteFitsEachComponentToItsOwnDegree()
        {
            // A constant 5 and x^3, sampled together at x = 0, 1, 2, 3.
            double[] result = new HermitePolynomialApproximation().Interpolate(1.5, new[] { 0.0, 1.0, 2.0, 3.0 },
                new[] { 5.0, 0.0, 5.0, 1.0, 5.0, 8.0, 5.0, 27.0 }, 2, 0, 0);
            // A constant is reproduced exactly whatever degree it is fitted with.
            Assert.Equal(5.0, result[0], 12);
            // Four points fix a cubic exactly, so the result must equal 1.5³ = 3.375.
            Assert.Equal(3.375, result[1], 12);
        }

        [Fact]
        public void SquareSystemIsSolvedByLu()
        {
            var a = new DenseMatrix(new[] { new[] { 2.0, 1.0, 1.0 }, new[] { 1.0, 3.0, 2.0 }, new[] { 1.0, 0.0, 0.0 } });
            // Check: 2·6 + 15 - 23 = 4, 6 + 45 - 46 = 5, and the third row gives 6 directly.
            double[] expected = { 6.0, 15.0, -23.0 };
            double[] x = a.Solve(new[] { 4.0, 5.0, 6.0 });
            for (int i = 0; i < 3; ++i)
                Assert.Equal(expected[i], x[i], 10);

            // Solving against the identity yields the inverse, so A times it must give the
            // identity back.
            Matrix product = Matrix.Multiply(a, a.Solve(DenseMatrix.Identity(3, 3)));
            for (int i = 0; i < 3; ++i)
                for (int j = 0; j < 3; ++j)
                    Assert.Equal(i == j ? 1.0 : 0.0, product[i, j], 10);
        }

        [Fact]
        public void NonSquareSystemIsSolvedByQrInLeastSquaresOrLeastNorm()
        {
            // Fits c0 + c1·t to (0, 1), (1, 3), (2, 5), (3, 7.2). The normal equations 4c0 + 6c1 =
            // 16.2 and 6c0 + 14c1 = 34.6 give c1 = 2.06 and c0 = 0.96.
            var tall = new DenseMatrix(new[] { new[] { 1.0, 0.0 }, new[] { 1.0, 1.0 }, new[] { 1.0, 2.0 }, new[] { 1.0, 3.0 } });
            double[] line = tall.Solve(new[] { 1.0, 3.0, 5.0, 7.2 });
            Assert.Equal(0.96, line[0], 10);
            Assert.Equal(2.06, line[1], 10);

            // One equation, 3x + 4y = 25. The least-norm solution is (3, 4)·25/25 = (3, 4), with
            // norm 5.
            var wide = new DenseMatrix(new[] { new[] { 3.0, 4.0 } });
            double[] x = wide.Solve(new[] { 25.0 });
            Assert.Equal(3.0, x[0], 10);
            Assert.Equal(4.0, x[1], 10);
        }

        [Fact]
        public void SetMatrixFromItselfReadsTheOldRows()
        {
            var m = new DenseMatrix(new[] { new[] { 1.0, 2.0 }, new[] { 3.0, 4.0 } });
            // The source rows {1, 0} swap the two rows. If row 0 were overwritten before row 1
            // read it, the result would be 3, 4, 3, 4.
            m.SetMatrix(new[] { 0, 1 }, new[] { 0, 1 }, m, new[] { 1, 0 }, new[] { 0, 1 });
            Assert.Equal(new[] { 3.0, 4.0, 1.0, 2.0 }, new[] { m[0, 0], m[0, 1], m[1, 0], m[1, 1] });
        }

        /// <summary>
        /// Carries only a dimension; asking it for an evaluator throws, so it can serve only where
        /// sizes are needed.
        /// </summary>
        private sealed class Variable : IPartialDifferentiable
        {
            public Variable(int dimension) { Dimension = dimension; }
            public int Dimension { get; }
            public PartialDerivativesEvaluator GetPartialDerivativesEvaluator(System.Collections.Generic.IList<IPartialDifferentiable> independentVariables, EvaluatorGroup group) { throw new NotSupportedException(); }
        }

        private sealed class ChildPartials : PartialDerivativesEvaluator
        {
            public ChildPartials(IPartialDifferentiable[] independentVariables, IPartialDifferentiable of, IPartialDifferentiable[] withRespectTo)
                : base(independentVariables, of, withRespectTo) { }
            /// <summary>
            /// Builds a RowDimension by (ColumnDimension - RowDimension) block filled with 10i + j
            /// + 2, so each entry identifies its own row and column.
            /// </summary>
            public override Matrix EvaluatePartialsOfChildren(JulianDate date)
            {
                var m = new DenseMatrix(RowDimension, ColumnDimension - RowDimension);
                for (int i = 0; i < m.RowDimension; ++i)
                    for (int j = 0; j < m.ColumnDimension; ++j)
                        m[i, j] = 10 * i + j + 2;
                return m;
            }
            public override bool IsTimeVarying { get { return false; } }
            public override bool IsThreadSafe { get { return true; } }
            public override object Clone(CopyContext context) { throw new NotSupportedException(); }
            public override void UpdateEvaluatorReferences(CopyContext context) { }
            public override bool IsAvailable(JulianDate date) { return true; }
            public override TimeIntervalCollection GetAvailabilityIntervals(TimeIntervalCollection consideredIntervals) { return consideredIntervals; }
            protected override void Dispose(bool disposing) { }
        }

        [Fact]
        public void PartialsPutTheIdentityAfterOnlyTheChildColumnsBeforeIt()
        {
            var a = new Variable(2);
            var x = new Variable(3);
            var b = new Variable(4);
            // Partials of x (size 3) with respect to b (size 4), with a (size 2) listed first
            // among the independent variables.
            Matrix partials = new ChildPartials(new IPartialDifferentiable[] { a, x, b }, x, new IPartialDifferentiable[] { b }).Evaluate(new JulianDate(2451545.0));

            // 7 = 3 + 4: a is neither x nor in the with-respect-to list, so it gets no columns.
            Assert.Equal(7, partials.ColumnDimension);
            for (int i = 0; i < 3; ++i)
                for (int j = 0; j < 7; ++j)
                    Assert.Equal(j < 3 ? (i == j ? 1.0 : 0.0) : 10 * i + j - 3 + 2, partials[i, j]);
        }

        [Fact]
        public void LuRejectsSingularMatrix()
        {
            // The second row is twice the first, so the determinant is 0.
            var a = new DenseMatrix(new[] { new[] { 1.0, 2.0 }, new[] { 2.0, 4.0 } });
            Assert.Throws<InvalidOperationException>(() => a.Solve(new[] { 1.0, 2.0 }));
        }

        [Fact]
        public void QuarticRootsAreRealAndAscending()
        {
            // (x-1)(x-2)(x-3)(x-4) expands to the first set of coefficients, and 2(x²-1)(x²-4) to
            // the second. x⁴ + 1 has no real roots.
            Assert.Equal(new[] { 1.0, 2.0, 3.0, 4.0 }, QuarticRealPolynomial.RealRoots(1, -10, 35, -50, 24), new ToleranceComparer(1e-9));
            Assert.Equal(new[] { -2.0, -1.0, 1.0, 2.0 }, QuarticRealPolynomial.RealRoots(2, 0, -10, 0, 8), new ToleranceComparer(1e-9));
            Assert.Empty(QuarticRealPolynomial.RealRoots(1, 0, 0, 0, 1));
        }

        [Fact]
        public void CubicWithOnlyCubeAndConstantHasOneRealRoot()
        {
            // x³ - 8 has the one real root 2; its other two roots are complex.
            Assert.Equal(new[] { 2.0 }, CubicRealPolynomial.RealRoots(1, 0, 0, -8), new ToleranceComparer(1e-12));
        }

        [Fact]
        public void NextAfterStepsOneDoubleTowardTheTarget()
        {
            // Doubles in [1, 2) are spaced 2⁻⁵² apart and those in [0.5, 1) are spaced 2⁻⁵³ apart,
            // so the step depends on direction. From 0 the result is the smallest subnormal, with
            // the sign of the target.
            Assert.Equal(1.0 + Math.Pow(2, -52), FloatingPoint.NextAfter(1.0, 2.0));
            Assert.Equal(1.0 - Math.Pow(2, -53), FloatingPoint.NextAfter(1.0, 0.0));
            Assert.Equal(-1.0 + Math.Pow(2, -53), FloatingPoint.NextAfter(-1.0, 0.0));
            Assert.Equal(-double.Epsilon, FloatingPoint.NextAfter(0.0, -1.0));
            Assert.Equal(3.0, FloatingPoint.NextAfter(3.0, 3.0));
            Assert.True(double.IsNaN(FloatingPoint.NextAfter(double.NaN, 1.0)));
        }

        private sealed class ToleranceComparer : System.Collections.Generic.IEqualityComparer<double>
        {
            private readonly double m_tolerance;
            public ToleranceComparer(double tolerance) { m_tolerance = tolerance; }
            public bool Equals(double x, double y) { return Math.Abs(x - y) <= m_tolerance; }
            /// <summary>
            /// A constant hash is needed with a tolerance equality: values judged equal must hash
            /// alike.
            /// </summary>
            public int GetHashCode(double obj) { return 0; }
        }

        private sealed class PerturbedOscillator : DependentVariableDerivatives
        {
            public PerturbedOscillator() : base(new[] { 2, 1 }) { }
            public override bool IsThreadSafe { get { return true; } }
            public override object Clone(CopyContext context) { return new PerturbedOscillator(); }
            public override void AddDerivatives(double x, double[] y, DerivativeMode mode, double[] derivatives)
            {
                // x'' = -x principal, -3x perturbation: x = sin(2t) / 2 from x = 0, x' = 1.
                if (mode != DerivativeMode.PerturbationEvaluation)
                {
                    derivatives[0] += y[1];
                    derivatives[1] -= y[0];
                }
                if (mode != DerivativeMode.PrincipalEvaluation)
                    derivatives[1] -= 3.0 * y[0];
            }
        }

        [Fact]
        public void GaussJacksonKeepsThePerturbationInItsHistory()
        {
            var integrator = new GaussJacksonIntegrator { SystemOfEquations = new PerturbedOscillator(), InitialStepSize = 0.05 };
            integrator.Initialize(0.0, new[] { 0.0, 1.0 });
            // Forty steps of 0.05 reach t = 2, so sin(2t)/2 = sin(4)/2 and x' = cos 4.
            for (int i = 0; i < 40; ++i)
                integrator.Integrate(0.05);

            Assert.Equal(Math.Sin(4.0) / 2.0, integrator.FinalDependentVariableValues[0], 10);
            Assert.Equal(Math.Cos(4.0), integrator.FinalDependentVariableValues[1], 10);
        }

        [Fact]
        public void RotationalInterpolatorGivesTheRateAtASample()
        {
            var epoch = new JulianDate(2451545.0);
            var data = new DateMotionCollection<UnitQuaternion, Cartesian>();
            for (int t = 0; t <= 600; t += 60)
                data.Add(epoch.AddSeconds(t), new UnitQuaternion(new ElementaryRotation(AxisIndicator.Third, 0.002 * t)));

            var result = new RotationalMotionInterpolator(InterpolationAlgorithmType.Lagrange, 4, data).GetEvaluator().Evaluate(epoch.AddSeconds(240.0), 1);
            Assert.True(result.FirstDerivative.EqualsEpsilon(new Cartesian(0.0, 0.0, 0.002), 1e-12));
        }

        [Fact]
        public void RotationalInterpolatorStaysInsideItsSegment()
        {
            // The attitude jumps by 0.5 rad at the boundary, where two samples share the date.
            var epoch = new JulianDate(2451545.0);
            var data = new DateMotionCollection<UnitQuaternion, Cartesian>();
            for (int t = 0; t <= 300; t += 60)
                data.Add(epoch.AddSeconds(t), new UnitQuaternion(new ElementaryRotation(AxisIndicator.Third, 0.001 * t)));
            for (int t = 300; t <= 600; t += 60)
                data.Add(epoch.AddSeconds(t), new UnitQuaternion(new ElementaryRotation(AxisIndicator.Third, 0.001 * t + 0.5)));

            // The boundary date keeps samples from the two sides apart. At 270 s only the first
            // segment applies, giving 0.001 × 270 = 0.27 rad; mixing in samples from after the
            // jump would add part of the 0.5 rad offset.
            var result = new RotationalMotionInterpolator(InterpolationAlgorithmType.Lagrange, 5, data, new[] { epoch.AddSeconds(300.0) })
                .GetEvaluator().Evaluate(epoch.AddSeconds(270.0));
            var expected = new UnitQuaternion(new ElementaryRotation(AxisIndicator.Third, 0.27));
            Assert.True(Math.Abs(Math.Abs((result * expected.Conjugate()).W) - 1.0) < 1e-12);
        }

        [Fact]
        public void DoubleInterpolatorGivesTheSameValueOnEveryCall()
        {
            var epoch = new JulianDate(2451545.0);
            var data = new DateMotionCollection<double>();
            for (int t = 0; t <= 600; t += 60)
                data.Add(epoch.AddSeconds(t), Math.Sin(t / 100.0), Math.Cos(t / 100.0) / 100.0);

            var evaluator = new DoubleMotionInterpolator(InterpolationAlgorithmType.Hermite, 5, data).GetEvaluator();
            double first = evaluator.Evaluate(epoch.AddSeconds(330.0));
            evaluator.Evaluate(epoch.AddSeconds(90.0));
            // Exact equality: evaluating at 90 s in between must leave no state that changes the
            // answer at 330 s.
            Assert.Equal(first, evaluator.Evaluate(epoch.AddSeconds(330.0)));
        }
    }
}
