/*
 * Builds a small Order/Line/Part model by hand through OxmGenerator3, writes it with the C# or VB
 * template, and checks the emitted text. C# output is also compiled through TestSupport. Output
 * goes either to files in a fresh folder or to a stream, and the tests compare the two. Other
 * tests cover splitting classes over several files, the auto-property mode, a configuration handed
 * in through the template factory, VB output from an XSD with collections, defaults and
 * enumerations, and the independence of templates between generators.
 */
using System;
using System.IO;
using System.Linq;
using OxmLibrary.CodeGeneration;
using Xunit;

namespace OxmLibrary.Tests
{
    public class CodeWritingTests
    {
        /// <summary>
        /// Order with int, bool and string properties and a Line; Line with an array of Part.
        /// </summary>
        static OxmGenerator3 OrderModel(string language)
        {
            var generator = OxmGenerator3.Fresh(TestSupport.Template(language));
            // Each AddProperty or MakeArray call logs a message to this writer. The messages are
            // not checked here.
            var log = new StringWriter();
            generator.AddClass("Order");
            generator.AddClass("Line");
            generator.AddClass("Part");
            generator.AddProperty(log, "Order", "number", "int");
            generator.AddProperty(log, "Order", "paid", "bool");
            generator.AddProperty(log, "Order", "customer", "string");
            generator.AddProperty(log, "Order", "line", "Line");
            generator.AddProperty(log, "Line", "parts", "Part");
            // MakeArray works on a property that already exists, so it comes after AddProperty.
            // The test expects Line.parts to be written as Partoxm[].
            generator.MakeArray(log, "Line", "parts");
            generator.AddProperty(log, "Part", "code", "string");
            return generator;
        }

        [Fact]
        public void CSharpWrittenToFileAndStreamCompiles()
        {
            var generator = OrderModel("CS");
            var folder = TestSupport.NewFolder();

            // The output folder is passed with a trailing slash. The file is named after the root
            // class plus the language extension, giving Orderoxm.CS.
            generator.FinishCreating(folder + "/");

            var text = File.ReadAllText(Path.Combine(folder, "Orderoxm.CS"));
            // Writing to a file and writing to a stream must produce identical text.
            Assert.Equal(text, TestSupport.WriteToText(generator));
            // The root class's factory derives from ElementBase, and every other class derives
            // from that factory.
            Assert.Contains("public class OrderoxmFactory : ElementBase", text);
            Assert.Contains("public partial class Lineoxm : OrderoxmFactory", text);
            Assert.Contains("public Partoxm[] parts", text);
            // The array property also gives its class an int indexer over the elements.
            Assert.Contains("public Partoxm this[int indexer]", text);
            TestSupport.AssertCompiles(text);
        }

        [Fact]
        public void VisualBasicFileHasImportsNamespaceClassesAndProperties()
        {
            var generator = OrderModel("VB");
            var folder = TestSupport.NewFolder();

            generator.FinishCreating(folder + "/");

            var lines = File.ReadAllLines(Path.Combine(folder, "Orderoxm.VB"));
            // The VB file must start with the Imports line and end with the namespace close.
            Assert.Equal("Imports System", lines[0]);
            Assert.Contains("Namespace OxmGenerated", lines);
            Assert.Equal("End Namespace", lines[lines.Length - 1]);
            var text = string.Join("\n", lines);
            Assert.Contains("Public Partial Class Orderoxm", text);
            // Property types map to .NET type names: int becomes Int32 and bool becomes Boolean.
            Assert.Contains("Public Property number() As Int32", text);
            Assert.Contains("Public Property paid() As Boolean", text);
            Assert.Contains("Public Property customer() As String", text);
            Assert.Contains("Public Property line() As Lineoxm", text);
            Assert.Contains("Public Property parts() As Partoxm()", text);
            Assert.Contains("Public Default Property Item(indexer As Integer) As Partoxm", text);
        }

        [Fact]
        public void SetMaxClassesSplitsTheClassesOverFiles()
        {
            var generator = OrderModel("CS");
            var folder = TestSupport.NewFolder();
            // With at most two classes per file, the three classes fill Orderoxm.CS with two of
            // them and Orderoxm2.CS with the third.
            generator.SetMaxClasses(2);

            generator.FinishCreating(folder + "/");

            var first = File.ReadAllText(Path.Combine(folder, "Orderoxm.CS"));
            var second = File.ReadAllText(Path.Combine(folder, "Orderoxm2.CS"));
            Assert.Equal(2, Directory.GetFiles(folder).Length);
            // The trailing space keeps "class Orderoxm" from matching OrderoxmFactory.
            Assert.Contains("class Orderoxm ", first);
            Assert.Contains("class Lineoxm ", first);
            Assert.Contains("class Partoxm ", second);
            // Only the first file holds the factory, so the second file compiles only together
            // with the first.
            Assert.DoesNotContain("Factory : ElementBase", second);
            TestSupport.AssertCompiles(first, second);
        }

