/*
 * Describes one lookup entry with a code, text, language and level, and nests further entries in
 * Children to form a tree.
 */
namespace TelleLio.Models.Models
{
using System.Collections.Generic;

    public class BILookup : BaseModel
    {
        public BILookup()
        {
            Children = new List<BILookup>();
        }

        public long LookupId { get; set; }
        public string Code { get; set; }
        public string Text { get; set; }
        public string Lang { get; set; }
        public string Level { get; set; }
        public List<BILookup> Children { get; set; }
    }
}
