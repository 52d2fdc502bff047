using System;
using VALLELOR.Foundation;

namespace VALLELOR.Foundation.Celestial
{
   /// <summary>
   /// Represents the nutation angles. Nutation refers to short-period periodic oscillations in the mean obliquity and
   /// right ascension of the equinox. Long-term nutation causes the obliquity to vary from 22.1 to 24.5 degrees over
   /// a period of 41,000 years. Short-period oscillations, on the order of days and weeks, are similar to the physical
   /// nutations of a top as the Earth's precessional axis slowly sweeps out its circular cycle.
   /// </summary>
   public sealed class Nutation : IEquatable<Nutation>
   {
      /// <summary>
      /// Initializes a new instance of the Nutation class.
      /// </summary>
      /// <param name="longitude">The longitude of the ascending node of the disturbed lunar orbit on the ecliptic.</param>
      /// <param name="obliquity">The obliquity of the disturbing body's (moon's) orbit, relative to the host planet's (earth's) equator of date.</param>
      /// <param name="omega">The precession angle.</param>
      public Nutation(double longitude, double obliquity, double omega)
      {
         // The three angles are fixed at construction and read-only afterwards, which keeps the
         // hash stable while an instance sits in a hashed collection.
         m_longitude = longitude;
         m_obliquity = obliquity;
         m_omega = omega;
      }

      /// <summary>
      /// Gets the longitude angle of the nutation.
      /// </summary>
      /// <value>Angle representing the longitude of the ascending node of the disturbed lunar orbit on the ecliptic.</value>
      public double Longitude { get { return m_longitude; } }

      /// <summary>
      /// Gets the obliquity angle of the nutation.
      /// </summary>
      /// <value>The Obliquity of the disturbing body's (moon's) orbit, relative to the host planet's (earth's) equator of date.</value>
      public double Obliquity { get { return m_obliquity; } }

      /// <summary>
      /// Gets the precession angle of the nutation.
      /// </summary>
      /// <value>Angle representing the precession angle.</value>
      public double Omega { get { return m_omega; } }

      #region IEquatable Members

      /// <summary>
      /// Indicates whether another instance holds exactly the same angles as this instance.
      /// </summary>
      /// <param name="other">The instance to compare with.</param>
      /// <returns>True if the angles are identical, false otherwise.</returns>
      public bool
      Equals(Nutation other)
      {
         // Exact double comparison: angles differing by rounding are unequal, and a NaN angle
         // makes an instance unequal to itself through Equals.
         return !ReferenceEquals(other, null) &&
                m_longitude == other.m_longitude &&
                m_obliquity == other.m_obliquity &&
                m_omega == other.m_omega;
      }
      #endregion

      #region Overriden Methods
      /// <summary>
      /// Determines whether the specified <see cref="System.Object"/> is equal to the current <see cref="Nutation"/>.
      /// </summary>
      /// <param name="obj">The <see cref="System.Object"/> to compare with the current <see cref="Nutation"/>.</param>
      /// <returns>
      /// true if the specified <see cref="System.Object"/> is equal to the current
      /// <see cref="Nutation"/>; otherwise, false.
      /// </returns>
      public override bool Equals(object obj)
      {
         Nutation instance = obj as Nutation;
         return instance != null && Equals(instance);
      }

      /// <summary>
      /// Serves as a hash function for a particular type.
      /// </summary>
      /// <returns>
      /// A hash code for the current <see cref="Nutation"/>.
      /// </returns>
      public override int GetHashCode()
      {
         // XOR is order-insensitive, so swapped angle values hash alike; equal instances still
         // always hash alike, as equality needs.
         return m_longitude.GetHashCode() ^
                m_obliquity.GetHashCode() ^
                m_omega.GetHashCode();
      }
      #endregion
      #region Static Operator Overloads
      /// <summary>
      /// The equality operator (==). Typically, reference objects should reference equal
      /// only if they are the same instance. However, several definitional types have been
      /// created which serve no purpose other than to hold data (isolate certain data types
      /// and facilitate passing sets of data into functions as a group). In this case, returning
      /// true for the == operator if all data being held are equivalent greatly simplifies
      /// processing (code need not write a compare loop) without any drawbacks. The operator
      /// returns true when the data of the parameters are identical.
      /// </summary>
      /// <param name="left">The instance to the left of the == operator.</param>
      /// <param name="right">The instance to the right of the == operator.</param>
      /// <returns>bool indicating true when the instances contain identical data.</returns>
      public static bool operator ==(Nutation left, Nutation right)
      {
         // Reference equality first covers both-null and same-instance; otherwise a null left side
         // gives false instead of throwing.
         return ReferenceEquals(left, right) ||
                (!ReferenceEquals(left, null) && left.Equals(right));
      }

      /// <summary>
      /// The inequality operator (!=). Typically, reference objects should reference equal
      /// only if they are the same instance. However, several definitional types have been
      /// created which serve no purpose other than to hold data (isolate certain data types
      /// and facilitate passing sets of data into functions as a group). In this case, returning
      /// true for the == operator if all data being held are equivalent greatly simplifies
      /// processing (code need not write a compare loop) without any drawbacks. This operator
      /// returns true with then the data of the parameters are NOT identical.
      /// </summary>
      /// <param name="left">The instance to the left of the != operator.</param>
      /// <param name="right">The instance to the right of the != operator.</param>
      /// <returns>bool indicating true when the instances hold different data.</returns>
      public static bool operator !=(Nutation left, Nutation right)
      {
         // Defined through == so the two operators can never disagree.
         return !(left == right);
      }
      #endregion

      private readonly double m_longitude;  // the longitude of the ascending node of the disturbed lunar orbit on the ecliptic
      private readonly double m_obliquity;  // The obliquity of the disturbing body's (moon's) orbit, relative to the host planet's (earth's) equator of date.
      private readonly double m_omega;      // precession angle
   }
}
