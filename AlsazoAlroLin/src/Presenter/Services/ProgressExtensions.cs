/*
 * Adds IProgress shortcuts that step the count by one or change only the message, both through
 * Update.
 */
namespace Alsazo.AlroLin.Presenter.Services
{
    public static class ProgressExtensions
    {
		public static void Increment(this IProgress progress)
        {
            // Caps the count at Max: with Current 4 and Max 5 it moves to 5, and later calls leave
            // it there.
            if (progress.Current < progress.Max)
            {
                progress.Update(progress.Message, progress.Current + 1, progress.Max);
            }
        }

        public static void Update(this IProgress progress, string message)
        {
            progress.Update(message, progress.Current, progress.Max);
        }
    }
}
