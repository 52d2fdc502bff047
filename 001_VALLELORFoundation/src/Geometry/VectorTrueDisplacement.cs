using System;
using VALLELOR.Foundation.Coordinates;
using VALLELOR.Foundation.Infrastructure;
using VALLELOR.Foundation.Time;

namespace VALLELOR.Foundation.Geometry
{
	/// <summary>
	/// Represents a displacement vector in the orientation of its parent reference frame. 
	/// Also known as a true vector, this vector definition 
	/// always has the same orientation as its parent reference frame. 
	/// </summary>
	public class VectorTrueDisplacement : VectorDisplacement
	{
	#region Constructors

		/// <summary>
		/// Creates an instance of this class.
		/// </summary>
		public VectorTrueDisplacement()
		{
			// Nothing to do.
		}

		/// <summary>
		/// Creates an instance of this class and initializes the <see cref="VectorDisplacement.InitialPoint"/>
		/// and <see cref="VectorDisplacement.FinalPoint"/> properties.
		/// </summary>
		/// <param name="initialPoint">The <see cref="VectorDisplacement.InitialPoint"/>.</param>
		/// <param name="finalPoint">The <see cref="VectorDisplacement.FinalPoint"/>.</param>
		public VectorTrueDisplacement(Point initialPoint, Point finalPoint)
			: base(initialPoint, finalPoint)
		{
			// Nothing to do.
		}

	#endregion

	#region Cloning

		/// <summary>
		/// Initializes a new instance of this type by copying the values of an existing instance.
		/// </summary>
		/// <param name="existingInstance">The instance to clone.</param>
		/// <param name="context">The <see cref="CopyContext"/> to use during this operation.</param>
		protected VectorTrueDisplacement(VectorTrueDisplacement existingInstance, CopyContext context)
			: base(existingInstance, context)
		{
			// Nothing to do.
		}

		/// <summary>
		/// Creates a new object that is a copy of the current instance.
		/// </summary>
		/// <param name="context">The object that describes the context of this copy operation.</param>
		/// <returns>A new object that is a copy of this instance.</returns>
		public override object Clone(CopyContext context)
		{
			// The copy constructor preserves this derived type, so a clone is never just the base
			// type.
			return new VectorTrueDisplacement(this, context);
		}

	#endregion Cloning

	#region Dependency Overrides

		/// <summary>
		///  When overridden in a derived class, enumerates all input dependencies 
		///  with respect to the current property values of the given object.
		/// </summary>
		/// <param name="enumerator">
		/// This dependency enumerator's <see cref="DependencyEnumerator.Enumerate"/> method 
		/// will be called for each dependency that is found.
		/// </param>
		protected override void EnumerateDependenciesOfVectorDisplacementDerivedObject(DependencyEnumerator enumerator)
		{
			// Nothing to do.
		}

	#endregion

	#region Definition Overrides

		/// <summary>
		/// Computes a value that uniquely identifies the math definition of this object.
		/// Differing values for this object indicate that this object's math definition 
		/// has changed, and since anything that uses this object depends on its math definition, 
		/// also indicates that anything that uses this object may need to be updated to reflect the change definition.
		/// A default implementation is provided by the <see cref="Object"/> class which returns change values out of this object's
		/// control, so overriding this method to be more accurate can greatly increase the value of this method.
		/// </summary>
		/// <returns>A value that uniquely identifies the math definition of this object.</returns>
		protected override int ComputeCurrentDefinitionHashCodeForVectorDisplacementDerivedObject()
		{
			// A fixed value is returned because this type adds no definition state of its own, so
			// every instance contributes the same value.
			return 1606175564;
		}

		/// <summary>
		/// Returns <b>true</b> if the math definition of this instance is the same as that of 
		/// another instance. It is a non-reference-based comparison of two objects that 
		/// are both instances of the same derived type.
		/// </summary>
		/// <param name="other">The other object to compare against.  It will be of an identical type as this instance.</param>
		/// <returns><b>true</b> if that object is math identical to this one.  <b>false</b> if they aren't.</returns>
		protected override bool CheckForSameDefinition(VectorDisplacement other)
		{
			VectorTrueDisplacement casted = other as VectorTrueDisplacement;
			// Any other instance of this type counts as the same definition, because this type
			// holds no fields to compare.
			return casted != null;
		}
	#endregion

	#region EvaluatorGroup Creation

