/*
 * Builds code-generation templates by type name. A static list is filled once, when the class is
 * first used, from the assemblies loaded at that moment; it holds each type whose direct base
 * class is CodeTemplateBase. Callers get a factory from Generate and may pass a configuration to
 * SetConfiguration. Create then makes an instance of the matching type, hands it that
 * configuration and calls GenerateProvider on it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace OxmLibrary.CodeGeneration
{
    public class CodeTemplateFactory
    {
        GenerationConfiguration config;

        private CodeTemplateFactory() { }
        
        public static CodeTemplateFactory Generate()
        {
            return new CodeTemplateFactory();
        }

        public void SetConfiguration(GenerationConfiguration config)
        {
            this.config = config;
        }
        

        /// <summary>
        /// Assemblies whose names start with "System" or "Microsoft", and mscorlib, are skipped. A
        /// type that derives from CodeTemplateBase only through another class is not picked up.
        /// </summary>
        static readonly List<Type> AllTypes =
               AppDomain.CurrentDomain.GetAssemblies()
                  .Where(a => !a.GetName().Name.StartsWith("System") && !a.GetName().Name.StartsWith("Microsoft") && a.GetName().Name != "mscorlib")
                  .Select(assembly => assembly.GetTypes().Where(a => IsCodeTemplate(a)))
                  .Aggregate((a, b) => a.Concat(b)).ToList();
        


        private static bool IsCodeTemplate(Type a)
        {
            return a.BaseType == typeof(CodeTemplateBase);
        }

        public static List<Type> GetTypes()
        {
            // Returns a copy, so callers cannot change the shared list.
            return new List<Type>(AllTypes);
        }

        public CodeTemplateBase Create(string typename)
        {
            // Falls back to a default configuration of the template's own when none was set.
            var configuration = config ?? GenerationConfiguration.DefaultConfiguration;
            // The lookup uses the namespace-qualified full name, for example
            // "OxmCodeGeneration.VBCodeTemplate". An unknown name gives null rather than an
            // exception.
            Type type = AllTypes.FirstOrDefault(a => a.FullName == typename);
            if (type == null) return null;
                            
            // The template type needs a public parameterless constructor.
            CodeTemplateBase item = (CodeTemplateBase)Activator.CreateInstance(type);

            item.configuration = configuration;
            item.GenerateProvider();

            return item;
        }
    }
}
