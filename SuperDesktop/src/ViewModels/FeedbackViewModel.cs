/*
 * Backs a feedback form whose text and phone fields are checked through their data annotation
 * attributes by the IDataErrorInfo indexer, which records each failing property's messages in
 * ErrorDictionary. FeedbackCommand runs OnFeedback, which submits only when that dictionary is
 * empty, both fields are filled and a day has passed since the last recorded submission. A
 * successful send reports the rating, text and phone in one click event, stamps the time into the
 * config and its backup, shows a toast and invokes ClearAction so the view can reset.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using Netpower.Models.App;
using SuperDesktop.Helpers;
using SuperDesktop.Models;

namespace SuperDesktop.ViewModels
{
    public partial class FeedbackViewModel : ViewModelBase, IDataErrorInfo
    {
        public FeedbackViewModel()
        {
            FeedbackCommand = new RelayCommand(OnFeedback);
        }

        private List<string> _needToValidate = new List<string>();
        /// <summary>
        /// Stays true until the first edit of either text field, so the indexer reports no errors
        /// on a freshly opened, empty form.
        /// </summary>
        private bool _firstInitialize = true;

        private string envaluation = string.Empty;
        /// <summary>
        /// Maps a property name to its newline-joined error messages; the indexer adds and removes
        /// entries, and IsValidated treats an empty dictionary as valid.
        /// </summary>
        public Dictionary<string, string> ErrorDictionary = new Dictionary<string, string>();

        public ICommand FeedbackCommand { get; }

        public bool IsValidated()
        {
            var isValidated = ErrorDictionary.Count == 0;
            return isValidated;
        }

        private void OnFeedback()
        {
            Validate();
            if (!IsValidated())
            {
                return;
            }
            // Empty fields are refused here as well, even when ErrorDictionary holds no entry for
            // them.
            if (string.IsNullOrEmpty(FeedbackContent) || string.IsNullOrEmpty(PhoneNumber))
            {
                return;
            }

            if (!string.IsNullOrEmpty(App.Config.FeedbackTimeRecord.ToString()) ||
                App.Config.FeedbackTimeRecord != DateTime.MinValue)
            {
                // One-day cooldown: with the last submission at 10:00 on one day, AddDays(1) gives
                // 10:00 the next day, so a click at 09:59 then only shows the wait toast and sends
                // nothing.
                if (App.Config.FeedbackTimeRecord.AddDays(1) > DateTime.Now)
                {
                    Program.CurrentApp.ShowToastWindow(LanguageHelper.GetResourceValue("L_Ui_PleaseWaitBeforeSubmittingAgain"), 3);
                    return;
                }
            }

            // The first checked option wins; if none is checked, the rating keeps whatever the
            // field already holds.
            if (IsBestChecked)
            {
                envaluation = "非常满意";
            }
            else if (IsGeneralChecked)
            {
                envaluation = "一般";
            }
            else if (IsWorstChecked)
            {
                envaluation = "体验很差";
            }

            var content = GeneralHelper.ReportButtonClick();
            var contentEx = content.AddParameter("Location", "反馈建议");
            contentEx = contentEx.AddParameter("Rate", envaluation);
            contentEx = contentEx.AddParameter("FeedContent", FeedbackContent);
            contentEx = contentEx.AddParameter("Phone", PhoneNumber);
            contentEx.Send();

            // The time is recorded only after Send returns, and it is mirrored into the backup so
            // both hold the same cooldown start.
            App.Config.FeedbackTimeRecord = DateTime.Now;
            ConfigBackup.Instance.FeedbackTimeRecordBackup = App.Config.FeedbackTimeRecord;
            Program.CurrentApp.ShowToastWindow(LanguageHelper.GetResourceValue("L_Ui_SubmittedSuccessfully2"), 3);
            ClearAction?.Invoke();
        }

        public string Error => null;

        public string this[string columnName]
        {
            get
            {
                // No error is returned until the user has edited a field, so bindings do not mark
                // the empty form as invalid.
                if (FirstInitialize) return string.Empty;
                var context = new ValidationContext(this, null, null) { MemberName = columnName };
                var results = new List<ValidationResult>();
                // Reads the property by reflection, so columnName must name a public property of
                // this class, or GetProperty returns null and GetValue throws.
                var propertyValue = this.GetType().GetProperty(columnName).GetValue(this, null);
                Validator.TryValidateProperty(propertyValue, context, results);
                if (results.Count > 0)
                {
                    // Messages from all of the property's attributes are joined; an empty
                    // PhoneNumber fails only Required, so it yields the PhoneRequired message, and
                    // the entry stays until a later check passes.
                    ErrorDictionary[columnName] = string.Join(Environment.NewLine, results.Select(r => r.ErrorMessage).ToArray());
                    return ErrorDictionary[columnName];
                }
                else
                {
                    if (ErrorDictionary.ContainsKey(columnName))
                        ErrorDictionary.Remove(columnName);
                    return string.Empty;
                }
            }
        }

        [Required(ErrorMessageResourceType = typeof(LocalizedValidationMessages), ErrorMessageResourceName = "FeedbackRequired")]
        public string FeedbackContent
        {
            get => _feedbackContent;
            set
            {
                Set(() => FeedbackContent, ref _feedbackContent, value);
                FirstInitialize = false;
            }
        }

        public bool IsBestChecked
        {
            get => _isBestChecked;
            set => Set(() => IsBestChecked, ref _isBestChecked, value);
        }

        public bool IsGeneralChecked
        {
            get => _isGeneralChecked;
            set => Set(() => IsGeneralChecked, ref _isGeneralChecked, value);
        }

        public bool IsWorstChecked
        {
            get => _isWorstChecked;
            set => Set(() => IsWorstChecked, ref _isWorstChecked, value);
        }

        [Required(ErrorMessageResourceType = typeof(LocalizedValidationMessages), ErrorMessageResourceName = "PhoneRequired")]
        [RegularExpression(@"^1[3456789]\d{9}$", ErrorMessageResourceType = typeof(LocalizedValidationMessages), ErrorMessageResourceName = "PhoneInvalid")]
        public string PhoneNumber
        {
            get => _phoneNumber;
            set
            {
                // Assigned directly rather than through Set, so the change event is raised even
                // when the value is unchanged.
                _phoneNumber = value;
                RaisePropertyChanged(nameof(PhoneNumber));
                FirstInitialize = false;
            }
        }

        public bool FirstInitialize
        {
            get => _firstInitialize;
            set
            {
                _firstInitialize = value;
                RaisePropertyChanged(nameof(FirstInitialize));
            }
        }

        private string _feedbackContent;
        private string _phoneNumber;
        private bool _isBestChecked = true;
        private bool _isGeneralChecked;
        private bool _isWorstChecked;

        public Action ClearAction { get; set; }
    }
}
