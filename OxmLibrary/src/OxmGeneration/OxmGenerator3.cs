/*
 * Builds a model of classes and enumerations from XML samples, XSD files, in-memory schemas or
 * plugin events, lets callers reshape that model, and turns it into source text through a code
 * template held on the configuration. The `classes` and `enumerations` dictionaries are the shared
 * state: the XML and XSD parse helpers fill them, editing methods such as CheckSimilar,
 * MergeIntoClass and DeleteClass rewrite them, and ClassToString and FinishCreating read them.
 * Schema loading runs through AddXDocument, which pulls imports and includes through the recursive
 * ParseIncludes and records parsed locations and target namespaces in `alreadyIncluded` so each is
 * parsed once. Saving and loading go through WriteXml and ReadXml, which must agree on the order:
 * configuration, then Classes, then Enumerations.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using OxmLibrary.OxmCodeGeneration;
using System.CodeDom;
using System.IO;
using System.CodeDom.Compiler;

namespace OxmLibrary.OxmGeneration
{
    /// <summary>
    /// The main class
    /// </summary>
    [Serializable]
    public class OxmGenerator3: IXmlSerializable, IOxmGenerator
    {
        /// <summary>
        /// Root of the XML text given to the text constructor; it stays null for every other
        /// factory and is read only by GetFileName.
        /// </summary>
        [XmlIgnore]
        private readonly XElement theRoot = null;
        /// <summary>
        /// Set by AssignPlugin; the plugin's events feed files, schemas and classes into this
        /// generator.
        /// </summary>
        [XmlIgnore]
        public IOxmGeneratorPlugin PlugIn{get; private set;}
        /// <summary>
        /// Schema locations and non-empty target namespaces already parsed; AddXDocument and
        /// ParseIncludes check it before parsing and add to it afterwards.
        /// </summary>
        private List<string> alreadyIncluded;
        /// <summary>
        /// Descriptors keyed by class name. The parameterless constructor does not create this
        /// dictionary; ReadXml does.
        /// </summary>
        [XmlIgnore]
        internal Dictionary<string, ClassDescriptor> classes;
        /// <summary>
        /// Enumeration descriptors keyed by name, filled by the XSD parse helpers and by ReadXml.
        /// </summary>
        [XmlIgnore]
        internal Dictionary<string, EnumerationDescriptor> enumerations;

        /// <summary>
        /// Stores the plugin, gives it a back-reference, and subscribes the three handlers below,
        /// which route its requests to AddXsd, AddSchema and the class dictionary.
        /// </summary>
        public void AssignPlugin(IOxmGeneratorPlugin plugin)
        {
            PlugIn = plugin;
            PlugIn.OxmGenerator = this;
            PlugIn.AddFile += PlugIn_AddFile;
            PlugIn.AddSchema += PlugIn_AddSchema;
            PlugIn.AddClass += PlugIn_AddClass;
        }

        /// <summary>
        /// The first descriptor registered under a name wins and later ones are ignored, whereas
        /// AddClasses merges duplicates.
        /// </summary>
        void PlugIn_AddClass(object sender, OxmGeneratorAddClassEventArgs e)
        {
            if(!classes.ContainsKey( e.Descriptor.ClassName))
            {
                classes.Add(e.Descriptor.ClassName, e.Descriptor);
            }
        }

        /// <summary>
        /// WsdlPath serves as the base directory for relative import and include locations.
        /// </summary>
        void PlugIn_AddSchema(object sender, OxmGeneratorAddSchemaEventArgs e)
        {
            AddSchema(e.Schema, e.WsdlPath);
        }

        /// <summary>
        /// The event's file name is read as an XSD path, not as an XML sample.
        /// </summary>
        void PlugIn_AddFile(object sender, OxmGeneratorAddFileEventArgs e)
        {
            AddXsd(e.FileName);
        }


        /// <summary>
        /// The template is stored on Config, so CodeGenerator and this property read and write the
        /// same value.
        /// </summary>
        private CodeTemplateBase currentCodeGenerator
        {
            get {
                return Config.currentCodeGenerator; }
        }
        /// <summary>
        /// Raw XML last loaded by the text constructor or by AddFile.
        /// </summary>
        [XmlAttribute]
        private string theXmlText = string.Empty;

      

        /// <summary>
        /// Used only by XmlSerializer.
        /// </summary>
        private OxmGenerator3()
        {
            // Only the include list is created here; ReadXml assigns Config and the dictionaries
            // during deserialization.
            alreadyIncluded = new List<string>();
        }

        private OxmGenerator3( CodeTemplateBase generator)
        {
            alreadyIncluded = new List<string>();
            classes = new Dictionary<string, ClassDescriptor>();
            enumerations = new Dictionary<string, EnumerationDescriptor>();
            // The template is stored on the configuration object, where currentCodeGenerator and
            // CodeGenerator look for it.
            Config = GenerationConfiguration.DefaultConfiguration;
            Config.currentCodeGenerator = generator;
        }

        private OxmGenerator3( string xml, CodeTemplateBase generator): this(generator)
        {
            theXmlText = xml;
            // XElement.Parse throws an XmlException on malformed text, so a bad string fails at
            // construction.
            theRoot = XElement.Parse(xml);
        }       

   /// <summary>
   /// Delegates entirely to the template's type mapping.
   /// </summary>
   private string ConvertPropertyType(string propertyType)
        {
            // Returns .NET datatypes for the corresponding Datatype in the .oxm file
            return currentCodeGenerator.NormalizeDataType(propertyType);
        }

        public GenerationConfiguration Config { get; private set; }


        /// <summary>
        /// Returns a new list on each call, but the descriptors in it are the live ones held in the
        /// dictionary.
        /// </summary>
        public List<ClassDescriptor> ClassDetails {
            get { return classes.Select(a => a.Value).ToList(); }
        }

        public string[] ClassNames
        {
            get { return classes.Keys.ToArray(); }
        }

        /// <summary>
        /// Lists the OxmName of each class, in dictionary order.
        /// </summary>
        public string[] DataTypes
        {
            get { return (from a in classes select a.Value.OxmName).ToArray(); }
        }

        /// <summary>
        /// Starts an empty model and logs the creation only when a console writer has been set.
        /// </summary>
        public static OxmGenerator3 Fresh(CodeTemplateBase templateBase)
        {
            if (TextHelper.ConsoleWriter != null)
            {
                TextHelper.ConsoleWriter.WriteLine("Created Fresh Generator...");
            }
            return new OxmGenerator3(templateBase);
        }
        
        /// <summary>
        /// Checks first so that a missing file fails with the path in the message; the file's whole
        /// text is then parsed as an XML sample.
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
        /// Deserialization creates an instance through the private parameterless constructor and
        /// fills it through ReadXml.
        /// </summary>
        public static OxmGenerator3 FromGenFile(string path, CodeTemplateBase templateBase)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(OxmGenerator3));
            XmlReader r = System.Xml.XmlReader.Create(path);
            OxmGenerator3 returnValue;
            // The file is closed whether or not it deserializes.
            try { returnValue = serializer.Deserialize(r) as OxmGenerator3; }
            finally { r.Close(); }
            // The loaded classes and properties are linked back to the new instance, because the
            // rest of the code reaches the generator through them.
            returnValue.ClassDetails.ForEach(cla => {
                cla.Generator = returnValue;
                cla.Properties.ForEach( prop => { 
                    prop.SetGenerator(returnValue);
                });
            });
            // The template passed in replaces whatever the loaded configuration holds.
            returnValue.Config.currentCodeGenerator = templateBase;
            return returnValue;
        }

        public static OxmGenerator3 FromXml(string xml, CodeTemplateBase templatebase)
        {
            return new OxmGenerator3(xml, templatebase);
        }

        /// <summary>
        /// The argument is a file path, not XSD text; AddXsd reads it and resolves includes
        /// relative to its directory.
        /// </summary>
        public static OxmGenerator3 FromXsd(string xsd, CodeTemplateBase templateBase)
        {
            OxmGenerator3 oxm = Fresh(templateBase);
            oxm.AddXsd(xsd);
            return oxm;
        }

        /// <summary>
        /// A name already present is merged into the existing descriptor, while a new name is added
        /// as it is; the result is true in every case.
        /// </summary>
        public bool AddClasses(IEnumerable<ClassDescriptor> newClasses)
        {
            foreach (var item in newClasses)
            {
                if (classes.ContainsKey(item.ClassName))
                {
                    classes[item.ClassName].Merge(item);
                }
                else
                {
                    classes.Add(item.ClassName, item);
                }
            }
            return true;
        }

        /// <summary>
        /// Adds a new <see cref="ClassDescriptor"/> to the generator
        /// </summary>
        /// <param name="className"></param>
        /// <returns></returns>
        public bool AddClass(string className)
        {
            // Returns false and changes nothing when the name is taken.
            if (classes.ContainsKey(className))
            {
                return false;
            }
            ClassDescriptor descriptor = new ClassDescriptor(this);
            // The generated type name is the class name plus "oxm", for example "Order" becomes
            // "Orderoxm"; depth 1 marks a top-level class.
            descriptor.OxmName = className + "oxm";
            descriptor.Depth = 1;
            descriptor.HasInnerTextProperty = false;
            classes.Add(className, descriptor);
            return true;
        }

        /// <summary>
        /// Infers classes from a sample XML file, starting at the root with depth 1, and merges
        /// them through AddClasses; read or parse errors propagate to the caller, unlike in
        /// AddText.
        /// </summary>
        public string AddFile(string fileN)
        {
            XmlInferingHelpers helper = new XmlInferingHelpers(this);
            theXmlText = File.ReadAllText(fileN);
            XElement root = XElement.Parse(theXmlText);
            IEnumerable<ClassDescriptor> maybeClasses = helper.TurnElementIntoClass(root, 1);
            AddClasses(maybeClasses);
            return "Successful parsing...";
        }

        /// <summary>
        /// Reports each outcome to the writer and does nothing else when the class is missing or
        /// the property already exists.
        /// </summary>
        public void AddProperty(TextWriter writer, string ClassName, string PName, string AsType)
        {
            if (classes.Keys.Contains(ClassName))
            {
                ClassDescriptor cd = classes[ClassName];
                if (!cd.Keys.Contains(PName))
                {
                    PropertyDescriptor descriptor = new PropertyDescriptor(this);
                    descriptor.PName = PName;
                    descriptor.PMaxCount = 1;
                    descriptor.PType = AsType;
                    // The type is treated as complex unless its name, ignoring case, is string,
                    // int or bool; for example "Int" is simple and "decimal" is complex.
                    if (AsType.ToLower() != "string" && AsType.ToLower() != "int" && AsType.ToLower() != "bool")
                    {
                        descriptor.Complex = true;
                    }
                    else
                    {
                        descriptor.Complex = false;
                    }
                    descriptor.PMaxCount = 1;
                    cd.Add(descriptor.PName, descriptor);
                    writer.WriteLine("Property {0} added to {1}", PName, ClassName);
                }
                else
                {
                    writer.WriteLine("Property {0} already exists in {1}", PName, ClassName);
                }
            }
            else
            {
                writer.WriteLine("No such class - {0}", ClassName);
            }
        }        

        /// <summary>
        /// Any exception, whether from parsing or from inference, is reported as "Invalid Xml" and
        /// leaves the model as it was at that point.
        /// </summary>
        public string AddText(string xml)
        {
            try
            {
                XmlInferingHelpers helper = new XmlInferingHelpers(this);
                XElement root = XElement.Parse(xml);
                var descriptor = helper.TurnElementIntoClass(root, 1);
                AddClasses(descriptor);
                return "Successful parsing...";
            }
            catch
            {
                return "Invalid Xml";
            }
        }

        /// <summary>
        /// The schema is written out as text and parsed again, so it follows the same path as an
        /// XSD file; SourceUri becomes its key in the include list.
        /// </summary>
        public void AddSchema(XmlSchema schema, string wsdlPath)
        {
            StringWriter wr = new StringWriter();
            schema.Write(wr);
            XDocument doc = XDocument.Parse(wr.GetStringBuilder().ToString());
            AddXDocument(wsdlPath, schema.SourceUri, doc);
        }

        /// <summary>
        /// The file's directory becomes the base for relative schema locations.
        /// </summary>
        public bool AddXsd(string fileN)
        {
            string xsd = System.IO.File.ReadAllText(fileN);
            string path = System.IO.Path.GetDirectoryName(fileN);
            XDocument xdocument = XDocument.Parse(xsd);
            return AddXDocument(path, fileN, xdocument);           
        }

        /// <summary>
        /// Returns false when the document was parsed before or its root is not a schema element;
        /// otherwise it loads imports and includes, then parses the top-level items into the
        /// dictionaries.
        /// </summary>
        private bool AddXDocument(string schemaPath, string xsdPath, XDocument xdocument)
        {
            // A schema without targetNamespace yields an empty string, which no code here adds to
            // the include list, so only the location check can reject it.
            if(alreadyIncluded.Contains(xsdPath) || alreadyIncluded.Contains(ElementTargetNameSpace(xdocument)))
            {
                return false;
            }            
            
            XElement schemaRoot = xdocument.Elements().First();
            if (schemaRoot.Name.LocalName != "schema")
            {
                return false;
            }
            // The collection gathers this document and every imported or included one, so
            // RecursiveParse can resolve types across them.
            var allSchemas = new XSchemaCollection();
            allSchemas.Add(xdocument);
            XElement root = schemaRoot.Elements().First();

            // Imports without schemaLocation are skipped. An import without a namespace attribute
            // gets an empty prefix.
            var importList = schemaRoot.Descendants().Where(a => a.Name.LocalName == "import" && a.Attribute("schemaLocation") != null).ToList();
            importList.ForEach(item =>
                {
                    string nameSpace = (string)item.Attribute("namespace");
                    // The prefix is found by matching the import namespace with a root attribute
                    // value; for example, xmlns:tns="urn:x" on the root gives "tns" for an import
                    // of namespace "urn:x".
                    XAttribute nsAttribute = schemaRoot.Attributes().FirstOrDefault(a => a.Value == nameSpace);
                    string name = nsAttribute == null ? string.Empty : nsAttribute.Name.LocalName;
                    allSchemas.AddWithNamespace(name, ParseIncludes(2, item.Attribute("schemaLocation").Value, schemaPath));
                });
            // Included documents are added without a prefix because they share this schema's
            // namespace.
            var list = schemaRoot.Descendants().Where(a => a.Name.LocalName == "include").ToList();
            foreach (XElement item in list)
            {
                allSchemas.Add(
                ParseIncludes(2, item.Attribute("schemaLocation").Value, schemaPath));
            }
            
            // Parsing starts at the first top-level element or complexType; siblings before it,
            // such as simpleType or annotation, are passed over.
            while (root != null && (root.Name.LocalName != "element" && root.Name.LocalName != "complexType"))
            {
                root = root.ElementsAfterSelf().FirstOrDefault();
            }
            if (root == null)
            {
                // A schema with no top-level element or complexType counts as a success only if
                // imports or includes were loaded; its own location is not recorded in that case.
                return list.Count > 0 || importList.Count > 0;
            }
            // Indexing happens after every import and include has been added, so the index covers
            // all of them.
            if (Configuration.PerformIndexation)
            {
                allSchemas.PerformIndexation();
            }
            XSDHelpers.RecursiveParse(this, root, classes, enumerations,1, allSchemas);
            XElement next;
            // Every following sibling element is handed to RecursiveParse, whatever its name,
            // until none remain.
            do
            {
                if (root != null)
                {
                    XSDHelpers.RecursiveParse(this, root, classes, enumerations, 1, allSchemas);
                }
                // Comments and text between top-level items are stepped over.
                next = root.ElementsAfterSelf().FirstOrDefault();
                root = next;
            } while (next != null);
            // The top-level schema is recorded too, so adding it again is refused like an include.
            if (!string.IsNullOrEmpty(xsdPath))
            {
                alreadyIncluded.Add(xsdPath);
            }
            return true;
        }

        /// <summary>
        /// Returns the targetNamespace of the document's root element, or an empty string when
        /// there is no root element or no such attribute.
        /// </summary>
        private  string ElementTargetNameSpace(XDocument xdocument)
        {
            List<XElement> items = xdocument.Elements().ToList();
            if(items.Count == 0)
            {
                return string.Empty;
            }            
            XAttribute attrib = items[0].Attribute("targetNamespace");
            if (attrib == null)
            {
                return string.Empty;
            }
            return attrib.Value;

        }

        /// <summary>
        /// Folds structurally equal classes together: classes are visited from the greatest depth
        /// down, and each one below depth 1 is merged into the first later, shallower or equal
        /// class that Equals it and has the same base. References are repointed and the absorbed
        /// class is removed after the scan. For example, with A at depth 3 and C at depth 1, if A
        /// equals C then A merges into C and A is removed. Depth-1 classes can absorb others but
        /// are never removed themselves.
        /// </summary>
        public void CheckSimilar()
        {
            List<string> remove = new List<string>();
            var ordered = classes.OrderByDescending(a => a.Value.Depth).ToArray();
            for (int i = 0; i < ordered.Length; i++)
            {
                ClassDescriptor descriptor = ordered[i].Value;
                if (descriptor.Depth == 1)
                {
                    continue;
                }

                for (int j = i + 1; j < ordered.Length; j++)
                {
                    ClassDescriptor equalDescriptor = ordered[j].Value;
                    // A class already scheduled for removal is never chosen as a merge target.
                    if (!remove.Contains(equalDescriptor.ClassName))
                    {
                        if (equalDescriptor.Equals(descriptor) && descriptor.InheritsFrom == equalDescriptor.InheritsFrom)
                        {
                            remove.Add(descriptor.ClassName);
                            equalDescriptor.Merge(descriptor);
                            ChangeAllReferences(descriptor, equalDescriptor);
                            break;
                        }
                    }
                }
            }
            remove.ForEach(removeIt =>
                {
                    this.classes.Remove(removeIt);
                });
        }

        /// <summary>
        /// Removes ALL references to <see cref="ClassDescriptor"/> and <see cref="PropertyDescriptor"/>
        /// </summary>
        public void ClearClassList()
        {
            classes.Clear();
            alreadyIncluded.Clear();
        }

        /// <summary>
        /// Also clears the include list, so schemas parsed earlier can be parsed again; classes are
        /// kept.
        /// </summary>
        public void ClearEnumerations()
        {
            enumerations.Clear();
            alreadyIncluded.Clear();
        }

        /// <summary>
        /// Deletes a <see cref="ClassDescriptor"/> from the generator and all references
        /// from other <see cref="ClassDescriptor"/> and <see cref="PropertyDescriptor"/>
        /// </summary>
        /// <param name="className"></param>
        public void DeleteClass(string className)
        {
            // An unknown name is ignored.
            if (!classes.ContainsKey(className))
            {
                return;
            }
            classes.Remove(className);
            // Properties in other classes whose type is this class's "oxm" name are removed.
            RemoveReferences(className);
        }

        /// <summary>
        /// Dumps status to <see cref="TextWriter"/> 
        /// </summary>
        /// <param name="textWriter"></param>
        /// <param name="verbose"></param>
        public void DumpStatus(TextWriter textWriter, bool verbose)
        {
            textWriter.WriteLine("\nStatus:");
            textWriter.WriteLine("{0} - Classes", classes.Count);
            foreach (var item in classes.Values)
            {
                textWriter.WriteLine("class {0} - {1} properties", item.ClassName, item.Values.Count);
                if (verbose)
                {
                    foreach (var prop in item.Values)
                    {
                        textWriter.WriteLine("   Property {0} : {1} - {2} {3}",
                            prop.PName,
                          prop.PType,
                          prop.PMaxCount,
                          prop.OverRideName == prop.PName ? string.Empty : prop.OverRideName);
                    }
                }
            }
        }

        public void DumpStatus(TextWriter textWriter, string className)
        {
            if (classes.Keys.Contains(className))
            {
                var item = classes[className];
                textWriter.WriteLine("Class {0} - Status", item.ClassName);
                foreach (var prop in item.Values)
                {
                    textWriter.WriteLine("   Property {0} : {1} - {2} {3}",
                        prop.PName,
                        prop.PType,
                        prop.PMaxCount,
                        prop.OverRideName == prop.PName ? string.Empty : prop.OverRideName);
                }
            }
            else
            {
                textWriter.WriteLine("\nNo Such Class\n");
            }
        }

        /// <summary>
        /// Instantiates the code generation, using the settings in
        /// <see cref="Config"/>
        /// </summary>
        /// <param name="path"></param>
        public void FinishCreating(string path)
        {
            path = path + "{0}.design.{1}";

            CodeTemplateWrapper wrap = new CodeTemplateWrapper(currentCodeGenerator, this);
            wrap.WriteFile(Config.ProjectName,path); 
            
        }
            
        /// <summary>
        /// Returns a <see cref="ClassDescriptor"/> base on its key.  Throws
        /// an exception if it doesn't exist.  You can use <see cref="TryGetClass"/> to get
        /// a default null return.
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public ClassDescriptor GetClass(string key)
        {
            if (classes.ContainsKey(key))
            {
                return classes[key];
            }
            throw new Exception("No Such Class");
        }

        public bool TryGetClass(string key, out ClassDescriptor cd)
        {
            return classes.TryGetValue(key, out cd);
        }

        /// <summary>
        /// Names found in the template's conversion table are mapped; any other name is taken to be
        /// a generated class and gets "oxm", for example "Order" becomes "Orderoxm" when the table
        /// lacks it.
        /// </summary>
        public string NormalizeDataType(string dataType)
        {
            if(!currentCodeGenerator.TypeConversion.ContainsKey(dataType))
            {
                return dataType + "oxm";
            }
            return currentCodeGenerator.TypeConversion[dataType];
        }

        /// <summary>
        /// A mapped name is tried as a System type ignoring case, for example "string" resolves to
        /// "System.String"; when no such type exists, the mapped name is returned as it is. Known
        /// class names get "oxm", and anything else is returned unchanged.
        /// </summary>
        public string NormalizeDataTypeToSystem(string dataType)
        {
            if(currentCodeGenerator.typeConversion.ContainsKey(dataType))
            {
                string type = currentCodeGenerator.TypeConversion[dataType];
                Type maybeSystem = Type.GetType("System." + type, false, true);
                if (maybeSystem == null)
                {
                    return type;
                }
                return maybeSystem.FullName;
            }
            if(classes.ContainsKey(dataType))
            {
                return dataType + "oxm";
            }
            return dataType;
        }

        /// <summary>
        /// IXmlSerializable requires this member; returning null is the usual choice.
        /// </summary>
        public System.Xml.Schema.XmlSchema GetSchema()
        {
            return null;
        }

        /// <summary>
        /// Sets the array memeber on the class's property If the class exists
        /// </summary>
        /// <param name="textWriter"></param>
        /// <param name="className"></param>
        /// <param name="propertyName"></param>
        public void MakeArray(TextWriter textWriter, string className, string propertyName)
        {
            if (!classes.Keys.Contains(className))
            {
                return;
            }
            ClassDescriptor cd = classes[className];
            if (cd.Keys.Contains(propertyName))
            {
                var prop = cd[propertyName];
                prop.PMaxCount = 10;
            }
        }

        /// <summary>
        /// Merge a list of class names into another class name ie. MergeIntoClass("Rabbit", new List<string["top","bottom"]);
        /// </summary>
        /// <param name="mainClass"></param>
        /// <param name="listOfClasses"></param>
        public void MergeIntoClass(string mainClass, List<string> listOfClasses)
        {
            // The dictionary indexer throws KeyNotFoundException for any unknown name, whether
            // main or listed.
            ClassDescriptor main = classes[mainClass];
            var linked = from a in listOfClasses select classes[a];
            // Each listed class is merged into the main class and every reference to it is
            // repointed before all listed names are removed.
            foreach (var item in linked)
            {
                main.Merge(item);
                ChangeAllReferences(item, main);
            }
            listOfClasses.ForEach( removeIt => {
                this.classes.Remove(removeIt);
            });
        }

        /// <summary>
        /// Mirrors WriteXml: it steps into the wrapper element, reads the configuration, then the
        /// Classes element and an optional Enumerations element, and finally steps past the
        /// wrapper's end tag.
        /// </summary>
        public void ReadXml(XmlReader r)
        {
            r.Read();           
            XmlSerializer serializer = new XmlSerializer(typeof(GenerationConfiguration));
            Config = (GenerationConfiguration)serializer.Deserialize(r);

            

            // An empty <Classes /> has no end tag: this Read already moves past it.
            bool hasClasses = !r.IsEmptyElement;
            r.Read();
            serializer = new XmlSerializer(typeof(ClassDescriptor));
            classes = new Dictionary<string, ClassDescriptor>();
            // A Classes element with no children leaves an empty dictionary. A repeated ClassName
            // throws from Dictionary.Add.
            while (hasClasses && r.NodeType != XmlNodeType.EndElement)
            {
                ClassDescriptor cd = serializer.Deserialize(r) as ClassDescriptor;
                classes.Add(cd.ClassName, cd);
            }

            // Moves past the end tag of a non-empty Classes element.
            if (hasClasses)
            {
                r.Read();
            }
            // When there is no Enumerations element, the enumerations field is left untouched.
            if(r.Name == "Enumerations")
            {
                r.Read();
                 serializer = new XmlSerializer(typeof(EnumerationDescriptor));
                 enumerations = new Dictionary<string, EnumerationDescriptor>();
                 while (r.NodeType != XmlNodeType.EndElement)
                {
                    EnumerationDescriptor en = serializer.Deserialize(r) as EnumerationDescriptor;
                    enumerations.Add(en.Name, en);
                }
            r.Read();
            }
            // Moves past the end of the wrapper element, so the caller's reader continues after
            // this object.
            r.Read();
        }

        /// <summary>
        /// Serialization runs through WriteXml; the result is true whenever no exception is thrown.
        /// </summary>
        public bool Save(string path)
        {
            var xms = new XmlSerializer(typeof(OxmGenerator3));
            var wt = XmlWriter.Create(path);
            xms.Serialize(wt, this);
            wt.Close();
            return true;
        }

        public void SetMaxClasses(int max)
        {
            Config.MaxClassesInFile = max;
        }

        /// <summary>
        /// The order written here, configuration then Classes then Enumerations, is the order
        /// ReadXml expects. XmlWriter writes an empty element as a self-closing tag, which is why
        /// ReadXml checks IsEmptyElement.
        /// </summary>
        public void WriteXml(XmlWriter w)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(GenerationConfiguration));
            serializer.Serialize(w, this.Config);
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

        /// <summary>
        /// Repoints base classes by ClassName and property types by OxmName; the property's
        /// OverRideName also takes the new class name.
        /// </summary>
        private void ChangeAllReferences(ClassDescriptor deletedClass, ClassDescriptor newClass)
        {
            foreach (var item in classes.Values)
            {
                if (item.InheritsFrom == deletedClass.ClassName)
                {
                    item.InheritsFrom = newClass.ClassName;
                }
                foreach (var propitem in item)
                {
                    PropertyDescriptor desc = propitem.Value;
                    if (desc.PType == deletedClass.OxmName)
                    {
                        desc.PType = newClass.OxmName;
                        desc.OverRideName = newClass.ClassName;
                    }
                }
            }
        }


        /// <summary>
        /// Infers classes from the given elements through the XML helper and merges them like
        /// AddClasses.
        /// </summary>
        private void ParseElements(IEnumerable<XElement> elements, ClassDescriptor descriptor, int depth, string className)
        {
            XmlInferingHelpers helper = new XmlInferingHelpers(this);
            var allElements = helper.ParseElements(elements, descriptor, depth, className);
            AddClasses(allElements);
        }

        /// <summary>
        /// Loads one schema location and its nested includes, parses its top-level items at the
        /// given depth, and returns every document loaded so the caller can add them to its
        /// collection.
        /// </summary>
        private XSchemaCollection ParseIncludes(int depth, string xsd, string path)
        {
            XDocument xdocument;
            Uri uri = null;
            // Absolute URIs and rooted paths load directly; a relative location is joined to the
            // base path, so "types.xsd" under "schemas" loads "schemas\\types.xsd". Nested
            // includes resolve against the same base path.
            if (Uri.TryCreate(xsd, System.UriKind.Absolute, out uri))
            {
                xdocument = XDocument.Load(xsd);
            }
            else
            {
                if (Path.IsPathRooted(xsd))
                {
                    xdocument = XDocument.Load(xsd);
                }
                else
                {
                    xdocument = XDocument.Load(path + "\\" + xsd);
                }
            }
            string nsTargetNameSpace = ElementTargetNameSpace(xdocument);
            XSchemaCollection allSchemas = new XSchemaCollection();
            List<XElement> eachSchemaVersion = xdocument.Elements().ToList();
            XElement schemaRoot = eachSchemaVersion.FirstOrDefault(a => a.Name.LocalName == "schema");
            if (schemaRoot == null)
            {
                return allSchemas;
            }
            allSchemas.Add(xdocument);
            XElement root = schemaRoot.Elements().First();
            // The search for includes starts from the schema root itself.
            var list = schemaRoot.Descendants().Where(a => a.Name.LocalName == "include").ToList();
            // Nested includes are collected before the include-list check, so a repeated location
            // still contributes its documents for lookup even though it is not parsed again.
            foreach (XElement item in list)
            {
                allSchemas.Add(
                ParseIncludes(depth + 1, item.Attribute("schemaLocation").Value, path));
            }
           
            // Unlike AddXDocument, a simpleType also counts as the first item to parse here.
            while (root != null && root.Name.LocalName != "element" && root.Name.LocalName != "simpleType" && root.Name.LocalName != "complexType")
            {                
                root = root.ElementsAfterSelf().FirstOrDefault();
            }
            if (root == null)
            {
                return allSchemas;
            }
            // A location seen before is not parsed again, but its loaded documents are still
            // returned.
            if (alreadyIncluded.Contains(xsd))
            {
                return allSchemas;
            }
            if(Configuration.PerformIndexation)
            {
                allSchemas.PerformIndexation();
            }
            XNode element = root;
            // Walks every node after the start item; comments and text nodes are skipped and only
            // elements reach RecursiveParse.
            do
            {
                if (element is XElement)
                {
                    XSDHelpers.RecursiveParse(this, element as XElement, classes, enumerations, depth, allSchemas);
                }
                element = element.NextNode;
            }while(element != null);
                
            // Entries are keyed by location, which the check above uses, and by target namespace
            // when there is one, which AddXDocument checks as well.
            alreadyIncluded.Add(xsd);
            if (!string.IsNullOrEmpty(nsTargetNameSpace))
            {
                alreadyIncluded.Add(nsTargetNameSpace);
            }
            return allSchemas;
        }

        /// <summary>
        /// Drops every property typed as the class's "oxm" name; names are collected first and
        /// removed after each class has been scanned.
        /// </summary>
        private void RemoveReferences(string className)
        {
            string oxmClassName = className + "oxm";
            foreach (var oneClass in from a in classes select a.Value)
            {
                List<string> delete = new List<string>();
                foreach (var oneProperty in from a in oneClass select a.Value)
                {
                    if (oneProperty.PType == oxmClassName)
                    {
                        delete.Add(oneProperty.PName);
                    }
                }
                delete.ForEach(deleted =>
                {
                    oneClass.Remove(deleted);
                });
            }
        }

        /// <summary>
        /// Throws InvalidOperationException for an unknown name.
        /// </summary>
        public EnumerationDescriptor GetEnum(string name)
        {
            if(enumerations.ContainsKey(name))
            {
                return enumerations[name];
            }
            throw new InvalidOperationException("No such enumeration!");
        }

        public CodeTemplateBase CodeGenerator
        {
            get
            {
                return Config.currentCodeGenerator;
            }
            set
            {
                Config.currentCodeGenerator = value;
            }
        }

        public GenerationConfiguration Configuration
        {
            get { return this.Config; }
        }

        /// <summary>
        /// Builds the source for one class: optional comment, header with base type, properties,
        /// optional indexer, constructors and footer, all written by the template.
        /// </summary>
        public string ClassToString(ClassDescriptor descriptor)
        {
            StringWriter writer = new StringWriter();
            if (!string.IsNullOrEmpty(descriptor.Comments))
            {
                CodeGenerator.WriteXmlComment(writer, descriptor.Comments);
            }
            // An empty InheritsFrom uses TextHelper.FactoryName as the base, "Nothing" gives no
            // base, and any other name gets "oxm", so "Base" becomes "Baseoxm".
            string inheritsFrom = descriptor.InheritsFrom == string.Empty ? 
                TextHelper.FactoryName : 
                (descriptor.InheritsFrom == "Nothing" ? 
                    string.Empty:
                    descriptor.InheritsFrom + "oxm");
            CodeGenerator.WriteClassTemplateHeader(writer, descriptor, inheritsFrom, Configuration.EnableDataBinding);
            int arrayCount = 0;
            string arrayName = string.Empty;
            string arrayOXMName = string.Empty;           
            foreach (var p in descriptor.Values.Where(a => !a.DefaultValueOnly))
            {
                if (!string.IsNullOrEmpty(p.Comments))
                {
                    CodeGenerator.WriteXmlComment(writer, p.Comments);
                }
                // A PType may carry a validation rule after a colon; "string:[0-9]+" gives the
                // type "string" and the rule "[0-9]+". Only the second piece is kept as the rule.
                int index = p.PType.IndexOf(':');
                string type = p.PType;
                string validationRule = string.Empty;
                if (index > -1)
                {
                    string[] splits = p.PType.Split(new char[] { ':' });
                    validationRule = splits[1];
                    type = splits[0];
                }
                type = CodeGenerator.NormalizeDataType(type);
                CodeGenerator.WriteProperty(writer, p, null, type, validationRule, Config);
                // Only complex properties with PMaxCount above 1 are counted; when exactly one
                // exists, its names are the ones kept for the indexer.
                if (p.PMaxCount > 1 && p.Complex)
                {
                    arrayCount++;
                    arrayName = p.PName;
                    arrayOXMName = p.OverRideName;
                }
            }
            if (arrayCount == 1)
            {
                CodeGenerator.WriteIndexer(writer, arrayName, arrayOXMName);
            }         

           

            if (descriptor.Depth == 1)
            {
                // Depth-1 classes get this extra constructor unless an additional constructor
                // already takes one parameter or the class has no base type.
                if (descriptor.AdditionalConstructors.All(a => a.Parameters.Count != 1)
                    && descriptor.InheritsFrom != "Nothing")
                {
                    CodeGenerator.WriteDepthZeroConstructor(writer, descriptor);
                }
            }
            if (Configuration.SetDefaultValuesInConstructor)
            {
                CodeGenerator.WriteDefaultValueConstructor(writer, descriptor);
            }
            else
            {
                CodeGenerator.WriteEmptyConstructor(writer, descriptor);
            }            
            CodeGenerator.WriteClassTemplateFooter(writer, descriptor);
            return writer.GetStringBuilder().ToString();
        }

        /// <summary>
        /// Writes one property through the template with the given type and validation rule.
        /// </summary>
        public string PropertyToString(PropertyDescriptor property, bool fullProperty, string propertyType, string validationRegex)
        {
            StringWriter writer = new StringWriter();
            CodeGenerator.WriteProperty(writer, property, null, propertyType, validationRegex, Config);
            return writer.GetStringBuilder().ToString();
        }

        public System.CodeDom.Compiler.CodeDomProvider Provider
        {
            get { return CodeGenerator.provider; }
        }

        /// <summary>
        /// The name is chosen in order of precedence: a non-empty prefix, then ProjectName when it
        /// is not null, then the root element name, then the first depth-1 class, then ProjectName
        /// again. "oxm" is appended, so ProjectName "Shop" gives "Shopoxm".
        /// </summary>
        public string GetFileName(string prefix)
        {
            string fileName = theRoot != null ? theRoot.Name.LocalName :
                classes.Count > 0 ? classes.FirstOrDefault(a => a.Value.Depth == 1).Value.ClassName : Config.ProjectName;
            if (Config.ProjectName != null)
            {
                fileName = Config.ProjectName;
            }
            fileName = string.IsNullOrEmpty(prefix) ? fileName : prefix;           
            fileName = fileName + "oxm";
            return fileName;
        }

        public bool TargetNamespaceAware
        {
            get { return Config.UseTargetNamespace; }
        }

        /// <summary>
        /// Recomputes Depth as 1 plus the number of complex properties typed as the class; for
        /// example, a class referenced by properties in Order and Cart ends at depth 3. GetClass
        /// throws when a type ends in "oxm" but no class has that name. CheckSimilar's ordering and
        /// ClassToString's depth-1 constructor both read the result.
        /// </summary>
        public void TypographicalOrderOfClasses()
        {
            foreach (var descriptor in classes.Values)
            {
                descriptor.Depth = 1;
            }
            foreach (var classDesc in classes.Values)
            {
                foreach (var prop in classDesc.Values)
                {
                    if (prop.Complex && prop.PType.EndsWith("oxm"))
                    {
                        ClassDescriptor other = GetClass(prop.PType.Substring(0, prop.PType.Length - 3));
                        other.Depth += 1;
                    }
                }
            }
        }
    }
}
