using System.Windows.Media.Imaging;
using SuperDesktop.Mvvm;

namespace SuperDesktop.Models
{
    /// <summary>
    /// A made-up member shown in the VIP window's member list (names and avatars from FakeUser).
    /// </summary>
    public class FakeVipUser : ViewModelBase
    {
        public string Name { get; set; }

        public BitmapImage Avatar { get; set; }

        /// <summary>
        /// How long ago the purchase is shown as; a timer counts it up and wraps 59 to 1.
        /// </summary>
        public int BuyTime { get; set; }
    }
}
