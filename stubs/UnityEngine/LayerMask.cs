// Stand-in for UnityEngine.LayerMask: a fixed table of the layers the game's scripts name.
using System.Collections.Generic;

namespace UnityEngine
{
    public struct LayerMask
    {
        private static readonly Dictionary<string, int> s_Layers = new Dictionary<string, int>
        {
            { "Default", 0 },
            { "TransparentFX", 1 },
            { "Ignore Raycast", 2 },
            { "Water", 4 },
            { "UI", 5 },
            { "Ball", 8 },
            { "Pin", 9 },
            { "Slingshot", 10 },
            { "SlingshotOff", 11 },
            { "UIPopupMessage", 12 },
            { "UIPopupLoading", 13 },
        };

        // -1 for an unknown name, as in Unity.
        public static int NameToLayer(string layerName)
        {
            int layer;
            return layerName != null && s_Layers.TryGetValue(layerName, out layer) ? layer : -1;
        }
    }
}
