/*
 * Tile menu that shows a collection of Section objects and reports which one the user picks. A tap
 * on a tile, or a choice from a tile's menu item, is reduced to the section's Id. That Id is
 * raised through SelectedItemChanged in a TileListSelectedItemEventArgs, so listeners cast the
 * EventArgs to read it.
 */
using System;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Phone.Controls;
using PressEngine;

namespace Cytedex.Views
{
    public partial class TileList : UserControl
    {
        public delegate void SelectedItemChangedEventHandler(object sender, EventArgs e);
        public event SelectedItemChangedEventHandler SelectedItemChanged;

        public TileList()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The getter returns null when the inner list was given any source other than an
        /// ObservableCollection of Section.
        /// </summary>
        public System.Collections.ObjectModel.ObservableCollection<PressEngine.Section> ItemsSource
        {
            get
            {
                return this.List.ItemsSource as System.Collections.ObjectModel.ObservableCollection<PressEngine.Section>;
            }
            set
            {
                this.List.ItemsSource = value;
            }
        }

        /// <summary>
        /// The tapped element must be a TileButton whose DataContext is a Section. Any failed cast,
        /// or an exception from the event, is swallowed, so the tap raises nothing.
        /// </summary>
        private void List_Tap(object sender, GestureEventArgs e)
        {
            try
            {
                var button = (TileButton)(sender);
                var section = (Section)(button.DataContext);
                sendSelectedItemChangedEvent(section);
            }
            catch (System.Exception)
            {

            }
        }

        private void sendSelectedItemChangedEvent(Section section)
        {
            SelectedItemChanged(this, new TileListSelectedItemEventArgs
            {
                SelectedId = section.Id
            });
        }

        /// <summary>
        /// The sender is a MenuItem bound to a Section, so sub-section picks report the same kind
        /// of Id as tile taps.
        /// </summary>
        private void TileButton_SubsectionItemSelected(object sender, EventArgs e)
        {
            var section = (Section)((MenuItem)sender).DataContext;
            this.sendSelectedItemChangedEvent(section);
        }


    }

    public class TileListSelectedItemEventArgs : EventArgs
    {
        public string SelectedId { get; set; }
    }
}
