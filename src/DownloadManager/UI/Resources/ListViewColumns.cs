/*
 * Attached property that makes the GridView columns of a ListView that have no fixed width share
 * whatever width the fixed columns leave. Coercing Stretch on a ListView subscribes Loaded and
 * SizeChanged handlers, and both call SetColumnWidths. The first pass finds the auto-width columns
 * and caches them in the ListView's Tag. Later resizes still recognise those columns even though
 * they have been given numeric widths.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace DownloadManager.UI.Resources
{
    //This is here to calculate the correct widths for the grid view columns of a ListView.
    public class ListViewColumns : DependencyObject
    {
        /// <summary>
        /// Defaults to true. The coerce callback does the wiring, so it runs only when the property
        /// is set or coerced on an element.
        /// </summary>
        public static readonly DependencyProperty StretchProperty = DependencyProperty.RegisterAttached("Stretch", typeof(bool), typeof(ListViewColumns), new UIPropertyMetadata(true, null, OnCoerceStretch));

        public static bool GetStretch(DependencyObject obj)
        {
            return (bool)obj.GetValue(StretchProperty);
        }

        /// <summary>
        /// Throws ArgumentException when attached to anything other than a ListView.
        /// </summary>
        public static object OnCoerceStretch(DependencyObject source, object value)
        {

            var listView = source as ListView;
            if (listView == null)
            {
                throw new ArgumentException("This property may only be used on ListViews");
            }
            listView.Loaded += ListviewLoaded;
            listView.SizeChanged += ListViewSizeChanged;
            return value;
        }

        public static void SetStretch(DependencyObject obj, bool value)
        {
            obj.SetValue(StretchProperty, value);
        }

        private static void ListviewLoaded(object sender, RoutedEventArgs e)
        {
            var listView = sender as ListView;
            SetColumnWidths(listView);
        }

        private static void ListViewSizeChanged(object sender, SizeChangedEventArgs e)
        {
            var listView = sender as ListView;
            // Resizes before the first Loaded are ignored, and ListviewLoaded performs the first
            // pass.
            if (listView.IsLoaded)
            {
                SetColumnWidths(listView);
            }
        }

        private static void SetColumnWidths(ListView listView)
        {
            // The cached list is needed because the first pass gives auto columns numeric widths,
            // after which the Width test below would no longer pick them out. Tag is overwritten
            // with this list.
            var autoWidthColumns = listView.Tag as List<GridViewColumn>;
            double definedWidth = 0;
            var gridView = listView.View as GridView;

            if (gridView != null)
            {
                //Columns without a fixed width share the remaining ListView width.
                if (autoWidthColumns == null)
                {
                    autoWidthColumns = new List<GridViewColumn>();
                    foreach (var column in gridView.Columns)
                    {
                        // WPF stores an Auto column width as NaN. Every comparison with NaN is
                        // false, so this test selects Auto columns.
                        if (!(column.Width >= 0))
                        {
                            autoWidthColumns.Add(column);
                        }
                        else
                        {
                            definedWidth += column.ActualWidth;
                        }
                    }
                }
                else
                {
                    foreach (var column in gridView.Columns)
                    {
                        if (!autoWidthColumns.Contains(column))
                        {
                            definedWidth += column.ActualWidth;
                        }
                    }
                }

                foreach (var column in autoWidthColumns)
                {
                    // Division binds first. Example: an ActualWidth of 600 with 200 used by fixed
                    // columns and 2 auto columns gives 400 / 2 - 1 = 199, so each column gets 189.
                    // A negative result leaves the column unchanged.
                    double newWidth = (listView.ActualWidth - definedWidth) / autoWidthColumns.Count - 1;
                    if (newWidth >= 0)
                    {
                        column.Width = newWidth - 10;
                    }
                }

                listView.Tag = autoWidthColumns;
            }
        }

    }
}
