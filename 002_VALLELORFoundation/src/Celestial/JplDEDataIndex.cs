namespace VALLELOR.Foundation.Celestial
{
    /// <summary>
    /// The series held in a JPL DE file, numbered in the order of the file's coefficient index table.
    /// </summary>
    public enum JplDEDataIndex
    {
        /// <summary>Mercury.</summary>
        Mercury = 0,
        /// <summary>Venus.</summary>
        Venus = 1,
        /// <summary>The Earth-Moon barycenter.</summary>
        EarthMoonBarycenter = 2,
        /// <summary>Mars.</summary>
        Mars = 3,
        /// <summary>Jupiter.</summary>
        Jupiter = 4,
        /// <summary>Saturn.</summary>
        Saturn = 5,
        /// <summary>Uranus.</summary>
        Uranus = 6,
        /// <summary>Neptune.</summary>
        Neptune = 7,
        /// <summary>Pluto.</summary>
        Pluto = 8,
        /// <summary>The Moon, relative to the Earth.</summary>
        Moon = 9,
        /// <summary>The Sun.</summary>
        Sun = 10,
        /// <summary>Nutation in longitude and obliquity (two coordinates).</summary>
        Nutation = 11,
        /// <summary>The Moon's libration angles.</summary>
        Libration = 12,
    }
}
