using System;

using VALLELOR.Foundation.NumericalMethods.Advanced;
using VALLELOR.Foundation.Infrastructure;

namespace VALLELOR.Foundation.NumericalMethods
{
	/// <summary>
	/// A Bulirsch-Stoer numerical integrator.
	/// </summary>
	/// <remarks>
	/// <para>
	/// Once you have a BulirschStoerIntegrator instance, you can investigate and adjust several options, including tolerance, safety factors, and sequence of subdivisions used.
	/// </para>
	/// 
	/// <para>Acknowledgements</para>
	/// 
	/// <para>VALLELOR's Bulirsch-Stoer implementation is drawn from the following book:</para>
	/// 
	/// <blockquote>
	/// William H. Press, Saul A. Teukolsky, William T. Vetterling, and Brian P. Flannery, Numerical Recipes in C (Second Edition), Cambridge: Cambridge University Press, 1988, 2002.
	/// </blockquote>
	/// 
	/// <para>Considering Constraints and Discontinuities</para>
	/// 
	/// <para>Numerical integration relies on the dependent variable derivatives function to be well-behaved. If the function changes during the integrated path, for example on reaching a constraint, then numerical integration can behave quite badly. For that reason, VALLELOR recommend keeping the dependent variable derivatives function simple, and (where necessary) handling constraints, discontinuities, and other non-smooth behaviour out of band to the integrator.</para>
	/// 
	/// <para>Known Issues</para>
	/// 
	/// <para>There is no technique for handling dependent variables whose magnitude differs greatly. For example, if dependent variable #1 has values around 3 and
	/// dependent variable #2 has values around 1e-3, the integrator will try to step both dependent variables to achieve the same (relative) accuracy, even though such action for dependent variable #2 is overkill.</para>
	/// </remarks>
	public class BulirschStoerIntegrator : AdaptiveNumericalIntegrator
	{
		/// <summary>The safety factor used to determine the step size for the next iteration.</summary>
		private double m_SAFE1 = 0.25;
		/// <summary>The second safety factor used to determine the next iteration with the required accuracy.</summary>
		private double m_SAFE2 = 0.7;
		/// <summary>The maximum step factor.</summary>
		private double m_STEPMAXFAC = 1E-5;
		/// <summary>The minimum step factor.</summary>
		private double m_STEPMINFAC = 0.7;
		/// <summary>The factor by which the step size may increase.</summary>
		private double m_INCREASEMAX = 0.1;

		/// <summary>The relative tolerance on error when determining the step size.</summary>
		private double m_rtol = 1E-7;
		/// <summary>The absolute tolerance on error when determining the step size.</summary>
		private double m_atol = 1.0E-13;

		/// <summary>A matrix of stepping ratios.</summary>
		private double[][] m_alpha;
		/// <summary>An error matrix.</summary>
		private double[] m_err;
		/// <summary>The extrapolation tableau.</summary>
		private double[][] m_d;
		/// <summary>The extrapolation tableau.</summary>
		private double[] m_c;
		/// <summary>The stepping ratio at each extrapolation level.</summary>
		private double[] m_points;
		/// <summary>The optimal step size at each extrapolation level.</summary>
		private double[] m_hopt;
		/// <summary>A vector proposed at each extrapolation level.</summary>
		private double[] m_yseq;
		/// <summary>A vector used in for checking the convergence of the extrapolation.</summary>
		private double[] m_ymid;
		/// <summary>Scale.</summary>
		private double[] m_scale;
		/// <summary>Work</summary>
		private double[] m_work;
		/// <summary>The number of subdivisions for each iteration.</summary>
		private int[] m_nseq;
		/// <summary>The number of function evaluations.</summary>
		private double[] m_numFuncEval;


		/// <summary>The optimum extrapolation level for convergence.</summary>
		private int m_kOpt;
		/// <summary>The target extrapolation level for convergence.</summary>
		private int m_kTarg;
		/// <summary>The final extrapolation level for convergence.</summary>
		private int m_kUsed;

