using System.Collections.Generic;
using Netpower.AppBase;
using Netpower.Models.App;
using SuperDesktop.Helpers;
using SuperDesktop.ViewModels;
using Xunit;

namespace SuperDesktop.Tests
{
    [Collection("AppManager")]
    public class VipTests
    {
        [Fact]
        public void AccountPanelShowsTheStandInUserSignedOutAndNotVip()
        {
            var vm = new UserInfoControlViewModel();

            Assert.False(vm.IsLogin);
            Assert.False(vm.IsVip);

            // Refresh re-reads the account, so the panel must be told that its flags may have changed.
            var raised = new List<string>();
            vm.PropertyChanged += (sender, e) => raised.Add(e.PropertyName);
            vm.RefreshCommand.Execute(null);
            Assert.Contains("IsVip", raised);
            Assert.Contains("HeadImg", raised);
        }

        [Fact]
        public void StartupLoginOnTheWeChatOfficialChannelSwitchesToTheDeviceAccountItRegisters()
        {
            var savedInfo = AppManager.Current.Config.AppInfo;
            try
            {
                AppManager.Current.Config.AppInfo = new AppInfo { Platform = PublishPlatform.WxOfficial };
                GeneralHelper.EnsureStartupLoginAsync().GetAwaiter().GetResult();
                Assert.Equal("NetpowerDevice", AppManager.Current.Account.CurrentAccountKind);
            }
            finally
            {
                AppManager.Current.Config.AppInfo = savedInfo;
            }
        }
    }
}
