/*
 * Gathers the state shared by one sensor projection: the ellipsoid-to-sensor transformation and
 * the inverse rotation and boresight derived from it. It also holds the ellipsoid surface seen
 * from the sensor origin, the space projection distance and type, and an empty list of boundaries
 * to fill. Every value is set in the constructor, and the setters are private.
 */
using System.Collections.Generic;
using VALLELOR.Foundation.Coordinates;
using VALLELOR.Foundation.Geometry;

namespace VALLELOR.Foundation.Geometry.Shapes
{
    // Stores intermediate projection calculations
    internal class ProjectionWorkingData
    {
        public EllipsoidVisibleSurface VisibleSurface { get; private set; }
        public double SpaceProjectionDistance { get; private set; }
        public SensorSpaceProjection SpaceProjectionType { get; private set; }
        public List<BoundaryWorkingData> Boundaries { get; private set; }

        public KinematicTransformation EllipsoidToSensorTransformation { get; private set; }
        public Cartesian SensorOrigin { get { return EllipsoidToSensorTransformation.Translation; } }

        public UnitQuaternion EllipsoidToSensorRotation { get { return EllipsoidToSensorTransformation.Rotation; } }
        public UnitQuaternion SensorToEllipsoidRotation { get; private set; }
        public UnitCartesian BoresightDirection { get; private set; }

        public ProjectionWorkingData(SensorFieldOfView sensor, Ellipsoid ellipsoid,
                                     KinematicTransformation ellipsoidToSendTransformation,
                                     SensorProjectionOptions projectionOptions)
        {
            if (projectionOptions == null)
            {
                // A null options argument falls back to one shared default instance.
                projectionOptions = s_defaultOptions;
            }
            
            EllipsoidToSensorTransformation = ellipsoidToSendTransformation;
            SensorToEllipsoidRotation = EllipsoidToSensorTransformation.Rotation.Conjugate();
            // The sensor's +Z axis, rotated by the conjugate rotation, gives the boresight in
            // ellipsoid coordinates.
            BoresightDirection = UnitCartesian.UnitZ.Rotate(SensorToEllipsoidRotation);

            VisibleSurface = new EllipsoidVisibleSurface(ellipsoid.Surface, SensorOrigin);
            // A positive option value takes precedence over the sensor radius. For example, with
            // no usable option or radius and a sensor origin 7000 from the centre, the distance
            // becomes 14000.
            SpaceProjectionDistance = projectionOptions.SpaceProjectionDistance > 0 ? 
                projectionOptions.SpaceProjectionDistance : sensor.Radius;
            if (SpaceProjectionDistance <= 0 || 
                double.IsPositiveInfinity(SpaceProjectionDistance))
            {
                // If the sensor is infinite or has no usable radius, use twice the distance
                // to the ellipsoid center.
                SpaceProjectionDistance = SensorOrigin.Magnitude * 2;
            }
            SpaceProjectionType = projectionOptions.SpaceProjectionType;
            Boundaries = new List<BoundaryWorkingData>();
        }

        private static readonly SensorProjectionOptions s_defaultOptions = new SensorProjectionOptions();
    }
}
