// Stand-in for the game's core library (LazyBearTechnology: texts, sprites, input, widgets and the
// window stack), used because the game can't be had here.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace LazyBearTechnology
{
    // The game's texts: one table per language, the current language chosen by GameSim.Lang.
    public static class LLBase
    {
        internal static readonly Dictionary<string, Dictionary<string, string>> Tables = new Dictionary<string, Dictionary<string, string>>();
        public static string CurrentLang { get; internal set; } = "en";
        public static bool IsCurrentLangLoaded => Tables.ContainsKey(CurrentLang ?? "");

        static Dictionary<string, string> Table(string lang)
        {
            Dictionary<string, string> t;
            return lang != null && Tables.TryGetValue(lang, out t) ? t : null;
        }

        // A key missing in the current language falls back to English.
        public static bool HasL(string key)
        {
            if (string.IsNullOrEmpty(key)) return false;
            var t = Table(CurrentLang); var en = Table("en");
            return (t != null && t.ContainsKey(key)) || (en != null && en.ContainsKey(key));
        }

        public static string L(string key)
        {
            if (string.IsNullOrEmpty(key)) return key;
            string s;
            var t = Table(CurrentLang); var en = Table("en");
            if (t != null && t.TryGetValue(key, out s)) return s;
            if (en != null && en.TryGetValue(key, out s)) return s;
            return key;
        }
    }

    public class LazySingletonSO<T> where T : class, new()
    {
        static T _instance;
        public static T Instance => _instance ?? (_instance = new T());
    }

    // The game's sprite atlas: every icon named in game.json and the UI pieces the game draws with.
    public class EasySpritesCollection
    {
        readonly Dictionary<string, Sprite> _sprites = new Dictionary<string, Sprite>();
        internal static readonly HashSet<string> Names = new HashSet<string>();

        public bool HasSprite(string name) => !string.IsNullOrEmpty(name) && Names.Contains(name);

        public Sprite GetSprite(string name, string fallback = null)
        {
            if (!HasSprite(name)) return string.IsNullOrEmpty(fallback) || fallback == name ? null : GetSprite(fallback);
            Sprite s;
            if (!_sprites.TryGetValue(name, out s) || s == null) _sprites[name] = s = Make(name);
            return s;
        }

        internal static Sprite Make(string name)
        {
            var s = Sprite.Create(new Texture2D(32, 32), new Rect(0, 0, 32, 32), new Vector2(0.5f, 0.5f));
            s.name = name;
            return s;
        }
    }

    // The font of a text style in each language.
    public class LazyFontData
    {
        internal readonly Dictionary<string, TMP_FontAsset> Fonts = new Dictionary<string, TMP_FontAsset>();

        public TMP_FontAsset GetFontAssetFor(string lang, bool fallbackToDefault, bool logMissing)
        {
            TMP_FontAsset f;
            if (lang != null && Fonts.TryGetValue(lang, out f)) return f;
            return Fonts.TryGetValue("en", out f) ? f : null;
        }
    }

    public class TextStyle : ScriptableObject
    {
        public LazyFontData Font;
    }

    public class LocalizedLabel : MonoBehaviour
    {
        public string key;
        public bool IgnoreLocalize;
    }

    // ------------------------------------------------------------------ input

    // The game's enumeration classes: named static instances of their own type.
    public abstract class Enumeration
    {
        public int Id { get; }
        public string Name { get; }
        protected Enumeration(int id, string name) { Id = id; Name = name; }
        public override string ToString() => Name;

        public static T GetByStaticFieldName<T>(string name) where T : Enumeration
        {
            var f = typeof(T).GetField(name ?? "", BindingFlags.Public | BindingFlags.Static);
            return f != null ? f.GetValue(null) as T : null;
        }
    }

    public sealed class GameKey : Enumeration
    {
        GameKey(int id, string name) : base(id, name) { }

        public static readonly GameKey None = new GameKey(0, "None");
        public static readonly GameKey Back = new GameKey(1, "Back");
        public static readonly GameKey Select = new GameKey(2, "Select");
        public static readonly GameKey Left = new GameKey(3, "Left");
        public static readonly GameKey Right = new GameKey(4, "Right");
        public static readonly GameKey Up = new GameKey(5, "Up");
        public static readonly GameKey Down = new GameKey(6, "Down");
        public static readonly GameKey DpadLeft = new GameKey(7, "DpadLeft");
        public static readonly GameKey DpadRight = new GameKey(8, "DpadRight");
        public static readonly GameKey DpadUp = new GameKey(9, "DpadUp");
        public static readonly GameKey DpadDown = new GameKey(10, "DpadDown");
        public static readonly GameKey InGameMenu = new GameKey(11, "InGameMenu");
        public static readonly GameKey Inventory = new GameKey(12, "Inventory");
        public static readonly GameKey Interact = new GameKey(13, "Interact");
        public static readonly GameKey LeftTrigger = new GameKey(14, "LeftTrigger");
        public static readonly GameKey RightTrigger = new GameKey(15, "RightTrigger");
        public static readonly GameKey LeftBumper = new GameKey(16, "LeftBumper");
        public static readonly GameKey RightBumper = new GameKey(17, "RightBumper");
        public static readonly GameKey LeftStick = new GameKey(18, "LeftStick");
        public static readonly GameKey RightStick = new GameKey(19, "RightStick");
        public static readonly GameKey PrevTab = new GameKey(20, "PrevTab");
        public static readonly GameKey NextTab = new GameKey(21, "NextTab");
        public static readonly GameKey PrevSubTab = new GameKey(22, "PrevSubTab");
        public static readonly GameKey NextSubTab = new GameKey(23, "NextSubTab");

        internal static GameKey Parse(string name) => GetByStaticFieldName<GameKey>(name);
    }

    public enum GameKeyIconType { Default, Small }

    public static class ControllerIconLibrary
    {
        // The glyph of a pad button, as the game writes it into its texts.
        public static string GetIconId(GameKey key, GameKeyIconType type, bool keyboard)
            => (object)key == null || key == GameKey.None ? null : "[" + key.Name + "]";
    }

    // The game's input: GameSim queues pad buttons, Update turns them into this frame's
    // pressed and held keys, then the window stack hands them to the top window.
    public class LazyInput
    {
        static LazyInput instance;
        List<GameKey> pressedKeys = new List<GameKey>();
        List<GameKey> holdedKeys = new List<GameKey>();
        Vector2 direction;

        static readonly List<GameKey> _queuedDown = new List<GameKey>();
        static readonly List<GameKey> _queuedHeld = new List<GameKey>();
        static readonly HashSet<GameKey> _waitRelease = new HashSet<GameKey>();
        static bool _gamepad;
        internal static bool InputActive = true;

        internal static LazyInput Instance => instance ?? (instance = new LazyInput());

        [MethodImpl(MethodImplOptions.NoInlining)]
        void Update()
        {
            pressedKeys.Clear();
            holdedKeys.Clear();
            holdedKeys.AddRange(_queuedHeld);
            pressedKeys.AddRange(_queuedDown);
            _queuedDown.Clear();
            // The keyboard's back and inventory keys are the game's keys too.
            if (Input.GetKeyDown(KeyCode.Escape)) { pressedKeys.Add(GameKey.Back); _gamepad = false; }
            if (Input.GetKeyDown(KeyCode.Tab)) { pressedKeys.Add(GameKey.Inventory); _gamepad = false; }
            _waitRelease.RemoveWhere(k => !holdedKeys.Contains(k));
            direction = Vector2.zero;
            if (holdedKeys.Contains(GameKey.Left)) direction.x = -1;
            if (holdedKeys.Contains(GameKey.Right)) direction.x = 1;
            if (holdedKeys.Contains(GameKey.Up)) direction.y = 1;
            if (holdedKeys.Contains(GameKey.Down)) direction.y = -1;
        }

        // One frame of the game's input: read the pad, then the top window answers what is left.
        internal static void Frame()
        {
            var input = Instance;
            input.Update();
            LazyWindowsStackController.Dispatch(new List<GameKey>(input.pressedKeys));
        }

        internal static void Queue(List<GameKey> held, GameKey pressed)
        {
            _gamepad = true;
            _queuedHeld.Clear();
            _queuedHeld.AddRange(held);
            if ((object)pressed != null) _queuedDown.Add(pressed);
        }

        internal static void ReleaseAll() { _queuedHeld.Clear(); _queuedDown.Clear(); }
        internal static void UseMouse() { _gamepad = false; }
        internal static void UsePad() { _gamepad = true; }

        public static bool IsGamepadActive => _gamepad;
        public static bool IsInputActive() => InputActive;
        public static bool GetKeyDown(GameKey key) => Instance.pressedKeys.Contains(key) && !_waitRelease.Contains(key);
        public static bool GetKey(GameKey key) => Instance.holdedKeys.Contains(key) && !_waitRelease.Contains(key);
        public static void ClearKeyDown(GameKey key) { Instance.pressedKeys.Remove(key); }
        public static void ClearKey(GameKey key) { Instance.holdedKeys.Remove(key); }
        public static void WaitForRelease(GameKey key) { if ((object)key != null) _waitRelease.Add(key); }
        public static Vector2 GetDirection() => Instance.direction;
    }

    // ---------------------------------------------------------------- widgets

    public class LazyWidgetDataBase { }

    public abstract class LazyWidgetBase : MonoBehaviour
    {
        public bool isModalWindow;
        bool _inited;

        public bool IsShown { get; protected set; }
        internal bool VisibleInStack { get; private set; }

        public void Init()
        {
            if (_inited) return;
            _inited = true;
            SubscribePermanentEvents();
        }

        protected virtual void SubscribePermanentEvents() { }
        protected virtual void OnBecameVisibleInStack() { VisibleInStack = true; }
        protected virtual void OnBecameHiddenInStack() { VisibleInStack = false; }
        protected virtual void PrintTips() { }
        protected virtual void TestDraw() { }

        // The keys the window answers while it is on top; Back closes it.
        protected virtual Dictionary<GameKey, Func<bool>> GetGameKeyDelegates()
            => new Dictionary<GameKey, Func<bool>> { { GameKey.Back, OnPressedBack } };

        internal Dictionary<GameKey, Func<bool>> KeyDelegates() => GetGameKeyDelegates();

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected virtual bool OnPressedBack()
        {
            Close();
            return true;
        }

        internal void Show()
        {
            Init();
            IsShown = true;
            gameObject.SetActive(true);
            LazyWindowsStackController.Push(this);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual void Close()
        {
            if (IsShown) CloseWithoutCallback();
        }

        public void CloseWithoutCallback()
        {
            IsShown = false;
            LazyWindowsStackController.Pop(this);
            if (this != null) gameObject.SetActive(false);
        }
    }

    // A widget or window drawing one piece of the game's data.
    public abstract class LazyWidget<TData> : LazyWidgetBase where TData : class
    {
        protected TData data;
        public TData WidgetData => data;
        internal void Bind(TData d) { data = d; }
    }

    public abstract class LazyWindow<TData> : LazyWidget<TData> where TData : LazyWidgetDataBase
    {
        public void Open(TData windowData)
        {
            if (windowData != null) data = windowData;
            Show();
        }
    }

    // The stack of open windows; the last one is on top and gets the keys.
    public static class LazyWindowsStackController
    {
        static readonly List<LazyWidgetBase> _stack = new List<LazyWidgetBase>();

        public static event Action<LazyWidgetBase> OnWindowOpened;
        public static event Action<LazyWidgetBase> OnWindowBecameVisibleInStack;
        public static event Action<LazyWidgetBase> OnWindowBecameHiddenInStack;

        public static LazyWidgetBase ActiveWindow
        {
            get
            {
                _stack.RemoveAll(w => w == null);
                return _stack.Count > 0 ? _stack[_stack.Count - 1] : null;
            }
        }

        internal static List<LazyWidgetBase> Windows { get { _stack.RemoveAll(w => w == null); return new List<LazyWidgetBase>(_stack); } }

        internal static void Push(LazyWidgetBase w)
        {
            var prev = ActiveWindow;
            _stack.Remove(w);
            _stack.Add(w);
            if (prev != null && prev != w) OnWindowBecameHiddenInStack?.Invoke(prev);
            OnWindowOpened?.Invoke(w);
            OnWindowBecameVisibleInStack?.Invoke(w);
        }

        internal static void Pop(LazyWidgetBase w)
        {
            bool top = ActiveWindow == w;
            if (!_stack.Remove(w)) return;
            var now = ActiveWindow;
            if (top && now != null) OnWindowBecameVisibleInStack?.Invoke(now);
        }

        internal static void Clear() { _stack.Clear(); }

        // Back on the top window, through its key table as the game's back key does it.
        internal static bool Back()
        {
            var top = ActiveWindow;
            if (top == null) return false;
            Func<bool> f;
            var keys = top.KeyDelegates();
            if (keys != null && keys.TryGetValue(GameKey.Back, out f) && f != null) return f();
            return false;
        }

        // Each key goes to the top window; one it does not answer goes to the game: back opens the
        // pause menu, the inventory key the character window.
        internal static void Dispatch(List<GameKey> pressed)
        {
            foreach (var k in pressed)
            {
                var top = ActiveWindow;
                Func<bool> f;
                var keys = top != null ? top.KeyDelegates() : null;
                if (keys != null && keys.TryGetValue(k, out f) && f != null) f();
                else if (top == null && (k == GameKey.Back || k == GameKey.InGameMenu)) GameSim.OpenPause();
                else if (k == GameKey.Inventory) PlayerInputHandler.Instance.OpenCharacterWindow();
            }
        }
    }

    public static class LazyUI
    {
        public static T GetWindow<T>() where T : LazyWidgetBase
        {
            var all = Resources.FindObjectsOfTypeAll<T>();
            return all.Length > 0 ? all[0] : null;
        }
    }

    // ---------------------------------------------------------------- buttons

    public class LazyButton : Button
    {
        public UnityEvent onEnter = new UnityEvent();
        public UnityEvent onExit = new UnityEvent();
        public UnityEvent onNotInteractableEnter = new UnityEvent();
        public UnityEvent onNotInteractableExit = new UnityEvent();
        public string onEnterSound = "ui_hover";
        public string onNotInteractableEnterSound = "ui_hover_locked";
        public string LazyUIElementId;

        // The pointer over the button: its enter and exit events (the locked ones while not interactable).
        public override void OnPointerEnter(UnityEngine.EventSystems.PointerEventData e)
        {
            base.OnPointerEnter(e);
            (interactable ? onEnter : onNotInteractableEnter).Invoke();
        }

        public override void OnPointerExit(UnityEngine.EventSystems.PointerEventData e)
        {
            base.OnPointerExit(e);
            (interactable ? onExit : onNotInteractableExit).Invoke();
        }

        public void SetCallbacksIntoGamepadNavigationItem()
        {
            var nav = GetComponent<GamepadNavigationItem>();
            if (nav != null) nav.onSelect = () => onClick.Invoke();
        }
    }

    public static class LazyUIElementManager
    {
        static readonly Dictionary<string, LazyButton> _elements = new Dictionary<string, LazyButton>();

        public static bool TryRegisterElement(LazyButton b)
        {
            if (b == null || string.IsNullOrEmpty(b.LazyUIElementId) || _elements.ContainsKey(b.LazyUIElementId)) return false;
            _elements[b.LazyUIElementId] = b;
            return true;
        }

        public static bool TryUnregisterElement(LazyButton b)
        {
            LazyButton had;
            if (b == null || string.IsNullOrEmpty(b.LazyUIElementId) || !_elements.TryGetValue(b.LazyUIElementId, out had) || !ReferenceEquals(had, b)) return false;
            return _elements.Remove(b.LazyUIElementId);
        }
    }

    // ---------------------------------------------------------------- gamepad focus

    public class GamepadNavigationItem : MonoBehaviour
    {
        public Action onSelect;
        public bool IsFocused { get; internal set; }
    }

    public class GamepadNavigationController : MonoBehaviour
    {
        public void ReinitItems(bool focusFirst, GamepadNavigationItem focus, Action done)
        {
            var items = GetComponentsInChildren<GamepadNavigationItem>(false);
            foreach (var i in items) i.IsFocused = false;
            var pick = focus != null ? focus : (focusFirst && items.Length > 0 ? items[0] : null);
            if (pick != null) pick.IsFocused = true;
            done?.Invoke();
        }
    }
}
