/*
 * Backs a complaint form whose three text fields are checked with data-annotation attributes and
 * reported to WPF through IDataErrorInfo. The indexer validates one property at a time and records
 * or removes its message in ErrorDictionary, which IsValidated reads. Commit forces every
 * annotated property to be re-validated, and only if no errors remain does it post the form with
 * account and build details. It then shows a result tip for two seconds and clears the fields.
 * FirstInitialize keeps errors hidden until the user has edited a field or pressed commit.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading.Tasks;
using Netpower.AppBase;
using SuperDesktop.Helpers;
using SuperDesktop.Models;
using SuperDesktop.Views;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Windows.Input;
using SuperDesktop.Mvvm;

namespace SuperDesktop.ViewModels;

public class ComplaintViewModel : ViewModelBase, IDataErrorInfo
{
    public string this[string columnName]
    {
        get
        {
            // Until the first edit or commit, every field reports no error and ErrorDictionary is
            // left untouched.
            if (FirstInitialize) return string.Empty;
            ValidationContext context = new ValidationContext(this, null, null) { MemberName = columnName };
            List<ValidationResult> results = new List<ValidationResult>();
            // columnName must name a public property of this type; otherwise GetProperty returns
            // null and the GetValue call throws.
            Validator.TryValidateProperty(GetType().GetProperty(columnName).GetValue(this, null), context,
                results);

            if (results.Count > 0)
            {
                // Several failing attributes are joined one per line, for example both the
                // required and the pattern message.
                ErrorDictionary[columnName] = string.Join(Environment.NewLine, results.Select(r => r.ErrorMessage).ToArray());
                return ErrorDictionary[columnName];
            }

            // A property that now passes loses its entry, so ErrorDictionary always holds only the
            // properties that failed when last queried.
            if (ErrorDictionary.ContainsKey(columnName)) ErrorDictionary.Remove(columnName);
            return string.Empty;

        }
    }

    /// <summary>
    /// Null means there is no object-level error; all errors are reported per property through the
    /// indexer.
    /// </summary>
    public string Error => null;

    /// <summary>
    /// Filled only through the indexer, keyed by property name.
    /// </summary>
    public Dictionary<string,string> ErrorDictionary=new Dictionary<string, string>();
    private string _productName="超级桌面";
    public string ProductName
    {
        get
        {
            return _productName="超级桌面";
        }
        set
        {
            _productName = value;
            RaisePropertyChanged("ProductName");
        }
    }

    [Required(ErrorMessageResourceType = typeof(LocalizedValidationMessages), ErrorMessageResourceName = nameof(LocalizedValidationMessages.ComplaintRequired))]
    public string Suggestion
    {
        get => _suggestion;
        set
        {
            _suggestion = value;
            RaisePropertyChanged("Suggestion");
            // Any edit, including setting null in ClearData, switches validation on for every
            // field.
            FirstInitialize = false;
        }
    }
    /// <summary>
    /// Accepts 11 digits starting with 1 and then a digit from 3 to 9, for example 13800000000.
    /// </summary>
    [Required(ErrorMessageResourceType = typeof(LocalizedValidationMessages), ErrorMessageResourceName = nameof(LocalizedValidationMessages.PhoneRequired))]
    [RegularExpression("^1[3456789]\\d{9}$", ErrorMessageResourceType = typeof(LocalizedValidationMessages), ErrorMessageResourceName = nameof(LocalizedValidationMessages.PhoneInvalid))]
    public string PhoneNumber
    {
        get => _phoneNumber;
        set
        {
            _phoneNumber = value;
            RaisePropertyChanged("PhoneNumber");
            FirstInitialize = false;
        }
    }

    /// <summary>
    /// Requires at least 10 characters.
    /// </summary>
    [Required(ErrorMessageResourceType = typeof(LocalizedValidationMessages), ErrorMessageResourceName = nameof(LocalizedValidationMessages.OrderRequired))]
    [MinLength(10, ErrorMessageResourceType = typeof(LocalizedValidationMessages), ErrorMessageResourceName = nameof(LocalizedValidationMessages.OrderInvalid))]
    public string OrderNo
    {
        get => _orderNo;
        set
        {
            _orderNo = value;
            RaisePropertyChanged("OrderNo");
            FirstInitialize = false;
        }
    }

    #region props

    public ICommand CommitCommand { get; set; }
    public Action<bool> ClearAction { get; set; }
    private List<string> _needToValidate = new List<string>();

    private string _suggestion;
    private string _phoneNumber;
    private string _orderNo;
    #endregion

    #region initialize
    public ComplaintViewModel()
    {
        CommitCommand = new RelayCommand(Commit);
    }
    #endregion

    #region methods

    /// <summary>
    /// Collects every public instance property that carries a ValidationAttribute and raises
    /// PropertyChanged for each, so bound views re-query the indexer and refresh ErrorDictionary.
    /// </summary>
    public void Validate()
    {
        _needToValidate.Clear();
        var validateProperties =
            from p in GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance)
            where Attribute.IsDefined(p, typeof(ValidationAttribute), true)
            select p;
        _needToValidate.AddRange(validateProperties.ToList().Select(t=>t.Name));
        _needToValidate?.ForEach(RaisePropertyChanged);
    }
    /// <summary>
    /// Correct only after the indexer has been queried for each annotated property, which Validate
    /// prompts.
    /// </summary>
    public bool IsValidated()
    {
        return ErrorDictionary.Count == 0;
    }

    private async void Commit()
    {
        // Must come before Validate; otherwise the indexer would return no errors and an empty
        // form could be sent.
        FirstInitialize = false;
        Validate();
        if (!IsValidated()) return;
        #region
        Dictionary<string, string> dic = new Dictionary<string, string>
        {
            {"appBundle","windows.torlavex.superdesktop" },
            { "phoneNo",PhoneNumber},
            { "orderNo",OrderNo},
            { "userId",AppManager.Current.Account.User.Id},
            { "reasons",$"{Suggestion}\r\n版本号:{Assembly.GetExecutingAssembly().GetName().Version?.ToString(3)}\r\n渠道:{App.Config.DataServicesPlatform}"},
            { "systemType","windows"},
            { "appName",ProductName}
        };
        #endregion
        bool result = await ComplaintHelper.ComplaintAsync(dic, null, "POST");
        TipViewModel = new TipViewModel()
        {
            Content = result ? LanguageHelper.GetResourceValue("L_Ui_SubmittedSuccessfully") : LanguageHelper.GetResourceValue("L_Ui_SubmissionFailed"),
            Success = result
        };
        // The tip shows for 2000 ms whether the post succeeded or failed, and the fields are
        // cleared in both cases.
        ShowTip = true;
        await Task.Delay(2000);
        ShowTip = false;
        ClearData();
        ClearAction?.Invoke(true);
    }

    private void ClearData()
    {
        Suggestion = null;
        PhoneNumber = null;
        OrderNo = null;
    }
    #endregion

    private bool _firstInitialize = true;

    public bool FirstInitialize
    {
        get => _firstInitialize;
        set
        {
            _firstInitialize = value;
            RaisePropertyChanged("FirstInitialize");
        }
    }

    private bool _showTip=false;

    private TipViewModel _tipViewModel;

    public bool ShowTip
    {
        get => _showTip;
        set
        {
            _showTip = value;
            RaisePropertyChanged("ShowTip");
        }
    }

    public TipViewModel TipViewModel
    {
        get => _tipViewModel;
        set
        {
            _tipViewModel = value;
            RaisePropertyChanged("TipViewModel");
        }
    }
}
