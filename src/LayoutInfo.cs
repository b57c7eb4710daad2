/*
 * A plain data holder with public fields: a name, four integer tallies, a string-keyed count map,
 * a list of Need entries and an error text, with no methods.
 */
using System.Collections.Generic;
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using ScenarioProject;
using EasyBuildSystem.Features.Runtime.Buildings.Part;

namespace GK2ShoppingList;

internal sealed class LayoutInfo
{
    public string Name;
    public int Pieces;
    public int Unpriced;
    public int Locked;
    public int Power;
    public readonly Dictionary<string, int> Counts = new Dictionary<string, int>();
    public readonly List<Need> Needs = new List<Need>();
    public string Error;
}
