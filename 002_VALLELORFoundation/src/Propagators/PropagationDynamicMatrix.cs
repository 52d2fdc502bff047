using System;
using System.Globalization;

using VALLELOR.Foundation.Coordinates;
using VALLELOR.Foundation.Geometry;
using VALLELOR.Foundation.Infrastructure;
using VALLELOR.Foundation.NumericalMethods;
using VALLELOR.Foundation.Propagators.Advanced;
using VALLELOR.Foundation.Time;

namespace VALLELOR.Foundation.Propagators
{
    internal class PropagationDynamicMatrix : PropagationStateElement
    {
        private Motion<Matrix>? m_initialState;
        private Motion<Matrix>? m_weights;
        private DynamicMatrixPropagationParameter m_matrix;
        private DynamicMatrix m_matrixRate;

        /// <inheritdoc />
        public override int Dimension
        {
            get
            {
                if (m_initialState == null)
                    throw new PropertyInvalidException("InitialState", PropertyInvalidException.PropertyMustBeSet);
                // This is the number of scalar state entries. A 3x4 matrix gives 12, one slot per
                // element in row-major order.
                return m_initialState.Value[0].RowDimension * m_initialState.Value[0].ColumnDimension;
            }
        }

        /// <summary>
        /// Gets the row dimension of the matrix to be propagated.
        /// </summary>
        /// <remarks>
        /// This property reports the number of rows in the matrix to be propagated. That value is specified by the
        /// <see cref="Matrix.RowDimension"/> property of the coordinates returned by the value of <see cref="InitialState"/>.
        ///
        /// The <see cref="Dimension"/> property will reflect the product of this property and the
        /// <see cref="ColumnDimension"/> property.
        /// </remarks>
        public int RowDimension
        {
            get
            {
                if (m_initialState == null)
                    throw new PropertyInvalidException("InitialState", PropertyInvalidException.PropertyMustBeSet);
                return m_initialState.Value[0].RowDimension;
            }
        }

        /// <summary>
        /// Gets the column dimension of the matrix to be propagated.
        /// </summary>
        /// <remarks>
        /// This property reports the number of columns in the matrix to be propagated. That value is specified by the
        /// <see cref="Matrix.ColumnDimension"/> property of the coordinates returned by the value of <see cref="InitialState"/>.
        ///
        /// The <see cref="Dimension"/> property will reflect the product of this property and the
        /// <see cref="RowDimension"/> property.
        /// </remarks>
        public int ColumnDimension
        {
            get
            {
                if (m_initialState == null)
                    throw new PropertyInvalidException("InitialState", PropertyInvalidException.PropertyMustBeSet);
                return m_initialState.Value[0].ColumnDimension;
            }
        }

        /// <summary>
        /// Gets the order of the dynamic matrix.
        /// </summary>
        public override int Order
        {
            get
            {
                if (m_initialState == null)
                    throw new PropertyInvalidException("InitialState", PropertyInvalidException.PropertyMustBeSet);
                // Order is one more than the initial motion's order, because propagation also
                // carries the derivative supplied by the rate matrix.
                return m_initialState.Value.Order + 1;
            }
        }

        /// <summary>
        /// Gets or sets the initial state of the state block.
        /// </summary>
        public Motion<Matrix> InitialState
        {
            // This getter reads Value on a nullable that is null until the setter has run, so
            // reading it before a value is set throws. The dimension properties throw
            // PropertyInvalidException in that case instead.
            get { return m_initialState.Value; }

            set
            {
                ThrowIfFrozen();

                // Every derivative order must have the shape of the zeroth matrix. An order-0
                // motion skips this loop, and a mismatch throws before any field is changed.
                for (int i = 1; i <= value.Order; i++)
                {
                    if (value[0].RowDimension != value[i].RowDimension || value[0].ColumnDimension != value[i].ColumnDimension)
                        throw new InvalidOperationException(ModelsLocalization.DimensionOfMatricesInMotionMustMatch);
                }

                m_initialState = value;

                // The parameter's shape follows the zeroth matrix, so the integration value and
                // the state have the same rows and columns.
                m_matrix.RowDimension = value[0].RowDimension;
                m_matrix.ColumnDimension = value[0].ColumnDimension;
            }
        }

        /// <summary>
        /// Gets/sets the weight assigned to each matrix when an
        /// adaptive error control is used.
        /// </summary>
        public Motion<Matrix> AdaptiveWeights
        {
            get
            {
                if (m_weights == null)
                {
                    // Default weights of 1.0 are built for every order, with the current shape,
                    // and then cached. Once the getter has run, m_weights is no longer null, so a
                    // later GetConverter passes these cached weights explicitly.
                    Matrix[] array = new Matrix[Order];
                    for (int i = 0; i < Order; ++i)
                    {
                        array[i] = new DenseMatrix(RowDimension, ColumnDimension, 1.0);
                    }
                    m_weights = new Motion<Matrix>(array);
                }
                return m_weights.Value;
            }
            set
            {
                // The weights are not checked against Order or the matrix shape here.
                ThrowIfFrozen();
                m_weights = value;
            }
        }

