/*
 * Production and filling orders for a formula-based product are checked and carried forward by
 * paired hooks. UretimOnce and DolumOnce validate a record, stamp derived fields onto it, return
 * it, and throw Hata to stop the change. UretimSonra and DolumSonra use the stored Id to build
 * weighing or consumption rows and to update equipment, lots and orders. Both flows compare the
 * new "durum" with the previous one, so each side effect fires once, on a specific transition.
 * Closing a batch creates a bulk lot, and filling then draws on that lot. Tne and NetMiktarHesapla
 * grade sampled pack weights, and MutabakatDenetle balances packaging counts.
 */
namespace Formuliz;

using System.Text.RegularExpressions;
using CY.Veri;

/// <summary>Üretim, bulk, dolum ve net miktar yardımcıları.</summary>
public static partial class Fz
{
    /// <summary>Üretim emri kaydedilmeden önce üretim denetimlerini çalıştırır.</summary>
    public static Kayit UretimOnce(Kayit k, Kayit? eski, Uygulama app, List<Kayit>? kalemler)
    {
        var durum = Ms(k, "durum", "planlandi");
        var eskiDurum = eski?.MetinVeyaNull("durum");

        // A completed batch is frozen. It may only be saved as still completed, and only with
        // unchanged weighings, and every other check below is skipped for it.
        if (eskiDurum == "tamamlandi")
        {
            if (durum != "tamamlandi")
            {
                throw new Hata("Tamamlanmış parti yeniden açılamaz; düzeltme için sapma kaydı açın.");
            }

            // eski is non-null here because eskiDurum came from it. The submitted rows and the
            // stored rows are reduced to signatures over UretimImzaAlanlari and compared, so any
            // edit to those fields is rejected.
            if (kalemler != null
                && KalemImza(kalemler, UretimImzaAlanlari) != KalemImza(app.Kalemler("uretim_emri", eski!.Id), UretimImzaAlanlari))
            {
                throw new Hata("Tamamlanmış partinin tartımları değiştirilemez.");
            }

            return k;
        }

        var formul = Satir(app, "formul", k["formul_id"])
            ?? throw new Hata("Formül bulunamadı.");
        if (!formul.Bos("urun_id") && formul.Tam("urun_id") != k.Tam("urun_id"))
        {
            throw new Hata("Seçilen formül (" + FormulEtiketi(formul) + ") başka bir ürüne ait.");
        }

        if (Ms(k, "emir_turu", "ticari") == "ticari"
            && formul.Metin("durum") != "dondurulmus" && eskiDurum == null)
        {
            throw new Hata("Ticari üretim emri yalnızca dondurulmuş formülden açılır (" + FormulEtiketi(formul) + ": " + SecimAdi(app, "formul", "durum", formul["durum"]) + "). Numune için \"Ar-Ge / numune\" emri seçin.");
        }

        var formulDurum = formul.Metin("durum");
        if ((formulDurum is "arsiv" or "iptal") && eskiDurum == null)
        {
            throw new Hata("Arşivlenmiş / iptal formülden emir açılamaz.");
        }

        if (!k.Bos("siparis_id"))
        {
            var siparis = Satir(app, "siparis", k["siparis_id"]);
            // A linked order that cannot be found is let through; only a found order in one of
            // these three states blocks the save.
            if (siparis != null && siparis.Metin("durum") is "teklif" or "kaybedildi" or "iptal")
            {
                throw new Hata("Bağlı sipariş onaylanmamış (" + SecimAdi(app, "siparis", "durum", siparis["durum"]) + ").");
            }
        }

        // Ekipman kilidi: yalnız çalışan duruma ilk kez girişte
        var calisiyor = durum is "tartimda" or "uretimde" or "tamamlandi";
        // The lock is checked only when moving from nothing or "planlandi" into a running state.
        // Later edits to a running batch do not re-lock equipment. A missing vessel is reported
        // alongside any lock reasons, and the scale is checked as well.
        if (calisiyor && eskiDurum is null or "planlandi")
        {
            var basl = k.Bos("baslama_zamani") ? Tr.Simdi() : k.Metin("baslama_zamani");
            var kilit = new List<string>();
            if (k.Bos("kazan_id"))
            {
                kilit.Add("kazan seçilmedi");
            }

            kilit.AddRange(EkipmanKilit(app, Satir(app, "ekipman", k["kazan_id"]), basl));
            kilit.AddRange(EkipmanKilit(app, Satir(app, "ekipman", k["terazi_id"]), basl));
            if (kilit.Count > 0)
            {
                throw new Hata("Ekipman kilidi — üretim başlatılamaz: " + string.Join("; ", kilit) + ".");
            }

            k["baslama_zamani"] = basl;
        }

        // Tartım denetimi: çalışan durumda, kalemler ya da durum değiştiğinde
        if (calisiyor && (kalemler != null || durum != eskiDurum))
        {
            // With no submitted rows, the stored rows of the existing order are checked. A
            // brand-new order with no rows is checked against an empty list.
            var liste = kalemler
                ?? (eski != null ? app.Kalemler("uretim_emri", eski.Id) : new List<Kayit>());
            // The last argument is false only while the order is in "tartimda", and true in
            // "uretimde" and "tamamlandi".
            TartimDenetle(app, k, liste, durum != "tartimda");
        }

        if (durum == "tamamlandi")
        {
            if (k.Ondalik("gerceklesen_bulk_kg") <= 0)
            {
                throw new Hata("Partiyi tamamlamak için gerçekleşen bulk miktarını (kg) girin.");
            }

            if (k.Bos("bitis_zamani"))
            {
                k["bitis_zamani"] = Tr.Simdi();
            }

            // Verim kontrolü: yalnız uyarı; kapatmayı engellemez.
            var tartilan = (kalemler
                ?? (eski != null ? app.Kalemler("uretim_emri", eski.Id) : new List<Kayit>()))
                .Sum(s => s.Ondalik("tartilan_kg"));
            // Yield is realised bulk over total weighed mass. For example, 98 kg of bulk from 100
            // kg weighed gives 98%. With nothing weighed it is 0, which always falls below the
            // minimum and raises the warning.
            var verim = tartilan > 0 ? k.Ondalik("gerceklesen_bulk_kg") / tartilan * 100m : 0m;
            k["toplam_tartilan_kg"] = tartilan;
            k["verim_yuzde"] = Yuvarla(verim, 2);
            var minV = app.SektorAyarOndalik("min_verim_yuzde", 97m);
            // The lower bound comes from sector settings (default 97) and the upper bound is fixed
            // at 101. Out-of-range yield only notifies and still lets the batch close.
            if (verim < minV || verim > 101m)
            {
                app.Bildir("uyari", "Parti verimi %" + Tr.SayiKisa(verim, 1) + " (beklenen %" + Tr.SayiKisa(minV, 4) + "–101). Sapma kaydı açılması önerilir.");
            }
        }

        return k;
    }

