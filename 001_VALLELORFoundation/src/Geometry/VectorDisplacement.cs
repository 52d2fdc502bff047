/*
 * Serves as the base for vectors defined by two Point endpoints. It owns the initial and final
 * points and includes them in dependency enumeration, hashing and definition comparison. It then
 * hands the remaining work to abstract hooks that derived classes implement. Setting either point
 * after the object is frozen throws.
 */
using System;
using VALLELOR.Foundation.Infrastructure;

namespace VALLELOR.Foundation.Geometry
{
    public abstract class VectorDisplacement : Vector
    {
        private Point m_initialPoint;
        private Point m_finalPoint;

        public Point InitialPoint
        {
            get { return m_initialPoint; }
            set { ThrowIfFrozen(); m_initialPoint = value; }
        }

        public Point FinalPoint
        {
            get { return m_finalPoint; }
            set { ThrowIfFrozen(); m_finalPoint = value; }
        }

        protected VectorDisplacement()
        {
        }

        protected VectorDisplacement(Point initialPoint, Point finalPoint)
        {
            m_initialPoint = initialPoint;
            m_finalPoint = finalPoint;
        }

        /// <summary>
        /// Each point is passed through context.UpdateReference so the copy refers to whatever the
        /// context maps the original point to.
        /// </summary>
        protected VectorDisplacement(VectorDisplacement existingInstance, CopyContext context)
            : base(existingInstance, context)
        {
            m_initialPoint = context.UpdateReference(existingInstance.m_initialPoint);
            m_finalPoint = context.UpdateReference(existingInstance.m_finalPoint);
        }

        protected abstract void EnumerateDependenciesOfVectorDisplacementDerivedObject(DependencyEnumerator enumerator);
        protected sealed override void EnumerateDependenciesOfVectorDerivedObject(DependencyEnumerator enumerator)
        {
            // Both endpoints are reported before the derived class adds its own dependencies.
            enumerator.Enumerate(m_initialPoint);
            enumerator.Enumerate(m_finalPoint);

            EnumerateDependenciesOfVectorDisplacementDerivedObject(enumerator);
        }

        protected abstract int ComputeCurrentDefinitionHashCodeForVectorDisplacementDerivedObject();
        protected sealed override int ComputeCurrentDefinitionHashCodeForVectorDerivedObject()
        {
            // A null point contributes 0, since both GetDefinitionHashCode overloads return 0 for
            // null.
            return HashCode.Combine(ComputeCurrentDefinitionHashCodeForVectorDisplacementDerivedObject(),
                                    GetDefinitionHashCode(m_finalPoint),
                                    GetDefinitionHashCode(m_initialPoint));
        }

        protected abstract bool CheckForSameDefinition(VectorDisplacement other);
        protected sealed override bool CheckForSameDefinition(Vector other)
        {
            VectorDisplacement otherVectorDisplacement = other as VectorDisplacement;
            // Endpoints are compared first, with null matching only null; the derived check runs
            // only when both endpoints match.
            return otherVectorDisplacement != null && AreSameDefinition(m_initialPoint, otherVectorDisplacement.m_initialPoint) &&
                       AreSameDefinition(m_finalPoint, otherVectorDisplacement.m_finalPoint) && CheckForSameDefinition(otherVectorDisplacement);
        }
    }
}
