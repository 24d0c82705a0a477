using System;
using System.Collections.Generic;
using OxmLibrary.OxmCodeGeneration;
using System.IO;

namespace OxmLibrary.OxmGeneration
{
    /// <summary>
    /// Contract for plugins that adjust the configuration, consume an input file, emit code and
    /// save extra output during generation.
    /// </summary>
    public interface IOxmGeneratorPlugin
    {
        /// <summary>
        /// Gets the neceseary namespaces that this plugin requires
        /// </summary>
        IEnumerable<string> Namespaces { get; }
        /// <summary>
        /// Gets or sets the <see cref="OxmGenerator"/> that is running the generation
        /// </summary>
        /// <remarks>This is generated automatically</remarks>
        OxmGenerator3 OxmGenerator { get; set; }
        /// <summary>
        /// Allows the plugin to modify the configuration of OXM
        /// </summary>
        /// <param name="config">Configuration for OXM</param>
        void ModifyConfiguration(GenerationConfiguration config);
        /// <summary>
        /// Gets a value specifying whether this plugin requires an extra file as a parameter
        /// </summary>
        PluginFileFormatSupport RequiresExternalFile { get; }
        /// <summary>
        /// Gets whether after the generation process, this plugin requires writing an extra file
        /// </summary>
        bool RequiresExtraSaving { get; }
        /// <summary>
        /// After the configuration, this method is called to check whether any operative action should be done
        /// </summary>
        void AfterConfigurationAction();
        /// <summary>
        /// Writes an extra file at the end of the generation
        /// </summary>
        void WriteExtraFile(string path);
        /// <summary>
        /// Gets a file filter for the standard dialog that select the file that the plugin can accept
        /// </summary>
        string FileFilter { get; }
        /// <summary>
        /// Name of the plugin.
        /// </summary>
        string PluginName { get; }
        /// <summary>
        /// Gets a file filter for the standard dialog that gets the file that the plugin outputs
        /// </summary>
        /// <remarks>Return string.Empty if the plugin doesn't require any extra file</remarks>
        string ExtraFileFilter { get; }
        /// <summary>
        /// Processes a file given as argument, can only be called if <see cref="RequiresExternalFile"/> requires a file
        /// </summary>
        /// <param name="path">Path for the file to process</param>
  	    void ProcessFile(string path);
        /// <summary>
        /// Write the plugin.
        /// </summary>
        void WritePlugin(TextWriter writer);
        /// <summary>
        /// Triggered by OxmGenerator to register intentions to add a file
        /// </summary>
        event EventHandler<OxmGeneratorAddFileEventArgs> AddFile;
        /// <summary>
        /// Triggered by OxmGenerator to register intentions to add schemas
        /// </summary>
        event EventHandler<OxmGeneratorAddSchemaEventArgs> AddSchema;
        /// <summary>
        /// Triggered by OxmGenerator to register intentions to add a new class
        /// </summary>
        event EventHandler<OxmGeneratorAddClassEventArgs> AddClass;
    }


}
