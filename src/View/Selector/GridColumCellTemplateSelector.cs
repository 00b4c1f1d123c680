/*
 * Chooses a grid cell template for each data row: rows from a table named PodcastPosts get
 * Episode, and every other row, including a null item, gets Channel.
 */
using System.Windows;
using System.Windows.Controls;
using System.Data;

namespace Evvinor.Plugin.Podcaster.View.Selector
{
    public class GridColumCellTemplateSelector : System.Windows.Controls.DataTemplateSelector
    {
        public DataTemplate Channel { get; set; }
        public DataTemplate Episode { get; set; }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            DataRowView data = ((DataRowView)item);
            if (data != null)
            {
                DataRow dr = data.Row;
                // The table name must match exactly, using case-sensitive string equality.
                if (dr != null && dr.Table != null && dr.Table.TableName == "PodcastPosts")
                    return Episode;
                else
                    return Channel;
            }
            return Channel;
        }
    }
}
