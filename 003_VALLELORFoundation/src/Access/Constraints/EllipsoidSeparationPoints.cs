namespace VALLELOR.Foundation.Access.Constraints
{
    using VALLELOR.Foundation.Coordinates;
    using VALLELOR.Foundation.Geometry;
    using VALLELOR.Foundation.Geometry.Shapes;
    using VALLELOR.Foundation.Infrastructure;
    using VALLELOR.Foundation.Time;

    /// <summary>
    /// Computes the points of closest separation for the given ellipsoid points and their confidence intervals.
    /// </summary>
    internal class EllipsoidSeparationPoints : DefinitionalObject
    {
        private Point m_firstCenterPoint;
        private Point m_secondCenterPoint;
        private DynamicCovariance3By3 m_firstCovariance;
        private DynamicCovariance3By3 m_secondCovariance;
        private Scalar m_firstSigmas;
        private Scalar m_secondSigmas;

        /// <summary>
        /// Gets or sets the first center point
        /// </summary>
        public Point FirstCenterPoint
        {
            get { return m_firstCenterPoint; }
            set { m_firstCenterPoint = value; }
        }

        /// <summary>
        /// Gets or sets the second center point
        /// </summary>
        public Point SecondCenterPoint
        {
            get { return m_secondCenterPoint; }
            set { m_secondCenterPoint = value; }
        }

        /// <summary>
        /// Gets or sets the first point's covariance matrix.
        /// </summary>
        public DynamicCovariance3By3 FirstCovariance
        {
            get { return m_firstCovariance; }
            set { m_firstCovariance = value; }
        }

        /// <summary>
        /// Gets or sets the second point's covariance matrix.
        /// </summary>
        public DynamicCovariance3By3 SecondCovariance
        {
            get { return m_secondCovariance; }
            set { m_secondCovariance = value; }
        }

        /// <summary>
        /// Gets or sets the first ellipsoid's size.
        /// </summary>
        public Scalar FirstSigmaFactor
        {
            get { return m_firstSigmas; }
            set { m_firstSigmas = value; }
        }

        /// <summary>
        /// Gets or sets the second ellipsoid size.
        /// </summary>
        public Scalar SecondSigmaFactor
        {
            get { return m_secondSigmas; }
            set { m_secondSigmas = value; }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="EllipsoidSeparationPoints"/> class.
        /// </summary>
        public EllipsoidSeparationPoints()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="EllipsoidSeparationPoints"/> class.
        /// </summary>
        /// <param name="existingInstance">The existing instance to copy.</param>
        /// <param name="context">The <see cref="T:CopyContext" /> that tracks the objects being cloned.</param>
        private EllipsoidSeparationPoints(EllipsoidSeparationPoints existingInstance, CopyContext context)
        {
            // Each input reference is passed through the copy context, so shared inputs stay
            // shared in the cloned tree.
            m_firstCenterPoint = context.UpdateReference(existingInstance.m_firstCenterPoint);
            m_secondCenterPoint = context.UpdateReference(existingInstance.m_secondCenterPoint);
            m_firstCovariance = context.UpdateReference(existingInstance.m_firstCovariance);
            m_secondCovariance = context.UpdateReference(existingInstance.m_secondCovariance);
            m_firstSigmas = context.UpdateReference(existingInstance.m_firstSigmas);
            m_secondSigmas = context.UpdateReference(existingInstance.m_secondSigmas);
        }

        /// <summary>
        /// Creates a copy of this instance.
        /// </summary>
        /// <param name="context">The <see cref="T:CopyContext" /> that tracks the objects being cloned.</param>
        /// <returns>The newly created copy.</returns>
        public override object Clone(CopyContext context)
        {
            return new EllipsoidSeparationPoints(this, context);
        }

        /// <summary>
        /// Overridden to enumerate this object's dependencies. This allows an application to take a construction tree of objects
        /// (where each node is a definitional object) and eliminate duplicate objects.
        /// </summary>
        /// <param name="enumerator">The enumerator that is enumerated using calls to <see cref="M:DependencyEnumerator.EnumerateAnyObject"/>.</param>
        public override void EnumerateDependencies(DependencyEnumerator enumerator)
        {
            enumerator.EnumerateAnyObject(m_firstCenterPoint);
            enumerator.EnumerateAnyObject(m_secondCenterPoint);
            enumerator.EnumerateAnyObject(m_firstCovariance);
            enumerator.EnumerateAnyObject(m_secondCovariance);
            enumerator.EnumerateAnyObject(m_firstSigmas);
            enumerator.EnumerateAnyObject(m_secondSigmas);
        }

        /// <summary>
        /// Subclasses must override this method to compute their hash code. The hash code can safely consist from the same fields as Equals method.
        /// </summary>
        /// <returns>The hash code.</returns>
        protected override int ComputeCurrentDefinitionHashCode()
        {
            // The hash covers all six inputs, the same fields CheckForSameDefinition compares, so
            // equal definitions hash equally.
            return HashCode.Combine(
                GetDefinitionHashCode(m_firstCenterPoint),
                GetDefinitionHashCode(m_secondCenterPoint),
                GetDefinitionHashCode(m_firstCovariance),
                GetDefinitionHashCode(m_secondCovariance),
                GetDefinitionHashCode(m_firstSigmas),
                GetDefinitionHashCode(m_secondSigmas));
        }

        /// <summary>
        /// Checks if the other object has the same definition as this one. Subclasses 
        /// must override this method to check the values of its member variables.
        /// </summary>
        /// <param name="other">The other instance to compare to this one.</param>
        /// <returns><c>true</c> if the two objects have the same definition; <c>false</c> otherwise.</returns>
        protected override bool CheckForSameDefinition(DefinitionalObject other)
        {
            EllipsoidSeparationPoints typedOther = other as EllipsoidSeparationPoints;

            return typedOther != null &&
                AreSameDefinition(m_firstCenterPoint, typedOther.m_firstCenterPoint) &&
                AreSameDefinition(m_secondCenterPoint, typedOther.m_secondCenterPoint) &&
                AreSameDefinition(m_firstCovariance, typedOther.m_firstCovariance) &&
                AreSameDefinition(m_secondCovariance, typedOther.m_secondCovariance) &&
                AreSameDefinition(m_firstSigmas, typedOther.m_firstSigmas) &&
                AreSameDefinition(m_secondSigmas, typedOther.m_secondSigmas);
        }

        /// <summary>
        /// Gets the closest surface points.
        /// </summary>
        /// <param name="firstSurfacePoint">The first surface point.</param>
        /// <param name="secondSurfacePoint">The second surface point.</param>
        public void GetSurfacePoints(out Point firstSurfacePoint, out Point secondSurfacePoint)
        {
            // Both points share this parent, so their evaluators request the same cached pair
            // evaluator from the group. The closest-pair search is then shared rather than run
            // once per point.
            firstSurfacePoint = new PointOnSurface(this, true);
            secondSurfacePoint = new PointOnSurface(this, false);
        }

        private Evaluator<PairOfCartesians> GetEvaluator(EvaluatorGroup group)
        {
            // Going through group.CreateEvaluator lets repeated requests within one group reuse a
            // single PairEvaluator. Each surface point asks for one.
            return group.CreateEvaluator<Evaluator<PairOfCartesians>>(CreateEvaluator);
        }

        private Evaluator<PairOfCartesians> CreateEvaluator(EvaluatorGroup group)
        {
            // The displacement from the first center to the second is observed in the first
            // covariance's axes. EllipsoidSeparationDistance therefore gets it in the first
            // ellipsoid's own orientation. Observing it in any other axes would misplace the
            // second ellipsoid relative to the first.
            VectorEvaluator originalDisplacement = GeometryTransformer.ObserveVector(new VectorTrueDisplacement(m_firstCenterPoint, m_secondCenterPoint), m_firstCovariance.OrientationAxes);
            // The sigma factor scales the ellipsoid built from the covariance. Both ellipsoids are
            // sized at every evaluated date, so either may grow or shrink over time.
            MotionEvaluator<Cartesian> firstSizeEvaluator = m_firstCovariance.GetEllipsoidSizeEvaluator(m_firstSigmas, group);
            MotionEvaluator<Cartesian> secondSizeEvaluator = m_secondCovariance.GetEllipsoidSizeEvaluator(m_secondSigmas, group);
            
            // This rotation relates the second ellipsoid's axes to the first's. Together with the
            // displacement, it fully poses the second ellipsoid in the first one's frame.
            AxesEvaluator firstToSecondRotation = GeometryTransformer.GetAxesTransformation(m_firstCovariance.OrientationAxes, m_secondCovariance.OrientationAxes);
            
            return new PairEvaluator(originalDisplacement, firstSizeEvaluator, secondSizeEvaluator, firstToSecondRotation);
        }

        /// <summary>
        /// One of the two closest surface points, chosen by isFirst. Its definition depends only on
        /// the parent and the flag, so two points with the same parent and flag compare as the same
        /// definition.
        /// </summary>
        private class PointOnSurface : Point
        {
            private EllipsoidSeparationPoints m_parent;
            private bool m_isFirst;

            /// <summary>
            /// Initializes a new instance of the <see cref="PointOnSurface"/> class.
            /// </summary>
            public PointOnSurface(EllipsoidSeparationPoints parent, bool isFirst)
            {
                m_parent = parent;
                m_isFirst = isFirst;                
            }

            /// <summary>
            /// Initializes a new instance of the <see cref="PointOnSurface"/> class.
            /// </summary>
            /// <param name="existingInstance">The existing instance to copy.</param>
            /// <param name="context">The <see cref="T:CopyContext" /> that tracks the objects being cloned.</param>
            private PointOnSurface(PointOnSurface existingInstance, CopyContext context)
                : base(existingInstance, context)
            {
                m_parent = context.UpdateReference(existingInstance.m_parent);
                m_isFirst = existingInstance.m_isFirst;
            }

            /// <summary>
            /// Creates a copy of this instance.
            /// </summary>
            /// <param name="context">The <see cref="T:CopyContext" /> that tracks the objects being cloned.</param>
            /// <returns>The newly created copy.</returns>
            public override object Clone(CopyContext context)
            {
                return new PointOnSurface(this, context);
            }

            /// <summary>
            /// Subclasses must override this method to compute their hash code. The hash code can safely consist from the same fields as Equals method.
            /// </summary>
            /// <returns>The hash code.</returns>
            protected override int ComputeCurrentDefinitionHashCodeForPointDerivedObject()
            {
                // The flag is part of the hash, which keeps the first and second points of one
                // parent distinct.
                return HashCode.Combine(GetDefinitionHashCode(m_parent), m_isFirst.GetHashCode());
            }

            /// <summary>
            /// Overridden to enumerate this object's dependencies. This allows an application to take a construction tree of objects
            /// (where each node is a definitional object) and eliminate duplicate objects.
            /// </summary>
            /// <param name="enumerator">The enumerator that is enumerated using calls to <see cref="M:DependencyEnumerator.EnumerateAnyObject"/>.</param>
            protected override void EnumerateDependenciesOfPointDerivedObject(DependencyEnumerator enumerator)
            {
                enumerator.EnumerateAnyObject(m_parent);
            }

            /// <summary>
            /// Returns an <see cref="PointEvaluator" /> that computes this point's values.
            /// </summary>
            /// <param name="group">The group to charge for this evaluator's memory.</param>
            /// <returns>The requested evaluator.</returns>
            public override PointEvaluator GetEvaluator(EvaluatorGroup group)
            {
                return group.CreateEvaluator<PointEvaluator>(CreateEvaluator);
            }

            private PointEvaluator CreateEvaluator(EvaluatorGroup group)
            {
                ReferenceFrame frame;
                if (m_isFirst)
                {
                    // The first surface point is expressed relative to the first center point and
                    // the first covariance axes. This matches the displacement, which is observed
                    // in the first covariance axes.
                    frame = new ReferenceFrame(m_parent.FirstCenterPoint, m_parent.FirstCovariance.OrientationAxes);
                }
                else
                {
                    // The second surface point is expressed relative to the second center point
                    // and the second covariance axes. A consumer must use this frame to place it,
                    // not the first one.
                    frame = new ReferenceFrame(m_parent.SecondCenterPoint, m_parent.SecondCovariance.OrientationAxes);
                }

                // The isFirst flag selects which half of the computed pair this point returns. It
                // must agree with the frame chosen above.
                return new SurfacePointEvaluator(m_parent.GetEvaluator(group), m_isFirst, frame);
            }

            /// <summary>
            /// Checks if the other object has the same definition as this one. Subclasses 
            /// must override this method to check the values of its member variables.
            /// </summary>
            /// <param name="other">The other instance to compare to this one.</param>
            /// <returns><c>true</c> if the two objects have the same definition; <c>false</c> otherwise.</returns>
            protected override bool CheckForSameDefinition(Point other)
            {
                PointOnSurface typedOther = other as PointOnSurface;

                return typedOther != null &&
                    AreSameDefinition(m_parent, typedOther.m_parent) &&
                    m_isFirst == typedOther.m_isFirst;
            }

            private class SurfacePointEvaluator : PointEvaluator
            {
                private TimeIntervalCollection<ReferenceFrame> m_frame;
                private Evaluator<PairOfCartesians> m_pairEval;
                private bool m_isFirst;

                /// <summary>
                /// Gets the intervals over which this evaluator is valid. If the evaluator is valid everywhere, 
                /// the timeline will be infinite.
                /// </summary>
                public override TimeIntervalCollection<ReferenceFrame> DefinedInIntervals
                {
                    get { return m_frame; }
                }

                /// <summary>
                /// Gets a value indicating if this evaluator is time-varying.
                /// </summary>
                /// <value>If <c>false</c>, Evaluate and SampleInterval are guaranteed to ignore the supplied date parameter and
                /// return the same value as if AlwaysConstantValue were passed. Constant values can be optimized appropriately
                /// by the consumer. If this value is true, the behavior can still be changed by passing ConstantValue as the
                /// <see cref="DateBehavior" /> into Sample and Evaluate.</value>
                public override bool IsTimeVarying
                {
                    get { return m_pairEval.IsTimeVarying; }
                }

                public override bool IsThreadSafe
                {
                    get { return m_pairEval.IsThreadSafe; }
                }

                public SurfacePointEvaluator(Evaluator<PairOfCartesians> pairEval, bool isFirst, ReferenceFrame frame)
                {
                    m_pairEval = pairEval;
                    m_isFirst = isFirst;

                    // The evaluator reports a single constant frame: the owning center point with
                    // that covariance's orientation axes. The Cartesian returned by Evaluate is
                    // expressed in this frame, not in the frame of any consumer.
                    m_frame = CreateConstantDefinedIn(frame);
                }

                private SurfacePointEvaluator(SurfacePointEvaluator existingInstance, CopyContext context)
                    : base(existingInstance, context)
                {
                    m_frame = context.UpdateReference(existingInstance.m_frame);
                    m_isFirst = existingInstance.m_isFirst;

                    // The reference is assigned first and then remapped by
                    // UpdateEvaluatorReferences, so both copy paths go through one place.
                    m_pairEval = existingInstance.m_pairEval;
                    UpdateEvaluatorReferences(context);
                }

                public override Motion<Cartesian> Evaluate(JulianDate date, int order)
                {
                    PairOfCartesians pair = m_pairEval.Evaluate(date); 
                    Cartesian[] valuesInFrame = new Cartesian[order + 1];
                    // Only the position is computed, so every derivative slot from index 1 to
                    // order is zero. A caller asking for velocity gets Cartesian.Zero rather than
                    // a true rate of change. When order is 0, the array has one element and this
                    // loop does nothing.
                    for (int i = 1; i <= order; ++i)
                    {
                        valuesInFrame[i] = Cartesian.Zero;
                    }

                    if (m_isFirst)
                    {
                        valuesInFrame[0] = pair.First;
                    }
                    else
                    {
                        valuesInFrame[0] = pair.Second;
                    }

                    return new Motion<Cartesian>(valuesInFrame);
                }

                public override bool IsAvailable(JulianDate date)
                {
                    return m_pairEval.IsAvailable(date);
                }

                public override TimeIntervalCollection GetAvailabilityIntervals(TimeIntervalCollection consideredIntervals)
                {
                    return m_pairEval.GetAvailabilityIntervals(consideredIntervals);
                }

                public override void UpdateEvaluatorReferences(CopyContext context)
                {
                    m_pairEval = context.UpdateReference(m_pairEval);
                }

                /// <summary>
                /// Creates a copy of this instance.
                /// </summary>
                /// <param name="context">The <see cref="T:CopyContext" /> that tracks the objects being cloned.</param>
                /// <returns>The newly created copy.</returns>
                public override object Clone(CopyContext context)
                {
                    return new SurfacePointEvaluator(this, context);
                }

                /// <summary>
                /// Disposing a surface point evaluator also disposes the pair evaluator it holds.
                /// </summary>
                protected override void Dispose(bool disposing)
                {
                    if (disposing)
                    {
                        m_pairEval.Dispose();
                    }
                }
            }
        }

        /// <summary>
        /// Computes, at each date, the closest pair of surface points between the two sized
        /// ellipsoids. Each point is in its own ellipsoid's frame.
        /// </summary>
        private class PairEvaluator : Evaluator<PairOfCartesians>
        {
            private VectorEvaluator m_centerDisplacement;
            private MotionEvaluator<Cartesian> m_firstSizeEvaluator;
            private MotionEvaluator<Cartesian> m_secondSizeEvaluator;
            private AxesEvaluator m_firstToSecondRotation;

            /// <summary>
            /// Gets a value indicating if this evaluator is time-varying.
            /// </summary>
            /// <value>If <c>false</c>, Evaluate and SampleInterval are guaranteed to ignore the supplied date parameter and
            /// return the same value as if AlwaysConstantValue were passed. Constant values can be optimized appropriately
            /// by the consumer. If this value is true, the behavior can still be changed by passing ConstantValue as the
            /// <see cref="DateBehavior" /> into Sample and Evaluate.</value>
            public override bool IsTimeVarying
            {
                // The result varies with time if any one of its inputs does. This is true even
                // when both covariances are constant, for example when only the centers move.
                get { return m_centerDisplacement.IsTimeVarying || m_firstSizeEvaluator.IsTimeVarying || m_secondSizeEvaluator.IsTimeVarying || m_firstToSecondRotation.IsTimeVarying; }
            }

            public override bool IsThreadSafe
            {
                get 
                {
                    // The pair is thread-safe only if all four inputs are, because Evaluate calls
                    // each of them.
                    return m_centerDisplacement.IsThreadSafe &&
                    m_firstSizeEvaluator.IsThreadSafe &&
                    m_secondSizeEvaluator.IsThreadSafe &&
                    m_firstToSecondRotation.IsThreadSafe;
                }
            }

            public PairEvaluator(VectorEvaluator centerDisplacement, MotionEvaluator<Cartesian> firstSize, MotionEvaluator<Cartesian> secondSize, AxesEvaluator firstToSecondRotation)
            {
                m_centerDisplacement = centerDisplacement;
                m_firstSizeEvaluator = firstSize;
                m_secondSizeEvaluator = secondSize;
                m_firstToSecondRotation = firstToSecondRotation;
            }

            /// <summary>
            /// Fields are first copied as the originals and then remapped through
            /// UpdateEvaluatorReferences. This lets the copy context substitute copies it has
            /// already made.
            /// </summary>
            private PairEvaluator(PairEvaluator existingInstance, CopyContext context)
                : base(existingInstance, context)
            {
                m_centerDisplacement = existingInstance.m_centerDisplacement;
                m_firstSizeEvaluator = existingInstance.m_firstSizeEvaluator;
                m_secondSizeEvaluator = existingInstance.m_secondSizeEvaluator;
                m_firstToSecondRotation = existingInstance.m_firstToSecondRotation;
                UpdateEvaluatorReferences(context);
            }

            /// <summary>
            /// All four inputs are evaluated at the same date before the separation is solved. The
            /// result therefore describes a single consistent instant.
            /// </summary>
            public override PairOfCartesians Evaluate(JulianDate date)
            {
                Cartesian firstSizeVector = m_firstSizeEvaluator.Evaluate(date);
                Ellipsoid firstEllipsoid = new Ellipsoid(firstSizeVector);

                Cartesian secondSizeVector = m_secondSizeEvaluator.Evaluate(date);
                Ellipsoid secondEllipsoid = new Ellipsoid(secondSizeVector);

                Cartesian centerDisplacement = m_centerDisplacement.Evaluate(date);
                UnitQuaternion rotation = m_firstToSecondRotation.Evaluate(date);
                Matrix3By3 rotationMatrix = new Matrix3By3(rotation);

                Cartesian firstSurfacePoint, secondSurfacePoint;
                // The first surface point comes out in the first ellipsoid's frame. The second is
                // taken to be in the second ellipsoid's frame, given the rotation passed in and
                // the frames the surface points use.
                firstEllipsoid.EllipsoidSeparationDistance(secondEllipsoid, centerDisplacement, rotationMatrix, out firstSurfacePoint, out secondSurfacePoint);

                return new PairOfCartesians()
                {
                    First = firstSurfacePoint,
                    Second = secondSurfacePoint
                };
            }

            public override bool IsAvailable(JulianDate date)
            {
                return m_centerDisplacement.IsAvailable(date) && m_firstSizeEvaluator.IsAvailable(date) && m_secondSizeEvaluator.IsAvailable(date) && m_firstToSecondRotation.IsAvailable(date);
            }

            public override TimeIntervalCollection GetAvailabilityIntervals(TimeIntervalCollection consideredIntervals)
            {
                return m_centerDisplacement.GetAvailabilityIntervals(m_firstSizeEvaluator.GetAvailabilityIntervals(m_secondSizeEvaluator.GetAvailabilityIntervals(m_firstToSecondRotation.GetAvailabilityIntervals(consideredIntervals))));
            }

            public override void UpdateEvaluatorReferences(CopyContext context)
            {
                m_centerDisplacement = context.UpdateReference(m_centerDisplacement);
                m_firstSizeEvaluator = context.UpdateReference(m_firstSizeEvaluator);
                m_secondSizeEvaluator = context.UpdateReference(m_secondSizeEvaluator);
                m_firstToSecondRotation = context.UpdateReference(m_firstToSecondRotation);
            }

            /// <summary>
            /// Creates a copy of this instance.
            /// </summary>
            /// <param name="context">The <see cref="T:CopyContext" /> that tracks the objects being cloned.</param>
            /// <returns>The newly created copy.</returns>
            public override object Clone(CopyContext context)
            {
                return new PairEvaluator(this, context);
            }

            /// <summary>
            /// This evaluator disposes all four inputs it was given, so the inputs must not be
            /// shared with another evaluator that also disposes them.
            /// </summary>
            protected override void Dispose(bool disposing)
            {
                if (disposing)
                {
                    m_centerDisplacement.Dispose();
                    m_firstSizeEvaluator.Dispose();
                    m_secondSizeEvaluator.Dispose();
                    m_firstToSecondRotation.Dispose();
                }
            }
        }

        /// <summary>
        /// Holds one result: First is in the first ellipsoid's frame and Second is in the second
        /// ellipsoid's frame.
        /// </summary>
        private struct PairOfCartesians
        {
            public Cartesian First;
            public Cartesian Second;
        }
    }
}
