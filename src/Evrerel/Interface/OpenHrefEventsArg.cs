using System;

namespace Evrerel.Interface
{
    /// <summary>
    /// Carries the target of a clicked link to event handlers; Href is set only at construction.
    /// </summary>
    public class OpenHrefEventsArg : EventArgs
    {
        public OpenHrefEventsArg(string href)
        {
            Href = href;
        }
        public string Href { get; private set; }
    }
}
