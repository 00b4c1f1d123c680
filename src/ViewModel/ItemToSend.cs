/*
 * Pairs a device connection with the media URL to send.
 */
using Evvinor.Interface.Device;

namespace Evvinor.Plugin.Podcaster.ViewModel
{
    public class ItemToSend
    {
        public IDeviceConnectionInfo DevInfo;
        public string mediaURL="";
    }
}
