// Placeholder: nothing sets or binds this control, so it draws nothing and only keeps its place
// in the dialogs that name it.
using System.Windows.Controls;

namespace Melmevo.WPF.Controls
{
    /// <summary>
    /// Placeholder for a diagram of a CAN bit's timing.
    /// </summary>
    public class CANBitTimingDiagram : Control
    {
    }
}
