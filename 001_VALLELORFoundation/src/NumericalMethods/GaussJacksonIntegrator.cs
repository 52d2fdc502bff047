using System;
using System.Collections.Generic;
using VALLELOR.Foundation.NumericalMethods.Advanced;
using VALLELOR.Foundation.Infrastructure;

namespace VALLELOR.Foundation.NumericalMethods
{
    /// <summary>
    /// Represents different methods that can be used to correct derivatives in a Gauss-Jackson predictor-corrector scheme
    /// when the system of differential equations is formulated in second order form:
    /// x = x(t), x_d = dx(t)/dt, x_dd = d(x_d(t))/dt = f(x(t), t).
    /// </summary>
    public enum GaussJacksonCorrectionMode
    {
        /// <summary>
        /// Corrected (x_dd) derivatives are computed as x_dd = f(x(t), t).
        /// </summary>
        PseudoCorrection,

        /// <summary>
        /// Corrected (x_dd) derivatives are computed during the correction process as x_dd = f(x(t), t) + summed slow derivatives.
        /// </summary>
        SlowDerivatives
    }

    /// <summary>
    /// Numerical integrator that implements a Gauss-Jackson predictor-corrector.
    /// </summary>
    public class GaussJacksonIntegrator : MultipleStepIntegrator
    {
        /// <inheritdoc />
        public sealed override double CurrentStepSize
        {
            get { return m_stepsize; }
        }

        /// <summary>
        /// Gets or sets the value of the independent variable at the end of the current step.
        /// </summary>
        private double NextIndependent
        {
            // This property is an alias of the base final value, so setting it changes the base
            // state directly.
            get { return FinalIndependentVariableValue; }
            set { FinalIndependentVariableValue = value; }
        }

        /// <summary>
        /// Gets the values of the dependent variables at the end of the current step.
        /// </summary>
        private double[] NextDependents
        {
            get { return FinalDependentVariableValues; }
        }

        /// <summary>
        /// Instantiate a new GaussJacksonIntegrator
        /// </summary>
        public GaussJacksonIntegrator()
        {
        }

