/*
 * Abstract base for items that carry a list of overrides, serialized as repeated "override"
 * elements. The XmlInclude attributes let XmlSerializer write and read the three listed subclasses
 * wherever this base type is declared. Name returns "Undefined" and ignores assignments unless a
 * subclass overrides it.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using UnityEngine;

namespace EvviVan
{
    [Serializable]
    [XmlInclude(typeof(AugmentationGroup))]
    [XmlInclude(typeof(TemplateInstance))]
    [XmlInclude(typeof(BundleInstance))]
    public abstract class Overrideable : IExpandable, IDirtyable, INameable
    {
        [XmlElement("override")]
        [SerializeField]
        public List<Override> _overrides = new List<Override>();

        [XmlIgnore]
        public List<Override> Overrides
        {
            get { return _overrides; }
            set { if (_overrides != value) { _overrides = value; } }
        }

        #region INameable Interface

        [XmlIgnore]
        public virtual string Name 
        { 
            get
            {
                return "Undefined";    
            }
            set
            {
            }
        }
        #endregion // INameable Interface
    }
}
