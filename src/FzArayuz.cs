/*
 * Builds the WPF pieces for record detail sections, an equipment dashboard table and three
 * reports. Each method reads records through the Uygulama instance (Say, Listele, Kalemler,
 * settings) and computed results from Fz, formats the values with Tr, and passes them to Ui
 * builders. Every call returns a freshly built element, and the methods share no state apart from
 * the invariant culture field. Navigation buttons capture a record id and call Gezgin only when
 * they are clicked. Cost figures and cost reports appear only when Fz.MaliyetGorur allows them for
 * the current user.
 */
using CY.Arayuz;
using CY.Veri;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;

namespace Formuliz;

/// <summary>Formuliz'e özel arayüz yardımcıları.</summary>
public static class FzArayuz
{
    /// <summary>
    /// Integer counts are formatted with ToString(Inv), so their digits do not depend on the thread
    /// culture. Other numbers and dates go through the Tr helpers instead.
    /// </summary>
    private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

    public static TextBlock Kalin(string metin) => Ui.Kalin(metin);

    public static TextBlock HataYazi(string metin)
    {
        var yazi = Ui.Yazi(metin, false, 12.8, true, true);
        // SetResourceReference resolves the "DangerBrush" key dynamically. The colour therefore
        // follows resource changes made after the text is built, and an unresolved key leaves the
        // default foreground.
        yazi.SetResourceReference(TextBlock.ForegroundProperty, "DangerBrush");
        return yazi;
    }

    public static TextBlock OkYazi(string metin)
    {
        var yazi = Ui.Yazi(metin, false, 12.8, false, false);
        yazi.SetResourceReference(TextBlock.ForegroundProperty, "OkBrush");
        return yazi;
    }

    /// <summary>
    /// Sets the alignment on the element it is given and returns that same element, so the call can
    /// be nested inline inside table row arrays.
    /// </summary>
    public static FrameworkElement Sag(FrameworkElement e) { e.HorizontalAlignment = HorizontalAlignment.Right; return e; }

    /// <summary>
    /// Each (label, value) tuple is turned into a KeyValuePair in its original order. sutun is
    /// passed through unchanged as TanimListesi's second argument, which is the column count used
    /// by the single caller shown (1).
    /// </summary>
    public static UIElement Tanim(int sutun, params (string, object)[] ciftler) =>
        Ui.TanimListesi(ciftler.Select(c => new KeyValuePair<string, object>(c.Item1, c.Item2)), sutun);

    /// <summary>Tıklanınca (varlik, id) kaydı açan bağlantı düğmesi.</summary>
    public static Button Bag(string metin, string varlik, long id) => Ui.Baglanti(metin, () => Gezgin.Ac(varlik, id));

    /// <summary>İşlemi çalıştırır; doğrulama ve genel hataları bildirim olarak gösterir.</summary>
    public static bool Dene(Uygulama app, Action islem)
    {
        // Returns true only when islem completes without throwing. The DogrulamaHatasi clause
        // comes first and joins all its Hatalar values with spaces into a single notification.
        // Exceptions that are neither DogrulamaHatasi nor Hata are not caught and propagate to the
        // caller.
        try { islem(); return true; }
        catch (DogrulamaHatasi d) { app.Bildir("hata", string.Join(" ", d.Hatalar.Values)); }
        catch (Hata h) { app.Bildir("hata", h.Message); }
        // Reached only after one of the two catch blocks has shown its notification.
        return false;
    }

    /// <summary>Müşteri/tedarikçi (marka sahibi) özet kartları: açık sipariş, sevkiyat, emanet lot, ürün sayısı.</summary>
    public static UIElement CariOzeti(Kayit k, Uygulama app) => Ui.Bolum("Özet", Ui.Izgara(new[]
    {
        Ui.Istatistik("Açık sipariş", app.Say("siparis", new Kosul { ["cari_id"] = k.Id, ["durum"] = new[] { "onaylandi", "uretimde", "kismi_sevk" } }).ToString(Inv), "sepet", "mor"),
        Ui.Istatistik("Sevkiyat", app.Say("sevkiyat", new Kosul { ["cari_id"] = k.Id, ["durum"] = "sevk_edildi" }).ToString(Inv), "kamyon", "mavi"),
        Ui.Istatistik("Emanet lot", k.Tam("emanet_lot").ToString(Inv), "kutu", "turuncu"),
        Ui.Istatistik("Ürün (marka)", app.Say("urun", new Kosul { ["marka_sahibi_id"] = k.Id }).ToString(Inv), "etiket", "pembe") }));