        /// <summary>
        /// Copy-constructor used internally for cloning instances.
        /// </summary>
        protected GaussJacksonIntegrator(GaussJacksonIntegrator existingInstance, CopyContext context)
            : base(existingInstance, context)
        {
            // Every array is copied, so the clone's history, sums and working buffers stay
            // independent of the original. A source that was never initialized leaves null fields.
            if (existingInstance.m_correctedFirstDeps != null)
            {
                m_correctedFirstDeps = (double[])existingInstance.m_correctedFirstDeps.Clone();
            }
            if (existingInstance.m_correctedSecondDeps != null)
            {
                m_correctedSecondDeps = (double[])existingInstance.m_correctedSecondDeps.Clone();
            }
            if (existingInstance.m_curDeriv != null)
            {
                m_curDeriv = (double[])existingInstance.m_curDeriv.Clone();
            }
            if (existingInstance.m_derivArray != null)
            {
                // Clone on a jagged array copies only the row references, so each row is cloned
                // separately.
                m_derivArray = new double[existingInstance.m_derivArray.Length][];
                for (int i = 0; i < existingInstance.m_derivArray.Length; ++i)
                {
                    m_derivArray[i] = (double[])existingInstance.m_derivArray[i].Clone();
                }
            }
            m_derivArrayLength = existingInstance.m_derivArrayLength;
            if (existingInstance.m_firstOrderDependentIndices != null)
            {
                m_firstOrderDependentIndices = (int[])existingInstance.m_firstOrderDependentIndices.Clone();
            }
            m_firstOrderDim = existingInstance.m_firstOrderDim;
            if (existingInstance.m_firstSums != null)
            {
                m_firstSums = (double[])existingInstance.m_firstSums.Clone();
            }
            if (existingInstance.m_firstSumsArray != null)
            {
                m_firstSumsArray = new double[existingInstance.m_firstSumsArray.Length][];
                for (int i = 0; i < existingInstance.m_firstSumsArray.Length; ++i)
                {
                    m_firstSumsArray[i] = (double[])existingInstance.m_firstSumsArray[i].Clone();
                }
            }
            if (existingInstance.m_firstSumStep != null)
            {
                m_firstSumStep = (double[])existingInstance.m_firstSumStep.Clone();
            }
            m_maxCorrectorIterations = existingInstance.m_maxCorrectorIterations;
            if (existingInstance.m_newFirstDeps != null)
            {
                m_newFirstDeps = (double[])existingInstance.m_newFirstDeps.Clone();
            }
            if (existingInstance.m_newSecondDeps != null)
            {
                m_newSecondDeps = (double[])existingInstance.m_newSecondDeps.Clone();
            }
            m_numCoef = existingInstance.m_numCoef;
            if (existingInstance.m_predictedFirstDeps != null)
            {
                m_predictedFirstDeps = (double[])existingInstance.m_predictedFirstDeps.Clone();
            }
            if (existingInstance.m_predictedSecondDeps != null)
            {
                m_predictedSecondDeps = (double[])existingInstance.m_predictedSecondDeps.Clone();
            }
            m_relTolerance = existingInstance.m_relTolerance;
            if (existingInstance.m_secondOrderDependentIndices != null)
            {
                m_secondOrderDependentIndices = (int[])existingInstance.m_secondOrderDependentIndices.Clone();
            }
            m_secondOrderDim = existingInstance.m_secondOrderDim;
            if (existingInstance.m_secondSums != null)
            {
                m_secondSums = (double[])existingInstance.m_secondSums.Clone();
            }
            if (existingInstance.m_secondSumsArray != null)
            {
                m_secondSumsArray = new double[existingInstance.m_secondSumsArray.Length][];
                for (int i = 0; i < existingInstance.m_secondSumsArray.Length; ++i)
                {
                    m_secondSumsArray[i] = (double[])existingInstance.m_secondSumsArray[i].Clone();
                }
            }
            if (existingInstance.m_secondSumStepSqr != null)
            {
                m_secondSumStepSqr = (double[])existingInstance.m_secondSumStepSqr.Clone();
            }
            if (existingInstance.m_slowDeriv != null)
            {
                m_slowDeriv = (double[])existingInstance.m_slowDeriv.Clone();
            }
            m_stepSizeSq = existingInstance.m_stepSizeSq;
            if (existingInstance.m_tempFirstDeps != null)
            {
                m_tempFirstDeps = (double[])existingInstance.m_tempFirstDeps.Clone();
            }
            if (existingInstance.m_tempSecondDeps != null)
            {
                m_tempSecondDeps = (double[])existingInstance.m_tempSecondDeps.Clone();
            }
            if (existingInstance.m_tolerances != null)
            {
                m_tolerances = (double[])existingInstance.m_tolerances.Clone();
            }
            m_stepsize = existingInstance.m_stepsize;
            m_historyDirection = existingInstance.m_historyDirection;
        }

        /// <inheritdoc />
        public override object Clone(CopyContext context)
        {
            return new GaussJacksonIntegrator(this, context);
        }

        /// <summary>
        /// Private setter used internal by the GaussJacksonIntegrator class when a new 
        /// step size is chosen programmatically.
        /// </summary>
        /// <param name="value">The new step size.</param>
        private void SetCurrentStepSize(double value)
        {
            m_stepsize = value;

            // Any change of step size invalidates the evenly spaced backward history, so the next
            // step must rebuild it.
            m_requireRestart = true;
        }

        /// <inheritdoc />
        public override void UpdateSavedDerivatives(double[] derivativeCorrections)
        {
            for (int i = 0; i < m_firstOrderDim; ++i)
            {
                // Corrections go only into the newest history column, index m_numCoef. The array
                // must hold at least m_firstOrderDim entries.
                m_derivArray[i][m_numCoef] = m_derivArray[i][m_numCoef] + derivativeCorrections[i];
            }
        }

