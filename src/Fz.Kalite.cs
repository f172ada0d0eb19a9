/*
 * Seeds the regulatory substance-restriction table once and runs quality-control logic for quality
 * analysis records. Line results are judged against spec bounds or their manual verdicts. For
 * stability studies, pH and viscosity are also checked for drift from month-0 readings. QcOnce
 * runs before a save: it sets the OOS flag, the next check date and the decision fields, and
 * enforces who may decide what. QcSonra runs after the save: it writes back line verdicts, rejects
 * the lot, generates a missing stability plan and drafts dossier documents. UbdSablonu and
 * UbdYuzde build the product information file checklist and its completion percentage.
 */
using CY.Veri;

namespace Formuliz;

public static partial class Fz
{
    /// <summary>Mevzuat paketi (madde_kisit tohumu) — tablo boşsa bir kez işlenir.</summary>
    public static void MevzuatPaketiYukle(Uygulama app)
    {
        // Seeding runs only on an empty table, so any existing row skips the whole package and a
        // partial seed is never completed here.
        if (app.Say("madde_kisit") > 0) return;
        // (INCI, CAS, ek, uygulama, maxYuzde, kayit)
        var tohum = new (string Inci, string Cas, string Ek, string Uygulama, decimal? Max, Kayit Kayit)[]
        {
            ("Phenoxyethanol", "122-99-6", "ek5_koruyucu", "tumu", 1.0m, new Kayit { { "sira_no", "V/29" }, { "noael_mg_kg", 357m }, { "dap_yuzde", 80m } }),
            ("Methylparaben", "99-76-3", "ek5_koruyucu", "tumu", 0.4m, new Kayit { { "sira_no", "V/12" }, { "diger_kosullar", "Tek ester %0,4; ester karışımları %0,8 (asit olarak)." }, { "noael_mg_kg", 1000m } }),
            ("Propylparaben", "94-13-3", "ek5_koruyucu", "tumu", 0.14m, new Kayit { { "sira_no", "V/12a" }, { "etiket_uyarisi", "3 yaşın altındaki çocukların bez bölgesinde kullanılmak üzere tasarlanmış, durulanmayan ürünlerde kullanılamaz." }, { "noael_mg_kg", 2m } }),
            ("Sodium Benzoate", "532-32-1", "ek5_koruyucu", "durulanan", 2.5m, new Kayit { { "sira_no", "V/1" }, { "diger_kosullar", "Asit olarak; ağız bakım ürünlerinde %1,7." } }),
            ("Sodium Benzoate", "532-32-1", "ek5_koruyucu", "durulanmayan", 0.5m, new Kayit { { "sira_no", "V/1" } }),
            ("Potassium Sorbate", "24634-61-5", "ek5_koruyucu", "tumu", 0.6m, new Kayit { { "sira_no", "V/4" }, { "diger_kosullar", "Asit olarak." } }),
            ("Benzyl Alcohol", "100-51-6", "ek5_koruyucu", "tumu", 1.0m, new Kayit { { "sira_no", "V/34" } }),
            ("Methylisothiazolinone", "2682-20-4", "ek5_koruyucu", "durulanan", 0.0015m, new Kayit { { "sira_no", "V/57" } }),
            ("Methylisothiazolinone", "2682-20-4", "ek2_yasakli", "durulanmayan", null, new Kayit { { "diger_kosullar", "Durulanmayan ürünlerde kullanımı yasaktır." } }),
            ("Salicylic Acid", "69-72-7", "ek5_koruyucu", "tumu", 0.5m, new Kayit { { "sira_no", "V/3" }, { "etiket_uyarisi", "3 yaşın altındaki çocuklarda kullanılmamalıdır (şampuanlar hariç)." } }),
            ("Salicylic Acid", "69-72-7", "ek2_yasakli", "cocuk_3_yas_alti", null, new Kayit { { "diger_kosullar", "3 yaş altı ürünlerde kullanılmaz (şampuan hariç; kontrol edin)." } }),
            ("Triclosan", "3380-34-5", "ek5_koruyucu", "tumu", 0.3m, new Kayit { { "sira_no", "V/25" }, { "diger_kosullar", "Yalnızca diş macunu, el sabunu, vücut sabunu/duş jeli, deodorant, yüz pudrası, kapatıcı ve tırnak temizleme ürünlerinde." } }),
            ("Hydroquinone", "123-31-9", "ek2_yasakli", "tumu", null, new Kayit { { "diger_kosullar", "Cilt açıcı olarak yasak (yapay tırnak sistemleri hariç)." } }),
            ("Butylphenyl Methylpropional", "80-54-6", "ek2_yasakli", "tumu", null, new Kayit { { "diger_kosullar", "CMR 1B; kozmetikte yasak." } }),
            ("Zinc Pyrithione", "13463-41-7", "ek2_yasakli", "tumu", null, new Kayit { { "diger_kosullar", "CMR 1B olarak sınıflandırıldı; kozmetikte yasak." } }),
            ("Sodium Hydroxide", "1310-73-2", "ek3_kisitli", "tumu", 5.0m, new Kayit { { "sira_no", "III/15a" }, { "diger_kosullar", "Tırnak eti çözücü %5; diğerleri pH ayarı (pH ≤ 11)." } }),
            // Ek 6 — UV filtre üst sınırları
            ("Titanium Dioxide", "13463-67-7", "ek6_uv_filtre", "tumu", 25.0m, new Kayit { { "sira_no", "VI/27" }, { "diger_kosullar", "Nano formu ağız/akciğere ulaşabilecek spreylerde kullanılmaz." } }),
            ("Ethylhexyl Methoxycinnamate", "5466-77-3", "ek6_uv_filtre", "tumu", 10.0m, new Kayit { { "sira_no", "VI/12" } }),
            ("Butyl Methoxydibenzoylmethane", "70356-09-1", "ek6_uv_filtre", "tumu", 5.0m, new Kayit { { "sira_no", "VI/8" } }),
            ("Octocrylene", "6197-30-4", "ek6_uv_filtre", "tumu", 10.0m, new Kayit { { "sira_no", "VI/10" } }),
            // Ek 4 — izinli renklendiriciler
            ("CI 77891", "13463-67-7", "ek4_renklendirici", "tumu", null, new Kayit { { "sira_no", "IV/143" } }),
            ("CI 77491", "1309-37-1", "ek4_renklendirici", "tumu", null, new Kayit { { "sira_no", "IV/137" } }),
            ("CI 19140", "1934-21-0", "ek4_renklendirici", "tumu", null, new Kayit { { "sira_no", "IV/48" } }),
            // Parfüm alerjenleri — beyan eşikleri Al() ile eklenir
            ("Linalool", "78-70-6", "alerjen_parfum", "tumu", null, Al()), ("Limonene", "5989-27-5", "alerjen_parfum", "tumu", null, Al()),
            ("Citral", "5392-40-5", "alerjen_parfum", "tumu", null, Al()), ("Geraniol", "106-24-1", "alerjen_parfum", "tumu", null, Al()),
            ("Citronellol", "106-22-9", "alerjen_parfum", "tumu", null, Al()), ("Coumarin", "91-64-5", "alerjen_parfum", "tumu", null, Al()),
            ("Eugenol", "97-53-0", "alerjen_parfum", "tumu", null, Al()), ("Benzyl Salicylate", "118-58-1", "alerjen_parfum", "tumu", null, Al()),
            ("Hexyl Cinnamal", "101-86-0", "alerjen_parfum", "tumu", null, Al()), ("Alpha-Isomethyl Ionone", "127-51-5", "alerjen_parfum", "tumu", null, Al()),
            ("Benzyl Alcohol", "100-51-6", "alerjen_parfum", "tumu", null, Al()),
            // İç politika — MoS ön hesabı için NOAEL kaydı
            ("Glycerin", "56-81-5", "ic_politika", "tumu", null, new Kayit { { "diger_kosullar", "MoS ön hesabı için NOAEL kaydı (kısıt yok)." }, { "noael_mg_kg", 10000m } }),
            // İşletme iç eşiği olarak kayıt
            ("Niacinamide", "98-92-0", "ic_politika", "tumu", 5.0m, new Kayit { { "diger_kosullar", "İşletme iç sınırı: %5 üzeri için güvenlilik değerlendiricisi görüşü." }, { "noael_mg_kg", 200m } })
        };
        // Alerjen beyan eşikleri (0,001 durulanmayan / 0,01 durulanan)
        Kayit Al() => new() { { "alerjen_esik_durulanmayan", 0.001m }, { "alerjen_esik_durulanan", 0.01m } };
        // Each tuple becomes one row, and an INCI name may repeat: Sodium Benzoate has separate
        // limits for rinse-off and leave-on use, and Benzyl Alcohol appears both as a preservative
        // and as a fragrance allergen.
        foreach (var t in tohum)
        {
            // Max is null for bans, colourants and allergens, so those rows carry no percentage
            // cap.
            var k = new Kayit { { "inci_adi", t.Inci }, { "cas_no", t.Cas }, { "ek_no", t.Ek }, { "uygulama", t.Uygulama }, { "max_yuzde", t.Max }, { "kaynak_mevzuat", "Kozmetik Yönetmeliği ekleri (AB 1223/2009 uyumlu) — teyit edilmeli" }, { "paket_surumu", "FZ-MP 2026.1 (başlangıç)" }, { "aktif", 1 } };
            // Row-specific extras such as sira_no, NOAEL or allergen thresholds are layered onto
            // the common fields.
            k.Birlestir(t.Kayit);
            app.Kaydet("madde_kisit", k, null, null, new KaydetSecenek { Sessiz = true, Denetim = false });
        }
    }

