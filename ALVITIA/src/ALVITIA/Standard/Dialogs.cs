/*
 * Static entry points that open dialogs without blocking the caller. Each one takes the wrapper
 * from the window handle, or Wrappers.LatestInstance when the handle or its Wrapper is null. It
 * then runs the matching BaseDialogService call on the thread pool and passes that task to
 * Tasks.Forget without awaiting it. With no wrapper it writes a fatal log line with the stack
 * trace instead. The parameter classes below carry each dialog's fields, and those deriving from
 * ResultDialogParameters type the user's answer through HandleResult, since these methods return
 * nothing.
 */
using System;
using System.IO;
using System.Threading.Tasks;


namespace ALVITIA.Standard {

    using Logging;

    public static class Dialogs {

        /// <summary>
        /// Returns before the sheet is shown, so code after this call cannot assume the dialog is
        /// open or answered.
        /// </summary>
        public static void OpenActionSheet(ActionSheetParameters p) {
            // The handle's wrapper wins, and the latest instance is used only when it is missing.
            // p itself is dereferenced here, so a null p throws in the caller.
            var wrapper = p.WindowHandle?.Wrapper ?? Wrappers.LatestInstance;
            if (wrapper != null) {
                // The service is looked up inside the task, on a pool thread, so any exception
                // from the lookup or the call lands in that task and is not thrown here.
                Tasks.Forget(Task.Run(() => {
                    wrapper.Get<Services.BaseDialogService>().OpenActionSheet(p);
                }));
            }
            else Log.Fatal($"no wrapper found: {Environment.StackTrace}");
        }

        public static void OpenButtonDialog(ButtonDialogParameters p) {
            var wrapper = p.WindowHandle?.Wrapper ?? Wrappers.LatestInstance;
            if (wrapper != null) {
                Tasks.Forget(Task.Run(() => {
                    wrapper.Get<Services.BaseDialogService>().OpenButtonDialog(p);
                }));
            }
            else Log.Fatal($"no wrapper found: {Environment.StackTrace}");
        }

        public static void OpenSelectDialog(SelectDialogParameters p) {
            var wrapper = p.WindowHandle?.Wrapper ?? Wrappers.LatestInstance;
            if (wrapper != null) {
                Tasks.Forget(Task.Run(() => {
                    wrapper.Get<Services.BaseDialogService>().OpenSelectDialog(p);
                }));
            }
            else Log.Fatal($"no wrapper found: {Environment.StackTrace}");
        }

        public static void OpenConfirmDialog(ConfirmDialogParameters p) {
            var wrapper = p.WindowHandle?.Wrapper ?? Wrappers.LatestInstance;
            if (wrapper != null) {
                Tasks.Forget(Task.Run(() => {
                    wrapper.Get<Services.BaseDialogService>().OpenConfirmDialog(p);
                }));
            }
            else Log.Fatal($"no wrapper found: {Environment.StackTrace}");
        }

        public static void OpenToastDialog(ToastDialogParameters p) {
            var wrapper = p.WindowHandle?.Wrapper ?? Wrappers.LatestInstance;
            if (wrapper != null) {
                Tasks.Forget(Task.Run(() => {
                    wrapper.Get<Services.BaseDialogService>().OpenToastDialog(p);
                }));
            }
            else Log.Fatal($"no wrapper found: {Environment.StackTrace}");
        }

        /// <summary>
        /// Title and message go through Translate inside the task, at the moment the box is built.
        /// </summary>
        public static void OpenMessageBox(IBaseWindowHandle window_handle, string title, string message) {
            var wrapper = window_handle?.Wrapper ?? Wrappers.LatestInstance;
            if (wrapper != null) {
                Tasks.Forget(Task.Run(() => {
                    // window_handle may be null here. The box then carries no handle but still
                    // opens through the latest wrapper.
                    wrapper.Get<Services.BaseDialogService>().OpenMessageBox(new MessageBoxParameters(window_handle) {
                        Title = title.Translate(),
                        Message = message.Translate()
                    });
                }));
            }
            else Log.Fatal($"no wrapper found: {Environment.StackTrace}");
        }

        /// <summary>
        /// Like the overload above, with the translated "#error" key as the title.
        /// </summary>
        public static void OpenMessageBox(IBaseWindowHandle window_handle, string message) {
            var wrapper = window_handle?.Wrapper ?? Wrappers.LatestInstance;
            if (wrapper != null) {
                Tasks.Forget(Task.Run(() => {
                    wrapper.Get<Services.BaseDialogService>().OpenMessageBox(new MessageBoxParameters(window_handle) {
                        Title = "#error".Translate(),
                        Message = message.Translate()
                    });
                }));
            }
            else Log.Fatal($"no wrapper found: {Environment.StackTrace}");
        }

        /// <summary>
        /// The message is ex.ToString(), which holds the exception type, message and stack trace,
        /// and it is not translated.
        /// </summary>
        public static void OpenMessageBox(IBaseWindowHandle window_handle, Exception ex) {
            var wrapper = window_handle?.Wrapper ?? Wrappers.LatestInstance;
            if (wrapper != null) {
                Tasks.Forget(Task.Run(() => {
                    wrapper.Get<Services.BaseDialogService>().OpenMessageBox(new MessageBoxParameters(window_handle) {
                        Title = "#error".Translate(),
                        Message = ex.ToString()
                    });
                }));
            }
            else Log.Fatal($"no wrapper found: {Environment.StackTrace}");
        }

