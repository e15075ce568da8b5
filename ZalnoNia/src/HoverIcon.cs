using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace ZalnoNia
{
    /// <summary>
    /// Points an icon at a highlight variant of itself while the control that owns
    /// it is being pointed at, or while a toggle that owns it is checked, then puts
    /// the original back when the pointer leaves.
    ///
    /// Setting Highlight to a resource path makes the image show that resource in
    /// place of its own source, keeping the default whenever the variant is
    /// missing.  A missing or unconvertible variant must never take the icon down,
    /// so a failed load is just ignored.
    ///
    /// HighlightIconPathConverter derives that path from the regular one, so the
    /// markup does not have to restate it.
    /// </summary>
    public static class HoverIcon
    {
        /// <summary>
        /// Attached to an Image; set to a pack resource path, and null or empty takes every handler
        /// off and puts the regular icon back.
        /// </summary>
        public static readonly DependencyProperty HighlightProperty =
            DependencyProperty.RegisterAttached(
                "Highlight",
                typeof(string),
                typeof(HoverIcon),
                new PropertyMetadata(null, OnHighlightChanged));

        // The icon's own source, while a variant is shown in its place.
        private static readonly DependencyProperty BaseSourceProperty =
            DependencyProperty.RegisterAttached(
                "BaseSource",
                typeof(ImageSource),
                typeof(HoverIcon),
                new PropertyMetadata(null));

        // A bitmap is loaded once and shared; a missing variant is remembered as a miss.
        private static readonly Dictionary<string, BitmapImage> s_Cache =
            new Dictionary<string, BitmapImage>();

        /// <summary>
        /// Holds the handlers currently subscribed for one image, so a later Detach finds them even
        /// after the owner has been looked up again.
        /// </summary>
        private static readonly DependencyProperty HookProperty =
            DependencyProperty.RegisterAttached(
                "Hook",
                typeof(Hook),
                typeof(HoverIcon),
                new PropertyMetadata(null));

        // The handlers are kept so Detach can take exactly these subscriptions off
        // again.
        private sealed class Hook
        {
            public UIElement Owner;
            public MouseEventHandler Enter;
            public MouseEventHandler Leave;
            public RoutedEventHandler Toggled;
        }

        public static string GetHighlight(DependencyObject d)
        {
            return (string)d.GetValue(HighlightProperty);
        }

        public static void SetHighlight(DependencyObject d, string value)
        {
            d.SetValue(HighlightProperty, value);
        }

        /// <summary>
        /// Loaded and Unloaded are taken off first so that changing the path twice never subscribes
        /// them twice.
        /// </summary>
        private static void OnHighlightChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            Image image = d as Image;
            if (image == null) return;

            image.Loaded -= OnImageLoaded;
            image.Unloaded -= OnImageUnloaded;

            // Clearing the property restores the default immediately, so
            // nothing stays wired up for nothing.
            if (string.IsNullOrEmpty(e.NewValue as string))
            {
                Detach(image);
                return;
            }

            // An image that is not in the tree yet is attached when Loaded fires.
            image.Loaded += OnImageLoaded;
            image.Unloaded += OnImageUnloaded;
            // Already in the tree, so Loaded will not come for this change; attach now.
            if (image.IsLoaded) Attach(image);
        }

        private static void OnImageLoaded(object sender, RoutedEventArgs e)
        {
            Attach((Image)sender);
        }

        private static void OnImageUnloaded(object sender, RoutedEventArgs e)
        {
            Detach((Image)sender);
        }

        private static void Attach(Image image)
        {
            // Loaded can fire again if the visual tree is rebuilt, so start clean.
            Detach(image);

            // An icon outside any button or menu item has nothing to follow, so it keeps its
            // regular source.
            UIElement owner = FindOwner(image);
            if (owner == null) return;

            Hook hook = new Hook();
            hook.Owner = owner;
            // Leave uses the same update as Enter, because Update reads IsMouseOver and the
            // checked state and does not depend on which event fired.
            hook.Enter = delegate { Update(image, owner); };
            hook.Leave = delegate { Update(image, owner); };
            owner.MouseEnter += hook.Enter;
            owner.MouseLeave += hook.Leave;

            ToggleButton toggle = owner as ToggleButton;
            if (toggle != null)
            {
                // Checked alone would miss a tri-state IsChecked going back to null.
                hook.Toggled = delegate { Update(image, owner); };
                toggle.Checked += hook.Toggled;
                toggle.Unchecked += hook.Toggled;
                toggle.Indeterminate += hook.Toggled;
            }

            image.SetValue(HookProperty, hook);
            // Brings the icon in line at once, for an owner that is already hovered or checked.
            Update(image, owner);
        }

        private static void Detach(Image image)
        {
            Hook hook = image.GetValue(HookProperty) as Hook;
            if (hook != null)
            {
                hook.Owner.MouseEnter -= hook.Enter;
                hook.Owner.MouseLeave -= hook.Leave;

                ToggleButton toggle = hook.Owner as ToggleButton;
                if (toggle != null && hook.Toggled != null)
                {
                    toggle.Checked -= hook.Toggled;
                    toggle.Unchecked -= hook.Toggled;
                    toggle.Indeterminate -= hook.Toggled;
                }

                image.ClearValue(HookProperty);
            }

            // Runs even without a hook, so an unloaded or cleared image never keeps the highlight
            // showing.
            Swap(image, false);
        }

        // The icon sits a visual level or two inside its button, so walk up until
        // the owning control turns up: the first ButtonBase or MenuItem.
        private static UIElement FindOwner(DependencyObject start)
        {
            DependencyObject node = start;
            while (node != null)
            {
                DependencyObject parent = null;
                // GetParent on the visual tree only accepts Visual or Visual3D; content elements
                // and anything the visual walk cannot climb fall back to the logical parent.
                if (node is Visual || node is System.Windows.Media.Media3D.Visual3D)
                    parent = VisualTreeHelper.GetParent(node);
                if (parent == null)
                    parent = LogicalTreeHelper.GetParent(node);
                node = parent;

                // The image itself is never tested, only its ancestors, and the nearest ButtonBase
                // or MenuItem wins.
                if (node is ButtonBase || node is MenuItem)
                    return (UIElement)node;
            }
            return null;
        }

        private static void Update(Image image, UIElement owner)
        {
            ToggleButton toggle = owner as ToggleButton;
            // IsChecked null counts as not checked, the same as false.
            bool checkedLuminous = toggle != null && toggle.IsChecked == true;

            Swap(image, owner.IsMouseOver || checkedLuminous);
        }

        private static void Swap(Image image, bool highlighted)
        {
            if (highlighted)
            {
                // One step, not two: showing the highlight over it again would
                // throw away the regular icon we swapped out.
                if (image.GetValue(BaseSourceProperty) != null) return;

                BitmapImage highlight = Load(GetHighlight(image));
                // No variant, or no regular source to bring back later: stay as is, and BaseSource
                // stays unset.
                if (highlight == null || image.Source == null) return;

                image.SetValue(BaseSourceProperty, image.Source);
                // SetCurrentValue keeps a binding or local value on Source in place, where
                // SetValue would overwrite it.
                image.SetCurrentValue(Image.SourceProperty, highlight);
                return;
            }

            ImageSource regular = image.GetValue(BaseSourceProperty) as ImageSource;
            if (regular != null)
            {
                image.SetCurrentValue(Image.SourceProperty, regular);
                // Clearing BaseSource marks the icon as regular again, which is what the guard in
                // the highlighted branch checks.
                image.ClearValue(BaseSourceProperty);
            }
        }

        private static BitmapImage Load(string path)
        {
            if (string.IsNullOrEmpty(path)) return null;

            lock (s_Cache)
            {
                BitmapImage cached;
                // A null entry is a remembered miss, so a missing variant is probed once rather
                // than on every hover.
                if (s_Cache.TryGetValue(path, out cached)) return cached;

                BitmapImage bitmap = null;
                try
                {
                    // The path is resolved as a pack uri into the application's
                    // resources, with forward slashes.
                    Uri uri = new Uri("pack://application:,,,/"
                        + path.Replace('\\', '/').TrimStart('/'), UriKind.Absolute);

                    // Leave a missing variant as a miss.
                    if (Application.GetResourceStream(uri) != null)
                    {
                        bitmap = new BitmapImage();
                        bitmap.BeginInit();
                        bitmap.UriSource = uri;
                        // OnLoad reads the whole image up front, so Freeze can follow and the
                        // shared bitmap can be used from any thread.
                        bitmap.CacheOption = BitmapCacheOption.OnLoad;
                        bitmap.EndInit();
                        bitmap.Freeze();
                    }
                }
                catch (Exception e)
                {
                    // A bad variant must not take the icon down with it.
                    System.Diagnostics.Trace.WriteLine("HoverIcon: " + path + ": " + e.Message);
                    bitmap = null;
                }

                // Failures are cached as null too; a variant added after the first probe is not
                // seen until the app restarts.
                s_Cache[path] = bitmap;
                return bitmap;
            }
        }
    }
}
