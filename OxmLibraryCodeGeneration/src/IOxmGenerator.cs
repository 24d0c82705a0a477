/*
 * Declares what an OXM generator must supply: text for a class and for a property, a CodeDOM
 * provider and a target-namespace flag, along with enumerations that choose how properties are
 * named and generated.
 */
using System.CodeDom;
using System.CodeDom.Compiler;

namespace OxmLibrary.CodeGeneration
{
    public interface IOxmGenerator
    {
        string ClassToString(ClassDescriptor descriptor);
        string PropertyToString(PropertyDescriptor property, bool fullProperty, string propertyType, string validationRegex);
        bool TargetNamespaceAware { get; }
        CodeDomProvider Provider {get;}
    }

    public enum PropertiesNaming
    {
        ElementName,
        NestedFirstLevel,
        NestedFullPath
    }

    /// <summary>
    /// Description attributes give display text for the options, and Browsable(false) hides
    /// ValueTypesOnly from property grids.
    /// </summary>
    public enum PropertiesMode
    {
        Full,
        [System.ComponentModel.Browsable(false)]
        [System.ComponentModel.Description("Value Types Only")]
        ValueTypesOnly ,
        [System.ComponentModel.Description("All Auto But collections")]
        AllAutoExceptCollections,
        [System.ComponentModel.Description("All Full but OXM")]
        AllFullButOXM,
        Automatic 
    }

}