		/// <summary>
		/// Get the evaluator for this object within the provided evaluator group.
		/// The evaluator group optimizes the runtime performance of the evaluator
		/// and ensures that the complete simulation is mathematically coherent.
		/// </summary>
		/// <param name="group">The evaluator group to use to construct the evaluator.</param>
		/// <returns>A vector evaluator.</returns>
		public override VectorEvaluator GetEvaluator(EvaluatorGroup group)
		{
			if (group == null)
				throw new ArgumentNullException("group");

			// The group is the one that invokes CreateEvaluator, passing itself as the argument.
			return group.CreateEvaluator<VectorEvaluator>(CreateEvaluator);
		}

		private VectorEvaluator CreateEvaluator(EvaluatorGroup group)
		{
			// The points are checked here rather than in the constructor so that they may be
			// assigned after construction.
			if (InitialPoint == null)
				throw new PropertyInvalidException("InitialPoint", PropertyInvalidException.PropertyCannotBeNull);
			if (FinalPoint == null)
				throw new PropertyInvalidException("FinalPoint", PropertyInvalidException.PropertyCannotBeNull);

			PointEvaluator initialPointEvaluator = InitialPoint.GetEvaluator(group);
			// The final point is observed in the initial point's frame so that both positions
			// share one frame before they are subtracted. This is what keeps the result in the
			// initial point's orientation. Subtracting raw positions from different frames would
			// mix axes.
			PointEvaluator finalPointEvaluator = GeometryTransformer.Advanced.ObservePointInOtherPointsFrame(FinalPoint, InitialPoint, group);

			return new Evaluator(initialPointEvaluator, finalPointEvaluator);
		}

		private sealed class Evaluator : VectorEvaluator
		{
			private PointEvaluator m_initialPointEvaluator;
			private PointEvaluator m_finalPointEvaluator;

			//---------------------------------------------------------------------
			#region EvaluatorGroup

			/// <summary>
			/// Gets the intervals over which this evaluator's <see cref="Axes"/> is defined.
			/// </summary>
			/// <value>The intervals over which this evaluator's <see cref="Axes"/> is defined.</value>
			public override TimeIntervalCollection<Axes> DefinedInIntervals
			{
				get
				{
					TimeIntervalCollection<Axes> intervalCollection = new TimeIntervalCollection<Axes>();
					foreach (TimeInterval<ReferenceFrame> interval in m_initialPointEvaluator.DefinedInIntervals)
					{
						ReferenceFrame definedData = interval.Data;
						// Only the axes of the initial point's frame are kept, because the vector
						// has no origin. The intervals follow the initial point alone, since the
						// final point was already transformed into that frame.
						intervalCollection.Add(interval.ChangeData(definedData.Axes));
					}

					return intervalCollection;
				}
			}

			/// <summary>
			/// Gets if this evaluator and all evaluators it depends on are thread-safe and can 
			/// be evaluated on any thread.
			/// </summary>
			/// <value><b>true</b> if it is thread safe, otherwise <b>false</b>.</value>
			public override bool IsThreadSafe
			{
				// The evaluator is thread-safe only if both point evaluators are.
				get { return m_initialPointEvaluator.IsThreadSafe && m_finalPointEvaluator.IsThreadSafe; }
			}

			/// <summary>
			/// Gets if this evaluator depends on the simulation time being set before this evaluator is evaluated
			/// for the evaluator to work properly. If this value is false, the evaluator 
			/// added as it is guaranteed to be constant.
			/// </summary>
			/// <value><b>true</b> if the evaluator is varies according to time, otherwise <b>false</b>.</value>
			public override bool IsTimeVarying
			{
				// The evaluator varies with time if either point does.
				get { return m_initialPointEvaluator.IsTimeVarying || m_finalPointEvaluator.IsTimeVarying; }
			}
			#endregion

			#region Constructor/Destructor
			public Evaluator(PointEvaluator initialPointEvaluator, PointEvaluator finalPointEvaluator)
			{
				m_initialPointEvaluator = initialPointEvaluator;
				m_finalPointEvaluator = finalPointEvaluator;
			}

			private Evaluator(Evaluator existingInstance, CopyContext context)
				: base(existingInstance, context)
			{
				m_initialPointEvaluator = existingInstance.m_initialPointEvaluator;
				m_finalPointEvaluator = existingInstance.m_finalPointEvaluator;
				// Shared references are copied first and then remapped through the context, so the
				// clone points at the copied point evaluators wherever the context maps them.
				UpdateEvaluatorReferences(context);
			}

