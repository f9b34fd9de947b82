// Stand-in for HandyControl's dialog contract and dialog extensions (HandyControl.Tools.Extension).
using System;
using System.Threading.Tasks;
using System.Windows;
using HandyControl.Controls;

namespace HandyControl.Tools.Extension
{
    public interface IDialogResultable<T>
    {
        T Result { get; set; }

        Action CloseAction { get; set; }
    }

    public static class DialogExtension
    {
        /// <summary>Configures the view's view model, creating it as the view's DataContext when the view has none.</summary>
        public static Dialog Initialize<TContext>(this Dialog dialog, Action<TContext> configure)
        {
            if (dialog.Content is FrameworkElement view)
            {
                if (view.DataContext is not TContext context)
                    view.DataContext = context = Activator.CreateInstance<TContext>();
                configure?.Invoke(context);
            }
            return dialog;
        }

        /// <summary>Lets the view model close the dialog and completes with its Result once the dialog has closed.</summary>
        public static Task<TResult> GetResultAsync<TResult>(this Dialog dialog)
        {
            var source = new TaskCompletionSource<TResult>();
            var resultable = (dialog.Content as FrameworkElement)?.DataContext as IDialogResultable<TResult>;
            if (resultable != null)
                resultable.CloseAction = dialog.Close;
            // Result is read after the closing call has returned, as some view models set it after CloseAction.
            dialog.Closed += (s, e) => dialog.Dispatcher.InvokeAsync(() => source.TrySetResult(resultable != null ? resultable.Result : default));
            return source.Task;
        }
    }
}
