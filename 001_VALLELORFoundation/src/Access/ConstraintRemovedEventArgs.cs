using System;

namespace VALLELOR.Foundation.Access
{
    /// <summary>
    /// Provides data for the <see cref="AccessConstraint.ConstraintRemoved"/> event.
    /// </summary>
    public class ConstraintRemovedEventArgs : EventArgs
    {
        /// <summary>
        /// The setter lets an event handler replace the constraint after construction. The
        /// constructor stores whatever it is given, without any check.
        /// </summary>
        private AccessConstraint constraint;

        /// <summary>
        /// Gets the constraint that was removed.
        /// </summary>
        public AccessConstraint Constraint
        {
            get { return constraint; }
            set { constraint = value; }
        }

        /// <summary>
        /// Constructs a new instance.
        /// </summary>
        /// <param name="constraint">The constraint that was removed.</param>
        public ConstraintRemovedEventArgs(AccessConstraint constraint)
        {
            this.constraint = constraint;
        }
    }
}
