/*
 * Keeps two key→text tables for UI strings and remembers which one to use in a one-word file. Load
 * reads that file into the shared static Lang property. Save updates Lang and rewrites the file.
 * Both find the file through PrefPath. T reads Lang on every call, picks the matching table and
 * falls back through Turkish to the raw key. The params overload passes that text to
 * string.Format. Lang is one static value and nothing is notified when it changes, so text already
 * placed on controls keeps the language it was fetched in.
 */
using System.IO;

namespace PelneVel;

/// <summary>
/// Runtime UI localization. Two languages: Turkish (default) and English. The
/// chosen language is saved to a small text file under %APPDATA% and applied
/// the next time the app starts (switching is offered on restart).
///
/// A string can be a single word or a big chunk (a whole confirm message or
/// tooltip) — entries are looked up in a flat key→text dictionary. The Turkish
/// dictionary is the source: it lists every key, and any miss falls back to
/// Turkish, then to the key itself. Keys look like "group.name"
/// (e.g. "act.reply", "st.notSpamErr").
///
/// Look up display strings through <see cref="T(string)"/> /
/// <see cref="T(string,object[])"/> rather than hard-coding either language.
/// </summary>
internal static class Loc
{
    /// <summary>
    /// The single piece of state that every lookup depends on. Inside this class only Load and Save
    /// assign it, because the setter is private. It starts as Tr, so any T call made before Load
    /// runs returns Turkish text. T reads it fresh on each call. After a change, only text fetched
    /// later switches language. Labels, menus and titles that were already built keep their old
    /// text until they are fetched again.
    /// </summary>
    public static AppLang Lang { get; private set; } = AppLang.Tr;

    /// <summary>
    /// Reads the saved preference once and sets Lang from it. The file's text is trimmed and
    /// compared case-insensitively with "en". For example, " EN\r\n" becomes "EN", matches, and
    /// sets En. Any other content leaves Lang as it was. That includes a missing file, an empty
    /// file, "tr" or "english". Load never sets Lang to Tr when the read succeeds. The first call
    /// yields Turkish only because Tr is the starting value. A Load after Save(En) with a file that
    /// says "tr" would keep En.
    /// </summary>
    public static void Load()
    {
        // The try covers the folder lookup inside PrefPath and the file read. ReadAllText can
        // throw even after File.Exists returned true. The file may be removed between the two
        // calls, locked by another process, or unreadable for the current user. Without the try,
        // such an error would escape from Load.
        try
        {
            // The && short-circuits, so ReadAllText runs only when the file exists. A missing file
            // therefore costs no exception and simply leaves the current language in place.
            if (File.Exists(PrefPath) &&
                File.ReadAllText(PrefPath).Trim().Equals("en", System.StringComparison.OrdinalIgnoreCase))
                Lang = AppLang.En;
        }
        catch
        {
            // Any failure during the read forces Turkish rather than keeping the current value. If
            // Save(En) ran earlier in the same process and a later Load fails, Lang goes back to
            // Tr.
            Lang = AppLang.Tr;
        }
    }

    /// <summary>
    /// Switches the in-memory language and tries to persist it. Lang is assigned before any disk
    /// work. A failed write still changes lookups for the rest of this run, but the next start
    /// reads whatever the file held before. Any value other than AppLang.En is stored as "tr". Load
    /// reads "tr", and anything that is not "en", as keeping Turkish.
    /// </summary>
    public static void Save(AppLang lang)
    {
        // Assigned first, so the in-memory choice does not depend on the file write succeeding.
        // Calls to T made after this line already use the new table, even though existing UI text
        // is not refreshed.
        Lang = lang;
        // Every exception from creating the folder or writing the file is swallowed. Callers get
        // no signal that the choice was not saved. The only visible effect is that the language
        // reverts on the next start.
        try
        {
            // WriteAllText does not create missing folders. Without this call, the first Save on a
            // machine with no PelneVel folder under the application data directory would throw and
            // be swallowed, and nothing would be saved. CreateDirectory does nothing when the
            // folder already exists. GetDirectoryName of the combined path returns that PelneVel
            // folder. The ! only silences the nullable warning.
            Directory.CreateDirectory(Path.GetDirectoryName(PrefPath)!);
            // Overwrites the whole file with the bare code and no line break. Load trims what it
            // reads, so a newline added by hand would still match.
            File.WriteAllText(PrefPath, lang == AppLang.En ? "en" : "tr");
        }
        catch
        {
            // Preferences are best-effort.
        }
    }

    /// <summary>
    /// Two-level lookup with ordinal, case-sensitive keys. With En active, "act.reply" gives
    /// "Reply". A key present only in Tr gives the Turkish text. A key in neither table comes back
    /// unchanged: "foo.bar" returns "foo.bar", and "Act.Reply" misses because of case and returns
    /// "Act.Reply". When Tr is active, a miss searches Tr twice, which changes nothing. A null key
    /// makes TryGetValue throw ArgumentNullException. The result is never passed through
    /// string.Format here, so T("count.n") returns the literal "{0}".
    /// </summary>
    public static string T(string key) =>
        (Lang == AppLang.En ? En : Tr).TryGetValue(key, out var v)
            ? v
            : (Tr.TryGetValue(key, out var tr) ? tr : key);

