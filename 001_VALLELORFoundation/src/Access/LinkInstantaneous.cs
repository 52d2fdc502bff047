using System;
using System.Diagnostics.Contracts;
using VALLELOR.Foundation.Geometry;
using VALLELOR.Foundation.Infrastructure;
using VALLELOR.Foundation.Time;

namespace VALLELOR.Foundation.Access
{
    /// <summary>
    /// A link that has an instantaneous time delay.
    /// </summary>
    /// 
    /// <seealso cref="ILinkService"/>
    /// 
    [SettingsSerializerException(" ")]
    [CloneException(typeof(InvalidOperationException), CloneFailCondition.Always)]
    [CloneException(typeof(ObjectFrozenException), CloneFailCondition.Always)]
    [CloneMethod(CloneResultType.NewExtensibleObject)]
    [CloneMethodException(CloneMethodExceptionType.CausesNewExtensibleObject)]
    [EnumerateDependenciesMethodException(EnumerateDependenciesMethodExceptionType.DoesNotEnumerateAnyDependencies)]
    [FreezeMethodEnumeratesDependenciesException(FreezeMethodEnumeratesDependenciesExceptionType.DoesNotEnumerateAnyDependencies)]
    [FreezeMethod(FreezeMethodType.FreezesAllDependenciesAndEnumericExtensible)]
    [FreezeMethodTouchesOnlyPropertiesException(FreezeMethodTouchesOnlyPropertiesExceptionType.TouchesNonPropertyInstanceFields)]
	// Exclude from Java because ILinkService depends on EvaluatorGroup which is excluded.
	[CSToJavaExclude("Depends on EvaluatorGroup which is excluded.")]
    public partial class LinkInstantaneous : ExtensibleObject, ILinkService
    {
        // Trivially cloneable
        private IServiceProvider m_transmitter;
        // Trivially cloneable
        private IServiceProvider m_receiver;
        // Trivially cloneable
        private string m_name;

        #region Properties

        /// <summary>
        /// Gets or sets the documentation name of the link.
        /// </summary>
        /// 
        /// <value>
        /// The unique name of the link in a collection of links.
        /// </value>
        /// 
        /// <remarks>
        /// This property is an optional documentation property allowing this object
        /// to be identified uniquely within a collection of similar objects.
        /// </remarks>
        /// 
        /// <exception cref="ObjectFrozenException">
        /// The link instantaneous is frozen.
        /// </exception>
        /// 
        [CSToJavaMethodNameOverride("setName")]
        public string Name
        {
            [Pure]
            get { return m_name; }
            set
            {
                // Name takes part in the definition hash and in CheckForSameDefinition, so it must
                // not change once the object is frozen.
                ThrowIfFrozen();
                m_name = value;
            }
        }

        /// <summary>
        /// Gets or sets the transmitting object.
        /// </summary>
        /// 
        /// <value>
        /// An object that provides <see cref="ILocationPointService"/>
        /// for the transmitting object in the link.
        /// </value>
        /// 
        /// <exception cref="ObjectFrozenException">
        /// The link instantaneous is frozen.
        /// </exception>
        /// 
        [CSToJavaMethodNameOverride("setTransmitter")]
        public IServiceProvider Transmitter
        {
            [Pure]
            get { return m_transmitter; }
            set
            {
                // Transmitter is compared and hashed by definition, so a frozen link keeps the
                // endpoint it had when frozen. Null is accepted here and only rejected when a
                // displacement is requested.
                ThrowIfFrozen();
                m_transmitter = value;
            }
        }

        /// <summary>
        /// Gets or sets the receiving object.
        /// </summary>
        /// 
        /// <value>
        /// An object that provides <see cref="ILocationPointService"/>
        /// for the receiving object in the link.
        /// </value>
        /// 
        /// <exception cref="ObjectFrozenException">
        /// The link instantaneous is frozen.
        /// </exception>
        /// 
        [CSToJavaMethodNameOverride("setReceiver")]
        public IServiceProvider Receiver
        {
            [Pure]
            get { return m_receiver; }
            set
            {
                // Same rule as Transmitter: no change after freezing, and null is allowed until a
                // displacement is requested.
                ThrowIfFrozen();
                m_receiver = value;
            }
        }

