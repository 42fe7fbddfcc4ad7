/*
 * A named AugmentationGroup that TemplateInstance refers to by name; it has a parameterless
 * constructor for XML and one that sets the name.
 */
using System;
using System.Xml.Serialization;
using UnityEngine;

namespace EvviVan
{
    [Serializable]
    public class TemplateDefinition : AugmentationGroup, IRevisable, IDirtyable, ISelectable
    {
        //------------------------------------

        #region Constructors

        public TemplateDefinition()
        {
        }

        public TemplateDefinition(string name)
        {
            Name = name;
        }

        #endregion // Constructors
    }
}
