// Stand-in for the game's lobby mannequins (RoR2.SurvivorMannequins): a slot showing one player's survivor display.
using UnityEngine;

namespace RoR2.SurvivorMannequins
{
    public class SurvivorMannequinSlotController : MonoBehaviour
    {
        public NetworkUser networkUser;
    }
}
