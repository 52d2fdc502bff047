namespace VALLELOR.Foundation.Geometry
{
    /// <summary>
    /// The direction in which a signal travels along a link, as seen from the object of interest.
    /// </summary>
    public enum SignalDirection
    {
        /// <summary>The signal leaves the object (it is transmitted).</summary>
        Transmit,

        /// <summary>The signal arrives at the object (it is received).</summary>
        Receive,
    }
}
