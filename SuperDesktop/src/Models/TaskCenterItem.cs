/*
 * A bindable task-list entry. Every property stores into its backing field through the inherited
 * SetValue and passes its own name as a string literal.
 */
using LantanexUI;
using Netpower.Models.App;
using System.Windows.Media.Imaging;

namespace SuperDesktop.Models;

/// <summary>
/// 任务列表
/// </summary>
public class TaskCenterItem : UIVm
{
    private long _orderid;


    /// <summary>
    /// 任务Id,存储着任务的唯一标识
    /// </summary>
    public long Orderid
    {
        get { return _orderid; }
        // The literal "Orderid" is not tied to the property, so renaming the property means
        // updating this string by hand.
        set { this.SetValue(ref _orderid, value, null, "Orderid"); }
    }


    private string _taskContent;


    /// <summary>
    /// 文案
    /// </summary>
    public string TaskContent
    {
        get { return _taskContent; }
        set { this.SetValue(ref _taskContent, value, null, "TaskContent"); }
    }


    /// <summary>
    /// A raw integer; this class defines no status values.
    /// </summary>
    private int _taskStatus;


    /// <summary>
    /// 任务当前状态
    /// </summary>
    public int TaskStatus
    {
        get { return _taskStatus; }
        set { this.SetValue(ref _taskStatus, value, null, "TaskStatus"); }
    }


    private string _taskSpecification;


    /// <summary>
    /// 任务特定规则，根据这个值，判断要跳转到任务的哪个页面
    /// </summary>
    public string TaskSpecification
    {
        get { return _taskSpecification; }
        set { this.SetValue(ref _taskSpecification, value, null, "TaskSpecification"); }
    }


    /// <summary>
    /// Holds the WPF bitmap itself rather than a path to the image.
    /// </summary>
    private BitmapImage _taskIcon;


    /// <summary>
    /// 任务图标
    /// </summary>
    public BitmapImage TaskIcon
    {
        get { return _taskIcon; }
        set { this.SetValue(ref _taskIcon, value, null, "TaskIcon"); }
    }


    private VipType _vipType;


    /// <summary>
    /// VIP类型
    /// </summary>
    public VipType VipType
    {
        get { return _vipType; }
        set { this.SetValue(ref _vipType, value, null, "VipType"); }
    }
}