        /// <summary>
        /// Sets the starting values for the dependent variable and independent variable
        /// of the system of ODEs, as well as resetting several variables used internally
        /// by the Gauss-Jackson algorithm.
        /// </summary>
        /// <param name="x">The starting time for the current segment of solution.</param>
        /// <param name="y">The starting position and velocity for the current segment.</param>
        public override void Initialize(
            double x,
            double[] y)
        {
            // This runs before the checks below, so the base state is updated even when they
            // throw.
            base.Initialize(x, y);

            if (SystemOfEquations == null)
            {
                throw new PropertyInvalidException("SystemOfEquations", PropertyInvalidException.PropertyCannotBeNull);
            }

            if (InitialStepSize <= 0.0)
            {
                throw new PropertyInvalidException("InitialStepSize", PropertyInvalidException.PropertyMustBePositive);
            }

            // This also sets m_requireRestart. StartIntegrator at the end of this method clears it
            // again.
            SetCurrentStepSize(InitialStepSize);

            // The starter runs at a fixed step equal to the current step. The history points then
            // lie exactly one step apart, as the coefficient tables require.
            m_singleStepIntegrator = new RungeKuttaFehlberg78Integrator(SystemOfEquations, CurrentStepSize);
            m_singleStepIntegrator.StepSizeBehavior = KindOfStepSize.Fixed;

            // There is one column per coefficient plus one for the newest value. With m_numCoef 10
            // this gives 11 columns, where index 10 is the newest and index 0 the oldest.
            m_derivArrayLength = m_numCoef + 1;

            m_secondOrderDim = SystemOfEquations.GetDimensionForOrder(2);
            // Rows below m_secondOrderDim carry both second- and first-order sums. The remaining
            // rows up to m_firstOrderDim carry only first-order ones.
            m_firstOrderDim = SystemOfEquations.GetDimensionForOrder(1) + m_secondOrderDim;

            List<int> firstOrderDepIndices = new List<int>();
            List<int> secondOrderDepIndices = new List<int>();
            int counter = 0;
            // Indices are handed out in the order of Orders from one counter, so the two index
            // lists never share a value. Any order other than 1 or 2 throws.
            for (int i = 0; i < SystemOfEquations.Orders.Length; ++i)
            {
                if (SystemOfEquations.Orders[i] == 1)
                {
                    firstOrderDepIndices.Add(counter++);
                }
                else if (SystemOfEquations.Orders[i] == 2)
                {
                    secondOrderDepIndices.Add(counter++);
                }
                else
                {
                    throw new InvalidOperationException(Foundation.CoreLocalization.DiffEqNotSecondOrder);
                }
            }
            m_firstOrderDependentIndices = firstOrderDepIndices.ToArray();
            m_secondOrderDependentIndices = secondOrderDepIndices.ToArray();

            // h squared scales all second-order sums and corrections. For example, a step of 60
            // gives 3600.
            m_stepSizeSq = CurrentStepSize * CurrentStepSize;

            m_newSecondDeps = new double[m_secondOrderDim];
            m_newFirstDeps = new double[m_firstOrderDim];
            m_predictedSecondDeps = new double[m_secondOrderDim];
            m_correctedSecondDeps = new double[m_secondOrderDim];
            m_predictedFirstDeps = new double[m_firstOrderDim];
            m_correctedFirstDeps = new double[m_firstOrderDim];
            m_curDeriv = new double[m_firstOrderDim];
            m_slowDeriv = new double[m_firstOrderDim];

            m_firstSums = new double[m_firstOrderDim];
            m_secondSums = new double[m_secondOrderDim];

            m_derivArray = new double[m_firstOrderDim][];
            m_firstSumsArray = new double[m_firstOrderDim][]; //sums of first order derivatives
            m_secondSumsArray = new double[m_secondOrderDim][];

            for (int i = 0; i < m_firstOrderDim; ++i)
            {
                m_derivArray[i] = new double[m_derivArrayLength];

                m_firstSumsArray[i] = new double[m_derivArrayLength];
                if (i < m_secondOrderDim)
                {
                    m_secondSumsArray[i] = new double[m_derivArrayLength];
                }
            }

            m_tolerances = new double[m_firstOrderDim];
            for (int i = 0; i < m_firstOrderDim; ++i)
            {
                // Every component gets the same bound, 1e-11 by default. It is compared against
                // the absolute change between corrector passes.
                m_tolerances[i] = m_relTolerance;
            }

            m_secondSumStepSqr = new double[m_secondOrderDim];
            m_firstSumStep = new double[m_firstOrderDim];
            m_tempSecondDeps = new double[m_secondOrderDim];
            m_tempFirstDeps = new double[m_firstOrderDim];

            StartIntegrator();
        }