    /// <summary>Üretim kaydı oluşturulduğunda tartım satırları, ekipman ve son üretim durumları güncellenir.</summary>
    public static void UretimSonra(Kayit k, Kayit? eski, Uygulama app)
    {
        var id = k.Id;
        var eskiDurum = eski?.MetinVeyaNull("durum");

        // Tartım satırı yoksa formülden oluşturulur.
        if (app.Kalemler("uretim_emri", id).Count == 0 && k.Metin("durum") == "planlandi")
        {
            TartimSatirlariOlustur(app, k);
        }

        // Tolerans — düzenlemede de her zaman güncel malzeme/ekipman sınıfından
        var terazi = Satir(app, "ekipman", k["terazi_id"]);
        // Tolerance is recomputed on every save from the current material and scale. For example,
        // with theoretical 10 kg and a reading of 10.4 kg, the deviation is 4%, which is flagged
        // when it exceeds tol plus Epsilon. A zero reading or zero target is never flagged.
        foreach (var s in app.Kalemler("uretim_emri", id))
        {
            var malz = Satir(app, "malzeme", s["malzeme_id"]);
            var teorik = s.Ondalik("teorik_kg");
            var tol = Tolerans(malz, terazi, teorik);
            var okunan = s.Ondalik("tartilan_kg");
            var tdisi = okunan > 0 && teorik > 0
                && Math.Abs((okunan - teorik) / teorik * 100m) > tol + Epsilon ? 1L : 0L;
            // A row is written only when its tolerance or flag changes. The null test makes sure
            // an empty stored tolerance is filled in even when the numeric comparison alone would
            // not notice a difference.
            if (Math.Abs(s.Ondalik("tolerans_yuzde") - tol) > 0.0001m
                || s.Tam("tolerans_disi") != tdisi
                || s["tolerans_yuzde"] == null)
            {
                Guncelle(app, "uretim_tartim", new Kayit { ["tolerans_yuzde"] = tol, ["tolerans_disi"] = tdisi }, s.Id);
            }
        }

        var durum = k.Metin("durum");
        // The vessel is marked in use only on the first step from nothing or "planlandi" into
        // weighing or production, matching the lock condition in UretimOnce.
        if (durum is "tartimda" or "uretimde" && eskiDurum is null or "planlandi" && !k.Bos("kazan_id"))
        {
            Guncelle(app, "ekipman", new Kayit { ["temizlik_durumu"] = "kullanimda" }, k.Tam("kazan_id"));
        }

        // PartiKapat runs only on the transition into "tamamlandi". UretimOnce refuses any later
        // change to a completed batch, so stock is not consumed twice.
        if (durum == "tamamlandi" && eskiDurum != "tamamlandi")
        {
            PartiKapat(app, k);
        }

        // Cancelling a batch that had already started leaves its vessel dirty. Cancelling from
        // "planlandi" leaves the vessel untouched.
        if (durum == "iptal" && eskiDurum is "tartimda" or "uretimde" && !k.Bos("kazan_id"))
        {
            Guncelle(app, "ekipman", new Kayit { ["temizlik_durumu"] = "kirli" }, k.Tam("kazan_id"));
        }

        if (durum is "tartimda" or "uretimde" or "tamamlandi" && !k.Bos("siparis_id"))
        {
            SiparisUretimeAl(app, k["siparis_id"]);
        }
    }

