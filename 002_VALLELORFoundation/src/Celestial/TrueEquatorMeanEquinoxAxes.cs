using System;
using VALLELOR.Foundation.Geometry;
using VALLELOR.Foundation.Infrastructure;
using VALLELOR.Foundation.Coordinates;
using VALLELOR.Foundation.Time;

namespace VALLELOR.Foundation.Celestial
{
	/// <summary>
	/// Axes rotated about Z by the negative equation of the equinoxes relative to the given initial
	/// axes. They are reported as defined in those initial axes.
	/// </summary>
	internal class TrueEquatorMeanEquinoxAxes : Axes
	{
		private Axes m_initialAxes;

		/// <summary>
		/// Initializes a new instance of the <see cref="TrueEquatorMeanEquinoxAxes" /> class.
		/// </summary>
		public TrueEquatorMeanEquinoxAxes(Axes initialAxes)
		{
			m_initialAxes = initialAxes;
		}

		/// <summary>
		/// Creates a new instance as a copy of an existing instance.
		/// </summary>
		/// <param name="existingInstance">The instance to use to initialize the new instance.</param>
		/// <param name="context">The copy context to use.</param>
		protected TrueEquatorMeanEquinoxAxes(TrueEquatorMeanEquinoxAxes existingInstance, CopyContext context)
			: base(existingInstance, context)
		{
			m_initialAxes = context.UpdateReference(existingInstance.m_initialAxes);
		}

		/// <summary>
		/// Creates a new instance as a copy of the current instance.
		/// </summary>
		/// <param name="context">
		/// The context to use to copy an object that references other objects and to specify whether a copy
		/// should be frozen (read only).
		/// </param>
		/// <returns>The new copy of the current instance.</returns>
		public override object Clone(CopyContext context)
		{
			return new TrueEquatorMeanEquinoxAxes(this, context);
		}

		/// <summary>
		/// Adds the object's dependencies to an enumerator.
		/// </summary>
		/// <param name="enumerator">
		/// The object being used to enumerate an object's references. The enumerator's Enumerate method should
		/// be called for each reference the object holds. If the object is used as a key in a dictionary,
		/// queue, stack, linked list or other dependency-based data structure, it should use an unfrozen <b>this</b>
		/// for the reference.  If the underyling reference is null do not enumerate the reference.
		/// </param>
		protected override void EnumerateDependenciesOfAxesDerivedObject(DependencyEnumerator enumerator)
		{
			enumerator.Enumerate(m_initialAxes);
		}

		/// <summary>
		/// Calculates by value a hash code representing the unique state of the current instance of the object. 
		/// Override if necessary to improve performance.
		/// </summary>
		/// <returns>The calculated hash code</returns>
		protected override int ComputeCurrentDefinitionHashCodeForAxesDerivedObject()
		{
			return HashCode.Combine(
				218294705,
				DefinitionalObject.GetDefinitionHashCode(m_initialAxes));
		}

		/// <summary>
		/// Gets a MotionEvaluator&lt;UnitQuaternion&gt; that can evaluate this axes for position and possibly velocity.
		/// </summary>
		/// <param name="group">The group to which the evaluator should belong.</param>
		/// <returns>A MotionEvaluator that can evaluate this axes for position and possibly velocity.</returns>
		public override AxesEvaluator GetEvaluator(EvaluatorGroup group)
		{
			if (group == null)
			{
				throw new ArgumentNullException("group");
			}

			return group.CreateEvaluator(CreateEvaluator);
		}

		private AxesEvaluator CreateEvaluator(EvaluatorGroup group)
		{
			// The initial axes become the defined-in axes of the evaluator.
			return new Evaluator(group, m_initialAxes);
		}

		/// <summary>
		/// Determines if an object of the class's type is definitionally identical to the current instance.
		/// </summary>
		/// <param name="other">The object to test.</param>
		/// <returns>
		/// <b>true</b> if <paramref name="other" /> is definitionally identical to the current instance,
		/// <b>false</b> otherwise.
		/// </returns>
		protected override bool CheckForSameDefinition(Axes other)
		{
			var another = (other as TrueEquatorMeanEquinoxAxes);
			return (another != null) && DefinitionalObject.AreSameDefinition(m_initialAxes, another.m_initialAxes);
		}

		protected override void FreezeAggregatedObjects()
		{
			// Assumes the initial axes are not null, because Freeze is called on them directly.
			m_initialAxes.Freeze();
		}

		#region Evaluator
		private sealed class Evaluator : AxesEvaluator
		{
			private Axes m_definedIn;
			private MotionEvaluator<double> m_equationOfTheEquinoxes;

			/// <summary>
			/// Gets a collection of <see cref="TimeInterval" />s that defines the intervals for which the
			/// <see cref="AxesEvaluator.DefinedInAxes"/> is valid.
			/// </summary>
			/// <value>The defined in periods.</value>
			/// <remarks>
			/// these intervals are returned in chronological order and they will not overlap.
			/// </remarks>
			public override TimeIntervalCollection<Axes> DefinedInIntervals
			{
				get
				{
					// The evaluator is always expressed in the same single axes, over all time.
					return CreateConstantDefinedIn(m_definedIn);
				}
			}

			/// <summary>
			/// Gets whether this evaluator is capable of concurrent evaluation on multiple threads. If true, the
			/// evaluator is capable of concurrent evaluation on multiple threads. If false, the evaluator must be
			/// evaluated on only one thread at a time.
			/// </summary>
			public override bool IsThreadSafe
			{
				get { return m_equationOfTheEquinoxes.IsThreadSafe; }
			}

