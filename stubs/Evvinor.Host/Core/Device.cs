// Stands in for the host program: a connected device. The device here is a folder of this
// machine, named by the program's "DeviceFolder" setting; its helper copies files into that
// folder, keeps each channel's podcast XML there, reports the drive's free space and supports
// every service, and answers each call with a DONE callback from a worker thread, as a device
// does.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Input;
using System.Xml.Linq;
using Evvinor.Interface.Device;
using Evvinor.Interface.Multimedia;
using Evvinor.Interface.Sync;

namespace Evvinor.Core
{
    public class FolderDevice : IDevice, IDeviceConnectionInfo
    {
        public FolderDevice(string folder)
        {
            Folder = folder;
        }

        public string Folder { get; private set; }

        public string DisplayName
        {
            get { return Path.GetFileName(Folder.TrimEnd('\\', '/')); }
        }

        public string Operator
        {
            get { return null; }
        }

        public bool IsUsedPhoneinfo()
        {
            return false;
        }

        public IDevice Parent
        {
            get { return this; }
        }

        public ConnectionMode ConnectionMode
        {
            get { return ConnectionMode.USB; }
        }
    }

    public class FolderDeviceHelper : IDeviceHelper
    {
        private readonly FolderDevice _device;

        public FolderDeviceHelper(FolderDevice device)
        {
            _device = device;
        }

        public string DeviceName
        {
            get { return _device.DisplayName; }
        }

        public bool CheckSupportApp(DeviceServiceEnum service)
        {
            return true;
        }

        public void GetMemorySize(IDeviceConnectionInfo conInfo, ref long totalMultimediaSize, ref long phoneMemorySize)
        {
            Directory.CreateDirectory(_device.Folder);
            totalMultimediaSize = new DriveInfo(Path.GetPathRoot(Path.GetFullPath(_device.Folder))).AvailableFreeSpace;
            phoneMemorySize = totalMultimediaSize;
        }

        public string GetDefaultFolderFromMediaType(IDeviceConnectionInfo conInfo, EMediaType mediaType, VolumeInfo volume)
        {
            return Path.Combine(_device.Folder, "Podcasts");
        }

        /// <summary>
        /// Writes each channel's podcast XML, the episodes already on the device and the ones
        /// added, to a temporary file named after the channel (made file-safe), for the caller to
        /// transfer.
        /// </summary>
        public List<string> GetPodcastXmlFileList(IDeviceConnectionInfo conInfo, Dictionary<string, List<PostItemInfo>> channelMergeInfo, bool fromMDG)
        {
            string outputFolder = Path.Combine(Path.GetTempPath(), "Evvinor", "PodcastXml");
            Directory.CreateDirectory(outputFolder);
            List<string> files = new List<string>();
            foreach (KeyValuePair<string, List<PostItemInfo>> channel in channelMergeInfo)
            {
                if (channel.Value.Count == 0)
                {
                    continue;
                }

                string title = string.Join("_", channel.Value[0].PodcastTitle.Split(Path.GetInvalidFileNameChars()));
                string onDevice = Path.Combine(GetDefaultFolderFromMediaType(conInfo, EMediaType.ET_PODCAST_CHANNEL, VolumeInfo.PRIMARY), title, title + ".xml");
                XElement podcast = File.Exists(onDevice) ? XElement.Load(onDevice) : new XElement("podcast", new XAttribute("title", title));
                foreach (PostItemInfo post in channel.Value)
                {
                    if (!podcast.Elements("post").Any(e => (string)e.Attribute("guid") == post.PostGuid))
                    {
                        podcast.Add(new XElement("post", new XAttribute("guid", post.PostGuid ?? string.Empty), new XAttribute("url", post.MediaURL ?? string.Empty)));
                    }
                }

                string file = Path.Combine(outputFolder, title + ".xml");
                podcast.Save(file);
                files.Add(file);
            }

            return files;
        }

        public string IsExistFileInDevice(IDeviceConnectionInfo conInfo, string folderPath, string fileName, bool ignoreCase, bool searchSubFolders)
        {
            string path = Path.Combine(folderPath, fileName);
            return File.Exists(path) ? path : null;
        }

        public void Delete(IDeviceConnectionInfo conInfo, string filePath, object userState, ExecCallback callback)
        {
            CallError error = CallError.NONE;
            try
            {
                File.Delete(filePath);
            }
            catch (Exception)
            {
                error = CallError.FAIL;
            }

            Answer(callback, conInfo, error);
        }

        public void TransferToDevice(IDeviceConnectionInfo conInfo, string[] filePaths, string targetFolderPath, string targetFileName, ExecCallback callback, TransferDeviceSyncFlag flag)
        {
            ThreadPool.QueueUserWorkItem(state => Answer(callback, conInfo, Copy(filePaths, targetFolderPath, false)));
        }

        public void TransferToDevice(TransferDeviceASyncParam param, TransferDeviceASyncFlag flag)
        {
            string folder = param.TargetFolderPath ?? GetDefaultFolderFromMediaType(param.ConInfo, EMediaType.ET_PODCAST_CHANNEL, VolumeInfo.PRIMARY);
            ThreadPool.QueueUserWorkItem(state => Answer(param.Callback, param.ConInfo, Copy(param.FilePaths, folder, flag == TransferDeviceASyncFlag.ENABLE_RENAME)));
        }

        /// <summary>
        /// Copies the files into the folder; with rename, a name already there gets " (n)" added,
        /// otherwise it is replaced.
        /// </summary>
        private static CallError Copy(string[] filePaths, string folder, bool rename)
        {
            try
            {
                Directory.CreateDirectory(folder);
                foreach (string source in filePaths)
                {
                    string target = Path.Combine(folder, Path.GetFileName(source));
                    for (int n = 1; rename && File.Exists(target); n++)
                    {
                        target = Path.Combine(folder, string.Format("{0} ({1}){2}", Path.GetFileNameWithoutExtension(source), n, Path.GetExtension(source)));
                    }

                    File.Copy(source, target, true);
                }

                return CallError.NONE;
            }
            catch (Exception)
            {
                return CallError.FAIL;
            }
        }

        private static void Answer(ExecCallback callback, IDeviceConnectionInfo conInfo, CallError error)
        {
            if (callback != null)
            {
                callback(new CallbackInfo
                {
                    Status = CallStatus.DONE,
                    Error = error,
                    ErrorMessage = error == CallError.NONE ? string.Empty : "The copy failed.",
                    FileInfo = new TransferFileInfo { ConInfo = conInfo },
                });
            }
        }
    }
}