		/// <summary>Dependent variables first derivatives.</summary>
		private double[] m_dydx;
		/// <summary>The new dependent variable values.</summary>
		private double[] m_y;
		/// <summary>The error in the extrapolation.</summary>
		private double[] m_extrapError;

		/// <summary>Indicates whether this is the first step on the path or not.</summary>
		private bool m_isFirstStep;
		/// <summary>Indicates whether or not to fix the step size.</summary>
		private bool m_fixStepSize;

		/// <summary>Indicates whether the most recent integration was rejected (the last step failed to meet the tolerance requirements)</summary>
		private bool m_wasRejected;

		/// <summary>The next step size.</summary>
		private double m_hnew;

		/// <summary>
		/// Assigns or retrieves error tolerance value.
		/// </summary>
		public double Tolerance
		{
			// Only the absolute tolerance m_atol is exposed. The relative tolerance stays at 1E-7.
			// Initialize builds the alpha table from m_atol, so a change takes full effect only
			// after the next Initialize.
			set { m_atol = value; }
			get { return m_atol; }
		}

		/// <summary>
		/// Assigns or retrieves first safety factor value.
		/// </summary>
		public double SafetyFactorOne
		{
			// Also used in Initialize to build the alpha table, and in Reintegrate to divide the
			// endpoint error.
			set { m_SAFE1 = value; }
			get { return m_SAFE1; }
		}

		/// <summary>
		/// Assigns or retrieves the second safety factor value.
		/// </summary>
		public double SafetyFactorTwo
		{
			set { m_SAFE2 = value; }
			get { return m_SAFE2; }
		}

		/// <summary>The IMAXX value (based on the number of subdivisions).</summary>
		private int IMAXX
		{
			// With the default sequence {2, 4, 6, 8, 10}, IMAXX is 5 and KMAXX is 4.
			get { return m_nseq.Length; }
		}
		/// <summary>The KMAXX value (based on the number of subdivisions).</summary>
		private int KMAXX
		{
			get { return m_nseq.Length - 1; }
		}

		/// <summary>
		/// Assigns or retrieves number of steps
		/// 
		/// SequenceValues are the Romberg sequence values.
		/// </summary>
		public int[] Subdivisions
		{
			// The array is stored by reference. The work arrays are sized from it in Initialize,
			// so call Initialize again after changing it. Entries must be distinct, or the
			// extrapolation divides by zero. Reintegrate indexes m_alpha with m_kOpt, which starts
			// at 2, so the sequence needs at least three entries.
			set { m_nseq = value; }
			get { return m_nseq; }
		}

		/// <summary>
		/// Gets the last number of subdivisions used in the last integration.
		/// </summary>
		public int LastNumberOfSubdivisionsUsed
		{
			// Valid only after Reintegrate has run, because m_kUsed is a 1-based level. If no
			// level converged, m_kUsed is KMAXX + 1, which gives the last entry (10 by default).
			get { return m_nseq[m_kUsed - 1]; }
		}

		/// <summary>
		/// A default VALLELOR Bulirsch-Stoer numerical integrator constructor.
		/// </summary>
		/// <remarks>Once constructed, assign the SystemOfEquations to integrate.</remarks>
		public BulirschStoerIntegrator()
		{
			// Substep counts for the successive extrapolation levels. Level k uses entry k - 1.
			Subdivisions = new int[] { 2, 4, 6, 8, 10 };

            // These bounds are applied by BoundAndTruncateStepSize and by the minimum-step check
            // in Reintegrate.
            MinimumStepSize = 1.0E-5;
            MaximumStepSize = 86400.0;
		}

		/// <summary>
		/// Constructs a new BulirschStoerIntegrator instance and assigns the system to be integrated.
		/// </summary>
		/// <param name="system">The dependent variable derivatives.</param>
		public BulirschStoerIntegrator(DependentVariableDerivatives system)
			: this()
		{
			SystemOfEquations = system;
		}

