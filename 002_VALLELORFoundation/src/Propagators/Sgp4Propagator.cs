using System;
using System.Collections.Generic;

using VALLELOR.Foundation.Time;
using VALLELOR.Foundation.Coordinates;
using VALLELOR.Foundation.Geometry;
using VALLELOR.Foundation.Celestial;
using VALLELOR.Foundation.Infrastructure;

namespace VALLELOR.Foundation.Propagators
{
    /// <summary>
    /// Propagator class which implements a port of the NORAD SGP4 algorithm.
    /// </summary>
    /// <remarks>
    /// SGP4 propagates the general perturbations orbits generated
    /// by NORAD, typically distributed in Two-Line Element
    /// format.
    /// </remarks>
    /// <seealso cref="Sgp4Elements"/>
    public class Sgp4Propagator : CartesianOnePointPropagator
    {
        /// <summary>
        /// Configuration class for ephemeris based observations which can be used to compute Sgp4 GP data.
        /// </summary>
        public class Sgp4EstimationInput
        {
            /// <summary>
            /// Gets/sets the requested <see cref="Sgp4Elements.Epoch"/> which will be used to estimate <see cref="Sgp4Elements"/>.
            /// </summary>
            public JulianDate OutputEpoch { get; set; }

            /// <summary>
            /// Gets/sets the maximum number of iterations to be done before the algorithm gives up reducing errors.
            /// </summary>
            public int MaxIterations { get; set; }

            /// <summary>
            /// Gets/sets the precision tolerance for convergence.
            /// </summary>
            public double ConvergenceTolerance { get; set; }

            /// <summary>
            /// Gets/sets the flag which determines whether residuals are populated.
            /// </summary>
            public bool IncludeResiduals { get; set; }

            /// <summary>
            /// Gets/sets the flag which determines whether drag is added to the estimation process or not.
            /// </summary>
            public bool SolveForDrag { get; set; }

            /// <summary>
            /// If <see cref="SolveForDrag"/> is false, then this value will be used for the BStarDrag field of the 
            /// returned <see cref="Sgp4Elements"/>, otherwise BStarDrag will be estimate and output.
            /// <para>Default is 0.</para>
            /// </summary>
            public double BStarDragValue { get; set; }

            /// <summary>
            /// Constructs a configuration instance for <see cref="Sgp4Propagator.EstimateElements(DateMotionCollection{Cartesian}, Sgp4EstimationInput)"/>.
            /// </summary>
            /// <param name="outputEpoch">The <see cref="JulianDate"/> which will be the epoch of the <see cref="Sgp4Elements"/>.</param>
            public Sgp4EstimationInput(JulianDate outputEpoch)
            {
                OutputEpoch = outputEpoch;
                // Defaults: 20 iterations, a relative tolerance of 1e-4, and drag solved for.
                MaxIterations = 20;
                ConvergenceTolerance = 0.0001;
                SolveForDrag = true;
            }
        }

        /// <summary>
        /// Estimation result for <see cref="Sgp4Propagator.EstimateElements(DateMotionCollection{Cartesian}, Sgp4EstimationInput)"/>.
        /// </summary>
        public class Sgp4EstimationOutput
        {
            /// <summary>
            /// Gets the estimated <see cref="Sgp4Elements"/>.
            /// </summary>
            public Sgp4Elements EstimatedElements { get; internal set; }

            /// <summary>
            /// Gets the estimated MeanMotionDot.
            /// </summary>
            public double MeanMotionDot { get; internal set; }

            /// <summary>
            /// Gets the estimated MeanMotionDotDot.
            /// </summary>
            public double MeanMotionDotDot { get; internal set; }

            /// <summary>
            /// Gets whether B* drag is disabled during estimation process or not.
            /// </summary>
            public bool DragDisabled { get; internal set; }

            /// <summary>
            /// Gets the number of iterations used during estimation process.
            /// </summary>
            public int IterationsUsed { get; internal set; }

            /// <summary>
            /// Gets the initial root mean square error before estimation.
            /// </summary>
            public double InitialRootMeanSquareError { get; internal set; }

            /// <summary>
            /// Gets the final root mean square error after estimation.
            /// </summary>
            public double FinalRootMeanSquareError { get; internal set; }

            /// <summary>
            /// Gets the number of actual points that were used in estimation process.
            /// </summary>
            public int NumberOfObservations { get; internal set; }

            /// <summary>
            /// Gets the difference between the propagated <see cref="Sgp4Elements.Epoch"/>'s position (before estimation) 
            /// and the actual ephemeris position.
            /// </summary>
            public Cartesian[] InitialPositionResiduals { get; internal set; }

            /// <summary>
            /// Gets the difference between the propagated <see cref="Sgp4Elements.Epoch"/>'s position (after estimation) 
            /// and the actual ephemeris position.
            /// </summary>
            public Cartesian[] FinalPositionResiduals { get; internal set; }

            /// <summary>
            /// <para/><b>This property has been deprecated since the velocity residuals cannot be used in estimation process.</b>
            /// Gets the difference between the propagated <see cref="Sgp4Elements.Epoch"/>'s velocity (before estimation) 
            /// and the actual ephemeris velocity.
            /// </summary>
            [Obsolete("This property has been deprecated since the velocity residuals cannot be used in estimation process.")]
            public Cartesian[] InitialVelocityResiduals
            {
                get { return m_initialVelocityResiduals; }
            }
            
            /// <summary>
            /// <para/><b>This property has been deprecated since the velocity residuals cannot be used in estimation process.</b>
            /// Gets the difference between the propagated <see cref="Sgp4Elements.Epoch"/>'s velocity (after estimation) 
            /// and the actual ephemeris velocity.
            /// </summary>
            [Obsolete("This property has been deprecated since the velocity residuals cannot be used in estimation process.")]
            public Cartesian[] FinalVelocityResiduals
            {
                get { return m_finalVelocityResiduals; }
            }
            /// <summary>
            /// These start empty and are never filled here.
            /// </summary>
            private Cartesian[] m_initialVelocityResiduals = new Cartesian[0];
            private Cartesian[] m_finalVelocityResiduals = new Cartesian[0];

            /// <summary>
            /// Constructs a new instance.
            /// </summary>
            public Sgp4EstimationOutput()
            {
                // double.MaxValue marks an RMS that was never computed.
                InitialRootMeanSquareError = double.MaxValue;
                FinalRootMeanSquareError = double.MaxValue;
            }

