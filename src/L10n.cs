/*
 * Turns a text key into the string shown in the current game language. T asks ExtLoc for an
 * override first, then reads the built-in row for the key and picks a column through Index,
 * falling back to the English cell and finally to the key itself. Index maps the language string
 * from ExtLoc.Lang() to a position in Langs by prefix and caches the result in _lang and _idx, so
 * the scan reruns only when that string changes. F wraps T with string.Format for texts that take
 * one argument. No initialisation call is needed: the cache fills itself on the first lookup.
 */
using System.Collections.Generic;

namespace GK2ShoppingList;

/// <summary>
/// All members are static and the only mutable state is the two cache fields below, so callers
/// anywhere can ask for text at any time without setting anything up first, and a change of
/// language is picked up by the next call.
/// </summary>
internal static class L10n
{
    /// <summary>
    /// Column order for every row of Table: cell i of each string array is the text for Langs[i]. A
    /// new language has to be appended here and given a cell at that same position in every row, or
    /// the rows and this list drift apart. Position 0, English, is the fallback both for languages
    /// that match nothing and for empty cells. No code here is a prefix of another, so the
    /// first-match scan in Index cannot land on a shorter code listed earlier.
    /// </summary>
    private static readonly string[] Langs =
    { "en", "ru", "de", "fr", "es", "pt", "pl", "tr", "ja", "zh", "ko" };

