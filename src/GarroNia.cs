/*
 * Translates interface text at run time, using the Turkish wording itself as the lookup key. Each
 * key maps to an array of translations whose positions follow the order list. S reads the shared
 * Lang field on every call, so a string is always translated into whatever language is current at
 * that moment. Set is the intended way to switch languages, because it is the only path that
 * raises Changed, which listeners can use to re-read their labels. If a language, key or
 * translation slot is missing, the code falls back to the Turkish key or to the English column
 * rather than failing.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using System.Windows.Forms;

// Tüm arayüz metinleri. Türkçe metin anahtardır; satır mapte yoksa Türkçe kalır.

namespace GarroNia {
/// <summary>
/// Static holder for the current language, the list of languages that can be chosen, and the
/// Turkish-keyed translation table. All of its state is static, so one language setting applies to
/// every caller in the process.
/// </summary>
internal static class T {
    /// <summary>
    /// Raised by Set after Lang has been assigned, so handlers that call S see the new language. A
    /// handler added here stays referenced by the static event until it is removed with -=. Any
    /// object that subscribes therefore remains reachable for as long as it is subscribed.
    /// </summary>
    public static event Action Changed;
    /// <summary>
    /// Recomputed on every read from Lang, so it can never fall out of step with the current
    /// language. It is true only for the exact code "ar". Any other value gives false, including
    /// "tr", codes the table does not know and differently cased strings such as "AR".
    /// </summary>
    public static bool Rtl { get { return Lang == "ar"; } }
    /// <summary>
    /// The current language code, read by S and Rtl. It is a public mutable field. Assigning it
    /// directly changes what S returns but raises no Changed event, so open UI built from earlier S
    /// results would keep its old text. It starts as "en", so strings come out in English before
    /// Set is first called.
    /// </summary>
    public static string Lang = "en";
    /// <summary>
    /// Display list of the selectable languages. Each inner array holds a code at index 0 and that
    /// language's own name at index 1, for example { "de", "Deutsch" }. It has seven pairs and
    /// includes "tr", which has no column in the table. Choosing "tr" still works because S returns
    /// the Turkish key unchanged for that code. A code added here that is missing from order falls
    /// back to English in S instead of failing.
    /// </summary>
    public static readonly string[][] Langs = {
        new[] { "en", "English" }, new[] { "tr", "Türkçe" }, new[] { "de", "Deutsch" }, new[] { "ru", "Русский" },
        new[] { "fr", "Français" }, new[] { "it", "Italiano" }, new[] { "ar", "العربية" }
    };
    /// <summary>
    /// Maps a language code to a column in every translation array: "en" is 0, "de" 1, "ru" 2, "fr"
    /// 3, "it" 4, "ar" 5. Turkish is deliberately absent because the key already is the Turkish
    /// text. Reordering this list without reordering every array in the table would silently return
    /// the wrong language's text. Adding a language here therefore means appending one translation
    /// at the same position to each entry.
    /// </summary>
    static readonly string[] order = { "en", "de", "ru", "fr", "it", "ar" }; // translation array index = position

    /// <summary>
    /// Changes the current language and notifies listeners. Any non-empty string is stored as
    /// given, including codes that are neither in Langs nor in order. Such a code is not rejected;
    /// S simply treats it like English, and Rtl reports false for it. Changed fires on every call,
    /// even when the new code equals the old one, so handlers should tolerate redundant
    /// notifications.
    /// </summary>
    public static void Set(string lang) {
        // Null or an empty string resets the language to "en". For example, Set(null) and Set("")
        // both leave Lang == "en", while Set("fr") stores "fr" unchanged.
        Lang = string.IsNullOrEmpty(lang) ? "en" : lang;
        // Copies the delegate into a local before the null test, so the value that is tested is
        // the same one that is invoked. The handlers run synchronously on the caller's thread,
        // after Lang has already been updated. If a handler throws, the exception propagates out
        // of Set and the remaining handlers are skipped. In that case the new language stays in
        // effect anyway.
        var h = Changed; if (h != null) h();
    }

    /// <summary>
    /// Returns the text for the current language, given the Turkish wording as the key. The match
    /// is exact and case-sensitive, and it includes any punctuation, spaces and line breaks. So
    /// "Kalınlık: " with its trailing space, "Kalem" and "Kalem (P)" are three different keys.
    /// Likewise, the Windows 10/11 message with and without a trailing "\r\n" are two separate
    /// entries. A caller that builds a message from pieces must pass each piece exactly as it is
    /// written in the table.
    /// </summary>
    public static string S(string tr) {
        // Turkish needs no lookup because the key is the Turkish text. A null argument is passed
        // back as null instead of reaching TryGetValue, which would throw ArgumentNullException
        // for a null key.
        if (Lang == "tr" || tr == null) return tr;
        string[] a;
        // An unknown key comes back unchanged, so untranslated text shows up in Turkish rather
        // than empty or as an error. For example, S("Yeni metin") with no such entry returns "Yeni
        // metin" in every language.
        if (!map.TryGetValue(tr, out a)) return tr;
        // Looked up again on every call rather than cached, so a direct write to Lang takes effect
        // on the very next call. Worked example: with Lang "ru", IndexOf gives 2, and S("Kaydet")
        // returns "Сохранить" from position 2 of that entry's array.
        int i = Array.IndexOf(order, Lang);
        // A language code that is not in order, such as "xx" stored by Set, gives -1 here. The
        // index is then moved to 0, so the English column is used instead of indexing the array
        // with -1.
        if (i < 0) i = 0;
        // A null slot in a translation array falls back to the English text at index 0. For
        // example, an entry written as { "Renk", new[] { "Color", null, … } } would return "Color"
        // when Lang is "de". The table is filled by a collection initializer, which calls Add for
        // each entry. A duplicate key in it would therefore throw ArgumentException while the
        // class is being initialised, and the first use of T would then fail with a
        // TypeInitializationException.
        return a[i] ?? a[0];
    }

    // Anahtarlar Türkçe metinlerdir; sıra en, de, ru, fr, it, ar. Çevirisi olmayan anahtar Türkçe döner.
    static readonly Dictionary<string, string[]> map = new Dictionary<string, string[]> {
        { "GarroNia bir hatayla karşılaştı:\r\n\r\n", new[] { "GarroNia ran into an error:\r\n\r\n", "GarroNia ist auf einen Fehler gestoßen:\r\n\r\n", "В GarroNia произошла ошибка:\r\n\r\n", "GarroNia a rencontré une erreur :\r\n\r\n", "GarroNia ha riscontrato un errore:\r\n\r\n", "واجه GarroNia خطأً:\r\n\r\n" } },
        { "Bilinmeyen hata", new[] { "Unknown error", "Unbekannter Fehler", "Неизвестная ошибка", "Erreur inconnue", "Errore sconosciuto", "خطأ غير معروف" } },
        { "\r\n\r\nAyrıntılar: ", new[] { "\r\n\r\nDetails: ", "\r\n\r\nDetails: ", "\r\n\r\nПодробности: ", "\r\n\r\nDétails : ", "\r\n\r\nDettagli: ", "\r\n\r\nالتفاصيل: " } },
        { "GarroNia - ekran görüntüsü aracı", new[] { "GarroNia - screenshot tool", "GarroNia - Screenshot-Tool", "GarroNia — инструмент для скриншотов", "GarroNia - outil de capture d’écran", "GarroNia - strumento per screenshot", "GarroNia - أداة لقطات الشاشة" } },
        { "Windows'ta OCR dil paketi bulunamadı.\r\nAyarlar > Saat ve dil > Dil ve bölge > Türkçe > Dil seçenekleri bölümünden 'Optik karakter tanıma' paketini yükleyin.", new[] { "No OCR language pack was found in Windows.\r\nGo to Settings > Time & language > Language & region > your language > Language options and install 'Optical character recognition'.", "In Windows wurde kein OCR-Sprachpaket gefunden.\r\nInstallieren Sie unter Einstellungen > Zeit und Sprache > Sprache und Region > Ihre Sprache > Sprachoptionen die „Optische Zeichenerkennung“.", "В Windows не найден языковой пакет OCR.\r\nОткройте Параметры > Время и язык > Язык и регион > ваш язык > Языковые параметры и установите «Оптическое распознавание символов».", "Aucun module linguistique OCR n’a été trouvé dans Windows.\r\nAllez dans Paramètres > Heure et langue > Langue et région > votre langue > Options linguistiques et installez « Reconnaissance optique de caractères ».", "Nessun pacchetto lingua OCR trovato in Windows.\r\nVai in Impostazioni > Data/ora e lingua > Lingua e area geografica > la tua lingua > Opzioni lingua e installa «Riconoscimento ottico dei caratteri».", "لم يتم العثور على حزمة لغة للتعرف الضوئي على الحروف في Windows.\r\nانتقل إلى الإعدادات > الوقت واللغة > اللغة والمنطقة > لغتك > خيارات اللغة وثبّت «التعرف الضوئي على الحروف»." } },
        { "Metin okuma zaman aşımına uğradı.", new[] { "Text recognition timed out.", "Die Texterkennung hat zu lange gedauert.", "Время распознавания текста истекло.", "La reconnaissance du texte a expiré.", "Il riconoscimento del testo è scaduto.", "انتهت مهلة التعرف على النص." } },
        { "Metin okunamadı (Windows 10/11 gerekir).", new[] { "Could not read text (requires Windows 10/11).", "Text konnte nicht gelesen werden (Windows 10/11 erforderlich).", "Не удалось распознать текст (требуется Windows 10/11).", "Impossible de lire le texte (Windows 10/11 requis).", "Impossibile leggere il testo (richiede Windows 10/11).", "تعذّرت قراءة النص (يتطلب Windows 10/11)." } },
        { "Metin okunamadı (Windows 10/11 gerekir).\r\n", new[] { "Could not read text (requires Windows 10/11).\r\n", "Text konnte nicht gelesen werden (Windows 10/11 erforderlich).\r\n", "Не удалось распознать текст (требуется Windows 10/11).\r\n", "Impossible de lire le texte (Windows 10/11 requis).\r\n", "Impossibile leggere il testo (richiede Windows 10/11).\r\n", "تعذّرت قراءة النص (يتطلب Windows 10/11).\r\n" } },
        { "Metin okunamadı: ", new[] { "Could not read text: ", "Text konnte nicht gelesen werden: ", "Не удалось распознать текст: ", "Impossible de lire le texte : ", "Impossibile leggere il testo: ", "تعذّرت قراءة النص: " } },
        { "Dikdörtgen", new[] { "Rectangle", "Rechteck", "Прямоугольник", "Rectangle", "Rettangolo", "مستطيل" } },
        { "Kare", new[] { "Square", "Quadrat", "Квадрат", "Carré", "Quadrato", "مربع" } },
        { "Yuvarlak köşeli dikdörtgen", new[] { "Rounded rectangle", "Abgerundetes Rechteck", "Скруглённый прямоугольник", "Rectangle arrondi", "Rettangolo arrotondato", "مستطيل بزوايا مستديرة" } },
        { "Elips", new[] { "Ellipse", "Ellipse", "Эллипс", "Ellipse", "Ellisse", "قطع ناقص" } },
        { "Daire", new[] { "Circle", "Kreis", "Круг", "Cercle", "Cerchio", "دائرة" } },
        { "Üçgen", new[] { "Triangle", "Dreieck", "Треугольник", "Triangle", "Triangolo", "مثلث" } },
        { "Başla / Bitir (oval)", new[] { "Start / End (oval)", "Start / Ende (Oval)", "Начало / конец (овал)", "Début / Fin (ovale)", "Inizio / Fine (ovale)", "بداية / نهاية (بيضاوي)" } },
        { "İşlem (dikdörtgen)", new[] { "Process (rectangle)", "Prozess (Rechteck)", "Процесс (прямоугольник)", "Traitement (rectangle)", "Processo (rettangolo)", "عملية (مستطيل)" } },
        { "Karar (eşkenar dörtgen)", new[] { "Decision (diamond)", "Entscheidung (Raute)", "Решение (ромб)", "Décision (losange)", "Decisione (rombo)", "قرار (معيّن)" } },
        { "Giriş / Çıkış (paralelkenar)", new[] { "Input / Output (parallelogram)", "Eingabe / Ausgabe (Parallelogramm)", "Ввод / вывод (параллелограмм)", "Entrée / Sortie (parallélogramme)", "Input / Output (parallelogramma)", "إدخال / إخراج (متوازي أضلاع)" } },
        { "Hazırlık / Döngü (altıgen)", new[] { "Preparation / Loop (hexagon)", "Vorbereitung / Schleife (Sechseck)", "Подготовка / цикл (шестиугольник)", "Préparation / Boucle (hexagone)", "Preparazione / Ciclo (esagono)", "تحضير / تكرار (سداسي)" } },
        { "Alt işlem / Fonksiyon", new[] { "Subprocess / Function", "Unterprozess / Funktion", "Подпроцесс / функция", "Sous-processus / Fonction", "Sottoprocesso / Funzione", "عملية فرعية / دالة" } },
        { "Belge", new[] { "Document", "Dokument", "Документ", "Document", "Documento", "مستند" } },
        { "Veritabanı (silindir)", new[] { "Database (cylinder)", "Datenbank (Zylinder)", "База данных (цилиндр)", "Base de données (cylindre)", "Database (cilindro)", "قاعدة بيانات (أسطوانة)" } },
        { "Kalem", new[] { "Pen", "Stift", "Ручка", "Stylo", "Penna", "قلم" } },
        { "Kalem (P)", new[] { "Pen (P)", "Stift (P)", "Ручка (P)", "Stylo (P)", "Penna (P)", "قلم (P)" } },
        { "Çizgi", new[] { "Line", "Linie", "Линия", "Ligne", "Linea", "خط" } },
        { "Çizgi (L)", new[] { "Line (L)", "Linie (L)", "Линия (L)", "Ligne (L)", "Linea (L)", "خط (L)" } },
        { "Ok", new[] { "Arrow", "Pfeil", "Стрелка", "Flèche", "Freccia", "سهم" } },
        { "Ok (A) — çizince yazı kutusu açılır, boş bırakırsanız sadece ok kalır", new[] { "Arrow (A) — a text box opens when you draw; leave it empty to keep just the arrow", "Pfeil (A) — beim Zeichnen öffnet sich ein Textfeld; leer lassen, um nur den Pfeil zu behalten", "Стрелка (A) — после рисования открывается поле для текста; оставьте его пустым, чтобы осталась только стрелка", "Flèche (A) — une zone de texte s’ouvre quand vous dessinez ; laissez-la vide pour ne garder que la flèche", "Freccia (A) — disegnando si apre una casella di testo; lasciala vuota per tenere solo la freccia", "سهم (A) — يُفتح مربع نص عند الرسم؛ اتركه فارغًا للإبقاء على السهم فقط" } },
        { "Şekil", new[] { "Shape", "Form", "Фигура", "Forme", "Forma", "شكل" } },
        { "Şekil (R) — dikdörtgen, daire, akış şeması…", new[] { "Shape (R) — rectangle, circle, flowchart…", "Form (R) — Rechteck, Kreis, Flussdiagramm…", "Фигура (R) — прямоугольник, круг, блок-схема…", "Forme (R) — rectangle, cercle, organigramme…", "Forma (R) — rettangolo, cerchio, diagramma di flusso…", "شكل (R) — مستطيل، دائرة، مخطط انسيابي…" } },
        { "Fosfor", new[] { "Highlight", "Marker", "Маркер", "Surligner", "Evidenzia", "تظليل" } },
        { "Fosforlu kalem (M)", new[] { "Highlighter (M)", "Textmarker (M)", "Маркер (M)", "Surligneur (M)", "Evidenziatore (M)", "قلم تظليل (M)" } },
        { "Silgi", new[] { "Eraser", "Radierer", "Ластик", "Gomme", "Gomma", "ممحاة" } },
        { "Silgi (E) — üzerinden geçtiğiniz yerdeki çizimi siler", new[] { "Eraser (E) — erases drawings where you drag it", "Radierer (E) — entfernt Zeichnungen dort, wo Sie darüberziehen", "Ластик (E) — стирает рисунок там, где вы проводите", "Gomme (E) — efface le dessin là où vous la passez", "Gomma (E) — cancella il disegno dove la passi", "ممحاة (E) — تمسح الرسم حيث تمرّرها" } },
        { "Yazı", new[] { "Text", "Text", "Текст", "Texte", "Testo", "نص" } },
        { "Yazı (T) — Enter: bitir, Shift+Enter: yeni satır", new[] { "Text (T) — Enter: finish, Shift+Enter: new line", "Text (T) — Enter: fertig, Umschalt+Enter: neue Zeile", "Текст (T) — Enter: готово, Shift+Enter: новая строка", "Texte (T) — Entrée : terminer, Maj+Entrée : nouvelle ligne", "Testo (T) — Invio: fine, Maiusc+Invio: nuova riga", "نص (T) — Enter: إنهاء، Shift+Enter: سطر جديد" } },
        { "Renk", new[] { "Color", "Farbe", "Цвет", "Couleur", "Colore", "لون" } },
        { "Renk (C)", new[] { "Color (C)", "Farbe (C)", "Цвет (C)", "Couleur (C)", "Colore (C)", "لون (C)" } },
        { "Geri al", new[] { "Undo", "Zurück", "Отменить", "Annuler", "Annulla", "تراجع" } },
        { "Geri al (Ctrl+Z) — her basışta bir adım\nİleri al: Ctrl+Y", new[] { "Undo (Ctrl+Z) — one step per press\nRedo: Ctrl+Y", "Rückgängig (Strg+Z) — ein Schritt pro Druck\nWiederholen: Strg+Y", "Отменить (Ctrl+Z) — по одному шагу\nПовторить: Ctrl+Y", "Annuler (Ctrl+Z) — une étape par appui\nRétablir : Ctrl+Y", "Annulla (Ctrl+Z) — un passo per pressione\nRipeti: Ctrl+Y", "تراجع (Ctrl+Z) — خطوة واحدة في كل ضغطة\nإعادة: Ctrl+Y" } },
        { "Metin", new[] { "OCR", "OCR", "OCR", "OCR", "OCR", "OCR" } },
        { "Seçili alandaki metni göster / gizle (O)", new[] { "Show / hide text from the selection (O)", "Text aus der Auswahl ein-/ausblenden (O)", "Показать / скрыть текст из выделения (O)", "Afficher / masquer le texte de la sélection (O)", "Mostra / nascondi il testo della selezione (O)", "إظهار / إخفاء نص التحديد (O)" } },
        { "Ara", new[] { "Search", "Suchen", "Поиск", "Chercher", "Cerca", "بحث" } },
        { "Google'da benzerini ara (Ctrl+G)", new[] { "Search similar images on Google (Ctrl+G)", "Ähnliche Bilder bei Google suchen (Strg+G)", "Найти похожие изображения в Google (Ctrl+G)", "Rechercher des images similaires sur Google (Ctrl+G)", "Cerca immagini simili su Google (Ctrl+G)", "ابحث عن صور مشابهة في Google (Ctrl+G)" } },
        { "Yazdır", new[] { "Print", "Drucken", "Печать", "Imprimer", "Stampa", "طباعة" } },
        { "Yazdır (Ctrl+P)", new[] { "Print (Ctrl+P)", "Drucken (Strg+P)", "Печать (Ctrl+P)", "Imprimer (Ctrl+P)", "Stampa (Ctrl+P)", "طباعة (Ctrl+P)" } },
        { "Kopyala", new[] { "Copy", "Kopieren", "Копировать", "Copier", "Copia", "نسخ" } },
        { "Kopyala (Ctrl+C)", new[] { "Copy (Ctrl+C)", "Kopieren (Strg+C)", "Копировать (Ctrl+C)", "Copier (Ctrl+C)", "Copia (Ctrl+C)", "نسخ (Ctrl+C)" } },
        { "Kaydet", new[] { "Save", "Speichern", "Сохранить", "Enregistrer", "Salva", "حفظ" } },
        { "Kaydet (Ctrl+S)", new[] { "Save (Ctrl+S)", "Speichern (Strg+S)", "Сохранить (Ctrl+S)", "Enregistrer (Ctrl+S)", "Salva (Ctrl+S)", "حفظ (Ctrl+S)" } },
        { "Kapat", new[] { "Close", "Schließen", "Закрыть", "Fermer", "Chiudi", "إغلاق" } },
        { "Kapat (Esc)", new[] { "Close (Esc)", "Schließen (Esc)", "Закрыть (Esc)", "Fermer (Échap)", "Chiudi (Esc)", "إغلاق (Esc)" } },
        { "Dil", new[] { "Language", "Sprache", "Язык", "Langue", "Lingua", "اللغة" } },
        { "Dil (programın dili)", new[] { "Language (app language)", "Sprache (App-Sprache)", "Язык (язык программы)", "Langue (langue de l’app)", "Lingua (lingua dell’app)", "اللغة (لغة البرنامج)" } },
        { "\nKöşedeki turuncu üçgen (veya sağ tık): ", new[] { "\nOrange corner triangle (or right-click): ", "\nOranges Eck-Dreieck (oder Rechtsklick): ", "\nОранжевый уголок (или правый клик): ", "\nTriangle orange dans le coin (ou clic droit) : ", "\nTriangolo arancione nell’angolo (o clic destro): ", "\nالمثلث البرتقالي في الزاوية (أو النقر بزر الماوس الأيمن): " } },
        { "şekil ve kalınlık", new[] { "shape and thickness", "Form und Stärke", "фигура и толщина", "forme et épaisseur", "forma e spessore", "الشكل والسُّمك" } },
        { "yazı boyutu", new[] { "text size", "Textgröße", "размер текста", "taille du texte", "dimensione del testo", "حجم النص" } },
        { "kalınlık", new[] { "thickness", "Stärke", "толщина", "épaisseur", "spessore", "السُّمك" } },
        { "İnce", new[] { "Thin", "Dünn", "Тонкая", "Fin", "Sottile", "رفيع" } },
        { "Orta", new[] { "Medium", "Mittel", "Средняя", "Moyen", "Medio", "متوسط" } },
        { "Kalın", new[] { "Thick", "Dick", "Толстая", "Épais", "Spesso", "سميك" } },
        { "Çok kalın", new[] { "Very thick", "Sehr dick", "Очень толстая", "Très épais", "Molto spesso", "سميك جدًا" } },
        { "Çok ince", new[] { "Very thin", "Sehr dünn", "Очень тонкая", "Très fin", "Molto sottile", "رفيع جدًا" } },
        { "Kalınlık: ", new[] { "Thickness: ", "Stärke: ", "Толщина: ", "Épaisseur : ", "Spessore: ", "السُّمك: " } },
        { "KALINLIK", new[] { "THICKNESS", "STÄRKE", "ТОЛЩИНА", "ÉPAISSEUR", "SPESSORE", "السُّمك" } },
        { "TEMEL ŞEKİLLER", new[] { "BASIC SHAPES", "GRUNDFORMEN", "ОСНОВНЫЕ ФИГУРЫ", "FORMES DE BASE", "FORME DI BASE", "أشكال أساسية" } },
        { "AKIŞ ŞEMASI (ALGORİTMA)", new[] { "FLOWCHART (ALGORITHM)", "FLUSSDIAGRAMM (ALGORITHMUS)", "БЛОК-СХЕМА (АЛГОРИТМ)", "ORGANIGRAMME (ALGORITHME)", "DIAGRAMMA DI FLUSSO (ALGORITMO)", "مخطط انسيابي (خوارزمية)" } },
        { "Çizgi kalınlığı", new[] { "Line thickness", "Linienstärke", "Толщина линии", "Épaisseur du trait", "Spessore della linea", "سُمك الخط" } },
        { "İpucu: Shift basılıyken kare / daire çizer", new[] { "Tip: hold Shift for a square / circle", "Tipp: Mit Umschalt Quadrat / Kreis zeichnen", "Совет: удерживайте Shift для квадрата / круга", "Astuce : maintenez Maj pour un carré / cercle", "Suggerimento: tieni premuto Maiusc per quadrato / cerchio", "تلميح: اضغط Shift لرسم مربع / دائرة" } },
        { "YAZI BOYUTU", new[] { "TEXT SIZE", "TEXTGRÖSSE", "РАЗМЕР ТЕКСТА", "TAILLE DU TEXTE", "DIMENSIONE TESTO", "حجم النص" } },
        { "Çok küçük", new[] { "Very small", "Sehr klein", "Очень мелкий", "Très petit", "Molto piccolo", "صغير جدًا" } },
        { "Küçük", new[] { "Small", "Klein", "Мелкий", "Petit", "Piccolo", "صغير" } },
        { "Büyük", new[] { "Large", "Groß", "Крупный", "Grand", "Grande", "كبير" } },
        { "Çok büyük", new[] { "Very large", "Sehr groß", "Очень крупный", "Très grand", "Molto grande", "كبير جدًا" } },
        { "Dev", new[] { "Huge", "Riesig", "Огромный", "Énorme", "Enorme", "ضخم" } },
        { "Yazı boyutu: ", new[] { "Text size: ", "Textgröße: ", "Размер текста: ", "Taille du texte : ", "Dimensione testo: ", "حجم النص: " } },
        { "SİLGİ BOYUTU", new[] { "ERASER SIZE", "RADIERERGRÖSSE", "РАЗМЕР ЛАСТИКА", "TAILLE DE LA GOMME", "DIMENSIONE GOMMA", "حجم الممحاة" } },
        { "Algılanan metin", new[] { "Detected text", "Erkannter Text", "Распознанный текст", "Texte détecté", "Testo rilevato", "النص المكتشف" } },
        { "Panel otomatik yerleşime döndü", new[] { "Panel back to automatic position", "Bereich wieder automatisch platziert", "Панель вернулась на автоматическое место", "Panneau replacé automatiquement", "Pannello riportato in posizione automatica", "عادت اللوحة إلى الموضع التلقائي" } },
        { "Sürükleyerek taşıyın — konum hatırlanır.\nÇift tık: otomatik yerleşime dön", new[] { "Drag to move — the position is remembered.\nDouble-click: back to automatic", "Zum Verschieben ziehen — die Position wird gemerkt.\nDoppelklick: zurück zu automatisch", "Перетащите — положение запомнится.\nДвойной клик: автоматическое расположение", "Faites glisser pour déplacer — la position est mémorisée.\nDouble-clic : position automatique", "Trascina per spostare — la posizione viene ricordata.\nDoppio clic: posizione automatica", "اسحب للنقل — يتم تذكّر الموضع.\nنقر مزدوج: العودة إلى الموضع التلقائي" } },
        { "Metin panoya kopyalandı", new[] { "Text copied to clipboard", "Text in die Zwischenablage kopiert", "Текст скопирован в буфер обмена", "Texte copié dans le presse-papiers", "Testo copiato negli appunti", "تم نسخ النص إلى الحافظة" } },
        { "Paneli gizle (O)", new[] { "Hide panel (O)", "Bereich ausblenden (O)", "Скрыть панель (O)", "Masquer le panneau (O)", "Nascondi pannello (O)", "إخفاء اللوحة (O)" } },
        { "Kırmızı", new[] { "Red", "Rot", "Красный", "Rouge", "Rosso", "أحمر" } },
        { "Turuncu", new[] { "Orange", "Orange", "Оранжевый", "Orange", "Arancione", "برتقالي" } },
        { "Sarı", new[] { "Yellow", "Gelb", "Жёлтый", "Jaune", "Giallo", "أصفر" } },
        { "Yeşil", new[] { "Green", "Grün", "Зелёный", "Vert", "Verde", "أخضر" } },
        { "Mavi", new[] { "Blue", "Blau", "Синий", "Bleu", "Blu", "أزرق" } },
        { "Mor", new[] { "Purple", "Lila", "Фиолетовый", "Violet", "Viola", "بنفسجي" } },
        { "Siyah", new[] { "Black", "Schwarz", "Чёрный", "Noir", "Nero", "أسود" } },
        { "Beyaz", new[] { "White", "Weiß", "Белый", "Blanc", "Bianco", "أبيض" } },
        { "Diğer renk…", new[] { "More colors…", "Weitere Farben…", "Другой цвет…", "Autres couleurs…", "Altri colori…", "ألوان أخرى…" } },
        { "Alan seçmek için sürükleyin   •   Ctrl+A: tüm ekran   •   Esc: iptal", new[] { "Drag to select an area   •   Ctrl+A: full screen   •   Esc: cancel", "Ziehen, um einen Bereich zu wählen   •   Strg+A: ganzer Bildschirm   •   Esc: abbrechen", "Выделите область мышью   •   Ctrl+A: весь экран   •   Esc: отмена", "Faites glisser pour sélectionner   •   Ctrl+A : plein écran   •   Échap : annuler", "Trascina per selezionare un’area   •   Ctrl+A: schermo intero   •   Esc: annulla", "اسحب لتحديد منطقة   •   Ctrl+A: الشاشة كاملة   •   Esc: إلغاء" } },
        { "Yazın • Enter: bitir • Esc/boş: yazısız", new[] { "Type • Enter: finish • Esc/empty: no text", "Tippen • Enter: fertig • Esc/leer: ohne Text", "Введите текст • Enter: готово • Esc/пусто: без текста", "Tapez • Entrée : terminer • Échap/vide : sans texte", "Scrivi • Invio: fine • Esc/vuoto: senza testo", "اكتب • Enter: إنهاء • Esc/فارغ: بدون نص" } },
        { "Yazı…", new[] { "Text…", "Text…", "Текст…", "Texte…", "Testo…", "نص…" } },
        { "Panel konumu kaydedildi", new[] { "Panel position saved", "Position gespeichert", "Положение панели сохранено", "Position du panneau enregistrée", "Posizione del pannello salvata", "تم حفظ موضع اللوحة" } },
        { "Geri alındı", new[] { "Undone", "Rückgängig gemacht", "Отменено", "Annulé", "Annullato", "تم التراجع" } },
        { "Geri alınacak bir şey yok", new[] { "Nothing to undo", "Nichts rückgängig zu machen", "Нечего отменять", "Rien à annuler", "Niente da annullare", "لا يوجد ما يمكن التراجع عنه" } },
        { "İleri alındı", new[] { "Redone", "Wiederholt", "Повторено", "Rétabli", "Ripristinato", "تمت الإعادة" } },
        { "Ekran görüntüsü alındı", new[] { "Screenshot captured", "Screenshot erstellt", "Скриншот сделан", "Capture effectuée", "Screenshot acquisito", "تم التقاط لقطة الشاشة" } },
        { "Panoya kopyalandı", new[] { "Copied to clipboard", "In die Zwischenablage kopiert", "Скопировано в буфер обмена", "Copié dans le presse-papiers", "Copiato negli appunti", "تم النسخ إلى الحافظة" } },
        { "Kopyalandı", new[] { "Copied", "Kopiert", "Скопировано", "Copié", "Copiato", "تم النسخ" } },
        { "Ekran görüntüsü panoya kopyalandı.", new[] { "Screenshot copied to clipboard.", "Screenshot in die Zwischenablage kopiert.", "Скриншот скопирован в буфер обмена.", "Capture copiée dans le presse-papiers.", "Screenshot copiato negli appunti.", "تم نسخ لقطة الشاشة إلى الحافظة." } },
        { "PNG resmi (*.png)|*.png|JPEG resmi (*.jpg)|*.jpg|BMP resmi (*.bmp)|*.bmp", new[] { "PNG image (*.png)|*.png|JPEG image (*.jpg)|*.jpg|BMP image (*.bmp)|*.bmp", "PNG-Bild (*.png)|*.png|JPEG-Bild (*.jpg)|*.jpg|BMP-Bild (*.bmp)|*.bmp", "Изображение PNG (*.png)|*.png|Изображение JPEG (*.jpg)|*.jpg|Изображение BMP (*.bmp)|*.bmp", "Image PNG (*.png)|*.png|Image JPEG (*.jpg)|*.jpg|Image BMP (*.bmp)|*.bmp", "Immagine PNG (*.png)|*.png|Immagine JPEG (*.jpg)|*.jpg|Immagine BMP (*.bmp)|*.bmp", "صورة PNG (*.png)|*.png|صورة JPEG (*.jpg)|*.jpg|صورة BMP (*.bmp)|*.bmp" } },
        { "GarroNia — Kaydet", new[] { "GarroNia — Save", "GarroNia — Speichern", "GarroNia — Сохранить", "GarroNia — Enregistrer", "GarroNia — Salva", "GarroNia — حفظ" } },
        { "Kaydedildi", new[] { "Saved", "Gespeichert", "Сохранено", "Enregistré", "Salvato", "تم الحفظ" } },
        { "Kaydedilemedi: ", new[] { "Could not save: ", "Speichern fehlgeschlagen: ", "Не удалось сохранить: ", "Échec de l’enregistrement : ", "Impossibile salvare: ", "تعذّر الحفظ: " } },
        { "Kopyalanamadı: ", new[] { "Could not copy: ", "Kopieren fehlgeschlagen: ", "Не удалось скопировать: ", "Échec de la copie : ", "Impossibile copiare: ", "تعذّر النسخ: " } },
        { "Yazdırılamadı: ", new[] { "Could not print: ", "Drucken fehlgeschlagen: ", "Не удалось напечатать: ", "Échec de l’impression : ", "Impossibile stampare: ", "تعذّرت الطباعة: " } },
        { "Google'da ara", new[] { "Search on Google", "Bei Google suchen", "Поиск в Google", "Rechercher sur Google", "Cerca su Google", "البحث في Google" } },
        { "Görsel panoya kopyalandı. Açılan sayfada kamera simgesine tıklayıp Ctrl+V ile yapıştırın.", new[] { "Image copied. On the page that opens, click the camera icon and paste with Ctrl+V.", "Bild kopiert. Klicken Sie auf der geöffneten Seite auf das Kamerasymbol und fügen Sie es mit Strg+V ein.", "Изображение скопировано. На открывшейся странице нажмите значок камеры и вставьте его через Ctrl+V.", "Image copiée. Sur la page qui s’ouvre, cliquez sur l’icône d’appareil photo et collez avec Ctrl+V.", "Immagine copiata. Nella pagina che si apre, fai clic sull’icona della fotocamera e incolla con Ctrl+V.", "تم نسخ الصورة. في الصفحة التي تُفتح، انقر على أيقونة الكاميرا والصق باستخدام Ctrl+V." } },
        { "Metin okunuyor…", new[] { "Reading text…", "Text wird gelesen…", "Распознавание текста…", "Lecture du texte…", "Lettura del testo…", "جارٍ قراءة النص…" } },
        { "Metin okunamadı", new[] { "Could not read text", "Text konnte nicht gelesen werden", "Не удалось распознать текст", "Impossible de lire le texte", "Impossibile leggere il testo", "تعذّرت قراءة النص" } },
        { "Metin bulunamadı", new[] { "No text found", "Kein Text gefunden", "Текст не найден", "Aucun texte trouvé", "Nessun testo trovato", "لم يتم العثور على نص" } },
        { "Program kullanılmaya hazırlanıyor", new[] { "Getting GarroNia ready", "GarroNia wird vorbereitet", "Подготовка GarroNia к работе", "Préparation d’GarroNia", "Preparazione di GarroNia", "جارٍ تجهيز GarroNia" } },
        { "Sürüm ", new[] { "Version ", "Version ", "Версия ", "Version ", "Versione ", "الإصدار " } },
        { "Zaten açık", new[] { "Already running", "Läuft bereits", "Уже запущен", "Déjà ouvert", "Già in esecuzione", "قيد التشغيل بالفعل" } },
        { "Güncellendi: sürüm ", new[] { "Updated: version ", "Aktualisiert: Version ", "Обновлено: версия ", "Mis à jour : version ", "Aggiornato: versione ", "تم التحديث: الإصدار " } },
        { "Hazır!", new[] { "Ready!", "Bereit!", "Готово!", "Prêt !", "Pronto!", "جاهز!" } },
        { "GarroNia zaten açık", new[] { "GarroNia is already running", "GarroNia läuft bereits", "GarroNia уже запущен", "GarroNia est déjà ouvert", "GarroNia è già in esecuzione", "GarroNia قيد التشغيل بالفعل" } },
        { "GarroNia güncellendi (", new[] { "GarroNia updated (", "GarroNia aktualisiert (", "GarroNia обновлён (", "GarroNia mis à jour (", "GarroNia aggiornato (", "تم تحديث GarroNia (" } },
        { "GarroNia hazır!", new[] { "GarroNia is ready!", "GarroNia ist bereit!", "GarroNia готов!", "GarroNia est prêt !", "GarroNia è pronto!", "GarroNia جاهز!" } },
        { "Artık kullanabilirsin. Ekran görüntüsü almak için klavyendeki Print Screen (PrtScn) tuşuna bas.", new[] { "You're all set. Press the Print Screen (PrtScn) key on your keyboard to take a screenshot.", "Alles bereit. Drücken Sie die Taste Druck (PrtScn), um einen Screenshot aufzunehmen.", "Всё готово. Нажмите клавишу Print Screen (PrtScn), чтобы сделать скриншот.", "Tout est prêt. Appuyez sur la touche Impr. écran (PrtScn) pour faire une capture.", "È tutto pronto. Premi il tasto Stamp (PrtScn) per fare uno screenshot.", "كل شيء جاهز. اضغط مفتاح Print Screen (PrtScn) في لوحة المفاتيح لالتقاط لقطة شاشة." } },
        { "Print Screen tuşu dinlenemedi. Sağ alttaki GarroNia simgesine tıklayarak ekran görüntüsü alabilirsin.", new[] { "The Print Screen key could not be registered. Click the GarroNia icon in the bottom-right corner to take a screenshot.", "Die Druck-Taste konnte nicht registriert werden. Klicken Sie unten rechts auf das GarroNia-Symbol, um einen Screenshot aufzunehmen.", "Не удалось назначить клавишу Print Screen. Нажмите значок GarroNia в правом нижнем углу, чтобы сделать скриншот.", "Impossible d’utiliser la touche Impr. écran. Cliquez sur l’icône GarroNia en bas à droite pour faire une capture.", "Impossibile registrare il tasto Stamp. Fai clic sull’icona di GarroNia in basso a destra per fare uno screenshot.", "تعذّر تسجيل مفتاح Print Screen. انقر على أيقونة GarroNia في الزاوية السفلية اليمنى لالتقاط لقطة شاشة." } },
        { "•  Alanı fareyle seç, bir yeri okla göster, yazını yaz\n", new[] { "•  Select an area, point with an arrow, add your text\n", "•  Bereich auswählen, mit Pfeil zeigen, Text schreiben\n", "•  Выделите область, укажите стрелкой, добавьте текст\n", "•  Sélectionnez une zone, pointez avec une flèche, écrivez\n", "•  Seleziona un’area, indica con una freccia, scrivi\n", "•  حدّد منطقة، أشِر بسهم، واكتب نصك\n" } },
        { "•  Seçtiğin alandaki metin otomatik okunur\n", new[] { "•  Text in the selection is read automatically\n", "•  Text in der Auswahl wird automatisch erkannt\n", "•  Текст в выделении распознаётся автоматически\n", "•  Le texte de la sélection est lu automatiquement\n", "•  Il testo nella selezione viene letto automaticamente\n", "•  تتم قراءة النص في التحديد تلقائيًا\n" } },
        { "•  Shift+PrtScn: tam ekranı kaydeder\n", new[] { "•  Shift+PrtScn: saves the full screen\n", "•  Umschalt+PrtScn: speichert den ganzen Bildschirm\n", "•  Shift+PrtScn: сохраняет весь экран\n", "•  Maj+PrtScn : enregistre tout l’écran\n", "•  Maiusc+PrtScn: salva lo schermo intero\n", "•  Shift+PrtScn: يحفظ الشاشة كاملة\n" } },
        { "•  GarroNia sağ alttaki simge tepsisinde çalışır", new[] { "•  GarroNia runs in the system tray (bottom right)", "•  GarroNia läuft im Infobereich (unten rechts)", "•  GarroNia работает в области уведомлений (справа внизу)", "•  GarroNia fonctionne dans la zone de notification (en bas à droite)", "•  GarroNia funziona nell’area di notifica (in basso a destra)", "•  يعمل GarroNia في علبة النظام (أسفل اليمين)" } },
        { "Windows açılınca otomatik başlat", new[] { "Start automatically with Windows", "Automatisch mit Windows starten", "Запускать вместе с Windows", "Démarrer automatiquement avec Windows", "Avvia automaticamente con Windows", "التشغيل تلقائيًا مع Windows" } },
        { "Windows açılınca başlatmak için: Başlangıç uygulamaları ayarı", new[] { "To start with Windows: Startup apps settings", "Mit Windows starten: Einstellungen für Autostart-Apps", "Запуск с Windows: параметры автозагрузки", "Démarrer avec Windows : paramètres des applications de démarrage", "Avvio con Windows: impostazioni App di avvio", "للتشغيل مع Windows: إعدادات تطبيقات بدء التشغيل" } },
        { "Tamam", new[] { "OK", "OK", "ОК", "OK", "OK", "حسنًا" } },
        { "Şimdi dene", new[] { "Try it now", "Jetzt testen", "Попробовать", "Essayer", "Prova ora", "جرّبه الآن" } },
        { "GarroNia — PrtScn ile yakala", new[] { "GarroNia — capture with PrtScn", "GarroNia — mit PrtScn aufnehmen", "GarroNia — снимок по PrtScn", "GarroNia — capture avec PrtScn", "GarroNia — cattura con PrtScn", "GarroNia — التقط باستخدام PrtScn" } },
        { "PrtScn tuşu dinlenemedi. Tepsi simgesine tıklayarak yakalayabilirsiniz.", new[] { "The PrtScn key could not be registered. Click the tray icon to capture.", "Die PrtScn-Taste konnte nicht registriert werden. Klicken Sie zum Aufnehmen auf das Symbol im Infobereich.", "Не удалось назначить клавишу PrtScn. Нажмите значок в области уведомлений, чтобы сделать снимок.", "Impossible d’utiliser la touche PrtScn. Cliquez sur l’icône de la zone de notification pour capturer.", "Impossibile registrare il tasto PrtScn. Fai clic sull’icona nell’area di notifica per catturare.", "تعذّر تسجيل مفتاح PrtScn. انقر على أيقونة علبة النظام للالتقاط." } },
        { "Alan seç ve yakala", new[] { "Capture an area", "Bereich aufnehmen", "Снимок области", "Capturer une zone", "Cattura un’area", "التقاط منطقة" } },
        { "Tam ekranı kaydet", new[] { "Save full screen", "Ganzen Bildschirm speichern", "Сохранить весь экран", "Enregistrer tout l’écran", "Salva schermo intero", "حفظ الشاشة كاملة" } },
        { "Seçili alandaki metni otomatik oku (OCR)", new[] { "Read text in the selection automatically (OCR)", "Text in der Auswahl automatisch erkennen (OCR)", "Автоматически распознавать текст в выделении (OCR)", "Lire automatiquement le texte de la sélection (OCR)", "Leggi automaticamente il testo della selezione (OCR)", "قراءة نص التحديد تلقائيًا (OCR)" } },
        { "Ok çizince yazı kutusu aç", new[] { "Open a text box after drawing an arrow", "Nach dem Pfeil ein Textfeld öffnen", "Открывать поле текста после стрелки", "Ouvrir une zone de texte après une flèche", "Apri una casella di testo dopo la freccia", "فتح مربع نص بعد رسم سهم" } },
        { "Görüntüye GarroNia imzası ekle", new[] { "Add GarroNia badge to images", "GarroNia-Signatur zu Bildern hinzufügen", "Добавлять значок GarroNia на изображения", "Ajouter la signature GarroNia aux images", "Aggiungi la firma GarroNia alle immagini", "إضافة توقيع GarroNia إلى الصور" } },
        { "OCR dili", new[] { "OCR language", "OCR-Sprache", "Язык OCR", "Langue OCR", "Lingua OCR", "لغة OCR" } },
        { "Windows varsayılanı", new[] { "Windows default", "Windows-Standard", "Как в Windows", "Par défaut de Windows", "Predefinita di Windows", "افتراضي Windows" } },
        { "Kayıt klasörünü aç", new[] { "Open save folder", "Speicherordner öffnen", "Открыть папку сохранения", "Ouvrir le dossier d’enregistrement", "Apri la cartella di salvataggio", "فتح مجلد الحفظ" } },
        { "Kayıt klasörünü değiştir…", new[] { "Change save folder…", "Speicherordner ändern…", "Изменить папку сохранения…", "Changer le dossier d’enregistrement…", "Cambia cartella di salvataggio…", "تغيير مجلد الحفظ…" } },
        { "Tam ekran görüntülerinin kaydedileceği klasör", new[] { "Folder for full-screen captures", "Ordner für Vollbild-Screenshots", "Папка для полноэкранных снимков", "Dossier des captures plein écran", "Cartella per gli screenshot a schermo intero", "مجلد لقطات الشاشة الكاملة" } },
        { "Windows açılınca başlat…", new[] { "Start with Windows…", "Mit Windows starten…", "Запуск с Windows…", "Démarrer avec Windows…", "Avvia con Windows…", "التشغيل مع Windows…" } },
        { "Windows açılınca başlat", new[] { "Start with Windows", "Mit Windows starten", "Запуск с Windows", "Démarrer avec Windows", "Avvia con Windows", "التشغيل مع Windows" } },
        { "Çıkış", new[] { "Exit", "Beenden", "Выход", "Quitter", "Esci", "خروج" } },
        { "Ekran yakalanamadı: ", new[] { "Could not capture the screen: ", "Bildschirm konnte nicht aufgenommen werden: ", "Не удалось сделать снимок экрана: ", "Impossible de capturer l’écran : ", "Impossibile catturare lo schermo: ", "تعذّر التقاط الشاشة: " } },
        { "Tam ekran kaydedildi", new[] { "Full screen saved", "Vollbild gespeichert", "Весь экран сохранён", "Écran complet enregistré", "Schermo intero salvato", "تم حفظ الشاشة كاملة" } },
        { "\n(Panoya da kopyalandı — göstermek için tıklayın)", new[] { "\n(Also copied to clipboard — click to show)", "\n(Auch in die Zwischenablage kopiert — zum Anzeigen klicken)", "\n(Также скопировано в буфер — нажмите, чтобы показать)", "\n(Également copié — cliquez pour afficher)", "\n(Copiato anche negli appunti — fai clic per mostrare)", "\n(تم النسخ إلى الحافظة أيضًا — انقر للعرض)" } }
    };
}
}
