/*
 * Writes Visual Basic source text into a TextWriter for generated classes, properties,
 * enumerations, constructors and a factory class, all built from schema descriptors. Each override
 * emits one construct as unindented lines. The indent predicates near the end let a caller decide,
 * line by line, when to indent, unindent or add a blank line. Classes whose InheritsFrom is
 * "Nothing" get neither an ElementName override nor a factory case. A class needs data binding on
 * in its header for the setters' OnPropertyChanged calls to resolve.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using OxmLibrary;
using OxmLibrary.OxmCodeGeneration;

namespace OxmCodeGeneration
{
    public class VBCodeTemplate : CodeTemplateBase
    {
        public VBCodeTemplate()
        {
            // Builds the type conversion table from an embedded text resource each time an
            // instance is created.
            typeConversion = LoadConversionsFromText(OxmLibrary.OxmCodeGeneration.Properties.Resources.CSharpTypeConversion);
        }

        public override string SerializableAttribute
        {
            // The trailing space-underscore is a VB line continuation, so the attribute binds to
            // the declaration on the next line.
            get { return "<Serializable()> _\r\n"; }
        }

        public override string DisplayName
        {
            get { return "Visual Basic"; }
        }

        public override string Language
        {
            get { return "VB"; }
        }

        public override void WriteAssignFieldWithValue(TextWriter sb, PropertyDescriptor pd)
        {
            string value = pd.DefaultValue;

            // Only types whose name starts with String, in any case, get quotes, with quotes
            // doubled; other defaults are written verbatim and must already be valid VB literals.
            // Example: Title, String, abc gives Title = "abc".
            if (pd.PType.StartsWith("String", StringComparison.OrdinalIgnoreCase))
            {
                // Doubling is VB's escape for quotes. A default of say "hi" is written as "say
                // ""hi""".
                value = '"' + value.Replace("\"", "\"\"") + '"';
            } // if

            // Emits a bare assignment, meant for the body of the default-value constructor.
            sb.Write("{0} = {1}\r\n", pd.PName, value);
        }

        public override void WriteClassTemplateFooter(TextWriter sb, ClassDescriptor cd)
        {
            sb.WriteLine("End Class\r\n");
        }


        public override void InnerWriteClassTemplateHeader(
            TextWriter sb,
            ClassDescriptor cd,
            string InheritsFrom,
            bool enableDataBinding
            )
        {
            // Placeholder {2} takes the keyword and {1} the base name. With base ElementBase the
            // second line reads Inherits ElementBase; with no base it holds only spaces.
            sb.Write(
                "Public Partial Class {0}\r\n    {2} {1}\r\n",
                                            cd.OxmName, 
                                            InheritsFrom,
                                            (InheritsFrom != string.Empty
                                                 ? "Inherits"
                                                 : string.Empty)
                                                 );
            if (enableDataBinding)
                sb.Write("    Implements INotifyPropertyChanged\r\n");
            sb.WriteLine();

            // This event and its raiser are what the generated setters call when data binding is
            // on.
            if (enableDataBinding)
            {
                sb.WriteLine(
                    "Public Event PropertyChanged(ByVal sender As Object, ByVal e As System.ComponentModel.PropertyChangedEventArgs) Implements System.ComponentModel.INotifyPropertyChanged.PropertyChanged");
                sb.WriteLine("Public Sub OnPropertyChanged(ByVal Prop As String)");
                sb.WriteLine("RaiseEvent PropertyChanged(Me, New PropertyChangedEventArgs(Prop))");
                sb.WriteLine("End Sub");
            } // if


            // A class inheriting from "Nothing" stops here, so it gets no ElementName override.
            // The factory layer skips the same classes.
            if (cd.InheritsFrom == "Nothing")
                return;

            sb.WriteLine("Public Overrides ReadOnly Property ElementName() As String");
            sb.WriteLine("Get");
            // ElementName returns the XML class name, while the class itself is declared under
            // OxmName.
            sb.Write("Return \"{0}\"{1}", cd.ClassName, Environment.NewLine);
            sb.WriteLine("End Get");
            sb.WriteLine("End Property");
        }

        public override void InternalWriteDefaultValueConstructor(TextWriter sb, ClassDescriptor cd)
        {
            //Public Sub New()
            // param = "aaa"
            sb.WriteLine("Public Sub New()");

            // Only properties with a non-empty default get an assignment, so a class without any
            // gets an empty Sub New.
            foreach (var item in from a in cd where !string.IsNullOrEmpty(a.Value.DefaultValue) select a)
            {
                WriteAssignFieldWithValue(sb, item.Value);
            }

            //End Sub
            sb.WriteLine("End Sub\r\n");
        }

        public override void WriteDepthZeroConstructor(TextWriter sb, ClassDescriptor cd)
        {
            //Public Sub New()
            sb.WriteLine("Public Sub New(xml As String)");
            // Parses the passed XML and hands it to MapToPackage under ElementName. Malformed XML
            // therefore makes the generated constructor throw.
            sb.WriteLine("Dim _xml As XElement = XElement.Parse(xml)");
            sb.WriteLine("Me.MapToPackage(_xml, ElementName)");
            sb.WriteLine("End Sub\r\n");
        }

        public override void WriteEmptyConstructor(TextWriter sb, ClassDescriptor cd)
        {
            //Public Sub New()
            sb.WriteLine("Public Sub New()");
            sb.WriteLine("End Sub\r\n");
        }

        public override void WriteEnumeration(TextWriter sb, EnumerationDescriptor ed)
        {
            // The enum name gets the suffix enu. Each member is then written on its own line.
            sb.Write("Public Enum {0}enu", ed.Name, "\r\n");
            int ItemCounter = 1;

            foreach (var item in ed.ValuesAndComments())
            {
                // A key that TrimNonLetters changes is written with an item prefix, plus an
                // attribute that keeps the original text.
                var newItemValue = TextHelper.TrimNonLetters(item.Key);

                var Item = newItemValue != item.Key ? "item" + newItemValue : item.Key;

                // If the trimmed value is empty, a running number takes its place. Two such keys
                // in a row become item1 and item2, and the counter advances only in this case.
                if (newItemValue != item.Key && Item == "item")
                {
                    Item = "item" + (ItemCounter++).ToString();
                }

                // XmlEnumAttribute keeps the raw key for serialization whenever the written member
                // name differs from it.
                var xmlEnumAttribute = newItemValue != item.Key
                                      ? string.Format("<XmlEnumAttribute(\"{0}\")>", item.Key)
                                      : string.Empty;

                // A non-empty comment is written before its member as a VB doc comment.
                if (!string.IsNullOrEmpty(item.Value))
                    sb.Write("\r\n   '''<summary>{0}</summary>\r\n", item.Value);

                // No separators are written between members, because a VB enum takes one member
                // per line.
                sb.Write("\r\n   {0}{1}", xmlEnumAttribute, Item);
            }
            sb.WriteLine();
            sb.WriteLine("End Enum\r\n");
        }

        public override void WriteFactoryLayer(
            TextWriter sb,
            bool AddSerializeableAttribute,
            string localName,
            List<ClassDescriptor> ClassDetails
            )
        {
            // The attribute text ends with its own line break, after the line continuation.
            if (AddSerializeableAttribute)
                sb.Write(SerializableAttribute);

            // Produce maps an element name to a new instance through a Select Case on the class
            // name.
            sb.WriteLine("Public Class New1Factory");
            sb.WriteLine("   Inherits ElementBase");
            sb.WriteLine("Public Overrides ReadOnly Property ElementName() As String");
            sb.WriteLine("Get");
            sb.WriteLine("Return \"Factory Layer\"");
            sb.WriteLine("End Get");
            sb.WriteLine("End Property\r\n");
            sb.WriteLine("Public Overrides Function Produce(element As String, param As String) As ElementBase");
            sb.WriteLine("Select Case element");
            // Classes inheriting from "Nothing" get no case, so Produce returns Nothing for them,
            // as it does for any unknown name.
            foreach (var item in ClassDetails.Where(a => a.InheritsFrom != "Nothing"))
            {
                sb.Write("Case \"{0}\"\r\n", item.ClassName);
                sb.WriteLine();
                // Depth 1 classes are built with param as the argument, giving Return New
                // Foo(param); every other class gets Return New Foo().
                sb.Write(
                    "   Return New {0}({1})",
                    item.OxmName,
                    (item.Depth == 1
                         ? "param"
                         : string.Empty));
                sb.WriteLine();
            } // foreach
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
            // Parameters are joined as given, with no quoting, so string arguments must arrive
            // already quoted. GetAttribute("XmlElement", "\"a\"") gives <XmlElement("a")> _.
            string r = string.Join(",", parameters);
            return string.Format("<{0}({1})> _\r\n", attributeName, r);
        }

        private void WriteAttributes(TextWriter sb, PropertyDescriptor pd, string validationRegex)
        {
            // Each attribute line ends in a continuation, so it binds to the property declaration
            // that follows.
            if (pd.IsAttribute)
            {
                sb.Write("<{0}(\"{1}\")> _\r\n", "OxmXmlAttribute", pd.PName);
            }

            // The override name is written only when it is set and differs from the property name.
            if (pd.OverRideName != pd.PName && !string.IsNullOrEmpty(pd.OverRideName))
            {
                sb.Write("<{0}(\"{1}\")> _\r\n", "OxmOverrideElementName", pd.OverRideName);
            }

            if (!string.IsNullOrEmpty(validationRegex))
            {
                // The placeholders are out of order here: {1} is the attribute name and {0} is the
                // pattern.
                sb.Write("<{1}(\"{0}\")> _{2}", validationRegex, "OxmRegexValidatorAttribute", Environment.NewLine);
            }
        }

        public override void WriteIndexer(TextWriter sb, string PropertyName, string ClassName)
        {
            // The element type is the class name with oxm appended. Reads and writes go through
            // the named property, which must be indexable by Integer.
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
            // The property and its backing field both take the class name as a prefix, so Book
            // gives BookInnerText and m_BookInnerText.
            sb.Write("Public Property {0}InnerText() As String\r\n", ClassName);
            sb.WriteLine("Get");
            sb.Write("Return m_{0}InnerText\r\n", ClassName);
            sb.WriteLine("End Get");
            sb.WriteLine("Set");
            sb.Write("m_{0}InnerText = Value\r\n", ClassName);
            sb.WriteLine("End Set");
            sb.WriteLine("End Property");
            sb.Write("Private m_{0}InnerText As String\r\n", ClassName);
        }

        public override void WriteNameSpaceDecleration(TextWriter sb, string NameSpace)
        {
            sb.Write("Imports {0}\r\n", NameSpace);
        }

        public override void WriteXmlComment(TextWriter sb, string Comment)
        {
            sb.WriteLine("''' <summary>");
            // The comment is split at every ';', CR and LF, and each segment goes on its own '''
            // line. Empty segments are dropped, so "a;b" gives two lines, a and b.
            foreach (var comment in Comment.Split(";\r\n".ToCharArray(), StringSplitOptions.RemoveEmptyEntries))
                sb.Write("''' {0}\r\n", comment);

            sb.WriteLine("''' </summary>");
        }

        public static readonly string[] IncreaseIndentOn = new[]
                              {
                                  @"(End) Sub ",
                                  @" Function "
                                  };

        public override bool DecreaseIndentBeforeWriting(string currentLine)
        {
            // Only lines starting with End that have exactly two space-separated words unindent,
            // such as End Sub or End If. A bare End, or End Sub x with three words, does not.
            if (currentLine.StartsWith("End", StringComparison.OrdinalIgnoreCase))
                return currentLine.Split(new[] {' '}).Length == 2;

            return false;
        }

        public override bool DecreaseIndentAfterWriting(string currentLine)
        {
            return false;
        }

        public override bool IncreaseIndentAfterWriting(string currentLine)
        {
            // Trimming first lets indented lines still match the exact Get and Set checks and the
            // StartsWith tests.
            currentLine = currentLine.Trim();

            // Any line containing "End " is excluded first, so End Property is not mistaken for a
            // Property declaration. Get, Set, Namespace, Select Case and If lines, and
            // access-modified Sub, Property, Class, Function or Enum declarations, open a block.
            // Public Event and field lines do not.
            return 
                currentLine.IndexOf("End ", StringComparison.OrdinalIgnoreCase) == - 1 &&
                (currentLine == "Get" || 
                currentLine == "Set" || 
                currentLine.StartsWith("Namespace") ||
                currentLine.StartsWith("Select Case") ||
                currentLine.StartsWith("If ") ||
                System.Text.RegularExpressions.Regex.IsMatch(currentLine, @"(Public|Private|Protected)\s(Default\s|Partial\s|Overrides\s)?(ReadOnly\s)?(Sub|Property|Class|Function|Enum)"));
        }

        public override bool CheckForEmptyLine(string currentLine, string nextLine)
        {
            // A blank line follows a closing line unless the next line closes too. End Get before
            // End Property gets none, while End Property before Public Property gets one.
            return DecreaseIndentBeforeWriting(currentLine) && !DecreaseIndentBeforeWriting(nextLine);
        }

        public override void InternalWriteFullProperty(
            TextWriter sb, PropertyDescriptor pd, List<string> Attributes, string propertyType, string validationRegex, GenerationConfiguration config)
        {
            var fullPropType = propertyType;

            // Multi-valued properties become arrays: String gives String(), or with custom
            // collections named List, List(Of String).
            if (pd.PMaxCount > 1)
                fullPropType = (config.UseCustomCollections
                                    ? config.CollectionTypeForGeneration + "(Of "
                                    : string.Empty) +
                               fullPropType + (config.UseCustomCollections
                                                   ? ")"
                                                   : "()");

            // Private m_Name As String
            sb.Write("Private _{0} As {1}\r\n\r\n", pd.PName, fullPropType);

            // Attributes go between the field and the property so that their continuations attach
            // to the property.
            WriteAttributes(sb, pd, validationRegex);

            // Public Property Name() As String
            sb.Write("Public Property {0}() As {1}\r\n", pd.PName, fullPropType);

            // Get
            sb.Write("Get\r\n");

            // With custom collections the getter creates the collection on first read, so the
            // property never returns Nothing. Plain arrays are returned as stored.
            if(config.UseCustomCollections && pd.PMaxCount > 1)
            {
                // If Name Is Nothing Then
                sb.Write("If _{0} Is Nothing Then\r\n", pd.PName);
                sb.Write("  _{0} = New {1}()\r\n", pd.PName, fullPropType);
                sb.Write("End If\r\n");
            }

            // Return m_Name
            sb.Write("Return _{0}\r\n", pd.PName);

            // End Get
            sb.Write("End Get\r\n");

            // Set(ByVal value As String)
            sb.Write("Set\r\n");

            // m_Name = value
            sb.Write("_{0} = value\r\n", pd.PName);
            
            // The setter raises the change only after storing the new value. This relies on the
            // class header having been written with data binding enabled.
            if (config.EnableDataBinding) 
                sb.Write("OnPropertyChanged(\"{0}\")\r\n", pd.PName);

            // End Set
            sb.Write("End Set\r\n");

            // End Property
            sb.Write("End Property\r\n");
        }

        public override void InternalWriteAutomaticProperty(
            TextWriter sb, PropertyDescriptor pd, List<string> Attributes, string propertyType, string validationRegex, GenerationConfiguration config)
        {
            // No separate auto-property form is written for VB, so automatic properties come out
            // in full form.
            InternalWriteFullProperty(sb, pd, Attributes, propertyType, validationRegex, config);
        }

        public override string TypeOf(string TypeName)
        {
            // Gives the VB counterpart of typeof, such as GetType(String).
            return string.Format("GetType({0})", TypeName);
        }

        public override string LanguageNameForCodeDOM
        {
            get { return "VB"; }
        }

        public override void OutPropertyTypeName(TextWriter writer, PropertyDescriptor prop)
        {
            // Writes a parameter declaration with the type passed through NormalizeDataType, such
            // as ByVal Title As String.
            writer.Write("ByVal {0} As {1}", prop.PName, NormalizeDataType(prop.PType));
        }
    }
}
