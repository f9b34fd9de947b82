/*
 * Bindable holder for the hot key list. Replacing HotKeys raises a change notification; adding or
 * removing items is reported by the ObservableCollection itself.
 */
using GalaSoft.MvvmLight;
using System.Collections.ObjectModel;

namespace SuperDesktop.Models
{
    public class SystemInfo : ViewModelBase
    {
        /// <summary>
        /// 热键信息
        /// </summary>
        private ObservableCollection<HotKeyItem> _hotKeys = new ObservableCollection<HotKeyItem>();
        /// <summary>
        /// 热键信息
        /// </summary>
        public ObservableCollection<HotKeyItem> HotKeys
        {
            get => _hotKeys;

            set
            {
                _hotKeys = value;
                RaisePropertyChanged(nameof(HotKeys));
            }
        }
    }
}
