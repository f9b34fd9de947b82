/*
 * Backs a tip about new wallpapers. It exposes NewCount for binding and a command that opens the
 * home view. The command then invokes two optional callbacks assigned by the owner: one for the
 * category change and one for closing the tip.
 */
using System;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;

namespace SuperDesktop.ViewModels
{
    public class WallPaperTipViewModel : ViewModelBase
    {
        public System.Action ManualSelectedCategoryChanged;

        private int _newCount;
        public System.Action CloseCommand;

        public WallPaperTipViewModel()
        {
            OpenNewestCommand = new RelayCommand(OpenNewest);
        }

        private void OpenNewest()
        {
            // The home view is shown before the category callback runs, and the tip is closed
            // last. Either callback may be left unset.
            Program.CurrentApp.ShowHomeView();
            ManualSelectedCategoryChanged?.Invoke();
            CloseCommand?.Invoke();
        }

        public int NewCount
        {
            get { return _newCount; }
            // The setter raises the change notification on every assignment, even when the value
            // is the same.
            set
            {
                _newCount = value;
                RaisePropertyChanged(nameof(NewCount));
            }
        }

        public RelayCommand OpenNewestCommand { get; set; }
    }
}
