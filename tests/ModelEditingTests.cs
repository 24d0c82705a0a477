/*
 * Checks model editing on OxmGenerator3. Covers adding classes and properties with their log
 * messages, lookups that throw or return false, type-name normalization, class deletion, depth
 * ordering, merging classes, merging look-alike classes, clearing, and the text status dump. Most
 * tests start from the classes imported from po.xsd.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using OxmLibrary.CodeGeneration;
using Xunit;

namespace OxmLibrary.Tests
{
    public class ModelEditingTests
    {
        static OxmGenerator3 PurchaseOrders()
        {
            return OxmGenerator3.FromXsd(TestSupport.Data("po.xsd"), TestSupport.Template("CS"));
        }

        [Fact]
        public void AddClassAndAddPropertyReportWhatTheyDid()
        {
            var generator = OxmGenerator3.Fresh(TestSupport.Template("CS"));
            var log = new StringWriter();

            Assert.True(generator.AddClass("Order"));
            // Adding a class whose name already exists returns false.
            Assert.False(generator.AddClass("Order"));
            generator.AddProperty(log, "Order", "number", "int");
            // A duplicate property name is logged and not replaced, so number keeps type int.
            generator.AddProperty(log, "Order", "number", "string");
            generator.AddProperty(log, "Nope", "number", "int");
            generator.MakeArray(log, "Order", "number");

            Assert.Equal(new[] { "Property number added to Order", "Property number already exists in Order", "No such class - Nope" },
                log.ToString().Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries));
            var number = generator.GetClass("Order")["number"];
            Assert.Equal("int", number.PType);
            Assert.False(number.Complex);
            Assert.Equal(10, number.PMaxCount);
        }

        [Fact]
        public void LookupsAndTypeNames()
        {
            var generator = PurchaseOrders();
            ClassDescriptor found;

            // An unknown class makes GetClass throw a plain Exception and TryGetClass return
            // false. An unknown enumeration makes GetEnum throw InvalidOperationException.
            Assert.Throws<Exception>(() => generator.GetClass("Nope"));
            Assert.False(generator.TryGetClass("Nope", out found));
            Assert.True(generator.TryGetClass("Items", out found));
            Assert.Throws<InvalidOperationException>(() => generator.GetEnum("Nope"));
            // NormalizeDataType gives short .NET names and adds the "oxm" suffix to class names.
            // NormalizeDataTypeToSystem gives fully qualified names, maps NMTOKEN to System.String
            // and returns unknown names unchanged.
            Assert.Equal("Int32", generator.NormalizeDataType("int"));
            Assert.Equal("DateTime", generator.NormalizeDataType("date"));
            Assert.Equal("Itemsoxm", generator.NormalizeDataType("Items"));
            Assert.Equal("System.Int32", generator.NormalizeDataTypeToSystem("int"));
            Assert.Equal("System.String", generator.NormalizeDataTypeToSystem("NMTOKEN"));
            Assert.Equal("Itemsoxm", generator.NormalizeDataTypeToSystem("Items"));
            Assert.Equal("Unknown", generator.NormalizeDataTypeToSystem("Unknown"));
        }

        [Fact]
        public void TemplateNormalizeDataTypeKeepsGeneratedNames()
        {
            var template = TestSupport.Template("CS");

            // Names that already carry a generated suffix, "oxm" or "enu", are returned as they
            // are, so the suffix is not added twice.
            Assert.Equal("Boolean", template.NormalizeDataType("bool"));
            Assert.Equal("Decimal", template.NormalizeDataType("decimal"));
            Assert.Equal("Itemsoxm", template.NormalizeDataType("Itemsoxm"));
            Assert.Equal("itemunitenu", template.NormalizeDataType("itemunitenu"));
            Assert.Equal("Itemsoxm", template.NormalizeDataType("Items"));
        }

        [Fact]
        public void DeleteClassDropsThePropertiesTypedByIt()
        {
            var generator = PurchaseOrders();

            // Deleting USAddress also removes the properties typed by it, leaving exactly these
            // four keys in PurchaseOrderType.
            generator.DeleteClass("USAddress");

            Assert.DoesNotContain("USAddress", generator.ClassNames);
            Assert.Equal(new[] { "comment", "items", "orderDate", "status" }, generator.GetClass("PurchaseOrderType").Keys);
        }

        [Fact]
        public void TypographicalOrderCountsTheReferencesToEachClass()
        {
            var generator = PurchaseOrders();

            // Recomputes Depth for each class. The root ends at 1, Items and item at 2, and
            // USAddress at 3.
            generator.TypographicalOrderOfClasses();

            Assert.Equal(3, generator.GetClass("USAddress").Depth);
            Assert.Equal(2, generator.GetClass("Items").Depth);
            Assert.Equal(2, generator.GetClass("item").Depth);
            Assert.Equal(1, generator.GetClass("PurchaseOrderType").Depth);
        }

        [Fact]
        public void MergeIntoClassMovesPropertiesAndReferences()
        {
            var generator = PurchaseOrders();

            // item is folded into USAddress. Its properties move across, its name becomes an
            // alias, and properties typed as item are retyped to USAddressoxm.
            generator.MergeIntoClass("USAddress", new List<string> { "item" });

            Assert.DoesNotContain("item", generator.ClassNames);
            var address = generator.GetClass("USAddress");
            Assert.Contains("productName", address.Keys);
            Assert.Contains("item", address.Aliases);
            Assert.Equal("USAddressoxm", generator.GetClass("Items")["item"].PType);
        }

        [Fact]
        public void MergeKeepsTheLargerCountOfASharedProperty()
        {
            var generator = OxmGenerator3.Fresh(TestSupport.Template("CS"));
            generator.AddClass("Home");
            generator.AddClass("Work");
            generator.GetClass("Home").AddProperty("parts", "Partoxm");
            // Both classes have the parts property. Only Work's copy is raised to a count of 10,
            // which is the larger count that the merge must keep.
            generator.GetClass("Work").AddProperty("parts", "Partoxm").PMaxCount = 10;

            generator.MergeIntoClass("Home", new List<string> { "Work" });

            Assert.Equal(10, generator.GetClass("Home")["Part"].PMaxCount);
        }

        [Fact]
        public void CheckSimilarMergesLookAlikeClasses()
        {
            var generator = OxmGenerator3.Fresh(TestSupport.Template("CS"));
            // home and work have the same children, street and zip. CheckSimilar merges home into
            // work, retypes both root properties to workoxm and records home as an alias.
            generator.AddText("<root><home><street>a</street><zip>1</zip></home><work><street>b</street><zip>2</zip></work></root>");

            generator.CheckSimilar();

            Assert.Equal(new[] { "root", "work" }, generator.ClassNames);
            var root = generator.GetClass("root");
            Assert.Equal("workoxm", root["home"].PType);
            Assert.Equal("workoxm", root["work"].PType);
            Assert.Contains("home", generator.GetClass("work").Aliases);
        }

        [Fact]
        public void ClearingEmptiesClassesAndEnumerations()
        {
            var generator = PurchaseOrders();

            // After clearing, the generator can still import a schema and be filled again.
            generator.ClearEnumerations();
            generator.ClearClassList();

            Assert.Empty(generator.ClassNames);
            Assert.Throws<InvalidOperationException>(() => generator.GetEnum("itemunit"));
            generator.AddXsd(TestSupport.Data("po.xsd"));
            Assert.Contains("USAddress", generator.ClassNames);
        }

        [Fact]
        public void DumpStatusListsClassesAndProperties()
        {
            var generator = PurchaseOrders();
            var all = new StringWriter();
            var one = new StringWriter();
            var none = new StringWriter();

            // The boolean overload dumps every class. The string overload dumps one class, or
            // prints "No Such Class" for an unknown name.
            generator.DumpStatus(all, true);
            generator.DumpStatus(one, "Items");
            generator.DumpStatus(none, "Nope");

            Assert.Contains("5 - Classes", all.ToString());
            Assert.Contains("class item - 5 properties", all.ToString());
            Assert.Contains("   Property quantity : int - 1 ", all.ToString());
            Assert.Contains("Class Items - Status", one.ToString());
            // Each property line shows the name, the type and the count. Items.item is an array,
            // so its count is 10.
            Assert.Contains("   Property item : itemoxm - 10 ", one.ToString());
            Assert.Contains("No Such Class", none.ToString());
        }
    }
}