    /// <summary>
    /// Looks the text up through T and then fills the {n} placeholders in order. For example,
    /// T("st.countPlus", 120, 20) with En active gives "120 emails (+20)". If the text uses a
    /// higher index than the args supply, string.Format throws FormatException. For example,
    /// "upd.readyBody" needs three values, {0} to {2}. Extra args are ignored. Numbers and dates
    /// are formatted with the current culture, not the chosen UI language. A missing key is
    /// formatted as its own name. A call with only a key binds to the single-argument overload, so
    /// no formatting happens.
    /// </summary>
    public static string T(string key, params object[] args) => string.Format(T(key), args);

    /// <summary>
    /// The path is rebuilt on every access, for example %APPDATA%\PelneVel\lang.txt under the roaming
    /// profile. Load and Save must use this same path, or the saved choice is never read back.
    /// </summary>
    private static string PrefPath => Path.Combine(
        System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData),
        "PelneVel", "lang.txt");

    // ---- Dictionaries ------------------------------------------------

    private static readonly System.Collections.Generic.Dictionary<string, string> Tr =
        new(System.StringComparer.Ordinal)
        {
            /* Toolbar / shared button actions */
            ["act.addAccount"] = "Hesap Ekle", ["act.removeAccount"] = "Hesabı Sil",
            ["act.editAccount"] = "Hesabı Düzenle", ["act.refresh"] = "Yenile",
            ["act.blacklist"] = "Kara Liste", ["act.compose"] = "Yeni E-posta",
            ["act.search"] = "Ara",

            ["act.reply"] = "Yanıtla", ["act.replyAll"] = "Tümünü Yanıtla", ["act.forward"] = "İlet",
            ["act.openHtml"] = "HTML'i Tarayıcıda Aç", ["act.allHeaders"] = "Tüm Başlıklar",
            ["act.saveAttachments"] = "Ekleri Kaydet…", ["act.archive"] = "Arşivle",
            ["act.trash"] = "Çöpe Gönder", ["act.delete"] = "Sil", ["act.blacklistAdd"] = "Kara Listeye Ekle",
            ["act.unblacklist"] = "Kara Listeden Çıkar", ["act.unblacklistSel"] = "Seçilenleri Kara Listeden Çıkar",
            ["act.markRead"] = "Okundu Yap", ["act.selectAll"] = "Tümünü Seç",
            ["act.deselectAll"] = "Seçimi Kaldır",
            ["act.notSpam"] = "Spam Değil", ["act.cancel"] = "İptal",
            ["act.close"] = "Kapat", ["act.save"] = "Kaydet", ["act.send"] = "Gönder", ["act.show"] = "Göster",
            ["act.testConn"] = "Bağlantıyı Test Et",
            ["act.attach"] = "Dosya Ekle", ["act.removeAttach"] = "Eki Kaldır",

            ["count.n"] = "{0}",

            /* Folder names */
            ["folder.allMail"] = "Tüm Postalar", ["folder.sent"] = "Gönderilenler",
            ["folder.archive"] = "Arşiv", ["folder.trash"] = "Çöp Kutusu",

            /* Column headers */
            ["col.from"] = "Kimden", ["col.subject"] = "Konu", ["col.date"] = "Tarih",
            ["col.folder"] = "Klasör", ["col.account"] = "Hesap",

            /* Main window */
            ["main.pickFolder"] = "Soldan bir klasör seçin",
            ["main.title"] = "PelneVel",

            /* Status-bar lines */
            ["status.ready"] = "Hazır",
            ["status.noAccounts"] = "Hazır — henüz hesap yok. \"Hesap Ekle\" ile başlayın.",
            ["status.accountsLoaded"] = "{0} hesap yüklü.",

            /* Language menu */
            ["lang.tr"] = "Türkçe", ["lang.en"] = "English",
            ["lang.changed"] = "Dil kaydedildi. Değişikliğin uygulanması için program yeniden başlatılsın mı?",
            ["lang.changed.title"] = "Dil / Language",

            /* Message headers panel */
            ["hdr.from"] = "Kimden", ["hdr.to"] = "Kime", ["hdr.cc"] = "Cc", ["hdr.bcc"] = "Bcc",
            ["hdr.replyTo"] = "Yanıt", ["hdr.date"] = "Tarih", ["hdr.attachments"] = "Ekler",
            ["hdr.noSubject"] = "(konu yok)", ["hdr.searchResult"] = "(arama sonucu)",
            ["body.none"] = "(görüntülenecek metin içeriği yok)",

            /* Folder-load statuses */
            ["st.loading"] = "Yükleniyor…",
            ["st.firstPage"] = "İlk sayfa indiriliyor…",
            ["st.fromCache"] = "Önbellekten {0} e-posta — güncelleniyor…",
            ["st.count"] = "{0} e-posta",
            ["st.moreHint"] = " (kaydırınca daha fazlası yüklenir)",
            ["st.allLoaded"] = " — tümü yüklendi",
            ["st.note"] = " — {0}",
            ["st.olderLoading"] = "Daha eski e-postalar yükleniyor…",
            ["st.countPlus"] = "{0} e-posta (+{1})",
            ["st.loadMoreFail"] = "Daha fazla yüklenemedi: {0}",
            ["st.syncErr"] = "Senkron hatası (önbellek gösteriliyor): {0}",
            ["st.detailFail"] = "Detay yüklenemedi: {0}",
            ["st.emailSent"] = "E-posta gönderildi.",

            /* Detail-pane / single-message handlers */
            ["st.pickBoxes"] = "Önce bir mail seçin ya da solundaki kutuları işaretleyin.",
            ["st.addAccountFirst"] = "Önce bir hesap ekleyin.",
            ["st.notInBlacklist"] = "Bu gönderen kara listede değil.",
            ["st.removedFromBlacklist"] = "\"{0}\" kara listeden çıkarıldı. (Çöpteki mailler yerinde kalır.)",
            ["st.spamMovedInbox"] = "{0} e-posta \"Spam değil\" olarak Gelen Kutusu'na taşındı.",
            ["st.noSpamToMove"] = "Taşınacak spam e-posta bulunamadı.",
            ["st.notSpamErr"] = "Spam Değil hatası: {0}",
            ["st.blacklistErr"] = "Kara liste hatası: {0}",
            ["st.blSelResolved"] =
                "\"{0}\" kara listeye alındı — {1} e-posta çöpe taşındı.",
            ["st.blSelResolvedTrashErr"] =
                "\"{0}\" kara listeye alındı — {1} e-posta çöpe taşındı. Not: bu mesaj sunucuda taşınamadı ({2})",
            ["st.blNoAddress"] =
                "Gönderen adresi çözülemedi; mesaj çöpe taşındı ama kara listeye eklenemedi.",
            ["st.blCantProcess"] =
                "Bu mesaj işlenemedi (sunucuda bulunamadı/erişilemedi): {0}",
            ["st.blManyResolved"] = "{0} adres kara listeye alındı. {1}",
            ["st.blManyExtra"] =
                " Ayrıca aynı gönderenlerden {0} eski e-posta çöpe taşındı.",
            ["st.blManyNoAddress"] = "Gönderen adresi çözülemedi. {0}",
            ["st.spamPurged"] = "{0}: {1} önemsiz posta çöp kutusuna taşındı.",
            ["st.archiving"] = "Arşivleniyor…",
            ["st.trashing"] = "Çöpe gönderiliyor…",
            ["st.trashingSelected"] = "Seçilen mailler çöpe taşınıyor…",
            ["st.htmlUnavailable"] = "Program içi HTML görünümü kullanılamıyor: {0}",
            ["st.opError"] = "Hata: {0}",

            /* Message boxes */
            ["dlg.bulk"] = "Toplu işlem", ["dlg.bulkFailed"] = "Toplu işlem başarısız",
            ["dlg.msgAction"] = "Mesaj işlemi", ["dlg.opFailed"] = "İşlem başarısız",
            ["dlg.blacklist"] = "Kara Liste", ["dlg.blacklistFailed"] = "Kara liste başarısız",
            ["dlg.notSpam"] = "Spam Değil", ["dlg.cantOpen"] = "Açılamadı",
            ["dlg.attachOpenFailed"] = "Ek açılamadı",
            ["dlg.removeAccount"] = "Hesabı Sil",

            /* Confirmations */
            ["cf.archiveOne"] = "Bu mesaj arşivlensin mi?",
            ["cf.trashOne"] = "Bu mesaj çöpe gönderilsin mi?",
            ["cf.deleteOne"] = "Bu mesaj KALICI olarak silinsin mi? Bu işlem geri alınamaz.",
            ["cf.archiveN"] = "{0} mesaj arşivlensin mi?",
            ["cf.trashN"] = "{0} mesaj çöpe gönderilsin mi?",
            ["cf.deleteN"] = "{0} mesaj KALICI olarak silinsin mi? Bu işlem geri alınamaz.",
            ["cf.removeAccount"] = "\"{0}\" hesabı kaldırılsın mı? (Yerel önbelleği de silinir.)",
            ["cf.blacklistOne"] =
                "\"{0}\" göndereni kara listeye alınacak; bu mail ve aynı gönderenden gelmiş diğer mailler çöpe taşınacak. Bundan sonra bu adresten gelenler de otomatik çöpe atılır.\n\nDevam edilsin mi?",
            ["cf.blacklistN"] =
                "{0} mesajın göndereni kara listeye alınacak, seçilen mesajlar ve bu gönderenlerden gelmiş diğer mailler çöpe taşınacak. Bundan sonra bu adreslerden gelenler de otomatik çöpe atılacak.\n\nDevam edilsin mi?",
            ["cf.notSpam"] =
                "\"{0}\" adresinden spam'a düşmüş TÜM e-postalar Gelen Kutusu'na taşınacak.\n\nDevam edilsin mi?",

            /* Tray */
            ["tray.newMail.title"] = "Yeni E-postalarınız var",
            ["tray.newMail.body"] = "{0} hesabına yeni e-posta geldi.  —  Göster",
            ["tray.hint.body"] = "Program tepside çalışmaya devam ediyor. Tamamen kapatmak için tepsi simgesine sağ tıklayıp \"Kapat\" seçin.",

            /* Update check */
            ["upd.check"] = "Güncellemeleri Denetle",
            ["upd.upToDate"] = "PelneVel güncel (sürüm {0}).",
            ["upd.downloading"] = "Yeni sürüm {0} indiriliyor…",
            ["upd.readyTitle"] = "Güncelleme hazır",
            ["upd.readyBody"] =
                "PelneVel {0} indirildi (kurulu sürüm: {1}).\n\n{2}Şimdi güncellensin mi? Program kapanıp birkaç saniye içinde yeniden açılır. Hesaplarınız ve ayarlarınız korunur.",
            ["upd.balloon"] = "PelneVel {0} kurulmaya hazır. Güncellemek için tıklayın.",
            ["upd.checkFail"] = "Güncelleme denetlenemedi: {0}",
            ["upd.hashMismatch"] =
                "İndirilen güncelleme dosyası doğrulanamadı (bozuk ya da değiştirilmiş). Kurulmadı.",

            /* Attachments */
            ["att.saveTip"] = "{0} ek bu klasöre kaydedilecek",
            ["att.cantRead"] = "Ekin içeriği okunamadı.",
            ["att.cantOpen"] = "Ek açılamadı",
            ["att.saved"] = "Ek kaydedildi: {0}",
            ["att.savedMany"] = "{0} ek kaydedildi: {1}",

            /* Account form */
            ["aa.title.add"] = "E-posta Hesabı Ekle", ["aa.title.edit"] = "Hesabı Düzenle",
            ["aa.auth"] = "Kimlik doğrulama", ["aa.displayName"] = "Görünen ad",
            ["aa.email"] = "E-posta adresi", ["aa.email.oauth"] = "E-posta adresi (girişte belirlenir)",
            ["aa.password"] = "Şifre / uygulama şifresi",
            ["aa.password.keep"] = "boş bırak = mevcut şifre korunur",
            ["aa.clientId"] = "Microsoft Client ID",
            ["aa.clientId.ph"] = "Azure/Entra uygulama kaydındaki Application (client) ID",
            ["aa.update"] = "Güncelleme", ["aa.advanced"] = "Gelişmiş ayarlar (IMAP / SMTP sunucu)",
            ["aa.imapHost"] = "IMAP sunucu", ["aa.smtpHost"] = "SMTP sunucu",
            ["aa.port"] = "Port", ["aa.ssl"] = "SSL (aksi STARTTLS)",
            ["aa.username"] = "Kullanıcı adı", ["aa.username.ph"] = "boş bırakılırsa e-posta adresi kullanılır",
            ["aa.authPassword"] = "Şifre / uygulama şifresi",
            ["aa.authMs"] = "Microsoft (OAuth2)",
            ["aa.btn.msSignIn"] = "Microsoft ile Giriş Yap",

            ["aa.interval.off"] = "Kapalı",
            ["aa.interval.every"] = "{0} dakikada bir",

            ["aa.err.email"] = "Geçerli bir e-posta adresi girin.",
            ["aa.err.password"] = "Şifre / uygulama şifresi boş olamaz.",
            ["aa.err.imapNotFound"] = "IMAP sunucusu otomatik bulunamadı. 'Gelişmiş ayarlar'dan girin.",
            ["aa.hint.unknownProvider"] =
                "Bu sağlayıcı tanınmadı — IMAP sunucu/port'u 'Gelişmiş ayarlar'dan girin.",
            ["aa.hint.autofill"] =
                "IMAP/SMTP ayarları otomatik dolduruldu ({0}). Değiştirmek için 'Gelişmiş ayarlar'.",

            ["aa.st.testing"] = "Bağlantı test ediliyor…",
            ["aa.st.testOk"] = "Bağlantı ve kimlik doğrulama başarılı.",
            ["aa.st.testFail"] = "Bağlantı başarısız: {0}",
            ["aa.st.verifying"] = "Bağlantı doğrulanıyor…",
            ["aa.st.msWaiting"] = "Tarayıcıda Microsoft oturumu bekleniyor…",
            ["aa.st.msNoInfo"] = "Oturum bilgisi alınamadı.",
            ["aa.st.msFail"] = "Microsoft girişi başarısız: {0}",
            ["aa.dlg.verifyFailed.title"] = "Doğrulama başarısız",
            ["aa.dlg.verifyFailed"] = "Bağlantı doğrulanamadı. Hesabı yine de kaydetmek istiyor musunuz?",

            /* Compose form */
            ["cf.title.new"] = "Yeni E-posta", ["cf.title.reply"] = "Yanıtla", ["cf.title.forward"] = "İlet",
            ["cf.from"] = "Kimden", ["cf.to"] = "Kime",
            ["cf.to.ph"] = "adres1@ornek.com, adres2@ornek.com",
            ["cf.cc"] = "Cc", ["cf.bcc"] = "Bcc", ["cf.subject"] = "Konu",
            ["cf.tab.text"] = "Metin", ["cf.tab.html"] = "HTML", ["cf.tab.preview"] = "Önizleme",
            ["cf.html.ph"] = "<p>Merhaba</p> — HTML kaynağını buraya yazın; boşsa yalnızca düz metin gönderilir.",
            ["cf.quote.forwarded"] = "\r\n\r\n----- İletilen ileti -----\r\n",
            ["cf.quote.from"] = "Kimden: ", ["cf.quote.date"] = "Tarih: ",
            ["cf.quote.to"] = "Kime: ", ["cf.quote.subject"] = "Konu: ",
            ["cf.st.needRecipient"] = "En az bir alıcı girin.",
            ["cf.st.addressErr"] = "Adres hatası: {0}",
            ["cf.st.sendFail"] = "Gönderilemedi: {0}",
            ["cf.st.sending"] = "Gönderiliyor…",
            ["cf.st.previewFail"] = "Önizleme yüklenemedi: {0}",

            /* Blacklist form */
            ["bl.title"] = "Kara Liste — {0}", ["bl.blockedAddress"] = "Engellenen e-posta adresi",
            ["bl.count"] = "{0} adres", ["bl.empty"] = "Kara liste boş.",

            /* Search form */
            ["sf.title"] = "Ara", ["sf.query.ph"] = "Aranacak…",
            ["sf.chk.subject"] = "Başlık", ["sf.chk.from"] = "E-posta", ["sf.accounts.all"] = "Tüm postalar",
            ["sf.st.enterText"] = "Aranacak bir metin girin.",
            ["sf.st.pickField"] = "En az bir alan seçin: \"Başlık\" veya \"E-posta\".",
            ["sf.st.noAccounts"] = "Kayıtlı hesap yok.",
            ["sf.st.searching"] = "Aranıyor…",
            ["sf.st.noResults"] = "Sonuç bulunamadı.",
            ["sf.st.results"] = "{0} sonuç. Açmak için çift tıklayın.",
            ["sf.st.error"] = "Arama hatası: {0}",

            /* IMAP shared strings */
            ["im.noSelected"] = "Seçili mesaj yok.",
            ["im.trashNotFound"] = "Çöp klasörü bulunamadı.",
            ["im.archiveNotFound"] = "Arşiv klasörü bulunamadı (sağlayıcı desteklemiyor olabilir).",
            ["im.archiveNotFoundAcct"] = "Bu hesap için arşiv klasörü bulunamadı.",
            ["im.sentNotFound"] = "Gönderilenler klasörü bulunamadı.",
            ["im.spamNotFound"] = "Spam klasörü bulunamadı.",
            ["im.srcNotFound"] = "Kaynak klasör bulunamadı: {0}",
            ["im.msgNotOnServer"] =
                "Mesaj sunucuda bulunamadı; taşınmış veya silinmiş olabilir. Klasörü yenileyip tekrar deneyin.",
            ["im.msgNotInInbox"] =
                "Mesaj Gelen Kutusu'nda bulunamadı; zaten arşivlenmiş olabilir.",
            ["im.msgAlreadyArchived"] = "Mesaj zaten arşivde.",
            ["im.msgAlreadyTrash"] = "Mesaj zaten çöp kutusunda.",
            ["im.noNeedArchive"] = "Mesaj Gelen Kutusu'nda değil; arşivlemeye gerek yok.",
            ["im.noNeedArchiveMany"] = "Seçilen mesajlar Gelen Kutusu'nda değil; arşivlemeye gerek yok.",
            ["im.archived"] = "Arşivlendi.",
            ["im.archivedRemoved"] = "Arşivlendi (Gelen Kutusu'ndan çıkarıldı).",
            ["im.trashed"] = "Çöpe gönderildi.",

            /* Bulk result summaries */
            ["im.res.archived"] = "{0} mesaj arşivlendi",
            ["im.res.archivedRemoved"] = "{0} mesaj Gelen Kutusu'ndan çıkarıldı",
            ["im.res.trashed"] = "{0} mesaj çöpe gönderildi",
            ["im.res.deleted"] = "{0} mesaj kalıcı olarak silindi",
            ["im.res.marked"] = "{0} mesaj {1} olarak işaretlendi",
            ["im.res.markedRead"] = "okundu", ["im.res.markedUnread"] = "okunmadı",
            ["im.res.inTrash"] = ", {0} zaten çöpte",
            ["im.res.notFound"] = ", {0} sunucuda bulunamadı",
            ["im.res.inArchive"] = ", {0} zaten arşivde",
            ["im.res.skipped"] = ", {0} atlandı",

            /* Progress labels */
            ["im.prog.movingToInbox"] = "{0} mesaj Gelen Kutusu'na taşınıyor…",
            ["im.prog.removingFromInbox"] = "{0} mesaj Gelen Kutusu'ndan çıkarılıyor…",
            ["im.prog.trashing"] = "{0}: {1} mesaj çöpe taşınıyor…",
            ["im.prog.archiving"] = "{0}: {1} mesaj arşivleniyor…",
            ["im.prog.marking"] = "{0}: {1} mesaj işaretleniyor…",
            ["im.prog.deleting"] = "{0}: {1} mesaj kalıcı siliniyor…",
            ["im.prog.trashPurge"] = "Çöp: {0} mesaj kalıcı siliniyor…",
            ["im.prog.spamPurge"] =
                "{0}: {1} önemsiz posta çöpe taşınıyor…",
            ["im.prog.blHit"] = "{0}: {1} istenmeyen e-posta çöpe taşındı",
            ["im.prog.searchAccount"] = "{0} aranıyor…",
            ["im.prog.searchFail"] = "{0}: aranamadı ({1})",

            /* Generic */
            ["smtp.notConfigured"] =
                "SMTP sunucusu ayarlı değil. Hesabı ağaçta sağ tıklayıp \"Hesabı Düzenle\" ile SMTP ayarlarını girin.",
        };

    /// <summary>
    /// English table, read by T only while Lang is En. Each text that T(key, args) formats must use
    /// the same placeholder indices as its Turkish entry. Callers pass the same arguments whichever
    /// table answers, and an extra {n} would throw at format time. Suffix fragments such as " — all
    /// loaded" or ", {0} already in Trash" keep the leading space, comma or dash of their Turkish
    /// counterparts. "lang.tr", "lang.en" and "lang.changed.title" have the same text in both
    /// tables, so each language is named in its own form. Entries use indexer assignment, so a
    /// repeated key silently overwrites the earlier one without throwing. The "cf." prefix is
    /// shared by confirmation and compose strings, which makes such a clash easy.
    /// </summary>
    private static readonly System.Collections.Generic.Dictionary<string, string> En =
        new(System.StringComparer.Ordinal)
        {
            ["act.addAccount"] = "Add Account", ["act.removeAccount"] = "Remove Account",
            ["act.editAccount"] = "Edit Account", ["act.refresh"] = "Refresh",
            ["act.blacklist"] = "Blacklist", ["act.compose"] = "New Email",
            ["act.search"] = "Search",

            ["act.reply"] = "Reply", ["act.replyAll"] = "Reply All", ["act.forward"] = "Forward",
            ["act.openHtml"] = "Open HTML in Browser", ["act.allHeaders"] = "All Headers",
            ["act.saveAttachments"] = "Save Attachments…", ["act.archive"] = "Archive",
            ["act.trash"] = "Move to Trash", ["act.delete"] = "Delete",
            ["act.blacklistAdd"] = "Add to Blacklist",
            ["act.unblacklist"] = "Remove from Blacklist",
            ["act.unblacklistSel"] = "Remove Selected from Blacklist",
            ["act.markRead"] = "Mark as Read", ["act.selectAll"] = "Select All",
            ["act.deselectAll"] = "Deselect All",
            ["act.notSpam"] = "Not Spam", ["act.cancel"] = "Cancel",
            ["act.close"] = "Close", ["act.save"] = "Save", ["act.send"] = "Send", ["act.show"] = "Show",
            ["act.testConn"] = "Test Connection",
            ["act.attach"] = "Attach File", ["act.removeAttach"] = "Remove Attachment",

            ["count.n"] = "{0}",

            ["folder.allMail"] = "All Mail", ["folder.sent"] = "Sent",
            ["folder.archive"] = "Archive", ["folder.trash"] = "Trash",

            ["col.from"] = "From", ["col.subject"] = "Subject", ["col.date"] = "Date",
            ["col.folder"] = "Folder", ["col.account"] = "Account",

            ["main.pickFolder"] = "Select a folder on the left",
            ["main.title"] = "PelneVel",

            ["status.ready"] = "Ready",
            ["status.noAccounts"] = "Ready — no accounts yet. Start with \"Add Account\".",
            ["status.accountsLoaded"] = "{0} account(s) loaded.",

            ["lang.tr"] = "Türkçe", ["lang.en"] = "English",
            ["lang.changed"] = "Language saved. Restart the app now to apply the change?",
            ["lang.changed.title"] = "Dil / Language",

            ["hdr.from"] = "From", ["hdr.to"] = "To", ["hdr.cc"] = "Cc", ["hdr.bcc"] = "Bcc",
            ["hdr.replyTo"] = "Reply-To", ["hdr.date"] = "Date", ["hdr.attachments"] = "Attachments",
            ["hdr.noSubject"] = "(no subject)", ["hdr.searchResult"] = "(search result)",
            ["body.none"] = "(no text content to display)",

            ["st.loading"] = "Loading…",
            ["st.firstPage"] = "Downloading first page…",
            ["st.fromCache"] = "{0} emails from cache — updating…",
            ["st.count"] = "{0} emails",
            ["st.moreHint"] = " (scroll to load more)",
            ["st.allLoaded"] = " — all loaded",
            ["st.note"] = " — {0}",
            ["st.olderLoading"] = "Loading older emails…",
            ["st.countPlus"] = "{0} emails (+{1})",
            ["st.loadMoreFail"] = "Couldn't load more: {0}",
            ["st.syncErr"] = "Sync error (showing cache): {0}",
            ["st.detailFail"] = "Couldn't load details: {0}",
            ["st.emailSent"] = "Email sent.",

            ["st.pickBoxes"] = "Select an email first, or tick the boxes on its left.",
            ["st.addAccountFirst"] = "Add an account first.",
            ["st.notInBlacklist"] = "This sender is not on the blacklist.",
            ["st.removedFromBlacklist"] = "\"{0}\" removed from the blacklist. (Trashed emails stay put.)",
            ["st.spamMovedInbox"] = "{0} emails moved to the Inbox as \"Not spam\".",
            ["st.noSpamToMove"] = "No spam emails to move.",
            ["st.notSpamErr"] = "Not-Spam error: {0}",
            ["st.blacklistErr"] = "Blacklist error: {0}",
            ["st.blSelResolved"] = "\"{0}\" blacklisted — {1} emails moved to Trash.",
            ["st.blSelResolvedTrashErr"] =
                "\"{0}\" blacklisted — {1} emails moved to Trash. Note: this message couldn't be moved on the server ({2})",
            ["st.blNoAddress"] =
                "Couldn't resolve the sender address; the message was trashed but not blacklisted.",
            ["st.blCantProcess"] =
                "This message couldn't be processed (not found / unreachable on the server): {0}",
            ["st.blManyResolved"] = "{0} address(es) blacklisted. {1}",
            ["st.blManyExtra"] =
                " Also moved {0} older emails from the same senders to Trash.",
            ["st.blManyNoAddress"] = "Couldn't resolve the sender address. {0}",
            ["st.spamPurged"] = "{0}: moved {1} junk emails to Trash.",
            ["st.archiving"] = "Archiving…",
            ["st.trashing"] = "Moving to Trash…",
            ["st.trashingSelected"] = "Moving selected emails to Trash…",
            ["st.htmlUnavailable"] = "In-app HTML view is unavailable: {0}",
            ["st.opError"] = "Error: {0}",

            ["dlg.bulk"] = "Bulk action", ["dlg.bulkFailed"] = "Bulk action failed",
            ["dlg.msgAction"] = "Message action", ["dlg.opFailed"] = "Action failed",
            ["dlg.blacklist"] = "Blacklist", ["dlg.blacklistFailed"] = "Blacklisting failed",
            ["dlg.notSpam"] = "Not Spam", ["dlg.cantOpen"] = "Couldn't open",
            ["dlg.attachOpenFailed"] = "Couldn't open attachment",
            ["dlg.removeAccount"] = "Remove Account",

            ["cf.archiveOne"] = "Archive this message?",
            ["cf.trashOne"] = "Move this message to Trash?",
            ["cf.deleteOne"] = "Permanently DELETE this message? This cannot be undone.",
            ["cf.archiveN"] = "Archive {0} messages?",
            ["cf.trashN"] = "Move {0} messages to Trash?",
            ["cf.deleteN"] = "Permanently DELETE {0} messages? This cannot be undone.",
            ["cf.removeAccount"] = "Remove account \"{0}\"? (Its local cache is deleted too.)",
            ["cf.blacklistOne"] =
                "The sender \"{0}\" will be blacklisted; this email and other emails from the same sender will be moved to Trash. From now on, mail from this address is trashed automatically.\n\nContinue?",
            ["cf.blacklistN"] =
                "The senders of {0} messages will be blacklisted; the selected messages and other mail from those senders will be moved to Trash. From now on, mail from those addresses is trashed automatically.\n\nContinue?",
            ["cf.notSpam"] =
                "ALL emails from \"{0}\" that landed in spam will be moved to the Inbox.\n\nContinue?",

            ["tray.newMail.title"] = "You have new email",
            ["tray.newMail.body"] = "New email arrived for {0}.  —  Show",
            ["tray.hint.body"] = "The app keeps running in the tray. To exit completely, right-click the tray icon and choose \"Close\".",

            ["upd.check"] = "Check for Updates",
            ["upd.upToDate"] = "PelneVel is up to date (version {0}).",
            ["upd.downloading"] = "Downloading new version {0}…",
            ["upd.readyTitle"] = "Update ready",
            ["upd.readyBody"] =
                "PelneVel {0} has been downloaded (installed: {1}).\n\n{2}Update now? The app will close and reopen in a few seconds. Your accounts and settings are kept.",
            ["upd.balloon"] = "PelneVel {0} is ready to install. Click to update.",
            ["upd.checkFail"] = "Could not check for updates: {0}",
            ["upd.hashMismatch"] =
                "The downloaded update could not be verified (corrupt or tampered). It was not installed.",

            ["att.saveTip"] = "{0} attachment(s) will be saved to this folder",
            ["att.cantRead"] = "Couldn't read the attachment content.",
            ["att.cantOpen"] = "Couldn't open attachment",
            ["att.saved"] = "Attachment saved: {0}",
            ["att.savedMany"] = "{0} attachments saved: {1}",

            ["aa.title.add"] = "Add Email Account", ["aa.title.edit"] = "Edit Account",
            ["aa.auth"] = "Authentication", ["aa.displayName"] = "Display name",
            ["aa.email"] = "Email address", ["aa.email.oauth"] = "Email address (set at sign-in)",
            ["aa.password"] = "Password / app password",
            ["aa.password.keep"] = "leave blank = keep current password",
            ["aa.clientId"] = "Microsoft Client ID",
            ["aa.clientId.ph"] = "Application (client) ID from the Azure/Entra app registration",
            ["aa.update"] = "Refresh", ["aa.advanced"] = "Advanced settings (IMAP / SMTP server)",
            ["aa.imapHost"] = "IMAP server", ["aa.smtpHost"] = "SMTP server",
            ["aa.port"] = "Port", ["aa.ssl"] = "SSL (else STARTTLS)",
            ["aa.username"] = "Username", ["aa.username.ph"] = "if blank, the email address is used",
            ["aa.authPassword"] = "Password / app password",
            ["aa.authMs"] = "Microsoft (OAuth2)",
            ["aa.btn.msSignIn"] = "Sign in with Microsoft",

            ["aa.interval.off"] = "Off",
            ["aa.interval.every"] = "every {0} minutes",

            ["aa.err.email"] = "Enter a valid email address.",
            ["aa.err.password"] = "Password / app password can't be empty.",
            ["aa.err.imapNotFound"] = "Couldn't auto-detect the IMAP server. Enter it under 'Advanced settings'.",
            ["aa.hint.unknownProvider"] =
                "This provider wasn't recognized — enter the IMAP server/port under 'Advanced settings'.",
            ["aa.hint.autofill"] =
                "IMAP/SMTP settings auto-filled ({0}). To change them, use 'Advanced settings'.",

            ["aa.st.testing"] = "Testing connection…",
            ["aa.st.testOk"] = "Connection and authentication succeeded.",
            ["aa.st.testFail"] = "Connection failed: {0}",
            ["aa.st.verifying"] = "Verifying connection…",
            ["aa.st.msWaiting"] = "Waiting for the Microsoft sign-in in your browser…",
            ["aa.st.msNoInfo"] = "Couldn't get sign-in info.",
            ["aa.st.msFail"] = "Microsoft sign-in failed: {0}",
            ["aa.dlg.verifyFailed.title"] = "Verification failed",
            ["aa.dlg.verifyFailed"] = "Couldn't verify the connection. Save the account anyway?",

            ["cf.title.new"] = "New Email", ["cf.title.reply"] = "Reply", ["cf.title.forward"] = "Forward",
            ["cf.from"] = "From", ["cf.to"] = "To",
            ["cf.to.ph"] = "addr1@example.com, addr2@example.com",
            ["cf.cc"] = "Cc", ["cf.bcc"] = "Bcc", ["cf.subject"] = "Subject",
            ["cf.tab.text"] = "Text", ["cf.tab.html"] = "HTML", ["cf.tab.preview"] = "Preview",
            ["cf.html.ph"] = "<p>Hello</p> — type HTML source here; if empty, only plain text is sent.",
            ["cf.quote.forwarded"] = "\r\n\r\n----- Forwarded message -----\r\n",
            ["cf.quote.from"] = "From: ", ["cf.quote.date"] = "Date: ",
            ["cf.quote.to"] = "To: ", ["cf.quote.subject"] = "Subject: ",
            ["cf.st.needRecipient"] = "Enter at least one recipient.",
            ["cf.st.addressErr"] = "Address error: {0}",
            ["cf.st.sendFail"] = "Couldn't send: {0}",
            ["cf.st.sending"] = "Sending…",
            ["cf.st.previewFail"] = "Couldn't load preview: {0}",

            ["bl.title"] = "Blacklist — {0}", ["bl.blockedAddress"] = "Blocked email address",
            ["bl.count"] = "{0} address(es)", ["bl.empty"] = "The blacklist is empty.",

            ["sf.title"] = "Search", ["sf.query.ph"] = "Search for…",
            ["sf.chk.subject"] = "Subject", ["sf.chk.from"] = "Email",
            ["sf.accounts.all"] = "All mailboxes",
            ["sf.st.enterText"] = "Enter something to search for.",
            ["sf.st.pickField"] = "Choose at least one field: \"Subject\" or \"Email\".",
            ["sf.st.noAccounts"] = "No saved accounts.",
            ["sf.st.searching"] = "Searching…",
            ["sf.st.noResults"] = "No results.",
            ["sf.st.results"] = "{0} results. Double-click to open.",
            ["sf.st.error"] = "Search error: {0}",

            ["im.noSelected"] = "No message selected.",
            ["im.trashNotFound"] = "Trash folder not found.",
            ["im.archiveNotFound"] = "Archive folder not found (the provider may not support it).",
            ["im.archiveNotFoundAcct"] = "No archive folder found for this account.",
            ["im.sentNotFound"] = "Sent folder not found.",
            ["im.spamNotFound"] = "Spam folder not found.",
            ["im.srcNotFound"] = "Source folder not found: {0}",
            ["im.msgNotOnServer"] =
                "The message wasn't found on the server; it may have been moved or deleted. Refresh the folder and try again.",
            ["im.msgNotInInbox"] =
                "The message wasn't found in the Inbox; it may already be archived.",
            ["im.msgAlreadyArchived"] = "The message is already archived.",
            ["im.msgAlreadyTrash"] = "The message is already in Trash.",
            ["im.noNeedArchive"] = "The message isn't in the Inbox; no need to archive.",
            ["im.noNeedArchiveMany"] = "The selected messages aren't in the Inbox; no need to archive.",
            ["im.archived"] = "Archived.",
            ["im.archivedRemoved"] = "Archived (removed from the Inbox).",
            ["im.trashed"] = "Moved to Trash.",

            ["im.res.archived"] = "{0} messages archived",
            ["im.res.archivedRemoved"] = "{0} messages removed from the Inbox",
            ["im.res.trashed"] = "{0} messages moved to Trash",
            ["im.res.deleted"] = "{0} messages permanently deleted",
            ["im.res.marked"] = "{0} messages marked as {1}",
            ["im.res.markedRead"] = "read", ["im.res.markedUnread"] = "unread",
            ["im.res.inTrash"] = ", {0} already in Trash",
            ["im.res.notFound"] = ", {0} not found on the server",
            ["im.res.inArchive"] = ", {0} already archived",
            ["im.res.skipped"] = ", {0} skipped",

            ["im.prog.movingToInbox"] = "Moving {0} messages to the Inbox…",
            ["im.prog.removingFromInbox"] = "Removing {0} messages from the Inbox…",
            ["im.prog.trashing"] = "{0}: moving {1} messages to Trash…",
            ["im.prog.archiving"] = "{0}: archiving {1} messages…",
            ["im.prog.marking"] = "{0}: marking {1} messages…",
            ["im.prog.deleting"] = "{0}: permanently deleting {1} messages…",
            ["im.prog.trashPurge"] = "Trash: permanently deleting {0} messages…",
            ["im.prog.spamPurge"] = "{0}: moving {1} junk emails to Trash…",
            ["im.prog.blHit"] = "{0}: moved {1} unwanted emails to Trash",
            ["im.prog.searchAccount"] = "Searching {0}…",
            ["im.prog.searchFail"] = "{0}: search failed ({1})",

            ["smtp.notConfigured"] =
                "The SMTP server isn't configured. Right-click the account in the tree and use \"Edit Account\" to enter SMTP settings.",
        };
}
