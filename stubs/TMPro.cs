// Stand-in for TextMeshPro's 3D text label, which comes with the Unity engine and cannot run here.
using UnityEngine;

namespace TMPro
{
    public class TextMeshPro : MonoBehaviour
    {
        public string text;
        public Color color = Color.white;
    }
}
