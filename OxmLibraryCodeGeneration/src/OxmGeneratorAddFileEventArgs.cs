/*
 * Event data holding a file name, given at construction and kept in a settable property.
 */
namespace OxmLibrary.CodeGeneration
{
    public class OxmGeneratorAddFileEventArgs : System.EventArgs
    {
        public string FileName { get; set; }

        public OxmGeneratorAddFileEventArgs(string fileName)
        {
            FileName = fileName;
        }
    }
}
