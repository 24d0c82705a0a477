using System.CodeDom.Compiler;
namespace OxmLibrary
{
    /// <summary>
    /// Contract for a language back end that turns class and property descriptors into source text.
    /// </summary>
    public interface IOxmGenerator
    {
        /// <summary>
        /// Converts a class descriptor into Language code
        /// </summary>
        string ClassToString(ClassDescriptor descriptor);
        /// <summary>
        /// Converts a property descriptor into Language code
        /// </summary>
        string PropertyToString(PropertyDescriptor property, bool fullProperty, string propertyType,string validationRegex);
        bool TargetNamespaceAware { get; }
        /// <summary>
        /// CodeDOM provider for the target language.
        /// </summary>
        CodeDomProvider Provider { get; }
    }
}
