using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace ZalnoNia
{
  // The getting-started panel. The concrete steps, "is this done?" and "do it for me" all live in
  // MainWindow; this control lays out the steps as a checklist with their documentation and web-guide
  // links, and wires the links and buttons back to MainWindow.
  public partial class GettingStartedPanel : UserControl
  {
    /// <summary>
    /// Every step in MainWindow.OnboardingStepOrder needs an entry here, or Refresh throws on the
    /// lookup. Each entry holds a resource key part, a local docs path and a web guide page name.
    /// </summary>
    private static readonly Dictionary<MainWindow.OnboardingStep, (string key, string path, string page)> s_StepInfo =
      new Dictionary<MainWindow.OnboardingStep, (string, string, string)>
      {
        [MainWindow.OnboardingStep.AddVideos] = ("AddVideos", "user-guide/how-to/add-video-files/index.html", "add-videos"),
        [MainWindow.OnboardingStep.Play] = ("Play", "user-guide/how-to/play-and-edit-videos/index.html", "browse-and-play"),
        [MainWindow.OnboardingStep.Search] = ("Search", "user-guide/how-to/use-search-window/index.html", "find-a-video"),
        [MainWindow.OnboardingStep.Keywords] = ("Keywords", "user-guide/how-to/keyword-videos/index.html", "keywords"),
        [MainWindow.OnboardingStep.Details] = ("Details", "user-guide/how-to/manage-video-information/index.html", "describe"),
        [MainWindow.OnboardingStep.Workspace] = ("Workspace", "user-guide/ui-reference/window-layouts/index.html", "workspace"),
        [MainWindow.OnboardingStep.Ai] = ("Ai", "user-guide/how-to/image-tagging/index.html", "ai"),
      };

    public GettingStartedPanel()
    {
      InitializeComponent();
    }

    /// <summary>
    /// Looks up a localized string, falling back to the given text when the resource is missing.
    /// </summary>
    private static string S(string key, string fallback) => (string)Application.Current.TryFindResource(key) ?? fallback;

    // The accent colour for links and the next step's arrow, falling back to a plain blue
    private static Brush AccentBrush
      => (Application.Current.TryFindResource("fvc_Hyperlink") as Brush) ?? Brushes.DeepSkyBlue;

    // --- data-bound checklist model ---------------------------------------------
    // One row per MainWindow.OnboardingStepOrder entry, built fresh by Refresh: state plus text resolved
    // against the current UI language. Title/Description say what the step is and why; Instructions
    // ("how") shows underneath while this is the current step.
    private class StepRow
    {
      public MainWindow.OnboardingStep Step;
      public string Title { get; set; }
      public string Description { get; set; }
      public bool Done { get; set; }
      public bool IsNext { get; set; }
      public string Glyph => Done ? "✓" : (IsNext ? "➜" : "○");
      /// <summary>
      /// Done shows green, the next step the accent colour, and the rest gray.
      /// </summary>
      public Brush GlyphBrush => Done ? (Brush)Brushes.LightGreen : (IsNext ? AccentBrush : (Brush)Brushes.Gray);
      public Brush RowBackground => IsNext ? s_NextRowBrush : (Brush)Brushes.Transparent;
      public Visibility NextLabelVisibility => IsNext ? Visibility.Visible : Visibility.Collapsed;
      public Visibility ShowMeVisibility => Visibility.Visible;
      public string Instructions { get; set; }
      public bool ShowInstructions { get; set; }
      public Visibility InstructionsVisibility => (ShowInstructions && !string.IsNullOrEmpty(Instructions))
                                                    ? Visibility.Visible : Visibility.Collapsed;
      public string DocsPath;
      public string WebPage;
    }
    /// <summary>
    /// A faint white wash that highlights the next step's row on a dark background.
    /// </summary>
    private static readonly Brush s_NextRowBrush = new SolidColorBrush(Color.FromArgb(34, 255, 255, 255));

    // Rebuilds the step rows in order, marks the next incomplete step, shows the current step's
    // instructions, and updates the progress count. Called when the panel is shown and after each action.
    public void Refresh()
    {
      MainWindow window = MainWindow.m_MainWindow;
      if (window == null)
        return;

      MainWindow.OnboardingStep next = window.NextOnboardingStep();
      MainWindow.OnboardingStep current = window.CurrentOnboardingStep();

      List<StepRow> rows = new List<StepRow>();
      foreach (MainWindow.OnboardingStep step in MainWindow.OnboardingStepOrder)
      {
        var info = s_StepInfo[step];
        rows.Add(new StepRow
        {
          Step = step,
          Title = S("GettingStarted_Step_" + info.key + "_Title", info.key),
          Description = S("GettingStarted_Step_" + info.key + "_Desc", ""),
          Done = window.IsOnboardingStepDone(step),
          Instructions = S("GettingStarted_Step_" + info.key + "_How", ""),
          IsNext = step == next,
          ShowInstructions = step == current,
          DocsPath = info.path,
          WebPage = info.page,
        });
      }
      // A new list is assigned each time rather than edited, because the rows carry no change
      // notification.
      steps_list.ItemsSource = rows;

      int done = window.OnboardingStepsDoneCount();
      int total = MainWindow.OnboardingStepOrder.Length;
      // The maximum is set before the value so the done count is never clipped by an older,
      // smaller maximum.
      progress_bar.Maximum = total;
      progress_bar.Value = done;
      progress_text.Text = string.Format(S("GettingStarted_Progress", "{0} of {1} done"), done, total);
    }

    // --- row actions ------------------------------------------------------------
    // The sender is the TextBlock/Hyperlink rendered for a row; its DataContext is the StepRow.
    private static StepRow RowOf(object sender) =>
      ((sender as FrameworkContentElement)?.DataContext as StepRow) ?? ((sender as FrameworkElement)?.DataContext as StepRow);

    private async void OnShowMe(object sender, RoutedEventArgs e)
    {
      StepRow row = RowOf(sender);
      if (row == null || MainWindow.m_MainWindow == null)
        return;
      await MainWindow.m_MainWindow.OnboardingShowMe(row.Step);
    }

    private void OnLearnMore(object sender, RoutedEventArgs e)
    {
      StepRow row = RowOf(sender);
      if (row == null)
        return;
      MainWindow.m_MainWindow?.OnboardingLearnMore(row.DocsPath, row.Title);
    }

    private void OnWatch(object sender, RoutedEventArgs e)
    {
      StepRow row = RowOf(sender);
      if (row == null)
        return;
      MainWindow.m_MainWindow?.OnboardingWatch(row.WebPage, row.Title);
    }

    private void OnWatchTour(object sender, RoutedEventArgs e)
      => MainWindow.m_MainWindow?.OnboardingWatch("", S("GettingStarted_WatchTour", "Getting started"));

    private void OnMore(object sender, RoutedEventArgs e)
      => MainWindow.m_MainWindow?.OnboardingLearnMore("user-guide/how-to/index.html",
                                                      S("GettingStarted_Title", "Getting started"));

    /// <summary>
    /// False hides the panel for now; OnDismiss passes true instead.
    /// </summary>
    private void OnHide(object sender, RoutedEventArgs e)
      => MainWindow.m_MainWindow?.HideGettingStartedPanel(false);

    private void OnDismiss(object sender, RoutedEventArgs e)
      => MainWindow.m_MainWindow?.HideGettingStartedPanel(true);
  }
}
