// Stand-in for the Extended WPF Toolkit's WizardPage: one page of a Wizard, with its title and
// description, the page the Next and Back buttons go to, whether Finish is allowed, how each
// button shows on this page, and the Enter/Leave events the Wizard raises.
using System.Windows;
using System.Windows.Controls;

namespace Xceed.Wpf.Toolkit
{
    /// <summary>
    /// Holds one wizard page's settings as dependency properties; changes to the next or previous
    /// page, CanFinish or any button visibility call back into the owning Wizard so its buttons
    /// follow. Unlike the toolkit's WizardPage, this stub has no CanSelectNextPage,
    /// CanSelectPreviousPage, CanCancel, CanHelp or help button visibility. Inherit falls back to
    /// the stub Wizard's fixed defaults rather than to Wizard properties of the same name.
    /// </summary>
    public enum WizardPageButtonVisibility
    {
        Inherit,
        Visible,
        Hidden,
        Collapsed,
    }

    public enum WizardPageType
    {
        Exterior,
        Interior,
        Blank,
    }

    public class WizardPage : ContentControl
    {
        static WizardPage()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(WizardPage), new FrameworkPropertyMetadata(typeof(WizardPage)));
        }

        public static readonly DependencyProperty TitleProperty =
            DependencyProperty.Register("Title", typeof(string), typeof(WizardPage), new PropertyMetadata(null));

        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }

        public static readonly DependencyProperty DescriptionProperty =
            DependencyProperty.Register("Description", typeof(string), typeof(WizardPage), new PropertyMetadata(null));

        public string Description
        {
            get { return (string)GetValue(DescriptionProperty); }
            set { SetValue(DescriptionProperty, value); }
        }

        public static readonly DependencyProperty PageTypeProperty =
            DependencyProperty.Register("PageType", typeof(WizardPageType), typeof(WizardPage), new PropertyMetadata(WizardPageType.Exterior));

        public WizardPageType PageType
        {
            get { return (WizardPageType)GetValue(PageTypeProperty); }
            set { SetValue(PageTypeProperty, value); }
        }

        public static readonly DependencyProperty NextPageProperty =
            DependencyProperty.Register("NextPage", typeof(WizardPage), typeof(WizardPage), new PropertyMetadata(null, OnButtonStateChanged));

        public WizardPage NextPage
        {
            get { return (WizardPage)GetValue(NextPageProperty); }
            set { SetValue(NextPageProperty, value); }
        }

        public static readonly DependencyProperty PreviousPageProperty =
            DependencyProperty.Register("PreviousPage", typeof(WizardPage), typeof(WizardPage), new PropertyMetadata(null, OnButtonStateChanged));

        public WizardPage PreviousPage
        {
            get { return (WizardPage)GetValue(PreviousPageProperty); }
            set { SetValue(PreviousPageProperty, value); }
        }

        /// <summary>True allows Finish on this page, false forbids it; null allows it on the last page.</summary>
        public static readonly DependencyProperty CanFinishProperty =
            DependencyProperty.Register("CanFinish", typeof(bool?), typeof(WizardPage), new PropertyMetadata(null, OnButtonStateChanged));

        public bool? CanFinish
        {
            get { return (bool?)GetValue(CanFinishProperty); }
            set { SetValue(CanFinishProperty, value); }
        }

        public static readonly DependencyProperty BackButtonVisibilityProperty =
            DependencyProperty.Register("BackButtonVisibility", typeof(WizardPageButtonVisibility), typeof(WizardPage),
                new PropertyMetadata(WizardPageButtonVisibility.Inherit, OnButtonStateChanged));

        public WizardPageButtonVisibility BackButtonVisibility
        {
            get { return (WizardPageButtonVisibility)GetValue(BackButtonVisibilityProperty); }
            set { SetValue(BackButtonVisibilityProperty, value); }
        }

        public static readonly DependencyProperty NextButtonVisibilityProperty =
            DependencyProperty.Register("NextButtonVisibility", typeof(WizardPageButtonVisibility), typeof(WizardPage),
                new PropertyMetadata(WizardPageButtonVisibility.Inherit, OnButtonStateChanged));

        public WizardPageButtonVisibility NextButtonVisibility
        {
            get { return (WizardPageButtonVisibility)GetValue(NextButtonVisibilityProperty); }
            set { SetValue(NextButtonVisibilityProperty, value); }
        }

        public static readonly DependencyProperty FinishButtonVisibilityProperty =
            DependencyProperty.Register("FinishButtonVisibility", typeof(WizardPageButtonVisibility), typeof(WizardPage),
                new PropertyMetadata(WizardPageButtonVisibility.Inherit, OnButtonStateChanged));

        public WizardPageButtonVisibility FinishButtonVisibility
        {
            get { return (WizardPageButtonVisibility)GetValue(FinishButtonVisibilityProperty); }
            set { SetValue(FinishButtonVisibilityProperty, value); }
        }

        public static readonly DependencyProperty CancelButtonVisibilityProperty =
            DependencyProperty.Register("CancelButtonVisibility", typeof(WizardPageButtonVisibility), typeof(WizardPage),
                new PropertyMetadata(WizardPageButtonVisibility.Inherit, OnButtonStateChanged));

        public WizardPageButtonVisibility CancelButtonVisibility
        {
            get { return (WizardPageButtonVisibility)GetValue(CancelButtonVisibilityProperty); }
            set { SetValue(CancelButtonVisibilityProperty, value); }
        }

        public static readonly RoutedEvent EnterEvent =
            EventManager.RegisterRoutedEvent("Enter", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(WizardPage));

        public event RoutedEventHandler Enter
        {
            add { AddHandler(EnterEvent, value); }
            remove { RemoveHandler(EnterEvent, value); }
        }

        public static readonly RoutedEvent LeaveEvent =
            EventManager.RegisterRoutedEvent("Leave", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(WizardPage));

        public event RoutedEventHandler Leave
        {
            add { AddHandler(LeaveEvent, value); }
            remove { RemoveHandler(LeaveEvent, value); }
        }

        /// <summary>The wizard that holds this page (set when the page is added to its items).</summary>
        internal Wizard Owner { get; set; }

        static void OnButtonStateChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((WizardPage)d).Owner?.UpdateButtons();
        }
    }
}
