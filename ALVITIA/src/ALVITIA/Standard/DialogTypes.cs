using System.Threading.Tasks;

namespace ALVITIA.Standard
{
    /// <summary>
    /// The caller's window; dialogs opened for it go to its wrapper.
    /// </summary>
    public interface IBaseWindowHandle
    {
        Wrapper Wrapper { get; }
    }

    public enum ToastType
    {
        Info,
        Success,
        Warning,
        Error,
    }

    public static class Tasks
    {
        /// <summary>
        /// Lets the task run; its exception, if it fails, is logged as Fatal.
        /// </summary>
        public static void Forget(Task task)
        {
            task.ContinueWith(t => Log.Fatal(t.Exception.InnerException ?? t.Exception), TaskContinuationOptions.OnlyOnFaulted);
        }
    }
}
