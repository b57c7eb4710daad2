using System;
using UnityEngine;
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Bootstrap;
using HarmonyLib;
using GK2;
using Object = UnityEngine.Object;

namespace GK2ShoppingList
{
}
