/*
 * Implements translation as a no-op: it reports that no text can be translated and returns any
 * input string unchanged.
 */
using System.Web;
using ALVITIA;
using Newtonsoft.Json.Linq;
using ALVITIA.Ioc.Attributes;
using ALVITIA.Ioc;
using ALVITIA.Logging;


namespace ALVITIA.Standard.Services {
    public sealed class NullTranslationService : BaseService, ITranslationService {
        bool ITranslationService.CanTranslate(string text) {
            return false;
        }
        string ITranslationService.Translate(string text) {
            return text;
        }
    }
}
