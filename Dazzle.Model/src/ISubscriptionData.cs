/*
 * Key-value store for subscription user input that holds a single string or a string list under
 * each key, while Items exposes every entry as a list.
 */
using System.Collections.Generic;

namespace Dazzle.Model {
    /// <summary>
    /// Subscription User Input
    /// </summary>
    public interface ISubscriptionData {
        string GetValue(string key);

        void SetValue(string key, string value);

        IEnumerable<string> GetList(string key);

        void SetList(string key, IEnumerable<string> value);

        IEnumerable<KeyValuePair<string, IEnumerable<string>>> Items {
            get;
        }
    }
}