            /// <summary>
            /// Constructs a new instance.
            /// </summary>
            /// <param name="numPts">The number of actual points.</param>
            public Sgp4EstimationOutput(int numPts) : this()
            {
                // Residual arrays exist only when residuals are requested. Otherwise they stay
                // null.
                InitialPositionResiduals = new Cartesian[numPts];
                FinalPositionResiduals = new Cartesian[numPts];
                InitialRootMeanSquareError = double.MaxValue;
                FinalRootMeanSquareError = double.MaxValue;
            }
        }
        
        #region Private fields

        private Sgp4Elements m_initialConditions;
        private ReferenceFrame m_referenceFrame;

        #endregion

        /// <summary>
        /// Gets/sets the initial <see cref="Sgp4Elements"/> to propagate from.
        /// </summary>
        public Sgp4Elements InitialConditions
        {
            get { return m_initialConditions; }
            set
            {
                // A frozen instance rejects the change before the null check.
                ThrowIfFrozen();
                if (value == null) throw new ArgumentNullException("value");
                // The reference is stored without copying, unlike in the constructor. Changes made
                // later to the passed object are seen by evaluators created afterwards.
                m_initialConditions = value;
            }
        }

        /// <summary>
        /// Gets the reference frame of the Cartesian output from this propagator.
        /// </summary>
        public ReferenceFrame ReferenceFrame
        {
            get { return m_referenceFrame; }
        }

        /// <summary>
        /// Constructs a new instance with default <see cref="InitialConditions"/>.
        /// </summary>
        public Sgp4Propagator()
            : this(new Sgp4Elements()) { }

        /// <summary>
        /// Constructs a new instance.
        /// </summary>
        /// <param name="initialConditions">The initial <see cref="Sgp4Elements"/> to propagate from.</param>
        public Sgp4Propagator(Sgp4Elements initialConditions)
        {
            if (initialConditions == null) throw new ArgumentNullException("initialConditions");

            //Initial conditions
            m_initialConditions = initialConditions.Clone();

            // Set from ModelContext.
            EarthCentralBody earth = CentralBodiesFacet.GetFromContext().Earth;
            // The output frame is taken from the Earth in the current context when the propagator
            // is built.
            m_referenceFrame = earth.TrueEquatorMeanEquinoxFrame;
        }

        /// <summary>
        /// Internal Copy Constructor
        /// </summary>
        /// <param name="existingInstance">The instance to copy.</param>
        /// <param name="context">The context to use to perform the copy.</param>
        protected Sgp4Propagator(Sgp4Propagator existingInstance, CopyContext context)
            : base(existingInstance, context)
        {
            m_initialConditions = context.UpdateReference(existingInstance.m_initialConditions);
            m_referenceFrame = context.UpdateReference(existingInstance.m_referenceFrame);
        }

        #region DefinitionalObject Implementation

        /// <summary>
        /// Clones this <see cref="DefinitionalObject"/> using the CopyContext to properly rebuild the graph.
        /// </summary>
        /// <param name="context">
        /// The context for the clone.  It ensures that <see cref="DefinitionalObject"/>'s within the graph are cloned.
        /// </param>
        public override object Clone(CopyContext context)
        {
            return new Sgp4Propagator(this, context);
        }

        /// <summary>
        /// Protected member of <see cref="DefinitionalObject"/> that enumerates dependencies of this instance.
        /// </summary>
        /// <param name="enumerator">The enumerator that is informed of the dependencies of this instance.</param>
        protected override void EnumerateDependenciesOfCartesianOnePointPropagatorDerivedObject(DependencyEnumerator enumerator)
        {
            enumerator.Enumerate(m_referenceFrame);
        }

        /// <summary>
        /// Internal member of <see cref="DefinitionalObject"/> that computes a hash code based on this instance's definition.
        /// </summary>
        protected override int ComputeCurrentDefinitionHashCode()
        {
            // The seed keeps this type's hash apart from other propagators with similar fields.
            return HashCode.Combine(
                -1251893792,
                GetDefinitionHashCode(m_initialConditions),
                GetDefinitionHashCode(m_referenceFrame));
        }

        /// <summary>
        /// Internal member of <see cref="DefinitionalObject"/> that tests whether an object is the same definition as this instance.
        /// </summary>
        /// <param name="other">The instance to compare to.</param>
        protected override bool CheckForSameDefinition(CartesianOnePointPropagator other)
        {
            Sgp4Propagator otherSgp4 = other as Sgp4Propagator;
            // Only another Sgp4Propagator can match.
            return otherSgp4 != null
                && AreSameDefinition(m_initialConditions, otherSgp4.m_initialConditions)
                && AreSameDefinition(m_referenceFrame, otherSgp4.m_referenceFrame);
        }

        #endregion

        /// <summary>
        /// NOTE: Elements computed outside SGP4 without including drag (BStar).
        /// Can be used to fit SGP4 ephemeris to general ephemeris using OSC md elements at epoch.
        /// Performs at most 20 iterations.
        /// </summary>
        /// <param name="date">The epoch to use for the returned Sgp4Elements.</param>
        /// <param name="posInTEME">The position at the given epoch.</param>
        /// <param name="velInTEME">The velocity at the given epoch.</param>
        /// <returns>The SGP4 elements that fit the given cartesian state at the given epoch.</returns>
        public static Sgp4Elements MeanElementsAtEpoch(JulianDate date, Cartesian posInTEME, Cartesian velInTEME)
        {
            // Defaults to 20 iterations.
            return MeanElementsAtEpoch(date, posInTEME, velInTEME, 20);
        }

