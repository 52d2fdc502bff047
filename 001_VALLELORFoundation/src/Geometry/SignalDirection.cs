namespace VALLELOR.Foundation.Geometry
{
    /// <summary>
    /// The direction in which a signal travels along a link, as seen from the object of interest.
    /// The value is the sign of the light travel time applied to the other end's date.
    /// </summary>
    public enum SignalDirection
    {
        /// <summary>The signal leaves the object (it is transmitted).</summary>
        Transmit = 1,

        /// <summary>The signal arrives at the object (it is received).</summary>
        Receive = -1,
    }
}
