/*
 * Exposes the Parse current user as a plain User, and signs up an anonymous account when none
 * exists. The anonymous account gets a GUID-based username and a random GUID password, and the
 * sign-up runs through Retry.Times. Success is judged by whether a current user exists afterward,
 * not by the sign-up call itself.
 */
using System;
using System.Threading.Tasks;
using Parse;
using Alsazo.AlroLin.Shared.Data;
using Alsazo.AlroLin.Shared.Utils;

namespace Alsazo.AlroLin.Shared.Services
{
    public class ParseUserService : IUser
    {
        private readonly INetworkReachability _network;

        public ParseUserService(INetworkReachability network)
        {
            _network = network;
        }

        public User Current
        {
            get
            {
                var user = ParseUser.CurrentUser;
                if (user == null)
                    return null;
                return new User
                {
                    Id = user.ObjectId,
                    Name = user.Username
                };
            }
        }

        public async Task<bool> CreateAnonymousIfNeeded()
        {
            // Returns false when a user already exists, so true means a user was just created.
            if (ParseUser.CurrentUser != null) return false;
            try
            {
                await Retry.Times(3, CreateAnonymous, true, 200);
                // CreateAnonymous returns without signing up when offline, so this check, not the
                // retry, decides the result.
                return ParseUser.CurrentUser != null;
            }
            catch (Exception)
            {
                // Any failure that escapes the retry is reported as false instead of being thrown.
                return false;
            }
        }

        private async Task CreateAnonymous()
        {
            if (!_network.IsInternetReachable) return;
            var user = new ParseUser();
            user.Username = "Anonymous Alrolin User " + Guid.NewGuid();
            user.Password = Guid.NewGuid().ToString();

            await user.SignUpAsync();
        }
    }
}
