/*
 * Attached properties that cross-fade a TextBlock's text or an Image's source when FadeContent
 * changes. OnFadeContentChanged fades the element out over half of FadeDuration seconds if it
 * already shows something, writes the new value, then fades in over the other half; an empty
 * element goes straight to the fade-in. Values are written through the element's dispatcher at
 * DataBind priority after conversion to a string or ImageSource.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using Netpower.Common;

namespace SuperDesktop.Helpers
{
    /// <summary>
    /// 壁纸预览加载效果
    /// </summary>
    public static class FadeEffectController
    {

        /// <summary>
        /// Only TextBlock and Image targets react; on other elements the value is stored but
        /// nothing happens.
        /// </summary>
        public static readonly DependencyProperty FadeContentProperty =
            DependencyProperty.RegisterAttached(
                "FadeContent",
                typeof(object),
                typeof(FadeEffectController),
                new PropertyMetadata(null, OnFadeContentChanged));

        /// <summary>
        /// Total seconds for fade-out plus fade-in; the default 1.0 gives 0.5 s for each half.
        /// </summary>
        public static readonly DependencyProperty FadeDurationProperty =
            DependencyProperty.RegisterAttached(
                "FadeDuration",
                typeof(double),
                typeof(FadeEffectController),
                new PropertyMetadata(1.0));

        public static object GetFadeContent(DependencyObject obj) =>
            obj.GetValue(FadeContentProperty);

        public static void SetFadeContent(DependencyObject obj, object value) =>
            obj.SetValue(FadeContentProperty, value);

        public static double GetFadeDuration(DependencyObject obj) =>
            (double)obj.GetValue(FadeDurationProperty);

        public static void SetFadeDuration(DependencyObject obj, double value) =>
            obj.SetValue(FadeDurationProperty, value);

        private static void OnFadeContentChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is not FrameworkElement element) return;

            DependencyProperty targetProperty = null;
            switch (element)
            {
                case TextBlock:
                    targetProperty = TextBlock.TextProperty;
                    break;
                case Image:
                    targetProperty = Image.SourceProperty;
                    break;
            }

            if (targetProperty == null) return;

            // Removes any opacity animation in progress before a new one starts, so the old and
            // new fades do not run together.
            element.BeginAnimation(UIElement.OpacityProperty, null);

            // Empty means null or empty text, or a null image source.
            bool isEmpty = IsContentEmpty(element, targetProperty);
            if (!isEmpty)
            {
                StartFadeOut(element, e.NewValue, targetProperty);
            }
            else
            {
                StartFadeIn(element, e.NewValue, targetProperty);
            }
        }

        private static bool IsContentEmpty(FrameworkElement element, DependencyProperty prop)
        {
            if (element is TextBlock tb)
            {
                return string.IsNullOrEmpty(tb.Text);
            }
            if (element is Image img)
            {
                return img.Source == null;
            }
            return true;
        }

        private static void StartFadeOut(FrameworkElement element, object newValue, DependencyProperty prop)
        {
            // With FadeDuration 2.0 this is 1 second.
            var halfDuration = TimeSpan.FromSeconds(GetFadeDuration(element) / 2);

            var fadeOut = new DoubleAnimation
            {
                From = 1.0,
                To = 0.0,
                Duration = halfDuration,
                EasingFunction = new CubicEase { EasingMode = EasingMode.EaseOut }
            };

            // The new value is written and faded in only after the old content has fully faded
            // out.
            fadeOut.Completed += (s, e) =>
            {
                SetElementContent(element, prop, newValue);
                StartFadeIn(element, newValue, prop);
            };

            element.BeginAnimation(UIElement.OpacityProperty, fadeOut);
        }

        private static void StartFadeIn(FrameworkElement element, object newValue, DependencyProperty prop)
        {
            var halfDuration = TimeSpan.FromSeconds(GetFadeDuration(element) / 2);

            SetElementContent(element, prop, newValue);
            // Starts from transparent so the new content does not show at full opacity before the
            // animation begins.
            element.Opacity = 0;

            var fadeIn = new DoubleAnimation
            {
                From = 0.0,
                To = 1.0,
                Duration = halfDuration,
                EasingFunction = new CubicEase { EasingMode = EasingMode.EaseIn }
            };

            element.BeginAnimation(UIElement.OpacityProperty, fadeIn);
        }

        private static void SetElementContent(FrameworkElement element, DependencyProperty prop, object value)
        {
            var dispatcher = element.Dispatcher;
            if (dispatcher == null) return;

            // 强制后台线程的图像解码与转换在 UI 线程执行
            dispatcher.InvokeAsync(() =>
            {
                // 显式类型转换处理
                object convertedValue = value;
                if (prop == TextBlock.TextProperty)
                {
                    // Non-string values use ToString; null stays null.
                    convertedValue = value as string ?? value?.ToString();
                }
                else if (prop == Image.SourceProperty)
                {
                    // Any non-ImageSource value becomes null and clears the image, with a debug
                    // log entry.
                    convertedValue = value as ImageSource;
                    if (convertedValue == null && value != null)
                    {
                        NetpowerDev.Logger.Debug($"无效图片源类型: {value.GetType()}");
                    }
                }

                element.SetValue(prop, convertedValue);
            }, DispatcherPriority.DataBind);
        }
    }
}