        #endregion Properties

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the LinkInstantaneous type.
        /// </summary>
        public LinkInstantaneous()
        {
        }

        /// <summary>
        /// Initializes a new instance of the LinkInstantaneous type.
        /// </summary>
        /// 
        /// <param name="transmitter">
        /// An object that provides <see cref="ILocationPointService"/>
        /// for the transmitting object in the link.
        /// </param>
        /// 
        /// <param name="receiver">
        /// An object that provides <see cref="ILocationPointService"/>
        /// for the receiving object in the link.
        /// </param>
        /// 
        public LinkInstantaneous(IServiceProvider transmitter, 
            IServiceProvider receiver)
        {
            // Neither endpoint is checked here; whether each provides ILocationPointService is
            // only found out when a displacement is computed.
            m_transmitter = transmitter;
            m_receiver = receiver;
        }

        /// <summary>
        /// Initializes a new instance of the LinkInstantaneous type that is a copy of
        /// the specified instance.
        /// </summary>
        /// 
        /// <param name="existingInstance">
        /// The existing instance to copy.
        /// </param>
        /// 
        /// <param name="context">
        /// Context for cloning this instance.  If context is null, a new default context is
        /// generated.  Suitable for calling from the constructor of derived classes.
        /// </param>
        /// 
        protected LinkInstantaneous(LinkInstantaneous existingInstance, CopyContext context)
            : base(existingInstance, context)
        {
            // Each endpoint goes through the copy context instead of being assigned directly, so
            // the context decides which instance the copy refers to.
            m_receiver = context.UpdateReference(existingInstance.m_receiver);
            m_transmitter = context.UpdateReference(existingInstance.m_transmitter);
            // Strings are immutable, so sharing the reference is enough.
            m_name = existingInstance.Name;
        }
        #endregion Constructors

        #region ICloneWithContext Members

        /// <summary>
        /// Create a Cloned (deep) copy of this object.
        /// </summary>
        /// <param name="context">Cloning context object.</param>
        /// <returns>Cloned (deep) copy of this object.</returns>
        /// 
        /// <remarks>
        /// Do not invoke this method directly.  It is intended to be
        /// invoked by the object's Clone method.
        /// </remarks>
        /// 
        [Pure]
        [CSToJavaClone]
        public override object Clone(CopyContext context)
        {
            // Cloning always goes through the protected copy constructor, which derived classes
            // can also call from their own copy constructors.
            return new LinkInstantaneous(this, context);
        }

        #endregion ICloneWithContext Members

        #region ILinkService Members

        /// <summary>
        /// Gets the displacement from the receiver to the transmitter.
        /// </summary>
        /// 
        /// <returns>
        /// A VectorDisplacement computed from the 
        /// <see cref="ILinkService.Transmitter"/> and
        /// <see cref="ILinkService.Receiver"/> properties.
        /// </returns>
        /// 
        /// <exception cref="ServiceNotAvailableException">
        /// The transmitter does not support the <see cref="ILocationPointService"/> or
        /// the receiver does not support the <see cref="ILocationPointService"/>.
        /// </exception>
        /// 
        /// <exception cref="PropertyInvalidException">
        /// <see cref="ILinkService.Transmitter"/> is null, or
        /// <see cref="ILinkService.Receiver"/> is null, or
        /// the <see cref="ILocationPointService.LocationPoint"/> of the transmitter is null, or
        /// the <see cref="ILocationPointService.LocationPoint"/> of the receiver is null.
        /// </exception>
        /// 
        public VectorDisplacement GetTransmitterDisplacementRelativeToReceiver()
        {
            // Both endpoints are checked for null before any service lookup, so when both are null
            // the error names Receiver.
            if (Receiver == null)
            {
                throw new PropertyInvalidException("Receiver", PropertyInvalidException.PropertyCannotBeNull);
            }
            if (Transmitter == null)
            {
                throw new PropertyInvalidException("Transmitter", PropertyInvalidException.PropertyCannotBeNull);
            }

            // Receiver is the origin and Transmitter the target here;
            // GetReceiverDisplacementRelativeToTransmitter passes them the other way round, so
            // swapping the arguments flips the direction.
            return new VectorTrueDisplacement(
                GetLocationPoint(Receiver, "Receiver"),
                GetLocationPoint(Transmitter, "Transmitter"));
            }