        /// <summary>
        /// Initializes a new instance of the
        /// <see cref="BulirschStoerIntegrator"/> class as a copy of an existing instance.
        /// </summary>
        /// <param name="existingInstance">The instance to copy.</param>
        /// <param name="context">Any objects that have already been cloned for copying.</param>
        protected BulirschStoerIntegrator(
            BulirschStoerIntegrator existingInstance, Infrastructure.CopyContext context)
            : base(existingInstance, context)
        {
            if (existingInstance.m_alpha != null)
            {
                // Clone on a jagged array copies only the outer array. Each row is cloned
                // separately so the copy does not share tableau rows with the original.
                this.m_alpha = (double[][])existingInstance.m_alpha.Clone();
                for (int i = 0; i < this.m_alpha.Length; ++i)
                    if (existingInstance.m_alpha[i] != null)
                        this.m_alpha[i] = (double[])existingInstance.m_alpha[i].Clone();
            }
            if (existingInstance.m_d != null)
            {
                this.m_d = (double[][])existingInstance.m_d.Clone();
                for (int i = 0; i < this.m_d.Length; ++i)
                    if (existingInstance.m_d[i] != null)
                        this.m_d[i] = (double[])existingInstance.m_d[i].Clone();
            }
            this.m_atol = existingInstance.m_atol;
            if (existingInstance.m_c != null)
                this.m_c = (double[])existingInstance.m_c.Clone();
            if (existingInstance.m_dydx != null)
                this.m_dydx = (double[])existingInstance.m_dydx.Clone();
            if (existingInstance.m_err != null)
                this.m_err = (double[])existingInstance.m_err.Clone();
            if (existingInstance.m_extrapError != null)
                this.m_extrapError = (double[])existingInstance.m_extrapError.Clone();
            this.m_fixStepSize = existingInstance.m_fixStepSize;
            this.m_isFirstStep = existingInstance.m_isFirstStep;
            this.m_kOpt = existingInstance.m_kOpt;
            this.m_kTarg = existingInstance.m_kTarg;
            this.m_kUsed = existingInstance.m_kUsed;
            // Cloned without a null check, so a null Subdivisions array throws here.
            this.m_nseq = (int[])existingInstance.m_nseq.Clone();
            if (existingInstance.m_numFuncEval != null)
                this.m_numFuncEval = (double[])existingInstance.m_numFuncEval.Clone();
            if (existingInstance.m_points != null)
                this.m_points = (double[])existingInstance.m_points.Clone();
            this.m_rtol = existingInstance.m_rtol;
            this.m_SAFE1 = existingInstance.m_SAFE1;
            this.m_SAFE2 = existingInstance.m_SAFE2;
            this.m_STEPMAXFAC = existingInstance.m_STEPMAXFAC;
            this.m_STEPMINFAC = existingInstance.m_STEPMINFAC;
            this.m_INCREASEMAX = existingInstance.m_INCREASEMAX;
            if (existingInstance.m_hopt != null)
                this.m_hopt = (double[])existingInstance.m_hopt.Clone();
            if (existingInstance.m_yseq != null)
                this.m_yseq = (double[])existingInstance.m_yseq.Clone();
            if (existingInstance.m_ymid != null)
                this.m_ymid = (double[])existingInstance.m_ymid.Clone();
            if (existingInstance.m_scale != null)
                this.m_scale = (double[])existingInstance.m_scale.Clone();
            if (existingInstance.m_work != null)
                this.m_work = (double[])existingInstance.m_work.Clone();
            this.m_hnew = existingInstance.m_hnew;
        }

        /// <summary>
        /// Creates a copy of this instance with respect to the specified context.
        /// </summary>
        /// <param name="context">Any objects that have already been cloned for copying.</param>
        /// <returns>A copy of this instance.</returns>
        public override object Clone(Infrastructure.CopyContext context)
        {
            return new BulirschStoerIntegrator(this, context);
        }