        /// <inheritdoc />
        protected override void StartNextStep()
        {
            base.StartNextStep();

            // shift all of the values in the derivative arrays and the sum arrays over by one.
            // Effectively, we're inserting a new column of space in the arrays so we can
            // store the new derivative and sums for this step, and the new first derivative for
            // the previous step.

            for (int i = 1; i < m_derivArrayLength; ++i)
            {
                int iM1 = i - 1;
                for (int j = 0; j < m_firstOrderDim; ++j)
                {
                    // Column 0 is dropped and every other column moves one place toward it. Column
                    // m_numCoef is left to be overwritten.
                    m_derivArray[j][iM1] = m_derivArray[j][i];

                    m_firstSumsArray[j][iM1] = m_firstSumsArray[j][i];

                    if (j < m_secondOrderDim)
                    {
                        m_secondSumsArray[j][iM1] = m_secondSumsArray[j][i];
                    }
                }
            }

            // Only after a TakeStep does m_curDeriv hold the derivative evaluated at the end of
            // the previous step. That value becomes the newest history column.
            if (m_hasRun)
            {
                // if this isn't the first step, shift the sums and derivatives.
                for (int i = 0; i < m_firstOrderDim; ++i)
                {
                    m_derivArray[i][m_numCoef] = m_curDeriv[i];
                    // The first sum absorbs the new derivative before the second sum absorbs the
                    // updated first sum. Swapping these lines would lag the second sum by one
                    // step.
                    m_firstSums[i] += m_derivArray[i][m_numCoef];
                    m_firstSumsArray[i][m_numCoef] = m_firstSums[i];

                    if (i < m_secondOrderDim)
                    {
                        m_secondSums[i] += m_firstSums[i];
                        m_secondSumsArray[i][m_numCoef] = m_secondSums[i];
                    }
                }
            }
        }

        /// <inheritdoc />
        public override void Integrate()
        {
            Integrate(CurrentStepSize);
        }

        /// <inheritdoc />
        public override void Integrate(
            double stepSize)
        {
            StartNextStep();
            Reintegrate(stepSize);
        }

        /// <inheritdoc />
        public override void Reintegrate(
            double stepSize)
        {
            // The sizes must match exactly for the multistep path. Any other size goes through the
            // single-step integrator.
            if (stepSize == CurrentStepSize)
            {
                // History and sums are built for the direction they were started in, so a change
                // of direction rebuilds them, shifted as the first Integrate after Initialize does.
                if (m_requireRestart || m_historyDirection != Direction)
                {
                    StartIntegrator();
                    StartNextStep();
                }

                double step = (Direction == IntegrationSense.Increasing) ? stepSize : -stepSize;
                TakeStep(step);

                // It's important to avoid cumulative floating point errors, so compute the
                // final value directly from the initial value instead of just accumulating it
                // over and over.
                FinalIndependentVariableValue = InitialIndependentVariableValue + step;
            }
            else
            {
                ReintegrateSingleStep(stepSize);

                // If we change the step size, we must restart on the next step.
                m_requireRestart = true;
            }
        }

        /// <summary>
        /// Integrate using a different step size. This method uses the single step integrator
        /// so should only be used when changing the step size or starting/ending an integration.
        /// </summary>
        /// <param name="stepSize">The new step size.</param>
        private void ReintegrateSingleStep(double stepSize)
        {
            // The starter restarts from this step's start point, so its result does not depend on
            // where it was left.
            m_singleStepIntegrator.Initialize(InitialIndependentVariableValue, InitialDependentVariableValues);
            // The direction is copied because StartIntegrator leaves the starter pointing the
            // opposite way.
            m_singleStepIntegrator.Direction = Direction;
            m_singleStepIntegrator.Reintegrate(stepSize);

            FinalIndependentVariableValue = m_singleStepIntegrator.FinalIndependentVariableValue;
            Array.Copy(m_singleStepIntegrator.FinalDependentVariableValues, FinalDependentVariableValues, FinalDependentVariableValues.Length);
        }

