using System;
using System.Collections.Generic;
using VALLELOR.Foundation.Geometry;
using VALLELOR.Foundation.Infrastructure;

namespace VALLELOR.Foundation.Access
{
	/// <summary>
	/// Represents a path of links from one device to another.
	/// </summary>
	/// <remarks>
	/// <para>
	/// The path should begin and end with links to devices that are not intermediate.  That is, the
	/// end links are the ends of the path.
	/// </para>
	/// <para>
	/// The path can go in either direction.  That is, the transmitter of the first link is not
	/// necessarily the transmitter of the path, or the receiver.  The transmitter could be the
	/// receiver of the path, or vice-versa.  However, it must be possible to order the items in the path
	/// so that each link connects to another link in the path.
	/// </para>
	/// </remarks>
	public class LinkPath : DefinitionalObjectCollection<IServiceProvider>
	{
		#region Constructor/Destructor

		/// <summary>
		/// Creates an instance with an empty path.
		/// </summary>
		public LinkPath()
		{
		}

		/// <summary>
		/// Creates an instance with an existing path.
		/// </summary>
		/// <param name="links">
		/// The links, which must be a collection of objects that inherit from <see cref="ILinkService"/>.
		/// </param>
		internal LinkPath(IList<IServiceProvider> links)
			: base(links)
		{
		}

		#endregion

		#region Clone

		/// <summary>
		/// Initializes a new instance as a copy of an existing instance.
		/// </summary>
		/// <param name="existingInstance">the other instance of this type that this new object will be copied from.</param>
		/// <param name="context">The copy context used during a clone operation, or <see langword="null" /> if the copy constructor is being invoked from a user.</param>
		protected LinkPath(LinkPath existingInstance, CopyContext context)
			: base(existingInstance, context)
		{
		}

		/// <summary>
		/// Creates a clone of this collection.
		/// </summary>
		/// <returns>
		/// A clone of this collection.
		/// </returns>
		public override object Clone(CopyContext context)
		{
			return new LinkPath(this, context);
		}

		#endregion

		#region Definitional

		/// <summary>
		/// Performs the work of enumerating the dependencies of this object.
		/// </summary>
		/// <param name="enumerator">The dependency enumerator.</param>
		protected override void EnumerateDependenciesOfDefinitionalObjectCollectionDerivedObject(DependencyEnumerator enumerator)
		{
		}

		/// <summary>
		/// Performs the work of getting the hash code for this instance based
		/// only on the properties that define its state.
		/// </summary>
		/// <returns>The hash code for the current state of this object.</returns>
		protected override int ComputeCurrentDefinitionHashCodeForDefinitionalObjectCollectionDerivedObject()
		{
			// The type holds no state of its own, so its part of the definition hash is a fixed
			// value.
			return 0x3165dda8;
		}

		/// <summary>
		/// Performs the work of determining if the two objects have the
		/// same definition of their shared type.
		/// </summary>
		/// <param name="other">The other object.</param>
		/// <returns>True if the two share the same definition, false otherwise.</returns>
		protected override bool CheckForSameDefinition(DefinitionalObjectCollection<IServiceProvider> other)
		{
			// There are no fields to compare, so any LinkPath has the same definition at this
			// level.
			return other as LinkPath != null;
		}

		#endregion Definitional

		#region Methods

		/// <summary>
		/// Reverses the order of the links in the path.
		/// </summary>
		public void Reverse()
		{
			CollectionAlgorithms.Reverse<IServiceProvider>(this);
		}

		/// <summary>
		/// Determines whether the path of this instance is oriented like a "Transmitter - - Receiver" path or
		/// a "Receiver - - Transmitter" path in only one pass.
		/// </summary>
		/// <param name="firstNode">
		/// Output parameter that is set to the melded node that connects the first and second links of the path.
		/// </param>
		/// <param name="lastNode">
		/// Output parameter that is set to the melded node that connects the second-to-last and last links of the path.
		/// </param>
		/// <returns>
		/// The role of the drone in the communications path.
		/// </returns>
		internal LinkRole CheckPathRole(out IServiceProvider firstNode, out IServiceProvider lastNode)
		{
			// Get the first and final links in the path.
			ILinkService currentLink = LinkHelper.GetLinkService(Items[0]);

			// A single link has no neighbour to orient against, so it is reported as stored, with
			// its transmitter first.
			if (Count <= 1)
			{
				firstNode = currentLink.Transmitter;
				lastNode = currentLink.Receiver;
				return LinkRole.Transmitter;
			}

			// Orientation is decided from the first two links only, by object identity of the
			// shared node. The rest of the path is assumed to continue the same way, and distinct
			// node objects never connect even if their values are equal.
			ILinkService nextLink = LinkHelper.GetLinkService(Items[1]);

			// Is the drone the transmitter of the first link in the path?
			if (ReferenceEquals(currentLink.Receiver, nextLink.Transmitter))
			{
				firstNode = currentLink.Transmitter;
				// In transmitter order the path ends at the receiver of the last link.
				lastNode = LinkHelper.GetLinkService(Items[Items.Count - 1]).Receiver;
				return LinkRole.Transmitter;
			}

			// Is the drone the receiver of the first link in the path?
			if (ReferenceEquals(nextLink.Receiver, currentLink.Transmitter))
			{
				// Here the chain runs backwards, so the first node is the receiver of the first
				// link and the last node is the transmitter of the last link.
				firstNode = currentLink.Receiver;
				lastNode = LinkHelper.GetLinkService(Items[Items.Count - 1]).Transmitter;
				return LinkRole.Receiver;
			}

			// If the drone was not found, then the path isn't arranged in any way that is understood, so we throw an exception.
			throw new InvalidOperationException(CoreLocalization.LinkPathHasGaps);
		}

