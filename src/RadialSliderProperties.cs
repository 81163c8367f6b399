/*
 * Holds one slider's name and value and raises PropertyChanged after every assignment, even one
 * that repeats the current value. InteractiveControlViewModel hooks BreathEffortHandler.UpdateData
 * to this event, so each SliderValue change reaches the handler.
 */
using System.ComponentModel;

namespace Plugin_ASLBreathEffort {
    /// <summary>
    /// Model behind one slider. VariableName is the name that BreathEffortHandler.UpdateData switches on.
    /// </summary>
    public class RadialSliderProperties : INotifyPropertyChanged {
        private string _variableName;
        public string VariableName {
            get {
                return _variableName;
            }
            set {
                _variableName = value;
                OnPropertyChanged("VariableName");
            }
        }

        private double _sliderValue;
        public double SliderValue {
            get {
                return _sliderValue;
            }
            set {
                _sliderValue = value;
                OnPropertyChanged("SliderValue");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string name) {
            // With no subscriber the null check skips raising, so assignments made before the view
            // model subscribes go unseen.
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(name));
        }
    }
}
