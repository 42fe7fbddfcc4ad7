// Stand-in for AVPro Video's display components DisplayUGUI (UI graphic) and ApplyToMesh (mesh renderer): plain, they hold the player and surface they show it on.
using UnityEngine;
using UnityEngine.UI;

namespace RenderHeads.Media.AVProVideo
{
    public class DisplayUGUI : MaskableGraphic
    {
        public MediaPlayer _mediaPlayer;
    }

    public class ApplyToMesh : MonoBehaviour
    {
        public MediaPlayer Player;
        public Renderer MeshRenderer;
    }
}
