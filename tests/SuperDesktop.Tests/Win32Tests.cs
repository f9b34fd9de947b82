using Windows.Win32.Foundation;
using Xunit;

namespace SuperDesktop.Tests
{
    public class Win32Tests
    {
        // LayerHelper tests a found window against HWND.Null before walking the desktop windows.
        [Fact]
        public void HwndEqualityComparesTheHandleValue()
        {
            Assert.True(new HWND(0) == HWND.Null);
            Assert.True(new HWND(42) != HWND.Null);
            Assert.Equal((HWND)(nint)42, new HWND(42));
        }
    }
}
