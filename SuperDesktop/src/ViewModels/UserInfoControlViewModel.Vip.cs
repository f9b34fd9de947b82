using Netpower.AppBase;

namespace SuperDesktop.ViewModels
{
    // The sign-in and VIP state stand apart so they build without the account panel's windows.
    public partial class UserInfoControlViewModel
    {
        public bool IsLogin => AppManager.Current.Account.IsLogin;

        public bool IsVip => AppManager.Current.Account.User.IsVip;
    }
}
