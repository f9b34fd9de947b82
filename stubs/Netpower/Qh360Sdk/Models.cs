// Stands in for the maker's 360 SDK models (Netpower.Qh360Sdk.Models): plain data of the 360
// task center, which the stand-in account service never fills.
namespace Netpower.Qh360Sdk.Models
{
    public class Qh360SdkTask
    {
        public string TaskId { get; set; }
        public string TaskName { get; set; }
        public string TaskDesc { get; set; }
        public string TaskIcon { get; set; }
    }

    public class Qh360TaskInfo { public string TaskContent { get; set; } }

    public class Qh360SdkTaskCenter
    {
        public string TaskId { get; set; }
        public string TaskDesc { get; set; }
        public long OrderId { get; set; }
        public int TaskStatus { get; set; }
        public Qh360TaskInfo TaskInfo { get; set; }
    }

    public class Qh360TaskOrder
    {
        public string TaskId { get; set; }
        public string GoodsId { get; set; }
        public string GoodsDesc { get; set; }
        public int SecondTimeOut { get; set; }
        public long OrderId { get; set; }
        public Qh360TaskInfo TaskInfo { get; set; }
    }

    public class Qh360TaskOrderStatusQuery
    {
        public long TaskOrderId { get; set; }
        public int SecondTimeOut { get; set; }
    }
}
