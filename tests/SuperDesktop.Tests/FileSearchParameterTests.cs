using Common;
using Newtonsoft.Json;
using Xunit;

namespace SuperDesktop.Tests
{
    public class FileSearchParameterTests
    {
        [Fact]
        public void JsonKeepsNullIsShowApartFromFalse()
        {
            var hidden = JsonConvert.DeserializeObject<FileSearchParameter>(JsonConvert.SerializeObject(new FileSearchParameter { IsShow = false, SearchAutoHide = true }));
            var unset = JsonConvert.DeserializeObject<FileSearchParameter>(JsonConvert.SerializeObject(new FileSearchParameter { IsShow = null, SearchAutoHide = false, IsSetSearchAutoHide = true }));

            Assert.False(hidden.IsShow);
            Assert.True(hidden.SearchAutoHide);
            Assert.Null(unset.IsShow);
            Assert.False(unset.SearchAutoHide);
            Assert.True(unset.IsSetSearchAutoHide);
        }
    }
}
