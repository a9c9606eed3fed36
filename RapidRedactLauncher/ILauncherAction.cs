using System.Threading.Tasks;
using System.Windows.Forms;
using RapidRedact;

namespace CommandLineLauncher
{
    /// <summary>
    /// An action the launcher can run either synchronously or asynchronously.
    /// </summary>
    internal interface ILauncherAction
    {
        string Description { get; }

        /// <summary>
        /// Execute the action 
        /// </summary>
        /// <param name="parent">A form to parent any windows opened by the action.</param>
        /// <param name="notifier">The Notified to be used for all notifications during the action.</param>
        void Execute(Form parent, Notifier notifier);

        /// <summary>
        /// Asynchronous form of Execute, taking the same parent form and notifier.
        /// </summary>
        Task ExecuteAsync(Form parent, Notifier notifier);
    }
}
