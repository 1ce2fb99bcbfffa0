// Stand-in for the Windows Phone 8 SDK: System.Windows.Media.Animation storyboards and visual states, inert: a
// storyboard's content is never read and GoToState changes nothing.
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Markup;

namespace System.Windows.Media.Animation
{
    public class Storyboard : DependencyObject
    {
    }
}

namespace System.Windows
{
    public static class VisualStateManager
    {
        private static readonly DependencyProperty VisualStateGroupsProperty = DependencyProperty.RegisterAttached("VisualStateGroups", typeof(List<VisualStateGroup>), typeof(VisualStateManager), null);

        public static List<VisualStateGroup> GetVisualStateGroups(FrameworkElement obj)
        {
            var groups = (List<VisualStateGroup>)obj.GetValue(VisualStateGroupsProperty);
            if (groups == null)
            {
                groups = new List<VisualStateGroup>();
                obj.SetValue(VisualStateGroupsProperty, groups);
            }
            return groups;
        }

        /// <summary>
        /// Returns true even when no group has a state with that name, while the SDK returns false
        /// in that case.
        /// </summary>
        public static bool GoToState(Control control, string stateName, bool useTransitions)
        {
            return true;
        }
    }

    [ContentProperty("States")]
    public class VisualStateGroup : DependencyObject
    {
        public List<VisualState> States { get; } = new List<VisualState>();
    }

    [ContentProperty("Storyboard")]
    public class VisualState : DependencyObject
    {
        public Media.Animation.Storyboard Storyboard { get; set; }
    }
}
