using System;
using System.Windows.Threading;

namespace HelperClasses
{
    public static class Helper
    {
        /// <summary>
        /// Wait for tasks to finish before returning 
        /// </summary>
        public static void WaitForPriority()
        {
            WaitForPriority(DispatcherPriority.ContextIdle);

        }
        /// <summary>
        /// Wait for tasks to finish before returning 
        /// </summary>
        /// <param name="priority">Wait until the tasks to this priority or lower has completed.</param>
        public static void WaitForPriority(DispatcherPriority priority)
        {
            DispatcherFrame frame = new DispatcherFrame();
            // The queued callback ends the frame. PushFrame keeps pumping messages until that
            // callback runs, so work queued at a higher priority is processed first.
            DispatcherOperation dispatcherOperation = Dispatcher.CurrentDispatcher.BeginInvoke(
           priority, new DispatcherOperationCallback(ExitFrameOperation), frame);
            Dispatcher.PushFrame(frame);
            // If the frame exited before the callback ran, the callback still in the queue is
            // aborted.
            if (dispatcherOperation.Status != System.Windows.Threading.DispatcherOperationStatus.Completed)
            {
                dispatcherOperation.Abort();
            }
        }

        private static Object ExitFrameOperation(Object obj)
        {
            ((DispatcherFrame)obj).Continue = false;
            return null;
        }
    }
}
