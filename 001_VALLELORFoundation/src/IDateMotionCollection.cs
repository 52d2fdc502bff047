namespace VALLELOR.Foundation
{
    /// <summary>
    /// A series of dates, each with a value and its derivatives.
    /// </summary>
    /// <typeparam name="T">The type of the values and derivatives.</typeparam>
    public interface IDateMotionCollection<T>
    {
    }
}
