/*
 * Describes a two-button prompt that can be read from XML. It holds a title, a description and
 * button labels, and for each answer a message name and an argument string. It also has optional
 * callbacks that are never serialized. One constructor takes callbacks and sets the message and
 * argument strings to empty; the other takes strings only and leaves the callbacks null.
 */
using System;
using System.Xml.Serialization;
using UnityEngine;
using UnityEngine.Events;

namespace EvviVan
{
    [Serializable]
    public class Message : ICloneable
    {
        [XmlAttribute("title")]
        public string title;
        [XmlAttribute("description")]
        public string description;
        [XmlAttribute("yes_text")]
        public string yesText;
        [XmlAttribute("no_text")]
        public string noText;

        [XmlAttribute("yes_message")]
        public string yesMessage;
        [XmlAttribute("no_message")]
        public string noMessage;
        [XmlAttribute("yes_argument")]
        public string yesArgument;
        [XmlAttribute("no_argument")]
        public string noArgument;

        [NonSerialized, XmlIgnore]
        public UnityAction yesAction;
        [NonSerialized, XmlIgnore]
        public UnityAction noAction;

        public Message()
        {
        }

        /// <summary>
        /// Message and argument strings are set to empty rather than null, so two prompts built
        /// this way compare equal on those fields.
        /// </summary>
        public Message(string title = null, string description = null,
            string yesText = null, string noText = null,
            UnityAction yesAction = null, UnityAction noAction = null)
        {
            this.title = title;
            this.description = description;
            this.yesText = yesText;
            this.noText = noText;
            this.yesMessage = string.Empty;
            this.noMessage = string.Empty;
            this.yesArgument = string.Empty;
            this.noArgument = string.Empty;
            this.yesAction = yesAction;
            this.noAction = noAction;
        }

        /// <summary>
        /// Unlike the callback constructor, unspecified message and argument strings stay null
        /// here, and IsIdenticalTo treats null and empty as different.
        /// </summary>
        public Message(string title = null, string description = null,
            string yesText = null, string noText = null,
            string yesMessage = null, string noMessage = null,
            string yesArgument = null, string noArgument = null)
        {
            this.title = title;
            this.description = description;
            this.yesText = yesText;
            this.noText = noText;
            this.yesMessage = yesMessage;
            this.noMessage = noMessage;
            this.yesArgument = yesArgument;
            this.noArgument = noArgument;
            this.yesAction = null;
            this.noAction = null;
        }

        public bool IsValid
        {
            get 
            {
                // A prompt needs a non-empty title or description; button texts alone do not make
                // it valid.
                return !string.IsNullOrEmpty(title) || !string.IsNullOrEmpty (description);
            }
        }

        public object Clone()
        {
            // Shallow copy: the strings and both callback delegates are shared with the original.
            return this.MemberwiseClone();
        }

        public bool IsMatchedTo(Message other)
        {
            // Matching is defined as full identity through IsIdenticalTo.
            return IsIdenticalTo (other);
        }

        public bool IsIdenticalTo(Message other)
        {
            // Compares every field, including the two callbacks by delegate equality, so prompts
            // with equal text but different callbacks are not identical; a null argument gives
            // false.
            return other != null &&
                other.title == this.title &&
                other.description == this.description &&
                other.yesText == this.yesText &&
                other.noText == this.noText &&
                other.yesMessage == this.yesMessage &&
                other.noMessage == this.noMessage &&
                other.yesArgument == this.yesArgument &&
                other.noArgument == this.noArgument &&
                other.yesAction == this.yesAction &&
                other.noAction == this.noAction;
        }
    }
}
