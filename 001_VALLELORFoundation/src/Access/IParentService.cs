using System;

namespace VALLELOR.Foundation.Infrastructure
{
    /// <summary>
    /// An object that has a parent object.
    /// </summary>
    public interface IParentService
    {
        /// <summary>Gets the parent, or null.</summary>
        IServiceProvider Parent { get; }
    }
}
