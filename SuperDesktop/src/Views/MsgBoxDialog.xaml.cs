/*
 * Modal message box with a caption, optional body text, an OK button, an optional Cancel button
 * and an optional "don't prompt again" check box, all bound through dependency properties. Callers
 * set the optional properties and then call ShowDialog(caption, text). While the dialog is open,
 * the other app windows ignore mouse input. The nullable dialog result comes back as a plain bool.
 */
using SuperDesktop.Helpers;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace SuperDesktop.Views
{
    public sealed partial class MsgBoxDialog : Window
    {
        public static readonly DependencyProperty CaptionProperty = DependencyProperty.Register(nameof(Caption), typeof(string), typeof(MsgBoxDialog));
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register(nameof(Text), typeof(string), typeof(MsgBoxDialog));
        /// <summary>
        /// Button text defaults are read from the language resources once, when the class is first
        /// initialized, and all instances share them. Later language changes do not alter them.
        /// </summary>
        public static readonly DependencyProperty OKTextProperty = DependencyProperty.Register(nameof(OKText), typeof(string), typeof(MsgBoxDialog), new PropertyMetadata(LanguageHelper.GetResourceValue("Sure")));
        public static readonly DependencyProperty CancelTextProperty = DependencyProperty.Register(nameof(CancelText), typeof(string), typeof(MsgBoxDialog), new PropertyMetadata(LanguageHelper.GetResourceValue("L_ShowWindow_20")));
        public static readonly DependencyProperty NotPromptAgainTextProperty = DependencyProperty.Register(nameof(NotPromptAgainText), typeof(string), typeof(MsgBoxDialog), new PropertyMetadata(LanguageHelper.GetResourceValue("L_ShowWindow_21")));
        /// <summary>
        /// ShowDialog sets this from whether the text is empty, so callers do not need to set it.
        /// </summary>
        public static readonly DependencyProperty ShowTextProperty = DependencyProperty.Register(nameof(ShowText), typeof(bool), typeof(MsgBoxDialog));
        /// <summary>
        /// Cancel is shown unless a caller turns it off.
        /// </summary>
        public static readonly DependencyProperty ShowCancelProperty = DependencyProperty.Register(nameof(ShowCancel), typeof(bool), typeof(MsgBoxDialog), new PropertyMetadata(true));
        public static readonly DependencyProperty ShowNotPromptAgainProperty = DependencyProperty.Register(nameof(ShowNotPromptAgain), typeof(bool), typeof(MsgBoxDialog));
        /// <summary>
        /// Holds the check box state. Read it after ShowDialog returns.
        /// </summary>
        public static readonly DependencyProperty NotPromptAgainProperty = DependencyProperty.Register(nameof(NotPromptAgain), typeof(bool), typeof(MsgBoxDialog));

        public MsgBoxDialog()
        {
            InitializeComponent();
            WindowHelper.SetAltTabVisible(this, false);
        }

        public string Caption
        {
            get { return (string)GetValue(CaptionProperty); }
            set { SetValue(CaptionProperty, value); }
        }

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public string OKText
        {
            get { return (string)GetValue(OKTextProperty); }
            set { SetValue(OKTextProperty, value); }
        }

        public string CancelText
        {
            get { return (string)GetValue(CancelTextProperty); }
            set { SetValue(CancelTextProperty, value); }
        }

        public string NotPromptAgainText
        {
            get { return (string)GetValue(NotPromptAgainTextProperty); }
            set { SetValue(NotPromptAgainTextProperty, value); }
        }

        public bool ShowText
        {
            get { return (bool)GetValue(ShowTextProperty); }
            set { SetValue(ShowTextProperty, value); }
        }

        public bool ShowCancel
        {
            get { return (bool)GetValue(ShowCancelProperty); }
            set { SetValue(ShowCancelProperty, value); }
        }

        public bool ShowNotPromptAgain
        {
            get { return (bool)GetValue(ShowNotPromptAgainProperty); }
            set { SetValue(ShowNotPromptAgainProperty, value); }
        }

        public bool NotPromptAgain
        {
            get { return (bool)GetValue(NotPromptAgainProperty); }
            set { SetValue(NotPromptAgainProperty, value); }
        }

        private void DragMoveWindow(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        private void ClickOK(object sender, RoutedEventArgs e)
        {
            // On a modal window, setting DialogResult closes the window and becomes ShowDialog's
            // return value.
            DialogResult = true;
        }

        private void ClickCancel(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        public bool ShowDialog(string caption, string text = null)
        {
            // Every other window of the app stops taking hit tests while the dialog is shown.
            foreach (var item in Program.CurrentApp.Windows.OfType<Window>())
            {
                if (item != this) item.IsHitTestVisible = false;
            }

            Caption = caption;
            Text = text;
            // Null or empty text hides the body area.
            ShowText = !string.IsNullOrEmpty(text);
            var result = ShowDialog();

            // Hit testing is turned back on for every window, regardless of its state before the
            // dialog.
            foreach (var item in Program.CurrentApp.Windows.OfType<Window>())
            {
                item.IsHitTestVisible = true;
            }

            // Collects the caption, the texts actually shown, the check box state and the raw
            // result. Optional parts appear only when they were displayed.
            var data = new Dictionary<string, object>
            {
                { "caption",caption}
            };

            if (ShowText) data.Add("text", text);
            if (ShowNotPromptAgain) { data.Add("notpromptagain_text", NotPromptAgainText); data.Add("notpromptagain", NotPromptAgain); }
            data.Add("ok_text", OKText);
            if (ShowCancel) data.Add("cancel_text", CancelText);
            data.Add("result",result);

            // A null dialog result is returned as false.
            if (!result.HasValue) result = false;
            return result.Value;
        }
    }
}
