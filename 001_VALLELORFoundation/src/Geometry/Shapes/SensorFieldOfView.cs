/*
 * Models a sensor's field of view as a solid whose reach is capped by a radial limit sphere, and
 * turns that solid into boundaries projected onto an ellipsoid's visible surface and into space.
 * Subclasses implement the abstract GetProjection and call the static helpers to build segments.
 * GetPlanarIntersections handles a planar face and GetConeIntersections a conical face; each
 * appends Surface segments where the face meets the visible surface and Space segments where it
 * misses, in sweep order, to a BoundaryWorkingData. ConnectAndCloseCurves then closes each loop
 * and joins segments that end on the limb with paired tangent curves. It walks the linked rings
 * into SensorProjectionBoundary objects, using each segment's IncludedInProjection flag so that no
 * ring is emitted twice.
 */
using System;
using System.Collections.Generic;
using VALLELOR.Foundation.Coordinates;

namespace VALLELOR.Foundation.Geometry.Shapes
{
    /// <summary>
    /// Represents the field of view of a sensor, modeled as a solid.
    /// </summary>
    /// <remarks>
    /// The field of view is limited by a sphere around the sensor's origin and can be projected onto Ellipsoid surfaces, such as the Earth.
    /// </remarks>
    /// <seealso cref="Solid"/>
    /// <seealso cref="Ellipsoid"/>
    public abstract class SensorFieldOfView : Solid
    {
        /// <summary>
        /// The sphere starts with an infinite radius, so by default the field of view is not range
        /// limited. It is the only radius state. Radius reads it and RadialLimitSphere hands out
        /// this same instance, so a new radius is seen through both.
        /// </summary>
        private readonly Sphere m_sphere = new Sphere(double.PositiveInfinity);

        /// <summary>
        /// Gets and sets the radius of the sphere that limits the distance the sensor field of view can project away from the sensor's origin.
        /// </summary>
        /// <value>
        /// The default value is infinity. The value must be greater than zero.
        /// Changing the radial distance will change the <see cref="RadialLimitSphere"/>.
        /// </value>
        /// <seealso cref="RadialLimitSphere"/>
        public double Radius
        {
            get { return m_sphere.Radius; }
            set
            {
                // Zero and negative radii are rejected before the sphere is touched, so a failed
                // set leaves the old radius in place and OnRadiusChanged is not raised.
                if (value <= 0.0)
                {
                    throw new ArgumentOutOfRangeException("value", CoreLocalization.RadiusMustBeGreaterThanZero);
                }
                // The sphere is updated before the hook runs, so an override of OnRadiusChanged
                // already reads the new value through Radius or RadialLimitSphere.
                m_sphere.Radius = value;
                OnRadiusChanged();
            }
        }

        /// <summary>
        /// Returns the shared sphere instance rather than a snapshot, so internal callers see any
        /// later change made through Radius.
        /// </summary>
        internal Sphere RadialLimitSphere
        {
            get { return m_sphere; }
        }

        /// <summary>
        /// Projects the sensor field of view onto the surface of an ellipsoid.
        /// </summary>
        /// <param name="ellipsoid">The ellipsoid onto whose surface the field of view is projected.</param>
        /// <param name="fromEllipsoid">The transformation from the ellipsoid's reference frame to the sensor field of view's reference frame.</param>
        /// <returns>A list of the boundaries where the field of view intersects the ellipsoid.</returns>
        [Obsolete("Please use GetProjection instead.")]
        public List<SensorProjectionBoundary> GetProjections(Ellipsoid ellipsoid, KinematicTransformation fromEllipsoid)
        {
            // Copies only the surface boundaries into a new list; the space boundaries computed by
            // GetProjection are not returned by this overload.
            return new List<SensorProjectionBoundary>(GetProjection(ellipsoid, fromEllipsoid).SurfaceBoundaries);
        }

        /// <summary>
        /// Projects the sensor field of view onto the surface of an ellipsoid.
        /// </summary>
        /// <param name="ellipsoid">The ellipsoid onto whose surface the field of view is projected.</param>
        /// <param name="ellipsoidToSensorTransformation">The transformation from the ellipsoid's reference frame to the sensor field of
        /// view's reference frame.</param>
        /// <returns>
        /// The projection of the field of view onto the ellipsoid and into space.
        /// </returns>
        public SensorProjection GetProjection(Ellipsoid ellipsoid, KinematicTransformation ellipsoidToSensorTransformation)
        {
            // Passes null options; how a null is treated is left to the subclass override.
            return GetProjection( ellipsoid, ellipsoidToSensorTransformation, null );
        }

        /// <summary>
        /// Projects the sensor field of view onto the surface of an ellipsoid.
        /// </summary>
        /// <param name="ellipsoid">The ellipsoid onto whose surface the field of view is projected.</param>
        /// <param name="ellipsoidToSensorTransformation">The transformation from the ellipsoid's reference frame to the sensor field of
        /// view's reference frame.</param>
        /// <param name="projectionOptions">The options for the projection calculations.</param>
        /// <returns>
        /// The projection of the field of view onto the ellipsoid and into space.
        /// </returns>
        public abstract SensorProjection GetProjection(Ellipsoid ellipsoid, KinematicTransformation ellipsoidToSensorTransformation, SensorProjectionOptions projectionOptions);

        /// <summary>
        /// Called when the radius changes.
        /// </summary>
        protected virtual void OnRadiusChanged()
        {
            // Do nothing.
        }

        #region Common Intersection Calculations