    // T(key) = pack first, then this table; an empty cell falls back to English.
    private static readonly Dictionary<string, string[]> Table =
        new Dictionary<string, string[]>
    {
        // names
        ["Tasks"] = new[] { "Tasks", "Задачи", "Aufgaben", "Tâches", "Tareas",
            "Tarefas", "Zadania", "Görevler", "タスク", "任务", "작업" },
        ["Bring"] = new[] { "Bring", "Взять", "Mitnehmen", "À apporter", "Llevar",
            "Levar", "Zabrać", "Getir", "持参", "携带", "챙길 것" },
        ["Title"] = new[] { "Shopping list", "Список покупок", "Einkaufsliste",
            "Liste de courses", "Lista de compras", "Lista de compras",
            "Lista zakupów", "Alışveriş listesi", "買い物リスト", "购物清单", "쇼핑 목록" },

        // the opener's wheel segment
        ["WheelOpen"] = new[] { "Open the list", "Открыть список",
            "Liste öffnen", "Ouvrir la liste", "Abrir la lista",
            "Abrir a lista", "Otwórz listę", "Listeyi aç",
            "リストを開く", "打开清单", "목록 열기" },

        // the list window
        ["Total"] = new[] { "Total", "Итого", "Gesamt", "Total", "Total",
            "Total", "Razem", "Toplam", "合計", "合计", "합계" },
        ["ByTask"] = new[] { "By task", "По задачам", "Nach Aufgabe", "Par tâche",
            "Por tarea", "Por tarefa", "Według zadań", "Göreve göre",
            "タスク別", "按任务", "작업별" },
        ["Empty"] = new[] {
            "The list is empty.\nCtrl+RMB a recipe in a craft\nor build window\nor a quest in the quest tree",
            "Список пуст.\nCtrl+ПКМ по рецепту в окне\nкрафта или стройки\nили по заданию в дереве заданий",
            "Die Liste ist leer.\nStrg+Rechtsklick auf ein Rezept\nim Herstellungs- oder Baufenster\noder auf eine Quest im Questbaum",
            "La liste est vide.\nCtrl+clic droit sur une recette\ndans une fenêtre de fabrication ou de construction\nou sur une quête dans l'arbre des quêtes",
            "La lista está vacía.\nCtrl+clic derecho en una receta\nen la ventana de fabricación o construcción\no en una misión del árbol de misiones",
            "A lista está vazia.\nCtrl+clique direito em uma receita\nna janela de fabricação ou construção\nou em uma missão na árvore de missões",
            "Lista jest pusta.\nCtrl+PPM na recepturze w oknie\nwytwarzania lub budowy\nlub na misji w drzewie misji",
            "Liste boş.\nÜretim veya inşa penceresinde\nbir tarife Ctrl+Sağ tık\nveya görev ağacındaki bir göreve",
            "リストは空です。\n製作・建設画面でレシピを\nCtrl+右クリック\nクエストツリーのクエストでも可",
            "清单为空。\n在制作或建造窗口中\nCtrl+右键点击配方\n或任务树中的任务",
            "목록이 비어 있습니다.\n제작 또는 건설 창에서\n레시피를 Ctrl+우클릭\n또는 퀘스트 트리의 퀘스트를" },
        ["AllDone"] = new[] { "All collected", "Всё собрано", "Alles gesammelt",
            "Tout est réuni", "Todo reunido", "Tudo reunido", "Wszystko zebrane",
            "Hepsi toplandı", "すべて揃いました", "已全部备齐", "모두 모음" },
        ["More"] = new[] { "…and {0}", "…ещё {0}", "…und {0}", "…et {0}",
            "…y {0}", "…e {0}", "…i {0}", "…ve {0}", "…他{0}", "…还有{0}", "…외 {0}" },
        ["AddedTop"] = new[] { "On top: ", "Наверх: ", "Ganz oben: ", "En tête : ",
            "Arriba: ", "No topo: ", "Na górę: ", "En üste: ", "先頭に追加: ",
            "置顶：", "맨 위에 추가: " },

        ["Place"] = new[] { "Where: {0}", "Где: {0}", "Wo: {0}", "Où : {0}",
            "Dónde: {0}", "Onde: {0}", "Gdzie: {0}", "Nerede: {0}",
            "場所：{0}", "地点：{0}", "장소: {0}" },
        ["PlaceAll"] = new[] { "everywhere", "везде", "überall", "partout",
            "en todas partes", "em todo lugar", "wszędzie", "her yer",
            "すべて", "全部", "전체" },

        ["TownRepairs"] = new[] { "Town repairs ({0})", "Ремонт в городе ({0})",
            "Reparaturen in der Stadt ({0})", "Réparations en ville ({0})",
            "Reparaciones en la ciudad ({0})", "Reparos no povoado ({0})",
            "Naprawy w mieście ({0})", "Kasabada onarım ({0})",
            "町の修理（{0}）", "镇上的修缮（{0}）", "마을 수리 ({0})" },
        ["TownShops"] = new[] { "Shops to open ({0})", "Лавки ({0})",
            "Läden zum Eröffnen ({0})", "Boutiques à ouvrir ({0})",
            "Tiendas por abrir ({0})", "Lojas para abrir ({0})",
            "Sklepy do otwarcia ({0})", "Açılabilecek dükkânlar ({0})",
            "開ける店（{0}）", "可开的店铺（{0}）", "열 수 있는 가게 ({0})" },
        ["MoreAbove"] = new[] { "…{0} above", "…ещё {0} выше",
            "…{0} weiter oben", "…{0} au-dessus", "…{0} más arriba",
            "…{0} acima", "…{0} wyżej", "…yukarıda {0}", "…上に{0}",
            "…上方还有{0}", "…위에 {0}" },
        ["NothingHere"] = new[] { "Nothing on the list for {0}", "Для «{0}» в списке ничего нет",
            "Nichts auf der Liste für {0}", "Rien dans la liste pour {0}",
            "Nada en la lista para {0}", "Nada na lista para {0}",
            "Nic na liście dla: {0}", "{0} için listede bir şey yok",
            "{0}の項目はありません", "清单中没有{0}的项目", "{0}에 해당하는 항목이 없습니다" },
        ["Added"] = new[] { "Added: ", "В список: ", "Hinzugefügt: ", "Ajouté : ",
            "Añadido: ", "Adicionado: ", "Dodano: ", "Eklendi: ", "追加: ",
            "已添加：", "추가됨: " },
        ["NothingToBring"] = new[] { "nothing to bring", "брать с собой ничего не нужно",
            "nichts mitzunehmen", "rien à apporter", "nada que llevar", "nada para levar",
            "nic do zabrania", "getirilecek bir şey yok", "持参するものはありません",
            "无需携带", "챙길 것 없음" },
        ["AnswerNoItems"] = new[] { "this answer needs no items", "для этого ответа предметы не нужны",
            "diese Antwort braucht keine Gegenstände", "cette réponse ne demande aucun objet",
            "esta respuesta no pide objetos", "esta resposta não pede itens",
            "ta odpowiedź nie wymaga przedmiotów", "bu cevap eşya istemiyor",
            "この返答にアイテムは不要です", "该回答不需要物品", "이 답변은 아이템이 필요 없습니다" },
        ["PinsTitle"] = new[] { "Almanac pins", "Закреплено в Almanac", "In Almanac angeheftet",
            "Épinglé dans Almanac", "Fijado en Almanac", "Fixado no Almanac", "Przypięte w Almanac",
            "Almanac'ta sabitlenenler", "Almanac のピン留め", "Almanac 中固定的", "Almanac 고정 항목" },
        ["PinAlt"] = new[] { "{0} (any of {1})", "{0} (любой из {1})", "{0} (eins von {1})", "{0} (l'un des {1})",
            "{0} (cualquiera de {1})", "{0} (qualquer um de {1})", "{0} (dowolny z {1})", "{0} ({1} türden biri)",
            "{0}（{1}種のどれか）", "{0}（{1} 种中任一）", "{0}({1}종 중 아무거나)" },

        // taking a chest's items out — only what the lists still need,
        // and only what the backpack has room for
        ["TakeButton"] = new[] { "Take what the list needs", "Взять то, что нужно по списку",
            "Mitnehmen, was die Liste braucht", "Prendre ce qu'il faut pour la liste",
            "Coger lo que pide la lista", "Pegar o que a lista precisa",
            "Weź to, czego potrzebuje lista", "Listenin ihtiyacını al",
            "リストに必要な分を取る", "拿走清单需要的", "목록에 필요한 것 가져오기" },
        ["TakeNothing"] = new[] { "nothing in this chest that the list still needs",
            "в этом сундуке нет того, что ещё нужно по списку",
            "nichts in dieser Kiste, was die Liste noch braucht",
            "rien dans ce coffre dont la liste ait encore besoin",
            "nada en este cofre que la lista aún necesite",
            "nada neste baú de que a lista ainda precise",
            "w tej skrzyni nie ma niczego, czego lista jeszcze potrzebuje",
            "bu sandıkta listenin hâlâ ihtiyaç duyduğu bir şey yok",
            "この宝箱にリストがまだ必要とするものはありません", "此箱子里没有清单还需要的东西",
            "이 상자에는 목록에 아직 필요한 것이 없습니다" },
        ["TakeFull"] = new[] { "no room in the backpack", "в рюкзаке нет места",
            "kein Platz im Rucksack", "plus de place dans le sac",
            "no hay sitio en la mochila", "sem espaço na mochila",
            "brak miejsca w plecaku", "sırt çantasında yer yok",
            "バックパックに空きがありません", "背包没有空间了", "배낭에 공간이 없습니다" },
        ["TakeFullShort"] = new[] { "(the backpack is full)", "(рюкзак полон)",
            "(Rucksack voll)", "(sac plein)", "(mochila llena)", "(mochila cheia)",
            "(plecak pełny)", "(sırt çantası dolu)", "（バックパックがいっぱい）",
            "（背包已满）", "(배낭이 가득 참)" },
        ["TakeDone"] = new[] { "took {0}", "взято: {0}", "mitgenommen: {0}",
            "pris : {0}", "cogido: {0}", "pegou: {0}", "wzięto: {0}",
            "alındı: {0}", "取った: {0}", "已拿走：{0}", "가져옴: {0}" },
        ["QuestNoItems"] = new[] { "this quest asks for no items", "для этого задания ничего носить не нужно",
            "diese Quest verlangt keine Gegenstände", "cette quête ne demande aucun objet",
            "esta misión no pide objetos", "esta missão não pede itens",
            "ta misja nie wymaga przedmiotów", "bu görev eşya istemiyor",
            "このクエストにアイテムは不要です", "该任务不需要物品", "이 퀘스트는 아이템이 필요 없습니다" },

        // gamepad hints
        ["PadSelect"] = new[] { "select", "выбрать", "wählen", "choisir",
            "elegir", "escolher", "wybierz", "seç", "決定", "选择", "선택" },
        ["PadClose"] = new[] { "close", "закрыть", "schließen", "fermer",
            "cerrar", "fechar", "zamknij", "kapat", "閉じる", "关闭", "닫기" },
        ["PadTabs"] = new[] { "tabs", "вкладки", "Tabs", "onglets", "pestañas",
            "abas", "karty", "sekmeler", "タブ", "标签", "탭" },
        ["PadAddHint"] = new[] { "add to the list", "добавить в список",
            "zur Liste", "ajouter à la liste", "añadir a la lista",
            "adicionar à lista", "dodaj do listy", "listeye ekle",
            "リストに追加", "加入清单", "목록에 추가" },

        ["OrdersAdded"] = new[] { "Town orders added: {0}", "Добавлено заказов: {0}",
            "Stadtaufträge hinzugefügt: {0}", "Commandes ajoutées : {0}",
            "Pedidos añadidos: {0}", "Pedidos adicionados: {0}",
            "Dodano zamówień: {0}", "Eklenen siparişler: {0}",
            "注文を追加：{0}", "已添加订单：{0}", "추가된 주문: {0}" },
        ["OrdersAlready"] = new[] { "All town orders are on the list already",
            "Все заказы уже в списке", "Alle Stadtaufträge stehen schon auf der Liste",
            "Toutes les commandes sont déjà dans la liste", "Todos los pedidos ya están en la lista",
            "Todos os pedidos já estão na lista", "Wszystkie zamówienia są już na liście",
            "Tüm siparişler zaten listede", "注文はすべてリストにあります",
            "所有订单都已在清单中", "모든 주문이 이미 목록에 있습니다" },
        ["OrdersNone"] = new[] { "No open town orders", "Открытых заказов нет",
            "Keine offenen Stadtaufträge", "Aucune commande en cours",
            "No hay pedidos abiertos", "Nenhum pedido aberto",
            "Brak otwartych zamówień", "Açık sipariş yok",
            "受けている注文はありません", "没有进行中的订单", "진행 중인 주문이 없습니다" },

        ["ClearAll"] = new[] { "Clear all", "Очистить всё", "Alles löschen",
            "Tout effacer", "Borrar todo", "Limpar tudo", "Wyczyść wszystko",
            "Tümünü temizle", "すべて消去", "全部清除", "모두 지우기" },

        ["LayoutBtn"] = new[] { "Layout from clipboard", "Схема из буфера",
            "Aufbau aus Zwischenablage", "Plan du presse-papiers",
            "Diseño del portapapeles", "Projeto da área de transferência",
            "Układ ze schowka", "Panodan düzen", "クリップボードの配置",
            "剪贴板布局", "클립보드 배치" },
        ["LayoutNone"] = new[] { "No blueprint on the clipboard. Copy a GK2BP1: string first.",
            "В буфере нет чертежа. Сначала скопируйте строку GK2BP1:.",
            "Keine Blaupause in der Zwischenablage. Kopiere zuerst eine GK2BP1:-Zeichenfolge.",
            "Aucun schéma dans le presse-papiers. Copiez d'abord une chaîne GK2BP1:.",
            "No hay ningún plano en el portapapeles. Copia primero una cadena GK2BP1:.",
            "Nenhuma planta na área de transferência. Copie antes uma sequência GK2BP1:.",
            "Brak projektu w schowku. Najpierw skopiuj ciąg GK2BP1:.",
            "Panoda taslak yok. Önce bir GK2BP1: dizisi kopyalayın.",
            "クリップボードに設計図がありません。先にGK2BP1:の文字列をコピーしてください。",
            "剪贴板中没有施工图。请先复制以 GK2BP1: 开头的字符串。",
            "클립보드에 설계도가 없습니다. 먼저 GK2BP1: 문자열을 복사하세요." },
        ["LayoutBad"] = new[] { "That blueprint could not be read.",
            "Не удалось прочитать этот чертёж.",
            "Diese Blaupause konnte nicht gelesen werden.",
            "Impossible de lire ce schéma.",
            "No se pudo leer ese plano.",
            "Não foi possível ler essa planta.",
            "Nie udało się odczytać tego projektu.",
            "Bu taslak okunamadı.",
            "この設計図は読み取れませんでした。", "无法读取该施工图。",
            "이 설계도를 읽을 수 없습니다." },
        ["LayoutName"] = new[] { "Factory layout", "Схема фабрики",
            "Fabrikaufbau", "Agencement d'usine", "Diseño de fábrica",
            "Projeto da fábrica", "Układ fabryki", "Fabrika düzeni",
            "工場の配置", "工厂布局", "공장 배치" },
        ["LayoutPower"] = new[] { "{0} power", "{0} энергии", "{0} Energie",
            "{0} d'énergie", "{0} de energía", "{0} de energia",
            "{0} energii", "{0} güç", "動力{0}", "动力 {0}", "동력 {0}" },
        ["LayoutPieces"] = new[] { "{0} pieces", "деталей: {0}", "{0} Teile",
            "{0} pièces", "{0} piezas", "{0} peças", "elementów: {0}",
            "{0} parça", "{0}個", "{0}件", "{0}개" },
        ["LayoutNote"] = new[] {
            "Not counted: {0} pieces with no build price. Not unlocked yet: {1}.",
            "Не учтено: деталей без цены — {0}. Ещё не открыто: {1}.",
            "Nicht gezählt: {0} Teile ohne Baupreis. Noch nicht freigeschaltet: {1}.",
            "Non comptées : {0} pièces sans prix. Pas encore débloquées : {1}.",
            "No contadas: {0} piezas sin precio. Aún no desbloqueadas: {1}.",
            "Não contadas: {0} peças sem preço. Ainda não desbloqueadas: {1}.",
            "Nie policzono: {0} elementów bez ceny. Jeszcze nieodblokowane: {1}.",
            "Sayılmayan: fiyatsız {0} parça. Henüz açılmamış: {1}.",
            "未計上：価格のない部品 {0} 個。未解放：{1} 個。",
            "未计入：无价格的部件 {0} 个。尚未解锁：{1} 个。",
            "제외됨: 가격 없는 부품 {0}개. 아직 해금되지 않음: {1}개." },
        ["ListCleared"] = new[] { "The list is empty", "Список пуст", "Die Liste ist leer", "La liste est vide",
            "La lista está vacía", "A lista está vazia", "Lista jest pusta", "Liste boş",
            "リストは空です", "清单为空", "목록이 비었습니다" },
        ["ClearConfirm"] = new[] { "Clear {0}? Press again", "Удалить {0}? Нажмите ещё раз",
            "{0} löschen? Nochmal drücken", "Effacer {0} ? Appuyez encore",
            "¿Borrar {0}? Pulsa otra vez", "Limpar {0}? Pressione de novo",
            "Usunąć {0}? Naciśnij ponownie", "{0} silinsin mi? Tekrar basın",
            "{0}件消去？もう一度押す", "清除{0}项？再按一次", "{0}개 지우기? 한 번 더 누르세요" },

        // the town's Orders list
        ["Orders"] = new[] { "Orders", "Заказы", "Aufträge", "Commandes",
            "Pedidos", "Pedidos", "Zlecenia", "Siparişler", "注文", "订单", "주문" },
        ["NoOrders"] = new[] { "No orders taken.\nThe town hands them out once a week.",
            "Заказов нет.\nГород выдаёт их раз в неделю.",
            "Keine Aufträge.\nDie Stadt vergibt sie einmal pro Woche.",
            "Aucune commande.\nLa ville en donne une fois par semaine.",
            "No hay pedidos.\nLa ciudad los da una vez por semana.",
            "Nenhum pedido.\nO povoado os dá uma vez por semana.",
            "Brak zleceń.\nMiasto wydaje je raz w tygodniu.",
            "Sipariş yok.\nKasaba haftada bir verir.",
            "注文はありません。\n町は週に一度出します。",
            "没有订单。\n镇上每周发放一次。",
            "주문이 없습니다.\n마을은 주 1회 내놓습니다." },
        ["StorageHint"] = new[] { "+N Home: that many more lie in your chests there",
            "+N Дом — столько ещё лежит в ваших сундуках там",
            "+N Zuhause: so viele liegen dort noch in deinen Kisten",
            "+N Maison : autant dans vos coffres là-bas",
            "+N Casa: esa cantidad más hay en tus cofres allí",
            "+N Casa: essa quantidade a mais nos seus baús lá",
            "+N Dom: tyle jeszcze leży tam w twoich skrzyniach",
            "+N Ev: oradaki sandıklarında bu kadar daha var",
            "+N 家: そこの宝箱にある数", "+N 家：那里的箱子里还有这么多",
            "+N 집: 그곳 상자에 더 있는 수량" },
        ["Here"] = new[] { "here", "здесь", "hier", "ici", "aquí", "aqui",
            "tutaj", "burada", "ここ", "这里", "여기" },
        ["Elsewhere"] = new[] { "elsewhere", "в другом месте", "anderswo", "ailleurs",
            "en otro sitio", "em outro lugar", "gdzie indziej", "başka yerde",
            "他の場所", "其他地方", "다른 곳" },
        ["AddAllOrders"] = new[] { "Add all town orders", "Добавить все заказы города",
            "Alle Stadtaufträge hinzufügen", "Ajouter toutes les commandes de la ville",
            "Añadir todos los pedidos de la ciudad", "Adicionar todos os pedidos do povoado",
            "Dodaj wszystkie zamówienia miasta", "Tüm kasaba siparişlerini ekle",
            "町の注文をすべて追加", "添加所有城镇订单", "마을 주문 모두 추가" },
        ["AlchemyFrom"] = new[] { "alchemy: {0}", "алхимия: {0}", "Alchemie: {0}",
            "alchimie : {0}", "alquimia: {0}", "alquimia: {0}", "alchemia: {0}",
            "simya: {0}", "錬金術: {0}", "炼金：{0}", "연금술: {0}" },
        ["AlchemyMix"] = new[] { "an alchemy mix", "алхимическая смесь", "eine Alchemie-Mischung",
            "un mélange alchimique", "una mezcla alquímica", "uma mistura alquímica",
            "mikstura alchemiczna", "bir simya karışımı", "錬金の調合",
            "炼金混合物", "연금술 혼합물" },
        ["InBag"] = new[] { "bag {0}", "в сумке {0}", "Rucksack {0}", "sac {0}",
            "mochila {0}", "mochila {0}", "plecak {0}", "çanta {0}",
            "バッグ {0}", "背包 {0}", "배낭 {0}" },
        ["InHere"] = new[] { "here {0}", "здесь {0}", "hier {0}", "ici {0}", "aquí {0}",
            "aqui {0}", "tu {0}", "burada {0}", "ここ {0}", "此处 {0}", "여기 {0}" },
        ["OrdersHint"] = new[] { "Goods go on the pallets in the Town Warehouse",
            "Товар кладётся на поддоны городского склада",
            "Waren auf die Paletten im Stadt-Lagerhaus legen",
            "Les marchandises vont sur les palettes de l'Entrepôt de la Ville",
            "La mercancía va en los palés del almacén de la ciudad",
            "A mercadoria vai nos paletes do armazém do povoado",
            "Towar kładzie się na paletach w miejskim magazynie",
            "Mallar Kasaba Ambarı'nın paletlerine konur",
            "品物は町の倉庫のパレットに置きます", "货物放在小镇仓库的托盘上",
            "물건은 마을 창고 팰릿에 둡니다" },
        ["OrdersToday"] = new[] { "New orders can be taken today {0}", "Сегодня можно взять новые заказы {0}",
            "Heute gibt es neue Aufträge {0}", "De nouvelles commandes aujourd'hui {0}",
            "Hoy se pueden tomar nuevos pedidos {0}", "Hoje dá para pegar novos pedidos {0}",
            "Dziś można wziąć nowe zlecenia {0}", "Bugün yeni sipariş alınabilir {0}",
            "今日は新しい注文を受けられます {0}", "今天可以接新订单 {0}", "오늘 새 주문을 받을 수 있습니다 {0}" },
        ["OrdersInDays"] = new[] { "New orders in {0} d. {1}", "Новые заказы через {0} дн. {1}",
            "Neue Aufträge in {0} T. {1}", "Nouvelles commandes dans {0} j. {1}",
            "Nuevos pedidos en {0} d. {1}", "Novos pedidos em {0} d. {1}",
            "Nowe zlecenia za {0} dn. {1}", "Yeni siparişler {0} gün sonra {1}",
            "新しい注文は{0}日後 {1}", "{0} 天后有新订单 {1}", "새 주문까지 {0}일 {1}" },
        ["OrderUrgent"] = new[] { "urgent: all at once", "срочный: всё сразу", "eilig: alles auf einmal",
            "urgent : tout d'un coup", "urgente: todo de una vez", "urgente: tudo de uma vez",
            "pilne: wszystko naraz", "acil: hepsi bir seferde", "緊急: 一度に全部",
            "紧急：一次凑齐", "긴급: 한 번에 전부" },
        ["OrderReady"] = new[] { "ready — collect", "готов — забрать", "fertig – abholen",
            "prête — à récupérer", "listo — recoger", "pronto — recolher",
            "gotowe — odbierz", "hazır — teslim alın", "完了 — 受け取る",
            "已完成 — 领取", "완료 — 수령" },
        ["OrderOnPallets"] = new[] { "all there, counted tonight", "всё на месте, зачтут ночью",
            "alles da, wird heute Nacht gezählt", "tout y est, compté cette nuit",
            "todo listo, se cuenta esta noche", "tudo lá, contado esta noite",
            "wszystko jest, liczone tej nocy", "hepsi hazır, bu gece sayılır",
            "揃った、今夜カウント", "已齐，今晚结算", "모두 준비됨, 오늘 밤 집계" },
        ["OrderCounted"] = new[] { "{0} counted in", "зачтено {0}", "{0} angerechnet",
            "{0} comptés", "{0} contados", "{0} contados", "zaliczono {0}",
            "{0} sayıldı", "{0}個 計上済み", "已计入 {0}", "{0} 반영됨" },
    };

