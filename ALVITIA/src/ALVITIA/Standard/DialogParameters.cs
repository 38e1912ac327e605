/*
 * Base dialog options. With OptOut, every public field is serialized, here the gravity, except the
 * window handle, which is kept out of JSON.
 */
using Newtonsoft.Json;


namespace ALVITIA.Standard {

    using Utils;

    [JsonObject(MemberSerialization.OptOut)]
    public class DialogParameters {

        [JsonIgnore]
        public IBaseWindowHandle WindowHandle;

        public DialogGravity DialogGravity;

        public DialogParameters(IBaseWindowHandle window_handle) {
            WindowHandle = window_handle;
        }

    }

}
