/*
 * Declares one abstract open method per dialog kind, each taking its own parameter type. A
 * concrete subclass decides how each dialog is shown.
 */
namespace ALVITIA.Standard.Services
{
    /// <summary>
    /// Shows the dialogs that <see cref="Dialogs"/> opens; the caller's user interface implements it.
    /// </summary>
    public abstract class BaseDialogService : BaseService
    {
        public abstract void OpenActionSheet(ActionSheetParameters p);
        public abstract void OpenButtonDialog(ButtonDialogParameters p);
        public abstract void OpenSelectDialog(SelectDialogParameters p);
        public abstract void OpenConfirmDialog(ConfirmDialogParameters p);
        public abstract void OpenToastDialog(ToastDialogParameters p);
        public abstract void OpenMessageBox(MessageBoxParameters p);
        /// <summary>
        /// Reading and writing a file are separate dialogs, each with its own parameters.
        /// </summary>
        public abstract void OpenReadFileDialog(ReadFileDialogParameters p);
        public abstract void OpenWriteFileDialog(WriteFileDialogParameters p);
    }
}
