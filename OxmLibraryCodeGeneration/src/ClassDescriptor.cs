/*
 * Describes one class to be generated from an XML Schema complex type, as a dictionary from
 * property key to PropertyDescriptor. The schema constructor walks the type's child elements. It
 * hands sequences, choices and complex content to XSDHelpers, and turns attributes and simple
 * content into properties itself. The generator given at construction is passed to each property
 * created here and renders the whole class in ToString. Equals accepts an approximate match of
 * properties, and Merge folds another descriptor's properties, order and aliases into this one.
 * WriteXml and ReadXml store and reload the descriptor using one fixed element order.
 */
using System;
using System.CodeDom;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace OxmLibrary.CodeGeneration
{
    [Serializable]
    public class ClassDescriptor : Dictionary<string, PropertyDescriptor>, IXmlSerializable, IEquatable<ClassDescriptor>
    {
        /// <summary>
        /// Passed to every PropertyDescriptor this class creates and used by ToString; it is null
        /// after the parameterless constructor until Generator is set.
        /// </summary>
        private IOxmGenerator generator;
        private List<CodeConstructor> additionalConstructors;
        [XmlIgnore]
        public List<CodeAttributeDeclaration> CustomAttributes { get; private set; }
        /// <summary>
        /// Leaves Aliases and the generator unset; ReadXml assigns Aliases when a descriptor is
        /// reloaded.
        /// </summary>
        public ClassDescriptor()
        {
            additionalConstructors = new List<CodeConstructor>();
            CustomAttributes = new List<CodeAttributeDeclaration>();
            InheritsFrom = string.Empty;
        }

        public ClassDescriptor(IOxmGenerator generator)
            : this()
        {
            Aliases = new List<string>();
            this.generator = generator;
        }

        /// <summary>
        /// Yields entries in dictionary order but skips those marked DefaultValueOnly, so
        /// OrderInClass gives them no position.
        /// </summary>
        private IEnumerable<KeyValuePair<string,PropertyDescriptor>> GetEnumerator()
        {
            foreach (var pair in this)
            {
                if (pair.Value.DefaultValueOnly)
                {
                    continue;
                }

                yield return pair;
            }
        }

        public List<CodeConstructor> AdditionalConstructors
        {
            get { return additionalConstructors; }
        }

        public ClassDescriptor(XContainer complexType, string comments, XSchemaCollection schema, string className,Dictionary<string, ClassDescriptor> classes, IOxmGenerator generator)
            : this(generator)
        {
            // ClassName strips this three-character suffix again: className "Order" gives OxmName
            // "Orderoxm" and ClassName "Order".
            OxmName = className + "oxm";

            if (generator.TargetNamespaceAware)
            {
                // Reads targetNamespace from the root element of the document holding this type,
                // not from the type itself; when present it becomes a property under the key
                // "xmlns".
                var targetNamespace =
                    complexType.Document.Elements().FirstOrDefault().Attribute("targetNamespace");
                if (targetNamespace != null)
                {
                    Add("xmlns", PropertyDescriptor.XMLNSAttribute(targetNamespace, generator));

                }
            }


            Comments = comments;
            foreach (var subElem in complexType.Elements())
            {
                switch (subElem.Name.LocalName)
                {
                    case "choice":
                        XSDHelpers.SequenceParser(this, subElem, schema, classes);
                        break;
                    case "all":
                    case "sequence":
                        XSDHelpers.SequenceParser(this, subElem, schema, classes);
                        break;
                    case "attribute":
                        // ParseAttribute may return null, in which case the attribute adds
                        // nothing.
                        var prop = PropertyDescriptor.ParseAttribute(subElem, schema, this);
                        if (prop != null)
                        {
                            Add(prop.PName, prop);
                        }
                        break;
                    case "simpleContent":
                        ParseSimpleContent(subElem, schema);
                        break;
                    case "complexContent":

                        XSDHelpers.ParseComplexContent(this, subElem, schema, classes);
                        break;
                }
            }
        }
        [XmlIgnore]
        public IOxmGenerator Generator
        {
            get { return generator; }
            set { generator = value; }
        }
        [XmlElement]
        public List<string> Aliases { get; private set; }
        [XmlAttribute]
        public string ClassName
        {
            get
            {
                // Assumes OxmName ends with the three-character suffix; an OxmName shorter than
                // three characters makes Substring throw.
                return OxmName.Substring(0, OxmName.Length - 3);
            }
        }
        [XmlElement]
        public string Comments { get; set; }
        [XmlAttribute]
        public int Depth { get; set; }
        [XmlAttribute]
        public bool HasInnerTextProperty { get; set; }
        [XmlElement]
        public string InheritsFrom { get; set; }
        [XmlAttribute]
        public string OxmName { get; set; }

        [XmlIgnore]
        public List<PropertyDescriptor> Properties
        {
            // Builds a new list on each call, so adding to or removing from it does not change the
            // dictionary.
            get { return Values.ToList(); }
        }

        public PropertyDescriptor AddProperty(string propName, string propType)
        {
            PropertyDescriptor prop = new PropertyDescriptor(generator)
                                          {
                                              PType = propType,
                                              PMaxCount = 1,
                                              IsAttribute = false,
                                              Comments = string.Empty
                                          };
            // A type ending in "oxm" marks a complex property named after the type minus that
            // suffix: type "Addressoxm" gives PName and OverRideName "Address", while the
            // dictionary key stays propName.
            prop.Complex = prop.PType.EndsWith("oxm");
            prop.PName = prop.Complex ? propType.Substring(0, propType.Length - 3) : propName;
            prop.OverRideName = prop.Complex ? propType.Substring(0, propType.Length - 3) : prop.PName;
            Add(propName, prop);
            return prop;
        }

        public bool Equals(ClassDescriptor other)
        {
            /**
             * LOL ok so heres the dilemma.  If there is a lot of permutations, but 80% of the props are the same, it should
             * be okay to say that we've already written an oxm here. Obviously the props might be more specific, and we 
             * would lose out on seeing the check.  But...I think this is what we need.
             * **/
            int similarities = Values.Count(a => other.Values.Any(a.Equals));
            var maxdiff = Math.Abs(Math.Max(this.Count - similarities, other.Count - similarities));
            // Complex properties here with no equal in other; any such property rules out the
            // approximate match.
            var complexCount = Values.Count(a => a.Complex && !other.Values.Any(a.Equals));

            // Example: this has 5 properties and other has 6, with 4 matching and the unmatched
            // one here not complex. Then 4 >= max(1, 2) and maxdiff = max(1, 2) = 2 < 3, so both
            // count as equal if InheritsFrom matches. The thresholds use only this side's Count
            // and complex properties, so a.Equals(b) and b.Equals(a) can differ.
            var isEqualEnough = similarities >= Math.Max(1, Count - 3) && Count > 1 && maxdiff < 3 && complexCount == 0;
            var isLiterallyTheSame = similarities == Count && similarities == other.Count;
            return (isEqualEnough || isLiterallyTheSame) && InheritsFrom == other.InheritsFrom;
        }

        public XmlSchema GetSchema()
        {
            // Returning null follows the IXmlSerializable convention of supplying no schema.
            return null;
        }

        public void ReadXml(XmlReader reader)
        {
            // Reads the attributes WriteXml put on the current element; the written ClassName is
            // not read back, since it derives from OxmName.
            Depth = Convert.ToInt32(reader.GetAttribute("Depth"));
            HasInnerTextProperty = Convert.ToBoolean(reader.GetAttribute("HasInnerTextProperty"));
            OxmName = reader.GetAttribute("OxmName");

            // Moves into the element's content, where the Aliases list comes first; the reads
            // below follow WriteXml's order.
            reader.Read();

            XmlSerializer serializer = new XmlSerializer(typeof(List<string>));
            Aliases = serializer.Deserialize(reader) as List<string>;
            if (reader.Name == "Comments")
            {
                Comments = reader.ReadElementString("Comments");
            }
            if (reader.Name == "InheritsFrom")
            {
                InheritsFrom = reader.ReadElementString("InheritsFrom");
            }

            serializer = new XmlSerializer(typeof(PropertyDescriptor));
            // Steps into the Properties element; each Deserialize consumes one property, and the
            // loop stops at the closing tag.
            reader.Read();
            while (!(reader.NodeType == XmlNodeType.EndElement))
            {
                var prop = serializer.Deserialize(reader) as PropertyDescriptor;
                reader.MoveToContent();
                if (prop != null)
                {
                    // Reloaded properties are keyed by PName, so a key that differed from its
                    // PName, as after AddProperty with a complex type, comes back under PName.
                    Add(prop.PName, prop);
                }
            }
            if (reader.NodeType == XmlNodeType.EndElement && reader.Name == "Properties")
            {
                reader.Read();
            }
            // Consumes the end tag of the descriptor's own element, leaving the reader after it.
            reader.Read();

        }

        public override string ToString()
        {
            return generator.ClassToString(this);
        }

        public PropertyDescriptor TryToAddInnerText(int depth)
        {
            if (Count == 0 && !HasInnerTextProperty)
            {
                // Only an empty class without inner text gets one: ClassName "Price" gives a
                // string property "PriceInnerText". Otherwise null is returned and nothing
                // changes.
                var inText = new PropertyDescriptor(generator) { Complex = false, PType = "string", PMaxCount = 1 };

                HasInnerTextProperty = true;
                inText.PName = ClassName + "InnerText";
                Add(inText.PName, inText);
                return inText;
            }
            else
                return null;
        }

        public void WriteXml(XmlWriter writer)
        {
            writer.WriteAttributeString("ClassName", ClassName);
            writer.WriteAttributeString("Depth", Depth.ToString());
            writer.WriteAttributeString("HasInnerTextProperty", HasInnerTextProperty.ToString());
            writer.WriteAttributeString("OxmName", OxmName);

            var serializer = new XmlSerializer(typeof(List<string>));
            serializer.Serialize(writer, Aliases);
            writer.WriteElementString("Comments", Comments);
            writer.WriteElementString("InheritsFrom", InheritsFrom);
            serializer = new XmlSerializer(typeof(PropertyDescriptor));
            writer.WriteStartElement("Properties");
            // Properties are written in dictionary key order, and ReadXml adds them back in that
            // order.
            foreach (var key in this.Keys)
            {
                serializer.Serialize(writer, this[key]);
            }
            writer.WriteEndElement();


        }

        internal int OrderInClass(string propertyName)
        {

            // Positions are 1-based; 0 means the key is absent or marked DefaultValueOnly.
            int i = 1;
            foreach (var prop in GetEnumerator())
            {
                if (prop.Key == propertyName) return i;
                i++;
            }


            return (0);
        }

        public void Merge(ClassDescriptor check)
        {
            var toRemove = string.Empty;
            // Only inner-text keys that check has and this lacks are handled, and this gains its
            // own inner text only while empty. check is changed in place: the last such key is
            // removed from it, so it is not merged in as a second property.
            foreach (var missingProperty in check.Where(a => !ContainsKey(a.Key)))
            {
                if (missingProperty.Key.EndsWith("InnerText"))
                {
                    if (!HasInnerTextProperty)
                    {
                        TryToAddInnerText(0);
                    }
                    toRemove = missingProperty.Key;
                }
            }
            if (toRemove != string.Empty)
            {
                check.Remove(toRemove);
            }

            var allProps = Keys.Union(check.Keys).ToList();

            // Orders all keys by the sum of their positions in both descriptors, taking this
            // descriptor's property where both have the key. Example: this has A(1), B(2) and
            // check has B(1), C(2), so A scores 1, C 2 and B 3, giving A, C, B. OrderBy is stable,
            // so ties keep union order.
            var ordered = allProps.Select(i => new  { i,  order = OrderInClass(i) + check.OrderInClass(i)}).OrderBy(a=>a.order).Select(a=>ContainsKey(a.i)?this[a.i]:check[a.i]).ToList();
            this.Clear();
            // Entries are re-added under their PName, so keys that differed from PName change
            // here.
            ordered.ForEach(a => Add(a.PName, a));
            // For shared properties, the larger maximum occurrence count wins; they are matched by
            // PName, the key they now have here.
            foreach (var prop in check.Where(a => ContainsKey(a.Value.PName)))
            {
                var original = this[prop.Value.PName];
                original.PMaxCount = Math.Max(original.PMaxCount, prop.Value.PMaxCount);
            }

            // check's class name is recorded once as an alias of this class.
            if (!Aliases.Contains(check.ClassName))
            {
                Aliases.Add(check.ClassName);
            }
        }

        internal void ParseSimpleContent(XElement subElem, XSchemaCollection schema)
        {
            var restriction = subElem.Elements().FirstOrDefault(el => el.Name.LocalName == "restriction");
            // Inner text is added only while the class is still empty; if an xmlns property came
            // first, none is added and the patterns below are dropped.
            var inText = TryToAddInnerText(0);
            if (inText != null)
            {
                if (restriction != null)
                {
                    var pattern = restriction.Elements().Where(a => a.Name.LocalName == "pattern").ToList();
                    if (pattern != null && pattern.Count > 0)
                    {
                        // Pattern values are appended after a colon and joined by bars: patterns
                        // p1 and p2 give "string:p1|p2".
                        inText.PType = inText.PType + ":" + String.Join("|", pattern.Select(a => a.Attribute("value").Value).ToArray());
                    }

                }
            }

            // Attributes are gathered from all descendants, so those nested inside an extension or
            // restriction are found too.
            foreach (var att in subElem.Descendants().Where(a => a.Name.LocalName == "attribute"))
            {
                var prop = PropertyDescriptor.ParseAttribute(att, schema, this);
                if (prop != null) Add(prop.PName, prop);
            }
        }

        public void DeleteProperty(string item)
        {
            // Removes by dictionary key, which may differ from the property's PName.
            Remove(item);
        }

        public void AddConstructor(CodeConstructor member)
        {
            // Constructors are only stored here and exposed through AdditionalConstructors.
            additionalConstructors.Add(member);
        }
    }
}
