/*
 * Wraps one boolean as event data that handlers can read but not change.
 */
using System;

namespace CommonClasses
{
    public class UpdateIsReadyEventArgs : EventArgs
    {
        public bool UpdateIsReady { get; }
        public UpdateIsReadyEventArgs(bool updateIsReady)
        {
            UpdateIsReady = updateIsReady;
        }
    }
}
