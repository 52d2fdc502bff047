using System;
using System.Diagnostics.CodeAnalysis;
using System.Security.Permissions;

namespace VALLELOR.Foundation.NumericalMethods.Advanced
{
    /// <summary>
    /// A function minimize or maximize solver that utilizes the Brent method.  Its results
    /// are guaranteed to be valid after each iteration.
    /// <para>
    /// Use this class to find a minimum or maximum point for a function. The variable tolerance and function
    /// tolerance (specified in the constructor) specify the convergence tolerance for finding a solution. The
    /// convergence criteria for this type can be specified in a number of ways via <see cref="ConvergenceCriteria"/>.
    /// </para>
    /// <para>
    /// The following pseudocode demonstrates the use of this solver with the function RealValuedScalarFunction.  
    /// </para>
    /// <example>
    /// <code>
    /// RealValuedScalarFunction F;
    /// double x0, x1, x2;
    /// double variableTolerance, functionTolerance;
    /// BrentFindExtremum finder = new BrentFindExtremum(F, variableTolerance, functionTolerance, ConvergenceCriteria.Either);
    /// finder.SetInitialBracketingPoints(x0, x1, x2);
    /// bool converged = finder.FindExtremum(50);
    /// double extremum = finder.Extremum;
    /// double value = finder.Value;
    /// </code>
    /// </example>
    /// </summary>
    [SuppressMessage("Microsoft.Design", "CA1034:NestedTypesShouldNotBeVisible", Justification = "Matlab uses this enumeration, so it is more visible there.")]
    public class BrentFindExtremum
    {
        /// <summary>
        /// Records which bracket end stayed fixed on the last iteration. It is Middle only right
        /// after initialization.
        /// </summary>
        private enum StationaryPoint
        {
            Left = -1,
            Middle = 0,
            Right = 1,
        }

        #region Fields
        /// <summary>
        /// With the golden ratio near 1.618 this is about 0.382, the fraction of a leg that a
        /// golden section step covers.
        /// </summary>
        private static double _GoldenStep = 1.0 - 1.0 / Constants.GoldenRatio;

        // Information about the function itself
        private RealValuedScalarFunction _F;

        // The currently known best estimate of the function
        private double _Left;
        /// <summary>
        /// After initialization _Left &lt; _Middle &lt; _Right, each paired with its function
        /// value, and _Middle holds the best value found so far.
        /// </summary>
        private double _FunctionAtLeft;
        private double _Middle;
        private double _FunctionAtMiddle;
        private double _Right;
        private double _FunctionAtRight;

        // Convergence criteria
        private double _VariableTolerance;
        private double _FunctionTolerance;

        // State of this solver.
        private double _Delta;
        /// <summary>
        /// Infinite until the first iteration, so a criterion that needs the function test cannot
        /// be met before any step.
        /// </summary>
        private double _Error = double.PositiveInfinity;
        private int _Iterations;
        private bool _Converged;
        private ConvergenceCriteria _Criteria;
        private ExtremumKind _Kind;
        private StationaryPoint _StationaryPoint;
        /// <summary>
        /// Set when the same end stayed fixed twice in a row. The next iteration then takes a
        /// golden step instead of a parabolic one.
        /// </summary>
        private bool _StationaryForTwoConsecutiveIterations;
        #endregion

        #region Properties

        /// <summary>
        /// Gets the current estimate for the solution of the function passed in for minimization.
        /// </summary>
        /// <value>
        /// The extremum (minimum or maximum) value.
        /// </value>
        public double Extremum
        {
            get { return _Middle; }
        }

        /// <summary>
        /// Gets the current value at the <see cref="Extremum"/> of the function passed in for minimization.
        /// </summary>
        /// <value>
        /// The current value at the extremum (the minimum or maximum) value.
        /// </value>
        public double Value
        {
            get { return _FunctionAtMiddle; }
        }

        /// <summary>
        /// Gets the number of iterations spent solving for the <see cref="Extremum"/>.
        /// </summary>
        public int Iterations
        {
            get { return _Iterations; }
        }

