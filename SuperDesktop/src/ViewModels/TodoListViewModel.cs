/*
 * Skinned window view model for the to-do list page, adding only its page name to the base class
 * behaviour.
 */
using System.Runtime;
using System.Windows;
using Microsoft.Win32;
using SuperDesktop.Helpers;
using SuperDesktop.Models;
using SuperDesktop.Mvvm;

namespace SuperDesktop.ViewModels
{
    /// <summary>
    /// 待办事项视图模型。
    /// </summary>
    public sealed class TodoListViewModel : SkinViewModelBase
    {
        public TodoListViewModel() { PageName = "待办事项"; }
    }
}
