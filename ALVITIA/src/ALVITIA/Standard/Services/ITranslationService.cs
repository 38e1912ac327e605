namespace ALVITIA.Standard.Services
{
    /// <summary>
    /// Translates texts; an app's own implementation replaces <see cref="NullTranslationService"/>.
    /// </summary>
    public interface ITranslationService : IService
    {
        bool CanTranslate(string text);
        string Translate(string text);
    }
}
