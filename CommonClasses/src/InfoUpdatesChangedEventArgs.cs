/*
 * Wraps a VersionInfo array as event data; the constructor keeps the caller's array reference
 * rather than a copy.
 */
using CommonClasses.Routes;
using System;

namespace CommonClasses
{
    public class InfoUpdatesChangedEventArgs : EventArgs
    {
        public VersionInfo[] InfoUpdates { get; }
        public InfoUpdatesChangedEventArgs(VersionInfo[] infoUpdates)
        {
            InfoUpdates = infoUpdates;
        }
    }
}