        /// <summary>
        /// Gets the convergence criteria setting for x-axis.
        /// </summary>
        public double VariableTolerance
        {
            get { return _VariableTolerance; }
        }

        /// <summary>
        /// Gets the convergence criteria setting for y-axis.
        /// </summary>
        public double FunctionTolerance
        {
            get { return _FunctionTolerance; }
        }

        /// <summary>
        /// Gets how the convergence criteria settings are used.
        /// </summary>
        public ConvergenceCriteria ConvergenceCriteria
        {
            get { return _Criteria; }
        }

        /// <summary>
        /// Gets whether the minimization has converged to a solution.
        /// </summary>
        /// <value>
        /// <c>true</c> if the minimization has converged; otherwise, <c>false</c>.
        /// </value>
        public bool HasConverged
        {
            get { return _Converged; }
        }

        /// <summary>
        /// Gets whether the current <see cref="Extremum"/> is a minimum or maximum.
        /// </summary>
        public ExtremumKind ExtremumKind
        {
            get { return _Kind; }
        }

        /// <summary>
        /// Gets the function for which a minimum or maximum is being sought.
        /// </summary>
        public RealValuedScalarFunction Function
        {
            get { return _F; }
        }

        #endregion

        /// <summary>
        /// Constructs a function minimizer.
        /// </summary>
        /// <param name="function">The scalar function whose minimum or maximum is being searched for.</param>
        /// <param name="variableTolerance">Defines the tolerance between the x-values at convergence.  Must be greater than zero if the criteria
        /// uses the x-values.</param>
        /// <param name="functionTolerance">The tolerance between the extremum value and the value of <paramref name="function"/> at its 
        /// <see cref="Extremum"/> value.  Must be greater than zero if the criteria depends on the extremum value.</param>
        /// <param name="criteria">Whether the converge criteria is the maximum difference between successive x-values, the difference between the
        /// extremum value and the value of <paramref name="function"/> at its <see cref="Extremum"/> value, whether either is true, or whether
        /// both are true.</param>
        /// <exception cref="ArgumentNullException">Argument "function" is a null reference.</exception>
        /// <exception cref="ArgumentOutOfRangeException">Argument "tolerance" is less than or equal to zero.</exception>
        public BrentFindExtremum(RealValuedScalarFunction function, double variableTolerance, double functionTolerance, ConvergenceCriteria criteria)
        {
            if (function == null)
            {
                throw new ArgumentNullException("function");
            }
            // Each tolerance is checked only when the criterion uses it. With Function,
            // variableTolerance may be zero or negative, and with Variable, functionTolerance may
            // be.
            if (criteria != ConvergenceCriteria.Function && variableTolerance <= 0.0)
            {
                throw new ArgumentOutOfRangeException("variableTolerance", PropertyInvalidException.PropertyMustBePositive);
            }
            if (criteria != ConvergenceCriteria.Variable && functionTolerance <= 0.0)
            {
                throw new ArgumentOutOfRangeException("functionTolerance", PropertyInvalidException.PropertyMustBePositive);
            }

            _F = function;
            _VariableTolerance = variableTolerance;
            _FunctionTolerance = functionTolerance;
            _Criteria = criteria;
        }

        /// <summary>
        /// Checks if the conditions under which two or more points (the first three points passed to <see cref="SetInitialBracketingPoints(double,double,double)"/>)
        /// could bracket a minimum or maximum, and if so, whether a minimum or a maximum would be found.  This method does not modify
        /// any current states of this instance.
        /// <para>
        /// There are two situations in which a minimum or a maximum may be bracketed by the points:
        /// </para>
        /// <list type="number">
        /// <item>There might be a maximum if the function evaluated at the middle (it might not be the true middle point)
        /// is greater than the function evaluated at the adjacent points, and may be a local maximum, if not also a global maximum.</item>
        /// <item>There might be a minimum if the function evaluated at the middle (it might not be the true middle point)
        /// is less than the function evaluated at the adjacent points, and may be a local minimum, if not also a global minimum.</item>
        /// </list>
        /// </summary>
        /// <param name="a">The first point.</param>
        /// <param name="b">The point that should bracket a minimum or maximum if <paramref name="a"/> and <paramref name="c"/>
        /// bracket a minimum or maximum.</param>
        /// <param name="c">The second point.</param>
        /// <returns><see cref="ExtremumKind.Invalid"/> if <paramref name="a"/>, <paramref name="b"/>, and <paramref name="c"/> fail
        /// to bracket a maximum or a minimum in the manner described above; otherwise, <see cref="ExtremumKind.Minimum"/> or
        /// <see cref="ExtremumKind.Maximum"/> appropriately.</returns>
        public ExtremumKind CheckInitialBracketingPoints(double a, double b, double c)
        {
            // Calls the function three times and leaves the solver's state untouched.
            return CheckInitialBracketingPoints(a, _F.Invoke(a), b, _F.Invoke(b), c, _F.Invoke(c), _VariableTolerance);
        }