    /// <summary>Stoktaki lotlar (FEFO sırası).</summary>
    public static UIElement MalzemeLotlari(Kayit k, Uygulama app)
    {
        // Only lots in the three listed statuses are shown, sorted by expiry date ascending so
        // that the earliest-expiring lot comes first. Each row holds five cells in the same order
        // as the five columns below. The last cell is null unless the lot's owner is
        // "musteri_emaneti".
        var satirlar = app.Listele("lot", new Kosul { ["malzeme_id"] = k.Id, ["durum"] = new[] { "karantina", "onayli", "bloke" } },
            "gecerlilik_tarihi ASC").Select(l => new object?[] { Bag(l.Metin("lot_no"), "lot", l.Id), Ui.SecimRozeti(app, "lot", "durum", l["durum"]),
                Sag(Ui.Yazi(Tr.SayiKisa(l["kalan_miktar"], 3) + " " + l.Metin("birim"))), Tr.TarihBicim(l["gecerlilik_tarihi"]),
                l.Metin("sahip") == "musteri_emaneti" ? Ui.Rozet("Emanet", "mor") : null }).ToList();
        // The plain string "Durum" sits in a TabloSutunu[] initializer, which requires an implicit
        // conversion from string to TabloSutunu. The last column has an empty header because it
        // only carries the Emanet badge.
        var tablo = Ui.Tablo(new TabloSutunu[] { new("Lot", false, "Auto", 0, false), "Durum", new("Kalan", true, "Auto", 0, false),
            new("Geçerlilik", false, "Auto", 0, false), new("", false, "Auto", 0, false) }, satirlar, null, null, "Stokta lot yok.", true, null, true);
        return Ui.Bolum("Stoktaki lotlar (FEFO sırası)", tablo);
    }

    public static UIElement UrunOzeti(Kayit k, Uygulama app)
    {
        // Fz.Satir returns null when there is no active formula. Each ternary in the first card
        // then falls back to "Yok", red and a fixed subtitle instead of reading formula fields.
        var formul = Fz.Satir(app, "formul", k["aktif_formul_id"]);
        var kartlar = new[]
        {
            Ui.Istatistik("Aktif formül", formul != null ? Fz.FormulEtiketi(formul) : "Yok", "laboratuvar",
                formul != null ? "yesil" : "kirmizi", formul != null ? Fz.SecimAdi(app, "formul", "mevzuat_sonucu", formul["mevzuat_sonucu"]) : "Dondurulmuş formül yok"),
            Ui.Istatistik("ÜBD", "%" + Tr.SayiKisa(k["ubd_tamamlanma"], 1), "belge", k.Ondalik("ubd_tamamlanma") >= 100 ? "yesil" : "turuncu"),
            Ui.Istatistik("ÜTS", Fz.SecimAdi(app, "urun", "uts_durum", k["uts_durum"]), "kalkan", k.Metin("uts_durum") == "bildirildi" ? "yesil" : "kirmizi",
                k.MetinVeyaNull("uts_urun_no")),
        };
        var icerik = Ui.Dikey(10, Ui.Izgara(kartlar));
        // The cost breakdown is skipped for users without cost visibility and for a record whose
        // Id is 0. This keeps Fz.UrunMaliyet from being called on such a record.
        if (Fz.MaliyetGorur(app) && k.Id != 0)
        {
            var m = Fz.UrunMaliyet(app, k);
            // The Not text is appended in parentheses after the total only when it is non-empty.
            // For example, a total with an empty Not shows just the formatted amount.
            icerik.Children.Add(Tanim(1,
                ("Bulk (adet başı)", Tr.ParaBicim(m.Bulk, "₺") + " · kg: " + Tr.ParaBicim(m.KgMaliyet, "₺")),
                ("Ambalaj", Tr.ParaBicim(m.Ambalaj, "₺")), ("İşçilik", Tr.ParaBicim(m.Iscilik, "₺")), ("Genel gider", Tr.ParaBicim(m.Genel, "₺")),
                ("Birim maliyet", Ui.Kalin(Tr.ParaBicim(m.Toplam, "₺") + (m.Not.Length > 0 ? " (" + m.Not + ")" : "")))));
        }
        // Only the "arge" and "teknik_sorumlu" roles get the button that jumps to the formula desk
        // for this product.
        if (app.Kimlik.RolIzinli("arge", "teknik_sorumlu"))
        {
            // The id is copied into a local so the click lambda captures a plain value. The local
            // also names the anonymous object's "id" property.
            long id = k.Id;
            icerik.Children.Add(Ui.Buton("Formül masası", "ikincil", "laboratuvar", () => Gezgin.Sayfa("formul-masasi", new { v = "urun", id })));
        }
        return Ui.Bolum("Uyum ve maliyet özeti", icerik);
    }

