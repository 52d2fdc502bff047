using System;
using VALLELOR.Foundation.Geometry;
using VALLELOR.Foundation.Infrastructure;
using System.Diagnostics.CodeAnalysis;

namespace VALLELOR.Foundation.Access
{
    /// <summary>
    /// Provides data for the <see
    /// cref="AccessConstraintCollection.ConstraintAdded"/> and <see
    /// cref="AccessConstraintCollection.ConstraintModified"/> events.
    /// </summary>
    public class ConstraintAddedEventArgs : EventArgs
    {
        private AccessConstraint m_constraint;

        /// <summary>
        /// Gets or sets the constraint that was added to the collection.
        /// </summary>
        public AccessConstraint Constraint
        {
            get { return m_constraint; }
            // The same argument type serves both the added and the modified events, so Constraint
            // holds whichever constraint the event concerns.
            set { m_constraint = value; }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ConstraintAddedEventArgs"/> attribute with the
        /// new <paramref name="constraint"/> instance.
        /// </summary>
        /// <param name="constraint">The added constraint</param>
        public ConstraintAddedEventArgs(AccessConstraint constraint)
        {
            // No null check; a null constraint is stored as given.
            this.m_constraint = constraint;
        }
    }

}
