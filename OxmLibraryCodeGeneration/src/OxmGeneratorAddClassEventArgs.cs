namespace OxmLibrary.CodeGeneration
{
    /// <summary>
    /// Carries a class that a plugin adds to the generator's model.
    /// </summary>
    public class OxmGeneratorAddClassEventArgs : System.EventArgs
    {
        public ClassDescriptor Descriptor { get; set; }

        public OxmGeneratorAddClassEventArgs(ClassDescriptor descriptor)
        {
            Descriptor = descriptor;
        }
    }
}
