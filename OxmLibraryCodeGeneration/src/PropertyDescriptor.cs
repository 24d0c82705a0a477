/*
 * Builds descriptors of generated-class properties from XSD element and attribute declarations,
 * from CodeDom members, or for the xmlns attribute. ElementParser follows ref and type links
 * recursively and caches each result in the schema's PropertiesParsedCache by owning class,
 * namespace and name. ParseAttribute does the same work for attributes, without a cache. Both
 * derive the name, the type string, the maximum count, the default, the comments and the complex
 * flag. The IOxmGenerator that was set in the constructor or through SetGenerator turns a
 * descriptor into code text, and AsCodeParameter turns it into a CodeDom parameter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using System.CodeDom;
using System.Xml.Serialization;

namespace OxmLibrary.CodeGeneration
{
    [Serializable]
    public class PropertyDescriptor : IEquatable<PropertyDescriptor>
    {
        /// <summary>
        /// Used only by ToFullProperty and ToAutomaticProperty; the parameterless constructor
        /// leaves it null until SetGenerator is called.
        /// </summary>
        private IOxmGenerator generator;

        public PropertyDescriptor()
        {
            Comments = string.Empty;
            DefaultValueOnly = false;
            IsAttribute = false;
            CustomAttributes = new List<CodeAttributeDeclaration>();
        }

        public PropertyDescriptor(IOxmGenerator generator)
            : this()
        {
            this.generator = generator;
        }

        [XmlIgnore]
        public List<CodeAttributeDeclaration> CustomAttributes { get; private set; }
        [XmlAttribute]
        public string DefaultValue { get; set; }
        [XmlIgnore]
        public bool TypeDescriptionInsideElement { get; set; }

        [XmlAttribute]
        public bool Complex { get; set; }
        public string Comments { get; set; }

        [XmlAttribute]
        public bool DefaultValueOnly { get; set; }

        [XmlIgnore]
        public object Contents { get; set; }

        public bool IsAttribute { get; set; }

        /// <summary>
        /// 1 for a single value. Both "unbounded" and array members map to 10, and any value of 2
        /// or more makes AsCodeParameter emit a collection type.
        /// </summary>
        public int PMaxCount { get; set; }

        public string PName { get; set; }

        /// <summary>
        /// Holds more than a bare type name: complex types end in "oxm", enum types carry the
        /// class-name prefix, and pattern restrictions append ":pattern1|pattern2".
        /// </summary>
        public string PType { get; set; }

        [XmlIgnore]
        public Type PropType { get; set; }

        public string OverRideName { get; set; }

        /// <summary>
        /// Only type, name and attribute-or-element kind are compared, so descriptors that differ
        /// in count, default or comments are equal.
        /// </summary>
        public bool Equals(PropertyDescriptor other)
        {
            return (
                this.PType == other.PType &&
                this.PName == other.PName &&
                this.IsAttribute == other.IsAttribute
            );
        }

        public void SetGenerator(IOxmGenerator generator)
        {
            this.generator = generator;
        }


        internal static PropertyDescriptor ElementParser(
            ClassDescriptor cd,
            XElement elem,
            XSchemaCollection schema,
            Dictionary<string, ClassDescriptor> Classes
        )
        {
            // The cache key is the owning class, the element's namespace and its name, or its ref
            // when it has no name, so local elements of one name in different classes stay apart.
            string cacheRefKey = cd.ClassName + ":" + elem.Name.NamespaceName + (elem.Attribute("name") ?? elem.Attribute("ref")).Value;

            // A cache hit returns the same shared instance, which is why the ref branch below
            // clones before it changes anything.
            if (schema.PropertiesParsedCache.ContainsKey(cacheRefKey))
            {
                return schema.PropertiesParsedCache[cacheRefKey];
            }

            var prop = internalElementParser(cd, elem, schema, Classes);

            if (prop != null)
            {
                // The name is made a valid identifier before caching, so cached entries already
                // hold the adjusted name.
                prop.PName = cd.Generator.Provider.CreateValidIdentifier(prop.PName);
            }

            // The recursive parse can already have stored this same key. For example, an element
            // named foo whose type is a definition named foo in the same namespace gives the same
            // key. In that case the first stored entry is kept.
            if(!schema.PropertiesParsedCache.ContainsKey(cacheRefKey))
            {
                schema.PropertiesParsedCache.Add(cacheRefKey, prop);
            }

            return prop;
        }
        static PropertyDescriptor internalElementParser(
            ClassDescriptor cd,
            XElement elem,
            XSchemaCollection schema,
            Dictionary<string, ClassDescriptor> Classes
        )
        {
            // Follows ref first, then type. A type prefixed xs: or xsd: is a built-in type and is
            // not looked up.
            XAttribute refAtt = elem.Attribute("ref");
            if (refAtt == null)
            {
                refAtt = elem.Attribute("type");
                if (refAtt != null && System.Text.RegularExpressions.Regex.IsMatch(refAtt.Value, @"(xs)d?:"))
                {
                    refAtt = null;
                }
            }

            string comments = XSDHelpers.ParseAnnotation(elem);

            PropertyDescriptor ret = new PropertyDescriptor(cd.Generator);

            // For example, maxOccurs="3" gives 3 and maxOccurs="unbounded" gives 10. Text that is
            // not a number makes int.Parse throw.
            ret.PMaxCount = 1;
            XAttribute maxOccurs = elem.Attribute("maxOccurs");
            if (maxOccurs != null)
            {
                if (maxOccurs.Value.Equals("unbounded", StringComparison.OrdinalIgnoreCase))
                {
                    ret.PMaxCount = 10;
                }
                else if (maxOccurs.Value != null)
                {
                    ret.PMaxCount = int.Parse(maxOccurs.Value);
                }
            }

            XAttribute defaultValue = elem.Attribute("default");
            if (defaultValue != null)
            {
                ret.DefaultValue = defaultValue.Value;
            }

            if (refAtt != null)
            {
                // Strips any prefix, so "tns:Address" is looked up as "Address"; the fallback
                // search below uses the full text.
                string referenceValue = refAtt.Value.Split(':').Last();

                XElement refElemDef = schema.Element(a => (
                    a.Attribute("name") != null &&
                    ReferenceEquals(a, elem) == false &&
                    a.Attribute("name").Value == referenceValue
                ));

                if (refElemDef == null)
                {
                    refElemDef = schema.Descendants().Where(a => a.Attribute("name") != null).FirstOrDefault(a => a.Attribute("name").Value == refAtt.Value);
                }

                // When nothing is found, or only the element itself, parsing falls through to the
                // element's own declaration.
                if (refElemDef != null && ReferenceEquals(refElemDef, elem) == false)
                {
                    XAttribute refName = elem.Attribute("name");
                    // The referenced definition is parsed recursively through the cache; the
                    // overrides below go to a copy, so the cached descriptor stays as it is.
                    PropertyDescriptor propDef = (PropertyDescriptor)ElementParser(cd, refElemDef, schema, Classes).MemberwiseClone();
                    // A default, name or maxOccurs on the referring element overrides the
                    // referenced definition.
                    if (ret.DefaultValue != null)
                    {
                        propDef.DefaultValue = ret.DefaultValue;
                    }
                    if (refName != null)
                    {
                        propDef.PName = refName.Value;
                    }
                    if (maxOccurs != null)
                    {
                        // A count on the referring element carries over, unbounded or numeric.
                        propDef.PMaxCount = ret.PMaxCount;
                    }
                    return propDef;
                }
            }


            // This path requires a name attribute, so an element whose ref cannot be resolved and
            // that has no name throws here.
            ret.PName = elem.Attribute("name").Value;
            // Searches all descendants, so a complexType nested at any depth marks the element as
            // complex.
            XElement ctxElement = elem.Descendants().FirstOrDefault(a => a.Name.LocalName == "complexType");

            bool isComplex = (ctxElement != null || elem.Name.LocalName == "complexType");
            XAttribute typeAtt = elem.Attribute("type");
            if (isComplex && typeAtt == null)
            {
                // An inline complex type takes the element's own name as its type name.
                typeAtt = new XAttribute("type", ret.PName);
            }

            // An element with no type and no complex content is treated as xsd:string.
            XAttribute finalTypeAtt = typeAtt ?? new XAttribute("type", "xsd:string");

            XElement simpleRef = schema.AcquireSimpleType(finalTypeAtt.Value, elem);

            // A type with no prefix, or with a prefix other than xs or xsd, counts as external,
            // meaning a generated class rather than a built-in type.
            bool isExternal = (!System.Text.RegularExpressions.Regex.IsMatch(finalTypeAtt.Value, @"(xs)d?:"));

            // For example, type="tns:Addr" with no simple type found gives Complex true, while
            // type="xs:int" gives false. Any simple type found makes it false.
            ret.Complex = ((isComplex || isExternal) && simpleRef == null);

            ret.IsAttribute = false;
            var types = finalTypeAtt.Value.Split(':');
            // For an inline complex element named Order, PType becomes "Order" and then
            // "Orderoxm". OverRideName stays "Order" because an unprefixed type counts as
            // external. For type="tns:Addr" both become "Addr".
            ret.PType = isComplex ? ret.PName : types.Last();
            ret.OverRideName = isExternal ? ret.PType : ret.PName;

            if (isComplex)
            {
                ret.PType += "oxm";
            }

            ret.TypeDescriptionInsideElement = (ctxElement != null);

            // The restriction base replaces the type, and patterns are joined with "|". For
            // example, base xs:string with patterns [0-9]+ and [a-z]+ gives
            // "string:[0-9]+|[a-z]+".
            if (simpleRef != null)
            {
                var restriction = simpleRef.Elements().FirstOrDefault(a => (a.Name.LocalName == "restriction"));
                if (restriction != null)
                {
                    ret.PType = (restriction.Attribute("base") ?? new XAttribute("base", "xsd:string")).Value.Split(':').Last();
                }
                if (restriction != null)
                {
                    var rxElems = restriction.Elements().Where(a => (a.Name.LocalName == "pattern")).ToList();
                    if (rxElems != null && rxElems.Count > 0)
                    {
                        ret.PType = ret.PType + ":" + String.Join("|", rxElems.Select(a => a.Attribute("value").Value).ToArray());
                    }
                }
            }

            // Enum type names end in "enu" and are qualified with the owning class. For example,
            // Statusenu in class Order becomes OrderStatusenu.
            if (ret.PType.EndsWith("enu"))
            {
                ret.PType = cd.ClassName + ret.PType;
                ret.OverRideName = cd.ClassName + ret.OverRideName;
            }

            ret.Comments = comments ?? string.Empty;
            return ret;
        }

        internal static PropertyDescriptor ParseAttribute(
            XElement subElem,
            XSchemaCollection schema,
            ClassDescriptor cd
        )
        {
            var ret = internalParseAttribute(subElem, schema, cd);

            if (ret != null)
            {
                // For example, "max-size" becomes "max_size". Unlike elements, attributes are not
                // cached and not passed through CreateValidIdentifier.
                ret.PName = ret.PName.Replace('-', '_');
            }

            return ret;
        }

        private static PropertyDescriptor internalParseAttribute(XElement subElem, XSchemaCollection schema, ClassDescriptor cd)
        {
            XElement comments = subElem.Elements().FirstOrDefault(a => a.Name.LocalName == "annotation");
            PropertyDescriptor ret = new PropertyDescriptor(cd.Generator);
            var defaultValue = subElem.Attribute("default");
            if (defaultValue != null)
            {
                ret.DefaultValue = defaultValue.Value;
            }
            ret.PMaxCount = 1;
            ret.IsAttribute = true;
            ret.Complex = false;
            // The comment is the text of the annotation's first child element.
            ret.Comments = comments != null ? comments.Elements().FirstOrDefault().Value : string.Empty;
            XAttribute parentName = subElem.Attribute("name");

            XElement simpleRef = null;
            bool hasEnum;

            XAttribute reference = subElem.Attribute("ref") ?? subElem.Attribute("type");

            // A non-built-in ref or type must resolve to a schema definition. Otherwise null is
            // returned, and ParseAttribute passes that null on.
            if (reference != null && !System.Text.RegularExpressions.Regex.IsMatch(reference.Value, @"(xs)d?:"))
            {
                XElement attTypeDef = schema.Element(reference.Value);
                if (attTypeDef == null)
                {
                    return null;
                }
                // The simple type is either a child of the definition or the definition itself.
                simpleRef = attTypeDef.Elements().FirstOrDefault(a => a.Name.LocalName == "simpleType");
                if (simpleRef == null && attTypeDef.Name.LocalName == "simpleType")
                    simpleRef = attTypeDef;

                comments = attTypeDef.Elements().FirstOrDefault(a => a.Name.LocalName == "annotation");
                ret.Comments = comments != null ? comments.Elements().FirstOrDefault().Value : string.Empty;
                // A referenced attribute takes the reference text as its name, prefix included; a
                // named attribute keeps its own name.
                ret.PName = (subElem.Attribute("name") ?? reference).Value;

                hasEnum = simpleRef != null ? simpleRef.Descendants().Any(a => a.Name.LocalName == "enumeration") : false;

                parentName = attTypeDef.Attribute("name");
                // An enumeration gives the definition's name plus "enu"; any other simple type
                // becomes "string", whatever its base.
                ret.PType = hasEnum ? parentName.Value + "enu" : "string";
            }
            else
            {
                ret.PName = subElem.Attribute("name").Value;
                simpleRef = subElem.Elements().FirstOrDefault(a => a.Name.LocalName == "simpleType");
                hasEnum = simpleRef != null ? simpleRef.Descendants().Any(a => a.Name.LocalName == "enumeration") : false;
                // With no type attribute, an inline enumeration gives the attribute's name plus
                // "enu" and anything else gives "string". A given type only loses its prefix, so
                // "xs:int" becomes "int".
                XAttribute typeAtt = subElem.Attribute("type") ?? new XAttribute("type", hasEnum ? ret.PName + "enu" : "string");
                ret.PType = typeAtt.Value.Split(':').Last();
            }

            // Among attributes, only enumerations are marked complex.
            ret.Complex = hasEnum;

            if (simpleRef != null)
            {
                // Patterns are appended only when the type is plain "string", so enum and other
                // typed attributes keep their bare type.
                if (ret.PType == "string")
                {
                    var restriction = simpleRef.Elements().FirstOrDefault(a => (a.Name.LocalName == "restriction"));
                    if (restriction != null)
                    {
                        var rxElems = restriction.Elements().Where(a => (a.Name.LocalName == "pattern")).ToList();
                        if (rxElems != null && rxElems.Count > 0)
                        {
                            ret.PType = ret.PType + ":" + String.Join("|", rxElems.Select(a => a.Attribute("value").Value).ToArray());
                        }
                    }
                }
            }

            ret.OverRideName = ret.PName;
            if (ret.PType.EndsWith("enu"))
            {
                ret.PType = cd.ClassName + ret.PType;
                ret.OverRideName = cd.ClassName + ret.OverRideName;
            }

            return ret;
        }

        public string ToFullProperty(string propertyType, string validationRegex)
        {
            // Passes true for a full property and false for an automatic one. The generator must
            // have been set, or this call fails.
            return this.generator.PropertyToString(this, true, propertyType, validationRegex);
        }

        public string ToAutomaticProperty(string propertyType, string validationRegex)
        {
            return this.generator.PropertyToString(this, false, propertyType, validationRegex);
        }

        public static PropertyDescriptor FromCodeMemberProperty(CodeMemberProperty property, IOxmGenerator generator)
        {
            // An array type yields its element type and a count of 10, so AsCodeParameter later
            // treats the member as a collection.
            return new PropertyDescriptor(generator)
            {
                PName = property.Name,
                PType = property.Type.ArrayElementType != null ? property.Type.ArrayElementType.BaseType : property.Type.BaseType,
                PMaxCount = property.Type.ArrayElementType != null ? 10 : 1,
                IsAttribute = false,
                Complex = false
            };
        }

        public static PropertyDescriptor FromCodeFieldProperty(CodeMemberField property, IOxmGenerator generator)
        {
            return new PropertyDescriptor(generator)
            {
                PName = property.Name,
                PType = property.Type.ArrayElementType != null ? property.Type.ArrayElementType.BaseType : property.Type.BaseType,
                PMaxCount = property.Type.ArrayElementType != null ? 10 : 1,
                IsAttribute = false,
                Complex = false
            };
        }

        public CodeParameterDeclarationExpression AsCodeParameter(
            string CollectionName,
            FieldDirection direction,
            Func<string, string> NormalizeTypes
        )
        {
            CodeParameterDeclarationExpression retParam = new CodeParameterDeclarationExpression();
            retParam.Name = PName;
            retParam.Direction = direction;
            // For example, with PMaxCount 10, CollectionName "List" and PType "int", the base type
            // is "List" and NormalizeTypes("int") becomes its element type.
            if (PMaxCount < 2)
            {
                retParam.Type = new CodeTypeReference()
                {
                    ArrayRank = 0,
                    ArrayElementType = null,
                    BaseType = NormalizeTypes(PType),
                    Options = CodeTypeReferenceOptions.GenericTypeParameter
                };
            }
            else
            {
                retParam.Type = new CodeTypeReference()
                {
                    ArrayRank = 1,
                    ArrayElementType = new CodeTypeReference()
                    {
                        BaseType = NormalizeTypes(PType)
                    },
                    BaseType = CollectionName,
                    Options = CodeTypeReferenceOptions.GenericTypeParameter
                };
            }
            return retParam;
        }

        internal static PropertyDescriptor XMLNSAttribute(XAttribute targetNamespace, IOxmGenerator generator)
        {
            // Produces a string attribute named xmlns whose only value is its default, the
            // schema's target namespace.
            return new PropertyDescriptor(generator)
            {
                IsAttribute = true,
                DefaultValueOnly = true,
                PropType = typeof(string),
                PType = "string",
                Complex = false,
                DefaultValue = targetNamespace.Value,
                OverRideName = "xmlns",
                PName = "xmlns",
                PMaxCount = 1
            };
        }
    }
}
