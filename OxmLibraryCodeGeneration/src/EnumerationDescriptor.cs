using System;
using System.Collections.Generic;
using System.Linq;

namespace OxmLibrary.CodeGeneration
{
    /// <summary>
    /// An enumeration found in a schema: its name without the "enu" suffix, and its values each
    /// with the documentation text at the same position in Comments.
    /// </summary>
    [Serializable]
    public class EnumerationDescriptor
    {
        public EnumerationDescriptor()
        {
            Values = new List<string>();
            Comments = new List<string>();
        }

        public string Name { get; set; }

        public List<string> Values { get; set; }

        public List<string> Comments { get; set; }

        public void Add(string value, string comment)
        {
            Values.Add(value);
            Comments.Add(comment ?? string.Empty);
        }

        public IEnumerable<KeyValuePair<string, string>> ValuesAndComments()
        {
            return Values.Select((value, i) => new KeyValuePair<string, string>(value, Comments[i]));
        }
    }
}
