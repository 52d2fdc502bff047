namespace VALLELOR.Foundation.Platforms {
    using VALLELOR.Foundation.Infrastructure;

    /// <summary>
    /// Represents an <see cref="IService"/> interface for getting a focal length.
    /// </summary>
    public interface IFocalLengthService {
        /// <summary>
        /// Gets a focal length in units of distance.
        /// </summary>
        double FocalLength {
            // A zero value is rejected when it is used for angular resolution, since the pitch is
            // divided by it.
            get;
        }
    }
}
