// Stand-in for the Extended WPF Toolkit's Wizard: an ItemsControl of WizardPage items that shows one
// page at a time with Back, Next, Finish and Cancel buttons. Next goes to the page's NextPage, else
// the following item; Back to PreviousPage, else the item before. Leaving a page by Back or Next
// raises its Leave event first; a Leave handler that sets CurrentPage itself keeps that page.
// Entering a page raises its Enter event. Finish raises Finish and then, unless a handler cancels
// or FinishButtonClosesWindow is false, closes the window; Cancel closes it. The window's dialog
// result is true after Finish and false after Cancel when it was shown with ShowDialog.
using System;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using Xceed.Wpf.Toolkit.Core;

namespace Xceed.Wpf.Toolkit
{
    /// <summary>
    /// Runs a page-by-page wizard. Template buttons are wired in OnApplyTemplate, and CurrentPage
    /// picks the page shown. Every page change, item change or change to a page's button settings
    /// leads to UpdateButtons, while a count of sets through the CurrentPage property lets MoveTo
    /// notice when a Leave handler has already chosen the page. Unlike the toolkit's Wizard, this
    /// stub has no Help button, no Previous, Cancel or Help events and no CancelButtonClosesWindow,
    /// so Cancel always closes the window. Button visibility comes only from each page, falling
    /// back to fixed defaults instead of the Wizard-level visibility properties the toolkit has.
    /// </summary>
    [TemplatePart(Name = "PART_BackButton", Type = typeof(Button))]
    [TemplatePart(Name = "PART_NextButton", Type = typeof(Button))]
    [TemplatePart(Name = "PART_FinishButton", Type = typeof(Button))]
    [TemplatePart(Name = "PART_CancelButton", Type = typeof(Button))]
    public class Wizard : ItemsControl
    {
        Button m_BackButton;
        Button m_NextButton;
        Button m_FinishButton;
        Button m_CancelButton;
        int m_PageRequests;

