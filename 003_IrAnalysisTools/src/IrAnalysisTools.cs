/*
 * Lets a Grid wrap its children in borders through an attached boolean ShowBorder property.
 * Setting it to true subscribes a handler to the Grid's Loaded event. On load, each child is
 * removed, put inside a new Border with a light gray one-unit bottom edge, and reinserted at its
 * old index with the same row, column and spans. The handler unsubscribes itself, so wrapping runs
 * at most once per subscription.
 */
namespace IrAnalysisTools
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;

    public class GridHelper
    {
        /// <summary>
        /// Registered without a default value, so it starts false for a bool, and only changes
        /// reach OnShowBorderChanged.
        /// </summary>
        public static readonly DependencyProperty ShowBorderProperty = DependencyProperty.RegisterAttached("ShowBorder", typeof(bool), typeof(GridHelper), new PropertyMetadata(new PropertyChangedCallback(GridHelper.OnShowBorderChanged)));

        public static bool GetShowBorder(DependencyObject obj)
        {
            return (bool) obj.GetValue(ShowBorderProperty);
        }

        private static void OnShowBorderChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            Grid grid = d as Grid;
            // Old and new values differ on every change, so at most one branch runs and at most
            // one Loaded handler stays attached.
            if ((bool) e.OldValue)
            {
                grid.Loaded -= new RoutedEventHandler(GridLoaded);
            }
            if ((bool) e.NewValue)
            {
                grid.Loaded += new RoutedEventHandler(GridLoaded);
            }
        }

        private static void GridLoaded(object s, RoutedEventArgs arg)
        {
            Grid grid = s as Grid;
            grid.Loaded -= new RoutedEventHandler(GridLoaded);//只包一次边框
            UIElementCollection children = grid.Children;
            int count = children.Count;
            for (int t = 0; t < count; t++)
            {
                FrameworkElement element = children[t] as FrameworkElement;
                Border child = new Border {
                    BorderBrush = new SolidColorBrush(Colors.LightGray),
                    BorderThickness = new Thickness(0.0, 0.0, 0.0, 1.0),
                    Padding = new Thickness(0.0)
                };
                // The border takes over the child's cell, so layout stays the same: a child at row
                // 1, column 2 with column span 2 gives a border at row 1, column 2, span 2.
                int row = Grid.GetRow(element);
                int column = Grid.GetColumn(element);
                int rowSpan = Grid.GetRowSpan(element);
                int columnSpan = Grid.GetColumnSpan(element);
                Grid.SetRow(child, row);
                Grid.SetColumn(child, column);
                Grid.SetRowSpan(child, rowSpan);
                Grid.SetColumnSpan(child, columnSpan);
                // The element is removed before it becomes the Border's child, because a WPF
                // element can have only one logical parent.
                grid.Children.RemoveAt(t);
                child.Child = element;
                grid.Children.Insert(t, child);
            }
        }

        public static void SetShowBorder(DependencyObject obj, bool value)
        {
            obj.SetValue(ShowBorderProperty, value);
        }
    }
}
