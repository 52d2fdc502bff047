using System;
using System.Globalization;
using VALLELOR.Foundation.Coordinates;
using VALLELOR.Foundation.Geometry;
using VALLELOR.Foundation.Infrastructure;
using VALLELOR.Foundation.Propagators.Advanced;
using VALLELOR.Foundation.Time;

namespace VALLELOR.Foundation.Propagators
{
	/// <summary>
	/// Carries a time-varying matrix, and optionally its time derivatives, as extra propagation
	/// state. The state is laid out derivative by derivative, each block holding RowDimension *
	/// ColumnDimension values.
	/// </summary>
	internal class AuxiliaryStateDynamicMatrix : AuxiliaryStateElement
	{
		/// <summary>
		/// Required before GetConverter or GetEvaluator is called. Both of those throw if it is
		/// still null.
		/// </summary>
		private DynamicMatrix m_matrix;
		/// <summary>
		/// The highest derivative order stored. The state holds Order + 1 matrix blocks, with order
		/// 0 being the matrix itself.
		/// </summary>
		private int m_order;
		/// <summary>
		/// The row and column counts must match the shape the DynamicMatrix actually evaluates to.
		/// The evaluator indexes the evaluated matrix with these counts, not with its own size.
		/// </summary>
		private int m_rows;
		private int m_columns;

		/// <summary>
		/// Gets or sets the matrix. Must not be null.
		/// </summary>
		public DynamicMatrix AuxiliaryDynamicMatrix
		{
			get => m_matrix;
			set
			{
				ThrowIfFrozen();
				m_matrix = value;
			}
		}

		/// <summary>
		/// Gets or sets the matrix row dimension.
		/// </summary>
		public int RowDimension
		{
			get => m_rows;
			set
			{
				ThrowIfFrozen();
				m_rows = value;
			}
		}

		/// <summary>
		/// Gets or sets the matrix column dimension.
		/// </summary>
		public int ColumnDimension
		{
			get => m_columns;
			set
			{
				ThrowIfFrozen();
				m_columns = value;
			}
		}

		/// <summary>
		/// Gets the auxiliary element state dimension.
		/// </summary>
		public override int Dimension => m_rows * m_columns;

