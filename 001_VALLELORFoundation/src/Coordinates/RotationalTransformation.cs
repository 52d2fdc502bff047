using System;
using VALLELOR.Foundation.Infrastructure;
using VALLELOR.Foundation.NumericalMethods;

namespace VALLELOR.Foundation.Coordinates
{
    /// <summary>
    /// Encapsulation of a rotational transformation.
    /// </summary>
    public static class RotationalTransformation
    {
        /// <summary>
        /// Inverts a <see cref="Motion{UnitQuaternion, Cartesian}"/>.
        /// </summary>
        /// <param name="motion">The <see cref="Motion{UnitQuaternion, Cartesian}"/> to invert.</param>
        /// <param name="order">The order of the transformation to compute.</param>
        /// <returns>The inverted <see cref="Motion{UnitQuaternion, Cartesian}"/>.</returns>
        public static Motion<UnitQuaternion, Cartesian> Invert(
            Motion<UnitQuaternion, Cartesian> motion,
            int order)
        {
            // The inverse of a unit quaternion is its conjugate. It is computed before any order
            // check, so even an order of zero or below still returns the inverted value.
            UnitQuaternion invertedValue = motion.Value.Conjugate();

            // The result order is capped by both the requested order and the input's stored order.
            // If either is below 1, only the value is returned.
            if (order < 1 || motion.Order < 1)
            {
                return new Motion<UnitQuaternion, Cartesian>(invertedValue);
            }

            // if we get here we are processing the first derivative.

            Cartesian firstDerivInBody = motion[1].Invert();
            // Reversing the rate is not enough by itself. It is also rotated by the original
            // value, so it is expressed in the frame the inverted transformation starts from.
            Cartesian firstDeriv = firstDerivInBody.Rotate(motion.Value);

            // The same cap applies again. A motion with only a rate returns two terms even if
            // order 2 was asked for.
            if (order < 2 || motion.Order < 2)
            {
                return new Motion<UnitQuaternion, Cartesian>(invertedValue, firstDeriv);
            }

            // if we get here we are processing the second derivative.

            Cartesian secondDerivInBody = motion[2].Invert();
            Cartesian secondDeriv = secondDerivInBody.Rotate(motion.Value);

            return new Motion<UnitQuaternion, Cartesian>(invertedValue, firstDeriv, secondDeriv);
        }

        /// <summary>
        /// Composes two rotational transformations.
        /// </summary>
        /// <param name="first">The first <see cref="Motion{UnitQuaternion, Cartesian}"/>.</param>
        /// <param name="second">The second <see cref="Motion{UnitQuaternion, Cartesian}"/>.</param>
        /// <param name="order">The order of the resulting <see cref="Motion{UnitQuaternion, Cartesian}"/>.</param>
        /// <returns>
        /// A new <see cref="Motion{UnitQuaternion, Cartesian}"/> composed of the second 
        /// transformation applied on top of the first.
        /// </returns>
        public static Motion<UnitQuaternion, Cartesian> Compose(
            Motion<UnitQuaternion, Cartesian> first,
            Motion<UnitQuaternion, Cartesian> second,
            int order)
        {
            // The product order matters because quaternion products do not commute. The second
            // transformation is applied on top of the first.
            UnitQuaternion newValue = first.Value * second.Value;

            if (order < 1 || first.Order < 1 || second.Order < 1)
            {
                return new Motion<UnitQuaternion, Cartesian>(newValue);
            }

            // The first transformation's rates are re-expressed through this conjugate before the
            // second's rates are added. It is computed once and reused for both derivative orders.
            UnitQuaternion secondIValueConjugated = second.Value.Conjugate();

            // if we get here we are computing the first derivative.
            Cartesian firstDeriv = first[1].Rotate(secondIValueConjugated) + second[1];

            // The second derivative is produced only when all three orders reach 2. Otherwise the
            // result stops at the first derivative.
            if (order < 2 || first.Order < 2 || second.Order < 2)
            {
                return new Motion<UnitQuaternion, Cartesian>(newValue, firstDeriv);
            }

            // If here, we are computing second derivatives.
            Cartesian secondDeriv = first[2].Rotate(secondIValueConjugated) + second[2];

            return new Motion<UnitQuaternion, Cartesian>(newValue, firstDeriv, secondDeriv);
        }

