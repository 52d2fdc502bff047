/*
 * Holds one piece of a sensor projection boundary: its curve and boundary type, and links to
 * neighbouring segments on the same medium and across the limb. It also links to its counterpart
 * on the other medium, stores limb clock angles at both ends, and carries an inclusion flag.
 */
using System;
using VALLELOR.Foundation.Coordinates;
using VALLELOR.Foundation.Geometry;

namespace VALLELOR.Foundation.Geometry.Shapes
{
    internal class BoundarySegment
    {
        public Curve Curve { get; set; }
        public SensorProjectionBoundaryType SegmentType { get; set; }

        public BoundarySegment NextSegmentOnSameMedium { get; set; }
        public BoundarySegment PreviousSegmentOnSameMedium { get; set; }
        public BoundarySegment NextSegmentAcrossLimb { get; set; }
        public BoundarySegment PreviousSegmentAcrossLimb { get; set; }

        public BoundarySegment SameSegmentOnOtherMedium { get; set; }

        public double InitialPointLimbClockAngle { get; set; }
        public double FinalPointLimbClockAngle { get; set; }

        public bool IncludedInProjection { get; set; }        

        public BoundarySegment()
        {
            // NaN marks limb clock angles that are not yet known. The typed constructor leaves
            // them at zero instead.
            InitialPointLimbClockAngle = Double.NaN;
            FinalPointLimbClockAngle = Double.NaN;
        }

        public BoundarySegment(SensorProjectionBoundaryType segmentType)
        {
            SegmentType = segmentType;
        }
    }
}
