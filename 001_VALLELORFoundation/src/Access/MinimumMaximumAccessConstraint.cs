using System;
using VALLELOR.Foundation.Infrastructure;

namespace VALLELOR.Foundation.Access
{
    /// <summary>
    /// Represents a constraint condition on a binary event for AccessTool.
    /// </summary>
    /// <remarks>
    /// Use this class to specify constraints on binary events for AccessTool (<see cref="AccessTool.ComputeAccess(IServiceProvider,Access)"/>)
    /// and time intervals (<see cref="AccessTool.ComputeIntervals(IServiceProvider,Access)"/>, <see cref="AccessTool.ComputeIntervals(IServiceProvider,Access,TimeTaggedAccessEvaluator)"/>.
    /// The constraint condition is defined as:
    /// G(t) = F(t) - Threshold &gt; 0
    /// </remarks>
    public abstract class MinimumMaximumAccessConstraint :
        AccessConstraint
    {
        /// <summary>
        /// Both bounds start unbounded and disabled; setting a value enables its side.
        /// </summary>
        double m_minimum = Double.NegativeInfinity;
        double m_maximum = Double.PositiveInfinity;

        /// <summary>
        /// Default tolerances; the evaluator rejects zero or negative values.
        /// </summary>
        double m_minTol = 1e-8;
        double m_maxTol = 1e-8;

        bool m_isMinimumEnabled;
        bool m_isMaximumEnabled;

        /// <summary>
        /// This method is used to compute to the definition hash code for objects derived
        /// from <see cref="MinimumMaximumAccessConstraint"/>.
        /// </summary>
        /// <returns>The definition hash code for the current state of this instance.</returns>
        protected abstract int ComputeCurrentDefinitionHashCodeForMinimumMaximumAccessConstraintDerivedObject();

        /// <summary>
        /// Determines whether the definition of this instance is the same as the definition of another instance.
        /// </summary>
        /// <remarks>This method does not check base types or interfaces.</remarks>
        /// <returns>True if the definitions are the same; otherwise, false.</returns>
        /// <param name="other">The instance to compare to this instance.</param>
        protected abstract bool CheckForSameDefinition(MinimumMaximumAccessConstraint other);

        /// <summary>
        /// Returns all dependencies for objects derived from <see cref="MinimumMaximumAccessConstraint"/>.
        /// </summary>
        /// <param name="enumerator">
        /// The enumerator that is used to enumerate dependencies created by
        /// <see cref="M:VALLELOR.Foundation.Infrastructure.DependencyObject.CreateDependencyEnumerator"/>.
        /// </param>
        protected abstract void EnumerateDependenciesOfMinimumMaximumAccessConstraintDerivedObject(DependencyEnumerator enumerator);

        #region Access constraint properties

        /// <summary>
        /// Gets or sets the minimum value for the constraint, e.g. for an elevation angle mask.
        /// Values of G(t) below the minimum threshold indicate an invalid access condition.
        /// </summary>
        public double MinimumValue
        {
            get { return m_minimum; }
            set
            {
                ThrowIfFrozen();
                m_minimum = value;
                // Setting a value always enables the minimum, so to keep it disabled, set
                // IsMinimumEnabled to false after setting the value.
                m_isMinimumEnabled = true;
            }
        }
        
        /// <summary>
        /// Gets or sets the maximum value for the constraint, e.g. for a range constraint.
        /// Values of G(t) above the maximum threshold indicate an invalid access condition.
        /// </summary>
        public double MaximumValue
        {
            get { return m_maximum; }
            set
            {
                ThrowIfFrozen();
                m_maximum = value;
                // As with the minimum, assigning a value turns the maximum check on.
                m_isMaximumEnabled = true;

            }
        }

        /// <summary>
        /// Gets or sets whether the minimum value constraint is enabled for AccessTool.
        /// </summary>
        public bool IsMinimumEnabled
        {
            get { return m_isMinimumEnabled; }
            set
            {
                ThrowIfFrozen();
                // Disabling keeps the stored value, so re-enabling uses the last value set.
                m_isMinimumEnabled = value;

            }

        }

        /// <summary>
        /// Gets or sets whether the maximum value constraint is enabled for AccessTool.
        /// </summary>
        public bool IsMaximumEnabled
        {
            get { return m_isMaximumEnabled; }
            set
            {
                ThrowIfFrozen();
                m_isMaximumEnabled = value;
            }
        }

        /// <summary>
        /// Gets or sets the tolerance in seconds for determining when the constraint condition is satisfied.
        /// When the solver determines that the value of G(t) is within the Threshold, the solver determines
        /// that the event is accessible at time t.
        /// Defaults to 1e-8.
        /// </summary>
        public double MinimumTolerance
        {
            get { return m_minTol; }
            set 
            {
                ThrowIfFrozen();
                m_minTol = value;
            }
        }

        /// <summary>
        /// Gets or sets the tolerance in seconds for determining when the constraint condition is satisfied.
        /// Defaults to 1e-8.
        /// </summary>
        public double MaximumTolerance
        {
            get { return m_maxTol; }
            set 
            {
                ThrowIfFrozen();
                m_maxTol = value; 
            }
        }

        #endregion


        /// <summary>
        /// Initializes a new instance of the <see cref="MinimumMaximumAccessConstraint"/> class.
        /// </summary>
        protected MinimumMaximumAccessConstraint()
        {
        }

        /// <summary>
        /// Constructor to create a copy.
        /// </summary>
        /// <param name="existingInstance">Instance to clone.</param>
        /// <param name="context">Defines which objects (if any) are to be cloned along with this instance.</param>
        protected MinimumMaximumAccessConstraint(MinimumMaximumAccessConstraint existingInstance, CopyContext context)
            : base(existingInstance, context)
        {
            m_minimum = existingInstance.m_minimum;
            m_maximum = existingInstance.m_maximum;
            m_isMaximumEnabled = existingInstance.m_isMaximumEnabled;
            m_isMinimumEnabled = existingInstance.m_isMinimumEnabled;
            m_minTol = existingInstance.m_minTol;
            m_maxTol = existingInstance.m_maxTol;
        }

        /// <summary>
        /// This method is used to compute to the definition hash code for objects derived
        /// from <see cref="AccessConstraint"/>.
        /// </summary>
        /// <returns>The definition hash code for the current state of this instance.</returns>
        protected sealed override int ComputeCurrentDefinitionHashCodeForAccessConstraintDerivedObject()
        {
            // Hashes every field that CheckForSameDefinition compares, plus the derived type's
            // hash, so equal definitions hash equally.
            return HashCode.Combine(
                ComputeCurrentDefinitionHashCodeForMinimumMaximumAccessConstraintDerivedObject(),
                m_isMaximumEnabled.GetHashCode(),
                m_isMinimumEnabled.GetHashCode(),
                m_maximum.GetHashCode(),
                m_maxTol.GetHashCode(),
                m_minimum.GetHashCode(),
                m_minTol.GetHashCode());
        }

        /// <summary>
        /// Returns all dependencies for objects derived from <see cref="AccessConstraint"/>.
        /// </summary>
        /// <param name="enumerator">
        /// The enumerator that is used to enumerate dependencies created by
        /// <see cref="M:VALLELOR.Foundation.Infrastructure.DependencyObject.CreateDependencyEnumerator"/>.
        /// </param>
        protected sealed override void EnumerateDependenciesOfAccessConstraintDerivedObject(
            DependencyEnumerator enumerator)
        {
            EnumerateDependenciesOfMinimumMaximumAccessConstraintDerivedObject(enumerator);
        }

        /// <summary>
        /// Determines whether the definition of this instance is the same as the definition of another instance.
        /// </summary>
        /// <remarks>This method does not check base types or interfaces.</remarks>
        /// <returns>True if the definitions are the same; otherwise, false.</returns>
        /// <param name="other">The instance to compare to this instance.</param>
        protected sealed override bool CheckForSameDefinition(AccessConstraint other)
        {
            MinimumMaximumAccessConstraint otherTyped = other as MinimumMaximumAccessConstraint;

            // Exact comparisons; the derived type's own check runs last.
            return otherTyped != null &&
                m_minimum == otherTyped.m_minimum &&
                m_maximum == otherTyped.m_maximum &&
                m_isMinimumEnabled == otherTyped.m_isMinimumEnabled &&
                m_isMaximumEnabled == otherTyped.m_isMaximumEnabled &&
                m_minTol == otherTyped.m_minTol &&
                m_maxTol == otherTyped.m_maxTol &&
                CheckForSameDefinition(otherTyped);
        }

        #region MinMaxThresholdEvaluator Class

        /// <summary>
        /// Abstract evaluator type for MinimumMaximumAccessConstraint implementations.
        /// </summary>
        protected abstract class MinMaxThresholdEvaluator :
            AccessConstraintEvaluator
        {
            /// <summary>
            /// Each evaluator handles only one side, chosen by isMinimum, so a constraint with both
            /// sides enabled needs one evaluator per side.
            /// </summary>
            private double m_threshold;
            private bool m_isMinimum;

            protected MinMaxThresholdEvaluator(MinimumMaximumAccessConstraint constraint, bool isMinimum)
            {
                if (constraint == null)
                {
                    throw new ArgumentNullException("constraint");
                }

                // The threshold is read once here; later changes to the constraint do not reach an
                // existing evaluator.
                m_threshold = (isMinimum ? constraint.MinimumValue : constraint.MaximumValue);
                m_isMinimum = isMinimum;

                if (isMinimum)
                {
                    // The tolerance is validated when the evaluator is built, not when the
                    // property is set, so an invalid value surfaces only at evaluation setup.
                    if (constraint.MinimumTolerance <= 0.0)
                    {
                        throw new PropertyInvalidException("MinimumTolerance", PropertyInvalidException.PropertyMustBePositive);
                    }

                    Tolerance = constraint.MinimumTolerance;
                }
                else
                {
                    if (constraint.MaximumTolerance <= 0.0)
                    {
                        throw new PropertyInvalidException("MaximumTolerance", PropertyInvalidException.PropertyMustBePositive);
                    }

                    Tolerance = constraint.MaximumTolerance;
                }
            }

            protected MinMaxThresholdEvaluator(MinMaxThresholdEvaluator existingInstance, CopyContext context)
                : base(existingInstance, context)
            {
                m_threshold = existingInstance.m_threshold;
                m_isMinimum = existingInstance.m_isMinimum;
            }

            /// <summary>
            /// Positive results mean the condition holds, on both sides. Example: with threshold 10
            /// and function value 12, a minimum gives 2 and a maximum gives -2.
            /// </summary>
            protected double GetConstraintValueFromFunctionValue(double functionValue)
            {
                if (m_isMinimum)
                {
                    return functionValue - m_threshold;
                }

                return m_threshold - functionValue;
            }
       }

        #endregion
    }
}
