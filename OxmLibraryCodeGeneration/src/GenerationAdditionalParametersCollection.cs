/*
 * Holds named code-generation settings sorted by key, each storing its value as a string and
 * converting it back to a requested type on read. Entries are added once per key, and the
 * Properties view only updates values for keys already present. The collection round-trips through
 * XML as a plain list of entries, so the runtime type recorded at construction is lost after
 * loading.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace OxmLibrary.CodeGeneration
{
    [Serializable]
    [Editor("OxmLibrary.GUI.AdditionalPropertiesUIEditor, OxmStylizer, Version=1.0.0.0, Culture=neutral, PublicKeyToken=null", "System.Drawing.Design.UITypeEditor, System.Drawing, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
    public class GenerationAdditionalParametersCollection : IXmlSerializable
    {
        [NotifyParentProperty(true)]
        [Browsable(false)]
        public SortedList<string, GenerationAdditionalParameters> Parameters { get; private set; }

        /// <summary>
        /// The getter builds a fresh key-to-string dictionary on each call, so editing that copy
        /// does not change the collection; the setter ignores null input and skips keys not already
        /// present.
        /// </summary>
        public Dictionary<string, string> Properties
        {
            get 
            {
                return Parameters.ToDictionary(a => a.Key, b => b.Value.Value); 
            }
            set
            {
                if (value == null)
                    return;
                foreach (var prop in value)
                {
                    GenerationAdditionalParameters par;
                    if (Parameters.TryGetValue(prop.Key, out par))
                        par.Value = prop.Value;
                }
            }
        }
        public GenerationAdditionalParametersCollection()
        {
            Parameters = new SortedList<string,GenerationAdditionalParameters>();
        }

        public override string ToString()
        {
            return "Additional - Click to expand";
        }

        /// <summary>
        /// A duplicate key leaves the existing entry in place and returns false.
        /// </summary>
        public bool Add(GenerationAdditionalParameters item)
        {
            if (!Parameters.ContainsKey(item.Key))
            {
                Parameters.Add(item.Key, item);
                return true;
            }
            return false;
        }

        public bool Add(string key, object value, string displayName)
        {
            if (!Parameters.ContainsKey(key))
            {
                GenerationAdditionalParameters par = new GenerationAdditionalParameters(key, value, displayName);
                Parameters.Add(key, par);
                return true;
            }
            return false;
        }

        /// <summary>
        /// The SortedList indexer throws KeyNotFoundException for a missing key; otherwise the
        /// stored string is converted by GetValue.
        /// </summary>
        public T Get<T>(string key)
        {
            return Parameters[key].GetValue<T>();
        }

        #region IXmlSerializable Members

        public XmlSchema GetSchema()
        {
            return null;
        }

        /// <summary>
        /// ReadStartElement consumes the wrapper element around the serialized list. Entries are
        /// appended to whatever is already held, so a key already present or repeated in the XML
        /// makes Parameters.Add throw ArgumentException.
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
            XmlSerializer xs = new XmlSerializer(typeof(List<GenerationAdditionalParameters>));
            reader.ReadStartElement();
            List<GenerationAdditionalParameters> list = (List<GenerationAdditionalParameters>)
               xs.Deserialize(reader);
            reader.ReadEndElement();

            foreach (var item in list)
                Parameters.Add(item.Key, item);
        }

        public void WriteXml(XmlWriter writer)
        {
            // Values come out in key order, so the written list is sorted by key.
            List<GenerationAdditionalParameters> list = Parameters.Values.ToList();
            XmlSerializer xs = new XmlSerializer(typeof(List<GenerationAdditionalParameters>));
            xs.Serialize(writer, list);
        }

        #endregion
    }

    [Serializable]
    public class GenerationAdditionalParameters
    {
        [Browsable(false)]
        public string Key { get; set; }
        public string Value { get; set; }
        [Browsable(false)]
        public string DisplayName { get; set; }
        /// <summary>
        /// Left out by XmlSerializer, so after loading from XML this is null.
        /// </summary>
        [Browsable(false)]
        [XmlIgnore]
        public Type PropertyType { get; private set; }
        /// <summary>
        /// XmlSerializer needs this parameterless constructor to create entries during ReadXml.
        /// </summary>
        public GenerationAdditionalParameters() { }
        /// <summary>
        /// A null value throws at value.ToString(); PropertyType records the value's runtime type,
        /// such as Int32 for 5, while Value holds "5".
        /// </summary>
        public GenerationAdditionalParameters(string key, object value, string displayName)
        {
            this.Key = key;
            this.Value = value.ToString();
            this.DisplayName = displayName;
            this.PropertyType = value.GetType();
        }
        public T1 GetValue<T1>()
        {
            return (T1)TypeHandling.Parse(typeof(T1), this.Value);
        }
    }
}
