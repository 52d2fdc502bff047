using System;
using System.Diagnostics.CodeAnalysis;

using VALLELOR.Foundation.Coordinates;

namespace VALLELOR.Foundation.Geometry
{
    /// <summary>
    /// Methods for computing the relationships and transformations between points, axes,
    /// and reference frames.
    /// </summary>
    public static class GeometryTransformer
    {
        /// <summary>
        /// Gets a new <see cref="AxesEvaluator"/> that will compute a relationship between two axes.
        /// </summary>
        /// <remarks>
        /// The observed axes in the resulting evaluator represent a transformation from the <c>from</c> axes to the <c>to</c> axes.
        /// </remarks>
        /// <param name="from">The axes from which the transformation should be computed.</param>
        /// <param name="to">The axes to which the transformation should be computed.</param>
        public static AxesEvaluator GetAxesTransformation(Axes from, Axes to)
        {
            // The scoped group lasts only for this call. The evaluator is built inside it and
            // returned after the group is disposed. To share evaluators across several calls, use
            // the overload that takes a group.
            using (ScopedEvaluatorGroup group = new ScopedEvaluatorGroup())
                return GetAxesTransformation(from, to, group);
        }

        /// <summary>
        /// Gets a new <see cref="AxesEvaluator"/> that will compute a relationship between two axes.
        /// </summary>
        /// <remarks>
        /// The observed axes in the resulting evaluator represent a transformation from the <c>from</c> axes to the <c>to</c> axes.
        /// </remarks>
        /// <param name="from">The axes from which the transformation should be computed.</param>
        /// <param name="to">The axes to which the transformation should be computed.</param>
        /// <param name="group">The group to which shared resources will be added (such as the underlying evaluator).</param>
        public static AxesEvaluator GetAxesTransformation(Axes from, Axes to, EvaluatorGroup group)
        {
            // The arguments are swapped on purpose. The `to` axes are observed in the `from` axes,
            // which gives the rotation from `from` to `to`. No null checks or unwrapping happen
            // here; AxesInAxes receives the axes exactly as passed.
            return new AxesInAxes(to, from).GetEvaluator(group);
        }

        /// <summary>
        /// Gets a new <see cref="ReferenceFrameEvaluator"/> that will compute a transformation
        /// between one frame and another.
        /// </summary>
        /// <remarks>
        /// When both frames have the same definition, the result is an identity frame.  Otherwise the
        /// origin of the returned frame is the origin of <paramref name="to"/> observed in <paramref name="from"/>,
        /// and its axes are the axes of <paramref name="to"/>.
        /// </remarks>
        /// <param name="from">The frame from which the transformation should be computed.</param>
        /// <param name="to">The frame to which the transformation should be computed.</param>
        [SuppressMessage("VALLELOR.DisposalChecker", "Proper disposal", Justification = "Dispose called on nested using.")]
        public static ReferenceFrameEvaluator GetReferenceFrameTransformation(ReferenceFrame from, ReferenceFrame to)
        {
            using (ScopedEvaluatorGroup group = new ScopedEvaluatorGroup())
                return GetReferenceFrameTransformation(from, to, group);
        }

