/*
 * Holds the C# text templates that the shared code-template base calls to write generated classes.
 * It writes the namespace, class headers and footers, constructors, properties, enums and a
 * factory class as raw C# text. It also answers brace-based questions about each output line,
 * which drive indentation and blank lines. The namespace header must be paired with the file
 * footer, and each class header with the class footer, because each pair opens and closes one
 * brace.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.CodeDom.Compiler;
using System.ComponentModel;
using OxmLibrary.OxmCodeGeneration.Properties;
namespace OxmLibrary.OxmCodeGeneration
{
    public class CsharpCodeTemplates : CodeTemplateBase
    {
        public CsharpCodeTemplates() :base()
        {
            // Type names are mapped through a conversion table built from the embedded C#
            // conversion resource text by the base class helper.
            typeConversion = LoadConversionsFromText(Resources.CSharpTypeConversion);
        }
        #region protected override
        public override string SerializableAttribute
        {
            get { return "[Serializable()]\r\n"; }
        }
		public override string DisplayName
		{
			get { return "CSharp" ; }
		}
		public override string Language
		{
			get { return "CS"; }
		}
		public override void WriteAssignFieldWithValue(System.IO.TextWriter sb, PropertyDescriptor pd)
		{
			string defaultValue = pd.DefaultValue;
			// Defaults for string-typed properties are wrapped in double quotes, with backslashes
			// and quotes escaped, so a default of abc becomes "abc"; other types are written
			// verbatim.
			if (pd.PType.StartsWith("string"))
			{
				defaultValue = '"' + defaultValue.Replace("\\", "\\\\").Replace("\"", "\\\"") + '"';
			}
			sb.Write("{0} = {1};\r\n", pd.PName, defaultValue);
		}
		public override void WriteClassTemplateFooter(System.IO.TextWriter sb, ClassDescriptor cd)
		{
			sb.WriteLine("}");
		}
		public override string GetAttribute(string attributeName, params string[] parameters)
		{
			string attributesSingleString = string.Join(",", parameters);
			// Parameters are joined as given, so callers must supply any quotes themselves:
			// GetAttribute("XmlElement", "\"a\"", "Order=1") yields [XmlElement("a",Order=1)].
			return string.Format("[{0}({1})]\r\n", attributeName, attributesSingleString);
		}
		public override void InnerWriteClassTemplateHeader(System.IO.TextWriter sb, ClassDescriptor cd, string InheritsFrom,bool enableDataBinding)
		{
			// The format slots are name {0}, colon {2}, base {1}; the colon is written only when a
			// base type is given, e.g. "public partial class Foo : ElementBase"; without a base the
			// interface list starts with it.
			sb.Write("public partial class {0} {2} {1}", cd.OxmName, InheritsFrom, (InheritsFrom != string.Empty ? ":" : string.Empty));
            // With a base type the interface is appended after a comma; without one it gets its
            // own colon, as in "public partial class Foo  : INotifyPropertyChanged".
            if (enableDataBinding)
            {
                sb.Write(InheritsFrom != string.Empty ? ", INotifyPropertyChanged" : ": INotifyPropertyChanged");
            }
            sb.WriteLine();
			sb.WriteLine("{\r\n");
            // Emits the event and the OnPropertyChanged helper that the full-property setters call
            // when data binding is enabled.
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
			// Only classes whose InheritsFrom is not "Nothing" get an ElementName override. It
			// returns the XML ClassName, while the type itself is named OxmName; the factory
			// switch uses the same filter.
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
            // The class descriptor is enumerated as name/descriptor pairs, and only properties
            // with a non-empty DefaultValue get an assignment.
            foreach (KeyValuePair<string, PropertyDescriptor> kvp in cd.Where(a=>!string.IsNullOrEmpty(a.Value.DefaultValue)))
            {
                WriteAssignFieldWithValue(sb, kvp.Value);
            }
			sb.WriteLine("}");
		}
		public override void WriteDepthZeroConstructor(System.IO.TextWriter sb, ClassDescriptor cd)
		{
			sb.Write("public {0}(string xml)\r\n", cd.OxmName);
			sb.WriteLine("{");
			// The generated constructor parses the string with XElement, so the output needs
			// System.Xml.Linq imported, then maps it onto the object under this class's
			// ElementName.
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
            // The generated enum name is the descriptor name with "enu" appended, so Color becomes
            // Colorenu.
            sb.Write("public enum {0}enu {{{1}", ed.Name, "\r\n");
            int i = 1;
            string trimmed, toWrite, xmlEnumAttribute;
            foreach (KeyValuePair<string, string> kvp in ed.ValuesAndComments())
            {
                // A value that changes when non-letters are trimmed cannot be used as an
                // identifier. It gets a generated name plus an XmlEnumAttribute carrying the
                // original text. When that name is exactly "item", a counter starting at 1 is
                // appended, giving item1, item2 and so on.
                trimmed = TextHelper.TrimNonLetters(kvp.Key);
                toWrite = trimmed != kvp.Key ? "item" + tn : kvp.Key;
                if (trimmed != kvp.Key && toWrite == "item") { toWrite = toWrite + (i++); }
                xmlEnumAttribute = trimmed != kvp.Key ? String.Format("[XmlEnumAttribute(\"{0}\")]",kvp.Key) : string.Empty;
                sb.Write("   ");
                // A comma is written before every entry except the one matching the first value,
                // so the list has no leading comma.
                if (kvp.Key != ed.Values[0]) { sb.Write(","); }
                if (!string.IsNullOrEmpty(kvp.Value)) { sb.Write("\r\n///<summary>{0}</summary>\r\n", kvp.Value); }
                sb.Write("{0}{1}", xmlEnumAttribute, toWrite);
            }
            sb.WriteLine(" }");
        }
		public override void WriteFactoryLayer(System.IO.TextWriter sb, bool AddSerializeableAttribute, string localName, List<ClassDescriptor> ClassDetails)
		{
			if (AddSerializeableAttribute) { sb.Write("[Serializable()]\r\n"); }
			sb.Write("public class {0}Factory : ElementBase", localName);
			// Records the factory's class name in TextHelper as a side effect, where other code
			// can read it.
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
			foreach (ClassDescriptor cd in ClassDetails.Where(a=>a.InheritsFrom!="Nothing"))
			{
				sb.Write("case \"{0}\":", cd.ClassName);
				sb.WriteLine();
				// Depth-1 classes are constructed with the param argument; all others use the
				// parameterless constructor.
				sb.Write("   return new {0}({1});", cd.OxmName, (cd.Depth == 1 ? "param" : string.Empty));
				sb.WriteLine();
			}
			sb.Write("}\r\n");
			// An element name with no matching case makes Produce return null.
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
		public override void InternalWriteFullProperty(System.IO.TextWriter sb, PropertyDescriptor pd, List<string> Attributes, string propertyType, string validationRegex,GenerationConfiguration config)
		{
            string overrideGenericType = propertyType;
            if (pd.PMaxCount > 1)
            {
                // With custom collections the type becomes CollectionType<T>, for example
                // List<int>; otherwise it becomes an array, int[].
                overrideGenericType = (config.UseCustomCollections ? config.CollectionTypeForGeneration + "<" : string.Empty)+ overrideGenericType  + (config.UseCustomCollections ? ">" : "[]");
            }
            sb.Write("private {0} _{1};\r\n", overrideGenericType, pd.PName);
			sb.WriteLine();
			WriteAttributes(sb, pd, validationRegex);
			sb.Write("public {0} {1}\r\n", overrideGenericType, pd.PName);
			sb.WriteLine("{");
			sb.Write("get\r\n{");
			sb.WriteLine();
            // Only custom collections are created lazily in the getter; array-typed properties
            // stay null until assigned.
            if (config.UseCustomCollections && pd.PMaxCount > 1)
            {
                sb.Write("if (_{0} == null)\r\n", pd.PName);
                sb.Write("  _{0} = new {1}();\r\n", pd.PName, overrideGenericType);
               
            }
			sb.Write("return _{0};\r\n}}\r\n", pd.PName);
			sb.WriteLine("set\r\n");
			sb.WriteLine("{");
			sb.Write("_{0} = value;\r\n", pd.PName);
            if (config.EnableDataBinding)
            {
                // Relies on the OnPropertyChanged method emitted by InnerWriteClassTemplateHeader
                // when its binding flag is set.
                sb.Write("OnPropertyChanged(\"{0}\");\r\n", pd.PName);
            }
			sb.WriteLine("}");
			sb.WriteLine();
			sb.WriteLine("}");
		}
		public override void WriteIndexer(System.IO.TextWriter sb, string PropertyName, string ClassName)
		{
			// The indexer's element type is the class name with "oxm" appended, and it forwards to
			// the named collection property.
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
			sb.Write("public string {0}InnerText {{ get; set; }}", ClassName);
			sb.WriteLine();
		}
		public override void WriteNameSpaceDecleration(System.IO.TextWriter sb, string NameSpace)
		{
			sb.Write("using {0};\r\n", NameSpace);
		}
		public override void WriteXmlComment(System.IO.TextWriter sb, string Comment)
		{
			sb.WriteLine("/// <summary>");
			// Split treats ';', '\r' and '\n' as separate delimiters and drops empty pieces, so
			// each segment becomes its own /// line.
			foreach (string item in Comment.Split(";\r\n".ToCharArray(),StringSplitOptions.RemoveEmptyEntries))
			{
				sb.Write("/// {0}\r\n", item.Replace("\r\n","\r\n"));
			}
			sb.WriteLine("/// </summary>");
		}
        #endregion
        #region private
        /// <summary>
        /// Writes, in order, the XML-attribute marker, an element-name override when it differs
        /// from the property name, and the regex validator. The regex is placed in a verbatim
        /// string so its backslashes survive.
        /// </summary>
        private void WriteAttributes(System.IO.TextWriter sb, PropertyDescriptor pd, string validationRegex)
        {
            if (pd.IsAttribute) sb.Write("[{0}(\"{1}\")]\r\n", "OxmXmlAttribute", pd.PName);
            if (pd.OverRideName != pd.PName && !string.IsNullOrEmpty(pd.OverRideName)) sb.Write("[{0}(\"{1}\")]\r\n", "OxmOverrideElementName", pd.OverRideName);
            if (!string.IsNullOrEmpty(validationRegex)) sb.Write("[{2}(@\"{0}\")]{1}", validationRegex, "\r\n", "OxmRegexValidatorAttribute");
        }

        public override bool DecreaseIndentBeforeWriting(string currentLine)
        {
            // A line that only closes, such as "}", is outdented before it is written.
            return currentLine.IndexOf('}') != -1 && currentLine.IndexOf('{') == -1;
        }
        public override bool DecreaseIndentAfterWriting(string currentLine)
        {
            // A line that both opens and closes, such as "get { return _x; }", reports true here
            // and also for IncreaseIndentAfterWriting.
            return currentLine.IndexOf('}') != -1 && currentLine.IndexOf('{') != -1;
        }
        public override bool IncreaseIndentAfterWriting(string currentLine)
        {
            return (currentLine.IndexOf('{') != -1);
        }
        public override bool CheckForEmptyLine(string currentLine, string nextLine)
        {
            // Asks for a blank line after a closing brace unless the next line is just another
            // "}", so nested closers stay together.
            return (currentLine.IndexOf('}') != -1 && nextLine.Trim() != "}");
        }

        #endregion
        #region Tree Generation
        public override void InternalWriteAutomaticProperty(System.IO.TextWriter sb, PropertyDescriptor pd, List<string> Attributes, string propertyType, string validationRegex, GenerationConfiguration config)
        {
            // Auto properties get the same attributes and collection typing as full properties,
            // but have no backing field, no lazy creation and no change notification.
            WriteAttributes(sb, pd, validationRegex);
            string overrideGenericType = propertyType;
            if (pd.PMaxCount > 1)
            {
                overrideGenericType = (config.UseCustomCollections ? config.CollectionTypeForGeneration + "<" : string.Empty) + propertyType + (config.UseCustomCollections ? ">" : "[]");
            }
            sb.Write("public {0}", overrideGenericType);
            sb.Write(" {0} {{ get; set; }}", pd.PName);
            sb.WriteLine();
        }
        #endregion
      
        #region Extended Generation
        public override String TypeOf(string TypeName)
        {
            return string.Format("typeof({0})", TypeName);
        }
        public override string LanguageNameForCodeDOM
        {
            get { return "C#"; }
        }
        public override void OutPropertyTypeName(System.IO.TextWriter writer, PropertyDescriptor prop)
        {
            // Writes the normalized type followed by the name, for example "int Count".
            writer.Write(NormalizeDataType(prop.PType));
            writer.Write(" {0}", prop.PName);
        }
        #endregion
    }



}