    public static UIElement FormulOzeti(Kayit k, Uygulama app)
    {
        string? ozet = k.MetinVeyaNull("mevzuat_ozet");
        // A present summary is a warning, raised to "hata" when mevzuat_sonucu is "uygunsuz". A
        // null summary becomes a success message instead.
        var bildirim = ozet != null ? Ui.Uyari(ozet, k.Metin("mevzuat_sonucu") == "uygunsuz" ? "hata" : "uyari")
            : Ui.Uyari("Mevzuat kontrolünde bulgu yok.", "basari");
        long id = k.Id;
        return Ui.Bolum("Mevzuat ve INCI", Ui.Dikey(10, bildirim,
            Ui.Buton("Formül masasında aç", "ana", "laboratuvar", () => Gezgin.Sayfa("formul-masasi", new { v = "formul", id }))));
    }

    public static UIElement? SiparisMaliyeti(Kayit k, Uygulama app)
    {
        // Returns null rather than an empty section when the user may not see costs.
        if (!Fz.MaliyetGorur(app)) return null;
        var satirlar = new List<object?[]>();
        // The order's setup cost is spread evenly over all units and shown unchanged on every
        // line. Math.Max keeps a zero or negative toplam_adet from dividing by zero: 1500 over 300
        // units gives 5 per unit, while 1500 over 0 units divides by 1 and gives 1500.
        decimal kurulumPayi = k.Ondalik("kurulum_maliyeti") / Math.Max(1, k.Tam("toplam_adet"));
        foreach (var kalem in app.Kalemler("siparis", k.Id))
        {
            var urun = Fz.Satir(app, "urun", kalem["urun_id"]);
            // If a line's product row is missing, m stays null and every cost cell falls back to 0
            // while the name cell is empty.
            Fz.UrunMaliyeti? m = urun != null ? Fz.UrunMaliyet(app, urun) : null;
            // The final cell reads shipped / ordered, so 40 shipped of 100 ordered shows "40 /
            // 100".
            satirlar.Add(new object?[] { urun?.Metin("ad") ?? "", Tr.SayiBicim(kalem["adet"], 0), Tr.ParaBicim(m?.Bulk ?? 0, "₺"),
                Tr.ParaBicim(m?.Ambalaj ?? 0, "₺"), Tr.ParaBicim(m?.Iscilik ?? 0, "₺"), Tr.ParaBicim(m?.Genel ?? 0, "₺"), Tr.ParaBicim(kurulumPayi, "₺"),
                Sag(Ui.Kalin(Tr.ParaBicim(m?.Toplam ?? 0, "₺"))), Tr.ParaBicim(kalem["birim_fiyat"], "₺"),
                Tr.SayiBicim(kalem["sevk_edilen"], 0) + " / " + Tr.SayiBicim(kalem["adet"], 0) });
        }
        var yigin = Ui.Dikey(10);
        // The minimum margin comes from the setting "min_kar_yuzde" and defaults to 20 when the
        // setting is absent.
        decimal karMin = app.SektorAyarOndalik("min_kar_yuzde", 20);
        // A kar_yuzde below the minimum adds a notice. It is only informational when
        // yonetici_onayi equals 1; otherwise it is a warning asking for approval. For example,
        // kar_yuzde 15 against a minimum of 20 with no approval gives a warning.
        if (k.Ondalik("kar_yuzde") < karMin)
        {
            bool onay = k.Tam("yonetici_onayi") == 1;
            yigin.Children.Add(Ui.Uyari("Kâr %" + Tr.SayiKisa(k["kar_yuzde"], 1) + " — alt sınır %" + Tr.SayiKisa(karMin, 4) + ". "
                + (onay ? "Yönetici onayladı." : "Siparişe dönüştürmek ve teklif belgesi basmak için yönetici onayı gerekir."), onay ? "bilgi" : "uyari"));
        }
        yigin.Children.Add(Ui.Tablo(new TabloSutunu[] { new("Ürün", false, "2*", 140, false), "Adet:sag", "Bulk:sag", "Ambalaj:sag", "İşçilik:sag", "Genel gider:sag", "Kurulum payı:sag",
            "Birim maliyet:sag", "Teklif fiyatı:sag", "Sevk:sag" }, satirlar, null, null, "Kayıt bulunamadı.", true, null, true));
        return Ui.Bolum("Maliyet kırılımı ve sevk durumu", yigin);
    }

