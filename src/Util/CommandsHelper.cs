/*
 * Reports whether a command source, such as a button, can run its command now. A source with no
 * command gives false. Plain commands are asked directly with the parameter.
 */
using System.Windows;
using System.Windows.Input;
namespace Evvinor.Plugin.Podcaster.Util
{
    public static class CommandsHelper
    {
        public static bool CanExecuteCommandSource(ICommandSource commandSource)
        {
            ICommand command = commandSource.Command;
            if (command == null)
            {
                return false;
            }
            object commandParameter = commandSource.CommandParameter;
            IInputElement commandTarget = commandSource.CommandTarget;
            RoutedCommand routedCommand = command as RoutedCommand;
            if (routedCommand == null)
            {
                return command.CanExecute(commandParameter);
            }
            // A routed command with no explicit target is checked against the source itself when
            // the source is an input element.
            if (commandTarget == null)
            {
                commandTarget = commandSource as IInputElement;
            }
            return routedCommand.CanExecute(commandParameter, commandTarget);
        }
    }
}