    /// <summary>Formülden üretim tartım satırlarını ve FEFO lot önerilerini oluşturur.</summary>
    public static void TartimSatirlariOlustur(Uygulama app, Kayit emir)
    {
        var cari = Satir(app, "siparis", emir["siparis_id"])?.Tam("cari_id");
        var n = 0L;
        foreach (var f in FormulSatirlari(app, emir.Tam("formul_id")))
        {
            // Theoretical mass is the batch size times the formula percentage, rounded to 3
            // decimals. For example, 500 kg × 2.35 / 100 = 11.75 kg.
            var teorik = Yuvarla(emir.Ondalik("parti_kg") * f.Ondalik("yuzde") / 100m, 3);
            KalemEkle(app, "uretim_tartim", new Kayit
            {
                ["uretim_emri_id"] = emir.Id, ["sira"] = ++n, ["faz"] = f["faz"], ["malzeme_id"] = f.Tam("malzeme_id"),
                ["teorik_kg"] = teorik,
                ["lot_id"] = FefoOner(app, f.Tam("malzeme_id"), teorik, emir.Metin("planlanan_tarih"), cari, Ms(emir, "emir_turu", "ticari") == "ticari"),
            });
        }
    }

    /// <summary>Bitirilen üretim için bulk lotu, kalite analizi ve spesifikasyonlar oluşturulur.</summary>
    public static void PartiKapat(Uygulama app, Kayit emir)
    {
        var id = emir.Id;
        // If no finish time was stored, the current time stands in for every date derived below.
        var bitis = emir.MetinVeyaNull("bitis_zamani") ?? Tr.Simdi();

        // Ham madde stok çıkışı
        foreach (var s in app.Kalemler("uretim_emri", id))
        {
            // Only rows with a chosen lot and a positive weighed amount consume stock. Each one
            // writes a negative movement of the weighed kg and then refreshes that lot.
            if (!s.Bos("lot_id") && s.Ondalik("tartilan_kg") > 0)
            {
                HareketYaz(app, s.Tam("lot_id"), "tartim_tuketim", -s.Ondalik("tartilan_kg"),
                    "uretim_emri", id, emir.Metin("parti_no") + " tartımı", bitis);
                LotYenile(app, s.Tam("lot_id"));
            }
        }

        // Bulk çıktı lotu
        var lotId = app.Kaydet("lot", new Kayit
        {
            ["lot_no"] = emir["parti_no"], ["lot_turu"] = "bulk", ["urun_id"] = emir.Tam("urun_id"),
            ["kabul_tarihi"] = Gun(bitis), ["giris_miktari"] = emir.Ondalik("gerceklesen_bulk_kg"), ["birim"] = "kg",
            ["uretim_emri_id"] = id, ["sahip"] = "firma",
            ["depo_yeri"] = "Bulk bekleme alanı",
            ["gecerlilik_tarihi"] = Tr.TarihEkle(Gun(bitis), (int)app.SektorAyarTam("bulk_bekleme_gun", 30), "day"),
        }, secenek: KaydetSecenek.SessizSecenek);
        Guncelle(app, "uretim_emri", new Kayit { ["bulk_lot_id"] = lotId }, id);

        if (!emir.Bos("kazan_id"))
        {
            Guncelle(app, "ekipman", new Kayit { ["temizlik_durumu"] = "kirli", ["son_urun_id"] = emir.Tam("urun_id") }, emir.Tam("kazan_id"));
        }

        // Otomatik bulk kalite analizi — formül spesifikasyonlarıyla
        var formul = Satir(app, "formul", emir["formul_id"]);
        // Trimming spaces and slashes removes the separator when either part is empty. When both
        // parts are empty the result is empty, and the default text is used instead.
        var renkKoku = ((formul?.Metin("renk_tanim") ?? "") + " / " + (formul?.Metin("koku") ?? "")).Trim(' ', '/');
        var spek = new List<Kayit>
        {
            new() { ["parametre"] = "Görünüm", ["spec_metin"] = formul?.MetinVeyaNull("gorunum") ?? "Standarda uygun" },
            new() { ["parametre"] = "Renk / koku", ["spec_metin"] = renkKoku.Length > 0 ? renkKoku : "Standarda uygun" },
            new() { ["parametre"] = "pH", ["spec_min"] = formul?["ph_min"], ["spec_max"] = formul?["ph_max"] },
            new() { ["parametre"] = "Viskozite", ["birim"] = "cP", ["spec_min"] = formul?["visk_min"], ["spec_max"] = formul?["visk_max"] },
        };
        // The analysis starts as "beklemede", with four specification rows. The pH and viscosity
        // limits are copied from the formula and stay null when the formula is missing.
        app.Kaydet("kalite_analiz", new Kayit
        {
            ["analiz_turu"] = "bulk", ["lot_id"] = lotId, ["urun_id"] = emir.Tam("urun_id"), ["formul_id"] = emir.Tam("formul_id"),
            ["numune_tarihi"] = Gun(bitis), ["karar"] = "beklemede",
            ["aciklama"] = emir.Metin("parti_no") + " parti kapanışında otomatik açıldı.",
        }, secenek: new KaydetSecenek { Sessiz = true, Denetim = false }, kalemler: spek);
    }

