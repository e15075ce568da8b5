// Stand-in for the Extended WPF Toolkit's WatermarkTextBox and WatermarkComboBox: the system's own
// TextBox and ComboBox, with their Watermark drawn faintly over the box (in the window's adorner
// layer) while the box is empty: for the text box, while it has no text and no keyboard focus; for
// the combo box, while nothing is selected and no text is typed.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

namespace Xceed.Wpf.Toolkit
{
    /// <summary>
    /// Shows the Watermark over a system TextBox or ComboBox by putting a ContentPresenter into the
    /// box's adorner layer while the box is loaded, and collapsing it whenever the box's own
    /// emptiness test fails. The toolkit's WatermarkTextBox draws the watermark from its control
    /// template instead, and also has WatermarkTemplate and KeepWatermarkOnGotFocus. This stub has
    /// neither, so the text box's watermark always hides while the box holds keyboard focus, which
    /// the toolkit does only while KeepWatermarkOnGotFocus is false, its default.
    /// </summary>
    public class WatermarkTextBox : TextBox
    {
        public static readonly DependencyProperty WatermarkProperty =
            DependencyProperty.Register("Watermark", typeof(object), typeof(WatermarkTextBox),
                new PropertyMetadata(null, (d, e) => ((WatermarkTextBox)d).m_Watermark.SetContent(e.NewValue)));

        readonly WatermarkDisplay m_Watermark;

        public WatermarkTextBox()
        {
            m_Watermark = new WatermarkDisplay(this, () => string.IsNullOrEmpty(Text) && !IsKeyboardFocusWithin);
        }

        public object Watermark
        {
            get { return GetValue(WatermarkProperty); }
            set { SetValue(WatermarkProperty, value); }
        }

        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            base.OnTextChanged(e);
            m_Watermark.Update();
        }

        protected override void OnIsKeyboardFocusWithinChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnIsKeyboardFocusWithinChanged(e);
            m_Watermark.Update();
        }
    }

    public class WatermarkComboBox : ComboBox
    {
        public static readonly DependencyProperty WatermarkProperty =
            DependencyProperty.Register("Watermark", typeof(object), typeof(WatermarkComboBox),
                new PropertyMetadata(null, (d, e) => ((WatermarkComboBox)d).m_Watermark.SetContent(e.NewValue)));

        readonly WatermarkDisplay m_Watermark;

        public WatermarkComboBox()
        {
            m_Watermark = new WatermarkDisplay(this, () => SelectedItem == null && string.IsNullOrEmpty(Text));
            AddHandler(TextBoxBase.TextChangedEvent, new TextChangedEventHandler((s, e) => m_Watermark.Update()));
        }

        public object Watermark
        {
            get { return GetValue(WatermarkProperty); }
            set { SetValue(WatermarkProperty, value); }
        }

        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            base.OnSelectionChanged(e);
            m_Watermark.Update();
        }
    }

    /// <summary>Puts the watermark adorner on its box while the box is loaded, and shows it while the box is empty.</summary>
    internal class WatermarkDisplay
    {
        readonly Control m_Box;
        readonly System.Func<bool> m_IsEmpty;
        readonly ContentPresenter m_Presenter;
        WatermarkAdorner m_Adorner;

        public WatermarkDisplay(Control box, System.Func<bool> isEmpty)
        {
            m_Box = box;
            m_IsEmpty = isEmpty;
            m_Presenter = new ContentPresenter { Opacity = 0.55, IsHitTestVisible = false, HorizontalAlignment = HorizontalAlignment.Left };
            box.Loaded += (s, e) => Attach();
            box.Unloaded += (s, e) => Detach();
            box.IsVisibleChanged += (s, e) => Update();
        }

        public void SetContent(object watermark)
        {
            m_Presenter.Content = watermark;
            Update();
        }

        void Attach()
        {
            if (m_Adorner != null)
                return;
            AdornerLayer layer = AdornerLayer.GetAdornerLayer(m_Box);
            if (layer == null)
                return;
            m_Adorner = new WatermarkAdorner(m_Box, m_Presenter);
            layer.Add(m_Adorner);
            Update();
        }

        void Detach()
        {
            if (m_Adorner == null)
                return;
            AdornerLayer.GetAdornerLayer(m_Box)?.Remove(m_Adorner);
            m_Adorner.Release();
            m_Adorner = null;
        }

        public void Update()
        {
            if (m_Adorner == null)
                return;
            // The box's padding and border decide where its text starts; the watermark starts there too.
            Thickness border = m_Box.BorderThickness;
            Thickness padding = m_Box.Padding;
            m_Presenter.Margin = new Thickness(border.Left + padding.Left + 3, border.Top + padding.Top + 1,
                                               border.Right + padding.Right, border.Bottom + padding.Bottom + 1);
            m_Presenter.VerticalAlignment = m_Box.VerticalContentAlignment;
            TextElement.SetForeground(m_Presenter, m_Box.Foreground);
            m_Adorner.Visibility = m_Box.IsVisible && m_Presenter.Content != null && m_IsEmpty() ? Visibility.Visible : Visibility.Collapsed;
        }
    }

    internal class WatermarkAdorner : Adorner
    {
        ContentPresenter m_Presenter;

        public WatermarkAdorner(UIElement adornedElement, ContentPresenter presenter)
            : base(adornedElement)
        {
            IsHitTestVisible = false;
            m_Presenter = presenter;
            AddVisualChild(m_Presenter);
        }

        public void Release()
        {
            RemoveVisualChild(m_Presenter);
            m_Presenter = null;
        }

        protected override int VisualChildrenCount
        {
            get { return m_Presenter != null ? 1 : 0; }
        }

        protected override Visual GetVisualChild(int index)
        {
            return m_Presenter;
        }

        protected override Size MeasureOverride(Size constraint)
        {
            m_Presenter?.Measure(AdornedElement.RenderSize);
            return AdornedElement.RenderSize;
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            m_Presenter?.Arrange(new Rect(finalSize));
            return finalSize;
        }
    }
}
