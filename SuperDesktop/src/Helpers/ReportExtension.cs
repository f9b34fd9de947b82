/*
 * Fluent helpers for custom analytics events. AddParameter creates the parameter collection on
 * first use and returns the same event, and Send passes it to the app's shared analysis service.
 */
using Netpower.Analysis;
using Netpower.Analysis.Models;
using Netpower.AppBase;

namespace SuperDesktop.Helpers;

public static class ReportExtension
{
    public static void Send(this CustomEventData custom)
    {
        AppManager.Current.Analysis.SendEvent(custom);
    }

    public static CustomEventData AddParameter(this CustomEventData custom, string key, string value)
    {
        if (custom.Params == null)
            custom.Params = new CustomEventParams();
        custom.Params.Add(key, value);
        return custom;
    }
}