        [Fact]
        public void AllAutoExceptCollectionsWritesOnlyCollectionsFull()
        {
            var generator = OrderModel("CS");
            // In this mode, scalar properties become auto-properties, while array properties keep
            // a private backing field.
            generator.Config.PropertiesMode = PropertiesMode.AllAutoExceptCollections;

            var text = TestSupport.WriteToText(generator);

            Assert.Contains("public Int32 number { get; set; }", text);
            Assert.Contains("private Partoxm[] _parts;", text);
            // number, as an auto-property, gets no _number field.
            Assert.DoesNotContain("_number", text);
            TestSupport.AssertCompiles(text);
        }

        [Fact]
        public void FactoryConfigurationWithDataBindingWritesCompilingCSharp()
        {
            // The configuration given to the factory must reach the template it creates, and from
            // there the generator's Config.
            var configuration = new GenerationConfiguration { EnableDataBinding = true };
            var factory = CodeTemplateFactory.Generate();
            factory.SetConfiguration(configuration);
            var generator = OxmGenerator3.Fresh(factory.Create(typeof(CsharpCodeTemplates).FullName));
            generator.AddClass("Order");
            generator.AddProperty(new StringWriter(), "Order", "number", "int");
            generator.GetClass("Order").InheritsFrom = "Nothing";

            Assert.Same(configuration, generator.Config);
            TestSupport.AssertCompiles(TestSupport.WriteToText(generator));
        }

        [Fact]
        public void VisualBasicCustomCollectionsAttributesDefaultsAndEnumerations()
        {
            var path = Path.Combine(TestSupport.NewFolder(), "shelf.xsd");
            var enumerated = string.Concat(new[] { "a", "b", "c", "d" }.Select(name => "<xs:attribute name=\"" + name +
                "\"><xs:simpleType><xs:restriction base=\"xs:string\"><xs:enumeration value=\"x\"/></xs:restriction></xs:simpleType></xs:attribute>"));
            // label has a default that contains quotes, and book repeats without bound. This
            // exercises the default-value and collection code paths.
            File.WriteAllText(path, XsdImportTests.Schema("<xs:complexType name=\"Shelf\"><xs:sequence>" +
                "<xs:element name=\"label\" type=\"xs:string\" default=\"say &quot;hi&quot;\"/><xs:element name=\"book\" type=\"xs:string\" maxOccurs=\"unbounded\"/>" +
                "</xs:sequence>" + enumerated + "</xs:complexType>"));
            var generator = OxmGenerator3.FromXsd(path, TestSupport.Template("VB"));
            generator.Config.UseCustomCollections = true;
            generator.Config.SetDefaultValuesInConstructor = true;

            // Splits on both newline styles. Trimmed lines are used to check content, and raw
            // lines to compare indentation.
            var written = TestSupport.WriteToText(generator).Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
            var lines = written.Select(line => line.Trim()).ToList();

            Assert.Contains("Private _book As List(Of String)", lines);
            // With custom collections, the getter creates the list lazily. The two lines after the
            // If must create the list and close the block.
            var opened = lines.IndexOf("If _book Is Nothing Then");
            Assert.Equal(new[] { "_book = New List(Of String)()", "End If" }, lines.Skip(opened + 1).Take(2));
            // The End If line must carry exactly the indentation of its If line.
            Assert.Equal(written[opened].Replace("If _book Is Nothing Then", "End If"), written[opened + 2]);
            Assert.Contains("<OxmXmlAttribute(\"a\")> _", lines);
            // VB escapes a quote by doubling it, so say "hi" becomes say ""hi"".
            Assert.Contains("label = \"say \"\"hi\"\"\"", lines);
            Assert.Equal(4, lines.Count(line => line == "End Enum"));
        }

        [Fact]
        public void GeneratorsKeepTheirOwnTemplates()
        {
            // Each generator reports the language of its own template and has its own Config
            // instance.
            var csharp = OxmGenerator3.Fresh(TestSupport.Template("CS"));
            var basic = OxmGenerator3.Fresh(TestSupport.Template("VB"));

            Assert.Equal("CS", csharp.CodeGenerator.Language);
            Assert.Equal("VB", basic.CodeGenerator.Language);
            Assert.NotSame(csharp.Config, basic.Config);
        }
    }
}
