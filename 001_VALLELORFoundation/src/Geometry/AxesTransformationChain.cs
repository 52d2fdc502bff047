using System.Collections.Generic;

namespace VALLELOR.Foundation.Geometry
{
    /// <summary>
    /// The axes met going from two axes up their defined-in chains to the axes the two chains share.
    /// </summary>
    internal class AxesTransformationChain
    {
        /// <summary>The axes of the first chain, from its start up to the shared axes (left out).</summary>
        public List<Axes> Forward;

        /// <summary>The axes of the second chain, from its start up to the shared axes (left out).</summary>
        public List<Axes> Backward;

        /// <summary>
        /// Forms the chain of two chains that end at the same axes; that last axes is dropped from both.
        /// </summary>
        public AxesTransformationChain(AxesTransformerHelper.Chain forward, AxesTransformerHelper.Chain backward)
        {
            Forward = forward.GetRange(0, forward.Count - 1);
            Backward = backward.GetRange(0, backward.Count - 1);
        }
    }
}
