using System;
using System.Collections.Generic;
using VALLELOR.Foundation.Coordinates;
using VALLELOR.Foundation.Infrastructure;
using VALLELOR.Foundation.NumericalMethods.Advanced;

namespace VALLELOR.Foundation.Geometry.Shapes
{
    /// <summary>
    /// Working data for one boundary of a sensor projection, linking its segments on the surface
    /// and across the limb.
    /// </summary>
    internal class BoundaryWorkingData
    {
        #region Properties

        public ProjectionWorkingData Projection { get; private set; }

        /// <summary>
        /// The first surface segment
        /// </summary>
        public BoundarySegment FirstSegment { get; private set; }

        /// <summary>
        /// The last surface segment
        /// </summary>
        public BoundarySegment LastSegment { get; private set; }
        /// <summary>
        /// The first segment that is always on the surface of the ellipsoid.  The limb of the projection
        /// can be a boundary, but this will always be a segment where the sensor is inside the maximum
        /// range of the sensor.
        /// </summary>
        public BoundarySegment FirstSurfaceSegment { get; private set; }

        /// <summary>
        /// All segments whose initial point is on the limb.
        /// </summary>
        public List<BoundarySegment> SegmentsWithInitialPointOnLimb { get; private set; }

        /// <summary>
        /// All segments whose final point is on the limb.
        /// </summary>
        public List<BoundarySegment> SegmentsWithFinalPointOnLimb { get; private set; }

        public List<BoundaryWorkingData> Holes { get; private set; }

        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="BoundaryWorkingData"/> class.
        /// </summary>
        public BoundaryWorkingData(ProjectionWorkingData projection)
        {
            Projection = projection;
        }

        /// <summary>
        /// Gets what the next segment should be.
        /// </summary>
        /// <param name="currentSegment">The current segment.</param>
        public BoundarySegment NextSegment(BoundarySegment currentSegment)
        {
            // Passing null starts the walk at FirstSegment. Null comes back after the walk wraps
            // to FirstSegment, so each segment is visited once. An across-limb link takes
            // precedence over a same-medium link.
            if (currentSegment == null)
            {
                return FirstSegment;
            }
            BoundarySegment nextSegment = currentSegment.NextSegmentAcrossLimb ?? currentSegment.NextSegmentOnSameMedium;
            return ReferenceEquals(nextSegment, FirstSegment) ? null : nextSegment;
        }
        
        /// <summary>
        /// Gets what the previous segment should be.
        /// </summary>
        /// <param name="currentSegment">The current segment.</param>
        public BoundarySegment PreviousSegment(BoundarySegment currentSegment)
        {
            // This mirrors NextSegment: null starts at LastSegment, and the walk ends when it
            // comes back to LastSegment.
            if (currentSegment == null)
            {
                return LastSegment;
            }
            BoundarySegment previousSegment = currentSegment.PreviousSegmentAcrossLimb ?? currentSegment.PreviousSegmentOnSameMedium;
            return ReferenceEquals(previousSegment, LastSegment) ? null : previousSegment;
        }

        /// <summary>
        /// Adds the next segment to this boundary.
        /// </summary>
        public void AddNextSegment(BoundarySegment nextSegment)
        {
            // A segment of the same type as the last one is linked on the same medium. A segment
            // of a different type is linked across the limb.
            if (FirstSegment == null)
            {
                FirstSegment = nextSegment;
            }
            else if (LastSegment.SegmentType == nextSegment.SegmentType)
            {
                nextSegment.PreviousSegmentOnSameMedium = LastSegment;
                LastSegment.NextSegmentOnSameMedium = nextSegment;
            }
            else
            {
                nextSegment.PreviousSegmentAcrossLimb = LastSegment;
                LastSegment.NextSegmentAcrossLimb = nextSegment;
            }
            LastSegment = nextSegment;

            // A link across the limb means a crossing lies between the two segments. For a
            // FirstPartOfBoundarySegment, the crossing is at this segment's initial point;
            // otherwise it is at the previous segment's final point.
            if (nextSegment.PreviousSegmentAcrossLimb != null)
            {
                if (nextSegment.SegmentType == BoundarySegmentType.FirstPartOfBoundarySegment)
                {
                    AddSegmentWithInitialPointOnLimb(nextSegment);
                }
                else
                {
                    AddSegmentWithFinalPointOnLimb(nextSegment.PreviousSegmentAcrossLimb);
                }
            }
            
            if (FirstSurfaceSegment == null && nextSegment.SegmentType == BoundarySegmentType.FirstPartOfBoundarySegment)
            {
                FirstSurfaceSegment = nextSegment;
            }
        }

