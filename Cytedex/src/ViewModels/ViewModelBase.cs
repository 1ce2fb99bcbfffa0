/*
 * Base class for view models. NotifyPropertyChanged raises PropertyChanged, takes the calling
 * member's name by default through CallerMemberName, and does nothing when there are no
 * subscribers.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Cytedex.Arkena;

namespace Cytedex.ViewModels
{
	public class ViewModelBase : INotifyPropertyChanged
	{
		public event PropertyChangedEventHandler PropertyChanged;

        protected void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
		{
			if (PropertyChanged != null)
			{
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}
	}
}
