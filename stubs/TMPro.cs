// Stand-in for TextMeshPro's input field (TMPro): only the text that the menu reads and the user types.
using UnityEngine;

namespace TMPro
{
    public class TMP_InputField : MonoBehaviour
    {
        public string text = "";
    }
}
