/*
 * Round-trips a model through a .gen file. Save writes the classes, enumerations and
 * configuration. FromGenFile reads them back using whichever template it is given. The first test
 * compares the loaded model and its generated code with the original. The second test loads an
 * empty model into a different language and shows that it can be cleared and filled again.
 */
using System.IO;
using System.Linq;
using OxmLibrary.CodeGeneration;
using Xunit;

namespace OxmLibrary.Tests
{
    public class GenFileTests
    {
        /// <summary>
        /// Flattens every class and every property field into text, so that two models can be
        /// compared with a single string equality.
        /// </summary>
        static string Describe(OxmGenerator3 generator)
        {
            return string.Join("\n", generator.ClassDetails.Select(c => c.ClassName + " " + c.Depth + " " + c.InheritsFrom + " " + c.Comments + ": " +
                string.Join(", ", c.Values.Select(p => p.PName + " " + p.PType + " " + p.PMaxCount + " " + p.IsAttribute + " " + p.Complex + " " + p.OverRideName))));
        }

        [Fact]
        public void SavedModelLoadsBackAndWritesTheSameCode()
        {
            var generator = OxmGenerator3.FromXsd(TestSupport.Data("po.xsd"), TestSupport.Template("CS"));
            generator.Config.Namespace = "Shop.Orders";
            generator.Config.ProjectName = "Shop";
            var written = TestSupport.WriteToText(generator);
            var path = Path.Combine(TestSupport.NewFolder(), "po.gen");

            // Save reports success with its return value.
            Assert.True(generator.Save(path));
            var loaded = OxmGenerator3.FromGenFile(path, TestSupport.Template("CS"));

            Assert.Equal(Describe(generator), Describe(loaded));
            // Enumeration values and their comments must survive the round trip, as well as the
            // classes.
            Assert.Equal(new[] { "open", "shipped" }, loaded.GetEnum("PurchaseOrderTypeStatus").Values);
            Assert.Equal("Single piece", loaded.GetEnum("itemunit").ValuesAndComments().First().Value);
            Assert.Equal("Shop.Orders", loaded.Config.Namespace);
            Assert.Equal("Shop", loaded.Config.ProjectName);
            // The code generated from the loaded model must match, character for character, the
            // code written before saving.
            Assert.Equal(written, TestSupport.WriteToText(loaded));
        }

        [Fact]
        public void FreshModelSavesLoadsAndClears()
        {
            var path = Path.Combine(TestSupport.NewFolder(), "fresh.gen");
            OxmGenerator3.Fresh(TestSupport.Template("CS")).Save(path);

            var loaded = OxmGenerator3.FromGenFile(path, TestSupport.Template("VB"));

            Assert.Empty(loaded.ClassNames);
            Assert.Equal("VB", loaded.CodeGenerator.Language);
            loaded.ClearClassList();
            loaded.ClearEnumerations();
            loaded.AddXsd(TestSupport.Data("po.xsd"));
            Assert.Contains("USAddress", loaded.ClassNames);
        }
    }
}