        /// <summary>
        /// NOTE: Elements computed outside SGP4 without including drag (BStar).
        /// Can be used to fit SGP4 ephemeris to general ephemeris using OSC md elements at epoch.
        /// </summary>
        /// <param name="date">The epoch to use for the returned Sgp4Elements.</param>
        /// <param name="posInTEME">The position at the given epoch.</param>
        /// <param name="velInTEME">The velocity at the given epoch.</param>
        /// <param name="maximumIterations">The maximum number of iterations to perform while fitting the SGP4 elements to the cartesian state.</param>
        /// <returns>The SGP4 elements that fit the given cartesian state at the given epoch.</returns>
        public static Sgp4Elements MeanElementsAtEpoch(JulianDate date, Cartesian posInTEME, Cartesian velInTEME, int maximumIterations)
        {
            // Initializations
            int numIter = 1;
            double minMag = double.MaxValue;
            double lastMag = double.MaxValue;
            Cartesian lastPosOff = Cartesian.Zero;
            Cartesian minPosOff = Cartesian.Zero;
            Cartesian minVelOff = Cartesian.Zero;
            Cartesian posOff = posInTEME;
            Cartesian velOff = velInTEME;
            double mag0 = posInTEME.Magnitude;
            if (mag0 > 0)
            {
                // The first error comparison starts from the target's own magnitude.
                minMag = mag0;
            }

            // First guess at SOMEs
            Sgp4Elements sgp4Osc = new Sgp4Elements();
            sgp4Osc.Epoch = date;
            // The first guess is the osculating conversion of the target state. The iterations
            // then adjust the state fed in until SGP4 reproduces the target at the epoch.
            ConvertCartesianToSgp4Elements(posInTEME, velInTEME, sgp4Osc);

            // Converge on SOMEs
            Sgp4Propagator sgp4Prop = new Sgp4Propagator();

            // numIters counts all passes against maximumIterations. numIter counts only
            // consecutive divergent ones.
            int numIters = 0;
            double magError;
            do
            {
                // Update Rp
                sgp4Prop.InitialConditions = sgp4Osc;
                Motion<Cartesian> statesMtn = default(Motion<Cartesian>);
                if (sgp4Osc.Eccentricity >= 0.0 && sgp4Osc.Eccentricity < 1.0)
                {
                    // Propagate to epoch of the state where SOMEs estimated
                    statesMtn = sgp4Prop.GetEvaluator().Evaluate(sgp4Osc.Epoch, 1);
                }

                // Exits when the motion carries no first derivative, as when propagation was
                // skipped above for an eccentricity outside [0, 1).
                if (statesMtn.Order < 1)
                {
                    break;
                }

                // Adjust estimated state until it matches cartesian state
                Cartesian predPos = statesMtn.Value;
                Cartesian predVel = statesMtn.FirstDerivative;
                Cartesian newPosOff = posInTEME - predPos;
                // Despite its name, minMag holds the current iteration's position error, not the
                // minimum. Divergence is judged by comparing it with lastMag.
                minMag = newPosOff.Magnitude;
                Cartesian newVelOff = velInTEME - predVel;

                // If this is a successive divergent iteration, cut the offsets, by 1/(numIter + 1), which further adjusts Rp.
                if (minMag > lastMag)
                {
                    // On divergence, the state that is fed in goes back to the best one so far.
                    // Only a fraction of the last good position offset is then reapplied.
                    posOff = minPosOff;
                    velOff = minVelOff;

                    // Cut new position offset
                    double scale = 1.0 / (numIter + 1.0);
                    newPosOff = lastPosOff * scale;

                    // On successive divergent steps, don't take velocity offset
                    if (numIter > 1)
                    {
                        // From the second consecutive divergence on, velocity is held at the best
                        // state.
                        newVelOff = Cartesian.Zero;
                    }
                    numIter += 1;
                }
                else
                {
                    // An improvement records the best state and error and resets the divergence
                    // count.
                    lastMag = minMag;
                    minPosOff = posOff;
                    minVelOff = velOff;
                    numIter = 1;
                    lastPosOff = newPosOff;
                }

                // Adjust position and velocity
                posOff += newPosOff;
                velOff += newVelOff;

                // Update SOMEs
                ConvertCartesianToSgp4Elements(posOff, velOff, sgp4Osc);

                numIters += 1;
                // The error is relative to the target position's magnitude. At 7,000 km, the 1e-10
                // stop means about 0.7 mm.
                magError = minMag / mag0;
            } while ((magError > 1e-10) && (numIters < maximumIterations));

            // Check if max iterations were performed
            if (minMag > lastMag)
            {
                magError = lastMag / mag0;
                ConvertCartesianToSgp4Elements(minPosOff, minVelOff, sgp4Osc);
            }

            return sgp4Osc;
        }

        /// <summary>
        /// Estimation of Sgp4Elements parameters from ephemeris points using Simple Let's Make a Deal algorithm.
        /// <para/> Epoch of the final Sgp4Elements will be closest to the <see cref="Sgp4EstimationInput.OutputEpoch"/>.
        /// </summary>
        /// <param name="ephemerisInTEME">The position and velocity ephemeris in TrueEquatorMeanEquinoxFrame.</param>
        /// <param name="configuration">The configuration which contains output epoch which will be closest to estimated Sgp4Elements.Epoch</param>
        /// <returns>The output of Sgp4 estimation even if it failed to converge.</returns>
        public static Sgp4EstimationOutput EstimateElements(DateMotionCollection<Cartesian> ephemerisInTEME, Sgp4EstimationInput configuration)
        {
            //Find the ephemeris point closest to the requested output epoch.
            //Start the estimation from this point.
            List<JulianDate> tempList = new List<JulianDate>(ephemerisInTEME.Dates);
            // BinarySearch expects Dates sorted ascending. When there is no exact match, the
            // complement is the index of the first later date. An epoch past the end is clamped to
            // the last point.
            int index = tempList.BinarySearch(configuration.OutputEpoch);
            if (index < 0) 
                index = ~index; //get closest time
            if (index < 0) 
                index = 0;
            if (index >= ephemerisInTEME.Count) 
                index = ephemerisInTEME.Count - 1;

            // Only the starting state comes from this point. The estimated elements take
            // OutputEpoch as their epoch.
            return EstimateElements(ephemerisInTEME, ephemerisInTEME.Values[index], ephemerisInTEME.FirstDerivatives[index], configuration);
        }

