using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Bootstrap;
using GK2;
using StringList = System.Collections.Generic.IList<string>;

namespace GK2ShoppingList
{
    // What a mod joins the settings window with: what to show and how to answer
    // questions about its settings.
    sealed class SaMod
    {
        /// <summary>
        /// Guid has to match a loaded plugin's GUID for the Other mods entries to show as
        /// installed.
        /// </summary>
        public string Guid, Version, Nexus, FaqPage, Dir;    // the mod's GUID; its version; its Nexus page; its page in the guides; its folder
        public int Order;                    // position in Other mods
        public Func<string> Name;            // in the mod's own language, right now
        public Func<string> Description;
        public ConfigFile Config;            // the bridge underneath, for values
        public Func<Sprite> Icon;            // null: none
        /// <summary>
        /// Only keys returned here appear; the order given is the order shown.
        /// </summary>
        public Func<string[]> Keys;          // every key for this mod's window, in order
        public Func<string, string> Label, Help, Long;   // each answers in the mod's language; Long: its full help text
        public Func<string, string> Block;   // what a group is called
        public Func<string, string, string> Option;      // what a value is called: key, value
        /// <summary>
        /// The "kind" "choice" entry with "options" asks for a pick list, while "step" gives a
        /// number increment.
        /// </summary>
        public Func<string, Dictionary<string, object>> Control;   // key: choices for a pick list, or a step for a number; null: none
        /// <summary>
        /// Null means there is no master switch.
        /// </summary>
        public string Master;                // the setting that switches the whole mod, if any
        public Action<string> Applied;       // called for a value that changed; null: none
        public Action OpenOwn;               // opens the mod's own window, for mods that have one
    }
}
