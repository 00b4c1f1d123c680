/*
 * Supplies a media playlist over podcast data rows, exposing the current entry's file path and its
 * channel artwork to the player base class. Source is set by a constructor, either as a live
 * DataView or as a snapshot array of DataRowView, and every lookup enumerates it as DataRowView.
 * Current and Image both resolve the row at CurrentIndex. Image climbs from that media row to its
 * channel through data set relations, decodes the stored image bytes and caches the result per
 * file path.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Evvinor.Interface.Multimedia.MediaPlay;
using System.Data;
using Evvinor.Interface.Database;
using System.Windows.Media.Imaging;
using System.IO;

namespace Evvinor.Plugin.Podcaster.Util
{
    public class PodcastPlaylistProvider : PlaylistProviderBase
    {
        /// <summary>
        /// Holds the decoded artwork and the Current path it was built for; Image rebuilds it only
        /// when Current differs from _imageSource.
        /// </summary>
        private BitmapImage _image = null;
        private string _imageSource = null;

        private readonly string FilePathColumn = "FilePath";
        private readonly string imageColumn = "ChannelImage";

        public PodcastPlaylistProvider(DataView dataView)
        {
            Source = dataView;
        }

        /// <summary>
        /// With isCopy true the view's rows are copied into an array, so later filtering or sorting
        /// of the caller's view does not change this playlist, and each entry keeps its relations.
        /// </summary>
        public PodcastPlaylistProvider(DataView dataView, bool isCopy)
        {
            if (isCopy)
            {
                Source = dataView.Cast<DataRowView>().ToArray();
            }
            else
            {
                Source = dataView;
            }
        }

        /// <summary>
        /// Snapshots the list into an array, and its elements must be DataRowView for the copy to
        /// succeed.
        /// </summary>
        public PodcastPlaylistProvider(IList list)
        {
            DataRowView[] rows = new DataRowView[list.Count];
            list.CopyTo(rows, 0);
            Source = rows;
        }

        /// <summary>
        /// Returns the first row whose FilePath text equals path by ordinal comparison, or null
        /// when none does.
        /// </summary>
        public DataRowView GetDataView(string path)
        {
            return Source.Cast<DataRowView>().FirstOrDefault(p => p[FilePathColumn].ToString().Equals(path));
        }

        /// <summary>
        /// Out-of-range indexes, negative ones included, yield null instead of throwing.
        /// </summary>
        public DataRowView GetDataView(int index)
        {
            return Source.Cast<DataRowView>().ElementAtOrDefault(index);
        }

        /// <summary>
        /// Gives the position in Source order of the entry that matches item by FilePath; for
        /// example, with paths a, b, c a media row with path b gives 1. Returns -1 for null input,
        /// for no match, or for a row from any other table.
        /// </summary>
        public int GetIndexOf(DataRowView item)
        {
            if (item == null || Source == null)
                return -1;

            int cnt = 0;
            if (item.Row.Table.TableName == "PodcastPosts")
            {
                foreach (DataRowView elem in Source.Cast<DataRowView>())
                {
                    // A post is matched through its first child media row; a post with no media
                    // matches nothing.
                    DataRow[] media = item.Row.GetChildRows(PodcastTableRelation.RelationColumnName[PodcastRELATIONTYPE.POST_MEDIA].RelationName);
                    if (media.Length > 0 && elem[FilePathColumn].ToString() == media[0][FilePathColumn].ToString())
                        return cnt;
                    cnt++;
                }
            }
            else if (item.Row.Table.TableName == "PodcastMedias")
            {
                foreach (DataRowView elem in Source.Cast<DataRowView>())
                {
                    if (elem[FilePathColumn].ToString() == item[FilePathColumn].ToString())
                        return cnt;
                    cnt++;
                }
            }

            return -1;
        }

        public override string Current
        {
            get
            {
                var val = GetDataView(CurrentIndex);

                string obj = null;
                // Detached or deleted rows, an index beyond the list and a non-string FilePath
                // such as DBNull all give a null path.
                if (val != null && val.Row.RowState != DataRowState.Detached && val.Row.RowState != DataRowState.Deleted)
                {
                    obj = val[FilePathColumn] as string;
                }

                return obj;
            }
        }

        public override BitmapImage Image
        {
            get
            {
                if (_imageSource != Current)
                {
                    _imageSource = Current;

                    BitmapImage image = null;

                    // The post is the media row's parent through the post-media relation and the
                    // channel is the post's parent through the episode-channel relation; a media
                    // row with no post gives no image.
                    var val = GetDataView(CurrentIndex);

                    if (val != null)
                    {
                        var parentRow = val.Row.GetParentRow(PodcastTableRelation.RelationColumnName[PodcastRELATIONTYPE.POST_MEDIA].RelationName);
                        if (parentRow != null)
                        {
                            var chanelRow = parentRow.GetParentRow(PodcastTableRelation.RelationColumnName[PodcastRELATIONTYPE.EPISODE_CHANNEL].RelationName);
                            byte[] value = chanelRow[imageColumn] as byte[];

                            if (value != null)
                            {
                                image = ByteToBitmapImage(value);
                            }
                        }
                    }
                    // Stored even when null, so a missing image also stays cached until Current
                    // changes.
                    _image = image;
                }
                return _image;
            }
        }

        private BitmapImage ByteToBitmapImage(byte[] bytes)
        {
            BitmapImage img = null;

            try
            {
                // An empty array yields null without creating a bitmap.
                if (bytes.Length > 0)
                {
                    img = new BitmapImage();
                    var ms = new System.IO.MemoryStream(bytes);
                    ms.Write(bytes, 0, bytes.Length);
                    // Write left the position at the end, so rewinding lets the decoder read from
                    // the start.
                    ms.Position = 0;
                    img.BeginInit();
                    img.CreateOptions = BitmapCreateOptions.IgnoreColorProfile;
                    img.StreamSource = ms;
                    img.EndInit();
                }
            }
            catch
            {
                // Any decoding failure yields null rather than propagating.
                return null;
            }

            return img;
        }
    }
}
