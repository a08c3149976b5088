// Compile-only stand-in for OxyPlot.Wpf.PlotView, the WPF control that shows a PlotModel (the
// accelerometer page binds its Model); it draws nothing. The XAML namespace http://oxyplot.org/wpf maps to it.
using System.Windows;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://oxyplot.org/wpf", "OxyPlot.Wpf")]

namespace OxyPlot.Wpf
{
    public class PlotView : FrameworkElement
    {
        public static readonly DependencyProperty ModelProperty = DependencyProperty.Register(
            "Model", typeof(PlotModel), typeof(PlotView));

        public PlotModel Model
        {
            get { return (PlotModel)GetValue(ModelProperty); }
            set { SetValue(ModelProperty, value); }
        }
    }
}
