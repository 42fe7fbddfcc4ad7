/*
 * Describes a bundle by name, with separate iOS and Android file versions stored as attributes and
 * a baked version kept only at runtime. FileVersion reads Application.platform on each call to
 * choose which platform field it uses.
 */
using System;
using System.Xml.Serialization;
using UnityEngine;

namespace EvviVan
{
    [Serializable]
    public class BundleDefinition : INameable, IFileable, IRevisable, IDirtyable, IExpandable, ISelectable
    {
        [XmlAttribute("name")]
        [SerializeField]
        public string _name = String.Empty;
        
        [XmlAttribute("version_ios")]
        public int _versionIOS = 1;
        [XmlAttribute("version_android")]
        public int _versionAndroid = 1;
        /// <summary>
        /// The field is private and carries no attributes, so neither serializer stores it. It
        /// starts at -1.
        /// </summary>
        private int _bakedFileVersion = -1;

        [XmlIgnore]
        public string Name
        {
            get { return _name; }
            set { if (value != _name) _name = value; }
        }
        
        [XmlIgnore]
        public int FileVersion
        {
            // Any platform other than the iPhone player, including the editor and desktop, reads
            // and writes the Android value.
            get { return Application.platform == RuntimePlatform.IPhonePlayer ? _versionIOS : _versionAndroid; }
            set 
            {
                if (Application.platform == RuntimePlatform.IPhonePlayer) { _versionIOS = value; }
                else if (_versionAndroid != value) { _versionAndroid = value; }
            }
        }

        [XmlIgnore]
        public int BakedFileVersion
        {
            get { return _bakedFileVersion; }
            set { if (value != _bakedFileVersion) _bakedFileVersion = value; }
        }
    }
}
