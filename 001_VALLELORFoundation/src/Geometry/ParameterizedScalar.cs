using System;

using VALLELOR.Foundation.Coordinates;
using VALLELOR.Foundation.Infrastructure;
using VALLELOR.Foundation.Time;

namespace VALLELOR.Foundation.Geometry
{
    /// <summary>
    /// A <see cref="Scalar" /> that is defined by a single parameter.
    /// </summary>
    public class ParameterizedScalar : Scalar
    {
        /// <summary>
        /// The whole definition of this scalar; no other state affects its value.
        /// </summary>
        private DoubleParameter m_parameter;

        #region Properties

        /// <summary>
        /// Gets or sets the parameter.  This is the definition for the scalar.
        /// </summary>
        /// <value>The parameter.</value>
        public DoubleParameter Parameter
        {
            get { return m_parameter; }
            set
            {
                ThrowIfFrozen();
                m_parameter = value;
            }
        }

        #endregion

        #region Construction

        /// <summary>
        /// Constructs a new instance of the ParameterizedScalar class.
        /// </summary>
        /// <param name="parameter">The parameter that represents the scalar.</param>
        public ParameterizedScalar(DoubleParameter parameter)
        {
            // Null is not checked here or in the setter.
            m_parameter = parameter;
        }

        /// <summary>
        /// Protected copy constructor used for cloning.
        /// </summary>
        /// <param name="existingInstance">The existing parameterized scalar.</param>
        /// <param name="context">The context of the cloning operation.</param>
        protected ParameterizedScalar(ParameterizedScalar existingInstance, Infrastructure.CopyContext context)
            : base(existingInstance, context)
        {
            // Clone child references.
            m_parameter = context.UpdateReference(existingInstance.m_parameter);
        }

        #endregion

        #region ICloneable/IAdvanced Methods

        /// <summary>
        /// Creates and returns a cloned copy of this <see cref="ParameterizedScalar"/> instance.
        /// </summary>
        /// <param name="context">The context of the cloning operation.</param>
        /// <returns>An object that is a copy of the this instance.</returns>
        public override object Clone(Infrastructure.CopyContext context)
        {
            return new ParameterizedScalar(this, context);
        }

        #endregion

        #region Overridden DefinitionalObject<Scalar> Methods

        /// <summary>
        /// Enumerates the references of the parameterized scalar.
        /// </summary>
        /// <param name="enumerator">The calblack to call with each reference.</param>
        protected override void EnumerateDependenciesOfScalarDerivedObject(Infrastructure.DependencyEnumerator enumerator)
        {
        }

        /// <summary>
        /// Computes a hash code using the property values of the instance.
        /// </summary>
        /// <returns>A hash code of this instance.</returns>
        /// <remarks><para>
        /// <see cref="ComputeCurrentDefinitionHashCodeForScalarDerivedObject"/> is called
        /// internally from <see cref="DefinitionalObject.GetDefinitionHashCode"/>.  The hash code is computed based
        /// on the current property values of this instance, which may change.  Accordingly, the hash
        /// code computed here should not be memoized.
        /// </para></remarks>
        protected override int ComputeCurrentDefinitionHashCodeForScalarDerivedObject()
        {
            // start with a non-zero seed
            int seed = 990018634;

            // The definition hash of the parameter is combined with a seed specific to this type.
            seed = HashCode.Combine(seed, DefinitionalObject.GetDefinitionHashCode(m_parameter));

            return seed;
        }

        /// <summary>
        /// Compares the definitions of the parameterized scalars.
        /// </summary>
        /// <param name="other">The other object against which to compare.</param>
        /// <returns>True if the two objects have the same definition.</returns>
        protected override bool CheckForSameDefinition(Scalar other)
        {
            // Two scalars match only if they hold the very same parameter object. Two distinct
            // parameters with equal definitions do not count as the same.
            ParameterizedScalar otherScalar = other as ParameterizedScalar;

            // just check if the two have the same reference to the parameter.
            return otherScalar != null && ReferenceEquals(m_parameter, otherScalar.m_parameter);
        }