    // ------------------------------------------------------------------
    // KALİTE KONTROL (QC)
    // ------------------------------------------------------------------

    /// <summary>Kalem sonucunu değerlendir: sayı / spesifikasyon aralığı / elle girilen sonuç.</summary>
    public static string QcSatirSonuc(Kayit s)
    {
        // Numeric judging needs both a numeric result and at least one spec bound; anything else
        // falls through to the manually entered verdict.
        var ham = s["sonuc_sayi"];
        if (!Cevir.NullVeyaBos(ham) && (!Cevir.NullVeyaBos(s["spec_min"]) || !Cevir.NullVeyaBos(s["spec_max"])))
        {
            var d = Cevir.Ondalik(ham);
            // Epsilon gives tolerance at the bounds; with only spec_max 7 and a result of 7.2, ust
            // is true and the line is uygun_degil whenever Epsilon is below 0.2.
            var alt = !Cevir.NullVeyaBos(s["spec_min"]) && d < Cevir.Ondalik(s["spec_min"]) - Epsilon;
            var ust = !Cevir.NullVeyaBos(s["spec_max"]) && d > Cevir.Ondalik(s["spec_max"]) + Epsilon;
            return alt || ust ? "uygun_degil" : "uygun";
        }
        // Any stored verdict other than the two final ones, including unknown text, is normalised
        // to bekliyor.
        var el = Ms(s, "uygun", "bekliyor"); return el is "uygun" or "uygun_degil" ? el : "bekliyor";
    }

