// Stand-in for the Parse .NET SDK's ParseUser (the SDK is not served here): signing up posts the
// user to /users and keeps it, with its session token, as the current user for later requests.
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace Parse
{
    public class ParseUser : ParseObject
    {
        public ParseUser() : base("_User")
        {
        }

        public static ParseUser CurrentUser { get; private set; }

        internal string SessionToken { get; private set; }

        public string Username
        {
            get { return ContainsKey("username") ? Get<string>("username") : null; }
            set { this["username"] = value; }
        }

        public string Password
        {
            set { this["password"] = value; }
        }

        public async Task SignUpAsync()
        {
            await SaveAsync();
            CurrentUser = this;
        }

        public override async Task SaveAsync()
        {
            await base.SaveAsync();
            // The password is sent once and not kept.
            Data.Remove("password");
        }

        internal override void Merge(JObject json)
        {
            if (json["sessionToken"] != null)
            {
                SessionToken = (string)json["sessionToken"];
                json.Remove("sessionToken");
            }
            base.Merge(json);
        }
    }
}
