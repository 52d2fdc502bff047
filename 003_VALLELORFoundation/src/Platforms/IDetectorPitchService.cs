namespace VALLELOR.Foundation.Platforms {
    using VALLELOR.Foundation.Infrastructure;

    /// <summary>
    /// Represents an <see cref="IService"/> interface for getting a detector pitch.
    /// </summary>
    /// <remarks>
    /// The detector pitch is the distance between two detectors in a detector array.
    /// The concept of detector pitch applies to single objects or computed analysis. 
    /// Once a detector pitch is available to the sensor, it may aggregate the value with
    /// <see cref="IFocalLengthService.FocalLength"/> to compute the detector angular resolution, which
    /// is often the limiting directional accuracy for computations performed that use this sensor.
    /// This service pitch is only used when a sensor does not also provide 
    /// <see cref="Sensor.AngularResolutionConstraint"/>.
    /// </remarks>
    public interface IDetectorPitchService {
        /// <summary>
        /// Gets a detector pitch in units of distance.
        /// </summary>
        double DetectorPitch {
            // This is a distance, so it must share length units with
            // IFocalLengthService.FocalLength when the two are combined into an angular
            // resolution.
            get;
        }
    }
}
