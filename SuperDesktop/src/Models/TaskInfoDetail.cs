/*
 * A bindable task-detail model holding VipType, the jump rule, an icon and an id, each stored
 * through the inherited SetValue.
 */
using LantanexUI;
using Netpower.Models.App;
using System.Windows.Media.Imaging;

namespace SuperDesktop.Models;

/// <summary>
/// 任务详情数据模型
/// </summary>
public class TaskInfoDetail : UIVm
{
    private VipType _vipType;


    /// <summary>
    /// VIP类型
    /// </summary>
    public VipType VipType
    {
        get { return _vipType; }
        set { this.SetValue(ref _vipType, value, null, "VipType"); }
    }


    private string _taskSpecification;


    /// <summary>
    /// 任务的特殊规则，根据它的值，测试要跳转到任务的哪个页面
    /// </summary>
    public string TaskSpecification
    {
        get { return _taskSpecification; }
        set { this.SetValue(ref _taskSpecification, value, null, "TaskSpecification"); }
    }


    private BitmapImage _taskIcon;


    /// <summary>
    /// 任务列表图
    /// </summary>
    public BitmapImage TaskIcon
    {
        get { return _taskIcon; }
        set { this.SetValue(ref _taskIcon, value, null, "TaskIcon"); }
    }


    /// <summary>
    /// This id is a string, while TaskCenterItem's id is a long. None of these models converts
    /// between them.
    /// </summary>
    private string _taskId;


    /// <summary>
    /// 任务Id
    /// </summary>
    public string TaskId
    {
        get { return _taskId; }
        // Each setter names its property with a literal, so a rename must update the string too.
        set { this.SetValue(ref _taskId, value, null, "TaskId"); }
    }
}