        /// <summary>
        /// Computes one edge of a planar face, from the face's initial edge direction
        /// counterclockwise to its final direction, about the z axis of the frame reached by
        /// toHalfSpace. It intersects the shared half-space surface with the ellipsoid's visible
        /// surface and appends, in order, the space and surface pieces covering that span.
        /// Appending order matters because the segments are chained into the boundary loop as they
        /// are added.
        /// </summary>
        internal static void GetPlanarIntersections(UnitQuaternion toHalfSpace, UnitCartesian initialDirectionInSensorAxes, UnitCartesian finalDirectionInSensorAxes, BoundaryWorkingData workingData)
        {
            ProjectionWorkingData projectionWorkingData = workingData.Projection;
            // Combines the ellipsoid-to-sensor rotation with toHalfSpace. The same composed
            // rotation goes to the visible-surface intersection and to every space line built
            // below, so all pieces share one orientation of the half space.
            UnitQuaternion hsToSensor = toHalfSpace * projectionWorkingData.EllipsoidToSensorRotation;
            Cartesian sensorOrigin = projectionWorkingData.SensorOrigin;

            // Space lines take their end directions in ellipsoid axes, while the in-plane angles
            // further down are measured from the sensor-axis directions rotated by toHalfSpace.
            UnitCartesian initialDirection = initialDirectionInSensorAxes.Rotate(projectionWorkingData.SensorToEllipsoidRotation);
            UnitCartesian finalDirection = finalDirectionInSensorAxes.Rotate(projectionWorkingData.SensorToEllipsoidRotation);

            // A null intersection means this face's plane never crosses the visible surface, so
            // the whole edge from initial to final direction is projected into space.
            EllipsoidVisibleSurfaceHalfSpaceSurfaceIntersection intersection = projectionWorkingData.VisibleSurface.Intersect(s_halfSpaceSurface, sensorOrigin, hsToSensor);
            if (intersection == null)
            {
                workingData.AddNextSegment(new BoundarySegment()
                {
                    SegmentType = SensorProjectionBoundaryType.Space,
                    Curve = CreateSpaceLine(s_halfSpaceSurface, sensorOrigin, hsToSensor, initialDirection, finalDirection, projectionWorkingData)
                });
                return;
            }

            UnitCartesian initialDirectionInPlane = initialDirectionInSensorAxes.Rotate(toHalfSpace);
            UnitCartesian finalDirectionInPlane = finalDirectionInSensorAxes.Rotate(toHalfSpace);
            // Both angles come from Atan2 and so lie in (-π, π]. The final angle is lifted by one
            // turn when it is smaller, so the window runs counterclockwise. Example: initial 2.97
            // rad and final -2.97 rad become 2.97 and 3.31. Equal angles are left as a zero-width
            // window.
            double initialAngle = Math.Atan2(initialDirectionInPlane.Y, initialDirectionInPlane.X);
            double finalAngle = Math.Atan2(finalDirectionInPlane.Y, finalDirectionInPlane.X);
            if (finalAngle < initialAngle)
            {
                finalAngle += Constants.TwoPi;
            }

            // These are the clock angles of the arc where the plane cuts the visible surface, in
            // the same in-plane measure as initialAngle and finalAngle.
            double initialClockAngle = intersection.InitialClockAngle;
            double finalClockAngle = intersection.FinalClockAngle;

            // Shifts the arc by one whole turn (only once) so that it overlaps the window when
            // possible. Example: window [0.1, 0.5] and arc [6.2, 6.4]. Because 6.2 > 0.5, the arc
            // becomes [-0.083, 0.117] and now contains the window's start.
            if (initialClockAngle > finalAngle)
            {
                initialClockAngle -= Constants.TwoPi;
                finalClockAngle -= Constants.TwoPi;
            }
            else if (finalClockAngle < initialAngle)
            {
                initialClockAngle += Constants.TwoPi;
                finalClockAngle += Constants.TwoPi;
            }

            // do we have an intersection?
            bool intersectsEnterLimit = (initialAngle > initialClockAngle && initialAngle < finalClockAngle);
            bool intersectsExitLimit = (finalAngle > initialClockAngle && finalAngle < finalClockAngle);
            bool internalsInClockAngle = (initialClockAngle >= initialAngle && finalClockAngle <= finalAngle);

            if (intersectsEnterLimit)
            {
                if (intersectsExitLimit)
                {
                    // Both window ends fall on the surface, so only the part of the arc between
                    // them is kept. The interpolation offsets are measured from the arc's start:
                    // with the arc shifted to [-0.083, 0.117] and a window start of 0.1, the
                    // offset is 0.183.
                    workingData.AddNextSegment(new BoundarySegment()
                    {
                        SegmentType = SensorProjectionBoundaryType.Surface,
                        Curve = new EllipsoidVisibleSurfaceHalfSpaceSurfaceIntersection(projectionWorkingData.VisibleSurface, s_halfSpaceSurface, sensorOrigin, hsToSensor, intersection.InterpolateUsingArcLength(initialAngle - initialClockAngle), intersection.InterpolateUsingArcLength(finalAngle - initialClockAngle))
                    });
                    return;
                }

                // The window starts on the surface and leaves it at the arc's end. That yields a
                // surface piece from the interpolated start to FinalPoint, followed by a space
                // line for the rest of the window.
                workingData.AddNextSegment(new BoundarySegment()
                {
                    SegmentType = SensorProjectionBoundaryType.Surface,
                    Curve = new EllipsoidVisibleSurfaceHalfSpaceSurfaceIntersection(projectionWorkingData.VisibleSurface, s_halfSpaceSurface, sensorOrigin, hsToSensor, intersection.InterpolateUsingArcLength(initialAngle - initialClockAngle), intersection.FinalPoint)
                });

                // we need to create a limit sensor projection from this point out
                Cartesian limitIntersectionPoint = intersection.FinalPoint;
                // The space line resumes along the ray from the sensor origin through the arc's
                // end point, so the surface piece and the space piece meet at the same point.
                UnitCartesian limitDirection = (limitIntersectionPoint - projectionWorkingData.SensorOrigin).Normalize();
                workingData.AddNextSegment(new BoundarySegment()
                {
                    SegmentType = SensorProjectionBoundaryType.Space,
                    Curve = CreateSpaceLine(s_halfSpaceSurface, sensorOrigin, hsToSensor, limitDirection, finalDirection, projectionWorkingData)
                });

                return;
            }

            // The window starts in space and reaches the surface at the arc's start. So there is a
            // space line up to the ray through InitialPoint, then the surface arc up to the
            // interpolated window end.
            if (intersectsExitLimit)
            {
                // we need to create a limit sensor projection up to this point
                Cartesian limitIntersectionPoint = intersection.InitialPoint;
                UnitCartesian limitDirection = (limitIntersectionPoint - projectionWorkingData.SensorOrigin).Normalize();
                workingData.AddNextSegment(new BoundarySegment()
                {
                    SegmentType = SensorProjectionBoundaryType.Space,
                    Curve = CreateSpaceLine(s_halfSpaceSurface, sensorOrigin, hsToSensor, initialDirection, limitDirection, projectionWorkingData)
                });

                workingData.AddNextSegment(new BoundarySegment()
                {
                    SegmentType = SensorProjectionBoundaryType.Surface,
                    Curve = new EllipsoidVisibleSurfaceHalfSpaceSurfaceIntersection(projectionWorkingData.VisibleSurface, s_halfSpaceSurface, sensorOrigin, hsToSensor, intersection.InitialPoint, intersection.InterpolateUsingArcLength(finalAngle - initialClockAngle))
                });

                return;
            }

            // The whole arc lies inside the window. This emits space, then the unmodified
            // intersection, then space, and the rays through the arc's two end points join the
            // three pieces.
            if (internalsInClockAngle)
            {
                // we need to create a limit sensor projection initially
                Cartesian limitIntersectionPointInitial = intersection.InitialPoint;
                UnitCartesian limitDirectionInitial = (limitIntersectionPointInitial - projectionWorkingData.SensorOrigin).Normalize();
                workingData.AddNextSegment(new BoundarySegment()
                {
                    SegmentType = SensorProjectionBoundaryType.Space,
                    Curve = CreateSpaceLine(s_halfSpaceSurface, sensorOrigin, hsToSensor, initialDirection, limitDirectionInitial, projectionWorkingData)
                });

                workingData.AddNextSegment(new BoundarySegment()
                {
                    SegmentType = SensorProjectionBoundaryType.Surface,
                    Curve = intersection
                });


                // and then we need to start another terminal projection out the final ray
                Cartesian limitIntersectionPointFinal = intersection.FinalPoint;
                UnitCartesian limitDirectionFinal = (limitIntersectionPointFinal - projectionWorkingData.SensorOrigin).Normalize();
                workingData.AddNextSegment(new BoundarySegment()
                {
                    SegmentType = SensorProjectionBoundaryType.Space,
                    Curve = CreateSpaceLine(s_halfSpaceSurface, sensorOrigin, hsToSensor, limitDirectionFinal, finalDirection, projectionWorkingData)
                });

                return;
            }

            // no intersection - terminal projection all the way through
            workingData.AddNextSegment(new BoundarySegment()
            {
                SegmentType = SensorProjectionBoundaryType.Space,
                Curve = CreateSpaceLine(s_halfSpaceSurface, sensorOrigin, hsToSensor, initialDirection, finalDirection, projectionWorkingData)
            });
        }

