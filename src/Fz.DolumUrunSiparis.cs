/*
 * Closes fill orders into a quarantined finished-goods lot, validates product records before save,
 * and computes product and order costs and margins. DolumKapat writes the fill lot, stock
 * movements for bulk and packaging lots, the filling-line state and an automatic quality analysis.
 * UrunMaliyet builds a unit cost from formula, packaging, labour and overhead. SiparisHesap sums
 * it over order lines for SiparisOnce and SiparisSonra. SiparisSonra rewrites stored line costs
 * and then calls SiparisSevkYenile, which spreads shipped quantities over the lines and can move
 * the order status.
 */
using CY.Veri;

namespace Formuliz;

public static partial class Fz
{
    public static readonly string[] ElleHareket =
        { "sayim_duzeltme", "fire", "iade_musteriye", "iade_tedarikciye", "imha" };

    public static readonly IReadOnlyDictionary<string, string> HareketAdlari = new Dictionary<string, string>
    {
        ["sayim_duzeltme"] = "Sayım düzeltmesi",
        ["fire"] = "Fire",
        ["iade_musteriye"] = "Müşteriye iade",
        ["iade_tedarikciye"] = "Tedarikçiye iade",
        ["imha"] = "İmha",
        ["giris"] = "Giriş",
        ["tartim_tuketim"] = "Tartım tüketimi",
        ["dolum_tuketim"] = "Dolum tüketimi",
        ["sevk"] = "Sevk",
    };

    private const decimal Epsilon = 0.000000001m;

    private static readonly string[] UretimImzaAlanlari = { "malzeme_id", "lot_id", "tartilan_kg" };

    /// <summary>
    /// Holds a count, a decimal, a lot record, several id lists, shipment records and (CariId,
    /// Adet) pairs; every collection starts empty, so callers can append without null checks.
    /// </summary>
    public sealed class IleriIz
    {
        public long Piyasadaki;
        public decimal Stokta;
        public Kayit Lot = new Kayit();
        public List<long> Emirler = new List<long>();
        public List<long> Bulklar = new List<long>();
        public List<long> Dolumlar = new List<long>();
        public List<long> Mamuller = new List<long>();
        public List<Kayit> Sevkler = new List<Kayit>();
        public List<(long CariId, long Adet)> Musteriler = new List<(long CariId, long Adet)>();
    }

