/*
 * Concrete factory that VuforiaRuntimeInitialization installs as
 * BehaviourComponentFactory.Instance before any scene loads. Each Add method attaches the matching
 * concrete Behaviour subclass to the given GameObject with AddComponent and returns it typed as
 * its abstract base. Code that works only against the abstract types therefore receives these
 * concrete components. CreateVuforiaConfiguration supplies the concrete configuration type in the
 * same way.
 */
using UnityEngine;

namespace Vuforia {
    public class VuforiaBehaviourComponentFactory : IBehaviourComponentFactory {
        public MaskOutAbstractBehaviour AddMaskOutBehaviour(GameObject gameObject) {
            return gameObject.AddComponent<MaskOutBehaviour>();
        }

        public VirtualButtonAbstractBehaviour AddVirtualButtonBehaviour(GameObject gameObject) {
            return gameObject.AddComponent<VirtualButtonBehaviour>();
        }

        public TurnOffAbstractBehaviour AddTurnOffBehaviour(GameObject gameObject) {
            return gameObject.AddComponent<TurnOffBehaviour>();
        }

        public ImageTargetAbstractBehaviour AddImageTargetBehaviour(GameObject gameObject) {
            return gameObject.AddComponent<ImageTargetBehaviour>();
        }

        public MultiTargetAbstractBehaviour AddMultiTargetBehaviour(GameObject gameObject) {
            return gameObject.AddComponent<MultiTargetBehaviour>();
        }

        public CylinderTargetAbstractBehaviour AddCylinderTargetBehaviour(GameObject gameObject) {
            return gameObject.AddComponent<CylinderTargetBehaviour>();
        }

        public WordAbstractBehaviour AddWordBehaviour(GameObject gameObject) {
            return gameObject.AddComponent<WordBehaviour>();
        }

        public TextRecoAbstractBehaviour AddTextRecoBehaviour(GameObject gameObject) {
            return gameObject.AddComponent<TextRecoBehaviour>();
        }

        public ObjectTargetAbstractBehaviour AddObjectTargetBehaviour(GameObject gameObject) {
            return gameObject.AddComponent<ObjectTargetBehaviour>();
        }

        public VuMarkAbstractBehaviour AddVuMarkBehaviour(GameObject gameObject) {
            return gameObject.AddComponent<VuMarkBehaviour>();
        }

        /// <summary>
        /// ScriptableObject.CreateInstance is used because Unity ScriptableObjects are created
        /// through it rather than with new; the result is a fresh in-memory instance, not a saved
        /// asset.
        /// </summary>
        public VuforiaAbstractConfiguration CreateVuforiaConfiguration() {
            return ScriptableObject.CreateInstance<VuforiaConfiguration>();
        }
    }
}
