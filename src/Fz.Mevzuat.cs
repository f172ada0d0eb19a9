/*
 * Turns lot receipts, specification text and formula lines into quality-analysis records, FEFO lot
 * choices, formula costs and a cosmetic regulatory review. On lot receipt, the material's
 * specification text is parsed into analysis item lines and saved with a new analysis. Formula
 * lines go through q.s. resolution before both the per-kg cost and the regulatory review use them.
 * The review expands each material into INCI components and matches them to active restriction
 * records by CAS and normalized INCI. It then rates each substance, estimates a margin of safety
 * and builds the label ingredient list. Every issue's status is passed through DurumKotu to
 * produce the overall result.
 */
namespace Formuliz;

public static partial class Fz
{
    /// <summary>Mal kabulde lot için giriş analizini açar; malzemenin spesifikasyonunda satır yoksa
    /// görünüm ve CoA uygunluk satırları kullanılır.</summary>
    public static void GirisAnaliziAc(CY.Veri.Uygulama app, CY.Veri.Kayit lot)
    {
        // If the material row is missing, mal is null and the specification text becomes empty, so
        // the two fallback lines are used and the description shows no material name.
        var mal = Satir(app, "malzeme", lot["malzeme_id"]);
        var speckalemleri = SpecSatirlari(mal?.Metin("spesifikasyon") ?? "");
        if (speckalemleri.Count == 0) speckalemleri = [
            new CY.Veri.Kayit { ["parametre"] = "Görünüm", ["spec_metin"] = "Spesifikasyona uygun" },
            new CY.Veri.Kayit { ["parametre"] = "CoA ile kimlik / uygunluk", ["spec_metin"] = "Uygun" },
        ];
        // The analysis type is ambalaj_giris only when lot_turu is "ambalaj" and hammadde_giris
        // otherwise; the sample date is Gun applied to kabul_tarihi, which the null-forgiving
        // operator assumes is present.
        app.Kaydet("kalite_analiz", new CY.Veri.Kayit
        {
            ["analiz_turu"] = lot.Metin("lot_turu") == "ambalaj" ? "ambalaj_giris" : "hammadde_giris",
            ["lot_id"] = lot.Id, ["numune_tarihi"] = Gun(lot["kabul_tarihi"]!), ["karar"] = "beklemede",
            ["aciklama"] = $"Mal kabulde otomatik açıldı ({mal?.Metin("ad")}).",
        }, null, speckalemleri, new CY.Veri.KaydetSecenek { Sessiz = true, Denetim = false });
    }

    /// <summary>Spesifikasyonun her satırı: "parametre; birim; min; max; metin".</summary>
    public static List<CY.Veri.Kayit> SpecSatirlari(string metin)
    {
        var liste = new List<CY.Veri.Kayit>();
        // CRLF and lone CR are both turned into LF first, so text with any of the three
        // line-ending styles splits into the same lines.
        foreach (var hamSatir in metin.Replace("\r\n", "\n").Replace('\r', '\n').Split('\n'))
        {
            // Each field is trimmed, and a line whose first field is blank is skipped, including
            // empty lines; "pH; ; 5,5; 7" gives parametre "pH", an empty unit, min and max parsed
            // by SayiCoz from "5,5" and "7", and a null spec_metin.
            var p = hamSatir.Split(';').Select(x => x.Trim()).ToArray();
            if (p.Length == 0 || p[0].Length == 0) continue;
            // Missing trailing fields read as an empty string, so a line holding only a parameter
            // name still produces a row.
            string G(int i) => p.Length > i ? p[i] : "";
            liste.Add(new CY.Veri.Kayit
            {
                ["parametre"] = p[0], ["birim"] = G(1), ["spec_min"] = CY.Veri.Tr.SayiCoz(G(2)),
                ["spec_max"] = CY.Veri.Tr.SayiCoz(G(3)), ["spec_metin"] = G(4) == "" ? null : G(4),
                ["uygun"] = "bekliyor", ["kosul"] = "yok",
            });
        }
        return liste;
    }