        /// <summary>
        /// Take a step of the specified size.  Internal use only.
        /// </summary>
        /// <param name="step">The signed size of the step.</param>
        private void TakeStep(double step)
        {
            // This is set first so that the next StartNextStep extends the history with this
            // step's final derivative.
            m_hasRun = true;

            double nextIndependent = NextIndependent;

            // predictor
            int i, j;
            for (i = 0; i < m_firstOrderDim; ++i)
            {
                m_predictedFirstDeps[i] = 0.0;

                // The scaled sums are computed once per step and reused in every corrector pass.
                m_firstSumStep[i] = m_firstSums[i] * step;

                if (i < m_secondOrderDim)
                {
                    m_secondSumStepSqr[i] = m_secondSums[i] * m_stepSizeSq;
                    m_predictedSecondDeps[i] = 0.0;
                }

                // Index j=0 pairs with column m_numCoef-1, the newest derivative before this step.
                // The predictor never reads column m_numCoef.
                for (j = 0; j < m_numCoef; ++j)
                {
                    m_predictedFirstDeps[i] += m_derivArray[i][m_numCoef - j - 1] * s_predictorCoeffSingle[j];

                    if (i < m_secondOrderDim)
                    {
                        m_predictedSecondDeps[i] += m_derivArray[i][m_numCoef - j - 1] * s_predictorCoeffDouble[j];
                    }
                }

                m_predictedFirstDeps[i] *= step;
                // The predicted value is kept as the previous estimate for the first convergence
                // test.
                m_tempFirstDeps[i] = m_predictedFirstDeps[i];

                m_newFirstDeps[i] = m_predictedFirstDeps[i] + m_firstSumStep[i];

                if (i < m_secondOrderDim)
                {
                    m_predictedSecondDeps[i] *= m_stepSizeSq;
                    m_tempSecondDeps[i] = m_predictedSecondDeps[i];
                    m_newSecondDeps[i] = m_predictedSecondDeps[i] + m_secondSumStepSqr[i];
                }
            }

            // The independent variable is advanced once. Each pass then writes it back together
            // with the trial state so the derivative call sees a matching pair.
            nextIndependent += step;

            // simple corrector
            int iPass = 0;
            bool converged = false;

            // At most m_maxCorrectorIterations + 1 passes run, which is 11 with the defaults. The
            // loop exits early once no tested component changed by more than its tolerance.
            while (!converged && iPass <= m_maxCorrectorIterations)
            {
                NextIndependent = nextIndependent;
                SetNextDependents(m_newSecondDeps, m_newFirstDeps);

                if (m_correctorMode == GaussJacksonCorrectionMode.PseudoCorrection)
                {
                    GetDerivSecondOrder(NextIndependent, NextDependents, m_curDeriv);
                }
                else
                {
                    GetSlowDerivSecondOrder(NextIndependent, NextDependents, m_slowDeriv);
                    GetFullDerivSecondOrder(NextIndependent, NextDependents, m_slowDeriv, m_curDeriv);
                }

                for (i = 0; i < m_firstOrderDim; ++i)
                {
                    // The corrector is implicit. Column m_numCoef is overwritten with the
                    // derivative at the current trial point, and j=0 pairs with that column.
                    m_derivArray[i][m_numCoef] = m_curDeriv[i];

                    m_correctedFirstDeps[i] = 0.0;

                    if (i < m_secondOrderDim)
                    {
                        m_correctedSecondDeps[i] = 0.0;
                    }

                    for (j = 0; j < m_numCoef; ++j)
                    {
                        m_correctedFirstDeps[i] += m_derivArray[i][m_numCoef - j] * s_correctorCoeffSingle[j];

                        if (i < m_secondOrderDim)
                        {
                            m_correctedSecondDeps[i] += m_derivArray[i][m_numCoef - j] * s_correctorCoeffDouble[j];
                        }
                    }

                    m_correctedFirstDeps[i] *= step;
                    m_newFirstDeps[i] = m_correctedFirstDeps[i] + m_firstSumStep[i];

                    if (i < m_secondOrderDim)
                    {
                        m_correctedSecondDeps[i] *= m_stepSizeSq;
                        m_newSecondDeps[i] = m_correctedSecondDeps[i] + m_secondSumStepSqr[i];
                    }
                }

                ++iPass;
                converged = true;

                // Rows below m_secondOrderDim are tested only on their second-order value. Rows
                // from m_secondOrderDim up are tested on their first-order value.
                for (j = 0; j < m_secondOrderDim; ++j)
                {
                    if (Math.Abs(m_correctedSecondDeps[j] - m_tempSecondDeps[j]) > m_tolerances[j])
                    {
                        converged = false;
                    }
                }

                for (j = m_secondOrderDim; j < m_firstOrderDim; ++j)
                {
                    if (Math.Abs(m_correctedFirstDeps[j] - m_tempFirstDeps[j]) > m_tolerances[j])
                    {
                        converged = false;
                    }
                }

                if (converged == false)
                {
                    for (j = 0; j < m_secondOrderDim; ++j)
                    {
                        m_tempSecondDeps[j] = m_correctedSecondDeps[j];
                    }
                }
            }

            // The state is set from the last corrected values and the derivative is evaluated
            // there. m_curDeriv then matches the returned state when StartNextStep stores it.
            NextIndependent = nextIndependent;
            SetNextDependents(m_newSecondDeps, m_newFirstDeps);
            if (m_correctorMode == GaussJacksonCorrectionMode.SlowDerivatives && m_maxCorrectorIterations > 0)
            {
                GetFullDerivSecondOrder(NextIndependent, NextDependents, m_slowDeriv, m_curDeriv);
            }
            else
            {
                GetDerivSecondOrder(NextIndependent, NextDependents, m_curDeriv);
            }
        }

