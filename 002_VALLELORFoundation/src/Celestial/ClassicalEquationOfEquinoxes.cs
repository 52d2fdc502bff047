using System;
using VALLELOR.Foundation.Geometry;
using VALLELOR.Foundation.Infrastructure;
using VALLELOR.Foundation.Time;

namespace VALLELOR.Foundation.Celestial
{
	/// <summary>
	/// Defines the classical equation of the equinoxes for the Earth.
	/// </summary>
	/// <remarks>
	/// This equation originates from the 1976 IAU precession model that is used in all IAU models prior to 2000.  If a
	/// precession model derived from the 1976 theory is to be used then this equation should also be used.  Otherwise,
	/// the <see cref="G:CioLocatorEquationOfTheOrigin"/> should likely be used.
	///
	/// The classical equation of the equinoxes, also known as the equation of the equinoxes in right ascension (EERA), is
	/// defined by: <code>EERA = Δψ cos(εm + Δε)</code>
	/// <para>
	/// To calculated the classical equation of the equinoxes and its associated derivative this class must access the 
	/// <see cref="EarthCentralBody.PrecessionModel" />, <see cref="EarthCentralBody.NutationModel" /> and <see cref="EarthCentralBody.FundamentalArgumentsProvider" /> properties.
	/// </para>
	/// <para>
	/// Reference:
	/// Class 2 and Class 3 as defined in:  Seidelmann, P. Kenneth (editor), "Explanatory Supplement to the Astronomical
	/// Almanac, Revised Edition", University Science Books (U. S. Naval Observatory), 2006, ISBN 1891389459, Section 3.322.
	/// </para>
	/// </remarks>
	public class ClassicalEquationOfEquinoxes : EquationOfEquinoxes
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="ClassicalEquationOfEquinoxes" /> class.
		/// </summary>
		public ClassicalEquationOfEquinoxes()
		{
		}

