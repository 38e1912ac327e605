/*
 * Dialog options that add a HandleResult callback taking a T, left out of JSON like the window
 * handle.
 */
using System;
using Newtonsoft.Json;


namespace ALVITIA.Standard {

    public class ResultDialogParameters<T> : DialogParameters {

        [JsonIgnore]
        public Action<T> HandleResult;

        public ResultDialogParameters(IBaseWindowHandle window_handle) : base(window_handle) {}

    }

}
