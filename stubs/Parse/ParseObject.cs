// Stand-in for the Parse SDK's ParseObject and ParseQuery<T>: rows of ParseServerStandIn's
// classes, fetched and saved off the main thread as Parse's tasks do.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Parse
{
    public class ParseObject
    {
        private readonly string m_ClassName;
        private readonly object m_Lock = new object();
        private readonly Dictionary<string, object> m_Fields = new Dictionary<string, object>();
        private string m_ObjectId;

        public ParseObject(string className)
        {
            m_ClassName = className;
        }

        internal ParseObject(string className, Dictionary<string, object> row) : this(className)
        {
            Fill(row);
        }

        /// <summary>
        /// ObjectId has no setter here, unlike Parse's, so it is set only by a row read from the
        /// server or by the answer to SaveAsync.
        /// </summary>
        public string ObjectId { get { lock (m_Lock) { return m_ObjectId; } } }

        public object this[string key]
        {
            get { lock (m_Lock) { return m_Fields[key]; } }
            set { lock (m_Lock) { m_Fields[key] = value; } }
        }

        // Numbers convert to the asked type (a stored long reads as int, float or double).
        public bool TryGetValue<T>(string key, out T result)
        {
            object value;
            lock (m_Lock)
            {
                m_Fields.TryGetValue(key, out value);
            }
            if (value is T)
            {
                result = (T)value;
                return true;
            }
            if (value is IConvertible && typeof(IConvertible).IsAssignableFrom(typeof(T)))
            {
                try
                {
                    result = (T)Convert.ChangeType(value, typeof(T), System.Globalization.CultureInfo.InvariantCulture);
                    return true;
                }
                catch (Exception)
                {
                }
            }
            result = default(T);
            return false;
        }

        public static ParseQuery<ParseObject> GetQuery(string className)
        {
            return new ParseQuery<ParseObject>(className, new Dictionary<string, object>());
        }

        // Creates the row, or updates it once it has an objectId.
        public Task SaveAsync()
        {
            // Every field is sent, not only those changed since the last fetch or save as Parse
            // sends them. A save here therefore also rewrites fields that others changed on the
            // server in the meantime.
            string objectId;
            object fields;
            lock (m_Lock)
            {
                objectId = m_ObjectId;
                fields = ParseServerStandIn.Copy(m_Fields);
            }
            return Task.Run(() =>
            {
                ParseServerStandIn.Connect();
                Fill(ParseServerStandIn.SaveRow(m_ClassName, objectId, (Dictionary<string, object>)fields));
            });
        }

        internal void Fill(Dictionary<string, object> row)
        {
            lock (m_Lock)
            {
                foreach (KeyValuePair<string, object> kv in row)
                {
                    if (kv.Key == "objectId")
                    {
                        m_ObjectId = (string)kv.Value;
                    }
                    else
                    {
                        m_Fields[kv.Key] = kv.Value;
                    }
                }
            }
        }
    }

    // Queries are immutable: each constraint gives a new query.
    public class ParseQuery<T> where T : ParseObject
    {
        private readonly string m_ClassName;
        private readonly Dictionary<string, object> m_EqualTo;

        internal ParseQuery(string className, Dictionary<string, object> equalTo)
        {
            m_ClassName = className;
            m_EqualTo = equalTo;
        }

        public ParseQuery<T> WhereEqualTo(string key, object value)
        {
            var equalTo = new Dictionary<string, object>(m_EqualTo);
            equalTo[key] = value;
            return new ParseQuery<T>(m_ClassName, equalTo);
        }

        /// <summary>
        /// Every matching row is returned, whereas a Parse query without a Limit stops at 100 rows.
        /// </summary>
        public Task<IEnumerable<T>> FindAsync()
        {
            return Task.Run(() =>
            {
                ParseServerStandIn.Connect();
                return (IEnumerable<T>)Find();
            });
        }

        // Faults with ObjectNotFound when nothing matches.
        public Task<T> FirstAsync()
        {
            return Task.Run(() =>
            {
                ParseServerStandIn.Connect();
                List<T> found = Find();
                if (found.Count == 0)
                {
                    throw new ParseException(ParseException.ErrorCode.ObjectNotFound, "No results matched the query.");
                }
                return found[0];
            });
        }

        private List<T> Find()
        {
            return ParseServerStandIn.Find(m_ClassName, m_EqualTo).ConvertAll(row => (T)new ParseObject(m_ClassName, row));
        }
    }
}