        /// <summary>
        /// Gets the displacement from the transmitter to the receiver.
        /// </summary>
        /// 
        /// <returns>
        /// A VectorDisplacement computed from the 
        /// <see cref="ILinkService.Transmitter"/> and
        /// <see cref="ILinkService.Receiver"/> properties.
        /// </returns>
        /// 
        /// <exception cref="ServiceNotAvailableException">
        /// The transmitter does not support the <see cref="ILocationPointService"/> or
        /// the receiver does not support the <see cref="ILocationPointService"/>.
        /// </exception>
        /// 
        /// <exception cref="PropertyInvalidException">
        /// <see cref="ILinkService.Transmitter"/> is null, or
        /// <see cref="ILinkService.Receiver"/> is null, or
        /// the <see cref="ILocationPointService.LocationPoint"/> of the transmitter is null, or
        /// the <see cref="ILocationPointService.LocationPoint"/> of the receiver is null.
        /// </exception>
        /// 
        public VectorDisplacement GetReceiverDisplacementRelativeToTransmitter()
        {
            // Same null-check order as the other displacement method.
            if (Receiver == null)
            {
                throw new PropertyInvalidException("Receiver", PropertyInvalidException.PropertyCannotBeNull);
            }
            if (Transmitter == null)
            {
                throw new PropertyInvalidException("Transmitter", PropertyInvalidException.PropertyCannotBeNull);
            }

            // Transmitter first and Receiver second, the opposite order of
            // GetTransmitterDisplacementRelativeToReceiver.
            return new VectorTrueDisplacement(
                GetLocationPoint(Transmitter, "Transmitter"),
                GetLocationPoint(Receiver, "Receiver"));
        }

        /// <summary>
        /// Gets an evaluator that can compute an offset from the link delay observation instant to the
        /// time when the signal was transmitted by the transmitter as if time runs forward.  For
        /// time-retarded links, this returns a negative offset. 
        /// </summary>
        /// 
        /// <returns>An evaluator that computes the time from the link delay observation instant to the
        /// transmission instant. The returned evaluator available only in analytical period in which the
        /// link delay evaluator inner evaluator is available.</returns>
        /// 
        /// <remarks>
        /// To make the implementation signature easier to use, this is a convenience method that will create
        /// a new EvaluatorGroup and call the other overload of this method, releasing all evaluators before
        /// returning. 
        /// </remarks>
        [Pure]
        public LinkDelayEvaluator GetOffsetToTransmissionTimeEvaluator()
        {
            LinkDelayEvaluator returnValue;
            // The scoped group is disposed when this block ends; the factory used builds a
            // ZeroDurationEvaluator, whose Dispose has nothing to release.
            using (var group = new ScopedEvaluatorGroup())
            {
                returnValue = GetOffsetToTransmissionTimeEvaluator(group);
            }
            return returnValue;
        }