    /// <summary>Nominal miktara göre izin verilen negatif hata (Tne).</summary>
    public static decimal Tne(decimal qn)
    {
        decimal tol;
        // Each band either scales with the nominal quantity or is a fixed amount. The fixed bands
        // join the neighbouring percentage bands where they meet: 50 × 0.09 = 4.5, 200 × 0.045 =
        // 9, 500 × 0.03 = 15 and 10000 × 0.015 = 150.
        if (qn <= 50m)
        {
            tol = qn * 0.09m;
        }
        else if (qn <= 100m)
        {
            tol = 4.5m;
        }
        else if (qn <= 200m)
        {
            tol = qn * 0.045m;
        }
        else if (qn <= 300m)
        {
            tol = 9m;
        }
        else if (qn <= 500m)
        {
            tol = qn * 0.03m;
        }
        else if (qn <= 1000m)
        {
            tol = 15m;
        }
        else if (qn <= 10000m)
        {
            tol = qn * 0.015m;
        }
        else
        {
            tol = 150m;
        }

        // The result is rounded up to one decimal. The inner Round to 6 places removes decimal
        // noise before Ceiling is applied. For example, qn 150 gives 6.75, then 67.5, then 68,
        // then 6.8, while qn 30 gives exactly 2.7.
        return Math.Ceiling(Math.Round(tol * 10m, 6, MidpointRounding.AwayFromZero)) / 10m;
    }

