using System;
using VALLELOR.Foundation;
using VALLELOR.Foundation.Access;
using VALLELOR.Foundation.Geometry;
using VALLELOR.Foundation.Infrastructure;
using VALLELOR.Foundation.NumericalMethods;
using VALLELOR.Foundation.Time;

namespace VALLELOR.Foundation.Geometry
{
    /// <summary>
    /// <see cref="Scalar"/> variable which uses the time of one link to evaluate at a different
    /// time.  For example, you may wish to compute a value at the transmit time of the signal
    /// rather than the receive time.
    /// </summary>
    public sealed class ScalarDelayedByLink : Scalar
    {
        #region Fields
        /// <summary>
        /// Together with m_role, these fields are the whole definition; hashing and definition
        /// comparison both read all three.
        /// </summary>
        private LinkPath m_path;
        private Scalar m_scalar;
        #endregion

        #region Constructor

        /// <summary>
        /// Creates a new instance.
        /// </summary>
        public ScalarDelayedByLink()
        {
        }

        /// <summary>
        /// Creates a scalar delayed by an <see cref="ILink"/>
        /// </summary>
        /// <param name="scalarToDelay">The scalar whose time will be modified to take link delay into account</param>
        /// <param name="link">The link to delay the scalar by</param>
        /// <param name="roleOfScalar">The role that <paramref name="scalarToDelay"/> will have in the link.</param>
        public ScalarDelayedByLink(Scalar scalarToDelay, IServiceProvider link,
            LinkRole roleOfScalar)
        {
            // A single link is wrapped in a one-element path, so evaluation always goes through
            // the path delay evaluator.
            m_scalar = scalarToDelay;
            m_role = roleOfScalar;
            m_path = new LinkPath();
            m_path.Add(link);
        }

        /// <summary>
        /// Creates a scalar delayed by a <see cref="LinkPath"/>
        /// </summary>
        /// <param name="scalarToDelay">The scalar whose time will be modified to take link delay into account</param>
        /// <param name="linkPath">The path to delay the scalar by</param>
        /// <param name="roleOfScalar">The role that <paramref name="scalarToDelay"/> will have in the linkPath.</param>
        public ScalarDelayedByLink(Scalar scalarToDelay, LinkPath linkPath,
            LinkRole roleOfScalar)
        {
            // A new LinkPath is built from the given one, so this instance does not hold the
            // caller's path object itself.
            m_path = new LinkPath(linkPath);
            m_scalar = scalarToDelay;
            m_role = roleOfScalar;
        }

        private ScalarDelayedByLink(ScalarDelayedByLink existingInstance, CopyContext context)
            : base(existingInstance, context)
        {
            // Path and scalar are remapped through the context, so objects shared across one copy
            // operation stay shared in the copy.
            m_path = context.UpdateReference(existingInstance.m_path);
            m_scalar = context.UpdateReference(existingInstance.m_scalar);
            // The role is a plain value, so it is assigned directly.
            m_role = existingInstance.m_role;
        }

        ///<summary>
        ///Creates a duplicate copy of this instance.
        ///</summary>
        ///<param name="context">Contains information about data structures that have already been cloned</param>
        ///<returns>An independent replica of this instance.</returns>
        public override object Clone(CopyContext context)
        {
            return new ScalarDelayedByLink(this, context);
        }

        #endregion

        #region Properties

        /// <summary>
        /// The link path that are used to delay the Scalar
        /// </summary>
        public LinkPath PathForTimeDelay
        {
            get
            {
                return m_path;
            }
            set
            {
                // Throws if the definition has been frozen; changing a frozen definition would
                // break hash codes and comparisons already taken from it.
                ThrowIfFrozen();
                m_path = value;
            }
        }

        /// <summary>
        /// The Scalar to be delayed.
        /// </summary>
        public Scalar ScalarToDelay
        {
            get
            {
                return m_scalar;
            }
            set
            {
                ThrowIfFrozen();
                m_scalar = value;
            }
        }

        /// <summary>
        /// Initialized here so that the parameterless constructor also starts with a receiver role.
        /// </summary>
        private LinkRole m_role = LinkRole.Receiver;
        /// <summary>
        /// The direction in which to compute a delayed time.
        /// </summary>
        public LinkRole DirectionOfDelay
        {
            get
            {
                return m_role;
            }
            set
            {
                ThrowIfFrozen();
                m_role = value;
            }
        }
        #endregion

        #region Implementation Methods

        /// <inheritdoc />
        protected override void EnumerateDependenciesOfScalarDerivedObject(DependencyEnumerator enumerator)
        {
            // Both the path and the scalar are reported, so a change to either counts as a change
            // to this definition.
            enumerator.Enumerate(m_path);
            enumerator.Enumerate(m_scalar);
        }

        /// <inheritdoc />
        protected override int ComputeCurrentDefinitionHashCodeForScalarDerivedObject()
        {
            // The fixed first term keeps this type's hash apart from other types with similar
            // fields. It must cover the same fields that CheckForSameDefinition compares.
            return HashCode.Combine(
                1977875293,
                GetDefinitionHashCode(m_path),
                m_role.GetHashCode(),
                GetDefinitionHashCode(m_scalar));
        }

