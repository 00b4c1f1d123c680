using System.Windows;
using System.Windows.Media.Animation;
using System.Windows.Controls;
using Evvinor.Common.Util;
using Evvinor.MVVM;
using Evvinor.UI.Event;
using Evvinor.UI.Instance;
using Evvinor.UI.Control;
using Evvinor.Plugin.Podcaster.Common;
using Evvinor.Plugin.Podcaster.Business;
using Evvinor.Plugin.Podcaster.Util;
using Evvinor.Plugin.Podcaster.Skin;
using Evvinor.Locale;
using Evvinor.UI.List;

namespace Evvinor.Plugin.Podcaster.ViewModel
{
}
