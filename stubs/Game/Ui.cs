// Stand-in for the game's UI (HUD, windows, widgets with their data) and the player's actions that
// go through it (craft start, building, town building, answers, the inventory key), used because the
// game can't be had here. Each action runs through the method the game itself would call.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using LazyBearTechnology;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public enum HUDMode { Normal, Battle }

public class HUD : MonoBehaviour
{
    internal Canvas canvas;
    internal GameObject rightUpGroup, leftUpGroup;
    public HUDMode Mode { get; internal set; }
}

public static class UIExtensions
{
    public static string FontIcon(string id) => string.IsNullOrEmpty(id) ? "" : "<sprite name=\"" + id + "\">";
    public static void RefreshContentFitter(this RectTransform rt) { }
}

public static class UITooltip
{
    internal static string Text;
    public static void ShowSimpleInfo(Transform target, string text, Vector2 offset) { Text = text; }
    public static void Hide() { Text = null; }
}

public class ImageColors
{
    public Color NormalColor = Color.white;
}

// Pointer over a widget: the game calls its OnOver, and OnOut when the pointer leaves.
public abstract class HoverWidget<TData> : LazyWidget<TData>, IPointerEnterHandler, IPointerExitHandler where TData : class
{
    public void OnPointerEnter(PointerEventData e) { GameSim.PointerEnter(this); }
    public void OnPointerExit(PointerEventData e) { GameSim.PointerExit(this); }
}

public class UIItemCell : MonoBehaviour
{
    public Image Icon;
    internal ImageColors colors = new ImageColors();
    [MethodImpl(MethodImplOptions.NoInlining)] public void OnOver() { }
    [MethodImpl(MethodImplOptions.NoInlining)] public void OnOut() { }
}

public class UICraftPreviewItemCellData
{
    public CraftDef CraftDef;
    public WgoData WgoData;
    public bool IsUnknown, IsTab;
}

public class UICraftPreviewItemCell : LazyWidget<UICraftPreviewItemCellData> { }

// ------------------------------------------------------------------ crafts

public class UIBaseCraftWidgetData
{
    public CraftDef CraftDefinition;
    public WgoData WgoData;
    public List<NeedItemData> GetCurrentNeedItems() => CraftDefinition != null ? CraftDefinition.needItems : null;
}

public class UIBaseCraftWidget : HoverWidget<UIBaseCraftWidgetData>
{
    [MethodImpl(MethodImplOptions.NoInlining)] public void OnOver() { }
    [MethodImpl(MethodImplOptions.NoInlining)] public void OnOut() { }
}

public class UICraftWidget : UIBaseCraftWidget { }

public class UIBaseCraftSelectionWindowData : LazyWidgetDataBase
{
    public CraftDef CraftDefinition;
    public WgoData WgoData;
    public List<NeedItemData> CurrentNeedItems => CraftDefinition != null ? CraftDefinition.needItems : null;
}

public class UIBaseCraftSelectionWindow : LazyWindow<UIBaseCraftSelectionWindowData> { }

public class UICraftWindowData : LazyWidgetDataBase
{
    public WgoData WgoData;
}

// The craft window of a workbench: its recipes, and the start button.
public class UICraftWindow : LazyWindow<UICraftWindowData>
{
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnCraftStartPressed(CraftDef craftDef, int count)
    {
        GameSim.StartCraft(data != null ? data.WgoData : null, craftDef, count);
    }
}

public class CraftInteractionHandler
{
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void FormCraftElementAndStartCraft(WgoData wgo, CraftDef craftDef, int count)
    {
        GameSim.StartCraft(wgo, craftDef, count);
    }
}

public class PanicReductionMachineInteractionHandler
{
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void FormCraftElementAndStartCraft(WgoData wgo, CraftDef craftDef, int count)
    {
        GameSim.StartCraft(wgo, craftDef, count);
    }
}

// ------------------------------------------------------------------ buildings