        /// <summary>
        /// Gets a new <see cref="ReferenceFrameEvaluator"/> that will compute a transformation
        /// between one frame and another.
        /// </summary>
        /// <remarks>
        /// When both frames have the same definition, the result is an identity frame.  Otherwise the
        /// origin of the returned frame is the origin of <paramref name="to"/> observed in <paramref name="from"/>,
        /// and its axes are the axes of <paramref name="to"/>.
        /// </remarks>
        /// <param name="from">The frame from which the transformation should be computed.</param>
        /// <param name="to">The frame to which the transformation should be computed.</param>
        /// <param name="group">The group to which shared resources will be added (such as the underlying evaluators).</param>
        public static ReferenceFrameEvaluator GetReferenceFrameTransformation(ReferenceFrame from, ReferenceFrame to, EvaluatorGroup group)
        {
            // All three arguments are checked before unwrapping. Unwrap reads frame.Origin and
            // frame.Axes directly, so a null frame would otherwise fail there with a less useful
            // exception.
            if (group == null)
                throw new ArgumentNullException("group");
            if (from == null)
                throw new ArgumentNullException("from");
            if (to == null)
                throw new ArgumentNullException("to");

            // Observation wrappers are removed before the definition comparison. Otherwise two
            // frames that differ only in wrapper layers would skip the identity result. The
            // original instance comes back when there was nothing to remove.
            from = Advanced.Unwrap(from);
            to = Advanced.Unwrap(to);

            ReferenceFrame result;

            // If frames are the same, create identity frame
            if (from.IsSameDefinition(to))
            {
                // The identity frame has a zero offset from `from` and an identity rotation of
                // from.Axes, so it coincides with `from` at every time.
                result = new ReferenceFrame(
                    new PointFixedOffset(from, Cartesian.Zero),
                    new AxesFixedOffset(from.Axes, UnitQuaternion.Identity));
                return result.GetEvaluator(group);
            }
            
            // A zero offset from `to` is the origin of `to`. Wrapping it in PointInReferenceFrame
            // gives that origin as seen from `from`.
            Point resultPosition = new PointInReferenceFrame(
                new PointFixedOffset(to, Cartesian.Zero), from);
            // The axes of `to` are used unchanged; only the origin is re-expressed relative to
            // `from`.
            Axes resultOrientation = to.Axes;

            result = new ReferenceFrame(resultPosition, resultOrientation);
            return result.GetEvaluator(group);
        }

        /// <summary>
        /// Gets a new <see cref="PointEvaluator"/> that will compute the position of a point
        /// observed in a reference frame.
        /// </summary>
        /// <param name="point">The point to observe.</param>
        /// <param name="inFrame">The reference frame in which the point will be observed.</param>
        [SuppressMessage("VALLELOR.DisposalChecker", "Proper disposal", Justification = "Dispose called on nested using.")]
        public static PointEvaluator ObservePoint(Point point, ReferenceFrame inFrame)
        {
            using (ScopedEvaluatorGroup group = new ScopedEvaluatorGroup())
                return ObservePoint(point, inFrame, group);
        }

        /// <summary>
        /// Gets a new <see cref="PointEvaluator"/> that will compute the position of a point
        /// observed in a reference frame.
        /// </summary>
        /// <param name="point">The point to observe.</param>
        /// <param name="inFrame">The reference frame in which the point will be observed.</param>
        /// <param name="group">The group to which shared resources will be added (such as the underlying evaluator).</param>
        public static PointEvaluator ObservePoint(this Point point, ReferenceFrame inFrame, EvaluatorGroup group)
        {
            // Only the point is checked. Unwrap returns null for null, so this check keeps a null
            // point from reaching PointInReferenceFrame.
            if (point == null)
                throw new ArgumentNullException("point");

            // Both arguments are unwrapped so observations don't stack. Observing a
            // PointInReferenceFrame again observes its underlying point directly, not the earlier
            // observation.
            point = Advanced.Unwrap(point);
            inFrame = Advanced.Unwrap(inFrame);

            return new PointInReferenceFrame(point, inFrame).GetEvaluator(group);
        }

        /// <summary>
        /// Gets a new <see cref="VectorEvaluator"/> that will compute the components of a given vector
        /// projected onto the X, Y, and Z axes of the specified axes.
        /// </summary>
        /// <param name="vector">The vector to observe.</param>
        /// <param name="inAxes">The axes on which <paramref name="vector"/> will be projected.</param>
        [SuppressMessage("VALLELOR.DisposalChecker", "Proper disposal", Justification = "Dispose called on nested using.")]
        public static VectorEvaluator ObserveVector(Vector vector, Axes inAxes)
        {
            using (ScopedEvaluatorGroup group = new ScopedEvaluatorGroup())
                return ObserveVector(vector, inAxes, group);
        }

        /// <summary>
        /// Gets a new <see cref="VectorEvaluator"/> that will compute the components of a given vector
        /// projected onto the X, Y, and Z axes of the specified axes.
        /// </summary>
        /// <param name="vector">The vector to observe.</param>
        /// <param name="inAxes">The axes on which <paramref name="vector"/> will be observed.</param>
        /// <param name="group">The group to which shared resources will be added (such as the underlying evaluator).</param>
        public static VectorEvaluator ObserveVector(this Vector vector, Axes inAxes, EvaluatorGroup group)
        {
            // Only the vector is checked. A null vector would otherwise pass through Unwrap as
            // null.
            if (vector == null)
                throw new ArgumentNullException("vector");

            // Unwrapping stops nested VectorInAxes layers from building up. The components are
            // always taken from the underlying vector, whatever axes it was last observed in.
            vector = Advanced.Unwrap(vector);
            inAxes = Advanced.Unwrap(inAxes);

            return new VectorInAxes(vector, inAxes).GetEvaluator(group);
        }

