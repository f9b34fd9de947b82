/*
 * Bindable models for the task center: a task entry, a reward claim record and a task detail. Each
 * derives from UIVm and stores values in backing fields written through SetValue, with the
 * property name passed as a string. TaskVipModel carries no data. Task ids differ in type:
 * TaskCenterItem holds a long Orderid, while TaskRewardRecord and TaskInfoDetail hold a string
 * TaskId. Matching an entry to its record or detail therefore needs a conversion.
 */
using LantanexUI;
using Netpower.Models.App;
using System.Windows.Media.Imaging;

namespace SuperDesktop.Models
{
    /// <summary>
    /// 任务中心的本地VIP列表数据
    /// </summary>
    public class TaskVipModel
    {
        /// <summary>
        /// Only an empty constructor and no members, so an instance holds no state.
        /// </summary>
        public TaskVipModel()
        {
        }
    }
    /// <summary>
    /// 任务中心条目
    /// </summary>
    public class TaskCenterItem : UIVm
    {
        private long _orderid;

        /// <summary>
        /// 任务Id
        /// </summary>
        public long Orderid
        {
            get
            {
                return _orderid;
            }
            set
            {
                // The name is a string literal rather than nameof. If the property is renamed
                // without updating it, notifications carry the old name and bindings stop
                // refreshing.
                base.SetValue(ref _orderid, value, null, "Orderid");
            }
        }

        private string _taskContent;

        /// <summary>
        /// 任务内容
        /// </summary>
        public string TaskContent
        {
            get
            {
                return _taskContent;
            }
            set
            {
                base.SetValue(ref _taskContent, value, null, "TaskContent");
            }
        }

        /// <summary>
        /// A plain int whose meaning is not defined here; any value is accepted.
        /// </summary>
        private int _taskStatus;

        /// <summary>
        /// 任务状态
        /// </summary>
        public int TaskStatus
        {
            get
            {
                return _taskStatus;
            }
            set
            {
                base.SetValue(ref _taskStatus, value, null, "TaskStatus");
            }
        }

        private string _taskSpecification;

        /// <summary>
        /// 任务规格
        /// </summary>
        public string TaskSpecification
        {
            get
            {
                return _taskSpecification;
            }
            set
            {
                base.SetValue(ref _taskSpecification, value, null, "TaskSpecification");
            }
        }

        /// <summary>
        /// A WPF BitmapImage has thread affinity. One built on a background thread must be frozen
        /// before a UI binding can use it.
        /// </summary>
        private BitmapImage _taskIcon;

        /// <summary>
        /// 任务图标
        /// </summary>
        public BitmapImage TaskIcon
        {
            get
            {
                return _taskIcon;
            }
            set
            {
                base.SetValue(ref _taskIcon, value, null, "TaskIcon");
            }
        }

        private VipType _vipType;

        /// <summary>
        /// 开通VIP的类型
        /// </summary>
        public VipType VipType
        {
            get
            {
                return _vipType;
            }
            set
            {
                base.SetValue(ref _vipType, value, null, "VipType");
            }
        }
    }

    /// <summary>
    /// 任务奖励记录
    /// </summary>
    public class TaskRewardRecord : UIVm
    {
        /// <summary>
        /// Declared ahead of VipTypeDesc, but it backs TaskId further down the class.
        /// </summary>
        private string _taskId;

        /// <summary>
        /// Despite the name, this holds a VipType value, not text; any description has to be
        /// produced from it elsewhere.
        /// </summary>
        private VipType _vipTypeDesc;

        /// <summary>
        /// VIP类型描述
        /// </summary>
        public VipType VipTypeDesc
        {
            get
            {
                return _vipTypeDesc;
            }
            set
            {
                base.SetValue(ref _vipTypeDesc, value, null, "VipTypeDesc");
            }
        }

        /// <summary>
        /// Kept as a string, so no format or parsing is enforced here. Sorting by it compares text,
        /// not times.
        /// </summary>
        private string _rewardClaimTime;

        /// <summary>
        /// 奖励领取时间
        /// </summary>
        public string RewardClaimTime
        {
            get
            {
                return _rewardClaimTime;
            }
            set
            {
                base.SetValue(ref _rewardClaimTime, value, null, "RewardClaimTime");
            }
        }

        /// <summary>
        /// 关联任务Id
        /// </summary>
        public string TaskId
        {
            get
            {
                return _taskId;
            }
            set
            {
                base.SetValue(ref _taskId, value, null, "TaskId");
            }
        }
    }

    /// <summary>
    /// 任务详细条目
    /// </summary>
    public class TaskInfoDetail : UIVm
    {
        /// <summary>
        /// TaskInfoDetail repeats the VipType, TaskSpecification and TaskIcon of TaskCenterItem but
        /// is a separate class. Changing one does not update the other.
        /// </summary>
        private VipType _vipType;

        /// <summary>
        /// 开通VIP的类型
        /// </summary>
        public VipType VipType
        {
            get
            {
                return _vipType;
            }
            set
            {
                base.SetValue(ref _vipType, value, null, "VipType");
            }
        }

        private string _taskSpecification;

        /// <summary>
        /// 任务规格
        /// </summary>
        public string TaskSpecification
        {
            get
            {
                return _taskSpecification;
            }
            set
            {
                base.SetValue(ref _taskSpecification, value, null, "TaskSpecification");
            }
        }

        private BitmapImage _taskIcon;

        /// <summary>
        /// 任务图标
        /// </summary>
        public BitmapImage TaskIcon
        {
            get
            {
                return _taskIcon;
            }
            set
            {
                base.SetValue(ref _taskIcon, value, null, "TaskIcon");
            }
        }

        /// <summary>
        /// A string, unlike TaskCenterItem's long Orderid.
        /// </summary>
        private string _taskId;

        /// <summary>
        /// 任务Id
        /// </summary>
        public string TaskId
        {
            get
            {
                return _taskId;
            }
            set
            {
                base.SetValue(ref _taskId, value, null, "TaskId");
            }
        }
    }
}
