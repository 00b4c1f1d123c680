using System.Windows;
using System.Windows.Media.Animation;
using System.Windows.Controls;
using Evvinor.Common.Util;
using Evvinor.MVVM;
using Evvinor.Plugin.Podcaster.Common;
using Evvinor.Plugin.Podcaster.Util;
using Evvinor.Locale;

namespace Evvinor.Plugin.Podcaster.ViewModel
{
}