    /// <summary>Dolum kapanışı: karantinada mamul lotu, bulk ve ambalaj tüketimi,
    /// ekipman temizlik durumu, dolum sonrası kalite analizi.</summary>
    public static void DolumKapat(Uygulama app, Kayit emir)
    {
        var emirId = emir.Id;
        var urun = Satir(app, "urun", emir["urun_id"])!;
        // Every movement written below uses the same timestamp, 17:00 on the fill date. Expiry is
        // the fill date plus raf_omru_ay months; when that value is zero or negative, skt is null
        // and so is the retention-sample end date.
        var tarih = Gun(emir["dolum_tarihi"]);
        var saat = $"{tarih} 17:00:00";
        var skt = urun.Tam("raf_omru_ay") > 0 ? AyEkle(tarih, (int)urun.Tam("raf_omru_ay")) : null;
        // The lot number is generated from the same lot type, product and date that the lot itself
        // stores. The quantity is the filled count in units. The retention-sample end is the
        // expiry plus 12 months.
        var mamul = app.Kaydet("lot", new Kayit
        {
            ["lot_no"] = LotNoUret(app, new Kayit { ["lot_turu"] = "mamul", ["urun_id"] = urun.Id, ["kabul_tarihi"] = tarih }),
            ["lot_turu"] = "mamul", ["urun_id"] = urun.Id, ["kabul_tarihi"] = tarih,
            ["giris_miktari"] = emir.Tam("dolulan_adet"), ["birim"] = "adet", ["skt"] = skt,
            ["dolum_emri_id"] = emirId, ["uretim_emri_id"] = emir["uretim_emri_id"],
            ["sahit_adet"] = emir.Tam("sahit_adet"), ["sahip"] = "firma",
            ["sahit_saklama_bitis"] = skt != null ? AyEkle(skt, 12) : null,
            ["depo_yeri"] = "Mamul karantina",
        }, secenek: KaydetSecenek.SessizSecenek);
        // Links the new lot back to the fill order, so the order and the lot point at each other.
        Guncelle(app, "dolum_emri", new Kayit { ["mamul_lot_id"] = mamul }, emirId);

        // Bulk tüketimi.
        HareketYaz(app, emir.Tam("bulk_lot_id"), "dolum_tuketim", -emir.Ondalik("kullanilan_bulk_kg"), "dolum_emri", emirId,
            $"{emir.Metin("no")} dolumu", saat);
        LotYenile(app, emir.Tam("bulk_lot_id"));
        // Ambalaj sarfı + dolum firesi.
        foreach (var k in app.Kalemler("dolum_emri", emirId))
        {
            // A line without a lot gets no movement and no lot refresh.
            if (k.Bos("lot_id")) continue;
            // Usage and scrap are separate movements with different types, each written only when
            // its count is positive. The lot is then refreshed once after both.
            if (k.Tam("kullanilan_adet") > 0)
                HareketYaz(app, k.Tam("lot_id"), "dolum_tuketim", -k.Tam("kullanilan_adet"), "dolum_emri", emirId, $"{emir.Metin("no")} ambalaj sarfı", saat);
            if (k.Tam("fire_adet") > 0)
                HareketYaz(app, k.Tam("lot_id"), "fire", -k.Tam("fire_adet"), "dolum_emri", emirId, $"{emir.Metin("no")} dolum firesi", saat);
            LotYenile(app, k.Tam("lot_id"));
        }
        // Dolum hattı dolum sonrası kirli işaretlenir.
        if (!emir.Bos("dolum_hatti_id"))
            Guncelle(app, "ekipman", new Kayit { ["temizlik_durumu"] = "kirli", ["son_urun_id"] = urun.Id }, emir.Tam("dolum_hatti_id"));

        // Dolum sonrası mikrobiyoloji rutini.
        var fo = emir.Bos("uretim_emri_id")
            ? null
            : Satir(app, "formul", app.Db.DegerTam("SELECT `formul_id` FROM `uretim_emri` WHERE `id` = ?", emir.Tam("uretim_emri_id")));
        // The formula is found through the production order; without one, fo is null, so the pH
        // limits are null and the appearance spec falls back to the default text. Category 1, set
        // by UrunOnce, gives a limit of 100; any other value gives 1000.
        int tamc = urun.Tam("mikrobiyoloji_kategori") == 1 ? 100 : 1000;
        // Only the net-quantity line carries a result and a verdict when opened, taken from the
        // order's net_sonuc. The other four lines carry specs only.
        var plan = new List<Kayit>
        {
            new()
            {
                ["parametre"] = "Görünüm",
                ["spec_metin"] = fo?.MetinVeyaNull("gorunum") ?? "Standarda uygun",
            },
            new() { ["parametre"] = "pH", ["spec_min"] = fo?["ph_min"], ["spec_max"] = fo?["ph_max"] },
            new() { ["parametre"] = "Toplam aerobik mezofilik mikroorganizma (TAMC + maya/küf)", ["birim"] = "kob/g", ["spec_min"] = 0, ["spec_max"] = tamc },
            new() { ["parametre"] = "E. coli, P. aeruginosa, S. aureus, C. albicans", ["spec_metin"] = "1 g'da bulunmamalı" },
            new()
            {
                ["parametre"] = "Net miktar (℮)",
                ["spec_metin"] = $"Qn {Tr.SayiKisa(emir["qn_g"], 2)} g, TNE {Tr.SayiKisa(emir["tne_g"], 1)} g",
                ["sonuc_metin"] = $"Ortalama {Tr.SayiKisa(emir["ortalama_net"], 2)} g",
                ["uygun"] = emir.Metin("net_sonuc") == "uygun" ? "uygun" : "uygun_degil",
            },
        };
        // The analysis is attached to the new lot with decision "beklemede" and is saved with
        // Denetim off.
        app.Kaydet("kalite_analiz", new Kayit
        {
            ["analiz_turu"] = "mamul", ["lot_id"] = mamul, ["urun_id"] = urun.Id, ["formul_id"] = fo?.Id,
            ["numune_tarihi"] = tarih, ["karar"] = "beklemede", ["aciklama"] = $"{emir.Metin("no")} dolum kapanışında otomatik açıldı.",
        }, kalemler: plan, secenek: new KaydetSecenek { Sessiz = true, Denetim = false });
    }