        /// <summary>
        /// Sets the sums to their values after backward integration
        /// </summary>
        private void InitSums(
            double step)
        {
            // The current final state is split into second- and first-order parts. The sums are
            // then solved so the corrector formula reproduces exactly these values.
            GetDependents(m_tempSecondDeps, m_tempFirstDeps);

            for (int i = 0; i < m_firstOrderDim; ++i)
            {
                // Solving y' = h(S1 + sum of C_j f) for S1 begins with y'/h. The coefficient terms
                // are subtracted next.
                m_firstSums[i] = m_tempFirstDeps[i] / step;

                if (i < m_secondOrderDim)
                {
                    // The second-order relation uses h squared in the same way: y = h^2(S2 + sum
                    // of D_j f).
                    m_secondSums[i] = m_tempSecondDeps[i] / m_stepSizeSq;
                }

                for (int j = 0; j < m_numCoef; ++j)
                {
                    m_firstSums[i] -= s_correctorCoeffSingle[j] * m_derivArray[i][m_numCoef - j];

                    if (i < m_secondOrderDim)
                    {
                        m_secondSums[i] -= s_correctorCoeffDouble[j] * m_derivArray[i][m_numCoef - j];
                    }
                }

                // The newest derivative is added back so the stored sum includes column m_numCoef,
                // matching how StartNextStep accumulates.
                m_firstSums[i] += m_derivArray[i][m_numCoef];

                if (i < m_secondOrderDim)
                {
                    // As in StartNextStep, the second sum includes the first sum that was just
                    // updated.
                    m_secondSums[i] += m_firstSums[i];
                }

                m_firstSumsArray[i][m_numCoef] = m_firstSums[i];

                if (i < m_secondOrderDim)
                {
                    m_secondSumsArray[i][m_numCoef] = m_secondSums[i];
                }

                // This walks backwards, undoing one accumulation per column. Column j of the first
                // sums is column j+1 minus the derivative at j+1. Column j of the second sums is
                // column j+1 minus the first sum at j+1.
                for (int j = m_numCoef - 1; j > -1; --j)
                {
                    // want m_firstSums[i - 1 ] = Sum_{k = 0 to m_numCoef - i} m_firstSums[k] = Sum_{k = 0 to m_numCoef - i + 1} m_firstSums[k] - m_firstSums[m_numCoef - i + 1]
                    m_firstSumsArray[i][j] = m_firstSumsArray[i][j + 1] - m_derivArray[i][j + 1];

                    if (i < m_secondOrderDim)
                    {
                        // want m_secondSums[i - 1] = Sum_{k = 0 to m_numCoef - i} m_secondSums[k] = Sum_{k = 0 to m_numCoef - i + 1} m_secondSums[k] + m_firstSums[m_numCoef - i + 1]
                        m_secondSumsArray[i][j] = m_secondSumsArray[i][j + 1] - m_firstSumsArray[i][j + 1];
                    }
                }
            }
        }

        /// <summary>
        /// Compute the initial values of the derivatives.
        /// </summary>
        private void StartIntegrator()
        {
            m_singleStepIntegrator.Initialize(InitialIndependentVariableValue, InitialDependentVariableValues);

            double step;
            // The starter runs against the requested direction, so the history lies behind the
            // start point. The step keeps the requested sign for InitSums.
            if (Direction == IntegrationSense.Increasing)
            {
                m_singleStepIntegrator.Direction = IntegrationSense.Decreasing;
                step = CurrentStepSize;
            }
            else
            {
                m_singleStepIntegrator.Direction = IntegrationSense.Increasing;
                step = -CurrentStepSize;
            }

            // we're going "backwards"
            int i = m_numCoef; // index of deriv array
            // This fills columns from m_numCoef, the start point, down to 0, which is m_numCoef
            // steps back. With the defaults that is 11 evaluations and 10 starter steps.
            while (i >= 0)
            {
                GetDerivSecondOrder(m_singleStepIntegrator.FinalIndependentVariableValue, m_singleStepIntegrator.FinalDependentVariableValues, m_curDeriv);
                for (int k = 0; k < m_firstOrderDim; ++k)
                {
                    m_derivArray[k][i] = m_curDeriv[k];
                }

                if (i > 0) //don't need to integrate the last time through
                {
                    m_singleStepIntegrator.Integrate(CurrentStepSize);
                }

                --i;
            }

            InitSums(step);
            m_historyDirection = Direction;

            // m_hasRun is cleared so the first StartNextStep after a restart does not push
            // m_curDeriv into the fresh history.
            m_requireRestart = false;
            m_hasRun = false;
        }

