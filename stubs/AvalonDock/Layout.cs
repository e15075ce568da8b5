// Stand-in for AvalonDock's layout model (AvalonDock.Layout): a LayoutRoot holds a LayoutPanel;
// panels and pane groups hold panes or further panels side by side (Orientation); anchorable and
// document panes hold the contents (LayoutAnchorable, LayoutDocument), each with a Title and the
// element it shows. Any change to the model makes the DockingManager lay itself out again.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;

namespace AvalonDock.Layout
{
    public abstract class LayoutElement : DependencyObject
    {
        public LayoutElement Parent { get; internal set; }

        public LayoutRoot Root
        {
            get
            {
                LayoutElement element = this;
                while (element.Parent != null)
                    element = element.Parent;
                return element as LayoutRoot;
            }
        }

        internal void OnLayoutChanged()
        {
            Root?.Manager?.RequestLayout();
        }

        internal static void OnLayoutPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((LayoutElement)d).OnLayoutChanged();
        }

        internal virtual IEnumerable<LayoutElement> ChildElements
        {
            get { yield break; }
        }
    }

    /// <summary>What a LayoutPanel or pane group can hold: panes and further panels.</summary>
    public interface ILayoutPanelElement
    {
    }

    /// <summary>A collection that makes its owner the parent of what is put in it and reports changes.</summary>
    public class LayoutElementCollection<T> : ObservableCollection<T>
    {
        readonly LayoutElement m_Owner;

        internal LayoutElementCollection(LayoutElement owner)
        {
            m_Owner = owner;
        }

        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
            {
                foreach (object item in e.OldItems)
                {
                    if (item is LayoutElement element && element.Parent == m_Owner)
                        element.Parent = null;
                }
            }
            if (e.NewItems != null)
            {
                foreach (object item in e.NewItems)
                {
                    if (item is LayoutElement element)
                        element.Parent = m_Owner;
                }
            }
            base.OnCollectionChanged(e);
            m_Owner.OnLayoutChanged();
        }
    }

    [ContentProperty("RootPanel")]
    public class LayoutRoot : LayoutElement
    {
        LayoutPanel m_RootPanel;

        public LayoutPanel RootPanel
        {
            get { return m_RootPanel; }
            set
            {
                if (m_RootPanel != null)
                    m_RootPanel.Parent = null;
                m_RootPanel = value;
                if (m_RootPanel != null)
                    m_RootPanel.Parent = this;
                OnLayoutChanged();
            }
        }

        public DockingManager Manager { get; internal set; }

        internal override IEnumerable<LayoutElement> ChildElements
        {
            get
            {
                if (m_RootPanel != null)
                    yield return m_RootPanel;
            }
        }
    }

    /// <summary>Panes or panels side by side (Horizontal) or one above the other (Vertical).</summary>
    [ContentProperty("Children")]
    public abstract class LayoutPositionableGroup : LayoutElement, ILayoutPanelElement
    {
        protected LayoutPositionableGroup()
        {
            Children = new LayoutElementCollection<ILayoutPanelElement>(this);
        }

        public LayoutElementCollection<ILayoutPanelElement> Children { get; }

        public static readonly DependencyProperty OrientationProperty =
            DependencyProperty.Register("Orientation", typeof(Orientation), typeof(LayoutPositionableGroup),
                new PropertyMetadata(Orientation.Horizontal, OnLayoutPropertyChanged));

        public Orientation Orientation
        {
            get { return (Orientation)GetValue(OrientationProperty); }
            set { SetValue(OrientationProperty, value); }
        }

        public static readonly DependencyProperty DockWidthProperty =
            DependencyProperty.Register("DockWidth", typeof(GridLength), typeof(LayoutPositionableGroup),
                new PropertyMetadata(new GridLength(1, GridUnitType.Star), OnLayoutPropertyChanged));

        public GridLength DockWidth
        {
            get { return (GridLength)GetValue(DockWidthProperty); }
            set { SetValue(DockWidthProperty, value); }
        }

        public static readonly DependencyProperty DockHeightProperty =
            DependencyProperty.Register("DockHeight", typeof(GridLength), typeof(LayoutPositionableGroup),
                new PropertyMetadata(new GridLength(1, GridUnitType.Star), OnLayoutPropertyChanged));

        public GridLength DockHeight
        {
            get { return (GridLength)GetValue(DockHeightProperty); }
            set { SetValue(DockHeightProperty, value); }
        }

        internal override IEnumerable<LayoutElement> ChildElements
        {
            get
            {
                foreach (ILayoutPanelElement child in Children)
                {
                    if (child is LayoutElement element)
                        yield return element;
                }
            }
        }
    }

    public class LayoutPanel : LayoutPositionableGroup
    {
    }

    public class LayoutAnchorablePaneGroup : LayoutPositionableGroup
    {
    }

    public class LayoutDocumentPaneGroup : LayoutPositionableGroup
    {
    }

    /// <summary>A pane shows its visible contents as tabs.</summary>
    [ContentProperty("Children")]
    public abstract class LayoutPane : LayoutElement, ILayoutPanelElement
    {
        protected LayoutPane()
        {
            Children = new LayoutElementCollection<LayoutContent>(this);
        }

        public LayoutElementCollection<LayoutContent> Children { get; }

        public static readonly DependencyProperty DockWidthProperty =
            DependencyProperty.Register("DockWidth", typeof(GridLength), typeof(LayoutPane),
                new PropertyMetadata(new GridLength(1, GridUnitType.Star), OnLayoutPropertyChanged));

        public GridLength DockWidth
        {
            get { return (GridLength)GetValue(DockWidthProperty); }
            set { SetValue(DockWidthProperty, value); }
        }

        public static readonly DependencyProperty DockHeightProperty =
            DependencyProperty.Register("DockHeight", typeof(GridLength), typeof(LayoutPane),
                new PropertyMetadata(new GridLength(1, GridUnitType.Star), OnLayoutPropertyChanged));

        public GridLength DockHeight
        {
            get { return (GridLength)GetValue(DockHeightProperty); }
            set { SetValue(DockHeightProperty, value); }
        }

        public static readonly DependencyProperty DockMinWidthProperty =
            DependencyProperty.Register("DockMinWidth", typeof(double), typeof(LayoutPane), new PropertyMetadata(25.0, OnLayoutPropertyChanged));

        public double DockMinWidth
        {
            get { return (double)GetValue(DockMinWidthProperty); }
            set { SetValue(DockMinWidthProperty, value); }
        }

        public static readonly DependencyProperty DockMinHeightProperty =
            DependencyProperty.Register("DockMinHeight", typeof(double), typeof(LayoutPane), new PropertyMetadata(25.0, OnLayoutPropertyChanged));

        public double DockMinHeight
        {
            get { return (double)GetValue(DockMinHeightProperty); }
            set { SetValue(DockMinHeightProperty, value); }
        }

        internal override IEnumerable<LayoutElement> ChildElements
        {
            get { return Children; }
        }
    }

    public class LayoutAnchorablePane : LayoutPane
    {
    }

    public class LayoutDocumentPane : LayoutPane
    {
    }

    /// <summary>An element shown in a pane, under its Title.</summary>
    [ContentProperty("Content")]
    public abstract class LayoutContent : LayoutElement
    {
        public static readonly DependencyProperty TitleProperty =
            DependencyProperty.Register("Title", typeof(string), typeof(LayoutContent), new PropertyMetadata(null));

        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }

        public static readonly DependencyProperty ToolTipProperty =
            DependencyProperty.Register("ToolTip", typeof(object), typeof(LayoutContent), new PropertyMetadata(null));

        public object ToolTip
        {
            get { return GetValue(ToolTipProperty); }
            set { SetValue(ToolTipProperty, value); }
        }

        public static readonly DependencyProperty ContentProperty =
            DependencyProperty.Register("Content", typeof(object), typeof(LayoutContent), new PropertyMetadata(null, OnLayoutPropertyChanged));

        public object Content
        {
            get { return GetValue(ContentProperty); }
            set { SetValue(ContentProperty, value); }
        }

        public string ContentId { get; set; }
        public ImageSource IconSource { get; set; }
        public bool CanClose { get; set; } = true;
        public bool CanFloat { get; set; } = true;

        bool m_IsSelected;

        /// <summary>Whether this is the tab shown in its pane.</summary>
        public bool IsSelected
        {
            get { return m_IsSelected; }
            set
            {
                if (m_IsSelected == value)
                    return;
                m_IsSelected = value;
                if (value && Parent is LayoutPane pane)
                {
                    foreach (LayoutContent other in pane.Children)
                    {
                        if (other != this)
                            other.m_IsSelected = false;
                    }
                }
                OnLayoutChanged();
            }
        }

        internal void SelectFromView()
        {
            if (Parent is LayoutPane pane)
            {
                foreach (LayoutContent other in pane.Children)
                    other.m_IsSelected = other == this;
            }
        }

        /// <summary>Setting it selects this content's tab and gives its element the keyboard focus.</summary>
        public bool IsActive
        {
            get { return Root?.Manager?.ActiveLayoutContent == this; }
            set
            {
                DockingManager manager = Root?.Manager;
                if (value)
                {
                    IsSelected = true;
                    if (manager != null)
                        manager.ActiveLayoutContent = this;
                }
                else if (manager != null && manager.ActiveLayoutContent == this)
                {
                    manager.ActiveLayoutContent = null;
                }
            }
        }

        internal virtual bool IsShown
        {
            get { return true; }
        }

        /// <summary>Takes the content out of the layout.</summary>
        public void Close()
        {
            if (Parent is LayoutPane pane)
                pane.Children.Remove(this);
        }
    }

    /// <summary>A tool pane's content: it can be hidden and shown again in its place.</summary>
    public class LayoutAnchorable : LayoutContent
    {
        bool m_IsHidden;

        public bool CanHide { get; set; } = true;

        public bool IsHidden
        {
            get { return m_IsHidden; }
        }

        public bool IsVisible
        {
            get { return !m_IsHidden && Parent != null; }
            set
            {
                if (value)
                    Show();
                else
                    Hide();
            }
        }

        public event EventHandler IsVisibleChanged;

        public void Hide()
        {
            SetHidden(true);
        }

        public void Show()
        {
            SetHidden(false);
        }

        /// <summary>
        /// Hiding only sets a flag in this stub: the anchorable stays in its pane's Children with
        /// the same Parent. AvalonDock instead moves a hidden anchorable into the root's Hidden
        /// list and puts it back in its previous container when it is shown.
        /// </summary>
        void SetHidden(bool hidden)
        {
            if (m_IsHidden == hidden)
                return;
            m_IsHidden = hidden;
            OnLayoutChanged();
            IsVisibleChanged?.Invoke(this, EventArgs.Empty);
        }

        internal override bool IsShown
        {
            get { return !m_IsHidden; }
        }
    }

    public class LayoutDocument : LayoutContent
    {
    }

    public static class LayoutElementExtensions
    {
        /// <summary>All elements below this one, depth first.</summary>
        public static IEnumerable<LayoutElement> Descendents(this LayoutElement element)
        {
            foreach (LayoutElement child in element.ChildElements)
            {
                yield return child;
                foreach (LayoutElement below in child.Descendents())
                    yield return below;
            }
        }
    }
}