        /// <summary>
        /// For example, "save failed" with an IOException shows the translated text, a blank line,
        /// then the full exception text.
        /// </summary>
        public static void OpenMessageBox(IBaseWindowHandle window_handle, Exception ex, string message) {
            var wrapper = window_handle?.Wrapper ?? Wrappers.LatestInstance;
            if (wrapper != null) {
                Tasks.Forget(Task.Run(() => {
                    wrapper.Get<Services.BaseDialogService>().OpenMessageBox(new MessageBoxParameters(window_handle) {
                        Title = "#error".Translate(),
                        Message = $"{message.Translate()}\n\n{ex}"
                    });
                }));
            }
            else Log.Fatal($"no wrapper found: {Environment.StackTrace}");
        }

        /// <summary>
        /// p is passed on unchanged, so its Title and Message are shown as given, without
        /// translation here.
        /// </summary>
        public static void OpenMessageBox(MessageBoxParameters p) {
            var wrapper = p.WindowHandle?.Wrapper ?? Wrappers.LatestInstance;
            if (wrapper != null) {
                Tasks.Forget(Task.Run(() => {
                    wrapper.Get<Services.BaseDialogService>().OpenMessageBox(p);
                }));
            }
            else Log.Fatal($"no wrapper found: {Environment.StackTrace}");
        }

        public static void OpenReadFileDialog(ReadFileDialogParameters p) {
            var wrapper = p.WindowHandle?.Wrapper ?? Wrappers.LatestInstance;
            if (wrapper != null) {
                Tasks.Forget(Task.Run(() => {
                    wrapper.Get<Services.BaseDialogService>().OpenReadFileDialog(p);
                }));
            }
            else Log.Fatal($"no wrapper found: {Environment.StackTrace}");
        }

        public static void OpenWriteFileDialog(WriteFileDialogParameters p) {
            var wrapper = p.WindowHandle?.Wrapper ?? Wrappers.LatestInstance;
            if (wrapper != null) {
                Tasks.Forget(Task.Run(() => {
                    wrapper.Get<Services.BaseDialogService>().OpenWriteFileDialog(p);
                }));
            }
            else Log.Fatal($"no wrapper found: {Environment.StackTrace}");
        }

    }

    /// <summary>
    /// Buttons starts as an empty array rather than a default one, so it can be enumerated even if
    /// never set.
    /// </summary>
    public class ActionSheetParameters : ResultDialogParameters<string> {

        public string Title;
        public System.Collections.Immutable.ImmutableArray<string> Buttons = System.Collections.Immutable.ImmutableArray<string>.Empty;
        public string ButtonCancel;
        public string ButtonDestruction;
        public int ScrollToIndex;

        public ActionSheetParameters(IBaseWindowHandle window_handle) : base(window_handle) {}

    }

    public class ButtonDialogParameters : ResultDialogParameters<string> {

        public string Title;
        public string Message;
        public string ButtonPositive;
        public string ButtonNeutral;
        public string ButtonNegative;

        public ButtonDialogParameters(IBaseWindowHandle window_handle) : base(window_handle) {}

    }

    /// <summary>
    /// Options also starts empty, and SearchBarEnabled is nullable, so an unset null is distinct
    /// from false.
    /// </summary>
    public class SelectDialogParameters : ResultDialogParameters<Option> {

        public string Title;
        public System.Collections.Immutable.ImmutableArray<Option> Options = System.Collections.Immutable.ImmutableArray<Option>.Empty;
        public bool? SearchBarEnabled;

        public SelectDialogParameters(IBaseWindowHandle window_handle) : base(window_handle) {}

    }

    /// <summary>
    /// The answer is typed as bool, unlike the string answers of the action sheet and button
    /// dialog.
    /// </summary>
    public class ConfirmDialogParameters : ResultDialogParameters<bool> {

        public string Title;
        public string Message;
        public string ButtonConfirm;
        public string ButtonCancel;

        public ConfirmDialogParameters(IBaseWindowHandle window_handle) : base(window_handle) {}

    }

    /// <summary>
    /// Toasts and message boxes derive straight from DialogParameters, so they have no
    /// HandleResult. An unset Duration is TimeSpan.Zero.
    /// </summary>
    public class ToastDialogParameters : DialogParameters {

        public string Title;
        public string Message;
        public TimeSpan Duration;
        public ToastType Type;

        public ToastDialogParameters(IBaseWindowHandle window_handle) : base(window_handle) {}

    }

    public class MessageBoxParameters : DialogParameters {

        public string Title;
        public string Message;

        public MessageBoxParameters(IBaseWindowHandle window_handle) : base(window_handle) {}

    }

    /// <summary>
    /// The read and write file dialogs share the same three fields and both type their result as a
    /// Stream.
    /// </summary>
    public class ReadFileDialogParameters : ResultDialogParameters<Stream> {

        public string Title;
        public string Filter;
        public string InitialDirectory;

        public ReadFileDialogParameters(IBaseWindowHandle window_handle) : base(window_handle) {}

    }

    public class WriteFileDialogParameters : ResultDialogParameters<Stream> {

        public string Title;
        public string Filter;
        public string InitialDirectory;

        public WriteFileDialogParameters(IBaseWindowHandle window_handle) : base(window_handle) {}

    }

}
