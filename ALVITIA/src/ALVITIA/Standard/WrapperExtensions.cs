namespace ALVITIA.Standard
{
    public static class WrapperExtensions
    {
        /// <summary>
        /// The user stored under <see cref="StandardSettings.CurrentUser"/>, or an empty user when
        /// none is stored.
        /// </summary>
        public static IServerSpecificUser GetCurrentUser(this Wrapper wrapper)
        {
            return ServerSpecificUser.Deserialize(wrapper, (string)wrapper.Settings().Get(StandardSettings.CurrentUser)) ?? new ServerSpecificUser();
        }

        /// <summary>
        /// The language stored under <see cref="StandardSettings.Language"/>.
        /// </summary>
        public static string GetLanguage(this Wrapper wrapper)
        {
            return wrapper.Settings().Get(StandardSettings.Language);
        }
    }
}
