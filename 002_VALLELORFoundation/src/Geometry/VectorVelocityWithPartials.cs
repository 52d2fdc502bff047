/*
 * Supplies the velocity of a point as seen in a frame, and can report its partial derivatives with
 * respect to other velocity vectors of the same kind. When partials are requested, it first checks
 * whether its own point depends on another vector's point. If it does, it adds two terms to a sum:
 * one passes the position partials through the frame's rotation rate, and the other passes the
 * velocity partials through the rotation itself. Each term wraps an evaluator that fetches the
 * child partials and the axes orientation at a date, then multiplies them by the matching 3-by-3
 * matrix. These evaluators own their children, remap them on copy, dispose of them, and are
 * available only where every child is.
 */
using System;
using System.Collections.Generic;
using VALLELOR.Foundation.Coordinates;
using VALLELOR.Foundation.Infrastructure;
using VALLELOR.Foundation.NumericalMethods.Advanced;
using VALLELOR.Foundation.Time;

namespace VALLELOR.Foundation.Geometry
{
    /// <summary>
    /// Vector velocity that can compute partial derivatives.
    /// </summary>
    internal class VectorVelocityWithPartials :
        VectorVelocity,
        IPartialDifferentiable
    {
        # region Constructors

        public VectorVelocityWithPartials()
        {
        }

        /// <summary>
        /// Velocity of point as observed in frame; PointPropagationParameter.CreateVectorVelocity
        /// builds one of these after rejecting a null frame.
        /// </summary>
        public VectorVelocityWithPartials(Point point, ReferenceFrame frame)
            : base(point, frame)
        {
        }
        # endregion

        # region Overrides

        /// <summary>
        /// The hash is the same constant for every instance, so it never tells two instances apart;
        /// CheckForSameDefinition alone decides whether definitions match.
        /// </summary>
        protected override Int32 ComputeCurrentDefinitionHashCodeForVectorDerivedObject()
        {
            return -1850445136;
        }

        /// <summary>
        /// Two vectors match only if the other is also a VectorVelocityWithPartials and its point
        /// and frame are the same definitions; a plain VectorVelocity with the same point and frame
        /// does not match.
        /// </summary>
        protected override bool CheckForSameDefinition(Vector other)
        {
            VectorVelocityWithPartials otherVectorVelocityWithPartials =
                other as VectorVelocityWithPartials;

            return
                otherVectorVelocityWithPartials != null
                && DefinitionalObject.AreSameDefinition(Point, otherVectorVelocityWithPartials.Point)
                && DefinitionalObject.AreSameDefinition(
                    ReferenceFrame, otherVectorVelocityWithPartials.ReferenceFrame);
        }
        # endregion        

        #region IPartialDifferentiable Members

        /// <summary>
        /// Gets the dimension for this IPartialDifferentiable.
        /// </summary>      
        public Int32 Dimension
        {
            get
            {
                return 3; // Point is assumed velocity
            }
        }

        /// <summary>
        /// Gets a partial derivatives evaluator for this object.
        /// </summary>
        /// <param name="independentVariables">The independent variables with respect to which the partial
        /// derivatives are to be evaluated.</param>
        /// <param name="group">The evaluator group to use when creating a new evaluator.</param>
        /// <returns>A partial derivatives evaluator.</returns>
        public PartialDerivativesEvaluator GetPartialDerivativesEvaluator(
            IList<IPartialDifferentiable> independentVariables, EvaluatorGroup group)
        {
            // Both arguments are checked before the group is asked, so a null fails here rather
            // than inside the factory callback.
            if (group == null)
            {
                throw new ArgumentNullException("group");
            }
            if (independentVariables == null)
            {
                throw new ArgumentNullException("independentVariables");
            }

            // The group makes the evaluator through CreatePartialEvaluator and passes the
            // independent-variable list along to it.
            return group.CreateEvaluator<PartialDerivativesEvaluator,
                IList<IPartialDifferentiable>>
                (CreatePartialEvaluator, independentVariables);
        }

        private PartialDerivativesEvaluator CreatePartialEvaluator(
            EvaluatorGroup group, IList<IPartialDifferentiable> independentVariables)
        {
            // The sum starts empty with this vector as its subject; terms are added only for
            // matching variables, so if nothing matches the sum holds no terms.
            PartialDerivativesSum partialsSum = new PartialDerivativesSum();
            partialsSum.Subject = this;
            for(Int32 i=0;i<independentVariables.Count;i++)
            {
                // This vector itself is skipped, so no transformed terms are ever built for its
                // own entry in the list.
                if(!ReferenceEquals(independentVariables[i],this))
                {
                    // Only other VectorVelocityWithPartials entries are examined; variables of any
                    // other type add nothing to the sum.
                    VectorVelocityWithPartials otherVector = 
                        independentVariables[i] as VectorVelocityWithPartials;
                    if(otherVector != null)
                    {
                        // Both cast results are used directly in the probe below, so this vector's
                        // point is expected to implement IPartialDifferentiable.
                        IPartialDifferentiable partialablePointInPoint
                            = Point as IPartialDifferentiable;
                        IPartialDifferentiable partialableOtherPoint
                            = otherVector.Point as IPartialDifferentiable;
                        // This is a probe: the partials of this vector's point with respect to
                        // only the other vector's point, used just to see whether any dependence
                        // exists.
                        PartialDerivativesEvaluator wrtOtherPointVector = partialablePointInPoint
                            .GetPartialDerivativesEvaluator(new List<IPartialDifferentiable>
                                {partialableOtherPoint}, group);

                        // A probe with no columns means no dependence, and no terms are added for
                        // this variable.
                        if (wrtOtherPointVector.ColumnDimension > 0)
                        {
                            // The unwrapped point is placed in the other vector's frame, and this
                            // vector's frame axes are paired with that point to give the single
                            // transformation both terms share.
                            Point unwrapped = GeometryTransformer.Advanced.Unwrap(Point);
                            PointInReferenceFrame otherPointInPoint = 
                                new PointInReferenceFrame(unwrapped,otherVector.ReferenceFrame);
                            Axes transformation = 
                                new AxesInPointsAxes(ReferenceFrame.Axes, otherPointInPoint);

                            // The position term contributes C(−[ω×])·∂r/∂x and the velocity term
                            // contributes C·∂v/∂x, where C is the rotation and ω the angular
                            // velocity of the transformation; the sum adds them together.
                            partialsSum.PartialsToSum.Add(new TransformedPartialPosTerm(otherPointInPoint, transformation));
                            partialsSum.PartialsToSum.Add(new TransformedPartialVelTerm(otherVector, transformation));
                        }

                        // The probe is released whether or not terms were added, because it was
                        // only needed for the column check.
                        group.ForgetDependency(wrtOtherPointVector);
                    }
                }
            }
            // The sum's evaluator is built over the full list, including entries that added no
            // term.
            return partialsSum.GetPartialDerivativesEvaluator(independentVariables, group);
        }
        # endregion

        #region NestedTypes
        /// <summary>
        /// Position term: takes the partials of m_pointID, multiplies them by the angular-velocity
        /// cross matrix of m_transformation, then by its rotation.
        /// </summary>
        private class TransformedPartialPosTerm : IPartialDifferentiable
        {
            private IPartialDifferentiable m_pointID;                       
            private Axes m_transformation;                
            private Int32 m_hashCode;
                        
            # region IPartialDifferentiable Members

            public Int32 Dimension
            {
                get { return 3; }
            }

            public TransformedPartialPosTerm(IPartialDifferentiable pointID, Axes transformation)
            {
                m_pointID = pointID;
                m_transformation = transformation;
            }

            /// <summary>
            /// Two terms match when both the wrapped point and the axes are the same definitions.
            /// </summary>
            public bool IsSameDefinition(Object other)
            {
                TransformedPartialPosTerm otherTransformedTerm = other as TransformedPartialPosTerm;
                return otherTransformedTerm != null
                       && DefinitionalObject.AreSameDefinition(m_pointID, otherTransformedTerm.m_pointID)
                       && DefinitionalObject.AreSameDefinition(m_transformation,
                                                               otherTransformedTerm.m_transformation);
            }

            /// <summary>
            /// Caches the object hash, with zero meaning not yet computed; a hash that is itself
            /// zero is simply computed again on each call.
            /// </summary>
            public Int32 GetDefinitionHashCode()
            {
                if (m_hashCode == 0)
                {
                    m_hashCode = GetHashCode();
                }
                return m_hashCode;
            }

            public PartialDerivativesEvaluator GetPartialDerivativesEvaluator(
                IList<IPartialDifferentiable> independentVariables, EvaluatorGroup group)
            {
                return group.CreateEvaluator<PartialDerivativesEvaluator,
                    IList<IPartialDifferentiable>>
                    (CreatePartialEvaluator, independentVariables);
            }

            /// <summary>
            /// Pairs the wrapped point's partials evaluator, built for the same variables, with an
            /// evaluator of the transformation axes.
            /// </summary>
            private PartialDerivativesEvaluator CreatePartialEvaluator(
                EvaluatorGroup group, IList<IPartialDifferentiable> independentVariables)
            {
                return new PartialsEvaluator(this, 
                                             m_pointID.GetPartialDerivativesEvaluator(independentVariables, group),
                                             m_transformation.GetEvaluator(),
                                             independentVariables);
            }
            # endregion

            private class PartialsEvaluator : PartialDerivativesEvaluator
            {
                private PartialDerivativesEvaluator m_originalPoint;
                private AxesEvaluator m_transformation;

                /// <summary>
                /// Reports thread-safe only when both children are.
                /// </summary>
                public override Boolean IsThreadSafe
                {
                    get
                    {
                        return m_originalPoint.IsThreadSafe
                            && m_transformation.IsThreadSafe;
                    }
                }

                /// <summary>
                /// Reports time-varying when either child is.
                /// </summary>
                public override Boolean IsTimeVarying
                {
                    get
                    {
                        return m_originalPoint.IsTimeVarying
                            || m_transformation.IsTimeVarying;
                    }
                }

                /// <summary>
                /// The base receives the requested variables as well as the wrapped evaluator's own
                /// independent variables.
                /// </summary>
                public PartialsEvaluator(IPartialDifferentiable subject,
                                         PartialDerivativesEvaluator originalPoint,
                                         AxesEvaluator transformation,
                                         IList<IPartialDifferentiable> independentVariables)
                    : base(independentVariables, subject, originalPoint.IndependentVariables)
                {
                    m_originalPoint = originalPoint;
                    m_transformation = transformation;
                }

                /// <summary>
                /// References are copied first and then mapped through the context, so a copy uses
                /// the context's copies of both children.
                /// </summary>
                private PartialsEvaluator(PartialsEvaluator existingInstance, CopyContext context)
                    : base(existingInstance,context)
                {
                    m_originalPoint = existingInstance.m_originalPoint;
                    m_transformation = existingInstance.m_transformation;
                    UpdateEvaluatorReferences(context);
                }

                public override void UpdateEvaluatorReferences(CopyContext context)
                {
                    m_originalPoint = context.UpdateReference(m_originalPoint);
                    m_transformation = context.UpdateReference(m_transformation);
                }
                
                public override Object Clone(CopyContext context)
                {
                    return new PartialsEvaluator(this, context);
                }

                /// <summary>
                /// This evaluator owns both children, so disposing it disposes them too.
                /// </summary>
                protected override void Dispose(Boolean disposing)
                {
                    if (disposing)
                    {
                        m_originalPoint.Dispose();
                        m_transformation.Dispose();
                    }
                }

                /// <summary>
                /// Example: with ω = (0, 0, 1) and a position column r = (1, 0, 0), angVelMatrix·r
                /// = (0, −1, 0), which equals −ω×r, before the rotation is applied.
                /// </summary>
                public override Matrix EvaluatePartialsOfChildren(JulianDate date)
                {
                    Matrix inOutPartials = m_originalPoint.Evaluate(date);
                    // Order 1 requests the orientation together with its first derivative, which
                    // is read here as the angular velocity.
                    Motion<UnitQuaternion, Cartesian> transform = m_transformation.Evaluate(date, 1);
                    Matrix3By3 transformMatrix = new Matrix3By3(transform.Value);
                    Cartesian angVel = transform.FirstDerivative;
                    // This skew matrix times a vector gives the negative of ω crossed with that
                    // vector.
                    Matrix3By3 angVelMatrix = new Matrix3By3(0.0, angVel.Z, -angVel.Y, 
                                                             -angVel.Z, 0.0, angVel.X, 
                                                             angVel.Y, -angVel.X, 0.0);
                    // The rotation is applied after the cross term, so the result is C(−[ω×])
                    // multiplied by the child partials, keeping their column count.
                    Matrix3By3 angVelTermMatrix = transformMatrix*angVelMatrix;
                    return angVelTermMatrix*inOutPartials;
                }

                /// <summary>
                /// Usable at a date only if both the point partials and the axes can be evaluated
                /// there.
                /// </summary>
                public override Boolean IsAvailable(JulianDate date)
                {
                    return m_originalPoint.IsAvailable(date)
                           && m_transformation.IsAvailable(date);
                }

                /// <summary>
                /// Available intervals are the intersection of the two children's intervals within
                /// consideredIntervals.
                /// </summary>
                public override TimeIntervalCollection GetAvailabilityIntervals(TimeIntervalCollection consideredIntervals)
                {
                    return m_originalPoint.GetAvailabilityIntervals(consideredIntervals)
                                          .Intersect(
                        m_transformation.GetAvailabilityIntervals(consideredIntervals));
                }
            }
        }

        /// <summary>
        /// Velocity term: takes the partials of another velocity vector and rotates them into this
        /// frame, with no rate term.
        /// </summary>
        private class TransformedPartialVelTerm : IPartialDifferentiable
        {
            private IPartialDifferentiable m_velocityID;
            private Axes m_transformation;
            private Int32 m_hashCode;
            
            # region IPartialDifferentiable Members

            public Int32 Dimension
            {
                get { return 3; }
            }

            public TransformedPartialVelTerm(IPartialDifferentiable velocityID, Axes transformation)
            {
                m_velocityID = velocityID;
                m_transformation = transformation;
            }

            /// <summary>
            /// Two terms match when both the wrapped velocity and the axes are the same
            /// definitions.
            /// </summary>
            public bool IsSameDefinition(Object other)
            {
                TransformedPartialVelTerm otherTransformedTerm = other as TransformedPartialVelTerm;
                return otherTransformedTerm != null
                       && DefinitionalObject.AreSameDefinition(m_velocityID, otherTransformedTerm.m_velocityID)
                       && DefinitionalObject.AreSameDefinition(m_transformation,
                                                               otherTransformedTerm.m_transformation);
            }
            /// <summary>
            /// Uses the same zero-means-unset cache as the position term.
            /// </summary>
            public Int32 GetDefinitionHashCode()
            {
                if (m_hashCode == 0)
                {
                    m_hashCode = GetHashCode();
                }
                return m_hashCode;
            }
            public PartialDerivativesEvaluator GetPartialDerivativesEvaluator(
                IList<IPartialDifferentiable> independentVariables, EvaluatorGroup group)
            {
                return group.CreateEvaluator<PartialDerivativesEvaluator,
                    IList<IPartialDifferentiable>>
                    (CreatePartialEvaluator, independentVariables);
            }

            /// <summary>
            /// Pairs the wrapped velocity's partials evaluator with an evaluator of the shared
            /// transformation axes.
            /// </summary>
            private PartialDerivativesEvaluator CreatePartialEvaluator(EvaluatorGroup group, IList<IPartialDifferentiable> independentVariables)
            {
                return new PartialsEvaluator(this,
                                             m_velocityID.GetPartialDerivativesEvaluator(independentVariables, group),
                                             m_transformation.GetEvaluator(),
                                             independentVariables);
            }
            # endregion

            private class PartialsEvaluator : PartialDerivativesEvaluator
            {
                private PartialDerivativesEvaluator m_originalVelocity;
                private AxesEvaluator m_transformation;

                /// <summary>
                /// Thread-safe only when both children are; time-varying when either is.
                /// </summary>
                public override Boolean IsThreadSafe
                {
                    get
                    {
                        return m_originalVelocity.IsThreadSafe
                            && m_transformation.IsThreadSafe;
                    }
                }

                public override Boolean IsTimeVarying
                {
                    get
                    {
                        return m_originalVelocity.IsTimeVarying
                            || m_transformation.IsTimeVarying;
                    }
                }

                public PartialsEvaluator(IPartialDifferentiable subject,
                                         PartialDerivativesEvaluator originalVelocity,
                                         AxesEvaluator transformation,
                                         IList<IPartialDifferentiable> independentVariables)
                    : base(independentVariables, subject, originalVelocity.IndependentVariables)
                {
                    m_originalVelocity = originalVelocity;
                    m_transformation = transformation;
                }

                /// <summary>
                /// Children are remapped through the context after the copy, in the same way as in
                /// the position term.
                /// </summary>
                private PartialsEvaluator(PartialsEvaluator existingInstance, CopyContext context)
                    : base(existingInstance, context)
                {
                    m_originalVelocity = existingInstance.m_originalVelocity;
                    m_transformation = existingInstance.m_transformation;
                    UpdateEvaluatorReferences(context);
                }

                public override void UpdateEvaluatorReferences(CopyContext context)
                {
                    m_originalVelocity = context.UpdateReference(m_originalVelocity);
                    m_transformation = context.UpdateReference(m_transformation);
                }

                public override Object Clone(CopyContext context)
                {
                    return new PartialsEvaluator(this, context);
                }

                /// <summary>
                /// Both child evaluators are owned here and disposed with this evaluator.
                /// </summary>
                protected override void Dispose(Boolean disposing)
                {
                    if (disposing)
                    {
                        m_originalVelocity.Dispose();
                        m_transformation.Dispose();
                    }
                }

                public override Matrix EvaluatePartialsOfChildren(JulianDate date)
                {
                    //d/dv C rot v = C rot dv/dv
                    //             = C rot dinOut/dv
                    //             = C dinOut/dv
                    //             = C * partials
                    Matrix inOutPartials = m_originalVelocity.Evaluate(date);
                    // Only the orientation is needed here, since the rotation-rate contribution is
                    // carried by the position term.
                    UnitQuaternion transform = m_transformation.Evaluate(date);
                    Matrix3By3 transformMatrix = new Matrix3By3(transform);
                    return transformMatrix * inOutPartials;
                }

                /// <summary>
                /// Requires both children at the date; GetAvailabilityIntervals below intersects
                /// their intervals in the same way.
                /// </summary>
                public override Boolean IsAvailable(JulianDate date)
                {
                    return m_originalVelocity.IsAvailable(date)
                           && m_transformation.IsAvailable(date);
                }

                public override TimeIntervalCollection GetAvailabilityIntervals(TimeIntervalCollection consideredIntervals)
                {
                    return m_originalVelocity.GetAvailabilityIntervals(consideredIntervals)
                                          .Intersect(
                        m_transformation.GetAvailabilityIntervals(consideredIntervals));
                }
            }
        }
        # endregion
        
        
    }
}
