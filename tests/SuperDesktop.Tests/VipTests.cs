using SuperDesktop.ViewModels;
using Xunit;

namespace SuperDesktop.Tests
{
    public class VipTests
    {
        [Fact]
        public void AccountPanelShowsTheStandInUserSignedOutAndNotVip()
        {
            var vm = new UserInfoControlViewModel();

            Assert.False(vm.IsLogin);
            Assert.False(vm.IsVip);
        }
    }
}
