using System;
using VALLELOR.Foundation.Coordinates;
using VALLELOR.Foundation.Infrastructure;
using VALLELOR.Foundation.Time;

namespace VALLELOR.Foundation.Geometry
{
    /// <summary>
    /// On-demand calculator of the covariance of a point.
    /// </summary>
    public abstract class DynamicCovariance3By3 : DefinitionalObject
    {
        /// <summary>
        /// Gets the axes defining the orientation of the ellipsoid. The adjoining
        /// sizes define the size along each of the direction vectors of the axes.
        /// </summary>
        /// <value>The orientation axes of the ellipsoid.</value>
        /// <remarks>
        /// The returned axes may be non-varying, even if the covariance is time
        /// varying (that is, it depends on date). In this case, use the caching
        /// version of this method as the type-safe wrapper around this function
        /// does not indicate the possibility of varying output.
        /// </remarks>
        public abstract Axes OrientationAxes { get; }

        /// <summary>
        /// Performs a deep equality comparison as if by the == operator.
        /// </summary>
        /// <param name="other">The object to compare this object to.</param>
        /// <returns>True if the definition of the two objects is the same.
        /// False if the two definitions differ.</returns>
        public abstract bool CheckForSameDefinition(DynamicCovariance3By3 other);

        /// <summary>
        /// Gets the hash code of this <see cref="DynamicCovariance3By3"/>.
        /// </summary>
        protected abstract int ComputeCurrentDefinitionHashCodeForDynamicCovariance3By3DerivedObject();

        /// <summary>
        /// Enumerates this object's dependencies including this object in the enumeration.
        /// </summary>
        /// <param name="enumerator">Enumerator to use to enumerate the dependencies.</param>
        protected abstract void EnumerateDependenciesOfDynamicCovariance3By3DerivedObject(DependencyEnumerator enumerator);

        ///<summary>
        /// Gets an object that will evaluate the covariance of a point over time, in
        /// terms of the specified <see cref="Axes"/>.
        ///</summary>
        /// <param name="definedIn">The axes in which the desired <see cref="Covariance3By3"/> is defined.</param>
        /// <param name="group">The evaluator group the new <see cref="Covariance3By3Evaluator"/> instance will be added to.</param>
        ///<returns>An evaluator object.</returns>
        public abstract Covariance3By3Evaluator GetEvaluator(Axes definedIn, EvaluatorGroup group);

        ///<summary>
        /// Retrieves an object that will evaluate the covariance of a point over time,
        /// in the same axes that produced by <see cref="OrientationAxes"/>.
        ///</summary>
        /// <param name="group">The evaluator group the new <see cref="Covariance3By3Evaluator"/> instance will be added to.</param>
        ///<returns>An evaluator object.</returns>
        public abstract Covariance3By3Evaluator GetEvaluator(EvaluatorGroup group);

        /// <summary>
        /// Initializes a new instance of the <see cref="DynamicCovariance3By3"/> class.
        /// </summary>
        protected DynamicCovariance3By3()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DynamicCovariance3By3"/> class.
        /// </summary>
        /// <param name="existingInstance">The existing instance to copy from.</param>
        /// <param name="context">The context to copy the instance into.</param>
        protected DynamicCovariance3By3(DynamicCovariance3By3 existingInstance, CopyContext context)
            : base(existingInstance, context)
        {
        }

        /// <summary>
        /// Performs a deep equality comparison as if by the == operator.
        /// This function doesn't check if objects are of the same type because it can assume comparison target is of the right type.
        /// </summary>
        /// <param name="other">The object to compare this object to.</param>
        /// <returns>True if the definition of the two objects is the same.
        /// False if the two definitions differ.</returns>
        protected sealed override bool CheckForSameDefinition(DefinitionalObject other)
        {
            // A null or differently typed argument makes the cast yield null, so the result is
            // false without calling the derived overload. That overload therefore always receives
            // a non-null argument.
            DynamicCovariance3By3 otherAsRequestedType = other as DynamicCovariance3By3;
            return otherAsRequestedType != null && this.CheckForSameDefinition(otherAsRequestedType);
        }

        /// <summary>
        /// Gets the hash code of this <see cref="DefinitionalObject"/>.
        /// </summary>
        protected sealed override int ComputeCurrentDefinitionHashCode()
        {
            // Derived types supply the hash only through this abstract method. It must agree with
            // CheckForSameDefinition, so that equal definitions give equal hashes.
            return this.ComputeCurrentDefinitionHashCodeForDynamicCovariance3By3DerivedObject();
        }

