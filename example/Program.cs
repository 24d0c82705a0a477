/*
 * A command-line example that picks a language template, builds an OxmGenerator3 from an .xsd
 * schema or an XML sample, and prints its status. It then either writes the generated files under
 * an output prefix or shows the classes in a ClassListViewer window. It returns 0 on success and 1
 * after printing the usage text on any argument or load error.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using OxmLibrary.CodeGeneration;
using OxmStylizer;

namespace OxmExample
{
    /// <summary>
    /// Builds a model from a schema or an XML sample and writes it as C# or Visual Basic, or shows
    /// its classes in a ClassListViewer.
    /// </summary>
    public static class Program
    {
        const string Usage = "usage: OxmExample <input.xsd|input.xml> <outputPrefix> [CS|VB]\n" +
                             "       OxmExample --view <input.xsd|input.xml>";

        /// <summary>
        /// Windows Forms requires a single-threaded apartment for the viewer.
        /// </summary>
        [STAThread]
        public static int Main(string[] args)
        {
            // --view is recognised only as the first of exactly two arguments.
            bool view = args.Length == 2 && args[0] == "--view";
            if (!view && (args.Length < 2 || args.Length > 3))
                return Fail(null);
            // The language code defaults to "CS" and is compared case-sensitively with each
            // template's Language.
            var language = args.Length == 3 ? args[2] : "CS";
            var factory = CodeTemplateFactory.Generate();
            // An instance is created for every template type, and the first whose Language matches
            // is used.
            var template = CodeTemplateFactory.GetTypes().Select(type => factory.Create(type.FullName))
                .FirstOrDefault(candidate => candidate.Language == language);
            if (template == null)
                return Fail("unknown language: " + language);

            var input = args[view ? 1 : 0];
            OxmGenerator3 generator;
            try
            {
                generator = Load(input, template);
            }
            catch (Exception e)
            {
                // Any load failure is reported along with the usage text instead of ending the
                // program with an exception.
                return Fail("cannot read " + input + ": " + e.Message);
            }
            generator.DumpStatus(Console.Out, true);
            if (view)
                Show(generator);
            else
            {
                // Appending "file" makes GetDirectoryName return the prefix's folder even when the
                // prefix ends in a separator. Both "out/Orders" and "out/" give "out", which is
                // created if it does not already exist.
                Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(args[1] + "file")));
                generator.FinishCreating(args[1]);
            }
            return 0;
        }

        static OxmGenerator3 Load(string input, CodeTemplateBase template)
        {
            // Only a case-insensitive ".xsd" extension is read as a schema; any other input is
            // treated as an XML sample.
            if (Path.GetExtension(input).Equals(".xsd", StringComparison.OrdinalIgnoreCase))
                return OxmGenerator3.FromXsd(input, template);
            var generator = OxmGenerator3.FromFile(input, template);
            generator.AddFile(input);
            return generator;
        }

        static void Show(OxmGenerator3 generator)
        {
            var viewer = new ClassListViewer { Dock = DockStyle.Fill };
            viewer.GetClass += generator.GetClass;
            viewer.SelectedClassChanged += (sender, e) =>
            {
                if (e.SelectedClass != null)
                    generator.DumpStatus(Console.Out, e.SelectedClass.ClassName);
            };
            viewer.DataBind(generator.ClassDetails);
            var form = new Form { Text = "OxmExample - classes", Width = 400, Height = 600 };
            form.Controls.Add(viewer);
            // Application.Run blocks until the window is closed, and Main then returns 0.
            Application.Run(form);
        }

        static int Fail(string message)
        {
            if (message != null)
                Console.Error.WriteLine(message);
            // The usage text is printed on every failure; Fail(null) prints only the usage.
            Console.Error.WriteLine(Usage);
            return 1;
        }
    }
}
