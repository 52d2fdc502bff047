namespace VALLELOR.Foundation.Celestial
{
    /// <summary>
    /// The bodies whose centers of mass a JPL DE file gives. Each value equals the <see cref="JplDEDataIndex"/>
    /// of its series; the Earth is derived from the Earth-Moon barycenter series and the Moon's.
    /// </summary>
    public enum JplDECentralBody
    {
        /// <summary>Mercury.</summary>
        Mercury = JplDEDataIndex.Mercury,
        /// <summary>Venus.</summary>
        Venus = JplDEDataIndex.Venus,
        /// <summary>The Earth.</summary>
        Earth = JplDEDataIndex.EarthMoonBarycenter,
        /// <summary>Mars.</summary>
        Mars = JplDEDataIndex.Mars,
        /// <summary>Jupiter.</summary>
        Jupiter = JplDEDataIndex.Jupiter,
        /// <summary>Saturn.</summary>
        Saturn = JplDEDataIndex.Saturn,
        /// <summary>Uranus.</summary>
        Uranus = JplDEDataIndex.Uranus,
        /// <summary>Neptune.</summary>
        Neptune = JplDEDataIndex.Neptune,
        /// <summary>Pluto.</summary>
        Pluto = JplDEDataIndex.Pluto,
        /// <summary>The Moon.</summary>
        Moon = JplDEDataIndex.Moon,
        /// <summary>The Sun.</summary>
        Sun = JplDEDataIndex.Sun,
    }
}