        /// <summary>
        /// Builds the space projection of a planar edge between two directions, using the working
        /// data's projection type and distance. Callers pass the sensor origin as the translation
        /// argument.
        /// </summary>
        private static Curve CreateSpaceLine(HalfSpaceSurface halfSpaceSurface, Cartesian ellipsoidToHalfSpaceTranslation, UnitQuaternion ellipsoidToHalfSpaceRotation, UnitCartesian initialDirection, UnitCartesian finalDirection, ProjectionWorkingData workingData)
        {
            return new HalfSpaceSurfaceProjectionIntoSpace(workingData.SpaceProjectionType, workingData.SpaceProjectionDistance, halfSpaceSurface, ellipsoidToHalfSpaceTranslation, ellipsoidToHalfSpaceRotation, workingData.SensorToEllipsoidRotation, initialDirection, finalDirection);
        }

        /// <summary>
        /// Builds the space projection of a conical edge between two directions. The sensor origin
        /// from the working data is used as the cone's translation.
        /// </summary>
        private static Curve CreateSpaceCircularArc(InfiniteConeSurface infiniteConeSurface, UnitQuaternion ellipsoidToInfiniteCone, UnitCartesian initialDirection, UnitCartesian finalDirection, ProjectionWorkingData workingData)
        {
            return new InfiniteConeSurfaceProjectionIntoSpace(workingData.SpaceProjectionType, workingData.SpaceProjectionDistance, infiniteConeSurface, workingData.SensorOrigin, ellipsoidToInfiniteCone, workingData.SensorToEllipsoidRotation, initialDirection, finalDirection);
        }