        /// <summary>
        /// Advanced methods for observing geometry relative to the conventional axes of points and vectors,
        /// and for removing observation wrappers.
        /// </summary>
        public static class Advanced
        {
            /// <summary>
            /// Gets a new <see cref="VectorEvaluator"/> that computes the components of a given vector
            /// projected onto the X, Y, and Z axes of the conventional axes of a specified point.
            /// </summary>
            /// <param name="vector">The vector to observe.</param>
            /// <param name="point">The point whose conventional axes will be used as the reference.</param>
            [SuppressMessage("VALLELOR.DisposalChecker", "Proper disposal", Justification = "Dispose called on nested using.")]
            public static VectorEvaluator ObserveVectorInPointsAxes(Vector vector, Point point)
            {
                using (ScopedEvaluatorGroup group = new ScopedEvaluatorGroup())
                    return ObserveVectorInPointsAxes(vector, point, group);
            }

            /// <summary>
            /// Gets a new <see cref="VectorEvaluator"/> that computes the components of a given vector
            /// projected onto the X, Y, and Z axes of the conventional axes of a specified point.
            /// </summary>
            /// <param name="vector">The vector to observe.</param>
            /// <param name="point">The point whose conventional axes will be used as the reference.</param>
            /// <param name="group">The group to which shared resources will be added (such as the underlying evaluator).</param>
            public static VectorEvaluator ObserveVectorInPointsAxes(Vector vector, Point point, EvaluatorGroup group)
            {
                // The point is checked here because its conventional axes are the reference. The
                // vector is passed on as given.
                if (point == null)
                    throw new ArgumentNullException("point");

                return new VectorInPointsAxes(vector, point).GetEvaluator(group);
            }

            /// <summary>
            /// Gets a new <see cref="AxesEvaluator"/> that computes the relationship
            /// between the conventional axes of a point and some other axes.
            /// </summary>
            /// <param name="fromPoint">The point from which the transformation should be computed.</param>
            /// <param name="to">The axes to which the transformation should be computed.</param>
            [SuppressMessage("VALLELOR.DisposalChecker", "Proper disposal", Justification = "Dispose called on nested using.")]
            public static AxesEvaluator GetTransformationFromPointsAxes(Point fromPoint, Axes to)
            {
                using (ScopedEvaluatorGroup group = new ScopedEvaluatorGroup())
                    return GetTransformationFromPointsAxes(fromPoint, to, group);
            }

            /// <summary>
            /// Gets a new <see cref="AxesEvaluator"/> that computes the relationship
            /// between the conventional axes of a point and some other axes.
            /// </summary>
            /// <param name="fromPoint">The point from which the transformation should be computed.</param>
            /// <param name="to">The axes to which the transformation should be computed.</param>
            /// <param name="group">The group to which shared resources will be added (such as the underlying evaluator).</param>
            public static AxesEvaluator GetTransformationFromPointsAxes(Point fromPoint, Axes to, EvaluatorGroup group)
            {
                // Only the target axes are unwrapped. The point is used as given because its
                // conventional axes define the starting side of the transformation.
                if (fromPoint == null)
                    throw new ArgumentNullException("fromPoint");

                to = Unwrap(to);
                return new AxesInPointsAxes(to, fromPoint).GetEvaluator(group);
            }

            /// <summary>
            /// Gets a new <see cref="AxesEvaluator"/> that computes the relationship
            /// between the conventional axes of a vector and some other axes.
            /// </summary>
            /// <param name="fromVector">The vector from which the transformation should be computed.</param>
            /// <param name="to">The axes to which the transformation should be computed.</param>
            [SuppressMessage("VALLELOR.DisposalChecker", "Proper disposal", Justification = "Dispose called on nested using.")]
            public static AxesEvaluator GetTransformationFromVectorsAxes(Vector fromVector, Axes to)
            {
                using (ScopedEvaluatorGroup group = new ScopedEvaluatorGroup())
                    return GetTransformationFromVectorsAxes(fromVector, to, group);
            }

