using System;
using VALLELOR.Foundation.Coordinates;
using VALLELOR.Foundation.Infrastructure;
using VALLELOR.Foundation.Time;

namespace VALLELOR.Foundation.Geometry
{
	/// <summary>
	/// Represents an observed 3D vector relative to another vector's axes.
	/// </summary>
	public class VectorInVectorsAxes : Vector
	{
		/// <summary>
		/// Both references may stay null until an evaluator is requested, and null is rejected only
		/// at that point.
		/// </summary>
		private Vector m_vector;
		private Vector m_axesOwner;

		/// <summary>
		/// Gets/sets the vector to rotate [v].
		/// </summary>
		/// <exception cref="PropertyInvalidException">(deferred) <paramref name="value" /> is null.</exception>
		/// <exception cref="ObjectIsFrozenException">Attempting to set when <see cref="ObjectBase.IsFrozen">IsFrozen</see> is True.</exception>
		public Vector ObservedVector
		{
			get
			{ return m_vector; }
			set
			{
				ThrowIfFrozen();
				m_vector = value;
			}
		}

		/// <summary>
		/// Gets/sets the vector that has the axes to be observed from [a].
		/// </summary>
		/// <exception cref="PropertyInvalidException">(deferred) <paramref name="value" /> is null.</exception>
		/// <exception cref="ObjectIsFrozenException">Attempting to set when <see cref="ObjectBase.IsFrozen">IsFrozen</see> is True.</exception>
		public Vector AxesOwner
		{
			get
			{ return m_axesOwner; }
			set
			{
				ThrowIfFrozen();
				m_axesOwner = value;
			}
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		public VectorInVectorsAxes()
		{
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="observedVector">The vector whose motion is being observed.</param>
		/// <param name="axesOwner">The vector who's axes are being used to observe the <paramref name="observedVector"/>.</param>
		public VectorInVectorsAxes(Vector observedVector, Vector axesOwner)
		{
			// Assigns the fields directly, so the constructor neither checks freezing nor rejects
			// null.
			m_axesOwner = axesOwner;
			m_vector = observedVector;
		}

		#region ICloneable Implementation
		/// <summary>
		/// Constructor for Clone
		/// </summary>
		/// <param name="existingInstance">The existing instance to copy.</param>
		/// <param name="context">The copy context to use when updating references in the copy.</param>
		/// <exception cref="ArgumentNullException">
		/// <paramref name="existingInstance"/> is null.
		/// </exception>
		/// <exception cref="ArgumentNullException">
		/// <paramref name="context"/> is null.
		/// </exception>
		protected VectorInVectorsAxes(VectorInVectorsAxes existingInstance,
			CopyContext context)
			: base(existingInstance, context)
		{
			// Both references are mapped through the context rather than copied here.
			m_axesOwner = context.UpdateReference(existingInstance.m_axesOwner);
			m_vector = context.UpdateReference(existingInstance.m_vector);
		}

		/// <summary>
		/// Create and return a copy of the current instance
		/// </summary>
		/// <returns>A new instance with properties that are equal to the current instance's properties.</returns>
		public override object Clone(CopyContext context)
		{
			return new VectorInVectorsAxes(this, context);
		}
		#endregion ICloneable Implementation

		/// <summary>
		/// Causes a graph of dependencies to be enumerated.
		/// </summary>
		/// <param name="enumerator">The dependency enumerator.</param>
		/// <exception cref="ArgumentNullException"><paramref name="enumerator"/> is null.</exception>
		protected override void EnumerateDependenciesOfVectorDerivedObject(DependencyEnumerator enumerator)
		{
			enumerator.Enumerate(m_axesOwner);
			enumerator.Enumerate(m_vector);
		}

		/// <summary>
		/// Gets a hash code representing the current definition of the object.
		/// </summary>
		/// <remarks>Since this object is composed of other definitional objects, these objects' hash
		/// codes can be combined to compute this object's hash code.</remarks>
		/// <returns>Integer hash code</returns>
		protected override int ComputeCurrentDefinitionHashCodeForVectorDerivedObject()
		{
			return HashCode.Combine(0x0B4537CB, // randomly-generated constant
				DefinitionalObject.GetDefinitionHashCode(m_axesOwner),
				DefinitionalObject.GetDefinitionHashCode(m_vector));
		}

		/// <summary>
		/// Returns a value indicating whether the current instance is the same definition as the specified instance.
		/// </summary>
		/// <param name="other">The instance to compare.</param>
		/// <returns>true if both instances have the same definition, otherwise false.</returns>
		protected override bool CheckForSameDefinition(Vector other)
		{
			VectorInVectorsAxes o = other as VectorInVectorsAxes;
			return (null != o)
				&& DefinitionalObject.AreSameDefinition(m_vector, o.m_vector)
				&& DefinitionalObject.AreSameDefinition(m_axesOwner, o.m_axesOwner);
		}

		/// <summary>
		/// Returns an object that can evaluate this object at the requested times.
		/// </summary>
		/// <returns>An object that can evaluate this object at the requested times.</returns>
		/// <exception cref="ArgumentNullException">
		/// group is null.
		/// </exception>
		public override VectorEvaluator GetEvaluator(EvaluatorGroup group)
		{
			if (group == null)
				throw new ArgumentNullException("group");

			return group.CreateEvaluator(CreateEvaluator);
		}

		private VectorEvaluator CreateEvaluator(EvaluatorGroup group)
		{
			// Null checks happen here rather than in the setters, so an invalid definition is
			// reported only when an evaluator is requested.
			if (m_axesOwner == null)
				throw new PropertyInvalidException("AxesOwner", PropertyInvalidException.PropertyCannotBeNull);

			if (m_vector == null)
				throw new PropertyInvalidException("ObservedVector", PropertyInvalidException.PropertyCannotBeNull);

			Vector owner = m_axesOwner;
			Vector observed = GeometryTransformer.Advanced.Unwrap(m_vector);

			// The owner's evaluator is needed only for its DefinedInIntervals, which give the axes
			// over each time span. ForgetDependency keeps the group from tracking it as a
			// dependency of the result.
			VectorEvaluator ownerEvaluator = owner.GetEvaluator(group);
			group.ForgetDependency(ownerEvaluator);
			TimeIntervalCollection<Axes> ownerDefinedIn = ownerEvaluator.DefinedInIntervals;

			// With a single interval the same axes apply throughout, so one VectorInAxes evaluator
			// serves directly and no per-date interval lookup is needed.
			if (ownerDefinedIn.Count == 1)
			{
				Axes axes = ownerDefinedIn[0].Data;
				Vector consolidated = new VectorInAxes(observed, axes);
				return consolidated.GetEvaluator(group);
			}

			// Otherwise each interval gets its own evaluator in that interval's axes.
			return new Evaluator(group, observed, ownerDefinedIn);
		}

		/// <summary>
		/// A piecewise evaluator: for each owner interval, it evaluates the observed vector in that
		/// interval's axes. m_definedIn and m_evaluators hold the same intervals in the same order.
		/// </summary>
		private sealed class Evaluator : VectorEvaluator
		{
			private TimeIntervalCollection<VectorEvaluator> m_evaluators;
			private TimeIntervalCollection<Axes> m_definedIn;

			public override TimeIntervalCollection<Axes> DefinedInIntervals { get { return m_definedIn; } }

			/// <summary>
			/// Gets whether the methods of this instance is thread safe.
			/// </summary>
			public override bool IsThreadSafe
			{
				// Thread safety and time variation are delegated to the per-interval evaluators.
				get { return EvaluatorHelper.EvaluatorCollectionIsThreadSafe(m_evaluators); }
			}

			/// <summary>
			/// Determines whether the evaluator is not returning a fixed value for all dates.
			/// </summary>
			/// <value>
			/// <c>true</c> if the evaluator does not always return a constant value; otherwise, <c>false</c>.
			/// </value>
			public override bool IsTimeVarying
			{
				get { return EvaluatorHelper.TimeIntervalCollectionIsTimeVarying(m_evaluators); }
			}

			public Evaluator(EvaluatorGroup group, Vector vector, TimeIntervalCollection<Axes> ownerDefinedIn)
			{
				m_definedIn = new TimeIntervalCollection<Axes>();
				m_evaluators = new TimeIntervalCollection<VectorEvaluator>();
				foreach (TimeInterval<Axes> interval in ownerDefinedIn)
				{
					Axes axes = interval.Data;
					Vector vi = new VectorInAxes(vector, axes);
					m_definedIn.Add(interval);
					m_evaluators.Add(interval.ChangeData(vi.GetEvaluator(group)));
				}
			}

			#region ICloneable Implementation
			/// <summary>
			/// Constructor for Clone
			/// </summary>
			/// <param name="existingInstance">The existing instance to copy.</param>
			/// <param name="context">The context to use for copying</param>
			/// <exception cref="ArgumentNullException">
			/// <paramref name="existingInstance"/> is null.
			/// </exception>
			/// <exception cref="ArgumentNullException">
			/// <paramref name="context"/> is null.
			/// </exception>
			private Evaluator(
				Evaluator existingInstance,
				CopyContext context)
				: base(existingInstance, context)
			{
				// The axes are remapped through the context, while the interval bounds are kept.
				m_definedIn = new TimeIntervalCollection<Axes>();
				foreach (TimeInterval<Axes> interval in existingInstance.m_definedIn)
				{
					m_definedIn.Add(interval.ChangeData(context.UpdateReference(interval.Data)));
				}
				// Briefly shares the original collection. UpdateEvaluatorReferences then replaces
				// it with a new one, so the copy does not keep the original's collection.
				m_evaluators = existingInstance.m_evaluators;
				UpdateEvaluatorReferences(context);
			}

			/// <summary>
			/// Updates the references within the evaluator object to use the evaluators specified by the context.
			/// </summary>
			/// <param name="context">The context to use for resolving references.</param>
			public override void UpdateEvaluatorReferences(CopyContext context)
			{
				// Builds a new collection instead of editing in place, so other instances holding
				// the old collection are unaffected.
				TimeIntervalCollection<VectorEvaluator> newEvaluators = new TimeIntervalCollection<VectorEvaluator>();
				foreach (TimeInterval<VectorEvaluator> interval in m_evaluators)
					newEvaluators.Add(interval.ChangeData(context.UpdateReference(interval.Data)));
				m_evaluators = newEvaluators;
			}

			/// <summary>
			/// Create and return a copy of the current instance
			/// </summary>
			/// <param name="context">The context to use for copying</param>
			/// <returns>A new instance with properties that are equal to the current instance's properties.</returns>
			public override object Clone(CopyContext context)
			{
				return new Evaluator(this, context);
			}
			#endregion

			/// <summary>
			/// Evaluates the object at the specified time and returns the result.
			/// </summary>
			/// <param name="date">The julian date for the evaluation.</param>
			/// <returns>The result of the evaluation.</returns>
			/// <exception cref="ErrorCodeOutOfRangeException">
			/// The date parameter is before the <see cref="DefinedInIntervals">start time</see>
			/// or after the <see cref="DefinedInIntervals">end time</see>.
			/// </exception>
			public override Cartesian Evaluate(JulianDate date)
			{
				// The evaluator for the interval containing the date answers. Dates in different
				// intervals are evaluated in different axes.
				TimeInterval<VectorEvaluator> interval = m_evaluators.FindIntervalContainingDate(date);
				VectorEvaluator vi = interval.Data;
				return vi.Evaluate(date);
			}

			/// <summary>
			/// Evaluates the object at an order of the derivative at the specified date and returns an arrow representing the fixed axes offset from some observed date.
			/// </summary>
			/// <param name="x">The julian date for the evaluation.</param>
			/// <param name="order">The order of the motion which will be evaluated.</param>
			/// <returns>The value of the vector at the specified date, and the specified derivative motion.</returns>
			/// <exception cref="ErrorCodeOutOfRangeException">
			/// The date parameter is before the <see cref="DefinedInIntervals">start time</see>
			/// or after the <see cref="DefinedInIntervals">end time</see>.
			/// </exception>
			/// <exception cref="ArgumentOutOfRangeException"><paramref name="order"/> is less than zero.</exception>
			public override Motion<Cartesian> Evaluate(JulianDate x, int order)
			{
				TimeInterval<VectorEvaluator> interval = m_evaluators.FindIntervalContainingDate(x);
				VectorEvaluator vi = interval.Data;
				return vi.Evaluate(x, order);
			}

			/// <summary>
			/// Releases the evaluators for each interval.
			/// </summary>
			/// <param name="disposing">true if called from Dispose; false if called from a finalizer.</param>
			protected override void Dispose(bool disposing)
			{
				// The per-interval evaluators are disposed only on explicit Dispose, since this
				// instance owns them.
				if (disposing)
				{
					foreach (TimeInterval<VectorEvaluator> interval in m_evaluators)
					{
						VectorEvaluator vi = interval.Data;
						vi.Dispose();
					}
				}
			}

			/// <summary>
			/// Find the intervals over which the evaluator provides valid output.
			/// </summary>
			/// <param name="consideredIntervals">The intervals under consideration.</param>
			/// <returns>The intervals over which valid positions can be computed.</returns>
			/// <remarks>For evaluators that compute positions beyond the range they are defined in.</remarks>
			public override TimeIntervalCollection GetAvailabilityIntervals(TimeIntervalCollection consideredIntervals)
			{
				TimeIntervalCollection availability = new TimeIntervalCollection();
				foreach (TimeInterval<VectorEvaluator> interval in m_evaluators)
				{
					VectorEvaluator vi = interval.Data;
					// Each evaluator's availability is clipped to its own interval before merging,
					// so one interval's evaluator never vouches for dates another interval covers.
					TimeIntervalCollection myIntervals = vi.GetAvailabilityIntervals(consideredIntervals).Intersect(interval.RemoveData());
					availability.Add(myIntervals);
				}
				return availability;
			}

			/// <summary>
			/// Finds a value indicating whether the evaluator can produce a valid result for the
			/// given date.
			/// </summary>
			/// <param name="date">The date to check for validity.</param>
			/// <returns>True if the evaluator can give a valid result for the given date; otherwise, false.</returns>
			/// <remarks>The evaluator may or may not actually attempt the evaluation to determine the validity.
			/// For evaluators that can compute values outside the coverage of its defining data, this method
			/// may not use the defined in intervals to determine validity, but instead perform the evaluation
			/// and return whether or not the data is really valid.</remarks>
			public override bool IsAvailable(JulianDate date)
			{
				TimeInterval<VectorEvaluator> interval = m_evaluators.FindIntervalContainingDate(date);
				// A date outside every interval is reported as unavailable rather than throwing.
				if (null == interval)
					return false;
				VectorEvaluator vi = interval.Data;
				return vi.IsAvailable(date);
			}
		}
	}
}
