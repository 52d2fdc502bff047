namespace VALLELOR.Foundation.Geometry.Shapes
{
    /// <summary>
    /// A service that provides a field of view volume of a sensor that changes with time.
    /// </summary>
    public interface IDynamicFieldOfViewService
    {
        /// <summary>
        /// Gets the time-varying field of view volume, in the axes of the object that offers this service.
        /// </summary>
        DynamicSensorFieldOfView FieldOfViewVolume { get; }
    }
}
