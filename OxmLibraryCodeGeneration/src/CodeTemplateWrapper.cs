/*
 * Turns a generator's classes into laid-out source text through one language template. FileText
 * assembles a part in a fixed order. The order is the namespace imports, the file header, then on
 * the first part only the plugin output and the factory layer, then the classes, then on the last
 * part only the enumerations, and finally the footer. Layout then discards whatever indentation
 * the template produced and re-indents every line through the template's line hooks. One WriteFile
 * overload spreads the classes over several files by MaxClassesInFile; the other writes everything
 * as a single part to a stream.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace OxmLibrary.CodeGeneration
{
    /// <summary>
    /// Writes a generator's model as source files through a language template.
    /// </summary>
    public class CodeTemplateWrapper
    {
        /// <summary>
        /// Namespaces that generated code names.
        /// </summary>
        static readonly string[] Namespaces = { "System", "System.Collections.Generic", "System.ComponentModel", "System.Linq", "System.Xml.Linq", "System.Xml.Serialization", "OxmLibrary" };

        /// <summary>
        /// Spaces per indentation level.
        /// </summary>
        const int Indent = 4;

        readonly CodeTemplateBase template;
        readonly OxmGenerator3 generator;

        public CodeTemplateWrapper(CodeTemplateBase template, OxmGenerator3 generator)
        {
            this.template = template;
            this.generator = generator;
        }

        /// <summary>
        /// Writes one file for every MaxClassesInFile classes. path holds {0} for the file name,
        /// numbered from the second file on, and {1} for the language.
        /// </summary>
        public void WriteFile(string name, string path)
        {
            var classes = generator.ClassDetails;
            // Math.Max turns a zero or negative setting into one class per file, which also keeps
            // the division below from dividing by zero.
            int perFile = Math.Max(1, generator.Configuration.MaxClassesInFile);
            // Ceiling division. For example, 10 classes at 4 per file give 9/4+1 = 3 files. With
            // no classes, -1/4 truncates to 0, so one file is still written, holding the header,
            // the factory layer and the enumerations.
            int files = (classes.Count - 1) / perFile + 1;
            var fileName = generator.GetFileName(name);
            for (int i = 0; i < files; i++)
            {
                var text = FileText(fileName, classes.Skip(i * perFile).Take(perFile), i == 0, i == files - 1);
                // The first file keeps the plain name and later ones get a number, for example
                // "Orders", "Orders2", "Orders3".
                File.WriteAllText(string.Format(path, fileName + (i == 0 ? string.Empty : (i + 1).ToString()), template.Language), text);
            }
        }

        /// <summary>
        /// Writes all classes in one piece to the stream, which stays open.
        /// </summary>
        public void WriteFile(string name, Stream stream)
        {
            // UTF8Encoding(false) writes no byte-order mark. Passing leaveOpen as true lets
            // disposing the writer flush it without closing the caller's stream.
            using (var writer = new StreamWriter(stream, new UTF8Encoding(false), 1024, true))
            {
                writer.Write(FileText(generator.GetFileName(name), generator.ClassDetails, true, true));
            }
        }

        string FileText(string fileName, IEnumerable<ClassDescriptor> classes, bool first, bool last)
        {
            var sb = new StringWriter();
            var plugin = generator.PlugIn;
            // Plugin namespaces come after the fixed list and are not deduplicated against it.
            foreach (var ns in plugin == null ? Namespaces : Namespaces.Concat(plugin.Namespaces))
            {
                template.WriteNameSpaceDecleration(sb, ns);
            }
            template.WriteFileTemplateHeader(sb, generator.Configuration.Namespace);
            if (first)
            {
                if (plugin != null)
                    plugin.WritePlugin(sb);
                // The factory layer receives every class, not just this part's, because it is
                // written only once, in the first part.
                template.WriteFactoryLayer(sb, generator.Configuration.AddSerializableAttribute, fileName, generator.ClassDetails);
            }
            foreach (var cd in classes)
            {
                sb.Write(generator.ClassToString(cd));
            }
            if (last)
            {
                // Enumerations go only into the last part, so each one is written once.
                foreach (var ed in generator.enumerations.Values)
                {
                    template.WriteEnumeration(sb, ed);
                }
            }
            template.WriteFileTemplateFooter(sb);
            return Layout(sb.ToString());
        }

        /// <summary>
        /// Indents each line and adds blank lines as the template's line hooks say.
        /// </summary>
        string Layout(string text)
        {
            // Blank lines and leading whitespace are dropped here, so every blank line in the
            // output comes from CheckForEmptyLine.
            var lines = text.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(line => line.Trim()).Where(line => line.Length > 0).ToArray();
            var result = new StringBuilder();
            int level = 0;
            for (int i = 0; i < lines.Length; i++)
            {
                var line = lines[i];
                // The order matters: a line that closes a block is moved out before it is written,
                // while a line that opens one indents only the lines after it. At level 2, a line
                // is written after 8 spaces.
                if (template.DecreaseIndentBeforeWriting(line))
                    level--;
                result.AppendLine(line.PadLeft(line.Length + level * Indent));
                if (template.DecreaseIndentAfterWriting(line))
                    level--;
                if (template.IncreaseIndentAfterWriting(line))
                    level++;
                // The last line has no successor, so it is never followed by an added blank line.
                if (i < lines.Length - 1 && template.CheckForEmptyLine(line, lines[i + 1]))
                    result.AppendLine();
            }
            return result.ToString();
        }
    }
}
