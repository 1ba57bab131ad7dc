// Stand-in for the Parse .NET SDK's ParseQuery (the SDK is not served here): each constraint gives
// a new query; running it sends the constraints as the REST API's `where` JSON.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Parse
{
    public class ParseQuery<T> where T : ParseObject
    {
        private readonly string _className;
        private readonly Dictionary<string, object> _where;
        private readonly int? _limit;

        public ParseQuery(string className) : this(className, new Dictionary<string, object>(), null)
        {
        }

        private ParseQuery(string className, Dictionary<string, object> where, int? limit)
        {
            _className = className;
            _where = where;
            _limit = limit;
        }

        public ParseQuery<T> WhereEqualTo(string key, object value)
        {
            return new ParseQuery<T>(_className, new Dictionary<string, object>(_where) { [key] = value }, _limit);
        }

        public ParseQuery<T> WhereLessThanOrEqualTo(string key, object value) => WhereCondition(key, "$lte", value);

        public ParseQuery<T> WhereGreaterThanOrEqualTo(string key, object value) => WhereCondition(key, "$gte", value);

        public ParseQuery<T> Limit(int count) => new ParseQuery<T>(_className, _where, count);

        public async Task<IEnumerable<T>> FindAsync()
        {
            JObject answer = await ParseClient.RequestAsync(HttpMethod.Get, Path(_limit));
            return answer["results"].Select(r => (T)ParseObject.FromServer(_className, (JObject)r)).ToList();
        }

        public async Task<int> CountAsync()
        {
            JObject answer = await ParseClient.RequestAsync(HttpMethod.Get, Path(0) + "&count=1");
            return (int)answer["count"];
        }

        /// <summary>
        /// Throws a ParseException when no object has the id.
        /// </summary>
        public async Task<T> GetAsync(string objectId)
        {
            T result = (await WhereEqualTo("objectId", objectId).Limit(1).FindAsync()).FirstOrDefault();
            if (result == null)
            {
                throw new ParseException("Object with the given objectId not found.");
            }
            return result;
        }

        private ParseQuery<T> WhereCondition(string key, string op, object value)
        {
            var conditions = _where.TryGetValue(key, out object existing) && existing is Dictionary<string, object> previous
                ? new Dictionary<string, object>(previous)
                : new Dictionary<string, object>();
            conditions[op] = value;
            return new ParseQuery<T>(_className, new Dictionary<string, object>(_where) { [key] = conditions }, _limit);
        }

        private string Path(int? limit)
        {
            string where = ParseClient.Encode(_where).ToString(Formatting.None);
            string path = ParseObject.PathOf(_className) + "?where=" + Uri.EscapeDataString(where);
            return limit.HasValue ? path + "&limit=" + limit.Value : path;
        }
    }
}
