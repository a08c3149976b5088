/*
 * Holds two WPF helpers for building views in code. LoadViewFromUri attaches compiled XAML to an
 * element created by hand. GetChanInfoGrid builds a channel legend. ColumnDefinitionExtended, in a
 * second namespace, lets code hide and restore grid columns by setting Visible.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace UIHelpersWpf
{
    public static class ExtensionClasses
    {
        /// <summary>
        /// Loads the compiled XAML at uri ("/UIHelpersWpf;component/...") into element, as the
        /// generated InitializeComponent does, so that its named fields are set.
        /// </summary>
        public static void LoadViewFromUri(this FrameworkElement element, string uri)
        {
            // The URI is always treated as relative, so callers pass the pack-style component path
            // and not an absolute URI.
            Application.LoadComponent(element, new Uri(uri, UriKind.Relative));
        }

        /// <summary>
        /// A grid with one row per channel: colour swatch, name and unit.
        /// </summary>
        public static Grid GetChanInfoGrid(string[] chanNames, string[] units, Color[] colors)
        {
            Grid grid = new Grid();
            // Three auto-sized columns hold the swatch, the name and the unit, in that order.
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            for (int i = 0; i < chanNames.Length; i++)
            {
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                Rectangle swatch = new Rectangle { Width = 16, Height = 16, Margin = new Thickness(4, 0, 4, 0), Stroke = Brushes.Black, Fill = new SolidColorBrush(colors[i]) };
                Label name = new Label { Content = chanNames[i], VerticalAlignment = VerticalAlignment.Center };
                Label unit = new Label { Content = units[i], VerticalAlignment = VerticalAlignment.Center };
                // The swatch gets no column, so it stays in the default column 0.
                Grid.SetRow(swatch, i);
                Grid.SetRow(name, i);
                Grid.SetColumn(name, 1);
                Grid.SetRow(unit, i);
                Grid.SetColumn(unit, 2);
                grid.Children.Add(swatch);
                grid.Children.Add(name);
                grid.Children.Add(unit);
            }
            return grid;
        }
    }
}

namespace ExtensionClasses
{
    /// <summary>
    /// A grid column that can be hidden: while Visible is false its width is held at 0.
    /// </summary>
    public class ColumnDefinitionExtended : ColumnDefinition
    {
        /// <summary>
        /// Visible defaults to true. Changing it re-runs the Width and MinWidth coercion below, so
        /// the new state takes effect without touching those values.
        /// </summary>
        public static readonly DependencyProperty VisibleProperty = DependencyProperty.Register("Visible", typeof(bool), typeof(ColumnDefinitionExtended),
            new PropertyMetadata(true, (d, e) => { d.CoerceValue(WidthProperty); d.CoerceValue(MinWidthProperty); }));

        static ColumnDefinitionExtended()
        {
            // Coercion leaves the stored Width and MinWidth as they are and only reports 0 while
            // the column is hidden. Setting Visible back to true therefore restores the earlier
            // width, for example a 2* column returns to 2*.
            WidthProperty.OverrideMetadata(typeof(ColumnDefinitionExtended),
                new FrameworkPropertyMetadata(new GridLength(1, GridUnitType.Star), null, (d, v) => ((ColumnDefinitionExtended)d).Visible ? v : new GridLength(0)));
            MinWidthProperty.OverrideMetadata(typeof(ColumnDefinitionExtended),
                new FrameworkPropertyMetadata(0.0, null, (d, v) => ((ColumnDefinitionExtended)d).Visible ? v : 0.0));
        }

        public bool Visible
        {
            get { return (bool)GetValue(VisibleProperty); }
            set { SetValue(VisibleProperty, value); }
        }
    }
}