        /// <summary>
        /// Gets an evaluator that can compute an offset from the link delay observation instant to the
        /// time when the signal was transmitted by the transmitter as if time runs forward.  For
        /// time-retarded links, this returns a negative offset. 
        /// </summary>
        /// 
        /// <param name="group">Grouping container for evaluators used in the computation.</param>
        /// 
        /// <returns>An evaluator that computes the time from the link delay observation instant to the
        /// transmission instant. The returned evaluator available only in analytical period in which the
        /// link delay evaluator inner evaluator is available.</returns>
        [Pure]
        public LinkDelayEvaluator GetOffsetToTransmissionTimeEvaluator(EvaluatorGroup group)
        {
            // With no delay, the transmission and reception offsets are both zero, so both
            // overloads use the same factory.
            return group.CreateEvaluator(CreateZeroDurationEvaluator);
        }

        /// <summary>
        /// Gets an evaluator that can compute an offset from the link delay observation instant to the
        /// time when the signal was received by the receiver as if time runs forward. 
        /// </summary>
        /// 
        /// <returns>An evaluator that computes the time from the link delay observation instant to the
        /// reception instant. The returned evaluator available only in analytical period in which the
        /// link delay evaluator inner evaluator is available.</returns>
        /// 
        /// <remarks>
        /// To make the implementation signature easier to use, this is a convenience method that will create
        /// a new EvaluatorGroup and call the other overload of this method, releasing all evaluators before
        /// returning. 
        /// </remarks>
        [Pure]
        public LinkDelayEvaluator GetOffsetToReceptionTimeEvaluator()
        {
            LinkDelayEvaluator returnValue;
            using (var group = new ScopedEvaluatorGroup())
            {
                returnValue = GetOffsetToReceptionTimeEvaluator(group);
            }
            return returnValue;
        }

        /// <summary>
        /// Gets an evaluator that can compute an offset from the link delay observation instant to the
        /// time when the signal was received by the receiver as if time runs forward. 
        /// </summary>
        /// 
        /// <param name="group">Grouping container for evaluators used in the computation.</param>
        /// 
        /// <returns>An evaluator that computes the time from the link delay observation instant to the
        /// reception instant. The returned evaluator available only in analytical period in which the
        /// link delay evaluator inner evaluator is available.</returns>
        [Pure]
        public LinkDelayEvaluator GetOffsetToReceptionTimeEvaluator(EvaluatorGroup group)
        {
            return group.CreateEvaluator(CreateZeroDurationEvaluator);
        }
            
        /// <summary>
        /// Creates an evaluator that defines LinkDelay as zero.
        /// </summary>
        /// <param name="group">EvaluatorGroup that the returned evaluator is part of.</param>
        private LinkDelayEvaluator CreateZeroDurationEvaluator(EvaluatorGroup group)
        {
            // A new instance on each call; it holds no state, so any one of them behaves like any
            // other.
            return new ZeroDurationEvaluator();
        }

        /// <summary>
        /// Get an item's location point.
        /// </summary>
        private static Point GetLocationPoint(IServiceProvider provider, string propertyName)
        {
            // The as cast turns both a missing service and an object of another type into null,
            // which is then reported as a missing service.
            ILocationPointService service =
                provider.GetService(typeof(ILocationPointService)) as ILocationPointService;

            if (service == null)
            {
                throw new ServiceNotAvailableException(typeof(ILocationPointService), provider);
            }
            // propertyName only feeds the exception text, e.g. "Receiver.LocationPoint".
            if (service.LocationPoint == null)
            {
                throw new PropertyInvalidException(propertyName + ".LocationPoint", PropertyInvalidException.PropertyCannotBeNull);
            }
            return service.LocationPoint;
        }
        #endregion ILinkService Members

        #region DefinitionalObject Members

        /// <summary>
        /// Method to check if two derived objects are definitionally equal.
        /// </summary>
        /// 
        /// <param name="other">Object to compare to.</param>
        /// 
        /// <returns>True if both objects are definitional, False otherwise.</returns>
        /// 
        override protected sealed bool CheckForSameDefinition(ExtensibleObject other)
        {
            // Any argument that is not a LinkInstantaneous, including null, becomes null here and
            // compares unequal.
            LinkInstantaneous otherLink = other as LinkInstantaneous;
            // This call resolves to the LinkInstantaneous overload, which lets a derived class
            // veto equality before the fields are compared. Names use string equality, so two null
            // names match.
            return otherLink != null &&
                CheckForSameDefinition(otherLink) &&
                m_name == otherLink.m_name &&
                DefinitionalObject.AreSameDefinition(m_transmitter, otherLink.m_transmitter) &&
                DefinitionalObject.AreSameDefinition(m_receiver, otherLink.m_receiver);
        }