        /// <summary>
        /// Gets the to-be-determined matrixes.
        /// </summary>
        public DynamicMatrix IntegrationValue
        {
            get { return m_matrix; }
        }

        /// <summary>
        /// Gets/sets a <see cref="DynamicMatrix"/> whose value is used to evaluate the <see cref="Motion{T}.Derivative"/>
        /// of the state of each matrix the class.
        /// </summary>
        public DynamicMatrix DynamicMatrixDerivative
        {
            get { return m_matrixRate; }
            set
            {
                ThrowIfFrozen();
                m_matrixRate = value;
            }
        }

        /// <summary>
        /// Gets or sets the <see cref="PropagationStateParameter"/> that corresponds to this
        /// <see cref="PropagationStateElement"/>.
        /// </summary>
        public override PropagationStateParameter StateParameter
        {
            get { return m_matrix.StateParameter; }
            set { m_matrix.StateParameter = value; }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PropagationDynamicMatrix"/> class.
        /// </summary>
        public PropagationDynamicMatrix()
        {
            // The default identification adds the hash code, so separate instances usually get
            // different names. This is not guaranteed to be unique.
            Identification = "PropagationDynamicMatrix" + GetHashCode().ToString(CultureInfo.InvariantCulture);
            m_matrix = new DynamicMatrixPropagationParameter();
        }

        /// <summary>
        /// Initializes a new instance of the class as a deep copy of an existing instance.
        /// </summary>
        /// <param name="existingInstance">The instance to be copied.</param>
        /// <param name="context">The object that controls how the clone is created.</param>
        protected PropagationDynamicMatrix(PropagationDynamicMatrix existingInstance, CopyContext context)
            : base(existingInstance, context)
        {
            // The initial state and the weights are copied by assignment, not cloned through the
            // context.
            m_initialState = existingInstance.m_initialState;
            m_matrixRate = context.UpdateReference(existingInstance.m_matrixRate);
            m_weights = existingInstance.m_weights;
            m_matrix = context.UpdateReference(existingInstance.m_matrix);

            // UpdateReference hands back the same instance when the context does not remap it. In
            // that case the parameter is cloned, so the copy never shares the original's parameter
            // object.
            if (object.ReferenceEquals(m_matrix, existingInstance.m_matrix))
            {
                m_matrix = (DynamicMatrixPropagationParameter)existingInstance.m_matrix.Clone(context);
            }
        }

        /// <inheritdoc />
        public override object Clone(CopyContext context)
        {
            return new PropagationDynamicMatrix(this, context);
        }

        /// <inheritdoc />
        protected override void EnumerateDependenciesOfPropagationStateElementDerivedObject(DependencyEnumerator enumerator)
        {
            enumerator.Enumerate(m_matrix);
            enumerator.Enumerate(m_matrixRate);
        }

        /// <inheritdoc />
        protected override int ComputeCurrentDefinitionHashCode()
        {
            // The seed constant is combined with the definition of every field that
            // CheckForSameDefinition compares, so objects with the same definition get the same
            // hash.
            return HashCode.Combine(2120177378,
                                    HashCode.GetHashCode(m_initialState),
                                    DefinitionalObject.GetDefinitionHashCode(m_matrix),
                                    DefinitionalObject.GetDefinitionHashCode(m_matrixRate),
                                    HashCode.GetHashCode(m_weights));
        }

        /// <inheritdoc />
        protected override bool CheckForSameDefinition(PropagationStateElement other)
        {
            PropagationDynamicMatrix pdm = other as PropagationDynamicMatrix;
            return pdm != null &&
                DefinitionalObject.AreSameDefinition(m_initialState, pdm.m_initialState) &&
                DefinitionalObject.AreSameDefinition(m_matrix, pdm.m_matrix) &&
                DefinitionalObject.AreSameDefinition(m_matrixRate, pdm.m_matrixRate) &&
                DefinitionalObject.AreSameDefinition(m_weights, pdm.m_weights);
        }

        /// <inheritdoc />
        protected override void FreezeAggregatedObjects()
        {
            // Only the parameter is frozen here. The rate matrix is reached through dependency
            // enumeration, not through this method.
            m_matrix.Freeze();
        }

        /// <inheritdoc />
        public override PropagationStateElementConverter GetConverter(EvaluatorGroup group, Motion<int[]> stateInputIndices)
        {
            if (Identification == null)
                throw new PropertyInvalidException("Identification", PropertyInvalidException.PropertyMustBeSet);

            if (m_initialState == null)
                throw new PropertyInvalidException("InitialState", PropertyInvalidException.PropertyMustBeSet);

            if (DynamicMatrixDerivative == null)
                throw new PropertyInvalidException("DynamicMatrixDerivative", PropertyInvalidException.PropertyCannotBeNull);

            // Indices are registered on the evaluator group before the converter is created, so
            // evaluators in this group can find this matrix state by those indices.
            DynamicMatrixPropagationParameter.ConfigureIndicesOnEvaluator(group, m_matrix, stateInputIndices);
            // Explicit weights are passed only when they have been set or generated. Otherwise the
            // converter's own defaults apply.
            if (m_weights != null)
            {
                return new MatrixStateElementConverter(Identification, stateInputIndices, m_initialState.Value, m_weights.Value);
            }
            else
            {
                return new MatrixStateElementConverter(Identification, stateInputIndices, m_initialState.Value);
            }
        }

        /// <inheritdoc />
        public override PropagationStateElementEvaluator GetDerivatives(EvaluatorGroup group)
        {
            // The group creates the evaluator through the group's own factory, so the rate
            // evaluator comes from that same group.
            return group.CreateEvaluator<PropagationStateElementEvaluator>(CreateEvaluator);
        }

        private PropagationStateElementEvaluator CreateEvaluator(EvaluatorGroup group)
        {
            DynamicMatrixEvaluator rate = m_matrixRate.GetEvaluator(group);

            // The rate matrix is only sized once its evaluator exists, so the shape check against
            // the initial state happens here rather than when the property is set. A mismatch
            // fails when evaluators are built.
            if (rate.RowDimension != RowDimension || rate.ColumnDimension != ColumnDimension)
                throw new InvalidOperationException(ModelsLocalization.DerivativeDimensionDoesNotMatchInitialStateDimension);

            // Rows and columns are captured as values. A later change to InitialState does not
            // reach evaluators that already exist.
            return new MatrixStateEvaluator(rate, RowDimension, ColumnDimension);
        }

        /// <summary>
        /// Fast, size and type specific matrix evaluator for the Matrix state type.
        /// </summary>
        private class MatrixStateEvaluator : PropagationStateElementEvaluator
        {
            private DynamicMatrixEvaluator m_rate;
            private int m_rows;
            private int m_cols;

            /// <inheritdoc />
            public override bool IsThreadSafe
            {
                get
                {
                    // Thread safety and time variation both come entirely from the wrapped rate
                    // evaluator, because that is the only thing this evaluator computes with.
                    return m_rate.IsThreadSafe;
                }
            }

            /// <inheritdoc />
            public override bool IsTimeVarying
            {
                get { return m_rate.IsTimeVarying; }
            }

            /// <summary>
            /// Initializes a new instance of the <see cref="MatrixStateEvaluator"/> class.
            /// </summary>
            public MatrixStateEvaluator(DynamicMatrixEvaluator rate, int rows, int columns)
            {
                m_rate = rate;
                m_rows = rows;
                m_cols = columns;
            }

            /// <summary>
            /// Initializes a new instance of the <see cref="MatrixStateEvaluator"/> class as a deep copy
            /// of an existing instance.
            /// </summary>
            protected MatrixStateEvaluator(MatrixStateEvaluator existingInstance, CopyContext context)
                : base(existingInstance, context)
            {
                m_rate = existingInstance.m_rate;
                m_rows = existingInstance.m_rows;
                m_cols = existingInstance.m_cols;
                // The rate reference is copied first and then remapped through the context, so a
                // cloned evaluator can point at the copied rate evaluator.
                UpdateEvaluatorReferences(context);
            }

            /// <inheritdoc />
            public override void AddDerivatives(JulianDate x, DerivativeMode mode, PropagationStateArray derivativeArray)
            {
                // In update-only mode no derivative is written, so the rate matrix is not
                // evaluated at all at that date.
                if (mode == DerivativeMode.UpdateOnly)
                    return;

                Matrix rate = m_rate.Evaluate(x);
                for (int y = 0; y < m_rows; y++)
                {
                    for (int x2 = 0; x2 < m_cols; x2++)
                    {
                        // Row-major flattening: element (y, x2) lands at index y * columns + x2,
                        // so for a 2x3 matrix element (1, 2) goes to slot 5. The converter is
                        // built from the same initial state and must lay out the state in this
                        // order.
                        derivativeArray[y * m_cols + x2] = rate[y, x2];
                    }
                }
            }

            /// <inheritdoc />
            public override void UpdateEvaluatorReferences(CopyContext context)
            {
                m_rate = context.UpdateReference(m_rate);
            }

            /// <inheritdoc />
            public override bool IsAvailable(JulianDate date)
            {
                return m_rate.IsAvailable(date);
            }

            /// <inheritdoc />
            public override TimeIntervalCollection GetAvailabilityIntervals(TimeIntervalCollection consideredIntervals)
            {
                return m_rate.GetAvailabilityIntervals(consideredIntervals);
            }

            /// <inheritdoc />
            public override object Clone(CopyContext context)
            {
                return new MatrixStateEvaluator(this, context);
            }

            /// <inheritdoc />
            protected override void Dispose(bool disposing)
            {
                if (disposing)
                {
                    // This evaluator disposes the rate evaluator it holds when it is disposed.
                    m_rate.Dispose();
                }
            }
        }
    }
}
