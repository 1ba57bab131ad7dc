// Stand-in for the Parse .NET SDK's ParseObject (the SDK is not served here): the fields are held
// in memory, changed keys are sent on save (POST for a new object, PUT otherwise) and unsaved
// objects or files held in a field are saved first so they can be written as pointers.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace Parse
{
    public class ParseObject
    {
        internal readonly Dictionary<string, object> Data = new Dictionary<string, object>();
        private readonly HashSet<string> _dirtyKeys = new HashSet<string>();

        public ParseObject(string className)
        {
            ClassName = className;
            IsDataAvailable = true;
        }

        /// <summary>
        /// ClassName is internal in this stub, while the SDK's ParseObject exposes it publicly.
        /// </summary>
        internal string ClassName { get; }
        internal bool IsDataAvailable { get; private set; }
        public string ObjectId { get; private set; }
        public bool IsDirty => ObjectId == null || _dirtyKeys.Count > 0;

        public object this[string key]
        {
            get { return Data[key]; }
            set
            {
                Data[key] = value;
                _dirtyKeys.Add(key);
            }
        }

        public bool ContainsKey(string key) => Data.ContainsKey(key);

        public void Add(string key, object value)
        {
            if (ContainsKey(key))
            {
                throw new ArgumentException("Key already exists", nameof(key));
            }
            this[key] = value;
        }

        public T Get<T>(string key) => ConvertTo<T>(this[key]);

        public bool TryGetValue<T>(string key, out T result)
        {
            result = default(T);
            if (!Data.TryGetValue(key, out object value))
            {
                return false;
            }
            try
            {
                result = ConvertTo<T>(value);
                return true;
            }
            catch (InvalidCastException)
            {
                return false;
            }
        }

        public static ParseQuery<ParseObject> GetQuery(string className) => new ParseQuery<ParseObject>(className);

        public static ParseObject Create(string className) => className == "_User" ? new ParseUser() : new ParseObject(className);

        public static ParseObject CreateWithoutData(string className, string objectId)
        {
            ParseObject result = Create(className);
            result.ObjectId = objectId;
            result.IsDataAvailable = false;
            return result;
        }

        public virtual async Task SaveAsync()
        {
            foreach (string key in _dirtyKeys.ToList())
            {
                await SaveUnsaved(Data[key]);
            }
            var body = new JObject();
            foreach (string key in _dirtyKeys)
            {
                body[key] = ParseClient.Encode(Data[key]);
            }
            JObject answer = ObjectId == null
                ? await ParseClient.RequestAsync(HttpMethod.Post, PathOf(ClassName), body)
                : await ParseClient.RequestAsync(HttpMethod.Put, PathOf(ClassName) + "/" + ObjectId, body);
            _dirtyKeys.Clear();
            Merge(answer);
        }

        internal async Task FetchCoreAsync()
        {
            Merge(await ParseClient.RequestAsync(HttpMethod.Get, PathOf(ClassName) + "/" + ObjectId));
            IsDataAvailable = true;
        }

        /// <summary>
        /// Takes the server's fields; keys changed here and not yet saved keep their local value.
        /// </summary>
        internal virtual void Merge(JObject json)
        {
            foreach (JProperty property in json.Properties())
            {
                switch (property.Name)
                {
                    case "objectId":
                        ObjectId = (string)property.Value;
                        break;
                    // The server's createdAt, updatedAt and ACL are thrown away by this stub,
                    // whereas the SDK's ParseObject keeps them and exposes them as its CreatedAt,
                    // UpdatedAt and ACL properties.
                    case "createdAt":
                    case "updatedAt":
                    case "ACL":
                        break;
                    default:
                        if (!_dirtyKeys.Contains(property.Name))
                        {
                            Data[property.Name] = ParseClient.Decode(property.Value);
                        }
                        break;
                }
            }
        }

        internal static ParseObject FromServer(string className, JObject json)
        {
            ParseObject result = Create(className);
            result.Merge(json);
            return result;
        }

        internal static string PathOf(string className) => className == "_User" ? "users" : "classes/" + className;

        internal JObject ToPointer()
        {
            if (ObjectId == null)
            {
                throw new InvalidOperationException("Cannot point to an unsaved ParseObject");
            }
            return new JObject { ["__type"] = "Pointer", ["className"] = ClassName, ["objectId"] = ObjectId };
        }

        private static async Task SaveUnsaved(object value)
        {
            switch (value)
            {
                case ParseObject parseObject when parseObject.IsDirty:
                    await parseObject.SaveAsync();
                    break;
                case ParseFile file when file.IsDirty:
                    await file.SaveAsync(null);
                    break;
                case IEnumerable list when !(value is string) && !(value is IDictionary):
                    foreach (object item in list)
                    {
                        await SaveUnsaved(item);
                    }
                    break;
            }
        }

        private static T ConvertTo<T>(object value)
        {
            if (value is T result)
            {
                return result;
            }
            if (value == null && default(T) == null)
            {
                return default(T);
            }
            Type target = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
            if (value is IConvertible && typeof(IConvertible).IsAssignableFrom(target))
            {
                return (T)Convert.ChangeType(value, target, CultureInfo.InvariantCulture);
            }
            throw new InvalidCastException($"Cannot convert {value?.GetType().Name ?? "null"} to {typeof(T).Name}");
        }
    }

    public static class ParseExtensions
    {
        public static async Task<T> FetchAsync<T>(this T obj) where T : ParseObject
        {
            await obj.FetchCoreAsync();
            return obj;
        }

        public static async Task<T> FetchIfNeededAsync<T>(this T obj) where T : ParseObject
        {
            if (!obj.IsDataAvailable)
            {
                await obj.FetchCoreAsync();
            }
            return obj;
        }
    }
}
