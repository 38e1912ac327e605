/*
 * Json.NET contract resolver that camel-cases property names but writes dictionary keys exactly as
 * they are.
 */
using Newtonsoft.Json.Serialization;


namespace ALVITIA.Standard {

    // https://stackoverflow.com/questions/26931390/camelcasepropertynamescontractresolver-on-dictionary-keys
    internal class CamelCaseExceptDictionaryKeysResolver : CamelCasePropertyNamesContractResolver {

        protected override JsonDictionaryContract CreateDictionaryContract(System.Type objectType) {
            var contract = base.CreateDictionaryContract(objectType);
            // This identity resolver replaces the one the base class set on the contract, so a key
            // "UserId" stays "UserId".
            contract.DictionaryKeyResolver = (string propertyName) => propertyName;
            return contract;
        }

    }

}
