/*
 * A named, serializable list of Overrideable items that may include further groups.
 * AppData.RecursivelyFindAllReferences walks this list depth-first to link the bundle and template
 * instances inside it.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;
using UnityEngine;

namespace EvviVan
{
    [Serializable]
    public class AugmentationGroup : Overrideable
    {
        /// <summary>
        /// Each item is written as an augmentation element directly inside the group, with no
        /// wrapper element.
        /// </summary>
        [XmlElement("augmentation")]
        [SerializeField]
        public List<Overrideable> _augmentations = new List<Overrideable>();

        [XmlAttribute("name")]
        [SerializeField]
        public string _name = String.Empty;

        [XmlIgnore]
        public List<Overrideable> Augmentations { get { return _augmentations; } set { _augmentations = value; } }

        [XmlIgnore]
        public override string Name
        {
            get { return _name; }
            set { if (_name != value) _name = value; }
        }
    }
}
