using System;
using VALLELOR.Foundation.Access;
using VALLELOR.Foundation.Coordinates;
using VALLELOR.Foundation.Infrastructure;
using VALLELOR.Foundation.Time;

namespace VALLELOR.Foundation.Geometry
{
    /// <summary>
    /// Creates <see cref="Axes"/> aligned to a reference vector and targeted to (aimed at) the receiver or
    /// the transmitter of the link.
    /// </summary>
    /// <remarks>
    /// <para>This is both a mathematical operation represented by the
    /// <see cref="AxesTargetingLink"/> class itself and a symbolic operation represented by the
    /// <see cref="SymbolicAxesVisitor{T}.AxesTargetingLink"/> method of the <see cref="SymbolicAxesVisitor{T}"/>,
    /// for which concrete implementations are:
    /// <see cref="SymbolicAxesToEvaluatorVisitor"/>,
    /// <see cref="SymbolicAxesToStateRotationGenerator"/>.</para>
    /// </remarks>
    public class AxesTargetingLink : Axes
    {
        /// <summary>
        /// This is expected to provide an ILinkService. It is looked up only in GetEvaluator, so
        /// any provider may be stored until then.
        /// </summary>
        private IServiceProvider m_link;
        LinkRole m_observer;
        Vector m_reference;

        /// <summary>
        /// Gets or sets the link whose ends are used to target these axes.
        /// </summary>
        /// <value>An object which provides the <see cref="ILinkService"/> service.  The
        /// default value is <see langword="null"/>.</value>
        public IServiceProvider Link
        {
            get { return m_link; }
            set
            {
                ThrowIfFrozen();
                m_link = value;
            }
        }

        /// <summary>
        /// Gets or sets the object seeing the link (e.g. Transmitter or Receiver)
        /// </summary>
        /// <remarks>If you use <see cref="LinkRole"/>.Transmitter, the axes are aimed from the
        /// transmitter at the receiver of the <see cref="Link"/>.  If you use <see cref="LinkRole"/>.Receiver,
        /// the axes are aimed from the receiver at the transmitter.</remarks>
        /// <value>The object doing the observing of <see cref="Link"/>.</value>
        public LinkRole Observer
        {
            get { return m_observer; }
            set
            {
                ThrowIfFrozen();
                m_observer = value;
            }
        }

        /// <summary>
        /// Gets or sets a <see cref="Vector"/> to align the axes to in a constrained rotation.
        /// </summary>
        /// <value>The reference vector.</value>
        public Vector Reference
        {
            get { return m_reference; }
            set
            {
                ThrowIfFrozen();
                m_reference = value;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AxesTargetingLink"/> class.
        /// </summary>
        public AxesTargetingLink()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AxesTargetingLink"/> class.
        /// </summary>
        /// <param name="link">The link service provider to use to compute the link.</param>
        /// <param name="observer">Which entity is observing the link.</param>
        /// <param name="reference">A reference vector.</param>
        public AxesTargetingLink(IServiceProvider link, LinkRole observer, Vector reference)
        {
            m_link = link;
            m_reference = reference;
            m_observer = observer;
        }

        #region Copy Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="AxesTargetingLink"/> class,
        /// as an exact copy of an existing instance.
        /// </summary>
        /// <param name="existingInstance">The existing instance to copy.</param>
        /// <param name="context">
        /// Contains information about the object being copied and tracks reference updates
        /// so discontiguous objects which reference each other may be copied correctly.
        /// </param>
        /// <exception cref="ArgumentNullException">
        /// The <paramref name="context"/> argument is <see langword="null"/>.
        /// </exception>
        #endregion
        protected AxesTargetingLink(AxesTargetingLink existingInstance, CopyContext context)
            : base(existingInstance, context)
        {
            m_link = context.UpdateReference(existingInstance.m_link);
            // The observer is an enum value and is copied as is. It needs no reference update.
            m_observer = existingInstance.m_observer;
            m_reference = context.UpdateReference(existingInstance.m_reference);
        }

        /// <inheritDoc />
        public override object Clone(CopyContext context)
        {
            return new AxesTargetingLink(this, context);
        }

        /// <inheritDoc />
        #region Other members

        protected override void EnumerateDependenciesOfAxesDerivedObject(DependencyEnumerator enumerator)
        {
            // The link is typed only as IServiceProvider, so it is enumerated with
            // EnumerateAnyObject.
            enumerator.EnumerateAnyObject(m_link);
            enumerator.Enumerate(m_reference);
        }

        protected override int ComputeCurrentDefinitionHashCodeForAxesDerivedObject()
        {
            return HashCode.Combine(43734410,
                DefinitionalObject.GetDefinitionHashCode(m_link),
                DefinitionalObject.GetDefinitionHashCode(m_reference),
                m_observer.GetHashCode());
        }

        protected override bool CheckForSameDefinition(Axes other)
        {
            var axesAlignedConstrainedTo = other as AxesTargetingLink;
            return axesAlignedConstrainedTo != null &&
                DefinitionalObject.AreSameDefinition(m_link, axesAlignedConstrainedTo.m_link) &&
                DefinitionalObject.AreSameDefinition(m_reference, axesAlignedConstrainedTo.m_reference) &&
                m_observer == axesAlignedConstrainedTo.m_observer;
        }

        #endregion

        /// <inheritdoc />
        public override AxesEvaluator GetEvaluator(EvaluatorGroup group)
        {
            // Link and Reference are checked before the link service is requested, so a missing
            // value is reported by property name.
            if (Link == null)
            {
                throw new PropertyInvalidException("Link", PropertyInvalidException.PropertyCannotBeNull);
            }
            if (Reference == null)
            {
                throw new PropertyInvalidException("Reference", PropertyInvalidException.PropertyCannotBeNull);
            }

            Vector observer;
            // Transmitter aims along the receiver's displacement from the transmitter. Receiver
            // aims along the reverse. Any other LinkRole value throws.
            switch (Observer)
            {
                case LinkRole.Transmitter:
                    observer = LinkHelper.GetLinkService(Link).GetReceiverDisplacementRelativeToTransmitter();
                    break;
                case LinkRole.Receiver:
                    observer = LinkHelper.GetLinkService(Link).GetTransmitterDisplacementRelativeToReceiver();
                    break;
                default:
                    throw new UnsupportedCaseException(CoreLocalization.UnknownObserver);
            }

            // The third axis follows the displacement toward the other end of the link. The first
            // axis is constrained toward Reference. A new AxesAlignedConstrained is built on each
            // call.
            return new AxesAlignedConstrained(observer, AxisIndicator.Third, Reference, AxisIndicator.First)
                .GetEvaluator(group);
        }
    }
}
