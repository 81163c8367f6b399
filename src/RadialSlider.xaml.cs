using System.Windows.Controls;

namespace Plugin_ASLBreathEffort {
    /// <summary>
    /// One slider. Its DataContext is its model, which the views read after InitializeComponent.
    /// </summary>
    public partial class RadialSlider : UserControl {
        public RadialSlider() {
            this.InitializeComponent();
            this.DataContext = new RadialSliderProperties();
        }
    }
}
