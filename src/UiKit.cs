/*
 * Builds the mod's Unity UI from code, reusing the game's own sprites, TextMeshPro fonts and icon
 * material, and offers helpers that create rects, images, texts, buttons, rows, a scroll list and
 * a framed panel. Spr, Font, LangFont and IconMaterial scan Resources.FindObjectsOfTypeAll on
 * their first call and serve later calls from static caches. Reset drops those caches so the next
 * call scans again, but the drawn shapes and star cutouts are kept. The builders read the caches
 * when they run: Text uses Font, Img uses Spr, and Icon and SetIcon use IconMaterial. Stretch,
 * Place and Body return a RectTransform so calls can be nested.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using HarmonyLib;
using LazyBearTechnology;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace GK2ShoppingList;

internal static class UiKit
{
    // game sprites : 9-slicés dans l'atlas, on les charge tels quels
    public const string SprFrame = "comm-frame_1-border";
    public const string SprBack = "comm-frame_bg_2";
    public const string SprHeader = "craft_window-header_1";
    public const string SprPlate = "craft_window-craft_plate";
    public const string SprCell = "comm-craft_item_cell";
    public const string SprValueCell = "craft_window-header_1-value_cell";
    public const string SprCloseBg = "comm-btn-close_bg";
    public const string SprClose = "comm-btn_close-active";
    public const string SprSplitter = "comm-header_frame_splitter_2";
    public const string SprFade = "comm-content_fade_1";
    public const string SprSelection = "selection";

    /// <summary>
    /// Text uses TextName as its default color; TextHeader colors the glyphs of SmallButton and the
    /// Panel title.
    /// </summary>
    public static readonly Color TextName = new(0.878f, 0.667f, 0.424f, 1f); // #e0aa6c
    public static readonly Color TextHeader = Color.white;
    public static readonly Color TextDim = new(0.55f, 0.5f, 0.45f, 1f);
    public static readonly Color CountOk = new(1f, 0.765f, 0f, 1f); // #ffc300
    public static readonly Color CountLow = new(0.95f, 0.36f, 0.29f, 1f);
    public static readonly Color Tips = new(0.851f, 0.702f, 0.475f, 1f); // #d9b379
    public static readonly Color Gold = new(0.957f, 0.784f, 0.408f, 1f); // #f4c868

    /// <summary>
    /// Null until Spr first runs; after that it holds only the names listed in Spr's wanted set.
    /// </summary>
    private static Dictionary<string, Sprite>? _sprites;
    /// <summary>
    /// Drawn shapes, keyed by shape name; Reset leaves them in place.
    /// </summary>
    private static readonly Dictionary<string, Sprite> _shapes = new();
    private static Dictionary<string, TMP_FontAsset>? _fonts;
    private static Material? _iconMaterial;
    /// <summary>
    /// Tells apart "not searched yet" from "searched and found nothing", so a failed search is not
    /// repeated on every icon until Reset.
    /// </summary>
    private static bool _iconMaterialSearched;

    // les polices des TextStyle du jeu, indexées par le nom de leur police anglaise
    private static Dictionary<string, LazyFontData>? _gameFonts;
    /// <summary>
    /// Keyed "fontName|lang"; null values are cached too, so a font with no language version is not
    /// looked up again.
    /// </summary>
    private static readonly Dictionary<string, TMP_FontAsset?> _langFonts = new();

    /// <summary>
    /// Must run when the game's loaded assets may have changed; the next Spr, Font or IconMaterial
    /// call then rescans.
    /// </summary>
    public static void Reset()
    {
        _sprites = null;
        _fonts = null;
        _iconMaterial = null;
        _iconMaterialSearched = false;
        _gameFonts = null;
        _langFonts.Clear();
    }

    public static Sprite? Spr(string? name)
    {
        // Null or empty names return before any scan happens.
        if (string.IsNullOrEmpty(name)) return null;
        if (_sprites is null)
        {
            _sprites = new();
            var wanted = new HashSet<string>
            {
                SprFrame, SprBack, SprHeader, SprPlate, SprCell, SprValueCell,
                SprCloseBg, SprClose, SprSplitter, SprFade, SprSelection
            };
            // The first loaded sprite with each wanted name wins; names outside the wanted set are
            // never cached, so Spr returns null for them even when they are loaded.
            foreach (var sp in Resources.FindObjectsOfTypeAll<Sprite>())
                if (sp != null && wanted.Contains(sp.name) && !_sprites.ContainsKey(sp.name))
                    _sprites[sp.name] = sp;
            // atlas chargés à la demande, on ne vide pas le cache tout de suite
            foreach (var w in wanted)
                if (!_sprites.ContainsKey(w))
                    Plugin.Log.LogWarning($"UI sprite not found: {w}");
        }
        return _sprites.TryGetValue(name, out var s) ? s : null;
    }

    /// <summary>
    /// A small white shape drawn once and kept: an arrow ("left", "right", "up", "down") or a
    /// "diamond", tinted by the Image that shows it.
    /// </summary>
    public static Sprite Shape(string name)
    {
        // A destroyed Unity sprite compares equal to null, so it is drawn again instead of being
        // returned.
        if (_shapes.TryGetValue(name, out var cached) && cached != null) return cached;
        const int n = 16;
        var tex = new Texture2D(n, n, TextureFormat.RGBA32, false);
        for (int y = 0; y < n; y++)
            for (int x = 0; x < n; x++)
            {
                // Distances from the middle, in 0..1; an arrow is a triangle pointing its way.
                float u = (x + 0.5f) / n * 2f - 1f, v = (y + 0.5f) / n * 2f - 1f;
                bool inside = name switch
                {
                    "left" => Mathf.Abs(v) <= (u + 1f) / 2f,
                    "right" => Mathf.Abs(v) <= (1f - u) / 2f,
                    "up" => Mathf.Abs(u) <= (1f - v) / 2f,
                    "down" => Mathf.Abs(u) <= (v + 1f) / 2f,
                    _ => Mathf.Abs(u) + Mathf.Abs(v) <= 1f,
                };
                // Outside pixels are white with zero alpha, so the Image tint only colors the
                // shape itself.
                tex.SetPixel(x, y, inside ? Color.white : new Color(1f, 1f, 1f, 0f));
            }
        tex.Apply();
        // The pivot is the centre, at 100 pixels per unit.
        var sp = Sprite.Create(tex, new Rect(0, 0, n, n), new Vector2(0.5f, 0.5f), 100f);
        sp.name = "shape_" + name;
        _shapes[name] = sp;
        return sp;
    }

    /// <summary>
    /// La police de la langue en cours pour une police du jeu, trouvée via les
    /// TextStyle et mise en cache par police et par langue.
    /// </summary>
    private static TMP_FontAsset? LangFont(string name)
    {
        string? lang = null;
        // Errors while reading the language are ignored; a null or empty language makes Font fall
        // back to the fonts found by name.
        try { lang = LLBase.CurrentLang; } catch { }
        if (string.IsNullOrEmpty(lang)) return null;
        var key = name + "|" + lang;
        // Cached misses return null as well, so they are only retried after Reset.
        if (_langFonts.TryGetValue(key, out var hit)) return hit;
        hit = null;
        try
        {
            if (_gameFonts is null)
            {
                _gameFonts = new();
                // Maps the name of each style's English font asset to the style's lazy font data;
                // when styles share a font, the first one seen wins.
                foreach (var style in Resources.FindObjectsOfTypeAll<TextStyle>())
                {
                    if (style == null) continue;
                    var lazy = style.Font;
                    if (lazy == null) continue;
                    TMP_FontAsset? def = null;
                    try { def = lazy.GetFontAssetFor("en", false, false); } catch { }
                    if (def != null && !_gameFonts.ContainsKey(def.name))
                        _gameFonts[def.name] = lazy;
                }
            }
            // Only a name that matches an English font asset gets a language version; any other
            // name leaves the hit null.
            if (_gameFonts.TryGetValue(name, out var data))
                hit = data.GetFontAssetFor(lang!, false, true);
        }
        catch (Exception e)
        {
            Plugin.Log.LogWarning($"Language font: {e.Message}");
        }
        // A failed lookup is stored as null, like a plain miss.
        _langFonts[key] = hit;
        return hit;
    }

    /// <summary>
    /// Returns the current language's version of the font first. Otherwise it returns the loaded
    /// font asset with exactly this name. Otherwise it returns whichever font the dictionary yields
    /// first, and it returns null only when no TMP font is loaded at all.
    /// </summary>
    public static TMP_FontAsset? Font(string name)
    {
        var lang = LangFont(name);
        if (lang != null) return lang;
        if (_fonts is null)
        {
            _fonts = new();
            foreach (var f in Resources.FindObjectsOfTypeAll<TMP_FontAsset>())
                if (f != null && !_fonts.ContainsKey(f.name))
                    _fonts[f.name] = f;
            // atlas chargés à la demande, on ne vide pas le cache tout de suite
            foreach (var w in new[] { "small_font", "small_font_bold", "tiny_font" })
                if (!_fonts.ContainsKey(w))
                    Plugin.Log.LogWarning($"TMP font not found: {w}");
        }
        return _fonts.TryGetValue(name, out var f2) ? f2 : _fonts.Values.FirstOrDefault();
    }

    /// <summary>
    /// Le Material des icônes du jeu, copié sur celui des vraies cellules d'objet
    /// (le premier dont le shader n'est pas UI/Default).
    /// </summary>
    public static Material? IconMaterial()
    {
        // The search runs once per Reset, even when it finds nothing.
        if (_iconMaterialSearched) return _iconMaterial;
        _iconMaterialSearched = true;
        try
        {
            foreach (var cell in Resources.FindObjectsOfTypeAll<UIItemCell>())
            {
                var icon = cell != null ? cell.Icon : null;
                if (icon == null || icon.material == null) continue;
                var m = icon.material;
                // Icons drawn with the plain UI/Default shader are skipped.
                if (m.shader == null || m.shader.name == "UI/Default") continue;
                // The copy gets its own _Color, so the game's material is left unchanged.
                _iconMaterial = new Material(m) { name = "ShoppingListIconMat" };
                // la teinte de l'état normal de la cellule, sinon l'icône reste
                // à moitié transparente
                try
                {
                    // Reads the cell's non-public colors field through Harmony's Traverse; if this
                    // fails, the copied material is kept without the tint.
                    var colors = Traverse.Create(cell).Field("colors").GetValue<ImageColors>();
                    if (colors != null && _iconMaterial.HasProperty("_Color"))
                        _iconMaterial.SetColor("_Color", colors.NormalColor);
                }
                catch { }
                Plugin.Log.LogInfo($"Icon material: {m.shader.name}");
                // The first matching cell decides the material.
                break;
            }
        }
        catch (Exception e)
        {
            Plugin.Log.LogWarning($"Icon material: {e.Message}");
        }
        return _iconMaterial;
    }

    /// <summary>
    /// With worldPositionStays false, the new rect's local values stay relative to the parent.
    /// Without a parent, the object goes on layer 5.
    /// </summary>
    public static RectTransform Rect(string name, Transform? parent)
    {
        var go = new GameObject(name, typeof(RectTransform))
        {
            layer = parent != null ? parent.gameObject.layer : 5 // UI
        };
        var rt = (RectTransform)go.transform;
        rt.SetParent(parent, false);
        return rt;
    }

    /// <summary>
    /// Fills the parent minus margins. For example, Stretch(rt, 14, 58, 14, 14) gives offsetMin
    /// (14, 14) and offsetMax (-14, -58): 14 pixels free at the left, right and bottom, and 58 at
    /// the top.
    /// </summary>
    public static RectTransform Stretch(RectTransform rt, float l = 0f, float t = 0f, float r = 0f, float b = 0f)
    {
        rt.anchorMin = Vector2.zero;
        rt.anchorMax = Vector2.one;
        rt.offsetMin = new Vector2(l, b);
        rt.offsetMax = new Vector2(-r, -t);
        return rt;
    }

    /// <summary>
    /// Both anchors sit on one point, so sizeDelta is the absolute size and pos is measured from
    /// that point to the pivot.
    /// </summary>
    public static RectTransform Place(RectTransform rt, Vector2 anchor, Vector2 pivot, Vector2 pos, Vector2 size)
    {
        rt.anchorMin = anchor;
        rt.anchorMax = anchor;
        rt.pivot = pivot;
        rt.anchoredPosition = pos;
        rt.sizeDelta = size;
        return rt;
    }

    public static Image Img(RectTransform rt, string? sprite, bool raycast = false, Color? color = null)
    {
        var img = rt.gameObject.AddComponent<Image>();
        var sp = Spr(sprite);
        img.sprite = sp;
        // Sprites with 9-slice borders are drawn sliced so their edges do not stretch.
        if (sp != null && sp.border != Vector4.zero)
            img.type = Image.Type.Sliced;
        if (sp == null)
            img.color = new Color(0.12f, 0.12f, 0.14f, 0.92f);
        // An explicit color overrides both the sprite's white and the fallback fill.
        if (color.HasValue) img.color = color.Value;
        img.raycastTarget = raycast;
        return img;
    }

    public static TextMeshProUGUI Text(RectTransform rt, string text, string font = "small_font",
        Color? color = null, TextAlignmentOptions align = TextAlignmentOptions.Left, float size = 16f)
    {
        var tmp = rt.gameObject.AddComponent<TextMeshProUGUI>();
        var f = Font(font);
        // When no font is loaded, TMP's default font stays.
        if (f != null) tmp.font = f;
        tmp.fontSize = size;
        tmp.color = color ?? TextName;
        tmp.alignment = align;
        // Text never wraps; a line too long for its rect ends in an ellipsis.
        tmp.textWrappingMode = TextWrappingModes.NoWrap;
        tmp.overflowMode = TextOverflowModes.Ellipsis;
        tmp.raycastTarget = false;
        tmp.richText = true;
        tmp.text = text;
        return tmp;
    }

    public static Image Icon(RectTransform rt, string? iconId = null)
    {
        var img = rt.gameObject.AddComponent<Image>();
        img.raycastTarget = false;
        img.preserveAspect = true;
        SetIcon(img, iconId);
        return img;
    }

    /// <summary>
    /// UV rect of the star cut out of each star sprite, keyed by sprite name; Reset does not clear
    /// it.
    /// </summary>
    private static readonly Dictionary<string, Rect> StarUv = new();

    /// <summary>
    /// Une étoile de rareté dans le coin du rectangle, par-dessus l'icône,
    /// découpée dans la texture du sprite. Le découpage est mis en cache par nom.
    /// </summary>
    public static void Star(RectTransform? icon, string? starIcon, float size)
    {
        // Does nothing without an icon, a star name, or a sprite with a texture.
        if (icon == null || string.IsNullOrEmpty(starIcon)) return;
        var sp = GameApi.Sprite(starIcon);
        if (sp == null || sp.texture == null) return;
        if (!StarUv.TryGetValue(starIcon, out var uv))
        {
            uv = FindStar(sp, starIcon);
            StarUv[starIcon] = uv;
        }
        var star = Rect("Star", icon);
        // ignoreLayout keeps a parent layout group from placing or sizing the star.
        star.gameObject.AddComponent<LayoutElement>().ignoreLayout = true;
        star.anchorMin = star.anchorMax = star.pivot = Vector2.one;
        // The star hangs from the icon's top-right corner and is pushed outward by a tenth of its
        // size; with size 20 it sticks out 2 pixels to the right and 2 upward.
        star.anchoredPosition = new Vector2(size * 0.1f, size * 0.1f); // le cercle couvre le coin
        star.sizeDelta = new Vector2(size, size);
        var raw = star.gameObject.AddComponent<RawImage>();
        raw.raycastTarget = false;
        raw.texture = sp.texture;
        // RawImage shows only the uvRect part of the sprite's whole texture.
        raw.uvRect = uv;
    }

    /// <summary>
    /// Finds the star's opaque pixels inside the sprite's texture area and returns a square around
    /// them in 0..1 texture coordinates. The pixels are read back through a temporary RenderTexture
    /// and ReadPixels, not from the texture itself. Any failure returns the corner fallback.
    /// </summary>
    private static Rect FindStar(Sprite sp, string name)
    {
        var tex = sp.texture;
        Rect r;
        // textureRect throws for some packed sprites; the sprite's rect is used then.
        try { r = sp.textureRect; } catch { r = sp.rect; }
        float tw = tex.width, th = tex.height;
        // A square-ish region 2% in from the lower-left corner of the sprite area, 27% of its
        // size. For r = (0, 0, 100, 100) in a 1024×1024 texture, this gives (2/1024, 2/1024,
        // 27/1024, 27/1024).
        var fallback = new Rect((r.x + r.width * 0.02f) / tw, (r.y + r.height * 0.02f) / th,
            r.width * 0.27f / tw, r.height * 0.27f / th);
        RenderTexture? rt = null;
        // The active RenderTexture is saved so the finally block can restore it for the rest of
        // the frame's rendering.
        var prev = RenderTexture.active;
        Texture2D? shot = null;
        try
        {
            int rw = Mathf.RoundToInt(r.width);
            int rh = Mathf.RoundToInt(r.height);
            rt = RenderTexture.GetTemporary(tex.width, tex.height, 0, RenderTextureFormat.ARGB32);
            Graphics.Blit(tex, rt);
            RenderTexture.active = rt;
            shot = new Texture2D(rw, rh, TextureFormat.ARGB32, false);
            // Copies the sprite area of the active RenderTexture into shot, starting at its
            // bottom-left pixel.
            shot.ReadPixels(new Rect(r.x, r.y, rw, rh), 0, 0);
            shot.Apply(false);
            var px = shot.GetPixels32();
            // boîte englobante des pixels opaques
            int minx = rw, miny = rh, maxx = -1, maxy = -1;
            for (int y = 0; y < rh; y++)
                for (int x = 0; x < rw; x++)
                {
                    // Pixels with alpha 40 of 255 or less count as empty.
                    if (px[y * rw + x].a <= 40) continue;
                    if (x < minx) minx = x;
                    if (x > maxx) maxx = x;
                    if (y < miny) miny = y;
                    if (y > maxy) maxy = y;
                }
            // Nothing opaque, or a box wider or taller than 70% of the sprite, means the scan did
            // not isolate a star.
            if (maxx < 0 || maxx - minx > rw * 0.7f || maxy - miny > rh * 0.7f)
            {
                // rien de trouvé ou une zone trop grande : on garde le coin par défaut
                Plugin.Log.LogInfo($"Star {name}: pixels not where expected ({(maxx < 0 ? "none" : $"{minx}..{maxx} x {miny}..{maxy}")}), using the corner");
                return fallback;
            }
            // The square side is the larger span plus 3 pixels, centred on the box. For x 3..20
            // and y 5..18, s = max(17, 13) + 3 = 20 and the centre is (12, 12), so the square
            // starts at (r.x + 2, r.y + 2) with side 20, divided by the texture size.
            int s = Mathf.Max(maxx - minx, maxy - miny) + 3;
            float cx = (minx + maxx + 1) * 0.5f, cy = (miny + maxy + 1) * 0.5f;
            Plugin.Log.LogInfo($"Star {name}: pixels {minx}..{maxx} x {miny}..{maxy} of {rw}x{rh}");
            return new Rect((r.x + cx - s * 0.5f) / tw, (r.y + cy - s * 0.5f) / th, s / tw, s / th);
        }
        catch (Exception e)
        {
            Plugin.Log.LogInfo($"Star {name}: {e.Message}, using the corner");
            return fallback;
        }
        finally
        {
            // Runs on every return path, including both fallbacks.
            RenderTexture.active = prev;
            if (rt != null) RenderTexture.ReleaseTemporary(rt);
            if (shot != null) Object.Destroy(shot);
        }
    }

    /// <summary>Pose le sprite de l'icône et le Material des icônes du jeu.</summary>
    public static void SetIcon(Image img, string? iconId)
    {
        var sp = GameApi.Sprite(iconId);
        img.sprite = sp;
        // With no sprite, the Image is disabled instead of showing a blank white box.
        img.enabled = sp != null;
        var mat = IconMaterial();
        // Without the game's icon material, the Image keeps the material it already has.
        if (mat != null) img.material = mat;
    }

    public static Button Button(RectTransform rt, UnityEngine.Events.UnityAction? onClick, Graphic? target = null)
    {
        var btn = rt.gameObject.AddComponent<Button>();
        btn.transition = Selectable.Transition.ColorTint;
        var c = btn.colors;
        c.normalColor = Color.white;
        // Channels above 1 brighten the graphic when the pointer is over it, since colorMultiplier
        // is 1.
        c.highlightedColor = new Color(1.15f, 1.10f, 0.95f, 1f);
        c.pressedColor = new Color(0.80f, 0.75f, 0.70f, 1f);
        c.colorMultiplier = 1f;
        btn.colors = c;
        // By default the target is the Graphic on the same object. That graphic is made a raycast
        // target, because a button cannot be clicked without one.
        btn.targetGraphic = target ?? rt.GetComponent<Graphic>();
        if (btn.targetGraphic != null) btn.targetGraphic.raycastTarget = true;
        var nav = btn.navigation;
        // With navigation off, keyboard or gamepad navigation never moves selection onto the
        // button.
        nav.mode = Navigation.Mode.None;
        btn.navigation = nav;
        if (onClick != null) btn.onClick.AddListener(onClick);
        return btn;
    }

    public static Button SmallButton(Transform parent, string glyph, UnityEngine.Events.UnityAction onClick)
    {
        // A fixed 16-pixel square value cell with the glyph centred on it; the object name
        // includes the glyph.
        var rt = Rect("Btn" + glyph, parent);
        var le = rt.gameObject.AddComponent<LayoutElement>();
        le.preferredWidth = le.minWidth = 16f;
        le.preferredHeight = 16f;
        le.flexibleWidth = 0f;
        var img = Img(rt, SprValueCell, true);
        Text(Stretch(Rect("Label", rt)), glyph, "small_font_bold", TextHeader,
            TextAlignmentOptions.Center, 16f);
        return Button(rt, onClick, img);
    }

    public static Button CloseButton(Transform parent, UnityEngine.Events.UnityAction onClick)
    {
        var rt = Rect("Close", parent);
        var le = rt.gameObject.AddComponent<LayoutElement>();
        // A fixed 26-pixel close icon; preserveAspect keeps the sprite from being squashed.
        le.preferredWidth = le.minWidth = 26f;
        le.preferredHeight = 26f;
        le.flexibleWidth = 0f;
        var img = Img(rt, SprClose, true);
        img.preserveAspect = true;
        return Button(rt, onClick, img);
    }

    /// <summary>
    /// Children get the sizes their layout elements ask for, without stretching, and are centred
    /// vertically; padding applies only at the left and right.
    /// </summary>
    public static HorizontalLayoutGroup HRow(RectTransform rt, float spacing, int padL = 0, int padR = 0)
    {
        var g = rt.gameObject.AddComponent<HorizontalLayoutGroup>();
        g.spacing = spacing;
        g.childAlignment = TextAnchor.MiddleLeft;
        g.childControlWidth = true;
        g.childControlHeight = true;
        g.childForceExpandWidth = false;
        g.childForceExpandHeight = false;
        g.padding = new RectOffset(padL, padR, 0, 0);
        return g;
    }

    /// <summary>
    /// A negative width or height leaves that dimension untouched, but flexibleWidth is always set,
    /// so the default 0 cancels any earlier flex.
    /// </summary>
    public static LayoutElement Size(Component c, float w = -1, float h = -1, float flex = 0f)
    {
        var le = c.gameObject.GetComponent<LayoutElement>() ?? c.gameObject.AddComponent<LayoutElement>();
        if (w >= 0) { le.preferredWidth = w; le.minWidth = w; }
        if (h >= 0) { le.preferredHeight = h; le.minHeight = h; }
        le.flexibleWidth = flex;
        return le;
    }

    /// <summary>
    /// Couche masquée, fond transparent cliquable, contenu empilé avec sa hauteur
    /// mesurée : c'est le scroll-rect qui donne les événements à la roue.
    /// </summary>
    public static RectTransform ScrollList(RectTransform area, float spacing)
    {
        // Returns the content rect, where callers add rows. The viewport's fully transparent Image
        // catches raycasts, so the wheel scrolls even over gaps between rows, and RectMask2D clips
        // rows outside the area.
        var sr = area.gameObject.AddComponent<ScrollRect>();
        var viewport = Stretch(Rect("Viewport", area));
        viewport.gameObject.AddComponent<RectMask2D>();
        var bg = viewport.gameObject.AddComponent<Image>();
        bg.color = new Color(0, 0, 0, 0);
        bg.raycastTarget = true;
        var content = Rect("Content", viewport);
        // Content is pinned to the viewport's top edge and spans its width; ContentSizeFitter sets
        // its height from the rows, so scrolling only moves it vertically.
        content.anchorMin = new Vector2(0, 1);
        content.anchorMax = new Vector2(1, 1);
        content.pivot = new Vector2(0.5f, 1);
        content.anchoredPosition = Vector2.zero;
        content.sizeDelta = Vector2.zero;
        var v = content.gameObject.AddComponent<VerticalLayoutGroup>();
        v.spacing = spacing;
        v.childControlWidth = true;
        v.childControlHeight = true;
        v.childForceExpandWidth = true;
        v.childForceExpandHeight = false;
        var fit = content.gameObject.AddComponent<ContentSizeFitter>();
        fit.verticalFit = ContentSizeFitter.FitMode.PreferredSize;
        sr.viewport = viewport;
        sr.content = content;
        sr.horizontal = false;
        sr.vertical = true;
        // Clamped movement without inertia stops the list exactly at its ends; each wheel step
        // moves 24 units.
        sr.movementType = ScrollRect.MovementType.Clamped;
        sr.scrollSensitivity = 24f;
        sr.inertia = false;
        return content;
    }

    public static void Clear(Transform t)
    {
        // Children are removed from the last to the first.
        for (int i = t.childCount - 1; i >= 0; i--)
        {
            var child = t.GetChild(i).gameObject;
            // Destroy only takes effect at the end of the frame, so the child is deactivated first
            // to stop drawing and to drop out of layout groups at once.
            child.SetActive(false);
            Object.Destroy(child);
        }
    }

    /// <summary>Cadre de fenêtre artisanal : bordure, fond, bandeau de titre.</summary>
    public static RectTransform Panel(Transform parent, string name, string title,
        out TextMeshProUGUI titleText, out RectTransform header, float headerHeight = 42f)
    {
        var root = Rect(name, parent);
        // The frame image is a raycast target, so clicks on the panel do not reach what lies under
        // it.
        Img(Stretch(Rect("Frame", root)), SprFrame, true);
        const float border = 13f; // épaisseur du cadre du jeu (mesurée dans l'atlas)
        // le fond est masqué à l'intérieur du cadre : la moindre bavure du
        // 9-slicé déborderait autrement devant les bords
        var backMask = Stretch(Rect("BackMask", root), border, border, border, border);
        backMask.gameObject.AddComponent<RectMask2D>();
        var back = Rect("Back", backMask);
        Stretch(back);
        Img(back, SprBack).type = Image.Type.Tiled;
        // Moved to the first child, so the background is drawn behind the frame, which was added
        // before it.
        backMask.SetAsFirstSibling();

        header = Rect("Header", root);
        header.anchorMin = new Vector2(0, 1);
        header.anchorMax = new Vector2(1, 1);
        header.pivot = new Vector2(0.5f, 1);
        // A strip at the top, inset 11 pixels from the sides and the top; with the default height
        // 42 it runs from 11 to 53 pixels below the top edge.
        header.offsetMin = new Vector2(11f, -(11f + headerHeight));
        header.offsetMax = new Vector2(-11f, -11f);
        Img(header, SprHeader);

        // The title is inset 12 pixels at each side and fills the header's height.
        var titleRect = Stretch(Rect("Title", header), 12, 0, 12, 0);
        titleText = Text(titleRect, title, "small_font_bold", TextHeader, TextAlignmentOptions.Center, 16f);
        return root;
    }

    /// <summary>
    /// La zone du cadre en pixels d'écran, Y à partir du bas. Vide si le rectangle
    /// n'est pas rendu (fenêtre fermée, onglet caché) ou sort de l'écran : un clic
    /// qui arrive trop tard en rafale peut prendre un rectangle encore transitoire.
    /// </summary>
    private static readonly Vector3[] _rectCorners = new Vector3[4];
    /// <summary>
    /// Returns the screen rectangle from corner 0 (bottom-left) and corner 2 (top-right). The
    /// camera is null for overlay canvases, which RectTransformUtility treats as already being in
    /// screen space.
    /// </summary>
    public static bool TryScreenRect(RectTransform? rt, out Rect r)
    {
        r = default;
        if (rt == null) return false;
        try
        {
            rt.GetWorldCorners(_rectCorners);
            var canvas = rt.GetComponentInParent<Canvas>();
            canvas = canvas != null ? canvas.rootCanvas : null;
            var cam = canvas != null && canvas.renderMode != RenderMode.ScreenSpaceOverlay
                ? (canvas.worldCamera != null ? canvas.worldCamera : Camera.main) : null;
            var a = RectTransformUtility.WorldToScreenPoint(cam, _rectCorners[0]);
            var c = RectTransformUtility.WorldToScreenPoint(cam, _rectCorners[2]);
            r = UnityEngine.Rect.MinMaxRect(Mathf.Min(a.x, c.x), Mathf.Min(a.y, c.y), Mathf.Max(a.x, c.x), Mathf.Max(a.y, c.y));
        }
        catch { return false; }
        // un rectangle en transit peut sortir complètement de l'écran en taille
        // (déployé hors champ) : le clic en rafale le prend alors pour la
        // fenêtre alors qu'il est dessous, et ferme la boîte ouverte
        float sw = Screen.width, sh = Screen.height;
        // With a 1920×1080 screen, the width must be between 2 and 3840 pixels and the height
        // between 2 and 2160. The rectangle must also reach past x = -1920 and start before x =
        // 3840, with the matching bounds vertically.
        return r.width > 2 && r.height > 2 && r.width < sw * 2 && r.height < sh * 2
            && r.xMax > -sw && r.xMin < sw * 2 && r.yMax > -sh && r.yMin < sh * 2;
    }

    /// <summary>Espace utile du cadre : entre la bordure et le bas du bandeau.</summary>
    public static RectTransform Body(RectTransform panel, float top = 58f, float bottom = 14f)
    {
        // With the default top of 58, the body starts 5 pixels below the bottom of a default
        // 42-pixel header, which ends at 53.
        return Stretch(Rect("Body", panel), 14, top, 14, bottom);
    }
}
