// Stand-in for the game's tooltip (RoR2.UI): keeps the title, body and title colour it is given; shows nothing.
using UnityEngine;

namespace RoR2.UI
{
    public class TooltipProvider : MonoBehaviour
    {
        public string titleToken, bodyToken;
        public Color titleColor;
    }
}
