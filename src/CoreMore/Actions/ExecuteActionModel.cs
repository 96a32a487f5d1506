/*
 * Request body naming an action to execute, with untyped parameters.
 */
using System;
using System.ComponentModel.DataAnnotations;
using Newtonsoft.Json;

namespace CoreMore.Actions
{
    public class ExecuteActionModel
    {
        public string Action { get; set; }
        public object Params { get; set; }
    }
}