        /// <summary>
        /// Looks for the intersection arc containing clockAngle and returns it with its start and
        /// end clock angles shifted into clockAngle's turn. If no arc contains the angle, it
        /// returns the arc whose shifted start lies nearest ahead. It returns null with both out
        /// values at zero only when no arc was examined.
        /// </summary>
        private static EllipsoidVisibleSurfaceInfiniteConeSurfaceIntersection FindIntersectionForClockAngle(List<EllipsoidVisibleSurfaceInfiniteConeSurfaceIntersection> intersections, double clockAngle, out double initialClockAngle, out double finalClockAngle)
        {
            EllipsoidVisibleSurfaceInfiniteConeSurfaceIntersection closestIntersection = null;
            double closestInitialClockAngle = 0.0;
            double closestFinalClockAngle = 0.0;
            double closestDistance = double.MaxValue;

            foreach (EllipsoidVisibleSurfaceInfiniteConeSurfaceIntersection intersection in intersections)
            {
                double m_intersection_initClockAngle = intersection.InitialClockAngle;
                double m_intersection_finalClockAngle = intersection.FinalClockAngle;
                // The two loops move the arc by whole turns: first back until its start is at or
                // below clockAngle, then forward until its end, less 1e-14, is above it. Example:
                // clockAngle 1.0 and arc [5.0, 7.0] first become [-1.28, 0.72], and since 0.72 ≤
                // 1.0, return to [5.0, 7.0].
                while (m_intersection_initClockAngle > clockAngle)
                {
                    m_intersection_initClockAngle -= Constants.TwoPi;
                    m_intersection_finalClockAngle -= Constants.TwoPi;
                }
                // The 1e-14 slack treats an arc ending at, or within 1e-14 after, clockAngle as
                // already passed. So a sweep that has just reached an arc's end does not match
                // that arc again.
                while (m_intersection_finalClockAngle - 1e-14 <= clockAngle)
                {
                    m_intersection_initClockAngle += Constants.TwoPi;
                    m_intersection_finalClockAngle += Constants.TwoPi;
                }

                // Example: clockAngle 1.0 and arc [0.5, 2.0] match directly. An arc whose
                // ArcLength is exactly 2π has its end pushed one turn further, so the returned
                // span is two turns wide.
                if (clockAngle >= m_intersection_initClockAngle && clockAngle < m_intersection_finalClockAngle - 1e-14)
                {
                    initialClockAngle = m_intersection_initClockAngle;
                    finalClockAngle = m_intersection_finalClockAngle;
                    if (intersection.ArcLength == Constants.TwoPi)
                    {
                        finalClockAngle += Constants.TwoPi;
                    }
                    return intersection;
                }

                // An arc that does not contain clockAngle always ends these loops with its start
                // above clockAngle, so this distance is positive. In the [5.0, 7.0] example it is
                // 4.0, and the smallest such distance wins.
                double distanceToInitialClockAngle = m_intersection_initClockAngle - clockAngle;
                if (distanceToInitialClockAngle < closestDistance)
                {
                    closestIntersection = intersection;
                    closestDistance = distanceToInitialClockAngle;
                    closestInitialClockAngle = m_intersection_initClockAngle;
                    closestFinalClockAngle = m_intersection_finalClockAngle;
                }
            }

            initialClockAngle = closestInitialClockAngle;
            finalClockAngle = closestFinalClockAngle;
            return closestIntersection;
        }