        /// <summary>
        /// Estimation of Sgp4Elements parameters from ephemeris points and initial epoch positions using Simple Let's Make a Deal algorithm.
        /// <para/> Epoch of the final Sgp4Elements will be closest to the specified epoch 
        /// within <paramref name="ephemerisInTEME"/> and <paramref name="configuration"/> same as 
        /// the overloaded EstimateElements method which does not require epoch to be specified.
        /// </summary>
        /// <param name="ephemerisInTEME">The position and velocity ephemeris in TrueEquatorMeanEquinoxFrame.</param>
        /// <param name="epochPosition">The initial position from which to start the estimation.  
        ///  This is usually the position at the epoch of the initial ephemeris state.</param>
        /// <param name="epochVelocity"> The initial velocity from which to start the estimation.  
        /// This is usually the velocity at the epoch of the initial ephemeris state.</param>
        /// <param name="configuration">The configuration which contains output epoch which will be closest 
        /// to estimated Sgp4Elements.Epoch if it is not from the ephemeris, and the tolerance for estimation.</param>
        /// <returns>The output of Sgp4 estimation even if it failed to converge.</returns>
        public static Sgp4EstimationOutput EstimateElements(DateMotionCollection<Cartesian> ephemerisInTEME,
            Cartesian epochPosition, Cartesian epochVelocity, Sgp4EstimationInput configuration)
        {
            // Get the times, values and first derivatives
            IList<JulianDate> ephemTimes = ephemerisInTEME.Dates;
            IList<Cartesian> ephemPos = ephemerisInTEME.Values;
            IList<Cartesian> ephemVel = ephemerisInTEME.FirstDerivatives;
            int count = ephemTimes.Count;

            // Test for list count.  If only 1 data point given, then no estimate can be made.
            if (count < 1)
            {
                throw new InvalidOperationException(ModelsLocalization.CollectionHasInvalidNumberOfElements);
            }
            else if (count == 1)
            {
                //If there is only one data point, return it's conversion as the estimate.
                return new Sgp4EstimationOutput()
                {
                    EstimatedElements = MeanElementsAtEpoch(ephemTimes[0], ephemPos[0], ephemVel[0], configuration.MaxIterations),
                };
            }

            // Initialize the return value.
            Sgp4EstimationOutput output = configuration.IncludeResiduals
                ? new Sgp4EstimationOutput(count) : new Sgp4EstimationOutput();
            output.DragDisabled = false;
            output.NumberOfObservations = count;

            // Drag estimation if selected
            bool solveForDrag = configuration.SolveForDrag;
            JulianDate estimateEpoch = configuration.OutputEpoch;

            // Estimate SGP4 meanelements at maxima
            Sgp4Elements epochSGP4Elm = MeanElementsAtEpoch(estimateEpoch, epochPosition,
                epochVelocity, configuration.MaxIterations);

            // This is the fixed drag when SolveForDrag is false, and the starting guess for BStar
            // when it is true.
            epochSGP4Elm.BStar = configuration.BStarDragValue;

            // Differential correction method/letsmakeadeal to minimize error
            // Number of estimation parameters
            int P = solveForDrag ? 7 : 6;

            // Actual observations to use
            int M = s_useVelocityObservations ? 6 : 3;

            // Tag observations to use
            int MxN = count * M;

            Sgp4Elements[] pertSGP4Elm = new Sgp4Elements[P]; // SGP4 elements with perturbation for Htilde calculation
            Cartesian[] predictedPositions = new Cartesian[MxN]; // Predicted observation options
            Cartesian[] predictedVelocities = new Cartesian[MxN];
            Cartesian[] velocityResiduals = new Cartesian[MxN];
            double[] residuals = new double[MxN]; // Observation - Prediction (O-C)
            double[] estimatedResiduals = new double[MxN]; // Estimated observation - Prediction (O-C)
            double[] Y = new double[M]; // Dx = (H X W X Ht)^-1 X (H X W X Yt)
            DenseMatrix jacobian = new DenseMatrix(MxN, P);
            DenseMatrix phi = new DenseMatrix(P, P);
            DenseMatrix Htilde = new DenseMatrix(M, P);
            DenseMatrix normalEquation = new DenseMatrix(P, P);
            DenseMatrix weights = new DenseMatrix(M, M);
            double[] stateUpdate = new double[P]; //Adjustment
            double[] HtWY = new double[P]; //small d, [P x 1]

            // Equinoctial partials tolerance
            double[] minEquinPert = s_minEquinPertArray;

            // Fill weights
            weights[0, 0] = s_positionObservationsWeight;
            // Htilde has ones only on the observed diagonal, so it picks the matching rows of phi.
            Htilde[0, 0] = 1.0;
            weights[1, 1] = s_positionObservationsWeight;
            Htilde[1, 1] = 1.0;
            weights[2, 2] = s_positionObservationsWeight;
            Htilde[2, 2] = 1.0;
            if (s_useVelocityObservations)
            {
                weights[3, 3] = s_velocityObservationsWeight;
                Htilde[3, 3] = 1.0;
                weights[4, 4] = s_velocityObservationsWeight;
                Htilde[4, 4] = 1.0;
                weights[5, 5] = s_velocityObservationsWeight;
                Htilde[5, 5] = 1.0;
            }
            if (solveForDrag)
            {
                phi[6, 6] = 1.0;
            }
            
            double[] perts = new double[P];
            // A copy is made so the shrinking and sign flips during this call never change the
            // shared static array.
            for (int p = 0; p < P; p++)
                perts[p] = s_equinPert[p];

            Sgp4Propagator sgp4Propagator = new Sgp4Propagator();
            double sse = 0.0;
            double lastSSE = 0.0;
            double lastRMS = double.MaxValue;
            // Holds the last accepted orbit, and this is what gets returned. Trial orbits from
            // rejected steps never reach it.
            Sgp4Elements lastUnDescaleEpochSGP4Elm = epochSGP4Elm;
            bool converged = false;
            int descalings = 0;

            // Do outer loop iterations up to maximum iteration.
            int iteration = 0;
            for (; !converged && iteration < configuration.MaxIterations; iteration++)
            {
                // Propagate orbit to obtain latest values and residuals
                sgp4Propagator.InitialConditions = epochSGP4Elm;
                // If any ephemeris time cannot be propagated, estimation ends and keeps the last
                // accepted orbit.
                try
                {
                    sse = ComputeResiduals(ephemTimes, ephemPos, ephemVel, sgp4Propagator, predictedPositions, predictedVelocities, residuals);
                }
                catch
                {
                    // If the orbit cannot be propagated, return the last estimate
                    break;
                }

                // Compute RMS
                double RMS = Math.Sqrt(sse / MxN);
                // The first pass cannot be descaled, so this records the residuals of the
                // unadjusted starting orbit.
                if (iteration == 0 && descalings == 0)
                {
                    output.InitialRootMeanSquareError = RMS;
                    if (configuration.IncludeResiduals)
                        GetResiduals(ephemTimes.Count, residuals, s_useVelocityObservations, output.InitialPositionResiduals, velocityResiduals);
                }

                // Compute equinoctial elements
                EquinoctialElements equinoctialElements = ConvertSGP4ElementsToEquinoctial(epochSGP4Elm);

                // Stop once the maximum number of descalings has been reached.
                if (descalings == s_maxDescalings)
                    break;

                // If fit was improved, save current reference orbit, otherwise descale
                if (RMS > (lastRMS * 1.00001))
                {
                    // Restore previous reference orbit
                    equinoctialElements = UpdateElements(equinoctialElements, -1, stateUpdate);
                    epochSGP4Elm = ConvertEquinoctialToSGP4Elements(equinoctialElements, estimateEpoch, epochSGP4Elm.BStar);

                    // The current BStar already includes the rejected drag step, so that step is
                    // subtracted again.
                    if (solveForDrag)
                        epochSGP4Elm.BStar -= stateUpdate[6];

                    // Descale state update
                    for (int i = 0; i < P; i++)
                    {
                        // After a step is rejected, the lines below reapply 0.2 of it to the
                        // restored orbit. Five rejections in a row try 0.2, 0.04, 0.008, 0.0016
                        // and 0.00032 of the original update.
                        stateUpdate[i] *= s_descaleFactor;
                    }

                    // Repeat iteration
                    iteration--;
                    descalings++;
                }
                else
                {
                    // Check convergence or find errors close to 0
                    converged = false;
                    // This is an absolute threshold in the ephemeris position units, applied
                    // whatever ConvergenceTolerance is.
                    if (RMS < 0.1)
                    {
                        converged = true;
                    }
                    else if (descalings == 0)
                    {
                        // The absolute test above runs first, so sse is never 0 here. An sse of 0
                        // gives RMS 0, which is already below 0.1.
                        if (Math.Abs(sse - lastSSE) / sse < configuration.ConvergenceTolerance)
                        {
                            converged = true;
                        }
                        else if (iteration > 0 && Math.Abs(lastRMS - RMS) / lastRMS < configuration.ConvergenceTolerance)
                        {
                            converged = true;
                        }
                    }

                    //Save the best estimate so far
                    lastUnDescaleEpochSGP4Elm = epochSGP4Elm;
                    for (int i = 0; i < M * count; i++)
                        estimatedResiduals[i] = residuals[i];
                    lastRMS = RMS;

                    // Done with estimation, stop iterations
                    if (converged)
                        break;

                    // Descale equinoctial partials
                    if (descalings > 0)
                    {
                        for (int i = 0; i < P; i++)
                            perts[i] *= perts[i] > minEquinPert[i] ? 0.1 : 1.0;
                        
                        if (solveForDrag)
                            perts[6] = Math.Max(perts[6], Math.Pow(10, (int)Math.Log10(epochSGP4Elm.BStar) - 7));

                        // Resetting here means a later rejected step starts again with 0.2 of a
                        // fresh update.
                        descalings = 0;
                    }

                    // Update Partial Derivative Partials
                    if (!TryComputeStateTransitionMatrix(epochSGP4Elm, equinoctialElements,
                        ephemTimes, predictedPositions, predictedVelocities, residuals, sgp4Propagator,
                        ref perts, pertSGP4Elm, normalEquation, ref HtWY, phi, Htilde, weights, Y, jacobian))
                    {
                        break;
                    } 

                    // Solves (HᵀWH) dx = HᵀWY for the P parameter corrections.
                    stateUpdate = normalEquation.Solve(HtWY);
                }

                // This stores the sum of squares that the linear model predicts after the update,
                // not the sum actually observed. Next pass, convergence is declared when the real
                // sse lands within ConvergenceTolerance of this prediction.
                lastSSE = PredictSumOfSquares(jacobian, stateUpdate, residuals);
                equinoctialElements = UpdateElements(equinoctialElements, 1, stateUpdate);
                // The current BStar is carried over because the equinoctial elements do not hold
                // drag. The drag correction is then added separately.
                epochSGP4Elm = ConvertEquinoctialToSGP4Elements(equinoctialElements, estimateEpoch, epochSGP4Elm.BStar);

                if (solveForDrag)
                    epochSGP4Elm.BStar += stateUpdate[6];
            }

            // This counts only accepted passes. A break on convergence skips the increment, so
            // converging on the first pass reports 0.
            output.IterationsUsed = iteration;
            // This is the RMS of the returned orbit. It stays double.MaxValue if the very first
            // propagation fails.
            output.FinalRootMeanSquareError = lastRMS;
            output.EstimatedElements = lastUnDescaleEpochSGP4Elm;

            if (configuration.IncludeResiduals)
                GetResiduals(ephemTimes.Count, estimatedResiduals, s_useVelocityObservations, output.FinalPositionResiduals, velocityResiduals);

            // Compute mean motion dot
            sgp4Propagator.InitialConditions = lastUnDescaleEpochSGP4Elm;
            JulianDate first = ephemTimes[0];
            Motion<Cartesian> firstMotion = sgp4Propagator.GetEvaluator().Evaluate(first, 1);
            Sgp4Elements firstElm = MeanElementsAtEpoch(first, firstMotion.Value, firstMotion.FirstDerivative, configuration.MaxIterations);

            JulianDate last = ephemTimes[ephemTimes.Count - 1];
            Motion<Cartesian> lastMotion = sgp4Propagator.GetEvaluator().Evaluate(last, 1);
            Sgp4Elements lastElm = MeanElementsAtEpoch(last, lastMotion.Value, lastMotion.FirstDerivative, configuration.MaxIterations);

            // The mean motion change is in rev/day and the span is in days, halved as in the
            // Two-Line Element first-derivative field. For example, 15.5000 to 15.5001 rev/day
            // over 2 days gives 0.5 × 0.0001 / 2 = 2.5e-5.
            output.MeanMotionDot = 0.5 * (lastElm.MeanMotion - firstElm.MeanMotion) / (first.SecondsDifference(last) / TimeConstants.SecondsPerDay);

            return output;
        }