    /// <summary>Ambalaj net miktar ölçümlerini Qn, Tne, ortalama net ve uygunluk düzeylerine göre değerlendirir.</summary>
    public static NetMiktar NetMiktarHesapla(Uygulama app, Kayit urun, string? olcumler, decimal dara, int? kabul = null)
    {
        var qn = urun.Ondalik("qn_g");
        var nm = new NetMiktar { Qn = qn, TneDegeri = Tne(qn) };
        var okunanlar = new List<decimal>();
        // Readings are split on runs of whitespace or semicolons. Tokens that Tr.SayiCoz cannot
        // parse are silently dropped and are not counted in N.
        foreach (var p in Regex.Split((olcumler ?? "").Trim(), @"[\s;]+"))
        {
            if (Tr.SayiCoz(p) is decimal d)
            {
                okunanlar.Add(d);
            }
        }

        nm.N = okunanlar.Count;
        // With no readings, or with no positive nominal quantity, only Qn, TneDegeri and N are
        // filled, and the grading fields keep their initial values.
        if (okunanlar.Count == 0 || qn <= 0)
        {
            return nm;
        }

        // Kabul sayısı verilmezse sektör ayarından alınır.
        var kab = kabul ?? (int)app.SektorAyarTam("net_miktar_kabul", 1);

        // Each net value is the gross reading minus the tare, rounded to 2 decimals. The mean is
        // taken over these rounded values.
        var netler = okunanlar.Select(b => Yuvarla(b - dara, 2)).ToList();
        var ort = netler.Sum() / netler.Count;
        var t = nm.TneDegeri;
        // For example, with Qn 200 g and Tne 9 g, nets below 191 count toward T1, and nets below
        // 182 count toward T2 as well.
        var hataIsaret = netler.Count(n => n < qn - t);
        var hataAgir = netler.Count(n => n < qn - 2m * t);

        nm.Netler = netler;
        nm.Ortalama = Yuvarla(ort, 2);
        nm.T1 = hataIsaret;
        nm.T2 = hataAgir;
        // A sample passes only if three things hold. The mean must be at least Qn within 0.005,
        // the T1 count must be no more than the acceptance number (setting default 1), and there
        // must be no T2 units.
        nm.Sonuc = ort >= qn - 0.005m && hataIsaret <= kab && hataAgir == 0 ? "uygun" : "uygunsuz";
        // The overfill flag is separate from the pass/fail result. For example, with the default
        // of 3%, a 200 g pack is overfilled when the mean exceeds 206 g.
        nm.Asiri = ort > qn * (1m + app.SektorAyarOndalik("max_fazla_dolum_yuzde", 3m) / 100m);
        return nm;
    }

