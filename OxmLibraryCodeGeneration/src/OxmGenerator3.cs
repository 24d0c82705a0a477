/*
 * Builds and edits a model of classes and enumerations to generate, then writes it out as code
 * through a code template. The model is filled from sample XML, XSD files, XmlSchema objects or
 * plugin events. It is kept in the classes and enumerations dictionaries. The alreadyIncluded list
 * records schema locations and target namespaces so a schema is not parsed twice. Config carries
 * the current template, which every writing and type-normalizing call reads. A generator is made
 * by a static factory, filled and edited, then written with FinishCreating, or saved and reloaded
 * through WriteXml and ReadXml.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;
using System.Xml.Schema;
using System.IO;
using System.CodeDom;
using System.CodeDom.Compiler;
using OxmLibrary.CodeGeneration;

namespace OxmLibrary.CodeGeneration
{
    [Serializable()]
    public class OxmGenerator3 : IXmlSerializable, IOxmGenerator
    {


        [System.Xml.Serialization.XmlIgnore]
        public IOxmGeneratorPlugin PlugIn { get; private set; }

        /// <summary>
        /// The plugin gets a back-reference to this generator before its events are wired. Its
        /// three events feed the same entry points used directly: files go to AddXsd, schemas to
        /// AddSchema, and descriptors into the class dictionary.
        /// </summary>
        public void AssignPlugin(IOxmGeneratorPlugin plugin)
        {
            PlugIn = plugin;
            PlugIn.OxmGenerator = this;
            PlugIn.AddFile += new EventHandler<OxmGeneratorAddFileEventArgs>(PlugIn_AddFile);
            PlugIn.AddSchema += new EventHandler<OxmGeneratorAddSchemaEventArgs>(PlugIn_AddSchema);
            PlugIn.AddClass += new EventHandler<OxmGeneratorAddClassEventArgs>(PlugIn_AddClass);
        }

        /// <summary>
        /// The first descriptor with a given ClassName is kept and later ones are ignored, whereas
        /// AddClasses merges duplicates into the existing descriptor.
        /// </summary>
        void PlugIn_AddClass(object sender, OxmGeneratorAddClassEventArgs e)
        {
            if (!classes.ContainsKey(e.Descriptor.ClassName))
                classes.Add(e.Descriptor.ClassName, e.Descriptor);
        }

        void PlugIn_AddSchema(object sender, OxmGeneratorAddSchemaEventArgs e)
        {
            AddSchema(e.Schema, e.WsdlPath);
        }

        /// <summary>
        /// A file name raised by the plugin is read as an XSD, not as an XML sample, since it goes
        /// to AddXsd rather than AddFile.
        /// </summary>
        void PlugIn_AddFile(object sender, OxmGeneratorAddFileEventArgs e)
        {
            AddXsd(e.FileName);
        }


        /// <summary>
        /// Set only by the constructor that takes XML text; GetFileName falls back to its local
        /// name for the output name.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        private readonly XElement theRoot;
        /// <summary>
        /// Holds both schema locations and non-empty target namespaces; AddXDocument and
        /// ParseIncludes check it, and both Clear methods empty it so schemas can be added again.
        /// </summary>
        private List<string> alreadyIncluded;


        /// <summary>
        /// Read through Config on every use, so replacing the template via CodeGenerator or
        /// FromGenFile changes what later calls use.
        /// </summary>
        CodeTemplateBase currentCodeGenerator { get { return Config.currentCodeGenerator; } }

        [XmlAttribute]
        private string theXmlText = String.Empty;

        /// <summary>
        /// The only constructor without a template, so deserialization goes through it; ReadXml
        /// then assigns Config and classes, and enumerations when an Enumerations element is
        /// present.
        /// </summary>
        private OxmGenerator3()
        {
            alreadyIncluded = new List<string>();
        }

        /// <summary>
        /// Starts with empty dictionaries and stores the template on Config so
        /// currentCodeGenerator, Provider and normalization resolve through it.
        /// </summary>
        private OxmGenerator3(CodeTemplateBase generator)
        {
            alreadyIncluded = new List<string>();
            classes = new Dictionary<string, ClassDescriptor>();
            enumerations = new Dictionary<string, EnumerationDescriptor>();
            // The configuration that CodeTemplateFactory handed to the template, else a default.
            this.Config = generator.configuration ?? GenerationConfiguration.DefaultConfiguration;
            Config.currentCodeGenerator = generator;
        }

        /// <summary>
        /// Only keeps and parses the text; no classes are inferred here. Malformed XML makes
        /// XElement.Parse throw an XmlException, so FromFile and FromXml fail before returning.
        /// </summary>
        private OxmGenerator3(string xml, CodeTemplateBase generator)
            : this(generator)
        {
            this.theXmlText = xml;
            theRoot = XElement.Parse(xml);
        }

        private string ConvertPropertyType(string propertyType)
        {
            return currentCodeGenerator.NormalizeDataType(propertyType);
        }

        /// <summary>
        /// Properties applied to dynamic class generation.
        /// </summary>
        public GenerationConfiguration Config { get; private set; }

        /// <summary>
        /// Builds a new list on each call, so adding to or removing from it leaves the dictionary
        /// unchanged, though the descriptors themselves are the same objects.
        /// </summary>
        public List<ClassDescriptor> ClassDetails
        {
            get { return classes.Select(a => a.Value).ToList(); }
        }

        [System.Xml.Serialization.XmlIgnore]
        internal Dictionary<string, ClassDescriptor> classes;

        [System.Xml.Serialization.XmlIgnore]
        internal Dictionary<string, EnumerationDescriptor> enumerations;

        public string[] ClassNames
        {
            get { return classes.Keys.ToArray(); }
        }

        /// <summary>
        /// Lists each class's OxmName in dictionary order, e.g. a class added by AddClass("Order")
        /// shows as "Orderoxm".
        /// </summary>
        public string[] DataTypes
        {
            get { return classes.Select(a => a.Value.OxmName).ToArray(); }
        }


        public static OxmGenerator3 Fresh(CodeTemplateBase templateBase)
        {
            if (TextHelper.ConsoleWriter != null)
                TextHelper.ConsoleWriter.WriteLine("Created Fresh Generator...");
            return new OxmGenerator3(templateBase);
        }

        /// <summary>
        /// The existence check turns a missing path into a FileNotFoundException naming the path;
        /// the file is taken as an XML sample, not a schema.
        /// </summary>
        public static OxmGenerator3 FromFile(string path, CodeTemplateBase templateBase)
        {
            if (!File.Exists(path))
            {
                throw new FileNotFoundException("File not found! " + path);
            }
            return new OxmGenerator3(File.ReadAllText(path), templateBase);

        }

        /// <summary>
        /// Reads a file written by Save. Descriptors and properties are then given their generator
        /// reference again, and the template is attached to the restored Config, because ReadXml
        /// restores only data.
        /// </summary>
        public static OxmGenerator3 FromGenFile(string path, CodeTemplateBase templateBase)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(OxmGenerator3));
            XmlReader reader = XmlReader.Create(path);
            OxmGenerator3 returnValue;
            // The file is closed whether or not it deserializes.
            try { returnValue = serializer.Deserialize(reader) as OxmGenerator3; }
            finally { reader.Close(); }
            returnValue.ClassDetails.ForEach(cla =>
                {
                    cla.Generator = returnValue;
                    cla.Properties.ForEach(prop => prop.SetGenerator(returnValue));
                }
            );
            returnValue.Config.currentCodeGenerator = templateBase;

            return returnValue;

        }
        public static OxmGenerator3 FromXml(string xml, CodeTemplateBase templatebase)
        {
            return new OxmGenerator3(xml, templatebase);
        }

        /// <summary>
        /// The argument is a file path, not schema text, because AddXsd reads it from disk.
        /// </summary>
        public static OxmGenerator3 FromXsd(string xsd, CodeTemplateBase templateBase)
        {
            OxmGenerator3 generator = Fresh(templateBase);
            generator.AddXsd(xsd);
            return generator;

        }

        /// <summary>
        /// A descriptor whose ClassName already exists is merged into the stored one and is not
        /// itself kept; the result is always true.
        /// </summary>
        public bool AddClasses(IEnumerable<ClassDescriptor> newClasses)
        {

            foreach (ClassDescriptor newClassDescriptor in newClasses)
            {
                if (classes.ContainsKey(newClassDescriptor.ClassName))
                {
                    classes[newClassDescriptor.ClassName].Merge(newClassDescriptor);
                }
                else
                {


                    classes.Add(newClassDescriptor.ClassName, newClassDescriptor);
                }
            }
            return true;
        }

        /// <summary>
        /// Returns false on a duplicate name. OxmName gets the "oxm" suffix used by
        /// NormalizeDataType and RemoveReferences, e.g. "Order" becomes "Orderoxm". The class is
        /// made a top-level class at depth 1.
        /// </summary>
        public bool AddClass(string className)
        {
            if (classes.ContainsKey(className))
                return false;
            var newClass = new ClassDescriptor(this);
            newClass.OxmName = className + "oxm";
            newClass.Depth = 1;
            newClass.HasInnerTextProperty = false;
            classes.Add(className, newClass);
            return true;

        }

        /// <summary>
        /// Replaces theXmlText but not theRoot, infers classes from the root at depth 1 and merges
        /// them. Read and parse errors propagate, unlike AddText, which reports "Invalid Xml".
        /// </summary>
        public string AddFile(string fileN)
        {
            XmlInferingHelpers helper = new XmlInferingHelpers(this);

            this.theXmlText = File.ReadAllText(fileN);
            var root = XElement.Parse(this.theXmlText);
            var classes = helper.TurnElementIntoClass(root, 1);
            AddClasses(classes);

            return "Successful parsing...";
        }

        /// <summary>
        /// Adds a property to a class
        /// </summary>
        /// <param name="writer"></param>
        /// <param name="ClassName"></param>
        /// <param name="PName"></param>
        /// <param name="AsType"></param>
        public void AddProperty(System.IO.TextWriter writer, string ClassName, string PName, string AsType)
        {
            if (classes.Keys.Contains<string>(ClassName))
            {
                var classD = classes[ClassName];
                if (!classD.Keys.Contains(PName))
                {
                    var result = new PropertyDescriptor(this);

                    result.PName = PName;
                    result.PMaxCount = 1;
                    result.PType = AsType;
                    // The check ignores case, so "Int" counts as simple. Any other name, e.g.
                    // "Address", becomes a complex property with OverRideName "Address".
                    if (AsType.ToLower() != "string" && AsType.ToLower() != "int" && AsType.ToLower() != "bool")
                    {
                        result.Complex = true;
                        // The indexer names the class of a complex collection through OverRideName.
                        result.OverRideName = AsType;
                    }
                    else
                        result.Complex = false;

                    result.PMaxCount = 1;

                    classD.Add(result.PName, result);
                    writer.WriteLine("Property {0} added to {1}", PName, ClassName);
                }
                else
                    writer.WriteLine("Property {0} already exists in {1}", PName, ClassName);
            }
            else
                writer.WriteLine("No such class - {0}", ClassName);
        }

        /// <summary>
        /// Any exception from parsing, inference or merging is turned into the "Invalid Xml" result
        /// instead of being thrown.
        /// </summary>
        public string AddText(string xml)
        {
            try
            {
                XmlInferingHelpers helper = new XmlInferingHelpers(this);
                var root = XElement.Parse(xml);
                var classes = helper.TurnElementIntoClass(root, 1);
                AddClasses(classes);

                return "Successful parsing...";
            }
            catch
            {
                return "Invalid Xml";
            }

        }

        /// <summary>
        /// The schema object is written to text and parsed again so it follows the same path as an
        /// XSD file. wsdlPath is the base directory for relative includes, and SourceUri is the key
        /// recorded in alreadyIncluded.
        /// </summary>
        public void AddSchema(XmlSchema schema, string wsdlPath)
        {
            StringWriter sw = new StringWriter();
            schema.Write(sw);
            XDocument xdoc = XDocument.Parse(sw.GetStringBuilder().ToString());
            AddXDocument(wsdlPath, schema.SourceUri, xdoc);
        }
        /// <summary>
        /// Relative schemaLocation values in this file are resolved against the directory that
        /// holds it.
        /// </summary>
        public bool AddXsd(string fileN)
        {
            var theXsdText = File.ReadAllText(fileN);
            var path = Path.GetDirectoryName(fileN);
            var doc = XDocument.Parse(theXsdText);
            return AddXDocument(path, fileN, doc);
        }

        /// <summary>
        /// Collects this schema, its imports and its includes into one XSchemaCollection. It then
        /// parses the first top-level element or complexType and every sibling after it. Returns
        /// false when the document was already added or is not a schema.
        /// </summary>
        bool AddXDocument(string schemaPath, string xsdPath, XDocument xdocument)
        {

            // A document without a targetNamespace is never refused by namespace, because neither
            // this method nor ParseIncludes records an empty one.
            if (alreadyIncluded.Contains(xsdPath) ||
                alreadyIncluded.Contains(ElementTargetNameSpace(xdocument)))
                return false;

            var schemaRoot = xdocument.Elements().First();
            // Only the local name is checked, so any prefix such as xs:schema or xsd:schema
            // passes.
            if (schemaRoot.Name.LocalName != "schema")
                return false;

            XSchemaCollection allSchemas = new XSchemaCollection();
            allSchemas.Add(xdocument);

            // A schema element with no children makes First throw InvalidOperationException.
            var RootElement = schemaRoot.Elements().First();
            // Imports without a schemaLocation are left out here, but includes below are not
            // filtered, so each include must carry one.
            var imports = schemaRoot.Descendants().Where(a => a.Name.LocalName == "import"
                && a.Attribute("schemaLocation") != null).ToList();

            imports.ForEach(item =>
            {
                string name = (string)item.Attribute("namespace");
                // Finds the first root attribute whose value equals the import namespace, normally
                // an xmlns declaration. For example, xmlns:tns="X" with an import of namespace "X"
                // gives prefix "tns". When nothing matches, the prefix is empty.
                var nsAttribute = schemaRoot.Attributes().FirstOrDefault(a => a.Value == name);
                var namespacePrefix = nsAttribute != null ? nsAttribute.Name.LocalName : string.Empty;
                allSchemas.AddWithNamespace(namespacePrefix, ParseIncludes(2, item.Attribute("schemaLocation").Value, schemaPath));
            });
            var includes = schemaRoot.Descendants().Where(a => a.Name.LocalName == "include").ToList();

            foreach (var item in includes)
            {
                allSchemas.Add(ParseIncludes(2, item.Attribute("schemaLocation").Value, schemaPath));
            }


            // Skips leading annotations, imports, includes and simple types until the first
            // element or complexType.
            while (RootElement != null && RootElement.Name.LocalName != "element" && RootElement.Name.LocalName != "complexType")
                RootElement = RootElement.ElementsAfterSelf().FirstOrDefault();
            if (RootElement == null)
            {
                // With nothing to parse, the result is true only if imports or includes were
                // pulled in, and the path is not recorded as included.
                return includes.Count > 0 || imports.Count > 0;
            }

            // Indexing runs after all imports and includes are added, so it covers them as well.
            if (Configuration.PerformIndexation)
                allSchemas.PerformIndexation();
            XSDHelpers.RecursiveParse(this, RootElement, this.classes, this.enumerations, 1, allSchemas);

            // Walks every following sibling of any kind, including simpleType and annotation
            // elements, passing each to RecursiveParse at depth 1 with the combined collection.
            while (RootElement != null)
            {
                if (RootElement != null)
                {

                    XSDHelpers.RecursiveParse(this, RootElement, this.classes, this.enumerations, 1, allSchemas);
                }
                RootElement = RootElement.ElementsAfterSelf().FirstOrDefault();
            }
            // The top-level schema is recorded too, so adding it again is refused like an include.
            if (!string.IsNullOrEmpty(xsdPath)) alreadyIncluded.Add(xsdPath);
            return true;
        }

        /// <summary>
        /// Gives the root's targetNamespace, or an empty string when there is no root or no such
        /// attribute.
        /// </summary>
        private string ElementTargetNameSpace(XDocument xdocument)
        {
            var schemaRoot = xdocument.Elements().ToList();
            if (schemaRoot.Count == 0) return string.Empty;
            var attr = schemaRoot[0].Attribute("targetNamespace");
            return attr != null ? attr.Value : string.Empty;

        }
        // removes similar classes....only works for classes at depth > 1
        public void CheckSimilar()
        {
            List<string> removed = new List<string>();
            KeyValuePair<string, ClassDescriptor>[] allClasses = classes
                                .OrderByDescending(a => a.Value.Depth).ToArray();
            for (int i = 0; i < allClasses.Length; i++)
            {
                var current = allClasses[i].Value;
                if (current.Depth == 1) continue;
                for (int j = i + 1; j < allClasses.Length; j++)
                {
                    var next = allClasses[j].Value;
                    // A class already merged away is not used as a merge target.
                    if (removed.Contains(next.ClassName)) continue;
                    if (next.Equals(current) && current.InheritsFrom == next.InheritsFrom)
                    {
                        removed.Add(current.ClassName);
                        next.Merge(current);
                        ChangeAllReferences(current, next);
                        break;
                    }
                }
            }
            removed.ForEach(removeIt => classes.Remove(removeIt));
        }

        /// <summary>
        /// Clear Class List and forget includes!
        /// </summary>
        public void ClearClassList()
        {
            classes.Clear();
            alreadyIncluded.Clear();
        }

        public void ClearEnumerations()
        {
            // Also forgets includes, so a later AddXsd re-reads schemas that are still reflected
            // in classes.
            enumerations.Clear();
            alreadyIncluded.Clear();
        }

        /// <summary>
        /// An unknown name is ignored. Properties of type className + "oxm" are dropped from the
        /// other classes, but InheritsFrom values naming it are left as they are.
        /// </summary>
        public void DeleteClass(string className)
        {
            if (!classes.ContainsKey(className))
                return;
            classes.Remove(className);
            RemoveReferences(className);
        }


        /// <summary>
        /// The override name is printed only when it differs from the property name.
        /// </summary>
        public void DumpStatus(TextWriter textWriter, bool verbose)
        {
            textWriter.WriteLine("\nStatus:");
            textWriter.WriteLine("{0} - Classes", classes.Count);
            foreach (var classD in classes.Values)
            {
                textWriter.WriteLine("class {0} - {1} properties", classD.ClassName, classD.Values.Count);
                if (verbose)
                {
                    foreach (var prop in classD.Values)
                    {
                        textWriter.WriteLine("   Property {0} : {1} - {2} {3}", prop.PName, prop.PType, prop.PMaxCount,
                            prop.OverRideName != prop.PName ? prop.OverRideName : string.Empty);
                    }
                }

            }

        }

        public void DumpStatus(TextWriter textWriter, string className)
        {
            if (classes.Keys.Contains(className))
            {
                var theClass = classes[className];
                textWriter.WriteLine("Class {0} - Status", theClass.ClassName);
                foreach (var prop in theClass.Values)
                {
                    textWriter.WriteLine("   Property {0} : {1} - {2} {3}", prop.PName, prop.PType, prop.PMaxCount,
                        prop.OverRideName != prop.PName ? prop.OverRideName : string.Empty);
                }
            }
            else
                textWriter.WriteLine("\nNo Such Class\n");
        }

        /// <summary>
        /// The path acts as a prefix with format placeholders added, e.g. "out\" becomes
        /// "out\{0}.{1}" before CodeTemplateWrapper writes the project.
        /// </summary>
        public void FinishCreating(string path)
        {


            path += "{0}.{1}";
            var tw = new CodeTemplateWrapper(currentCodeGenerator, this);

            tw.WriteFile(Config.ProjectName, path);


        }

        public void FinishCreating(Stream stream)
        {
            var tw = new CodeTemplateWrapper(currentCodeGenerator, this);

            tw.WriteFile(Config.ProjectName, stream);

        }

        /// <summary>
        /// Throws a plain Exception for an unknown key; TryGetClass is the non-throwing form.
        /// </summary>
        public ClassDescriptor GetClass(string key)
        {
            if (classes.ContainsKey(key))
                return classes[key];
            else
                throw new Exception("No Such Class");
        }

        public bool TryGetClass(string key, out ClassDescriptor cd)
        {
            return classes.TryGetValue(key, out cd);
        }

        /// <summary>
        /// Names the template maps are converted. Any other name is taken to be a generated class
        /// and gets the suffix, e.g. "Order" becomes "Orderoxm".
        /// </summary>
        public string NormalizeDataType(string dataType)
        {
            return currentCodeGenerator.TypeConversion.ContainsKey(dataType) ? currentCodeGenerator.TypeConversion[dataType] : dataType + "oxm";

        }

        /// <summary>
        /// A mapped name is resolved as System.&lt;name&gt; ignoring case, e.g. "String" gives
        /// "System.String". Unresolved names come back as the mapped name. Unmapped names get "oxm"
        /// only when they are a known class; otherwise they are returned unchanged.
        /// </summary>
        public string NormalizeDataTypeToSystem(string dataType)
        {
            if (currentCodeGenerator.typeConversion.ContainsKey(dataType))
            {
                var type = currentCodeGenerator.TypeConversion[dataType];
                var toReturn = System.Type.GetType("System." + type, false, true);
                return toReturn != null ? toReturn.FullName : type;
            }
            if (classes.ContainsKey(dataType))
                return dataType + "oxm";
            return dataType;
        }

        /// <summary>
        /// IXmlSerializable member; no schema is supplied from here.
        /// </summary>
        public XmlSchema GetSchema()
        {
            return null;
        }

        /// <summary>
        /// A PMaxCount above 1 is what ClassToString treats as multiple, so 10 marks the property
        /// as a collection. Unknown classes or properties are ignored and nothing is written to
        /// textWriter.
        /// </summary>
        public void MakeArray(TextWriter textWriter, string className, string propertyName)
        {

            if (!classes.Keys.Contains<string>(className))
            {
                return;
            }
            else
            {
                var classD = classes[className];

                if (classD.Keys.Contains(propertyName))
                {
                    var theProperty = classD[propertyName];



                    theProperty.PMaxCount = 10;
                }

            }
        }
        /// <summary>
        /// The dictionary indexer throws KeyNotFoundException for an unknown main or listed name.
        /// The Select is lazy, so its lookups run inside the loop, before the listed classes are
        /// removed.
        /// </summary>
        public void MergeIntoClass(string mainClass, List<string> listOfClasses)
        {
            var mainD = classes[mainClass];
            var mergedClasses = listOfClasses.Select(a => classes[a]);

            foreach (var item in mergedClasses)
            {
                mainD.Merge(item);
                ChangeAllReferences(item, mainD);
            }
            listOfClasses.ForEach(removeIt => classes.Remove(removeIt));
        }

        /// <summary>
        /// Expects the layout WriteXml produces: the configuration, then Classes, then
        /// Enumerations. Each Deserialize call moves the reader past the element it read.
        /// </summary>
        public void ReadXml(XmlReader r)
        {
            r.Read();//from root node to first child
            XmlSerializer serializer = new XmlSerializer(typeof(GenerationConfiguration));
            Config = (GenerationConfiguration)serializer.Deserialize(r);
            // After the configuration is deserialized, the reader sits on the Classes start tag;
            // this Read moves it onto the first class, and the loop stops at the Classes end tag.
            // An empty <Classes /> has no end tag: the Read already moves past it.
            bool hasClasses = !r.IsEmptyElement;
            r.Read();
            serializer = new XmlSerializer(typeof(ClassDescriptor));
            classes = new Dictionary<string, ClassDescriptor>();
            while (hasClasses && r.NodeType != XmlNodeType.EndElement)
            {
                var t = serializer.Deserialize(r) as ClassDescriptor;

                classes.Add(t.ClassName, t);
            }
            if (hasClasses) r.Read();
            // When no Enumerations element follows, enumerations keeps whatever value it had.
            if (r.Name == "Enumerations")
            {
                r.Read();
                serializer = new XmlSerializer(typeof(EnumerationDescriptor));
                enumerations = new Dictionary<string, EnumerationDescriptor>();
                while (r.NodeType != XmlNodeType.EndElement)
                {
                    var t = serializer.Deserialize(r) as EnumerationDescriptor;

                    enumerations.Add(t.Name, t);
                }
                r.Read();
            }
            // Moves past the wrapper's end tag so the outer serializer resumes after this object.
            r.Read();
        }

        /// <summary>
        /// XmlSerializer wraps WriteXml's output in its own root element, which FromGenFile
        /// expects. Errors propagate, so the result is always true.
        /// </summary>
        public bool Save(string path)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(OxmGenerator3));

            var writer = XmlWriter.Create(path);
            serializer.Serialize(writer, this);
            writer.Close();
            return true;
        }

        public void SetMaxClasses(int max)
        {
            Config.MaxClassesInFile = max;
        }

        /// <summary>
        /// The element order here must stay in step with ReadXml: configuration, Classes, then
        /// Enumerations.
        /// </summary>
        public void WriteXml(XmlWriter w)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(GenerationConfiguration));
            serializer.Serialize(w, Config);

            w.WriteStartElement("Classes");
            serializer = new XmlSerializer(typeof(ClassDescriptor));
            foreach (var item in classes)
            {
                serializer.Serialize(w, item.Value);
            }
            w.WriteEndElement();

            w.WriteStartElement("Enumerations");
            serializer = new XmlSerializer(typeof(EnumerationDescriptor));
            foreach (var item in enumerations)
            {
                serializer.Serialize(w, item.Value);
            }
            w.WriteEndElement();

        }
        // finds all other classes that reference this class and directs those reference to the new class...
        // for when duplicate classes are deleted.
        private void ChangeAllReferences(ClassDescriptor deletedClass, ClassDescriptor newClass)
        {


            foreach (var global in classes.Values)
            {
                if (global.InheritsFrom == deletedClass.ClassName)
                {
                    global.InheritsFrom = newClass.ClassName;
                }
                foreach (var prop in global)
                {
                    var theProp = prop.Value;
                    if (theProp.PType == deletedClass.OxmName)
                    {
                        theProp.PType = newClass.OxmName;
                        theProp.OverRideName = newClass.ClassName;
                    }
                }
            }

        }

        private void ParseElements(IEnumerable<XElement> elements, ClassDescriptor descriptor, int depth, string className)
        {
            XmlInferingHelpers helper = new XmlInferingHelpers(this);
            var classes = helper.ParseElements(elements, descriptor, depth, className);
            AddClasses(classes);
        }

        /// <summary>
        /// A location that parses as an absolute URI, which includes drive-rooted paths, is loaded
        /// directly; rooted paths are loaded as given; anything else is joined to path with a
        /// backslash. Nested includes resolve against the same base path, not the including file's
        /// directory.
        /// </summary>
        XSchemaCollection ParseIncludes(int depth, string xsd, string path)
        {
            XDocument xdocument;

            Uri uri;
            if (Uri.TryCreate(xsd, UriKind.Absolute, out uri))
                xdocument = XDocument.Load(xsd);
            else
            {
                if (Path.IsPathRooted(xsd))
                    xdocument = XDocument.Load(xsd);
                else
                    xdocument = XDocument.Load(path + "\\" + xsd);
            }

            var targNS = ElementTargetNameSpace(xdocument);
            XSchemaCollection collection = new XSchemaCollection();

            var docList = xdocument.Elements().ToList();

            var schemaDoc = docList.FirstOrDefault(a => a.Name.LocalName == "schema");
            // A root that is not a schema yields an empty collection and nothing is recorded.
            if (schemaDoc == null) return collection;

            // The document joins the collection before the already-included check, so a schema
            // parsed earlier still supplies definitions to its caller without being parsed again.
            collection.Add(xdocument);

            var RootElement = schemaDoc.Elements().First();
            var includes = schemaDoc.Descendants().Where(a => a.Name.LocalName == "include").ToList();

            foreach (var item in includes)
            {
                collection.Add(ParseIncludes(depth + 1, item.Attribute("schemaLocation").Value, path));
            }

            // A null RootElement makes the loop throw NullReferenceException on Name; catching it
            // means "nothing to parse" and returns without recording the file.
            try
            {
                // Unlike AddXDocument, a simpleType can also start parsing here.
                while (RootElement.Name.LocalName != "element" && RootElement.Name.LocalName != "simpleType" && RootElement.Name.LocalName != "complexType")
                {
                    RootElement = RootElement.ElementsAfterSelf().FirstOrDefault();
                }
            }
            catch (NullReferenceException)
            {

                return collection;
            }

            if (alreadyIncluded.Contains(xsd))
                return collection;

            if (Configuration.PerformIndexation)
                collection.PerformIndexation();



            // NextNode also visits comments and text; only elements are parsed, with this file's
            // collection and the nested depth.
            XNode node = RootElement;
            do
            {
                if (node is XElement)
                {
                    XSDHelpers.RecursiveParse(this, (node as XElement), this.classes, this.enumerations, depth, collection);
                }
                node = node.NextNode;
            } while (node != null);

            // Recorded by the location string, which the check above uses, and by target namespace
            // when there is one, which AddXDocument checks as well.
            alreadyIncluded.Add(xsd);
            if (!string.IsNullOrEmpty(targNS)) alreadyIncluded.Add(targNS);


            return collection;
        }

        /// <summary>
        /// Removes references from other classes to the deleted class.
        /// </summary>
        /// <param name="className"></param>
        private void RemoveReferences(string className)
        {
            var classOxm = className + "oxm";
            foreach (var oneClass in classes.Select(a => a.Value))
            {
                var toRemove = new List<string>();
                foreach (var oneProp in oneClass.Select(a => a.Value))
                {
                    if (oneProp.PType == classOxm)
                    {
                        toRemove.Add(oneProp.PName);
                    }
                }
                toRemove.ForEach(deleted => oneClass.Remove(deleted));
            }

        }

        public EnumerationDescriptor GetEnum(string name)
        {
            if (enumerations.ContainsKey(name))
                return enumerations[name];
            else
                throw new InvalidOperationException("No such enumeration!");
        }




        /// <summary>
        /// Replacing the template here changes currentCodeGenerator, Provider and every later
        /// write.
        /// </summary>
        public CodeTemplateBase CodeGenerator
        {
            get { return Config.currentCodeGenerator; }
            set { Config.currentCodeGenerator = value; }
        }

        public GenerationConfiguration Configuration
        {
            get { return this.Config; }
        }

        /// <summary>
        /// Writes the class header, each property, an optional indexer, constructors and the footer
        /// through the template. The base class is TextHelper.FactoryName when InheritsFrom is
        /// empty, none when it is "Nothing", and otherwise the name plus "oxm", e.g. "Base" gives
        /// "Baseoxm".
        /// </summary>
        public string ClassToString(ClassDescriptor descriptor)
        {
            StringWriter textWriter = new StringWriter();
            if (!string.IsNullOrEmpty(descriptor.Comments))
            {
                CodeGenerator.WriteXmlComment(textWriter, descriptor.Comments);
            }
            string baseClass = descriptor.InheritsFrom == string.Empty ?
                TextHelper.FactoryName : descriptor.InheritsFrom != "Nothing" ? descriptor.InheritsFrom + "oxm" : string.Empty;
            CodeGenerator.WriteClassTemplateHeader(textWriter, descriptor, baseClass,
                Configuration.EnableDataBinding);
            int multiplicityCount = 0;
            string multiplicityName = string.Empty;
            string multiplicityProperty = string.Empty;
            // Properties marked DefaultValueOnly produce no member.
            foreach (var property in descriptor.Values.Where(property => !property.DefaultValueOnly))
            {

                if (!string.IsNullOrEmpty(property.Comments))
                {
                    CodeGenerator.WriteXmlComment(textWriter, property.Comments);
                }

                // PType may carry a validation pattern after a colon, e.g. "string:[0-9]+" gives
                // type "string" and regex "[0-9]+".
                int extensionSplitter = property.PType.IndexOf(':');
                string propertyType = property.PType;
                string regexString = string.Empty;
                if (extensionSplitter > -1)
                {
                    var splitStrings = property.PType.Split(':');
                    regexString = splitStrings[1];
                    propertyType = splitStrings[0];
                }
                // Uses the template's normalization, not this class's NormalizeDataType.
                propertyType = CodeGenerator.NormalizeDataType(propertyType);
                CodeGenerator.WriteProperty(textWriter, property, null, propertyType, regexString, Config);
                // An indexer is written only when exactly one complex collection exists; with two
                // there is none, and the last one seen supplies the name.
                if (property.PMaxCount > 1 && property.Complex)
                {
                    multiplicityCount++;
                    multiplicityName = property.PName;
                    multiplicityProperty = property.OverRideName;
                }
            }

            if (multiplicityCount == 1)
            {
                CodeGenerator.WriteIndexer(textWriter, multiplicityName, multiplicityProperty);
            }
            // Top-level classes get this constructor unless an additional constructor already
            // takes exactly one parameter or the class has no base ("Nothing").
            if (descriptor.Depth == 1 && descriptor.AdditionalConstructors.All(a=>a.Parameters.Count != 1) && descriptor.InheritsFrom != "Nothing")
            {
                CodeGenerator.WriteDepthZeroConstructor(textWriter, descriptor);
            }
            // Exactly one of these two constructors is written, chosen by configuration.
            if (Configuration.SetDefaultValuesInConstructor)
            {
                CodeGenerator.WriteDefaultValueConstructor(textWriter, descriptor);
            }
            else
            {
                CodeGenerator.WriteEmptyConstructor(textWriter, descriptor);
            }
            CodeGenerator.WriteClassTemplateFooter(textWriter, descriptor);


            return textWriter.GetStringBuilder().ToString();
        }

        public string PropertyToString(PropertyDescriptor property, bool fullProperty, string propertyType, string validationRegex)
        {
            StringWriter textWriter = new StringWriter();
            CodeGenerator.WriteProperty(textWriter, property, null, propertyType, validationRegex, Config);
            return textWriter.GetStringBuilder().ToString();
        }

        public System.CodeDom.Compiler.CodeDomProvider Provider
        {
            get { return CodeGenerator.provider; }
        }

        /// <summary>
        /// The result is the prefix when it is non-empty, else ProjectName when it is not null,
        /// else theRoot's name, else the first depth-1 class name. The "oxm" suffix is then
        /// appended, e.g. an empty prefix, null ProjectName and root &lt;order&gt; give "orderoxm".
        /// </summary>
        public string GetFileName(string prefix)
        {
            var firstNamedClass = this.theRoot != null ? theRoot.Name.LocalName
                                : this.classes.Count > 0 ? this.classes.FirstOrDefault(a => a.Value.Depth == 1).Value.ClassName
                                : this.Config.ProjectName;
            if (this.Config.ProjectName != null) firstNamedClass = Config.ProjectName;
            firstNamedClass = string.IsNullOrEmpty(prefix) ? firstNamedClass : prefix;

            return firstNamedClass + "oxm";
        }

        public bool TargetNamespaceAware
        {
            get { return Config.UseTargetNamespace; }
        }

        /// <summary>
        /// Resets every depth to 1, then adds 1 for each complex "oxm" property in any class that
        /// names a class. A class referenced by two properties ends at depth 3. Stripping the
        /// three-letter suffix gives the key, and GetClass throws if that class is missing.
        /// </summary>
        public void TypographicalOrderOfClasses()
        {
            foreach (var descriptor in classes.Values)
            {
                descriptor.Depth = 1;
            }
            foreach (var descriptor in classes.Values)
            {
                foreach (var property in descriptor.Values)
                {
                    if (property.Complex && property.PType.EndsWith("oxm"))
                    {
                        var complexClass = GetClass(property.PType.Substring(0, property.PType.Length - 3));
                        complexClass.Depth += 1;
                    }
                }
            }

        }
    }
}