        /// <summary>
        /// Enumerates this object's dependencies including this object in the enumeration.
        /// </summary>
        /// <param name="enumerator">Enumerator to use to enumerate the dependencies.</param>
        public sealed override void EnumerateDependencies(DependencyEnumerator enumerator)
        {
            this.EnumerateDependenciesOfDynamicCovariance3By3DerivedObject(enumerator);
        }

        ///<summary>
        /// Gets an object that will evaluate the covariance of a point over time, in
        /// terms of the specified <see cref="Axes"/>.
        ///</summary>
        /// <param name="definedIn">The axes in which the desired <see cref="Covariance3By3"/> is defined.</param>
        ///<returns>An evaluator object.</returns>
        public Covariance3By3Evaluator GetEvaluator(Axes definedIn)
        {
            // The group exists only while this one evaluator is built, so nothing it creates is
            // shared with other evaluators. To share, use the overload that takes a group.
            using (ScopedEvaluatorGroup group = new ScopedEvaluatorGroup())
            {
                return GetEvaluator(definedIn, group);
            }
        }

        ///<summary>
        /// Retrieves an object that will evaluate the covariance of a point over time,
        /// in the same axes that produced by <see cref="OrientationAxes"/>.
        ///</summary>
        ///<returns>An evaluator object.</returns>
        public Covariance3By3Evaluator GetEvaluator()
        {
            using (ScopedEvaluatorGroup group = new ScopedEvaluatorGroup())
            {
                return GetEvaluator(group);
            }
        }

        /// <summary>
        /// Retrieves the standard deviation, or sigma value, for the covariance. The standard deviation
        /// is the size of the ellipsoid representing the covariance, along each of the 
        /// axes of the ellipsoid as defined by <see cref="OrientationAxes"/> for one of the
        /// standard units of measure.
        /// </summary>
        /// <returns>An evaluator object.</returns>
        public MotionEvaluator<Cartesian> GetStandardDeviationEvaluator()
        {
            using (ScopedEvaluatorGroup group = new ScopedEvaluatorGroup())
            {
                // A factor of 1 gives the unscaled one-sigma sizes.
                return GetEllipsoidSizeEvaluator(1, group);
            }
        }

        /// <summary>
        /// Retrieves the standard deviation, or sigma value, for the covariance. The standard deviation
        /// is the size of the ellipsoid representing the covariance, along each of the 
        /// axes of the ellipsoid as defined by <see cref="OrientationAxes"/> for one of the
        /// standard units of measure.
        /// </summary>
        /// <param name="group">The evaluator group the new <see cref="MotionEvaluator{VALLELOR#Foundation#Coordinates#Cartesian}"/> instance will be added to.</param>
        /// <returns>An evaluator object.</returns>
        public MotionEvaluator<Cartesian> GetStandardDeviationEvaluator(EvaluatorGroup group)
        {
            return GetEllipsoidSizeEvaluator(1, group);
        }

        ///<summary>
        /// Retrieves an evaluator that returns the covariance of a 3-dimensional value
        /// scaled by the given factor. The factor may be used to convert between units, or
        /// to scale the ellipsoid. For example, passing in a sigma factor of 3.0 will
        /// scale the ellipsoid so it represents three standard deviations, and passing
        /// in a factor of 1,000 will scale the ellipsoid meant for kilometers so that it
        /// represents meters.
        /// </summary>
        /// <param name="sigmaFactor">The factor to scale the ellipsoid.</param>
        /// <returns>An evaluator object.</returns>
        public MotionEvaluator<Cartesian> GetEllipsoidSizeEvaluator(Scalar sigmaFactor)
        {
            using (ScopedEvaluatorGroup group = new ScopedEvaluatorGroup())
            {
                return GetEllipsoidSizeEvaluator(sigmaFactor, group);
            }
        }

        ///<summary>
        /// Retrieves an evaluator that returns the covariance of a 3-dimensional value
        /// scaled by the given factor. The factor may be used to convert between units, or
        /// to scale the ellipsoid. For example, passing in a sigma factor of 3.0 will
        /// scale the ellipsoid so it represents three standard deviations, and passing
        /// in a factor of 1,000 will scale the ellipsoid meant for kilometers so that it
        /// represents meters.
        /// </summary>
        /// <param name="sigmaFactor">The factor to scale the ellipsoid.</param>
        /// <param name="group">The evaluator group the new <see cref="MotionEvaluator{VALLELOR#Foundation#Coordinates#Cartesian}"/> instance will be added to.</param>
        /// <returns>An evaluator object.</returns>
        public MotionEvaluator<Cartesian> GetEllipsoidSizeEvaluator(Scalar sigmaFactor, EvaluatorGroup group)
        {
            // The factory receives the same group, so the covariance and factor evaluators it
            // builds join that group as well.
            return group.CreateEvaluator<MotionEvaluator<Cartesian>, Scalar>(CreateSizeEvaluator, sigmaFactor);
        }

