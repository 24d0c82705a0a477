using System;

namespace OxmLibrary.CodeGeneration
{
    /// <summary>
    /// Options of one generator, saved with its model. The code template is not saved: the caller
    /// hands it in again when the model is loaded.
    /// </summary>
    [Serializable]
    public class GenerationConfiguration
    {
        internal CodeTemplateBase currentCodeGenerator;

        public GenerationConfiguration()
        {
            Namespace = "OxmGenerated";
            MaxClassesInFile = int.MaxValue;
            AddSerializableAttribute = true;
            CollectionTypeForGeneration = "List";
        }

        /// <summary>
        /// A new configuration on each call, so generators never share their template.
        /// </summary>
        public static GenerationConfiguration DefaultConfiguration
        {
            get { return new GenerationConfiguration(); }
        }

        /// <summary>
        /// Names the written files; while null they are named after the root element or the first
        /// root class.
        /// </summary>
        public string ProjectName { get; set; }

        /// <summary>
        /// The namespace that the written files declare.
        /// </summary>
        public string Namespace { get; set; }

        public int MaxClassesInFile { get; set; }

        public bool UseTargetNamespace { get; set; }

        public bool PerformIndexation { get; set; }

        public bool EnableDataBinding { get; set; }

        public bool SetDefaultValuesInConstructor { get; set; }

        public bool UseCustomCollections { get; set; }

        public string CollectionTypeForGeneration { get; set; }

        /// <summary>
        /// Whether the factory layer is marked serializable.
        /// </summary>
        public bool AddSerializableAttribute { get; set; }

        public PropertiesMode PropertiesMode { get; set; }
    }
}