    // ===================================================================
    // Ürün.
    // ===================================================================
    public static Kayit UrunOnce(Kayit k, Kayit? eski, Uygulama app)
    {
        // Nominal miktardan net kütle; raf ömründen etiket tarih türü;
        // hedef kullanıcıdan mikrobiyoloji kategorisi; GTIN-13.
        var nominal = k.Ondalik("nominal_miktar");
        var yog = k.Ondalik("yogunluk_g_ml");
        // When the unit read through Ms (fallback "ml") is ml, volume is turned into grams with
        // the density. A density of zero counts as 1. For example, 200 ml at 1.02 gives qn_g
        // 204.000.
        k["qn_g"] = Yuvarla(Ms(k, "nominal_birim", "ml") == "ml"
            ? nominal * (yog != 0m ? yog : 1m) : nominal, 3);
        var raf = k.Tam("raf_omru_ay");
        // From 1 to 30 months gives SKT; zero, negative or over 30 gives PAO. The missing-PAO case
        // only raises a warning and does not stop the save.
        k["etiket_tarih_turu"] = raf is > 0 and <= 30 ? "SKT" : "PAO";
        if (k.Metin("etiket_tarih_turu") == "PAO" && k.Bos("pao_ay"))
            app.Bildir("uyari", "Raf ömrü 30 aydan uzun: etikette PAO (açıldıktan sonra kullanım süresi) zorunludur; \"PAO (ay)\" alanını doldurun.");
        // Under-3 users, or the eye area, lips or mouth, give category 1, which DolumKapat turns
        // into the stricter microbiology limit. Everything else is 2.
        k["mikrobiyoloji_kategori"] = (k.Metin("hedef_kullanici") == "cocuk_3_yas_alti"
            || k.Metin("uygulama_bolgesi") is "goz_cevresi" or "dudak" or "agiz") ? 1L : 2L;
        // Whitespace is removed before validation. An empty result is stored as null, and the
        // uniqueness check is skipped.
        var gtin = System.Text.RegularExpressions.Regex.Replace(k.Metin("gtin"), @"\s+", "");
        if (gtin.Length > 0)
        {
            if (!GtinGecerli(gtin))
                throw new Hata($"GTIN-13 barkod geçersiz: 13 rakam olmalı ve kontrol hanesi tutmalı ({gtin}).");
            // Checks uniqueness only against active products and excludes the record being edited.
            // On insert, eski is null, so the filter becomes id != 0.
            if (app.Say("urun", new Kosul { ["gtin"] = gtin, ["aktif"] = 1, ["id !="] = eski?.Id ?? 0L }) > 0)
                throw new Hata("Bu GTIN başka bir aktif üründe kayıtlı.");
            k["gtin"] = gtin;
        }
        else k["gtin"] = null;
        // The checks run only on the transition into "bildirildi". Saving an already-reported
        // product again skips the role and number checks.
        if (k.Metin("uts_durum") == "bildirildi" && eski?.Metin("uts_durum") != "bildirildi")
        {
            if (!Yetkili(app, "teknik_sorumlu"))
                throw new Hata("ÜTS durumunu \"Bildirildi\" yalnızca teknik sorumlu işaretleyebilir.");
            if (Metin(k["uts_urun_no"]).Length == 0)
                throw new Hata("ÜTS ürün numarası girilmeden durum \"Bildirildi\" yapılamaz.");
            if (k.Bos("uts_bildirim_tarihi")) k["uts_bildirim_tarihi"] = Tr.Bugun();
        }
        return k;
    }

