/*
 * Finds every type whose direct base class is CodeTemplateBase and creates instances of those
 * types by full type name. The search covers the assemblies loaded when the static constructor
 * runs, skipping any named System*, Microsoft* or mscorlib. That constructor fills the shared list
 * before any member is used. GetTypes hands out a copy of the list. Create looks up a name, builds
 * the type with its parameterless constructor and calls GenerateProvider before returning it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using OxmLibrary;
using OxmLibrary.OxmCodeGeneration;

namespace OxmLibrary.OxmCodeGeneration
{
    public class CodeTemplateFactory
    {
        private CodeTemplateFactory()
        {
        }

        public static CodeTemplateFactory Generate()
        {
            return new CodeTemplateFactory();
        }

        private GenerationConfiguration config = null;

        public void SetConfiguration (GenerationConfiguration config)
        {
            this.config = config;
        }


        static CodeTemplateFactory()
        {
            var codeTemplateTypes =
                (from assembly in AppDomain.CurrentDomain.GetAssemblies()
                where
                    !(assembly.GetName().Name.StartsWith("System") ||
                    assembly.GetName().Name.StartsWith("Microsoft") ||
                    assembly.GetName().Name == "mscorlib")
                select (from a in assembly.GetTypes() where IsCodeTemplate(a) select a))
                    .Aggregate((a, b) => a.Concat(b));

            AllTypes = codeTemplateTypes.ToList();
        }

        private static bool IsCodeTemplate(Type a)
        {
            // Only direct subclasses match, so a class deriving from another template class is not
            // listed.
            return a.BaseType == typeof (CodeTemplateBase);
        }

        public static List<Type> GetTypes()
        {
            // Returns a copy, so callers cannot change the shared list.
            return new List<Type>(AllTypes);
        }

        private static readonly List<Type> AllTypes;

        public CodeTemplateBase Create(string typename)
        {
            config = config ?? GenerationConfiguration.DefaultConfiguration;
            // The match is on the exact namespace-qualified name, such as
            // OxmCodeGeneration.VBCodeTemplate. An unknown name returns null rather than throwing.
            var type = AllTypes.FirstOrDefault(a => a.FullName == typename);
            if (type == null)
                return null;

            var template = (CodeTemplateBase) Activator.CreateInstance(type);

            template.GenerateProvider();
            return template;
        }
    }
}
