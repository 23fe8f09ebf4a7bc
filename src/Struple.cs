/*
 * A string-keyed bag of values that can be read either as a dictionary or through dynamic member
 * syntax, so a parsed object's entries can be reached as obj.name or obj["name"]. Every
 * IDictionary member forwards to one private Dictionary, which means its rules apply unchanged:
 * keys are case-sensitive, and a duplicate Add throws. The static Parse and ReadFrom overloads
 * turn strings, readers, streams, local files or web responses into a StrupleTextReader, then
 * return whatever its ParseSubtree builds. A debugger proxy lists the entries as a flat array.
 */
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Dynamic;
using System.IO;
using System.Linq;
using System.Net;
using static System.Linq.Enumerable;

namespace Grimoire
{
    /// <summary>
    /// Without the proxy, the debugger would show the _inner field rather than the entries
    /// themselves.
    /// </summary>
    [DebuggerTypeProxy(typeof(DebugProxy))]
    internal sealed class Struple : DynamicObject
                                  , IDictionary<string, object>
    {
        /// <summary>
        /// This is the only storage; every interface member and the dynamic hooks read and write
        /// it.
        /// </summary>
        Dictionary<string, object> _inner = new Dictionary<string, object>();

        sealed class DebugProxy
        {
            IDictionary<string, object> _outer;

            internal DebugProxy(IDictionary<string, object> outer)
            {
                this._outer = outer;
            }

            /// <summary>
            /// RootHidden places the array elements directly under the object instead of under an
            /// Items node.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.RootHidden)]
            public KeyValuePair<string, object>[] Items
            {
                get
                {
                    // Copies the entries at the moment they are inspected, so the debugger view is
                    // a snapshot.
                    var items = new KeyValuePair<string, object>[_outer.Count];
                    _outer.CopyTo(items, 0);
                    return items;
                }
            }
        }

        public object this[string key]
        {
            // Reading a missing key throws KeyNotFoundException. Writing adds the key or
            // overwrites its existing value.
            get => ((IDictionary<string, object>)_inner)[key];
            set => ((IDictionary<string, object>)_inner)[key] = value;
        }
        public ICollection<string> Keys => ((IDictionary<string, object>)_inner).Keys;
        public ICollection<object> Values => ((IDictionary<string, object>)_inner).Values;
        public int Count => ((ICollection<KeyValuePair<string, object>>)_inner).Count;
        public bool IsReadOnly => ((ICollection<KeyValuePair<string, object>>)_inner).IsReadOnly;

        /// <summary>
        /// Throws ArgumentException if the key already exists; use the indexer to replace a value.
        /// </summary>
        public void Add(string key, object value)
        {
            ((IDictionary<string, object>)_inner).Add(key, value);
        }

        public void Add(KeyValuePair<string, object> item)
        {
            ((ICollection<KeyValuePair<string, object>>)_inner).Add(item);
        }

        public void Clear()
        {
            ((ICollection<KeyValuePair<string, object>>)_inner).Clear();
        }

        public bool Contains(KeyValuePair<string, object> item)
        {
            return ((ICollection<KeyValuePair<string, object>>)_inner).Contains(item);
        }

        public bool ContainsKey(string key)
        {
            return ((IDictionary<string, object>)_inner).ContainsKey(key);
        }

        public void CopyTo(KeyValuePair<string, object>[] array, int arrayIndex)
        {
            ((ICollection<KeyValuePair<string, object>>)_inner).CopyTo(array, arrayIndex);
        }

        public IEnumerator<KeyValuePair<string, object>> GetEnumerator()
        {
            return ((IEnumerable<KeyValuePair<string, object>>)_inner).GetEnumerator();
        }

        public bool Remove(string key)
        {
            return ((IDictionary<string, object>)_inner).Remove(key);
        }

        public bool Remove(KeyValuePair<string, object> item)
        {
            return ((ICollection<KeyValuePair<string, object>>)_inner).Remove(item);
        }

        public bool TryGetValue(string key, out object value)
        {
            return ((IDictionary<string, object>)_inner).TryGetValue(key, out value);
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return ((IEnumerable)_inner).GetEnumerator();
        }

        /// <summary>
        /// Looks up the exact member name as a key. On a miss it returns false, and the runtime
        /// binder then reports a missing member.
        /// </summary>
        public override bool TryGetMember(GetMemberBinder binder, out object result)
        {
            return _inner.TryGetValue(binder.Name, out result);
        }
        /// <summary>
        /// Assigning through dynamic syntax adds or overwrites the entry and always succeeds, so
        /// any member name can be set.
        /// </summary>
        public override bool TrySetMember(SetMemberBinder binder, object value)
        {
            if (_inner.ContainsKey(binder.Name))
            {
                _inner[binder.Name] = value;
            }
            else
            {
                _inner.Add(binder.Name, value);
            }

            return true;
        }

        public static object Parse(string struple)
        {
            return new StrupleTextReader(struple).ParseSubtree();
        }
        /// <summary>
        /// When ownReader is true, the StrupleTextReader is disposed once parsing ends. Otherwise
        /// it is left undisposed, so reader stays under the caller's control.
        /// </summary>
        public static object ReadFrom(TextReader reader, bool ownReader=false)
        {
            if(!ownReader)
                return new StrupleTextReader(reader, true).ParseSubtree();
            
            using(var tr=new StrupleTextReader(reader, true))
            {
                return tr.ParseSubtree();
            }
        }


        public static object ReadFrom(Stream stream, bool ownStream = false)
        {
            // The StreamReader uses its default encoding detection, and ownStream decides whether
            // the reader wrapping the stream is disposed after parsing.
            return ReadFrom(new StreamReader(stream), ownStream);
        }


        public static object ReadFrom(string uriOrPathname, bool forceLocal = false)
        {
            // A path is treated as local when forceLocal is set, when it starts with a UNC prefix,
            // or when the file exists. Anything else goes to WebRequest.Create, so a missing
            // relative path such as "data.json" fails there with UriFormatException.
            if(forceLocal || uriOrPathname.StartsWith(@"\\") || File.Exists(uriOrPathname))
            {
                var stream = File.OpenRead(uriOrPathname);
                // The opened file stream is handed over with ownStream true, so its reader is
                // disposed after parsing.
                return ReadFrom(stream, ownStream: true);
            }
            else
            {
                var request = WebRequest.Create(uriOrPathname);
                // GetResponse throws WebException when the request fails, before any parsing
                // starts.
                var response = request.GetResponse();
                using(var stream = response.GetResponseStream())
                {
                    return ReadFrom(stream, ownStream: true);
                }
            }
        }



    }
}