    /// <summary>Ürünün birim maliyeti: formülün kg maliyeti × hedef dolum (bulk kayıp
    /// payıyla) + müşterinin sağlamadığı ambalaj (fire dahil) + işçilik
    /// (birim_iscilik_dk × dakika_maliyeti) + genel gider. Aktif formül yoksa
    /// iptal/arşiv dışındaki en son formül kullanılır.</summary>
    public static UrunMaliyeti UrunMaliyet(Uygulama app, Kayit urun)
    {
        // The fallback takes the highest versiyon, then the highest id. aciklama stays empty when
        // an active formula is set.
        var formulId = urun.Tam("aktif_formul_id");
        var aciklama = "";
        if (formulId == 0)
        {
            formulId = app.Db.DegerTam(
                "SELECT `id` FROM `formul` WHERE `urun_id` = ? AND `durum` NOT IN ('iptal','arsiv') ORDER BY `versiyon` DESC, `id` DESC LIMIT 1",
                urun.Id);
            aciklama = formulId != 0 ? "dondurulmamış formülden" : "formül yok";
        }
        var kgMaliyet = formulId != 0 ? FormulKgMaliyet(app, formulId) : 0m;
        var hedefDolumG = urun.Ondalik("hedef_dolum_g");
        var kayip = app.SektorAyarOndalik("bulk_kayip_yuzde", 2m);
        // For example, a kg cost of 50, a 250 g target and a 2% loss give 50 × 0.25 × 1.02 =
        // 12.75.
        var bulkMaliyet = kgMaliyet * hedefDolumG / 1000m * (1 + kayip / 100);
        var ambalaj = 0m;
        foreach (var m in app.Db.Satirlar("SELECT * FROM `urun_ambalaj` WHERE `urun_id` = ?", urun.Id))
        {
            // Customer-supplied packaging and material rows that are not found add nothing to the
            // cost.
            if (m.Tam("musteri_saglar") == 1) continue;
            var malzeme = Satir(app, "malzeme", m["malzeme_id"]);
            if (malzeme == null) continue;
            // Quantity per unit × material price × (1 + scrap%). For example, 1 × 2.00 × 1.05 =
            // 2.10.
            ambalaj += m.Ondalik("adet_birim") * MalzemeTl(app, malzeme) * (1 + m.Ondalik("fire_yuzde") / 100m);
        }
        var iscilik = urun.Ondalik("birim_iscilik_dk") * app.SektorAyarOndalik("dakika_maliyeti", 9.5m);
        var uretim = bulkMaliyet + ambalaj + iscilik;
        // Overhead is charged on bulk + packaging + labour together. The default is 15%.
        var genelGider = uretim * app.SektorAyarOndalik("genel_gider_yuzde", 15m) / 100m;
        // kgMaliyet is returned unrounded. The total is rounded from unrounded sums, so it can
        // differ slightly from the sum of the rounded parts.
        return new UrunMaliyeti(
            kgMaliyet,
            Yuvarla(bulkMaliyet, 4),
            Yuvarla(ambalaj, 4),
            Yuvarla(iscilik, 4),
            Yuvarla(genelGider, 4),
            Yuvarla(uretim + genelGider, 4),
            formulId,
            aciklama);
    }

    // ===================================================================
    // Sipariş.
    // ===================================================================
    /// <summary>Sipariş/teklif kalemlerinden <see cref="UrunMaliyet"/> birleşimi:
    /// toplam maliyet (adet × birim maliyet), toplam fiyat (adet × birim fiyat)
    /// ve kurulum maliyeti de katılarak brüt kâr yüzdesi.</summary>
    public static SiparisHesabi SiparisHesap(Uygulama app, IReadOnlyList<Kayit> kalemler, decimal kurulum)
    {
        var toplamMaliyet = 0m;
        var toplamFiyat = 0m;
        var birimler = new List<decimal>();
        // Aynı ürün birden fazla kalemde varsa ürün kaydı bir kez okunur.
        var urunler = new Dictionary<long, Kayit>();
        foreach (var k in kalemler)
        {
            var urunId = k.Tam("urun_id");
            Kayit? urun = null;
            // The cache saves only the product read. UrunMaliyet still runs for every line.
            if (urunId != 0 && !urunler.TryGetValue(urunId, out urun))
                urunler[urunId] = urun = Satir(app, "urun", urunId)!;
            var birim = urun != null ? UrunMaliyet(app, urun).Toplam : 0m;
            // birimler stays index-aligned with kalemler; SiparisSonra relies on this when it
            // writes per-line costs. A line with urun_id 0 gets cost 0.
            birimler.Add(birim);
            toplamMaliyet += k.Ondalik("adet") * birim;
            toplamFiyat += k.Ondalik("adet") * k.Ondalik("birim_fiyat");
        }
        // Setup cost enters only the margin and not the returned Maliyet. For example, cost 800,
        // setup 200 and price 1250 give (1250/1000 − 1) × 100 = 25. A total cost of zero or less
        // gives margin 0.
        var maliyetTop = toplamMaliyet + kurulum;
        return new SiparisHesabi(
            Yuvarla(toplamMaliyet, 2),
            Yuvarla(toplamFiyat, 2),
            maliyetTop > 0 ? Yuvarla((toplamFiyat / maliyetTop - 1) * 100, 2) : 0m,
            birimler);
    }

