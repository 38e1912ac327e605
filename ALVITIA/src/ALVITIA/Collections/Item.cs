namespace ALVITIA.Collections
{
    public enum ItemSearchability
    {
        NOT_SEARCHABLE,
        SEARCHABLE,
    }

    /// <summary>
    /// How a search treats its term.
    /// </summary>
    public enum SearchOptions
    {
        None = 0,
    }

    /// <summary>
    /// What a conversion to an <see cref="Option"/> is told.
    /// </summary>
    public struct OptionConversionParameters
    {
    }

    /// <summary>
    /// An entry of a list that can be shown, searched and turned into an <see cref="Option"/>.
    /// </summary>
    public abstract class Item
    {
        public abstract ItemSearchability IsSearchable { get; set; }
        public abstract int Index { get; set; }
        public abstract object Payload { get; protected set; }

        public abstract Option ToOption(OptionConversionParameters p);

        public abstract void SetParam<T>(T o);
        public abstract void SetParam<T>(SettingsKey key, T o);
        public abstract T GetParam<T>();
        public abstract T GetParam<T>(SettingsKey key);

        /// <summary>
        /// How well the item fits the search term; 0 when it does not, or is not searchable.
        /// </summary>
        public long SearchRanking(string search_term, SearchOptions search_options)
        {
            return IsSearchable == ItemSearchability.SEARCHABLE ? _searchRanking(search_term, search_options) : 0;
        }

        protected abstract long _searchRanking(string search_term, SearchOptions search_options);
    }
}
