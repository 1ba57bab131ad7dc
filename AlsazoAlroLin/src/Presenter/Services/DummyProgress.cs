/*
 * Stores whatever Update passes in and shows nothing, so it can stand in wherever an IProgress is
 * required.
 */
using System;

namespace Alsazo.AlroLin.Presenter.Services
{
    public class DummyProgress : IProgress
    {
        public void Dispose()
        {
        }

        public bool IsModal { get; set; }
        public int Current { get; set; }
        public int Max { get; set; }
        public string Message { get; set; }

        /// <summary>
        /// All three values are overwritten on each call and stored as given, with no check of
        /// current against max.
        /// </summary>
        public void Update(string message, int current, int max)
        {
            Message = message;
            Current = current;
            Max = max;
        }
    }
}