        #region EstimateElements Helpers

        /// <summary>
        /// Compute partial derivative partials.
        /// </summary>
        private static bool TryComputeStateTransitionMatrix(Sgp4Elements epochSGP4Elm, EquinoctialElements equinoctialElements,
            IList<JulianDate> ephemTimes, IList<Cartesian> predictedPositions, IList<Cartesian> predictedVelocities, double[] residuals, 
            Sgp4Propagator sgp4Propagator,
            ref double[] perts, // input: current pertubation, output: possibly updated perterbation.
            Sgp4Elements[] pertSGP4Elm, DenseMatrix normalEquation, ref double[] HtWY,
            DenseMatrix phi, DenseMatrix Htilde, DenseMatrix weights, double[] Y, DenseMatrix jacobian)
        {
            int i;

            // Set up pertuberations for each variable.
            double scaleA = 1.0;
            // Each column perturbs exactly one element. The previous index is zeroed before the
            // next is set, and UpdateElements never reads entry 6.
            double[] equinPertArray = new double[] { perts[0], 0, 0, 0, 0, 0, 0 };
            EquinoctialElements pertEquinoctial = UpdateElements(equinoctialElements, scaleA, equinPertArray);
            pertSGP4Elm[0] = ConvertEquinoctialToSGP4Elements(pertEquinoctial, epochSGP4Elm.Epoch, epochSGP4Elm.BStar);

            double scaleH = 1.0;
            equinPertArray[0] = 0; equinPertArray[1] = perts[1];
            pertEquinoctial = UpdateElements(equinoctialElements, scaleH, equinPertArray);
            pertSGP4Elm[1] = ConvertEquinoctialToSGP4Elements(pertEquinoctial, epochSGP4Elm.Epoch, epochSGP4Elm.BStar);

            double scaleK = 1.0;
            equinPertArray[1] = 0; equinPertArray[2] = perts[2];
            pertEquinoctial = UpdateElements(equinoctialElements, scaleK, equinPertArray);
            pertSGP4Elm[2] = ConvertEquinoctialToSGP4Elements(pertEquinoctial, epochSGP4Elm.Epoch, epochSGP4Elm.BStar);

            double scaleP = 1.0;
            equinPertArray[2] = 0; equinPertArray[3] = perts[3];
            pertEquinoctial = UpdateElements(equinoctialElements, scaleP, equinPertArray);
            pertSGP4Elm[3] = ConvertEquinoctialToSGP4Elements(pertEquinoctial, epochSGP4Elm.Epoch, epochSGP4Elm.BStar);

            double scaleQ = 1.0;
            equinPertArray[3] = 0; equinPertArray[4] = perts[4];
            pertEquinoctial = UpdateElements(equinoctialElements, scaleQ, equinPertArray);
            pertSGP4Elm[4] = ConvertEquinoctialToSGP4Elements(pertEquinoctial, epochSGP4Elm.Epoch, epochSGP4Elm.BStar);

            double scaleL = 1.0;
            equinPertArray[4] = 0; equinPertArray[5] = perts[5];
            pertEquinoctial = UpdateElements(equinoctialElements, scaleL, equinPertArray);
            pertSGP4Elm[5] = ConvertEquinoctialToSGP4Elements(pertEquinoctial, epochSGP4Elm.Epoch, epochSGP4Elm.BStar);

            // Seven columns means drag is being solved for. The drag column copies the nominal
            // elements and changes only BStar.
            if (Htilde.ColumnDimension == 7)
            {
                pertSGP4Elm[6] = new Sgp4Elements(epochSGP4Elm);
                pertSGP4Elm[6].BStar += perts[6];
            }

            // Clear normal equation matrix
            for (i = 0; i < normalEquation.RowDimension; i++)
            {
                for (int j = 0; j < normalEquation.ColumnDimension; j++)
                {
                    normalEquation[i, j] = 0.0;
                }
            }

            // Clear small D
            for (i = 0; i < HtWY.Length; i++)
            {
                HtWY[i] = 0.0;
            }

            // Stays true unless a column's step is at its floor and already negative. In that case
            // the method returns false and the caller stops iterating.
            bool pertError = true;
            int j1 = 0;
            for (int ind = 0; ind < ephemTimes.Count; ind++)
            {
                for (i = 0; i < Htilde.ColumnDimension; i++)
                {
                    try
                    {
                        // Propagate equinoctial element to time
                        sgp4Propagator.InitialConditions = pertSGP4Elm[i];
                        Motion<Cartesian> statesMtn = sgp4Propagator.GetEvaluator().Evaluate(ephemTimes[ind], 1);

                        // Compute partial derivative matrix
                        phi[0, i] = (statesMtn.Value.X - predictedPositions[ind].X) / perts[i];
                        phi[1, i] = (statesMtn.Value.Y - predictedPositions[ind].Y) / perts[i];
                        phi[2, i] = (statesMtn.Value.Z - predictedPositions[ind].Z) / perts[i];
                        phi[3, i] = (statesMtn.FirstDerivative.X - predictedVelocities[ind].X) / perts[i];
                        phi[4, i] = (statesMtn.FirstDerivative.Y - predictedVelocities[ind].Y) / perts[i];
                        phi[5, i] = (statesMtn.FirstDerivative.Z - predictedVelocities[ind].Z) / perts[i];
                    }
                    catch
                    {
                        // Error propagating: if perterbation still above minimum value, descale perterbation
                        if (perts[i] > s_minEquinPertArray[i])
                        {
                            perts[i] = perts[i] * 0.1;
                        }
                        else
                        {
                            // Pertubation at minimum already, change sign and try again
                            if (perts[i] <= 0.0)
                            {
                                pertError = false;
                                break;
                            }

                            perts[i] = -perts[i];
                        }

                        // Compute new elements
                        if (i == 6)
                        {
                            perts[6] = Math.Max(perts[6], Math.Pow(10.0, (int)Math.Log10(epochSGP4Elm.BStar) - 7));
                            pertSGP4Elm[6].BStar = epochSGP4Elm.BStar + perts[6];
                        }
                        else
                        {
                            equinPertArray = new double[perts.Length];
                            equinPertArray[i] = perts[i];
                            pertEquinoctial = UpdateElements(equinoctialElements, 1, equinPertArray);
                            pertSGP4Elm[i] = ConvertEquinoctialToSGP4Elements(pertEquinoctial, epochSGP4Elm.Epoch, epochSGP4Elm.BStar);
                        }

                        // Restart partials pertubations
                        i--;
                    }
                }

                if (!pertError)
                {
                    break;
                }

                // Get residuals into a single column for perterbation
                Y[0] = residuals[j1++];
                Y[1] = residuals[j1++];
                Y[2] = residuals[j1++];

                if (s_useVelocityObservations)
                {
                    Y[3] = residuals[j1++];
                    Y[4] = residuals[j1++];
                    Y[5] = residuals[j1++];
                }

                // Accumulate the normal equation and save the partials
                AccumulateNormalEquation(Htilde, phi, weights, Y, jacobian, normalEquation, HtWY, ind * Htilde.RowDimension);
            }

            return pertError;
        }