    /// <summary>FEFO sırasıyla kullanılabilir lotlar: aynı malzemenin onaylı, kalan miktarlı, geçerlilik
    /// tarihi verilen tarihten önce olmayan lotları; müşteri emaneti lotlar yalnız izin varsa ve aynı cari
    /// için. Geçerlilik tarihi erken olan önce; eşitlikte kabul tarihi eski olan.</summary>
    public static List<CY.Veri.Kayit> FefoLotlar(CY.Veri.Uygulama app, long malzemeId, string tarih,
        long? cariId, bool emanetIzin = true)
        => app.Db.Satirlar("SELECT * FROM `lot` WHERE `malzeme_id` = ? AND `durum` = 'onayli' AND `kalan_miktar` > 0", malzemeId)
            .Where(l => (l.Bos("gecerlilik_tarihi") || string.CompareOrdinal(l.Metin("gecerlilik_tarihi"), Gun(tarih)) >= 0)
                        && !(l.Metin("sahip") == "musteri_emaneti" && (!emanetIzin || cariId is null or 0 || l.Tam("sahip_cari_id") != cariId)))
            .OrderBy(l => l.MetinVeyaNull("gecerlilik_tarihi") ?? "9999-12-31", StringComparer.Ordinal)
            .ThenBy(l => l.Metin("kabul_tarihi"), StringComparer.Ordinal).ThenBy(l => l.Id).ToList();

    /// <summary>
    /// Returns the first lot in FEFO order whose remaining quantity alone covers miktar, otherwise
    /// the earliest lot, or null when none qualifies; with lot A (earlier expiry, 5 left) and lot B
    /// (10 left), 8 gives B and 20 gives A.
    /// </summary>
    public static long? FefoOner(CY.Veri.Uygulama app, long malzemeId, decimal miktar, string tarih,
        long? cariId, bool emanetIzin = true)
    {
        var adaylar = FefoLotlar(app, malzemeId, tarih, cariId, emanetIzin);
        foreach (var l in adaylar) if (l.Ondalik("kalan_miktar") >= miktar) return l.Id;
        return adaylar.Count > 0 ? adaylar[0].Id : null;
    }

    /// <summary>Formül satırları için q.s. (quantum satis, yeterli miktar) kuralı: yalnız bir satıra
    /// yazılır, toplam tam %100 yapacak şekilde kalanla doldurulur; diğer satırlar %100'e ulaşırsa
    /// (pay kalmadıysa) hata.</summary>
    public static (List<CY.Veri.Kayit> satirlar, decimal toplam) QsCoz(IEnumerable<CY.Veri.Kayit> girdi)
    {
        // Lines are taken through Kopya before the q.s. share is written, so the value is set on
        // those results and not on the items the caller passed in.
        var satirlar = girdi.Select(s => s.Kopya()).ToList();
        var qsler = new List<int>();
        decimal toplam = 0;
        // A line counts as q.s. only when miktar_turu is "qs", with "yuzde" as the default; the
        // percentages of all other lines are summed.
        for (var i = 0; i < satirlar.Count; i++)
            if (Ms(satirlar[i], "miktar_turu", "yuzde") == "qs") qsler.Add(i);
            else toplam += satirlar[i].Ondalik("yuzde");
        if (qsler.Count > 1) throw new CY.Veri.Hata("Formülde yalnızca bir q.s. (kalan) satırı olabilir.");
        if (qsler.Count == 1)
        {
            // The remainder is rounded to 4 places: if the other lines sum to 97.5 the q.s. line
            // gets 2.5, and if they reach 100 or more the share is 0 or less and an error is
            // thrown.
            var pay = Yuvarla(100 - toplam, 4);
            if (pay <= 0) throw new CY.Veri.Hata($"q.s. satırına pay kalmadı: diğer satırların toplamı %{CY.Veri.Tr.SayiKisa(toplam, 4)}.");
            satirlar[qsler[0]]["yuzde"] = pay;
        }
        // The returned total includes the filled q.s. share; with no q.s. line it is simply the
        // sum of the lines and may differ from 100.
        return (satirlar, Yuvarla(satirlar.Sum(s => s.Ondalik("yuzde")), 4));
    }

    /// <summary>Formülün satırları (q.s. çözümlenmiş halde), sırayla.</summary>
    public static List<CY.Veri.Kayit> FormulSatirlari(CY.Veri.Uygulama app, long formulId)
    {
        var ham = app.Kalemler("formul", formulId);
        // When q.s. resolution throws (two q.s. lines, or no room left), the raw lines are
        // returned, so the q.s. line keeps whatever yuzde it had stored.
        try { return QsCoz(ham).satirlar; }
        catch (CY.Veri.Hata) { return ham; }
    }