        #endregion

        #region Overridden DefinitionalObject<Scalar> Methods

        /// <summary>
        /// Gets an Evaluator for the scalar.
        /// </summary>
        /// <param name="group">The group to which the evaluator should be added.</param>
        /// <returns>
        /// The newly created evaluator.
        /// </returns>
        public override ScalarEvaluator GetEvaluator(EvaluatorGroup group)
        {
            if (group == null)
                throw new ArgumentNullException("group");

            // The parameter is handed to the group together with the callback, so the evaluator is
            // built from the value passed at this point, not from the field read later.
            return group.CreateEvaluator<ScalarEvaluator, DoubleParameter>(CreateEvaluator, m_parameter);
        }

        private ScalarEvaluator CreateEvaluator(EvaluatorGroup group, DoubleParameter parameter)
        {
            // Each call creates a new ParameterEvaluator around the parameter's own evaluator from
            // the same group.
            return new ParameterEvaluator(group, parameter);
        }

        #endregion

        #region Evaluator class

        /// <summary>
        /// A scalar parameter evaluator that evaluates and returns a single value as a double.
        /// </summary>
        private sealed class ParameterEvaluator : ScalarEvaluator
        {
            /// <summary>
            /// Produces the value and its derivatives as one Motion. This scalar evaluator only
            /// forwards to it.
            /// </summary>
            private ParameterEvaluator<Motion<double>> m_parameterEvaluator;

            public override bool IsThreadSafe
            {
                get { return m_parameterEvaluator.IsThreadSafe;  }
            }

            public override bool IsTimeVarying
            {
                // Always reported as time varying, whatever the parameter evaluator reports.
                get { return true; }
            }

            /// <summary>
            /// Constructs this instance.
            /// </summary>
            /// <param name="group">The group from which to get a parameter evaluator.</param>
            /// <param name="parameter">The parameter from which to get the evaluator.</param>
            public ParameterEvaluator(EvaluatorGroup group, DoubleParameter parameter)
            {
                // The parameter evaluator comes from the same group as this evaluator.
                m_parameterEvaluator = parameter.GetEvaluator(group);
            }

            /// <summary>
            /// Copy constructor for the ParameterizedScalar evaluator.
            /// </summary>
            /// <param name="existingInstance">The existing ParameterEvaluator</param>
            /// <param name="context">The context of the cloning operation.</param>
            public ParameterEvaluator(ParameterEvaluator existingInstance, Infrastructure.CopyContext context)
                : base(existingInstance, context)
            {
                // shallow copy of the DoubleParameterEvaluator - its cloning will be handled by updating references.
                m_parameterEvaluator = existingInstance.m_parameterEvaluator;
                // A shallow copy is made first and then swapped through the context, so the clone
                // points at the context's copy of the parameter evaluator.
                UpdateEvaluatorReferences(context);
            }

            /// <summary>
            /// Updates the child evaluator references of this instance from its cloning context.
            /// </summary>
            /// <param name="context">The context of the cloning operation.</param>
            /// <remarks>
            /// <para>
            /// This method is called once immediately after cloning an Evaluator instance.  It should be
            /// overridden by derived Evaluators with any child Evaluator references they
            /// contain, passing each reference variable to context.UpdateReference().  Evaluators created
            /// with custom copy constructors should take a context as a parameter and call this
            /// method.
            /// </para>
            /// <para>
            /// UpdateEvaluatorReferences is called after all clone operations are complete, but before
            /// the context exits.  Therefore if a cloned object needs to make changes after it is
            /// resolved back with the original instance, it can do so in UpdateEvaluatorReferences.  For
            /// instance, a cloned Transition can reset its DisableIfDateRelationshipIsUnchangedFrom
            /// property to the transition being cloned if that transition exists in the context.
            /// </para>
            /// </remarks>
            public override void UpdateEvaluatorReferences(Infrastructure.CopyContext context)
            {
                m_parameterEvaluator = context.UpdateReference(m_parameterEvaluator);
            }

