/*
 * Supplies the orientation of Earth-fixed axes relative to the ICRF axes. The outer Axes object
 * holds an EarthCentralBody and hands the group a factory, so each Evaluator captures that body's
 * orientation parameters when it is built. Evaluate composes the CIP X, Y, s rotation, with X and
 * Y shifted by the celestial pole offsets, with a rotation about Z by the negative Earth rotation
 * angle, then returns the conjugate of that rotation. Definition equality compares only the
 * orientation parameters, while the hash uses the Earth body's full definition hash.
 */
using System;
using VALLELOR.Foundation.Time;
using VALLELOR.Foundation.Geometry;
using VALLELOR.Foundation.Infrastructure;
using VALLELOR.Foundation.Coordinates;

namespace VALLELOR.Foundation.Celestial
{
    /// <summary>
    /// Earth pseudo-fixed axes, defined with respect to the ICRF axes.
    /// </summary>
    internal class IcrfEarthPseudoFixedAxes : Axes
    {
        readonly EarthCentralBody m_earth;

        public IcrfEarthPseudoFixedAxes(EarthCentralBody earth)
        {
            m_earth = earth;
        }

        private IcrfEarthPseudoFixedAxes(IcrfEarthPseudoFixedAxes existingInstance,
                CopyContext context)
            : base(existingInstance, context)
        {
            // The Earth reference goes through the copy context rather than being assigned
            // directly, so the clone refers to whatever object the context maps the body to.
            m_earth = context.UpdateReference(existingInstance.m_earth);
        }

        public override object Clone(CopyContext context)
        {
            return new IcrfEarthPseudoFixedAxes(this, context);
        }

        protected override void EnumerateDependenciesOfAxesDerivedObject(
            DependencyEnumerator enumerator)
        {
            // The Earth body is reported as a dependency because the evaluator reads its
            // orientation parameters.
            enumerator.Enumerate(m_earth);
        }

        protected override int ComputeCurrentDefinitionHashCodeForAxesDerivedObject()
        {
            // The fixed seed keeps this type's hash apart from other axes that hash the same Earth
            // body.
            return HashCode.Combine(415710237,
                GetDefinitionHashCode(m_earth));
        }

        protected override bool CheckForSameDefinition(Axes other)
        {
            IcrfEarthPseudoFixedAxes otherEPF = other as IcrfEarthPseudoFixedAxes;
            // A null value or a different Axes type gives false, and two instances built on
            // different Earth bodies still match if their orientation parameters have the same
            // definition.
            return (otherEPF != null &&
                AreSameDefinition(otherEPF.m_earth.OrientationParameters,
                                  m_earth.OrientationParameters));
        }

        /// <summary>
        /// Creates an evaluator that may be used to evaluate
        /// the axes as it varies over time.
        /// </summary>
        /// <param name="group">Evaluators that are shared may be used for intermediate motions frames.</param>
        /// <returns>Evaluator that may be used to evaluate the axes.</returns>
        public override AxesEvaluator GetEvaluator(EvaluatorGroup group)
        {
            return group.CreateEvaluator(CreateEvaluator, m_earth);
        }
        private AxesEvaluator CreateEvaluator(EvaluatorGroup group, EarthCentralBody earth)
        {
            // The orientation parameters are read once here, so replacing them on the body later
            // does not affect an evaluator that already exists.
            return new Evaluator(earth.OrientationParameters);
        }
        private class Evaluator : AxesEvaluator
        {
            private readonly TimeIntervalCollection<Axes> m_definedInIntervals;
            private readonly EarthOrientationParameters m_eop;


            public override TimeIntervalCollection<Axes> DefinedInIntervals
            {
                get { return m_definedInIntervals; }
            }
            public override bool IsThreadSafe
            {
                get { return true; }
            }