        /// <summary>
        /// Create the complete results vector for the current step.
        /// </summary>
        /// <param name="secondOrderDependents">The values for the second order
        /// dependent variables (can be derivatives) for the current step.</param>
        /// <param name="firstOrderDependents">The values for the first order
        /// dependent variables (can be derivatives) for the current step.</param>
        private void SetNextDependents(double[] secondOrderDependents, double[] firstOrderDependents)
        {
            // Second-order entries are written first, then first-order ones. The index lists come
            // from one counter, so no entry is written twice.
            for (int i = 0; i < m_secondOrderDependentIndices.Length; ++i)
            {
                FinalDependentVariableValues[m_secondOrderDependentIndices[i]] = secondOrderDependents[i];
            }
            for (int i = 0; i < m_firstOrderDependentIndices.Length; ++i)
            {
                FinalDependentVariableValues[m_firstOrderDependentIndices[i]] = firstOrderDependents[i];
            }
        }

        /// <summary>
        /// Sort the dependent variables used internally by the Gauss-Jackson algorithm into
        /// two lists: one for second order dependent variables, one for first order dependent
        /// variables (in this case, derivatives of the second order variables).
        /// </summary>
        /// <param name="secondOrderDeps">The array into which to place the second-order 
        /// dependent variables.</param>
        /// <param name="firstOrderDeps">The array into which to place the first-order
        /// dependent variables</param>
        private void GetDependents(double[] secondOrderDeps, double[] firstOrderDeps)
        {
            for (int i = 0; i < m_secondOrderDependentIndices.Length; ++i)
            {
                secondOrderDeps[i] = FinalDependentVariableValues[m_secondOrderDependentIndices[i]];
            }
            for (int i = 0; i < m_firstOrderDependentIndices.Length; ++i)
            {
                firstOrderDeps[i] = FinalDependentVariableValues[m_firstOrderDependentIndices[i]];
            }
        }

        /// <summary>
        /// Gets the derivatives of the secondOrderDependent variables.
        /// Note that we do NOT take derivatives of first-order dependent
        /// variables since those are already derivatives.
        /// </summary>
        /// <param name="independent">The current value of the independent variable.</param>
        /// <param name="dependent">The current value of the dependent variable.</param>
        /// <param name="result">An array to hold the derivative of the second-order
        /// dependent variables</param>
        private void GetDerivSecondOrder(double independent, double[] dependent, double[] result)
        {
            // A new array sized to the full state is made on every call. Only the entries at
            // first-order indices are kept.
            double[] temp = new double[dependent.Length];
            SystemOfEquations.ComputeDerivatives(independent, dependent, temp);
            for (int i = 0; i < m_firstOrderDependentIndices.Length; ++i)
            {
                result[i] = temp[m_firstOrderDependentIndices[i]];
            }
        }

        /// <summary>
        /// Gets the full second-order derivatives, taking into account the given
        /// slow derivatives.
        /// </summary>
        /// <param name="independent">The current value of the independent variable.</param>
        /// <param name="dependent">The current value of the dependent variable.</param>
        /// <param name="slowDeriv">The current value of the slow derivatives.</param>
        /// <param name="result">An array to hold the derivative of the second-order
        /// dependent variables</param>
        private void GetFullDerivSecondOrder(double independent, double[] dependent, double[] slowDeriv, double[] result)
        {
            double[] temp = new double[dependent.Length];
            SystemOfEquations.AddDerivatives(independent, dependent, DerivativeMode.PrincipalEvaluation, temp);
            for (int i = 0; i < m_firstOrderDependentIndices.Length; ++i)
            {
                result[i] = temp[m_firstOrderDependentIndices[i]] + slowDeriv[i];
            }
        }

