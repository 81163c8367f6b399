using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Plugin_ASLBreathEffort {
    /// <summary>
    /// Logique d'interaction pour Advanced.xaml
    /// </summary>
    public partial class Advanced : UserControl {

        /// <summary>
        /// Stocke les contextes de chaque slider de chaque variable afin d'être retrouvé plus rapidement. Utilise l'attribut VariableName défini dans la classe RadialSliderProperties comme clef unique
        /// </summary>
        public Dictionary<string, RadialSliderProperties> ControlModels = new Dictionary<string, RadialSliderProperties>();

        /*
         * Public class -> cponstructor, event handlers
         */
        public Advanced() {
            // Must run first: the named sliders and their DataContext objects only exist after
            // InitializeComponent.
            this.InitializeComponent();

            //Maps the control models with their name inside the dictionnary
            ControlModels.Add("breathing_rate", this.rate.DataContext as RadialSliderProperties);
            // Keys mirror the VariableName strings that BreathEffortHandler.UpdateData switches
            // on. Dictionary.Add throws on a repeated key, so each name may appear only once.
            ControlModels.Add("spont_pause_percent", this.pause.DataContext as RadialSliderProperties);
            ControlModels.Add("spont_insp_pressure", this.insp_pressure.DataContext as RadialSliderProperties);
            ControlModels.Add("spont_exp_pressure", this.exp_pressure.DataContext as RadialSliderProperties);
            ControlModels.Add("insp_rise", this.insp_rise.DataContext as RadialSliderProperties);
            ControlModels.Add("insp_hold", this.insp_hold.DataContext as RadialSliderProperties);
            ControlModels.Add("insp_release", this.insp_release.DataContext as RadialSliderProperties);
            ControlModels.Add("exp_rise", this.exp_rise.DataContext as RadialSliderProperties);
            ControlModels.Add("exp_hold", this.exp_hold.DataContext as RadialSliderProperties);
            ControlModels.Add("exp_release", this.exp_release.DataContext as RadialSliderProperties);
            
            //Ends up setting the data source of different graph series and init ViewModel === Loaded event => Graph wont display if this is not called
            this.Loaded += SetParams;
        }

        /// <summary>
        /// Runs on Loaded rather than in the constructor because the visual parent only exists once
        /// the control is in the tree. Without this call the chart has no data source.
        /// </summary>
        public void SetParams(object sender, EventArgs e) {
            //Looks into the parent tree to find BreathEffort's visual node
            DependencyObject parent = VisualTreeHelper.GetParent(this);

            if (parent == null) return; //Case when this Instance is not displayed in a BreathEffort visual node

            string parentname = parent.DependencyObjectType.Name;

            // Ancestors are matched by type name, so this depends on the enclosing class keeping
            // the name "BreathEffort".
            while (parentname != "BreathEffort") {
                if (parent != null)
                {
                    parent = VisualTreeHelper.GetParent(parent);
                    if (parent == null) return; //Reached the root: no BreathEffort among the ancestors
                    parentname = parent.DependencyObjectType.Name;
                }
            }

            // ViewModel is assigned in BreathEffort's constructor, which runs before this control
            // is loaded, so it is already set here.
            BreathEffort BEparent = parent as BreathEffort;
            InteractiveControlViewModel BEViewModel = BEparent.ViewModel;
            
            //Bind the pressure profile graph's series to te viewmodel's PressureProfile list
            this.pressure_profile.ItemsSource = BEViewModel.Effort.PressureProfile;

            //Catch the event of the effort being recomputed, like paramters change and triggers a graph update
            BEViewModel.Effort.PropertyChanged -= UpdateGraph; //Loaded can fire again: keep a single handler
            BEViewModel.Effort.PropertyChanged += UpdateGraph;

        }
        
        /// <summary>
        /// Notify binding factory that PressureProfile has been changed, since the save act is not identified as a vraiable change by the graph/data binding
        /// </summary>
        public void UpdateGraph(object sender, EventArgs e) {
            // sender is the handler that raised PropertyChanged. Every computation assigns a new
            // list, so the chart has to be rebound to this handler's current list rather than the
            // one bound in SetParams.
            BreathEffortHandler handler = sender as BreathEffortHandler;
            //Setting ItemSource must be done from mainWIndow thread
            this.Dispatcher.Invoke(() => {
                //Ensures we actually notify the binding factory of a variable change
                this.pressure_profile.ItemsSource = null;
                this.pressure_profile.ItemsSource = handler.PressureProfile;
            });
        }

    }
}
