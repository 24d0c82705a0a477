using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace OxmLibrary.CodeGeneration
{
    /// <summary>
    /// Infers classes from an XML sample: each element with child elements or attributes becomes a
    /// class, and its attributes and child elements its properties.
    /// </summary>
    public class XmlInferingHelpers
    {
        readonly IOxmGenerator generator;

        public XmlInferingHelpers(IOxmGenerator generator)
        {
            this.generator = generator;
        }

        /// <summary>
        /// Gives the element's class and every class found under it.
        /// </summary>
        public List<ClassDescriptor> TurnElementIntoClass(XElement element, int depth)
        {
            var name = element.Name.LocalName;
            var descriptor = new ClassDescriptor(generator) { OxmName = name + "oxm", Depth = depth };
            // Element text is kept only when the element has no child elements.
            if (!element.HasElements && element.Value != string.Empty)
                descriptor.TryToAddInnerText(depth);
            foreach (var attribute in element.Attributes())
            {
                var prop = NewProperty(attribute.Name.LocalName, TypeOf(attribute.Value));
                prop.IsAttribute = true;
                descriptor.Add(prop.PName, prop);
            }
            var found = new List<ClassDescriptor> { descriptor };
            found.AddRange(ParseElements(element.Elements(), descriptor, depth, name));
            return found;
        }

        /// <summary>
        /// Adds a property for each name among the elements, the first of each name standing for
        /// the others, and gives the classes found under them.
        /// </summary>
        public List<ClassDescriptor> ParseElements(IEnumerable<XElement> elements, ClassDescriptor descriptor, int depth, string className)
        {
            var found = new List<ClassDescriptor>();
            foreach (var group in elements.GroupBy(a => a.Name))
            {
                var element = group.First();
                var name = element.Name.LocalName;
                var value = element.Value;
                int attributes = element.Attributes().Count();
                var valueAttribute = element.Attribute("value") ?? element.Attribute("Value");
                // A lone xmlns attribute on a leaf does not make it a class.
                if (!element.HasElements && attributes == 1 && element.Attributes().First().Name.LocalName.ToLower() == "xmlns")
                    attributes--;
                // A leaf whose only attribute is value takes its type from that attribute.
                if (!element.HasElements && attributes == 1 && valueAttribute != null)
                {
                    value = valueAttribute.Value;
                    attributes--;
                }

                PropertyDescriptor prop;
                if (element.Elements().Count() + attributes > 0)
                {
                    found.AddRange(TurnElementIntoClass(element, depth + 1));
                    prop = NewProperty(name, name + "oxm");
                    prop.Complex = true;
                }
                else
                    prop = NewProperty(name, TypeOf(value));
                if (group.Count() > 1 || PossibleArray(name, className))
                    prop.PMaxCount = 10;
                descriptor.Add(prop.PName, prop);
            }
            return found;
        }

        PropertyDescriptor NewProperty(string name, string type)
        {
            return new PropertyDescriptor(generator) { PName = name, OverRideName = name, PType = type, PMaxCount = 1 };
        }

        static string TypeOf(string value)
        {
            int number;
            bool flag;
            if (int.TryParse(value, out number))
                return "int";
            if (bool.TryParse(value, out flag))
                return "bool";
            return "string";
        }

        /// <summary>
        /// Plural test: "item" matches "items", "itemlist" or "itemies".
        /// </summary>
        static bool PossibleArray(string name, string parent)
        {
            name = name.ToLower();
            parent = parent.ToLower();
            return name + "s" == parent || name + "list" == parent || name.Substring(0, name.Length - 1) + "ies" == parent;
        }
    }
}