			/// <summary>
			/// Gets whether the evaluation is time dependent or constant.  If constant, subsequent evaluations
			/// with the same evaluator can be optimized by avoiding construction of a new evaluator.
			/// </summary>
			public override bool IsTimeVarying
			{
				get { return m_equationOfTheEquinoxes.IsTimeVarying; }
			}

			/// <summary>
			/// Initializes a new instance of the <see cref="Evaluator" /> class.
			/// </summary>
			/// <param name="group">The evaluator group to which this evaluator will belong.</param>
			/// <param name="definedIn">The axes used to define this evaluator.</param>
			public Evaluator(EvaluatorGroup group, Axes definedIn)
			{
				// The equation of the equinoxes model is read from the current context when the
				// evaluator is built. A later change to the context does not affect an evaluator
				// that already exists.
				m_equationOfTheEquinoxes = CentralBodiesFacet.GetFromContext().Earth.EquationOfEquinoxes.GetEquationOfTheEquinoxesEvaluator(group);
				m_definedIn = definedIn;
			}

			/// <summary>
			/// Creates a new instance as a copy of an existing instance.
			/// </summary>
			/// <param name="existingInstance">The instance to use to initialize the new instance.</param>
			/// <param name="context">The copy context to use.</param>
			private Evaluator(Evaluator existingInstance, CopyContext context)
            : base(existingInstance, context)
			{
				m_definedIn = context.UpdateReference(existingInstance.m_definedIn);
				// The equation of the equinoxes evaluator is remapped through the copy context
				// just below.
				m_equationOfTheEquinoxes = existingInstance.m_equationOfTheEquinoxes;
				UpdateEvaluatorReferences(context);
			}

			/// <summary>
			/// Updates each reference of the object with its replacement instance from a <see cref="CopyContext" />.
			/// </summary>
			public override void UpdateEvaluatorReferences(CopyContext context)
			{
				m_equationOfTheEquinoxes = context.UpdateReference(m_equationOfTheEquinoxes);
			}

			/// <summary>Evaluates the axes for the given time.</summary>
			/// <param name="date">The time to evaluate.</param>
			/// <returns>A <see cref="UnitQuaternion"/> or instance derived from <see cref="UnitQuaternion"/>, the value of which
			/// represents this attitude at the specified time.</returns>
			public override UnitQuaternion Evaluate(JulianDate date)
			{
				// Rotate about the Z axis by the negative equation of the equinoxes.
				double eoe = m_equationOfTheEquinoxes.Evaluate(date);
				// A negative angle because the rotation goes from the initial axes into these
				// axes.
				var rotation = new ElementaryRotation(AxisIndicator.Z, -eoe);
				return new UnitQuaternion(rotation);
			}

			/// <summary>Evaluates the axes for the given time.</summary>
			/// <param name="x">The time to evaluate.</param>
			/// <param name="order">The order.</param>
			/// <returns>A <see cref="UnitQuaternion"/> or instance derived from <see cref="UnitQuaternion"/>, the value of which
			/// represents this attitude at the specified time.</returns>
			/// <remarks>The order of 0 returns the position, while the order of 1 returns
			/// the position and the velocity. So, the Order is 1 less than the actual array size.</remarks>
			public override Motion<UnitQuaternion, Cartesian> Evaluate(
				JulianDate x,
				int order)
			{
                // Rotate about the Z axis by the negative equation of the equinoxes.
			    double eoe = m_equationOfTheEquinoxes.Evaluate(x);
				var rotation = new ElementaryRotation(AxisIndicator.Z, -eoe);
                // Rate terms are not computed. The requested number of derivative slots is filled
                // with default Cartesian values, so callers receive the length they asked for.
                if (order > 0)
                {
                    // A coarse approximation
                    var velocities = new Cartesian[order];
                    return new Motion<UnitQuaternion, Cartesian>(new UnitQuaternion(rotation), velocities);
                }
				return new Motion<UnitQuaternion, Cartesian>(new UnitQuaternion(rotation), new Cartesian[0]);
			}

			/// <summary>
			/// Creates a new instance as a copy of the current instance.
			/// </summary>
			/// <param name="context">The context to use to copy an object that references other objects and to specify whether a copy
			/// should be frozen (read only).</param>
			/// <returns>The new copy of the current instance.</returns>
			public override object Clone(CopyContext context)
			{
				return new Evaluator(this, context);
			}

			/// <summary>
			/// Disposes the equation of the equinoxes evaluator when disposing explicitly.
			/// </summary>
			/// <param name="disposing">Whether or not the object is explicitly disposing.</param>
			protected override void Dispose(bool disposing)
			{
				// The equation of the equinoxes evaluator is owned here and released with this
				// evaluator.
				if (disposing && m_equationOfTheEquinoxes != null)
				{
					m_equationOfTheEquinoxes.Dispose();
				}
			}

			/// <summary>
			/// Retrieves the collection of <see cref="TimeInterval" /> instances for which this evaluator is valid
			/// within the range defined by the specified period of time.
			/// </summary>
			/// <param name="consideredIntervals">The period of time to examine when searching for availability intervals.</param>
			/// <returns>The list of intervals for which this evaluator is available.</returns>
			public override TimeIntervalCollection GetAvailabilityIntervals(TimeIntervalCollection consideredIntervals)
			{
				// The axes are always available.
				return TimeIntervalCollection.Infinite;
			}

			/// <summary>Determines whether this evaluator is available at the given time.</summary>
			/// <param name="date">The time to check.</param>
			/// <returns><c>true</c> if is available for a point in time; otherwise, <c>false</c>.</returns>
			public override bool IsAvailable(JulianDate date)
			{
				// This matches GetAvailabilityIntervals. Availability of the underlying equation
				// of the equinoxes is not checked.
				return true;
			}
		}
		#endregion
	}
}