    /// <summary>Kalem sonuçlarını değerlendirir; stabilite analizinde 0. ay değerine göre pH ve viskozite sapmasını da denetler.</summary>
    public static List<Kayit> QcDegerlendir(Uygulama app, IEnumerable<Kayit> girdi, Kayit analiz)
    {
        // Rows are copied so the caller's rows keep their old verdicts; QcSonra compares these
        // copies with the originals by index to find changes.
        var satirlar = girdi.Select(s => s.Kopya()).ToList();
        var stabilite = analiz.Metin("analiz_turu") == "stabilite";
        var baz = new Dictionary<string, decimal>(StringComparer.Ordinal);
        if (stabilite)
        {
            // Baselines are keyed by normalised parameter name only, so if several month-0 rows
            // share a parameter across conditions, the last one read is the baseline for all of
            // them.
            foreach (var s in satirlar)
                if (s["kontrol_ay"] != null && s.Tam("kontrol_ay") == 0 && !Cevir.NullVeyaBos(s["sonuc_sayi"]))
                    baz[Norm(s.Metin("parametre"))] = s.Ondalik("sonuc_sayi");
        }
        // Sector settings override the defaults of 0.5 pH units and a 20 percent relative
        // viscosity change.
        var phS = app.SektorAyarOndalik("stabilite_ph_sapma", 0.5m);
        var viskS = app.SektorAyarOndalik("stabilite_visk_sapma_yuzde", 20m);
        foreach (var s in satirlar)
        {
            var u = QcSatirSonuc(s);
            var p = Norm(s.Metin("parametre"));
            // Drift can only turn a line into uygun_degil, never upgrade it, and a parameter with
            // no month-0 baseline is judged on its spec alone.
            if (stabilite && s.Tam("kontrol_ay") > 0 && !Cevir.NullVeyaBos(s["sonuc_sayi"]) && baz.TryGetValue(p, out var bz))
            {
                var d = s.Ondalik("sonuc_sayi");
                // Example: baseline pH 6.0 and a month-3 reading of 6.6 differ by 0.6, which
                // exceeds 0.5, so the line fails even inside its spec range.
                if (p.Contains("PH", StringComparison.Ordinal) && Math.Abs(d - bz) > phS + Epsilon) u = "uygun_degil";
                // Viscosity drift is relative: a 4000 cP baseline and a 4900 cP reading give 22.5
                // percent, over 20, so the line fails; the bz > 0 check avoids dividing by zero.
                if (p.Contains("VISK", StringComparison.Ordinal) && bz > 0 && Math.Abs(d - bz) / bz * 100m > viskS + Epsilon) u = "uygun_degil";
            }
            s["uygun"] = u;
        }
        return satirlar;
    }

