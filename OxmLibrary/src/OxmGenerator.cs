/*
 * Generates C# source for typed wrapper classes from the shape of a sample XML file. The
 * constructor reads and parses the file. StartCreateing then walks the tree from the root,
 * building one class text per element name and storing it in the shared classes dictionary,
 * recursing into child elements that have their own content. When the walk finishes,
 * CreateClassesCs joins all stored classes inside a namespace and writes them to disk, re-indented
 * by brace depth.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Xml.Linq;

namespace OxmLibrary
{
  [Obsolete]
  public class OxmGenerator
  {
    private const string LINEDOWN = "\r\n";
    private const string closer = "}\r\n";
    private const string opener = "{\r\n";
    private const string usings = "using System;\r\nusing System.Xml.Linq;\r\nusing System.Linq;\r\nusing OxmLibrary;\r\n";
    private string _theXmlText = String.Empty;
    private XElement _theRoot;
    /// <summary>
    /// Maps an element's local name to its finished class source, so each element name yields a
    /// single class.
    /// </summary>
    private Dictionary<string, string> classes;

    /// <summary>
    /// The number of spaces per brace level used when the output is re-indented; the constructor
    /// sets it to 4.
    /// </summary>
    private int _indent;
    public int Indent
    {
      get { return _indent; }
      set { _indent = value; }
    }

    public OxmGenerator(string path)
    {
      _theXmlText = File.ReadAllText(path);
      _theRoot = XElement.Parse(_theXmlText);
      Indent = 4;
      classes = new Dictionary<string, string>();
    }

    [Obsolete]
    public void StartCreateing()
    {
      // The root is depth 1, which is the only depth that gets a parsing constructor; all classes
      // must be collected before the file is written.
      TurnElementIntoClass(_theRoot, 1);
      CreateClassesCs();
    }

    private void AppendAssignerMethod(StringBuilder classFile, string propertyName)
    {
      // The generated array property holds instances of the class generated for that element name,
      // which carries the "oxm" suffix.
      string realClassToAssignTo = propertyName + "oxm";
      classFile.Append("public void Assign");
      classFile.Append(propertyName);
      classFile.Append("(ElementBase[] elements)");
      classFile.Append(LINEDOWN);
      classFile.Append(opener);
      classFile.AppendFormat("{0} = new {1}[elements.Length];", propertyName, realClassToAssignTo);
      classFile.Append(LINEDOWN);
      classFile.Append("for (int i = 0; i < elements.Length; i++)");
      classFile.Append(LINEDOWN);
      classFile.Append(opener);
      classFile.AppendFormat("{0}[i] = ({1})elements[i];", propertyName, realClassToAssignTo);
      classFile.Append(LINEDOWN);
      classFile.Append(closer);
      classFile.Append(closer);
    }

    /// <summary>
    /// Each attribute type is chosen from its sample value: int if it parses as one, then bool,
    /// else string. For example "42" gives int, "true" gives bool, and "abc" or "" gives string.
    /// </summary>
    private void AppendAttributes(IEnumerable<XAttribute> attributes, StringBuilder classFile)
    {
      int tempInt;
      bool tempBool;
      foreach (XAttribute oneAtt in attributes)
      {
        classFile.Append("public ");
        //bug: if an attribute is obviously a number it will be of type int .. even though it might be an any object
        if (int.TryParse(oneAtt.Value, out tempInt))
          classFile.Append("int ");
        else if (bool.TryParse(oneAtt.Value, out tempBool))
          classFile.Append("bool ");
        else
          classFile.Append("string ");
        classFile.Append(oneAtt.Name.LocalName + " { get; set; }" + LINEDOWN);
      }
    }

    /// <summary>
    /// Generated only for the root class; it parses the XML string and hands the element to
    /// MapToPackage.
    /// </summary>
    private void AppendConstructor(StringBuilder classFile, string elementName)
    {
      classFile.AppendFormat("public {0}oxm(string xml){1}", elementName, LINEDOWN);
      classFile.Append(opener);
      classFile.Append("XElement _xml = XElement.Parse(xml);");
      classFile.Append(LINEDOWN);
      classFile.Append("FullyQualified = this.GetType().AssemblyQualifiedName;");
      classFile.Append(LINEDOWN);
      classFile.Append("FullyQualified = FullyQualified.Replace(this.GetType().Name, \"{0}\");");
      classFile.Append(LINEDOWN);
      classFile.Append("this.MapToPackage(_xml, null);");
      classFile.Append(LINEDOWN);
      classFile.Append(closer);
    }

    /// <summary>
    /// Emitted only when a class has exactly one array property of a generated class type, so the
    /// class can be indexed directly.
    /// </summary>
    private void AppendIndexer(StringBuilder classFile, string propertyName)
    {
      classFile.AppendFormat("public {0}oxm this[int indexer]", propertyName);
      classFile.Append(LINEDOWN);
      classFile.Append(opener);
      classFile.AppendFormat("get {0} return {1}[indexer]; {2}", '{', propertyName, '}');
      classFile.Append(LINEDOWN);
      classFile.AppendFormat("set {0} {1}[indexer] = value; {2}", '{', propertyName, '}');
      classFile.Append(LINEDOWN);
      classFile.Append(closer);
    }

    private void AppendInnerText(StringBuilder classFile, string elementName)
    {
      // Used for elements with no children and non-empty text, exposing that text as a string
      // property.
      classFile.AppendFormat("public string {0}InnerText {1}get; set;{2}", elementName, '{', '}');
      classFile.Append(LINEDOWN);
    }

    private void CreateClassesCs()
    {
      // The file is written relative to the current directory and named after the root element.
      string outputPath = _theRoot.Name.LocalName + "oxm.design.cs";
      StringBuilder bigFile = new StringBuilder();
      bigFile.Append(usings);
      bigFile.Append(LINEDOWN + LINEDOWN);
      bigFile.Append("namespace Dalrezo.OxmGenerator" + LINEDOWN);
      bigFile.Append(opener);
      foreach (string oneClass in classes.Values)
      {
        bigFile.Append(oneClass);
      }
      bigFile.Append(closer);
      //formatting time
      string[] lines = bigFile.ToString().Split(new char[] { '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries);
      StreamWriter sw = File.CreateText(outputPath);
      // Current brace depth; each line is padded by depth times Indent spaces.
      int minus = 0;
      for (int i = 0; i < lines.Length; i++)
      {
        // A line that only closes a block is dedented before it is written, so it lines up with
        // its opener.
        if (lines[i].IndexOf('}') != -1 && lines[i].IndexOf('{') == -1)
          minus--;
        lines[i] = lines[i].PadLeft(lines[i].Length + minus * Indent);
        sw.WriteLine(lines[i]);
        //make empty spaces after}
        if (lines[i].IndexOf('}') != -1 && lines[i].IndexOf('{') != -1)
        {
          // A line such as "get { return ...;}" both opens and closes; this decrement and the
          // increment below cancel, keeping the depth unchanged.
          minus--;
        }
        else if (lines[i].IndexOf('}') != -1)
          if (i < lines.Length - 1)
            if (lines[i + 1].Trim() != "}")
              sw.WriteLine(' ');
        // The lines after an opening brace are written one level deeper, for example 8 spaces at
        // depth 2 with Indent 4.
        if (lines[i].IndexOf('{') != -1)
          minus++;
      }
      sw.Close();
    }

    private XAttribute GetValueAttribute(XElement oneRes)
    {
      // The lowercase "value" attribute is checked first, then "Value"; null is returned when
      // neither exists.
      XAttribute att = oneRes.Attribute(XName.Get("value"));
      if (att != null)
        return att;
      else
      {
        att = oneRes.Attribute(XName.Get("Value"));
        return att;
      }
    }

    private bool PossibleArray(string name, string parent)
    {
      name = name.ToLower();
      parent = parent.ToLower();
      // Guesses a collection from naming: with parent "items", "itemlist" or, for child
      // "category", "categories", the child is treated as a repeated element.
      return name + "s" == parent || name + "list" == parent || name.Substring(0, name.Length - 1) + "ies" == parent;
    }

    private void TurnElementIntoClass(XElement element, int depth)
    {
      StringBuilder classFile = new StringBuilder();
      classFile.Append(LINEDOWN + LINEDOWN + "public class ");
      classFile.Append(element.Name.LocalName + "oxm : ElementBase" + LINEDOWN);
      classFile.Append(opener);
      AppendAttributes(element.Attributes(), classFile);
      int totalPossibleArrays = 0;
      int howmany;
      string theLastPossibleArray = "";
      int tempInt;
      bool tempBool;

      //here we will create all properties of this class
      //that is group all by name (only one)
      //make properties
      //so we dont make double twice (since xelements come more often)
      var groupedElements = from elem in element.Elements()
                           group elem by elem.Name into oneOfThem
                           select oneOfThem.First();
      //iterating elements
      foreach (var oneRes in groupedElements)
      {
        var newEl = from elem in element.Elements()
                    where elem.Name == oneRes.Name
                    select elem;
        // The count of same-named siblings; more than one makes the property an array.
        howmany = newEl.Count();
        bool isObjectDefinition = false;
        string elemValue = oneRes.Value;
        int attributesInElement = oneRes.Attributes().Count();
        XAttribute valueAttribute = GetValueAttribute(oneRes);
        // An xmlns declaration on a leaf element is not counted as content.
        if (oneRes.Elements().Count() == 0 && attributesInElement == 1)
          if (oneRes.Attributes().First().Name.LocalName.ToLower() == "xmlns")
            attributesInElement--;
        // A leaf whose only attribute is value or Value becomes a simple property typed from that
        // attribute's value instead of getting a class.
        if (oneRes.Elements().Count() == 0 && attributesInElement == 1 && valueAttribute != null)
        {
          elemValue = valueAttribute.Value;
          attributesInElement--;
        }
        // Any child element or remaining attribute makes the child a complex type with its own
        // generated class.
        int stuffTheOnesElementHas = oneRes.Elements().Count() + attributesInElement;
        classFile.Append("public ");//starting the property
        if (stuffTheOnesElementHas > 0)
        {
          //it is a complex type => own object
          if (!classes.Keys.Contains(oneRes.Name.LocalName))
            TurnElementIntoClass(oneRes, depth + 1);
          classFile.Append(oneRes.Name.LocalName + "oxm ");
          isObjectDefinition = true;
        }
        else if (int.TryParse(elemValue, out tempInt)) classFile.Append("int ");
        else if (bool.TryParse(elemValue, out tempBool)) classFile.Append("bool ");
        else classFile.Append("string ");
        //is an array
        if ((howmany > 1) || PossibleArray(oneRes.Name.LocalName, element.Name.LocalName))
        {
          theLastPossibleArray = oneRes.Name.LocalName;
          classFile.Append("[]");
          // Counts only arrays of generated classes, which decides below whether an indexer is
          // emitted.
          if (isObjectDefinition) totalPossibleArrays++;
        }
        classFile.Append(oneRes.Name.LocalName + " { get; set; }" + LINEDOWN);
        if ((howmany > 1 || PossibleArray(oneRes.Name.LocalName, element.Name.LocalName)) && isObjectDefinition)
          //they are oxm arrays .. make the assigner method
          AppendAssignerMethod(classFile, oneRes.Name.LocalName);
      }//done appending properties
      if (groupedElements.Count() == 0 && element.Value != "")
        AppendInnerText(classFile, element.Name.LocalName);
      classFile.Append("public override string ElementName" + LINEDOWN);
      classFile.AppendFormat("{0}get {1} return \"{2}\";{3}{4}{5}", opener, '{', element.Name.LocalName, '}', LINEDOWN, closer);
      if (depth == 1)
        AppendConstructor(classFile, element.Name.LocalName);
      if (totalPossibleArrays == 1)
        AppendIndexer(classFile, theLastPossibleArray);
      classFile.Append(closer);
      // Any earlier class stored under the same name is replaced by this one.
      if (classes.Keys.Contains(element.Name.LocalName))
        classes.Remove(element.Name.LocalName);
      classes.Add(element.Name.LocalName, classFile.ToString());
    }
  }
}