            /// <summary>
            /// Gets a new <see cref="AxesEvaluator"/> that computes the relationship
            /// between the conventional axes of a vector and some other axes.
            /// </summary>
            /// <param name="fromVector">The vector from which the transformation should be computed.</param>
            /// <param name="to">The axes to which the transformation should be computed.</param>
            /// <param name="group">The group to which shared resources will be added (such as the underlying evaluator).</param>
            public static AxesEvaluator GetTransformationFromVectorsAxes(Vector fromVector, Axes to, EvaluatorGroup group)
            {
                // The vector's conventional axes are the starting side, so the vector is passed on
                // without unwrapping; only `to` is stripped.
                if (fromVector == null)
                    throw new ArgumentNullException("fromVector");

                to = Unwrap(to);
                return new AxesInVectorsAxes(to, fromVector).GetEvaluator(group);
            }


            /// <summary>
            /// Gets a new <see cref="PointEvaluator"/> that computes the position of <paramref name="pointToObserve"/>
            /// in the frame defined by <paramref name="frameOwner"/> and its conventional axes.
            /// </summary>
            /// <param name="pointToObserve">The point whose offset is desired.</param>
            /// <param name="frameOwner">The point whose conventional axes define the frame in which to observe.</param>
            [SuppressMessage("VALLELOR.DisposalChecker", "Proper disposal", Justification = "Dispose called on nested using.")]
            public static PointEvaluator ObservePointInOtherPointsFrame(Point pointToObserve, Point frameOwner)
            {
                using (ScopedEvaluatorGroup group = new ScopedEvaluatorGroup())
                    return ObservePointInOtherPointsFrame(pointToObserve, frameOwner, group);
            }

            /// <summary>
            /// Gets a new <see cref="PointEvaluator"/> that computes the position of <paramref name="pointToObserve"/>
            /// in the frame defined by <paramref name="frameOwner"/> and its conventional axes.
            /// </summary>
            /// <param name="pointToObserve">The point whose offset is desired.</param>
            /// <param name="frameOwner">The point whose conventional axes define the frame in which to observe.</param>
            /// <param name="group">The group to which shared resources will be added (such as the underlying evaluator).</param>
            public static PointEvaluator ObservePointInOtherPointsFrame(Point pointToObserve, Point frameOwner, EvaluatorGroup group)
            {
                // The frame owner is checked and used as given because its conventional axes
                // define the observing frame. Only the observed point is unwrapped.
                if (frameOwner == null)
                    throw new ArgumentNullException("frameOwner");
                
                pointToObserve = Unwrap(pointToObserve);
                return new PointInPointsFrame(pointToObserve, frameOwner).GetEvaluator(group);
            }

            /// <summary>
            /// Gets a new <see cref="VectorEvaluator"/> that computes the components of a given vector
            /// projected onto the X, Y, and Z axes of the conventional axes of a specified vector.
            /// </summary>
            /// <param name="vectorToObserve">The vector to observe.</param>
            /// <param name="axesOwner">The vector whose axes will be used as the reference.</param>
            [SuppressMessage("VALLELOR.DisposalChecker", "Proper disposal", Justification = "Dispose called on nested using.")]
            public static VectorEvaluator ObserveVectorInOtherVectorsAxes(Vector vectorToObserve, Vector axesOwner)
            {
                using (ScopedEvaluatorGroup group = new ScopedEvaluatorGroup())
                    return ObserveVectorInOtherVectorsAxes(vectorToObserve, axesOwner, group);
            }

            /// <summary>
            /// Gets a new <see cref="VectorEvaluator"/> that computes the components of a given vector
            /// projected onto the X, Y, and Z axes of the conventional axes of a specified vector.
            /// </summary>
            /// <param name="vectorToObserve">The vector to observe.</param>
            /// <param name="axesOwner">The vector whose axes will be used as the reference.</param>
            /// <param name="group">The group to which shared resources will be added (such as the underlying evaluator).</param>
            public static VectorEvaluator ObserveVectorInOtherVectorsAxes(Vector vectorToObserve, Vector axesOwner, EvaluatorGroup group)
            {
                // The axes owner is checked and used as given. Only the observed vector is
                // unwrapped, so repeated observations reduce to the underlying vector.
                if (axesOwner == null)
                    throw new ArgumentNullException("axesOwner");

                vectorToObserve = Unwrap(vectorToObserve);
                return new VectorInVectorsAxes(vectorToObserve, axesOwner).GetEvaluator(group);
            }