        /// <summary>
        /// Compute observation residuals.
        /// </summary>
        private static double ComputeResiduals(IList<JulianDate> times, IList<Cartesian> actualPositions, IList<Cartesian> actualVelocities,
            Sgp4Propagator sgp4Prop, Cartesian[] predictedPositions, Cartesian[] predictedVelocities, double[] resid)
        {
            //Number of observations
            int M = s_useVelocityObservations ? 6 : 3;

            double sse = 0.0;
            // Residuals are stored per epoch as position X, Y, Z, followed by velocity X, Y, Z
            // when enabled. With 100 epochs and position only, that is 300 entries.
            for (int ind = 0, k = 0; ind < times.Count; ind++)
            {
                //Propagate update to sgp4
                Motion<Cartesian> mtn = sgp4Prop.GetEvaluator().Evaluate(times[ind], 1);
                predictedPositions[ind] = mtn.Value;
                predictedVelocities[ind] = mtn.FirstDerivative;

                resid[k++] = actualPositions[ind].X - predictedPositions[ind].X;
                resid[k++] = actualPositions[ind].Y - predictedPositions[ind].Y;
                resid[k++] = actualPositions[ind].Z - predictedPositions[ind].Z;
                if (s_useVelocityObservations)
                {
                    resid[k++] = actualVelocities[ind].X - predictedVelocities[ind].X;
                    resid[k++] = actualVelocities[ind].Y - predictedVelocities[ind].Y;
                    resid[k++] = actualVelocities[ind].Z - predictedVelocities[ind].Z;
                }

                // Adds only the M entries written for this epoch.
                for (int i = k - M; i < k; i++)
                    sse += resid[i] * resid[i];
            }
            return sse;
        }

