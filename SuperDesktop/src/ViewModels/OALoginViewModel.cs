/*
 * Drives a login panel through bindable flags for visibility, loading and refresh, plus the login
 * address. Showing the panel calls Refresh, and CancelCommand hides it by setting Visible to
 * false.
 */
using Newtonsoft.Json.Linq;
using SuperDesktop.Helpers;
using SuperDesktop.Mvvm;
using System.Windows;
using ViewModelBase = SuperDesktop.Mvvm.ViewModelBase;

namespace SuperDesktop.ViewModels
{
    public sealed class OALoginViewModel : ViewModelBase
    {


        private bool visible;

        private string loginUrl;

        private bool loading;

        private bool canRefresh;


        public bool Visible
        {
            get => visible;
            set
            {
                // Because of the equality check, setting true twice calls Refresh only once, and
                // hiding the panel never calls it.
                if (visible == value) return;
                Set(() => Visible, ref visible, value);
                if (value) Refresh();
            }
        }

        public string LoginUrl
        {
            get => loginUrl;
            set => Set(() => LoginUrl, ref loginUrl, value);
        }

        public bool Loading
        {
            get => loading;
            set => Set(() => Loading, ref loading, value);
        }

        public bool CanRefresh
        {
            get => canRefresh;
            set => Set(() => CanRefresh, ref canRefresh, value);
        }

        public RelayCommand CancelCommand { get; }

        public RelayCommand RefreshCommand { get; }


        public OALoginViewModel()
        {
            // Goes through the property setter, so bindings see the change.
            CancelCommand = new RelayCommand(() => Visible = false);
            RefreshCommand = new RelayCommand(Refresh);
        }
        private void Refresh()
        {
        }
        private string ticketInfo;
    }
}
