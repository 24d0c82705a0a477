using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace OxmLibrary.CodeGeneration
{
    /// <summary>
    /// Used when single schema file cannot be used.
    /// This class is used to merge one or more XDocument so to be used as single schema file
    /// </summary>
    public class XSchemaCollection
    {

        #region Fields
        /// <summary>
        /// Filled only by PerformIndexation; null until then.
        /// </summary>
        Dictionary<String, XElement> elementsIndex; //Store root-level entries, through attribute "name"
        Dictionary<String, XElement> descendentsIndex; //Element + Name

        Dictionary<String, XSchemaCollection> schemasUnderDifferentNameSpace;
        #endregion

        #region Cache and Indexed pattern

        public Boolean Indexed { get; private set; }
        #endregion

        /// <summary>
        /// It is used to store the simple type definition to avoid continuos scan for acquiring the definition
        /// </summary>
        public Dictionary<String, XElement> SimpleTypesCache { get; private set; }

        /// <summary>
        /// Used by the PropertyGetter to cache results and improve performance. 
        /// I decided is the better module to test all the scenarios
        /// </summary>
        public Dictionary<String , PropertyDescriptor> PropertiesParsedCache { get; private set; }
                  



        public XSchemaCollection()
        {
            this.schemasUnderDifferentNameSpace = new Dictionary<String, XSchemaCollection>();
            this.SimpleTypesCache = new Dictionary<String, XElement>();
            this.PropertiesParsedCache = new Dictionary<String, PropertyDescriptor>();
        }

        /// <summary>
        /// Documents are searched in the order they were added, so earlier documents win whenever
        /// names clash.
        /// </summary>
        List<XDocument> schemaCollection = new List<XDocument>();
        /// <summary>
        /// Add schema representation
        /// </summary>
        /// <param name="document"></param>
        public void Add(XDocument document)
        {
            schemaCollection.Add(document);
        }
       
        /// <summary>
        /// Add schema with namespace
        /// </summary>
        /// <param name="prefix"></param>
        /// <param name="document"></param>
        public void AddWithNamespace(String prefix, XDocument document)
        {
            XSchemaCollection prefixedCollection = null;
            
            schemasUnderDifferentNameSpace.TryGetValue(prefix, out prefixedCollection);

            if (prefixedCollection == null)
            {
                prefixedCollection = new XSchemaCollection();
                prefixedCollection.Indexed = this.Indexed;
                schemasUnderDifferentNameSpace.Add(prefix, prefixedCollection);
            }

            prefixedCollection.Add(document);
            // When this collection is already indexed, the prefixed one is indexed again so that
            // its lookups see the new document.
            if (this.Indexed) prefixedCollection.PerformIndexation();
        }

        public void AddWithNamespace(String prefix, XSchemaCollection schema)
        {
            if (schemasUnderDifferentNameSpace.ContainsKey(prefix))
            {
                // Merging copies only the other collection's own documents; its prefixed
                // collections and caches are not carried over.
                schemasUnderDifferentNameSpace[prefix].Add(schema);
            }
            else
            {
                // Stores the given instance itself, so later changes to it show up here and the
                // other way round.
                schemasUnderDifferentNameSpace.Add(prefix, schema);
            }
        }

        /// <summary>
        /// Perform add operation. It flattens the XSchemaCollection into the main one
        /// </summary>
        /// <param name="xsc"></param>
        public void Add(XSchemaCollection xsc)
        {
            // Only this collection's own documents are copied; its prefixed collections, caches
            // and indexes are left behind.
            foreach (XDocument document in xsc.schemaCollection)
            {
                this.Add(document);
            }
        }

        /// <summary>
        /// Remove schema representation
        /// </summary>
        /// <param name="document"></param>
        public void Remove(XDocument document)
        {
            schemaCollection.Remove(document);
        }

        /// <summary>
        /// Check for a specified schema definition
        /// </summary>
        /// <param name="document"></param>
        /// <returns></returns>
        public bool Contains(XDocument document)
        {
            return schemaCollection.Contains(document);
        }


        /// <summary>
        /// Obtain all the elements declared in the XSchemaCollection
        /// </summary>
        /// <returns></returns>
        public IEnumerable<XElement> Elements()
        {
            if (Indexed)
            {
                foreach (var pair in elementsIndex)
                {
                    yield return pair.Value;
                }
            }
            else
            {
                foreach (XDocument doc in this.schemaCollection)
                {
                    // Yields the children of the root, not of an element named "schema"; with no
                    // root element, First throws.
                    foreach (XElement elem in doc.Elements().First().Elements()) //Enum Schema Element and enumerate all childs
                    {
                        yield return elem;
                    }
                }
            }

            // Recursion goes through the nested collection's Elements, so each prefixed collection
            // uses its own Indexed state and its own nested prefixes.
            foreach ( var pair in schemasUnderDifferentNameSpace)
            {
                foreach (XElement a in pair.Value.Elements())
                {
                    yield return a;
                }
            }
        }

        /// <summary>
        /// Obtain element corresponding to the specified name
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public XElement Element(string name)
        {            
            // For "p:x", the prefixed collection is tried first; if it has no match, the lookup
            // falls back to this collection using only "x". With more than one colon, everything
            // after the second is dropped.
            if (name.Contains(":"))
            {
                String[] split = name.Split(':');
                
                name = split[1];
                XElement xel = ElementFromSchema(split[0], name);
                if (xel != null) return xel;

            }

            if (Indexed)
            {
                return elementsIndex.ContainsKey(name) ? elementsIndex[name] : null;
            }
            else
            {
                // Like the indexed path, this matches the "name" attribute of the top-level items
                // of each document.
                return (from document in this.schemaCollection
                        from elem in document.Root.Elements()
                        where (string)elem.Attribute("name") == name
                        select elem).FirstOrDefault();
            }

        }

        private XElement ElementFromSchema(String prefix, String element)
        {
            if (schemasUnderDifferentNameSpace.ContainsKey(prefix) == false)
                return null;

            return schemasUnderDifferentNameSpace[prefix].Element(element);
        }

        private XElement DescendentFromSchema(String prefix, String Descendent)
        {
            if (schemasUnderDifferentNameSpace.ContainsKey(prefix) == false)
                return null;

            return schemasUnderDifferentNameSpace[prefix].Descendant(Descendent);
        }

        /// <summary>
        /// Search for the given name element with coundition
        /// </summary>
        /// <param name="name"></param>
        /// <param name="predicate"></param>
        /// <returns></returns>
        public XElement Element(String name, Predicate<XElement> predicate)
        {
            // Stays empty when the name has no prefix.
            String @namespace = String.Empty;
            if (name.Contains(':'))
            {


                String[] split = name.Split(':');
                @namespace = split[0];
                name = split[1];
            }

            
            // The prefix is split off but not used, so "p:x" matches an element with tag local
            // name "x" in this or any prefixed collection.
            return (from elem in Elements() 
                             where name == elem.Name.LocalName && predicate(elem)
                         select elem).FirstOrDefault();
        }
        /// <summary>
        /// Spot element with custom condition
        /// </summary>
        /// <param name="CheckFor"></param>
        /// <returns></returns>
        public XElement Element(Func<XElement, Boolean> CheckFor)
        {
            return (from elem in Elements() 
                          where CheckFor(elem)
                             select elem).FirstOrDefault();
        }
        /// <summary>
        /// Returns all elements that respects provided condtion
        /// </summary>
        /// <param name="Predicate"></param>
        /// <returns></returns>
        public IEnumerable<XElement> Elements(Func<XElement, Boolean> Predicate)
        {
           return this.Elements().Where(Predicate);
        }

        /// <summary>
        /// Returns the first element that respects the name descendent
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public XElement Descendant(string name)
        {
       
            if (name.Contains(":"))
            {
                String[] split = name.Split(':');
                String localnamespace = split[0];
                name = split[1];
                XElement xel = DescendentFromSchema(localnamespace, name);
                if (xel != null) return xel;
            }
            
            if (Indexed)
            {
                // Only unprefixed lookups, or prefixed ones that missed, reach here; a descendant
                // of a prefixed collection is found only through its prefix.
                return this.descendentsIndex.ContainsKey(name) ? this.descendentsIndex[name] : null;
            }
            else
            {
                foreach (XDocument doc in this.schemaCollection)
                {
                    var result = doc.Descendants().FirstOrDefault(
                        a => (a.Attribute("name") != null && a.Attribute("name").Value == name));
                    if (result != null) return result;
                }
                return null;
            }
        }

        /// <summary>
        /// Spot descendent and checco with customized condition
        /// </summary>
        /// <param name="name"></param>
        /// <param name="Predicate"></param>
        /// <returns></returns>
        public XElement Descendant(string name, Predicate<XElement> Predicate)
        {
            var descendent = this.Descendant(name);

            if (descendent == null) return null;

            // The predicate is applied only to the first match by name; a later element of that
            // name that would pass is never tried.
            return Predicate(descendent) ? descendent : null;
        }


        /// <summary>
        /// It enumerates all the descendents of elements in the schema collection. 
        /// In case of indexed mode, it returned only the descendents catched
        /// </summary>
        /// <returns></returns>
        public IEnumerable<XElement> Descendants()
        {
            if (Indexed)
            {
                foreach (var pair in descendentsIndex)
                {
                    yield return pair.Value;
                }
            }
            else
            {
                foreach (XDocument xdoc in schemaCollection)
                {
                    foreach (XElement descendent in xdoc.Descendants())
                    {
                        yield return descendent;
                    }
                }
            }

            foreach (var pair in this.schemasUnderDifferentNameSpace)
            {
                // Unlike Elements, nested collections are walked over their raw documents here,
                // ignoring their own index, and only one level deep: collections nested inside
                // them are not reached.
                foreach (XElement xdoc in pair.Value.schemaCollection.Descendants())
                {
                    yield return xdoc;
                }
            }

        }

        /// <summary>
        /// Scan inside the current document collection in order to search for the corresponding simple type definition
        /// </summary>
        /// <param name="propertyType"></param>
        public XElement AcquireSimpleType(String propertyType, XElement elem)
        {
            XElement simpleType = null;
            
            // The cache is checked before elem, so once a type name is cached a different
            // simpleType element passed in is ignored.
            if (SimpleTypesCache.ContainsKey(propertyType) == true)
            {
                simpleType = SimpleTypesCache[propertyType];
            }
            else if (elem.Name.LocalName == "simpleType")
            {
                simpleType = elem;
                // Keyed by propertyType, not by the element's own name, so the first element
                // passed for a type name decides what every later call receives.
                SimpleTypesCache.Add(propertyType, simpleType);
            }
            else
            {
                // A missed lookup stores null in the cache, so later calls for the same type
                // return null at once even if a matching schema is added afterwards. This
                // collection's own documents are searched whole first, since the descendants
                // index keeps only the first item of each name.
                simpleType = this.schemaCollection.Descendants().Concat(this.Descendants()).FirstOrDefault(a => a.Attribute("name") != null && a.Attribute("name").Value == propertyType && a.Name.LocalName == "simpleType");
                SimpleTypesCache.Add(propertyType, simpleType);
            }


            return simpleType;
        }

        public void PerformIndexation()
        {
            // Indexing is a snapshot: documents added later are not in either index, and once
            // Indexed is true, Element, Elements, Descendant and Descendants read only the indexes
            // for this collection's own documents.
            Indexed = true;
            elementsIndex = new Dictionary<string, XElement>();
            descendentsIndex = new Dictionary<string, XElement>();

            foreach (var xdoc in this.schemaCollection)
            {
                XAttribute tns = xdoc.Elements().First().Attribute("targetNamespace");
                String targetNamespace = tns != null ? tns.Value : null;

                // Throws if a document's root is not named "schema", because FirstOrDefault then
                // yields null before Elements is called.
                foreach (var xel in 
                    xdoc.Elements().FirstOrDefault(a => a.Name.LocalName == "schema").Elements())
                {
                    XAttribute nameAtt = xel.Attribute("name");
                    // Index keys are the "name" values of top-level children; like the
                    // non-indexed lookup, the first child with a name wins, in document order.
                    if (nameAtt != null && !elementsIndex.ContainsKey(nameAtt.Value)) elementsIndex.Add(nameAtt.Value, xel);


                }

                foreach (var xel in xdoc.Descendants())
                {
                    XAttribute nameAtt = xel.Attribute("name");
                    // Only the first element seen with a given name is kept, in document order, so
                    // this index answers "first match" the same way the non-indexed Descendant
                    // scan does; later same-named elements cannot be reached through it.
                    if (nameAtt != null && !descendentsIndex.ContainsKey(nameAtt.Value)) descendentsIndex.Add(nameAtt.Value, xel);
                }
            }
        }
    }
}
