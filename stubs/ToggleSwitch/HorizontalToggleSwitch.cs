// Stand-in for the ToggleSwitch package, which NuGet does not serve. WPF's own ToggleButton
// already toggles IsChecked, which is all the plug-in reads.
namespace ToggleSwitch {
    public class HorizontalToggleSwitch : System.Windows.Controls.Primitives.ToggleButton {
    }
}