    /// <summary>
    /// The language string that _idx was last computed for. It starts null, so the first non-null
    /// value from ExtLoc.Lang() triggers a scan. If ExtLoc.Lang() returns null, it equals this
    /// initial null, the scan is skipped and Index returns 0, English.
    /// </summary>
    private static string _lang;
    /// <summary>
    /// Cached column into every Table row for _lang; the default 0 means English until a scan finds
    /// a match.
    /// </summary>
    private static int _idx;

    /// <summary>
    /// Column of the current language in every Table row. The getter only ever stores 0 or a loop
    /// index below Langs.Length, so the value is always a valid position in Langs, 0 to 10, and
    /// safe for indexing a row that has a cell for each language.
    /// </summary>
    public static int Index
    {
        // Asks for the language on every read but redoes the prefix scan only when the returned
        // string differs from the cached one, so switching the game language at runtime takes
        // effect on the next lookup with no reset call.
        get
        {
            // Called on each read of Index, which means once per T call, so its cost is paid for
            // every piece of text looked up.
            string l = ExtLoc.Lang();
            // Compares the string values: the same language text returned again skips the loop and
            // reuses _idx.
            if (l != _lang)
            {
                // The cache is updated and the column reset to English before scanning, so an
                // unmatched language such as "it" ends at column 0 instead of keeping the previous
                // language's column.
                _lang = l; _idx = 0;
                // Prefix matching lets regional forms land on their base language: "pt-BR" starts
                // with "pt" and gives 5, "zh-Hans" gives 9, "ko" gives 10. StartsWith is
                // case-sensitive and every code here is lower case, so a value such as "PT-br"
                // matches nothing and falls to English.
                for (int i = 0; i < Langs.Length; i++)
                    if (l.StartsWith(Langs[i])) { _idx = i; break; }
            }
            // Same value on every call until ExtLoc.Lang() returns a different string.
            return _idx;
        }
    }

