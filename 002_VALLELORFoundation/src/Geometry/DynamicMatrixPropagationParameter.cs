/*
 * Builds a matrix whose entries are read from a propagation state vector at each date.
 * GetEvaluator asks the evaluator group for an IntegratedEvaluator made by CreateEvaluator for the
 * state parameter. That evaluator starts with one empty index array, so
 * ConfigureIndicesOnEvaluator is called with the same group, factory and parameter to check and
 * install the real index arrays. Each Evaluate call evaluates the state parameter at the date,
 * copies the indexed elements into a flat vector and wraps it in a DenseMatrix with RowDimension
 * rows.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using VALLELOR.Foundation.Geometry;
using VALLELOR.Foundation.Infrastructure;
using VALLELOR.Foundation.Celestial;
using VALLELOR.Foundation.Coordinates;
using VALLELOR.Foundation.Propagators;
using VALLELOR.Foundation.Propagators.Advanced;
using VALLELOR.Foundation.Time;

namespace VALLELOR.Foundation.Geometry
{
	/// <summary>
	/// A matrix whose values are extracted from a propagation state parameter using an index array.
	/// </summary>
	public sealed class DynamicMatrixPropagationParameter : DynamicMatrix
	{
		/// <summary>
		/// Holds the shared default instance until StateParameter is assigned.
		/// </summary>
		private PropagationStateParameter m_parameter = PropagationStateParameter.DefaultInstance;
		private int m_rows;
		private int m_columns;

		/// <summary>
		/// Gets or sets the <see cref="PropagationStateParameter"/> from which to draw values.
		/// </summary>
		public PropagationStateParameter StateParameter
		{
			get { return m_parameter; }
			set
			{
				ThrowIfFrozen();
				m_parameter = value;
			}
		}

		/// <summary>
		/// Gets or sets the number of rows in the matrix.
		/// </summary>
		public int RowDimension
		{
			get { return m_rows; }
			set
			{
				ThrowIfFrozen();
				m_rows = value;
			}
		}

		/// <summary>
		/// Gets or sets the number of columns in the matrix.
		/// </summary>
		public int ColumnDimension
		{
			get { return m_columns; }
			set
			{
				ThrowIfFrozen();
				m_columns = value;
			}
		}

		/// <summary>
		/// Creates a new instance
		/// </summary>
		public DynamicMatrixPropagationParameter()
		{
		}

		/// <summary>
		/// Create an empty matrix of initial specified dimensions.
		/// </summary>
		/// <param name="rowDimension">Row dimension</param>
		/// <param name="columnDimension">Column dimension</param>
		public DynamicMatrixPropagationParameter(int rowDimension, int columnDimension)
		{
			m_rows = rowDimension;
			m_columns = columnDimension;
		}

		private DynamicMatrixPropagationParameter(DynamicMatrixPropagationParameter existingInstance, CopyContext context)
			: base(existingInstance, context)
		{
			m_columns = existingInstance.m_columns;
			// The copy context may remap the parameter to its own copy, so a cloned matrix can
			// point at a cloned state parameter.
			m_parameter = context.UpdateReference(existingInstance.m_parameter);
			m_rows = existingInstance.m_rows;
		}

		/// <inheritdoc />
		public override object Clone(CopyContext context)
		{
			return new DynamicMatrixPropagationParameter(this, context);
		}

		/// <inheritdoc />
		protected override void EnumerateDependenciesOfDynamicMatrixDerivedObject(DependencyEnumerator enumerator)
		{}

		/// <inheritdoc />
		protected override int ComputeCurrentDefinitionHashCode()
		{
			// Only the dimensions and the parameter's definition feed the hash; the index arrays
			// live on the evaluator and do not.
			return HashCode.Combine(1681036829, m_columns.GetHashCode(), m_rows.GetHashCode(), DefinitionalObject.GetDefinitionHashCode(m_parameter));
		}

		/// <inheritdoc />
		protected override bool CheckForSameDefinition(DynamicMatrix other)
		{
			return ReferenceEquals(this, other);
		}

		/// <inheritdoc />
		public override DynamicMatrixEvaluator GetEvaluator(EvaluatorGroup group)
		{
			return group.CreateEvaluator(CreateEvaluator, m_parameter);
		}

		private IntegratedEvaluator CreateEvaluator(EvaluatorGroup group, PropagationStateParameter parameter)
		{
			// The placeholder index Motion has order 0 and a zero-length array, so evaluating
			// before indices are set reads no state elements and builds an empty vector.
			return new IntegratedEvaluator(group, parameter, m_rows, m_columns, new Motion<int[]>(new int[][] { new int[0] }));
		}

		/// <summary>
		/// Configures the indices array on a dynamic matrix evaluator in a given evaluator group
		/// </summary>
		/// <param name="group">The evaluator group to configure</param>
		/// <param name="matrix">The matrix to configure the indices array on</param>
		/// <param name="stateInputIndices">The indices array to configure on the evaluator</param>
		public static void ConfigureIndicesOnEvaluator(EvaluatorGroup group, DynamicMatrixPropagationParameter matrix, Motion<int[]> stateInputIndices)
		{
			// Every order from 0 to Order is checked; for a 2 by 3 matrix each index array must
			// have length 6, and a length-5 array at any order throws before the evaluator is
			// touched.
			for (int i = 0; i <= stateInputIndices.Order; ++i)
			{
				if (matrix.RowDimension * matrix.ColumnDimension != stateInputIndices[i].Length)
				{
					throw new InvalidOperationException(ModelsLocalization.MatrixDimensionsDoNotMatchLengthOfStateInputIndexArray);
				}
			}

			IntegratedEvaluator eval = group.CreateEvaluator(matrix.CreateEvaluator, matrix.m_parameter);
			// The Motion is stored by reference, so later changes to the caller's arrays change
			// what Evaluate reads.
			eval.SetIndices(stateInputIndices);
		}

		private class IntegratedEvaluator : DynamicMatrixEvaluator
		{
			private ParameterEvaluator<PropagationEvaluationInformation> m_stateEvaluator;
			private Motion<int[]> m_indices;

			public override bool IsTimeVarying
			{
				// Values come from the state evaluated at each date, so the result changes with
				// time.
				get { return true; }
			}

			public override Boolean IsThreadSafe
			{
				// Thread safety is whatever the wrapped state evaluator reports.
				get { return m_stateEvaluator.IsThreadSafe; }
			}

			public IntegratedEvaluator(EvaluatorGroup group, PropagationStateParameter parameter, int rows, int columns, Motion<int[]> index)
				: base(rows, columns)
			{
				m_stateEvaluator = parameter.GetEvaluator(group);
				m_indices = index;
			}

			protected IntegratedEvaluator(IntegratedEvaluator existingInstance, CopyContext context)
				: base(existingInstance, context)
			{
				// The copy shares the index Motion and then remaps the state evaluator through the
				// context.
				m_indices = existingInstance.m_indices;
				m_stateEvaluator = existingInstance.m_stateEvaluator;
				UpdateEvaluatorReferences(context);
			}

			public override Matrix Evaluate(JulianDate date)
			{
				double[] state = m_stateEvaluator.Evaluate(date).State;
				int[] indices = m_indices[0];
				double[] vector = new double[indices.Length];
				for (int i = 0; i < indices.Length; ++i)
					vector[i] = state[indices[i]];
				return new DenseMatrix(vector, RowDimension);
			}

			public override Motion<Matrix> Evaluate(JulianDate date, int order)
			{
				double[] state = m_stateEvaluator.Evaluate(date).State;
				// The requested order is clamped to the index order; asking for order 3 with
				// indices of order 1 returns two matrices.
				order = Math.Min(order, m_indices.Order);
				DenseMatrix[] values = new DenseMatrix[order + 1];
				for (int i = 0; i < values.Length; ++i)
				{
					int[] indices = m_indices[i];
					double[] vector = new double[indices.Length];
					for (int j = 0; j < indices.Length; ++j)
						vector[j] = state[indices[j]];
					values[i] = new DenseMatrix(vector, RowDimension);
				}
				return new Motion<Matrix>(values);
			}

			public override bool IsAvailable(JulianDate date)
			{
				return m_stateEvaluator.IsAvailable(date);
			}

			public override TimeIntervalCollection GetAvailabilityIntervals(TimeIntervalCollection consideredIntervals)
			{
				return m_stateEvaluator.GetAvailabilityIntervals(consideredIntervals);
			}

			public override void UpdateEvaluatorReferences(CopyContext context)
			{
				m_stateEvaluator = context.UpdateReference(m_stateEvaluator);
			}

			public override object Clone(CopyContext context)
			{
				return new IntegratedEvaluator(this, context);
			}

			protected override void Dispose(bool disposing)
			{
				if (disposing)
				{
					// Releases the state evaluator obtained from the group in the constructor.
					m_stateEvaluator.Dispose();
				}
			}

			public override IEvaluator GetCachingWrapper()
			{
				// Returns this evaluator itself, so no caching wrapper is placed around it.
				return this;
			}

			internal void SetIndices(Motion<int[]> indices)
			{
				m_indices = indices;
			}
		}
	}
}
