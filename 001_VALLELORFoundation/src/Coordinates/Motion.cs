using System;
using System.Text;

namespace VALLELOR.Foundation
{
    /// <summary>
    /// A value together with its derivatives up to some order.
    /// </summary>
    /// <typeparam name="T">The type of the value.</typeparam>
    /// <typeparam name="TDerivative">The type of the derivatives.</typeparam>
    public interface IMotion<T, TDerivative>
    {
        /// <summary>Gets the value.</summary>
        T Value { get; }

        /// <summary>Gets the highest order of derivative held.</summary>
        int Order { get; }

        /// <summary>
        /// Gets the derivative of the given order; order 0 gives the value when it is of type <typeparamref name="TDerivative"/>.
        /// </summary>
        TDerivative this[int order] { get; }
    }

    /// <summary>
    /// A value and its derivatives, all of the same type, such as a position with its velocity and acceleration.
    /// </summary>
    /// <typeparam name="T">The type of the value and of its derivatives.</typeparam>
    [CSToJavaImmutableValueType]
    public struct Motion<T> : IMotion<T, T>, IEquatable<Motion<T>>
    {
        // m_values[0] is the value, m_values[i] the i-th derivative.
        private readonly T[] m_values;

        /// <summary>Initializes a motion with a value and no derivatives.</summary>
        public Motion(T value)
        {
            m_values = new[] { value };
        }

        /// <summary>Initializes a motion with a value and its first derivative.</summary>
        public Motion(T value, T firstDerivative)
        {
            m_values = new[] { value, firstDerivative };
        }

        /// <summary>Initializes a motion with a value and its first and second derivatives.</summary>
        public Motion(T value, T firstDerivative, T secondDerivative)
        {
            m_values = new[] { value, firstDerivative, secondDerivative };
        }

        /// <summary>
        /// Initializes a motion from the value followed by its derivatives in increasing order.
        /// The array is copied.
        /// </summary>
        public Motion(T[] valueAndDerivatives)
        {
            m_values = (T[])valueAndDerivatives.Clone();
        }

        /// <summary>Gets the value.</summary>
        public T Value
        {
            get { return Values[0]; }
        }

        /// <summary>Gets the first derivative.</summary>
        /// <exception cref="ArgumentOutOfRangeException">The motion has no first derivative.</exception>
        public T FirstDerivative
        {
            get { return this[1]; }
        }

        /// <summary>Gets the second derivative.</summary>
        /// <exception cref="ArgumentOutOfRangeException">The motion has no second derivative.</exception>
        public T SecondDerivative
        {
            get { return this[2]; }
        }

        /// <summary>Gets the highest order of derivative held; 0 for a value alone.</summary>
        public int Order
        {
            get { return Values.Length - 1; }
        }

        /// <summary>Gets the value (order 0) or the derivative of the given order.</summary>
        public T this[int order]
        {
            get
            {
                T[] values = Values;
                if (order < 0 || order >= values.Length)
                {
                    throw new ArgumentOutOfRangeException("order", Coordinates.CoreLocalization.MotionDoesNotContainRequestedInformation);
                }
                return values[order];
            }
        }

        // A default-constructed motion holds one default value.
        private T[] Values
        {
            get { return m_values ?? new T[1]; }
        }

        /// <inheritdoc/>
        public bool Equals(Motion<T> other)
        {
            T[] mine = Values;
            T[] theirs = other.Values;
            if (mine.Length != theirs.Length)
            {
                return false;
            }
            for (int i = 0; i < mine.Length; i++)
            {
                if (!Equals(mine[i], theirs[i]))
                {
                    return false;
                }
            }
            return true;
        }

        /// <inheritdoc/>
        public override bool Equals(object obj)
        {
            return obj is Motion<T> && Equals((Motion<T>)obj);
        }

        /// <inheritdoc/>
        public override int GetHashCode()
        {
            int hash = 17;
            foreach (T value in Values)
            {
                hash = hash * 31 + (value == null ? 0 : value.GetHashCode());
            }
            return hash;
        }

        /// <summary>Tells whether two motions hold equal values and derivatives.</summary>
        public static bool operator ==(Motion<T> left, Motion<T> right)
        {
            return left.Equals(right);
        }

        /// <summary>Tells whether two motions differ.</summary>
        public static bool operator !=(Motion<T> left, Motion<T> right)
        {
            return !left.Equals(right);
        }

