using System;

namespace PrinoVex.Recovery.Email
{
    /// <summary>
    /// Settings of a reader, kept with it when a scan is saved (XML or binary).
    /// </summary>
    [Serializable]
    public class AdvSettings
    {
    }
}
