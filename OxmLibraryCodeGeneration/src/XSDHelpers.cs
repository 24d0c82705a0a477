using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace OxmLibrary.CodeGeneration
{
    /// <summary>
    /// Reads the items of a schema into class and enumeration descriptors.
    /// </summary>
    public static class XSDHelpers
    {
        /// <summary>
        /// A complexType becomes a class of its name, an element with an inline complexType a class
        /// of the element's name, and each element with an inline complexType inside it a class one
        /// depth further. A name already in classes is left as it is.
        /// </summary>
        public static void RecursiveParse(IOxmGenerator generator, XElement item, Dictionary<string, ClassDescriptor> classes, Dictionary<string, EnumerationDescriptor> enumerations, int depth, XSchemaCollection schema)
        {
            var complexType = item.Name.LocalName == "complexType" ? item
                : item.Name.LocalName == "element" ? Child(item, "complexType") : null;
            var name = item.Attribute("name");
            if (complexType == null || name == null || classes.ContainsKey(name.Value))
                return;

            var cd = new ClassDescriptor(complexType, ParseAnnotation(item), schema, name.Value, classes, generator) { Depth = depth };
            classes.Add(name.Value, cd);

            foreach (var attribute in Owned(complexType, "attribute"))
            {
                AddEnumeration(attribute, cd, enumerations, schema);
            }
            foreach (var element in Owned(complexType, "element"))
            {
                RecursiveParse(generator, element, classes, enumerations, depth + 1, schema);
            }
        }

        /// <summary>
        /// Adds each element of a sequence, choice or all to the class, nested groups included.
        /// </summary>
        public static void SequenceParser(ClassDescriptor cd, XElement group, XSchemaCollection schema, Dictionary<string, ClassDescriptor> classes)
        {
            foreach (var child in group.Elements())
            {
                switch (child.Name.LocalName)
                {
                    case "element":
                        var prop = PropertyDescriptor.ElementParser(cd, child, schema, classes);
                        if (prop != null)
                            cd.Add(prop.PName, prop);
                        break;
                    case "sequence":
                    case "choice":
                    case "all":
                        SequenceParser(cd, child, schema, classes);
                        break;
                }
            }
        }

        /// <summary>
        /// An extension makes the class derive from its base and adds the extension's elements and
        /// attributes.
        /// </summary>
        public static void ParseComplexContent(ClassDescriptor cd, XElement complexContent, XSchemaCollection schema, Dictionary<string, ClassDescriptor> classes)
        {
            var extension = Child(complexContent, "extension");
            if (extension == null)
                return;
            cd.InheritsFrom = extension.Attribute("base").Value.Split(':').Last();
            foreach (var child in extension.Elements())
            {
                if (child.Name.LocalName == "attribute")
                {
                    var prop = PropertyDescriptor.ParseAttribute(child, schema, cd);
                    if (prop != null)
                        cd.Add(prop.PName, prop);
                }
                else
                    SequenceParser(cd, child, schema, classes);
            }
        }

        public static string ParseAnnotation(XElement element)
        {
            var annotation = Child(element, "annotation");
            var documentation = annotation != null ? Child(annotation, "documentation") : null;
            return documentation != null ? documentation.Value.Trim() : string.Empty;
        }

        /// <summary>
        /// An attribute typed by a simple type that lists enumeration values gets an enumeration
        /// named as the attribute's property type less its "enu".
        /// </summary>
        static void AddEnumeration(XElement attribute, ClassDescriptor cd, Dictionary<string, EnumerationDescriptor> enumerations, XSchemaCollection schema)
        {
            var prop = PropertyDescriptor.ParseAttribute(attribute, schema, cd);
            if (prop == null || !prop.PType.EndsWith("enu"))
                return;
            var name = prop.PType.Substring(0, prop.PType.Length - 3);
            if (enumerations.ContainsKey(name))
                return;
            var reference = attribute.Attribute("ref") ?? attribute.Attribute("type");
            var definition = reference != null ? schema.Element(reference.Value) : attribute;
            var simpleType = definition.Name.LocalName == "simpleType" ? definition : Child(definition, "simpleType");
            var enumeration = new EnumerationDescriptor { Name = name };
            foreach (var value in simpleType.Descendants().Where(a => a.Name.LocalName == "enumeration"))
            {
                enumeration.Add(value.Attribute("value").Value, ParseAnnotation(value));
            }
            enumerations.Add(name, enumeration);
        }

        static XElement Child(XElement element, string localName)
        {
            return element.Elements().FirstOrDefault(a => a.Name.LocalName == localName);
        }

        /// <summary>
        /// The descendants of a complexType with the given name that belong to it, not to a
        /// complexType nested in it.
        /// </summary>
        static IEnumerable<XElement> Owned(XElement complexType, string localName)
        {
            return complexType.Descendants().Where(a => a.Name.LocalName == localName &&
                a.Ancestors().First(b => b.Name.LocalName == "complexType") == complexType);
        }
    }
}