        /// <summary>
        /// Given cartesian statevector and standard gravitational parameter compute osculating Sgp4Elements assuming 
        /// no drag (Bstar term).  Can be used to fit SGP4 ephemeris to general ephemeris using OSC md elements at epoch.
        /// </summary>
        private static void ConvertCartesianToSgp4Elements(Cartesian posTEME, Cartesian velTEME, Sgp4Elements pOscSGP4Elem)
        {
            ModifiedKeplerianElements mElem = new ModifiedKeplerianElements(posTEME, velTEME, s_WGS72GM, 1.0e-12, 1.0e-12);
            if (mElem.ComputeEccentricity() < 1.0)
            {
                pOscSGP4Elem.Inclination = mElem.Inclination * Constants.DegreesPerRadian;
                pOscSGP4Elem.RightAscensionOfAscendingNode = mElem.RightAscensionOfAscendingNode * Constants.DegreesPerRadian;
                pOscSGP4Elem.Eccentricity = mElem.ComputeEccentricity();
                pOscSGP4Elem.ArgumentOfPerigee = mElem.ArgumentOfPeriapsis * Constants.DegreesPerRadian;
                // The mean anomaly is wrapped to [0, 2π) before converting to degrees.
                pOscSGP4Elem.MeanAnomaly = Trig.ZeroToTwoPi(mElem.ComputeMeanAnomaly()) * Constants.DegreesPerRadian;
                // Converts rad/s to rev/day: 0.0010908 × 86,400 / 2π is about 15.0.
                pOscSGP4Elem.MeanMotion = (mElem.ComputeMeanMotion() * TimeConstants.SecondsPerDay) / Constants.TwoPi;
            }
            else
            {
                // The caller gets this exception. MeanElementsAtEpoch does not catch it, and
                // EstimateElements only catches failures during residual computation.
                throw new InvalidOperationException(ModelsLocalization.EccentricityViolation);
            }
        }

        /// <summary>
        /// Split 1D residuals into Cartesian position and velocity arrays.
        /// </summary>
        private static void GetResiduals(int numPts, double[] resid, bool useVelocity, Cartesian[] posResid, Cartesian[] velResid)
        {
            int i = 0;
            // Velocity residuals sit between consecutive position triples, so they are skipped
            // here. The velocity pass starts at offset 3 with the same stride.
            int skip = useVelocity ? 3 : 0;
            for (int j = 0; j < numPts; j++)
            {
                posResid[j] = new Cartesian(resid[i++], resid[i++], resid[i++]);
                i += skip;
            }

            if (useVelocity)
            {
                for (int j = 0, m = skip; j < numPts; j++)
                {
                    velResid[j] = new Cartesian(resid[m++], resid[m++], resid[m++]);
                    m += skip;
                }
            }
        }

        /// <summary>
        /// Compute cost function based on prediction and residuals.
        /// </summary>
        private static double PredictSumOfSquares(DenseMatrix H, double[] stateUpdate, double[] residuals)
        {
            double sse = 0.0;
            // fit is the change in residuals that the linear model expects from stateUpdate.
            // Subtracting it gives the predicted leftover error.
            double[] fit = H.Multiply(stateUpdate);
            for (int i = 0; i < residuals.Length; i++)
            {
                double error = residuals[i] - fit[i];
                sse += error * error;
            }

            return sse;
        }

        /// <summary>
        /// Accumulate normal equation for use in solving method of linear least squares.
        /// </summary>
        private static void AccumulateNormalEquation(DenseMatrix Htilde, DenseMatrix phi, DenseMatrix weights, double[] Y,
           DenseMatrix jacobian, DenseMatrix normalEquation, double[] HtWY, int HRowIndex)
        {
            // Htilde is an M x P selector with ones on its diagonal, so this product keeps the
            // first M rows of phi. With position only, that is the 3 x P position partials for
            // this epoch.
            Matrix matrix = Htilde * phi;
            DenseMatrix matrixTransposeTimesWeights = (DenseMatrix)(matrix.Transpose() * weights);

            // Compute H'WH
            Matrix hTWh = matrixTransposeTimesWeights * matrix;

            // Compute H'WY
            double[] hTWY = matrixTransposeTimesWeights * Y;

            // Accumulate H'WY and H'WH
            for (int i = 0; i < phi.RowDimension; i++)
            {
                HtWY[i] += hTWY[i];
                for (int j = 0; j < phi.RowDimension; j++)
                {
                    normalEquation[i, j] = normalEquation[i, j] + hTWh[i, j];
                }
            }

            //Save partials
            jacobian.SetMatrix(HRowIndex, matrix.RowDimension, 0, matrix.ColumnDimension, matrix);
        }

        /// <summary>
        /// Converts equinoctial elements into SGP4 elements.
        /// </summary>
        private static Sgp4Elements ConvertEquinoctialToSGP4Elements(EquinoctialElements equinoctial, JulianDate epoch, double bStar)
        {
            // Convert equinoctial to kep
            ModifiedKeplerianElements kep = new ModifiedKeplerianElements(equinoctial);

            // Convert kep to SGP4
            return new Sgp4Elements()
            {
                Epoch = epoch,
                Inclination = kep.Inclination * Constants.DegreesPerRadian,
                RightAscensionOfAscendingNode = kep.RightAscensionOfAscendingNode * Constants.DegreesPerRadian,
                Eccentricity = kep.ComputeEccentricity(),
                ArgumentOfPerigee = kep.ArgumentOfPeriapsis * Constants.DegreesPerRadian,
                MeanAnomaly = kep.ComputeMeanAnomaly() * Constants.DegreesPerRadian,
                MeanMotion = (kep.ComputeMeanMotion() * TimeConstants.SecondsPerDay) / Constants.TwoPi,
                BStar = bStar,
            }; 
        }

