using System;
using System.Collections.Generic;

namespace Plugin_ASLBreathEffort {
    /// <summary>
    /// Joins every slider model to the one BreathEffortHandler. Inside the host program each new
    /// profile is also saved to breath\current.in.
    /// </summary>
    public class InteractiveControlViewModel {
        public BreathEffortHandler Effort { get; } = new BreathEffortHandler();

        private Dictionary<string, RadialSliderProperties>[] _controlModels;

        public InteractiveControlViewModel(Dictionary<string, RadialSliderProperties>[] controlModels, bool hostEnvironment) {
            _controlModels = controlModels;

            foreach (Dictionary<string, RadialSliderProperties> models in _controlModels) {
                foreach (KeyValuePair<string, RadialSliderProperties> model in models) {
                    // The key is the VariableName that UpdateData switches on. It is set before the
                    // subscription, so setting it does not reach UpdateData.
                    model.Value.VariableName = model.Key;
                    model.Value.PropertyChanged += Effort.UpdateData;
                }
            }

            if (hostEnvironment)
                Effort.PropertyChanged += Effort.Write;

            // The chart and, in the host, the file have a profile from the start.
            Effort.ComputeEffort();
        }

        /// <summary>
        /// Runs when the application shuts down: no slider change recomputes or writes after it.
        /// </summary>
        public void EndViewModel(object sender, EventArgs e) {
            foreach (Dictionary<string, RadialSliderProperties> models in _controlModels) {
                foreach (RadialSliderProperties model in models.Values) {
                    model.PropertyChanged -= Effort.UpdateData;
                }
            }
            Effort.PropertyChanged -= Effort.Write;
        }
    }
}