    /// <summary>
    /// Returns null for an unknown material; otherwise the material row is paired with its
    /// component rows ordered by id.
    /// </summary>
    private static AcikMalzeme? MalzemeAc(CY.Veri.Uygulama app, long id)
    {
        var m = Satir(app, "malzeme", id);
        if (m is null) return null;
        return new AcikMalzeme(m, app.Db.Satirlar("SELECT * FROM `malzeme_bilesen` WHERE `malzeme_id` = ? ORDER BY `id`", id));
    }

    // ==================================================================
    //  Kozmetik mevzuat
    // ==================================================================

    /// <summary>Ürünün kullanım bağlamı; ürün yoksa ya da alan boşsa durulanmayan, genel bölge ve
    /// yetişkin kullanıcı varsayılır.</summary>
    public static Baglam BaglamAl(CY.Veri.Kayit? urun)
        => new(urun?.MetinVeyaNull("kullanim_tipi") ?? "durulanmayan",
               urun?.MetinVeyaNull("uygulama_bolgesi") ?? "genel",
               urun?.MetinVeyaNull("hedef_kullanici") ?? "yetiskin",
               urun is not null && !urun.Bos("sprey"));

    /// <summary>Kısıt kaydı bu üründe uygulanır mı?</summary>
    public static bool KisitUygular(CY.Veri.Kayit k, Baglam b) => k.Metin("uygulama") switch
    {
        "durulanan" => b.Kullanim == "durulanan",
        "durulanmayan" => b.Kullanim == "durulanmayan",
        "goz_cevresi" => b.Bolge == "goz_cevresi",
        "dudak_agiz" => b.Bolge is "dudak" or "agiz",
        "cocuk_3_yas_alti" => b.Hedef == "cocuk_3_yas_alti",
        "sprey" => b.Sprey,
        _ => true,
    };

    /// <summary>
    /// Any usage value other than "durulanan" is shown as "durulanmayan", and underscores become
    /// spaces; goz_cevresi with cocuk_3_yas_alti and sprey reads "durulanmayan, goz cevresi, 3 yaş
    /// altı, sprey".
    /// </summary>
    public static string BaglamMetni(Baglam b)
        => $"{(b.Kullanim == "durulanan" ? "durulanan" : "durulanmayan")}, "
           + $"{b.Bolge.Replace("_", " ")}, {b.Hedef.Replace("cocuk_3_yas_alti", "3 yaş altı").Replace("_", " ")}"
           + (b.Sprey ? ", sprey" : "");

