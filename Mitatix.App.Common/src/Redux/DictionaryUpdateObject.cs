using System.Collections.Generic;

namespace Mitatix.App.Common.Redux {
    /// <summary>
    /// A dictionary that returns UpdateObject
    /// If there is no UpdateObject for a key, the dictionary
    /// will create one
    /// </summary>
    /// <typeparam name="TKey"></typeparam>
    /// <typeparam name="TValue"></typeparam>
    public class DictionaryUpdateObject<TKey, TValue> : Dictionary<TKey, UpdateObject<TValue>> where TValue : new() {
        /// <summary>
        /// Hides the base indexer only when the static type is DictionaryUpdateObject; reading
        /// through a plain Dictionary reference still throws for a missing key.
        /// </summary>
        public new UpdateObject<TValue> this[TKey key] {
            get {
                if (!ContainsKey(key)) {
                    // Reading a missing key stores a new empty UpdateObject, so lookups add
                    // entries.
                    this[key] = new UpdateObject<TValue>();
                }

                return base[key];
            }
            set {
                base[key] = value;
            }
        }
    }
}