    public static UIElement LotOzeti(Kayit lot, Uygulama app)
    {
        var yigin = Ui.Dikey(10);
        // The release checklist is evaluated only for lots in "karantina". An empty list of gaps
        // produces a success notice instead of a warning.
        if (lot.Metin("durum") == "karantina")
        {
            var eksikler = Fz.SerbestBirakmaEksikleri(app, lot);
            yigin.Children.Add(eksikler.Count > 0
                ? Ui.Uyari("Serbest bırakma için eksikler: " + string.Join("; ", eksikler) + ".", "uyari")
                : Ui.Uyari("Ön şartlar tamam; teknik sorumlu Kalite ve uyum masasından serbest bırakabilir.", "basari"));
        }
        // kalanGun is null when there is no expiry date. Otherwise it is the day difference from
        // today, which is positive while the lot is still valid and negative once it has expired.
        int? kalanGun = lot.Bos("gecerlilik_tarihi") ? null : Tr.GunFarki(Tr.Bugun(), lot["gecerlilik_tarihi"]);
        bool emanet = lot.Metin("sahip") == "musteri_emaneti";
        // The "is < 30" pattern is false for null, so a lot with no expiry shows "—" in green. 12
        // days left shows "12 gün" in red, and -4 shows "4 gün geçti" in red.
        yigin.Children.Add(Ui.Izgara(new[]
        {
            Ui.Istatistik("Kalan", Tr.SayiKisa(lot["kalan_miktar"], 3) + " " + lot.Metin("birim"), "kutu", "mavi",
                "Giriş: " + Tr.SayiKisa(lot["giris_miktari"], 3)),
            Ui.Istatistik("Geçerlilik", kalanGun != null ? (kalanGun < 0 ? (-kalanGun.Value).ToString(Inv) + " gün geçti" : kalanGun.Value.ToString(Inv) + " gün") : "—",
                "takvim", kalanGun is < 30 ? "kirmizi" : "yesil", !lot.Bos("gecerlilik_tarihi") ? Tr.TarihBicim(lot["gecerlilik_tarihi"]) : null),
            Ui.Istatistik("Sahip", emanet ? app.GorunumAdi("cari", lot.Tam("sahip_cari_id")) : "Firma malı", "kullanici", emanet ? "mor" : "gri") }));
        long id = lot.Id;
        yigin.Children.Add(Ui.Buton("İleri / geri izlenebilirlik", "ikincil", "harita", () => Gezgin.Sayfa("izlenebilirlik", new { lot = id })));
        return Ui.Bolum("Lot özeti", yigin);
    }

    public static UIElement EkipmanKilidi(Kayit k, Uygulama app)
    {
        // An empty lock list means the equipment is usable and produces the success notice.
        var kilitler = Fz.EkipmanKilit(app, k);
        return Ui.Bolum("Kilit durumu", kilitler.Count > 0
            ? Ui.Uyari("Ekipman kilidi: " + string.Join("; ", kilitler), "hata")
            : Ui.Uyari("Ekipman şu anda kullanıma uygun.", "basari"));
    }

    public static UIElement UretimAtolye(Kayit k, Uygulama app)
    {
        // Locks are checked only while the order is "planlandi", combining the kettle's and the
        // scale's lock messages into one list. For every other status the list is empty, so no
        // warning is added.
        var kilit = k.Metin("durum") == "planlandi"
            ? Fz.EkipmanKilit(app, Fz.Satir(app, "ekipman", k["kazan_id"])).Concat(Fz.EkipmanKilit(app, Fz.Satir(app, "ekipman", k["terazi_id"]))).ToList() : new List<string>();
        var yigin = Ui.Dikey(10);
        if (kilit.Count > 0) yigin.Children.Add(Ui.Uyari("Başlamadan önce giderilmeli: " + string.Join("; ", kilit), "uyari"));
        long id = k.Id;
        yigin.Children.Add(Ui.Buton("Atölye ekranında aç", "ana", "baret", () => Gezgin.Sayfa("atolye", new { v = "uretim_emri", id })));
        return Ui.Bolum("Atölye", yigin);
    }

