/*
 * Plain data holder with two string properties and a string list, without logic.
 */
using System.Collections.Generic;

namespace Library
{
    public class RelationData
    {
        public string Field { get; set; }

        public string Table { get; set; }

        public List<string> ReturnField { get; set; }

    }
}
