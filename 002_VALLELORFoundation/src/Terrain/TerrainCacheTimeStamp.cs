using System;
namespace VALLELOR.Foundation.Terrain
{
    /// <summary>
    /// Represents a time stamp that may be used to compare "dates" in the <see cref="TerrainLocator"/>'s cache.
    /// </summary>
    public struct TerrainCacheTimeStamp : IComparable<TerrainCacheTimeStamp>, IEquatable<TerrainCacheTimeStamp>
    {
        /// <summary>
        /// The only state. Ordering, equality and hashing all use this one value.
        /// </summary>
        internal long TimeStamp;

        /// <summary>
        /// Only code inside the assembly can create stamps with a value. The default struct value
        /// has a stamp of zero.
        /// </summary>
        internal TerrainCacheTimeStamp(long timeStamp)
        {
            TimeStamp = timeStamp;
        }

        /// <summary>
        /// Compares two time stamps.
        /// </summary>
        /// <param name="left">The first time stamp</param>
        /// <param name="right">The second time stamp</param>
        /// <returns>True if <paramref name="left"/> is less than <paramref name="right"/>.</returns>
        public static bool operator <(TerrainCacheTimeStamp left, TerrainCacheTimeStamp right)
        {
            // These operators order the same way as CompareTo, so sorting with either gives the
            // same result.
            return left.TimeStamp < right.TimeStamp;
        }

        /// <summary>
        /// Compares two time stamps.
        /// </summary>
        /// <param name="left">The first time stamp</param>
        /// <param name="right">The second time stamp</param>
        /// <returns>True if <paramref name="left"/> is greater than <paramref name="right"/>.</returns>
        public static bool operator >(TerrainCacheTimeStamp left, TerrainCacheTimeStamp right)
        {
            return left.TimeStamp > right.TimeStamp;
        }

        /// <summary>
        /// Compares two time stamps.
        /// </summary>
        /// <param name="left">The first time stamp</param>
        /// <param name="right">The second time stamp</param>
        /// <returns>True if <paramref name="left"/> is less than or equal to <paramref name="right"/>.</returns>
        public static bool operator <=(TerrainCacheTimeStamp left, TerrainCacheTimeStamp right)
        {
            return left.TimeStamp <= right.TimeStamp;
        }

        /// <summary>
        /// Compares two time stamps.
        /// </summary>
        /// <param name="left">The first time stamp</param>
        /// <param name="right">The second time stamp</param>
        /// <returns>True if <paramref name="left"/> is greater than or equal to <paramref name="right"/>.</returns>
        public static bool operator >=(TerrainCacheTimeStamp left, TerrainCacheTimeStamp right)
        {
            return left.TimeStamp >= right.TimeStamp;
        }

        /// <summary>
        /// Checks two time stamps for equality.
        /// </summary>
        /// <param name="left">The first time stamp</param>
        /// <param name="right">The second time stamp</param>
        /// <returns>True if <paramref name="left"/> equals <paramref name="right"/>.</returns>
        public static bool operator ==(TerrainCacheTimeStamp left, TerrainCacheTimeStamp right)
        {
            return left.TimeStamp == right.TimeStamp;
        }

        /// <summary>
        /// Checks two time stamps for inequality.
        /// </summary>
        /// <param name="left">The first time stamp</param>
        /// <param name="right">The second time stamp</param>
        /// <returns>True if <paramref name="left"/> does not equal <paramref name="right"/>.</returns>
        public static bool operator !=(TerrainCacheTimeStamp left, TerrainCacheTimeStamp right)
        {
            return left.TimeStamp != right.TimeStamp;
        }

        /// <summary>
        /// Compares this time stamp to another.
        /// </summary>
        /// <param name="other">The other time stamp with which to compare.</param>
        /// <returns>Negative if this value is less than <paramref name="other"/>, 0 if they are equal, or
        /// positive if this value is greater than <paramref name="other"/></returns>
        public int CompareTo(TerrainCacheTimeStamp other)
        {
            // Uses long.CompareTo instead of subtracting, which avoids overflow when stamps are
            // far apart.
            return TimeStamp.CompareTo(other.TimeStamp);
        }

        /// <summary>
        /// Checks if this time stamp is the same as another.
        /// </summary>
        /// <param name="other">The other time stamp with which to compare.</param>
        /// <returns>True if this time stamp is the same as <paramref name="other"/>.</returns>
        public bool Equals(TerrainCacheTimeStamp other)
        {
            return TimeStamp.Equals(other.TimeStamp);
        }

        /// <summary>
        /// Checks if an object equals this time stamp.
        /// </summary>
        /// <param name="obj">The object with which to compare.</param>
        /// <returns>True if <paramref name="obj"/> is a <see cref="TerrainCacheTimeStamp"/> and equals this time stamp.</returns>
        public override bool Equals(object obj)
        {
            // A boxed stamp equals only another boxed stamp of this type. A long holding the same
            // number does not.
            return obj is TerrainCacheTimeStamp && Equals((TerrainCacheTimeStamp)obj);
        }

        /// <summary>
        /// Gets a hash code for this time stamp.
        /// </summary>
        /// <returns>The hash code for this time stamp.</returns>
        public override int GetHashCode()
        {
            // Equal stamps always hash the same way, as dictionary keys require.
            return TimeStamp.GetHashCode();
        }
    }
}