    public static UIElement DolumOzeti(Kayit k, Uygulama app)
    {
        // Any value other than "uygun" or "uygunsuz", including an empty one, gives the grey
        // colour on the result card.
        string? netSonuc = k.Metin("net_sonuc");
        var kartlar = new[]
        {
            Ui.Istatistik("℮ sonucu", Fz.SecimAdi(app, "dolum_emri", "net_sonuc", k["net_sonuc"]), "olcu",
                netSonuc == "uygun" ? "yesil" : netSonuc == "uygunsuz" ? "kirmizi" : "gri",
                "Qn " + Tr.SayiKisa(k["qn_g"], 2) + " g · TNE " + Tr.SayiKisa(k["tne_g"], 1) + " g"),
            Ui.Istatistik("Ortalama net", k["ortalama_net"] != null ? Tr.SayiKisa(k["ortalama_net"], 2) + " g" : "—", "terazi", "mavi",
                "n = " + k.Tam("numune_n").ToString(Inv) + " · T1 " + k.Tam("t1_hata").ToString(Inv) + " · T2 " + k.Tam("t2_hata").ToString(Inv)),
            Ui.Istatistik("Dolum verimi", k["dolum_verim_yuzde"] != null ? "%" + Tr.SayiKisa(k["dolum_verim_yuzde"], 1) : "—", "yuzde", "turuncu"),
            Ui.Istatistik("Fazla dolum maliyeti", Tr.ParaBicim(k["fazla_dolum_maliyet"] ?? 0m, "₺"), "para",
                k.Ondalik("fazla_dolum_maliyet") > 0 ? "sari" : "gri"),
        };
        long id = k.Id;
        return Ui.Bolum("Net miktar ve verim", Ui.Dikey(10, Ui.Izgara(kartlar),
            Ui.Buton("Atölye ekranında aç", "ikincil", "baret", () => Gezgin.Sayfa("atolye", new { v = "dolum_emri", id }))));
    }

    public static UIElement UbdTamamlanma(Kayit k, Uygulama app)
    {
        // Today's date is read once, so every document in the loop is compared against the same
        // value.
        string bugun = Tr.Bugun();
        var eksikler = new List<string>();
        foreach (var d in app.Kalemler("urun_dosyasi", k.Id))
        {
            // Documents whose zorunlu field is not 1 never count as missing.
            if (d.Tam("zorunlu") != 1) continue;
            // A required document is invalid when its status is not "tamam" or when its expiry
            // string sorts before today. The ordinal comparison only orders correctly when both
            // strings share Tr.Bugun's sortable layout. An expiry equal to today still counts as
            // valid.
            bool gecersiz = d.Metin("durum") != "tamam" || (!d.Bos("gecerlilik_tarihi") && string.CompareOrdinal(d.Metin("gecerlilik_tarihi"), bugun) < 0);
            if (gecersiz) eksikler.Add(Fz.UbdBelgeAdi(d.Metin("belge_turu")) + " (" + Fz.SecimAdi(app, "urun_dosyasi_belge", "durum", d["durum"]) + ")");
        }
        var yigin = Ui.Dikey(10, eksikler.Count > 0
            ? Ui.Uyari("Eksik / geçersiz zorunlu belgeler: " + string.Join(", ", eksikler) + ".", "uyari")
            : Ui.Uyari("Tüm zorunlu belgeler tamam ve geçerli.", "basari"));
        // The red update notice is added on top of the document check. When no guncelleme_nedeni
        // is stored, "formül değişikliği" is used as the reason.
        if (k.Metin("durum") == "guncelleme_gerekli")
        {
            yigin.Children.Add(Ui.Uyari("Güncelleme gerekli: " + (k.MetinVeyaNull("guncelleme_nedeni") ?? "formül değişikliği")
                + " Belgeleri yenileyin, ardından teknik sorumlu durumu kapatır ve ÜTS bildirimini güncelleyin.", "hata"));
        }
        yigin.Children.Add(Ui.Ipucu("MoS ve INCI değerleri ön hesaptır; nihai güvenlilik değerlendirmesi yetkili güvenlilik değerlendiricisine aittir."));
        return Ui.Bolum("Tamamlanma", yigin);
    }

