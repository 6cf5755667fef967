// Stand-in for Janus Systems' Janus.Windows.UI (UIPanelManager, the docking-panel manager of
// Janus WinForms Controls). TotalSystem only declares a field of this type, so no member is here.
using System.ComponentModel;

namespace Janus.Windows.UI.Dock
{
    /// <summary>
    /// Manages the docking panels of a form.
    /// </summary>
    public class UIPanelManager : Component
    {
    }
}
