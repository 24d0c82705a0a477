using System.IO;
using System.Linq;

namespace OxmLibrary
{
    /// <summary>
    /// Text utilities and the shared state that the code templates read while writing a file.
    /// </summary>
    public static class TextHelper
    {
        /// <summary>
        /// Where the generator reports its progress; nothing is reported while it is null.
        /// </summary>
        public static TextWriter ConsoleWriter { get; set; }

        /// <summary>
        /// Base class of every generated class; a template's factory layer sets it to the factory
        /// it writes.
        /// </summary>
        public static string FactoryName { get; set; } = "ElementBase";

        public static string TrimNonLetters(string text)
        {
            return new string(text.Where(char.IsLetter).ToArray());
        }

        public static string TrimNonLettersAndDigits(string text)
        {
            return new string(text.Where(char.IsLetterOrDigit).ToArray());
        }
    }
}
