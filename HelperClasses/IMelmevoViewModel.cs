using System;

namespace HelperClasses
{   
    public interface  IMelmevoViewModel
    {
        void ExportModuleConfiguration();
        void ImportModuleConfiguration();
        /// <summary>
        /// Same progress events as IMelmevoModule, so a module can forward them.
        /// </summary>
        event EventHandler<ProgressUpdatedEventArgs> ProgressUpdated;
        event EventHandler ProgressComplete;
    }
}
