namespace VALLELOR.Foundation.Platforms {
    using VALLELOR.Foundation.Celestial;
    using VALLELOR.Foundation.Geometry.Shapes;
    using VALLELOR.Foundation.Infrastructure;

    /// <summary>
    /// Represents an <see cref="IService"/> interface for validating whether a platform/sensor has the ability to project
    /// its field of view onto a central body.
    /// </summary>
    /// <remarks>
    /// A sensor's field of view is the 3D region that contains what is seen by a sensor. The field of view
    /// projects from the apex of a sensor's geometry and is often cone-shaped (circular cross section) or
    /// a rectangular-cone-shape (rectangular cross section). A sensor's field of view is defined by a
    /// <see cref="SensorEnclosureDescription"/>. It may also project a shape by taking its 3D field of view and
    /// intersecting it with a <see cref="CentralBody"/>'s ellipsoid. The field of view projection may represent
    /// instance where a sensor sees the ground, or pierces the surface of the a central body, or where a sensor is
    /// blocked by a central body, i.e. when the sensor looks toward zenith.
    /// </remarks>
    public interface IFieldOfViewProjectionService {
        /// <summary>
        /// Gets an evaluator of the sensor projection -- projection of field of view onto the surface of a central body --
        /// which returns a <see cref="SensorProjectionPart"/> whose <see cref="SensorProjectionPart.Shape"/>
        /// is centered around the instantaneous projection point.
        /// </summary>
        /// <param name="centralBody">The central body upon which the sensor's field of view projects.</param>
        /// <param name="projectionOptions">The options controlling how the projection is done.</param>
        /// <returns>The evaluator of the sensor projection.</returns>
        SensorProjectionEvaluator GetSensorProjectionEvaluator(CentralBody centralBody,
           SensorProjectionOptions projectionOptions);

        /// <summary>
        /// Gets an evaluator of the sensor projection -- projection of field of view onto the surface of a central body --
        /// which returns a <see cref="SensorProjectionPart"/> whose <see cref="SensorProjectionPart.Shape"/>
        /// is centered around the instantaneous projection point.
        /// </summary>
        /// <param name="centralBody">The central body upon which the sensor's field of view projects.</param>
        /// <param name="projectionOptions">The options controlling how the projection is done.</param>
        /// <param name="group">The evaluator group -- to which the returned evaluator should be a part -- used 
        /// for evaluator sharing.</param>
        /// <returns>The evaluator of the sensor projection.</returns>
        SensorProjectionEvaluator GetSensorProjectionEvaluator(CentralBody centralBody,
            SensorProjectionOptions projectionOptions, EvaluatorGroup group);
    }
}
