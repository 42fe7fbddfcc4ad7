/*
 * Describes a content collection for XML and Unity serialization: its name, version, description,
 * age and display flags, and the list of TargetData it holds. Most properties wrap the serialized
 * fields and assign only when the value changes. targetDict builds a name lookup from the target
 * list when it is read. PrettyName falls back to the plain name, so the label has text whenever
 * the name does. BakedFileVersion lives only at runtime beside the serialized version number.
 */
using System.Collections.Generic;
using System;
using System.Linq;
using System.Xml.Serialization;
using UnityEngine;

namespace EvviVan
{
    [Serializable]
    public class CollectionData : INameable, IFileable, IRevisable, IDirtyable, IExpandable, ISelectable
    {
        #region Data Fields

        [XmlAttribute ("name")]
        [SerializeField]
        public string                _name = string.Empty;
        [XmlAttribute ("pretty_name")]
        [SerializeField]
        public string                _prettyName = null;
        [XmlAttribute ("version")]
        [SerializeField]
        public int                   _version = 0;
        [XmlAttribute ("description")]
        [SerializeField]
        public string                _description = string.Empty;

        [XmlAttribute ("load_on_startup")]
        [SerializeField]
        public bool                  _loadOnStartup = true;

        [XmlAttribute ("minimum_age")]
        [SerializeField]
        public int                   _minimumAge = 0;

        [XmlAttribute ("show_in_holodex")]
        [SerializeField]
        public bool                  _showInHolodex   = true;

        [XmlAttribute ("vumark_collection")]
        public bool isVuMarkCollection = false;

        /// <summary>
        /// Each target is written as its own repeated "target" element directly inside the
        /// collection element, with no wrapping list element.
        /// </summary>
        [XmlElement ("target")]
        [SerializeField]
        public List<TargetData>              _targets = new List<TargetData>();

        /// <summary>
        /// Cached name lookup built by targetDict; it is never serialized and is cleared when
        /// Targets is reassigned.
        /// </summary>
        private Dictionary<string, TargetData> _targetDict;

        #endregion // Data Fields

        #region Properties

        [XmlIgnore]
        public string          PrettyName
        {
            // An empty or null pretty name reads as the plain name.
            get { return string.IsNullOrEmpty (_prettyName) ? _name : _prettyName; }
            set
            {
                if (_prettyName != value)
                {
                    // Storing null when the value equals the current name keeps PrettyName tied to
                    // Name: with name "lamp", setting "lamp" stores null, and a later rename
                    // changes the displayed label too.
                    _prettyName = value != _name ? value : null;
                }
            }
        }

        [XmlIgnore]
        public string          Description
        {
            get { return _description; }
            set { if (_description != value) { _description = value; } }
        }

        [XmlIgnore]
        public int          MinimumAge
        {
            get { return _minimumAge; }
            set { if (_minimumAge != value) { _minimumAge = value; } }
        }

        [XmlIgnore]
        public bool          LoadOnStartup
        {
            get { return _loadOnStartup; }
            set { if (_loadOnStartup != value) { _loadOnStartup = value; } }
        }
        
        [XmlIgnore]
        public bool          ShowInHolodex
        {
            get { return _showInHolodex; }
            set { if (_showInHolodex != value) { _showInHolodex = value; } }
        }

        [XmlIgnore]
        public List<TargetData>  Targets
        {
            get { return _targets; }
            set 
            { 
                if (_targets != value) 
                { 
                    // Drops the cached lookup so the next targetDict read rebuilds it from the new
                    // list.
                    _targetDict = null;
                    _targets = value; 
                }
            }
        }

        [XmlIgnore]
        public Dictionary<string, TargetData>        targetDict
        {
            get
            {
                // The lookup is rebuilt only when there is no cache or the counts differ. Renaming
                // or swapping a target in place at the same count keeps the old mapping until
                // Targets is reassigned. When some names are empty or repeated, the dictionary
                // stays smaller than the list, so every read rebuilds it.
                if (_targetDict == null || _targetDict.Count != _targets.Count)
                {
                    _targetDict = new Dictionary<string, TargetData>();
                    foreach (var target in _targets) 
                    {
                        // Targets with empty names are skipped, and the first target with a given
                        // name wins; later duplicates are left out of the lookup.
                        if (!string.IsNullOrEmpty (target.Name) && !_targetDict.ContainsKey (target.Name))
                        {
                            _targetDict.Add (target.Name, target);
                        }
                    }
                }
                return _targetDict;
            }
        }

        #endregion // Properties

        #region INameable and IFileable

        [XmlIgnore]
        public string            Name
        {
            get { return _name; }
            set { if (_name != value) { _name = value; } }
        }

        [XmlIgnore]
        public int               FileVersion
        {
            get { return _version; }
            set { if (_version != value) { _version = value; } }
        }

        /// <summary>
        /// Starts at -1 and is private without SerializeField, so neither serializer saves it and
        /// it resets on every load.
        /// </summary>
        int                      _bakedFileVersion = -1;

        [XmlIgnore]
        public int               BakedFileVersion
        {
            get { return _bakedFileVersion; }
            set { if (value != _bakedFileVersion) { _bakedFileVersion = value; } }
        }
        
        #endregion // INameable and IFileable
    }
}