		/// <summary>
		/// Initialize the current step at the specified simulation dimension with
		/// the given dependent variables.
		/// </summary>
		/// <param name='x'>The simulation parameter.</param>
		/// <param name='y'>The dependent variables.</param>
		public override void Initialize(double x, double[] y)
		{
			// Runs first because every array below is sized by Dimension.
			base.Initialize(x, y);

			// For the end point of every trip.
			m_numFuncEval = new double[IMAXX];
			// Cumulative derivative evaluations up to each level. Defaults give 3, 7, 13, 21, 31.
			m_numFuncEval[0] = (m_nseq[0] + 1);
			for (int j = 0; j < KMAXX; j++)
			{
				m_numFuncEval[j + 1] = m_numFuncEval[j] + m_nseq[j + 1];
			}
			m_points = new double[IMAXX];
			m_c = new double[Dimension];
			m_d = new double[Dimension][];
			for (int i = 0; i < Dimension; i++)
			{
				m_d[i] = new double[IMAXX];
			}
			// m_err and m_alpha are indexed from 1. Slot 0 is never read.
			m_err = new double[KMAXX + 1];
			m_alpha = new double[KMAXX + 1][];
			for (int k = 0; k <= KMAXX; ++k)
			{
				m_alpha[k] = new double[KMAXX + 1];
			}

			/*
			 * Calculate alpha using recommendation of Ernst Haier and Gerhard Wanner
			 * in Solving Ordinary Differential Equations II.
			 */
			double assumedConvergenceOrderOfMethod = m_atol * m_SAFE1;
			// Example with defaults, k = 1 and iq = 2: the power is (7 - 13) / (14 * 3) = -1/7.
			// The base is 1E-13 * 0.25 = 2.5E-14, so alpha[1][2] is about 88.
			for (int iq = 2; iq <= KMAXX; ++iq)
			{
				for (int k = 1; k < iq; k++)
				{
					double power = (m_numFuncEval[k] - m_numFuncEval[iq])
						/ ((m_numFuncEval[iq] + 1) * (2 * k + 1));
					m_alpha[k][iq] = Math.Pow(assumedConvergenceOrderOfMethod, power);
				}
			}
			// Raises the optimal level while the next level's work is at most this level's work
			// times alpha. With defaults, 13 <= 7 * 88 and 21 <= 13 * 9.8, so m_kOpt ends at
			// KMAXX = 4.
			m_kOpt = 2;
			while (m_kOpt < KMAXX && m_numFuncEval[m_kOpt] <= m_numFuncEval[m_kOpt - 1] * m_alpha[m_kOpt - 1][m_kOpt])
			{
				m_kOpt++;
			}
			m_kTarg = m_kOpt;

			this.m_extrapError = new double[Dimension];
			// Resetting these flags makes the next Reintegrate use the first-step convergence
			// rule.
			m_isFirstStep = true;
			m_fixStepSize = false;
			m_wasRejected = false;

			m_hopt = new double[IMAXX];

			m_yseq = new double[Dimension];
			m_ymid = new double[Dimension];
			m_scale = new double[Dimension];
			m_work = new double[IMAXX];
			m_dydx = new double[Dimension];
		}

		/// <summary>
		/// Checks acceptability of current step.
		/// </summary>
		/// <returns>True if the integration needs to be rerun with a new step size, false otherwise.</returns>
		/// <remarks>
		/// AdaptStep is called after the derivative functions, values, and step size have been recorded for the
		/// current step.<p/>
		///
		/// If the integration is judged unacceptable by the modified midpoint method, the return value is true. The
		/// NumericalIntegrator called then needs to recall AdaptStep with a separate (smaller) step size and the integrator
		/// may do so if it can return false.<p/>
		///
		/// If the integration is acceptable, the return value is false. The NumericalIntegrator will then increment to the
		/// next step in the iteration and will call AdaptStep to evaluate the step size to try out on that step.
		/// </remarks>
		public override bool AdaptStep()
		{
			// Computes nothing itself. It applies the size chosen by the last Reintegrate and
			// returns that call's rejection flag, so it must follow Reintegrate.
			SetCurrentStepSize(m_hnew);
			return m_wasRejected;
		}

