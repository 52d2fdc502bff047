namespace VALLELOR.Foundation.Geometry.Shapes
{
    /// <summary>
    /// A service that provides the fixed field of view volume of a sensor.
    /// </summary>
    public interface IFieldOfViewService
    {
        /// <summary>
        /// Gets the field of view volume, in the axes of the object that offers this service.
        /// </summary>
        SensorFieldOfView FieldOfViewVolume { get; }
    }
}