            /// <summary>
            /// Gets the scalar evaluated at the specified date.
            /// </summary>
            /// <param name="date">The time at which to evaluate the position.</param>
            /// <returns>The scalar value at the specified date.</returns>
            public override double Evaluate(JulianDate date)
            {
                // The full motion is evaluated and only its value is kept.
                return m_parameterEvaluator.Evaluate(date).Value;
            }

            /// <summary>
            /// Gets the value and derivatives for the scalar of the evaluator.
            /// </summary>
            /// <param name="date">The time at which to evaluate the scalar motion.</param>
            /// <param name="order">The desired number of derivatives.</param>
            /// <returns>
            /// The scalar evaluated at the specified date along with the requested number
            /// of derivatives.
            /// </returns>
            public override Motion<double> Evaluate(JulianDate date, int order)
            {
                // The parameter evaluator is called without an order, so the number of derivatives
                // returned is whatever it supplies.
                return m_parameterEvaluator.Evaluate(date);
            }

            /// <summary>
            /// Gets a value indicating whether this evaluator has all of the data needed to evaluate
            /// data at the specified date.
            /// </summary>
            /// <returns>True if this evaluator has all of the data needed to evaluate
            /// the interpolator at the specified date; otherwise, false.</returns>
            /// <remarks>
            /// For availability intervals, this is equivalent to
            /// <code>
            /// identity.GetAvailabilityIntervals().ContainsDate(date)
            /// </code>
            /// but IsAvailable may be implemented more efficiently than GetAvailabilityIntervals.
            /// </remarks>
            public override bool IsAvailable(JulianDate date)
            {
                return m_parameterEvaluator.IsAvailable(date);
            }

            /// <summary>
            /// Gets a list of <see cref="TimeInterval" />s for which this evaluator is available.
            /// </summary>
            /// <param name="consideredIntervals">
            /// The <see cref="TimeIntervalCollection" /> representing the time intervals over which
            /// the availability intervals are computed.
            /// </param>
            /// <returns>
            /// A Collection of intervals where this evaluator is available.
            /// </returns>
            /// <remarks>
            /// <para>
            /// This method computes a list of time intervals <i>I</i> such that for all
            /// values of <i>t</i>:</para>
            /// <code>
            /// IsAvailable(t) == I.Contains(t)
            /// </code>
            /// <para>
            /// It is used during a calculation to compute intervals over which an object should be
            /// treated as defined.
            /// </para>
            /// </remarks>
            /// <seealso cref="IsAvailable"/>
            public override TimeIntervalCollection GetAvailabilityIntervals(TimeIntervalCollection consideredIntervals)
            {
                return m_parameterEvaluator.GetAvailabilityIntervals(consideredIntervals);
            }

            /// <summary>
            /// Creates and returns a cloned copy of this instance.
            /// </summary>
            /// <param name="context">The context of the cloning operation.</param>
            /// <returns>An object that is a copy of this instance.</returns>
            public override object Clone(Infrastructure.CopyContext context)
            {
                return new ParameterEvaluator(this, context);
            }

            /// <summary>
            /// Releases unmanaged resources and, if disposing is true, managed resources.
            /// </summary>
            /// <param name="disposing">True if managed objects should be disposed; otherwise, false.</param>
            protected override void Dispose(bool disposing)
            {
                if (disposing)
                {
                    // This evaluator disposes the parameter evaluator it got from the group.
                    m_parameterEvaluator.Dispose();
                }
            }

            /// <summary>
            /// Gets an evaluator that caches the value of the last evaluation.  If
            /// this evaluator is already caching, this method returns it unchanged.
            /// </summary>
            /// <returns>The caching wrapper.</returns>
            public override IEvaluator GetCachingWrapper()
            {
                // Returns this instance itself, not a separate caching wrapper.
                return this;
            }
        }
        #endregion
    }
}