        /// <summary>
        /// Remove last segment. The last segment must be on the same medium since we do not attempt to
        /// track segments that cross the limb.
        /// </summary>
        internal void RemoveLastSegment()
        {
            if (LastSegment == null)
            {
                return; // nothing to remove
            }
            // The segment is taken out of the limb lists first and then unlinked, with the
            // across-limb link preferred as in NextSegment.
            if (SegmentsWithFinalPointOnLimb != null)
            {
                SegmentsWithFinalPointOnLimb.Remove(LastSegment);
            }
            if (SegmentsWithInitialPointOnLimb != null)
            {
                SegmentsWithInitialPointOnLimb.Remove(LastSegment);
            }

            if (LastSegment.PreviousSegmentAcrossLimb != null)
            {
                LastSegment.PreviousSegmentAcrossLimb.NextSegmentAcrossLimb = null;
                LastSegment = LastSegment.PreviousSegmentAcrossLimb;
            }
            else if (LastSegment.PreviousSegmentOnSameMedium != null)
            {
                LastSegment.PreviousSegmentOnSameMedium.NextSegmentOnSameMedium = null;
                LastSegment = LastSegment.PreviousSegmentOnSameMedium;
            }
            else
            {
                LastSegment = null;
                FirstSegment = null;
            }
        }

        public void CloseSegmentLoop()
        {
            // The loop is closed only once, and the same limb bookkeeping as in AddNextSegment is
            // used. A non-null LastSegment implies FirstSegment is set.
            if (LastSegment != null && !ReferenceEquals(LastSegment.NextSegmentAcrossLimb, FirstSegment) &&
                !ReferenceEquals(LastSegment.NextSegmentOnSameMedium, FirstSegment))
            {
                if (FirstSegment.SegmentType == LastSegment.SegmentType)
                {
                    FirstSegment.PreviousSegmentOnSameMedium = LastSegment;
                    LastSegment.NextSegmentOnSameMedium = FirstSegment;
                }
                else
                {
                    FirstSegment.PreviousSegmentAcrossLimb = LastSegment;
                    LastSegment.NextSegmentAcrossLimb = FirstSegment;
                    
                    if (FirstSegment.SegmentType == BoundarySegmentType.FirstPartOfBoundarySegment)
                    {
                        AddSegmentWithInitialPointOnLimb(FirstSegment);
                    }
                    else
                    {
                        AddSegmentWithFinalPointOnLimb(LastSegment);
                    }
                }
            }
            // Each hole is closed, then walked along same-medium links from its first segment. If
            // the walk stops before returning to the start, the hole crosses the limb, so its limb
            // segments are merged into this boundary's sorted lists.
            if (Holes != null)
            {
                for (int i = 0; i < Holes.Count; ++i)
                {
                    BoundaryWorkingData hole = Holes[i];
                    hole.CloseSegmentLoop();
                    // The hole is expected to have at least one segment.
                    BoundarySegment holeCheckSegment = hole.FirstSegment;
                    while (holeCheckSegment.NextSegmentOnSameMedium != null &&
                           !ReferenceEquals(holeCheckSegment.NextSegmentOnSameMedium, hole.FirstSegment))
                    {
                        holeCheckSegment = holeCheckSegment.NextSegmentOnSameMedium;
                    }
                    if (!ReferenceEquals(holeCheckSegment.NextSegmentOnSameMedium, hole.FirstSegment))
                    {
                        // The holes boundary was completed
                        foreach (BoundarySegment segment in hole.SegmentsWithInitialPointOnLimb)
                        {
                            AddSegmentWithInitialPointOnLimb(segment);
                        }
                        foreach (BoundarySegment segment in hole.SegmentsWithFinalPointOnLimb)
                        {
                            AddSegmentWithFinalPointOnLimb(segment);
                        }
                        BoundarySegment edge, holeEdge;
                        // edge is the FirstPartOfBoundarySegment side of the crossing, and
                        // holeEdge is the side across the limb from it.
                        if (holeCheckSegment.SegmentType == BoundarySegmentType.FirstPartOfBoundarySegment)
                        {
                            edge = holeCheckSegment;
                            holeEdge = holeCheckSegment.NextSegmentAcrossLimb;
                            // This is the first segment on the hole boundary, mark it as such if necessary
                            if (hole.FirstSegment.SegmentType == BoundarySegmentType.FirstPartOfBoundarySegment)
                            {
                                hole.FirstSegment = holeEdge;
                            }
                        }
                        else
                        {
                            edge = holeCheckSegment.NextSegmentAcrossLimb;
                            holeEdge = holeCheckSegment;
                            // This is the first segment on the hole boundary, mark it as such if necessary
                            if (hole.FirstSegment.SegmentType == BoundarySegmentType.FirstPartOfBoundarySegment)
                            {
                                hole.FirstSegment = holeEdge;
                            }
                        }
                        // If the outer boundary had no segment of the first type, the hole's
                        // crossing supplies FirstSurfaceSegment.
                        if (FirstSurfaceSegment == null)
                        {
                            FirstSurfaceSegment = edge;
                        }
                    }
                }
            }
        }

