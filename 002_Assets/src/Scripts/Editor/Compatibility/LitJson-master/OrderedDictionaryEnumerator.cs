#region Header
/**
 * OrderedDictionaryEnumerator.cs
 *   IDictionaryEnumerator interface that uses an IEnumerator.
 **/
#endregion


using System.Collections;
using System.Collections.Generic;


namespace LitJson
{
    /// <summary>
    /// Adapts a generic enumerator of string-to-JsonData pairs to the non-generic
    /// IDictionaryEnumerator, exposing each pair as a DictionaryEntry; all movement and position
    /// come from the wrapped enumerator.
    /// </summary>
    internal class OrderedDictionaryEnumerator : IDictionaryEnumerator
    {
        /// <summary>
        /// The wrapped enumerator; the adapter keeps no position of its own, so Current, Entry, Key
        /// and Value all read whatever pair it is on.
        /// </summary>
        IEnumerator<KeyValuePair<string, JsonData>> list_enumerator;


        public object Current
        {
            get { return Entry; }
        }

        public DictionaryEntry Entry
        {
            get
            {
                KeyValuePair<string, JsonData> curr = list_enumerator.Current;
                return new DictionaryEntry(curr.Key, curr.Value);
            }
        }

        public object Key
        {
            get { return list_enumerator.Current.Key; }
        }

        public object Value
        {
            get { return list_enumerator.Current.Value; }
        }


        public OrderedDictionaryEnumerator(
            IEnumerator<KeyValuePair<string, JsonData>> enumerator)
        {
            list_enumerator = enumerator;
        }


        /// <summary>
        /// Delegates directly, so it returns false once the wrapped enumerator is past its last
        /// pair.
        /// </summary>
        public bool MoveNext()
        {
            return list_enumerator.MoveNext();
        }

        public void Reset()
        {
            list_enumerator.Reset();
        }
    }
}