        /// <summary>
        /// Converts SGP4 elements into equinoctial
        /// </summary>
        private static EquinoctialElements ConvertSGP4ElementsToEquinoctial(Sgp4Elements epochSGP4Elm)
        {
            // Gets a generic RP value as direct elements are not available
            double RP = GetPeriapseRadiusFromMeanMotion(epochSGP4Elm.MeanMotion * Constants.TwoPi / TimeConstants.SecondsPerDay, epochSGP4Elm.Eccentricity, s_WGS72GM);
            // 1/a recovered from the periapsis radius. For rp = 6,930 km and e = 0.01, this gives
            // 0.99 / 6,930 = 1/7,000 per km.
            double inverseSMA = (1 - epochSGP4Elm.Eccentricity) / RP;

            // Convert mean anomaly to true anomaly
            double trueAnomaly = KeplerianElements.MeanAnomalyToTrueAnomaly(
                epochSGP4Elm.MeanAnomaly * Constants.RadiansPerDegree, epochSGP4Elm.Eccentricity);

            // Build the modified Keplerian elements
            ModifiedKeplerianElements kep = new ModifiedKeplerianElements(
                RP, inverseSMA, epochSGP4Elm.Inclination * Constants.RadiansPerDegree,
                epochSGP4Elm.ArgumentOfPerigee * Constants.RadiansPerDegree,
                epochSGP4Elm.RightAscensionOfAscendingNode * Constants.RadiansPerDegree,
                trueAnomaly, s_WGS72GM);

            return new EquinoctialElements(kep);
        }

        /// <summary>
        /// Update equinoctialElements with additon of state update to account for measurment error.
        /// </summary>
        private static EquinoctialElements UpdateElements(EquinoctialElements estimate, double sign, params double[] update)
        {
            double h = estimate.EccentricitySineLongitudeOfPeriapsis;
            double k = estimate.EccentricityCosineLongitudeOfPeriapsis;
            double p = estimate.InclinationAndRightAscensionSineParameter;
            double q = estimate.InclinationAndRightAscensionCosineParameter;
            double l = estimate.MeanLongitude;

            // Sign +1 applies the update and -1 removes it. The motion direction and gravitational
            // parameter are kept, and update[6] is never read.
            return new EquinoctialElements(estimate.SemimajorAxis + sign * update[0], h + sign * update[1], k + sign * update[2],
                p + sign * update[3], q + sign * update[4], l + sign * update[5], estimate.Direction > 0.0, estimate.GravitationalParameter);
        }

        /// <summary>
        /// Convert mean motion into a periapse radius given eccentricity and gravitational parameter
        /// </summary>
        private static double GetPeriapseRadiusFromMeanMotion(double meanMotion, double eccentricity, double gravitationalParameter)
        {

            if (meanMotion > 0 && eccentricity < 1.0 && eccentricity >= 0.0)
            {
                // a = (GM / n²)^(1/3), with n in rad/s and GM in m³/s². For 15 rev/day, n is about
                // 0.0010908 rad/s and a is about 6.945e6 m.
                double SMA = Math.Pow((gravitationalParameter / (meanMotion * meanMotion)), (1.0 / 3.0));
                return SMA * (1 - eccentricity);
            }

            // Returns 0.0 for a non-positive mean motion or an eccentricity outside [0, 1).
            return 0.0;
        }

        #endregion

        #region CartesianOnePointPropagator Implementation

        /// <summary>
        /// Protected method called to get the motion reference frame.  This gives consumers of the class
        /// an indication the frame of the resulting position vector as well as the velocity vector.
        /// </summary>
        /// <returns>The reference frame of the motion.</returns>
        protected override ReferenceFrame GetMotionReferenceFrame()
        {
            return ReferenceFrame;
        }

        #endregion

        #region IEvaluatable Implementation

        /// <summary>
        /// Returns an <see cref="MotionEvaluator{TResult}"/> instance for computing results of type
        /// TResult.
        /// </summary>
        /// <param name="group">The evaluator group to use.  Results from the evaluator can later be
        /// cached and used if multiple instances of the evaluator are requested from th same
        /// evaluator group.</param>
        /// <exception cref="ArgumentNullException"><paramref name="group"/>
        /// is a null reference; Cannot create an evaluator.</exception>
        /// <returns>An evaluator to compute the result.</returns>
        public override MotionEvaluator<Cartesian> GetEvaluator(EvaluatorGroup group)
        {
            if (group == null) throw new ArgumentNullException("group");

            return group.CreateEvaluator<MotionEvaluator<Cartesian>>(CreateEvaluator);
        }

        private MotionEvaluator<Cartesian> CreateEvaluator(EvaluatorGroup group)
        {
            // The evaluator is built from the elements set when it is created. Assigning
            // InitialConditions later replaces the field and does not reach evaluators already
            // made.
            return new PeltanixSgp4Propagator.PeltanixOnePointEvaluator(m_initialConditions.Clone());
        }

        #endregion

        // SGP4 constants (WGS-72)
        private static class Cc1
        {
            public const double e6a = 1e-6;
            public const double tothrd = 2.0 / 3.0;
            public const double xj3 = -0.253881e-5;
            public const double xke = 0.743669161e-1;
            public const double xkmper = 6378.135;       // Earth radius in km - WGS72
            public const double xmnpda = 1440.0;         // Minutes per day
            public const double ae = 1.0;
            public const double xj2 = 0.1082616043277e-2;
            public const double xj4 = -0.1655969981584e-5;
            public const double so = 78.0;
            public const double qo = 120.0;
            public const double ck2 = 0.5413080216385e-3;
            public const double ck4 = 0.620988743094e-6;

            /// <summary>
            /// For example, (120 - 78) / 6378.135 is about 0.006585; qoms2t is its fourth power.
            /// </summary>
            private const double qoms2t4throot = (qo - so) / xkmper * ae;
            public const double qoms2t = qoms2t4throot * qoms2t4throot * qoms2t4throot * qoms2t4throot;
            /// <summary>
            /// For example, 1 + 78 / 6378.135 is about 1.01223.
            /// </summary>
            public const double s = 1.0 + so / xkmper * ae;
        }

        /// <summary>
        /// Initial finite-difference steps in parameter order: semimajor axis, h, k, p, q, mean
        /// longitude, then BStar.
        /// </summary>
        private static readonly double[] s_equinPert = new double[] {1.0, 0.00001, 0.00001, 0.00001, 0.00001, 0.0001, 0.001};
        /// <summary>
        /// Floors for those steps. A step at or below its floor is no longer shrunk, and a failed
        /// propagation at the floor flips the step's sign.
        /// </summary>
        private static readonly double[] s_minEquinPertArray = new double[] { 0.1, 0.0000001, 0.0000001, 0.0000001, 0.0000001, 0.0000001, 0.00000001 };
        private static readonly double s_WGS72GM = 3.986008e14; //(WGS-72)
        /// <summary>
        /// When false, each epoch gives 3 observations and velocity residuals are never produced.
        /// </summary>
        private static readonly bool s_useVelocityObservations = false;
        private static readonly double s_positionObservationsWeight = 1.0;
        private static readonly double s_velocityObservationsWeight = 1.0;
        /// <summary>
        /// After this many consecutive rejected steps, estimation stops.
        /// </summary>
        private static readonly int s_maxDescalings = 5; //Maximum number of times to descale.
        private static readonly double s_descaleFactor = 0.2;
    }
}
