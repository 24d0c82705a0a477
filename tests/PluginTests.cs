/*
 * Wires a stub plugin into a fresh generator and raises the plugin's three events by hand. The
 * test then checks how the generator reacts to each one: adding a file, adding a parsed schema and
 * adding a ready-made class. It also checks that the generator writes the plugin's namespaces and
 * the plugin's own text into the output. AssignPlugin must come first, because it gives the plugin
 * its generator and subscribes to the events that the Raise methods fire.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Schema;
using OxmLibrary.CodeGeneration;
using Xunit;

namespace OxmLibrary.Tests
{
    public class PluginTests
    {
        /// <summary>
        /// A plugin as a host program hands one in: it raises the generator's events on demand.
        /// </summary>
        class TestPlugin : IOxmGeneratorPlugin
        {
            /// <summary>
            /// Each namespace listed here must appear as a using line in the generated C#.
            /// </summary>
            public IEnumerable<string> Namespaces { get { return new[] { "Test.Plugin" }; } }
            public OxmGenerator3 OxmGenerator { get; set; }
            public void ModifyConfiguration(GenerationConfiguration config) { }
            public PluginFileFormatSupport RequiresExternalFile { get { return PluginFileFormatSupport.NoFileRequired; } }
            public bool RequiresExtraSaving { get { return false; } }
            public void AfterConfigurationAction() { }
            public void WriteExtraFile(string path) { }
            public string FileFilter { get { return "*.xsd"; } }
            public string PluginName { get { return "Test"; } }
            public string ExtraFileFilter { get { return string.Empty; } }
            public void ProcessFile(string path) { }
            public void WritePlugin(TextWriter writer) { writer.WriteLine("// written by the test plugin"); }
            public event EventHandler<OxmGeneratorAddFileEventArgs> AddFile;
            public event EventHandler<OxmGeneratorAddSchemaEventArgs> AddSchema;
            public event EventHandler<OxmGeneratorAddClassEventArgs> AddClass;

            /// <summary>
            /// The events are invoked without a null check, so they may be raised only after
            /// AssignPlugin has subscribed to them.
            /// </summary>
            public void RaiseAddFile(string path) { AddFile(this, new OxmGeneratorAddFileEventArgs(path)); }
            public void RaiseAddSchema(XmlSchema schema, string folder) { AddSchema(this, new OxmGeneratorAddSchemaEventArgs(schema, folder)); }
            public void RaiseAddClass(ClassDescriptor descriptor) { AddClass(this, new OxmGeneratorAddClassEventArgs(descriptor)); }
        }

        [Fact]
        public void PluginEventsChangeTheModelAndItsTextReachesTheFile()
        {
            var generator = OxmGenerator3.Fresh(TestSupport.Template("CS"));
            var plugin = new TestPlugin();
            generator.AssignPlugin(plugin);
            var schema = XmlSchema.Read(new StringReader(
                "<xs:schema xmlns:xs=\"http://www.w3.org/2001/XMLSchema\"><xs:complexType name=\"Invoice\"><xs:sequence><xs:element name=\"total\" type=\"xs:decimal\"/></xs:sequence></xs:complexType></xs:schema>"), null);

            // A file path raised this way is imported like a schema, which brings in the po.xsd
            // classes.
            plugin.RaiseAddFile(TestSupport.Data("po.xsd"));
            // A schema that is already parsed is imported too. Its xs:decimal element keeps the
            // plain type name "decimal".
            plugin.RaiseAddSchema(schema, TestSupport.NewFolder());
            // The descriptor is given with the "oxm" suffix in OxmName, and it is expected in
            // ClassNames as "Extra".
            plugin.RaiseAddClass(new ClassDescriptor(generator) { OxmName = "Extraoxm", Depth = 2 });

            Assert.Same(generator, plugin.OxmGenerator);
            Assert.Contains("PurchaseOrderType", generator.ClassNames);
            Assert.Equal("decimal", generator.GetClass("Invoice")["total"].PType);
            Assert.Contains("Extra", generator.ClassNames);
            var text = TestSupport.WriteToText(generator);
            Assert.Contains("using Test.Plugin;", text);
            Assert.True(text.IndexOf("// written by the test plugin") < text.IndexOf("Factory : ElementBase"));
        }
    }
}
