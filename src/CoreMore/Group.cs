/*
 * Plain data holder of string arrays that name fields for define, set and hide groupings.
 */
using System.Collections.Generic;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace CoreMore
{
    public class Group
    {

        public string[] DefineField { set; get; }

        public string[] SetField { set; get; }

        public IEnumerable<string[]> HideFields { set; get; }
    }
}