        /// <summary>
        /// Method to check if two derived objects are definitionally equal in the LinkInstantaneous derived object chain.
        /// </summary>
        /// 
        /// <param name="other">Object to compare to.</param>
        /// 
        /// <returns>True if both objects are definitional, False otherwise.</returns>
        /// 
        virtual protected bool CheckForSameDefinition(LinkInstantaneous other)
        {
            // Exact runtime type match: this base version rejects any subclass instance, so a
            // derived class must override it for its own instances to compare equal.
            return other != null && other.GetType() == typeof(LinkInstantaneous);
        }

        /// <summary>
        /// Method to compute Hash for derived objects.
        /// </summary>
        /// 
        /// <seealso cref="DefinitionalObject.ComputeDefinitionalHashCode()"/>
        /// 
        protected override int ComputeCurrentHashCodeForExtensibleObjectDerivedObject()
        {
            // Hashes the same fields CheckForSameDefinition compares, so definitionally equal
            // links hash equal; keep the two in step when adding a field.
            return HashCode.Combine(
                ComputeCurrentLinkInstantaneousDerivedObjectHashCode(),
                HashCode.GetHashCode(m_name),
                DefinitionalObject.GetDefinitionHashCode(m_transmitter),
                DefinitionalObject.GetDefinitionHashCode(m_receiver));
        }

        /// <summary>
        /// Method to compute Hash for derived objects in the LinkInstantaneous Derived object chain.
        /// </summary>
        /// 
        /// <seealso cref="DefinitionalObject.ComputeCurrentDefinitionHashCode()"/>
        /// 
        virtual protected int ComputeCurrentLinkInstantaneousDerivedObjectHashCode()
        {
            // Fixed value for this type; derived classes override this to fold their own fields
            // into the hash.
            return 0x09EBB224;
        }

        /// <summary>
        /// Freezes any other aggregated objects.
        /// </summary>
        /// 
        override protected void FreezeAggregatedObjectsInExtensibleObjectDerivedObject()
        {
            // This level adds nothing to freeze; derived classes hook in through the virtual
            // method.
            FreezeLinkInstantaneousDerivedObjectAggregatedObjects();
        }

        /// <summary>
        /// Freezes any other aggregated objects in the LinkInstantaneous Derived object chain.
        /// </summary>
        /// 
        virtual protected void FreezeLinkInstantaneousDerivedObjectAggregatedObjects()
        {
        }

        /// <summary>
        /// Enumerates all dependent items on any other classes.
        /// </summary>
        /// 
        /// <param name="enumerator">
        /// Enumerator object.
        /// </param>
        ///
        override protected sealed void EnumerateDependenciesOfExtensibleObjectDerivedObject(DependencyEnumerator enumerator)
        {
            // Receiver and transmitter are the only dependencies at this level; derived classes
            // add theirs after them.
            enumerator.EnumerateAnyObject(m_receiver);
            enumerator.EnumerateAnyObject(m_transmitter);
            EnumerateDependenciesOfLinkInstantaneousDerivedObject(enumerator);
        }

        /// <summary>
        /// Enumerates all dependent items on any other classes in the LinkInstantaneous Derived object chain.
        /// </summary>
        /// 
        /// <param name="enumerator">
        /// Enumerator object.
        /// </param>
        ///
        virtual protected void EnumerateDependenciesOfLinkInstantaneousDerivedObject(DependencyEnumerator enumerator)
        {
        }

        #endregion DefinitionalObject Members
    }
}