    /// <summary>Sonraki kontrol tarihi — bekleyen kalemlerdeki en erken planlanan tarih.</summary>
    public static string? QcSonraki(IEnumerable<Kayit> satirlar)
    {
        // Dates are compared as text with ordinal order, so the earliest pending date is found
        // only when stored dates sort chronologically as text; it returns null when nothing is
        // pending.
        string? en = null;
        foreach (var s in satirlar)
            if (Ms(s, "uygun", "bekliyor") == "bekliyor" && !s.Bos("planlanan_tarih"))
                if (en == null || string.CompareOrdinal(s.Metin("planlanan_tarih"), en) < 0) en = s.Metin("planlanan_tarih");
        return en;
    }

    /// <summary>
    /// Pre-save hook: uses the line items passed in, else the stored items of the existing record,
    /// else none, and writes the derived fields into k before it is saved.
    /// </summary>
    public static Kayit QcOnce(Kayit k, Kayit? eski, Uygulama app, List<Kayit>? kalemler)
    {
        var degerli = QcDegerlendir(app, kalemler ?? (eski != null ? app.Kalemler("kalite_analiz", eski.Id) : new List<Kayit>()), k);
        var ud = degerli.Select(s => s.Metin("uygun")).ToList();
        k["oos_var"] = ud.Contains("uygun_degil") ? 1L : 0L;
        if (k.Metin("analiz_turu") == "stabilite")
        {
            k["sonraki_kontrol"] = degerli.Count > 0 ? QcSonraki(degerli) : null;
            // The stability start date falls back to the sample date and then to today;
            // StabilitePlaniOlustur later plans from this date.
            if (k.Bos("stabilite_baslangic")) k["stabilite_baslangic"] = k.MetinVeyaNull("numune_tarihi") ?? Tr.Bugun();
        }
        var eskiKarar = Ms(eski, "karar", "beklemede");
        var yeniKarar = Ms(k, "karar", "beklemede");
        // Rules apply only when the decision changes: altering a given decision needs
        // teknik_sorumlu, any final decision needs kalite or teknik_sorumlu, and uygun is blocked
        // by OOS lines or pending lines.
        if (yeniKarar != eskiKarar)
        {
            if (eskiKarar != "beklemede" && !Yetkili(app, "teknik_sorumlu")) throw new Hata("Verilmiş kalite kararını yalnızca teknik sorumlu değiştirebilir.");
            if (yeniKarar != "beklemede" && !Yetkili(app, "kalite", "teknik_sorumlu")) throw new Hata("Kalite kararını kalite laboratuvarı ya da teknik sorumlu verir.");
            if (yeniKarar == "uygun" && k.Tam("oos_var") == 1) throw new Hata("Spesifikasyon dışı (OOS) sonuç varken karar \"Uygun\" olamaz; \"Uygun değil\" ya da \"Şartlı\" seçin.");
            if (yeniKarar == "uygun" && ud.Contains("bekliyor")) throw new Hata("Sonucu girilmemiş parametre var; tüm parametreler değerlendirilmeden \"Uygun\" kararı verilemez.");
            k["karar_veren"] = Uid(app);
            // The time is restamped when empty or left equal to the old value, so a newly entered
            // time survives.
            if (k.Bos("karar_zamani") || k.Metin("karar_zamani") == eski?.Metin("karar_zamani")) k["karar_zamani"] = Tr.Simdi();
            // The analysis date defaults to the day part of the decision time.
            if (k.Bos("analiz_tarihi")) k["analiz_tarihi"] = Gun(k["karar_zamani"]);
        }
        return k;
    }

