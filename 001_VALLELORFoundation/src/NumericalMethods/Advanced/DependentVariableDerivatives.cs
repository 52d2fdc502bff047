using System;
using System.Collections.Generic;
using VALLELOR.Foundation.Infrastructure;

namespace VALLELOR.Foundation.NumericalMethods.Advanced
{
	/// <summary>
	/// Defines the time derivatives of an arbitrary set of variables defined as functions of the independent variable
	/// of the new simulation.
	/// </summary>
	/// <remarks>This abstract class is intended to be extensible so that any set of variables can be included in the new simulation.
	/// All that is minimally necessary is to derive a new class from this one and implement the <see cref="AddDerivatives"/>
	/// method. If the simulation is high-order self-starting, multi-independent, or has secular or fast/slow system variables,
	/// some optional overrides may also be provided.</remarks>
	public abstract class DependentVariableDerivatives : IThreadAware, ICloneWithContext
	{
		/// <summary>
		/// Holds the array passed to Orders itself, not a copy.
		/// </summary>
		private int[] m_orders;
		private int[] m_dimensionByOrder;

		/// <summary>
		/// Gets whether methods of this class are thread safe.
		/// </summary>
		public abstract bool IsThreadSafe { get; }

		/// <summary>
		/// When overridden in a derived class, adds the derivatives of the dependent variables with respect to the independent variable.
		/// </summary>
		public abstract void AddDerivatives(double x, double[] y, DerivativeMode mode, double[] derivativeArray);

		/// <summary>
		/// When overridden in a derived class, returns a new instance copy of the current instance using the provided CopyContext.
		/// </summary>
		/// <param name="context">The CopyContext to use for updating references in the copied instance.</param>
		/// <returns>A new instance copied from the current instance and using the provided CopyContext.</returns>
		public abstract object Clone(CopyContext context);

		/// <summary>
		/// Gets the orders of the dependent variables that are differentiated in this instance.
		/// </summary>
		public int[] Orders
		{
			get { return m_orders; }
			// Rebuilds the per-order counts on every assignment. Index k holds the number of
			// variables of order k + 1, and the length equals the highest order, at least 1.
			protected set
			{
				m_orders = value;
				List<int> dimensionByOrder = new List<int>();
				int accommodatedOrder = 1;
				dimensionByOrder.Add(0);
				for (int i = 0; i < m_orders.Length; ++i)
				{
					if (m_orders[i] > accommodatedOrder)
					{
						for (int j = accommodatedOrder; j < m_orders[i]; ++j)
							dimensionByOrder.Add(0);
						accommodatedOrder = m_orders[i];
					}
					// Example: {2, 2, 1} grows [0] to [0, 0] at the first 2, then counts up to [1,
					// 2]. An order below 1 fails here with ArgumentOutOfRangeException.
					++dimensionByOrder[m_orders[i] - 1];
				}
				m_dimensionByOrder = dimensionByOrder.ToArray();
			}
		}

		/// <summary>
		/// Gets the total dimension of the differential equation system.
		/// </summary>
		public int Dimension { get { return m_orders.Length; } }

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="orders">The orders of the dependent variables to differentiate.</param>
		protected DependentVariableDerivatives(int[] orders)
		{
			Orders = orders;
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
		protected DependentVariableDerivatives(DependentVariableDerivatives existingInstance,
			CopyContext context)
		{
			// Registers this copy so other references to the original within the same context
			// resolve to it.
			context.AddObjectMapping(existingInstance, this);
			// Both arrays are cloned so the copy never shares them with the original. The Orders
			// setter is bypassed, so the counts are not recomputed.
			m_orders = (int[])existingInstance.m_orders.Clone();
			m_dimensionByOrder = (int[])existingInstance.m_dimensionByOrder.Clone();
		}
		#endregion

		/// <summary>
		/// Gets the dimension of variables at a particular order.
		/// </summary>
		/// <param name="order">The order to retrieve the dimension of.</param>
		/// <returns>
		/// Number of elements using the specified <paramref name="order"/>.
		/// </returns>
		public int GetDimensionForOrder(int order)
		{
			// An order above the highest one present throws rather than returning 0.
			if (order < 1 || order > m_dimensionByOrder.Length)
				throw new ArgumentOutOfRangeException("order");
			return m_dimensionByOrder[order - 1];
		}

		/// <summary>
		/// Computes the derivatives of the dependent variables for method application.
		/// </summary>
		/// <param name="x">The independent variable value.</param>
		/// <param name="y">The current dependent variable values.</param>
		/// <param name="derivativeArray">An array to contain the derivative values.</param>
		public virtual void ComputeDerivatives(double x, double[] y, double[] derivativeArray)
		{
			// AddDerivatives accumulates into the array, so it must start at zero.
			for (int i = 0; i < derivativeArray.Length; ++i)
				derivativeArray[i] = 0.0;
			this.AddDerivatives(x, y, DerivativeMode.FullEvaluation, derivativeArray);
		}

		/// <summary>
		/// Computes the derivatives of the dependent variables for method application considering that some part of the computation has already been completed.
		/// </summary>
		/// <param name="x">The independent variable value.</param>
		/// <param name="y">The current dependent variable values.</param>
		/// <param name="slowDerivatives">The dependent variable derivatives previously computed.</param>
		/// <param name="derivativeArray">An array to contain the derivative values.</param>
		/// <remarks>
		/// You must override this method if your derivative computation needs access to slowDerivatives. By default, it ignores those values and just calls the other overload.
		/// </remarks>
		public virtual void ComputeDerivatives(double x, double[] y, double[] slowDerivatives, double[] derivativeArray)
		{
			// Seeds the array with the previously computed values so AddDerivatives adds only the
			// remaining part. slowDerivatives must be at least as long as derivativeArray.
			for (int i = 0; i < derivativeArray.Length; ++i)
				derivativeArray[i] = slowDerivatives[i];
			this.AddDerivatives(x, y, DerivativeMode.PrincipalEvaluation, derivativeArray);
		}
	}
}