    /// <summary>Dolum emri kaydedilmeden önce bulk, net miktar ve başlangıç koşulları denetlenir.</summary>
    public static Kayit DolumOnce(Kayit k, Kayit? eski, Uygulama app, List<Kayit>? kalemler)
    {
        var durum = Ms(k, "durum", "planlandi");
        var eskiDurum = eski?.MetinVeyaNull("durum");
        // A completed fill can only be saved as still completed, and none of the checks or
        // recalculations below run for it.
        if (eskiDurum == "tamamlandi")
        {
            if (durum != "tamamlandi")
            {
                throw new Hata("Tamamlanmış dolum yeniden açılamaz.");
            }

            return k;
        }

        var lot = Satir(app, "lot", k["bulk_lot_id"]);
        if (lot == null || lot.Metin("lot_turu") != "bulk")
        {
            throw new Hata("Dolum için bir bulk parti (lot türü: bulk) seçilmelidir.");
        }

        // The product defaults to that of the bulk lot, so the comparison that follows only fails
        // when a different product was chosen explicitly.
        if (k.Bos("urun_id"))
        {
            k["urun_id"] = lot.Tam("urun_id");
        }

        if (lot.Tam("urun_id") != k.Tam("urun_id"))
        {
            throw new Hata("Bulk parti " + lot.Metin("lot_no") + " başka bir ürüne ait.");
        }

        // When the bulk lot records its production order, that link overrides whatever was entered
        // on the fill.
        k["uretim_emri_id"] = !lot.Bos("uretim_emri_id") ? lot["uretim_emri_id"] : k["uretim_emri_id"];
        var urun = Satir(app, "urun", k["urun_id"]) ?? throw new Hata("Ürün bulunamadı.");
        // Required bulk is planned units times target fill, in kg, plus the loss allowance. For
        // example, 1000 × 200 g / 1000 × 1.015 = 203 kg.
        k["gereken_bulk_kg"] = Yuvarla(k.Tam("planlanan_adet") * urun.Ondalik("hedef_dolum_g") / 1000m
            * (1m + app.SektorAyarOndalik("dolum_kayip_yuzde", 1.5m) / 100m), 3);
        // The shortage is only a warning, and only on creation. The hard limit on lot quantity is
        // enforced at completion, against the bulk actually used.
        if (eski == null && k.Ondalik("gereken_bulk_kg") > lot.Ondalik("kalan_miktar") + 0.0005m)
        {
            app.Bildir("uyari", "Gereken bulk " + Tr.SayiKisa(k["gereken_bulk_kg"], 1) + " kg, partide kalan " + Tr.SayiKisa(lot["kalan_miktar"], 1) + " kg; planlanan adedi düşürün.");
        }

        // Durum geçiş korumaları — yalnız ilk dolum başlangıcı
        if (durum is "dolumda" or "tamamlandi" && eskiDurum is null or "planlandi")
        {
            if (lot.Metin("durum") != "onayli")
            {
                throw new Hata("Bulk parti " + lot.Metin("lot_no") + " onaylı değil (" + SecimAdi(app, "lot", "durum", lot["durum"]) + "); dolum başlatılamaz.");
            }

            // Dates are compared as text with ordinal ordering, so both values must share one
            // sortable date format for an expiry before the fill day to be caught.
            if (!lot.Bos("gecerlilik_tarihi") && string.CompareOrdinal(lot.Metin("gecerlilik_tarihi"), Gun(k["dolum_tarihi"])) < 0)
            {
                throw new Hata("Bulk kullanım süresi " + Tr.TarihBicim(lot["gecerlilik_tarihi"]) + " tarihinde dolmuş; yeniden bulk analizi gerekir.");
            }

            if (k.Tam("hat_temiz") != 1)
            {
                throw new Hata("Hat temizliği kontrol edilmeden dolum başlatılamaz.");
            }

            var basl = k.Bos("baslama_zamani") ? Tr.Simdi() : k.Metin("baslama_zamani");
            var kilit = EkipmanKilit(app, Satir(app, "ekipman", k["dolum_hatti_id"]), basl);
            if (kilit.Count > 0)
            {
                throw new Hata("Ekipman kilidi — dolum başlatılamaz: " + string.Join("; ", kilit) + ".");
            }

            k["baslama_zamani"] = basl;
        }

        // Net miktar (℮) — her kayıtta yeniden hesaplanır
        var nm = NetMiktarHesapla(app, urun, k.MetinVeyaNull("net_olcumler"), k.Ondalik("dara_g"));
        k["qn_g"] = nm.Qn;
        k["tne_g"] = nm.TneDegeri;
        k["numune_n"] = (long)nm.N;
        k["ortalama_net"] = nm.Ortalama;
        k["t1_hata"] = (long)nm.T1;
        k["t2_hata"] = (long)nm.T2;
        k["net_sonuc"] = nm.Sonuc;
        // Aşırı dolum maliyeti — formül kg maliyeti üzerinden net fazlası
        var kgMaliyet = 0m;
        // The cost per kg is looked up only when the mean net exceeds Qn and the fill is linked to
        // a production order; otherwise it stays 0.
        if (nm.Ortalama is not null && nm.Ortalama > nm.Qn && !k.Bos("uretim_emri_id"))
        {
            var ue = Satir(app, "uretim_emri", k["uretim_emri_id"]);
            kgMaliyet = ue != null ? FormulKgMaliyet(app, ue.Tam("formul_id")) : 0m;
        }

        // Cost is the excess grams per unit, in kg, times the cost per kg times the units filled.
        // For example, a 3 g excess at 50 per kg over 1000 units gives 150. The field is null when
        // there is no mean.
        k["fazla_dolum_maliyet"] = nm.Ortalama is decimal o
            ? Yuvarla(Math.Max(0m, o - nm.Qn) / 1000m * kgMaliyet * k.Tam("dolulan_adet"), 2) : null;
        if (nm.Asiri)
        {
            app.Bildir("uyari", "Aşırı dolum: ortalama net " + Tr.SayiKisa(nm.Ortalama, 2) + " g, Qn " + Tr.SayiKisa(nm.Qn, 2) + " g (+%" + Tr.SayiKisa(app.SektorAyar("max_fazla_dolum_yuzde", 3), 4) + " sınırı aşıldı).");
        }

        // Dolum verimi
        var kullanilanBulk = k.Ondalik("kullanilan_bulk_kg");
        // Filling yield is the net mass packed over the bulk used. For example, 1000 units × 200 g
        // = 200 kg against 205 kg used gives 97.6. The field is null when either quantity is
        // missing.
        k["dolum_verim_yuzde"] = kullanilanBulk > 0 && nm.Ortalama is decimal ortNet && ortNet != 0
            ? Yuvarla(k.Tam("dolulan_adet") * ortNet / 1000m / kullanilanBulk * 100m, 1) : null;

        if (durum == "tamamlandi")
        {
            if (k.Tam("dolulan_adet") <= 0)
            {
                throw new Hata("Dolulan adet girilmeli.");
            }

            if (kullanilanBulk <= 0)
            {
                throw new Hata("Kullanılan bulk miktarı (kg) girilmeli.");
            }

            if (kullanilanBulk > lot.Ondalik("kalan_miktar") + 0.0005m)
            {
                throw new Hata("Kullanılan bulk (" + Tr.SayiKisa(kullanilanBulk, 3) + " kg) partide kalan miktardan (" + Tr.SayiKisa(lot["kalan_miktar"], 3) + " kg) fazla.");
            }

            if (k.Tam("ilk_urun_kontrol") != 1)
            {
                throw new Hata("İlk ürün kontrolü (lot no, SKT/PAO baskısı, etiket, kapak) yapılmadan dolum kapatılamaz.");
            }

            // Sonuc is assigned only when readings exist and Qn is positive. Otherwise it keeps
            // its initial value, and this comparison blocks closing in that case.
            if (nm.Sonuc == "kontrol_edilmedi")
            {
                throw new Hata("Net miktar (℮) numuneleri girilmeden dolum kapatılamaz.");
            }

            // Ambalaj mutabakatı
            MutabakatDenetle(app, k, kalemler ?? (eski != null ? app.Kalemler("dolum_emri", eski.Id) : new List<Kayit>()), urun);
        }

        return k;
    }

