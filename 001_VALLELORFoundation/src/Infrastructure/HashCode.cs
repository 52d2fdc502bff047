using System;
using System.Collections.Generic;

namespace VALLELOR.Foundation.Infrastructure
{
    /// <summary>
    /// Represents a static type to help combine hash codes into other hash codes that might
    /// represent more complex objects with more properties than a single hash code can accommodate.
    /// </summary>
    public static class HashCode
    {
        /// <summary>
        /// Combines two hash codes into one hash code
        /// </summary>
        /// <param name="hash1">The first hash code.</param>
        /// <param name="hash2">The second hash code.</param>
        /// <returns>A hash code that represents the values of <paramref name="hash1"/> and <paramref name="hash2"/>.</returns>
        public static Int32 Combine(Int32 hash1, Int32 hash2)
        {
            // Unchecked so that overflow wraps regardless of project settings.
            unchecked
            {
                // The low 16 bits of hash2 are added and the high 16 bits are shifted and xored
                // in. Worked example: Combine(1, 0) gives fst 65537 after the shift step and
                // returns 65537 + 32 = 65569.
                var fst = (UInt32)hash1 + ((UInt32)hash2 & 0xFFFFU);
                var snd = ((UInt32)hash2 & 0xFFFF0000U) >> 5 ^ fst;
                fst = fst << 16 ^ snd;

                // The final add of fst >> 11 spreads high bits into the low bits.
                return (Int32)fst + (Int32)(fst >> 11);
            }
        }

        /// <summary>
        /// Combines three hash codes into one hash code.
        /// </summary>
        /// <param name="hash1">The first hash code.</param>
        /// <param name="hash2">The second hash code.</param>
        /// <param name="hash3">The third hash code.</param>
        /// <returns>A hash code that represents the values of <paramref name="hash1"/>, <paramref name="hash2"/> and <paramref name="hash3"/>.</returns>
        public static Int32 Combine(Int32 hash1, Int32 hash2, Int32 hash3)
        {
            unchecked
            {
                var fst = (UInt32)hash1 + ((UInt32)hash2 & 0xFFFFU);
                var snd = ((UInt32)hash2 & 0xFFFF0000U) >> 5 ^ fst;
                fst = fst << 16 ^ snd;
                // Each further value is mixed in exactly as hash2 was, after the same >> 11
                // spreading step.
                fst += fst >> 11;
                fst += ((UInt32)hash3 & 0xFFFFU);
                snd = ((UInt32)hash3 & 0xFFFF0000U) >> 5 ^ fst;
                fst = fst << 16 ^ snd;

                return (Int32)fst + (Int32)(fst >> 11);
            }
        }

        /// <summary>
        /// Combines four hash codes into one hash code.
        /// </summary>
        /// <param name="hash1">The first hash code.</param>
        /// <param name="hash2">The second hash code.</param>
        /// <param name="hash3">The third hash code.</param>
        /// <param name="hash4">The fourth hash code.</param>
        /// <returns>A hash code that represents the values of <paramref name="hash1"/>, <paramref name="hash2"/>, 
        /// <paramref name="hash3"/>, and <paramref name="hash4"/>.</returns>
        public static Int32 Combine(Int32 hash1, Int32 hash2, Int32 hash3, Int32 hash4)
        {
            unchecked
            {
                var fst = (UInt32)hash1 + ((UInt32)hash2 & 0xFFFFU);
                var snd = ((UInt32)hash2 & 0xFFFF0000U) >> 5 ^ fst;

                fst = fst << 16 ^ snd;
                fst += fst >> 11;
                fst += ((UInt32)hash3 & 0xFFFFU);
                snd = ((UInt32)hash3 & 0xFFFF0000U) >> 5 ^ fst;
                fst = fst << 16 ^ snd;
                fst += fst >> 11;
                fst += ((UInt32)hash4 & 0xFFFFU);
                snd = ((UInt32)hash4 & 0xFFFF0000U) >> 5 ^ fst;
                fst = fst << 16 ^ snd;

                return (Int32)fst + (Int32)(fst >> 11);
            }
        }