		    #region Cloning

			/// <summary>
			/// Updates all the evaluator reference types within this evaluator to the new values 
			/// from the provided context.
			/// </summary>
			/// <param name="context">
			/// The context to use when updating all the evaluator references.  It will contain a 
			/// dictionary of old to new mappings.
			/// </param>
			public override void UpdateEvaluatorReferences(CopyContext context)
			{
				m_initialPointEvaluator = context.UpdateReference(m_initialPointEvaluator);
				m_finalPointEvaluator = context.UpdateReference(m_finalPointEvaluator);		
			}

			/// <summary>
			/// Creates a new object that is a copy of the current instance.
			/// </summary>
			/// <param name="context">The object that describes the context of this copy operation.</param>
			/// <returns>A new object that is a copy of this instance.</returns>
			public override object Clone(CopyContext context)
			{
				return new Evaluator(this, context);
			}

            #endregion

			protected override void Dispose(bool disposing)
			{
				if (disposing)
				{
					// Either evaluator may be null, so each one is checked before it is disposed.
					if (m_initialPointEvaluator != null)
						m_initialPointEvaluator.Dispose();
					if (m_finalPointEvaluator != null)
						m_finalPointEvaluator.Dispose();
				}
			}
			#endregion

			/// <summary>
			/// Gets the value of the vector in its parent's frame.
			/// </summary>
			/// <param name="date">The date the vector is to be evaluated.</param>
			/// <returns>The value of the vector at the given time.</returns>
			public override Cartesian Evaluate(JulianDate date)
			{
				Cartesian finalPosition = m_finalPointEvaluator.Evaluate(date);
				Cartesian initialPosition = m_initialPointEvaluator.Evaluate(date);
				// The vector runs from the initial point to the final point. For example, initial
				// (1, 0, 0) and final (4, 2, 0) give (3, 2, 0).
				return finalPosition - initialPosition;
			}

			[CSToJavaLeaveValueTypeArrayContentsUninitialized]
			public override Motion<Cartesian> Evaluate(JulianDate date, int order)
			{
				Motion<Cartesian> finalPointMotion = m_finalPointEvaluator.Evaluate(date, order);
				Motion<Cartesian> initialPointMotion = m_initialPointEvaluator.Evaluate(date, order);

				// ensure we selected the lower of the 2 because if the actual P2 evaluator returned less data than the P1
				// so we need to fake it for the P1 by making it return the same amount of data
				order = Math.Min(order, finalPointMotion.Order);
				// Clamp the order to the lower of the requested order and both returned orders so
				// the loop never indexes past either Motion. For example, if order 2 is requested,
				// the final point returns order 1 and the initial point returns order 2, the
				// result holds 2 values.
				order = Math.Min(order, initialPointMotion.Order);

				// Index 0 is the position difference and each higher index is the next derivative,
				// so order n needs n + 1 entries.
				Cartesian[] values = new Cartesian[order + 1];
				for (int i = 0; i <= order; ++i)
					values[i] = finalPointMotion[i] - initialPointMotion[i];

				return new Motion<Cartesian>(values);
			}

			/// <summary>
			/// Determines if this vector is available at the provided time.
			/// </summary>
			/// <param name="date">The date the vector is to be evaluated.</param>
			/// <returns><b>true</b> if the vector is available, otherwise <b>false</b>.</returns>
			public override bool IsAvailable(JulianDate date)
			{
				// A value needs both positions, so both point evaluators must be available at the
				// date.
				return m_finalPointEvaluator.IsAvailable(date) && m_initialPointEvaluator.IsAvailable(date);
			}

			/// <summary>
			/// Returns a collection of time intervals describing when the vector will be available.
			/// </summary>
			/// <param name="consideredIntervals">The time intervals to consider.</param>
			/// <returns>The intervals within those provided that the vector defined.</returns>
			public override TimeIntervalCollection GetAvailabilityIntervals(TimeIntervalCollection consideredIntervals)
			{
				// The vector is available only where both points are available within the
				// considered intervals.
				return m_initialPointEvaluator.GetAvailabilityIntervals(consideredIntervals).Intersect(
					m_finalPointEvaluator.GetAvailabilityIntervals(consideredIntervals));
			}

		}

	#endregion
	}
}