    /// <summary>Ambalaj malzeme sarfı ile verilen, kullanılan, fire ve iade miktarları mutabakata tabi tutulur.</summary>
    public static void MutabakatDenetle(Uygulama app, Kayit emir, IReadOnlyList<Kayit> satirlar, Kayit urun)
    {
        // If a product lists the same material twice, the later row overwrites the earlier one in
        // this lookup.
        var recete = new Dictionary<long, Kayit>(); // malzeme_id ile ürün_ambalaj — basılı ve adet_birim için
        foreach (var x in app.Db.Satirlar("SELECT * FROM `urun_ambalaj` WHERE `urun_id` = ?", urun.Id))
        {
            recete[x.Tam("malzeme_id")] = x;
        }

        var siparis = Satir(app, "siparis", emir["siparis_id"]);
        var mamul = emir.Tam("dolulan_adet");
        for (var i = 0; i < satirlar.Count; i++)
        {
            var satir = satirlar[i];
            var malId = satir.Tam("malzeme_id");
            var ad = Satir(app, "malzeme", malId)?.Metin("ad") ?? "#" + (i + 1).ToString(Inv);
            var ver = satir.Tam("verilen_adet");
            // The difference is issued minus used, scrap and returned, so it should be zero for a
            // balanced count. A row counts as printed if either the row itself or the product
            // recipe marks it as printed.
            var fark = ver - satir.Tam("kullanilan_adet") - satir.Tam("fire_adet") - satir.Tam("iade_adet");
            var basili = satir.Tam("basili") == 1 || (recete.TryGetValue(malId, out var x) && x.Tam("basili") == 1);
            if (basili && fark != 0)
            {
                throw new Hata("Ambalaj mutabakatı: " + ad + " basılı malzeme, fark sıfır olmalı (fark: " + fark.ToString(Inv) + "). Sayımı düzeltin ya da sapma kaydı açın.");
            }

            // Unprinted material may differ by 0.5% of the amount issued, but by at least 1 unit.
            // For example, 10000 issued allows 50, while 100 issued allows 1.
            if (!basili && Math.Abs(fark) > Math.Max(1m, ver * 0.005m))
            {
                throw new Hata("Ambalaj mutabakatı: " + ad + " farkı " + fark.ToString(Inv) + " adet, verilen miktarın %0,5'ini aşıyor.");
            }

            // Recipe materials must cover the finished units. For example, 1000 units at 2 per
            // unit need at least 2000 used.
            if (recete.TryGetValue(malId, out var r) && satir.Tam("kullanilan_adet") + 0.0001m < mamul * r.Ondalik("adet_birim"))
            {
                throw new Hata(ad + ": kullanılan " + satir.Tam("kullanilan_adet").ToString(Inv) + " adet, " + mamul.ToString(Inv) + " mamul için en az " + Tr.SayiKisa(mamul * r.Ondalik("adet_birim"), 4) + " adet gerekir.");
            }

            if (!satir.Bos("lot_id"))
            {
                var lot = Satir(app, "lot", satir["lot_id"]);
                if (lot == null || lot.Tam("malzeme_id") != malId)
                {
                    throw new Hata(ad + ": seçilen lot bu malzemeye ait değil.");
                }

                var lotNo = lot.Metin("lot_no");
                // An exhausted lot ("tukendi") is accepted alongside an approved one.
                if (lot.Metin("durum") is not ("onayli" or "tukendi"))
                {
                    throw new Hata(ad + ": lot " + lotNo + " onaylı değil.");
                }

                // Customer-consigned stock may be used only for an order of that same customer.
                // Without a linked order it is refused.
                if (lot.Metin("sahip") == "musteri_emaneti")
                {
                    if (siparis == null || lot.Tam("sahip_cari_id") != siparis.Tam("cari_id"))
                    {
                        throw new Hata(ad + ": lot " + lotNo + " başka bir müşterinin emanetidir.");
                    }
                }

                // Used plus scrap must fit within the lot's remaining quantity, allowing a margin
                // of 0.0005.
                if (satir.Tam("kullanilan_adet") + satir.Tam("fire_adet") > lot.Ondalik("kalan_miktar") + 0.0005m)
                {
                    throw new Hata(ad + ": lot " + lotNo + " kalanı " + Tr.SayiKisa(lot["kalan_miktar"], 4) + " adet; sarf bu miktarı aşıyor.");
                }
            }
        }
    }