        /// <summary>
        /// Gets the slow (perturbation) part of the second-order derivatives.
        /// </summary>
        /// <param name="independent">The current value of the independent variable.</param>
        /// <param name="dependent">The current value of the dependent variable.</param>
        /// <param name="slowDeriv">An array to hold the derivative of the second-order
        /// dependent variables</param>
        private void GetSlowDerivSecondOrder(double independent, double[] dependent, double[] slowDeriv)
        {
            double[] temp = new double[dependent.Length];
            SystemOfEquations.AddDerivatives(independent, dependent, DerivativeMode.PerturbationEvaluation, temp);
            for (int i = 0; i < m_firstOrderDependentIndices.Length; ++i)
            {
                slowDeriv[i] = temp[m_firstOrderDependentIndices[i]];
            }
        }

        #region Variables

        int m_firstOrderDim;
        int m_secondOrderDim;
        int m_derivArrayLength;
        double m_stepSizeSq;
        double[] m_newSecondDeps;
        double[] m_newFirstDeps;
        double[] m_predictedSecondDeps;
        double[] m_predictedFirstDeps;
        double[] m_correctedSecondDeps;
        double[] m_correctedFirstDeps;
        double[] m_curDeriv;
        double[] m_slowDeriv;
        double[] m_firstSums;
        double[] m_secondSums;
        double[] m_tolerances;
        double[] m_secondSumStepSqr;
        double[] m_firstSumStep;
        double[] m_tempSecondDeps;
        double[] m_tempFirstDeps;
        int[] m_secondOrderDependentIndices;
        int[] m_firstOrderDependentIndices;
        double[][] m_firstSumsArray;
        double[][] m_secondSumsArray;
        double[][] m_derivArray;
        /// <summary>
        /// The default limit of 10 allows up to 11 corrector passes per step.
        /// </summary>
        int m_maxCorrectorIterations = 10;
        double m_relTolerance = 1.0e-11;
        double m_stepsize;
        GaussJacksonCorrectionMode m_correctorMode = GaussJacksonCorrectionMode.PseudoCorrection;
        /// <summary>
        /// Each coefficient table below holds exactly 10 entries, so m_numCoef must not exceed 10.
        /// </summary>
        int m_numCoef = 10;
        bool m_requireRestart;
        bool m_hasRun;
        IntegrationSense m_historyDirection;
        RungeKuttaFehlberg78Integrator m_singleStepIntegrator;

        /// <summary>
        /// The predictor tables pair entry j with history column m_numCoef-j-1. The corrector
        /// tables pair entry j with column m_numCoef-j.
        /// </summary>
        private static readonly double[] s_predictorCoeffDouble =
            {
            7.09333000140291800e-1,
            -2.94977592767957340,
            7.5653656355218860,
            -1.29585332742103570e1,
            1.53441157607824280e1,
            -1.26715074479918230e1,
            7.19372036335578000,
            -2.6843819394340227,
            5.9423772697210200e-1,
            -5.9240564123376624e-2
        };
        private static readonly double[] s_correctorCoeffDouble =
            {
            5.9240564123376624E-2,
            1.1692735890652557E-1,
            -2.8395054212762544E-1,
            4.564979407166907E-1,
            -5.180148083012667E-1,
            4.1549360169151833E-1,
            -2.3098898208273208E-1,
            8.485266855058522E-2,
            -1.8556553882074715E-2,
            1.8320857383357383E-3
        };
        private static readonly double[] s_predictorCoeffSingle =
            {
            3.45198840045630000,
            -1.3816837265262000e1,
            3.54336533489660000e1,
            -6.08353967251880000e1,
            7.21837392401190000e1,
            -5.97076813146340000e1,
            3.39395391414140000e1,
            -1.2677497043851000e1,
            2.80868181442400000,
            -2.8018959644394000e-1
        };
        private static readonly double[] s_correctorCoeffSingle =
            {
            2.80189596443940000e-1,
            6.50092436016920000e-1,
            -1.2083054252846000,
            1.81090177569340000,
            -1.9955814719617000,
            1.57596093624740000,
            -8.678660614077300e-1,
            3.1678756814173000e-1,
            -6.8965203874058000e-2,
            6.7858499846347000e-3
        };

        #endregion

    }
}
