// Small replacement for the Vernacular localization library (not served here): a catalog set
// as Catalog.Implementation looks a message up by its resource id; the message itself is the
// fallback.
using System;
using System.Text;

namespace Vernacular
{
    public enum ResourceIdType
    {
        /// <summary>The English message itself is the resource id.</summary>
        English,

        /// <summary>The id is a resource name computed from the message.</summary>
        String
    }

    public abstract class Catalog
    {
        public static Catalog Implementation { get; set; }

        public static string GetString(string message)
        {
            return GetString(message, null);
        }

        /// <summary>
        /// The comment only helps translators; the lookup uses the message alone.
        /// </summary>
        public static string GetString(string message, string comment)
        {
            var implementation = Implementation;
            return implementation == null ? message : implementation.CoreGetString(message) ?? message;
        }

        protected abstract string CoreGetString(string message);
    }

    public abstract class ResourceCatalog : Catalog
    {
        public ResourceIdType ResourceIdType { get; set; }

        public Func<string, string> GetResourceById { get; set; }

        protected override string CoreGetString(string message)
        {
            return GetResourceById == null ? null : GetResourceById(GetResourceId(message));
        }

        private string GetResourceId(string message)
        {
            if (ResourceIdType == ResourceIdType.English)
            {
                return message;
            }

            // The name of a message's resource: its UTF-8 bytes in Base64, each '=' written as
            // its character code.
            return "Vernacular_P0_" + Convert.ToBase64String(Encoding.UTF8.GetBytes(message)).Replace("=", "61");
        }
    }
}
