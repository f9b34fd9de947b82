/*
 * Drives a survey dialog that asks why the user did not start using the app. Configure fills
 * localized option groups, flattens them into Options and subscribes to each option's selection
 * change; that handler keeps "no_problem" exclusive and refreshes whether Submit may run. One
 * session id links an open event, sent once after load, to a single result event: submit with the
 * chosen codes, price and text, or skip. After that report the model cannot be reconfigured.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using HandyControl.Tools.Extension;
using SuperDesktop.Helpers;
using SuperDesktop.Mvvm;

namespace SuperDesktop.ViewModels.UserControls;

public sealed class SurveyOption : ViewModelBase
{
    private bool isSelected;

    public SurveyOption(string code, string textKey, string hintKey = null, bool isOther = false)
    {
        Code = code;
        Text = LanguageHelper.GetResourceValue(textKey);
        // Without a hint key, Hint is null and HasHint is false.
        Hint = string.IsNullOrEmpty(hintKey) ? null : LanguageHelper.GetResourceValue(hintKey);
        IsOther = isOther;
    }

    public string Code { get; }
    public string Text { get; }
    public string Hint { get; }
    public bool HasHint => !string.IsNullOrEmpty(Hint);
    public bool IsOther { get; }

    public bool IsSelected
    {
        get => isSelected;
        set
        {
            // Writing the current value raises no PropertyChanged, so the survey's exclusivity
            // handler does not run for no-op writes.
            if (isSelected == value) return;
            Set(nameof(IsSelected), ref isSelected, value);
        }
    }
}

public sealed class SurveyOptionGroup
{
    public SurveyOptionGroup(string titleKey, params SurveyOption[] options)
    {
        Title = LanguageHelper.GetResourceValue(titleKey);
        Options = options;
    }

    public string Title { get; }
    public SurveyOption[] Options { get; }
}

public sealed class SurveyUserControlViewModel : ViewModelBase, IDialogResultable<bool>
{
    private SurveyOption selectedOption;
    private SurveyOption selectedPrice;
    private bool isSubmitted;
    /// <summary>
    /// This is set by the first result report. It blocks a second skip report and any later
    /// Configure.
    /// </summary>
    private bool isReported;
    /// <summary>
    /// Ensures the open event is sent at most once, whether it comes from the Loaded callback or
    /// from Report.
    /// </summary>
    private bool isOpenReported;
    public double WindowWidth => 720;
    public int OtherTextLimit => 200;
    public double OtherInputHeight => 76;
    public string OtherTextCount => $"{OtherText.Length}/{OtherTextLimit}";
    public string Subtitle => LanguageHelper.GetResourceValue("SurveyASubtitle");
    public string OtherPlaceholder => LanguageHelper.GetResourceValue("SurveyAFeedbackPlaceholder");

    public SurveyUserControlViewModel() : this(SurveyKind.NotStarted, "dialog") { }

    public ObservableCollection<SurveyOptionGroup> IssueGroups { get; } = new();
    public ObservableCollection<SurveyOption> AdditionalOptions { get; } = new();
    /// <summary>
    /// The open and result events share this id, so both belong to one survey session.
    /// </summary>
    private readonly string surveySessionId = SDTrackHelper.CreateEventId();
    private string otherText = string.Empty;

    public SurveyUserControlViewModel(SurveyKind kind, string source)
    {
        SelectOptionCommand = new RelayCommand<SurveyOption>(SelectOption);
        SelectPriceCommand = new RelayCommand<SurveyOption>(SelectPrice);
        SubmitCommand = new RelayCommand(Submit, () => CanSubmit);
        SkipCommand = new RelayCommand(Skip);
        CloseCommand = new RelayCommand(Skip);
        // This is used after a submit, when the report has already been sent, so it only closes
        // the dialog.
        FinishCommand = new RelayCommand(() => CloseAction?.Invoke());
        Configure(kind, source);
        // The open event is deferred to Loaded priority so it goes out once the view is up rather
        // than while the model is being built. It is skipped in design mode.
        if (!IsDesignMode) Application.Current?.Dispatcher.BeginInvoke(DispatcherPriority.Loaded, () => ReportOpened());
    }

    private void ReportOpened()
    {
        if (IsDesignMode || isOpenReported || Application.Current == null) return;
        isOpenReported = true;
        SDTrackHelper.ReportSurveyOpen(surveySessionId, Kind == SurveyKind.NotStarted ? "not_started" : "not_paid", Source);
    }

    public void Configure(SurveyKind kind, string source)
    {
        if (isReported) throw new InvalidOperationException("已提交或关闭的问卷不能重新配置。");
        // Unhooks the previous options so that stale objects no longer clear selections or refresh
        // state here.
        if (Options != null)
            foreach (SurveyOption option in Options) option.PropertyChanged -= OnDiagnosticOptionChanged;
        IssueGroups.Clear(); AdditionalOptions.Clear();
        selectedOption = null; selectedPrice = null; otherText = string.Empty; Result = false;
        Kind = kind; Source = source ?? string.Empty;
        Options = new ObservableCollection<SurveyOption>(); PriceOptions = new ObservableCollection<SurveyOption>();
        if (kind == SurveyKind.NotStarted)
        {
        Question = LanguageHelper.GetResourceValue("SurveyNotStartedQuestion");
        // There are sixteen issue options in four groups. The codes are what the report sends; the
        // keys only pick the localized text.
        IssueGroups.Add(new SurveyOptionGroup("SurveyAGroupStartup", new SurveyOption("startup_unresponsive", "SurveyAStartupUnresponsive"),
            new SurveyOption("content_not_loaded", "SurveyAContentNotLoaded"), new SurveyOption("download_failed", "SurveyADownloadFailed"),
            new SurveyOption("performance_lag", "SurveyAPerformanceLag")));
        IssueGroups.Add(new SurveyOptionGroup("SurveyAGroupArrange", new SurveyOption("arrange_entry_not_found", "SurveyAArrangeEntry"),
            new SurveyOption("arrange_apply_failed", "SurveyAArrangeApply"), new SurveyOption("icons_displaced", "SurveyAIconsDisplaced"),
            new SurveyOption("arrange_operation_failed", "SurveyAArrangeOperation")));
        IssueGroups.Add(new SurveyOptionGroup("SurveyAGroupWallpaper", new SurveyOption("dynamic_black_or_paused", "SurveyADynamicPlayback"),
            new SurveyOption("preview_restore_failed", "SurveyAPreviewRestore"), new SurveyOption("widget_not_visible", "SurveyAWidgetNotVisible"),
            new SurveyOption("display_layout_wrong", "SurveyADisplayLayout")));
        IssueGroups.Add(new SurveyOptionGroup("SurveyAGroupExperience", new SurveyOption("feature_not_found", "SurveyAFeatureNotFound"),
            new SurveyOption("dont_know_how", "SurveyAHowTo"), new SurveyOption("language_not_understood", "SurveyALanguage"),
            new SurveyOption("paywall_before_trying", "SurveyAPaywall")));
        AdditionalOptions.Add(new SurveyOption("no_problem", "SurveyANoProblem")); AdditionalOptions.Add(new SurveyOption("other", "SurveyAOther", null, true));
        // This flat list drives selection, exclusivity and reporting. It holds the groups' options
        // in order, then "no_problem" and "other", 18 options in all.
        Options = new ObservableCollection<SurveyOption>(IssueGroups.SelectMany(group => group.Options).Concat(AdditionalOptions));
        // The list is left empty, so ShowPriceOptions is false and no price can be chosen for this
        // kind.
        PriceOptions = new ObservableCollection<SurveyOption>();
        }
        foreach (SurveyOption option in Options) option.PropertyChanged += OnDiagnosticOptionChanged;
        // These properties have private setters without notification or are computed, so views
        // learn of the new configuration only through these explicit change events.
        foreach (string property in new[] { nameof(Kind), nameof(Source), nameof(Question), nameof(Options), nameof(PriceOptions),
            nameof(WindowWidth), nameof(OtherTextLimit), nameof(OtherInputHeight), nameof(OtherTextCount), nameof(Subtitle), nameof(OtherPlaceholder), nameof(ShowPriceOptions), nameof(OtherText), nameof(SelectedOptionCodes) }) RaisePropertyChanged(property);
        RefreshSubmitState();
    }

    public SurveyKind Kind { get; private set; }
    public string Source { get; private set; }
    public string Question { get; private set; }
    public ObservableCollection<SurveyOption> Options { get; private set; }
    public ObservableCollection<SurveyOption> PriceOptions { get; private set; }
    public bool ShowPriceOptions => PriceOptions.Count > 0;
    public string OtherText
    {
        get => otherText;
        set
        {
            string normalized = value ?? string.Empty;
            // Overlong input is cut to the limit. For example, a 250-character paste keeps its
            // first 200 characters and the count shows "200/200".
            if (normalized.Length > OtherTextLimit) normalized = normalized.Substring(0, OtherTextLimit);
            Set(nameof(OtherText), ref otherText, normalized);
            RaisePropertyChanged(nameof(OtherTextCount));
            RefreshSubmitState();
        }
    }
    /// <summary>
    /// Submitting needs at least one selected option or some non-blank other text, and it is
    /// allowed only once.
    /// </summary>
    public bool CanSubmit => !isSubmitted && (Options.Any(option => option.IsSelected) || !string.IsNullOrWhiteSpace(OtherText));
    public string[] SelectedOptionCodes => Options.Where(option => option.IsSelected).Select(option => option.Code).ToArray();

    private void OnDiagnosticOptionChanged(object sender, PropertyChangedEventArgs args)
    {
        if (args.PropertyName != nameof(SurveyOption.IsSelected)) return;
        SurveyOption option = (SurveyOption)sender;
        // Only a newly selected option clears others. Picking "no_problem" unchecks every other
        // option, and picking any other option unchecks "no_problem". Those changes come back here
        // with IsSelected false and only refresh state.
        if (option.IsSelected)
            foreach (SurveyOption item in Options.Where(item => item != option))
                if (option.Code == "no_problem" || item.Code == "no_problem") item.IsSelected = false;
        RefreshSubmitState();
    }

    private void RefreshSubmitState()
    {
        RaisePropertyChanged(nameof(CanSubmit));
        SubmitCommand?.RaiseCanExecuteChanged();
    }

    public bool IsSubmitted
    {
        get => isSubmitted;
        // Refreshing here disables Submit as soon as the survey is sent.
        private set { Set(nameof(IsSubmitted), ref isSubmitted, value); RefreshSubmitState(); }
    }
    public bool Result { get; set; }
    public Action CloseAction { get; set; }
    public ICommand SelectOptionCommand { get; }
    public ICommand SelectPriceCommand { get; }
    public RelayCommand SubmitCommand { get; }
    public ICommand SkipCommand { get; }
    public ICommand CloseCommand { get; }
    public ICommand FinishCommand { get; }

    public void OnDialogClosed()
    {
        // A dialog closed any other way counts as a skip, unless a result was already reported.
        if (!isReported) Report("skip");
    }

    private void SelectOption(SurveyOption option)
    {
        if (option == null || isSubmitted) return;
        if (!Options.Contains(option)) return;
        // This only toggles the option; the exclusivity rule then runs through the option's change
        // event.
        option.IsSelected = !option.IsSelected;
    }
    private void SelectPrice(SurveyOption option)
    {
        if (option == null || isSubmitted) return;
        bool alreadySelected = selectedPrice == option;
        // Prices are single choice. Clicking the selected price clears all of them, and clicking
        // any other selects just that one.
        foreach (SurveyOption price in PriceOptions) price.IsSelected = !alreadySelected && price == option;
        selectedPrice = alreadySelected ? null : option;
    }
    private void Submit()
    {
        if (!CanSubmit) return;
        // The result is reported before the survey is marked submitted. The dialog stays open
        // until FinishCommand closes it.
        Report("submit"); Result = true; IsSubmitted = true;
    }
    private void Skip()
    {
        if (!isReported) Report("skip");
        CloseAction?.Invoke();
    }
    private void Report(string result)
    {
        // Sends the open event now if it has not gone out yet, so it comes before the result.
        ReportOpened();
        isReported = true;
        // The selected codes, the price code and the trimmed other text are sent only with
        // "submit". A skip sends null for all three, and any kind other than NotStarted is
        // labelled "not_paid".
        SDTrackHelper.ReportSurvey(surveySessionId, Kind == SurveyKind.NotStarted ? "not_started" : "not_paid", Source, result,
            result == "submit" ? SelectedOptionCodes : null, result == "submit" ? selectedPrice?.Code : null, result == "submit" ? OtherText?.Trim() : null);
    }
}
