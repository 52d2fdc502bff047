using System;
using VALLELOR.Foundation.Celestial;
using VALLELOR.Foundation.Coordinates;
using VALLELOR.Foundation.Infrastructure;
using VALLELOR.Foundation.Time;

namespace VALLELOR.Foundation.Geometry
{
    /// <summary>
    /// This point type uses data provided by the
    /// Jet Propulsion Laboratory's (JPL) Development
    /// Ephemeris (DE) files.
    /// </summary>
    public class JplDECenterOfMassPoint : Point
    {
        private JplDE m_jplInstance;
        private JplDECentralBody m_centralBody;

        /// <summary>
        /// Gets or sets the file to use for evaluation.
        /// </summary>
        public JplDE JplDE
        {
            get { return m_jplInstance; }
            set
            {
                ThrowIfFrozen();
                m_jplInstance = value;
            }
        }

        /// <summary>
        /// Gets or sets the central body being requested from the file.
        /// </summary>
        public JplDECentralBody CentralBody
        {
            get { return m_centralBody; }
            set
            {
                ThrowIfFrozen();
                m_centralBody = value;
            }
        }

        ///<summary>
        /// JplDECenterOfMassPoint constructor.
        ///</summary>
        public JplDECenterOfMassPoint()
        {
        }

        ///<summary>
        /// JplDECenterOfMassPoint constructor.
        ///</summary>
        ///<param name="jplDE">JPL instance to get info from.</param>
        ///<param name="centralBody">Central body in JPL instance.</param>
        public JplDECenterOfMassPoint(JplDE jplDE, JplDECentralBody centralBody)
        {
            m_jplInstance = jplDE;
            m_centralBody = centralBody;
        }

        /// <summary>
        /// Initializes a new instance as a copy of an existing instance.
        /// </summary>
        /// <param name="existingInstance">The existing instance to copy.</param>
        /// <param name="context"> The context to use for making the copy.</param>
        protected JplDECenterOfMassPoint(JplDECenterOfMassPoint existingInstance, CopyContext context)
            : base(existingInstance, context)
        {
            m_jplInstance = context.UpdateReference(existingInstance.m_jplInstance);
            m_centralBody = existingInstance.m_centralBody;
        }

        /// <summary>
        /// Clone operation for JplDECenterOfMassPoint
        /// </summary>
        /// <param name="context">Context to use for making a clone.</param>
        public override object Clone(CopyContext context)
        {
            return new JplDECenterOfMassPoint(this, context);
        }

        /// <summary>
        /// Enumerates the dependents for JplDECenterOfMassPoint.
        /// </summary>
        /// <param name="enumerator">The enumerator to use for
        /// enumerating the  dependents.</param>
        protected override void EnumerateDependenciesOfPointDerivedObject(
            DependencyEnumerator enumerator)
        {
            enumerator.Enumerate(m_jplInstance);
        }

        /// <summary>
        /// Computes the hash code for this instance. Only definitional data
        /// is used in the hash code.
        /// </summary>
        protected override int ComputeCurrentDefinitionHashCodeForPointDerivedObject()
        {
            // The central body enters the hash as its integer value, and the constant seeds the
            // hash to this point type.
            return HashCode.Combine(0x2A6AB342,
                DefinitionalObject.GetDefinitionHashCode(m_jplInstance), (int)m_centralBody);
        }

        /// <summary>
        /// Determines whether or not this instance has the same definitional data as 
        /// another instance.
        /// </summary>
        /// <param name="other">The instance to compare with.</param>
        /// <returns><see langword="true"/> if this instance has the same definitional 
        /// data as the <paramref name="other"/> instance; otherwise, <see langword="false"/></returns>
        protected override bool CheckForSameDefinition(Point other)
        {
            JplDECenterOfMassPoint jplDECenterOfMassPoint = other as JplDECenterOfMassPoint;
            return (jplDECenterOfMassPoint != null) &&
                DefinitionalObject.AreSameDefinition(m_centralBody, jplDECenterOfMassPoint.m_centralBody) &&
                DefinitionalObject.AreSameDefinition(m_jplInstance, jplDECenterOfMassPoint.m_jplInstance);
        }

        ///<inheritdoc/>
        public override PointEvaluator GetEvaluator(EvaluatorGroup group)
        {
            if (group == null)
            {
                throw new ArgumentNullException("group");
            }

            return group.CreateEvaluator(CreateEvaluator);
        }

