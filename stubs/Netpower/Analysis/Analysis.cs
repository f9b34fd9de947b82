// Stands in for the maker's analysis / tracking service (Netpower.Analysis): records each event
// it is given and sends nothing.
using System;
using System.Collections.Generic;

namespace Netpower.Analysis.Models
{
    public class CustomEventParams : Dictionary<string, object> { }

    public class CustomEventData
    {
        public string EventName { get; set; }
        public CustomEventParams Params { get; set; }
    }

    public class ExceptionEventParams
    {
        public Exception Exception { get; set; }
        public string ClassName { get; set; }
        public string StackMsg { get; set; }
    }
}

namespace Netpower.Analysis
{
    using Netpower.Analysis.Models;

    public class AnalysisManager
    {
        private readonly List<object> events = new List<object>();

        /// <summary>The events recorded so far, oldest first.</summary>
        public IReadOnlyList<object> Events { get { lock (events) return events.ToArray(); } }

        public void SendEvent(CustomEventData data) => Record(data);
        public void SendExceptionEvent(Exception exception) => Record(new ExceptionEventParams { Exception = exception });
        public void SendExceptionEvent(ExceptionEventParams data) => Record(data);

        private void Record(object data) { lock (events) events.Add(data); }
    }
}