        /// <summary>
        /// Sweeps the clock angle about a cone's axis from the initial to the final edge direction.
        /// At each step it takes the intersection arc under the current angle, or the next one
        /// ahead, and emits space arcs across the gaps and surface pieces along the arcs, until the
        /// sweep reaches its end.
        /// </summary>
        internal static void GetConeIntersections(InfiniteCone cone, UnitQuaternion sensorToConeRotation, UnitCartesian initialDirection, UnitCartesian finalDirection, BoundaryWorkingData workingData)
        {
            ProjectionWorkingData projectionWorkingData = workingData.Projection;
            // Composes the ellipsoid-to-sensor rotation with sensorToConeRotation, and its
            // conjugate gives the reverse rotation. Both are passed to the visible-surface
            // intersection and to any rebuilt intersection curve.
            UnitQuaternion sensorToCone = sensorToConeRotation * projectionWorkingData.EllipsoidToSensorRotation;
            UnitQuaternion coneToSensor = sensorToCone.Conjugate();

            List<EllipsoidVisibleSurfaceInfiniteConeSurfaceIntersection> intersections = projectionWorkingData.VisibleSurface.Intersect(cone.Surface, projectionWorkingData.SensorOrigin, sensorToCone, coneToSensor);

            // The clock angles are read straight from the given directions. Space arcs rotate
            // those directions, or directions rebuilt from a clock angle and cone.HalfAngle, by
            // coneToSensor.
            double initialClockAngle = Math.Atan2(initialDirection.Y, initialDirection.X);
            double finalClockAngle = Math.Atan2(finalDirection.Y, finalDirection.X);
            // Uses <= rather than <, so equal start and end directions sweep a full turn. Example:
            // 0.3 and 0.3 become 0.3 and 0.3 + 2π.
            finalClockAngle = finalClockAngle <= initialClockAngle ? finalClockAngle + Constants.TwoPi : finalClockAngle;

            double currentClockAngle = initialClockAngle;
            while (currentClockAngle < finalClockAngle)
            {
                double initClockAngle, finalClockAngle2;
                EllipsoidVisibleSurfaceInfiniteConeSurfaceIntersection intersection = FindIntersectionForClockAngle(intersections, currentClockAngle, out initClockAngle, out finalClockAngle2);

                // No arc was found, so the rest of the sweep becomes one space arc ending at the
                // final direction, and currentClockAngle jumps to the end to stop the loop.
                if (intersection == null)
                {
                    BoundarySegment boundarySegment = new BoundarySegment();
                    boundarySegment.SegmentType = SensorProjectionBoundaryType.Space;
                    // On the first step the caller's exact initial direction is kept. Later steps
                    // rebuild the start direction from the current clock angle and the cone's half
                    // angle.
                    UnitCartesian arcInitialDirection = currentClockAngle == initialClockAngle ? initialDirection.Rotate(coneToSensor) : new UnitCartesian(currentClockAngle, cone.HalfAngle).Rotate(coneToSensor);
                    boundarySegment.Curve = CreateSpaceCircularArc(cone.Surface, sensorToCone, arcInitialDirection, finalDirection.Rotate(coneToSensor), workingData.Projection);
                    workingData.AddNextSegment(boundarySegment);

                    currentClockAngle = finalClockAngle;
                    continue;
                }

                // The next arc starts beyond the current angle, so the gap is filled with a space
                // arc. The gap is clipped at the sweep's end: when the arc lies past
                // finalClockAngle, the sweep stops here and the surface block below is skipped.
                if (initClockAngle > currentClockAngle)
                {
                    BoundarySegment boundarySegment = new BoundarySegment();
                    boundarySegment.SegmentType = SensorProjectionBoundaryType.Space;
                    double finalAngle = Math.Min(initClockAngle, finalClockAngle);
                    boundarySegment.Curve = CreateSpaceCircularArc(cone.Surface, sensorToCone, new UnitCartesian(currentClockAngle, cone.HalfAngle).Rotate(coneToSensor), new UnitCartesian(finalAngle, cone.HalfAngle).Rotate(coneToSensor), workingData.Projection);
                    workingData.AddNextSegment(boundarySegment);
                    currentClockAngle = finalAngle;
                }

                // Runs only when the current angle lies on the arc, either after a gap fill that
                // ended at the arc's start or because the arc already contained it.
                if (intersection != null && currentClockAngle >= initClockAngle && currentClockAngle < finalClockAngle2)
                {
                    BoundarySegment boundarySegment = new BoundarySegment();
                    boundarySegment.SegmentType = SensorProjectionBoundaryType.Surface;

                    // The sweep covers the arc from its start to its end, so the existing
                    // intersection object is reused as is and the sweep moves to the arc's end.
                    if (currentClockAngle <= initClockAngle && finalClockAngle >= finalClockAngle2)
                    {
                        boundarySegment.Curve = intersection;
                        currentClockAngle = finalClockAngle2;
                    }
                    else
                    {
                        // Starting partway into an arc uses an interpolated point at the
                        // clock-angle offset from the arc's start. Starting exactly at the arc's
                        // start reuses InitialPoint.
                        Cartesian initialPoint = currentClockAngle == initClockAngle ? intersection.InitialPoint : intersection.InterpolateUsingArcLength(currentClockAngle - initClockAngle);
                        Cartesian finalPoint;
                        double finalAngle;
                        // Example: a sweep ending at 2.0 on an arc [1.5, 2.5] reached at 1.5 is
                        // cut at offset 0.5, and currentClockAngle becomes 2.0, which ends the
                        // loop.
                        if (finalClockAngle < finalClockAngle2)
                        {
                            // the end of the projection ends halfway through an intersection, we only need to use some of the intersection data for this limb
                            finalPoint = intersection.InterpolateUsingArcLength(finalClockAngle - initClockAngle);
                            finalAngle = finalClockAngle;
                        }
                        else
                        {
                            // we're using an entire intersection
                            finalPoint = intersection.FinalPoint;
                            finalAngle = finalClockAngle2;
                        }

                        // A new intersection curve is built for the trimmed span, using the same
                        // visible surface, cone surface, origin and rotations as the arc it was
                        // cut from.
                        EllipsoidVisibleSurfaceInfiniteConeSurfaceIntersection newIntersection = new EllipsoidVisibleSurfaceInfiniteConeSurfaceIntersection(projectionWorkingData.VisibleSurface, cone.Surface, projectionWorkingData.SensorOrigin, sensorToCone, coneToSensor, initialPoint, finalPoint);
                        boundarySegment.Curve = newIntersection;

                        currentClockAngle = finalAngle;
                    }

                    workingData.AddNextSegment(boundarySegment);
                }
            }

            // In a full-turn sweep the first and last segments meet at the start direction. When
            // both are surface intersections or both are space arcs, the first segment's curve is
            // rebuilt from the last curve's start to the first curve's end, joining them into one
            // piece across the seam.
            if (initialDirection == finalDirection && workingData.LastSegment != null && workingData.FirstSegment != workingData.LastSegment)
            {
                Curve firstCurve = workingData.FirstSegment.Curve;
                Curve lastCurve = workingData.LastSegment.Curve;

                if (workingData.LastSegment.Curve is EllipsoidVisibleSurfaceInfiniteConeSurfaceIntersection &&
                    workingData.FirstSegment.Curve is EllipsoidVisibleSurfaceInfiniteConeSurfaceIntersection)
                {
                    // two adjacent intersection curves
                    workingData.FirstSegment.Curve = new EllipsoidVisibleSurfaceInfiniteConeSurfaceIntersection(projectionWorkingData.VisibleSurface, cone.Surface, projectionWorkingData.SensorOrigin, sensorToCone, coneToSensor, lastCurve.InitialPoint, firstCurve.FinalPoint);
                }
                else if (workingData.LastSegment.Curve is InfiniteConeSurfaceProjectionIntoSpace &&
                    workingData.FirstSegment.Curve is InfiniteConeSurfaceProjectionIntoSpace)
                {
                    // two adjacent projections into space
                    Cartesian cartesianLast = lastCurve.InitialPoint - projectionWorkingData.SensorOrigin;
                    // Directions for the merged space arc are taken from the sensor origin to each
                    // end point and normalized, since CreateSpaceCircularArc takes directions
                    // rather than points.
                    Cartesian cartesianFirst = firstCurve.FinalPoint - projectionWorkingData.SensorOrigin;
                    workingData.FirstSegment.Curve = CreateSpaceCircularArc(cone.Surface, sensorToCone, cartesianLast.Normalize(), cartesianFirst.Normalize(), workingData.Projection);
                }

                // Dropping the last segment leaves the rebuilt first segment as the one piece
                // spanning the seam in the merge cases.
                workingData.RemoveLastSegment();
            }
        }