        private PointEvaluator CreateEvaluator(EvaluatorGroup group)
        {
            // Only enum values from 0 to 10 are accepted. A value cast from an out-of-range
            // integer is rejected here, before it is used as a data index.
            if ((int)CentralBody < 0 || (int)CentralBody > 10)
            {
                throw new InvalidOperationException(ModelsLocalization.JplDECentralBodyHasInvalidValue);
            }

            if (JplDE == null)
            {
                throw new PropertyInvalidException("JplDE", PropertyInvalidException.PropertyCannotBeNull);
            }

            // The central body value is cast directly to a data index, which relies on the two
            // enums sharing their numbering.
            JplDEFileEvaluator evaluator = JplDE.File.GetEvaluator((JplDEDataIndex)CentralBody, group);
            double earthMoonMassRatio = JplDE.EarthMoonMassRatio;
            bool isMoon = false;
            JplDEFileEvaluator moonEvaluator = null;
            // For Earth, the Moon series is also read, because the Earth position is derived from
            // the Earth–Moon barycenter and the Moon's offset.
            if (CentralBody == JplDECentralBody.Earth)
            {
                moonEvaluator = JplDE.File.GetEvaluator(JplDEDataIndex.Moon, group);
            }
            // Moon positions are expressed relative to Earth, so this flag changes the frame
            // reported by DefinedInIntervals.
            if (CentralBody == JplDECentralBody.Moon)
            {
                isMoon = true;
            }

            return new Evaluator(evaluator, moonEvaluator, earthMoonMassRatio, isMoon);
        }

        private sealed class Evaluator : PointEvaluator
        {
            private JplDEFileEvaluator m_evaluator;
            private JplDEFileEvaluator m_moonEvaluator;
            private readonly double m_earthMoonMassRatio;
            private readonly bool m_isMoon;

            ///<inheritdoc/>
            public override TimeIntervalCollection<ReferenceFrame> DefinedInIntervals
            {
                get 
                {
                    if (m_isMoon)
                    {
                        return CreateConstantDefinedIn(CentralBodiesFacet.GetFromContext().Earth.InertialFrame); 
                    }
                    return CreateConstantDefinedIn(CentralBodiesFacet.GetFromContext().SolarSystemBarycenter.InertialFrame); 
                }
            }

            ///<inheritdoc/>
            public override bool IsThreadSafe
            {
                get
                {
                    // A missing Moon evaluator counts as thread-safe, so a non-Earth body depends
                    // only on its main evaluator.
                    return (m_evaluator == null ? true : m_evaluator.IsThreadSafe) &&
                        (m_moonEvaluator == null ? true : m_moonEvaluator.IsThreadSafe);
                }
            }

            ///<inheritdoc/>
            public override bool IsTimeVarying
            {
                get
                {
                    return (m_evaluator != null && m_evaluator.IsTimeVarying) ||
                        (m_moonEvaluator != null && m_moonEvaluator.IsTimeVarying);
                }
            }

            internal Evaluator(JplDEFileEvaluator evaluator, JplDEFileEvaluator moonEvaluator, double earthMoonMassRatio, bool isMoon)
            {
                m_evaluator = evaluator;
                m_earthMoonMassRatio = earthMoonMassRatio;
                m_isMoon = isMoon;
                m_moonEvaluator = moonEvaluator;
            }

            private Evaluator(Evaluator existingInstance, CopyContext context)
                : base(existingInstance, context)
            {
                m_evaluator = existingInstance.m_evaluator;
                m_earthMoonMassRatio = existingInstance.m_earthMoonMassRatio;
                m_isMoon = existingInstance.m_isMoon;
                m_moonEvaluator = existingInstance.m_moonEvaluator;

                UpdateEvaluatorReferences(context);
            }

            /// <inheritdoc/>
            public override void UpdateEvaluatorReferences(CopyContext context)
            {
                m_evaluator = (JplDEFileEvaluator)context.UpdateReference(m_evaluator);
                m_moonEvaluator = (JplDEFileEvaluator)context.UpdateReference(m_moonEvaluator);
            }

            /// <inheritdoc/>
            public override object Clone(CopyContext context)
            {
                return new Evaluator(this, context);
            }

