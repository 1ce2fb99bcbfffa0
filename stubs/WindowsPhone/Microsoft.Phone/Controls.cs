// Stand-in for the Windows Phone 8 SDK: Microsoft.Phone.Controls frame, page and pivot. The frame's navigation is
// System.Windows.Controls.Frame's; the back key comes from the host (Frame.PressBackKey).
using System.Collections.Specialized;
using System.ComponentModel;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Microsoft.Phone.Shell;

namespace Microsoft.Phone.Controls
{
    public class PhoneApplicationFrame : Frame
    {
    }

    public class PhoneApplicationPage : Page
    {
        public IApplicationBar ApplicationBar { get; set; }

        protected virtual void OnBackKeyPress(CancelEventArgs e)
        {
        }

        internal void BackKeyPress(CancelEventArgs e)
        {
            OnBackKeyPress(e);
        }
    }

    /// <summary>Selects its first item when it is loaded, or once items arrive after that, raising SelectionChanged, as the
    /// phone's pivot does.</summary>
    public class Pivot : Selector
    {
        public Pivot()
        {
            Loaded += (s, e) => SelectFirst();
        }

        protected override void OnItemsChanged(NotifyCollectionChangedEventArgs e)
        {
            if (IsLoaded)
                SelectFirst();
        }

        private void SelectFirst()
        {
            if (SelectedIndex < 0 && Items.Count > 0)
                SelectedIndex = 0;
        }
    }

    public class PivotItem : ContentControl
    {
        public object Header { get; set; }
    }
}
