/*
 * Describes one target within a collection, extending AugmentationGroup with XML attributes for a
 * pretty name, a vumark flag, startup loading, a minimum age and two display flags. PrettyName
 * follows the same rule as in CollectionData: it falls back to the inherited name and stores null
 * when set to that name. Property setters assign only when the value changes.
 */
using System;
using System.Xml.Serialization;
using UnityEngine;

namespace EvviVan
{
    [Serializable]
    public class TargetData : AugmentationGroup, IRevisable, IDirtyable, ISelectable
    {
        //------------------------------------
        #region Data Fields

        [XmlAttribute ("pretty_name")]
        [SerializeField]
        public string                _prettyName;

        [XmlAttribute ("vumark_target")]
        public bool isVuMark = false;

        [XmlAttribute ("load_on_startup")]
        [SerializeField]
        public bool                  _loadOnStartup;
        
        [XmlAttribute ("minimum_age")]
        [SerializeField]
        public int                   _minimumAge;
        
        [XmlAttribute ("show_in_holodex")]
        [SerializeField]
        public bool                  _showInHolodex = true;

        [XmlAttribute ("hide_until_seen")]
        [SerializeField]
        public bool                  _hideUntilSeen = true;
        
        #endregion // Data Fields

        #region Properties

        [XmlIgnore]
        public string          PrettyName
        {
            get { return string.IsNullOrEmpty (_prettyName) ? _name : _prettyName; }
            set
            {
                if (_prettyName != value)
                {
                    // Setting the current name stores null, so the label keeps following later
                    // renames.
                    _prettyName = value != _name ? value : null;
                }
            }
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
        public bool          HideUntilSeen
        {
            get { return _hideUntilSeen; }
            set { if (_hideUntilSeen != value) { _hideUntilSeen = value; } }
        }

        [XmlIgnore]
        public int          MinimumAge
        {
            get { return _minimumAge; }
            set { if (_minimumAge != value) { _minimumAge = value; } }
        }

        #endregion // Properties
    }
}