		/// <summary>
		/// Perform the integration process with the specified step size.
		/// </summary>
		/// <param name='stepSize'>The size of the integration step to use.</param>
		/// <remarks>
		/// This implementation of Reintegrate supports adjusting the step size on the
		/// following call to AdaptStep.
		/// </remarks>
		public override void Reintegrate(double stepSize)
		{
			double stepScale = 1.0;

			double htry = stepSize;

			// m_hnew holds only the magnitude. The sign comes from Direction unless the step size
			// is fixed, in which case htry keeps the caller's sign.
			m_hnew = Math.Abs(htry);
			if (!m_fixStepSize)
			{
				htry = (Direction == IntegrationSense.Forward) ? m_hnew : -m_hnew;
			}

			m_wasRejected = false;

			// Declared outside the loop so its final value records the level used (m_kUsed).
			int iq = 1;
			for (; iq < KMAXX + 1; ++iq)
			{
				//
				// Bulirsch-Stoer integration for output from current start point
				//
				ModifiedMidpointIntegration(this.InitialDependentVariableValues, htry, iq, m_yseq);

				if (iq == 1)
				{
					// Assume the first estimate to be good.
					m_y = m_yseq;
				}

				PolynomialExtrapolation(iq, htry, m_yseq);

				if (iq != 1)
				{
					// Evaluate error and find error of next lower order in order to
					// ascertain the optimum step-size
					double endpointError = 0.0;
					for (int iy = 0; iy < Dimension; iy++)
					{
						// Largest component error times m_rtol, divided by m_atol. For example,
						// 1E-6 * 1E-7 / 1E-13 = 1.0, which is not below 1, so that step has not
						// converged.
						endpointError = Math.Max(endpointError, Math.Abs(m_extrapError[iy] * m_rtol));
					}
					endpointError /= m_atol;

					int l = iq - 1;
					double power = 1.0 / (2 * l + 1);
					// For example, with an endpoint error of 0.5 at l = 1: (0.5 / 0.25)^(1/3) is
					// about 1.26.
					m_err[l] = Math.Pow(endpointError / m_SAFE1, power);

					// Convergence is tested only from row m_kOpt - 1 onward, or at every row on
					// the first step.
					if (iq >= m_kOpt - 1 || m_isFirstStep)
					{
						/*
						 * In order to avoid possible unnecessary repetition of the step,
						 * convergence is assumed in two rows before the "optimal" row.
						 * This is based on the experience of Deuflhard.
						 */
						if (endpointError < 1.0)
						{
							// If we converged, stop here.
							m_wasRejected = false;

							// Find the optimal extrapolation.
							double work = double.MaxValue;
							// Each err is floored at m_INCREASEMAX (0.1), so scale is at least 0.1
							// and the step grows at most tenfold.
							double scale = 0.0;
							// Picks the level with the least error-weighted work. The first ratio
							// always beats double.MaxValue.
							for (int iee = 1; iee <= l; iee++)
							{
								double err = Math.Max(m_err[iee], m_INCREASEMAX);
								double ratio = err * m_numFuncEval[iee];
								if (ratio < work)
								{
									scale = err;
									work = ratio;
									m_kOpt = iee + 1;
								}
							}
							double hnewTmp = m_hnew;
							m_hnew /= scale;
							if (m_kOpt >= iq
								&& m_kOpt != m_kTarg
								&& !m_wasRejected)
							{
								// Check if extrapolating would've been better.
								double redOfWork = Math.Max(scale / m_alpha[m_kOpt - 1][m_kOpt], m_INCREASEMAX);
								if (m_numFuncEval[m_kOpt] * redOfWork <= work)
								{
									m_hnew = hnewTmp / redOfWork;
									m_kOpt++;
								}
							}

							// If we converged, make sure the step size is within bounds.
							m_hnew = BoundAndTruncateStepSize(m_hnew);
							// Leaves iq at the converged level.
							break;
						}
						else if (!m_fixStepSize && Math.Abs(m_hnew) > MinimumStepSize)
						{
							/*
							 * If we didn't converge, and we're not pointed at the minimum
							 * step size, then make an educated guess on a better step size.
							 */
							if (iq == m_kTarg || iq == m_kOpt + 1)
							{
								// Each rejection branch sets a shrink factor. All of them are
								// clamped below.
								stepScale = m_SAFE2 / m_err[l];
								m_wasRejected = true;
								break;
							}
							else if (iq == m_kOpt && m_alpha[m_kOpt - 1][m_kOpt] < m_err[l])
							{
								stepScale = 1.0 / m_err[l];
								m_wasRejected = true;
								break;
							}
							else if (m_kOpt == m_kTarg && m_alpha[l][m_kTarg - 1] < m_err[l])
							{
								stepScale = m_alpha[l][m_kTarg - 1] * m_SAFE2 / m_err[l];
								m_wasRejected = true;
								break;
							}
							else if (m_alpha[l][m_kOpt] < m_err[l])
							{
								stepScale = m_alpha[l][m_kOpt - 1] / m_err[l];
								m_wasRejected = true;
								break;
							}
						}
					}
					else
					{
						// Rows below m_kOpt - 1 never reject.
						if (iq == m_kTarg)
						{
							m_wasRejected = false;
						}
					}
				}
			}

			if (m_wasRejected)
			{
				// The factor is capped at m_STEPMINFAC (0.7) and floored at m_STEPMAXFAC (1E-5).
				// For example, 0.9 becomes 0.7, while 0.02 is kept.
				stepScale = Math.Min(stepScale, m_STEPMINFAC);
				stepScale = Math.Max(stepScale, m_STEPMAXFAC);
				m_hnew *= stepScale;
				// Chop down if we need to.
				m_hnew = BoundAndTruncateStepSize(m_hnew);
			}

			m_kUsed = iq;
			// Final values are written even when the step is rejected. The caller must check
			// AdaptStep before advancing.
			FinalIndependentVariableValue = InitialIndependentVariableValue + htry;
			Array.Copy(m_y, this.FinalDependentVariableValues, Dimension);

			// Flag that we are no longer on the first step.
			m_isFirstStep = false;
		}

