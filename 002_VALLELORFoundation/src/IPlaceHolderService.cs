namespace VALLELOR.Foundation
{
    /// <summary>
    /// A service that marks an object as a place holder, standing in for an object not yet given.
    /// </summary>
    public interface IPlaceHolderService
    {
    }
}