		/// <summary>
		/// Gets or sets the order of the derivatives of the matrix with respect to time that must be
		/// requested from the evaluator.
		/// </summary>
		public override int Order
		{
			get => m_order;
			set
			{
				ThrowIfFrozen();
				m_order = value;
			}
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="AuxiliaryStateDynamicMatrix"/> class.
		/// </summary>
		public AuxiliaryStateDynamicMatrix()
		{
			// The hash code suffix keeps identifications distinct between instances. It is not
			// guaranteed to be unique.
			Identification = "PropagationCovariance" + GetHashCode().ToString(CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="AuxiliaryStateDynamicMatrix"/> class.
		/// </summary>
		public AuxiliaryStateDynamicMatrix(int rowDimension, int columnDimension)
			: this()
		{
			m_rows = rowDimension;
			m_columns = columnDimension;
		}

		/// <summary>
		/// Creates a new instance as a copy of an existing instance.
		/// </summary>
		/// <param name="existingInstance">The instance to use to initialize the new instance.</param>
		/// <param name="context">The copy context to use.</param>
		protected AuxiliaryStateDynamicMatrix(AuxiliaryStateDynamicMatrix existingInstance, CopyContext context)
			: base(existingInstance, context)
		{
			m_columns = existingInstance.m_columns;
			m_rows = existingInstance.m_rows;
			m_order = existingInstance.m_order;
			// The matrix goes through the copy context so that a deep copy points at the copied
			// DynamicMatrix instead of the original.
			m_matrix = context.UpdateReference(existingInstance.m_matrix);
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
			return new AuxiliaryStateDynamicMatrix(this, context);
		}

		/// <summary>
		/// Called when enumerating the references held by an object derived directly from <see cref="AuxiliaryStateElement"/>.
		/// This method should call Register on each reference held by the derived object.
		/// </summary>
		/// <param name="enumerator">
		/// The object being used to enumerate an object's references. The enumerator's Register method should
		/// be called for each reference the object holds. If the object is used as a key in a dictionary,
		/// queue, stack, linked list or other data structure, it should use an unfrozen value for each
		/// reference.
		/// </param>
		protected override void EnumerateDependenciesOfAuxiliaryStateElementDerivedObject(
			DependencyEnumerator enumerator)
		{
			enumerator.Enumerate(m_matrix);
		}

		/// <summary>
		/// When defined in a derived class, this method is called by <see cref="ComputeCurrentDefinitionHashCode" />
		/// to calculate a definition-based hash code for the current instance.
		/// </summary>
		/// <returns>
		/// A hash code that is based on the definition of the object.
		/// </returns>
		protected override int ComputeCurrentDefinitionHashCode()
		{
			// The seed constant separates this type's hash from those of other definitional types
			// that have equal fields.
			return HashCode.Combine(816472355, m_columns.GetHashCode(), m_rows.GetHashCode(),
				m_order.GetHashCode(), DefinitionalObject.GetDefinitionHashCode(m_matrix));
		}

		/// <summary>
		/// When defined in a derived class, this method must determine if an object of the class's type
		/// is definitionally identical to the current instance.
		/// </summary>
		/// <param name="other">The object to test.</param>
		/// <returns>
		/// <b>true</b> if <paramref name="other"/> is definitionally identical to the current instance,
		/// <b>false</b> otherwise.
		/// </returns>
		protected override bool CheckForSameDefinition(AuxiliaryStateElement other)
		{
			var o = other as AuxiliaryStateDynamicMatrix;
			return o != null && m_columns == o.m_columns && m_rows == o.m_rows && m_order == o.m_order &&
				DefinitionalObject.AreSameDefinition(m_matrix, o.m_matrix);
		}

		/// <summary>
		/// Creates an object that converts part of the state from propagation to the auxiliary state element
		/// to its output representation.
		/// </summary>
		/// <param name="auxiliaryIndices">The indices of this state element in the auxiliary state.</param>
		/// <returns>A new instance of a converter that will convert part of the state to this matrix representation.</returns>
		/// <exception cref="PropertyInvalidException">If the element is not well-defined. If a required property has
		/// not been set.</exception>
		public override AuxiliaryStateElementConverter GetConverter(int[] auxiliaryIndices)
		{
			if (m_matrix == null)
			{
				throw new PropertyInvalidException(
					nameof(AuxiliaryDynamicMatrix),
					PropertyInvalidException.PropertyCannotBeNull);
			}
			// The converter gets only plain dimensions and the identification, which is why it can
			// report itself as thread-safe.
			return new AuxiliaryConverter(Identification, auxiliaryIndices, m_order, m_rows, m_columns);
		}

		/// <summary>
		/// Creates an object that can evaluate this state element and potentially its derivatives.
		/// </summary>
		/// <param name="group">The group to which the evaluator should belong.</param>
		/// <param name="auxiliaryIndices">The indices into the auxiliary state where the value should be stored.</param>
		/// <returns>A new instance of an AuxiliaryElementEvaluator.</returns>
		/// <exception cref="PropertyInvalidException">If the element is not well-defined. If a required property has
		/// not been set.</exception>
		public override AuxiliaryStateElementEvaluator GetEvaluator(EvaluatorGroup group, int[] auxiliaryIndices)
		{
			if (m_matrix == null)
			{
				throw new PropertyInvalidException(
					nameof(AuxiliaryDynamicMatrix),
					PropertyInvalidException.PropertyCannotBeNull);
			}

			// Going through the group lets evaluators that share a definition be reused within
			// that group.
			return group.CreateEvaluator(CreateEvaluator);
		}

		private AuxiliaryStateElementEvaluator CreateEvaluator(EvaluatorGroup group)
		{
			// The matrix evaluator is created in the same group so that copies and disposal of the
			// group stay consistent.
			return new AuxiliaryEvaluator(m_matrix.GetEvaluator(group), m_order, m_rows, m_columns);
		}

		#region Auxiliary Converter
		/// <summary>
		/// Rebuilds Matrix values from the flat auxiliary state. The indices must cover (Order + 1)
		/// * Dimension entries.
		/// </summary>
		private class AuxiliaryConverter : AuxiliaryStateElementConverter
		{
			private int m_order;
			private int m_rows;
			private int m_cols;

			/// <summary>
			/// Gets the highest order derivative available from the element.  If 0, only the state
			/// is available, along with a constant matrix.  If 1, the state and its first derivative with
			/// respect to time can be retrieved.  If 2, the state and its first two derivatives with respect
			/// to time can be retrieved.  And so on.
			/// </summary>
			public override int Order => m_order;


			/// <summary>
			/// Gets the auxiliary element state dimension.
			/// </summary>
			public override int Dimension => m_rows * m_cols;


			/// <summary>
			/// Gets the actual type of this converter's <see cref="AuxiliaryStateElementConverter.ConvertState"/> output.
			/// </summary>
			public override Type TypeOfOutput => typeof(Matrix);

			/// <summary>
			/// Gets whether this converter can be used concurrently on multiple threads.
			/// </summary>
			public override bool IsThreadSafe => true;

			/// <summary>
			/// Creates a new instance of the <see cref="AuxiliaryConverter"/> class.
			/// </summary>
			/// <param name="name">The name of the Auxiliary element.</param>
			/// <param name="indices">The indices.</param>
			/// <param name="order">The order.</param>
			/// <param name="rows">The rows.</param>
			/// <param name="columns">The columns.</param>
			public AuxiliaryConverter(string name, int[] indices, int order, int rows, int columns)
				: base(name, indices)
			{
				m_order = order;
				m_rows = rows;
				m_cols = columns;
			}

			/// <summary>
			/// Creates a new instance as a copy of an existing instance.
			/// </summary>
			/// <param name="existingInstance">The instance to use to initialize the new instance.</param>
			/// <param name="context">The copy context to use.</param>
			private AuxiliaryConverter(AuxiliaryConverter existingInstance, CopyContext context)
				: base(existingInstance, context)
			{
				m_order = existingInstance.m_order;
				m_rows = existingInstance.m_rows;
				m_cols = existingInstance.m_cols;
			}

			/// <summary>Converts the corresponding portion of the auxiliary state array into a matrix.</summary>
			/// <typeparam name="T">The specified type must be any type assignable from <see cref="Matrix"/>.</typeparam>
			/// <param name="auxiliaryState">State to convert.</param>
			/// <returns>Matrix.</returns>
			/// <exception cref="InvalidOperationException">
			/// If <typeparamref name="T"/> is not correct for this auxiliary converter.
			/// </exception>
			public override Motion<T> ConvertState<T>(double[] auxiliaryState)
			{
				// Only Matrix itself is accepted as the type argument. A base type or interface is
				// rejected even if Matrix could be assigned to it.
				if (typeof(T) != typeof(Matrix))
				{
					throw new InvalidOperationException(
						string.Format(CultureInfo.CurrentCulture,
							ModelsLocalization.StateOutputIncorrectType,
							Identification, typeof(DenseMatrix)));
				}

				// Order + 1 blocks, one for each derivative from 0 up to Order.
				var mats = new Matrix[Order + 1];
				for (int i = 0; i <= Order; i++)
				{
					var data = new double[Dimension];
					for (int j = 0; j < Dimension; j++)
					{
						// Block i starts at i * Dimension. For example, with a 2x3 matrix and i =
						// 1, entries 6 to 11 of AuxiliaryIndices are read.
						data[j] = auxiliaryState[AuxiliaryIndices[(i * Dimension) + j]];
					}

					// The flat data is in row-major order, since ComputeAuxiliary writes row by
					// row, and m_rows gives DenseMatrix the row count.
					mats[i] = new DenseMatrix(data, m_rows);
				}

				// The double cast is needed because C# cannot convert Motion<Matrix> to Motion<T>
				// directly. The type check above makes this cast succeed.
				return (Motion<T>)(object)new Motion<Matrix>(mats);
			}

			/// <summary>
			/// Creates a new instance as a copy of the current instance.
			/// </summary>
			/// <param name="context">The context to use to copy an object that references other objects and to specify whether
			/// a copy should be frozen (read only).</param>
			/// <returns>
			/// The new copy of the current instance.
			/// </returns>
			public override object Clone(CopyContext context)
			{
				return new AuxiliaryConverter(this, context);
			}
		}
		#endregion

		#region Auxiliary Evaluator
		private class AuxiliaryEvaluator : AuxiliaryStateElementEvaluator
		{
			private DynamicMatrixEvaluator m_eval;
			private int m_order;
			private int m_rows;
			private int m_cols;

			/// <summary>
			/// Gets whether this evaluator is capable of concurrent evaluation on multiple threads. If true, the
			/// evaluator is capable of concurrent evaluation on multiple threads. If false, the evaluator must be
			/// evaluated on only one thread at a time.
			/// </summary>
			public override bool IsThreadSafe => m_eval.IsThreadSafe;

			/// <summary>
			/// Gets whether the evaluation is time dependent or constant.  If constant, subsequent evaluations
			/// with the same evaluator can be optimized by avoiding construction of a new evaluator.
			/// </summary>
			public override bool IsTimeVarying => m_eval.IsTimeVarying;

			/// <summary>
			/// Initializes a new instance of the <see cref="AuxiliaryEvaluator"/> class.
			/// </summary>
			/// <param name="eval">The evaluator for this auxiliary element.</param>
			/// <param name="order">The order.</param>
			/// <param name="rows">The rows of the matrix.</param>
			/// <param name="columns">The columns of the matrix.</param>
			public AuxiliaryEvaluator(DynamicMatrixEvaluator eval, int order, int rows, int columns)
			{
				m_eval = eval;
				m_order = order;
				m_rows = rows;
				m_cols = columns;
			}

			/// <summary>
			/// Creates a new instance as a copy of an existing instance.
			/// </summary>
			/// <param name="existingInstance">The instance to use to initialize the new instance.</param>
			/// <param name="context">The copy context to use.</param>
			protected AuxiliaryEvaluator(AuxiliaryEvaluator existingInstance, CopyContext context)
				: base(existingInstance, context)
			{
				m_eval = existingInstance.m_eval;
				m_order = existingInstance.m_order;
				m_rows = existingInstance.m_rows;
				m_cols = existingInstance.m_cols;
				// The evaluator copied from the existing instance is replaced here with its
				// counterpart from the copy context.
				UpdateEvaluatorReferences(context);
			}

			/// <summary>Computes the value of the matrix for the provided time.</summary>
			/// <param name="time">The time to compute the value for.</param>
			/// <param name="auxiliaryArray">The value of the matrix and its derivatives for the provided time.</param>
			/// <remarks>The order of 0 is the matrix itself.</remarks>
			public override void ComputeAuxiliary(JulianDate time, PropagationStateArray auxiliaryArray)
			{
				// The evaluator may return fewer derivatives than m_order. The loop below follows
				// the order actually returned, so any higher blocks are left unwritten.
				Motion<Matrix> matrix = m_eval.Evaluate(time, m_order);
				for (int i = 0; i <= matrix.Order; i++)
				{
					for (int j = 0; j < m_rows; j++)
					{
						for (int k = 0; k < m_cols; k++)
						{
							// Stores row-major: derivative block i, then row j, then column k. For
							// a 2x3 matrix, i = 1, j = 1, k = 2 gives index 6 + 3 + 2 = 11.
							auxiliaryArray[(i * m_rows * m_cols) + (j * m_cols) + k] = matrix[i][j, k];
						}
					}
				}
			}

			/// <summary>
			/// Updates each reference of the object with its replacement instance from a <see cref="CopyContext"/>.
			/// </summary>
			public override void UpdateEvaluatorReferences(CopyContext context)
			{
				m_eval = context.UpdateReference(m_eval);
			}

			/// <summary>
			/// Evaluates the availability of this state element for the given time considering the element and
			/// the availability of its element dependencies.
			/// </summary>
			/// <param name="date">The date to evaluate.</param>
			/// <returns>
			/// <see langword="true" /> if available for the given time; otherwise, <see langword="false" />.
			/// </returns>
			public override bool IsAvailable(JulianDate date)
			{
				return m_eval.IsAvailable(date);
			}

			/// <summary>
			/// Retrieves the collection of <see cref="TimeInterval"/> instances for which this state element is available.
			/// </summary>
			/// <param name="consideredIntervals">The period of time to examine when searching for availability intervals.</param>
			/// <returns>A collection of the intervals for which this state element is available.</returns>
			public override TimeIntervalCollection GetAvailabilityIntervals(TimeIntervalCollection consideredIntervals)
			{
				return m_eval.GetAvailabilityIntervals(consideredIntervals);
			}

			/// <summary>
			/// Creates a new instance as a copy of the current instance.
			/// </summary>
			/// <param name="context">The context to use to copy an object that references other objects and to specify whether a copy
			/// should be frozen (read only).</param>
			/// <returns>The new copy of the current instance.</returns>
			public override object Clone(CopyContext context)
			{
				return new AuxiliaryEvaluator(this, context);
			}

			/// <summary>
			/// Disposes the underlying matrix evaluator when disposing explicitly.
			/// </summary>
			/// <param name="disposing">Whether the object is being explicitly disposed.</param>
			protected override void Dispose(bool disposing)
			{
				// The matrix evaluator is owned by this evaluator, so it is disposed along with
				// it.
				if (disposing)
				{
					m_eval.Dispose();
				}
			}
		}
		#endregion
	}
}