        #endregion

        #region Final Calculations
        /// <summary>
        /// Turns each boundary's working data into finished surface and space boundaries on one
        /// SensorProjection. It closes the loops, bridges gaps along the limb, covers the case
        /// where no face touches the surface, and then emits one boundary per unvisited ring along
        /// with its holes.
        /// </summary>
        internal SensorProjection ConnectAndCloseCurves( ProjectionWorkingData projectionWorkingData, params BoundaryWorkingData[] boundaryWorkingData )
        {
            SensorProjection projection = new SensorProjection();
            Dictionary<BoundarySegment, SensorProjectionHorizon> horizonMap = new Dictionary<BoundarySegment,SensorProjectionHorizon>();

            for (int i = 0; i < boundaryWorkingData.Length; i++)
            {
                BoundaryWorkingData data = boundaryWorkingData[i];

                // Close the segment if it isn't already closed. 
                data.CloseSegmentLoop();

                // Insert the terminuses that extended until they reached the ellipsoid's boundary.
                if (data.SegmentsWithFinalPointOnLimb != null)
                {
                    // Each surface segment that ends on the limb is joined to the next segment,
                    // clockwise around the limb, that starts on the limb. The join is made by a
                    // surface tangent curve plus a matching space curve.
                    foreach (BoundarySegment segment in data.SegmentsWithFinalPointOnLimb)
                    {
                        // A segment whose successor is already set has been joined before, so it
                        // is not given a second pair of tangent curves.
                        if (segment.NextSegmentOnSameMedium != null)
                        {
                            // We've already handled this one.
                            continue;
                        }

                        // Create terminuses at the limb
                        BoundarySegment segmentWithInitialPointOnLimb = data.FindNextSegmentClockwiseAroundLimb(segment.FinalPointLimbClockAngle);

                        // The surface tangent runs along the limb from this segment's end clock
                        // angle to the found segment's start clock angle. It is linked both ways
                        // between the two segments so the surface ring walks straight through it.
                        BoundarySegment tangentSegmentToConnectToLimb = new BoundarySegment();
                        tangentSegmentToConnectToLimb.SegmentType = SensorProjectionBoundaryType.Surface;
                        tangentSegmentToConnectToLimb.Curve = new EllipsoidTangentCurve(projectionWorkingData.VisibleSurface, segment.FinalPointLimbClockAngle, segmentWithInitialPointOnLimb.InitialPointLimbClockAngle);
                        tangentSegmentToConnectToLimb.PreviousSegmentOnSameMedium = segment;
                        segment.NextSegmentOnSameMedium = tangentSegmentToConnectToLimb;
                        tangentSegmentToConnectToLimb.NextSegmentOnSameMedium = segmentWithInitialPointOnLimb;
                        segmentWithInitialPointOnLimb.PreviousSegmentOnSameMedium = tangentSegmentToConnectToLimb;

                        // The space counterpart runs between the same two limb clock angles in the
                        // opposite order. It is spliced between the space segments found through
                        // the across-limb links, so the space ring is closed at the same place.
                        BoundarySegment tangentSegmentToConnectedLimb = new BoundarySegment();
                        tangentSegmentToConnectedLimb.SegmentType = SensorProjectionBoundaryType.Space;
                        tangentSegmentToConnectedLimb.Curve = new EllipsoidTangentCurveProjectedIntoSpace(projectionWorkingData.VisibleSurface, projectionWorkingData.SensorOrigin, projectionWorkingData.BoresightDirection, projectionWorkingData.SpaceProjectionType, projectionWorkingData.SpaceProjectionDistance, segmentWithInitialPointOnLimb.InitialPointLimbClockAngle, segment.FinalPointLimbClockAngle);
                        BoundarySegment nextSegmentAcrossLimb = segment.NextSegmentAcrossLimb;
                        BoundarySegment previousSegmentAcrossLimb = segmentWithInitialPointOnLimb.PreviousSegmentAcrossLimb;

                        tangentSegmentToConnectedLimb.NextSegmentOnSameMedium = nextSegmentAcrossLimb;
                        nextSegmentAcrossLimb.PreviousSegmentOnSameMedium = tangentSegmentToConnectedLimb;
                        tangentSegmentToConnectedLimb.PreviousSegmentOnSameMedium = previousSegmentAcrossLimb;
                        previousSegmentAcrossLimb.NextSegmentOnSameMedium = tangentSegmentToConnectedLimb;

                        // Pairing the two tangent segments lets CreateBoundaryFromSegments link
                        // the surface horizon and the space horizon that share this stretch of
                        // limb.
                        tangentSegmentToConnectToLimb.SameSegmentOnOtherMedium = tangentSegmentToConnectedLimb;
                        tangentSegmentToConnectedLimb.SameSegmentOnOtherMedium = tangentSegmentToConnectToLimb;
                    }
                }

                // Is the sensor origin within one of the boundaries?  If so, we need to declare the entire
                // ellipsoid visible surface as a projection.
                if (data.FirstSurfaceSegment == null)
                {
                    // With no surface segment, the whole visible surface is declared covered if
                    // the solid encloses the negated sensor origin rotated into sensor axes. It is
                    // also declared covered if the first hole has a surface segment.
                    bool encloseEllipsoid = Encloses(projectionWorkingData.SensorOrigin.Invert().Rotate(projectionWorkingData.EllipsoidToSensorRotation));
                    encloseEllipsoid |= data.Holes != null && data.Holes.Count > 0 && data.Holes[0].FirstSurfaceSegment != null;

                    if (encloseEllipsoid)
                    {
                        // The visible surface's full boundary becomes one surface segment linked
                        // to itself, so a ring walk over it ends after one step. The segment is
                        // registered as both starting and ending on the limb.
                        EllipsoidTangentCurve tangentCurve = projectionWorkingData.VisibleSurface.Boundary;

                        Curve limbInSpace = new EllipsoidTangentCurveProjectedIntoSpace(tangentCurve, projectionWorkingData.SensorOrigin, projectionWorkingData.BoresightDirection, projectionWorkingData.SpaceProjectionType, projectionWorkingData.SpaceProjectionDistance);

                        BoundarySegment tangentSegment = new BoundarySegment();
                        tangentSegment.SegmentType = SensorProjectionBoundaryType.Surface;
                        tangentSegment.Curve = tangentCurve;
                        tangentSegment.NextSegmentOnSameMedium = tangentSegment;
                        tangentSegment.PreviousSegmentOnSameMedium = tangentSegment;

                        data.AddSegmentWithInitialPointOnLimb(tangentSegment);
                        data.AddSegmentWithFinalPointOnLimb(tangentSegment);

                        // it isn't safe to add holes to the bounding data because the holes might have holes, and other messy hierarchical complexity, so we need to create a new top-level item
                        BoundarySegment spaceSegment = new BoundarySegment();
                        spaceSegment.SegmentType = SensorProjectionBoundaryType.Space;
                        spaceSegment.Curve = limbInSpace;

                        // The limb's space projection gets its own closed working data, which is
                        // added as a hole of the current data. That way it is emitted with the
                        // current boundaries instead of being merged into this data's own segment
                        // chain.
                        BoundaryWorkingData spaceSurfaceBoundaryFiller = new BoundaryWorkingData(data.Projection);
                        spaceSurfaceBoundaryFiller.AddNextSegment(spaceSegment);
                        spaceSurfaceBoundaryFiller.CloseSegmentLoop();

                        tangentSegment.SameSegmentOnOtherMedium = spaceSegment;
                        spaceSegment.SameSegmentOnOtherMedium = tangentSegment;
                        data.AddHole(spaceSurfaceBoundaryFiller);    // this isn't really a hole, but it accomodates the loss of the generic list of boundary data items during the recursive hole processing 

                        // When this data has no segments at all, the limb's space segment also
                        // becomes its only loop, so the loop below has a ring to walk.
                        if (data.FirstSegment == null)
                        {
                            data.AddNextSegment(spaceSegment);
                            data.CloseSegmentLoop();
                        }
                    }
                }

                // transform the list of curves into multiple boundaries, each with their own horizon.
                horizonMap.Clear();
                foreach (BoundarySegment currentSegment in GetRelevantSegments(data))
                {
                    // Segments reached by an earlier ring walk are marked as included, so each
                    // ring yields exactly one boundary, whichever of its segments is met first.
                    if (currentSegment.IncludedInProjection)
                    {
                        continue;
                    }

                    SensorProjectionBoundary boundary = CreateBoundaryFromSegments(currentSegment, horizonMap);

                    if (data.Holes != null)
                    {
                        foreach (BoundaryWorkingData hole in data.Holes)
                        {
                            // Holes are attached to a boundary of the same medium whose hole ring
                            // has not been emitted yet. Since emitting a hole marks its first
                            // segment, each hole goes to the first matching boundary built for
                            // this data.
                            if (currentSegment.SegmentType == hole.FirstSegment.SegmentType && !hole.FirstSegment.IncludedInProjection)
                            {
                                SensorProjectionBoundary holeBoundary = CreateBoundaryFromSegments(hole.FirstSegment, horizonMap);
                                boundary.Holes.Add(holeBoundary);
                            }
                        }
                    }

                    // The starting segment's medium decides which list receives the boundary. Any
                    // holes attached above have already been matched to that medium.
                    if (currentSegment.SegmentType == SensorProjectionBoundaryType.Surface)
                    {
                        projection.SurfaceBoundaries.Add(boundary);
                    }
                    else
                    {
                        projection.SpaceBoundaries.Add(boundary);
                    }
                }
            }

            return projection;
        }

