// Plain stand-in for PowerPoint's interop (host program), decks held in memory: the name/value
// tags of a presentation, slide or shape.
using System;
using System.Collections.Generic;

namespace Microsoft.Office.Interop.PowerPoint
{
    /// <summary>
    /// Names are kept in upper case and compared without case, as PowerPoint does. Calls from
    /// other threads are taken one at a time, as PowerPoint's apartment takes them.
    /// </summary>
    public class Tags
    {
        private readonly List<KeyValuePair<string, string>> _tags = new List<KeyValuePair<string, string>>();

        internal Tags()
        {
        }

        /// <summary>
        /// An absent tag gives "".
        /// </summary>
        public string this[string Name]
        {
            get
            {
                lock (_tags)
                {
                    int index = IndexOf(Name);
                    return index < 0 ? "" : _tags[index].Value;
                }
            }
        }

        public int Count
        {
            get
            {
                lock (_tags)
                {
                    return _tags.Count;
                }
            }
        }

        /// <summary>
        /// Adds the tag or replaces the value of the tag with that name.
        /// </summary>
        public void Add(string Name, string Value)
        {
            lock (_tags)
            {
                var tag = new KeyValuePair<string, string>(Name.ToUpperInvariant(), Value);
                int index = IndexOf(Name);
                if (index < 0)
                {
                    _tags.Add(tag);
                }
                else
                {
                    _tags[index] = tag;
                }
            }
        }

        public void Delete(string Name)
        {
            lock (_tags)
            {
                int index = IndexOf(Name);
                if (index >= 0)
                {
                    _tags.RemoveAt(index);
                }
            }
        }

        /// <summary>
        /// 1-based.
        /// </summary>
        public string Name(int Index)
        {
            lock (_tags)
            {
                return _tags[Index - 1].Key;
            }
        }

        /// <summary>
        /// 1-based.
        /// </summary>
        public string Value(int Index)
        {
            lock (_tags)
            {
                return _tags[Index - 1].Value;
            }
        }

        private int IndexOf(string name)
        {
            return _tags.FindIndex(t => string.Equals(t.Key, name, StringComparison.OrdinalIgnoreCase));
        }
    }
}
