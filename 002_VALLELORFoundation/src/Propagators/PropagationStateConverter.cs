using VALLELOR.Foundation.Infrastructure;
using VALLELOR.Foundation.Propagators.Advanced;
using VALLELOR.Foundation.Time;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace VALLELOR.Foundation.Propagators
{
    /// <summary>
    /// Converts raw state vectors to a strongly typed <see cref="Motion"/> that
    /// represents a position, rotation, or other data that defines the state of an object.
    /// It can also convert in the opposite direction, converting <see cref="Motion"/> objects
    /// to a raw state vector.
    /// </summary>
    public class PropagationStateConverter : IThreadAware, ICloneWithContext
    {
        #region Fields

        private ReadOnlyCollection<string> m_ids;

        private List<PropagationStateElementConverter> m_elements;
        private List<int[]> m_stateOutputIndices;
        private int m_totalInputDimension;
        private int m_lastDerivativeIndex;
        private int m_totalOutputDimension;
        private int m_totalDimension;

        private List<AuxiliaryStateElementConverter> m_auxiliary;
        private List<int[]> m_auxiliaryIndices;
        private int m_totalAuxiliaryDimension;

        #endregion

        #region Properties

        /// <summary>
        /// Gets a value indicating whether this object is thread safe.  Instances of this class
        /// always return true.
        /// </summary>
        public bool IsThreadSafe
        {
            get { return true; }
        }

        /// <summary>
        /// Element Identifiers for all <see cref="PropagationStateElement"/> and <see cref="AuxiliaryStateElement"/>
        /// that this class can convert to a stronly typed object
        /// </summary>
        public ReadOnlyCollection<string> ElementIDs
        {
            get { return m_ids; }
        }

        /// <summary>
        /// Gets the <see cref="PropagationStateElement"/>s this class is converting to <see cref="Motion"/> objects
        /// </summary>
        internal IList<PropagationStateElementConverter> StateElements
        {
            get { return m_elements; }
        }

        /// <summary>
        /// Gets the dimension of all state input for all of the elements stored within this class
        /// </summary>
        internal int StateInputDimension
        {
            get { return m_totalInputDimension; }
        }

        /// <summary>
        /// Gets the dimension of all derivative output for all of the elements stored within this class
        /// </summary>
        internal int DerivativeDimension
        {
            // The derivative block sits between the state input and m_lastDerivativeIndex, so its
            // size is the difference; for example, 6 inputs and a last derivative index of 12 give
            // a dimension of 6.
            get { return m_lastDerivativeIndex - m_totalInputDimension; }
        }

        /// <summary>
        /// Gets the dimension of all auxiliary state for all of the auxiliary elements stored
        /// within this class
        /// </summary>
        internal int AuxiliaryDimension
        {
            get { return m_totalAuxiliaryDimension; }
        }

        /// <summary>
        /// Gets the sum of all dimensions associated with state, derivatives, and auxiliary elements stored 
        /// within this class
        /// </summary>
        internal int TotalDimension
        {
            get { return m_totalDimension; }
        }

        #endregion

        #region Constructor

        internal PropagationStateConverter(EvaluatorGroup group,
            IList<PropagationStateElement> elements, IList<Motion<int[]>> elementIndices,
            IList<AuxiliaryStateElement> auxiliaryElements, List<int[]> auxiliaryIndices,
            int lastDerivativeIndex, int totalInputDimension, int totalOutputDimension, int totalAuxiliaryDimension,
            List<int[]> stateOutputIndices)
        {
            m_stateOutputIndices = stateOutputIndices;
            m_auxiliaryIndices = auxiliaryIndices;
            m_lastDerivativeIndex = lastDerivativeIndex;
            m_totalInputDimension = totalInputDimension;
            m_totalOutputDimension = totalOutputDimension;
            m_totalAuxiliaryDimension = totalAuxiliaryDimension;

            m_elements = new List<PropagationStateElementConverter>();
            for (int i = 0; i < elements.Count; ++i)
            {
                // elementIndices is read by position, so it must hold at least as many entries as
                // elements, in the same order.
                m_elements.Add(elements[i].GetConverter(group, elementIndices[i]));
            }

            m_auxiliary = new List<AuxiliaryStateElementConverter>();
            for (int i = 0; i < auxiliaryElements.Count; ++i)
            {
                // auxiliaryIndices is read by position and must line up with auxiliaryElements.
                m_auxiliary.Add(auxiliaryElements[i].GetConverter(auxiliaryIndices[i]));
            }

            // The layout is state input, then derivatives, then auxiliary values, so the total is
            // the end of the derivative block plus the auxiliary size; for example, 12 + 3 = 15.
            m_totalDimension = m_lastDerivativeIndex + m_totalAuxiliaryDimension;

            // This must run after both converter lists are filled, because the ID list is built
            // from them.
            StoreIds();
        }

        private PropagationStateConverter(PropagationStateConverter existingInstance, CopyContext context)
        {
            // Element converters and the ID list are passed through the copy context, while the
            // index arrays below are copied element by element so the clone never shares them with
            // the original.
            m_ids = context.UpdateReference(existingInstance.m_ids);

            m_elements = new List<PropagationStateElementConverter>();
            for (int i = 0; i < existingInstance.m_elements.Count; ++i)
            {
                m_elements.Add(context.UpdateReference(existingInstance.m_elements[i]));
            }

            m_auxiliary = new List<AuxiliaryStateElementConverter>();
            for (int i = 0; i < existingInstance.m_auxiliary.Count; ++i)
            {
                m_auxiliary.Add(context.UpdateReference(existingInstance.m_auxiliary[i]));
            }

            m_stateOutputIndices = new List<int[]>();
            for (int i = 0; i < existingInstance.m_stateOutputIndices.Count; ++i)
            {
                int[] temp = existingInstance.m_stateOutputIndices[i];
                int[] indices = new int[temp.Length];
                for (int j = 0; j < temp.Length; ++j)
                {
                    indices[j] = temp[j];
                }
                m_stateOutputIndices.Add(indices);
            }

            m_auxiliaryIndices = new List<int[]>();
            for (int i = 0; i < existingInstance.m_auxiliaryIndices.Count; ++i)
            {
                int[] temp = existingInstance.m_auxiliaryIndices[i];
                int[] indices = new int[temp.Length];
                for (int j = 0; j < temp.Length; ++j)
                {
                    indices[j] = temp[j];
                }
                m_auxiliaryIndices.Add(indices);
            }

            m_totalInputDimension = existingInstance.m_totalInputDimension;
            m_lastDerivativeIndex = existingInstance.m_lastDerivativeIndex;
            m_totalOutputDimension = existingInstance.m_totalOutputDimension;
            m_totalDimension = existingInstance.m_totalDimension;
            m_totalAuxiliaryDimension = existingInstance.m_totalAuxiliaryDimension;

            // The IDs are rebuilt from the copied converters, which replaces the value that was
            // set from the context above.
            StoreIds();
        }

        #endregion

        #region Methods

        /// <summary>
        /// Returns a copy of this instance.
        /// </summary>
        /// <param name="context">The context controlling the copy behavior</param>
        /// <returns>The newly cloned object.</returns>
        public object Clone(CopyContext context)
        {
            return new PropagationStateConverter(this, context);
        }

        /// <summary>
        /// Converts a given state from a particular propagator to a strongly typed value
        /// </summary>
        /// <typeparam name="T">The data type of the resulting state</typeparam>
        /// <param name="elementID">
        /// A unique identifier representing the particular state that needs to be converted.
        /// Examples are: the identifier for a <see cref="PropagationStateElement"/>, the identifier of an
        /// <see cref="AuxiliaryStateElement"/>, or <see cref="PropagatorOutputIDs.Position" />
        /// </param>
        /// <param name="state">The vector containing the state</param>
        /// <returns>A <see cref="Motion{T}"/> of the popper type and associated with the requested state type.</returns>
        public Motion<T> ConvertState<T>(string elementID, double[] state)
        {
            // State elements are searched before auxiliary elements, so if an ID appears in both,
            // the state element wins.
            for (int i = 0; i < m_elements.Count; ++i)
            {
                if (m_elements[i].Identification == elementID)
                {
                    return m_elements[i].ConvertState<T>(state);
                }
            }

            for (int i = 0; i < m_auxiliary.Count; ++i)
            {
                if (m_auxiliary[i].Identification == elementID)
                {
                    return m_auxiliary[i].ConvertState<T>(state);
                }
            }

            // This is reached only when the ID matches neither a state element nor an auxiliary
            // element.
            throw new InvalidOperationException(ModelsLocalization.StateOutputIDNotFound);
        }

        /// <summary>
        /// Converts a given state from a particular <see cref="PropagationStateElement"/> to a <see cref="Motion{T}"/>
        /// </summary>
        /// <param name="elementID">The identification associated with a <see cref="PropagationStateElement"/></param>
        /// <param name="overallState">The raw state vector containing the element with the desired state</param>
        public Motion<double[]> GetElementFromState(string elementID, double[] overallState)
        {
            for (int i = 0; i < m_elements.Count; ++i)
            {
                if (m_elements[i].Identification == elementID)
                {
                    return m_elements[i].GetElementFromState(overallState);
                }
            }

            // An auxiliary ID is recognised here only so it can raise a more specific error than
            // "not found".
            for (int i = 0; i < m_auxiliary.Count; ++i)
            {
                if (m_auxiliary[i].Identification == elementID)
                {
                    throw new InvalidOperationException(ModelsLocalization.CannotGetAuxiliaryElementFromState);
                }
            }

            throw new InvalidOperationException(ModelsLocalization.StateOutputIDNotFound);
        }

        /// <summary>
        /// Converts a series of states to a <see cref="DateMotionCollection{T}"/>
        /// </summary>
        /// <param name="elementID">The identification associated with a <see cref="PropagationStateElement"/> or an <see cref="AuxiliaryStateElement"/></param>
        /// <param name="times">The times of each raw state</param>
        /// <param name="state">The raw state vectors</param>
        public DateMotionCollection<T> GetDateMotionCollection<T>(string elementID, IList<JulianDate> times, IList<double[]> state)
        {
            for (int i = 0; i < m_elements.Count; ++i)
            {
                if (m_elements[i].Identification == elementID)
                {
                    PropagationStateElementConverter converter = m_elements[i];
                    DateMotionCollection<T> result = new DateMotionCollection<T>();
                    // times drives the loop, so state must have at least times.Count entries; any
                    // extra entries are ignored. An empty times list gives an empty collection.
                    for (int j = 0; j < times.Count; j++)
                    {
                        result.Add(times[j], converter.ConvertState<T>(state[j]));
                    }
                    return result;
                }
            }

            for (int i = 0; i < m_auxiliary.Count; ++i)
            {
                if (m_auxiliary[i].Identification == elementID)
                {
                    AuxiliaryStateElementConverter converter = m_auxiliary[i];
                    DateMotionCollection<T> result = new DateMotionCollection<T>();
                    for (int j = 0; j < times.Count; j++)
                    {
                        result.Add(times[j], converter.ConvertState<T>(state[j]));
                    }
                    return result;
                }
            }


            throw new InvalidOperationException(ModelsLocalization.StateOutputIDNotFound);
        }

        /// <summary>
        /// Adjusts part of a state vector with a new <see cref="Motion{T}"/> object that will replace such elements inside the <paramref name="stateToAdjust"/>
        /// vector.
        /// </summary>
        /// <typeparam name="T">The type of data stored within the motion object</typeparam>
        /// <param name="elementID">The unique element to be adjusted (cannot be derivative or auxiliary information)</param>
        /// <param name="stateToAdjust">The actual state vector to be adjusted</param>
        /// <param name="newStateValues">The actual values of the new element to be injected</param>
        /// <returns>Indiciates if the <paramref name="stateToAdjust"/> has changed as a result of being adjusted.</returns>
        public bool AdjustState<T>(string elementID, double[] stateToAdjust, Motion<T> newStateValues)
        {
            // Only state elements can be adjusted; an auxiliary ID falls through to the "not
            // found" error.
            for (int i = 0; i < m_elements.Count; ++i)
            {
                if (m_elements[i].Identification == elementID)
                {
                    return m_elements[i].AdjustStateWithType(stateToAdjust, newStateValues);
                }
            }

            throw new InvalidOperationException(ModelsLocalization.StateOutputIDNotFound);
        }

        /// <summary>
        /// Adjusts part of a entire state vector with a <see cref="Motion{T}"/> object.  The raw state vector should 
        /// have the derivatives in a different vector because they are stored in a second step.  The <paramref name="overallRawState"/>
        /// should not be this derivative vector; if it is, use <see cref="CopyDerivativesToState(double[], double[])"/> to place it
        /// in the right location first before making this call.
        /// </summary>
        /// <param name="elementID">The unique element to be adjusted (cannot be derivative or auxiliary information)</param>
        /// <param name="overallRawState">The overall raw state vector</param>
        /// <param name="stateElementValues">The <see cref="Motion{T}"/> object to be overwritten in the raw vector</param>
        /// <returns>Indiciates if the <paramref name="overallRawState"/> has changed as a result of being adjusted.</returns>
        public bool AdjustStateFromElement(string elementID, double[] overallRawState, Motion<double[]> stateElementValues)
        {
            for (int i = 0; i < m_elements.Count; ++i)
            {
                if (m_elements[i].Identification == elementID)
                {
                    return m_elements[i].AdjustStateFromElement(overallRawState, stateElementValues);
                }
            }

            for (int i = 0; i < m_auxiliary.Count; ++i)
            {
                if (m_auxiliary[i].Identification == elementID)
                {
                    throw new InvalidOperationException(ModelsLocalization.CannotAdjustStateFromAuxiliary);
                }
            }

            throw new InvalidOperationException(ModelsLocalization.StateOutputIDNotFound);
        }

        private void StoreIds()
        {
            // The IDs follow the order of the state elements, then the auxiliary elements,
            // matching the search order used by the lookups.
            List<string> temp = new List<string>(m_elements.Count + m_auxiliary.Count);
            foreach (PropagationStateElementConverter element in m_elements)
            {
                temp.Add(element.Identification);
            }

            foreach (AuxiliaryStateElementConverter element in m_auxiliary)
            {
                temp.Add(element.Identification);
            }

            m_ids = new ReadOnlyCollection<string>(temp);
        }

        /// <summary>
        /// Only elements whose stored indices reach their full order have a derivative slot to
        /// copy. m_stateOutputIndices[i] lines up with m_elements[i], and it must be at least as
        /// long as the highest-order index array.
        /// </summary>
        internal void CopyDerivativesToState(double[] derivatives, double[] state)
        {
            for (int i = 0; i < m_elements.Count; ++i)
            {
                // Elements whose state indices stop below their order are skipped, so their part
                // of the state is left unchanged.
                if (m_elements[i].StateIndices.Order == m_elements[i].Order)
                {
                    int[] toIndices = m_elements[i].StateIndices[m_elements[i].StateIndices.Order];
                    int[] fromIndices = m_stateOutputIndices[i];
                    for (int j = 0; j < toIndices.Length; ++j)
                    {
                        state[toIndices[j]] = derivatives[fromIndices[j]];
                    }
                }
            }
        }

        #endregion
    }
}
