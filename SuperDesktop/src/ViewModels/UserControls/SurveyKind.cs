namespace SuperDesktop.ViewModels.UserControls;

/// <summary>
/// Which survey is shown: to users who never started a trial, or to users who did not pay.
/// </summary>
public enum SurveyKind { NotStarted, NotPaid }
