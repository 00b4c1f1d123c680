// Stands in for the host program: the main window's menu and its progress list of tasks.
using System;
using System.Windows.Input;

namespace Evvinor.Interface.MainUI
{
    /// <summary>
    /// A task shown in the host's progress list; it ends by completing or by being aborted.
    /// </summary>
    public interface ITaskProvider
    {
        event Action<ITaskProvider> Completed;

        event Action<ITaskProvider> Aborted;

        string Title { get; }

        void Complete();

        void Abort();
    }

    public class TaskProvider : ITaskProvider
    {
        public event Action<ITaskProvider> Completed;

        public event Action<ITaskProvider> Aborted;

        public string Title { get; set; }

        public bool IsIndeterminate { get; set; }

        public bool IsShowAbortButton { get; set; }

        public string UnitFormat { get; set; }

        public double Current { get; set; }

        public double Max { get; set; }

        void ITaskProvider.Complete()
        {
            if (Completed != null)
            {
                Completed(this);
            }
        }

        void ITaskProvider.Abort()
        {
            if (Aborted != null)
            {
                Aborted(this);
            }
        }
    }

    public interface IProgressManager
    {
        void RegisterTask(ITaskProvider task);

        void DeRegisterTask(ITaskProvider task);
    }

    /// <summary>
    /// The host's main menu: categories (File, Edit, View) holding commands by their header.
    /// Members that hand out WPF items are extension methods, so a menu loads where WPF is absent.
    /// </summary>
    public interface IMainMenu
    {
        object GetMenuItem(string category, string header);

        void SetMenuCommand(string category, string header, ICommand command);

        void ShowMenuCommand(string category, string header);

        void HideMenuCommand(string category, string header);
    }
}
