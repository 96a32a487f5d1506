/*
 * Concurrency contract in which xmin is hidden from JSON and ConcurrencyStamp is excluded from
 * database mapping.
 */
using Newtonsoft.Json;
using System.ComponentModel.DataAnnotations.Schema;

namespace CoreMore
{
    public interface IConcurrencyEntity
    {        
        [JsonIgnore]
        uint xmin { get; set; }

        [NotMapped]
        uint ConcurrencyStamp { get; set; }
    }
}