    public static UIElement? SikayetTakibi(Kayit k, Uygulama app)
    {
        var yigin = Ui.Dikey(10);
        // The deadline warning appears only when a deadline is set, no notification date has been
        // recorded yet, and the complaint is not "kapandi".
        if (!k.Bos("titck_son_tarih") && k.Bos("titck_bildirim_tarihi") && k.Metin("durum") != "kapandi")
        {
            // Five or fewer days left, including any overdue case, is shown as "hata". For
            // example, 3 gives "3 gün kaldı" as hata, -2 gives "2 gün gecikti" as hata, and 9
            // gives a warning.
            int kalan = Tr.GunFarki(Tr.Bugun(), k["titck_son_tarih"]);
            yigin.Children.Add(Ui.Uyari("TİTCK ciddi istenmeyen etki bildirimi için " + (kalan >= 0 ? kalan.ToString(Inv) + " gün kaldı" : (-kalan).ToString(Inv) + " gün gecikti")
                + " (son tarih " + Tr.TarihBicim(k["titck_son_tarih"]) + ").", kalan <= 5 ? "hata" : "uyari"));
        }
        if (!k.Bos("lot_id"))
        {
            long lot = k.Tam("lot_id");
            yigin.Children.Add(Ui.Buton("Lot izlenebilirliği ve geri çağırma", "ikincil", "harita", () => Gezgin.Sayfa("izlenebilirlik", new { lot })));
        }
        // Returns null when neither the warning nor the lot button was added, so no empty section
        // is shown.
        return yigin.Children.Count > 0 ? Ui.Bolum("Takip", yigin) : null;
    }

    public static UIElement PanoEkipman(Uygulama app)
    {
        // The "durum !=" key carries its operator in the name, which excludes scrapped equipment.
        // Rows are sorted by type and then by name.
        var satirlar = app.Listele("ekipman", new Kosul { ["tur"] = new[] { "kazan", "terazi", "dolum_makinesi" }, ["durum !="] = "hurda" },
            "tur ASC, ad ASC").Select(e =>
        {
            // In each lock message, the regex removes everything up to and including the first ":
            // ", so a message of the form "X: Y" is shown as "Y". A message without ": " is kept
            // whole.
            var kilitler = Fz.EkipmanKilit(app, e);
            var bag = Ui.Baglanti(e.Metin("ad"), () => Gezgin.Ac("ekipman", e.Id));
            bag.ToolTip = e.Metin("ad");
            return new object?[] { bag,
                kilitler.Count > 0 ? HataYazi(string.Join("; ", kilitler.Select(x => System.Text.RegularExpressions.Regex.Replace(x, @"^[^:]+: ", "")))) : Ui.Rozet("Kullanıma uygun", "yesil"),
                e.Bos("sonraki_kalibrasyon") ? "—" : Tr.TarihBicim(e["sonraki_kalibrasyon"]) };
        }).ToList();
        return Ui.Tablo(new TabloSutunu[] { new("Ekipman", false, "2*", 0, true), new("Durum", false, "1.6*", 0, true), new("Kalibrasyon", false, "Auto", 0, false) },
            satirlar, null, null, "Ekipman tanımlı değil.", true, null, false);
    }

