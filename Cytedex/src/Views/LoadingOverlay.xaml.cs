/*
 * Shows or hides a loading overlay with an indeterminate progress bar and an optional text. It
 * raises VisibilityChanged only when the visibility actually flips.
 */
using System;
using Microsoft.Phone.Net.NetworkInformation;
using System.Windows;
using System.Windows.Controls;
using PressEngine;
using Cytedex.Utils;

namespace Cytedex.Views
{
    public partial class LoadingOverlay : UserControl
    {
        public event System.Action<bool> VisibilityChanged;

        public LoadingOverlay()
        {
            InitializeComponent();
        }

        public void ShowOverlay(bool showLoadingText = true)
        {
            loadingText.Visibility = showLoadingText ? Visibility.Visible : Visibility.Collapsed;
            progressBar.IsIndeterminate = true;
            VisibilitySetter = Visibility.Visible;
        }

        public void HideOverlay()
        {
            progressBar.IsIndeterminate = false;
            VisibilitySetter = Visibility.Collapsed;
        }

        /// <summary>
        /// Write-only, so a second ShowOverlay while already visible changes the text visibility
        /// but raises no event.
        /// </summary>
        private Visibility VisibilitySetter
        {
            set
            {
                if (Visibility != value)
                {
                    Visibility = value;
                    if (VisibilityChanged != null)
                    {
                        VisibilityChanged(value == Visibility.Visible);
                    }
                }
            }
        }
    }
}