    /// <summary>Dolum emri kaydedildikten sonra sarf satırlarını oluşturur, dolumu kapatır ve siparişi üretime alır.</summary>
    public static void DolumSonra(Kayit k, Kayit? eski, Uygulama app)
    {
        var id = k.Id;
        var eskiDurum = eski?.MetinVeyaNull("durum");

        // Sarf (reçete) satırları
        if (app.Kalemler("dolum_emri", id).Count == 0 && k.Metin("durum") == "planlandi")
        {
            SarfSatirlariOlustur(app, k);
        }

        // DolumKapat runs only on the transition into "tamamlandi". DolumOnce stops any later
        // change to a completed fill.
        if (k.Metin("durum") == "tamamlandi" && eskiDurum != "tamamlandi")
        {
            DolumKapat(app, k);
        }

        if (k.Metin("durum") is "dolumda" or "tamamlandi" && !k.Bos("siparis_id"))
        {
            SiparisUretimeAl(app, k["siparis_id"]);
        }
    }

    /// <summary>Ürün reçetesine göre dolum kalem satırlarını ve FEFO lot önerilerini oluşturur.</summary>
    public static void SarfSatirlariOlustur(Uygulama app, Kayit emir)
    {
        var cari = Satir(app, "siparis", emir["siparis_id"])?.Tam("cari_id");
        foreach (var r in app.Db.Satirlar("SELECT * FROM `urun_ambalaj` WHERE `urun_id` = ? ORDER BY `id`", emir.Tam("urun_id")))
        {
            // The theoretical quantity is rounded up to whole units after adding the scrap
            // allowance. For example, 1000 × 1 × 1.02 gives 1020, and 333 × 1 × 1.015 = 337.995
            // gives 338.
            var teorik = (long)Math.Ceiling(emir.Tam("planlanan_adet") * r.Ondalik("adet_birim") * (1m + r.Ondalik("fire_yuzde") / 100m));
            KalemEkle(app, "dolum_sarf", new Kayit
            {
                ["dolum_emri_id"] = emir.Id, ["malzeme_id"] = r.Tam("malzeme_id"), ["teorik_adet"] = teorik, ["basili"] = r.Tam("basili"),
                ["lot_id"] = FefoOner(app, r.Tam("malzeme_id"), teorik, emir.Metin("dolum_tarihi"), cari, true),
            });
        }
    }
}
