/*
 * Keeps a set of schema XDocuments and looks up their items by the value of their name attribute.
 * Lookups either scan the documents or, after PerformIndexation, go through two dictionaries that
 * keep the first item found for each name. Documents can also be grouped under a prefix in nested
 * collections, and a name written as prefix:local is first resolved in the nested collection for
 * that prefix, then falls back to this collection with the local part. Add and Remove leave the
 * indexes as they are, so PerformIndexation must run again after the document set changes for
 * indexed lookups to see it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace OxmLibrary
{
    public class XSchemaCollection
    {
        private List<XDocument> schemaCollection = new List<XDocument>();
        /// <summary>
        /// Maps a name attribute value to the first top-level child of a schema root that carries
        /// it; null until PerformIndexation runs, and read only while indexed is true.
        /// </summary>
        private Dictionary<string, XElement> elementsIndex;
        /// <summary>
        /// Maps a name attribute value to the first element at any depth that carries it, in
        /// document order across documents; when two items share a name, only the earlier one is
        /// kept.
        /// </summary>
        private Dictionary<string, XElement> descendentsIndex;
        /// <summary>
        /// Nested collections keyed by prefix, the part before the colon in a name such as
        /// xs:string; their items also appear in Elements() and Descendants() of this collection.
        /// </summary>
        private Dictionary<string, XSchemaCollection> schemasUnderDifferentNameSpace;
        /// <summary>
        /// Keyed by type name; a value may be null when an earlier search found nothing, see
        /// AcquireSimpleType.
        /// </summary>
        public Dictionary<string, XElement> SimpleTypesCache { get; private set; }
        public Dictionary<string, PropertyDescriptor> PropertiesParsedCache { get; private set; }

        /// <summary>
        /// Decides between the dictionary paths and the scan paths in every lookup; set by
        /// PerformIndexation or copied into a new nested collection.
        /// </summary>
        private bool indexed = false;

        public XSchemaCollection()
        {
            schemasUnderDifferentNameSpace = new Dictionary<string, XSchemaCollection>();
            SimpleTypesCache = new Dictionary<string, XElement>();
            PropertiesParsedCache = new Dictionary<string, PropertyDescriptor>();
        }

        public bool Indexed { get
            {
                return indexed;
            } }


        public void Add(XDocument document)
        {
            schemaCollection.Add(document);
        }


        public void AddWithNamespace(string prefix, XDocument document)
        {
            XSchemaCollection theCollection = null;
            schemasUnderDifferentNameSpace.TryGetValue(prefix, out theCollection);
            if (theCollection == null)
            {
                theCollection = new XSchemaCollection();
                // The new nested collection starts in the same lookup mode as this one.
                theCollection.indexed = this.Indexed;
                schemasUnderDifferentNameSpace.Add(prefix, theCollection);
            }
            theCollection.Add(document);
            // When this collection is already indexed, the prefixed one is indexed again so that
            // its lookups see the new document.
            if (this.Indexed)
            {
                theCollection.PerformIndexation();
            }
        }


        public void AddWithNamespace(string prefix, XSchemaCollection schema)
        {
            // An existing prefix only gets the documents of schema merged into it, while a new
            // prefix stores the given object itself, so later changes to it show through here;
            // neither branch reindexes.
            if(schemasUnderDifferentNameSpace.ContainsKey(prefix))
            {
                schemasUnderDifferentNameSpace[prefix].Add(schema);
            }
            else
            {
                schemasUnderDifferentNameSpace.Add(prefix, schema);
            }
        }

        public void Add(XSchemaCollection xsc)
        {
            // Only the documents are copied: the prefixed collections and caches of xsc are not
            // carried over, and this collection's indexes are not refreshed.
            foreach (XDocument schema in xsc.schemaCollection)
            {
                this.Add(schema);
            }
        }

        public void Remove(XDocument document)
        {
            schemaCollection.Remove(document);
        }

        public bool Contains(XDocument document)
        {
            return schemaCollection.Contains(document);
        }

        /// <summary>
        /// The two modes yield different sets: indexed gives only named top-level items, one per
        /// name, while the scan gives every child of each document's root, named or not. Nested
        /// collections follow in both modes.
        /// </summary>
        public IEnumerable<XElement> Elements()
        {
            if (Indexed)
            {
                foreach (KeyValuePair<string, XElement> x in elementsIndex)
                {
                    yield return x.Value;
                }
            }
            else
            {
                foreach (XDocument schema in schemaCollection)
                {
                    foreach (XElement x in schema.Elements().First().Elements())
                    {
                        yield return x;
                    }
                }
            }
            foreach(KeyValuePair<string, XSchemaCollection> xschema in schemasUnderDifferentNameSpace)
            {
                foreach(XElement elem in xschema.Value.Elements())
                {
                    yield return elem;
                }
            }
            
        }

        public XElement Element(string name)
        {
            // For xs:foo, split[0] is xs and name becomes foo; if the xs collection has no foo,
            // the search goes on in this collection under foo. Only split[1] is kept, so text
            // after a second colon is dropped.
            if(name.Contains(":"))
            {
                var split = name.Split(':');
                name = split[1];
                var xsd = ElementFromSchema(split[0], name);
                if (xsd != null)
                {
                    return xsd;
                }
            }
            // Unprefixed names, and prefixed ones not found under their prefix, are looked up only
            // in this collection's own documents, not in the nested ones.
            if (Indexed)
            {
                if (!elementsIndex.ContainsKey(name))
                {
                    return null;
                }
                return elementsIndex[name];
            }
            // Like the indexed path, this matches the name attribute of the top-level items.
            return schemaCollection
                .SelectMany(doc => doc.Root.Elements(), (doc, elem) => new { doc = doc, elem = elem })
                .Where(a => (string)a.elem.Attribute("name") == name)
                .Select(a => a.elem).FirstOrDefault();
        }

        private XElement ElementFromSchema(string prefix, string element)
        {
            if(!schemasUnderDifferentNameSpace.ContainsKey(prefix))
            {
                return null;
            }
            return schemasUnderDifferentNameSpace[prefix].Element(element);
        }

        private XElement DescendentFromSchema(string prefix, string Descendent)
        {
            if (!schemasUnderDifferentNameSpace.ContainsKey(prefix))
            {
                return null;
            }
            return schemasUnderDifferentNameSpace[prefix].Descendant(Descendent);
        }


        /// <summary>
        /// Unlike Element(string), this matches the element's tag name, such as complexType, not
        /// its name attribute, and it searches Elements() including nested collections; the prefix
        /// is stripped but does not pick a nested collection.
        /// </summary>
        public XElement Element(string name, Predicate<XElement> predicate)
        {
            if (name.Contains(":"))
            {
                var split = name.Split(':');
                name = split[1];
            }
            return Elements().Where(elem => name == elem.Name.LocalName && predicate(elem)).FirstOrDefault();
        }

        /// <summary>
        /// Returns the first item of Elements() that passes CheckFor, own items before nested ones,
        /// or null.
        /// </summary>
        public XElement Element(Func<XElement, bool> CheckFor)
        {
            return Elements().Where(elem => CheckFor(elem)).FirstOrDefault();
        }




        /// <summary>
        /// Lazily filtered, so the mode at enumeration time, not at call time, decides which items
        /// are seen.
        /// </summary>
        public IEnumerable<XElement> Elements(Func<XElement, bool> Predicate)
        {
            return Elements().Where(Predicate);
        }

        /// <summary>
        /// Resolves prefixes like Element(string), but over named items at any depth, so a named
        /// type declared inside an element can be found.
        /// </summary>
        public XElement Descendant(string name)
        {
            if(name.Contains(":"))
            {
                var split = name.Split(':');
                name = split[1];
                var xsd = DescendentFromSchema(split[0], name);
                if(xsd != null)
                {
                    return xsd;
                }
            }

            if (Indexed)
            {
                // With indexing on, only names present in the index are served by this lookup;
                // any other name gives null.
                return descendentsIndex.ContainsKey(name) ? descendentsIndex[name] : null;
            }
            // Documents are searched in turn and the first match in document order wins; nested
            // collections are not searched on this path.
            foreach(XDocument schema in schemaCollection)
            {
                var desc = schema.Descendants().FirstOrDefault(a => a.Attribute("name") != null && a.Attribute("name").Value == name);
                if(desc != null)
                {
                    return desc;
                }
            }

            return null;
        }

        /// <summary>
        /// The predicate is tested only on the single item Descendant(name) returns; if it fails,
        /// null comes back even when another item of the same name would pass.
        /// </summary>
        public XElement Descendant(string name, Predicate<XElement> Predicate)
        {
            var element = Descendant(name);
            if(element != null)
            {
                return Predicate(element) ? element : null;
            }
            return null;

        }

        /// <summary>
        /// As with Elements(), indexed mode yields one named item per name while the scan yields
        /// every descendant, unnamed ones included; nested collections follow.
        /// </summary>
        public IEnumerable<XElement> Descendants()
        {
            if (Indexed)
            {
                foreach (KeyValuePair<string, XElement> x in descendentsIndex)
                {
                    yield return x.Value;
                }
            }
            else
            {
                foreach (XDocument schema in schemaCollection)
                {
                    foreach (XElement x in schema.Descendants())
                    {
                        yield return x;
                    }
                }
            }
            foreach (KeyValuePair<string, XSchemaCollection> xschema in schemasUnderDifferentNameSpace)
            {
                foreach (XElement elem in xschema.Value.Descendants())
                {
                    yield return elem;
                }
            }

        }

        /// <summary>
        /// The cache is checked before elem, so a cached entry for propertyType, even a cached
        /// null, wins over a simpleType passed in as elem.
        /// </summary>
        public XElement AcquireSimpleType(string propertyType, XElement elem)
        {
            XElement simpleTypeDefinition = null;
            if (SimpleTypesCache.ContainsKey(propertyType))
            {
                simpleTypeDefinition = SimpleTypesCache[propertyType];
            }
            else
            {
                // When elem is itself a simpleType, it is taken as the definition for propertyType
                // without checking its name attribute.
                if (elem.Name.LocalName == "simpleType")
                {
                    simpleTypeDefinition = elem;
                    SimpleTypesCache.Add(propertyType, simpleTypeDefinition);
                }
                else
                {
                    // A failed search still caches null for this name, so later calls return null
                    // without searching again. The own documents are searched whole first, since the
                    // descendants index keeps only the first item of each name.
                    simpleTypeDefinition = schemaCollection.Descendants().Concat(Descendants()).FirstOrDefault(a => a.Attribute("name") != null && a.Attribute("name").Value == propertyType && a.Name.LocalName == "simpleType");
                    SimpleTypesCache.Add(propertyType, simpleTypeDefinition);
                }
            }

            return simpleTypeDefinition;
        }


        /// <summary>
        /// Rebuilds both indexes from scratch over this collection's documents only; nested
        /// collections keep their own indexes. Each document needs a root whose local name is
        /// schema for the top-level pass.
        /// </summary>
        public void PerformIndexation()
        {
            this.indexed = true;
            elementsIndex = new Dictionary<string, XElement>();
            descendentsIndex = new Dictionary<string, XElement>();
            foreach (XDocument schema in schemaCollection)
            {
                // Index top-level children of each document's "schema" root by their name
                // attribute, and every named descendant. The first top-level item of a name is
                // kept, in document order across documents.
                foreach (XElement x in schema.Elements().FirstOrDefault(a => a.Name.LocalName == "schema").Elements())
                {
                    var attName = x.Attribute("name");
                    if (attName != null && !elementsIndex.ContainsKey(attName.Value))
                    {
                        elementsIndex.Add(attName.Value, x);
                    }
                }
                // Descendants() includes the top-level items, so a top-level name also lands in
                // this index, though its entry may be an earlier nested item of the same name.
                foreach (XElement x in schema.Descendants())
                {
                    var attName = x.Attribute("name");
                    if (attName != null && !descendentsIndex.ContainsKey(attName.Value))
                    {
                        descendentsIndex.Add(attName.Value, x);
                    }
                }
            }
        }

    }
}
