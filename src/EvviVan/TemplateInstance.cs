/*
 * Refers to a TemplateDefinition by name. Only the name is kept in XML, while the direct reference
 * and the loading flags exist only at runtime. Name and TemplateName read and write the same
 * field, so renaming through either changes the reference.
 */
using System;
using System.Xml.Serialization;
using UnityEngine;

namespace EvviVan
{
    [Serializable]
    public class TemplateInstance : Overrideable
    {
        /// <summary>
        /// Not serialized, so after reading from XML this is null and only the name remains.
        /// </summary>
        [NonSerialized, XmlIgnore]
        public TemplateDefinition template;
        [NonSerialized, XmlIgnore]
        public bool               isLoaded;
        [NonSerialized, XmlIgnore]
        public bool               isLoading;

        [XmlAttribute("template_name")]
        [SerializeField]
        public string              _templateName;

        //------------------------------------
        #region Data Fields

        [XmlIgnore]
        public string TemplateName
        {
            get { return _templateName; }
            set
            {
                if (value != _templateName)
                {
                    _templateName = value;
                }
            }
        }

        #endregion // Data Fields
        //------------------------------------

        #region Constructors

        public TemplateInstance()
        {
        }

        public TemplateInstance(TemplateDefinition definition)
        {
            // Copies the name once, so a later rename of the definition does not reach this
            // instance; a null definition throws here.
            this._templateName = definition.Name;
            this.template      = definition;
        }

        #endregion // Constructors

        #region INameable Interface

        [XmlIgnore]
        public override string Name 
        { 
            get
            {
                return _templateName;    
            }
            set
            {
                // Unlike the TemplateName setter, this assigns without comparing first.
                _templateName = value;
            }
        }
        #endregion // INameable Interface
     }
}
