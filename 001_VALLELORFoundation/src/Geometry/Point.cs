using System;
using System.Diagnostics.CodeAnalysis;
using VALLELOR.Foundation.Infrastructure;
using VALLELOR.Foundation.Time;
using VALLELOR.Foundation.Coordinates;

namespace VALLELOR.Foundation.Geometry
{
    /// <summary>
    /// Provides motion evaluation of how a <see cref="Point"/> physically changes over time relative to another <see cref="Point"/>.
    /// </summary>
    /// <seealso cref="PointEvaluator"/>
    /// <seealso cref="Point.GetEvaluator(EvaluatorGroup)"/>
    public abstract class Point : DefinitionalObject
    {
        #region Fields

        /// <summary>
        /// One shared root point, created when the type is first initialized. Every caller of Root
        /// gets this same instance.
        /// </summary>
        private static Point s_root = new PointRoot();
        #endregion

        #region Constructors

        /// <summary>
        /// Creates a new Point instance.
        /// </summary>
        protected Point()
        {
        }
        
        /// <summary>
        /// Creates a Point instance that is a copy of an existing instance.
        /// </summary>
        /// <param name="existingInstance">The Point instance to be copied.</param>
        /// <param name="context">Contains information about data structures that have already been cloned</param>
        protected Point(Point existingInstance, CopyContext context)
            : base(existingInstance, context)
        {
        }
        #endregion

        #region Points with well known relationships

        /// <summary>
        /// Gets the root point for the universe.  
        /// </summary>
        public static Point Root
        {
            get
            {
                return s_root;
            }
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Constructs the vector representing the velocity of the point expressed in a specific <see cref="ReferenceFrame"/>.
        /// </summary>
        /// <param name="frame">The reference frame.</param>
        /// <returns>A new instance of a vector defining the velocity of the motion this <see cref="Point"/> represents.</returns>
        public virtual Vector CreateVectorVelocity(ReferenceFrame frame)
        {
            return new VectorVelocity(this, frame);
        }

        /// <summary>
        /// Constructs the vector representing the acceleration of the Point expressed in a
        /// specific <see cref="ReferenceFrame"/>.
        /// </summary>
        /// <param name="frame">The reference frame.</param>
        /// <returns>A new instance of a vector defining the acceleration of the motion this
        /// <see cref="Point"/> represents.</returns>
        public virtual Vector CreateVectorAcceleration(ReferenceFrame frame)
        {
            return new VectorAcceleration(this, frame);
        }

        /// <summary>
        /// Constructs the vector representing an arbitrary derivative of the Point expressed in a
        /// specific <see cref="ReferenceFrame"/>.
        /// </summary>
        /// <param name="frame">The reference frame.</param>
        /// <param name="order">Order of the derivative</param>
        /// <returns>A new instance of a vector defining one of the derivatives of the motion this
        /// <see cref="Point"/> represents.</returns>
        public virtual Vector CreateVectorDerivative(ReferenceFrame frame, int order)
        {
            // The order is checked before the frame. A negative order with a null frame therefore
            // throws InvalidOperationException, not ArgumentNullException.
            if (order < 0)
            {
                throw new InvalidOperationException(CoreLocalization.DerivativeOrderCannotBeNegative);
            }

            if (frame == null)
            {
                throw new ArgumentNullException("frame");
            }

            return new VectorDerivativeOfPoint(this, frame, order);
        }

        /// <summary>
        /// Computes the <see cref="PointEvaluator"/> for this instance.
        /// </summary>
        /// <remarks>
        /// Usage of this overload should be limited to one-time access to an evaluator.  For
        /// repeated access to an evaluator, users should use either the <see cref="GetEvaluator"/>  
        /// method or create und use a <see cref="ScopedEvaluatorGroup"/>. 
        /// </remarks>
        public PointEvaluator GetEvaluator()
        {
            // The group is disposed when this block is left, after the evaluator has been created
            // in it. That is why this overload is meant for one-time use.
            using (ScopedEvaluatorGroup group = new ScopedEvaluatorGroup())
            {
                return GetEvaluator(group);
            }
        }
        #endregion

        #region DefinitionalObject Methods
        [SuppressMessage("Microsoft.Design", "CA1062:ValidateArgumentsOfPublicMethods", MessageId = "1#",
            Justification = "Arg is checked for null indirectly.")]
        protected sealed override bool CheckForSameDefinition(DefinitionalObject other)
        {
            // Null or a non-Point object never matches. Otherwise comparison is passed on to the
            // Point-specific overload.
            Point conv = other as Point;
            return conv != null && CheckForSameDefinition(conv);
        }

        /// <summary>
        /// Sealed so that every Point type reports its dependencies through the Point-specific
        /// abstract method.
        /// </summary>
        public sealed override void EnumerateDependencies(DependencyEnumerator enumerator)
        {
            EnumerateDependenciesOfPointDerivedObject(enumerator);
        }

        /// <summary>
        /// Sealed for the same reason: hashing always goes through the Point-specific abstract
        /// method.
        /// </summary>
        protected sealed override int ComputeCurrentDefinitionHashCode()
        {
            return ComputeCurrentDefinitionHashCodeForPointDerivedObject();
        }
        #endregion

        #region Abstract methods
        public abstract PointEvaluator GetEvaluator(EvaluatorGroup group);
        protected abstract bool CheckForSameDefinition(Point other);
        protected abstract void EnumerateDependenciesOfPointDerivedObject(DependencyEnumerator enumerator);
        protected abstract int ComputeCurrentDefinitionHashCodeForPointDerivedObject();
        #endregion
    }
}
