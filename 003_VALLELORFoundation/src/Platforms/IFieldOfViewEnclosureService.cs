namespace VALLELOR.Foundation.Platforms {
    using VALLELOR.Foundation;
    using VALLELOR.Foundation.Geometry;
    using VALLELOR.Foundation.Infrastructure;

    /// <summary>
    /// Represents an <see cref="VALLELOR.Foundation.Infrastructure.IService"/> interface for computing whether
    /// a point is within a <see cref="SensorEnclosure">sensor's</see> field of view.
    /// </summary>
    /// <remarks>
    /// A sensor's field of view is the 3D region that contains what is seen by a sensor. It is typically
    /// cone-shaped (circular cross section) or rectangular-cone-shaped (rectangular cross section), projecting
    /// from the apex of the sensor's geometry. The field of view is defined with the
    /// <see cref="SensorEnclosureDescription"/> (or <see cref="AssetEnclosureDescription"/>) 
    /// of the sensor. This interface gives access to field of view computations.
    /// </remarks>
    public interface IFieldOfViewEnclosureService {
        /// <summary>
        /// Gets an evaluator which returns a value indicating whether the <paramref name="point"/> is inside the
        /// provided sensor or platform's field of view.
        /// </summary>
        /// <param name="point">The point whose field of view containment will be computed by the
        /// returned evaluator.</param>
        /// <returns>An evaluator which returns a value indicating whether the <paramref name="point"/>
        /// is inside the provided <see cref="SensorEnclosure">sensor</see>'s field of view.</returns>
        Evaluator<bool> GetPointIsInFieldOfViewEvaluator(Point point);

        /// <summary>
        /// Gets an evaluator which returns a value indicating whether the <paramref name="point"/> is inside the
        /// provided sensor or platform's field of view.
        /// </summary>
        /// <param name="point">The point whose field of view containment will be computed by the
        /// returned evaluator.</param>
        /// <param name="group">The evaluator group -- to which the returned evaluator should be a part -- used 
        /// for evaluator sharing.</param>
        /// <returns>An evaluator which returns a value indicating whether the <paramref name="point"/>
        /// is inside the provided <see cref="SensorEnclosure">sensor</see>'s field of view.</returns>
        Evaluator<bool> GetPointIsInFieldOfViewEvaluator(Point point, EvaluatorGroup group);
    }
}
