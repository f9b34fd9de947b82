/*
 * Code-behind for one sticky note that edits the NoteViewModel set as its DataContext and persists
 * the shared App.Config.Notes collection. Drag handlers move or resize the note, and buttons add,
 * delete or fold notes. Typing is debounced by a timer, so the config is saved once after a pause
 * in typing, or at once when the text box loses focus. Most paths refresh
 * ConfigBackup.Instance.NotesBackup from App.Config.Notes before any save.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Threading;
using SuperDesktop.Helpers;
using SuperDesktop.Models;
using SuperDesktop.ViewModels;

namespace SuperDesktop.Views
{
    public sealed partial class NoteView : UserControl
    {
        private readonly DispatcherTimer saveTimer;

        private NoteViewModel ViewModel => (NoteViewModel)DataContext;

        public NoteView()
        {
            InitializeComponent();
            // Each keystroke restarts this 800 ms countdown, so a note typed continuously is saved
            // once, 800 ms after the last change.
            saveTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(800) };
            saveTimer.Tick += (_, _) =>
            {
                // Stopped first so the tick fires once per burst of edits instead of repeating
                // every 800 ms.
                saveTimer.Stop();
                SaveNotesConfig();
            };
        }

        private void ResizeView(object sender, DragDeltaEventArgs e)
        {
            ViewModel.ResizeView(sender, e);
            // During a drag only the backup is refreshed; the actual save waits for SaveLayout
            // when the drag completes.
            ConfigBackup.Instance.NotesBackup = App.Config.Notes;
        }

        private void SaveLayout(object sender, DragCompletedEventArgs e)
        {
            SaveNotesConfig();
        }

        private void MoveView(object sender, DragDeltaEventArgs e)
        {
            ViewModel.MoveView(sender, e);
            ConfigBackup.Instance.NotesBackup = App.Config.Notes;
        }

        private void AddNewNote(object sender, RoutedEventArgs e)
        {
            GeneralHelper.ReportButtonClickEvent("便签", "添加便签");
            App.Config.Notes.Add(new NoteViewModel { Note = LanguageHelper.GetResourceValue("NewNote") });
            SaveNotesConfig();
        }

        private void DeleteNote(object sender, RoutedEventArgs e)
        {
            GeneralHelper.ReportButtonClickEvent("便签", "删除便签");
            App.Config.Notes.Remove(ViewModel);
            SaveNotesConfig();
        }

        private void ToggleIsFold(object sender, RoutedEventArgs e)
        {
            ViewModel.IsFold = !ViewModel.IsFold;
            if (ViewModel.IsFold)
            {
                ViewModel.UnfoldHeight = ViewModel.Height;
                // Folding shrinks the note by the text box's rendered height: a 300-high note with
                // a 240-high text box becomes 60. Unfolding restores the stored UnfoldHeight.
                ViewModel.Height -= textBox.ActualHeight;
            }
            else
                ViewModel.Height = ViewModel.UnfoldHeight;
            SaveNotesConfig();
        }

        private void NoteTextChanged(object sender, TextChangedEventArgs e)
        {
            // Ignores text changes raised before the control has finished loading.
            if (!IsLoaded) return;
            ConfigBackup.Instance.NotesBackup = App.Config.Notes;
            saveTimer.Stop();
            saveTimer.Start();
        }

        private void NoteTextLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Cancels the pending debounce so leaving the box saves immediately, and the timer
            // does not save a second time.
            saveTimer.Stop();
            SaveNotesConfig();
        }

        private static void SaveNotesConfig()
        {
            ConfigBackup.Instance.NotesBackup = App.Config.Notes;
            Program.CurrentApp?.publicSaveConfig();
        }
    }
}
