using System;
using VALLELOR.Foundation.Coordinates;
using VALLELOR.Foundation.Geometry;
using VALLELOR.Foundation.Infrastructure;
using VALLELOR.Foundation.Time;

namespace VALLELOR.Foundation.Celestial
{
    /// <summary>
    /// The especial Celestial tri-axes standard <see href="http://en.wikipedia.org/wiki/IAU_Celestial_Pole">defined by the IAU Working Group on Cartographic Coordinates and Rotational Elements</see> for the given central body.
    /// </summary>
    public class CentralBodyInertialAxes : Axes
    {

        /// <summary>
        /// This method is provided a date and will return the IAU orientation parameter values at the given date.
        /// </summary>
        /// <param name="date">The time for which to compute orientation parameter values.</param>
        /// <returns>Returns the <see cref="IauOrientationParameters"/> for the specified point and computes the orientation angles at the date provided.</returns>
        public delegate IauOrientationParameters ComputeOrientationParameters(JulianDate date);

        /// <summary>
        /// The delegate is called once per evaluator, at J2000, so the axes hold the pole
        /// orientation of that single epoch.
        /// </summary>
        private ComputeOrientationParameters m_function;

        /// <summary>
        /// Initializes a new instance of the <see cref="CentralBodyInertialAxes"/> class.
        /// </summary>
        /// <param name="orientationFunction">The function used to compute the orientation parameters for this body.</param>
        public CentralBodyInertialAxes(ComputeOrientationParameters orientationFunction)
        {
            m_function = orientationFunction;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CentralBodyInertialAxes"/> class.
        /// </summary>
        /// <param name="existingInstance">Existing instance of the class to copy.</param>
        /// <param name="context">Context for cloning.</param>
        protected CentralBodyInertialAxes(CentralBodyInertialAxes existingInstance, CopyContext context)
            : base(existingInstance, context)
        {
            // The delegate goes through the copy context so a deep copy can remap it along with
            // the rest of the object graph.
            m_function = context.UpdateReference(existingInstance.m_function);
        }
        
        /// <summary>
        /// Creates a new object that is a copy of the current <see cref="Axes" /> instance.
        /// </summary>
        /// <param name="context">Context for cloning.</param>
        /// <returns>A new instance of the current <see cref="Axes" /> instance.</returns>
        public override object Clone(CopyContext context)
        {
            return new CentralBodyInertialAxes(this, context);
        }

        /// <summary>
        /// The method should enumerate all the dependencies of this instance 
        /// that implement the <see cref="IDefinitional" /> interface. The provided 
        /// <paramref name="enumerator" /> can be called with each dependency.
        /// </summary>
        /// <param name="enumerator">This method should call the <see cref="DependencyEnumerator.Invoke(IDefinitional)" /> method with each dependency of this instance.</param>
        protected override void EnumerateDependenciesOfAxesDerivedObject(DependencyEnumerator enumerator)
        {
        }

        /// <summary>
        /// Returns the computed hash code of this instance as it currently exists. This
        /// method should never throw an exception, and unlike GetHashCode, should not
        /// compute and store the result.
        /// </summary>
        /// <returns>An <see cref="int" /> representing the current definition of this object.</returns>
        protected override int ComputeCurrentDefinitionHashCodeForAxesDerivedObject()
        {
            // The fixed constant keeps the hash apart from other axes types that hash the same
            // delegate.
            return HashCode.Combine(-1800122400, DefinitionalObject.GetDefinitionHashCode(m_function));
        }

        /// <summary>
        /// Creates an <see cref="AxesEvaluator" /> given a <see cref="EvaluatorGroup"/> to use
        /// for the creation of any dependent evaluators.
        /// </summary>
        /// <param name="group">The EvaluatorGroup to use to access and create any dependent evaluators.</param>
        /// <returns>The created evaluator.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="group"/> is null.</exception>
        public override AxesEvaluator GetEvaluator(EvaluatorGroup group)
        {
            if (group == null)
            {
                throw new ArgumentNullException("group");
            }
            // The group may cache and share the evaluator, which is why creation goes through this
            // callback and not straight through the constructor.
            return group.CreateEvaluator(CreateEvaluator);
        }

        /// <summary>
        /// Creates an <see cref="AxesEvaluator" /> for this axes.
        /// </summary>
        /// <param name="group">The group to use for creating descendent evaluators during this evaluator's construction.</param>
        /// <returns>An axes evaluator.</returns>
        private AxesEvaluator CreateEvaluator(EvaluatorGroup group)
        {
            return new Evaluator(m_function);
        }

        /// <summary>
        /// Checks to see if this instance and the other instance represent the same axes definition.  This
        /// method is provided so that derived classes do not have to override the <see cref="operator==" /> operator.
        /// </summary>
        /// <param name="other">The other instance.</param>
        /// <returns>Returns true if this instance and the other instance represent the same definition, false otherwise.</returns>
        protected override bool CheckForSameDefinition(Axes other)
        {
            CentralBodyInertialAxes otherAsAxisAlignedIcrf = other as CentralBodyInertialAxes;
            // Definitions match only when they hold the same delegate instance; two delegates that
            // compute the same values still count as different axes.
            return otherAsAxisAlignedIcrf != null  && m_function == otherAsAxisAlignedIcrf.m_function;
        }

        private class Evaluator : AxesEvaluator
        {
            public override TimeIntervalCollection<Axes> DefinedInIntervals
            {
                get
                {
                    // The axes are always expressed in the solar system barycenter inertial axes,
                    // over all time.
                    return CreateConstantDefinedIn(m_definedIn);
                }
            }


            public override bool IsThreadSafe
            {
                // The evaluator keeps no state after construction, so concurrent calls cannot
                // interfere.
                get { return true; }
            }


            public override bool IsTimeVarying
            {
                // The orientation is fixed at J2000, so every date gives the same rotation.
                get { return false; }
            }

            private IauOrientationParameters m_paramsJ2000;
            /// <summary>
            /// This is resolved from the current context when the evaluator is built, so later
            /// changes to the context do not affect it.
            /// </summary>
            private Axes m_definedIn = CentralBodiesFacet.GetFromContext().SolarSystemBarycenter.InertialFrame.Axes;

            public Evaluator(ComputeOrientationParameters computeFunction)
            {
                // The parameters are computed here once; Evaluate ignores its date and reuses
                // them.
                m_paramsJ2000 = computeFunction(TimeConstants.J2000);
            }

            public Evaluator(Evaluator existingInstance, CopyContext context)
                : base(existingInstance, context)
            {
                m_paramsJ2000 = context.UpdateReference(existingInstance.m_paramsJ2000);
                m_definedIn = context.UpdateReference(existingInstance.m_definedIn);
            }

            public override void UpdateEvaluatorReferences(CopyContext context)
            {
            }

            /// <summary>
            /// Frees, releases, or resets unmanaged resources, except on managed objects since they may be garbage
            /// collected.
            /// </summary>
            protected override void Dispose(bool disposing)
            {
            }

            public override UnitQuaternion Evaluate(JulianDate date)
            {
                // The date argument is ignored; the rotation depends only on the stored J2000 pole
                // right ascension and declination.
                Matrix3By3 rotation = RotationMtx(m_paramsJ2000.RightAscension, m_paramsJ2000.Declination);
                return new UnitQuaternion(rotation);
            }

            public override Motion<UnitQuaternion, Cartesian> Evaluate(JulianDate x, int order)
            {
                // Every derivative is left unset because the axes do not rotate, so the motion
                // carries the requested number of empty entries.
                Cartesian[] r = new Cartesian[order];
                return new Motion<UnitQuaternion, Cartesian>(Evaluate(x), r);
            }

            static private Matrix3By3 RotationMtx(double alpha, double delta)
            {
                // The x axis lies in the reference equator, 90 degrees ahead of the pole's right
                // ascension, which is the node of the body equator. For alpha = 0 it is (0, 1, 0).
                Cartesian xi = new Cartesian(Math.Cos(alpha + Constants.HalfPi), Math.Sin(alpha + Constants.HalfPi), 0);
                double t = Math.Cos(delta);
                // The z axis is the pole direction. For delta = pi/2 it is (0, 0, 1) whatever
                // alpha is.
                Cartesian unitZ = new Cartesian(t * Math.Cos(alpha), t * Math.Sin(alpha), Math.Sin(delta));
                // Pole cross node completes a right-handed set. With x perpendicular to z, the
                // cross product is already unit length.
                Cartesian eta = unitZ.Cross(xi);

                // The axis vectors fill the rows, so the matrix carries reference-axis components
                // into body-axis components.
                Matrix3By3 mtx = new Matrix3By3(xi.X, xi.Y, xi.Z, eta.X, eta.Y, eta.Z, unitZ.X, unitZ.Y, unitZ.Z);
                return mtx;
            }

            public override object Clone(CopyContext context)
            {
                return new Evaluator(this, context);
            }

            /// <summary>
            /// Determines whether the axes are available at the specified time.
            /// </summary>
            /// <param name="date">The date to check for availability.</param>
            /// <returns>
            /// 	<c>true</c> if the axes evaluator is available at the specified time; otherwise, <c>false</c>.
            /// </returns>
            public override bool IsAvailable(JulianDate date)
            {
                return true;
            }

            /// <summary>
            /// Gets the intervals during which this AxesEvaluator is available.  The axes are available at all times.
            /// </summary>
            /// <param name="consideredIntervals">The intervals over which availability is considered.</param>
            /// <returns>An infinite interval collection.</returns>
            public override TimeIntervalCollection GetAvailabilityIntervals(TimeIntervalCollection consideredIntervals)
            {
                return TimeIntervalCollection.Infinite;
            }
        }
    }
}
