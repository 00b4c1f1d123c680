using System.Windows;

namespace PodcasterHost
{
    public partial class App : Application
    {
    }
}
