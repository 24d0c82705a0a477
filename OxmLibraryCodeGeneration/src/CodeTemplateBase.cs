/*
 * An abstract base for one output language, which a subclass completes by filling typeConversion,
 * implementing the abstract writers and line hooks, and naming its CodeDom language. The public
 * entry points WriteClassTemplateHeader and WriteDefaultValueConstructor only forward to their
 * abstract inner counterparts. WriteProperty chooses between the full and automatic property
 * writers from the configuration and the property's shape. NormalizeDataType depends on
 * typeConversion having been set, and provider stays unusable until GenerateProvider runs.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace OxmLibrary.CodeGeneration
{
    /// <summary>
    /// A language template: writes the pieces of a generated file as text, tells the writer how to
    /// lay out each line, and maps schema type names to .NET type names.
    /// </summary>
    public abstract class CodeTemplateBase
    {
        /// <summary>
        /// Maps schema type names to .NET type names. A subclass fills it, for instance through
        /// LoadConversionsFromText. NormalizeDataType and the public TypeConversion getter read it
        /// without a null check, so it must be set before either is used.
        /// </summary>
        protected internal Dictionary<string, string> typeConversion;
        /// <summary>
        /// Null until GenerateProvider is called.
        /// </summary>
        protected internal CodeDomProvider provider;
        /// <summary>
        /// The configuration that CodeTemplateFactory resolved; generators made with this template
        /// start from it.
        /// </summary>
        protected internal GenerationConfiguration configuration;

        public Dictionary<string, string> TypeConversion
        {
            get { return typeConversion; }
        }

        public abstract string SerializableAttribute { get; }
        public abstract string DisplayName { get; }
        public abstract string Language { get; }
        public abstract string LanguageNameForCodeDOM { get; }

        public void GenerateProvider()
        {
            // CodeDomProvider.CreateProvider throws when the name returned by
            // LanguageNameForCodeDOM is not a registered CodeDom language.
            provider = CodeDomProvider.CreateProvider(LanguageNameForCodeDOM);
        }

        /// <summary>
        /// Reads the type table: one "schemaType=NetType" pair a line.
        /// </summary>
        protected Dictionary<string, string> LoadConversionsFromText(byte[] text)
        {
            // Splitting on both '\r' and '\n' with RemoveEmptyEntries keeps CRLF text from
            // producing empty lines. Each remaining line must contain an '=', or pair[1] throws
            // IndexOutOfRangeException. Text after a second '=' is dropped. A repeated key makes
            // ToDictionary throw ArgumentException. For example, the line " a = b " yields the key
            // "a" and the value "b".
            return Encoding.UTF8.GetString(text)
                .Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(line => line.Split('='))
                .ToDictionary(pair => pair[0].Trim(), pair => pair[1].Trim());
        }

        /// <summary>
        /// A name in the table gives the table's name; a generated class ("oxm") or enumeration
        /// ("enu") stays as it is; any other name is a generated class.
        /// </summary>
        public string NormalizeDataType(string dataType)
        {
            // The table is consulted first, so an entry wins even for a name ending in "oxm".
            // Without an entry, "Order" becomes "Orderoxm", while "Orderoxm" and "Colorenu" are
            // returned unchanged.
            if (typeConversion.ContainsKey(dataType))
                return typeConversion[dataType];
            if (dataType.EndsWith("oxm") || dataType.EndsWith("enu"))
                return dataType;
            return dataType + "oxm";
        }

        public void WriteClassTemplateHeader(TextWriter sb, ClassDescriptor cd, string InheritsFrom, bool enableDataBinding)
        {
            InnerWriteClassTemplateHeader(sb, cd, InheritsFrom, enableDataBinding);
        }

        public void WriteDefaultValueConstructor(TextWriter sb, ClassDescriptor cd)
        {
            InternalWriteDefaultValueConstructor(sb, cd);
        }

        /// <summary>
        /// Writes the property full or automatic as the configuration's PropertiesMode asks.
        /// </summary>
        public void WriteProperty(TextWriter sb, PropertyDescriptor pd, List<string> Attributes, string propertyType, string validationRegex, GenerationConfiguration config)
        {
            bool full;
            // Any PropertiesMode that has no case below falls to default and gets an automatic
            // property.
            switch (config.PropertiesMode)
            {
                case PropertiesMode.Full:
                    full = true;
                    break;
                case PropertiesMode.AllAutoExceptCollections:
                    // Only collections get a full property; a PMaxCount of 1 or less gets an
                    // automatic one.
                    full = pd.PMaxCount > 1;
                    break;
                case PropertiesMode.AllFullButOXM:
                    // Every property except complex ones, meaning generated classes, gets a full
                    // property.
                    full = !pd.Complex;
                    break;
                case PropertiesMode.ValueTypesOnly:
                    // Only single values whose type counts as a value type get a full property.
                    // For example, "Int32" resolves to System.Int32 and qualifies, while "int"
                    // resolves to no type and does not.
                    full = pd.PMaxCount < 2 && IsValueType(propertyType);
                    break;
                default:
                    full = false;
                    break;
            }
            if (full)
                InternalWriteFullProperty(sb, pd, Attributes, propertyType, validationRegex, config);
            else
                InternalWriteAutomaticProperty(sb, pd, Attributes, propertyType, validationRegex, config);
        }

        static bool IsValueType(string propertyType)
        {
            // A generated enumeration has no runtime type to look up, so its "enu" suffix alone
            // marks it as a value type.
            if (propertyType.EndsWith("enu"))
                return true;
            // With throwOnError set to false, a name that is not a System type, such as a
            // generated class, gives null and therefore false.
            var type = Type.GetType("System." + propertyType, false);
            return type != null && type.IsValueType;
        }

        public abstract void WriteAssignFieldWithValue(TextWriter sb, PropertyDescriptor pd);
        public abstract void WriteClassTemplateFooter(TextWriter sb, ClassDescriptor cd);
        public abstract string GetAttribute(string attributeName, params string[] parameters);
        public abstract void InnerWriteClassTemplateHeader(TextWriter sb, ClassDescriptor cd, string InheritsFrom, bool enableDataBinding);
        public abstract void InternalWriteDefaultValueConstructor(TextWriter sb, ClassDescriptor cd);
        public abstract void WriteDepthZeroConstructor(TextWriter sb, ClassDescriptor cd);
        public abstract void WriteEmptyConstructor(TextWriter sb, ClassDescriptor cd);
        public abstract void WriteEnumeration(TextWriter sb, EnumerationDescriptor ed);
        public abstract void WriteFactoryLayer(TextWriter sb, bool AddSerializeableAttribute, string localName, List<ClassDescriptor> ClassDetails);
        public abstract void WriteFileTemplateFooter(TextWriter sb);
        public abstract void WriteFileTemplateHeader(TextWriter sb, string CurrentNamespace);
        public abstract void InternalWriteFullProperty(TextWriter sb, PropertyDescriptor pd, List<string> Attributes, string propertyType, string validationRegex, GenerationConfiguration config);
        public abstract void InternalWriteAutomaticProperty(TextWriter sb, PropertyDescriptor pd, List<string> Attributes, string propertyType, string validationRegex, GenerationConfiguration config);
        public abstract void WriteIndexer(TextWriter sb, string PropertyName, string ClassName);
        public abstract void WriteInnerTextProperty(TextWriter sb, string ClassName);
        public abstract void WriteNameSpaceDecleration(TextWriter sb, string NameSpace);
        public abstract void WriteXmlComment(TextWriter sb, string Comment);
        /// <summary>
        /// Layout in CodeTemplateWrapper calls the next four hooks on every trimmed, non-empty line
        /// of generated text. They alone decide the indentation and the blank lines of the output.
        /// </summary>
        public abstract bool DecreaseIndentBeforeWriting(string currentLine);
        public abstract bool DecreaseIndentAfterWriting(string currentLine);
        public abstract bool IncreaseIndentAfterWriting(string currentLine);
        public abstract bool CheckForEmptyLine(string currentLine, string nextLine);
        public abstract string TypeOf(string TypeName);
        public abstract void OutPropertyTypeName(TextWriter writer, PropertyDescriptor prop);
    }
}
