using System.Collections.Generic;

namespace ObjectPresentation {
    /// <summary>
    /// Represents an editable key and value pair of a dictionary.
    /// </summary>
    /// <typeparam name="TKey">The type of the key.</typeparam>
    /// <typeparam name="TValue">The type of the value.</typeparam>
    public class KeyValuePairData<TKey, TValue> {
        /// <summary>
        /// Initializes a new, empty instance of the <see cref="KeyValuePairData{TKey, TValue}"/> class.
        /// </summary>
        public KeyValuePairData() {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="KeyValuePairData{TKey, TValue}"/> class from a dictionary's pair.
        /// </summary>
        /// <param name="pair">The pair whose key and value are copied.</param>
        public KeyValuePairData(KeyValuePair<TKey, TValue> pair) {
            // KeyValuePair is read-only, so its key and value are copied into settable properties.
            // Later edits here never reach the source pair or its dictionary.
            Key = pair.Key;
            Value = pair.Value;
        }

        /// <summary>
        /// Gets or sets the key.
        /// </summary>
        public TKey Key { get; set; }

        /// <summary>
        /// Gets or sets the value.
        /// </summary>
        public TValue Value { get; set; }
    }
}