        /// <summary>
        /// Walks the ring of NextSegmentOnSameMedium links from firstSegment back to itself,
        /// marking each segment as included and gathering its curve. Tangent curves are recorded as
        /// horizons with their arc-length span along the boundary. The walk relies on the links
        /// forming a closed ring through firstSegment.
        /// </summary>
        private static SensorProjectionBoundary CreateBoundaryFromSegments(BoundarySegment firstSegment, Dictionary<BoundarySegment, SensorProjectionHorizon> horizonMap)
        {
            SensorProjectionBoundary boundary = new SensorProjectionBoundary();
            // The two shared placeholder segments yield an empty boundary and are never marked as
            // included, so they can be returned again on any later call.
            if (firstSegment == s_emptySpaceBoundarySegment || firstSegment == s_emptySurfaceBoundarySegment)
            {
                return boundary;
            }

            List<SensorProjectionHorizon> horizons = null;
            double currentLength = 0.0;

            BoundarySegment segment = firstSegment;

            do
            {
                segment.IncludedInProjection = true;

                boundary.BoundaryCurveSegments.Add(segment.Curve);

                if (segment.Curve is EllipsoidTangentCurve || segment.Curve is EllipsoidTangentCurveProjectedIntoSpace)
                {
                    SensorProjectionHorizon horizon = new SensorProjectionHorizon();
                    // Example: an intersection of length 1.0 followed by a tangent of length 0.4
                    // gives a horizon at curve index 1, with StartArcLength 1.0 and EndArcLength
                    // 1.4.
                    horizon.BoundaryCurveSegmentIndex = boundary.BoundaryCurveSegments.Count - 1;
                    horizon.StartArcLength = currentLength;
                    currentLength += segment.Curve.ArcLength;
                    horizon.EndArcLength = currentLength;

                    if (horizons == null)
                    {
                        horizons = new List<SensorProjectionHorizon>();
                    }
                    horizons.Add(horizon);

                    SensorProjectionHorizon adjacentHorizon;
                    // If the paired tangent segment on the other medium was walked first, its
                    // horizon is waiting in the map, and the two horizons are linked to each
                    // other. If not, this horizon is stored under its own segment, so the later
                    // walk of the other ring finds it through SameSegmentOnOtherMedium.
                    if (horizonMap.TryGetValue(segment.SameSegmentOnOtherMedium, out adjacentHorizon))
                    {
                        adjacentHorizon.AdjacentHorizon = horizon;
                        horizon.AdjacentHorizon = adjacentHorizon;
                    }
                    else
                    {
                        // we haven't reached the horizon on the ring on the other side of this medium boundary yet, so we'll cache this one for later
                        horizonMap[segment] = horizon;
                    }
                }
                else
                {
                    // Non-horizon curves still advance the running length, so later horizons get
                    // arc-length offsets from the boundary's first segment.
                    currentLength += segment.Curve.ArcLength;
                }

                segment = segment.NextSegmentOnSameMedium;
            } while (segment != firstSegment);

            // Horizons get their owning boundary only after the walk, when the boundary holds all
            // of its curve segments, and they are added in the order they were met.
            if (horizons != null)
            {
                foreach (SensorProjectionHorizon horizon in horizons)
                {
                    horizon.Boundary = boundary;
                    boundary.Horizons.Add(horizon);
                }
            }

            return boundary;
        }

