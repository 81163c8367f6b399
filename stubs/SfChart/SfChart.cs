// Stand-in for the Syncfusion SfChart for WPF, which NuGet does not serve. It holds the values that
// the plug-in sets and draws nothing: a chart renderer is not rebuilt here.
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.syncfusion.com/wpf", "ChartStub")]

namespace ChartStub {
    [ContentProperty("Series")]
    public class SfChart : Control {
        public NumericalAxis PrimaryAxis { get; set; }
        public NumericalAxis SecondaryAxis { get; set; }
        public AreaSeries Series { get; set; }
    }

    public class NumericalAxis {
    }

    public class AreaSeries : FrameworkElement {
        public string XBindingPath { get; set; }
        public string YBindingPath { get; set; }
        public IEnumerable ItemsSource { get; set; }
    }
}