        /// <summary>Returns the value and derivatives, separated by "; ".</summary>
        public override string ToString()
        {
            var builder = new StringBuilder();
            T[] values = Values;
            for (int i = 0; i < values.Length; i++)
            {
                if (i > 0)
                {
                    builder.Append("; ");
                }
                builder.Append(values[i]);
            }
            return builder.ToString();
        }
    }

    /// <summary>
    /// A value and its derivatives, where the derivatives are of another type than the value,
    /// such as a rotation with its angular velocity and acceleration.
    /// </summary>
    /// <typeparam name="T">The type of the value.</typeparam>
    /// <typeparam name="TDerivative">The type of the derivatives.</typeparam>
    [CSToJavaImmutableValueType]
    public struct Motion<T, TDerivative> : IMotion<T, TDerivative>, IEquatable<Motion<T, TDerivative>>
    {
        private readonly T m_value;
        private readonly TDerivative[] m_derivatives;

        /// <summary>Initializes a motion with a value and no derivatives.</summary>
        public Motion(T value)
        {
            m_value = value;
            m_derivatives = new TDerivative[0];
        }

        /// <summary>Initializes a motion with a value and its first derivative.</summary>
        public Motion(T value, TDerivative firstDerivative)
        {
            m_value = value;
            m_derivatives = new[] { firstDerivative };
        }

        /// <summary>Initializes a motion with a value and its first and second derivatives.</summary>
        public Motion(T value, TDerivative firstDerivative, TDerivative secondDerivative)
        {
            m_value = value;
            m_derivatives = new[] { firstDerivative, secondDerivative };
        }

        /// <summary>
        /// Initializes a motion from a value and an array of its derivatives in increasing order. The array is copied.
        /// </summary>
        public Motion(T value, TDerivative[] derivatives)
        {
            m_value = value;
            m_derivatives = (TDerivative[])derivatives.Clone();
        }

        /// <summary>Gets the value.</summary>
        public T Value
        {
            get { return m_value; }
        }

        /// <summary>Gets the first derivative.</summary>
        public TDerivative FirstDerivative
        {
            get { return this[1]; }
        }

        /// <summary>Gets the second derivative.</summary>
        public TDerivative SecondDerivative
        {
            get { return this[2]; }
        }

        /// <summary>Gets the highest order of derivative held; 0 for a value alone.</summary>
        public int Order
        {
            get { return m_derivatives == null ? 0 : m_derivatives.Length; }
        }

        /// <summary>
        /// Gets the derivative of the given order (1 and up). Order 0 gives the value, when it is a <typeparamref name="TDerivative"/>.
        /// </summary>
        public TDerivative this[int order]
        {
            get
            {
                if (order == 0 && (object)m_value is TDerivative)
                {
                    return (TDerivative)(object)m_value;
                }
                if (order < 1 || order > Order)
                {
                    throw new ArgumentOutOfRangeException("order", Coordinates.CoreLocalization.MotionDoesNotContainRequestedInformation);
                }
                return m_derivatives[order - 1];
            }
        }

        /// <inheritdoc/>
        public bool Equals(Motion<T, TDerivative> other)
        {
            if (!Equals(m_value, other.m_value) || Order != other.Order)
            {
                return false;
            }
            for (int i = 0; i < Order; i++)
            {
                if (!Equals(m_derivatives[i], other.m_derivatives[i]))
                {
                    return false;
                }
            }
            return true;
        }

        /// <inheritdoc/>
        public override bool Equals(object obj)
        {
            return obj is Motion<T, TDerivative> && Equals((Motion<T, TDerivative>)obj);
        }

        /// <inheritdoc/>
        public override int GetHashCode()
        {
            int hash = m_value == null ? 17 : m_value.GetHashCode();
            for (int i = 0; i < Order; i++)
            {
                hash = hash * 31 + (m_derivatives[i] == null ? 0 : m_derivatives[i].GetHashCode());
            }
            return hash;
        }

        /// <summary>Returns the value and derivatives, separated by "; ".</summary>
        public override string ToString()
        {
            var builder = new StringBuilder();
            builder.Append(m_value);
            for (int i = 0; i < Order; i++)
            {
                builder.Append("; ");
                builder.Append(m_derivatives[i]);
            }
            return builder.ToString();
        }
    }
}