    /// <summary>Formülden kozmetik mevzuat incelemesini (maddeler, kısıt ekleri, etiket beyanı, MoS) türetir.</summary>
    public static MevzuatSonucu Mevzuat(CY.Veri.Uygulama app,
        IReadOnlyList<CY.Veri.Kayit> satirlar, CY.Veri.Kayit? urun)
    {
        // An MoS estimate that is positive but below this value adds a warning.
        const int GuvenlilikMarji = 100;
        var baglam = BaglamAl(urun);
        // This decides whether folded fragrance substances are labelled "Aroma" or "Parfum".
        var agizUrunu = urun?.Metin("kategori") == "agiz_dis" || baglam.Bolge == "agiz";

        // INCI ve CAS'a göre kısıt kayıtları için indeksli sözlükler.
        var inciIdx = new Dictionary<string, List<CY.Veri.Kayit>>(StringComparer.Ordinal);
        var casIdx = new Dictionary<string, List<CY.Veri.Kayit>>(StringComparer.Ordinal);
        // Only active restriction rows are indexed. Keys are the Norm of the INCI name and the
        // trimmed CAS number, and a row with an empty CAS is indexed by INCI only.
        foreach (var k in app.Db.Satirlar("SELECT * FROM `madde_kisit` WHERE `aktif` = 1"))
        {
            var anahtar = Norm(k.Metin("inci_adi"));
            if (!inciIdx.TryGetValue(anahtar, out var inciKisitlari)) inciIdx[anahtar] = inciKisitlari = [];
            inciKisitlari.Add(k);
            var cas = k.Metin("cas_no").Trim();
            if (cas.Length > 0)
            {
                if (!casIdx.TryGetValue(cas, out var casKisitlari)) casIdx[cas] = casKisitlari = [];
                casKisitlari.Add(k);
            }
        }
        // CAS matches come before INCI matches and repeats are dropped by Id. The order matters
        // because the NOAEL later comes from the first matched record that has one.
        List<CY.Veri.Kayit> Bul(string inci, string cas)
        {
            var bulunanlar = new List<CY.Veri.Kayit>();
            var gorulen = new HashSet<long>();
            foreach (var k in (cas.Length > 0 && casIdx.TryGetValue(cas, out var ce) ? ce : [])
                             .Concat(inciIdx.TryGetValue(Norm(inci), out var ie) ? ie : []))
                if (gorulen.Add(k.Id)) bulunanlar.Add(k);
            return bulunanlar;
        }

        // 1) Formülü INCI bazında topla; parfümü kendi içindeki bileşenlere aç.
        var maddeler = new List<Madde>();
        var dizin = new Dictionary<string, Madde>(StringComparer.Ordinal);
        var sorunlar = new List<(string durum, string not)>();
        decimal formulToplami = 0;
        // This cache ensures that a material used on several formula lines is read from the
        // database only once, and an unknown material is cached as null.
        var acilanlar = new Dictionary<long, AcikMalzeme?>();
        foreach (var s in satirlar)
        {
            var malzemeId = s.Tam("malzeme_id");
            var y = s.Ondalik("yuzde");
            // Every line adds to the formula total, including lines skipped just below, because
            // the 100% check at the end uses the whole formula.
            formulToplami += y;
            if (malzemeId == 0 || y <= 0) continue;
            if (!acilanlar.TryGetValue(malzemeId, out var acik))
                acilanlar[malzemeId] = acik = MalzemeAc(app, malzemeId);
            if (acik is null) continue;
            var m = acik.Kayit;
            var tur = m.Metin("malzeme_turu");
            var bilesenler = acik.Bilesenler;
            if (bilesenler.Count == 0)
            {
                if (m.Metin("inci_adi").Trim().Length == 0)
                {
                    sorunlar.Add(("uyari", $"{m.Metin("ad")}: INCI / bileşen bilgisi eksik; ürün içindeki konsantrasyon hesaplanamadı."));
                    continue;
                }
                // A material with no component rows but with an INCI name is treated as a single
                // component at 100%, without nano.
                bilesenler = [new() { ["inci_adi"] = m["inci_adi"], ["cas_no"] = m["cas_no"], ["oran_yuzde"] = 100m, ["nano"] = 0L }];
            }
            else
            {
                var bToplam = bilesenler.Sum(b => b.Ondalik("oran_yuzde"));
                // The component total may differ from 100 by up to 0.5 points: 99.6 passes and
                // 99.4 adds a warning.
                if (Math.Abs(bToplam - 100) > 0.5m)
                    sorunlar.Add(("uyari",
                        $"{m.Metin("ad")}: bileşen oranları toplamı %{CY.Veri.Tr.SayiKisa(bToplam, 4)} (100 olmalı)."));
            }
            // Only material types listed in PozitifListe require approval against an annex; for
            // other types this key is null and the check is skipped.
            var pozitifAnahtar = PozitifListe.TryGetValue(tur, out var pa) ? pa : null;
            var pozitifVar = false; var pozitifOnay = false;
            foreach (var b in bilesenler)
            {
                var inci = b.Metin("inci_adi").Trim();
                if (inci.Length == 0) continue;
                var cas = b.Metin("cas_no").Trim();
                // A component's share in the product is the line percentage times its ratio: a 2%
                // line with a 30% component adds 0.6%.
                var pay = y * b.Ondalik("oran_yuzde") / 100;
                var anahtar = Norm(inci);
                // The same normalized INCI coming from several materials is summed into a single
                // substance entry.
                if (!dizin.TryGetValue(anahtar, out var mad))
                {
                    mad = new Madde { Anahtar = anahtar, Inci = inci, Cas = cas, Kisitlar = Bul(inci, cas) };
                    dizin[anahtar] = mad;
                    maddeler.Add(mad);
                }
                else if (mad.Cas.Length == 0 && cas.Length > 0) { mad.Cas = cas; mad.Kisitlar = Bul(inci, cas); }
                mad.C += pay;
                // The fragrance and non-fragrance shares are kept apart so that the label can fold
                // fragrance-only substances into one entry.
                if (tur == "parfum_esans") mad.ParfumC += pay; else mad.DigerC += pay;
                if (!b.Bos("nano")) mad.Nano = true;
                if (tur == "renklendirici") mad.Renk = true;
                if (!mad.Kaynak.Contains(m.Metin("ad"))) mad.Kaynak.Add(m.Metin("ad"));
                foreach (var k in mad.Kisitlar)
                {
                    // The material is marked as present when any component has a record of the
                    // required annex. It is approved only when such a record also applies in the
                    // product's context.
                    if (pozitifAnahtar is not null && k.Metin("ek_no") == pozitifAnahtar)
                    {
                        pozitifVar = true;
                        if (KisitUygular(k, baglam)) pozitifOnay = true;
                    }
                }
            }
            // Pozitif liste: yönergede olup da bu bağlamda izin verilmeyen madde de RED.
            if (pozitifAnahtar is not null && !pozitifOnay)
                sorunlar.Add(("uygunsuz",
                    $"{m.Metin("ad")}: {EkAdlari[pozitifAnahtar]}"
                    + (pozitifVar ? $" kaydı bu ürün tipinde ({BaglamMetni(baglam)}) kullanıma izin vermiyor."
                                  : " pozitif listesinde bulunmuyor; bu fonksiyonla kullanılamaz.")));
        }

        // 2) Her madde için kısıtlar ve MoS ön hesabı.
        var etiketUyarilari = new List<string>();
        var alerjenler = new List<string>();
        var mosListesi = new List<MosSatiri>();
        decimal? enDusukMos = null;
        // When mos_urun_tipi is not a key of Sccs, sccs stays null and no MoS is computed for any
        // substance.
        var sccs = Sccs.TryGetValue(urun?.Metin("mos_urun_tipi") ?? "", out var st) ? st : null;
        // The exposure base is the daily amount multiplied by the retention factor of the chosen
        // product type.
        var mosPay = sccs is null ? (decimal?)null : sccs.Gunluk * sccs.Kalicilik;
        foreach (var mad in maddeler)
        {
            mad.C = Yuvarla(mad.C, 6);
            decimal? noaelMg = null; decimal dap = 100;
            foreach (var k in mad.Kisitlar)
            {
                // The NOAEL and DAP come from the first record with a positive NOAEL, whether or
                // not it applies in this context; DAP defaults to 100 when missing.
                if (noaelMg is null && k.Ondalik("noael_mg_kg") > 0)
                {
                    noaelMg = k.Ondalik("noael_mg_kg");
                    dap = k.Ondalik("dap_yuzde") > 0 ? k.Ondalik("dap_yuzde") : 100;
                }
                if (!KisitUygular(k, baglam)) continue;
                var ek = k.Metin("ek_no");
                // Each annex is added to the substance only once, with EkAdlari supplying its
                // display name when known.
                if (mad.Ek.All(x => x.Ek != ek)) mad.Ek.Add((ek, EkAdlari.TryGetValue(ek, out var ea) ? ea : ek));
                if (ek == "ek2_yasakli")
                {
                    DurumKotu(ref mad.Durum, "uygunsuz");
                    mad.Notlar.Add("Ek-2 yasaklı madde" + (k.Metin("uygulama") != "tumu" ? $" ({BaglamMetni(baglam)})" : ""));
                }
                else if (ek == "alerjen_parfum")
                {
                    // Default thresholds are 0.01% for rinse-off and 0.001% for leave-on products,
                    // and a substance is a declarable allergen only when strictly above its
                    // threshold.
                    var esik = baglam.Kullanim == "durulanan"
                        ? (k.Ondalik("alerjen_esik_durulanan") > 0 ? k.Ondalik("alerjen_esik_durulanan") : 0.01m)
                        : (k.Ondalik("alerjen_esik_durulanmayan") > 0 ? k.Ondalik("alerjen_esik_durulanmayan") : 0.001m);
                    mad.Esik = esik;
                    if (mad.C > esik) { mad.Alerjen = true; alerjenler.Add(mad.Inci); }
                }
                else
                {
                    var ust = k.Ondalik("max_yuzde");
                    if (ust > 0)
                    {
                        // The tightest maximum across applicable records is kept. With a maximum
                        // of 1, a C of 1.0 is only "near the limit" because the violation test
                        // adds Epsilon, and 1.2 is a violation.
                        mad.Max = mad.Max is null ? ust : Math.Min(mad.Max.Value, ust);
                        if (mad.C > ust + Epsilon)
                        {
                            // Exceeding an ic_politika limit gives a warning; exceeding any other
                            // annex limit makes the substance non-compliant.
                            DurumKotu(ref mad.Durum, ek == "ic_politika" ? "uyari" : "uygunsuz");
                            mad.Notlar.Add($"En çok %{CY.Veri.Tr.SayiKisa(ust, 4)} ({mad.EkAdi(ek)})");
                        }
                        else if (mad.C > ust * 0.9m)
                        {
                            DurumKotu(ref mad.Durum, "uyari");
                            mad.Notlar.Add($"Sınıra yakın: en çok %{CY.Veri.Tr.SayiKisa(ust, 4)} ({mad.EkAdi(ek)})");
                        }
                    }
                    var uyari = k.Metin("etiket_uyarisi").Trim();
                    // Label warnings are collected once each and only for substances actually
                    // present.
                    if (uyari.Length > 0 && mad.C > 0 && !etiketUyarilari.Contains(uyari)) etiketUyarilari.Add(uyari);
                    if (ek == "ek4_renklendirici") mad.Renk = true;
                }
            }
            // Every status other than "uygun" becomes an issue line showing the product percentage
            // and all of its notes.
            if (mad.Durum != "uygun")
                sorunlar.Add((mad.Durum,
                    $"{mad.Inci} (üründe %{CY.Veri.Tr.SayiKisa(mad.C, 4)}): " + string.Join("; ", mad.Notlar)));
            mad.Noael = noaelMg;
            if (noaelMg is not null && mosPay is not null && mad.C > 0)
            {
                // For example, with mosPay 0.5, C 1% and DAP 100%: 0.5·1000·0.01·1/60 ≈ 0.0833
                // mg/kg/day, so a NOAEL of 10 gives an MoS of about 120.
                decimal sed = mosPay.Value * 1000m * (mad.C / 100m) * (dap / 100m) / 60m;   // mg/kg/gün
                decimal? mos = sed > 0 ? noaelMg.Value / sed : null;
                mosListesi.Add(new MosSatiri(mad.Inci, mad.C, noaelMg.Value, dap, sed, mos));
                if (mos is not null) enDusukMos = enDusukMos is null ? mos : Math.Min(enDusukMos.Value, mos.Value);
                // A zero SED leaves the MoS null; only a positive MoS below the margin adds a
                // warning.
                if (mos is > 0 and < GuvenlilikMarji)
                    sorunlar.Add(("uyari",
                        $"{mad.Inci}: MoS ön hesabı {CY.Veri.Tr.SayiBicim(mos.Value, 0)} (< {GuvenlilikMarji}); güvenlilik değerlendiricisine bildirin."));
            }
        }
        // Skipped for an empty formula; otherwise a deviation above 0.001 points from 100 adds a
        // warning.
        if (satirlar.Count > 0 && Math.Abs(formulToplami - 100) > 0.001m)
            sorunlar.Add(("uyari", $"Formül toplamı %{CY.Veri.Tr.SayiKisa(formulToplami, 4)} (tam %100 olmalı)."));

        // 3) Etiket beyanı: miktarca azalan sırada; yalnız parfümden gelen, alerjen olmayan maddeler tek
        //    parfüm kalemi olarak, renklendiriciler en sonda.
        var azalan = maddeler.OrderByDescending(m => m.C).ToList();
        var beyan = new List<(string etiket, decimal c)>();
        var renkListesi = new List<string>();
        decimal parfumBir = 0;
        foreach (var mad in azalan)
        {
            if (mad.C <= 0) continue;
            // Substances coming only from fragrance and not declared as allergens are summed into
            // one fragrance entry instead of being named.
            if (mad.DigerC <= 0 && !mad.Alerjen) { parfumBir += mad.C; continue; }
            var etiket = mad.Inci + (mad.Nano ? " (nano)" : "");
            // Colorants go to a separate list that is appended after all other entries, keeping
            // their descending order.
            if (mad.Renk) renkListesi.Add(etiket);
            else beyan.Add((etiket, mad.C));
        }
        if (parfumBir > 0) beyan.Add((agizUrunu ? "Aroma" : "Parfum", parfumBir));
        // Sorting again places the summed fragrance entry at its position by quantity.
        beyan = beyan.OrderByDescending(x => x.c).ToList();

        // The starting status is "uygun" when substances were found, "uyari" when lines exist but
        // none could be resolved, and "kontrol_edilmedi" for an empty formula; each issue's status
        // is then applied to it.
        var sonuc = azalan.Count > 0 ? "uygun" : satirlar.Count > 0 ? "uyari" : "kontrol_edilmedi";
        foreach (var (durum, _) in sorunlar) DurumKotu(ref sonuc, durum);
        return new MevzuatSonucu
        {
            Maddeler = azalan, Sorunlar = sorunlar, Sonuc = sonuc,
            InciListesi = string.Join(", ", beyan.Select(x => x.etiket).Concat(renkListesi)),
            EtiketUyarilari = etiketUyarilari, Alerjenler = alerjenler, Mos = mosListesi,
            EnDusukMos = enDusukMos, Toplam = Yuvarla(formulToplami, 4), Baglam = baglam, Sccs = sccs,
        };
    }

