// Stands in for the maker's account and sign-in service (Netpower.AppBase.Account and the 360 task
// calls on it): a plain stand-in. It records which sign-in kind the program registers and uses,
// but no login succeeds: the user stays signed out and not VIP, a trial code is refused and task lists are empty.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using Netpower.Models.App;
using Netpower.Qh360Sdk.Models;

namespace Netpower.AppBase.Account
{
    public class AccountManager
    {
        private readonly HashSet<string> registered = new HashSet<string>();

#pragma warning disable CS0067 // no login succeeds, so the user never changes
        public event EventHandler<UserChangingEventArgs> UserChanging;
#pragma warning restore CS0067

        public User User { get; } = new User();
        public bool IsLogin => false;
        /// <summary>The sign-in kind in use.</summary>
        public string CurrentAccountKind { get; private set; }
        public bool VipTrialEnabled { get; private set; }
        public bool UsingDeviceVipInfo { get; private set; } = true;

        internal void Register(string kind) => registered.Add(kind);
        internal void Use(string kind) => CurrentAccountKind = kind;
        internal void EnableDeviceVipInfo(bool enabled) => UsingDeviceVipInfo = enabled;

        public void EnabledVipTrial() => VipTrialEnabled = true;
        public Task<bool> LoginAsync(Window owner = null) => Task.FromResult(false);
        public Task<bool> LoginOrRegisterAsync() => Task.FromResult(false);
        public Task<bool> TryAutoLoginAsync() => Task.FromResult(false);
        public Task LogoutAsync() => Task.CompletedTask;
        public Task<bool> UpdateUserAsync() => Task.FromResult(false);
        public Task<bool> UseVipTrialCodeAsync(string code) => Task.FromResult(false);
        public void ShowUserWindow(Window owner) { }
        public void OpenMyOrdersWindow(Window owner, object topView) { }
        public Task<List<Qh360SdkTask>> Qh360GetTaskListAsync(int count) => Task.FromResult(new List<Qh360SdkTask>());
        public Task<List<Qh360SdkTaskCenter>> Qh360GetTastCenterListAsync(int count) => Task.FromResult(new List<Qh360SdkTaskCenter>());
        /// <summary>No 360 task order is made: null.</summary>
        public Task<Qh360TaskOrder> Qh360GetTaskOrderAsync(Qh360TaskOrder order) => Task.FromResult<Qh360TaskOrder>(null);
        /// <summary>No 360 task is ever done: false.</summary>
        public Task<bool> Qh360TaskOrderStatusAsync(Qh360TaskOrderStatusQuery query) => Task.FromResult(false);
    }

    public class WxQrcodeLoginConfig { public bool OpenIdAndUnionId_DualLoginEnabled { get; set; } }

    public class WxAliAccountOptions { public WxQrcodeLoginConfig WxConfig { get; set; } }

    public static class NetpowerDeviceAccountEx
    {
        public static void RegisterNetpowerDeviceAccount(this AccountManager account) => account.Register("NetpowerDevice");
        public static void UseNetpowerDeviceAccount(this AccountManager account) => account.Use("NetpowerDevice");
        public static void EnableUsingNetpowerDeviceVipInfo(this AccountManager account, bool enabled) => account.EnableDeviceVipInfo(enabled);
        public static Task<bool> TryAutoLoginWithCacheOrNetpowerDeviceAsync(this AccountManager account) => Task.FromResult(false);
        /// <summary>The device user is never fetched: a signed-out user without id.</summary>
        public static Task<User> GetNetpowerDeviceUserInfoAsync(this AccountManager account) => Task.FromResult(new User());
    }

    public static class WxAliAccountEx
    {
        public static void RegisterWxAliAccount(this AccountManager account, Action<WxAliAccountOptions> configure = null)
        {
            configure?.Invoke(new WxAliAccountOptions());
            account.Register("WxAli");
        }
        public static void UseWxAliAccount(this AccountManager account) => account.Use("WxAli");
    }

    public static class WxOfficialAccountEx
    {
        public static void RegisterWxOfficialAccount(this AccountManager account) => account.Register("WxOfficial");
        public static void UseWxOfficialAccount(this AccountManager account) => account.Use("WxOfficial");
    }

    public static class MicrosoftAccountEx
    {
        public static void RegisterMicrosoftAccount(this AccountManager account) => account.Register("Microsoft");
        public static void UseMicrosoftAccount(this AccountManager account) => account.Use("Microsoft");
        public static Task<bool> TryAutoLoginWithMicrosoftAsync(this AccountManager account) => Task.FromResult(false);
    }

    public static class EvritraEx
    {
        public static void UseEvritraAccount(this AccountManager account) => account.Use("Evritra");
    }

    public static class EvritraDeviceEx
    {
        public static void UseEvritraDeviceAccount(this AccountManager account) => account.Use("EvritraDevice");
        public static Task<bool> TryAutoLoginWithCacheOrEvritraDeviceAsync(this AccountManager account) => Task.FromResult(false);
        public static Task<User> GetEvritraDeviceUserInfoAsync(this AccountManager account) => Task.FromResult(new User());
    }

    public static class OrderEx
    {
        public static void OpenMyOrdersWindow(AccountManager account, Window owner, object topView) => account.OpenMyOrdersWindow(owner, topView);
    }

    public static class AboutEx
    {
        public static void OpenAboutWindowV2(this AccountManager account, Window owner) { }
    }
}

namespace Netpower.AppBase
{
    using Netpower.AppBase.Account;

    public static class AccountManagerEx
    {
        public static Task<bool> TryLoginAsync(this AccountManager account) => account.TryAutoLoginAsync();
    }
}
