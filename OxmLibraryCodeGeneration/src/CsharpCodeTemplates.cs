/*
 * Generates C# source text for OXM classes, writing it through a TextWriter: file and namespace
 * wrappers, class headers and footers, constructors, properties, enumerations, indexers and a
 * factory class. Each Write call emits unindented text with explicit "\r\n" breaks, and the brace
 * tests near the end decide indentation and blank lines from whether a line holds '{' or '}'.
 * Paired header and footer methods each open and close one brace, so a caller must pair them to
 * keep the output balanced. The constructor loads the type conversion table from a resource, and
 * WriteFactoryLayer records the factory name in TextHelper.FactoryName as shared static state.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.ComponentModel;
using System.Xml.Linq;
using System.Linq;

namespace OxmLibrary.CodeGeneration
{
    public class CsharpCodeTemplates : CodeTemplateBase
    {
        /// <summary>
        /// Fills the inherited typeConversion table from the CSharpTypeConversion resource text, so
        /// type mapping works from construction on.
        /// </summary>
        public CsharpCodeTemplates()
        {
            typeConversion =  LoadConversionsFromText(Properties.Resources.CSharpTypeConversion);
        }

        public override string SerializableAttribute
        {
            get { return "[Serializable()]\r\n"; }
        }
        

        public override string DisplayName
        {
            get { return "CSharp"; }
        }

        public override string Language
        {
            get { return "CS"; }
        }


        public override void WriteAssignFieldWithValue(TextWriter sb, PropertyDescriptor pd)
        {
            string defaultValue = pd.DefaultValue;
            // Only types whose name starts with "string" get their default wrapped in double
            // quotes, with backslashes and quotes escaped. Every other default is written verbatim
            // and must already be a valid C# literal.
            if (pd.PType.StartsWith("string")) defaultValue = '"' + defaultValue.Replace("\\", "\\\\").Replace("\"", "\\\"") + '"';

            // The assignment targets the public property name, not a backing field, so the
            // generated setter runs.
            sb.Write("{0} = {1};\r\n", pd.PName, defaultValue);
        }

        public override void WriteClassTemplateFooter(System.IO.TextWriter sb, ClassDescriptor cd)
        {
            sb.WriteLine("}");
        }

        /// <summary>
        /// Joins the parameters verbatim with commas, so string arguments must arrive already
        /// quoted; for example ("XmlElement", "\"a\"", "Order=1") gives [XmlElement("a",Order=1)],
        /// and no parameters give [XmlElement()].
        /// </summary>
        public override string GetAttribute(string attributeName, params string[] parameters)
        {
            string strAttribute = string.Join(",", parameters);

            return string.Format("[{0}({1})]\r\n", attributeName, strAttribute);
        }

        public override void InnerWriteClassTemplateHeader(System.IO.TextWriter sb, ClassDescriptor cd, string InheritsFrom, bool enableDataBinding)
        {
            // The format arguments are out of order: {0} is the class name, {2} is the colon and
            // {1} is the base. The colon appears only when InheritsFrom is non-empty; without a
            // base the interface list starts with it.
            sb.Write("public partial class {0} {2} {1}", cd.OxmName, InheritsFrom, InheritsFrom != string.Empty ? ":" : string.Empty);
            // With a base class the interface is appended after a comma; otherwise the colon is
            // written here instead.
            if (enableDataBinding)
            {
                sb.Write(InheritsFrom != string.Empty ? ", INotifyPropertyChanged" : ": INotifyPropertyChanged");
            }
            sb.WriteLine();
            sb.WriteLine("{\r\n");
            
            // Emits the PropertyChanged event and the OnPropertyChanged helper that full property
            // setters call when data binding is on.
            if (enableDataBinding)
            {
                sb.WriteLine("public event PropertyChangedEventHandler PropertyChanged;\r\n");
                sb.WriteLine("public void OnPropertyChanged(string propertyname)");
                sb.WriteLine("{");
                sb.WriteLine("if (PropertyChanged != null)");
                sb.WriteLine("{");
                sb.WriteLine("PropertyChanged(this, new PropertyChangedEventArgs(propertyname));");
                sb.WriteLine("}");
                sb.WriteLine("}\r\n");
            }


            // The ElementName override, returning the XML class name, is written only for classes
            // whose InheritsFrom is not "Nothing"; WriteFactoryLayer uses the same filter.
            if (cd.InheritsFrom != "Nothing")
            {
                sb.Write("public override string ElementName\r\n");
                sb.Write("{{\r\nget {{ return \"{0}\";  }} \r\n}}\r\n", cd.ClassName);
            }
        }

        public override void InternalWriteDefaultValueConstructor(System.IO.TextWriter sb, ClassDescriptor cd)
        {
            sb.Write("public {0}()\r\n", cd.OxmName);
            sb.WriteLine("{");
            // Only properties with a non-empty default get an assignment; with none, the
            // constructor body is empty.
            foreach (var p in cd.Where(a => !string.IsNullOrEmpty(a.Value.DefaultValue)))
            {
                WriteAssignFieldWithValue(sb, p.Value);

            }
            sb.WriteLine("}");

        }

        
        public override void WriteDepthZeroConstructor(System.IO.TextWriter sb, ClassDescriptor cd)
        {
            sb.Write("public {0}(string xml)\r\n", cd.OxmName);
            sb.WriteLine("{");
            // The generated constructor parses the XML string and maps it onto the new instance
            // through MapToPackage, using the class's ElementName.
            sb.Write("XElement _xml = XElement.Parse(xml);");
            sb.WriteLine();
            sb.Write("this.MapToPackage(_xml, ElementName);");
            sb.WriteLine();
            sb.WriteLine("}");
        }

        public override void WriteEmptyConstructor(System.IO.TextWriter sb, ClassDescriptor cd)
        {
            sb.Write("public {0}()\r\n", cd.OxmName);
            sb.WriteLine("{");
            sb.WriteLine("}");
        }

        public override void WriteEnumeration(System.IO.TextWriter sb, EnumerationDescriptor ed)
        {
            sb.WriteLine("[Serializable]");
            // Every enum name gets the suffix "enu".
            sb.Write( "public enum {0}enu {{{1}" , ed.Name, "\r\n");

            int counter = 1;

            foreach (var item in ed.ValuesAndComments() )
            {
                // A key that is not a valid identifier becomes "item" followed by its letters and
                // digits, and the XmlEnumAttribute written below maps the new name back to the
                // original XML text.
                string valueName = provider.IsValidIdentifier(item.Key) ? item.Key : "item" + TextHelper.TrimNonLettersAndDigits(item.Key);

                // if all characters have been cut, then we need to give a unique name
                if (valueName != item.Key && valueName == "item") valueName = valueName + "Empty" + (counter++).ToString();

                string attr = (valueName != item.Key) ? string.Format("[XmlEnumAttribute(\"{0}\")]", item.Key) : string.Empty;
            
                sb.Write("   ");
                // Every value after the first is preceded by a comma; the first is recognised by
                // comparing its key with ed.Values[0].
                if (item.Key != ed.Values[0]) sb.Write(",");

                // The documentation comment goes after the comma and before the value name, so the
                // separator stays on the previous line.
                if (!String.IsNullOrEmpty(item.Value)) sb.Write("\r\n///<summary>{0}</summary>\r\n", item.Value.Trim());

                sb.Write("{0}{1}", attr, valueName);
            }
            sb.WriteLine(" }");
        }

        public override void WriteFactoryLayer(System.IO.TextWriter  sb, bool AddSerializeableAttribute, String localName, List<ClassDescriptor> ClassDetails)
        {
            if (AddSerializeableAttribute) sb.Write("[Serializable()]\r\n");
            
            sb.Write("public class {0}Factory : ElementBase", localName);
            // Side effect: the factory class name is stored in a static member for later use.
            TextHelper.FactoryName = localName + "Factory";
            sb.WriteLine();
            sb.Write("{\r\n");
            sb.Write("public override string ElementName\r\n");
            sb.Write("{\r\n");
            sb.Write("get { return \"Factory Layer\"; }\r\n");
            sb.Write("}\r\n");
            sb.Write("public override ElementBase Produce(string element, string param)");
            sb.WriteLine();
            sb.Write("{\r\n");
            sb.Write("switch (element)");
            sb.WriteLine();
            sb.Write("{\r\n");
            

            // Each class passing the filter becomes one switch case keyed by its XML class name;
            // depth-1 classes are built with the param argument through their string constructor,
            // the rest with no arguments, and an unmatched name returns null.
            foreach (var cd in ClassDetails.Where(a => a.InheritsFrom != "Nothing" ))
            {

                sb.Write("case \"{0}\":", cd.ClassName);
                sb.WriteLine();
                sb.Write("   return new {0}({1});", cd.OxmName , cd.Depth == 1 ? "param" : string.Empty );
                sb.WriteLine();
            }

            sb.Write("}\r\n");
            sb.Write("return null;");
            sb.WriteLine();
            sb.Write("}\r\n");
            sb.Write("}\r\n");

        }

        public override void WriteFileTemplateFooter(System.IO.TextWriter sb)
        {
            sb.WriteLine("}");
        }

        public override void WriteFileTemplateHeader(System.IO.TextWriter sb, string CurrentNamespace)
        {
            sb.WriteLine("\r\n");
            sb.Write("namespace {0}\r\n", CurrentNamespace);
            sb.WriteLine("{");
        }

        public override void InternalWriteFullProperty(System.IO.TextWriter sb, PropertyDescriptor pd, List<string> Attributes, string propertyType, string validationRegex, GenerationConfiguration config)
        {
            string fieldType = propertyType;
            // A property with PMaxCount above 1 becomes a collection; with propertyType "Item" and
            // CollectionTypeForGeneration "List" this gives "List<Item>", and without custom
            // collections it gives "Item[]".
            if (pd.PMaxCount > 1) fieldType = (config.UseCustomCollections ?  config.CollectionTypeForGeneration + "<" : string.Empty) + fieldType + (config.UseCustomCollections ? ">" : "[]");

            sb.Write("private {0} _{1};\r\n", fieldType, pd.PName);
            sb.WriteLine();
            WriteAttributes(sb, pd, validationRegex);
            sb.Write("public {0} {1}\r\n", fieldType, pd.PName);
            sb.WriteLine("{");
            sb.Write("get\r\n{");
            sb.WriteLine();
            // Only custom collections are created lazily in the getter; an array field stays null
            // until set.
            if (config.UseCustomCollections && pd.PMaxCount > 1)
            {
                sb.Write("if (_{0} == null)\r\n", pd.PName);
                sb.Write("  _{0} = new {1}();\r\n", pd.PName, fieldType);
                
            }
            sb.Write("return _{0};\r\n}}\r\n", pd.PName);
            sb.WriteLine("set\r\n");
            sb.WriteLine("{");
            sb.Write("_{0} = value;\r\n", pd.PName);
            if (config.EnableDataBinding)
            {
                sb.Write("OnPropertyChanged(\"{0}\");\r\n", pd.PName);
            }
            sb.WriteLine("}");
            sb.WriteLine();
            sb.WriteLine("}");
        }

        public override void WriteIndexer(System.IO.TextWriter sb, string PropertyName, string ClassName)
        {
            // The indexer returns ClassName plus the suffix "oxm" and reads and writes through the
            // named collection property.
            sb.Write("public {0}oxm this[int indexer]", ClassName);
            sb.WriteLine();
            sb.WriteLine("{");
            sb.Write("get {{ return {0}[indexer]; }}", PropertyName);
            sb.WriteLine();
            sb.Write("set {{ {0}[indexer] = value; }}", PropertyName);
            sb.WriteLine();
            sb.WriteLine("}");
        }

        public override void WriteInnerTextProperty(System.IO.TextWriter sb, string ClassName)
        {
            sb.Write("public string {0}InnerText {{ get; set; }}", ClassName );
            sb.WriteLine();
        }

        public override void WriteNameSpaceDecleration(System.IO.TextWriter sb, string NameSpace)
        {
            sb.Write("using {0};\r\n", NameSpace);
        }

        public override void WriteXmlComment(System.IO.TextWriter sb, string Comment)
        {
            sb.WriteLine("/// <summary>");
            // Split takes each character as a separator, so the comment breaks into one line at
            // each ';', '\r' or '\n', and empty pieces are dropped.
            string[] parts = Comment.Split(";\r\n".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);

            foreach (var item in parts)
            {
                sb.Write("/// {0}\r\n", item.Replace("\r\n", "\r\n"));
            }
            sb.WriteLine("/// </summary>");
        }

        /// <summary>
        /// Writes the marker attributes in a fixed order: XML attribute, element name override
        /// (only when it differs from the property name), then the regex validator.
        /// </summary>
        private void WriteAttributes(TextWriter sb, PropertyDescriptor pd, string validationRegex)
        {
            if (pd.IsAttribute)
            {
                sb.Write("[{0}(\"{1}\")]\r\n", "OxmXmlAttribute", pd.PName);
            }

            if (pd.OverRideName != pd.PName && !String.IsNullOrEmpty(pd.OverRideName))
            {
                sb.Write("[{0}(\"{1}\")]\r\n", "OxmOverrideElementName", pd.OverRideName);
            }

            if (!String.IsNullOrEmpty(validationRegex))
            {
                // The regex goes into a verbatim string literal, so its backslashes reach the
                // generated code as written.
                sb.Write("[{2}(@\"{0}\")]{1}", validationRegex, "\r\n" ,"OxmRegexValidatorAttribute");
            }
        }

        public override bool DecreaseIndentBeforeWriting(string currentLine)
        {
            // A line that only closes a block, such as "}", is outdented before it is written.
            return (currentLine.IndexOf('}') != -1) && currentLine.IndexOf('{') == -1;
        }

        public override bool DecreaseIndentAfterWriting(string currentLine)
        {
            // A line holding both braces, such as "get { return _x; }", also triggers
            // IncreaseIndentAfterWriting, so the two changes can cancel out.
            return currentLine.IndexOf('}') != -1 && !(currentLine.IndexOf('{') == -1);
        }

        public override bool IncreaseIndentAfterWriting(string currentLine)
        {
            return !(currentLine.IndexOf('{') == -1);
        }


        public override bool CheckForEmptyLine(string currentLine, string nextLine)
        {
            // A blank line follows a line containing '}' unless the next line is a lone "}", so
            // consecutive closing braces stay together.
            return (currentLine.IndexOf('}') != -1 && nextLine.Trim() != "}");
        }

        public override void InternalWriteAutomaticProperty(TextWriter sb, PropertyDescriptor pd, List<string> Attributes, string propertyType, string validationRegex, GenerationConfiguration config)
        {
            WriteAttributes(sb, pd, validationRegex);

            string fieldType = propertyType;
            // Builds the same collection or array type as the full property, but emits an
            // auto-property with no backing field or change notification.
            if (pd.PMaxCount > 1) fieldType = (config.UseCustomCollections ?  config.CollectionTypeForGeneration + "<" : string.Empty) + propertyType + (config.UseCustomCollections ? ">" : "[]");

            sb.Write("public {0}", fieldType);

            sb.Write(" {0} {{ get; set; }}", pd.PName);
            sb.WriteLine();
        }

        public override string TypeOf(string TypeName)
        {
            return string.Format("typeof({0})", TypeName);
        }


        public override string LanguageNameForCodeDOM
        {
            get { return "C#"; }
        }


        public override void OutPropertyTypeName(TextWriter writer, PropertyDescriptor prop)
        {
            writer.Write(NormalizeDataType( prop.PType));
            writer.Write(" {0}", prop.PName);
        }
    }
}
