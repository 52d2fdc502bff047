using System;
using VALLELOR.Foundation.Geometry;

namespace VALLELOR.Foundation.Access.Constraints
{
    /// <summary>
    /// The <see cref="AccessConstraintHelper"/> methods, called on the link constraint itself.
    /// </summary>
    internal static class LinkConstraintExtensions
    {
        /// <summary>
        /// Gets the end of the constrained link to which the constraint applies.
        /// </summary>
        public static IServiceProvider GetConstrainedLinkEnd(this ILinkConstraint constraint)
        {
            return AccessConstraintHelper.GetConstrainedLinkEnd(constraint);
        }

        /// <summary>
        /// Gets the displacement from the constrained end of the link to its other end.
        /// </summary>
        public static VectorDisplacement GetDisplacementVectorForLinkConstraint(this ILinkConstraint constraint)
        {
            return AccessConstraintHelper.GetDisplacementVectorForLinkConstraint(constraint);
        }
    }
}
