// Stand-in for the game's networked sounds (RoR2.Audio): the server plays a registered sound event on an object for every peer.
using UnityEngine;

namespace RoR2.Audio
{
    public static class EntitySoundManager
    {
        public static uint EmitSoundServer(NetworkSoundEventIndex networkSoundEventIndex, GameObject entity)
        {
            var name = NetworkSoundEventCatalog.GetEventNameFromNetworkIndex(networkSoundEventIndex);
            return name != null ? AkSoundEngine.PostEvent(name, entity) : 0u;
        }
    }
}