        /// <summary>
        /// Determines whether the given points bracket a minmum or maximum.
        /// </summary>
        /// <param name="a">The first point.</param>
        /// <param name="fa">The value of <paramref name="a"/> for its given related function.</param>
        /// <param name="b">The point that should bracket a minimum or maximum if <paramref name="a"/> and <paramref name="c"/>
        /// bracket a minimum or maximum.</param>
        /// <param name="fb">The value of <paramref name="b"/> for its given related function.</param>
        /// <param name="c">The second point.</param>
        /// <param name="fc">The value of <paramref name="c"/> for its given related function.</param>
        /// <param name="tolerance">The tolerance between points.  It is not used by this check.</param>
        /// <returns><see cref="ExtremumKind.Invalid"/> if <paramref name="a"/>, <paramref name="b"/>, and <paramref name="c"/> fail
        /// to bracket a maximum or a minimum in the manner described in <see cref="CheckInitialBracketingPoints(double,double,double)"/>;
        /// otherwise, <see cref="ExtremumKind.Minimum"/> or <see cref="ExtremumKind.Maximum"/> appropriately.</returns>
        public static ExtremumKind CheckInitialBracketingPoints(double a, double fa, double b, double fb, double c, double fc, double tolerance)
        {
            double left, right, middle;
            double fLeft, fRight, fMiddle;

            // The outer points may be given in either order, and b must lie strictly between them.
            if (a < c)
            {
                left = a;
                fLeft = fa;
                right = c;
                fRight = fc;
            }
            else
            {
                left = c;
                fLeft = fc;
                right = a;
                fRight = fa;
            }
            middle = b;
            fMiddle = fb;

            // Check validity of bracketing points
            if (middle <= left || middle >= right)
            {
                return ExtremumKind.Invalid;
            }

            // A flat triple would pass both tests below, so it is rejected first.
            if (fLeft == fMiddle && fMiddle == fRight)
            {
                return ExtremumKind.Invalid;
            }

            // Ties with one neighbour are accepted: values 1, 1, 2 give Minimum and 2, 2, 1 give
            // Maximum. Minimum is tested first.
            if (fLeft >= fMiddle && fMiddle <= fRight)
            {
                return ExtremumKind.Minimum;
            }
            else if (fLeft <= fMiddle && fMiddle >= fRight)
            {
                return ExtremumKind.Maximum;
            }

            // A monotonic triple such as 1, 2, 3 brackets neither a minimum nor a maximum.
            return ExtremumKind.Invalid;
        }

        /// <summary>
        /// Initializes the minimum so that it is ready to start evaluating the minimum point.
        /// <para>
        /// The points are only acceptable if <see cref="CheckInitialBracketingPoints(double, double, double)"/> returns
        /// <see cref="Extremum"/> of Minimum or Maximum given <paramref name="a"/>, <paramref name="b"/>, and <paramref name="c"/>.
        /// </para>
        /// </summary>
        /// <param name="a">The first point.</param>
        /// <param name="b">The point that should bracket a minimum or maximum if <paramref name="a"/> and <paramref name="c"/>
        /// bracket a minimum or maximum.</param>
        /// <param name="c">The second point.</param>
        /// <exception cref="ArgumentOutOfRangeException">Argument "fb" is not bracketed and thus a minimum or maximum cannot be found.</exception>
        public void SetInitialBracketingPoints(double a, double b, double c)
        {
            // Three function evaluations. Throws like the overload below if the points do not
            // bracket.
            SetInitialBracketingPoints(a, _F.Invoke(a), b, _F.Invoke(b), c, _F.Invoke(c));
        }

