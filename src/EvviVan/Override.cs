/*
 * Holds one override rule read from XML. Its fields are a type, an execution time, a combo target
 * and criterion, a target name, a property name and a property value as text, a delay and a
 * one-time flag. isApplying and isApplied are runtime flags that are never serialized;
 * DataStore.InitializeAppData skips rules whose isApplying is set. Each property wraps its
 * serialized field and assigns only when the value differs.
 */
using System;
using System.Xml.Serialization;
using UnityEngine;
using UnityEngine.Events;

namespace EvviVan
{ 
    [Serializable]
    public class Override : IExpandable, IDirtyable
    {
        /// <summary>
        /// Runtime-only state that neither serializer stores, so a freshly read rule starts with
        /// both flags false.
        /// </summary>
        [NonSerialized, XmlIgnore]
        public bool      isApplying;
        [NonSerialized, XmlIgnore]
        public bool      isApplied;

        [XmlAttribute ("override_type")]
        [SerializeField]
        public string     _overrideType = "";
        [XmlAttribute ("execution_time")]
        [SerializeField]
        public string     _executionTime = "on_first_load";
        [XmlAttribute ("combo_with")]
        [SerializeField]
        public string     _comboWith = "";
        [XmlAttribute ("combo_criteria")]
        [SerializeField]
        public string     _comboCriteria = "is_tracked";
        [XmlAttribute ("target_name")]
        [SerializeField]
        public string     _targetName = "";
        [XmlAttribute ("property_name")]
        [SerializeField]
        public string     _propertyName = "";
        [XmlAttribute ("property_value")]
        [SerializeField]
        public string     _propertyValue = "";
        [XmlAttribute ("delay")]
        [SerializeField]
        public float      _delay = 0.0f;
        [XmlAttribute ("one_time")]
        [SerializeField]
        public bool       _oneTime = false;

        [XmlIgnore]
        public string OverrideType
        {
            get { return _overrideType; }
            set
            {
                if (value != _overrideType)
                {
                    _overrideType = value;
                }
            }
        }

        [XmlIgnore]
        public string ExecutionTime
        {
            get { return _executionTime; }
            set
            {
                if (value != _executionTime)
                {
                    _executionTime = value;
                }
            }
        }

        [XmlIgnore]
        public string ComboWith
        {
            get { return _comboWith; }
            set
            {
                if (value != _comboWith)
                {
                    _comboWith = value;
                }
            }
        }

        [XmlIgnore]
        public string ComboCriteria
        {
            get { return _comboCriteria; }
            set
              {
                if (value != _comboCriteria)
                {
                    _comboCriteria = value;
                }
            }
        }

        [XmlIgnore]
        public float Delay
        {
            get { return _delay; }
            set
            {
                // Uses exact float comparison, so any different value, however close, is assigned.
                if (value != _delay)
                {
                    _delay = value;
                }
            }
        }

        [XmlIgnore]
        public bool OneTime
        {
            get { return _oneTime; }
            set
            {
                if (value != _oneTime)
                {
                    _oneTime = value;
                }
            }
        }

        [XmlIgnore]
        public string TargetName
        {
            get { return _targetName; }
            set
            {
                if (value != _targetName)
                {
                    _targetName = value;
                }
            }
        }

        [XmlIgnore]
        public string PropertyName
        {
            get { return _propertyName; }
            set
            {
                if (value != _propertyName)
                {
                    _propertyName = value;
                }
            }
        }

        [XmlIgnore]
        public string PropertyValue
        {
            get { return _propertyValue; }
            set
            {
                if (value != _propertyValue)
                {
                    _propertyValue = value;
                }
            }
        }
    }
}
