/*
 * A Button subclass that only declares extra dependency properties for a templated button: texts,
 * an avatar string, two image sources with a size, a success flag, two offsets, a corner radius
 * and text decorations. Every CLR wrapper reads and writes through GetValue and SetValue, and no
 * property has a change callback. The class runs no logic of its own, so a value takes effect only
 * where a style, template or binding reads it. Defaults come from the metadata given at
 * registration.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace SuperDesktop.CustomControl
{
    /// <summary>
    /// Adds no methods or events; the only behaviour beyond Button's own is the storage and default
    /// values of the properties below.
    /// </summary>
    public class ButtonUserPay : Button
    {
        /// <summary>
        /// 按钮上面显示的文字
        /// </summary>
        public string ButtonText
        {
            get { return (string)GetValue(ButtonTextProperty); }
            set { SetValue(ButtonTextProperty, value); }
        }
        /// <summary>
        /// 悬浮
        /// </summary>
        public string PopupText
        {
            get { return (string)GetValue(PopupTextProperty); }
            set { SetValue(PopupTextProperty, value); }
        }
        /// <summary>
        /// 头像
        /// </summary>
        public string IconUserImg
        {
            get { return (string)GetValue(IconUserImgProperty); }
            set { SetValue(IconUserImgProperty, value); }
        }

        /// <summary>
        /// No default is given at registration, so this stays null until a style, binding or caller
        /// sets it.
        /// </summary>
        public ImageSource ImgSvg
        {
            get { return (ImageSource)GetValue(ImgSvgProperty); }
            set { SetValue(ImgSvgProperty, value); }
        }

        /// <summary>
        /// Paired with ImgSvg and also null by default. The class never switches between the two
        /// images itself.
        /// </summary>
        public ImageSource ImgSvgNot
        {
            get { return (ImageSource)GetValue(ImgSvgNotProperty); }
            set { SetValue(ImgSvgNotProperty, value); }
        }

        /// <summary>
        /// Defaults to 16, as does ImgWidth, so the image box is 16 by 16 unless one of them is
        /// set.
        /// </summary>
        public double ImgHeight
        {
            get { return (double)GetValue(ImgHeightProperty); }
            set { SetValue(ImgHeightProperty, value); }
        }

        public double ImgWidth
        {
            get { return (double)GetValue(ImgWidthProperty); }
            set { SetValue(ImgWidthProperty, value); }
        }

        /// <summary>
        /// Starts false. Nothing in this class reads or changes it after it is set.
        /// </summary>
        public bool IsSuccess
        {
            get { return (bool)GetValue(IsSuccessProperty); }
            set { SetValue(IsSuccessProperty, value); }
        }

        /// <summary>
        /// Both offsets default to 0 and accept any double, because no validation callback is
        /// registered.
        /// </summary>
        public double UserHorizontalOffset
        {
            get { return (double)GetValue(UserHorizontalOffsetProperty); }
            set { SetValue(UserHorizontalOffsetProperty, value); }
        }
        public double VerticalOffset
        {
            get { return (double)GetValue(VerticalOffsetProperty); }
            set { SetValue(VerticalOffsetProperty, value); }
        }
        /// <summary>
        /// Defaults to a uniform radius of 8 on all four corners.
        /// </summary>
        public CornerRadius CornerRadiusUser
        {
            get { return (CornerRadius)GetValue(CornerRadiusUserProperty); }
            set { SetValue(CornerRadiusUserProperty, value); }
        }
        /// <summary>
        /// No default is registered, so this is null until it is set.
        /// </summary>
        public TextDecorationCollection PayTextDecorations
        {
            get { return (TextDecorationCollection)GetValue(PayTextDecorationsProperty); }
            set { SetValue(PayTextDecorationsProperty, value); }
        }

        /// <summary>
        /// The registered name must match the wrapper's name, or XAML and bindings that use the
        /// name will not find the property. XAML and bindings go to the dependency property
        /// directly and skip the wrapper, so logic added to a wrapper's getter or setter would not
        /// run for them.
        /// </summary>
        public static readonly DependencyProperty ButtonTextProperty =
       DependencyProperty.Register("ButtonText", typeof(string), typeof(ButtonUserPay), new PropertyMetadata(""));
        public static readonly DependencyProperty PopupTextProperty =
       DependencyProperty.Register("PopupText", typeof(string), typeof(ButtonUserPay), new PropertyMetadata(""));
        public static readonly DependencyProperty IconUserImgProperty =
       DependencyProperty.Register("IconUserImg", typeof(string), typeof(ButtonUserPay), new PropertyMetadata(""));

        /// <summary>
        /// An empty PropertyMetadata means the default is the type's default, which is null for
        /// ImageSource.
        /// </summary>
        public static readonly DependencyProperty ImgSvgProperty =
       DependencyProperty.Register("ImgSvg", typeof(ImageSource), typeof(ButtonUserPay), new PropertyMetadata());

        public static readonly DependencyProperty ImgSvgNotProperty =
       DependencyProperty.Register("ImgSvgNot", typeof(ImageSource), typeof(ButtonUserPay), new PropertyMetadata());

        /// <summary>
        /// The d suffix matters: the default's type must match typeof(double), and a plain 16 would
        /// be an int, which Register rejects with an exception when the type is first initialised.
        /// </summary>
        public static readonly DependencyProperty ImgHeightProperty =
       DependencyProperty.Register("ImgHeight", typeof(double), typeof(ButtonUserPay), new PropertyMetadata(16d));
        public static readonly DependencyProperty ImgWidthProperty =
       DependencyProperty.Register("ImgWidth", typeof(double), typeof(ButtonUserPay), new PropertyMetadata(16d));
        public static readonly DependencyProperty IsSuccessProperty =
       DependencyProperty.Register("IsSuccess", typeof(bool), typeof(ButtonUserPay), new PropertyMetadata(false));

        public static readonly DependencyProperty UserHorizontalOffsetProperty =
      DependencyProperty.Register("UserHorizontalOffset", typeof(double), typeof(ButtonUserPay), new PropertyMetadata(0d));
        public static readonly DependencyProperty VerticalOffsetProperty =
      DependencyProperty.Register("VerticalOffset", typeof(double), typeof(ButtonUserPay), new PropertyMetadata(0d));
        /// <summary>
        /// CornerRadius is a struct, so this one default value is copied out on each read and is
        /// not shared mutable state.
        /// </summary>
        public static readonly DependencyProperty CornerRadiusUserProperty =
      DependencyProperty.Register("CornerRadiusUser", typeof(CornerRadius), typeof(ButtonUserPay), new PropertyMetadata(new CornerRadius(8)));

        /// <summary>
        /// Null by default, so the text takes whatever decorations its template supplies, if any.
        /// </summary>
        public static readonly DependencyProperty PayTextDecorationsProperty =
       DependencyProperty.Register("PayTextDecorations", typeof(TextDecorationCollection), typeof(ButtonUserPay), new PropertyMetadata());
    }
}
