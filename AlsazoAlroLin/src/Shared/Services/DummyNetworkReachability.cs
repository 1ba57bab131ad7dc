/*
 * Reports internet reachability by invoking the supplied delegate on each read, so the answer can
 * change between reads.
 */
using System;

namespace Alsazo.AlroLin.Shared.Services
{
    public class DummyNetworkReachability : INetworkReachability
    {
        private readonly Func<bool> _getter;

        public DummyNetworkReachability(Func<bool> getter)
        {
            _getter = getter;
        }

        public bool IsInternetReachable
        {
            get { return _getter.Invoke(); }
        }
    }
}
