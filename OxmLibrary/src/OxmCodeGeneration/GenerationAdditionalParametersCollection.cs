/*
 * Keeps named generation parameters in a list sorted by key and lets them be read, added and
 * updated, and saved as XML. Values are exposed as a string dictionary whose setter only updates
 * keys that are already present. Add refuses duplicate keys and never replaces an entry. ReadXml
 * and WriteXml store the parameters as one serialized list inside the element that encloses this
 * object.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using System.ComponentModel;
using System.ComponentModel.Design;

namespace OxmLibrary.OxmCodeGeneration
{
    [Serializable]
    [Editor("OxmStylizer.AdditionalPropertiesUIEditor, OxmStylizer, Version=1.0.0.0, Culture=neutral, PublicKeyToken=null", "System.Drawing.Design.UITypeEditor, System.Drawing, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
    public class GenerationAdditionalParametersCollection : IXmlSerializable
    {
        /// <summary>
        /// Sorted by key, so Properties, Values and the written XML all come out in key order.
        /// </summary>
        [Browsable(false)]
        [NotifyParentProperty(true)]
        public SortedList<string, GenerationAdditionalParameters> Parameters { get; private set; }

        public Dictionary<string, string> Properties
        {
            get
            {
                // Builds a new dictionary on every read, so changing the returned dictionary does
                // not change the parameters.
                return this.Parameters.ToDictionary(a => a.Key, b => b.Value.Value);
            }
            set
            {
                // A null assignment leaves everything as it is, and keys that are not already
                // present are skipped, so assignment never adds parameters.
                if (value == null)
                {
                    return;
                }
                foreach(var item in value)
                {
                    if (this.Parameters.ContainsKey(item.Key))
                    {
                        this.Parameters[item.Key].Value = item.Value;
                    }
                }
            }
        }

        public GenerationAdditionalParametersCollection()
        {
            this.Parameters = new SortedList<string, GenerationAdditionalParameters>();
        }
        public override string ToString()
        {
            return "Additional - Click to expand";
        }
        public bool Add(GenerationAdditionalParameters item)
        {
            // On a duplicate key the existing entry stays and false is returned.
            if (!this.Parameters.ContainsKey(item.Key))
            {
                this.Parameters.Add(item.Key, item);
                return true;
            }
            return false;
        }
        public bool Add(string key, object value, string displayName)
        {
            if (!this.Parameters.ContainsKey(key))
            {
                var newParam = new GenerationAdditionalParameters(key, value, displayName);
                this.Parameters.Add(key, newParam);
                return true;
            }
            return false;
        }
        public T1 Get<T1>(string key)
        {
            // A missing key throws from the SortedList indexer rather than returning a default.
            return this.Parameters[key].GetValue<T1>();
        }

        public XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(XmlReader reader)
        {
            var ser = new XmlSerializer(typeof(List<GenerationAdditionalParameters>));
            // Steps into the enclosing element so the serializer sees the list element, then
            // closes it again after reading.
            reader.ReadStartElement();
            var newParams = (List<GenerationAdditionalParameters>)ser.Deserialize(reader);
            reader.ReadEndElement();
            foreach (var param in newParams)
            {
                // Entries are added to whatever is already present, and a key that is already
                // present makes SortedList.Add throw.
                this.Parameters.Add(param.Key, param);
            }
        }

        public void WriteXml(XmlWriter writer)
        {
            // Values come in key order, and they are written inside the enclosing element that
            // ReadXml steps into.
            var parametersToSave = this.Parameters.Values.ToList();
            var ser = new XmlSerializer(typeof(List<GenerationAdditionalParameters>));
            ser.Serialize(writer, parametersToSave);
        }
    }
}