            /// <summary>
            /// Removes any observation wrappers from the axes and returns the underlying axes.
            /// </summary>
            /// <param name="axes">The axes to unwrap.</param>
            public static Axes Unwrap(Axes axes)
            {
                // Recursion peels any mix of nested axes wrappers. For example, an AxesInAxes
                // around an AxesInPointsAxes around X returns X. A null argument fails every cast
                // and is returned as null.
                AxesInAxes axesInAxes = axes as AxesInAxes;
                if (axesInAxes != null)
                    return Unwrap(axesInAxes.AxesToObserve);

                AxesInVectorsAxes axesInVectorsAxes = axes as AxesInVectorsAxes;
                if (axesInVectorsAxes != null)
                    return Unwrap(axesInVectorsAxes.AxesToObserve);

                AxesInPointsAxes axesInPointsAxes = axes as AxesInPointsAxes;
                if (axesInPointsAxes != null)
                    return Unwrap(axesInPointsAxes.AxesToObserve);

                // Reached only when the axes are not one of the three observation types. Such axes
                // count as underlying and are returned as the same instance.
                return axes;
            }

            /// <summary>
            /// Removes any observation wrappers from the point and returns the underlying point.
            /// </summary>
            /// <param name="point">The point to unwrap.</param>
            public static Point Unwrap(Point point)
            {
                // Both point wrapper kinds are peeled recursively, in any nesting order. A null
                // point fails both casts and comes back as null.
                PointInReferenceFrame pointInReferenceFrame = point as PointInReferenceFrame;
                if (pointInReferenceFrame != null)
                    return Unwrap(pointInReferenceFrame.ObservedPoint);

                PointInPointsFrame pointInPointsFrame = point as PointInPointsFrame;
                if (pointInPointsFrame != null)
                    return Unwrap(pointInPointsFrame.ObservedPoint);

                return point;
            }

            /// <summary>
            /// Removes any observation wrappers from the vector and returns the underlying vector.
            /// </summary>
            /// <param name="vector">The vector to unwrap.</param>
            public static Vector Unwrap(Vector vector)
            {
                // All three vector wrapper kinds are peeled recursively. Null is returned
                // unchanged because every `as` cast on null yields null.
                VectorInAxes vectorInAxes = vector as VectorInAxes;
                if (vectorInAxes != null)
                    return Unwrap(vectorInAxes.VectorToObserve);

                VectorInPointsAxes vectorInPointsAxes = vector as VectorInPointsAxes;
                if (vectorInPointsAxes != null)
                    return Unwrap(vectorInPointsAxes.VectorToObserve);

                VectorInVectorsAxes vectorInVectorsAxes = vector as VectorInVectorsAxes;
                // This wrapper exposes its inner vector as ObservedVector, not VectorToObserve
                // like the other two.
                if (vectorInVectorsAxes != null)
                    return Unwrap(vectorInVectorsAxes.ObservedVector);

                return vector;
            }

            /// <summary>
            /// Removes any observation wrappers from the origin and axes of the frame.  Returns the same frame
            /// when nothing was unwrapped; otherwise a new frame built from the unwrapped origin and axes.
            /// </summary>
            /// <param name="frame">The frame to unwrap.</param>
            public static ReferenceFrame Unwrap(ReferenceFrame frame)
            {
                // The frame must not be null, since its Origin and Axes are read without a check.
                Point newOrigin = Unwrap(frame.Origin);
                Axes newAxes = Unwrap(frame.Axes);

                // Reference equality detects whether either part changed. An unchanged frame is
                // returned as the same instance, so callers can rely on identity. A new frame is
                // built only when the origin or the axes were unwrapped.
                if (!ReferenceEquals(newOrigin, frame.Origin) || !ReferenceEquals(newAxes, frame.Axes))
                    return new ReferenceFrame(newOrigin, newAxes);
                else
                    return frame;
            }
        }
    }
}
