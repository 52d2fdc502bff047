namespace VALLELOR.Foundation.Infrastructure
{
    /// <summary>
    /// An object whose definition can be compared with that of another.
    /// </summary>
    public interface IEquatableDefinition
    {
        /// <summary>
        /// Gets whether the other object has the same definition as this one.
        /// </summary>
        /// <param name="other">The object to compare.</param>
        bool IsSameDefinition(object other);

        /// <summary>
        /// Gets a hash code of the definition, equal for objects of the same definition.
        /// </summary>
        int GetDefinitionHashCode();
    }
}
