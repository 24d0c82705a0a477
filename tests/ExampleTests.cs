/*
 * Runs the example program's Main with the console redirected into writers. A run on po.xsd must
 * return 0, report five classes and write C# that compiles. An unreadable input file or an unknown
 * language must return 1 and print a reason and the usage text on the error stream.
 */
using System;
using System.IO;
using Xunit;

namespace OxmLibrary.Tests
{
    public class ExampleTests
    {
        static int Run(TextWriter output, TextWriter error, params string[] args)
        {
            // The console writers are shared by the whole process. They are put back in finally so
            // that a throwing Main does not leave them redirected for later tests.
            var console = Console.Out;
            var consoleError = Console.Error;
            Console.SetOut(output);
            Console.SetError(error);
            try
            {
                return OxmExample.Program.Main(args);
            }
            finally
            {
                Console.SetOut(console);
                Console.SetError(consoleError);
            }
        }

        [Fact]
        public void SchemaRunWritesCompilingCSharp()
        {
            var folder = TestSupport.NewFolder();
            var output = new StringWriter();

            // The arguments are the schema path, then an output folder with a trailing slash. An
            // optional third argument selects the language.
            Assert.Equal(0, Run(output, new StringWriter(), TestSupport.Data("po.xsd"), Path.Combine(folder, "out") + "/"));

            Assert.Contains("5 - Classes", output.ToString());
            TestSupport.AssertCompiles(File.ReadAllText(Path.Combine(folder, "out", "PurchaseOrderTypeoxm.CS")));
        }

        [Fact]
        public void MissingInputOrUnknownLanguagePrintsTheUsage()
        {
            var error = new StringWriter();

            // Both failing runs write to the same error writer, so one writer collects both
            // reasons and the usage.
            Assert.Equal(1, Run(new StringWriter(), error, "missing.xsd", "out/"));
            Assert.Equal(1, Run(new StringWriter(), error, TestSupport.Data("po.xsd"), "out/", "FR"));

            Assert.Contains("cannot read missing.xsd", error.ToString());
            Assert.Contains("unknown language: FR", error.ToString());
            Assert.Contains("usage: OxmExample", error.ToString());
        }
    }
}
