using System;
using VALLELOR.Foundation.Infrastructure;


namespace VALLELOR.Foundation.Propagators.Advanced
{
    /// <summary>
    /// Defines an interface for types that convert individual <see cref="AuxiliaryStateElement"/>s 
    /// to and from the array representations used by <see cref="INumericalPropagator"/>s.
    /// </summary>
    /// <remarks>
    /// <note type="implement">
    /// <para>
    /// Implementers of this abstract class are not intended to be thread-safe or to have immutable properties.
    /// However, the methods related to conversion of the <see cref="PropagationStateElement"/>
    /// must be thread-safe, so they cannot use any property values.  Instead, design your conversion class to have
    /// no state in the conversion methods.
    /// </para>
    /// 
	/// <para>
	/// If <see cref="ICloneWithContext.Clone"/> is not implemented in a thread-safe manner,
	/// the same instance will be cloned on multiple threads. Therefore, object copying
	/// must be implemented in a thread-safe way if <see cref="AuxiliaryStateElement.GetConverter"/>
	/// is expected to be called from multiple threads.
	/// </para>
    /// </note>
    /// </remarks>
    public abstract class AuxiliaryStateElementConverter : IThreadAware, ICloneWithContext
    {
        /// <summary>
        /// Gets the order of the <see cref="AuxiliaryStateElement"/>, indicating the number of integrals.
        /// </summary>
        /// <value>An integer representing the order.</value>
        public abstract int Order
        {
            get;
        }

        /// <summary>
        /// Gets the dimension of the state element.
        /// </summary>
        /// <value>An integer representing the state dimension.</value>
        public abstract int Dimension
        {
            get;
        }

        /// <summary>
        /// Gets the type that is output by this converter's <see cref="ConvertState{T}"/> method.
        /// </summary>
        /// <value>The type of the converted output.</value>
        public abstract Type TypeOfOutput
        {
            get;
        }

        /// <summary>
        /// Gets whether this instance is thread safe.
        /// </summary>
        /// <value><c>true</c> if this instance is thread-safe, otherwise <c>false</c>.</value>
        public abstract bool IsThreadSafe
        {
            get;
        }

        /// <summary>
        /// Converts the auxiliary state array from a set of <see cref="AuxiliaryStateElement"/>s
        /// into its typed representation.
        /// </summary>
        /// <typeparam name="T">The type to which the auxiliary state should be converted.</typeparam>
        /// <param name="auxiliaryState">Array containing the auxiliary state.</param>
        /// <returns>A new value containing the state represented by this <see cref="AuxiliaryStateElement"/>.</returns>
        /// <remarks>
        /// Since <see cref="IndependentPropagationStateElement"/> is inherently static, this method must be thread-safe.
        /// It cannot use any member variables. It is completely defined for each class by its arguments.
        /// </remarks>
        public abstract Motion<T> ConvertState<T>(double[] auxiliaryState);

        /// <summary>
        /// Deep clones this instance using the specified context.
        /// </summary>
        /// <param name="context">The context to utilize when performing the clone operation.</param>
        /// <returns>The new, cloned instance.</returns>
        public abstract object Clone(CopyContext context);

        /// <summary>
        /// Gets the identification of this element.
        /// </summary>
        /// <value>The name of the <see cref="AuxiliaryStateElement"/> being converted.</value>
        public string Identification
        {
            get
            {
                return m_name;
            }
        }

        /// <summary>
        /// Gets the auxiliary array indices.
        /// </summary>
        /// <value>The auxiliary indices.</value>
        public int[] AuxiliaryIndices
        {
            get
            {
                return m_indices;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AuxiliaryStateElementConverter"/> class.
        /// </summary>
        /// <param name="identification">The name of the auxiliary state element.</param>
        /// <param name="indices">The indices of the state elements.</param>
        protected AuxiliaryStateElementConverter(string identification, int[] indices)
        {
            m_name = identification;
            // Stored by reference, so later changes to the caller's array change this converter's
            // mapping.
            m_indices = indices;
        }

        /// <summary>
        /// Protected copy constructor for derived classes that support Clone.
        /// </summary>
        /// <param name="existingInstance">The instance to copy.</param>
        /// <param name="context">The <see cref="CopyContext"/> to utilize when performing the copy operation.</param>
        protected AuxiliaryStateElementConverter(AuxiliaryStateElementConverter existingInstance, CopyContext context)
        {
            m_name = existingInstance.m_name;
            // Clones get their own index array, whereas the constructor keeps the caller's array
            // without copying.
            m_indices = new int[existingInstance.m_indices.Length];
            for (int i = 0; i < m_indices.Length; i++)
            {
                m_indices[i] = existingInstance.m_indices[i];
            }
        }

        private string m_name;
        private int[] m_indices;
    }
}
