/*
 * An augmentation that refers to a BundleDefinition by name. Only the name is serialized, and
 * AppData.CalculateReferences fills bundle from it after loading. The GameObject and load flags
 * are runtime state that both Unity and XML serialization exclude.
 */
using System;
using System.Xml;
using System.Xml.Serialization;
using UnityEngine;
using Object = System.Object;

namespace EvviVan
{
    [Serializable]
    public class BundleInstance : Overrideable
    {
        [NonSerialized] [XmlIgnore] public BundleDefinition bundle;
        [NonSerialized] [XmlIgnore] public GameObject bundleGO;
        [NonSerialized] [XmlIgnore] public bool isLoaded;
        [NonSerialized] [XmlIgnore] public bool isLoading;
        
        [XmlAttribute("bundle_name")]
        [SerializeField]
        public string _bundleName;

        [XmlIgnore]
        public string BundleName { get { return _bundleName;} set { if(value!=_bundleName) _bundleName=value; } }

        public BundleInstance() { }
        
        public BundleInstance(BundleDefinition definition)
        {
            _bundleName = definition.Name;
            bundle = definition;
        }

        [XmlIgnore]
        public override string Name { get {return _bundleName;} set { _bundleName = value; } }
    }
}
