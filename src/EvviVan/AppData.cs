/*
 * Holds the app's serialized configuration (popup message, settings, bundle and template
 * definitions, and collections of targets) and converts it to and from XML with XmlSerializer.
 * LoadFromXML deserializes the text and then runs CalculateReferences, which walks each template
 * and target tree and fills BundleInstance.bundle and TemplateInstance.template by looking the
 * name up in bundleDict or templateDict. Those dictionaries, and the target and reference maps,
 * are lazy caches over the public lists: the list setters drop them, and each getter rebuilds when
 * its size no longer matches. Override lists are loaded and saved separately under an overrides
 * root element.
 */
using System;
using UnityEngine;
using System.IO;
using System.Linq;
using System.Xml;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace EvviVan
{
    /// <summary>
    /// The public underscore fields are the storage that both XmlSerializer and Unity serialize.
    /// XmlArray and XmlArrayItem give each list a wrapper element with one child per entry, such as
    /// bundles holding bundle elements.
    /// </summary>
    [Serializable]
    public class AppData : IDirtyable
    {

        /* HOLOTATS */

        [XmlElement("message")]
        [SerializeField]
        public Message _popupMessage;

        /// <summary>
        /// XmlSerializer runs this initializer before reading, so a document without a settings
        /// element still yields an AppSettings with its field defaults.
        /// </summary>
        [XmlElement("settings")]
        [SerializeField]
        public AppSettings _settings = new AppSettings();

        [XmlArray("bundles"), XmlArrayItem("bundle")]
        [SerializeField]
        public List<BundleDefinition> _bundles = new List<BundleDefinition>();

        [XmlArray("templates"), XmlArrayItem("template")]
        [SerializeField]
        public List<TemplateDefinition> _templates = new List<TemplateDefinition>();
        
        [XmlArray("collections"), XmlArrayItem("collection")]
        [SerializeField]
        public List<CollectionData> _collections = new List<CollectionData>();

        /// <summary>
        /// These are name-keyed caches derived from the lists above. Neither serializer stores
        /// them, and each one is built on first read by its property below.
        /// </summary>
        private Dictionary<string, BundleDefinition> _bundleDict;
        private Dictionary<string, CollectionData> _collectionDict;
        private Dictionary<string, TargetData> _targetDict;
        private Dictionary<string, TemplateDefinition> _templateDict;
        private Dictionary<TargetData, CollectionData> _referenceDict;

        [XmlIgnore]
        public Dictionary<string, BundleDefinition> bundleDict
        {
            get
            {
                // The cache is rebuilt when the list is replaced or the count differs, so renaming
                // an entry or swapping one for another in place leaves stale lookups until the
                // sizes change.
                if (_bundleDict == null || _bundleDict.Count != _bundles.Count)
                {
                    _bundleDict = new Dictionary<string, BundleDefinition>();
                    foreach (BundleDefinition bundle in _bundles)
                    {
                        // Entries with an empty name are skipped, and on a duplicate name the
                        // first entry wins. Either case leaves the cache smaller than the list, so
                        // the count check above fails and the cache is rebuilt on every read.
                        if (!string.IsNullOrEmpty(bundle.Name) && !_bundleDict.ContainsKey(bundle.Name))
                        {
                            _bundleDict.Add(bundle.Name, bundle);
                        }
                    }
                }
                return _bundleDict;
            }
        }

        [XmlIgnore]
        public Dictionary<string, CollectionData> collectionDict
        {
            get
            {
                // This uses the same lazy rebuild as bundleDict, keyed by collection name, with
                // empty names skipped and the first duplicate kept. templateDict below follows the
                // same rule.
                if (_collectionDict == null || _collectionDict.Count != _collections.Count)
                {
                    _collectionDict = new Dictionary<string, CollectionData>();
                    foreach (CollectionData collection in _collections)
                    {
                        if (!string.IsNullOrEmpty(collection.Name) && !_collectionDict.ContainsKey(collection.Name))
                        {
                            _collectionDict.Add(collection.Name, collection);
                        }
                    }
                }
                return _collectionDict;
            }
        }
        
        [XmlIgnore]
        public Dictionary<string, TargetData> targetDict
        {
            get
            {
                // There is no single target list, so the size check compares against the total
                // across all collections. With collections holding 3 and 2 targets the count is 5,
                // and adding a target to any collection triggers a rebuild.
                int count = 0;
                _collections.ForEach(delegate(CollectionData collection) { count += collection.Targets.Count; });
                if (_targetDict == null || _targetDict.Count != count)
                {
                    _targetDict = new Dictionary<string, TargetData>();
                    foreach (CollectionData collection in _collections)
                    {
                        foreach (TargetData target in collection.Targets)
                        {
                            string targetName = target.Name;
                            // Target names share one key space across all collections, so a name
                            // used in two collections resolves to the target in the earlier
                            // collection.
                            if (!string.IsNullOrEmpty(targetName) && !_targetDict.ContainsKey(targetName))
                            {
                                _targetDict.Add(targetName, target);
                            }
                        }
                    }
                }
                return _targetDict;
            }
        }

        [XmlIgnore]
        public Dictionary<string, TemplateDefinition> templateDict
        {
            get
            {
                if (_templateDict == null || _templateDict.Count != _templates.Count)
                {
                    _templateDict = new Dictionary<string, TemplateDefinition>();
                    foreach (TemplateDefinition template in _templates)
                    {
                        if (!string.IsNullOrEmpty(template.Name) && !_templateDict.ContainsKey(template.Name))
                        {
                            _templateDict.Add(template.Name, template);
                        }
                    }
                }
                return _templateDict;
            }
        }

        [XmlIgnore]
        public Dictionary<TargetData, CollectionData> referenceDict
        {
            get
            {
                int count = 0;
                _collections.ForEach(delegate(CollectionData collection) { count += collection.Targets.Count; });
                if (_referenceDict == null || _referenceDict.Count != count)
                {
                    _referenceDict = new Dictionary<TargetData, CollectionData>();
                    foreach (CollectionData collection in _collections)
                    {
                        foreach (TargetData target in collection.Targets)
                        {
                            // Null targets are skipped, and a target object listed in more than
                            // one collection maps to the first collection that holds it.
                            if (target != null && !_referenceDict.ContainsKey(target))
                            {
                                _referenceDict.Add(target, collection);
                            }
                        }
                    }
                }
                return _referenceDict;
            }
        }

        [XmlIgnore]
        public AppSettings Settings { get { return _settings; } set { if(_settings!=value) _settings = value; } }

        [XmlIgnore]
        public Message Message { get { return _popupMessage; } set { if(_popupMessage!=value) _popupMessage = value; } }

        [XmlIgnore]
        public List<BundleDefinition> Bundles { get { return _bundles; } set { if(_bundles!=value) { _bundles = value; _bundleDict = null; } } }
        [XmlIgnore]
        public List<TemplateDefinition> Templates { get { return _templates; } set { if(_templates!=value) { _templates = value; _templateDict = null; } } }
        
        [XmlIgnore]
        public List<CollectionData> Collections { get { return _collections; } set { if(_collections!=value) { _collections = value; _collectionDict = null; _targetDict = null; _referenceDict = null; } } }

        /// <summary>
        /// Load App Data from xml text
        /// </summary>
        public static AppData LoadFromXML(string text)
        {
            AppData data = null;

            // An empty string makes text[0] throw, and text with no '<' is trimmed down to empty
            // and then throws. The catch turns both cases, like any parse error, into a logged
            // null result.
            try
            {
                // NOTE: discard anything that comes before the XML tag.
                while (text[0] != '<') text = text.Remove(0,1);
                XmlSerializer deserializer = new XmlSerializer(typeof(AppData));
                // DTD declarations are ignored rather than processed, and no resolver is set, so
                // external entities are neither fetched nor expanded.
                XmlReaderSettings readerSettings = new XmlReaderSettings() { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null };
                using (XmlReader reader = XmlReader.Create(new StringReader(text), readerSettings))
                {
                    data = deserializer.Deserialize(reader) as AppData;
                }
            }
            catch (Exception e)
            {
                // The log line carries the exception message followed by the whole trimmed input
                // text.
                DebugManager.LogError("[AppData] Deserialization Failed:  exception: " + e.Message + "\n" + text);
                return null;
            }

            // NOTE: Find all references
            data.CalculateReferences();
            
            // This line is reached only after a successful parse, so a returned object already has
            // its bundle and template instances linked by name.
            return data;
        }

        /// <summary>
        /// Find all references in data
        /// </summary>
        public void CalculateReferences()
        {
            // NOTE: Connect bundle references.
            foreach (TemplateDefinition template in _templates)
            {
                // Templates and targets both pass as AugmentationGroup, so the same walk links
                // instances nested in template bodies and in each collection's targets.
                RecursivelyFindAllReferences(template);
            }
            foreach (CollectionData collection in _collections)
            {
                foreach (TargetData target in collection.Targets)
                {
                    RecursivelyFindAllReferences(target);
                }
            }
        }

        /// <summary>
        /// Walks a group's augmentations depth-first: bundle and template instances are resolved by
        /// name through bundleDict and templateDict, and nested groups are recursed into. A name
        /// that is empty or not found leaves the existing reference unchanged. The type tests run
        /// in this order, so an item matched as a BundleInstance or TemplateInstance is not also
        /// walked as a group.
        /// </summary>
        public void RecursivelyFindAllReferences(AugmentationGroup group)
        {
            foreach (Overrideable overrideable in group.Augmentations)
            {
                if (overrideable is BundleInstance)
                {
                    BundleInstance bundleInstance = overrideable as BundleInstance;
                    if (!string.IsNullOrEmpty(bundleInstance.BundleName) &&
                        bundleDict.ContainsKey(bundleInstance.BundleName))
                    {
                        bundleInstance.bundle = bundleDict[bundleInstance.BundleName];
                    }
                }
                else if (overrideable is TemplateInstance)
                {
                    TemplateInstance templateInstance = overrideable as TemplateInstance;
                    if (!string.IsNullOrEmpty(templateInstance.TemplateName) &&
                        templateDict.ContainsKey(templateInstance.TemplateName))
                    {
                        templateInstance.template = templateDict[templateInstance.TemplateName];
                    }
                }
                else if (overrideable is AugmentationGroup)
                {
                    RecursivelyFindAllReferences(overrideable as AugmentationGroup);
                }
            }
        }

        /// <summary>
        /// Save xml representation of this class to a file.
        /// </summary>
        /// <param name="path">The string path that specifies where to save the file.</param>
        public void SaveXML(string path)
        {
            // NOTE: Ensure directories exist.
            if (!Directory.Exists(Path.GetDirectoryName(path)))
            {
                // CreateDirectory also builds every missing parent level, so a deep target path
                // needs no other setup.
                Directory.CreateDirectory(Path.GetDirectoryName(path));
            }
            
            // The XmlIgnore caches and runtime references are not written. Links such as
            // BundleInstance.bundle are saved only as names and are rebuilt by CalculateReferences
            // on load.
            XmlSerializer xmlSerializer = new XmlSerializer(typeof(AppData));
            // FileMode.Create truncates an existing file; the writer flushes and then closes the
            // stream when disposed, also when serializing throws.
            FileStream fileStream = new FileStream(path, FileMode.Create);
            XmlWriterSettings settings = new XmlWriterSettings() { IndentChars = "\t", Indent = true, CloseOutput = true };

            using (XmlWriter writer = XmlWriter.Create(fileStream, settings))
            {
                xmlSerializer.Serialize(writer, this);
            }

            fileStream.Close();
        }

        /// <summary>
        /// Load Overrides from xml text
        /// </summary>
        public static List<Override> LoadOverridesXML(string xmlText)
        {
            // Null or empty input returns null without logging, unlike parse failures, which are
            // logged.
            if (string.IsNullOrEmpty(xmlText))
            {
                return null;
            }
            List<Override> overrides = null;
            try
            {
                while (xmlText[0] != '<')
                    xmlText = xmlText.Remove(0, 1);
                // Text without an XML declaration is taken as a fragment of override elements and
                // wrapped in a declaration and an overrides root. This lets both bare fragments
                // and files written by SaveOverridesXML parse. Text that starts with a declaration
                // must already carry the overrides root.
                if (!xmlText.StartsWith("<?xml"))
                {
                    xmlText = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><overrides>" + xmlText + "</overrides>";
                }
                // XmlRootAttribute renames the list's root element to overrides. SaveOverridesXML
                // uses the same root, so files it saves read back here.
                XmlSerializer deserializer = new XmlSerializer(typeof(List<Override>), new XmlRootAttribute("overrides"));
                XmlReaderSettings readerSettings = new XmlReaderSettings() { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null };
                using (XmlReader reader = XmlReader.Create(new StringReader(xmlText), readerSettings))
                {
                    overrides = (List<Override>) deserializer.Deserialize(reader);
                }
            }
            catch (Exception e)
            {
                DebugManager.LogError("[AppData] Override Deserialization Failed:  exception: " + e.Message + "\n" + xmlText);
                return null;
            }

            return overrides;
        }

        /// <summary>
        /// Save xml representation of list of overrides to a file.
        /// </summary>
        /// <param name="path">The string path that specifies where to save the file.</param>
        public void SaveOverridesXML(string path, List<Override> overrides)
        {
            // Writes the list with the serializer's default formatting and XML declaration, and
            // does not create the directory. FileMode.Create truncates an existing file, and the
            // method reads no state of this instance.
            using (FileStream fileStream = new FileStream(path, FileMode.Create))
            {
                var serializer = new XmlSerializer(typeof(List<Override>), new XmlRootAttribute("overrides"));
                serializer.Serialize(fileStream, overrides);
            }
        }
    }
}
