/*
 * Keeps a bindable note text that raises change notifications through Set, and sets its page name
 * when constructed.
 */
using GalaSoft.MvvmLight;

namespace SuperDesktop.ViewModels
{
    public sealed class NoteViewModel : SkinViewModelBase
    {


        private string _note;

        public string Note
        {
            get => _note;
            set => Set(() => Note, ref _note, value);
        }


        public NoteViewModel()
        {
            PageName = "便签";
        }



    }
}
