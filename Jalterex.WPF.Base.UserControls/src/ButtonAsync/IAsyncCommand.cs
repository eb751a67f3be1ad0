using System.Threading.Tasks;
using System.Windows.Input;

namespace Jalterex.WPF.Base.UserControls.ButtonAsync
{
    /// <summary>
    /// A command that ButtonAsync awaits. The application implements it; CanExecute turns false
    /// while the command runs, which is how the button knows to show its animation.
    /// </summary>
    public interface IAsyncCommand : ICommand
    {
        Task ExecuteAsync( object parameter );
    }
}