		/// <summary>
		/// Creates a new instance as a copy of an existing instance.
		/// </summary>
		/// <param name="existingInstance">The instance to use to initialize the new instance.</param>
		/// <param name="context">The copy context to use.</param>
		protected ClassicalEquationOfEquinoxes(ClassicalEquationOfEquinoxes existingInstance, CopyContext context)
			: base(existingInstance, context)
		{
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
			return new ClassicalEquationOfEquinoxes(this, context);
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
		protected override void EnumerateDependenciesOfEquationOfEquinoxesDerivedObject(DependencyEnumerator enumerator)
		{
		}

		/// <summary>
		/// Calculates a hash code for the current definitional state of the object.
		/// </summary>
		/// <returns>The hash code for the current definitional state of the object.</returns>
		protected override int ComputeCurrentDefinitionHashCodeForEquationOfEquinoxesDerivedObject()
		{
			// There is no configurable state, so all instances share one hash. This is consistent
			// with the type-only comparison below.
			return 126041509;
		}

		/// <summary>
		/// Determines if an object of the class's type is definitionally identical to the current instance.
		/// </summary>
		/// <param name="other">The object to test.</param>
		/// <returns>
		/// <b>true</b> if <paramref name="other" /> is definitionally identical to the current instance,
		/// <b>false</b> otherwise.
		/// </returns>
		protected override bool CheckForSameDefinition(EquationOfEquinoxes other)
		{
			return other is ClassicalEquationOfEquinoxes;
		}

		/// <summary>
		/// Gets an evaluator that can be used to evaluate the equation of the equinoxes for a given time.
		/// </summary>
		/// <param name="group">The evaluator group to add the evaluator to.</param>
		/// <returns>An evaluator that computes the equation of the equinoxes in radians for a time.</returns>
		public override MotionEvaluator<double> GetEquationOfTheEquinoxesEvaluator(EvaluatorGroup group)
		{
			if (group == null)
			{
				throw new ArgumentNullException(nameof(group));
			}

			return group.CreateEvaluator(CreateEquationOfTheEquinoxesEvaluator);
		}

		/// <summary>
		/// The nutation and precession models are read from the current context when the evaluator
		/// is built. They are created in the same group so that copies and disposal stay
		/// consistent.
		/// </summary>
		private MotionEvaluator<double> CreateEquationOfTheEquinoxesEvaluator(EvaluatorGroup group)
		{
			MotionEvaluator<Nutation> nutationEvaluator = CentralBodiesFacet.GetFromContext().Earth.NutationModel.GetEvaluator(group);
			MotionEvaluator<Precession> precessionEvaluator = CentralBodiesFacet.GetFromContext().Earth.PrecessionModel.GetEvaluator(group);
			return new EquationOfTheEquinoxesEvaluator(nutationEvaluator, precessionEvaluator);
		}

		/// <summary>
		/// Owns the nutation and precession evaluators and disposes them together with itself.
		/// </summary>
		private sealed class EquationOfTheEquinoxesEvaluator : MotionEvaluator<double>
		{
			private MotionEvaluator<Nutation> m_nutationEvaluator;
			private MotionEvaluator<Precession> m_precessionEvaluator;

			/// <summary>
			/// Gets whether this evaluator is capable of concurrent evaluation on multiple threads.
			/// </summary>
			public override bool IsThreadSafe
			{
				// The evaluator is thread-safe only if both inner evaluators are.
				get { return m_nutationEvaluator.IsThreadSafe && m_precessionEvaluator.IsThreadSafe; }
			}

			/// <summary>
			/// Gets whether the evaluation is time dependent or constant.  If constant, subsequent evaluations
			/// with the same evaluator can be optimized by avoiding construction of a new evaluator.
			/// </summary>
			public override bool IsTimeVarying
			{
				// The result is time-varying if either inner evaluator is.
				get { return m_nutationEvaluator.IsTimeVarying || m_precessionEvaluator.IsTimeVarying; }
			}

			/// <summary>
			/// Initializes a new instance of the EquationOfTheEquinoxesEvaluator class. 
			/// </summary>
			/// <param name="nutationEvaluator">The nutation evaluator.</param>
			/// <param name="precessionEvaluator">The precession evaluator.</param>
			public EquationOfTheEquinoxesEvaluator(MotionEvaluator<Nutation> nutationEvaluator, MotionEvaluator<Precession> precessionEvaluator)
			{
				m_nutationEvaluator = nutationEvaluator;
				m_precessionEvaluator = precessionEvaluator;
			}

			/// <summary>
			/// Creates a new instance as a copy of an existing instance.
			/// </summary>
			/// <param name="existingInstance">The instance to use to initialize the new instance.</param>
			/// <param name="context">The copy context to use.</param>
			public EquationOfTheEquinoxesEvaluator(EquationOfTheEquinoxesEvaluator existingInstance, CopyContext context)
				: base(existingInstance, context)
			{
				m_nutationEvaluator = existingInstance.m_nutationEvaluator;
				m_precessionEvaluator = existingInstance.m_precessionEvaluator;
				// Remaps both inner evaluators through the copy context, so a copy never shares
				// them with the original.
				UpdateEvaluatorReferences(context);
			}

			/// <summary>
			/// Updates each reference of the object with its replacement instance from a <see cref="CopyContext" />.
			/// </summary>
			public override void UpdateEvaluatorReferences(CopyContext context)
			{
				m_nutationEvaluator = context.UpdateReference(m_nutationEvaluator);
				m_precessionEvaluator = context.UpdateReference(m_precessionEvaluator);
			}

			/// <summary>
			/// Creates a new instance as a copy of the current instance.
			/// </summary>
			/// <param name="context">The context to use to copy an object that references other objects and to specify whether a copy
			/// should be frozen (read only).</param>
			/// <returns>The new copy of the current instance.</returns>
			public override object Clone(CopyContext context)
			{
				return new EquationOfTheEquinoxesEvaluator(this, context);
			}

			/// <summary>
			/// Evaluates the availability of this evaluator for a specified date.
			/// </summary>
			public override bool IsAvailable(JulianDate date)
			{
				// Availability of the nutation and precession evaluators is not checked here.
				return true;
			}

			/// <summary>
			/// Retrieves the collection of time intervals for which this evaluator is available.
			/// </summary>
			public override TimeIntervalCollection GetAvailabilityIntervals(TimeIntervalCollection consideredIntervals)
			{
				// We are always available.
				return TimeIntervalCollection.Infinite;
			}

			/// <summary>
			/// Evaluates the equation of the equinoxes.
			/// </summary>
			/// <param name="date">The day and time of the evaluation.</param>
			/// <returns>The equation of the equinoxes in radians.</returns>
			public override double Evaluate(JulianDate date)
			{
				// Get the nutation in longitude and obliquity from the nutation model.
				Nutation nutation = m_nutationEvaluator.Evaluate(date);

				// Get the mean obliquity from the precession model.
				Precession precession = m_precessionEvaluator.Evaluate(date);

				// EERA = Δψ cos(εm + Δε), in radians. For example, Δψ = 1e-4 with a true obliquity
				// of about 0.409 gives about 9.18e-5.
				return nutation.Longitude * Math.Cos(precession.MeanObliquity + nutation.Obliquity);
			}

			/// <summary>
			/// Evaluates quantity and its derivatives with respect to time.
			/// </summary>
			/// <param name="time">The date at which to evaluate the quantity.</param>
			/// <param name="order">The number of derivatives (or order) to return.</param>
			/// <returns>The quantity and its derivatives with respect to time.</returns>
			public override Motion<double> Evaluate(JulianDate time, int order)
			{
				// Only the value is returned, whatever order is requested. Callers get a Motion of
				// order 0 even when they ask for more.
				return new Motion<double>(new double[] { Evaluate(time) });
			}

			/// <summary>
			/// Called when the object has been disposed. Dispose all managed resources in this method.
			/// </summary>
			/// <param name="disposing">Set to true to dispose managed objects.</param>
			protected override void Dispose(bool disposing)
			{
				if (disposing)
				{
					m_nutationEvaluator.Dispose();
					m_precessionEvaluator.Dispose();
				}
			}
		}
	}
}
