/*
 * Adds fluent extensions to CustomEventData: AddParameter calls chain to build up key/value
 * parameters, then Send passes the finished event to the application's analysis service.
 */
using Netpower.Analysis.Models;
using Netpower.AppBase;

namespace SuperDesktop.Helpers
{
    public static class ReportExtension
    {
        /// <summary>
        /// 添加自定义事件属性
        /// </summary>
		/// <param name="custom"></param>
        /// <param name="key"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public static CustomEventData AddParameter(this CustomEventData custom, string key, string value)
        {
            // Params is created only when the first parameter is added, so an event with none
            // keeps Params null.
            if (custom.Params == null)
                custom.Params = new CustomEventParams();
            custom.Params.Add(key, value);
            // Returning the same instance allows data.AddParameter(a, b).AddParameter(c,
            // d).Send().
            return custom;
        }
        /// <summary>
        /// 发送自定义统计事件
        /// </summary>
		/// <param name="custom"></param>
        public static void Send(this CustomEventData custom)
        {
            AppManager.Current.Analysis.SendEvent(custom);
        }
    }
}
