/*
 * Base for view models that tell bound views about changes; a setter that calls OnPropertyChanged
 * with no argument reports its own name, which the compiler fills in.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Alsazo.AlroLin.PowerPoint.ViewModels
{
    /// <summary>
    /// Tells bound views when a property changed.
    /// </summary>
    public abstract class BaseViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