        /// <summary>
        /// Composes a <see cref="Motion{UnitQuaternion, Cartesian}"/> and an <see cref="ElementaryRotation"/>. 
        /// </summary>
        /// <param name="first">The <see cref="Motion{UnitQuaternion, Cartesian}"/> to compose.</param>
        /// <param name="second">The <see cref="ElementaryRotation"/> to compose.</param>
        /// <param name="order">The order of the resulting <see cref="Motion{UnitQuaternion, Cartesian}"/>.</param>
        /// <returns>
        /// A new <see cref="Motion{UnitQuaternion, Cartesian}"/> composed of the second 
        /// transformation applied on top of the first.
        /// </returns>
        [CSToJavaLeaveValueTypeArrayContentsUninitialized]
        public static Motion<UnitQuaternion, Cartesian> Compose(
            Motion<UnitQuaternion, Cartesian> first,
            ElementaryRotation second,
            int order)
        {
            // The result never holds more derivatives than first has. A zero or negative order
            // skips the array branch entirely.
            order = Math.Min(first.Order, order);

            // The elementary rotation carries no rates, so first's rates are only re-expressed
            // through its conjugate, as the general Compose does.
            UnitQuaternion composedValue = first.Value * second;

            if (order > 0)
            {
                // The length is the capped order, so the indexer on first is never asked past
                // first.Order.
                Cartesian[] values = new Cartesian[order];

                // Note that this is a loop over the range [0, order - 1], but since
                // derivative N is stored at index N - 1, this loops also uses the
                // range [0, order - 1] to reflect that we are querying the derivative
                // values at [1, order].
                for (int i = 0; i < order; ++i)
                {
                    values[i] = first[i + 1].Rotate(new UnitQuaternion(second).Conjugate());
                }

                return new Motion<UnitQuaternion, Cartesian>(composedValue, values);
            }
            else
            {
                return new Motion<UnitQuaternion, Cartesian>(composedValue);
            }
        }

        /// <summary>
        /// Composes an <see cref="ElementaryRotation"/> and a <see cref="Motion{UnitQuaternion, Cartesian}"/>. 
        /// </summary>
        /// <param name="first">The <see cref="ElementaryRotation"/> to compose.</param>
        /// <param name="second">The <see cref="Motion{UnitQuaternion, Cartesian}"/> to compose.</param>
        /// <param name="order">The order of the resulting <see cref="Motion{UnitQuaternion, Cartesian}"/>.</param>
        /// <returns>
        /// A new <see cref="Motion{UnitQuaternion, Cartesian}"/> composed of the first 
        /// transformation applied on top of the second.
        /// </returns>
        [CSToJavaLeaveValueTypeArrayContentsUninitialized]
        public static Motion<UnitQuaternion, Cartesian> Compose(
            ElementaryRotation first,
            Motion<UnitQuaternion, Cartesian> second,
            int order)
        {
            // The result never holds more derivatives than second has. A zero or negative order
            // returns only the value.
            order = System.Math.Min(second.Order, order);

            // The elementary rotation carries no rates, so the rates below are taken from second
            // unchanged.
            UnitQuaternion composedValue = first * second.Value;

            if (order > 0)
            {
                Cartesian[] values = new Cartesian[order];

                // Note that this is a loop over the range [0, order - 1], but since
                // derivative N is stored at index N - 1, this loops also uses the
                // range [0, order - 1] to reflect that we are querying the derivative
                // values at [1, order].
                for (int i = 0; i < order; ++i)
                {
                    values[i] = second[i + 1];
                }

                return new Motion<UnitQuaternion, Cartesian>(composedValue, values);
            }
            else
            {
                return new Motion<UnitQuaternion, Cartesian>(composedValue);
            }
        }

        /// <summary>
        /// Composes a <see cref="Motion{UnitQuaternion, Cartesian}"/> and an <see cref="AngleAxisRotation"/>. 
        /// </summary>
        /// <param name="first">The <see cref="Motion{UnitQuaternion, Cartesian}"/> to compose.</param>
        /// <param name="second">The <see cref="AngleAxisRotation"/> to compose.</param>
        /// <param name="order">The order of the resulting <see cref="Motion{UnitQuaternion, Cartesian}"/>.</param>
        /// <returns>
        /// A new <see cref="Motion{UnitQuaternion, Cartesian}"/> composed of the second 
        /// transformation applied on top of the first.
        /// </returns>
        [CSToJavaLeaveValueTypeArrayContentsUninitialized]
        public static Motion<UnitQuaternion, Cartesian> Compose(
            Motion<UnitQuaternion, Cartesian> first,
            AngleAxisRotation second,
            int order)
        {
            order = System.Math.Min(first.Order, order);

            // The angle-axis rotation is converted to a quaternion once. It carries no rates, so
            // first's rates are only re-expressed through its conjugate, as the general Compose
            // does.
            UnitQuaternion composedValue = new UnitQuaternion(second);
            UnitQuaternion newValue = first.Value * composedValue;

            if (order > 0)
            {
                Cartesian[] values = new Cartesian[order];

                // Note that this is a loop over the range [0, order - 1], but since
                // derivative N is stored at index N - 1, this loops also uses the
                // range [0, order - 1] to reflect that we are querying the derivative
                // values at [1, order].
                for (int i = 0; i < order; ++i)
                {
                    values[i] = first[i + 1].Rotate(composedValue.Conjugate());
                }

                return new Motion<UnitQuaternion, Cartesian>(newValue, values);
            }
            else
            {
                return new Motion<UnitQuaternion, Cartesian>(newValue);
            }
        }

