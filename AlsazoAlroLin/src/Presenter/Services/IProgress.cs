/*
 * Describes a disposable progress report whose message, current value and maximum change together
 * through Update.
 */
using System;
using Alsazo.AlroLin.Presenter.Model;

namespace Alsazo.AlroLin.Presenter.Services
{
    public interface IProgress : IDisposable
    {
        bool IsModal { get;  set; }

        int Current { get; }
        int Max { get; }
        string Message { get; }

        void Update(string message, int current, int max);
    }
}