        /// <summary>
        /// Initializes the minimum so that it is ready to start evaluating the minimum point.
        /// <para>
        /// The points are only acceptable if <see cref="CheckInitialBracketingPoints(double, double, double)"/> returns
        /// <see cref="Extremum"/> of Minimum or Maximum given <paramref name="a"/>, <paramref name="b"/>, and <paramref name="c"/>.
        /// </para>
        /// </summary>
        /// <param name="a">The first point.</param>
        /// <param name="fa">The value of <paramref name="a"/> for its given related function.</param>
        /// <param name="b">The point that should bracket a minimum or maximum if <paramref name="a"/> and <paramref name="c"/>
        /// bracket a minimum or maximum.</param>
        /// <param name="fb">The value of <paramref name="b"/> for its given related function.</param>
        /// <param name="c">The second point.</param>
        /// <param name="fc">The value of <paramref name="c"/> for its given related function.</param>
        /// <exception cref="ArgumentOutOfRangeException">Argument "fb" is not bracketed and thus a minimum or maximum cannot be found.</exception>
        public void SetInitialBracketingPoints(double a, double fa, double b, double fb, double c, double fc)
        {
            // Re-initializing discards any previous progress, including the iteration count.
            InitializePoints(a, fa, b, fb, c, fc);
        }

        /// <summary>
        /// Evaluates the minimization algorithm for the given number of iterations.  Upon calling this method,
        /// the new estimate for <see cref="Extremum"/> is always valid.  However, to check if convergence conditions
        /// are met yet, see <see cref="HasConverged"/>. The method
        /// will terminate execution before all iterations are performed if convergence criteria are met.
        /// </summary>
        /// <param name="iterations">The maximum number of iterations to perform.</param>
        /// <returns><c>false</c> if the <paramref name="iterations"/> have been performed and the conversion criteria
        /// have still not been met; <c>true</c> if the criteria are met or the criteria are initially met and no additional
        /// iterations are required.</returns>
        public bool FindExtremum(int iterations)
        {
            // The limit counts from iterations already done: after 10, a call with 50 stops at 60.
            // An already converged solver returns true without iterating, and zero or negative
            // iterations do nothing.
            int maximumIterations = _Iterations + iterations;
            while (!_Converged && _Iterations < maximumIterations)
            {
                this.PerformOneIteration();
                _Converged = TestConvergence();
            }

            return _Converged;
        }

        private bool TestConvergence()
        {
            // Uses the full bracket width, not the distance from the middle.
            bool variableHasConverged = _Right - _Left <= _VariableTolerance;
            // Before the first iteration _Error is infinite, so this test fails.
            bool functionHasConverged = Math.Abs(_Error) <= _FunctionTolerance;
            switch (_Criteria)
            {
                case ConvergenceCriteria.Either:
                    if (!variableHasConverged)
                    {
                        return functionHasConverged;
                    }
                    else
                    {
                        return true;
                    }
                case ConvergenceCriteria.Variable:
                    return variableHasConverged;
                case ConvergenceCriteria.Function:
                    return functionHasConverged;
                case ConvergenceCriteria.Both:
                    if (variableHasConverged)
                    {
                        return functionHasConverged;
                    }
                    else
                    {
                        return false;
                    }
                // Any other criterion value throws.
                default:
                    throw new UnsupportedCaseException();
            }
        }

