/*
 * Declares ICommand variants whose execution returns a Task that can be awaited, one without a
 * parameter and one with a typed parameter.
 */
using System.Threading.Tasks;
using System.Windows.Input;

namespace DRASATIX.WPF.Tools.Command
{

    public interface IAsyncCommand : ICommand
    {
        Task ExecuteAsync();
        bool CanExecute();
    }
    public interface IAsyncCommand<T> : ICommand
    {
        Task ExecuteAsync(T parameter);
        bool CanExecute(T parameter);
    }

}