    /// <summary>
    /// Post-save hook: works from stored line items, so verdicts computed in QcOnce are persisted
    /// here per line.
    /// </summary>
    public static void QcSonra(Kayit k, Kayit? eski, Uygulama app)
    {
        var id = k.Id;
        var kalemler = app.Kalemler("kalite_analiz", id);
        // A stability analysis saved without lines gets its plan generated, and the lines are
        // reloaded so the new rows are evaluated too.
        if (kalemler.Count == 0 && k.Metin("analiz_turu") == "stabilite") { StabilitePlaniOlustur(app, k); kalemler = app.Kalemler("kalite_analiz", id); }
        var degerli = QcDegerlendir(app, kalemler, k);
        // Index pairing holds because QcDegerlendir returns one copy per input row in the same
        // order.
        for (var i = 0; i < degerli.Count; i++)
            if (degerli[i].Metin("uygun") != kalemler[i].Metin("uygun"))
                Guncelle(app, "kalite_analiz_kalem", new Kayit { { "uygun", degerli[i]["uygun"] } }, degerli[i].Id);
        var oos = degerli.Any(s => s.Metin("uygun") == "uygun_degil") ? 1L : 0;
        var degisiklik = new Kayit();
        // Only fields that differ are written, so an unchanged record triggers no second update.
        if (k.Tam("oos_var") != oos) degisiklik["oos_var"] = oos;
        if (k.Metin("analiz_turu") == "stabilite") { var sonraki = QcSonraki(degerli); if (sonraki != k.MetinVeyaNull("sonraki_kontrol")) degisiklik["sonraki_kontrol"] = sonraki; }
        if (degisiklik.Count > 0) Guncelle(app, "kalite_analiz", degisiklik, id);
        // Lot rejection fires only on the transition into uygun_degil, and only for lots in
        // karantina or onayli; the rejection is also written to the activity log.
        if (k.Metin("karar") == "uygun_degil" && eski?.Metin("karar") != "uygun_degil" && !k.Bos("lot_id"))
        {
            var lot = Satir(app, "lot", k["lot_id"]);
            if (lot != null && lot.Metin("durum") is "karantina" or "onayli")
            {
                Guncelle(app, "lot", new Kayit { { "durum", "ret" }, { "durum_nedeni", "QC " + k.Metin("no") + ": uygun değil" } }, lot.Id);
                app.KayitEkle("guncelle", "lot", lot.Id, lot.Metin("lot_no") + " ret (QC " + k.Metin("no") + ")");
            }
        }
        if (k.Metin("analiz_turu") == "stabilite" && !k.Bos("formul_id"))
        {
            // Approval needs every 40 °C month-3 line to be uygun; a single pending or failing
            // line, or no such lines at all, leaves the documents untouched.
            var onay = degerli.Where(s => s.Metin("kosul") == "c40" && s.Tam("kontrol_ay") == 3).ToList();
            if (onay.Count > 0 && onay.All(s => s.Metin("uygun") == "uygun"))
            {
                var f = Satir(app, "formul", k["formul_id"]);
                // Only documents still in state yok are set to draft, so later saves do not
                // overwrite documents already in progress; a missing formula queries with product
                // id 0.
                foreach (var b in app.Db.Satirlar("SELECT b.`id` FROM `urun_dosyasi_belge` b JOIN `urun_dosyasi` d ON d.`id` = b.`urun_dosyasi_id` WHERE d.`urun_id` = ? AND b.`belge_turu` = 'stabilite_raporu' AND b.`durum` = 'yok'", f?.Tam("urun_id") ?? 0))
                    Guncelle(app, "urun_dosyasi_belge", new Kayit { { "durum", "taslak" }, { "kaynak_kayit", k["no"] }, { "belge_tarihi", Tr.Bugun() } }, b.Id);
            }
        }
    }