        private void PerformOneIteration()
        {
            _Iterations++;

            // a, b, c, f_a, f_b, f_c are defined as in Brent (C.3.3).  My "c" is actually the middle value, so
            // I swap "b" and "c" relative to Brent.  We don't actually need "b", instead we need "Delta"
            // which is the step to get form "c" (i.e., the middle) to "b" (i.e., the new middle).  In the book, because
            // in the iteration that sets new end points (deterministically, so that a will actually vary),
            // it still uses the old b to place these new end points even though c will potentially be moved.  
            // We generate a new delta first so that we can set those points based on the new delta.
            double legLength1 = _Middle - _Left;
            double legLength2 = _Right - _Middle;
            double totalLegLength = _Right - _Left;
            double functionDiff1 = _FunctionAtMiddle - _FunctionAtLeft;
            double functionDiff2 = _FunctionAtMiddle - _FunctionAtRight;
            // These give Delta = 0.5 * (term4 - term3) / (term1 + term2), the offset from the
            // middle to the vertex of the parabola through the three points. For f(x) = (x - 2)²
            // on 0, 1, 3 this gives top = -12, bottom = -6 and Delta = 1, which lands on the
            // minimum at 2.
            double term1 = legLength1 * functionDiff2;
            double term2 = legLength2 * functionDiff1;
            double term3 = legLength1 * term1;
            double term4 = legLength2 * term2;

            // If the left end stayed fixed twice, step into the left leg by the golden fraction.
            // The exception is when that leg is already below the variable tolerance and is the
            // shorter one; then step right instead. The right-end case below mirrors this.
            if (_StationaryForTwoConsecutiveIterations && _StationaryPoint == StationaryPoint.Left)
            {
                if (legLength1 < _VariableTolerance && legLength1 < legLength2)
                {
                    _Delta = legLength2 * _GoldenStep;
                }
                else
                {
                    _Delta = -legLength1 * _GoldenStep;
                }
            }
            else if (_StationaryForTwoConsecutiveIterations && _StationaryPoint == StationaryPoint.Right)
            {
                if (legLength2 < _VariableTolerance && legLength2 < legLength1)
                {
                    _Delta = -legLength1 * _GoldenStep;
                }
                else
                {
                    _Delta = legLength2 * _GoldenStep;
                }
            }
            else
            {
                // A zero denominator yields a NaN or infinite step, which falls back to a golden section step below.
                double top = term4 - term3;
                double bottom = term1 + term2;
                _Delta = 0.5 * top / bottom;

                // Fall back to a golden section step when the parabolic step is unusable.
                if (Double.IsNaN(_Delta) || _Delta <= -legLength1 || _Delta >= legLength2 || bottom == 0.0 || 
                    Math.Abs(_Delta) < _VariableTolerance)
                {
                    // Steps that land on or beyond an end, or closer to the middle than the
                    // variable tolerance, end up here too. The golden step goes into the longer
                    // leg: legs 1 and 2 give Delta = 0.382 * 2 ≈ 0.764 to the right.
                    _Delta = _GoldenStep * (legLength1 > legLength2 ? -legLength1 : legLength2);
                }
            }

            double x = _Middle + _Delta;
            double f = _F.Invoke(x);
            // The actual change from the middle value.
            double errorRight = f - _FunctionAtMiddle;
            double legLength3 = x - _Left;
            double legLength4 = x - _Right;
            // e1 + e2 is the change that the parabola through the three points predicts at x, in
            // Lagrange form.
            double e1 = (_Delta / legLength1) * (legLength4 / totalLegLength) * (_FunctionAtLeft - _FunctionAtMiddle);
            double e2 = (legLength3 / totalLegLength) * (_Delta / legLength2) * (_FunctionAtRight - _FunctionAtMiddle);
            double errorLeft = e1 + e2;

            // Predicted minus actual change. In the (x - 2)² example, x = 2 gives predicted -1 and
            // actual -1, so _Error is 0.
            _Error = errorLeft - errorRight;

            // Check if the new point improves the extremum.
            if (_Kind == ExtremumKind.Maximum && errorRight > 0 || _Kind == ExtremumKind.Minimum && errorRight < 0)
            {
                if (_Delta > 0)
                {
                    // New x-value is to the right, so slide left bracketing point up to middle.
                    _Left = _Middle;
                    _FunctionAtLeft = _FunctionAtMiddle;
                    _Middle = x;
                    _FunctionAtMiddle = f;
                    // The right end did not move. If it also stayed fixed last time, the next
                    // iteration takes a forced golden step.
                    if (_StationaryPoint == StationaryPoint.Right)
                    {
                        _StationaryForTwoConsecutiveIterations = true;
                    }
                    else
                    {
                        _StationaryForTwoConsecutiveIterations = false;
                        _StationaryPoint = StationaryPoint.Right;
                    }
                }
                else
                {
                    // New x-value is to the left, so slide right bracketing point down to middle.
                    _Right = _Middle;
                    _FunctionAtRight = _FunctionAtMiddle;
                    _Middle = x;
                    _FunctionAtMiddle = f;
                    if (_StationaryPoint == StationaryPoint.Left)
                    {
                        _StationaryForTwoConsecutiveIterations = true;
                    }
                    else
                    {
                        _StationaryForTwoConsecutiveIterations = false;
                        _StationaryPoint = StationaryPoint.Left;
                    }
                }
            }
            else
            {
                // The new point does not improve the extremum, thus slide left/right bracketing points toward middle.
                if (_Delta > 0)
                {
                    // The middle stays and x becomes the new right end, so the left end is the
                    // fixed one.
                    _Right = x;
                    _FunctionAtRight = f;
                    if (_StationaryPoint == StationaryPoint.Left)
                    {
                        _StationaryForTwoConsecutiveIterations = true;
                    }
                    else
                    {
                        _StationaryForTwoConsecutiveIterations = false;
                        _StationaryPoint = StationaryPoint.Left;
                    }
                }
                else
                {
                    _Left = x;
                    _FunctionAtLeft = f;
                    if (_StationaryPoint == StationaryPoint.Right)
                    {
                        _StationaryForTwoConsecutiveIterations = true;
                    }
                    else
                    {
                        _StationaryForTwoConsecutiveIterations = false;
                        _StationaryPoint = StationaryPoint.Right;
                    }
                }
            }
        }

