/*
 * Backs a task-for-VIP page. The constructor starts a shared 5-second timer that refreshes
 * RewardReport with a randomly built masked-number message, wires four commands and starts loading
 * task data without awaiting it. InitGetListAsync fills TaskList, TaskCenterList, DownloadTask and
 * up to three GameTaskCollection entries. OpenTaskCenter and TaskOrder later refetch the task
 * center list and join it with TaskList by TaskId. TaskOrder either places an order for a task not
 * yet accepted or, for a completed one, redeems a VIP trial code once and stores a record under
 * "TaskRewardRecords", which OpenTaskReward reads back. Failures while loading lists or accepting
 * a task surface as a message dialog.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using FakeUser.Services;
using GalaSoft.MvvmLight.CommandWpf;
using Netpower.AppBase;
using Netpower.AppBase.Account;
using Netpower.Models.App;
using Netpower.Qh360Sdk.Models;
using Netpower.UI.Mvvm;
using SuperDesktop.Helpers;
using SuperDesktop.Models;
using SuperDesktop.VipViews.TaskPopupWindow;
using SuperDesktop.Views;

namespace SuperDesktop.VipViewModel
{
    public class TaskVipViewModel : UIVm
    {
    
        /// <summary>
        /// Raw task list from the service. InitGetListAsync replaces it, and OpenTaskCenter uses it
        /// to look up icons, so it is empty until loading finishes.
        /// </summary>
        public List<Qh360SdkTask> TaskList =new List<Qh360SdkTask>();

        /// <summary>
        /// One instance whose properties InitGetListAsync overwrites, chosen by a TaskId containing
        /// "82".
        /// </summary>
        public TaskInfoDetail DownloadTask { get; set; } = new TaskInfoDetail();
    
        public List<Qh360SdkTaskCenter> TaskCenterList=new List<Qh360SdkTaskCenter>();
        
        public ObservableCollection<TaskCenterItem> TaskCenterCollection { get; set; } = new ObservableCollection<TaskCenterItem>();

        public ObservableCollection<TaskInfoDetail> GameTaskCollection { get; set; } = new ObservableCollection<TaskInfoDetail>();
        
        /// <summary>
        /// OpenTaskReward and TaskOrder overwrite this field from the local store before using it.
        /// </summary>
        public ObservableCollection<TaskRewardRecord> TaskRewardRecords=new ObservableCollection<TaskRewardRecord>();

        public ICommand OpenTaskCenterCommand { get; set; }

        public ICommand OpenTaskRewardCommand { get; set; }

        public ICommand TaskOrderCommand { get; set; }

        public ICommand OpenTaskRulesCommand { get; set; }

        /// <summary>
        /// Three-digit prefixes used for the masked number in RewardReport.
        /// </summary>
        private List<string> PhoneNumSegment=new List<string>() {"135","136","137","138","139","150","151","152","157","158","159"};

        private List<string> VipTypeDesc = new List<string>() {"3天会员", "7天会员", "30天会员","2年会员" };

        /// <summary>
        /// Static, so one timer is shared by all instances; each constructor adds its own Tick
        /// handler and starts it.
        /// </summary>
        private static readonly System.Windows.Threading.DispatcherTimer _ChangePurchaseTimer =new System.Windows.Threading.DispatcherTimer(System.Windows.Threading.DispatcherPriority.Render)
        {
            Interval =TimeSpan.FromMilliseconds(5000)
        };
        
        public Qh360SdkTask _selectesTask;

        private string _rewardReport;



        /// <summary>
        /// 选择的任务
        /// </summary>
        public Qh360SdkTask SelectesTask
        {
            get => _selectesTask;
            set => SetValue(ref _selectesTask, value);

        }

        public string RewardReport
        {
            get => _rewardReport;
            set => SetValue(ref _rewardReport, value);
        }


        /// <summary>
        /// Builds "恭喜" + a prefix from PhoneNumSegment + "****" + a number from 1000 to 9998 +
        /// "成功领取" + a VipTypeDesc entry. Random.Next excludes its upper bound, so the indexes drawn
        /// are 0 to 2 and 0 to 9.
        /// </summary>
        public void ChangeRewardReportTip()
        {
            var random=new Random();
            var lastFourDigits = random.Next(1000, 9999);   
            var RandomNumber=random.Next(0,3);
            var RandomSegment = random.Next(0, 10);
            RewardReport = "恭喜" + PhoneNumSegment[RandomSegment] + "****"+ lastFourDigits + "成功领取" + VipTypeDesc[RandomNumber];
        }
        
        public TaskVipViewModel()
        {
            // Gives the text an initial value so it is not empty during the 5 seconds before the
            // first tick.
            ChangeRewardReportTip();
            _ChangePurchaseTimer.Tick += DispatcherTimer_Tick;
            _ChangePurchaseTimer.Start();
            
            OpenTaskCenterCommand = new Mvvm.RelayCommand(OpenTaskCenter);
            OpenTaskRewardCommand = new Mvvm.RelayCommand(OpenTaskReward);
            TaskOrderCommand = new Mvvm.RelayCommand<TaskInfoDetail>(TaskOrder);
            OpenTaskRulesCommand=new Mvvm.RelayCommand(OpenTaskRules);
          
            // Not awaited: the constructor returns before the lists are loaded, and TaskList stays
            // empty until then.
            LoadTaskListsAsync();
        }

        /// <summary>
        /// An async void wrapper that turns any exception from InitGetListAsync, including an
        /// invalid icon URI, into a modal failure dialog.
        /// </summary>
        private async void LoadTaskListsAsync()
        {
            try
            {
                await InitGetListAsync();
            }
            catch (Exception)
            {
                var dlg = new MsgBoxDialog { ShowNotPromptAgain = false, ShowCancel = false };
                dlg.ShowDialog("获取任务失败，请稍后再试");
            }
        }
        
        private void DispatcherTimer_Tick(object sender, EventArgs e)
        {
            ChangeRewardReportTip();
        }

        /// <summary>
        /// Both lists are fetched in sequence with the argument 30. A failure in either call throws
        /// to the caller before DownloadTask or GameTaskCollection is touched.
        /// </summary>
        public async Task InitGetListAsync()
        {
            TaskList = 
                await AppManager.Current.Account.Qh360GetTaskListAsync(30);//获取任务列表
            TaskCenterList =await AppManager.Current.Account.Qh360GetTastCenterListAsync(30);
            
            // Without a matching task, DownloadTask shows the placeholder "暂无" with the SevenDay
            // type and keeps any icon and id it already had.
            var downloadTaskTemp = TaskList.Where(t=>t.TaskId.Contains("82")).FirstOrDefault();
            if (downloadTaskTemp!=null)
            {
                DownloadTask.TaskIcon = new BitmapImage(new Uri(downloadTaskTemp.TaskIcon));
                DownloadTask.TaskSpecification = downloadTaskTemp.TaskDesc;
                DownloadTask.VipType = VipType.SevenDay;
                DownloadTask.TaskId = downloadTaskTemp.TaskId;
            }
            else
            {
                DownloadTask.TaskSpecification = "暂无";
                DownloadTask.VipType = VipType.SevenDay;
            }
            
            // Tasks whose description contains "下载" are skipped. The rest map their name to a
            // VipType, defaulting to SevenDay when no name matches; for example, a name containing
            // "30天会员" becomes Monthly.
            foreach (var task in TaskList)
            {
                if (!task.TaskDesc.Contains("下载"))
                {
                    var type = VipType.SevenDay;
                    if (task.TaskName.Contains("7天会员"))
                    {
                        type = VipType.SevenDay;
                    }
                    else if (task.TaskName.Contains("30天会员"))
                    {
                        type = VipType.Monthly;
                    }
                    else if (task.TaskName.Contains("2年会员"))
                    {
                        type = VipType.TwoYear;
                    }
                    GameTaskCollection.Add(new TaskInfoDetail()
                    {
                        TaskIcon =new BitmapImage(new Uri(task.TaskIcon)) ,
                        TaskSpecification = task.TaskDesc,
                        VipType = type,
                        TaskId = task.TaskId
                    });
                }

                // Stops once the collection holds three items. The collection is not cleared
                // first, so a second call appends to what is already there.
                if (GameTaskCollection.Count == 3)
                {
                    break;
                }
  
            }
    
        }

        /// <summary>
        /// 打开任务中心
        /// </summary>
        public async void OpenTaskCenter()
        {
            GeneralHelper.ReportQhTaskStimulateEvent("TaskVipView", "打开任务中心");
            // Cleared first so repeated opens do not accumulate items; a failed fetch leaves it
            // empty and returns before any window opens.
            TaskCenterCollection.Clear();
            try
            {
                TaskCenterList =await AppManager.Current.Account.Qh360GetTastCenterListAsync(30);
            }
            catch (Exception)
            {
                var dlg = new MsgBoxDialog { ShowNotPromptAgain = false, ShowCancel = false };
                dlg.ShowDialog("获取任务失败，请稍后再试");
                return;
            }
            foreach (var task in TaskCenterList)
            {
                if (!task.TaskDesc.Contains("下载"))
                {
                    // Icons come from TaskList, so center entries without a matching TaskId there,
                    // or any entry fetched before loading finished, are left out.
                    var TaskInfo=TaskList.FirstOrDefault(t=>t.TaskId==task.TaskId);
                    if (TaskInfo==null)
                        continue;
                    var taskCenterItem = new TaskCenterItem()
                    {
                        Orderid = task.OrderId,
                        TaskContent = task.TaskInfo.TaskContent,
                        TaskStatus = task.TaskStatus,
                        TaskSpecification = task.TaskDesc,
                        TaskIcon = new BitmapImage(new Uri(TaskInfo.TaskIcon))
                    };
                    
                    TaskCenterCollection.Add(taskCenterItem);
                }
            }

            // Opened modelessly; each call opens a new window.
            new TaskCenterListWindow(TaskCenterCollection).Show();
        }
        
        /// <summary>
        /// 打开活动规则
        /// </summary>
        public void OpenTaskRules()
        {   
            GeneralHelper.ReportQhTaskStimulateEvent("TaskVipView", "打开活动规则");
            var window = new TaskActivityRulesWindow();
            // The owner is the home view cast to Window, so CenterOwner places the rules dialog
            // over it.
            window.Owner = (Window)Program.CurrentApp.homeView;
            window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            window.ShowDialog();
        }

        /// <summary>
        /// 打开任务领取记录
        /// </summary>
        public void OpenTaskReward()
        {   
            GeneralHelper.ReportQhTaskStimulateEvent("TaskVipView", "打开领取记录");
            // Reloads the stored records on every open, so the window shows what TaskOrder last
            // saved.
            AppManager.Current.DataManager.LocalStore.TryGet("TaskRewardRecords", out TaskRewardRecords);
            var window = new TaskRewardClaimWindow(TaskRewardRecords);
            window.Owner = (Window)Program.CurrentApp.homeView;
            window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            window.Show();
        }

        /// <summary>
        /// 任务的预约操作
        /// </summary>
        /// <param name="task"></param>
        
        public async void TaskOrder(TaskInfoDetail task)
        {
            // Always refetches the task center list, so acceptance state comes from the service
            // rather than from an earlier load. An entry with the same TaskId means the task was
            // already accepted.
            GeneralHelper.ReportQhTaskStimulateEvent("TaskVipView", "领取任务");
            try
            {
                bool TaskCompletion = false;
                TaskCenterList = await AppManager.Current.Account.Qh360GetTastCenterListAsync(30);
                //如果已预约
                var AlreadyTask=TaskCenterList.FirstOrDefault(t=>t.TaskId== task.TaskId);
                TaskCenterItem taskcenterItem;
                if (AlreadyTask == null)
                {
                    // Order request for a task not yet accepted: goods id "03047", description
                    // "TaskVip" and SecondTimeOut 30.
                    Qh360TaskOrder qh360TaskOrderConfig= new Qh360TaskOrder()
                    {
                        TaskId = task.TaskId,
                        GoodsId = "03047",
                        GoodsDesc = "TaskVip",
                        SecondTimeOut=30
                    };
                    var taskOrder = await AppManager.Current.Account.Qh360GetTaskOrderAsync(qh360TaskOrderConfig);
                    // A freshly accepted task is shown with status 0 and without an icon, since
                    // none is set here.
                    taskcenterItem = new TaskCenterItem()
                    {
                        Orderid = taskOrder.OrderId,
                        TaskContent = taskOrder.TaskInfo.TaskContent,
                        TaskStatus = 0,
                        VipType = task.VipType,
                        TaskSpecification=task.TaskSpecification
                    };
                    GeneralHelper.ReportQhTaskInfoEvent("Accept", task.TaskId, taskOrder.OrderId);
                }
                else
                {
                    // TaskCompletion, passed to TaskReceiveWindow at the end, is true only for an
                    // existing order whose TaskStatus is 1; it stays false for new orders.
                    TaskCompletion = AlreadyTask.TaskStatus == 1;
                    if (TaskCompletion)
                    {
                        // Records are reloaded right before the check, so a reward already saved
                        // for this TaskId in the local store is not redeemed again.
                        AppManager.Current.DataManager.LocalStore.
                            TryGet("TaskRewardRecords", out TaskRewardRecords);
                        if (TaskRewardRecords == null)
                        {
                            TaskRewardRecords=new ObservableCollection<TaskRewardRecord>();
                        }

                        var RewardRecord = TaskRewardRecords?.FirstOrDefault(t => t.TaskId == task.TaskId);
                        
                        if (RewardRecord==null)//如果没有则添加
                        {
                            // Picks the trial code by VipType; any other type falls back to the
                            // SevenDay code.
                            var TrialCode = task.VipType switch
                            {
                                VipType.SevenDay => "2044CD85306D4B0EAA81E2A1FE45FEB4",
                                VipType.Monthly => "048245C1D6334AE2B27CC2D3431B5379",
                                VipType.TwoYear => "71601AB4BA2944DB9BF08637F1F6ED36",
                                _=> "2044CD85306D4B0EAA81E2A1FE45FEB4",
                            };

                            // Only a successful redemption is recorded and persisted. When the
                            // call returns false nothing is saved, so the next click on the
                            // completed task tries again.
                            if (await AppManager.Current.Account.UseVipTrialCodeAsync(TrialCode))
                            {
                                TaskRewardRecords.Add(new TaskRewardRecord()
                                {
                                    TaskId = task.TaskId,
                                    VipTypeDesc = task.VipType,
                                    RewardClaimTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm")
                                });
                                // Writes the whole list back under the same key that
                                // OpenTaskReward reads.
                                AppManager.Current.DataManager.LocalStore.TrySet("TaskRewardRecords",
                                    TaskRewardRecords);
                                GeneralHelper.ReportQhTaskInfoEvent("Rewarded", task.TaskId, AlreadyTask.OrderId);
                            }

                        }
                    }
                    // Built for both completed and pending existing orders, using the service
                    // entry's order id, content and status.
                    taskcenterItem=new TaskCenterItem()
                    {
                        Orderid =AlreadyTask.OrderId,
                        TaskContent =AlreadyTask.TaskInfo.TaskContent,
                        TaskStatus =AlreadyTask.TaskStatus,
                        VipType = task.VipType,
                        TaskSpecification=task.TaskSpecification
                    };
                }

                //弹出任务信息框
                
                new TaskReceiveWindow(taskcenterItem, TaskCompletion).Show();
            }
            catch (Exception e)
            {
                // Any failure in the flow, including a failed order or redemption call, shows the
                // same generic failure message.
                var dlg = new MsgBoxDialog { ShowNotPromptAgain = false, ShowCancel = false };
                dlg.ShowDialog("领取失败，请稍后再试");
            }
        }
        
        /// <summary>
        /// 获取任务订单状态，后续用于判断是否完成任务
        /// </summary>
        /// <param name="TaskId"></param>
        public async void GetTaskOrderStatus(string TaskId)
        {
            long orderId = 1;
            var taskOrderStatus = await AppManager.Current.Account.Qh360TaskOrderStatusAsync(new()
            {
                TaskOrderId = orderId,
                SecondTimeOut = 3
            });
        }
    }
}
