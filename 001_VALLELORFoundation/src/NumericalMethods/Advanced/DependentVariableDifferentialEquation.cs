using System;
using VALLELOR.Foundation.Infrastructure;

namespace VALLELOR.Foundation.NumericalMethods.Advanced
{
	/// <summary>
	/// Defines the time derivatives of an arbitrary set of variables defined as an ordinary differential equation.
	/// </summary>
	public class DependentVariableDifferentialEquation : DependentVariableDerivatives
	{
		private OrdinaryDifferentialEquationSystem m_system;

		/// <summary>
		/// Gets the system that this adapter requests derivatives from.
		/// </summary>
		public OrdinaryDifferentialEquationSystem SystemOfEquations
		{
			set
			{
				// Orders is updated before the system. A null value throws on value.Orders before
				// either field changes.
				Orders = ConvertOrders(value.Orders);
				m_system = value.ToFirstOrderSystem();
			}
			get { return m_system; }
		}

		/// <summary>
		/// Gets whether methods of this class are thread safe.
		/// </summary>
		public override bool IsThreadSafe
		{
			get { return false; }
		}

		/// <summary>
		/// Lists each original equation as a descending chain of orders, one entry per first-order
		/// slot. Example: {2, 1} gives {2, 1, 1}, matching the three slots of the first-order
		/// system.
		/// </summary>
		private static int[] ConvertOrders(int[] other)
		{
			// Compute the total dimension of the new system.
			int dimension = 0;
			for (int i = 0; i < other.Length; ++i)
			{
				int originalOrder = other[i];
				dimension += originalOrder;
			}

			int[] result = new int[dimension];
			int da = 0;
			for (int i = 0; i < other.Length; ++i)
			{
				for (int order = other[i]; order >= 1; --order)
					result[da++] = order;
			}
			return result;
		}

		/// <summary>
		/// Creates a new instance.
		/// </summary>
		/// <param name="system">The system of ODEs to convert to a set of first order equations.</param>
		public DependentVariableDifferentialEquation(OrdinaryDifferentialEquationSystem system)
			: base(ConvertOrders(system.Orders))
		{
			// The base holds the expanded orders, while the stored system is the first-order form.
			// An already first-order system is stored as given.
			OrdinaryDifferentialEquationSystem firstOrder = system.ToFirstOrderSystem();
			m_system = firstOrder;
		}

		#region ICloneable Implementation
		/// <summary>
		/// Constructor for Clone
		/// </summary>
		/// <param name="existingInstance">The existing instance to copy.</param>
		/// <param name="context">The context to use for copying</param>
		/// <exception cref="System.ArgumentNullException">
		/// <paramref name="existingInstance"/> is null.
		/// </exception>
		/// <exception cref="System.ArgumentNullException">
		/// <paramref name="context"/> is null.
		/// </exception>
		protected DependentVariableDifferentialEquation(DependentVariableDifferentialEquation existingInstance, CopyContext context)
			: base(existingInstance, context)
		{
			// The system is mapped through the context rather than copied here.
			m_system = context.UpdateReference(existingInstance.m_system);
		}

		/// <summary>
		/// Adds the derivatives computed by the first-order system, unless only perturbations are requested.
		/// </summary>
		/// <param name="x">The independent variable value.</param>
		/// <param name="y">The current dependent variable values.</param>
		/// <param name="mode">The kind of evaluation requested.</param>
		/// <param name="derivativeArray">An array to contain the derivative values.</param>
		public override void AddDerivatives(double x, double[] y, DerivativeMode mode, double[] derivativeArray)
		{
			// Perturbation-only requests leave derivativeArray unchanged.
			if (mode != DerivativeMode.PerturbationEvaluation)
			{
				double[] result = m_system.Function(x, y);
				// Only result.Length entries are written, added to what was there, so
				// derivativeArray must be at least that long.
				for (int i = 0; i < result.Length; ++i)
					derivativeArray[i] += result[i];
			}
		}

		/// <summary>
		/// Create and return a copy of the current instance
		/// </summary>
		/// <returns>A new instance with properties that are equal to the current instance's properties.</returns>
		public override object Clone(CopyContext context)
		{
			return new DependentVariableDifferentialEquation(this, context);
		}

		#endregion
	}
}