        public void AddSegmentWithInitialPointOnLimb(BoundarySegment segment)
        {
            if (SegmentsWithInitialPointOnLimb == null)
            {
                SegmentsWithInitialPointOnLimb = new List<BoundarySegment>();
            }
            // The clock angle is stored on the segment and used as the sort key. The insertion
            // keeps the list ascending, and ties go after existing entries. For example, inserting
            // 1.2 into [0.5, 1.2, 2.0] puts it at index 2.
            segment.InitialPointLimbClockAngle = Projection.VisibleSurface.Boundary.ComputeClockAngle(segment.Curve.InitialPoint);
            
            int i = SegmentsWithInitialPointOnLimb.Count - 1;
            while (i >= 0 && SegmentsWithInitialPointOnLimb[i].InitialPointLimbClockAngle > segment.InitialPointLimbClockAngle)
            {
                --i;
            }
            SegmentsWithInitialPointOnLimb.Insert(i + 1, segment);
        }

        public void AddSegmentWithFinalPointOnLimb(BoundarySegment segment)
        {
            if (SegmentsWithFinalPointOnLimb == null)
            {
                SegmentsWithFinalPointOnLimb = new List<BoundarySegment>();
            }
            segment.FinalPointLimbClockAngle = Projection.VisibleSurface.Boundary.ComputeClockAngle(segment.Curve.FinalPoint);

            int i = SegmentsWithFinalPointOnLimb.Count - 1;
            while (i >= 0 && SegmentsWithFinalPointOnLimb[i].FinalPointLimbClockAngle > segment.FinalPointLimbClockAngle)
            {
                --i;
            }
            SegmentsWithFinalPointOnLimb.Insert(i + 1, segment);
        }
        
        // This is a little slow, but the number of components should be small.
        public BoundarySegment FindNextSegmentClockwiseAroundLimb(double finalClockAngle)
        {
            // This finds the first segment whose initial clock angle is at or beyond
            // finalClockAngle. If none is, the angle is reduced by 2π and the search is repeated,
            // which wraps around. For example, with angles [0.3, 2.0] and 5.0, the first search
            // gives 2 (equal to Count), and the retry with about −1.28 gives 0. The list must hold
            // at least one segment for the loop to end.
            int index = SegmentsWithInitialPointOnLimb.Count;
            while (index == SegmentsWithInitialPointOnLimb.Count)
            {
                index = CollectionAlgorithms.BinarySearch(SegmentsWithInitialPointOnLimb, finalClockAngle,
                    (BoundarySegment item, double angle) => item.InitialPointLimbClockAngle.CompareTo(angle));
                if (index < 0)
                {
                    index = ~index;
                }
                finalClockAngle -= Constants.TwoPi;
            }
            return SegmentsWithInitialPointOnLimb[index];
        }

        /// <summary>
        /// Holes stays null until the first hole is added, and CloseSegmentLoop checks for that.
        /// </summary>
        public void AddHole(BoundaryWorkingData hole)
        {
            if (Holes == null)
            {
                Holes = new List<BoundaryWorkingData>();
            }
            Holes.Add(hole);
        }
    }
}
