using VALLELOR.Foundation.Infrastructure;

namespace VALLELOR.Foundation.Geometry.Shapes
{
    /// <summary>
    /// An object that represents sensor pointing defined by zero or more rotational transformations, 
    /// shapes representing the field of view and/or zoom of the sensor and its extent in space.
    /// </summary>
    public abstract class DynamicSensorFieldOfView : DefinitionalObject
    {
        /// <summary>
        /// Determines whether this instance has the same definition as another instance.
        /// </summary>
        /// <param name="other">The other instance.</param>
        /// <returns>
        ///   <c>true</c> if this instance has the same definition as the <paramref name="other"/> instance; otherwise, <c>false</c>.
        /// </returns>
        protected abstract bool CheckForSameDefinition(DynamicSensorFieldOfView other);

        /// <summary>
        /// When overridden in a derived class, enumerates all of a <see cref="DynamicSensorFieldOfView"/> derived instance's dependencies.
        /// </summary>
        /// <param name="enumerator">The <see cref="DependencyEnumerator"/> to use for the enumeration.</param>
        protected abstract void EnumerateDependenciesOfDynamicSensorFieldOfViewDerivedObject(DependencyEnumerator enumerator);

        /// <summary>
        /// Retrieves or creates an evaluator that can compute the pointing of this sensor during 
        /// propagation.
        /// </summary>
        /// <param name="group">The <see cref="EvaluatorGroup"/> that coordinates the creation of the <see cref="DynamicSensorFieldOfViewEvaluator"/>.</param>
        /// <returns>The evaluator that can compute the sensor's pointing orientation.</returns>
        /// <remarks>
        /// Evaluators are a key aspect to propagation performance and most importantly propagation integrity.
        /// To ensure that evaluators are created correctly it is best practice to use a <see cref="ScopedEvaluatorGroup"/>.
        /// Using a <see cref="ScopedEvaluatorGroup" /> ensures correct cross references between evaluators by ensuring that embedded evaluators that refer to other evaluators are all
        /// created within a single call to the GetEvaluator function, rather than across multiple calls.
        /// If evaluators in a system do not cross reference other evaluators then the <see cref="DynamicSensorFieldOfView.GetEvaluator()"/> method
        /// may be used to create a temporary group, rather than needing to write code to explicitly create a temporary evaluator group.
        /// </remarks>
        /// <example>
        /// The following simple example creates an evaluator.
        /// <code language="cs">
        /// <![CDATA[
        /// // Create an evaluator group
        /// EvaluatorGroup group = new EvaluatorGroup();
        /// 
        /// // Construct the evaluator
        /// DynamicSensorFieldOfViewEvaluator evaluator = fieldOfView.GetEvaluator(group);
        /// ]]>
        /// </code>
        /// </example>
        /// <exception cref="System.ArgumentNullException"><paramref name="group"/> is <c>null</c>.</exception>
        /// <exception cref="PropertyInvalidException">This class is not valid.</exception>
        public abstract DynamicSensorFieldOfViewEvaluator GetEvaluator(EvaluatorGroup group);

        /// <summary>
        /// Retrieves a representative field of view of this sensor.  The field of view could be the union of all 
        /// fields of views that the sensor takes on.
        /// </summary>
        /// <returns>The sensor's representative field of view.</returns>
        /// <exception cref="PropertyInvalidException">This class is not valid.</exception>
        public abstract SensorFieldOfView GetRepresentativeFieldOfView();

        /// <summary>
        /// Initializes a new instance of the <see cref="DynamicSensorFieldOfView"/> class.
        /// </summary>
        /// <remarks>
        /// This constructor is only visible to derived types, thereby preventing direct instantiation
        /// of this class.
        /// </remarks>
        protected DynamicSensorFieldOfView()
        {
        }

        /// <summary>
        /// Initializes a new <see cref="DynamicSensorFieldOfView"/> instance as a copy of an existing instance.
        /// </summary>
        /// <param name="existingInstance">The existing instance from which to copy.</param>
        /// <param name="context">The <see cref="CopyContext"/> instance holding the context for the copy operation.</param>
        /// <remarks>This constructor performs a deep copy, so all properties which themselves are reference types are copied recursively.  
        /// However, this constructor does not recursively call the <see cref="Freeze"/> method on dependent objects.</remarks>
        protected DynamicSensorFieldOfView(
            DynamicSensorFieldOfView existingInstance, CopyContext context)
            : base(existingInstance, context)
        {
        }

        /// <summary>
        /// Determines whether this instance has the same definition as another instance.
        /// </summary>
        /// <param name="other">The other instance.</param>
        /// <returns>
        ///   <c>true</c> if this instance has the same definition as the <paramref name="other"/> instance; otherwise, <c>false</c>.
        /// </returns>
        protected sealed override bool CheckForSameDefinition(DefinitionalObject other)
        {
            // Narrows the argument to this type and then defers to the typed overload. Any other
            // type, or null, compares unequal.
            DynamicSensorFieldOfView o = other as DynamicSensorFieldOfView;

            if (o == null)
            {
                return false;
            }

            // Derived classes compare their own state through the typed overload; this sealed
            // override cannot be replaced.
            return CheckForSameDefinition(o);
        }

        /// <summary>
        /// Enumerates all of a <see cref="DynamicSensorFieldOfView"/> instance's dependencies.
        /// </summary>
        /// <param name="enumerator">The <see cref="DependencyEnumerator"/> to use for the enumeration.</param>
        public sealed override void EnumerateDependencies(DependencyEnumerator enumerator)
        {
            // This layer adds no dependencies of its own. Derived classes report theirs only
            // through this hook.
            EnumerateDependenciesOfDynamicSensorFieldOfViewDerivedObject(enumerator);
        }

        /// <summary>
        /// Retrieves or creates an evaluator that can compute the pointing of this sensor during 
        /// propagation.
        /// </summary>
        /// <returns>The evaluator that can compute the sensor's pointing orientation.</returns>
        /// <remarks>
        /// Evaluators are a key aspect to propagation performance and most importantly propagation integrity.
        /// To ensure that evaluators are created correctly it is best practice to use a <see cref="ScopedEvaluatorGroup"/>.
        /// Using a <see cref="ScopedEvaluatorGroup" /> ensures correct cross references between evaluators by ensuring that embedded evaluators that refer to other evaluators are all
        /// created within a single call to the GetEvaluator function, rather than across multiple calls.
        /// This helper method creates a temporary group by wrapping a call to <see cref="DynamicSensorFieldOfView.GetEvaluator(EvaluatorGroup)"/>.
        /// If evaluators in a system do not cross reference other evaluators then this method may be used rather than
        /// writing code to explicitly create a temporary evaluator group.
        /// </remarks>
        /// <exception cref="PropertyInvalidException">This class is not valid.</exception>
        public DynamicSensorFieldOfViewEvaluator GetEvaluator()
        {
            // Declared outside the using block so the evaluator survives disposal of the group.
            DynamicSensorFieldOfViewEvaluator ret;
            // Every evaluator built inside GetEvaluator comes from this one group, which is what
            // the remarks require for correct cross references.
            using (ScopedEvaluatorGroup group = new ScopedEvaluatorGroup())
            {
                ret = GetEvaluator(group.Group);
            }
            return ret;
        }
    }
}
