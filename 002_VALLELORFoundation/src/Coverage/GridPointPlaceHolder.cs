using VALLELOR.Foundation.Infrastructure;

namespace VALLELOR.Foundation.Coverage
{
    internal class GridPointPlaceHolder : ExtensibleObject, IPlaceHolderService
    {
        /// <summary>
        /// When overridden in a derived class, indicates whether this instance has the same definition as a specified object.
        /// </summary>
        /// <param name="other">The object with which to compare.</param>
        /// <returns>
        /// <see langword="true"/> if <paramref name="other"/> has the same definition as this instance; otherwise, <see langword="false"/>.
        /// </returns>
        protected override bool CheckForSameDefinition(ExtensibleObject other)
        {
            // Every placeholder has the same definition, so any two instances compare equal.
            return other is GridPointPlaceHolder;
        }

        /// <summary>
        /// When overridden in a derived class, computes the hash code based upon the current definition of the object.
        /// </summary>
        /// <returns>
        /// A hash code for the current object.
        /// </returns>
        protected override int ComputeCurrentHashCodeForExtensibleObjectDerivedObject()
        {
            // A constant hash matches the type-only equality above.
            return 2050708065;
        }
    }
}