        /// <inheritdoc />
        protected override bool CheckForSameDefinition(Scalar other)
        {
            ScalarDelayedByLink conv = other as ScalarDelayedByLink;
            // Another type, or null, is never the same definition. Otherwise path, role and scalar
            // must all match, the same fields that go into the hash.
            return conv != null && 
                AreSameDefinition(m_path, conv.m_path) &&
                conv.m_role == m_role && 
                AreSameDefinition(m_scalar, conv.m_scalar);
        }
        /// <inheritdoc />
        public override ScalarEvaluator GetEvaluator(EvaluatorGroup group)
        {
            // The current scalar, path and role are passed to the callback as arguments, so the
            // evaluator is built from the values read at this call.
            return group.CreateEvaluator(CreateEvaluator, m_scalar, m_path, m_role);
        }
        #endregion

        #region Evaluator
        /// <summary>
        /// The scalar's evaluator and the path delay evaluator come from the same group as this
        /// evaluator.
        /// </summary>
        private ScalarEvaluator CreateEvaluator(EvaluatorGroup group, Scalar scalar, 
            LinkPath path, LinkRole role)
        {
            ScalarEvaluator scalarEvaluator = scalar.GetEvaluator(group);
            LinkDelayEvaluator pathEvaluator = path.GetLinkPathDelayEvaluator(group, role);
            return new Evaluator(scalarEvaluator, pathEvaluator);
        }

        /// <summary>
        /// Evaluates the wrapped scalar at a date shifted by the link path delay for the chosen
        /// role.
        /// </summary>
        class Evaluator : ScalarEvaluator
        {
            #region Fields
            private ScalarEvaluator m_evaluator;
            private LinkDelayEvaluator m_delay;
            #endregion

            #region Constructor
            public Evaluator(ScalarEvaluator scalar, LinkDelayEvaluator delay)
            {
                m_evaluator = scalar;
                m_delay = delay;
            }
            /// <summary>
            /// Both references are copied first and then remapped through the context by
            /// UpdateEvaluatorReferences, so the copy does not point at the original's child
            /// evaluators.
            /// </summary>
            private Evaluator(Evaluator existingInstance, CopyContext context)
                : base(existingInstance, context)
            {
                m_delay = existingInstance.m_delay;
                m_evaluator = existingInstance.m_evaluator;

                UpdateEvaluatorReferences(context);
            }
            #endregion

            #region ScalarEvaluator
            /// <inheritdoc />
            public override bool IsThreadSafe
            {
                // Safe across threads only when both the delay and the scalar evaluator are.
                get { return m_delay.IsThreadSafe && m_evaluator.IsThreadSafe; }
            }

            /// <inheritdoc />
            public override bool IsTimeVarying
            {
                // The result varies over time if either the delay or the scalar varies.
                get { return m_delay.IsTimeVarying || m_evaluator.IsTimeVarying; }
            }

            /// <inheritdoc />
            public override double Evaluate(JulianDate date)
            {
                // Shifts the requested date by the link delay first, then evaluates the scalar at
                // the shifted time.
                JulianDate time = m_delay.AdjustDate(date, false);
                return m_evaluator.Evaluate(time);
            }

            /// <inheritdoc />
            public override Motion<double> Evaluate(JulianDate date, int order)
            {
                // Built from the value-only Evaluate, so the date is shifted the same way as in
                // that method.
                return new Motion<double>(new[] { Evaluate(date) });
            }

            /// <inheritdoc />
            public override void UpdateEvaluatorReferences(CopyContext context)
            {
                m_delay= context.UpdateReference(m_delay);
                m_evaluator = context.UpdateReference(m_evaluator);
            }

            /// <inheritdoc />
            public override bool IsAvailable(JulianDate date)
            {
                // The && operator short-circuits, so the date is only shifted once the delay is
                // known to be available. The scalar is then checked at the shifted time, not at
                // the requested one.
                return m_delay.IsAvailable(date) &&
                    m_evaluator.IsAvailable(m_delay.AdjustDate(date, false));
            }

            /// <inheritdoc />
            public override TimeIntervalCollection GetAvailabilityIntervals(
                TimeIntervalCollection consideredIntervals)
            {
                // Hands the scalar's full availability to the delay evaluator, which relates it to
                // the requested intervals through the link timing.
                return m_delay.GetAvailability(consideredIntervals, m_evaluator.AvailabilityIntervals);
            }

            /// <inheritdoc />
            public override object Clone(CopyContext context)
            {
                return new Evaluator(this, context);
            }

            /// <inheritdoc />
            protected override void Dispose(bool disposing)
            {
                // This evaluator disposes both child evaluators, so they must not be disposed
                // separately as well.
                if (disposing)
                {
                    m_delay.Dispose();
                    m_evaluator.Dispose();
                }
            }
            #endregion
        }
        #endregion
    }
}
