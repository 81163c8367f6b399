using System.Collections.Generic;
using System.Windows.Controls;

namespace Plugin_ASLBreathEffort {
    /// <summary>
    /// The four main sliders, shown while the toggle is off.
    /// </summary>
    public partial class Simple : UserControl {

        /// <summary>
        /// Slider models under the VariableName that BreathEffortHandler.UpdateData switches on, as in Advanced.
        /// </summary>
        public Dictionary<string, RadialSliderProperties> ControlModels = new Dictionary<string, RadialSliderProperties>();

        public Simple() {
            this.InitializeComponent();

            ControlModels.Add("breathing_rate", this.rate.DataContext as RadialSliderProperties);
            ControlModels.Add("spont_pause_percent", this.pause.DataContext as RadialSliderProperties);
            ControlModels.Add("spont_insp_pressure", this.insp_pressure.DataContext as RadialSliderProperties);
            ControlModels.Add("spont_exp_pressure", this.exp_pressure.DataContext as RadialSliderProperties);
        }
    }
}