            ///<inheritdoc/>
            public override bool IsAvailable(JulianDate date)
            {
                // EvaluatorHelper is passed the Moon evaluator even when that evaluator is null,
                // for bodies other than Earth. An Earth point is available only where both series
                // are available.
                return EvaluatorHelper.IsAvailable(date, m_evaluator) &&
                        EvaluatorHelper.IsAvailable(date, m_moonEvaluator);
            }

            ///<inheritdoc/>
            public override TimeIntervalCollection GetAvailabilityIntervals(TimeIntervalCollection consideredIntervals)
            {
                return EvaluatorHelper.AvailabilityIntervals(consideredIntervals, m_evaluator).Intersect(
                        EvaluatorHelper.AvailabilityIntervals(consideredIntervals, m_moonEvaluator));
            }

            ///<inheritdoc/>
            public override Cartesian Evaluate(JulianDate date)
            {
                double[] result = m_evaluator.Evaluate(date);

                Cartesian position;
                if (m_moonEvaluator != null)
                {
                    // We know for sure that the moon doesn't take into account the
                    // EMB but we need to update it if the JPL object were to have a 
                    // value where the Barycenter's position isn't respected
                    double[] moonResult = m_moonEvaluator.Evaluate(date);

                    // The Moon's share of the Earth–Moon offset is 1/(1+ratio). For example, with
                    // a ratio of 81.3 the factor is about 0.01215, so Earth lies about 1.2% of the
                    // Moon vector away from the barycenter.
                    double ratio = 1.0 / (1.0 + m_earthMoonMassRatio);

                    // The file gives kilometres, and multiplying by 1000 converts them to metres.
                    position = new Cartesian(
                        (result[0] - (moonResult[0] * ratio)) * 1000d,
                        (result[1] - (moonResult[1] * ratio)) * 1000d,
                        (result[2] - (moonResult[2] * ratio)) * 1000d);
                }
                else
                {
                    position = new Cartesian(result[0] * 1000d, result[1] * 1000d, result[2] * 1000d);
                }

                return position;
            }

            ///<inheritdoc/>
            public override Motion<Cartesian> Evaluate(JulianDate date, int order)
            {
                Motion<double[]> result = m_evaluator.Evaluate(date, order);

                Cartesian[] resultCartesian;
                if (m_moonEvaluator != null)
                {
                    // We know for sure that the moon doesn't take into account the
                    // EMB but we need to update it if the JPL object were to have a 
                    // value where the Barycenter's position isn't respected
                    Motion<double[]> moonResult = m_moonEvaluator.Evaluate(date, order);

                    // The array size follows the order the evaluator returned, which may differ
                    // from the order that was requested.
                    resultCartesian = new Cartesian[result.Order + 1];
                    // Each successive derivative in the file is per day. The factor starts at 1000
                    // to turn kilometres into metres and is then divided by 86400 at each order,
                    // so velocity is in metres per second and acceleration is in metres per second
                    // squared.
                    double mulFactor = 1000d;
                    double ratio = 1.0 / (1.0 + m_earthMoonMassRatio);

                    for (int i = 0; i <= result.Order; i++)
                    {
                        resultCartesian[i] = new Cartesian(
                            (result[i][0] - (moonResult[i][0] * ratio)) * mulFactor,
                            (result[i][1] - (moonResult[i][1] * ratio)) * mulFactor,
                            (result[i][2] - (moonResult[i][2] * ratio)) * mulFactor);
                        mulFactor /= TimeConstants.SecondsPerDay;
                    }
                }
                else
                {
                    resultCartesian = new Cartesian[result.Order + 1];
                    double mulFactor = 1000d;

                    for (int i = 0; i <= result.Order; i++)
                    {
                        resultCartesian[i] = new Cartesian(result[i][0] * mulFactor, result[i][1] * mulFactor, result[i][2] * mulFactor);
                        mulFactor /= TimeConstants.SecondsPerDay;
                    }
                }

                return new Motion<Cartesian>(resultCartesian);
            }

            /// <inheritdoc/>
            protected override void Dispose(bool disposing)
            {
                if (disposing)
                {
                    if (m_evaluator != null)
                    {
                        m_evaluator.Dispose();
                    }
                    if (m_moonEvaluator != null)
                    {
                        m_moonEvaluator.Dispose();
                    }
                }
            }
        }
    }
}
