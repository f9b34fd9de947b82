/*
 * Drives a prompt window that offers to turn on start-up with the system. Both close and confirm
 * advance the shared popup schedule in the app config when "do not prompt again" is checked, and
 * confirm first enables auto start. The window passed in must be a PopUpSetWindow, or the cast
 * throws.
 */
using System;
using System.Windows.Input;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using SuperDesktop.Helpers;
using SuperDesktop.Resources;
using SuperDesktop.Models;
using SuperDesktop.Views;
using System.Windows;
namespace SuperDesktop.ViewModels;

public class PopUpSetWindowModel : ViewModelBase
{
    private bool notpromptagain;
    public bool NotPromptAgain
    {
        get => notpromptagain;
        set
        {
            notpromptagain = value;
            RaisePropertyChanged("NotPromptAgain");
        }
    }

    public ICommand CloseCommand { get; set; }
    public ICommand ClearDataCommand { get; set; }
    public ICommand ConfirmCommand { get; set; }
    public PopUpSetWindowModel()
    {
        CloseCommand = new RelayCommand<Window>(CloseCommandExecute);
        ClearDataCommand = new RelayCommand(ClearDataCommandExeucte);
        ConfirmCommand = new RelayCommand<Window>(ConfirmCommandExecute);
    }

    public void CloseCommandExecute(Window window)
    {
        // 如果选中了"不再提示"，更新状态
        if (NotPromptAgain)
        {
            UpdateAfterShow();
        }
        PopUpSetWindow popWindow = (PopUpSetWindow)window;
        popWindow.Close();
    }
   
    public  void ClearDataCommandExeucte()
    {

    }
    public  async  void ConfirmCommandExecute(Window window)
    {
        // Auto start is awaited before the schedule update and before the window closes.
        await AutoStartHelper.SetAutoStartAsync(true);
        // 如果选中了"不再提示"，更新状态
        if (NotPromptAgain)
        {
            UpdateAfterShow();
        }
        PopUpSetWindow w = (PopUpSetWindow)window;

        w.Close();

    }
    public static void UpdateAfterShow()
    {
        try
        {
            PopupSchedule schedule = SuperDesktop.App.Config.Schedule;
            // The count and the time are updated before the state step, so they remain changed
            // even if GetNextState throws; that exception is swallowed by the empty catch.
            schedule.TimesShown++;
            schedule.LastShownTime = DateTime.Now;
            schedule.CurrentState = GetNextState(schedule.CurrentState);

        }
        catch (Exception)
        {

        }
    }
    /// <summary>
    /// FirstTime moves to SevenDays, and SevenDays stays SevenDays; any other state throws.
    /// </summary>
    private static PopupState GetNextState(PopupState currentState)
    {
        return currentState switch
        {
            PopupState.FirstTime => PopupState.SevenDays,
            PopupState.SevenDays => PopupState.SevenDays,
            _ => throw new InvalidOperationException(),
        };
    }
}
