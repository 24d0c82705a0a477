/*
 * Holds enums that configure code generation: how properties are emitted, how they are named, and
 * which input files a plugin accepts.
 */
namespace OxmLibrary.OxmCodeGeneration
{
    /// <summary>
    /// Specified the way properties are created in the OXM file.
    /// </summary>
    public enum PropertiesMode
    {
        Full,
        /// <summary>
        /// Browsable(false) hides ValueTypesOnly from property-grid style editors, and the
        /// Description attributes supply the text shown for each choice.
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        [System.ComponentModel.Description("Value Types Only")]
        ValueTypesOnly,
        [System.ComponentModel.Description("All Auto Except collections")]
        AllAutoExceptCollections,
        [System.ComponentModel.Description("All Full but OXM")]
        AutomaticOnlyOxm,
        Automatic
    }
    public enum PropertiesNaming
    {
        ElementName = 0,
        NestedFirstLevel = 1,
        NestedFullPath = 2
    }
    public enum PluginFileFormatSupport
    {
        FromLocalFile,
        FromUrl,
        FromLocanAndUrl,
        NoFileRequired
    }

}
