using System;
using System.Globalization;
using VALLELOR.Foundation.Coordinates;
using VALLELOR.Foundation.Infrastructure;

namespace VALLELOR.Foundation.Propagators.Advanced
{
    /// <summary>
    /// A <see cref="PropagationStateElementConverter"/> for converting to and from Cartesian coordinates
    /// made up of 3 elements: X, Y, and Z.
    /// </summary>
    public class CartesianStateElementConverter : PropagationStateElementConverter
    {
        #region Private constants

        private const int s_X = 0;
        private const int s_Y = 1;
        private const int s_Z = 2;

        #endregion

        /// <summary>
        /// Gets the type that the <see cref="ConvertState"/> method returns.
        /// </summary>
        public override Type TypeOfOutput
        {
            get { return typeof(Cartesian); }
        }

        /// <summary>
        /// Gets the number of elements in the output of the <see cref="ConvertState"/> method.
        /// </summary>
        public override int Dimension
        {
            get { return 3; }
        }

        #region Constructors

        /// <summary>
        /// Flattens each derivative order of the Cartesian into an [x, y, z] array; order 1
        /// (position and velocity) gives two rows of three.
        /// </summary>
        private static Motion<double[]> ConvertInitialState(Motion<Cartesian> initialState)
        {
            double[][] converted = new double[initialState.Order + 1][];
            for (int i = 0; i <= initialState.Order; i++)
            {
                converted[i] = new double[3];
                converted[i][0] = initialState[i].X;
                converted[i][1] = initialState[i].Y;
                converted[i][2] = initialState[i].Z;
            }
            return new Motion<double[]>(converted);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CartesianStateElementConverter"/> class.
        /// </summary>
        /// <param name="identification">A unique name used to identify instances of <see cref="PropagatorState"/>
        /// and differentiate between data from multiple propagators.</param>
        /// <param name="stateIndices">The indices into <see cref="PropagatorState.RawState"/>
        /// where each element of the state can be found.</param>
        /// <param name="initialState">The initial value of the elements being provided by the converter.
        /// The length of the <see cref="ConvertState"/> method will determine the order of motion supported
        /// by this converter.  It will also determine the expected number of elements.  Additional elements
        /// will be ignored and if there are not enough elements, a <see cref="InsufficientStateDataException"/> will be thrown.</param>
        public CartesianStateElementConverter(string identification, Motion<int[]> stateIndices, Motion<Cartesian> initialState)
            : base(identification, stateIndices, ConvertInitialState(initialState))
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CartesianStateElementConverter"/> class.
        /// </summary>
        /// <param name="identification">A unique name used to identify instances of <see cref="PropagatorState"/>
        /// and differentiate between data from multiple propagators.</param>
        /// <param name="stateIndices">The indices into <see cref="PropagatorState.RawState"/>
        /// where each element of the state can be found.</param>
        /// <param name="initialState">The initial value of the elements being provided by the converter.
        /// The length of the <see cref="ConvertState"/> method will determine the order of motion supported
        /// by this converter.  It will also determine the expected number of elements.  Additional elements
        /// will be ignored and if there are not enough elements, a <see cref="InsufficientStateDataException"/> will be thrown.</param>
        /// <param name="weights">The weights to assign to each element.</param>
        public CartesianStateElementConverter(string identification, Motion<int[]> stateIndices, Motion<Cartesian> initialState, Motion<double[]> weights)
            : base(identification, stateIndices, ConvertInitialState(initialState), weights)
        {
        }

        #endregion

        #region Cloning Overrides

        /// <summary>
        /// Initializes a new instance of the <see cref="CartesianStateElementConverter"/> class.
        /// </summary>
        /// <param name="existingInstance">The instance of <see cref="CartesianStateElementConverter"/> to copy.</param>
        /// <param name="context"> Contains the Copy method that updates references when copying the object.</param>
        protected CartesianStateElementConverter(CartesianStateElementConverter existingInstance, CopyContext context)
            : base(existingInstance, context)
        {
        }

        /// <summary>
        /// <see cref="DefinitionalObject.Clone(Infrastructure.CopyContext)" />
        /// </summary>
        public override object Clone(CopyContext context)
        {
            return new CartesianStateElementConverter(this, context);
        }

        #endregion

        #region State Converter/Adjuster Method Overrides

        /// <summary>
        /// Calculates the value of this element of the state based on the overall raw state.
        /// </summary>
        /// <param name="overallState">The entire raw state vector.</param>
        /// <returns>The element of the state corresponding to this instance.</returns>
        public Motion<Cartesian> ConvertState(double[] overallState)
        {
            return ConvertState<Cartesian>(overallState);
        }

        /// <summary>
        /// Calculates the value of this element of the state based on the overall raw state.
        /// </summary>
        /// <param name="overallState">The entire raw state vector.</param>
        /// <returns>The element of the state corresponding to this instance.</returns>
        /// <exception cref="InvalidOperationException">The return type T does not match what the converter normally returns.</exception>
        [CSToJavaLeaveValueTypeArrayContentsUninitialized]
        public override Motion<T> ConvertState<T>(double[] overallState)
        {
            if (typeof(T) != typeof(Cartesian))
            {
                throw new InvalidOperationException(
                    string.Format(CultureInfo.CurrentCulture, ModelsLocalization.StateOutputIncorrectType,
                                  Identification, typeof(Cartesian)));
            }

            // One Cartesian per order present in the state indices; indices for order i map X, Y
            // and Z to slots in the raw vector.
            Cartesian[] value = new Cartesian[StateIndices.Order + 1];

            // X(0,0), Y(0,1), Z(0,2), Xdot(1,0), Ydot(1,1), Zdot(1,2), XDotDot(2,0)...
            for (int i = 0; i <= StateIndices.Order; i++)
            {
                value[i] = new Cartesian(overallState[StateIndices[i][s_X]], overallState[StateIndices[i][s_Y]],
                                         overallState[StateIndices[i][s_Z]]);
            }
            // The double cast through object is needed because T is generic; the type check above
            // guarantees it is Cartesian.
            return (Motion<T>)(object)new Motion<Cartesian>(value);
        }

        /// <summary>
        /// Calculates the value of this element of the state based on the overall raw state.
        /// </summary>
        /// <param name="overallState">The entire raw state vector.</param>
        /// <returns>The element of the state corresponding to this instance.</returns>
        public override Motion<double[]> GetElementFromState(double[] overallState)
        {
            double[][] elementState = new double[StateIndices.Order + 1][];
            for (int i = 0; i <= StateIndices.Order; i++)
            {
                elementState[i] = new double[3];
                elementState[i][0] = overallState[StateIndices[i][s_X]];
                elementState[i][1] = overallState[StateIndices[i][s_Y]];
                elementState[i][2] = overallState[StateIndices[i][s_Z]];
            }

            return new Motion<double[]>(elementState);
        }

        /// <summary>
        /// Adjusts the raw state for integration based on a new value.
        /// </summary>
        /// <param name="overallRawState">The complete raw state to be adjusted for integration.</param>
        /// <param name="newStateElement">The new value of this element of the state.</param>
        /// <returns>True if a factorization of the arbitrary state to state transition matrix would be required after adjusting this element value.  False if not.</returns>
        /// <exception cref="InvalidOperationException">The new state value type's T does not match what the converter expects.</exception>
        public override bool AdjustStateWithType<T>(double[] overallRawState, Motion<T> newStateElement)
        {
            // Only orders below this converter's Order are written, so the highest order is never
            // overwritten; extra orders in the input are ignored.
            for (int j = 0; j < Order && j <= newStateElement.Order; j++)
            {
                object currValue = newStateElement[j];
                if (!(currValue is Cartesian))
                {
                    throw new InvalidOperationException(string.Format(ModelsLocalization.StateOutputIncorrectType,
                                                                      Identification, typeof(Cartesian)));
                }
                Cartesian vector = (Cartesian)(currValue);
                overallRawState[StateIndices[j][s_X]] = vector.X;
                overallRawState[StateIndices[j][s_Y]] = vector.Y;
                overallRawState[StateIndices[j][s_Z]] = vector.Z;
            }

            // Reports true only when the supplied motion reaches exactly one order below Order,
            // i.e. every writable order was replaced.
            return newStateElement.Order == Order - 1;
        }

        /// <summary>
        /// Adjusts the raw state for integration based on a new value.
        /// </summary>
        /// <param name="overallRawState">The complete raw state to be adjusted for integration.</param>
        /// <param name="stateElementValues">The new value of this element of the state.</param>
        /// <returns>True if a factorization of the arbitrary state to state transition matrix would be required after adjusting this element value.  False if not.</returns>
        public override bool AdjustStateFromElement(double[] overallRawState, Motion<double[]> stateElementValues)
        {
            // Same order limit as the typed overload; each row must hold at least three values.
            for (int j = 0; j < Order && j <= stateElementValues.Order; j++)
            {
                overallRawState[StateIndices[j][s_X]] = stateElementValues[j][0];
                overallRawState[StateIndices[j][s_Y]] = stateElementValues[j][1];
                overallRawState[StateIndices[j][s_Z]] = stateElementValues[j][2];
            }

            return stateElementValues.Order == Order - 1;
        }

        #endregion
    }
}