        private MotionEvaluator<Cartesian> CreateSizeEvaluator(EvaluatorGroup group, Scalar sigmaFactor)
        {
            // The covariance evaluator is requested in OrientationAxes, so the sizes lie along the
            // ellipsoid's own axes rather than any caller-chosen axes.
            return new SizeEvaluator(GetEvaluator(group), sigmaFactor.GetEvaluator(group));
        }

        private sealed class SizeEvaluator : MotionEvaluator<Cartesian>
        {
            private MotionEvaluator<Covariance3By3SizeAndOrientation, Covariance3By3Derivative> m_interpolator;
            private ScalarEvaluator m_factor;

            public override bool IsTimeVarying
            {
                // The result varies over time if either the covariance or the factor does.
                get { return m_interpolator.IsTimeVarying || m_factor.IsTimeVarying; }
            }

            public override bool IsThreadSafe
            {
                // The result is thread safe only when both inputs are.
                get { return m_interpolator.IsThreadSafe && m_factor.IsThreadSafe; }
            }

            public SizeEvaluator(MotionEvaluator<Covariance3By3SizeAndOrientation, Covariance3By3Derivative> interpolator, ScalarEvaluator factor)
            {
                m_interpolator = interpolator;
                m_factor = factor;
            }

            private SizeEvaluator(SizeEvaluator existingInstance, CopyContext context)
                : base(existingInstance, context)
            {
                m_interpolator = existingInstance.m_interpolator;
                m_factor = existingInstance.m_factor;
                // The fields first point at the source's evaluators and are then remapped through
                // the context to their copies, where the context holds them.
                UpdateEvaluatorReferences(context);
            }

            public override bool IsAvailable(JulianDate date)
            {
                return m_interpolator.IsAvailable(date) && m_factor.IsAvailable(date);
            }

            public override TimeIntervalCollection GetAvailabilityIntervals(TimeIntervalCollection consideredIntervals)
            {
                // The factor's intervals are computed first and then narrowed by the interpolator,
                // so the result is available only where both are.
                TimeIntervalCollection sizeIntervals = m_factor.GetAvailabilityIntervals(consideredIntervals);
                return m_interpolator.GetAvailabilityIntervals(sizeIntervals);
            }

            public override void UpdateEvaluatorReferences(CopyContext context)
            {
                m_interpolator = context.UpdateReference(m_interpolator);
                m_factor = context.UpdateReference(m_factor);
            }

            public override Motion<Cartesian> Evaluate(JulianDate time, int order)
            {
                Motion<Covariance3By3SizeAndOrientation, Covariance3By3Derivative> baseCovariance =
                    m_interpolator.Evaluate(time, order);
                // realOrder counts the value plus the run of defined sigma derivatives, stopping
                // at the first undefined one. The result may therefore be shorter than order + 1.
                // Example: order 2 with the first derivative defined and the second undefined
                // gives realOrder 2.
                int realOrder = 1;
                while (realOrder <= baseCovariance.Order && !baseCovariance[realOrder].SigmaDerivatives.IsUndefined)
                    ++realOrder;
                // The factor's own derivatives enter by the product rule, so the result holds no
                // more orders than the factor gives.
                Motion<double> factor = m_factor.Evaluate(time, realOrder - 1);
                realOrder = Math.Min(realOrder, factor.Order + 1);

                Cartesian[] result = new Cartesian[realOrder];
                // Example: sigmas (2, 3, 4) with a factor of 3 give (6, 9, 12).
                for (int i = 0; i < realOrder; ++i)
                {
                    result[i] = Cartesian.Zero;
                    for (int j = 0; j <= i; ++j)
                        result[i] += NumericalMethods.Advanced.Binomial.BinomialCoefficient(i, j) * factor[j] *
                                     (j == i ? baseCovariance.Value.Sigmas : baseCovariance[i - j].SigmaDerivatives);
                }

                return new Motion<Cartesian>(result);
            }

            public override object Clone(CopyContext context)
            {
                return new SizeEvaluator(this, context);
            }

            protected override void Dispose(bool disposing)
            {
                if (disposing)
                {
                    // Both inputs are disposed together with this evaluator.
                    m_interpolator.Dispose();
                    m_factor.Dispose();
                }
            }
        }
    }
}
