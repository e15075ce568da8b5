/*
 * Adds a Refresh extension that blocks until the element's dispatcher runs an empty delegate, so
 * work already queued at Normal or higher priority runs first.
 */
namespace VideoScreen
{
    using System;
    using System.Windows;
    using System.Windows.Threading;

    public static class ExtensionMethods
    {
        private static Action EmptyDelegate = delegate () { };

        public static void Refresh(this UIElement uiElement)
        {
            uiElement.Dispatcher.Invoke(DispatcherPriority.Normal, EmptyDelegate);
        }
    }
}