        private void InitializePoints(double a, double fa, double b, double fb, double c, double fc)
        {
            // Repeats the checks of the static CheckInitialBracketingPoints but throws instead of
            // returning Invalid.
            _Middle = b;
            _FunctionAtMiddle = fb;
            
            if (a < c)
            {
                _Left = a;
                _FunctionAtLeft = fa;
                _Right = c;
                _FunctionAtRight = fc;
            }
            else
            {
                _Left = c;
                _FunctionAtLeft = fc;
                _Right = a;
                _FunctionAtRight = fa;
            }

            if (_Middle <= _Left || _Middle >= _Right)
            {
                throw new ArgumentOutOfRangeException("fb", CoreLocalization.BrentFindExtremumNonBracketing);
            }

            if (_FunctionAtLeft == _FunctionAtMiddle && _FunctionAtMiddle == _FunctionAtRight)
            {
                throw new ArgumentOutOfRangeException("fb", CoreLocalization.BrentFindExtremumNonExtremum);
            }

            if (_FunctionAtLeft >= _FunctionAtMiddle && _FunctionAtMiddle <= _FunctionAtRight)
            {
                _Kind = ExtremumKind.Minimum;
            }
            else if (_FunctionAtLeft <= _FunctionAtMiddle && _FunctionAtMiddle >= _FunctionAtRight)
            {
                _Kind = ExtremumKind.Maximum;
            }
            else
            {
                throw new ArgumentOutOfRangeException("fb", CoreLocalization.BrentFindExtremumNonExtremum);
            }

            // Resets the state so a solver can be reused for a new bracket.
            _Error = double.PositiveInfinity;
            _Iterations = 0;
            // Can already be true if the bracket is within the variable tolerance and the
            // criterion is Variable or Either. The function test fails here because _Error is
            // infinite.
            _Converged = TestConvergence();
            // Middle means no end has been fixed yet, so the first step cannot set the
            // two-in-a-row flag.
            _StationaryPoint = StationaryPoint.Middle;
            _StationaryForTwoConsecutiveIterations = false;
        }
    }
}
