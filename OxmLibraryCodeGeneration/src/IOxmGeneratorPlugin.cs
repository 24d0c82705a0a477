using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

namespace OxmLibrary.CodeGeneration
{
    /// <summary>
    /// Declares where a plugin's main input comes from. FromLocanAndUrl accepts both a local file
    /// and a URL.
    /// </summary>
    public enum PluginFileFormatSupport
    {
        FromLocalFile,
        FromUrl,
        FromLocanAndUrl,
        NoFileRequired
    }

    /// <summary>
    /// A plugin turns an input file into XML for the generator. RequiresExternalFile states what
    /// input it expects, and FileFilter filters that main file. When RequiresExtraSaving is true,
    /// ExtraFileFilter filters a second file written through WriteExtraFile. The AddFile, AddSchema
    /// and AddClass events report output that the host must pass on to the generator itself.
    /// </summary>
    public interface IOxmGeneratorPlugin
    {
        /// <summary>
        /// Namespaces of classes that the plugin need
        /// </summary>
        IEnumerable<string> Namespaces { get; }

        ///<summary>
        /// instance of the generator
        ///</summary>
        OxmGenerator3 OxmGenerator { get; set; }

        /// <summary>
        /// Give the plugin a chance to change the configuration
        /// </summary>
        void ModifyConfiguration(GenerationConfiguration config);

        /// <summary>
        /// State the requirement that the plugin need
        /// </summary>
        PluginFileFormatSupport RequiresExternalFile { get; }

        /// <summary>
        /// For plugins with extra file format like Wsdl which needs XSD for finalizing the class declarations
        /// the property XML only in not adequate for the plugin, then it should specify a filter for the extra file
        /// </summary>
        bool RequiresExtraSaving { get; }

        /// <summary>
        /// This action is called after the configuration is ended.
        /// </summary>
        void AfterConfigurationAction();

        /// <summary>
        /// Save the file in any format that the plugin finds fit
        /// </summary>
        void WriteExtraFile(string path);

        /// <summary>
        /// used to filter for the  main file processed by the plugin
        /// </summary>
        string FileFilter { get; }

        
        /// <summary>
        /// Plugin name as appear on the limited generator  dialog
        /// </summary>
        string PluginName { get; }
        
        ///<summary>
        /// used to filter for extra format in case that the main XML file is not adequate, 
        /// this indicate that <see cref="RequiresExtraSaving"/> should return true
        ///</summary>
        string ExtraFileFilter { get; }
        
       
        /// <summary>
        /// Process the file and cut XML
        /// </summary>
        void ProcessFile(string path);


        /// <summary>
        /// Write how to access the file (plugin) when the OxmGeneration will access it.
        /// </summary>
        void WritePlugin(TextWriter writer);

        /// <summary>
        /// Raised when the plugin generate a new OXM file, then the host application must call oxmgenerator and add it
        /// </summary>
        event EventHandler<OxmGeneratorAddFileEventArgs> AddFile;

        /// <summary>
        /// Raised when a plugin generates a schema which is different from the working schema
        /// </summary>
        event EventHandler<OxmGeneratorAddSchemaEventArgs> AddSchema;

        /// <summary>
        /// Raised when the plugin adds a new class which does not exist at the XML
        /// </summary>
        event EventHandler<OxmGeneratorAddClassEventArgs> AddClass;
    }
}
