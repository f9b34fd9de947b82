/*
 * Runs the spinner storyboard of a loading indicator only while IsLoading is true and the control
 * is visible. The storyboard resource is fetched on Loaded. Changes to IsLoading, to visibility
 * and the load itself all go through UpdateAnimationState, which starts or stops it.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace SuperDesktop.Views
{
    public sealed partial class LoadingView : UserControl
    {
        /// <summary>
        /// Defaults to true, so a new control spins as soon as it is loaded and visible.
        /// </summary>
        public static readonly DependencyProperty IsLoadingProperty =
            DependencyProperty.Register(nameof(IsLoading), typeof(bool), typeof(LoadingView), new PropertyMetadata(true, OnIsLoadingChanged));

        private Storyboard _spinnerStoryboard;

        public LoadingView()
        {
            InitializeComponent();
            Loaded += OnLoaded;
            IsVisibleChanged += OnIsVisibleChanged;
        }

        public bool IsLoading
        {
            get => (bool)GetValue(IsLoadingProperty);
            set => SetValue(IsLoadingProperty, value);
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            _spinnerStoryboard = (Storyboard)FindResource("SpinnerStoryboard");
            UpdateAnimationState();
        }

        private void OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            UpdateAnimationState();
        }

        private static void OnIsLoadingChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is LoadingView view)
                view.UpdateAnimationState();
        }

        private void UpdateAnimationState()
        {
            // Before Loaded the storyboard has not been fetched, so earlier changes are ignored.
            // OnLoaded then applies the current state.
            if (_spinnerStoryboard == null) return;

            if (IsLoading && IsVisible)
            {
                // Begun as controllable so that the later Stop(this) can halt it.
                _spinnerStoryboard.Begin(this, true);
            }
            else
            {
                _spinnerStoryboard.Stop(this);
            }
        }
    }
}
