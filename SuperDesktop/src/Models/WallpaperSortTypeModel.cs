/*
 * Bindable model for one wallpaper sort option, built on the project's own ViewModelBase: a
 * display text, an image path and the sort type.
 */
using SuperDesktop.Enums;
using SuperDesktop.Mvvm;

namespace SuperDesktop.Models
{
    public class WallpaperSortTypeModel : ViewModelBase
    {
        /// <summary>
        /// 排序名称
        /// </summary>
        private string _sortDesc;

        /// <summary>
        /// 排序名称
        /// </summary>
        public string SortDesc
        {
            get { return _sortDesc; }
            set
            {
                _sortDesc = value;
                // Each setter raises PropertyChanged even when the new value equals the old one,
                // so bound views refresh on every assignment.
                RaisePropertyChanged("SortDesc");
            }
        }

        /// <summary>
        /// 图片路径
        /// </summary>
        private string _imgPath;

        /// <summary>
        /// 图片路径
        /// </summary>
        public string ImgPath
        {
            get { return _imgPath; }
            set
            {
                _imgPath = value;
                // Property names are passed as string literals, so renaming a property means
                // updating the string too, or its bindings stop refreshing.
                RaisePropertyChanged("ImgPath");
            }
        }

        /// <summary>
        /// 排序类型
        /// </summary>
        private WallpaperSortType _sortType;

        /// <summary>
        /// 排序类型
        /// </summary>
        public WallpaperSortType SortType
        {
            get { return _sortType; }
            set
            {
                _sortType = value;
                RaisePropertyChanged("SortType");
            }
        }
    }
}
