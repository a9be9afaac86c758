using System;

namespace HelperClasses
{
    public class ProgressUpdatedEventArgs : EventArgs
    {
        public readonly string ProgressText;
        /// <summary>
        /// No range check is made; any int, negative or above 100, is stored as given.
        /// </summary>
        public readonly int PercentDone;
        public ProgressUpdatedEventArgs(string ProgressText,int PercentDone)
        {
            this.ProgressText = ProgressText;
            this.PercentDone = PercentDone;
        }
    }
}
