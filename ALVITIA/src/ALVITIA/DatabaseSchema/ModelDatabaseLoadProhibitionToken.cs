using System;
using ALVITIA.Standard;

namespace ALVITIA.DatabaseSchema
{
    /// <summary>
    /// Keeps the row with this key from being loaded from the model database while it is active:
    /// from its creation until it is disposed.
    /// </summary>
    public sealed class ModelDatabaseLoadProhibitionToken : IDisposable
    {
        public RowUniqueIdentifier UniqueKey { get; }

        public ModelDatabaseLoadProhibitionToken(RowUniqueIdentifier unique_key)
        {
            UniqueKey = unique_key;
            ModelDatabaseLoadProhibitionTokenExtensions.AddToken(this);
        }

        public bool IsActive => ModelDatabaseLoadProhibitionTokenExtensions.IsTokenActive(this);

        public void Dispose()
        {
            ModelDatabaseLoadProhibitionTokenExtensions.RemoveToken(this);
        }
    }
}
