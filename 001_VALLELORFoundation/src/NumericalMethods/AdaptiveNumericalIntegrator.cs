using System;
using VALLELOR.Foundation.Infrastructure;

namespace VALLELOR.Foundation.NumericalMethods
{
    /// <summary>
    /// A numerical integrator that adapts its step size to an estimate of the error of each step,
    /// retaking a step that was too large.
    /// </summary>
    public abstract class AdaptiveNumericalIntegrator : NumericalIntegrator
    {
        private double m_currentStepSize;
        private double m_minimumStepSize = 1.0e-6;
        private double m_maximumStepSize = 86400.0;
        private KindOfStepSize m_stepSizeBehavior = KindOfStepSize.Relative;
        private double[] m_adaptiveWeights;

        /// <summary>Initializes a new instance.</summary>
        protected AdaptiveNumericalIntegrator()
        {
            m_currentStepSize = InitialStepSize;
        }

        /// <summary>Initializes a copy of an existing instance.</summary>
        protected AdaptiveNumericalIntegrator(AdaptiveNumericalIntegrator existingInstance, CopyContext context)
            : base(existingInstance, context)
        {
            m_currentStepSize = existingInstance.m_currentStepSize;
            m_minimumStepSize = existingInstance.m_minimumStepSize;
            m_maximumStepSize = existingInstance.m_maximumStepSize;
            m_stepSizeBehavior = existingInstance.m_stepSizeBehavior;
            if (existingInstance.m_adaptiveWeights != null)
                m_adaptiveWeights = (double[])existingInstance.m_adaptiveWeights.Clone();
        }

        /// <summary>Gets the size of the next step; always positive, the sign comes from <see cref="NumericalIntegrator.Direction"/>.</summary>
        public override double CurrentStepSize
        {
            get { return m_currentStepSize; }
        }

        /// <summary>Gets or sets the smallest step size the integrator adapts to.</summary>
        public double MinimumStepSize
        {
            get { return m_minimumStepSize; }
            set { m_minimumStepSize = value; }
        }

        /// <summary>Gets or sets the largest step size the integrator adapts to.</summary>
        public double MaximumStepSize
        {
            get { return m_maximumStepSize; }
            set { m_maximumStepSize = value; }
        }

        /// <summary>Gets or sets whether the step size adapts or stays as given.</summary>
        public KindOfStepSize StepSizeBehavior
        {
            get { return m_stepSizeBehavior; }
            set { m_stepSizeBehavior = value; }
        }

        /// <summary>
        /// Gets or sets the weight of each dependent variable in the error estimate; null weighs
        /// every variable by one.
        /// </summary>
        public double[] AdaptiveWeights
        {
            get { return m_adaptiveWeights; }
            set { m_adaptiveWeights = value; }
        }

        /// <summary>Gets the weight of dependent variable <paramref name="index"/> in the error estimate.</summary>
        protected double GetAdaptiveWeight(int index)
        {
            return (m_adaptiveWeights == null || index >= m_adaptiveWeights.Length) ? 1.0 : m_adaptiveWeights[index];
        }

        /// <summary>Sets the size of the next step.</summary>
        protected void SetCurrentStepSize(double stepSize)
        {
            m_currentStepSize = Math.Abs(stepSize);
        }

        /// <summary>
        /// Limits a step size to the minimum and maximum step sizes, recording any limit in
        /// <see cref="NumericalIntegrator.StepSizeInformation"/>. The result is positive.
        /// </summary>
        protected double BoundAndTruncateStepSize(double stepSize)
        {
            double size = Math.Abs(stepSize);
            if (size < m_minimumStepSize)
            {
                StepSizeInformation |= StepSizeInformation.LimitedByMinimum;
                size = m_minimumStepSize;
            }
            else if (size > m_maximumStepSize)
            {
                StepSizeInformation |= StepSizeInformation.LimitedByMaximum;
                size = m_maximumStepSize;
            }
            return size;
        }

        /// <summary>
        /// Chooses the size of the next step from the error of the step just taken and sets it as
        /// <see cref="CurrentStepSize"/>.
        /// </summary>
        /// <returns>True when the step just taken was too large and must be retaken.</returns>
        public abstract bool AdaptStep();

        /// <summary>
        /// Takes one step starting with <paramref name="stepSize"/>. Unless the step size is fixed,
        /// a step whose error is too large is retaken with the adapted size.
        /// </summary>
        public override void Integrate(double stepSize)
        {
            StartNextStep();
            StepSizeInformation = StepSizeInformation.None;
            double size = Math.Abs(stepSize);
            while (true)
            {
                Reintegrate(size);
                if (m_stepSizeBehavior == KindOfStepSize.Fixed)
                    return;
                bool rejected = AdaptStep();
                if (!rejected)
                    return;
                if (size <= m_minimumStepSize)
                {
                    StepSizeInformation |= StepSizeInformation.ToleranceNotMet;
                    return;
                }
                StepSizeInformation |= StepSizeInformation.Rejected;
                size = Math.Max(m_currentStepSize, m_minimumStepSize);
            }
        }

        /// <summary>Sets the initial state; the first step uses <see cref="NumericalIntegrator.InitialStepSize"/>.</summary>
        public override void Initialize(double x, double[] y)
        {
            base.Initialize(x, y);
            m_currentStepSize = InitialStepSize;
            StepSizeInformation = StepSizeInformation.None;
        }
    }
}
