using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace GK2ShoppingList
{
    /// <summary>
    /// The panel on the game's screen, OffsetRight/OffsetTop from the top-right corner of its
    /// layer: what the visible tasks need with have/need, grouped by task or in one total list,
    /// at most MaxRows rows at a time with the rest counted above and below, then the Almanac
    /// pins; the Where filter above the rows; the mod's toasts under them. Dragging the header
    /// moves it; collapsed, only the header (and a toast) is left.
    /// </summary>
    internal sealed class HudPanel
    {
        // Sizes in the layer's units, before the Scale setting. The header sits 11 units inside
        // the frame (UiKit.Panel), the body starts 4 units under it.
        private const float Width = 240f, HeaderH = 24f, Inset = 11f, Top = Inset + HeaderH + 4f, Bottom = 12f;
        private const float RowH = 20f, NoteH = 16f, IconW = 16f, CountW = 56f, Indent = 8f, BarW = 5f;
        /// <summary>How long a toast stays, and how often have/need is read again, in seconds.</summary>
        private const float ToastLife = 4f, RefreshEvery = 0.25f;

        private enum Kind { Where, Status, Above, Header, Item, Below }

        /// <summary>One line of the panel as drawn. Header and Item lines are the rows.</summary>
        private sealed class Line
        {
            public Kind Kind;
            public string Icon, Name, Count;
            public Color NameColor, CountColor;
            /// <summary>An item under a task's or the pins' header, drawn a little to the right.</summary>
            public bool Indented;
        }

        private readonly RectTransform _layer, _root, _header, _body, _lines, _bar, _thumb, _toast;
        private readonly TextMeshProUGUI _title, _toastText;
        private ShoppingList _list;
        /// <summary>What the last refresh was computed for, and what the drawn lines show.</summary>
        private string _sig, _built;
        private float _refreshAt, _toastUntil = -10f;
        /// <summary>The first row shown, the number of rows in all and how many show at once.</summary>
        private int _first, _rowCount, _maxRows = 1;
        private float _contentHeight;
        /// <summary>The panel's offsets as dragged, kept unrounded between drag frames.</summary>
        private float _x = -1f, _y = -1f;

        public HudPanel(RectTransform layer)
        {
            _layer = layer;
            _root = UiKit.Panel(layer, "ShoppingListHud", Str.Bring, out _title, out _header, HeaderH);
            // Anchored and pivoted at the layer's top-right corner, so the offsets count from the
            // right and top edges.
            _root.anchorMin = _root.anchorMax = _root.pivot = Vector2.one;
            // The header catches the pointer so it can be dragged.
            var headerImg = _header.GetComponent<Image>();
            if (headerImg != null) headerImg.raycastTarget = true;
            _header.gameObject.AddComponent<PanelDrag>().Move = Drag;
            _root.gameObject.AddComponent<HudWheel>().Turn = Scroll;

            _body = UiKit.Body(_root, Top, Bottom);
            _lines = UiKit.Stretch(UiKit.Rect("Lines", _body));
            // The bar beside the rows: its thumb shows which part of the rows is in view, a press
            // or a drag along it scrolls there.
            _bar = UiKit.Rect("Bar", _body);
            _bar.anchorMin = new Vector2(1f, 1f);
            _bar.anchorMax = new Vector2(1f, 1f);
            _bar.pivot = new Vector2(1f, 1f);
            UiKit.Img(_bar, null, true, new Color(0f, 0f, 0f, 0.35f));
            _bar.gameObject.AddComponent<BarDrag>().OnAt = ScrollTo;
            _thumb = UiKit.Rect("Thumb", _bar);
            UiKit.Img(_thumb, null, false, UiKit.Gold);
            _bar.gameObject.SetActive(false);

            _toast = UiKit.Rect("Toast", _root);
            _toast.anchorMin = new Vector2(0f, 1f);
            _toast.anchorMax = Vector2.one;
            _toast.pivot = new Vector2(0.5f, 1f);
            _toast.offsetMin = new Vector2(14f, 0f);
            _toast.offsetMax = new Vector2(-14f, 0f);
            _toastText = UiKit.Text(UiKit.Stretch(UiKit.Rect("Text", _toast)), "", "small_font", UiKit.Tips,
                TextAlignmentOptions.TopLeft, 14f);
            // A toast may be longer than the panel is wide: it wraps onto more lines.
            _toastText.textWrappingMode = TextWrappingModes.Normal;
            _toast.gameObject.SetActive(false);

            _root.gameObject.SetActive(false);
        }

        /// <summary>
        /// Shows, hides, folds and fills the panel. `shown` false (a big game window, a fight, the
        /// game's HUD off, the list window open, no list) hides it; `collapsed` leaves the header.
        /// </summary>
        public void Tick(ShoppingList list, bool shown, bool collapsed)
        {
            if (_root == null) return;
            if (!shown || list == null)
            {
                if (_root.gameObject.activeSelf) _root.gameObject.SetActive(false);
                return;
            }
            if (!_root.gameObject.activeSelf) _root.gameObject.SetActive(true);
            var p = Plugin.Instance;
            bool byTask = p.HudByTask.Value;
            string title = byTask ? Str.Tasks : Str.Bring;
            if (_title.text != title) _title.text = title;
            bool toast = Time.unscaledTime < _toastUntil;
            if (_toast.gameObject.activeSelf != toast) _toast.gameObject.SetActive(toast);
            if (_body.gameObject.activeSelf == collapsed) _body.gameObject.SetActive(!collapsed);

            if (!collapsed)
            {
                // Another list (a new game, another slot) starts at its top.
                if (!ReferenceEquals(list, _list)) { _list = list; _first = 0; _sig = null; }
                // Have/need is read again every RefreshEvery seconds, and at once when the list,
                // the filter, a setting or the scroll changed; the lines are drawn again only when
                // what they show changed.
                string sig = list.Revision + "|" + Places.Filter + "|" + Places.On + "|" + byTask + "|"
                    + p.HudMaxRows.Value + "|" + _first;
                if (sig != _sig || Time.unscaledTime >= _refreshAt)
                {
                    _sig = sig;
                    _refreshAt = Time.unscaledTime + RefreshEvery;
                    try
                    {
                        var lines = Compute(list, byTask, p.HudMaxRows.Value);
                        string key = string.Join("\n", lines.Select(l => l.Kind + "|" + l.Icon + "|" + l.Name + "|"
                            + l.Count + "|" + l.NameColor + "|" + l.CountColor + "|" + l.Indented).ToArray())
                            + "|" + _first + "/" + _rowCount + "/" + _maxRows;
                        if (key != _built) { _built = key; Build(lines); }
                    }
                    catch (Exception e) { Plugin.LogThrottled("HUD panel: " + e.Message); }
                }
            }
            Layout(collapsed, toast);
            Place();
        }

        /// <summary>Shows a message under the rows for a few seconds.</summary>
        public void Toast(string text)
        {
            if (_root == null || string.IsNullOrEmpty(text)) return;
            _toastText.text = text;
            _toastUntil = Time.unscaledTime + ToastLife;
            _toast.gameObject.SetActive(true);
        }

        public void Destroy()
        {
            if (_root != null) UnityEngine.Object.Destroy(_root.gameObject);
        }

        // -----------------------------------------------------------
        // What the panel shows.
        // -----------------------------------------------------------

        /// <summary>
        /// The lines to draw: the Where filter, a status, "…N above", the rows in view, "…and N".
        /// The rows are the visible tasks' needs (under each task's header when by task) and the
        /// Almanac pins under their title; headers count as rows.
        /// </summary>
        private List<Line> Compute(ShoppingList list, bool byTask, int maxRows)
        {
            var lines = new List<Line>();
            var rows = new List<Line>();
            var visible = Places.Visible(list);
            // The filter shows while the list has tasks, so that a place with nothing left can be
            // stepped off again.
            if (Places.On && list.Tasks.Count > 0)
                lines.Add(new Line { Kind = Kind.Where, Name = Places.Label, NameColor = UiKit.Tips });

            string status = null;
            if (list.Tasks.Count == 0) status = Str.Empty;
            else if (visible.Count == 0) status = Str.NothingHere(GameApi.ZoneName(Places.Filter));
            else
            {
                int items = 0, done = 0;
                if (byTask)
                {
                    foreach (var t in visible)
                    {
                        rows.Add(new Line
                        {
                            Kind = Kind.Header, Icon = t.IconId ?? "", Name = GameApi.TaskName(t),
                            Count = t.Count > 1 ? "×" + t.Count : null,
                            NameColor = UiKit.TextHeader, CountColor = UiKit.TextDim
                        });
                        var needs = list.Aggregate(new[] { t });
                        // A task that needs nothing says so under its header.
                        if (needs.Count == 0)
                            rows.Add(new Line { Kind = Kind.Item, Name = Str.NothingToBring, NameColor = UiKit.TextDim, Indented = true });
                        foreach (var bl in needs)
                        {
                            rows.Add(ItemLine(bl, true));
                            items++;
                            if (bl.Done) done++;
                        }
                    }
                }
                else
                {
                    foreach (var bl in list.Aggregate(visible))
                    {
                        rows.Add(ItemLine(bl, false));
                        items++;
                        if (bl.Done) done++;
                    }
                    if (items == 0) status = Str.NothingToBring;
                }
                if (items > 0 && done == items) status = Str.AllDone;
            }
            if (status != null) lines.Add(new Line { Kind = Kind.Status, Name = status, NameColor = UiKit.TextDim });

            var pins = AlmanacPins.Current();
            if (pins.Count > 0)
            {
                rows.Add(new Line { Kind = Kind.Header, Name = Str.PinsTitle, NameColor = UiKit.TextHeader });
                foreach (var n in pins)
                {
                    int have = AlmanacPins.Have(n);
                    rows.Add(new Line
                    {
                        Kind = Kind.Item, Icon = GameApi.ItemIcon(n.Id, false) ?? "", Name = GameApi.ItemName(n.Id, false),
                        Count = have + "/" + n.Count, NameColor = UiKit.TextName,
                        CountColor = have >= n.Count ? UiKit.CountOk : UiKit.CountLow, Indented = true
                    });
                }
            }

            // The rows in view: MaxRows from the first, which stays within the rows.
            _maxRows = Mathf.Max(1, maxRows);
            _rowCount = rows.Count;
            _first = Mathf.Clamp(_first, 0, Mathf.Max(0, rows.Count - _maxRows));
            if (_first > 0) lines.Add(new Line { Kind = Kind.Above, Name = Str.MoreAbove(_first), NameColor = UiKit.TextDim });
            lines.AddRange(rows.Skip(_first).Take(_maxRows));
            int below = rows.Count - _first - _maxRows;
            if (below > 0) lines.Add(new Line { Kind = Kind.Below, Name = Str.More(below), NameColor = UiKit.TextDim });
            return lines;
        }

        /// <summary>An ingredient with what the player has of it and what the tasks need.</summary>
        private static Line ItemLine(BringLine bl, bool indented)
        {
            bl.Have = GameApi.HaveCount(bl.Id, bl.IsGroup);
            return new Line
            {
                Kind = Kind.Item, Icon = GameApi.ItemIcon(bl.Id, bl.IsGroup) ?? "", Name = GameApi.ItemName(bl.Id, bl.IsGroup),
                Count = bl.Have + "/" + bl.Need, NameColor = UiKit.TextName,
                CountColor = bl.Done ? UiKit.CountOk : UiKit.CountLow, Indented = indented
            };
        }

        // -----------------------------------------------------------
        // Drawing.
        // -----------------------------------------------------------

        /// <summary>Draws the lines top down, and the bar beside the rows when they don't all fit.</summary>
        private void Build(List<Line> lines)
        {
            UiKit.Clear(_lines);
            bool bar = _rowCount > _maxRows;
            float y = 0f, rowsTop = -1f, rowsBottom = 0f;
            foreach (var l in lines)
            {
                bool row = l.Kind == Kind.Header || l.Kind == Kind.Item;
                if (row && rowsTop < 0f) rowsTop = y;
                y += Draw(l, y, row && bar ? BarW + 3f : 0f);
                if (row) rowsBottom = y;
            }
            _contentHeight = y;

            _bar.gameObject.SetActive(bar && rowsTop >= 0f);
            if (bar && rowsTop >= 0f)
            {
                _bar.anchoredPosition = new Vector2(0f, -rowsTop);
                _bar.sizeDelta = new Vector2(BarW, rowsBottom - rowsTop);
                // The thumb covers the part in view: with 20 rows, 8 shown from the 6th, it spans
                // 0.25 to 0.65 of the bar from its top.
                float from = (float)_first / _rowCount, to = (float)(_first + _maxRows) / _rowCount;
                _thumb.anchorMin = new Vector2(0f, 1f - to);
                _thumb.anchorMax = new Vector2(1f, 1f - from);
                _thumb.offsetMin = _thumb.offsetMax = Vector2.zero;
            }
        }

        /// <summary>Draws one line `y` units under the top of the lines; returns its height.</summary>
        private float Draw(Line l, float y, float right)
        {
            bool row = l.Kind == Kind.Header || l.Kind == Kind.Item;
            // A note of several lines (the empty list's help) is as tall as its lines.
            float h = row ? RowH : NoteH * (l.Name.Count(c => c == '\n') + 1);
            var rt = UiKit.Rect(l.Kind.ToString(), _lines);
            rt.anchorMin = new Vector2(0f, 1f);
            rt.anchorMax = Vector2.one;
            rt.pivot = new Vector2(0.5f, 1f);
            rt.offsetMin = new Vector2(0f, -(y + h));
            rt.offsetMax = new Vector2(-right, -y);

            float left = l.Indented ? Indent : 0f;
            // Every item keeps the icon's place, found or not, so that the names line up.
            if (l.Icon != null)
            {
                var icon = UiKit.Place(UiKit.Rect("Icon", rt), new Vector2(0f, 0.5f), new Vector2(0f, 0.5f),
                    new Vector2(left, 0f), new Vector2(IconW, IconW));
                UiKit.Icon(icon, l.Icon);
                left += IconW + 4f;
            }
            float countW = l.Count != null ? CountW : 0f;
            UiKit.Text(UiKit.Stretch(UiKit.Rect("Name", rt), left, 0f, countW, 0f), l.Name,
                l.Kind == Kind.Header ? "small_font_bold" : "small_font", l.NameColor,
                row ? TextAlignmentOptions.MidlineLeft : TextAlignmentOptions.TopLeft, row ? 16f : 14f);
            if (l.Count != null)
            {
                var count = UiKit.Place(UiKit.Rect("Count", rt), new Vector2(1f, 0.5f), new Vector2(1f, 0.5f),
                    Vector2.zero, new Vector2(CountW, RowH));
                UiKit.Text(count, l.Count, "small_font", l.CountColor, TextAlignmentOptions.MidlineRight, 16f);
            }
            if (l.Kind == Kind.Where)
            {
                // The filter line catches clicks on its whole width: left steps to the next place,
                // right back.
                UiKit.Img(rt, null, true, new Color(0f, 0f, 0f, 0f));
                rt.gameObject.AddComponent<CycleClick>().OnStep = Step;
            }
            return h;
        }

        /// <summary>Sizes the panel: the header, the lines unless collapsed, the toast under them.</summary>
        private void Layout(bool collapsed, bool toast)
        {
            float h = collapsed ? Inset + HeaderH + 4f : Top + _contentHeight + 2f;
            if (toast)
            {
                // The toast's height is its wrapped text's, at least one line.
                float th = Mathf.Max(NoteH, _toastText.preferredHeight);
                _toast.offsetMin = new Vector2(14f, -(h + th));
                _toast.offsetMax = new Vector2(-14f, -h);
                h += th + 2f;
            }
            h += collapsed ? Inset - 4f : Bottom;
            _root.sizeDelta = new Vector2(Width, h);
        }

        /// <summary>
        /// Scales the panel and puts it at its offsets, kept so that the header stays on the
        /// layer. An offset changed in the settings replaces the dragged one.
        /// </summary>
        private void Place()
        {
            var p = Plugin.Instance;
            float s = Mathf.Clamp(p.HudScale.Value, 0.5f, 1.5f);
            _root.localScale = new Vector3(s, s, 1f);
            if (Mathf.Round(_x) != p.HudOffsetX.Value) _x = p.HudOffsetX.Value;
            if (Mathf.Round(_y) != p.HudOffsetY.Value) _y = p.HudOffsetY.Value;
            _root.anchoredPosition = new Vector2(-ClampX(_x, s), -ClampY(_y, s));
        }

        private float ClampX(float x, float s) => Mathf.Clamp(x, 0f, Mathf.Max(0f, _layer.rect.width - Width * s));

        private float ClampY(float y, float s) => Mathf.Clamp(y, 0f, Mathf.Max(0f, _layer.rect.height - (Inset + HeaderH) * s));

        // -----------------------------------------------------------
        // The pointer.
        // -----------------------------------------------------------

        /// <summary>
        /// The header dragged by `delta` screen pixels: the panel follows, and the two offsets
        /// are written back (whole units) to the settings.
        /// </summary>
        private void Drag(Vector2 delta)
        {
            var p = Plugin.Instance;
            if (p == null || _root == null) return;
            // Screen pixels are the layer's units times the canvas's scale factor.
            var canvas = _root.GetComponentInParent<Canvas>();
            float k = canvas != null && canvas.scaleFactor > 0f ? canvas.scaleFactor : 1f;
            float s = Mathf.Clamp(p.HudScale.Value, 0.5f, 1.5f);
            // Right and up bring the panel nearer the right and top edges.
            _x = ClampX(_x - delta.x / k, s);
            _y = ClampY(_y - delta.y / k, s);
            p.HudOffsetX.Value = Mathf.Round(_x);
            p.HudOffsetY.Value = Mathf.Round(_y);
            Place();
        }

        /// <summary>The wheel over the panel, when WheelScroll is on: up shows earlier rows.</summary>
        private void Scroll(float dy)
        {
            if (!Plugin.Instance.WheelScroll.Value || dy == 0f) return;
            // One row a notch; a turn of less than a notch still moves one row.
            int rows = Mathf.RoundToInt(dy);
            _first -= rows != 0 ? rows : Math.Sign(dy);
            // Compute keeps the first row within the rows.
            if (_first < 0) _first = 0;
        }

        /// <summary>A press or drag on the bar, `at` from its top (0) to its bottom (1).</summary>
        private void ScrollTo(float at)
        {
            _first = Mathf.RoundToInt(at * Mathf.Max(0, _rowCount - _maxRows));
        }

        /// <summary>The Where filter clicked: the next place (1) or the one before (-1).</summary>
        private void Step(int step)
        {
            if (_list == null) return;
            Places.Cycle(_list, step);
            _first = 0;
        }
    }

    /// <summary>The mouse wheel over the HUD panel; reports the wheel's turn (up positive).</summary>
    internal sealed class HudWheel : MonoBehaviour, IScrollHandler
    {
        public Action<float> Turn;

        public void OnScroll(PointerEventData e)
        {
            if (Turn != null) Turn(e.scrollDelta.y);
        }
    }
}
