/*
 * Infers a model from the sample library.xml, once from a file and once from text. Both must give
 * the same classes, property types, attributes, arrays and depths, and the C# written from the
 * file model must compile. The obsolete OxmGenerator is also run on the same sample. It writes
 * libraryoxm.design.cs into the current directory, with one class for each element that has child
 * content.
 */
using System.IO;
using System.Linq;
using OxmLibrary.CodeGeneration;
using Xunit;

namespace OxmLibrary.Tests
{
    public class XmlSampleTests
    {
        static string Describe(ClassDescriptor descriptor)
        {
            return string.Join(", ", descriptor.Values.Select(p =>
                (p.IsAttribute ? "@" : string.Empty) + p.PName + ":" + p.PType + (p.PMaxCount > 1 ? "[]" : string.Empty)));
        }

        static void AssertLibraryModel(OxmGenerator3 generator)
        {
            // Types are inferred from sample values, such as bool for open and int for id. A
            // repeated element becomes an array. Text next to an attribute becomes a property
            // named noteInnerText.
            Assert.Equal("@name:string, @open:bool, book:bookoxm[], address:addressoxm", Describe(generator.GetClass("library")));
            Assert.Equal("@id:int, @lent:bool, title:string, year:int, author:string[], rating:int, note:noteoxm", Describe(generator.GetClass("book")));
            Assert.Equal("noteInnerText:string, @lang:string", Describe(generator.GetClass("note")));
            Assert.Equal("street:string, zip:int", Describe(generator.GetClass("address")));
            // Depth follows nesting: library is 1, book and address are 2, and note, inside book,
            // is 3.
            Assert.Equal(new[] { 1, 2, 3, 2 }, new[] { "library", "book", "note", "address" }.Select(name => generator.GetClass(name).Depth));
        }

        [Fact]
        public void AddFileInfersTheModelAndWritesCompilingCSharp()
        {
            var path = TestSupport.Data("library.xml");
            var generator = OxmGenerator3.FromFile(path, TestSupport.Template("CS"));

            // Adding the same file again returns the success message and leaves the model as
            // checked below.
            Assert.Equal("Successful parsing...", generator.AddFile(path));

            AssertLibraryModel(generator);
            var folder = TestSupport.NewFolder();
            generator.FinishCreating(folder + "/");
            var text = File.ReadAllText(Path.Combine(folder, "libraryoxm.CS"));
            Assert.Contains("public bookoxm this[int indexer]", text);
            Assert.Contains("public libraryoxm(string xml)", text);
            TestSupport.AssertCompiles(text);
        }

        [Fact]
        public void AddTextAddsTheClassesAndRefusesBrokenXml()
        {
            var generator = OxmGenerator3.Fresh(TestSupport.Template("CS"));

            // Malformed XML returns "Invalid Xml" and adds no classes.
            Assert.Equal("Invalid Xml", generator.AddText("<library><book></library>"));
            Assert.Empty(generator.ClassNames);
            Assert.Equal("Successful parsing...", generator.AddText(File.ReadAllText(TestSupport.Data("library.xml"))));

            AssertLibraryModel(generator);
        }

        [Fact]
        public void ObsoleteGeneratorWritesOneClassPerElementWithContent()
        {
            var folder = TestSupport.NewFolder();
            var current = Directory.GetCurrentDirectory();
            // The old generator writes its file into the current directory. That directory is
            // switched to the temp folder and restored in finally, even if writing throws.
            Directory.SetCurrentDirectory(folder);
            try
            {
#pragma warning disable 612
                new OxmGenerator(TestSupport.Data("library.xml")).StartCreateing();
#pragma warning restore 612
            }
            finally
            {
                Directory.SetCurrentDirectory(current);
            }

            var text = File.ReadAllText(Path.Combine(folder, "libraryoxm.design.cs"));
            foreach (var name in new[] { "library", "book", "note", "address" })
                Assert.Contains("public class " + name + "oxm : ElementBase", text);
            // An element with only text, such as title, becomes a string property and not a class.
            Assert.DoesNotContain("class titleoxm", text);
            Assert.Contains("public bool open { get; set; }", text);
            Assert.Contains("public int year { get; set; }", text);
            Assert.Contains("public string []author { get; set; }", text);
            Assert.Contains("public bookoxm []book { get; set; }", text);
            Assert.Contains("public string noteInnerText", text);
            Assert.Contains("public libraryoxm(string xml)", text);
            // Only the root class gets the constructor that takes an XML string.
            Assert.DoesNotContain("public bookoxm(string xml)", text);
        }
    }
}