    /// <summary>Stabilite planı: her koşul ve kontrol ayı için pH, viskozite ve görünüm/koku/ambalaj uyumu kalemlerini oluşturur.</summary>
    public static void StabilitePlaniOlustur(Uygulama app, Kayit analiz)
    {
        // Without a formula the pH and viscosity bounds are null, so those lines can only be
        // judged manually.
        var f = Satir(app, "formul", analiz["formul_id"]);
        var bas = Gun(analiz.MetinVeyaNull("stabilite_baslangic") ?? analiz.Metin("numune_tarihi"));
        // Sira runs across all conditions and months, so the three lines per plan point get
        // consecutive numbers.
        var sira = 0L;
        foreach (var (kosul, aylar) in StabilitePlani)
            foreach (var ay in aylar)
            {
                // The donma condition is always planned 21 days after the start, whatever its
                // month; other conditions add the month count.
                var plan = kosul == "donma" ? Tr.TarihEkle(bas, 21, "day") : AyEkle(bas, ay);
                foreach (var (p, birim, min, max, metin) in new (string P, string? B, object? Mn, object? Mx, string? M)[]
                {
                    ("pH", null, f?["ph_min"], f?["ph_max"], null),
                    ("Viskozite", "cP", f?["visk_min"], f?["visk_max"], null),
                    ("Görünüm / renk / koku / ambalaj uyumu", null, null, null, "Değişim yok")
                })
                    KalemEkle(app, "kalite_analiz_kalem", new Kayit { { "kalite_analiz_id", analiz.Id }, { "sira", ++sira }, { "parametre", p }, { "birim", birim }, { "spec_min", min }, { "spec_max", max }, { "spec_metin", metin }, { "kosul", kosul }, { "kontrol_ay", (long)ay }, { "planlanan_tarih", plan }, { "uygun", "bekliyor" } });
            }
    }

    /// <summary>Ürün bilgi dosyası şablonu: belge türlerinin zorunluluğu ve formülden hazırlanabilenlerin taslak durumu.</summary>
    public static List<Kayit> UbdSablonu(Kayit? urun, Kayit? formul)
    {
        // One row is produced per UbdBelgeleri entry, in that order.
        var l = new List<Kayit>();
        foreach (var (bt, _) in UbdBelgeleri)
        {
            // The challenge test stays mandatory unless a formula explicitly records su_iceriyor
            // as something other than 1, claim evidence is mandatory only when the product lists
            // non-blank claims, the dermatological test is never mandatory, and every other type
            // is mandatory.
            var z = bt switch { "challenge_testi" => formul == null || formul["su_iceriyor"] == null || formul.Tam("su_iceriyor") == 1, "iddia_kaniti" => (urun?.Metin("iddialar") ?? "").Trim().Length > 0, "dermatolojik_test" => false, _ => true };
            // Only the quantitative formula and the label text can be drafted from the formula,
            // and only when one is given.
            var hazir = bt is "kantitatif_formul" or "etiket_metni" && formul != null;
            l.Add(new Kayit { { "belge_turu", bt }, { "zorunlu", z ? 1L : 0L }, { "durum", hazir ? "taslak" : "yok" }, { "kaynak_kayit", hazir ? FormulEtiketi(formul!) + " (Formüliz)" : null } });
        }
        return l;
    }

    /// <summary>
    /// Example: 8 mandatory documents, 6 marked tamam, one of them past gecerlilik_tarihi gives
    /// 5/8, so 62.5 after rounding to one decimal; with no mandatory documents the result is 0.
    /// </summary>
    public static decimal UbdYuzde(IEnumerable<Kayit> satirlar)
    {
        var z = satirlar.Where(s => s.Tam("zorunlu") == 1).ToList();
        if (z.Count == 0) return 0;
        var bugun = Tr.Bugun();
        // An empty validity date counts as valid, and dates are compared to today as text.
        return Yuvarla((decimal)z.Count(s => s.Metin("durum") == "tamam" && (s.Bos("gecerlilik_tarihi") || string.CompareOrdinal(s.Metin("gecerlilik_tarihi"), bugun) >= 0)) / z.Count * 100m, 1);
    }
}
