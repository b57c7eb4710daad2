/*
 * Holds the section names under which configuration entries are grouped.
 */
using System.Collections.Generic;
using BepInEx;
using HarmonyLib;
using LazyBearTechnology;
using Newtonsoft.Json;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace GK2ShoppingList
{
    /// <summary>Ordered one-line config sections.</summary>
    internal static class Sec
    {
        /// <summary>
        /// When these names are sorted as text, the leading digits put the numbered sections in
        /// this order; Gamepad and Language carry no number.
        /// </summary>
        public const string Adding = "1 Adding";
        public const string List = "2 List window";
        public const string Orders = "3 Town orders";
        public const string Hud = "4 HUD panel";
        public const string Chests = "5 Chest icons";
        public const string Gamepad = "Gamepad";
        public const string Language = "Language";
    }
}