public class BuildData
{
    public BuildingDef Definition;
    public string WgoId;
    public BuildingDef.BuildingMode BuildingMode => Definition != null ? Definition.buildingMode : BuildingDef.BuildingMode.Pointer;
}

public class UIBuildingWidgetData
{
    public BuildData BuildData;
    public List<NeedItemData> GetCurrentNeedItems() => BuildData != null && BuildData.Definition != null ? BuildData.Definition.needItems : null;
}

public class UIBuildingWidget : HoverWidget<UIBuildingWidgetData>
{
    [MethodImpl(MethodImplOptions.NoInlining)] public void OnOver() { }
    [MethodImpl(MethodImplOptions.NoInlining)] public void OnOut() { }
}

public class UIBuildingWindowData : LazyWidgetDataBase { }

// The building window: the buildings to pick, and the fight buttons of a fight's preparation.
public class UIBuildingWindow : LazyWindow<UIBuildingWindowData>
{
    internal GameObject fightButtonsContainer;
    internal Action<BuildData> onBuildPressed;

    internal void Press(BuildData b) { onBuildPressed?.Invoke(b); }
}

public class BuildPointerObject
{
    public BuildData BuildData;
}

// What the player is about to place, and the click that places it.
public class BuildPointer
{
    public static BuildPointer Instance { get; } = new BuildPointer();
    public object PointerObject;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool TryBuildActionInput()
    {
        var obj = PointerObject as BuildPointerObject;
        if (obj == null || obj.BuildData == null) return false;
        PointerObject = null;
        return GameSim.Place(obj.BuildData);
    }
}

public class BuildManager
{
    public static BuildManager Instance { get; } = new BuildManager();

    // Opens the building window; a script building is placed from its press, any other goes to
    // the build pointer.
    public UIBuildingWindow OpenBuildingWindow()
    {
        var window = GameSim.Window<UIBuildingWindow>();
        GameSim.CloseOtherWindow(window);
        int presses = 0;

        [MethodImpl(MethodImplOptions.NoInlining)]
        void OnBuildPressed(BuildData buildData)
        {
            presses++;
            window.Close();
            if (buildData.BuildingMode == BuildingDef.BuildingMode.Script) GameSim.Place(buildData);
            else BuildPointer.Instance.PointerObject = new BuildPointerObject { BuildData = buildData };
        }

        window.onBuildPressed = OnBuildPressed;
        window.Open(new UIBuildingWindowData());
        return window;
    }
}

// ------------------------------------------------------------------ town buildings

public class CraftItemCellData
{
    public NeedItemData currentItem;
}

public class UITownBuildingWidgetData
{
    public TownBuildingDef TownBuildingDef;
    public List<CraftItemCellData> CraftItemCellsData = new List<CraftItemCellData>();
    public string Name => TownBuildingDef != null ? TownBuildingDef.GetHeader() : null;
}

public class UITownBuildingWidget : HoverWidget<UITownBuildingWidgetData>
{
    [MethodImpl(MethodImplOptions.NoInlining)] public void OnOver() { }
    [MethodImpl(MethodImplOptions.NoInlining)] public void OnOut() { }
}

public class UITownBuildingWindowData : LazyWidgetDataBase { }

public class UITownBuildingWindow : LazyWindow<UITownBuildingWindowData>
{
    // The build button: the needs leave the backpack and the building starts.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnBuildPressed(TownBuildingDef buildData)
    {
        GameSim.StartTown(buildData);
    }
}

// ------------------------------------------------------------------ links and quests

public class LinkedEntityWidgetData
{
    public CraftDef CraftDef;
    public BuildingDef BuildingDef;
    public TownBuildingDef TownBuildingDef;
}

// A link to a craft, building or town building, as the HUD's quest tracker shows them.
public class LinkedEntityWidget : HoverWidget<LinkedEntityWidgetData>
{
    [MethodImpl(MethodImplOptions.NoInlining)] public void OnOver() { }
    [MethodImpl(MethodImplOptions.NoInlining)] public void OnOut() { }
}

