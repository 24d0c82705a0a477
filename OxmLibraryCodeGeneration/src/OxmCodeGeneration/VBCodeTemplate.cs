/*
 * Writes Visual Basic source text for generated XML-mapped classes. Each override emits one
 * construct, such as a class header, property, constructor, enum or factory class, to a TextWriter
 * with CRLF line endings and no indentation of its own. Indentation is left to
 * DecreaseIndentBeforeWriting, IncreaseIndentAfterWriting and CheckForEmptyLine, which judge each
 * emitted line by its opening and closing keywords, so new constructs must use text those checks
 * recognise. When data binding is enabled, the class header writes an OnPropertyChanged method
 * that the property setters call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using OxmLibrary.CodeGeneration;

namespace OxmCodeGeneration
{
    public class VBCodeTemplate : CodeTemplateBase
    {
        public static readonly string[] IncreaseIndentOn = { "(End) Sub ", " Function " };

        public VBCodeTemplate()
        {
            // Each new template loads its type-conversion table from an embedded text resource.
            typeConversion = LoadConversionsFromText(OxmLibrary.CodeGeneration.Properties.Resources.CSharpTypeConversion);
        }

        #region implementation

        public override string SerializableAttribute
        {
            get
            {
                // The trailing " _" is the Visual Basic line continuation that attaches the
                // attribute to the declaration on the next line.
                return "<Serializable()> _\r\n";
            }
        }


        public override string DisplayName
        {
            get
            {
                return "Visual Basic";
            }
        }

        public override string Language
        {
            get
            {
                return "VB";
            }

        }

        public override void WriteAssignFieldWithValue(TextWriter sb, PropertyDescriptor pd)
        {
            string valueToWrite = pd.DefaultValue;
            // Only types whose name starts with "String", in any case, get quoted, with quotes
            // doubled; every other default is written as a raw literal, so it must already be
            // valid Visual Basic.
            if (pd.PType.StartsWith("String", StringComparison.OrdinalIgnoreCase)) valueToWrite = '"' + valueToWrite.Replace("\"", "\"\"") + '"';
            // For example, PName "Title", PType "String" and default Say "hi" produce Title = "Say
            // ""hi""".
            sb.Write("{0} = {1}\r\n", pd.PName, valueToWrite);
        }

        public override void WriteClassTemplateFooter(TextWriter sb, ClassDescriptor cd)
        {
            sb.WriteLine("End Class\r\n");

        }

        public override void InnerWriteClassTemplateHeader(TextWriter sb, ClassDescriptor cd, string InheritsFrom, bool enableDataBinding)
        {
            // Argument {2} is "Inherits" only when InheritsFrom is non-empty. Order with base
            // ElementBase gives "Public Partial Class Order" followed by "    Inherits
            // ElementBase"; with an empty base, the second line holds only spaces.
            sb.Write("Public Partial Class {0}\r\n    {2} {1}\r\n", cd.OxmName, InheritsFrom, InheritsFrom != string.Empty ? "Inherits" : string.Empty);
            if (enableDataBinding)
            {
                sb.Write("    Implements INotifyPropertyChanged\r\n");
            }
            sb.WriteLine();
            if (enableDataBinding)
            {
                // Setters call OnPropertyChanged when data binding is on, and it raises this
                // event.
                sb.WriteLine("Public Event PropertyChanged(ByVal sender As Object, ByVal e As System.ComponentModel.PropertyChangedEventArgs) Implements System.ComponentModel.INotifyPropertyChanged.PropertyChanged");
                sb.WriteLine("Public Sub OnPropertyChanged(ByVal Prop As String)");
                sb.WriteLine("RaiseEvent PropertyChanged(Me, New PropertyChangedEventArgs(Prop))");
                sb.WriteLine("End Sub");

            }
            // The ElementName override returns ClassName, the XML name, not OxmName. It is written
            // only for classes whose InheritsFrom is not "Nothing", the same classes the factory
            // can produce.
            if (cd.InheritsFrom != "Nothing")
            {
                sb.WriteLine("Public Overrides ReadOnly Property ElementName() As String");
                sb.WriteLine("Get");
                sb.Write("Return \"{0}\"{1}", cd.ClassName, Environment.NewLine);
                sb.WriteLine("End Get");
                sb.WriteLine("End Property");
            }
        }

        public override void InternalWriteDefaultValueConstructor(TextWriter sb, ClassDescriptor cd)
        {

            sb.WriteLine("Public Sub New()");
            // Only members with a non-empty default get an assignment; the others keep their
            // Visual Basic defaults.
            foreach (var Member in cd.Where(a => !string.IsNullOrEmpty(a.Value.DefaultValue)))
                WriteAssignFieldWithValue(sb, Member.Value);
            sb.WriteLine("End Sub\r\n");
        }

        public override void WriteDepthZeroConstructor(TextWriter sb, ClassDescriptor cd)
        {

            sb.WriteLine("Public Sub New(xml As String)");
            sb.WriteLine("Dim _xml As XElement = XElement.Parse(xml)");
            // The string is parsed into an XElement and mapped onto this instance under
            // ElementName, so malformed XML fails inside the generated constructor.
            sb.WriteLine("Me.MapToPackage(_xml, ElementName)");
            sb.WriteLine("End Sub\r\n");
                
        }

        public override void WriteEmptyConstructor(TextWriter sb, ClassDescriptor cd)
        {

            sb.WriteLine("Public Sub New()");           
            sb.WriteLine("End Sub\r\n");

        }

        public override void WriteEnumeration(TextWriter sb, EnumerationDescriptor ed)
        {

            // The enum name gets the suffix "enu". Each member writes its own leading line break
            // below.
            sb.Write("Public Enum {0}enu", ed.Name, "\r\n");
            int count = 1;
            foreach (var ValueAndComment in ed.ValuesAndComments())
            {
                var cleaned = OxmLibrary.TextHelper.TrimNonLetters(ValueAndComment.Key);
                var itemName = cleaned != ValueAndComment.Key ? "item" + cleaned : ValueAndComment.Key;
                if (cleaned != ValueAndComment.Key && itemName == "item") itemName += (count++).ToString();
                string att = cleaned != ValueAndComment.Key ? string.Format("<XmlEnumAttribute(\"{0}\")>", ValueAndComment.Key) : string.Empty;
                // A non-empty comment becomes a summary doc comment placed before the member.
                if (!string.IsNullOrEmpty(ValueAndComment.Value)) sb.Write("\r\n   '''<summary>{0}</summary>\r\n", ValueAndComment.Value);
                sb.Write("\r\n   {0}{1}", att, itemName);
            }
            sb.WriteLine();
            sb.WriteLine("End Enum\r\n");

        }

        public override void WriteFactoryLayer(TextWriter sb, bool AddSerializeableAttribute, string localName, List<ClassDescriptor>  ClassDetails)
        {
            if (AddSerializeableAttribute) sb.WriteLine(SerializableAttribute);
            // The factory class name is fixed. Its Produce method maps an XML element name to a
            // new instance of the matching generated class and returns Nothing for unknown names.
            sb.WriteLine("Public Class New1Factory");
            sb.WriteLine("   Inherits ElementBase");
            sb.WriteLine("Public Overrides ReadOnly Property ElementName() As String");
            sb.WriteLine("Get");
            sb.WriteLine("Return \"Factory Layer\"");
            sb.WriteLine("End Get");
            sb.WriteLine("End Property\r\n");
            sb.WriteLine("Public Overrides Function Produce(element As String, param As String) As ElementBase");
            sb.WriteLine("Select Case element");
            foreach (ClassDescriptor cd in ClassDetails.Where(a=>a.InheritsFrom!="Nothing") )
            {
                sb.Write("Case \"{0}\"\r\n", cd.ClassName);
                sb.WriteLine();
                // Depth-1 classes are constructed with the param argument; all others use their
                // parameterless constructor.
                sb.Write("   Return New {0}({1})", cd.OxmName, (cd.Depth == 1 ? "param" : string.Empty));
                sb.WriteLine();
            } // end foreach
            sb.WriteLine("End Select");
            sb.WriteLine("Return Nothing");
            sb.WriteLine("End Function");
            sb.WriteLine("End Class\r\n");
        }

        public override void WriteFileTemplateFooter(TextWriter sb)
        {
            sb.WriteLine("End Namespace");
        }

        public override void WriteFileTemplateHeader(TextWriter sb, string CurrentNameSpace)
        {
            sb.Write("Namespace {0}\r\n", CurrentNameSpace);
            sb.WriteLine();
        }

        public override string GetAttribute(string attributeName, params string[] parameters)
        {
            // For example, GetAttribute("XmlElement", "\"a\"", "1") yields <XmlElement("a",1)> _
            // followed by a line break.
            return string.Format("<{0}({1})> _\r\n", attributeName, string.Join(",", parameters));
        }


        void WriteAttributes(TextWriter sb, PropertyDescriptor pd, string validationRegex)
        {
            // Attributes are written in a fixed order: XML attribute marker, element-name
            // override, then regex validator. Each ends with a line continuation so all of them
            // attach to the property that follows.
            if (pd.IsAttribute)
            {
                sb.Write("<{0}(\"{1}\")> _\r\n", "OxmXmlAttribute", pd.PName);
            }

            // The override is skipped when it is empty or equal to the property name, because it
            // would change nothing.
            if (pd.OverRideName != pd.PName && !string.IsNullOrEmpty(pd.OverRideName))
            {
                sb.Write("<{0}(\"{1}\")> _\r\n", "OxmOverrideElementName", pd.OverRideName);
            }

            if (!string.IsNullOrEmpty(validationRegex))
            {
                sb.Write("<{1}(\"{0}\")> _{2}", validationRegex, "OxmRegexValidatorAttribute", Environment.NewLine);
            }
        }

        public override void WriteIndexer(TextWriter sb, string PropertyName, string ClassName)
        {

            // The element type is ClassName plus the suffix "oxm"; get and set index straight into
            // the named property.
            sb.Write("Public Default Property Item(indexer As Integer) As {0}oxm\r\n", ClassName);
            sb.Write("Get\r\n");
            sb.Write("Return {0}(indexer)\r\n", PropertyName);

            sb.Write("End Get\r\n");
            sb.Write("Set\r\n");
            sb.Write("{0}(indexer) = value\r\n", PropertyName);
            sb.Write("End Set\r\n");
            sb.Write("End Property\r\n");
        }

        public override void WriteInnerTextProperty(TextWriter sb, string ClassName)
        {
            sb.Write("Public Property {0}InnerText() As String\r\n", ClassName);
            sb.WriteLine("Get");
            sb.Write("Return m_{0}InnerText\r\n", ClassName);
            sb.WriteLine("End Get");
            sb.WriteLine("Set");
            sb.Write("m_{0}InnerText = Value\r\n", ClassName);

            sb.WriteLine("End Set");
            sb.WriteLine("End Property");
            // The backing field is declared after the property, which Visual Basic allows.
            sb.Write("Private m_{0}InnerText As String\r\n", ClassName);


        }

        public override void WriteNameSpaceDecleration(TextWriter sb, string NameSpace)
        {
            sb.Write("Imports {0}\r\n", NameSpace);
        }

        public override void WriteXmlComment(TextWriter sb, string Comment)
        {
            sb.WriteLine("''' <summary>");
            string line;

            // Each of ';', CR and LF is a separate separator, and empty pieces are dropped.
            // "First;Second\r\nThird" becomes three summary lines.
            string[] lines = Comment.Split(";\r\n".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
            for (int i = 0; i < lines.Length; i++)
            {
                line = lines[i];
                sb.Write("''' {0}\r\n", line);

            }
            sb.WriteLine("''' </summary>");
        }





        public override bool DecreaseIndentBeforeWriting(string currentLine)
        {
            // This is true for a line of exactly two space-separated words starting with "End",
            // such as "End Sub" or "End If". It is false for "Return Nothing", for a bare "End",
            // and for a line with leading spaces, since those add another split entry.
            return currentLine.StartsWith("End", StringComparison.OrdinalIgnoreCase) && currentLine.Split(' ').Length == 2;
        }

        public override bool DecreaseIndentAfterWriting(string currentLine)
        {
            // No construct closes its own block after being written; closing lines are dedented
            // before writing instead.
            return false;
        }

        public override bool IncreaseIndentAfterWriting(string currentLine)
        {
            currentLine = currentLine.Trim();
            // Any line containing "End " never opens a block, even if it also matches the patterns
            // below.
            if (currentLine.IndexOf("End ", StringComparison.OrdinalIgnoreCase) == -1)
            {
                // "Public Default Property Item(...)" and "Public Overrides Function Produce(...)"
                // match the pattern. "Public Event ..." and field lines such as "Private _Name As
                // String" do not, so they stay at the same level.
                return currentLine == "Get" ||
                       currentLine == "Set" ||
                       currentLine.StartsWith("Namespace") ||
                       currentLine.StartsWith("Select Case") ||
                       currentLine.StartsWith("If ") ||
                   System.Text.RegularExpressions.Regex.IsMatch(currentLine, @"(Public|Private|Protected)\s(Default\s|Partial\s|Overrides\s)?(ReadOnly\s)?(Sub|Property|Class|Function|Enum)");
            }
            return false;
        }

        public override bool CheckForEmptyLine(string currentLine, string nextLine)
        {
            // A blank line follows a closing line unless the next line also closes. "End Sub"
            // followed by "Public Sub New()" gets a blank line; "End Get" followed by "End
            // Property" does not.
            return DecreaseIndentBeforeWriting(currentLine) && !DecreaseIndentBeforeWriting(nextLine);
        }

        public override void InternalWriteFullProperty(TextWriter sb, PropertyDescriptor pd, List<string> Attributes, string propertyType, string validationRegex, GenerationConfiguration config)
        {
            string typename = propertyType;
            // Repeated elements turn into an array, or with custom collections into
            // CollectionType(Of T); for example "String" becomes "List(Of String)".
            if (pd.PMaxCount > 1) typename = (config.UseCustomCollections ? config.CollectionTypeForGeneration + "(Of " : string.Empty) + typename + (config.UseCustomCollections ? ")" : "()");
            sb.Write("Private _{0} As {1}\r\n\r\n", pd.PName, typename);

            WriteAttributes(sb, pd, validationRegex);
            sb.Write("Public Property {0}() As {1}\r\n", pd.PName, typename);
            sb.Write("Get\r\n");
            // Only custom collections are created on first read; an array property returns its
            // field as stored, which may be Nothing.
            if (config.UseCustomCollections && pd.PMaxCount > 1)
            {
                // The getter creates the collection on first read.
                sb.Write("If _{0} Is Nothing Then\r\n", pd.PName);
                sb.Write("  _{0} = New {1}()\r\n", pd.PName, typename);
                sb.Write("End If\r\n");
            }
            sb.Write("Return _{0}\r\n", pd.PName);
            sb.Write("End Get\r\n");
            sb.Write("Set\r\n");
            sb.Write("_{0} = value\r\n", pd.PName);
            // OnPropertyChanged exists only when the class header was written with data binding
            // on, so both must use the same setting.
            if (config.EnableDataBinding)
            {
                sb.Write("OnPropertyChanged(\"{0}\")\r\n", pd.PName);

            }
            sb.Write("End Set\r\n");
            sb.Write("End Property\r\n");
        }

        

        public override void InternalWriteAutomaticProperty(TextWriter sb, PropertyDescriptor pd, List<string> Attributes, string propertyType, string validationRegex, GenerationConfiguration config)
        {
            // Automatic properties come out the same as full ones, with an explicit backing field.
            InternalWriteFullProperty(sb, pd, Attributes, propertyType, validationRegex, config);

        }

        public override string TypeOf(string TypeName)
        {
            // Visual Basic spells the type-of operator GetType, so "Order" becomes GetType(Order).
            return string.Format("GetType({0})", TypeName);
        }

        #endregion

        #region deprecated

        public override string LanguageNameForCodeDOM
        {
            get { return "VB"; }
        }


        public override void OutPropertyTypeName(TextWriter writer, PropertyDescriptor prop)
        {
            // This writes a parameter declaration such as "ByVal Name As <type>", where the type
            // text comes from NormalizeDataType.
            writer.Write("ByVal {0} As {1}", prop.PName, NormalizeDataType(prop.PType));
        }


        #endregion
    }
}