    /// <summary>Maddelerin INCI anahtarına göre üründeki yüzdeleri.</summary>
    public static Dictionary<string, decimal> InciHarita(MevzuatSonucu m)
        => m.Maddeler.ToDictionary(x => x.Anahtar, x => x.C, StringComparer.Ordinal);

    /// <summary>
    /// Reports a change when either map has a key the other lacks, or when any percentage differs
    /// by more than 0.1 points.
    /// </summary>
    public static bool InciDegisti(IReadOnlyDictionary<string, decimal> eski, IReadOnlyDictionary<string, decimal> yeni)
    {
        if (eski.Keys.Any(k => !yeni.ContainsKey(k)) || yeni.Keys.Any(k => !eski.ContainsKey(k))) return true;
        return yeni.Any(kv => Math.Abs(kv.Value - (eski.TryGetValue(kv.Key, out var e) ? e : 0)) > 0.1m);
    }

    public static MevzuatSonucu FormulMevzuat(CY.Veri.Uygulama app, CY.Veri.Kayit formul)
    {
        // Without urun_id the review runs with a null product, so BaglamAl's default context
        // applies and no MoS is computed.
        var urun = formul.Bos("urun_id") ? null : Satir(app, "urun", formul["urun_id"]);
        return Mevzuat(app, FormulSatirlari(app, formul.Id), urun);
    }

    /// <summary>1 kg formülün TL cinsinden hammadde maliyeti (q.s. çözümlenir).</summary>
    public static decimal FormulKgMaliyet(CY.Veri.Uygulama app, long formulId)
    {
        // Lines come from FormulSatirlari, so if q.s. resolution fails the stored percentages are
        // used as they are.
        decimal t = 0;
        foreach (var s in FormulSatirlari(app, formulId))
        {
            var m = Satir(app, "malzeme", s["malzeme_id"]);
            // Each line adds its fraction times the material's TL price from MalzemeTl: 30% of a
            // material priced 200 adds 60. Lines whose material is missing are skipped.
            if (m is not null) t += s.Ondalik("yuzde") / 100m * MalzemeTl(app, m);
        }
        return Yuvarla(t, 4);
    }

    /// <summary>
    /// Missing kod gives "FR" and missing versiyon gives 1, so a null formula yields "FR v1" and
    /// kod AB12 with versiyon 3 yields "AB12 v3".
    /// </summary>
    public static string FormulEtiketi(CY.Veri.Kayit? f)
        => $"{f?.MetinVeyaNull("kod") ?? "FR"} v{(f is null || f.Bos("versiyon") ? 1 : f.Tam("versiyon")).ToString(Inv)}";
}
