using SuperDesktop.Mvvm;
using System;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;

namespace SuperDesktop.Mvvm
{
    public class ViewModelBase : INotifyPropertyChanged
    {
        /// <summary>
        /// A static constructor runs once, so IsDesignMode is fixed for the life of the process.
        /// </summary>
        static ViewModelBase()
        {
            //独立模式 首次执行静态构造函数IsDesignMode为false
            //设计模式 首次执行静态构造函数IsDesignMode为true;DataContext="{Binding Source={x:Static Application.Current}}"可以显示到设计器上
            isDesignMode = new System.Lazy<bool>(() => DesignerProperties.GetIsInDesignMode(new DependencyObject()));
        }

        private static readonly System.Lazy<bool> isDesignMode;

        // Read on first use, so view models built where WPF is absent (tests) never load it.
        public static bool IsDesignMode => isDesignMode.Value;

        public event PropertyChangedEventHandler PropertyChanged;

        public virtual void RaisePropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Always assigns and raises, even when the value is unchanged, so every set produces a
        /// notification.
        /// </summary>
        protected void Set<T>(string propertyName, ref T field, T value)
        {
            field = value;
            RaisePropertyChanged(propertyName);
        }

        // The short form the view models call: Set(ref field, value) inside the property's setter.
        protected void Set<T>(ref T field, T value, [CallerMemberName] string propertyName = null) => Set(propertyName, ref field, value);

        // The expression form some view models call: Set(() => Property, ref field, value).
        protected void Set<T>(Expression<Func<T>> propertyExpression, ref T field, T value) => Set(GetPropertyName(propertyExpression), ref field, value);

        /// <summary>
        /// The name of the member the lambda reads; a body that is not a member access throws.
        /// </summary>
        protected static string GetPropertyName<T>(Expression<Func<T>> propertyExpression)
        {
            if (propertyExpression?.Body is not MemberExpression member)
                throw new ArgumentException("The expression must read a property, as in () => Property.", nameof(propertyExpression));
            return member.Member.Name;
        }
    }
}
