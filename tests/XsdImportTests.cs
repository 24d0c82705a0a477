/*
 * Tests that import XSD schemas through OxmGenerator3 and XSchemaCollection and check the class
 * model built from them. Most tests load a schema file, either from test data or written by Schema
 * into a fresh folder, then read classes by name with GetClass and their properties through its
 * indexer. The expected type names carry suffixes: "oxm" on classes, "enu" on enumerations, and
 * "string:" plus the pattern on restricted strings. One test also writes the model out as C# text
 * and compiles it.
 */
using System.IO;
using System.Linq;
using System.Xml.Linq;
using OxmLibrary.CodeGeneration;
using Xunit;

namespace OxmLibrary.Tests
{
    public class XsdImportTests
    {
        /// <summary>
        /// Wraps a schema body in an XML declaration and an xs:schema root bound to the W3C XML
        /// Schema namespace; the body is appended unescaped, so it must be well-formed XML that
        /// uses the xs prefix.
        /// </summary>
        internal static string Schema(string body)
        {
            return "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<xs:schema xmlns:xs=\"http://www.w3.org/2001/XMLSchema\">" + body + "</xs:schema>";
        }

        [Fact]
        public void PurchaseOrderSchemaGivesItsClassesAndEnumerations()
        {
            var generator = OxmGenerator3.FromXsd(TestSupport.Data("po.xsd"), TestSupport.Template("CS"));

            // Ordinal sorting compares character codes, so every uppercase name sorts before the
            // lowercase "item".
            Assert.Equal(new[] { "Items", "PurchaseOrderType", "RushOrderType", "USAddress", "item" },
                generator.ClassNames.OrderBy(name => name, System.StringComparer.Ordinal));

            var order = generator.GetClass("PurchaseOrderType");
            Assert.Equal("One order placed with the shop.", order.Comments);
            // The expected order puts the elements first, in sequence order, and the attributes
            // orderDate and status last.
            Assert.Equal(new[] { "shipTo", "billTo", "comment", "items", "orderDate", "status" }, order.Keys);
            Assert.Equal("USAddressoxm", order["shipTo"].PType);
            Assert.Equal("USAddressoxm", order["billTo"].PType);
            Assert.Equal("billTo", order["billTo"].PName);
            Assert.Equal("shipTo", order["shipTo"].PName);
            Assert.Equal("string", order["comment"].PType);
            Assert.Equal("Itemsoxm", order["items"].PType);
            Assert.True(order["orderDate"].IsAttribute);
            // The enumeration name joins the owning type name and the attribute name, then adds
            // the "enu" suffix.
            Assert.Equal("PurchaseOrderTypeStatusenu", order["status"].PType);

            var items = generator.GetClass("Items");
            Assert.Equal("itemoxm", items["item"].PType);
            // A repeating element only needs a maximum count above one here; the exact bound isn't
            // asserted.
            Assert.True(items["item"].PMaxCount > 1);

            var item = generator.GetClass("item");
            Assert.Equal(2, item.Depth);
            Assert.Equal(new[] { "productName", "quantity", "price", "partNum", "unit" }, item.Keys);
            // A pattern restriction becomes its base type, a colon, then the pattern itself.
            Assert.Equal(@"string:\d{3}-[A-Z]{2}", item["partNum"].PType);
            Assert.Equal("itemunitenu", item["unit"].PType);

            Assert.Equal(new[] { "name", "street", "city", "zip", "country" }, generator.GetClass("USAddress").Keys);
            var rush = generator.GetClass("RushOrderType");
            Assert.Equal("PurchaseOrderType", rush.InheritsFrom);
            Assert.Equal(new[] { "deadline" }, rush.Keys);

            Assert.Equal(new[] { "open", "shipped" }, generator.GetEnum("PurchaseOrderTypeStatus").Values);
            // Each pair becomes value:comment, so "box", which has no comment, gives "box:" with
            // nothing after the colon.
            Assert.Equal(new[] { "piece:Single piece", "box:" },
                generator.GetEnum("itemunit").ValuesAndComments().Select(pair => pair.Key + ":" + pair.Value));
        }

        [Fact]
        public void PurchaseOrderSchemaWritesCompilingCSharp()
        {
            var generator = OxmGenerator3.FromXsd(TestSupport.Data("po.xsd"), TestSupport.Template("CS"));

            // The generated text is checked for a regex validator, a base class, an indexer for
            // the repeating item and the enumerations, and it must then compile.
            var text = TestSupport.WriteToText(generator);

            Assert.Contains(@"[OxmRegexValidatorAttribute(@""\d{3}-[A-Z]{2}"")]", text);
            Assert.Contains("public partial class RushOrderTypeoxm : PurchaseOrderTypeoxm", text);
            Assert.Contains("public itemoxm this[int indexer]", text);
            Assert.Contains("public enum itemunitenu", text);
            Assert.Contains("public PurchaseOrderTypeStatusenu status", text);
            TestSupport.AssertCompiles(text);
        }

