/*
 * Exposes the current user and an asynchronous, bool-returning creation of an anonymous user when
 * needed.
 */
using System.Threading.Tasks;
using Alsazo.AlroLin.Shared.Data;

namespace Alsazo.AlroLin.Shared.Services
{
    public interface IUser
    {
        User Current { get; }
        Task<bool> CreateAnonymousIfNeeded();
    }
}
