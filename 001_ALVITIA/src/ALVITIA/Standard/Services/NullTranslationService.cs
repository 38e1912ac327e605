using System.Web;
using ALVITIA;
using DK_PCL;
using ALVITIA.Storage;
using ALVITIA.Extensions;
using Newtonsoft.Json.Linq;
using ALVITIA.Ioc.Attributes;
using ALVITIA.Media;
using ALVITIA.Ioc;
using ALVITIA.Diagnostics;
using ALVITIA.Logging;
using DK_Serialization;
using ALVITIA.Web;


namespace ALVITIA.Standard.Services {
    /// <summary>
    /// Translate returns the text unchanged, matching CanTranslate always reporting false.
    /// </summary>
    public sealed class NullTranslationService : BaseService, ITranslationService {
        bool ITranslationService.CanTranslate(string text) {
            return false;
        }
        string ITranslationService.Translate(string text) {
            return text;
        }
    }
}