        [Fact]
        public void IncludesOfAnIncludedSchemaAreRead()
        {
            var folder = TestSupport.NewFolder();
            // The schemas form a chain, main including middle and middle including deep, so the
            // Deep type is only reachable through a nested include.
            File.WriteAllText(Path.Combine(folder, "main.xsd"), Schema(
                "<xs:include schemaLocation=\"middle.xsd\"/><xs:complexType name=\"Top\"><xs:sequence><xs:element name=\"deep\" type=\"Deep\"/></xs:sequence></xs:complexType>"));
            File.WriteAllText(Path.Combine(folder, "middle.xsd"), Schema(
                "<xs:include schemaLocation=\"deep.xsd\"/><xs:complexType name=\"Middle\"><xs:sequence><xs:element name=\"a\" type=\"xs:string\"/></xs:sequence></xs:complexType>"));
            File.WriteAllText(Path.Combine(folder, "deep.xsd"), Schema(
                "<xs:complexType name=\"Deep\"><xs:sequence><xs:element name=\"b\" type=\"xs:int\"/></xs:sequence></xs:complexType>"));

            var generator = OxmGenerator3.FromXsd(Path.Combine(folder, "main.xsd"), TestSupport.Template("CS"));

            Assert.Equal("int", generator.GetClass("Deep")["b"].PType);
            Assert.Equal("Deepoxm", generator.GetClass("Top")["deep"].PType);
            // Middle is never referenced, yet it must still be imported from the included file.
            Assert.True(generator.TryGetClass("Middle", out _));
        }

        [Fact]
        public void IndexedSchemaWithSharedNamesKeepsReferencedTypesAndCounts()
        {
            var path = Path.Combine(TestSupport.NewFolder(), "shop.xsd");
            // "Code" names both a global element and a simple type, and the element ref to "note"
            // carries its own maxOccurs.
            File.WriteAllText(path, Schema(
                "<xs:element name=\"Code\" type=\"Code\"/><xs:element name=\"note\" type=\"xs:string\"/>" +
                "<xs:complexType name=\"Shop\"><xs:sequence><xs:element ref=\"Code\"/><xs:element ref=\"note\" maxOccurs=\"5\"/></xs:sequence></xs:complexType>" +
                "<xs:simpleType name=\"Code\"><xs:restriction base=\"xs:string\"><xs:pattern value=\"[A-Z]+\"/></xs:restriction></xs:simpleType>"));
            var generator = OxmGenerator3.Fresh(TestSupport.Template("CS"));
            // Indexation is switched on before AddXsd, so the import runs through the indexed
            // lookups.
            generator.Config.PerformIndexation = true;

            generator.AddXsd(path);

            var shop = generator.GetClass("Shop");
            // The ref must resolve to the restricted simple type, not to a complex class.
            Assert.Equal("string:[A-Z]+", shop["Code"].PType);
            Assert.False(shop["Code"].Complex);
            Assert.Equal(5, shop["note"].PMaxCount);
        }

        [Fact]
        public void DocumentAddedUnderANewPrefixAfterIndexingIsFound()
        {
            var schemas = new XSchemaCollection();
            schemas.Add(XDocument.Parse(Schema("<xs:complexType name=\"A\"/>")));
            // Indexing runs before the second document is added, so the later prefixed addition
            // must still be found.
            schemas.PerformIndexation();

            schemas.AddWithNamespace("p", XDocument.Parse(Schema("<xs:complexType name=\"B\"/>")));

            // Elements returns the types of both documents in the order they were added.
            Assert.Equal(new[] { "A", "B" }, schemas.Elements().Select(element => (string)element.Attribute("name")));
            Assert.Equal("B", (string)schemas.Element("p:B").Attribute("name"));
        }

        [Fact]
        public void LocalElementsOfOneNameInTwoTypesKeepTheirOwnTypes()
        {
            var folder = TestSupport.NewFolder();
            var path = Path.Combine(folder, "ids.xsd");
            // Both complex types declare a local element named "id" with different types.
            File.WriteAllText(path, Schema(
                "<xs:complexType name=\"Customer\"><xs:sequence><xs:element name=\"id\" type=\"xs:int\"/></xs:sequence></xs:complexType>" +
                "<xs:complexType name=\"Product\"><xs:sequence><xs:element name=\"id\" type=\"xs:string\"/></xs:sequence></xs:complexType>"));

            var generator = OxmGenerator3.FromXsd(path, TestSupport.Template("CS"));

            // Each class keeps the type of its own "id" element instead of sharing one by name.
            Assert.Equal("int", generator.GetClass("Customer")["id"].PType);
            Assert.Equal("string", generator.GetClass("Product")["id"].PType);
        }
    }
}
