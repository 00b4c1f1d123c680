/*
 * Names the update choices; zero uses the default setting, the others a latest-item count.
 */
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Controls;
using Evvinor.MVVM;
using Evvinor.Plugin.Podcaster.Common;
using Evvinor.Plugin.Podcaster.Util;
using Evvinor.Plugin.Podcaster.ViewModel;
using Evvinor.UI;
using Evvinor.Common.Util;

namespace Evvinor.Plugin.Podcaster.Popup
{
    public enum UpdateType
    {
        UseDefaultSetting = 0,
        /// <summary>
        /// Values are ordinals, not counts: LatestItemCount5 casts to 3, not 5.
        /// </summary>
        LatestItemCount1 = 1,
        LatestItemCount3 = 2,
        LatestItemCount5 = 3,
        LatestItemCount10 = 4
    }
}
