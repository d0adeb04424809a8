/*
 * Passes one boolean to event handlers; its value is fixed when the object is constructed.
 */
using System;

namespace CommonClasses
{
    public class UpdateLoadErrorEventArgs : EventArgs
    {
        public bool UpdateLoadError { get; }
        public UpdateLoadErrorEventArgs(bool updateLoadError)
        {
            UpdateLoadError = updateLoadError;
        }
    }
}
