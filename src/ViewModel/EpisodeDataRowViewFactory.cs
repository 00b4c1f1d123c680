/*
 * Keeps one child episode DataView per channel DataRowView in a static dictionary, creating it
 * through the "EpisodeInChannel" relation the first time a channel asks for it. A single sort
 * string and a single filter string are stored for the whole process. They are pushed to every
 * cached view when Sort or Filter runs, and are reapplied each time GetEpisodeView hands a view
 * out. Because the cache is static, every caller shares the same views, so changing one view's
 * sort or filter changes them all. RemoveChangedChannel prunes entries whose channel row is gone,
 * and RemoveAll empties the cache.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Evvinor.Interface.Database;  

namespace Evvinor.Plugin.Podcaster.ViewModel
{
    /// <summary>
    /// 채널의 하부 에피소드 DataView를 관리하는 팩토리
    /// </summary>
    public class EpisodeDataRowViewFactory
    {
        /// <summary>
        /// Sort expression applied to every cached view; while it is empty, DataView leaves rows in
        /// their natural order.
        /// </summary>
        private static string _sortDesc = string.Empty;
        private static string _filterDesc = string.Empty;

        /// <summary>
        /// Keyed by the exact DataRowView instance passed to GetEpisodeView, so a different view
        /// object over the same channel row creates a second entry.
        /// </summary>
        private static Dictionary<DataRowView, DataView> _episodeView = new Dictionary<DataRowView, DataView>();
        private const string _episodeChannelRelationName = "EpisodeInChannel";

        public static string SortDesc
        {
            get
            {
                return _sortDesc;
            }
        }

        /// <summary>
        /// ChannelDetail의 이펴소드 리스트 뷰(ucEpisodeDetailList)Data Context에 바인딩 시킬 이펴소드 DataView를 반환하는 메서드
        /// </summary>
        /// <param name="parentChannelRowView">부모가 될 채널</param>
        /// <returns>부모가 되는 채널에 속한 이펴소드들의 집합</returns>
        public static DataView GetEpisodeView(DataRowView parentChannelRowView)
        {
            // Null is returned when the row view has no table, or when that table has no
            // "EpisodeInChannel" child relation, so callers must check for null.
            if (parentChannelRowView == null || parentChannelRowView.Row == null || parentChannelRowView.Row.Table == null
                || !parentChannelRowView.Row.Table.ChildRelations.Contains(_episodeChannelRelationName))
            {
                return null;
            }

            DataView newEpisodeView = null;

            //Dictionary에서 해당 Key에 대응되는 ValueList가 없으면 ValueList 생성하기 코드
            if (_episodeView.ContainsKey(parentChannelRowView))
            {
                newEpisodeView = _episodeView[parentChannelRowView];
            }
            else
            {

                // Indexing a DataRowView by a relation name yields the child view for that
                // relation, which is then cached for later calls.
                newEpisodeView = parentChannelRowView[_episodeChannelRelationName] as DataView;
                _episodeView.Add(parentChannelRowView, newEpisodeView);
            }

            // Applied on both the cached path and the new path, so a freshly created view matches
            // the current global sort and filter.
            newEpisodeView.Sort = _sortDesc;
            newEpisodeView.RowFilter = _filterDesc;

            return newEpisodeView;
        }

        public static DataView GetCreatedView(DataRow channelRow)
        {
            // Linear scan by underlying DataRow for callers that only hold the row; returns the
            // first match, or null if that channel never requested a view.
            foreach(DataRowView drv in _episodeView.Keys)
            {
                if (drv.Row == channelRow)
                {
                     return _episodeView[drv];
                }
            }

            return null;
        }

        /// <summary>
        /// 정렬, 필터링에 이용가능한 모든 에피소드 DataView 리스트
        /// </summary>
        public static List <DataView> GetAllEpisodeView()
        {
            // Returns a snapshot list, so callers iterate over a copy rather than the dictionary
            // itself.
            return _episodeView.Values.ToList();
  
        }

        public static void Sort(string sortDescription)
        {
            // Stored before the loop so views created later also get this sort.
            _sortDesc = sortDescription;

            foreach (DataView view in GetAllEpisodeView())
            {
                view.Sort = sortDescription;
            }
        }

        public static void Filter(string filterDescription)
        {
            _filterDesc = filterDescription;

            foreach (DataView view in GetAllEpisodeView())
            {
                view.RowFilter = filterDescription;
                // If any episode of a channel passes the filter, its parent channel is marked
                // expanded so the matches are visible; the parent is found through the first
                // remaining row.
                if (view.Count > 0)
                {
                    DataRow channelRow = view[0].Row.GetParentRow(PodcastTableRelation.RelationColumnName[PodcastRELATIONTYPE.EPISODE_CHANNEL].RelationName);

                    if (channelRow != null)
                    {
                        channelRow[ChannelColumnName.IsExpanded] = true;
                    }
                }
            }
        }

        /// <summary>
        /// 채널 삭제 혹은 DataRowView 자체가 Changed 상태일시 팩토리에서 해당 뷰를 관리하지 못하도록 삭제하는 메서드
        /// </summary>
        public static void RemoveChangedChannel()
        {
            // Keys are collected first because removing from a dictionary while enumerating its
            // Keys throws.
            List<DataRowView> changedRVList = new List<DataRowView>();
            foreach (DataRowView key in _episodeView.Keys)
            {
                if (key.Row.RowState == DataRowState.Deleted || key.Row.RowState == DataRowState.Detached
                    || key.Row.Table == null)
                {
                    changedRVList.Add(key);
                }
            }

            foreach (DataRowView key in changedRVList)
            {
                // The view is disposed before its entry is dropped.
                _episodeView[key].Dispose();
                _episodeView.Remove(key);
            }

            changedRVList.Clear();
        }

        public static void RemoveAll()
        {
            // Entries are dropped without disposing their views.
            _episodeView.Clear();
        }
    }
}