    /// <summary>Teklifin kâr eşiği (min_kar_yuzde): düşük kârlı teklif siparişe
    /// dönmez, kayıt reddedilir, yönetici onayıyla serbest.</summary>
    public static Kayit SiparisOnce(Kayit k, Kayit? eski, Uygulama app, List<Kayit>? kalemler)
    {
        // Uses the lines passed in, else the stored lines of an existing order, else an empty
        // list.
        var kalemSatirlari = kalemler ?? (eski != null ? app.Kalemler("siparis", eski.Id) : new List<Kayit>());
        var hesap = SiparisHesap(app, kalemSatirlari, k.Ondalik("kurulum_maliyeti"));
        k["maliyet_toplam"] = hesap.Maliyet;
        k["kar_yuzde"] = hesap.Kar;
        k["ara_toplam"] = hesap.Ara;
        k["toplam_adet"] = kalemSatirlari.Sum(x => x.Tam("adet"));
        // Runs only when approval is newly set. With no logged-in user, the admin check is
        // skipped, and the approver is recorded either way.
        if (k.Tam("yonetici_onayi") == 1 && (eski?.Tam("yonetici_onayi") ?? 0) != 1)
        {
            if (app.Kimlik.Kullanici != null && !app.Kimlik.Yonetici)
                throw new Hata("Düşük kârlı teklif onayını yalnızca yönetici verebilir.");
            k["onaylayan"] = Uid(app);
        }
        // Teklif aşamasından teklif/kaybedildi/iptal dışı bir duruma geçişte kâr
        // alt sınırın altındaysa ve yönetici onayı yoksa kayıt reddedilir.
        var durum = Ms(k, "durum", "teklif");
        var eskiDurum = eski?.MetinVeyaNull("durum");
        // Applies only when a new record, or one still at "teklif", moves to a state other than
        // teklif, kaybedildi or iptal. For example, a margin of 15 against a threshold of 20,
        // without approval, throws. Later status changes are not rechecked.
        if (durum != "teklif" && durum != "kaybedildi" && durum != "iptal"
            && eskiDurum is null or "teklif")
        {
            var alt = app.SektorAyarOndalik("min_kar_yuzde", 20m);
            if (hesap.Kar < alt && k.Tam("yonetici_onayi") != 1)
                throw new Hata($"Teklif kârı %{Tr.SayiKisa(hesap.Kar, 2)}, alt sınır %{Tr.SayiKisa(alt, 4)}: siparişe dönüştürmek için yönetici onayı gerekir.");
        }
        return k;
    }

