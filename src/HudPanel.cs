using UnityEngine;
namespace GK2ShoppingList
{
    internal sealed class HudPanel
    {
        public HudPanel(RectTransform layer) { }
        public void Tick(ShoppingList list, bool shown, bool collapsed) { }
        public void Toast(string text) { Plugin.Log.LogInfo(text); }
        public void Destroy() { }
    }
}