            public override bool IsTimeVarying
            {
                get { return true; }
            }
            public Evaluator(EarthOrientationParameters eop)
            {
                m_eop = eop;
                // A null value is replaced with a default EarthOrientationParameters, so Evaluate
                // never dereferences null.
                if (m_eop == null)
                    m_eop = new EarthOrientationParameters();

                // The ICRF axes are read from the CentralBodiesFacet of the current context at
                // construction, and the defined-in collection holds those axes for all time.
                Axes icrf = CentralBodiesFacet.GetFromContext().SolarSystemBarycenter.InertialFrame.Axes;
                m_definedInIntervals = CreateConstantDefinedIn(icrf);
            }
            private Evaluator(Evaluator existingInstance, CopyContext context)
                : base(existingInstance, context)
            {
                m_definedInIntervals = context.UpdateReference(existingInstance.m_definedInIntervals);
                m_eop = context.UpdateReference(existingInstance.m_eop);
            }

            public override object Clone(CopyContext context)
            {
                return new Evaluator(this, context);
            }
            protected override void Dispose(bool disposing)
            {

            }
            /// <summary>
            /// Availability is not restricted here: every date reports true, and the next method
            /// returns the considered intervals unchanged.
            /// </summary>
            public override bool IsAvailable(JulianDate date)
            {
                return true;
            }
            public override TimeIntervalCollection GetAvailabilityIntervals(
                TimeIntervalCollection consideredIntervals)
            {
                return consideredIntervals;
            }
            public override void UpdateEvaluatorReferences(CopyContext context)
            {
            }
            public override UnitQuaternion Evaluate(VALLELOR.Foundation.Time.JulianDate date)
            {
                // The rotation about Z uses the negated Earth rotation angle.
                ElementaryRotation rotationAboutZ = new ElementaryRotation(AxisIndicator.Z,
                                                        -IcrfXYSRotation.ComputeEarthRotationAngle(date));


                // The array holds X, Y and s in that order, already in radians.
                double[] xys = IcrfXYSRotation.ComputeXYSInRadians(date);
                double xRad = xys[0];
                double yRad = xys[1];
                double sRad = xys[2];

                // Apply Earth orientation parameters
                Rectangular polarOffset = m_eop.ComputeCelestialPoleOffset(date).Multiply(
                    Constants.RadiansPerArcSecond);
                // The pole offset arrives in arcseconds and was scaled to radians above, and it
                // corrects only X and Y while s stays as computed.
                xRad = xRad + polarOffset.X;
                yRad = yRad + polarOffset.Y;

                //Combine with ERA and form rotation
                Matrix3By3 icrfRotation = IcrfXYSRotation.ComputeXYSRotation(xRad,
                                             yRad, sRad).Multiply(rotationAboutZ);
                // The matrix applies the XYS rotation after the Earth-rotation step, and the
                // conjugate of its quaternion, which is the inverse rotation, is the value
                // returned.
                UnitQuaternion unitQ = new UnitQuaternion(icrfRotation);
                return unitQ.Conjugate();
            }
            public override Motion<UnitQuaternion, Cartesian> Evaluate(JulianDate date, int order)
            {
                UnitQuaternion q = Evaluate(date);
                // For order 0 only the orientation is returned, with no rate.
                if (order > 0)
                {
                    // The axes turn about their Z axis (the CIP) at the Earth's rate, slowed by the
                    // length-of-day excess in seconds; the rate is given in the ICRF axes.
                    Cartesian[] motion = new Cartesian[order];
                    // For example, with a length-of-day excess of 0.002 s, the factor is 1 −
                    // 0.002/86400 ≈ 1 − 2.3e-8, which gives a rate of about 7.292114979e-05 rad/s.
                    motion[0] = new Cartesian(0.0, 0.0, 7.29211514670698e-05 * (1.0 - m_eop.ComputeLengthOfDayCorrection(date) / TimeConstants.SecondsPerDay)).Rotate(q.Conjugate());
                    return new Motion<UnitQuaternion, Cartesian>(q, motion);
                }
                else
                    return new Motion<UnitQuaternion, Cartesian>(q);
            }
        }
    }
}
