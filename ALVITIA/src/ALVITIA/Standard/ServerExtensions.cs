using System;
using System.Collections.Immutable;
using System.Linq;

namespace ALVITIA.Standard
{
    public static class ServerExtensions
    {
        /// <summary>
        /// Shows the tenant list and calls on_result only with a server chosen from it; on_result
        /// is never called with null.
        /// </summary>
        public static void UserSelectServer(IBaseWindowHandle window_context, Action<Server> on_result)
        {
            ServerCollection servers = Platform.ApplicationDetails.GetServerCollection();

            ImmutableArray<string> servernames = servers.Select(m => m.DisplayName).ToImmutableArray();

            Dialogs.OpenActionSheet(new ActionSheetParameters(window_context)
            {
                Title = "Please choose a tenant",
                ButtonCancel = "Cancel",
                Buttons = servernames,
                HandleResult = (res) =>
                {
                    // A null result or "Cancel" skips the lookup and reopens the dialog.
                    if (res != null && res != "Cancel")
                    {
                        // Matches by display name, so servers sharing a display name always
                        // resolve to the first of them.
                        Server selected_server = servers.FirstOrDefault(m => m.DisplayName == res);

                        if (selected_server != null)
                        {
                            // selected server found
                            on_result(selected_server);
                            return;
                        }
                    }


                    // show the dialog again.
                    // this can happen if the user just pressed cancel.
                    // we want to force the user to choose a tenant, since we do not have a default one.
                    // tenant is required for login (because user/pw are not unique across systems)
                    // so, without tenant, we can't login the user
                    UserSelectServer(window_context, on_result);
                }
            });
        }
    }
}
