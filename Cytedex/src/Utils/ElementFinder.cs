/*
 * Extension method that searches an element's visual subtree depth-first, in child order, and
 * returns the first element whose runtime type is exactly the given type.
 */
using Microsoft.Phone.Controls;
using System;
using System.Windows;
using System.Windows.Media;

namespace Cytedex.Utils
{
    static class ElementFinder
    {
        public static FrameworkElement GetDescendantByType(this FrameworkElement element, Type type)
        {
            if (element == null)
                return null;
            // Compares exact types, so subclasses of the requested type do not match. Children
            // that are not FrameworkElements become null and end that branch, so their subtrees
            // are not searched.
            if (element.GetType() == type)
                return element;

            FrameworkElement foundElement = null;

            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(element); i++)
            {
                var child = VisualTreeHelper.GetChild(element, i) as FrameworkElement;

                foundElement = GetDescendantByType(child, type);

                if (foundElement != null)
                    break;
            }

            return foundElement;
        }
    }
}