public class QuestTreeElementWidgetData
{
    public QuestData questData;
}

// A node of the quest tree; the pointer or the pad selects it.
public class QuestTreeElementWidget : HoverWidget<QuestTreeElementWidgetData>
{
    [MethodImpl(MethodImplOptions.NoInlining)] public void OnSelect() { }
    [MethodImpl(MethodImplOptions.NoInlining)] public void OnDeselect() { }
}

public class UIQuestTreeWindowData : LazyWidgetDataBase { }
public class UIQuestTreeWindow : LazyWindow<UIQuestTreeWindowData> { }

public class UIQuestInfoWindowData : LazyWidgetDataBase
{
    public QuestData QuestData;
}

public class UIQuestInfoWindow : LazyWindow<UIQuestInfoWindowData> { }

public class QuestInfoElement : MonoBehaviour
{
    public QuestData QuestData { get; internal set; }
}

// ------------------------------------------------------------------ dialogue

public class UIMultiAnswerOption : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    internal AnswerVisualData visualData;
    [MethodImpl(MethodImplOptions.NoInlining)] public void OnItemOver() { }
    [MethodImpl(MethodImplOptions.NoInlining)] public void OnItemOut() { }
    public void OnPointerEnter(PointerEventData e) { OnItemOver(); }
    public void OnPointerExit(PointerEventData e) { OnItemOut(); }
}

public class UIMultiAnswer : MonoBehaviour
{
    // The player picks an answer: its cost leaves the backpack.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnAnswerSelect(string answerId)
    {
        GameSim.PayAnswer(answerId);
    }
}

public class UIDialogWindowData : LazyWidgetDataBase { }
public class UIDialogWindow : LazyWindow<UIDialogWindowData> { }

// ------------------------------------------------------------------ chests

public class InventoryWidgetDataBase
{
    public Inventory Inventory;
}

public class BagInventoryWidgetData : InventoryWidgetDataBase { }

public class MultiInventoryWidgetData
{
    public List<InventoryWidgetDataBase> inventoriesData = new List<InventoryWidgetDataBase>();
}

public class UIBaseChestWindowData : LazyWidgetDataBase
{
    public WgoData Chest;
    public MultiInventoryWidgetData FirstMultiInventoryData = new MultiInventoryWidgetData();
    public MultiInventoryWidgetData SecondMultiInventoryData = new MultiInventoryWidgetData();
}

public class InventoryHeaderWidget : MonoBehaviour
{
    public LazyButton MoveAllSimilarItemsToBagBtn;
}

public class InventoryWidget : MonoBehaviour
{
    public InventoryHeaderWidget InventoryHeaderWidget;
    internal InventoryWidgetDataBase data;
}

public class MultiInventoryWidget : MonoBehaviour
{
    public List<InventoryWidget> DrawnInventories = new List<InventoryWidget>();
}

// The chest window: the backpack on the left, the storage side on the right.
public class UIChestWindow : LazyWindow<UIBaseChestWindowData>
{
    internal MultiInventoryWidget leftMultiInventoryWidget;
    internal MultiInventoryWidget rightMultiInventoryWidget;
}

// ------------------------------------------------------------------ menus

public class UIGamePauseWindowData : LazyWidgetDataBase { }

public class UIGamePauseWindow : LazyWindow<UIGamePauseWindowData>
{
    internal LazyButton settingsBtn;
}

public class CharacterWindowData : LazyWidgetDataBase { }
public class CharacterWindow : LazyWindow<CharacterWindowData> { }

public class PlayerInputHandler
{
    public static PlayerInputHandler Instance { get; } = new PlayerInputHandler();

    // The inventory key: the character window opens, or closes when it is on top.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OpenCharacterWindow()
    {
        var w = GameSim.Window<CharacterWindow>();
        if (w.IsShown) w.Close();
        else w.Open(new CharacterWindowData());
    }
}