        /// <summary>
        /// Yields the segments from which boundaries may start: a placeholder when only holes
        /// exist, then every segment reached through data.NextSegment, then the segments starting
        /// on the limb. The caller skips any of these already covered by an earlier ring.
        /// </summary>
        private IEnumerable<BoundarySegment> GetRelevantSegments(BoundaryWorkingData data)
        {
            // With no segments of its own but with holes, the outer boundary is the whole bounding
            // region. The placeholder yielded has the same medium as the first hole, so the caller
            // produces an empty boundary of that medium to carry the matching holes.
            if (data.FirstSegment == null && data.Holes.Count > 0)
            {
                // our boundary is the bounding ball, meaning we only have holes vs. a sphere.
                SensorProjectionBoundaryType holeType = data.Holes[0].FirstSegment.SegmentType;

                // return the bounding shape, but emit a token opposite
                if (holeType == SensorProjectionBoundaryType.Space)
                {
                    // the first hole is a space hole, so we need to return the surface boundary to the ellipsoid's limb
                    yield return s_emptySpaceBoundarySegment;
                }
                else
                {
                    // the first hole must be a surface hole, so we need to return the ellipsoid as seen from space
                    yield return s_emptySurfaceBoundarySegment;
                }
            }

            BoundarySegment segment = null;
            // Calls data.NextSegment with the previous result, starting from null, until it
            // returns null.
            while ((segment = data.NextSegment(segment)) != null)
            {
                yield return segment;
            }

            // we also need to declare more boundaries for the holes on the initial segments on limb
            if (data.SegmentsWithInitialPointOnLimb != null)
            {
                foreach (BoundarySegment holeSegment in data.SegmentsWithInitialPointOnLimb)
                {
                    yield return holeSegment;
                }
            }
        }

        /// <summary>
        /// One static half-space surface serves every planar face. Each face's orientation is
        /// supplied by the rotation passed with it rather than by a separate surface.
        /// </summary>
        private static readonly HalfSpaceSurface s_halfSpaceSurface = new HalfSpaceSurface(new HalfSpace());
        #endregion

        #region BoundarySegments
        /// <summary>
        /// Shared placeholders that CreateBoundaryFromSegments recognizes by reference. Only their
        /// medium matters, since they never carry curves or links.
        /// </summary>
        private static readonly BoundarySegment s_emptySpaceBoundarySegment = new BoundarySegment(SensorProjectionBoundaryType.Space);
        private static readonly BoundarySegment s_emptySurfaceBoundarySegment = new BoundarySegment(SensorProjectionBoundaryType.Surface);
        #endregion
    }
}