    public static UIElement RaporMrp(Uygulama app)
    {
        // Fz.Mrp is evaluated once, and its notes are shown as warnings above all the tables.
        var sonuc = Fz.Mrp(app);
        var govde = Ui.Dikey(16);
        foreach (var n in sonuc.Notlar) govde.Children.Add(Ui.Uyari(n, "uyari"));
        // Each product row has eight cells matching the eight columns below. The produce-count and
        // net-bulk cells are bold and right-aligned.
        var mamulSatirlari = sonuc.Urunler.Select(u => new object?[] { u.Urun.Metin("ad"), Tr.TarihBicim(u.Termin), Tr.SayiBicim(u.Talep, 0),
            Tr.SayiBicim(u.Mamul, 0), Sag(Ui.Kalin(Tr.SayiBicim(u.Uretilecek, 0))), Tr.SayiBicim(u.BulkGerek, 1), Tr.SayiBicim(u.BulkVar, 1),
            Sag(Ui.Kalin(Tr.SayiBicim(u.BulkNet, 1))) }).ToList();
        govde.Children.Add(Ui.Kart(Ui.GenisTablo(Ui.Tablo(new TabloSutunu[] { new("Ürün", false, "2*", 180, false), "En yakın termin", "Sipariş kalanı:sag", "Mamul stok:sag",
            "Üretilecek adet:sag", "Bulk ihtiyacı (kg):sag", "Mevcut bulk (kg):sag", "Net bulk (kg):sag" }, mamulSatirlari, null, null, "Açık sipariş yok.", true, null, false), 900),
            "Ürün bazında üretim ihtiyacı"));
        var satirlar = new List<object?[]>();
        var emanet = new List<object?[]>();
        // Each material result goes to exactly one of two lists. Customer-supplied (Emanet)
        // materials go to the expectation table with customer names and four-decimal quantities,
        // and all others go to the purchase list.
        foreach (var y in sonuc.Malzemeler)
        {
            var m = y.Malzeme;
            // A positive Net is a shortfall and is shown in the danger style. Zero or less is
            // shown as "yeterli".
            object? net = y.Net > 0 ? Sag(HataYazi(Tr.SayiKisa(y.Net, 3))) : Sag(OkYazi("yeterli"));
            if (y.Emanet)
            {
                emanet.Add(new object?[] { m.Metin("ad"), string.Join(", ", y.Cariler.Select(c => app.GorunumAdi("cari", c))), Tr.SayiKisa(y.Brut, 4),
                    Tr.SayiKisa(y.Stok, 4), y.Net > 0 ? Sag(HataYazi(Tr.SayiKisa(y.Net, 4))) : Sag(OkYazi("yeterli")) });
                // The continue keeps customer-supplied materials out of the purchase list.
                continue;
            }
            satirlar.Add(new object?[] { m.Metin("kod") + " " + m.Metin("ad"), m.Bos("tedarikci_id") ? "—" : app.GorunumAdi("cari", m.Tam("tedarikci_id")),
                Tr.SayiKisa(y.Brut, 3) + " " + m.Metin("birim"), Tr.SayiKisa(y.Stok, 3), net,
                y.MinAlti ? Ui.Rozet("Min. stok altı", "turuncu") : null, Tr.TarihBicim(y.SonSiparis) });
        }
        govde.Children.Add(Ui.Kart(Ui.GenisTablo(Ui.Tablo(new TabloSutunu[] { new("Malzeme", false, "2*", 200, false), new("Tedarikçi", false, "1.5*", 150, false), "Brüt ihtiyaç:sag", "Kullanılabilir stok:sag",
            "Net eksik:sag", new("", false, "Auto", 0, false), "Son sipariş tarihi" }, satirlar, null, null, "İhtiyaç yok.", true, null, false), 960), "Satın alma listesi (onaylı + karantinadaki geçerli lotlar düşülerek)"));
        // The customer-material table is added only when at least one such row exists.
        if (emanet.Count > 0)
        {
            govde.Children.Add(Ui.Kart(Ui.Tablo(new TabloSutunu[] { new("Malzeme", false, "2*", 0, false), new("Müşteri", false, "2*", 0, false), "İhtiyaç (adet):sag", "Emanet stok:sag", "Beklenen:sag" },
                emanet, null, null, "Kayıt bulunamadı.", true, null, false),
                "Müşteriden beklenen emanet malzeme"));
        }
        govde.Children.Add(Ui.Ipucu("Bulk ihtiyacı = üretilecek adet × hedef dolum (g) × (1 + dolum kaybı); hammadde = net bulk × (1 + bulk kaybı) × formül yüzdesi. Son sipariş tarihi = termin − tedarik süresi − 3 gün."));
        return govde;
    }

