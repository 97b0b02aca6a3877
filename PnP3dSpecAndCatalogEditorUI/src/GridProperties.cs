/*
 * Adds an attached ShowBorder property that draws light grid lines on a WPF Grid. Setting the
 * property hooks the grid's Loaded event. On load, one Border per row and one per column are added
 * behind the content, and the handler then unhooks itself.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI
{
    public class GridProperties
    {
        /// <summary>
        /// Registered with Grid as owner and a default of false; the change callback below does the
        /// work.
        /// </summary>
        public static readonly DependencyProperty ShowBorderProperty =
            DependencyProperty.RegisterAttached("ShowBorder", typeof(bool), typeof(Grid), new PropertyMetadata(false, new PropertyChangedCallback(OnShowBorderChanged)));

        public static bool GetShowBorder(DependencyObject obj)
        {
            return (bool)obj.GetValue(ShowBorderProperty);
        }

        public static void SetShowBorder(DependencyObject obj, bool value)
        {
            obj.SetValue(ShowBorderProperty, value);
        }

        private static void OnShowBorderChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            Grid grid = d as Grid;
            if (grid == null)
                return;

            // Drawing waits for Loaded, when the row and column definitions declared in markup are
            // in place.
            grid.Loaded += OnLoaded;
        }

        private static void OnLoaded(object sender, RoutedEventArgs e)
        {
            Grid grid = sender as Grid;
            if (grid == null)
                return;

            int rowCount = grid.RowDefinitions.Count;
            int columnCount = grid.ColumnDefinitions.Count;

            // The first row and the first column get a half-unit line on every side, which
            // together frame the grid's outer edge; later rows draw only a bottom line and later
            // columns only a right line.
            Thickness firstThickness = new Thickness(0.5);
            Thickness rowThickness = new Thickness(0, 0, 0, 1);
            Thickness columnThickness = new Thickness(0, 0, 1, 0);

            for (int row = 0; row < rowCount; row++)
            {
                Border rowBorder = new Border();
                rowBorder.BorderBrush = Brushes.Gainsboro;
                rowBorder.BorderThickness = (row == 0) ? firstThickness : rowThickness;
                // A z-index of -1000 keeps the lines behind the grid's own children.
                Panel.SetZIndex(rowBorder, -1000);
                Grid.SetRow(rowBorder, row);
                Grid.SetColumn(rowBorder, 0);
                // Each row border spans all columns, or a span of 1 when there are no column
                // definitions; a 3-row by 2-column grid thus gets 3 row borders and 2 column
                // borders.
                Grid.SetColumnSpan(rowBorder, columnCount > 0 ? columnCount : 1);
                grid.Children.Add(rowBorder);
            }

            for (int column = 0; column < columnCount; column++)
            {
                Border columnBorder = new Border();
                columnBorder.BorderBrush = Brushes.Gainsboro;
                columnBorder.BorderThickness = (column == 0) ? firstThickness : columnThickness;
                columnBorder.Background = Brushes.Transparent;
                Panel.SetZIndex(columnBorder, -1000);
                Grid.SetRow(columnBorder, 0);
                Grid.SetColumn(columnBorder, column);
                Grid.SetRowSpan(columnBorder, rowCount > 0 ? rowCount : 1);
                grid.Children.Add(columnBorder);
            }

            // Unhooking means the borders are added once per hookup rather than on every later
            // Loaded event.
            grid.Loaded -= OnLoaded;
        }
    }
}
