/*
 * Turns an English UI text into the language chosen for the mod's windows by trying ExtLoc first,
 * then a built-in table of ten translations, and finally falling back to the English text itself.
 * FileLang picks the language: a non-blank ExtLoc.Override, otherwise the framework's current
 * language, otherwise "en". L uses that language with a table column that is computed once and
 * cached in Index. At takes the language from its caller and resolves the column on every call. A
 * language code picks a column by prefix against Langs, whose order fixes which position of every
 * Table row is read. Every miss (unknown language, null or unknown key, short row, empty cell)
 * returns the English text, so that text is both the lookup key and the fallback.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using GK2.Framework;

namespace GK2ShoppingList
{
    /// <summary>Texts of the mod's own windows, in the game's language.</summary>
    internal static class FwText
    {
        /// <summary>
        /// Prefixes of the languages with a built-in column. Position i here is position i in every
        /// Table value array, so Langs[4] "pt" reads row[4]. English has no slot, because the
        /// English text is the Table key and the fallback. To add a language, append a prefix here
        /// and a string at the same position in every row; a row left shorter falls back to English
        /// through the row.Length guard in L and At. Inserting a prefix in the middle would shift
        /// every later column onto the wrong texts. All entries are distinct two-letter codes, so
        /// none is a prefix of another and loop order only decides the column number.
        /// </summary>
        private static readonly string[] Langs = {
            "ru", "de", "fr", "es", "pt", "pl", "tr", "ja", "zh", "ko" };

        /// <summary>
        /// Cached result of Index. -2 means not computed yet, -1 means the language has no built-in
        /// column and English is shown, and 0 to 9 is a Langs position. It is written once, and
        /// nothing in this class resets it. The column chosen on the first read therefore stays for
        /// the rest of the run, even if the override or the game language changes later.
        /// </summary>
        private static int _idx = -2;
        /// <summary>
        /// Column of Table used by L, worked out from FileLang on the first read and served from
        /// _idx afterwards. For example, a game language of "zh_CN" is lowered to "zh_cn", matches
        /// "zh" at position 8, and 8 is stored. "en-US" matches nothing and stores -1.
        /// </summary>
        private static int Index
        {
            get
            {
                // Any value other than the -2 sentinel is a finished answer, including -1. A
                // language without a column is therefore not searched again on every call.
                if (_idx != -2) return _idx;
                // The code comes from FileLang, so a non-blank override outranks the game's
                // setting here as well. FileLang never hands back null, so the null check on the
                // next line only guards that.
                string lang = FileLang();
                // Lower-casing with the invariant culture makes "RU" and "ru" pick the same column
                // on any machine, whatever its own culture settings are.
                lang = (lang ?? "en").ToLowerInvariant();
                // -1 is stored before the search so that a search with no match leaves the "no
                // column" answer cached rather than the -2 sentinel. The loop overwrites it only
                // on a match.
                _idx = -1;
                // Prefix match: "pt", "pt-br" and "pt_pt" all land on column 4, and "zh_cn" lands
                // on 8. The first matching position wins and the loop stops there. Any code that
                // begins with one of these two letters counts, even if the rest of the code
                // differs.
                for (int i = 0; i < Langs.Length; i++)
                    if (lang.StartsWith(Langs[i])) { _idx = i; break; }
                // The value just cached; every later read takes the early return above.
                return _idx;
            }
        }

        /// <summary>
        /// Reads the framework's current language in a method of its own. Not inlining keeps the
        /// reference to FrameworkLocalization out of FileLang's compiled body. Any failure to
        /// resolve that type is then tied to this call, which FileLang makes inside a try that
        /// catches it. Folding this line into FileLang would remove that separation.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static string FrameworkLanguage()
        {
            // Whatever comes back, FileLang turns null into "en" and swallows any exception thrown
            // here.
            return FrameworkLocalization.CurrentLanguage;
        }

        /// <summary>The language the mod writes with: its own override setting when it is set (pt-br,
        /// zh_cn, any code a Localization file carries), otherwise the game's. Neither can make this
        /// mod's windows crash - an unknown code simply falls back to the English texts.</summary>
        private static string FileLang()
        {
            // A null override counts as empty, and the value is trimmed, so an unset or
            // whitespace-only setting falls through to the game's language. The trimmed code keeps
            // its case: ExtLoc.TryGet receives it as written, and lower-casing happens only in
            // Index and IndexOf.
            string o = (ExtLoc.Override ?? "").Trim();
            // Any non-blank override is returned as it stands, whether or not ExtLoc or a built-in
            // column can translate it. A code that neither knows ends up showing the English
            // texts, because both lookups fall back to the key.
            if (o.Length > 0) return o;
            // g stays null if the call below throws, which the return line then maps to "en".
            string g = null;
            // The empty catch swallows every exception from reading the framework language. A
            // missing or failing framework therefore degrades to English instead of breaking the
            // window that asked for a text.
            try { g = FrameworkLanguage(); } catch { }
            // A null from the framework and a swallowed failure both come out as "en", so FileLang
            // never returns null. "en" matches no Langs prefix, so L then shows the English keys
            // unless ExtLoc supplies an en text.
            return g ?? "en";
        }

        /// <summary>
        /// Translates en into a language the caller names, rather than the one FileLang picks. The
        /// order is: an ExtLoc text for that language, then the built-in column from IndexOf, then
        /// en itself. The column is looked up on every call and never cached, so successive calls
        /// can use different languages. For example, At("Open the list", "zh_CN") with no ExtLoc
        /// entry maps to column 8 and returns "打开清单"; with "en" or null it returns "Open the list"
        /// unchanged.
        /// </summary>
        public static string At(string en, string lang)
        {
            // r holds the ExtLoc text and is read only when TryGet reports success.
            string r;
            // A null en skips ExtLoc and falls through to the return of en below, so null in gives
            // null out. When ExtLoc has a text for this language and key, it wins even over a
            // built-in translation. That includes a language such as "en", which has no column at
            // all.
            if (en != null && ExtLoc.TryGet(lang, en, out r)) return r;
            // Maps the code to a column in the same way Index does, but without reading or writing
            // the cache.
            int i = IndexOf(lang);
            // Assigned only by TryGetValue inside the condition below.
            string[] row;
            // The tests run left to right and stop at the first true one. Table is therefore never
            // queried with a null key, which would throw, and row[i] is read only after i is known
            // to lie inside the row. Each miss returns the English text: no column, null key, text
            // not in Table, a row with fewer than i+1 entries, or an empty or null cell. The key
            // must equal the Table key exactly, because the default string comparer is ordinal and
            // case-sensitive.
            if (i < 0 || en == null || !Table.TryGetValue(en, out row) || i >= row.Length
                || string.IsNullOrEmpty(row[i]))
                return en;
            // Reached only with 0 <= i < row.Length and a non-empty cell.
            return row[i];
        }

        /// <summary>
        /// Uncached version of the Index search for any language code. It returns the first Langs
        /// position that the lower-cased code starts with, or -1. For example, "PL" gives 5,
        /// "pt-BR" gives 4, and "", "en" and null all give -1.
        /// </summary>
        private static int IndexOf(string lang)
        {
            // Null becomes "en", which matches no prefix, so a null language reads English. The
            // invariant lower-casing is the same as in Index, so both choose the same column for
            // the same code.
            lang = (lang ?? "en").ToLowerInvariant();
            // Same loop as in Index; the two must change together, or L and At would send one code
            // to different columns.
            for (int i = 0; i < Langs.Length; i++)
                if (lang.StartsWith(Langs[i])) return i;
            // -1 makes At return the English text.
            return -1;
        }

        /// <summary>
        /// Translates en into the mod's current language: an ExtLoc text first, then the built-in
        /// Table column, then en itself. FileLang is read again on every call for the ExtLoc
        /// lookup, while the Table column comes from the cached Index, so each stage can see the
        /// language as it was at a different time. For example, with the game on "pt-BR", no
        /// override and no ExtLoc entry, Index is 4 and L("Language") returns "Idioma". With "en",
        /// the column is -1 and "Language" comes back unchanged.
        /// </summary>
        public static string L(string en)
        {
            // r holds the ExtLoc text and is read only when TryGet reports success.
            string r;
            // A null en skips ExtLoc and comes back as null from the check below. Calling FileLang
            // here on every call means an override changed during the run reaches the ExtLoc
            // lookup at once. The Table column stays wherever Index first put it.
            if (en != null && ExtLoc.TryGet(FileLang(), en, out r)) return r;
            // Assigned only by TryGetValue inside the condition below.
            string[] row;
            // Reading Index runs the language search on the first call only; after that it returns
            // _idx.
            int i = Index;
            // Same guard chain as in At. Short-circuit order keeps a null key away from the
            // Dictionary and keeps the index inside the row, and every miss returns the English
            // text.
            if (i < 0 || en == null || !Table.TryGetValue(en, out row) || i >= row.Length
                || string.IsNullOrEmpty(row[i]))
                return en;
            // The built-in translation in the cached column.
            return row[i];
        }

        /// <summary>
        /// Built-in translations, keyed by the exact English text that callers pass to L and At.
        /// Each value lists its texts in Langs order, so the first entry is read for "ru" and the
        /// last for "ko". Keys are compared ordinally and case-sensitively, so any change of
        /// wording, punctuation or quote style on either side makes the lookup miss and show
        /// English. The initializer calls Add for each entry, so a duplicate key throws while
        /// FwText is initialized, and every later use of the class then fails. A row shorter than
        /// Langs, or an empty string in it, reads as English for that column.
        /// </summary>
        private static readonly Dictionary<string, string[]> Table =
            new Dictionary<string, string[]>
        {
            { "Scroll with the wheel", new[]{
                "Прокрутка колесом", "Mit dem Mausrad scrollen", "Défiler avec la molette",
                "Desplazar con la rueda", "Rolar com a roda", "Przewijanie kółkiem",
                "Tekerlekle kaydır", "ホイールでスクロール", "滚轮滚动", "휠로 스크롤" } },
            { "The mouse wheel over the HUD panel scrolls it.", new[]{
                "Колесо мыши над панелью прокручивает её.",
                "Das Mausrad über dem Panel scrollt es.",
                "La molette au-dessus du panneau le fait défiler.",
                "La rueda del ratón sobre el panel lo desplaza.",
                "A roda do mouse sobre o painel o rola.",
                "Kółko myszy nad panelem przewija go.",
                "Panelin üzerindeyken fare tekerleği onu kaydırır.","パネルの上でマウスホイールを回すとスクロールします。",
                "在面板上滚动鼠标滚轮即可滚动面板。", "패널 위에서 마우스 휠을 굴리면 스크롤됩니다." } },
            { "\"Where\" filter", new[]{
                "Фильтр «Где»", "Filter „Wo“", "Filtre « Où »",
                "Filtro «Dónde»", "Filtro «Onde»", "Filtr „Gdzie”",
                "\"Nerede\" filtresi", "「場所」フィルター", "“地点”筛选", "'장소' 필터" } },
            { "Shows the \"Where\" filter on the panel and in the window, to see only what can be done in one place.", new[]{
                "Показывает фильтр «Где» на панели и в окне, чтобы видеть только то, что делается в одном месте.",
                "Zeigt den Filter „Wo“ im Panel und im Fenster, um nur zu sehen, was an einem Ort gemacht wird.",
                "Affiche le filtre « Où » sur le panneau et dans la fenêtre, pour ne voir que ce qui se fait à un endroit.",
                "Muestra el filtro «Dónde» en el panel y en la ventana, para ver solo lo que se hace en un lugar.",
                "Mostra o filtro «Onde» no painel e na janela, para ver só o que se faz num lugar.",
                "Pokazuje filtr „Gdzie” na panelu i w oknie, by widzieć tylko to, co robi się w jednym miejscu.",
                "Panelde ve pencerede \"Nerede\" filtresini gösterir; yalnızca tek bir yerde yapılanları görmek için.","パネルとウィンドウに「場所」フィルターを表示し、ひとつの場所でできるものだけを見られます。",
                "在面板和窗口中显示“地点”筛选，只看在某一处能完成的内容。",
                "패널과 창에 '장소' 필터를 표시해 한 장소에서 할 수 있는 것만 볼 수 있습니다." } },
            { "Town repairs and shops", new[]{
                "Ремонт и лавки в городе", "Reparaturen und Läden in der Stadt",
                "Réparations et boutiques en ville", "Reparaciones y tiendas en la ciudad",
                "Reparos e lojas no povoado", "Naprawy i sklepy w mieście",
                "Kasabada onarım ve dükkânlar", "町の修理と店", "镇上的修缮与店铺", "마을 수리와 가게" } },
            { "The Orders tab also lists what can be raised in town now - repairs of ruined houses and shops for the free sites - with what each takes and a \"+\" that puts it on the list.", new[]{
                "Во вкладке «Заказы» показывается и то, что сейчас можно построить в городе: ремонт разрушенных домов и лавки для свободных мест — что нужно на каждое и «+», который добавляет в список.",
                "Der Reiter Aufträge zeigt auch, was sich jetzt in der Stadt errichten lässt: Reparaturen zerstörter Häuser und Läden für freie Plätze – was jedes braucht, und ein „+“, das es auf die Liste setzt.",
                "L'onglet Commandes liste aussi ce qu'on peut bâtir en ville maintenant : réparations des maisons en ruine et boutiques pour les emplacements libres – ce que demande chacun, et un « + » qui l'ajoute à la liste.",
                "La pestaña Pedidos también muestra lo que se puede levantar ahora en la ciudad: reparaciones de casas en ruinas y tiendas para los solares libres, lo que pide cada una y un «+» que la añade a la lista.",
                "A aba Pedidos também mostra o que dá para erguer no povoado agora: reparos de casas em ruínas e lojas para os terrenos livres – o que cada um pede e um «+» que o põe na lista.",
                "Karta Zlecenia pokazuje też, co można teraz postawić w mieście: naprawy zrujnowanych domów i sklepy na wolne miejsca – czego wymaga każde, i „+”, który dodaje je do listy.",
                "Siparişler sekmesi kasabada şimdi yapılabilecekleri de gösterir: yıkık evlerin onarımı ve boş yerler için dükkânlar – her birinin ne istediği ve onu listeye ekleyen bir «+».","注文タブに、今町で建てられるもの（廃墟の家の修理と空き地の店）も表示します。それぞれに必要なものと、リストに加える「+」付き。",
                "订单页也会列出现在镇上能建的东西：废墟房屋的修缮和空地上的店铺——每项需要什么，以及加入清单的“+”。",
                "주문 탭에 지금 마을에서 세울 수 있는 것(폐허 집 수리와 빈 자리의 가게)도 보여 줍니다. 각각 필요한 것과 목록에 넣는 '+'가 있습니다." } },
            { "Crafts for ingredients", new[]{
                "Крафт ингредиентов", "Herstellung von Zutaten", "Fabrication des ingrédients",
                "Fabricar ingredientes", "Fabricar ingredientes", "Wytwarzanie składników",
                "Malzeme üretimi", "材料の製作", "材料制作", "재료 제작" } },
            { "Shows a \"+\" next to a missing ingredient that can be crafted; it puts that craft on the list.", new[]{
                "Показывает «+» рядом с недостающим ингредиентом, который можно скрафтить; он добавляет этот крафт в список.",
                "Zeigt ein „+“ neben einer fehlenden Zutat, die man herstellen kann; es setzt diese Herstellung auf die Liste.",
                "Affiche un « + » à côté d'un ingrédient manquant qui peut être fabriqué ; il ajoute cette fabrication à la liste.",
                "Muestra un «+» junto a un ingrediente que falta y se puede fabricar; añade esa fabricación a la lista.",
                "Mostra um «+» ao lado de um ingrediente em falta que pode ser fabricado; ele põe essa fabricação na lista.",
                "Pokazuje „+” przy brakującym składniku, który można wytworzyć; dodaje to wytwarzanie do listy.",
                "Üretilebilen eksik bir malzemenin yanında \"+\" gösterir; bu üretimi listeye ekler.","製作できる足りない材料の横に「+」を表示し、その製作をリストに追加します。",
                "在可制作的缺少材料旁显示“+”，点击即把该制作加入清单。",
                "제작할 수 있는 부족한 재료 옆에 '+'를 표시하며, 누르면 그 제작을 목록에 추가합니다." } },
            { "Shift adds to the top", new[]{
                "Shift — добавить наверх", "Umschalt fügt oben ein", "Maj ajoute en tête",
                "Mayús añade arriba", "Shift adiciona no topo", "Shift dodaje na górę",
                "Shift en üste ekler", "Shiftで先頭に追加", "Shift 添加到顶部",
                "Shift로 맨 위에 추가" } },
            { "Holding Shift as well (Ctrl+Shift+right click) puts the recipe at the top of the list.", new[]{
                "Если зажать ещё и Shift (Ctrl+Shift+ПКМ), рецепт встаёт в начало списка.",
                "Wird zusätzlich Umschalt gehalten (Strg+Umschalt+Rechtsklick), kommt das Rezept an den Anfang der Liste.",
                "En maintenant aussi Maj (Ctrl+Maj+clic droit), la recette se place en tête de liste.",
                "Si además mantienes Mayús (Ctrl+Mayús+clic derecho), la receta va al principio de la lista.",
                "Segurando também Shift (Ctrl+Shift+clique direito), a receita vai para o topo da lista.",
                "Z wciśniętym też Shiftem (Ctrl+Shift+PPM) receptura trafia na początek listy.",
                "Shift'i de basılı tutarsanız (Ctrl+Shift+sağ tık) tarif listenin en üstüne gelir.","Shiftも押す（Ctrl+Shift+右クリック）と、レシピがリストの先頭に入ります。",
                "同时按住 Shift（Ctrl+Shift+右键）时，配方会加到清单顶部。",
                "Shift도 함께 누르면(Ctrl+Shift+우클릭) 레시피가 목록 맨 위에 들어갑니다." } },
            { "Log pad input", new[]{
                "Писать кнопки геймпада в лог", "Gamepad-Eingaben protokollieren",
                "Journaliser la manette", "Registrar el mando", "Registrar o controle",
                "Zapisuj pad do logu", "Gamepad girdilerini kaydet", "パッド入力をログに記録",
                "记录手柄输入", "패드 입력 기록" } },
            { "Writes every gamepad action to BepInEx/LogOutput.log, so a free button can be found.", new[]{
                "Пишет каждое действие геймпада в BepInEx/LogOutput.log, чтобы найти свободную кнопку.",
                "Schreibt jede Gamepad-Aktion in BepInEx/LogOutput.log, damit sich eine freie Taste finden lässt.",
                "Écrit chaque action de la manette dans BepInEx/LogOutput.log, pour trouver un bouton libre.",
                "Escribe cada acción del mando en BepInEx/LogOutput.log para encontrar un botón libre.",
                "Grava cada ação do controle em BepInEx/LogOutput.log, para achar um botão livre.",
                "Zapisuje każdą akcję pada w BepInEx/LogOutput.log, żeby znaleźć wolny przycisk.",
                "Boş bir tuş bulmak için her gamepad eylemini BepInEx/LogOutput.log dosyasına yazar.","空いているボタンを探せるよう、パッドの操作をすべて BepInEx/LogOutput.log に書き出します。",
                "将手柄的每个动作写入 BepInEx/LogOutput.log，便于找到空闲按键。",
                "빈 버튼을 찾을 수 있도록 패드의 모든 동작을 BepInEx/LogOutput.log에 기록합니다." } },
            { "Use L3 with the Keeper's Lantern wheel", new[]{
                "L3 вместе с колесом Keeper's Lantern", "L3 trotz Keeper's-Lantern-Rad",
                "L3 avec la roue Keeper's Lantern", "L3 con la rueda de Keeper's Lantern",
                "L3 com a roda do Keeper's Lantern", "L3 razem z kołem Keeper's Lantern",
                "Keeper's Lantern çarkıyla L3", "Keeper's Lanternのホイールとの併用でL3を使う",
                "与 Keeper's Lantern 轮盘并用 L3", "Keeper's Lantern 휠과 L3 함께 사용" } },
            { "The bindings that use the left stick press are off while another mod's Keeper's Lantern wheel is installed (it opens on any L3 hold, over the list). Turn this on to keep them.", new[]{
                "Сочетания с нажатием левого стика выключены, пока стоит колесо Keeper's Lantern из другого мода (оно открывается при любом удержании L3 поверх списка). Включите, чтобы оставить их.",
                "Die Belegungen mit Druck auf den linken Stick sind aus, solange das Keeper's-Lantern-Rad eines anderen Mods installiert ist (es öffnet sich bei jedem L3-Halten über der Liste). Einschalten, um sie zu behalten.",
                "Les raccourcis avec appui sur le stick gauche sont désactivés tant que la roue Keeper's Lantern d'un autre mod est installée (elle s'ouvre à chaque maintien de L3, par-dessus la liste). Activez pour les garder.",
                "Los atajos con pulsación del stick izquierdo están desactivados mientras esté instalada la rueda Keeper's Lantern de otro mod (se abre con cualquier L3 mantenido, sobre la lista). Actívalo para conservarlos.",
                "Os atalhos com clique do analógico esquerdo ficam desligados enquanto a roda Keeper's Lantern de outro mod estiver instalada (ela abre com qualquer L3 segurado, por cima da lista). Ligue para mantê-los.",
                "Skróty z naciśnięciem lewego drążka są wyłączone, gdy zainstalowano koło Keeper's Lantern z innego moda (otwiera się przy każdym przytrzymaniu L3, nad listą). Włącz, aby je zachować.",
                "Başka bir modun Keeper's Lantern çarkı yüklüyken sol çubuğa basma kısayolları kapalıdır (L3'e her basılı tutuşta listenin üstünde açılır). Tutmak için açın.","他のモッドのKeeper's Lanternホイールが入っている間、左スティック押し込みの割り当ては無効です（L3長押しでリストの上に開くため）。維持するにはオンにします。",
                "安装了其他模组的 Keeper's Lantern 轮盘时，左摇杆按下的绑定会关闭（按住 L3 就会在列表上方打开）。开启则保留它们。",
                "다른 모드의 Keeper's Lantern 휠이 설치되어 있으면 왼쪽 스틱 누름 입력이 꺼집니다(L3를 누르면 목록 위로 열림). 유지하려면 켜세요." } },
            { "Add to the list: hold + right click", new[]{
                "Добавить в список: удерживать + правый клик", "Zur Liste hinzufügen: halten + Rechtsklick",
                "Ajouter à la liste : maintenir + clic droit", "Añadir a la lista: mantener + clic derecho",
                "Adicionar à lista: segurar + clique direito", "Dodaj do listy: przytrzymaj + prawy klik",
                "Listeye ekle: basılı tut + sağ tık", "リストに追加：押したまま右クリック",
                "添加到清单：按住 + 右键", "목록에 추가: 누른 채 오른쪽 클릭" } },
            { "Range (distance to the chest)", new[]{
                "Дальность (расстояние до сундука)", "Reichweite (Abstand zur Kiste)",
                "Portée (distance au coffre)", "Alcance (distancia al cofre)",
                "Alcance (distância até o baú)", "Zasięg (odległość od skrzyni)",
                "Menzil (sandığa uzaklık)", "範囲（宝箱までの距離）", "范围（与箱子的距离）",
                "범위(상자까지의 거리)" } },
            { "Button names: see Settings.txt.", new[]{
                "Названия кнопок: см. Settings.txt.", "Tastennamen: siehe Settings.txt.", "Noms des boutons : voir Settings.txt.",
                "Nombres de los botones: ver Settings.txt.", "Nomes dos botões: veja Settings.txt.",
                "Nazwy przycisków: patrz Settings.txt.", "Düğme adları: Settings.txt'ye bakın.","ボタン名はSettings.txtを参照。", "按钮名称见 Settings.txt。",
                "버튼 이름은 Settings.txt 참고." } },
            { "Language", new[]{
                "Язык", "Sprache", "Langue", "Idioma", "Idioma", "Język", "Dil", "言語",
                "语言", "언어" } },
            { "Language of this mod's texts: a code such as en, ru, pt-br, zh_cn, or your own with a file in the mod's Localization folder. Empty follows the game.", new[]{
                "Язык текстов этого мода: код вроде en, ru, pt-br, zh_cn или свой, если в папке Localization мода есть файл. Пусто — язык игры.",
                "Sprache der Texte dieses Mods: ein Code wie en, ru, pt-br, zh_cn oder ein eigener, wenn der Ordner Localization des Mods eine Datei dafür hat. Leer folgt dem Spiel.",
                "Langue des textes de ce mod : un code comme en, ru, pt-br, zh_cn, ou le vôtre si le dossier Localization du mod contient un fichier. Vide : la langue du jeu.",
                "Idioma de los textos de este mod: un código como en, ru, pt-br, zh_cn, o el tuyo si la carpeta Localization del mod tiene un archivo. Vacío sigue al juego.",
                "Idioma dos textos deste mod: um código como en, ru, pt-br, zh_cn, ou o seu, se a pasta Localization do mod tiver um arquivo. Vazio segue o jogo.",
                "Język tekstów tego moda: kod jak en, ru, pt-br, zh_cn albo własny, jeśli folder Localization moda ma plik. Puste – język gry.",
                "Bu modun metinlerinin dili: en, ru, pt-br, zh_cn gibi bir kod ya da modun Localization klasöründe dosyası olan kendi kodunuz. Boşsa oyunun dilini izler.","このModの文章の言語。en、ru、pt-br、zh_cn などのコード、またはModのLocalizationフォルダにファイルがある独自のコード。空ならゲームの言語に従います。",
                "本模组文字的语言：如 en、ru、pt-br、zh_cn 的代码，或模组 Localization 文件夹中有对应文件的自定义代码。留空则跟随游戏。",
                "이 모드 문구의 언어: en, ru, pt-br, zh_cn 같은 코드, 또는 모드의 Localization 폴더에 파일이 있는 자신의 코드. 비워 두면 게임을 따릅니다." } },
            { "Take what the list needs (button in the chest window)", new[]{
                "Взять то, что нужно по списку (кнопка в окне сундука)", "Mitnehmen, was die Liste braucht (Schaltfläche im Kistenfenster)",
                "Prendre ce qu'il faut pour la liste (bouton dans la fenêtre du coffre)", "Coger lo que pide la lista (botón en la ventana del cofre)",
                "Pegar o que a lista precisa (botão na janela do baú)", "Weź to, czego potrzebuje lista (przycisk w oknie skrzyni)",
                "Listenin ihtiyacını al (sandık penceresindeki düğme)", "リストに必要な分を取る（宝箱のウィンドウのボタン）",
                "拿走清单需要的（箱子窗口中的按钮）", "목록에 필요한 것 가져오기(상자 창의 버튼)" } },
            { "Also take for Almanac pins", new[]{
                "Брать и для закреплённого в Almanac", "Auch für in Almanac Angeheftetes mitnehmen",
                "Prendre aussi pour ce qui est épinglé dans Almanac", "Coger también para lo fijado en Almanac",
                "Pegar também para o que está fixado no Almanac", "Bierz też dla przypiętych w Almanac",
                "Almanac'ta sabitlenenler için de al", "Almanac のピン留め分も取る",
                "也拿 Almanac 中固定的所需", "Almanac 고정 항목용으로도 가져오기" } },
            { "The take button and key also take what Almanac's pins still need, after the list's own needs (each pin need on its own, never added to the list's amounts). Off: only what the list needs.", new[]{
                "Кнопка и клавиша «Взять» берут также то, чего ещё не хватает закреплённому в Almanac, — после нужного по списку (каждая позиция отдельно, к количествам списка не прибавляется). Выкл.: только нужное по списку.",
                "Die Mitnehmen-Schaltfläche und -Taste nehmen auch, was dem in Almanac Angehefteten noch fehlt, nach dem Bedarf der Liste (jede Position für sich, nie zu den Mengen der Liste addiert). Aus: nur, was die Liste braucht.",
                "Le bouton et la touche « Prendre » prennent aussi ce qui manque encore à ce qui est épinglé dans Almanac, après les besoins de la liste (chaque ligne à part, jamais ajoutée aux quantités de la liste). Désactivé : seulement ce qu'il faut pour la liste.",
                "El botón y la tecla de coger también cogen lo que aún le falta a lo fijado en Almanac, después de lo que pide la lista (cada línea por separado, nunca sumada a las cantidades de la lista). Desactivado: solo lo que pide la lista.",
                "O botão e a tecla de pegar também pegam o que ainda falta ao que está fixado no Almanac, depois do que a lista precisa (cada linha à parte, nunca somada às quantidades da lista). Desligado: só o que a lista precisa.",
                "Przycisk i klawisz brania biorą też to, czego wciąż brakuje przypiętym w Almanac, po potrzebach listy (każda pozycja osobno, nigdy nie dodawana do ilości z listy). Wył.: tylko to, czego potrzebuje lista.",
                "Alma düğmesi ve tuşu, listenin ihtiyacından sonra Almanac'ta sabitlenenlerin hâlâ eksik olanını da alır (her satır ayrı, listenin miktarlarına asla eklenmez). Kapalı: yalnızca listenin ihtiyacı.","取るボタンとキーで、リストの分のあとに Almanac でピン留めしたものにまだ足りない分も取ります（それぞれ別に数え、リストの数には足しません）。オフ：リストの分だけ。",
                "拿取按钮和按键在拿完清单所需之后，也会拿 Almanac 中固定的项目还缺的东西（每项单独计算，从不加到清单的数量上）。关：只拿清单需要的。",
                "가져오기 버튼과 키가 목록에 필요한 것 다음으로 Almanac에 고정한 항목에 아직 모자란 것도 가져옵니다(항목마다 따로 세며 목록 수량에 더하지 않음). 끄기: 목록에 필요한 것만." } },
            { "Take what the list needs: key (chest window)", new[]{
                "Взять то, что нужно по списку: клавиша (окно сундука)",
                "Mitnehmen, was die Liste braucht: Taste (Kistenfenster)",
                "Prendre ce qu'il faut pour la liste : touche (fenêtre du coffre)",
                "Coger lo que pide la lista: tecla (ventana del cofre)",
                "Pegar o que a lista precisa: tecla (janela do baú)",
                "Weź to, czego potrzebuje lista: klawisz (okno skrzyni)",
                "Listenin ihtiyacını al: tuş (sandık penceresi)", "リストに必要な分を取る：キー（宝箱のウィンドウ）",
                "拿走清单需要的：按键（箱子窗口）", "목록에 필요한 것 가져오기: 키(상자 창)" } },
            { "Keyboard key that does the same as the button while a chest window is open (the button's tooltip shows it). Not read while you type in a text field. Leave it empty to turn the key off.", new[]{
                "Клавиша, которая при открытом окне сундука делает то же, что кнопка (она указана во всплывающей подсказке кнопки). Не срабатывает, пока вы вводите текст. Пусто — клавиша выключена.",
                "Taste, die bei geöffnetem Kistenfenster dasselbe tut wie die Schaltfläche (der Tooltip der Schaltfläche zeigt sie). Wird beim Tippen in ein Textfeld nicht gelesen. Leer schaltet die Taste ab.",
                "Touche qui fait la même chose que le bouton quand une fenêtre de coffre est ouverte (l'infobulle du bouton l'indique). Ignorée pendant la saisie dans un champ de texte. Vide : touche désactivée.",
                "Tecla que hace lo mismo que el botón mientras hay una ventana de cofre abierta (la descripción del botón la muestra). No se lee mientras escribes en un campo de texto. Vacía, la tecla queda desactivada.",
                "Tecla que faz o mesmo que o botão enquanto uma janela de baú está aberta (a dica do botão a mostra). Não é lida enquanto você digita em um campo de texto. Vazia, a tecla fica desligada.",
                "Klawisz, który przy otwartym oknie skrzyni robi to samo co przycisk (pokazuje go podpowiedź przycisku). Nie działa podczas pisania w polu tekstowym. Puste wyłącza klawisz.",
                "Bir sandık penceresi açıkken düğmeyle aynı işi yapan tuş (düğmenin ipucunda gösterilir). Bir metin alanına yazarken okunmaz. Boş bırakılırsa tuş kapalı olur.","宝箱のウィンドウが開いている間、ボタンと同じ働きをするキー（ボタンのツールチップに表示されます）。テキスト入力中は反応しません。空欄ならキーは無効です。",
                "打开箱子窗口时，与按钮作用相同的按键（按钮的提示中会显示）。在文本框中输入时不响应。留空则关闭该按键。",
                "상자 창이 열려 있을 때 버튼과 같은 일을 하는 키(버튼의 툴팁에 표시됩니다). 텍스트 칸에 입력하는 중에는 읽지 않습니다. 비워 두면 키가 꺼집니다." } },
            { "Shows a button in the storage header of an open chest's window that moves what the list still needs from the chests shown there into the backpack (never more than is missing, never more than fits).", new[]{
                "Показывает кнопку в заголовке склада в окне открытого сундука: она переносит в рюкзак из показанных там сундуков то, что ещё нужно по списку (не больше, чем не хватает, и не больше, чем влезает).",
                "Zeigt im Lager-Kopf des Fensters einer geöffneten Kiste eine Schaltfläche, die aus den dort gezeigten Kisten in den Rucksack legt, was die Liste noch braucht (nie mehr als fehlt, nie mehr als hineinpasst).",
                "Affiche dans l'en-tête du stockage de la fenêtre d'un coffre ouvert un bouton qui déplace vers le sac, depuis les coffres affichés, ce dont la liste a encore besoin (jamais plus que le manque, jamais plus que la place).",
                "Muestra en el encabezado del almacén de la ventana de un cofre abierto un botón que pasa a la mochila, desde los cofres mostrados allí, lo que la lista aún necesita (nunca más de lo que falta ni de lo que cabe).",
                "Mostra no cabeçalho do depósito da janela de um baú aberto um botão que passa para a mochila, dos baús ali mostrados, o que a lista ainda precisa (nunca mais do que falta nem do que cabe).",
                "Pokazuje w nagłówku składu w oknie otwartej skrzyni przycisk, który przenosi do plecaka z pokazanych tam skrzyń to, czego lista jeszcze potrzebuje (nie więcej, niż brakuje, i nie więcej, niż się mieści).",
                "Açık bir sandığın penceresinde depo başlığında, orada gösterilen sandıklardan listenin hâlâ ihtiyaç duyduğunu sırt çantasına taşıyan bir düğme gösterir (eksikten fazla değil, sığandan fazla değil).",
                "開いた宝箱のウィンドウの保管庫側ヘッダーに、そこに表示された宝箱からリストがまだ必要とする分をバックパックに移すボタンを表示します（不足分まで、入る分までです）。",
                "在打开的箱子窗口的存储侧标题处显示一个按钮，把清单还需要的东西从那里显示的箱子移到背包（不超过缺少的数量，也不超过装得下的数量）。",
                "열린 상자 창의 저장고 쪽 머리말에 목록에 아직 필요한 것을 거기 표시된 상자에서 배낭으로 옮기는 버튼을 표시합니다(부족한 만큼, 들어갈 만큼만)." } },
            { "Take what the list needs", new[]{
                "Взять то, что нужно по списку", "Mitnehmen, was die Liste braucht",
                "Prendre ce qu'il faut pour la liste", "Coger lo que pide la lista",
                "Pegar o que a lista precisa", "Weź to, czego potrzebuje lista",
                "Listenin ihtiyacını al", "リストに必要な分を取る", "拿走清单需要的",
                "목록에 필요한 것 가져오기" } },
            { "Gamepad action that, in an open chest window, moves what the list needs from the chest into the backpack. None leaves it unbound.", new[]{
                "Действие геймпада, которое в окне открытого сундука переносит из сундука в рюкзак то, что нужно по списку. None — не назначено.",
                "Gamepad-Aktion, die im Fenster einer geöffneten Kiste aus der Kiste in den Rucksack legt, was die Liste braucht. None lässt sie unbelegt.",
                "Action de manette qui, dans la fenêtre d'un coffre ouvert, déplace du coffre vers le sac ce dont la liste a besoin. None la laisse libre.",
                "Acción del mando que, en la ventana de un cofre abierto, pasa del cofre a la mochila lo que la lista necesita. None la deja sin asignar.",
                "Ação do controle que, na janela de um baú aberto, passa do baú para a mochila o que a lista precisa. None deixa sem atribuição.",
                "Akcja pada, która w oknie otwartej skrzyni przenosi ze skrzyni do plecaka to, czego potrzebuje lista. None zostawia bez przypisania.",
                "Açık sandık penceresinde, listenin ihtiyacını sandıktan sırt çantasına taşıyan oyun kolu eylemi. None atanmamış bırakır.","開いた宝箱のウィンドウで、リストに必要な分を宝箱からバックパックに移すゲームパッド操作。None なら未割り当てです。",
                "在打开的箱子窗口中，把清单需要的东西从箱子移到背包的手柄动作。None 表示不绑定。",
                "열린 상자 창에서 목록에 필요한 것을 상자에서 배낭으로 옮기는 게임패드 동작. None이면 지정하지 않습니다." } },
            { "Chests of every place count as have", new[]{
                "Сундуки всех мест считаются как «есть»", "Kisten aller Orte zählen als vorhanden",
                "Les coffres de tous les lieux comptent comme possédés", "Los cofres de todos los lugares cuentan como tenidos",
                "Os baús de todos os lugares contam como tenho", "Skrzynie wszystkich miejsc liczą się jako posiadane",
                "Her yerdeki sandıklar eldeki sayılır", "すべての場所の宝箱を所持数に数える",
                "所有地点的箱子都算作已有", "모든 장소의 상자를 보유로 계산" } },
            { "Count what lies in your chests, in every place, as \"have\" (the have/need counter and the panel), not only the backpack. Off by default: a workbench only draws from the chests of its own place. With it on, a note next to the counter says how much is carried and how much lies where you stand.", new[]{
                "Считать то, что лежит в ваших сундуках во всех местах, как «есть» (счётчик «есть/нужно» и панель), а не только рюкзак. По умолчанию выключено: верстак берёт только из сундуков своего места. Если включить, рядом со счётчиком пишется, сколько при вас и сколько лежит там, где вы стоите.",
                "Zählt, was in deinen Kisten an allen Orten liegt, als „vorhanden“ (Zähler und Panel), nicht nur den Rucksack. Standardmäßig aus: eine Werkbank nimmt nur aus den Kisten ihres Ortes. Eingeschaltet steht neben dem Zähler, wie viel getragen wird und wie viel dort liegt, wo du stehst.",
                "Compte ce qui se trouve dans vos coffres, dans tous les lieux, comme possédé (compteur et panneau), pas seulement le sac. Désactivé par défaut : un établi ne puise que dans les coffres de son lieu. Activé, une note près du compteur indique ce qui est porté et ce qui se trouve là où vous êtes.",
                "Cuenta lo que hay en tus cofres, en todos los lugares, como tenido (contador y panel), no solo la mochila. Desactivado por defecto: una mesa de trabajo solo toma de los cofres de su lugar. Activado, una nota junto al contador dice cuánto llevas y cuánto hay donde estás.",
                "Conta o que há nos seus baús, em todos os lugares, como tenho (contador e painel), não só a mochila. Desligado por padrão: uma bancada só pega dos baús do próprio lugar. Ligado, uma nota ao lado do contador diz quanto você carrega e quanto há onde você está.",
                "Liczy to, co leży w twoich skrzyniach, we wszystkich miejscach, jako posiadane (licznik i panel), a nie tylko plecak. Domyślnie wyłączone: warsztat bierze tylko ze skrzyń swojego miejsca. Po włączeniu notatka przy liczniku mówi, ile masz przy sobie, a ile leży tam, gdzie stoisz.",
                "Tüm yerlerdeki sandıklarınızda duran şeyleri yalnızca sırt çantası değil, \"eldeki\" olarak sayar (sayaç ve panel). Varsayılan kapalı: bir tezgâh yalnızca kendi yerinin sandıklarından alır. Açıkken sayacın yanındaki not, ne kadarının taşındığını ve durduğunuz yerde ne kadar olduğunu söyler.","すべての場所の宝箱にあるものも、バックパックだけでなく「所持」として数えます（カウンターとパネル）。既定ではオフ：作業台は自分の場所の宝箱からしか取りません。オンにすると、カウンターの横に持っている数と今いる場所にある数が表示されます。",
                "把所有地点箱子中的物品也算作“已有”（计数器和面板），而不只是背包。默认关闭：工作台只会取用自己所在地点的箱子。开启后，计数器旁会注明携带多少、所在位置有多少。",
                "모든 장소의 상자에 있는 물건도 배낭뿐 아니라 '보유'로 계산합니다(카운터와 패널). 기본은 꺼짐: 작업대는 자기 장소의 상자에서만 가져옵니다. 켜면 카운터 옆에 들고 있는 수와 서 있는 곳에 있는 수가 표시됩니다." } },
            { "Leave chords alone", new[]{
                "Не мешать сочетаниям", "Kombinationen freilassen", "Laisser les combinaisons",
                "Respetar combinaciones", "Respeitar combinações", "Nie przeszkadzaj kombinacjom",
                "Kombinasyonlara dokunma", "組み合わせを優先", "不干扰组合键", "조합키 비켜주기" } },
            { "A binding without a chord stays quiet while a trigger or R1 is held, so another mod can use that same button as a chord.", new[]{
                "Кнопка без сочетания молчит, пока зажат курок или R1, — тогда другой мод может использовать её в сочетании.",
                "Eine Belegung ohne Kombination schweigt, solange ein Trigger oder R1 gehalten wird, damit ein anderer Mod dieselbe Taste als Kombination nutzen kann.",
                "Une touche sans combinaison ne réagit pas tant qu'une gâchette ou R1 est enfoncée, pour qu'un autre mod l'utilise en combinaison.",
                "Un botón sin combinación no reacciona mientras se mantiene un gatillo o R1, así otro mod puede usarlo en combinación.",
                "Um botão sem combinação não reage enquanto um gatilho ou R1 estiver pressionado, para outro mod usá-lo em combinação.",
                "Przycisk bez kombinacji milczy, gdy wciśnięty jest spust lub R1, więc inny mod może go użyć w kombinacji.",
                "Kombinasyonsuz bir atama, tetik veya R1 basılıyken çalışmaz; böylece başka bir mod aynı tuşu kombinasyonda kullanabilir.","トリガーやR1を押している間は単独割り当てが反応しないので、他のMODが同じボタンを組み合わせで使えます。",
                "按住扳机或 R1 时，单键绑定不响应，这样其他模组可以把同一按键用作组合键。",
                "트리거나 R1을 누르고 있는 동안 단독 할당은 반응하지 않아, 다른 모드가 같은 버튼을 조합키로 쓸 수 있습니다." } },
            { "Add all town orders", new[]{
                "Добавить все заказы", "Alle Stadtaufträge hinzufügen", "Ajouter toutes les commandes",
                "Añadir todos los pedidos", "Adicionar todos os pedidos", "Dodaj wszystkie zamówienia",
                "Tüm siparişleri ekle", "注文をすべて追加", "添加所有订单", "모든 주문 추가" } },
            { "Adds every open town order to the list. Not set by default.", new[]{
                "Добавляет в список все открытые заказы города. По умолчанию не задана.",
                "Fügt alle offenen Stadtaufträge zur Liste hinzu. Standardmäßig nicht belegt.",
                "Ajoute à la liste toutes les commandes en cours de la ville. Non définie par défaut.",
                "Añade a la lista todos los pedidos abiertos de la ciudad. Sin asignar por defecto.",
                "Adiciona à lista todos os pedidos abertos do povoado. Sem tecla por padrão.",
                "Dodaje do listy wszystkie otwarte zamówienia miasta. Domyślnie nieprzypisany.",
                "Kasabanın tüm açık siparişlerini listeye ekler. Varsayılan olarak atanmamış.","受けている町の注文をすべてリストに追加します。既定では未設定です。",
                "把镇上所有进行中的订单加入清单。默认未设置。",
                "진행 중인 마을 주문을 모두 목록에 추가합니다. 기본값은 지정 안 됨." } },
            { "Clear the list", new[]{
                "Очистить список", "Liste leeren", "Vider la liste", "Vaciar la lista",
                "Limpar a lista", "Wyczyść listę", "Listeyi temizle", "リストを消去",
                "清空清单", "목록 지우기" } },
            { "Gamepad action that clears the whole list: the first press asks, a second press within 4 seconds clears.", new[]{
                "Действие геймпада, которое очищает весь список: первое нажатие спрашивает, второе в течение 4 секунд очищает.",
                "Gamepad-Aktion, die die ganze Liste leert: der erste Druck fragt nach, ein zweiter innerhalb von 4 Sekunden leert sie.",
                "Action de la manette qui vide toute la liste : le premier appui demande, un second dans les 4 secondes la vide.",
                "Acción del mando que vacía toda la lista: la primera pulsación pregunta y una segunda en 4 segundos la vacía.",
                "Ação do controle que limpa a lista inteira: o primeiro toque pergunta, um segundo em até 4 segundos limpa.",
                "Akcja pada, która czyści całą listę: pierwsze naciśnięcie pyta, drugie w ciągu 4 sekund czyści.",
                "Tüm listeyi temizleyen oyun kolu eylemi: ilk basış sorar, 4 saniye içindeki ikinci basış temizler.","リスト全体を消去するゲームパッド操作。1回目で確認し、4秒以内にもう一度押すと消去します。",
                "清空整个清单的手柄操作：第一次按下会确认，4秒内再按一次即清空。",
                "목록 전체를 지우는 게임패드 동작: 첫 번째 누르면 확인하고, 4초 안에 다시 누르면 지웁니다." } },
            { "Gamepad action that collapses and expands the HUD panel.", new[]{
                "Действие геймпада, которое сворачивает и разворачивает панель на экране.",
                "Gamepad-Aktion, die die Bildschirmleiste ein- und ausklappt.",
                "Action de la manette qui replie et déplie le panneau à l'écran.",
                "Acción del mando que pliega y despliega el panel en pantalla.",
                "Ação do controle que recolhe e expande o painel na tela.",
                "Akcja pada, która zwija i rozwija panel na ekranie.",
                "Ekrandaki paneli daraltıp genişleten oyun kolu eylemi.","画面のパネルを折りたたんだり広げたりするゲームパッド操作。",
                "折叠和展开屏幕面板的手柄操作。", "화면 패널을 접고 펼치는 게임패드 동작." } },
            { "Open the list", new[]{
                "Открыть список", "Liste öffnen", "Ouvrir la liste", "Abrir la lista",
                "Abrir a lista", "Otwórz listę", "Listeyi aç", "リストを開く",
                "打开清单", "목록 열기" } },
            { "Gamepad action that opens and closes the list window.", new[]{
                "Действие геймпада, которое открывает и закрывает окно списка.",
                "Gamepad-Aktion, die das Listenfenster öffnet und schließt.",
                "Action de la manette qui ouvre et ferme la fenêtre de la liste.",
                "Acción del mando que abre y cierra la ventana de la lista.",
                "Ação do controle que abre e fecha a janela da lista.",
                "Akcja pada, która otwiera i zamyka okno listy.",
                "Liste penceresini açıp kapatan gamepad eylemi.","リストウィンドウを開閉するパッドの操作。",
                "打开和关闭清单窗口的手柄动作。", "목록 창을 열고 닫는 패드 동작입니다." } },
            { "Add to the list", new[]{
                "Добавить в список", "Zur Liste hinzufügen", "Ajouter à la liste",
                "Añadir a la lista", "Adicionar à lista", "Dodaj do listy", "Listeye ekle",
                "リストに追加", "加入清单", "목록에 추가" } },
            { "Gamepad action that adds the focused recipe to the list, by the game's own name for it (RightStick, Fold, RightTrigger+RightStick for a chord...). Turn Log pad input on to see which actions each button of your pad sends.", new[]{
                "Действие геймпада, которое добавляет выбранный рецепт в список, по названию из самой игры (RightStick, Fold, RightTrigger+RightStick для сочетания…). Включите «Писать кнопки геймпада в лог», чтобы увидеть, какие действия шлёт каждая кнопка.",
                "Gamepad-Aktion, die das markierte Rezept zur Liste hinzufügt, mit dem spieleigenen Namen (RightStick, Fold, RightTrigger+RightStick für eine Kombination …). Schalte „Gamepad-Eingaben protokollieren“ ein, um zu sehen, welche Aktionen jede Taste sendet.",
                "Action de la manette qui ajoute la recette sélectionnée à la liste, sous le nom que lui donne le jeu (RightStick, Fold, RightTrigger+RightStick pour une combinaison…). Activez « Journaliser la manette » pour voir ce qu'envoie chaque bouton.",
                "Acción del mando que añade la receta seleccionada a la lista, con el nombre que le da el juego (RightStick, Fold, RightTrigger+RightStick para una combinación…). Activa «Registrar el mando» para ver qué envía cada botón.",
                "Ação do controle que adiciona a receita selecionada à lista, pelo nome que o jogo lhe dá (RightStick, Fold, RightTrigger+RightStick para uma combinação…). Ative «Registrar o controle» para ver o que cada botão envia.",
                "Akcja pada, która dodaje zaznaczoną recepturę do listy, pod nazwą z gry (RightStick, Fold, RightTrigger+RightStick dla kombinacji…). Włącz „Zapisuj pad do logu”, by zobaczyć, co wysyła każdy przycisk.",
                "Seçili tarifi listeye ekleyen gamepad eylemi, oyunun verdiği adla (RightStick, Fold, kombinasyon için RightTrigger+RightStick…). Her tuşun ne gönderdiğini görmek için «Gamepad girdilerini kaydet»i açın.","選択中のレシピをリストに追加するパッドの操作（ゲーム内の名前で指定：RightStick、Fold、組み合わせは RightTrigger+RightStick など）。各ボタンが何を送るかは「パッド入力をログに記録」をオンにすると分かります。",
                "把当前选中的配方加入清单的手柄动作，使用游戏自己的名称（RightStick、Fold，组合键如 RightTrigger+RightStick…）。打开“记录手柄输入”可查看每个按键发送的动作。",
                "선택한 레시피를 목록에 추가하는 패드 동작으로, 게임에서 쓰는 이름으로 지정합니다(RightStick, Fold, 조합키는 RightTrigger+RightStick 등). 각 버튼이 보내는 동작은 「패드 입력 기록」을 켜면 볼 수 있습니다." } },
            { "Panel size", new[]{
                "Размер панели", "Panelgröße", "Taille du panneau", "Tamaño del panel",
                "Tamanho do painel", "Rozmiar panelu", "Panel boyutu", "パネルの大きさ",
                "面板大小", "패널 크기" } },
            { "Size of the HUD panel. 1 is the size of the game's own UI.", new[]{
                "Размер панели на экране. 1 — размер интерфейса самой игры.", "Größe des HUD-Panels. 1 entspricht der Oberfläche des Spiels.",
                "Taille du panneau à l'écran. 1 correspond à l'interface du jeu.", "Tamaño del panel en pantalla. 1 es el tamaño de la interfaz del juego.",
                "Tamanho do painel na tela. 1 é o tamanho da interface do jogo.", "Rozmiar panelu na ekranie. 1 to rozmiar interfejsu gry.",
                "Ekrandaki panelin boyutu. 1, oyunun kendi arayüz boyutudur.","画面上のパネルの大きさ。1 でゲーム本来のUIと同じ大きさ。",
                "屏幕面板的大小。1 为游戏自身界面的大小。", "화면 패널의 크기입니다. 1은 게임 UI와 같은 크기입니다." } },
            { "Window size", new[]{
                "Размер окна", "Fenstergröße", "Taille de la fenêtre", "Tamaño de la ventana",
                "Tamanho da janela", "Rozmiar okna", "Pencere boyutu", "ウィンドウの大きさ",
                "窗口大小", "창 크기" } },
            { "Size of the list window. 1 is the size of the game's own windows.", new[]{
                "Размер окна списка. 1 — размер окон самой игры.", "Größe des Listenfensters. 1 entspricht den Fenstern des Spiels.",
                "Taille de la fenêtre de la liste. 1 correspond aux fenêtres du jeu.", "Tamaño de la ventana de la lista. 1 es el tamaño de las ventanas del juego.",
                "Tamanho da janela da lista. 1 é o tamanho das janelas do jogo.", "Rozmiar okna listy. 1 to rozmiar okien gry.",
                "Liste penceresinin boyutu. 1, oyunun kendi pencereleriyle aynıdır.","リストウィンドウの大きさ。1 でゲーム本来のウィンドウと同じ大きさ。",
                "清单窗口的大小。1 为游戏自身窗口的大小。", "목록 창의 크기입니다. 1은 게임 창과 같은 크기입니다." } },
            { "Icons over chests", new[]{
                "Значки над сундуками", "Symbole über Kisten", "Icônes au-dessus des coffres",
                "Iconos sobre los cofres", "Ícones sobre os baús", "Ikony nad skrzyniami",
                "Sandıkların üstünde simgeler", "宝箱の上のアイコン", "箱子上方的图标", "상자 위 아이콘" } },
            { "Small icons over the chests in this place that hold something the list still needs (an ingredient you don't carry enough of).", new[]{
                "Маленькие значки над сундуками в этом месте, где лежит то, что ещё нужно по списку (ингредиент, которого у вас с собой не хватает).",
                "Kleine Symbole über den Kisten an diesem Ort, in denen etwas liegt, das die Liste noch braucht (eine Zutat, von der du nicht genug dabeihast).",
                "De petites icônes au-dessus des coffres de ce lieu qui contiennent ce dont la liste a encore besoin (un ingrédient que vous n'avez pas assez sur vous).",
                "Pequeños iconos sobre los cofres de este lugar que guardan algo que la lista aún necesita (un ingrediente del que no llevas suficiente).",
                "Pequenos ícones sobre os baús deste lugar que guardam algo de que a lista ainda precisa (um ingrediente que você não carrega o bastante).",
                "Małe ikony nad skrzyniami w tym miejscu, w których leży coś, czego lista jeszcze potrzebuje (składnik, którego nie masz przy sobie dość).",
                "Bu yerdeki, listenin hâlâ ihtiyaç duyduğu bir şeyi (yanınızda yeterince olmayan bir malzeme) barındıran sandıkların üstünde küçük simgeler.","この場所で、リストにまだ必要なもの（手持ちが足りない材料）が入っている宝箱の上に小さなアイコンを表示します。",
                "在此处存放着清单仍需物品（你身上不够的材料）的箱子上方显示小图标。",
                "이 장소에서 목록에 아직 필요한 것(가진 수가 부족한 재료)이 들어 있는 상자 위에 작은 아이콘을 표시합니다." } },
            { "Icon size", new[]{
                "Размер значков", "Symbolgröße", "Taille des icônes", "Tamaño de los iconos",
                "Tamanho dos ícones", "Rozmiar ikon", "Simge boyutu", "アイコンのサイズ",
                "图标大小", "아이콘 크기" } },
            { "Size of the icons over the chests, in game UI pixels.", new[]{
                "Размер значков над сундуками, в пикселях интерфейса игры.", "Größe der Symbole über den Kisten, in Pixeln der Spieloberfläche.",
                "Taille des icônes au-dessus des coffres, en pixels de l'interface du jeu.", "Tamaño de los iconos sobre los cofres, en píxeles de la interfaz del juego.",
                "Tamanho dos ícones sobre os baús, em pixels da interface do jogo.", "Rozmiar ikon nad skrzyniami, w pikselach interfejsu gry.",
                "Sandıkların üstündeki simgelerin boyutu, oyun arayüzü pikseli olarak.","宝箱の上のアイコンのサイズ（ゲームUIのピクセル単位）。",
                "箱子上方图标的大小，以游戏界面像素为单位。", "상자 위 아이콘의 크기(게임 UI 픽셀 단위)." } },
            { "Shift sideways", new[]{
                "Сдвиг вбок", "Seitlich verschieben", "Décalage latéral", "Desplazar a los lados",
                "Deslocar para o lado", "Przesunięcie w bok", "Yana kaydır", "左右にずらす",
                "左右偏移", "좌우 이동" } },
            { "Moves the icons sideways from the middle of the chest's top, in game UI pixels (negative: to the left).", new[]{
                "Сдвигает значки вбок от середины верха сундука, в пикселях интерфейса игры (отрицательные значения — влево).",
                "Verschiebt die Symbole von der Mitte der Kistenoberkante zur Seite, in Pixeln der Spieloberfläche (negativ: nach links).",
                "Décale les icônes sur le côté depuis le milieu du haut du coffre, en pixels de l'interface du jeu (négatif : vers la gauche).",
                "Desplaza los iconos a los lados desde el centro de la parte superior del cofre, en píxeles de la interfaz (negativo: a la izquierda).",
                "Desloca os ícones para o lado a partir do meio do topo do baú, em pixels da interface (negativo: para a esquerda).",
                "Przesuwa ikony w bok od środka górnej krawędzi skrzyni, w pikselach interfejsu gry (ujemne: w lewo).",
                "Simgeleri sandığın üst ortasından yana kaydırır, oyun arayüzü pikseli olarak (eksi: sola).","アイコンを宝箱上端の中央から左右にずらします（ゲームUIのピクセル単位、負の値で左）。",
                "将图标从箱子顶部中央左右移动，以游戏界面像素为单位（负值：向左）。",
                "아이콘을 상자 윗면 가운데에서 좌우로 옮깁니다(게임 UI 픽셀 단위, 음수: 왼쪽)." } },
            { "Shift up", new[]{
                "Сдвиг вверх", "Nach oben verschieben", "Décalage vers le haut", "Desplazar hacia arriba",
                "Deslocar para cima", "Przesunięcie w górę", "Yukarı kaydır", "上にずらす",
                "向上偏移", "위로 이동" } },
            { "Moves the icons up from the chest's top, in game UI pixels (negative: down onto the chest).", new[]{
                "Сдвигает значки вверх от верха сундука, в пикселях интерфейса игры (отрицательные значения — вниз, на сундук).",
                "Verschiebt die Symbole von der Kistenoberkante nach oben, in Pixeln der Spieloberfläche (negativ: nach unten auf die Kiste).",
                "Décale les icônes vers le haut depuis le haut du coffre, en pixels de l'interface du jeu (négatif : vers le bas, sur le coffre).",
                "Desplaza los iconos hacia arriba desde la parte superior del cofre, en píxeles de la interfaz (negativo: hacia abajo, sobre el cofre).",
                "Desloca os ícones para cima a partir do topo do baú, em pixels da interface (negativo: para baixo, sobre o baú).",
                "Przesuwa ikony w górę od górnej krawędzi skrzyni, w pikselach interfejsu gry (ujemne: w dół, na skrzynię).",
                "Simgeleri sandığın üstünden yukarı kaydırır, oyun arayüzü pikseli olarak (eksi: aşağı, sandığın üstüne).","アイコンを宝箱の上端から上にずらします（ゲームUIのピクセル単位、負の値で宝箱の上に下げる）。",
                "将图标从箱子顶部向上移动，以游戏界面像素为单位（负值：向下移到箱子上）。",
                "아이콘을 상자 윗면에서 위로 옮깁니다(게임 UI 픽셀 단위, 음수: 아래로, 상자 위에)." } },
            { "Only chests this close to you get icons, in game world units.", new[]{
                "Значки получают только сундуки не дальше этого расстояния от вас, в единицах игрового мира.",
                "Nur Kisten in dieser Entfernung zu dir bekommen Symbole, in Einheiten der Spielwelt.",
                "Seuls les coffres à cette distance de vous ont des icônes, en unités du monde du jeu.",
                "Solo los cofres a esta distancia de ti tienen iconos, en unidades del mundo del juego.",
                "Só os baús a esta distância de você ganham ícones, em unidades do mundo do jogo.",
                "Ikony dostają tylko skrzynie w tej odległości od ciebie, w jednostkach świata gry.",
                "Yalnızca size bu kadar yakın sandıklar simge alır, oyun dünyası birimi olarak.","この距離以内の宝箱だけにアイコンを表示します（ゲーム世界の単位）。",
                "只有离你这么近的箱子才显示图标，以游戏世界单位计。",
                "이 거리 안에 있는 상자에만 아이콘을 표시합니다(게임 세계 단위)." } },
            { "Icons per chest", new[]{
                "Значков на сундук", "Symbole pro Kiste", "Icônes par coffre",
                "Iconos por cofre", "Ícones por baú", "Ikon na skrzynię",
                "Sandık başına simge", "宝箱ごとのアイコン数", "每个箱子的图标数",
                "상자당 아이콘 수" } },
            { "At most this many icons over one chest, in the list's order.", new[]{
                "Не больше стольких значков над одним сундуком, в порядке списка.",
                "Höchstens so viele Symbole über einer Kiste, in der Reihenfolge der Liste.",
                "Au plus ce nombre d'icônes au-dessus d'un coffre, dans l'ordre de la liste.",
                "Como máximo esta cantidad de iconos sobre un cofre, en el orden de la lista.",
                "No máximo esta quantidade de ícones sobre um baú, na ordem da lista.",
                "Najwyżej tyle ikon nad jedną skrzynią, w kolejności listy.",
                "Bir sandığın üstünde en fazla bu kadar simge, liste sırasıyla.","1つの宝箱の上に表示するアイコンの最大数（リストの順）。",
                "一个箱子上方最多显示的图标数，按清单顺序。",
                "상자 하나 위에 표시할 최대 아이콘 수(목록 순서)." } },
            { "Icons per row", new[]{
                "Значков в ряду", "Symbole pro Reihe", "Icônes par rangée", "Iconos por fila",
                "Ícones por linha", "Ikon w rzędzie", "Satır başına simge",
                "1列のアイコン数", "每行图标数", "한 줄당 아이콘 수" } },
            { "How many icons stand side by side over a chest; the rest go in rows above.", new[]{
                "Сколько значков стоит в ряд над сундуком; остальные — рядами выше.",
                "Wie viele Symbole nebeneinander über einer Kiste stehen; der Rest kommt in Reihen darüber.",
                "Nombre d'icônes côte à côte au-dessus d'un coffre ; les autres vont sur des rangées au-dessus.",
                "Cuántos iconos van uno al lado del otro sobre un cofre; el resto, en filas encima.",
                "Quantos ícones ficam lado a lado sobre um baú; o resto vai em linhas acima.",
                "Ile ikon stoi obok siebie nad skrzynią; reszta idzie w rzędach wyżej.",
                "Bir sandığın üstünde yan yana kaç simge durur; kalanlar üstteki satırlara gider.","宝箱の上に横に並ぶアイコンの数。残りは上の列に並ぶ。",
                "箱子上方并排显示的图标数；其余排在上面的行。",
                "상자 위에 나란히 놓이는 아이콘 수. 나머지는 위쪽 줄로 간다." } },
            { "Count your chests", new[]{
                "Учитывать сундуки", "Kisten mitzählen", "Compter les coffres",
                "Contar los cofres", "Contar os baús", "Licz skrzynie",
                "Sandıkları say", "宝箱も数える", "统计箱子", "상자도 세기" } },
            { "Next to a missing ingredient, show how many more lie in your chests and storages (+N).", new[]{
                "Рядом с недостающим ингредиентом показывать, сколько ещё лежит в ваших сундуках и складах (+N).",
                "Neben einer fehlenden Zutat anzeigen, wie viele noch in deinen Kisten und Lagern liegen (+N).",
                "À côté d'un ingrédient manquant, afficher combien il en reste dans vos coffres et stockages (+N).",
                "Junto a un ingrediente que falta, mostrar cuántos más hay en tus cofres y almacenes (+N).",
                "Ao lado de um ingrediente em falta, mostrar quantos mais há nos seus baús e depósitos (+N).",
                "Przy brakującym składniku pokazuj, ile jeszcze leży w twoich skrzyniach i składach (+N).",
                "Eksik bir malzemenin yanında sandıklarınızda ve depolarınızda kaç tane daha olduğunu gösterin (+N).","足りない材料の横に、宝箱や保管庫にあと何個あるかを表示します（+N）。",
                "在缺少的材料旁显示你的箱子和储藏室里还有多少（+N）。",
                "부족한 재료 옆에 상자와 저장고에 몇 개가 더 있는지 표시합니다(+N)." } },
            { "Panel collapsed", new[]{
                "Панель свёрнута", "Panel eingeklappt", "Panneau replié", "Panel plegado",
                "Painel recolhido", "Panel zwinięty", "Panel daraltılmış", "パネルを折りたたむ",
                "面板已折叠", "패널 접기" } },
            { "The HUD panel is collapsed to its header.", new[]{
                "Панель на экране свёрнута до заголовка.", "Das HUD-Panel ist auf die Kopfzeile eingeklappt.",
                "Le panneau est replié sur son titre.", "El panel queda plegado a su título.",
                "O painel fica recolhido ao título.", "Panel na ekranie jest zwinięty do nagłówka.",
                "Ekrandaki panel başlığına kadar daraltılır.","画面のパネルを見出しだけに折りたたみます。",
                "屏幕面板折叠为仅显示标题。", "화면 패널을 제목만 남기고 접습니다." } },
            { "Group by task", new[]{
                "По задачам", "Nach Aufgabe gruppieren", "Grouper par tâche",
                "Agrupar por tarea", "Agrupar por tarefa", "Grupuj według zadań",
                "Göreve göre grupla", "タスク別に表示", "按任务分组", "작업별로 묶기" } },
            { "The HUD panel lists ingredients under the task they belong to instead of one total list.", new[]{
                "Панель показывает ингредиенты под задачей, к которой они относятся, а не общим списком.",
                "Das HUD-Panel zeigt die Zutaten unter ihrer Aufgabe statt in einer Gesamtliste.",
                "Le panneau range les ingrédients sous leur tâche au lieu d'une liste totale.",
                "El panel muestra los ingredientes bajo su tarea en vez de una lista total.",
                "O painel mostra os ingredientes sob a tarefa a que pertencem, em vez de uma lista total.",
                "Panel pokazuje składniki pod zadaniem, do którego należą, zamiast jednej listy.",
                "Panel, malzemeleri tek bir liste yerine ait oldukları görevin altında gösterir.","パネルで材料を合計ではなく、それぞれのタスクの下に表示します。",
                "面板按所属任务列出材料，而不是一个总清单。",
                "패널이 재료를 하나의 합계 목록 대신 해당 작업 아래에 보여줍니다." } },
            { "Rows on the panel", new[]{
                "Строк на панели", "Zeilen im Panel", "Lignes du panneau",
                "Filas del panel", "Linhas do painel", "Wiersze na panelu",
                "Paneldeki satırlar", "パネルの行数", "面板行数", "패널 줄 수" } },
            { "How many ingredient rows the HUD panel shows.", new[]{
                "Сколько строк с ингредиентами показывает панель.",
                "Wie viele Zutatenzeilen das HUD-Panel zeigt.",
                "Nombre de lignes d'ingrédients affichées par le panneau.",
                "Cuántas filas de ingredientes muestra el panel.",
                "Quantas linhas de ingredientes o painel mostra.",
                "Ile wierszy ze składnikami pokazuje panel.",
                "Panelin gösterdiği malzeme satırı sayısı.","パネルに表示する材料の行数。","面板显示的材料行数。","패널에 표시할 재료 줄 수입니다." } },
            { "Offset from the top", new[]{
                "Отступ сверху", "Abstand von oben", "Décalage depuis le haut",
                "Distancia desde arriba", "Distância do topo", "Odstęp od góry",
                "Üstten uzaklık", "上からの距離", "距顶部", "위쪽 여백" } },
            { "Panel position, in game UI pixels. Dragging the panel's header changes these two.", new[]{
                "Положение панели, в пикселях интерфейса игры. Эти два значения меняются, когда вы тащите заголовок панели.",
                "Position des Panels, in Pixeln der Spieloberfläche. Beide Werte ändern sich, wenn du die Kopfzeile des Panels ziehst.",
                "Position du panneau, en pixels de l'interface du jeu. Ces deux valeurs changent quand vous faites glisser l'en-tête du panneau.",
                "Posición del panel, en píxeles de la interfaz del juego. Estos dos valores cambian al arrastrar la cabecera del panel.",
                "Posição do painel, em pixels da interface do jogo. Esses dois valores mudam quando você arrasta o cabeçalho do painel.",
                "Położenie panelu, w pikselach interfejsu gry. Te dwie wartości zmieniają się po przeciągnięciu nagłówka panelu.",
                "Panelin konumu, oyun arayüzü pikseli cinsinden. Panelin başlığını sürüklediğinizde bu iki değer değişir.","パネルの位置（ゲームUIのピクセル単位）。パネルの見出しをドラッグするとこの2つが変わります。",
                "面板位置，以游戏界面像素为单位。拖动面板标题栏会改变这两个值。",
                "패널 위치(게임 UI 픽셀 단위). 패널 머리글을 드래그하면 이 두 값이 바뀝니다." } },
            { "Offset from the right", new[]{
                "Отступ справа", "Abstand von rechts", "Décalage depuis la droite",
                "Distancia desde la derecha", "Distância da direita", "Odstęp od prawej",
                "Sağdan uzaklık", "右からの距離", "距右侧", "오른쪽 여백" } },
            { "The list window opens on the \"By task\" tab.", new[]{
                "Окно списка открывается на вкладке «По задачам».", "Das Listenfenster öffnet sich auf dem Tab „Nach Aufgabe“.",
                "La fenêtre de la liste s'ouvre sur l'onglet « Par tâche ».", "La ventana de la lista se abre en la pestaña «Por tarea».",
                "A janela da lista abre na aba «Por tarefa».", "Okno listy otwiera się na karcie „Według zadań”.",
                "Liste penceresi «Göreve göre» sekmesinde açılır.","リストウィンドウを「タスク別」タブで開きます。",
                "清单窗口打开时显示“按任务”标签页。", "목록 창이 「작업별」 탭으로 열립니다." } },
            { "Hold this and right-click a recipe to add it to the list.", new[]{
                "Зажмите её и щёлкните рецепт правой кнопкой, чтобы добавить его в список.",
                "Halte sie gedrückt und klicke mit Rechtsklick auf ein Rezept, um es zur Liste hinzuzufügen.",
                "Maintenez-la et faites un clic droit sur une recette pour l'ajouter à la liste.",
                "Mantenla pulsada y haz clic derecho en una receta para añadirla a la lista.",
                "Segure-a e clique com o botão direito numa receita para adicioná-la à lista.",
                "Przytrzymaj go i kliknij prawym przyciskiem recepturę, by dodać ją do listy.",
                "Bunu basılı tutup bir tarife sağ tıklayarak listeye ekleyin.","このキーを押しながらレシピを右クリックするとリストに追加されます。",
                "按住此键并右键点击配方，即可加入清单。",
                "이 키를 누른 채 레시피를 우클릭하면 목록에 추가됩니다." } },
            { "Collapse the panel", new[]{
                "Свернуть панель", "Panel einklappen", "Replier le panneau",
                "Plegar el panel", "Recolher o painel", "Zwiń panel", "Paneli daralt",
                "パネルを折りたたむ", "折叠面板", "패널 접기" } },
            { "Collapses and expands the HUD panel.", new[]{
                "Сворачивает и разворачивает панель на экране.", "Klappt das HUD-Panel ein und aus.",
                "Replie et déplie le panneau.", "Pliega y despliega el panel.",
                "Recolhe e expande o painel.", "Zwija i rozwija panel na ekranie.",
                "Ekrandaki paneli daraltır ve genişletir.","画面のパネルを折りたたみ・展開します。",
                "折叠或展开屏幕面板。", "화면 패널을 접고 펼칩니다." } },
            { "Opens and closes the shopping list window.", new[]{
                "Открывает и закрывает окно списка покупок.", "Öffnet und schließt das Fenster der Einkaufsliste.",
                "Ouvre et ferme la fenêtre de la liste de courses.", "Abre y cierra la ventana de la lista de compras.",
                "Abre e fecha a janela da lista de compras.", "Otwiera i zamyka okno listy zakupów.",
                "Alışveriş listesi penceresini açar ve kapatır.","買い物リストのウィンドウを開閉します。",
                "打开和关闭购物清单窗口。", "쇼핑 목록 창을 열고 닫습니다." } },
            { "A shopping list kept per save slot: add recipes, buildings, quests and town orders; it crosses off by itself and adds up across tasks. Shows what to bring on a panel, in a window and over chests.", new[]{
                "Список покупок для каждого слота сохранения: добавляйте рецепты, постройки, задания и заказы города; он вычёркивается сам и суммирует по всем задачам. Показывает, что взять с собой, на панели, в окне и над сундуками.",
                "Eine Einkaufsliste pro Speicherstand: Rezepte, Gebäude, Quests und Stadtaufträge hinzufügen; sie hakt sich selbst ab und rechnet über alle Aufgaben zusammen. Zeigt, was mitzunehmen ist, auf einem Panel, in einem Fenster und über Kisten.",
                "Une liste de courses par emplacement de sauvegarde : ajoutez recettes, bâtiments, quêtes et commandes de la ville ; elle se coche toute seule et additionne toutes les tâches. Montre quoi apporter sur un panneau, dans une fenêtre et au-dessus des coffres.",
                "Una lista de compras por ranura de guardado: añade recetas, edificios, misiones y pedidos de la ciudad; se tacha sola y suma todas las tareas. Muestra qué llevar en un panel, en una ventana y sobre los cofres.",
                "Uma lista de compras por slot de save: adicione receitas, construções, missões e pedidos do povoado; ela se risca sozinha e soma todas as tarefas. Mostra o que levar em um painel, em uma janela e sobre os baús.",
                "Lista zakupów osobna dla każdego slotu zapisu: dodawaj receptury, budynki, misje i zamówienia miasta; sama się skreśla i sumuje wszystkie zadania. Pokazuje, co zabrać, na panelu, w oknie i nad skrzyniami.",
                "Kayıt yuvası başına bir alışveriş listesi: tarifleri, yapıları, görevleri ve kasaba siparişlerini ekleyin; kendiliğinden işaretlenir ve tüm görevleri toplar. Neyin getirileceğini bir panelde, bir pencerede ve sandıkların üstünde gösterir.","セーブスロットごとの買い物リスト。レシピ、建物、クエスト、町の注文を追加でき、自動で消え、すべてのタスクを合計します。持っていくものをパネル、ウィンドウ、宝箱の上に表示します。",
                "每个存档位独立的清单：可添加配方、建筑、任务和城镇订单；自动划掉，并汇总所有任务。在面板、窗口和箱子上方显示需要携带的东西。",
                "저장 슬롯마다 따로 두는 쇼핑 목록: 레시피, 건물, 퀘스트, 마을 주문을 추가하면 저절로 지워지고 모든 작업을 합산합니다. 챙겨 갈 것을 패널, 창, 상자 위에 보여 줍니다." } },
        };
    }
}
