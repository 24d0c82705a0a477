using System.Xml.Schema;

namespace OxmLibrary.CodeGeneration
{
    /// <summary>
    /// Carries a schema that a plugin adds to the generator's model, and the folder its includes
    /// are read from.
    /// </summary>
    public class OxmGeneratorAddSchemaEventArgs : System.EventArgs
    {
        public XmlSchema Schema { get; set; }

        public string WsdlPath { get; set; }

        public OxmGeneratorAddSchemaEventArgs(XmlSchema schema, string wsdlPath)
        {
            Schema = schema;
            WsdlPath = wsdlPath;
        }
    }
}
