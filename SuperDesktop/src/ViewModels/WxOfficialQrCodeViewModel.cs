/*
 * Shows a QR code image for a dialog. When the view fires LoadedCommand, Loaded first runs
 * LoadedAction and then builds QrCodeImg from the Qrcode string, so LoadedAction can still set
 * Qrcode. Only QrCodeImg raises change notification; the other properties are plain
 * auto-properties.
 */
using SuperDesktop.Models;
using System.Windows.Media;
using System.Drawing;
using HandyControl.Tools.Extension;
using SuperDesktop.Mvvm;

namespace SuperDesktop.ViewModels
{
    public class WxOfficialQrCodeViewModel : ViewModelBase
    {
        private ImageSource _qrCodeImg;

        public System.Action LoadedAction;

        public Size QrcodeSize { get; set; }
        public string Qrcode { get; set; }

        public ImageSource QrCodeImg
        {
            get
            {
                return _qrCodeImg;
            }
            set
            {
                _qrCodeImg = value;
                RaisePropertyChanged("QrCodeImg");
            }
        }
        public LoginQrcodeState QrcodeState { get; set; }
        public string Tip { get; set; }
        public string Title { get; set; }
        public RelayCommand LoadedCommand { get; set; }
        public RelayCommand CloseCommand { get; set; }

        public WxOfficialQrCodeViewModel()
        {
            LoadedCommand = new RelayCommand(Loaded);
        }

        void Loaded()
        {
            LoadedAction?.Invoke();

            QrCodeImg = GenerateQRCode(Qrcode);
        }

        /// <summary>
        /// Treats content as an absolute URI and loads the image from it. A null or malformed
        /// string makes the Uri constructor throw, and the catch turns that into null, so no image
        /// is shown.
        /// </summary>
        protected System.Windows.Media.Imaging.BitmapImage GenerateQRCode(string content)
        {
            try
            {
                return new System.Windows.Media.Imaging.BitmapImage(new System.Uri(content));
            }
            catch
            {
                return null;
            }
        }
    }
}