		/// <summary>
		/// Called by Integrate after the step size has been determined but before OnStep is called.
		/// </summary>
		/// <remarks>Perform any per-step initialization for your integrator here.</remarks>
		protected override void StartNextStep()
		{
			// Promotes the accepted end point to the new start. m_dydx must be recomputed here
			// because every midpoint pass in this step starts from it.
			InitialIndependentVariableValue = FinalIndependentVariableValue;
			Array.Copy(FinalDependentVariableValues, InitialDependentVariableValues, Dimension);

			SystemOfEquations.ComputeDerivatives(InitialIndependentVariableValue,
				InitialDependentVariableValues, m_dydx);

			// for re-integration based on step failure.
			m_fixStepSize = false;
			m_work[0] = 0.0;
			m_wasRejected = false;
		}

		/// <summary>
		/// Performs a modified midpoint method of integration from a starting point.
		/// </summary>
		/// <param name="y">The starting point.</param>
		/// <param name="htot">The step size.</param>
		/// <param name="k">What subdivision number we're on in the larger integration (we can't use all
		/// subdivisions at once). This value indicates how many are being used).</param>
		/// <param name="yend">The dependent variables at the next step.</param>
		private void ModifiedMidpointIntegration(double[] y, double htot, int k, double[] yend)
		{
			double[] depVarsZero = new double[Dimension];
			double[] depVarsTwo = new double[Dimension];
			// For example, htot = 60 at k = 2 gives 4 substeps of 15.
			int numSubdivisions = m_nseq[k - 1];
			double h = htot / numSubdivisions;

			for (int i = 0; i < Dimension; i++)
			{
				// Storage of the two starting points.
				depVarsZero[i] = y[i];
				// The first substep is an Euler step using the start derivative from
				// StartNextStep.
				depVarsTwo[i] = y[i] + h * m_dydx[i];
			}

			//
			// Midpoint approximation method
			//

			double independentParameter = InitialIndependentVariableValue + h;
			// yend serves as derivative scratch until the final smoothing loop overwrites it.
			SystemOfEquations.ComputeDerivatives(independentParameter, depVarsTwo, yend);

			double h2 = 2.0 * h;
			// Leapfrog step: z[n+1] = z[n-1] + 2h * f(z[n]).
			for (int n = 1; n < numSubdivisions; ++n)
			{
				// Perform the approximation.
				for (int i = 0; i < Dimension; i++)
				{
					double yTmp = depVarsZero[i] + h2 * yend[i];
					depVarsZero[i] = depVarsTwo[i];
					depVarsTwo[i] = yTmp;
				}
				independentParameter += h;
				// Derivative for next step.
				SystemOfEquations.ComputeDerivatives(independentParameter, depVarsTwo, yend);
			}

			// Last step: Smoothing at the end point.
			for (int i = 0; i < Dimension; i++)
			{
				// The end value is 0.5 * (z[n-1] + z[n] + h * f(z[n])).
				yend[i] = 0.5 * (depVarsZero[i] + depVarsTwo[i] + h * yend[i]);
			}
		}

