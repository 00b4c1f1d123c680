/*
 * Links the podcast plugin's channel, post and media tables to the host's shared player. It builds
 * playlists of playable media rows, reacts to the player's events, and writes play status, post
 * status and resume positions back into the tables. The constructor subscribes ten handlers to the
 * player, and Dispose removes the same ten. Because the player is shared, most handlers act only
 * when the player's owner plugin, or the host's current plugin, is this plugin. _playListProvider
 * is rebuilt on many paths and compared by reference with the player's provider to tell whether
 * the podcast playlist is the one in use.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using Evvinor.Interface;
using Evvinor.Interface.Database;
using Evvinor.Interface.Framework;
using Evvinor.Interface.MainUI;
using Evvinor.Interface.Multimedia;
using Evvinor.Interface.Multimedia.MediaPlay;
using Evvinor.Interface.Multimedia.Podcast;
using Evvinor.Interface.Util;
using Evvinor.Locale.Resources;
using Evvinor.Plugin.Podcaster.ViewModel;
using Evvinor.MVVM;
using System.Windows.Input;
using System.Diagnostics;

namespace Evvinor.Plugin.Podcaster.Util
{
    /// <summary>
    /// Does not own a player of its own; it drives the host's player and keeps playback state in
    /// sync with the podcast database rows.
    /// </summary>
    public class PodcastPlayer : IDisposable
    {
        /// <summary>
        /// Host access point for the player, plugin tree, main menu, DB manager and logger; it is
        /// also the value compared against CurrentPlugin and OwnerPlugin to gate every handler.
        /// </summary>
        private IPlugin Plugin;
        /// <summary>
        /// Shared with other plugins, so ownership (OwnerPlugin) is checked before this class
        /// pauses, stops or rewrites status.
        /// </summary>
        private IPlayerControl _player;
        private IPodcastDB _podcastDB;

        /// <summary>
        /// The three tables are read once from podcastDB at construction; later reads and writes go
        /// through these references or through _podcastDB's properties.
        /// </summary>
        private DataTable _podcastMediaTable;
        private DataTable _podcastPostsTable;
        private DataTable _podcastChannelTable;

        /// <summary>
        /// The playlist this class built most recently; reference equality with
        /// _player.PlayListProvider is the test for "the podcast list is active".
        /// </summary>
        private PodcastPlaylistProvider _playListProvider;

        /// <summary>
        /// When set, it is cast to a TreeViewItem whose DataContext is a channel or media
        /// DataRowView; Player_Played uses it to choose the first entry to play, and null means
        /// start at index 0.
        /// </summary>
        public object SelectedItem = null;


        /// <summary>
        /// Invoked with the post row after its Status column has changed and been saved.
        /// </summary>
        public delegate void OnPostStatusChanged(DataRow changedPostRow);

        OnPostStatusChanged _cahngedCallback;

        /// <summary>
        /// Created on first read of MovePlayingItemCommand and reused after that.
        /// </summary>
        private RelayCommand _movePlayingItemCommand;
        
        /// <summary>
        /// The tables must already be loaded, because the initial playlist is built here from them;
        /// that playlist is kept in the field but not yet handed to the player.
        /// </summary>
        public PodcastPlayer(IPlugin plugin, IPodcastDB podcastDB, OnPostStatusChanged postCahngedCallback)
        {
            this.Plugin = plugin;
            this._player = this.Plugin.PluginHost.Player;
            _podcastDB = podcastDB;

            this._podcastChannelTable = podcastDB.ChannelsTable;
            this._podcastPostsTable = podcastDB.PostsTable;
            this._podcastMediaTable = podcastDB.MediasTable;

            _playListProvider = new PodcastPlaylistProvider(this.GetValidMedias());

            // Every subscription here has a matching removal in Dispose; a handler added here
            // without a removal there would keep this instance reachable from the player.
            _player.Played += Player_Played;
            _player.Ended += Player_Ended;
            _player.Stopped += _player_Stopped;
            _player.Paused += _player_Paused;
            _player.PlayStopped += new Action<IMediaPlayControl>(_player_PlayStopped);
            _player.NextItemPlayed += PlayList_NextItemPlayed;
            _player.PrevItemPlayed += PlayList_PrevItemPlayed;
            _player.PlayButtonClicked += new Action(_player_PlayButtonClicked);
            _player.PlayStarted += new Action<IMediaPlayControl>(_player_PlayStarted);
            _player.RepeatTypeChanged += new Action<IPlayerControl, RepeatTypeEnum>(_player_RepeatTypeChanged);

            // The callback may be null; SetCurrentPlayedItemPostStatus checks for null before
            // calling it.
            _cahngedCallback = postCahngedCallback;
        }

        /// <summary>
        /// Runs only when playback is on and this plugin is both the current and the owning plugin.
        /// It finds the started file's media row and seeks to the saved resume position.
        /// </summary>
        private void _player_PlayStarted(IMediaPlayControl obj)
        {
            if (_player.IsPlaying && Plugin.PluginHost.PluginTree.CurrentPlugin == Plugin && _player.OwnerPlugin == Plugin)
            {
                string filePath = obj.Source;

                DataRowView dataRowView = _playListProvider.GetDataView(filePath);
                if (dataRowView != null)
                {
                    SetCurrentPlayedItemTime(dataRowView);
                }

                // Called even when the lookup found nothing, because ShowDisplay ignores a null
                // view.
                ShowDisplay(dataRowView);
            }
        }

        /// <summary>
        /// Saves the position at which playback stopped. It is stored as text, and
        /// SetCurrentPlayedItemTime later reads it back with TimeSpan.Parse, so the stored form
        /// must parse as a TimeSpan.
        /// </summary>
        private void _player_PlayStopped(IMediaPlayControl obj)
        {
            if (_player.IsPlaying && _player.OwnerPlugin == Plugin)
            {
                this.SaveCurrentPlayedItemTime(obj.Source, obj.Current.ToString());
            }
        }

        /// <summary>
        /// A play press while this plugin is shown and nothing is playing rebuilds the list from
        /// the current tables. Posts or media added or re-statused since the last build are then
        /// included before the player starts.
        /// </summary>
        private void _player_PlayButtonClicked()
        {
            if (Plugin.PluginHost.PluginTree.CurrentPlugin == Plugin && !_player.IsPlaying)
            {
                _playListProvider = new PodcastPlaylistProvider(this.GetValidMedias());
                _player.PlayListProvider = _playListProvider;
            }
        }

        /// <summary>
        /// No owner check is made here; SetCurrentPlayedItemPlayStatus does that check itself and
        /// does nothing for other plugins' playback.
        /// </summary>
        private void _player_Stopped(IMediaPlayControl obj)
        {
            this.SetCurrentPlayedItemPlayStatus(PostPlayStatus.Default);
        }

        /// <summary>
        /// The status is marked first. The position is saved only if the player still reports
        /// IsPlaying when the event fires.
        /// </summary>
        private void _player_Paused(IMediaPlayControl obj)
        {
            this.SetCurrentPlayedItemPlayStatus(PostPlayStatus.PausePlay);

            if (_player.IsPlaying && _player.OwnerPlugin == Plugin)
            {
                this.SaveCurrentPlayedItemTime(obj.Source, obj.Current.ToString());
            }
        }

        void Table_RowChanged(object sender, DataRowChangeEventArgs e)
        {
            if (_player.IsPlaying && _player.OwnerPlugin == Plugin)
            {
                _player.Stop();
            }
        }

        /// <summary>
        /// Single and all repeat modes enable both skip buttons and reattach the podcast list so
        /// skipping walks it. RepeatNoneOnce disables them. Any other mode leaves the buttons as
        /// they are.
        /// </summary>
        private void _player_RepeatTypeChanged(IPlayerControl obj, RepeatTypeEnum repeatType)
        {
            if (_player.OwnerPlugin == Plugin)
            {
                switch (repeatType)
                {                   
                    case RepeatTypeEnum.RepeatSingle:
                    case RepeatTypeEnum.RepeatAll:
                        _player.IsEnableNextButton = true;
                        _player.IsEnablePrevButton = true;
                        _player.PlayListProvider = _playListProvider;
                        break;
                    case RepeatTypeEnum.RepeatNoneOnce:
                        _player.IsEnableNextButton = false;
                        _player.IsEnablePrevButton = false;
                        break;
                }
            }
        
        }

        /// <summary>
        /// Acts only while this plugin is shown. On the first play after another owner, or no
        /// owner, it claims the player, makes sure a provider exists, and picks a start index from
        /// SelectedItem before calling Play. An empty list stops the player instead. After that, on
        /// every play, the display and statuses are refreshed for the current entry and the
        /// player's source is set to it.
        /// </summary>
        private void Player_Played(IMediaPlayControl obj)
        {
            if (Plugin.PluginHost.PluginTree.CurrentPlugin == Plugin)
            {
                if (_player.OwnerPlugin != this.Plugin)
                {
                    _player.OwnerPlugin = this.Plugin;

                    if (_player.PlayListProvider == null)
                    {
                        _playListProvider = new PodcastPlaylistProvider(this.GetValidMedias());
                        _player.PlayListProvider = _playListProvider;
                    }

                    // Total counts the entries in _playListProvider, which may differ from the
                    // player's provider if another list was attached.
                    if (_playListProvider.Total > 0)
                    {
                        if (SelectedItem == null)
                        {                          
                            // With nothing selected, playback starts at the first entry, which is
                            // the first post of the first channel in GetValidMedias order.
                            _player.PlayListProvider.CurrentIndex = 0;
                        }
                        else
                        {
                            DataRowView drv = (SelectedItem as System.Windows.Controls.TreeViewItem).DataContext as DataRowView;

                            if (drv != null && drv.Row.RowState != DataRowState.Deleted && drv.Row.RowState != DataRowState.Detached && drv.Row.Table == _podcastChannelTable)
                            {
                                // Selects the channel's posts whose Status is "Default" or "New",
                                // sorted by SortDesc, so rows[0] is the first post in that order.
                                // Single quotes in the URL are doubled for the DataTable
                                // expression syntax; for example, it's becomes it''s.
                                DataRow[] rows = _podcastPostsTable.Select(string.Format("{0} = '{1}' and ({2} = '{3}' or {4} = '{5}')",
                                            PodcastPosts.ChannelURL, drv.Row[PodcastPosts.ChannelURL].ToString().Replace("'", "''"),
                                            PodcastPosts.Status, "Default",
                                            PodcastPosts.Status, "New"), EpisodeDataRowViewFactory.SortDesc);

                                if (rows != null && rows.Length > 0)
                                {
                                    // The post's own media row is found in the playlist by its
                                    // file; a post that is not there leaves the index as it is.
                                    DataRow[] medias = rows[0].GetChildRows(PodcastTableRelation.RelationColumnName[PodcastRELATIONTYPE.POST_MEDIA].RelationName);
                                    DataRowView media = medias.Length > 0 ? _playListProvider.GetDataView(medias[0][PodcastMedias.FilePath].ToString()) : null;
                                    if (media != null)
                                        _player.PlayListProvider.CurrentIndex = _playListProvider.GetIndexOf(media);
                                }
                            }
                            else if (drv != null && drv.Row.RowState != DataRowState.Deleted && drv.Row.RowState != DataRowState.Detached && drv.Row.Table == _podcastMediaTable)
                            {
                                // A selected media row starts playback at its own position in the
                                // list.
                                _player.PlayListProvider.CurrentIndex = _playListProvider.GetIndexOf(drv);                                
                            }
                        }                                                
                        // If neither branch changed the index, the provider's previous
                        // CurrentIndex is replayed.
                        Play(_playListProvider, _player.PlayListProvider.CurrentIndex);
                    }
                    else
                    {
                        _player.Stop();
                        return;
                    }
                }      

                // The music and video branches both mark the post as no longer new and set its
                // play status to Play. The music branch checks Current for null or empty before
                // the lookup, while the video branch looks up first and then checks.
                if ((_player.MediaType & EMediaType.MusicPlayer) == EMediaType.MusicPlayer)
                {
                    if (_playListProvider != null && _player.PlayListProvider == _playListProvider && _playListProvider.Current != null && _playListProvider.Current != string.Empty)
                    {
                        DataRowView dtv = _playListProvider.GetDataView(_playListProvider.Current);
                        ShowDisplay(dtv);

                        this.SetCurrentPlayedItemPostStatus(PodcastPostItemStatus.Default);
                        this.SetCurrentPlayedItemPlayStatus(PostPlayStatus.Play);
                    }
                }
                else if ((_player.MediaType & EMediaType.VideoPlayer) == EMediaType.VideoPlayer)
                {
                    if (_playListProvider != null && _player.PlayListProvider == _playListProvider)
                    {                       
                        DataRowView dtv = _playListProvider.GetDataView(_playListProvider.Current);
                        if (_playListProvider.Current != null && _playListProvider.Current != string.Empty)
                        {                            
                            ShowDisplay(dtv);
                            this.SetCurrentPlayedItemPostStatus(PodcastPostItemStatus.Default);
                            this.SetCurrentPlayedItemPlayStatus(PostPlayStatus.Play);
                        }
                    }
                }
                // Set last, and only while the podcast list is active, so the player's source
                // follows the playlist's current path.
                if (_playListProvider != null && _player.PlayListProvider == _playListProvider)
                {
                    _player.Source = _playListProvider.Current;
                }
                
            }
        }

        /// <summary>
        /// When a file ends, its resume position is reset to TimeSpan.Zero, stored as "00:00:00",
        /// so the next start of that post begins from the top. Its play status is cleared as well.
        /// </summary>
        private void Player_Ended(IMediaPlayControl obj)
        {
            if (_player.OwnerPlugin == Plugin)
            {
                string filePath = obj.Source;
                TimeSpan continueTime = TimeSpan.Zero;

                this.SaveCurrentPlayedItemTime(filePath, continueTime.ToString());
                this.SetCurrentPlayedItemPlayStatus(PostPlayStatus.Default);
            }
        }

        /// <summary>
        /// When the podcast list is active, a music item with a positive duration updates the
        /// display and statuses, while a zero duration clears the player's source instead. Video
        /// items update without a duration check. If a different PodcastPlaylistProvider instance
        /// is attached, only the display is refreshed. Any other provider type is ignored.
        /// </summary>
        void PlayList_PrevItemPlayed(IPlayListControl playList, string filePath)
        {
            if (_player.PlayListProvider == _playListProvider)
            {
                if ((_player.MediaType & EMediaType.MusicPlayer) == EMediaType.MusicPlayer)
                {
                    if (_playListProvider != null && _player.PlayListProvider == _playListProvider && filePath != null && filePath != string.Empty)
                    {
                        DataRowView dtv = _playListProvider.GetDataView(filePath);
                                                                        
                        if (_player.Total > TimeSpan.FromMilliseconds(0.0))
                        {
                            ShowDisplay(dtv);

                            this.SetCurrentPlayedItemPostStatus(PodcastPostItemStatus.Default);
                            this.SetCurrentPlayedItemPlayStatus(PostPlayStatus.Play);
                            return;
                        }
                        else 
                        {
                                _player.Source = null;

                        }
                    }
                }
                else if ((_player.MediaType & EMediaType.VideoPlayer) == EMediaType.VideoPlayer)
                {
                    if (_playListProvider != null && _player.PlayListProvider == _playListProvider && filePath != null && filePath != string.Empty)
                    {
                        DataRowView dtv = _playListProvider.GetDataView(filePath);
                        ShowDisplay(dtv);
                        this.SetCurrentPlayedItemPostStatus(PodcastPostItemStatus.Default);
                        this.SetCurrentPlayedItemPlayStatus(PostPlayStatus.Play);
                    }
                }               
            }
            else if (_player.PlayListProvider != null && _player.PlayListProvider is PodcastPlaylistProvider)
            {
                DataRowView row = (_player.PlayListProvider as PodcastPlaylistProvider).GetDataView(filePath);
                ShowDisplay(row);
            }
        }

        /// <summary>
        /// Mirrors PlayList_PrevItemPlayed for the forward direction, with the same three cases and
        /// the same zero-duration rule for music.
        /// </summary>
        void PlayList_NextItemPlayed(IPlayListControl playList, string filePath)
        {            
            if (_player.PlayListProvider == _playListProvider)
            {
                if ((_player.MediaType & EMediaType.MusicPlayer) == EMediaType.MusicPlayer)
                {
                    if (_playListProvider != null && _player.PlayListProvider == _playListProvider && filePath != null && filePath != string.Empty)
                    {
                        DataRowView dtv = _playListProvider.GetDataView(filePath);
                        
                        if (_player.Total > TimeSpan.FromMilliseconds(0.0))
                        {
                            ShowDisplay(dtv);

                            this.SetCurrentPlayedItemPostStatus(PodcastPostItemStatus.Default);
                            this.SetCurrentPlayedItemPlayStatus(PostPlayStatus.Play);
                            return;
                        }
                        else
                        {
                                _player.Source = null;
                        }
                    }
                }
                else if ((_player.MediaType & EMediaType.VideoPlayer) == EMediaType.VideoPlayer)
                {
                    if (_playListProvider != null && _player.PlayListProvider == _playListProvider && filePath != null && filePath != string.Empty)
                    {
                        DataRowView dtv = _playListProvider.GetDataView(filePath);
                        ShowDisplay(dtv);
                        this.SetCurrentPlayedItemPostStatus(PodcastPostItemStatus.Default);
                        this.SetCurrentPlayedItemPlayStatus(PostPlayStatus.Play);
                    }
                }
            }
            else if (_player.PlayListProvider != null && _player.PlayListProvider is PodcastPlaylistProvider)
            {
                DataRowView row = (_player.PlayListProvider as PodcastPlaylistProvider).GetDataView(filePath);
                ShowDisplay(row);
            }
        }

        /// <summary>
        /// Pauses only this plugin's own playback, so another plugin's audio is never paused from
        /// here.
        /// </summary>
        public void PausePlayer()
        {
            if (_player.IsPlaying && _player.OwnerPlugin == Plugin)
            {
                _player.Pause();
            }
        }

        /// <summary>
        /// GetChannelPlaylist also stores its result in _playListProvider, so the later Play call
        /// starts the new channel list at entry 0. A channel already marked "Play" while playing is
        /// paused instead, which makes a second click act as a pause toggle.
        /// </summary>
        public void PlayChannel(DataRow channelRow)
        {
            _player.PlayListProvider = GetChannelPlaylist(channelRow);

            if (_player.CurrentPlayState == PlayStates.Playing && channelRow["PlayStatus"].ToString() == "Play")
            {
                PausePlayer();
            }
            else
            {
                Play(_playListProvider, 0);
            }
        }
        
        /// <summary>
        /// Uses the list view, which plays within the list of every channel.
        /// </summary>
        public void PlayEpisode(DataRow episodeRow)
        {
            this.PlayEpisode(episodeRow, PageType.List);
        }

        /// <summary>
        /// The detail view limits the playlist to this episode's channel. Any other view uses every
        /// valid media row. The new provider is attached to the player before any check, so it
        /// stays attached even when nothing is played.
        /// </summary>
        public void PlayEpisode(DataRow episodeRow, PageType currentView)
        {
            episodeRow.GetParentRow(PodcastTableRelation.RelationColumnName[PodcastRELATIONTYPE.EPISODE_CHANNEL].RelationName);

            if (currentView.Equals(PageType.Detail))
            {
                _playListProvider = GetChannelPlaylist(episodeRow);
            }
            else
            {
                _playListProvider = new PodcastPlaylistProvider(GetValidMedias());
            }

            _player.PlayListProvider = _playListProvider;
            
            DataRow[] mediaRows = episodeRow.GetChildRows(PodcastTableRelation.RelationColumnName[PodcastRELATIONTYPE.POST_MEDIA].RelationName);

            // An episode without media rows plays nothing, but the swapped playlist stays
            // attached.
            if (mediaRows == null || mediaRows.Length == 0)
            {
                return;
            }

            // Both the media Type containing "pdf" and a ".pdf" file extension are required. A
            // PDF-typed row with another extension falls through to the normal playing path.
            if (mediaRows[0][PodcastMedias.Type].ToString().ToLower().Contains("pdf"))
            {
                FileInfo info = new FileInfo(mediaRows[0][PodcastMedias.FilePath].ToString());
                
                if (info.Extension.ToLower().Equals(".pdf"))
                {
                    try
                    {
                        // UseShellExecute opens the file with the application the system
                        // associates with it. ErrorDialog lets the shell show its own message if
                        // that fails.
                        Process process = new Process()
                        {
                            StartInfo =
                            {
                                FileName = mediaRows[0][PodcastMedias.FilePath].ToString(),
                                WindowStyle = ProcessWindowStyle.Normal,
                                UseShellExecute = true,
                                ErrorDialog = true
                            }
                        };
                        process.Start();
                        // Releases only the Process object; the opened document application keeps
                        // running.
                        process.Dispose();
                        

                        // Opening a PDF counts as reading it, so a "New" post becomes "Default"
                        // and is saved. Failures are logged, and the method returns without
                        // touching the player.
                        if ((episodeRow[PodcastPosts.Status] as string) == "New")
                        {
                            episodeRow[PodcastPosts.Status] = "Default";
                            _podcastDB.UpdateTable(episodeRow);
                        }
                    }
                    catch (Exception e)
                    {
                        Log("PDF File Open Failed!!!" + e.ToString());
                    }

                    return;
                }
            }

            // The media row's table index selects its DefaultView entry, so it depends on an
            // unsorted media DefaultView.
            DataRowView mediaData = _podcastMediaTable.DefaultView[_podcastMediaTable.Rows.IndexOf(mediaRows[0])];
            
            // A negative index means the media is not in the playlist, for example when its post
            // status is neither "Default" nor "New"; in that case nothing is started below.
            int index = _playListProvider.GetIndexOf(mediaData);

            // Asking to play the file that is already playing restarts it from 0 unless the post
            // is set to resume. The flag is compared as text, so only a value that prints as
            // "True" counts.
            if (_player.CurrentPlayState == PlayStates.Playing && _player.Source == mediaRows[0][PodcastMedias.FilePath].ToString())
            {
                DataRow postRow = mediaRows[0].GetParentRow(PodcastTableRelation.RelationColumnName[PodcastRELATIONTYPE.POST_MEDIA].RelationName);
                if (postRow != null && postRow[PodcastPosts.IsLastPlayedContinue].ToString() != "True")
                {
                    _player.Seek(TimeSpan.Zero);
                }
            }
            else if (index >= 0)
            {
                Play(_playListProvider, index);
            }
        }

        /// <summary>
        /// When the plugin is shown again and nothing is playing, the player is reset and given
        /// back the podcast list. If another plugin's item is playing, the player is left alone.
        /// </summary>
        public void PluginLoaded()
        {
            if (_player.IsPlaying == false && _playListProvider != null && _player.PlayListProvider != _playListProvider)
            {
                _player.ResetMediaPlayControl();
                _player.PlayListProvider = _playListProvider;
            }
        }

        /// <summary>
        /// Video playback is always torn down on leaving the plugin: the display lines are cleared,
        /// the player is closed and reset, and ownership is released. The flag test uses &gt; 0, so
        /// any video bit triggers it.
        /// </summary>
        public void PluginUnLoaded()
        {
            EMediaType eMediaType = _player.MediaType;

            if ((eMediaType & EMediaType.VideoPlayer) > 0)
            {
                // Stop current player media type.
                this._player.DisplayMessageMain = string.Empty;
                this._player.DisplayMessageSub = string.Empty;

                this._player.Close();
                this._player.CloseHandle();
                this._player.Source = null;
                this._player.ResetMediaPlayControl();
                this._player.OwnerPlugin = null;               
            }

            // When idle with the podcast list still attached, the list is detached so the player
            // carries no podcast state after the plugin is left.
            if (_player.IsPlaying == false && _playListProvider != null && _player.PlayListProvider == _playListProvider)
            {
                this._player.Source = null;
                this._player.ResetMediaPlayControl();
                this._player.PlayListProvider = null;
            }
        }

        private void SetLastPlayDateTime(string filePath)
        {            
            foreach (DataRow row in _podcastDB.MediasTable.Rows)
            {
                if (row[PodcastMedias.FilePath] as string == filePath)
                {
                    row[PodcastMedias.LastPlayDate] = DateTime.Now.ToString();
                    _podcastDB.UpdateTable(row);
                    break;
                }
            }
        }

        /// <summary>
        /// Runs only while this plugin is shown and the current playlist file exists on disk. The
        /// first media row with that path leads to its post, and the post is written, saved and
        /// reported to the callback only if its Status differs. For example, a "New" post becomes
        /// "Default" the first time it plays, and later calls find "Default" and do nothing.
        /// </summary>
        private void SetCurrentPlayedItemPostStatus(Evvinor.Interface.Multimedia.Podcast.PodcastPostItemStatus status)
        {
            if (this.Plugin.PluginHost.PluginTree.CurrentPlugin == Plugin && _player.PlayListProvider != null && _player.PlayListProvider.Current != null && File.Exists(_player.PlayListProvider.Current))
            {
                foreach (DataRow mediaRow in _podcastDB.MediasTable.Rows)
                {
                    if (mediaRow[PodcastMedias.FilePath] as string == _player.PlayListProvider.Current)
                    {
                        DataRow row = mediaRow.GetParentRow(PodcastTableRelation.RelationColumnName[PodcastRELATIONTYPE.POST_MEDIA].RelationName);

                        // status.ToString() yields the enum member name, for example "Default",
                        // which is the same text the playlist filters compare against.
                        if (row != null && (row[PodcastPosts.Status] as string != status.ToString()))
                        {
                            row[PodcastPosts.Status] = status.ToString();
                            _podcastDB.UpdateTable(row);

                            if (_cahngedCallback != null)
                            {
                                _cahngedCallback(row);
                            }
                        }

                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Keeps at most one post and its channel marked with the given status. For the first live
        /// media row whose path matches the current file, every live post is reset to Default, and
        /// posts that were in Play get LastPlayDate stamped on their live media rows. Every live
        /// channel is reset too. The matching media's parent posts and their channels then receive
        /// the new status. For example, if post A is in Play and B starts, A becomes Default and B
        /// and B's channel become Play.
        /// </summary>
        private void SetCurrentPlayedItemPlayStatus(Evvinor.Interface.Multimedia.Podcast.PostPlayStatus status)
        {
            if (_player.OwnerPlugin == Plugin && _player.PlayListProvider != null && _player.PlayListProvider.Current != null && File.Exists(_player.PlayListProvider.Current))
            {
                foreach (DataRow mediaRow in _podcastDB.MediasTable.Rows)
                {
                    // Deleted or detached rows are skipped on every loop here, because reading
                    // their columns would throw.
                    if (mediaRow.RowState != DataRowState.Deleted && mediaRow.RowState != DataRowState.Detached && mediaRow[PodcastMedias.FilePath] as string == _player.PlayListProvider.Current)
                    {
                        foreach (DataRow postRow in _podcastDB.PostsTable.Rows)
                        {
                            if (postRow.RowState != DataRowState.Deleted && postRow.RowState != DataRowState.Detached)
                            {
                                if (postRow[PodcastMedias.PlayStatus] as string == PostPlayStatus.Play.ToString())
                                {
                                    DataRow[] mediaRows = postRow.GetChildRows(PodcastTableRelation.RelationColumnName[PodcastRELATIONTYPE.POST_MEDIA].RelationName);

                                    foreach (DataRow childMediaRow in mediaRows)
                                    {
                                        if (childMediaRow.RowState != DataRowState.Deleted && childMediaRow.RowState != DataRowState.Detached)
                                        {
                                            childMediaRow[PodcastPosts.LastPlayDate] = DateTime.Now.ToString();
                                        }
                                    }
                                }
                                postRow[PodcastMedias.PlayStatus] = PostPlayStatus.Default.ToString();                                
                            }
                        }

                        foreach (DataRow channelRow in _podcastDB.ChannelsTable.Rows)
                        {
                            if (channelRow.RowState != DataRowState.Deleted && channelRow.RowState != DataRowState.Detached)
                            {
                                channelRow[PodcastMedias.PlayStatus] = PostPlayStatus.Default.ToString();
                            }
                        }

                        DataRow[] postRows = mediaRow.GetParentRows(PodcastTableRelation.RelationColumnName[PodcastRELATIONTYPE.POST_MEDIA].RelationName);
                        
                        if (postRows != null && postRows.Length > 0)
                        {
                            foreach (DataRow postRow in postRows)
                            {
                                if (postRow.RowState != DataRowState.Deleted && postRow.RowState != DataRowState.Detached)
                                {                         
                                    if (postRow[PodcastMedias.PlayStatus] as string != status.ToString())
                                    {
                                        postRow[PodcastMedias.PlayStatus] = status.ToString();
                                        DataRow[] channelRows = postRow.GetParentRows(PodcastTableRelation.RelationColumnName[PodcastRELATIONTYPE.EPISODE_CHANNEL].RelationName);

                                        if (channelRows != null && channelRows.Length > 0)
                                        {
                                            foreach (DataRow channelRow in channelRows)
                                            {
                                                if (channelRow.RowState != DataRowState.Deleted && channelRow.RowState != DataRowState.Detached)
                                                {
                                                    channelRow[PodcastMedias.PlayStatus] = status.ToString();
                                                }
                                            }
                                        }

                                        this._podcastDB.UpdateTable();
                                    }
                                }
                            }
                            
                        }
                        // Only the first matching media row is handled.
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// The media row is found through a DataTable filter, with the path escaped by the host DB
        /// manager for the equality expression. The time is written only when the parent post has
        /// its resume flag set.
        /// </summary>
        private void SaveCurrentPlayedItemTime(String filePath, string continueTime)
        {
            DataRow[] rows = _podcastMediaTable.Select(string.Format("{0} = '{1}'", EpisodePostRowAdapter.FilePath, this.Plugin.PluginHost.CoreDBManager.MakeArgumentForEqualStatement(filePath)));

            if (rows != null && rows.Length > 0)
            {
                DataRow post = rows[0].GetParentRow(PodcastTableRelation.RelationColumnName[PodcastRELATIONTYPE.POST_MEDIA].RelationName);

                if (post != null && post[PodcastPosts.IsLastPlayedContinue].ToString() == "True")
                {
                    post[PodcastPosts.LastPlayedContinueTime] = continueTime;
                }
                _podcastDB.UpdateTable(post);                
            }
        }

        /// <summary>
        /// A post with the resume flag seeks to its saved time, for example "00:12:30" seeks to 12
        /// minutes 30 seconds. An empty saved value seeks to zero. A non-empty value that does not
        /// parse makes TimeSpan.Parse throw.
        /// </summary>
        private void SetCurrentPlayedItemTime(DataRowView dataRowView)
        {
            DataRow post = dataRowView.Row.GetParentRow(PodcastTableRelation.RelationColumnName[PodcastRELATIONTYPE.POST_MEDIA].RelationName);
            if (post[PodcastPosts.IsLastPlayedContinue].ToString() == "True")
            {
                string lastPlayContinueTime = post[PodcastPosts.LastPlayedContinueTime].ToString();

                TimeSpan lastPlayTimeSpan = TimeSpan.Zero;
                if (!string.IsNullOrEmpty(lastPlayContinueTime))
                {
                    lastPlayTimeSpan = TimeSpan.Parse(lastPlayContinueTime);
                }
                _player.Seek(lastPlayTimeSpan);
            }
        }

        /// <summary>
        /// Builds the all-channels playlist. Channels are walked in the channel DefaultView order,
        /// and within each channel the posts with Status "Default" or "New" are walked in
        /// publish-date order. Each post contributes its first media row if that row has a file
        /// path and its Type contains "audio", "mp3" or "video".
        /// </summary>
        private List<DataRowView> GetValidMedias()
        {
            List<DataRowView> validMedias = new List<DataRowView>();
            string postSort = string.Empty;

            // An empty SortDesc, or one containing DESC, sorts newest first. A SortDesc containing
            // ASC sorts oldest first. Anything else leaves the channel sort unchanged and the
            // posts unsorted, because postSort stays empty.
            if (string.IsNullOrEmpty(EpisodeDataRowViewFactory.SortDesc) || EpisodeDataRowViewFactory.SortDesc.Contains(EpisodePostRowAdapter.DESC))
            {
                // This sets the Sort on the shared channel DefaultView, so every consumer of that
                // view sees the new order.
                this._podcastChannelTable.DefaultView.Sort = string.Format("{0} DESC", PodcastChannels.LastBuildDateFormat);
                postSort = string.Format("{0} DESC", EpisodePostRowAdapter.PublishDateFormat);
            }
            else if (EpisodeDataRowViewFactory.SortDesc.Contains(EpisodePostRowAdapter.ASC))
            {
                this._podcastChannelTable.DefaultView.Sort = string.Format("{0} ASC", PodcastChannels.LastBuildDateFormat);
                postSort = string.Format("{0} ASC", EpisodePostRowAdapter.PublishDateFormat);
            }

            foreach (DataRowView drv in this._podcastChannelTable.DefaultView)
            {
                DataRow[] rows = this._podcastPostsTable.Select(string.Format("{0} = '{1}' and ({2} = '{3}' or {4} = '{5}')",
                                        PodcastPosts.ChannelURL, drv.Row[PodcastPosts.ChannelURL].ToString().Replace("'", "''"),
                                        PodcastPosts.Status, "Default",
                                        PodcastPosts.Status, "New"), postSort);

                if (rows != null && rows.Length > 0)
                {
                    foreach (DataRow row in rows)
                    {
                        DataRow[] mediaRows = row.GetChildRows(PodcastTableRelation.RelationColumnName[PodcastRELATIONTYPE.POST_MEDIA].RelationName);

                        if (mediaRows != null && mediaRows.Length > 0 && !string.IsNullOrEmpty(mediaRows[0].Field<string>(PodcastMedias.FilePath)))
                        {
                            
                            if (mediaRows[0][PodcastMedias.Type].ToString().ToLowerInvariant().Contains("audio") || mediaRows[0][PodcastMedias.Type].ToString().ToLowerInvariant().Contains("mp3") || mediaRows[0][PodcastMedias.Type].ToString().ToLowerInvariant().Contains("video"))
                            {                               

                                DataRowView media = this._podcastMediaTable.DefaultView[this._podcastMediaTable.Rows.IndexOf(mediaRows[0])];
                                validMedias.Add(media);
                            }
                        }
                    }
                }
            }

            return validMedias;
        }

        /// <summary>
        /// Builds the playlist for the channel given by targetRow, with posts sorted directly by
        /// SortDesc. Its Type filter accepts "audio" or "video" but not "mp3". The result also
        /// replaces _playListProvider, so callers that attach it make it the active podcast list.
        /// </summary>
        private PodcastPlaylistProvider GetChannelPlaylist(DataRow targetRow)
        {
            List<DataRowView> validMedias = new List<DataRowView>();

            // The channel DefaultView sort is set here as a side effect, although this method
            // walks only one channel's posts.
            if (string.IsNullOrEmpty(EpisodeDataRowViewFactory.SortDesc) || EpisodeDataRowViewFactory.SortDesc.Contains(EpisodePostRowAdapter.DESC))
            {
                this._podcastChannelTable.DefaultView.Sort = string.Format("{0} DESC", PodcastChannels.LastBuildDateFormat);
            }
            else if (EpisodeDataRowViewFactory.SortDesc.Contains(EpisodePostRowAdapter.ASC))
            {
                this._podcastChannelTable.DefaultView.Sort = string.Format("{0} ASC", PodcastChannels.LastBuildDateFormat);
            }

            DataRow[] rows = this._podcastPostsTable.Select(string.Format("{0} = '{1}' AND ({2} = '{3}' OR {4} = '{5}') ",
                                    PodcastPosts.ChannelURL, targetRow[PodcastChannels.ChannelURL].ToString().Replace("'", "''"),
                                    PodcastPosts.Status, "Default", PodcastPosts.Status, "New"),
                                    EpisodeDataRowViewFactory.SortDesc);

            if (rows != null && rows.Length > 0)
            {
                foreach (DataRow row in rows)
                {
                    DataRow[] mediaRows = row.GetChildRows(PodcastTableRelation.RelationColumnName[PodcastRELATIONTYPE.POST_MEDIA].RelationName);

                    if (mediaRows != null && mediaRows.Length > 0 && !string.IsNullOrEmpty(mediaRows[0].Field<string>(PodcastMedias.FilePath)))
                    {
                        if (mediaRows[0][PodcastMedias.Type].ToString().ToLowerInvariant().Contains("audio") || mediaRows[0][PodcastMedias.Type].ToString().ToLowerInvariant().Contains("video"))
                        {
                            DataRowView media = this._podcastMediaTable.DefaultView[this._podcastMediaTable.Rows.IndexOf(mediaRows[0])];
                            validMedias.Add(media);
                        }
                    }
                }
            }

            _playListProvider = new PodcastPlaylistProvider(validMedias);
            return _playListProvider;
        }

        private void IsPlaying(PodcastPlaylistProvider playList, int playIndex)
        {
            if (_player.Source == ((DataRowView[])playList.Source)[playIndex][PodcastMedias.FilePath].ToString())
            {
                if (_player.CurrentPlayState != PlayStates.Playing)
                {
                    _player.Play();
                }
                else
                {
                    _player.Pause();
                }
            }
        }

        /// <summary>
        /// Returns false for a null list, for an index outside FirstIndex..LastIndex, or when the
        /// requested file is already loaded, since then only a resume can happen. Otherwise it
        /// returns the result of PlayAt. It also registers the menu command that jumps to the
        /// playing podcast.
        /// </summary>
        private bool Play(PodcastPlaylistProvider playList, int playIndex)
        {
            if (playList == null)
            {
                return false;
            }
            this.Plugin.PluginHost.MainMenu.SetMenuCommand(Res.MNU_View, Res.MNU_MoveToPlayingPodcast, this.MovePlayingItemCommand);

            // Stops the player when the playlist's current entry differs from the player's loaded
            // source, so the old item does not keep playing while the new one starts.
            if (playList.Current != this._player.CurrentPlayControl.Source)
            {
                this._player.Stop();
            }

            if (_player.PlayListProvider != playList)
            {
                _player.PlayListProvider = playList;
            }

            // If the requested entry is already the loaded source, it resumes without restarting.
            // A call while it is already playing changes nothing.
            if (playList.Source is DataRowView[] && (playList.Source as DataRowView[]).Length > 0 && _player.Source == ((DataRowView[])playList.Source)[playIndex][PodcastMedias.FilePath].ToString())
            {
                if (_player.CurrentPlayState != PlayStates.Playing)
                {
                    // The played handler reads the playlist's current entry, so it is pointed at
                    // the asked-for one.
                    playList.CurrentIndex = playIndex;
                    
                    _player.Play();
                }
            }
            else if (playList.FirstIndex <= playIndex && playIndex <= playList.LastIndex)
            {
                // The player loads the entry at playIndex from the attached provider and records
                // this plugin as the caller.
                bool result = _player.PlayAt(playIndex, Plugin);

                if (result)
                {
                    DataRowView dataRow = playList.GetDataView(playIndex);
                    ShowDisplay(dataRow);

                    // A music item with a zero total duration after PlayAt clears the source, the
                    // same rule the skip handlers apply.
                    if (_player.Total == TimeSpan.FromMilliseconds(0.0) && (_player.MediaType & EMediaType.MusicPlayer) == EMediaType.MusicPlayer)
                    {
                        _player.Source = null;
                    }
                }
                else
                {
                    // Clears the title lines on failure so they do not keep showing the previous
                    // item.
                    this._player.DisplayMessageMain = string.Empty;
                    this._player.DisplayMessageSub = string.Empty;
                }

                return result;
            }

            return false;
        }
        
        /// <summary>
        /// Always returns true. The list is rebuilt only when this plugin is both shown and owning
        /// playback, and it is attached only if the player already has a provider, so an idle
        /// player is not handed a list here.
        /// </summary>
        public bool RefreshPlaylistProvider()
        {
            if (Plugin.PluginHost.PluginTree.CurrentPlugin == Plugin && _player.OwnerPlugin == Plugin)
            {

                _playListProvider = new PodcastPlaylistProvider(this.GetValidMedias());

                if (_player.PlayListProvider != null)
                {
                    _player.PlayListProvider = _playListProvider;
                }
            }
            return true;
        }

        /// <summary>
        /// Returns the same instance on every read, so the repeated menu registration in Play
        /// always passes one command object.
        /// </summary>
        public ICommand MovePlayingItemCommand
        {
            get
            {
                if (_movePlayingItemCommand == null)
                {
                    _movePlayingItemCommand
                        = new RelayCommand(param => MovePlayingItemCommand_Execute(param),
                        param => MovePlayingItemCommand_CanExecute(param));
                }

                return _movePlayingItemCommand;
            }
        }

        /// <summary>
        /// Enabled only while this plugin's own item is playing.
        /// </summary>
        public bool MovePlayingItemCommand_CanExecute(object sender)
        {
            if (_player.CurrentPlayState == PlayStates.Playing && _player.OwnerPlugin == Plugin)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Navigates the host's plugin tree to this plugin; the parameter is not used.
        /// </summary>
        public void MovePlayingItemCommand_Execute(object sender)
        {
            Plugin.PluginHost.PluginTree.GotoPlugin(Plugin);
        }

        /// <summary>
        /// Always returns true. The playlist is replaced with the selected channel's list only when
        /// this plugin is shown and owns playback.
        /// </summary>
        public bool RefreshThumbnailProvider(DataRow selectedChannel)
        {
            if (Plugin.PluginHost.PluginTree.CurrentPlugin == Plugin && _player.OwnerPlugin == Plugin)
            {

                _player.PlayListProvider = GetChannelPlaylist(selectedChannel);
            }
            return true;
        }

        /// <summary>
        /// A null, deleted or detached row shows nothing. A media row is resolved through its post
        /// to its channel, and any other row is read as a post. The player's main line then shows
        /// the channel title and its sub line shows the post title.
        /// </summary>
        public void ShowDisplay(DataRowView data)
        {
            if (data != null)
            {
                if (data.Row.RowState == DataRowState.Detached || data.Row.RowState == DataRowState.Deleted)
                {
                    return;
                }

                string channelTitle = null;
                string postTitle = null;
                DataRow channelRow;

                if (data.Row.Table.TableName == PodcastMedias.TABLE_NAME)
                {
                    DataRow postRow = data.Row.GetParentRow(PodcastTableRelation.RelationColumnName[PodcastRELATIONTYPE.POST_MEDIA].RelationName);
                    channelRow = postRow.GetParentRow(PodcastTableRelation.RelationColumnName[PodcastRELATIONTYPE.EPISODE_CHANNEL].RelationName);
                    postTitle = postRow[PodcastPosts.Title].ToString();
                }
                else
                {
                    postTitle = data.Row.Field<string>(PodcastPosts.Title);
                    channelRow = data.Row.GetParentRow(PodcastTableRelation.RelationColumnName[PodcastRELATIONTYPE.EPISODE_CHANNEL].RelationName);
                }

                channelTitle = channelRow.Field<string>(PodcastChannels.Title);

                _player.DisplayMessageMain = channelTitle;
                this._player.DisplayMessageSub = postTitle;
            }
        }

        /// <summary>
        /// Always returns true. The player is closed only when this plugin is shown and the deleted
        /// file is the player's current source.
        /// </summary>
        public bool OnDelMedia(string filePath)
        {
            if (Plugin.PluginHost.PluginTree.CurrentPlugin == Plugin && _player.Source == filePath)
            {
                _player.Close();
                _player.Source = null;
            }

            return true;
        }

        /// <summary>
        /// Rebuilds the list unconditionally, but attaches it only when the player already holds
        /// some provider.
        /// </summary>
        public void ResetPlayList()
        {
            _playListProvider = new PodcastPlaylistProvider(this.GetValidMedias());

            if (_player.PlayListProvider != null)
            {
                _player.PlayListProvider = _playListProvider;
            }
        }

        /// <summary>
        /// Writes at ERROR level with a fixed prefix, and does nothing when the host has no logger.
        /// </summary>
        private void Log(string message)
        {
            if (Plugin.PluginHost.EvvinorLogger != null)
            {
                Plugin.PluginHost.EvvinorLogger.Log(string.Format("[NEW Podcaster] : {0}", message), LogLevel.ERROR);
            }
        }

        /// <summary>
        /// Removing a new delegate instance works because delegate equality compares the target and
        /// the method. Playback and fields are left as they are.
        /// </summary>
        public void Dispose()
        {
            if (_player != null)
            {
                _player.Played -= Player_Played;
                _player.Ended -= Player_Ended;
                _player.Stopped -= _player_Stopped;
                _player.Paused -= _player_Paused;
                _player.PlayStopped -= new Action<IMediaPlayControl>(_player_PlayStopped);
                _player.NextItemPlayed -= PlayList_NextItemPlayed;
                _player.PrevItemPlayed -= PlayList_PrevItemPlayed;
                _player.PlayButtonClicked -= new Action(_player_PlayButtonClicked);
                _player.PlayStarted -= new Action<IMediaPlayControl>(_player_PlayStarted);
                _player.RepeatTypeChanged -= new Action<IPlayerControl, RepeatTypeEnum>(_player_RepeatTypeChanged);
            }
        }
    }
}
