/*
 * Fixes the integer values of the grouping, list-view and page-kind choices; each set starts at
 * zero.
 */
namespace Evvinor.Plugin.Podcaster
{
    public enum GroupingKind
    {
        None = 0,
        Podcast = 1,
        Category = 2
    }

    public enum ListViewKind
    {
        List = 0,
        Thumbnail = 1
    }

    public enum PageType
    {
        Empty = 0,
        List = 1,
        Thumbnail = 2,
        Detail = 3,
        Search = 4
    }
}