		/// <summary>
		/// Performs polynomial extrapolation.
		/// </summary>
		/// <param name="iEst">The current level of subdivisions.</param>
		/// <param name="h">The step size.</param>
		/// <param name="depVarsEst">The approximation of the dependent variable values at the end of the step.</param>
		/// <remarks>
		/// The tableau is updated during every step. This is done via successive
		/// rows from top to bottom, using all columns from left to right.
		/// </remarks>
		private void PolynomialExtrapolation(int iEst, double h, double[] depVarsEst)
		{
            // The extrapolation variable is the squared substep size. For example, 60 / 4 = 15
            // gives 225.
            double hIest = h / m_nseq[iEst - 1];

            hIest *= hIest;
			// m_points is indexed from 1, matching the level numbers.
			m_points[iEst] = hIest;

			for (int i = 0; i < Dimension; i++)
			{
				// At level 1 this estimate is returned unchanged, and m_extrapError holds the
				// estimate itself rather than an error. Reintegrate reads the error only from
				// level 2 on.
				m_extrapError[i] = m_y[i] = depVarsEst[i];
			}

			if (iEst == 1)
			{
				for (int i = 0; i < Dimension; i++)
				{
					m_d[i][1] = depVarsEst[i];
				}
				return;
			}

			for (int i = 0; i < Dimension; i++)
			{
				m_c[i] = depVarsEst[i];
			}

			//
			// The entries are computed in order along the subdiagonals.
			//
			for (int k = 1; k < iEst; k++)
			{
				// Repeated substep counts make this denominator zero.
				double delta = 1.0 / (m_points[iEst - k] - hIest);
				double deltm1 = hIest * delta;
				double deltr = m_points[iEst - k] * delta;

				for (int i = 0; i < Dimension; i++)
				{
					double tmp = m_d[i][k];
					m_d[i][k] = m_extrapError[i];
					delta = m_c[i] - tmp;
					m_extrapError[i] = deltm1 * delta;
					m_c[i] = deltr * delta;
					// m_y accumulates every correction. The last correction stays in m_extrapError
					// as the error estimate.
					m_y[i] += m_extrapError[i];
				}
			}
			for (int i = 0; i < Dimension; i++)
			{
				m_d[i][iEst] = m_extrapError[i];
			}
		}
	}
}
