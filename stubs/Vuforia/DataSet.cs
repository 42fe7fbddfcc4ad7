// Stand-in for Vuforia's DataSet (Vuforia SDK): reads the dataset XML (the .dat must sit beside it) and creates one trackable behaviour per target through the registered factory.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using UnityEngine;

namespace Vuforia
{
    public class DataSet
    {
        private readonly List<TrackableBehaviour> mBehaviours = new List<TrackableBehaviour>();
        private readonly List<Trackable> mTrackables = new List<Trackable>();

        public string Path { get; private set; }
        public string Name { get { return Path == null ? "" : System.IO.Path.GetFileNameWithoutExtension(Path); } }
        internal bool IsLoaded { get; private set; }

        internal DataSet() { }

        // Baked dataset: <streamingAssets>/QCAR/<name>.xml.
        public bool Load(string name)
        {
            return LoadXml(System.IO.Path.Combine(Application.streamingAssetsPath, "QCAR", name + ".xml"));
        }

        public bool Load(string path, VuforiaUnity.StorageType storageType)
        {
            switch (storageType)
            {
                case VuforiaUnity.StorageType.STORAGE_APPRESOURCE:
                    return LoadXml(System.IO.Path.Combine(Application.streamingAssetsPath, path));
                case VuforiaUnity.StorageType.STORAGE_APP:
                    return LoadXml(System.IO.Path.Combine(Application.persistentDataPath, path));
                default:
                    return LoadXml(path);
            }
        }

        public IEnumerable<Trackable> GetTrackables() { return mTrackables.ToList(); }

        private bool LoadXml(string xmlPath)
        {
            if (IsLoaded) return Fail(xmlPath, "dataset already loaded");
            if (!File.Exists(xmlPath)) return Fail(xmlPath, "no such file");
            string datPath = System.IO.Path.ChangeExtension(xmlPath, ".dat");
            if (!File.Exists(datPath)) return Fail(xmlPath, "missing " + datPath);
            IBehaviourComponentFactory factory = BehaviourComponentFactory.Instance;
            if (factory == null) return Fail(xmlPath, "no IBehaviourComponentFactory registered");

            List<XElement> targets;
            try
            {
                XDocument doc = XDocument.Load(xmlPath);
                HashSet<string> parts = new HashSet<string>(doc.Descendants()
                    .Where(e => e.Name.LocalName == "Part" && e.Parent != null && e.Parent.Name.LocalName == "MultiTarget")
                    .Select(e => (string)e.Attribute("name")).Where(n => n != null));
                targets = doc.Descendants().Where(e => IsTarget(e.Name.LocalName) && e.Attribute("name") != null
                    && !(e.Name.LocalName == "ImageTarget" && parts.Contains((string)e.Attribute("name")))).ToList();
            }
            catch (Exception e)
            {
                return Fail(xmlPath, e.Message);
            }

            Path = xmlPath;
            foreach (XElement element in targets)
            {
                string kind = element.Name.LocalName;
                string name = (string)element.Attribute("name");
                // A new GameObject is created for every target. The SDK instead binds target
                // behaviours already placed in the scene for this dataset and creates objects only
                // for the remaining targets.
                GameObject go = new GameObject(name);
                TrackableBehaviour behaviour = Create(factory, kind, go);
                DataSetTrackable trackable = new DataSetTrackable(name, kind);
                behaviour.Bind(name, trackable, this);
                float scale = Scale(element);
                if (scale > 0f) go.transform.localScale = new Vector3(scale, scale, scale);
                mTrackables.Add(trackable);
                mBehaviours.Add(behaviour);
                TrackerManager.Instance.GetStateManager().Add(behaviour);
            }
            IsLoaded = true;
            VuforiaHost.Print("dataset loaded " + Name + " (" + targets.Count + " targets)");
            return true;
        }

        internal void DestroyBehaviours()
        {
            foreach (TrackableBehaviour behaviour in mBehaviours)
                if (behaviour != null) UnityEngine.Object.Destroy(behaviour.gameObject);
            mBehaviours.Clear();
        }

        private static bool IsTarget(string kind)
        {
            return kind == "ImageTarget" || kind == "CylinderTarget" || kind == "MultiTarget" || kind == "ObjectTarget" || kind == "VuMark";
        }

        private static TrackableBehaviour Create(IBehaviourComponentFactory factory, string kind, GameObject go)
        {
            switch (kind)
            {
                case "CylinderTarget": return factory.AddCylinderTargetBehaviour(go);
                case "MultiTarget": return factory.AddMultiTargetBehaviour(go);
                case "ObjectTarget": return factory.AddObjectTargetBehaviour(go);
                case "VuMark": return factory.AddVuMarkBehaviour(go);
                default: return factory.AddImageTargetBehaviour(go);
            }
        }

        // Like the SDK, a target's scale is its width (cylinder: side length) on every axis.
        private static float Scale(XElement element)
        {
            string text = (string)element.Attribute("size") ?? (string)element.Attribute("sideLength");
            if (string.IsNullOrEmpty(text)) return 0f;
            float value;
            string first = text.Split(new[] { ' ', ',' }, StringSplitOptions.RemoveEmptyEntries).FirstOrDefault();
            return first != null && float.TryParse(first, NumberStyles.Float, CultureInfo.InvariantCulture, out value) ? value : 0f;
        }

        private static bool Fail(string path, string reason)
        {
            VuforiaHost.Print("dataset load failed " + path + ": " + reason);
            return false;
        }
    }
}
