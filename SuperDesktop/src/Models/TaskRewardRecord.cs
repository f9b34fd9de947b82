/*
 * A bindable record of a claimed reward, using the same SetValue pattern as the other task models.
 */
using LantanexUI;
using Netpower.Models.App;

namespace SuperDesktop.Models;

/// <summary>
/// 任务完成历史记录
/// </summary>
public class TaskRewardRecord : UIVm
{
    private string _taskId;


    /// <summary>
    /// Holds a VipType value, not text.
    /// </summary>
    private VipType _vipTypeDesc;


    /// <summary>
    /// 奖励描述
    /// </summary>
    public VipType VipTypeDesc
    {
        get { return _vipTypeDesc; }
        set { this.SetValue(ref _vipTypeDesc, value, null, "VipTypeDesc"); }
    }


    /// <summary>
    /// Kept as text, so no date format is checked or parsed here.
    /// </summary>
    private string _rewardClaimTime;


    /// <summary>
    /// 领取奖励时间
    /// </summary>
    public string RewardClaimTime
    {
        get { return _rewardClaimTime; }
        set { this.SetValue(ref _rewardClaimTime, value, null, "RewardClaimTime"); }
    }


    /// <summary>
    /// 任务Id
    /// </summary>
    public string TaskId
    {
        get { return _taskId; }
        set { this.SetValue(ref _taskId, value, null, "TaskId"); }
    }
}
