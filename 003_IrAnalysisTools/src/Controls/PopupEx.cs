/*
 * Popup subclass with no members of its own; it behaves like Popup.
 */
using System.Windows.Controls.Primitives;

namespace IrAnalysisTools
{
    public class PopupEx : Popup
    {
    }
}
