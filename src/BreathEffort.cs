using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace Plugin_ASLBreathEffort {
    /// <summary>
    /// Logique d'interaction pour BreathEffort.xaml
    /// </summary>
    public partial class BreathEffort : System.Windows.Controls.UserControl {
        public InteractiveControlViewModel ViewModel { get; internal set; }

        /// <summary>
        /// Index 0 holds the Simple control's sliders and index 1 the Advanced control's. The view
        /// model receives both.
        /// </summary>
        public Dictionary<string, RadialSliderProperties>[] ControlModels = new Dictionary<string, RadialSliderProperties>[2];

        public BreathEffort() {
             // XAML needs the parameterless constructor. It behaves like passing false.
             CtorActions(); //Called in ASLGeneric top panel context. Useless to call this class constructor
        }

        public BreathEffort(bool LaerdalEnvironment = false){

            CtorActions(LaerdalEnvironment);
        }

        private void CtorActions(bool LaerdalEnvironment = false) {
            this.InitializeComponent();

            // Must follow InitializeComponent, which creates simple and advanced, and precede the
            // view model, which reads these dictionaries.
            ControlModels[0] = this.simple.ControlModels;
            ControlModels[1] = this.advanced.ControlModels;

            ViewModel = new InteractiveControlViewModel(ControlModels, LaerdalEnvironment);

            // Lets the view model end its work when the application's dispatcher shuts down.
            this.Dispatcher.ShutdownStarted += ViewModel.EndViewModel;

            //logic behind bindings, they are resolved at runtime, so we have to define the data context of the controltemplate as this instance. Otherwise it is the datacontext of the control
            this.DataContext = this;
        }

    }

    public class BooleanToNotVisibilityConverter : System.Windows.Data.IValueConverter
    {
       	public object Convert(object value, Type targetType, 
			object parameter, System.Globalization.CultureInfo culture)
		{
			// true gives Collapsed. false, null or a non-bool value gives Visible. This is the
			// inverse of the built-in converter, so exactly one of simple and advanced is shown.
			bool normalVisibility = false;

			// check for bool
			if (value is bool)
				normalVisibility = (bool)value;
			// check for nullable bool (could be unnecessary)
			else if (value is bool?)
			{
				bool? tmp = (bool?)value;
				normalVisibility = tmp.HasValue ? tmp.Value : false;
			}

			return (normalVisibility) ? Visibility.Collapsed : Visibility.Visible;
		}

		public object ConvertBack(object value, Type targetType, 
			object parameter, System.Globalization.CultureInfo culture)
		{
			// One-way binding only; converting back is not supported.
			throw new NotSupportedException();
		}
    }

}