    /// <summary>Kalemlerin birim maliyet, maliyet tutarı ve kâr yüzdesini ürün
    /// maliyetinden yeniden yazar; ardından sevk durumunu yeniler.</summary>
    public static void SiparisSonra(Kayit k, Kayit? eski, Uygulama app)
    {
        var kalemSatirlari = app.Kalemler("siparis", k.Id);
        // Setup cost is passed as 0 because per-line margins leave it out.
        var hesap = SiparisHesap(app, kalemSatirlari, 0m);
        for (var i = 0; i < kalemSatirlari.Count; i++)
        {
            var kalem = kalemSatirlari[i];
            // Relies on Birimler having the same order as the lines just read; a missing index
            // counts as cost 0.
            var birim = Yuvarla(i < hesap.Birimler.Count ? hesap.Birimler[i] : 0m, 4);
            var tutar = Yuvarla(birim * kalem.Ondalik("adet"), 2);
            // The line margin is the price over the line cost, minus 1, times 100. It is 0 when
            // the cost is 0.
            var kar = birim > 0 ? Yuvarla((kalem.Ondalik("birim_fiyat") / birim - 1) * 100, 2) : 0m;
            // Lines whose cost differs by at most 0.0001 and whose stored amount and margin already
            // match are not rewritten.
            if (Math.Abs(kalem.Ondalik("birim_maliyet") - birim) <= 0.0001m && kalem["maliyet_tutar"] != null
                && kalem.Ondalik("maliyet_tutar") == tutar && kalem.Ondalik("kar_yuzde") == kar)
                continue;
            Guncelle(app, "siparis_kalem", new Kayit
            {
                ["birim_maliyet"] = birim,
                ["maliyet_tutar"] = tutar,
                ["kar_yuzde"] = kar,
            }, kalem.Id);
        }
        // Runs after the line updates, so the shipment allocation reads the stored lines.
        SiparisSevkYenile(app, k.Id);
    }

    /// <summary>Sevk izleme: siparişin sevk edilmiş sevkiyatlarındaki ürün miktarı
    /// kalemlere sırayla dağıtılır (sevk_edilen), kalan = adet − sevk_edilen.
    /// Sevk varsa sipariş durumu kismi_sevk ya da sevk_edildi olur.</summary>
    public static void SiparisSevkYenile(Uygulama app, long siparisId)
    {
        var sip = Satir(app, "siparis", siparisId); if (sip == null) return;
        var sevk = new Dictionary<long, long>();
        // Only shipments in state "sevk_edildi" count, summed per product.
        foreach (var r in app.Db.Satirlar("SELECT sk.`urun_id`, SUM(sk.`adet`) AS adet FROM `sevkiyat_kalem` sk JOIN `sevkiyat` sv ON sv.`id` = sk.`sevkiyat_id` WHERE sv.`siparis_id` = ? AND sv.`durum` = 'sevk_edildi' GROUP BY sk.`urun_id`",
            siparisId))
            sevk[r.Tam("urun_id")] = r.Tam("adet");
        var toplamAdet = 0L; var toplamSevk = 0L;
        foreach (var kalem in app.Kalemler("siparis", siparisId))
        {
            var urunId = kalem.Tam("urun_id"); var adet = kalem.Tam("adet");
            // Shipped quantity is handed out greedily in line order and reduced as it is used. For
            // example, 150 shipped over lines of 100 and 80 gives 100 and 50, with kalan 0 and 30.
            var pay = Math.Min(adet, sevk.TryGetValue(urunId, out var v) ? v : 0L);
            sevk[urunId] = (sevk.TryGetValue(urunId, out v) ? v : 0L) - pay;
            toplamAdet += adet; toplamSevk += pay;
            // Writes only when a value changed or kalan was never set.
            if (kalem.Tam("sevk_edilen") != pay || kalem.Tam("kalan") != adet - pay || kalem["kalan"] == null)
                Guncelle(app, "siparis_kalem", new Kayit { ["sevk_edilen"] = pay, ["kalan"] = adet - pay }, kalem.Id);
        }
        var durum = sip.Metin("durum");
        // Status changes only inside these four states and only when something has shipped. With
        // no shipments the status is left as is. A drop in shipped totals can move sevk_edildi
        // back to kismi_sevk.
        if (durum is "onaylandi" or "uretimde" or "kismi_sevk" or "sevk_edildi" && toplamSevk > 0)
        {
            var hedef = toplamSevk >= toplamAdet ? "sevk_edildi" : "kismi_sevk";
            if (hedef != sip.Metin("durum"))
                Guncelle(app, "siparis", new Kayit { ["durum"] = hedef }, siparisId);
        }
    }

    /// <summary>Onaylı sipariş "üretime alındı" ile uretimde'ye geçer.</summary>
    public static void SiparisUretimeAl(Uygulama app, object siparisId)
    {
        // Any status other than "onaylandi", or a missing order, leaves the record unchanged.
        var sip = Satir(app, "siparis", siparisId);
        if (sip != null && sip.Metin("durum") == "onaylandi")
            Guncelle(app, "siparis", new Kayit { ["durum"] = "uretimde" }, sip.Id);
    }
}
