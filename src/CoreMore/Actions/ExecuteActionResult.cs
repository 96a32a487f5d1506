/*
 * Action outcome whose defaults are the Empty type, a "success" result and ResultCode.Success, so
 * a fresh instance reports success.
 */
using CoreMore.Layout;
using System;

namespace CoreMore.Actions
{
    public class ExecuteActionResult
    {
        public ActionResultType Type;
        public string Result { get; set; } = "success";
        public string Message { get; set; }
        public ResultCode Code { get; set; } = ResultCode.Success;
        public string Url { get; set; }
    }
}
