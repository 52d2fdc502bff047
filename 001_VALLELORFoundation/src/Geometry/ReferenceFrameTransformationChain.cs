using System.Collections.Generic;

namespace VALLELOR.Foundation.Geometry
{
    #region Helper Classes

    /// <summary>
    /// Container for a transformation chain consisting of two collections of ReferenceFrame instances.  One chain is for transforming forwards
    /// towards the common parent and another for traversing backwards from the common parent.  This helper class is also used in
    /// combining reference frame transformation so the final object is complete.
    /// 
    /// This class is intended for internal use only.
    /// </summary>
    internal class ReferenceFrameTransformationChain
    {
        /// <summary>
        /// The forward chain representing the portion of the reference frame hierarchy between the start of the chain and the common parent.
        /// </summary>
        public List<ReferenceFrame> Forward;

        /// <summary>
        /// The backward chain representing the portion of the reference frame hierarchy between the common parent and the end of the chain.
        /// </summary>
        public List<ReferenceFrame> Backward;

        /// <summary>
        /// Constructor used when cloning.
        /// </summary>
        /// <param name="existingInstance">Collection to clone.</param>
        public ReferenceFrameTransformationChain(ReferenceFrameTransformationChain existingInstance)
        {
            // Clone each chain.
            // Need to clone the forward and backward chains
            Forward = new List<ReferenceFrame>(existingInstance.Forward);
            // New lists are made so that the merge step can replace and remove entries without
            // altering the source chain. The ReferenceFrame instances themselves are shared, not
            // cloned.
            Backward = new List<ReferenceFrame>(existingInstance.Backward);
        }

        /// <summary>
        /// Constructor to build combined transformation chain.
        /// </summary>
        /// <param name="forward">The forward transformation chain.</param>
        /// <param name="backward">The backward transformation chain.</param>
        public ReferenceFrameTransformationChain(ReferenceFrameTransformerHelper.Chain forward, ReferenceFrameTransformerHelper.Chain backward)
        {
            // Note that the last element of both of these lists is an identity.  There is no reason to include identities in 
            // collection as they will never contribute to the final transformation.

            // Get the forward chain.  Remove the last one because it will always be an identity.
            Forward = forward.GetRange(0, forward.Count - 1);

            // Get the backward chain.  Remove the last one because it will always be an identity.
            Backward = backward.GetRange(0, backward.Count - 1);

            // Need to check if the last element of each of these lists are reference frames fixed to the same parent.
            // If so they can be combined into a single item.
            if ((Forward.Count > 0) && (Backward.Count > 0))
            {
                // Get references to the elements at the end of each of the lists.
                ReferenceFrame forwardLast = Forward[Forward.Count - 1];
                // This is reached only when both lists still hold a frame after the identities are
                // dropped. The two end frames are merged into one whose axes are AxesInAxes and
                // whose origin sits at zero offset from the backward frame. Forward keeps its
                // length and Backward becomes one shorter.
                ReferenceFrame backwardLast = Backward[Backward.Count - 1];

                // If they are in fact fixed to the same parent then combine them.
                if (forwardLast.Origin.IsSameDefinition(backwardLast.Origin))
                {
                    // Create a new axes to combine the two.
                    Axes newAxes = new AxesInAxes(forwardLast.Axes, backwardLast.Axes);

                    // Create a new reference point located at the parent's origin.
                    Point newPoint = new PointFixedOffset(backwardLast, Coordinates.Cartesian.Zero);

                    // This is the last element in the forward part of the chain.
                    // Create the new item for the forward direction.
                    ReferenceFrame newFrame = new ReferenceFrame(newPoint, newAxes);

                    // Replace the last transformation in the forward portion of the
                    // transformation chain with this newly created item.
                    Forward[Forward.Count - 1] = newFrame;

                    // Remove the last transformation from the backward portion of the
                    // transformation chain because it is no longer needed.
                    Backward.RemoveAt(Backward.Count - 1);
                }
            }
        }
    }
    #endregion
}
