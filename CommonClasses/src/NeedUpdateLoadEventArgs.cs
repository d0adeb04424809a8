/*
 * Carries one boolean as event data, set only through the constructor and read-only afterwards.
 */
using System;

namespace CommonClasses
{
    public class NeedUpdateLoadEventArgs : EventArgs
    {
        public bool NeedUpdateLoad { get; }
        public NeedUpdateLoadEventArgs(bool needUpdateLoad)
        {
            NeedUpdateLoad = needUpdateLoad;
        }
    }
}