        /// <summary>
        /// Composes an <see cref="AngleAxisRotation"/> and a <see cref="Motion{UnitQuaternion, Cartesian}"/>. 
        /// </summary>
        /// <param name="first">The <see cref="AngleAxisRotation"/> to compose.</param>
        /// <param name="second">The <see cref="Motion{UnitQuaternion, Cartesian}"/> to compose.</param>
        /// <param name="order">The order of the resulting <see cref="Motion{UnitQuaternion, Cartesian}"/>.</param>
        /// <returns>
        /// A new <see cref="Motion{UnitQuaternion, Cartesian}"/> composed of the first 
        /// transformation applied on top of the second.
        /// </returns>
        [CSToJavaLeaveValueTypeArrayContentsUninitialized]
        public static Motion<UnitQuaternion, Cartesian> Compose(
            AngleAxisRotation first,
            Motion<UnitQuaternion, Cartesian> second,
            int order)
        {
            order = System.Math.Min(second.Order, order);

            // The angle-axis rotation is converted to a quaternion once. It carries no rates, so
            // only the value changes.
            UnitQuaternion composedValue = new UnitQuaternion(first);
            UnitQuaternion newValue = composedValue * second.Value;

            if (order > 0)
            {
                Cartesian[] values = new Cartesian[order];

                // Note that this is a loop over the range [0, order - 1], but since
                // derivative N is stored at index N - 1, this loops also uses the
                // range [0, order - 1] to reflect that we are querying the derivative
                // values at [1, order].
                for (int i = 0; i < order; ++i)
                {
                    values[i] = second[i + 1];
                }

                return new Motion<UnitQuaternion, Cartesian>(newValue, values);
            }
            else
            {
                return new Motion<UnitQuaternion, Cartesian>(newValue);
            }
        }

        /// <summary>
        /// Transforms a <see cref="Motion{Cartesian}"/> using a <see cref="Motion{UnitQuaternion, Cartesian}"/>.
        /// </summary>
        /// <param name="rotationalTransformation">The <see cref="Motion{UnitQuaternion, Cartesian}"/> to apply to <paramref name="motion"/>.</param>
        /// <param name="motion">The <see cref="Motion{Cartesian}"/> to transform.</param>
        /// <param name="order">The order of the resulting transformation to compute.</param>
        /// <returns>The transformed <see cref="Motion{Cartesian}"/>.</returns>
        public static Motion<Cartesian> Transform(
            Motion<UnitQuaternion, Cartesian> rotationalTransformation,
            Motion<Cartesian> motion,
            int order)
        {
            Cartesian value = motion.Value;
            Cartesian transformedValue = value.Rotate(rotationalTransformation.Value);

            // Only the motion's order caps the result here. A rotation with fewer orders
            // contributes zero terms rather than shortening the output.
            if (order < 1 || motion.Order < 1)
            {
                return new Motion<Cartesian>(transformedValue);
            }

            Cartesian firstDerivInBody = motion[1];

            // This is the frame-rate term, rate cross position. For example, rate (0,0,1) and
            // position (1,0,0) give (0,1,0). With zero velocity, (0,-1,0) is then rotated.
            Cartesian dcmFirstVelocity = (rotationalTransformation.Order < 1) ? Cartesian.Zero : rotationalTransformation[1].Cross(value);
            // The term is subtracted before rotating, so both vectors are combined in the same
            // frame.
            Cartesian firstDeriv = (firstDerivInBody - dcmFirstVelocity).Rotate(rotationalTransformation.Value);

            if (order < 2 || motion.Order < 2)
            {
                return new Motion<Cartesian>(
                    transformedValue,
                    firstDeriv);
            }

            // By vector algebra, rate x (2v - rate x r) equals 2 rate x v - rate x (rate x r). One
            // cross product therefore covers both the Coriolis and centripetal terms. It reuses
            // the first-order term computed above.
            Cartesian dcmSecondVelocity = (rotationalTransformation.Order < 1) ? Cartesian.Zero : rotationalTransformation[1].Cross(2.0 * firstDerivInBody - dcmFirstVelocity);
            // The angular-acceleration term is zero when the rotation stops at its rate. The terms
            // above still apply in that case.
            Cartesian dcmAcceleration = (rotationalTransformation.Order < 2) ? Cartesian.Zero : rotationalTransformation[2].Cross(value);

            Cartesian secondDerivInBody = motion[2];

            Cartesian secondDeriv = (secondDerivInBody - dcmAcceleration - dcmSecondVelocity).Rotate(rotationalTransformation.Value);

            return new Motion<Cartesian>(
                transformedValue,
                firstDeriv,
                secondDeriv);
        }
    }
}