        /// <summary>
        /// Combines five hash codes into one hash code.
        /// </summary>
        /// <param name="hash1">The first hash code.</param>
        /// <param name="hash2">The second hash code.</param>
        /// <param name="hash3">The third hash code.</param>
        /// <param name="hash4">The fourth hash code.</param>
        /// <param name="hash5">The fifth hash code.</param>
        /// <returns>A hash code that represents the values of <paramref name="hash1"/>, <paramref name="hash2"/>, 
        /// <paramref name="hash3"/>, <paramref name="hash4"/>, and <paramref name="hash5"/>.</returns>
        public static Int32 Combine(Int32 hash1, Int32 hash2, Int32 hash3, Int32 hash4, Int32 hash5)
        {
            unchecked
            {
                var fst = (UInt32)hash1 + ((UInt32)hash2 & 0xFFFFU);
                var snd = ((UInt32)hash2 & 0xFFFF0000U) >> 5 ^ fst;

                fst = fst << 16 ^ snd;
                fst += fst >> 11;
                fst += ((UInt32)hash3 & 0xFFFFU);
                snd = ((UInt32)hash3 & 0xFFFF0000U) >> 5 ^ fst;
                fst = fst << 16 ^ snd;
                fst += fst >> 11;
                fst += ((UInt32)hash4 & 0xFFFFU);
                snd = ((UInt32)hash4 & 0xFFFF0000U) >> 5 ^ fst;
                fst = fst << 16 ^ snd;
                fst += fst >> 11;
                fst += ((UInt32)hash5 & 0xFFFFU);
                snd = ((UInt32)hash5 & 0xFFFF0000U) >> 5 ^ fst;
                fst = fst << 16 ^ snd;

                return (Int32)fst + (Int32)(fst >> 11);
            }
        }

        /// <summary>
        /// Combines a set of hash codes.
        /// </summary>
        /// <param name="hashes">Any number hash codes.</param>
        /// <returns>A hash code that represents the passed in hash codes.</returns>
        public static Int32 Combine(params Int32[] hashes)
        {
            unchecked
            {
                // Seeded with the count. An empty array returns 0, and a null array throws
                // NullReferenceException here. Calls with two to five Int32 arguments bind to the
                // fixed overloads instead, so their results are not comparable with this one.
                var fst = (UInt32)hashes.Length;
                for (var i = 0; i < hashes.Length; i++)
                {
                    var hashValue = (UInt32)hashes[i];
                    fst += hashValue & 0xFFFFU;
                    var snd = (hashValue & 0xFFFF0000U) >> 5 ^ fst;
                    fst = fst << 16 ^ snd;
                    fst += fst >> 11;
                }

                // Unlike the fixed overloads, there is no extra add after the loop, because the
                // loop already ends each step with fst >> 11.
                return (Int32)fst;
            }
        }

        /// <summary>
        /// Finalizes the hash code.  This should be the last call in obtaining a hash code.
        /// Collisions observed before finalization will persist after finalization.
        /// </summary>
        /// <param name="hashCode">The hash code to finalize.</param>
        /// <returns>A final hash code.</returns>
        public static Int32 FinalizeHash(Int32 hashCode)
        {
            unchecked
            {
                // Extra bit mixing over the combined value. It is applied once, at the end.
                hashCode = hashCode ^ (hashCode << 3);
                hashCode = hashCode + (hashCode >> 5);
                hashCode = hashCode ^ (hashCode << 4);
                hashCode = hashCode + (hashCode >> 17);
                hashCode = hashCode ^ (hashCode << 25);
                hashCode = hashCode + (hashCode >> 6);
                return hashCode;
            }
        }

        /// <summary>
        /// Gets the hash code of an object, returning zero if it is <see langword="null"/>.
        /// </summary>
        /// <param name="o">The object to obtain a hash code for.</param>
        /// <returns>The hash code of <paramref name="o"/>, or zero if the object is <see langword="null"/>.</returns>
        public static Int32 GetHashCode(Object o)
        {
            // A null object hashes to 0, so it cannot be told apart from an object whose own hash
            // is 0.
            return (o != null) ? o.GetHashCode() : 0;
        }

        /// <summary>
        /// Gets the hash code of a string, returning zero if it is <see langword="null"/>.
        /// </summary>
        /// <param name="s">The string to obtain a hash code for.</param>
        /// <returns>The hash code of <paramref name="s"/>, or zero if the string is <see langword="null"/>.</returns>
        public static Int32 GetHashCode(String s)
        {
            return (s != null) ? s.GetHashCode() : 0;
        }

        /// <summary>
        /// Gets a hash code of a collection, returning zero if it is <see langword="null"/>.
        /// </summary>
        /// <typeparam name="T">The type of the collection to obtain the hash code of.</typeparam>
        /// <param name="collection">The collection to obtain a hash code for.</param>
        /// <returns>
        /// The hash code of <paramref name="collection"/>, or zero if the collection is <see langword="null"/>.
        /// </returns>
        public static Int32 GetHashCode<T>(IEnumerable<T> collection)
        {
            if (collection == null)
                return 0;

            // Starts from 0, so a null collection and an empty one both give 0. Null items
            // contribute 0, and value-type items are boxed by the object cast.
            Int32 codes = 0;
            foreach (var item in collection)
                codes = Combine(codes, GetHashCode((object)item));

            return codes;
        }
    }
}
