// Stands in for the host program: connected devices, the helpers that copy files to them, and
// the data that a podcast sync carries.
using System.Collections.Generic;
using System.Windows.Input;
using Evvinor.Interface.Multimedia;
using Evvinor.Interface.Sync;

namespace Evvinor.Interface.Device
{
    public enum DeviceServiceEnum
    {
        Podcast,
        Syncml,
        PodcastPlayer,
        VideoPlayer
    }

    public enum ConnectionMode
    {
        USB
    }

    public enum VolumeInfo
    {
        PRIMARY
    }

    public enum CallStatus
    {
        DONE
    }

    public enum CallError
    {
        NONE,
        FAIL
    }

    public enum TransferDeviceSyncFlag
    {
        PODCAST_XML
    }

    public enum TransferDeviceASyncFlag
    {
        ENABLE_RENAME
    }

    public interface IDevice
    {
        string DisplayName { get; }

        string Operator { get; }

        bool IsUsedPhoneinfo();
    }

    public interface IDeviceConnectionInfo
    {
        IDevice Parent { get; }

        ConnectionMode ConnectionMode { get; }
    }

    /// <summary>
    /// The connection that a callback reports on.
    /// </summary>
    public class TransferFileInfo
    {
        public IDeviceConnectionInfo ConInfo { get; set; }
    }

    public class CallbackInfo
    {
        public CallStatus Status { get; set; }

        public CallError Error { get; set; }

        public string ErrorMessage { get; set; }

        public TransferFileInfo FileInfo { get; set; }
    }

    /// <summary>
    /// Returns false to stop the call that reports.
    /// </summary>
    public delegate bool ExecCallback(CallbackInfo info);

    public delegate void DeviceEventHandler(IDeviceHelper deviceHelper);

    public class TransferDeviceASyncParam
    {
        public TransferDeviceASyncParam(IDeviceConnectionInfo conInfo, string[] filePaths, ExecCallback callback)
        {
            ConInfo = conInfo;
            FilePaths = filePaths;
            Callback = callback;
        }

        public IDeviceConnectionInfo ConInfo { get; private set; }

        public string[] FilePaths { get; private set; }

        public ExecCallback Callback { get; private set; }

        public string TargetFolderPath { get; private set; }

        public void SetTargetFolderPath(string folderPath)
        {
            TargetFolderPath = folderPath;
        }
    }

    public interface IDeviceHelper
    {
        string DeviceName { get; }

        bool CheckSupportApp(DeviceServiceEnum service);

        void GetMemorySize(IDeviceConnectionInfo conInfo, ref long totalMultimediaSize, ref long phoneMemorySize);

        string GetDefaultFolderFromMediaType(IDeviceConnectionInfo conInfo, EMediaType mediaType, VolumeInfo volume);

        List<string> GetPodcastXmlFileList(IDeviceConnectionInfo conInfo, Dictionary<string, List<PostItemInfo>> channelMergeInfo, bool fromMDG);

        string IsExistFileInDevice(IDeviceConnectionInfo conInfo, string folderPath, string fileName, bool ignoreCase, bool searchSubFolders);

        void Delete(IDeviceConnectionInfo conInfo, string filePath, object userState, ExecCallback callback);

        void TransferToDevice(IDeviceConnectionInfo conInfo, string[] filePaths, string targetFolderPath, string targetFileName, ExecCallback callback, TransferDeviceSyncFlag flag);

        void TransferToDevice(TransferDeviceASyncParam param, TransferDeviceASyncFlag flag);
    }

    public interface IDeviceCenter
    {
        event DeviceEventHandler OnDeviceConnected;

        event DeviceEventHandler OnDeviceDisconnected;

        IDeviceHelper GetDeviceHelper(IDevice device);

        /// <summary>
        /// A menu item per connected device with the service, whose command sends to it; the WPF
        /// collection is built by the extension GetConnectedDeviceMenuItems.
        /// </summary>
        System.Collections.IEnumerable GetConnectedDeviceItems(DeviceServiceEnum service, ICommand selectCommand);
    }
}

namespace Evvinor.Interface.Sync
{
    public enum MergeFlag
    {
        ADD
    }

    /// <summary>
    /// One episode of a channel's podcast XML on a device.
    /// </summary>
    public class PostItemInfo
    {
        public MergeFlag Flag { get; set; }

        public string PostGuid { get; set; }

        public string PodcastTitle { get; set; }

        public string MediaURL { get; set; }

        public object postObject { get; set; }
    }
}
