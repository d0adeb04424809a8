/*
 * Carries an integer update day as event data, set only through the constructor.
 */
using System;

namespace CommonClasses
{
    public class ChangeUpdateDayEventArgs : EventArgs
    {
        public int UpdateDay { get; }
        public ChangeUpdateDayEventArgs(int updateDay)
        {
            UpdateDay = updateDay;
        }
    }
}
