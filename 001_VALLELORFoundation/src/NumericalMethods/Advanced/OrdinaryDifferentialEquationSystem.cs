using System;
using VALLELOR.Foundation;

namespace VALLELOR.Foundation.NumericalMethods.Advanced
{
	/// <summary>
	/// Represents a system of differential equations.
	/// </summary>
	public class OrdinaryDifferentialEquationSystem
	{

		/// <summary>
		/// Gets the orders of the equations in this system.
		/// </summary>
		public int[] Orders
		{
			get;
			protected set;
		}

		/// <summary>
		/// Gets the maximum order of the equations in this system.
		/// </summary>
		public int MaxOrder
		{
			get;
			protected set;
		}

		/// <summary>
		/// Gets whether this system is of mixed order.
		/// </summary>
		public bool IsMixedOrder
		{
			get;
			protected set;
		}

		/// <summary>
		/// Gets the equations in this system.
		/// </summary>
		public OrdinaryDifferentialEquationFunction Function
		{
			get;
			protected set;
		}

		/// <summary>
		/// Initializes a new instance with an equation or equations defined by a method with an x and y parameter.
		/// </summary>
		/// <param name="function">A function that defines the system of equations.</param>
		/// <param name="orders">The order of the equations in this system.</param>
		public OrdinaryDifferentialEquationSystem(OrdinaryDifferentialEquationFunction function, params int[] orders)
		{
			MaxOrder = 0;
			IsMixedOrder = false;

			// A null array fails on Length before this check; an empty one is rejected with the
			// same message as a non-positive order.
			if (orders.Length == 0)
				throw new InvalidOperationException(CoreLocalization.OrderMustBePositive);

			// Assess the properties of the orders specified in this call.
			for (int i = 0; i < orders.Length; ++i)
			{
				int order = orders[i];

				if (order <= 0)
					throw new InvalidOperationException(CoreLocalization.OrderMustBePositive);

				if (order > MaxOrder)
					MaxOrder = order;

				// Comparing neighbours is enough, since any two differing orders imply some
				// adjacent pair differs. Once true it stays true; for example {2, 2, 1} becomes
				// mixed at the third entry.
				IsMixedOrder = (i > 0 && order != orders[i - 1]) || IsMixedOrder;
			}

			this.Function = function;
			Orders = orders;
		}

		/// <summary>
		/// Gets the number of equations of the specified order
		/// </summary>
		/// <param name="order">The order of equations to count.</param>
		/// <returns>The number of equations of the specified order</returns>
		public int GetDimensionForOrder(int order)
		{
			int dimension = 0;
			for (int i = 0; i < Orders.Length; ++i)
			{
				if (Orders[i] == order)
					++dimension;
			}
			return dimension;
		}


		/// <summary>
		/// Converts this equation system to a new system that is only first-order derivatives of the original equations, but with a possibly larger number of equations.
		/// </summary>
		/// <returns>A system that is only first-order derivatives of the original equations</returns>
		/// <remarks>
		/// This method returns a new instance; it does not modify this instance.
		/// The order of additional generated equations is implementation dependent.
		/// </remarks>
		public OrdinaryDifferentialEquationSystem ToFirstOrderSystem()
		{
			// An all-first-order system is returned as this same instance, not a new one.
			if (MaxOrder == 1)
				return this;
			return new Adapter(this);
		}

		/// <summary>
		/// Lets Adapter set its own properties without going through the order validation in the
		/// public constructor.
		/// </summary>
		private OrdinaryDifferentialEquationSystem()
		{
		}

		/// <summary>
		/// Expands each equation of order n into n first-order equations in consecutive slots.
		/// Example: orders {2, 1} give 3 slots; slots 0 and 1 belong to the first equation and slot
		/// 2 to the second.
		/// </summary>
		private class Adapter : OrdinaryDifferentialEquationSystem
		{
			private OrdinaryDifferentialEquationSystem System { get; set; }

			public Adapter(OrdinaryDifferentialEquationSystem system)
			{
				System = system;

				// Compute the total dimension of the new system.
				int dimension = 0;
				for (int i = 0; i < System.Orders.Length; ++i)
					dimension += System.Orders[i];
				Orders = new int[dimension];

				// MaxOrder is set first because the loop below uses it as the fill value.
				MaxOrder = 1;
				IsMixedOrder = false;
				for (int i = 0; i < dimension; ++i)
					Orders[i] = MaxOrder;

				Function = Adapt;
			}

			private double[] Adapt(double x, double[] y)
			{
				// The original function receives the whole expanded state and must return one
				// value per original equation, the highest derivative.
				double[] originalResult = System.Function(x, y);
				double[] result = new double[Orders.Length];
				int adaptedIndex = 0;
				for (int z = 0; z < System.Orders.Length; ++z)
				{
					for (int order = System.Orders[z]; order > 1; --order)
					{
						// Within one equation's block, the derivative of each slot is the next
						// slot's value. For orders {2, 1} the result is {y[1], f[0], f[1]}.
						result[adaptedIndex] = y[adaptedIndex + 1];
						++adaptedIndex;
					}
					result[adaptedIndex] = originalResult[z];
					++adaptedIndex;
				}

				return result;
			}
		}
	}
}