    public static UIElement RaporEmanet(Uygulama app)
    {
        var satirlar = Fz.EmanetMutabakat(app).Select(x =>
        {
            // A missing material row leaves the name cell empty instead of failing.
            var m = Fz.Satir(app, "malzeme", x.MalzemeId);
            // The Asim flag drives both the colour of the scrap ratio and the final badge, so
            // these two cells always agree.
            return new object?[] { app.GorunumAdi("cari", x.CariId), m?.Metin("ad") ?? "", Tr.SayiKisa(x.Giris, 3), Tr.SayiKisa(x.Tuketim, 3),
                Tr.SayiKisa(x.Fire, 3), Tr.SayiKisa(x.Iade, 3), Sag(Ui.Kalin(Tr.SayiKisa(x.Kalan, 3))),
                x.Asim ? Sag(HataYazi("%" + Tr.SayiKisa(x.FireOrani, 2))) : Sag(OkYazi("%" + Tr.SayiKisa(x.FireOrani, 2))),
                "%" + Tr.SayiKisa(x.Izinli, 2), x.Asim ? Ui.Rozet("Tutanak gerekli", "kirmizi") : Ui.Rozet("Uygun", "yesil") };
        }).ToList();
        return Ui.Dikey(16, Ui.Kart(Ui.GenisTablo(Ui.Tablo(new TabloSutunu[] { new("Müşteri", false, "2*", 180, false), new("Malzeme", false, "2*", 180, false), "Giriş:sag", "Tüketim:sag", "Fire:sag", "İade:sag",
            "Kalan:sag", "Fire oranı:sag", "İzinli:sag", new("Durum", false, "Auto", 0, false) }, satirlar, null, null, "Emanet malzeme hareketi yok.", true, null, false), 1000), "Emanet malzeme mutabakatı"),
            Ui.Ipucu("Fire oranı = fire / (tüketim + fire). Sözleşmedeki izinli fireyi aşan satırlar için mutabakat tutanağı düzenlenir. Kalan = giriş − tüketim − fire − iade ± sayım düzeltmesi."));
    }

    public static UIElement RaporMaliyet(Uygulama app)
    {
        // Users without cost visibility get a warning element in place of the report.
        if (!Fz.MaliyetGorur(app)) return Ui.Uyari("Maliyet raporu yalnızca yönetici, teknik sorumlu, Ar-Ge ve satış rollerine açıktır.", "uyari");
        decimal karMin = app.SektorAyarOndalik("min_kar_yuzde", 20);
        var satirlar = new List<object?[]>();
        foreach (var u in app.Listele("urun", new Kosul { ["aktif"] = 1 }, "ad ASC"))
        {
            var m = Fz.UrunMaliyet(app, u);
            decimal fiyat = u.Ondalik("satis_fiyati");
            // The margin is the markup over unit cost: a cost of 40 and a price of 50 gives (50/40
            // − 1) × 100 = 25. It is null when either value is zero or less, which avoids a
            // division by zero and shows "—".
            decimal? marj = m.Toplam > 0 && fiyat > 0 ? (fiyat / m.Toplam - 1) * 100 : null;
            var formul = Fz.Satir(app, "formul", m.FormulId);
            satirlar.Add(new object?[] { u.Metin("ad"), Ui.IkiSatir(formul != null ? Fz.FormulEtiketi(formul) : "—", m.Not.Length > 0 ? m.Not : null),
                Tr.ParaBicim(m.KgMaliyet, "₺"), Tr.ParaBicim(m.Bulk, "₺"), Tr.ParaBicim(m.Ambalaj, "₺"), Tr.ParaBicim(m.Iscilik, "₺"), Tr.ParaBicim(m.Genel, "₺"),
                Sag(Ui.Kalin(Tr.ParaBicim(m.Toplam, "₺"))), fiyat > 0 ? Tr.ParaBicim(fiyat, "₺") : "—",
                marj != null ? (marj < karMin ? Sag(HataYazi("%" + Tr.SayiKisa(marj, 1))) : "%" + Tr.SayiKisa(marj, 1)) : "—" });
        }
        // The card title shows the "kur_usd" and "kur_eur" settings, each defaulting to 1 when the
        // setting is absent.
        return Ui.Dikey(16,
            Ui.Kart(Ui.GenisTablo(Ui.Tablo(new TabloSutunu[] { new("Ürün", false, "2*", 200, false), new("Formül", false, "1.2*", 110, false), "Kg maliyeti:sag", "Bulk / adet:sag", "Ambalaj:sag", "İşçilik:sag", "Genel gider:sag",
                "Birim maliyet:sag", "Satış fiyatı:sag", "Marj:sag" }, satirlar, null, null, "Kayıt bulunamadı.", true, null, false), 1050), "Ürün birim maliyeti (güncel kur: USD " + Tr.SayiKisa(app.SektorAyar("kur_usd", 1), 4) + " · EUR " + Tr.SayiKisa(app.SektorAyar("kur_eur", 1), 4) + ")"),
            Ui.Ipucu("Bulk = formül kg maliyeti × hedef dolum (g) / 1000 × (1 + bulk kaybı). Müşterinin sağladığı ambalaj sıfır maliyetle hesaplanır. Genel gider ara toplama eklenir. Dövizli hammadde fiyatları Ayarlar'daki kurla TL'ye çevrilir."));
    }
}