		/// <summary>
		/// Returns a <see cref="LinkDelayEvaluator" /> for the <see cref="LinkPath" />.
		/// Which kind of <see cref="LinkDelayEvaluator" /> this is will depend on whether the additional <paramref name="roleOfTimeObserver">role</paramref>
		/// for the calling object is transmitter or receiver. This role will determine which light time delay computation will
		/// be used, when the method is invoked.
		/// </summary>
		/// <param name="group">
		/// This is the evaluator group that will be used to create all the evaluators and data providers in this link path.
		/// </param>
		/// <param name="roleOfTimeObserver">
		/// This role is entered as a convenience so when it is used along with <see cref="CheckPathRole"/> for a <see cref="LinkPath"/>,
		/// it will indicate whether the two roles are reversed.  This can be useful because many of the <see cref="ILinkService"/>
		/// implementing objects will be expecting a <see cref="LinkPath"/> ordered like:
		///
		/// Receiver - - Intermediate - - Transmitter
		///
		/// </param>
		/// <returns>
		/// A <see cref="LinkDelayEvaluator" /> suited to determine the delay between the transmitter and the receiver depending
		/// on which type of object is requesting the delay calcuation.
		/// </returns>
		public LinkDelayEvaluator GetLinkPathDelayEvaluator(EvaluatorGroup group, LinkRole roleOfTimeObserver)
		{
			if (Count == 0)
			{
				// An empty path yields an adder with no links and a null starting node.
				return new AddDelaysEvaluator(group, null, new IServiceProvider[] { });
			}

			if (Count == 1)
			{
				// With one link, a transmitter observer needs the offset to reception time. Any
				// other role needs the offset to transmission time.
				if (roleOfTimeObserver == LinkRole.Transmitter)
				{
					return LinkHelper.GetLinkService(this[0]).GetOffsetToReceptionTimeEvaluator(group);
				}
				else
				{
					return LinkHelper.GetLinkService(this[0]).GetOffsetToTransmissionTimeEvaluator(group);
				}
			}

			ILinkService firstLink = LinkHelper.GetLinkService(this[0]);

			LinkPath path = this;
			IServiceProvider farthestNodeFromTimeObserver, nearestNodeToTimeObserver;
			LinkRole role = path.CheckPathRole(out farthestNodeFromTimeObserver, out nearestNodeToTimeObserver);

			if (role != roleOfTimeObserver)
			{
				// When the stored orientation disagrees with the observer's role, a new LinkPath
				// over Items is reversed. The far end then becomes the node CheckPathRole reported
				// last.
				path = new LinkPath(Items);
				path.Reverse();

				farthestNodeFromTimeObserver = nearestNodeToTimeObserver;
			}

			// The group builds the evaluator through CreateLinkDelayEvaluator. It starts from the
			// node farthest from the observer and takes the links in the chosen order.
			return group.CreateEvaluator<LinkDelayEvaluator, IServiceProvider, IEnumerable<IServiceProvider>>(CreateLinkDelayEvaluator, farthestNodeFromTimeObserver, path.Items);
		}

		private LinkDelayEvaluator GetLinkPathDelayEvaluator(EvaluatorGroup group)
		{
			ILinkService firstLink = LinkHelper.GetLinkService(this[0]);
			ILinkService secondLink = LinkHelper.GetLinkService(this[1]);

			// Determine reception/transmission roles by comparing the transmitter/receiver vehicles to the two tracking
			// stations
			if (ReferenceEquals(firstLink.Receiver, secondLink.Transmitter))
			{
				// The first link's transmitter is the free end when its receiver feeds the second
				// link. Otherwise the free end is the first link's receiver.
				return CreateLinkDelayEvaluator(group, firstLink.Transmitter, this);
			}
			else if (ReferenceEquals(firstLink.Transmitter, secondLink.Receiver))
			{
				return CreateLinkDelayEvaluator(group, firstLink.Receiver, this);
			}

			// Only for three-node scenarios
			throw new InvalidOperationException(CoreLocalization.InvalidLinkChain);
		}

		private LinkDelayEvaluator CreateLinkDelayEvaluator(EvaluatorGroup group, IServiceProvider initial, IEnumerable<IServiceProvider> path)
		{
			// Every path of two or more links becomes an AddDelaysEvaluator. Only the starting
			// node and the link order differ.
			return new AddDelaysEvaluator(group, initial, path);
		}
		#endregion
	}
}