    /// <summary>
    /// Resolves a key in three steps: an external override, then the built-in cell for the current
    /// column, then the English cell. A key found nowhere is returned unchanged, so a misspelt or
    /// new key shows on screen as the raw key rather than as an error or a blank.
    /// </summary>
    public static string T(string key)
    {
        string ext;
        // An override wins even over a filled built-in cell, and its text is returned as it is;
        // the empty-cell fallback below does not apply to it, so an empty override shows as empty.
        if (ExtLoc.TryGet(key, out ext)) return ext;
        string[] row;
        // Unknown key: the key itself is the result, for example T("Foo") returns "Foo".
        if (!Table.TryGetValue(key, out row)) return key;
        // Every row must have a cell for each entry of Langs; a shorter row would make this
        // indexing throw once Index points past its end, and the exception is not caught here.
        string s = row[Index];
        // Worked case: with Index 9 and a row whose cell 9 is null or "", row[0] is returned, so
        // the player sees the English text instead of nothing.
        return string.IsNullOrEmpty(s) ? row[0] : s;
    }

    /// <summary>
    /// Formats a text that takes one argument, for example F("Place", "Home") gives "Where: Home"
    /// in English. The text may only use {0}: rows such as PinAlt, LayoutNote and OrdersInDays also
    /// use {1}, and string.Format throws FormatException for them here because only one argument is
    /// passed, so those keys need string.Format with both arguments. A stray brace in a built-in or
    /// override text throws the same way.
    /// </summary>
    public static string F(string key, object arg)
    {
        // The argument goes through string.Format's normal conversion, so a number prints in the
        // current culture's format and a null argument becomes an empty string. An unknown key
        // comes back from T as the key, which formats to itself when it holds no braces.
        return string.Format(T(key), arg);
    }
}
