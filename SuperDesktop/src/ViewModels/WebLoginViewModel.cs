/*
 * Holds state for a web login view: whether it is shown, the page to load (starting at
 * about:blank) and the URL that marks success. All three have private setters, so only this class
 * changes them.
 */
using SuperDesktop.Mvvm;

namespace SuperDesktop.ViewModels;

public sealed class WebLoginViewModel : ViewModelBase
{
    private bool visible;

    public bool Visible
    {
        get => visible;

        private set
        {
            if(visible == value) return;
            this.Set(nameof(Visible), ref visible, value);
        }
    }

    private string loginUrl = "about:blank";
    public string LoginUrl
    {
        get => loginUrl;
        private set => this.Set(nameof(LoginUrl), ref loginUrl, value);
    }

    public string SuccessUrl { get; private set; }

    public RelayCommand CloseCommand { get; }
}
