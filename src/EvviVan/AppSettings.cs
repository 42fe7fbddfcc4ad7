/*
 * Holds app-wide settings serialized as attributes of the settings element. These cover the
 * minimum app version, server and store links, the titles and texts for startup failure, offline,
 * update, support, sample and share prompts, a startup video link, and an augmentation limit.
 * Field initializers supply every default, and XmlSerializer leaves a field at its default when
 * its attribute is absent. Because the class derives from TargetData, it also carries whatever
 * TargetData serializes besides these attributes.
 */
using System;
using System.Xml;
using System.Xml.Serialization;
using UnityEngine;

namespace EvviVan
{
    [Serializable]
    public class AppSettings : TargetData, IRevisable, IDirtyable, ISelectable
    {
        [XmlAttribute("min_version")]
        public string minAppVersion = "1.0";
        [XmlAttribute("server_url")]
        public string serverUrl = "https://XXXXXXXXX.s3.dualstack.us-east-1.amazonaws.com/app/v3";
        [XmlAttribute("app_store_url")]
        public string appStoreUrl = "https://itunes.apple.com/us/app/holotats/idXXXXXXXXX?mt=8";
        [XmlAttribute("play_store_url")]
        public string playStoreUrl = "https://play.google.com/store/apps/details?id=com.example.app.XXXXXXXXX";

        [XmlAttribute("app_text_ios")]
        public string appTextIOS = "Go to the App Store store to get the latest version and leave a good review.";
        [XmlAttribute("app_text_android")]
        public string appTextAndroid = "Go to the Google Play store to get the latest version and leave a good review.";

        [XmlAttribute("startup_failure_title")]
        public string startupFailureTitle = "Something Went Wrong";
        [XmlAttribute("startup_failure_text")]
        public string startupFailureText = "Please check your internet connection and restart the app.";
        [XmlAttribute("no_internet_title")]
        public string noInternetTitle = "Could Not Connect To Server!";
        [XmlAttribute("no_internet_text")]
        public string noInternetText = "Only previously scanned augmentations will be available.";
        [XmlAttribute("new_version_title")]
        public string newVersionTitle = "New Version Available!";
        [XmlAttribute("new_version_text")]
        public string newVersionText = "Get the latest version to get the best experience. App may not work properly without updating.";

        [XmlAttribute("support_title")]
        public string supportTitle = "Get Support";
        /// <summary>
        /// {0} marks where a value goes when the text is passed through string.Format. The same
        /// holds for the sample and share texts below.
        /// </summary>
        [XmlAttribute("support_text")]
        public string supportText = "Learn more at {0}.";
        [XmlAttribute("support_url")]
        public string supportUrl = "http://www.XXXXXXXXX.com";
        
        [XmlAttribute("sample_title")]
        public string sampleTitle = "Download a sample PDF";
        [XmlAttribute("sample_text")]
        public string sampleText = "Print out the sample sheet to use with {0}.";
        [XmlAttribute("sample_url")]
        public string sampleUrl = "sample.pdf";
        [XmlAttribute("share_title")]
        public string shareTitle = "{0}";
        [XmlAttribute("share_text")]
        public string shareText = "@{0}";

        [XmlAttribute("startup_video_url")]
        public string startupVideoUrl = String.Empty;

        /// <summary>
        /// This is parsed as an integer attribute, so a non-numeric value fails the whole
        /// deserialization and LoadFromXML returns null.
        /// </summary>
        [XmlAttribute("max_augmentations")]
        public int maxAugmentations = 4;

        [XmlIgnore]
        public override string Name { get { return "Settings"; } set { } }
    }
}