        static Wizard()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(Wizard), new FrameworkPropertyMetadata(typeof(Wizard)));
        }

        public Wizard()
        {
            Loaded += OnLoaded;
        }

        public static readonly DependencyProperty CurrentPageProperty =
            DependencyProperty.Register("CurrentPage", typeof(WizardPage), typeof(Wizard), new PropertyMetadata(null, OnCurrentPageChanged));

        public WizardPage CurrentPage
        {
            get { return (WizardPage)GetValue(CurrentPageProperty); }
            set
            {
                m_PageRequests++;
                SetValue(CurrentPageProperty, value);
            }
        }

        public static readonly DependencyProperty FinishButtonClosesWindowProperty =
            DependencyProperty.Register("FinishButtonClosesWindow", typeof(bool), typeof(Wizard), new PropertyMetadata(true));

        public bool FinishButtonClosesWindow
        {
            get { return (bool)GetValue(FinishButtonClosesWindowProperty); }
            set { SetValue(FinishButtonClosesWindowProperty, value); }
        }

        public static readonly RoutedEvent NextEvent =
            EventManager.RegisterRoutedEvent("Next", RoutingStrategy.Bubble, typeof(CancelRoutedEventHandler), typeof(Wizard));

        public event CancelRoutedEventHandler Next
        {
            add { AddHandler(NextEvent, value); }
            remove { RemoveHandler(NextEvent, value); }
        }

        public static readonly RoutedEvent FinishEvent =
            EventManager.RegisterRoutedEvent("Finish", RoutingStrategy.Bubble, typeof(CancelRoutedEventHandler), typeof(Wizard));

        public event CancelRoutedEventHandler Finish
        {
            add { AddHandler(FinishEvent, value); }
            remove { RemoveHandler(FinishEvent, value); }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            m_BackButton = Hook("PART_BackButton", m_BackButton, OnBack);
            m_NextButton = Hook("PART_NextButton", m_NextButton, OnNext);
            m_FinishButton = Hook("PART_FinishButton", m_FinishButton, OnFinish);
            m_CancelButton = Hook("PART_CancelButton", m_CancelButton, OnCancel);
            UpdateButtons();
        }

        Button Hook(string name, Button old, RoutedEventHandler handler)
        {
            if (old != null)
                old.Click -= handler;
            var button = GetTemplateChild(name) as Button;
            if (button != null)
                button.Click += handler;
            return button;
        }

        protected override void OnItemsChanged(NotifyCollectionChangedEventArgs e)
        {
            base.OnItemsChanged(e);
            foreach (object item in Items)
            {
                if (item is WizardPage page)
                    page.Owner = this;
            }
            UpdateButtons();
        }

        void OnLoaded(object sender, RoutedEventArgs e)
        {
            if (CurrentPage == null)
            {
                foreach (object item in Items)
                {
                    if (item is WizardPage page)
                    {
                        CurrentPage = page;
                        break;
                    }
                }
            }
            UpdateButtons();
        }

        static void OnCurrentPageChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var wizard = (Wizard)d;
            wizard.UpdateButtons();
            if (e.NewValue is WizardPage page)
                page.RaiseEvent(new RoutedEventArgs(WizardPage.EnterEvent, page));
        }

        WizardPage PageAt(int offset)
        {
            int index = CurrentPage != null ? Items.IndexOf(CurrentPage) : -1;
            if (index < 0)
                return null;
            for (int i = index + offset; i >= 0 && i < Items.Count; i += offset)
            {
                if (Items[i] is WizardPage page)
                    return page;
            }
            return null;
        }

        WizardPage NextTarget()
        {
            return CurrentPage?.NextPage ?? PageAt(1);
        }

        WizardPage BackTarget()
        {
            return CurrentPage?.PreviousPage ?? PageAt(-1);
        }

        void OnBack(object sender, RoutedEventArgs e)
        {
            MoveTo(BackTarget);
        }

        void OnNext(object sender, RoutedEventArgs e)
        {
            var args = new CancelRoutedEventArgs(NextEvent, this);
            RaiseEvent(args);
            if (args.Cancel)
                return;
            MoveTo(NextTarget);
        }

        /// <summary>
        /// The target is picked after Leave, so routing that a Leave handler sets (NextPage) counts.
        /// </summary>
        void MoveTo(Func<WizardPage> target)
        {
            WizardPage leaving = CurrentPage;
            int requests = m_PageRequests;
            leaving?.RaiseEvent(new RoutedEventArgs(WizardPage.LeaveEvent, leaving));
            if (m_PageRequests != requests)
                return;
            WizardPage page = target();
            if (page != null)
                CurrentPage = page;
        }

        void OnFinish(object sender, RoutedEventArgs e)
        {
            var args = new CancelRoutedEventArgs(FinishEvent, this);
            RaiseEvent(args);
            if (!args.Cancel && FinishButtonClosesWindow)
                CloseWindow(true);
        }

        void OnCancel(object sender, RoutedEventArgs e)
        {
            CloseWindow(false);
        }

        void CloseWindow(bool result)
        {
            Window window = Window.GetWindow(this);
            if (window == null)
                return;
            try
            {
                window.DialogResult = result;
            }
            catch (InvalidOperationException)
            {
                // Not shown with ShowDialog: there is no dialog result to set.
                window.Close();
            }
        }

        internal void UpdateButtons()
        {
            WizardPage page = CurrentPage;
            if (m_BackButton == null || page == null)
                return;

            WizardPage next = NextTarget();
            Show(m_BackButton, page.BackButtonVisibility, Visibility.Visible);
            m_BackButton.IsEnabled = BackTarget() != null;
            Show(m_NextButton, page.NextButtonVisibility, Visibility.Visible);
            m_NextButton.IsEnabled = next != null;

            bool finishByDefault = page.CanFinish == true || (page.CanFinish == null && next == null);
            Show(m_FinishButton, page.FinishButtonVisibility, finishByDefault ? Visibility.Visible : Visibility.Collapsed);
            m_FinishButton.IsEnabled = page.CanFinish != false;
            Show(m_CancelButton, page.CancelButtonVisibility, Visibility.Visible);
        }

        static void Show(Button button, WizardPageButtonVisibility visibility, Visibility inherited)
        {
            if (button == null)
                return;
            switch (visibility)
            {
                case WizardPageButtonVisibility.Visible: button.Visibility = Visibility.Visible; break;
                case WizardPageButtonVisibility.Hidden: button.Visibility = Visibility.Hidden; break;
                case WizardPageButtonVisibility.Collapsed: button.Visibility = Visibility.Collapsed; break;
                default: button.Visibility = inherited; break;
            }
        }
    }
}
