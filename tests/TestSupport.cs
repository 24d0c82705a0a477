/*
 * Shared helpers for the tests: finding a code template by its language, resolving sample data
 * paths, making unique temporary folders, writing a generator's output to a string, and compiling
 * generated C#. Compilation adds minimal runtime stubs, so generated code builds without the real
 * library. Tests run one at a time because they change process-wide state.
 */
using System;
using System.CodeDom.Compiler;
using System.IO;
using System.Linq;
using Microsoft.CSharp;
using OxmLibrary.CodeGeneration;
using Xunit;

// Console output, TextHelper.FactoryName and the WinForms tests are shared by the whole process.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace OxmLibrary.Tests
{
    static class TestSupport
    {
        /// <summary>
        /// The names that generated code uses and this project does not define.
        /// </summary>
        const string Runtime = @"
namespace OxmLibrary
{
    public abstract class ElementBase
    {
        public abstract string ElementName { get; }
        public virtual ElementBase Produce(string element, string param) { return null; }
        public void MapToPackage(System.Xml.Linq.XElement element, string name) { }
    }
    public class OxmXmlAttribute : System.Attribute { public OxmXmlAttribute(string name) { } }
    public class OxmOverrideElementName : System.Attribute { public OxmOverrideElementName(string name) { } }
    public class OxmRegexValidatorAttribute : System.Attribute { public OxmRegexValidatorAttribute(string pattern) { } }
}";

        public static CodeTemplateBase Template(string language)
        {
            // Every known template type is created through a factory, and the first one whose
            // Language matches is returned. An unknown language makes First throw
            // InvalidOperationException.
            var factory = CodeTemplateFactory.Generate();
            return CodeTemplateFactory.GetTypes().Select(type => factory.Create(type.FullName)).First(t => t.Language == language);
        }

        public static string Data(string name)
        {
            // Sample files are resolved under the run's base directory, in a Data subfolder.
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", name);
        }

        public static string NewFolder()
        {
            // A GUID in "N" format, 32 hex digits without dashes, keeps each folder unique.
            // Folders are not deleted afterwards.
            var folder = Path.Combine(Path.GetTempPath(), "oxm-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        public static string WriteToText(OxmGenerator3 generator)
        {
            using (var stream = new MemoryStream())
            {
                // The generator writes into the memory stream, and the bytes are decoded as UTF-8.
                generator.FinishCreating(stream);
                return System.Text.Encoding.UTF8.GetString(stream.ToArray());
            }
        }

        /// <summary>
        /// Compiles generated C# with the runtime names above and fails with the compiler's errors.
        /// </summary>
        public static void AssertCompiles(params string[] sources)
        {
            // The references cover the System, LINQ, XML and LINQ to XML types that generated code
            // uses. The assembly is compiled in memory only.
            var parameters = new CompilerParameters(new[] { "System.dll", "System.Core.dll", "System.Xml.dll", "System.Xml.Linq.dll" })
            {
                GenerateInMemory = true
            };
            // The runtime stubs are appended as one more source, so several generated files and
            // the stubs build into one assembly.
            var results = new CSharpCodeProvider().CompileAssemblyFromSource(parameters, sources.Concat(new[] { Runtime }).ToArray());
            // Warnings are ignored, and only real errors fail the assertion.
            var errors = results.Errors.Cast<CompilerError>().Where(e => !e.IsWarning).Select(e => e.ToString()).ToList();
            // The failure message lists the errors followed by the first source, so the broken
            // code can be read straight from the test output.
            Assert.True(errors.Count == 0, string.Join(Environment.NewLine, errors) + Environment.NewLine + sources[0]);
        }
    }
}
