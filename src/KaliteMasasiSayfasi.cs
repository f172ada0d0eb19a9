/*
 * Builds a quality desk page with four tabs: lots in quarantine awaiting release, QC analyses with
 * a pending decision, upcoming stability check points, and per-product ÜBD / ÜTS readiness. Ciz
 * reads the "sek" parameter, computes one counter per tab for the stat cards, draws the tab strip
 * and hands a shared vertical panel to exactly one tab method, which appends its own cards. Every
 * tab method gets the same yenile callback, which calls Duyur for the lot, kalite_analiz and
 * sevkiyat tables and then redraws the page. The ÜTS tab also offers two Excel exports built by
 * UtsTaslagi and VermeListesi, and a bulk action that marks selected shipments.
 */
using System.Windows;
using System.Windows.Controls;
using CY.Arayuz;
using CY.Veri;

namespace Formuliz;

/// <summary>Kararları bekleyen iş: serbest bırakma, QC, stabilite, ÜBD / ÜTS hazırlık.</summary>
public static class KaliteMasasiSayfasi
{
    /// <summary>
    /// Used for every number-to-text conversion so counts and day figures are written without
    /// culture-specific formatting.
    /// </summary>
    static readonly System.Globalization.CultureInfo Inv = System.Globalization.CultureInfo.InvariantCulture;
    /// <summary>
    /// Tab keys and their labels; Ciz uses the keys both to validate the "sek" parameter and to
    /// pick the tab method, so a new tab needs an entry here and a case in the switch.
    /// </summary>
    static readonly (string Anahtar, string Ad)[] Sekmeler =
        [("serbest", "Serbest bırakma"), ("qc", "QC kararı bekleyen"), ("stabilite", "Stabilite takvimi"),
         ("uts", "ÜBD / ÜTS hazırlığı")];

    /// <summary>
    /// Entry point for the page; returns a SayfaIcerigi that wraps the panel filled by the chosen
    /// tab.
    /// </summary>
    public static object Ciz(Uygulama app, SayfaBaglami b)
    {
        string sek = Fz.Metin(b.Al("sek", "serbest"));
        // An unknown or tampered key falls back to the first tab, e.g. sek="abc" draws "serbest";
        // this also guarantees that the switch default only ever sees "uts".
        if (Sekmeler.All(x => x.Anahtar != sek))
        {
            sek = "serbest";
        }

        // Read once per draw and passed to the release and ÜTS tabs; it decides whether the
        // release button is shown at all.
        bool teknik = Fz.Yetkili(app, "teknik_sorumlu");
        string bugun = Tr.Bugun();
        // Shared refresh callback passed to every tab: it calls Duyur for the three tables the
        // page edits, then redraws through the page context.
        void yenile()
        {
            KayitIslemleri.Duyur("lot", 0);
            KayitIslemleri.Duyur("kalite_analiz", 0);
            KayitIslemleri.Duyur("sevkiyat", 0);
            b.Yenile();
        }
        // Switches tabs by clearing every other parameter first, so a tab change never carries
        // stale parameters into the next draw.
        void git(string s)
        {
            b.Parametreler.Clear();
            b.Parametreler["sek"] = s;
            b.Yenile();
        }

        // One counter per tab key, shown on the stat cards. The stability count looks only 14 days
        // ahead and counts distinct analyses, while the stability tab lists individual check
        // points up to 30 days ahead, so the two numbers can differ.
        var sayac = new Dictionary<string, long>
        {
            ["serbest"] = app.Say("lot", new Kosul { ["durum"] = "karantina" }),
            ["qc"] = app.Say("kalite_analiz", new Kosul { ["karar"] = "beklemede", ["analiz_turu !="] = "stabilite" }),
            ["stabilite"] = app.Db.DegerTam("SELECT COUNT(DISTINCT k.`kalite_analiz_id`) FROM `kalite_analiz_kalem` k JOIN `kalite_analiz` a ON a.`id` = k.`kalite_analiz_id` WHERE a.`analiz_turu` = 'stabilite' AND a.`karar` = 'beklemede' AND k.`uygun` = 'bekliyor' AND k.`planlanan_tarih` <= ?", Tr.TarihEkle(bugun, 14, "day")),
            ["uts"] = app.Say("urun", new Kosul { ["aktif"] = 1, ["uts_durum !="] = "bildirildi" }),
        };

        var govde = Ui.Dikey(16);
        // Four clickable stat cards, each opening its tab through git; the ÜTS card turns red only
        // when at least one active product is not yet notified.
        govde.Children.Add(Ui.DengeliIzgara(new UIElement[]
        {
            Ui.Istatistik("Karantinadaki lot", sayac["serbest"].ToString(Inv), "kilit", "sari", onTik: () => git("serbest")),
            Ui.Istatistik("QC kararı bekleyen", sayac["qc"].ToString(Inv), "laboratuvar", "mavi", onTik: () => git("qc")),
            Ui.Istatistik("14 gün içinde stabilite", sayac["stabilite"].ToString(Inv), "takvim", "mor", "çalışma", onTik: () => git("stabilite")),
            Ui.Istatistik("ÜTS'si eksik ürün", sayac["uts"].ToString(Inv), "kalkan", sayac["uts"] > 0 ? "kirmizi" : "yesil", "sevk kilitli", onTik: () => git("uts")),
        }, 4, 16, 220));
        // Tab strip built from Sekmeler; the tab whose key equals the validated sek is marked as
        // selected.
        govde.Children.Add(Ui.Segment(Sekmeler.Select(x => (x.Ad, x.Anahtar == sek, (Action)(() => git(x.Anahtar))))));

        switch (sek)
        {
            case "serbest": Serbest(app, govde, teknik, bugun, yenile); break;
            case "qc": Qc(app, govde, bugun, yenile); break;
            case "stabilite": Stabilite(app, govde, bugun, yenile); break;
            // Reached only for "uts", because sek was normalised to one of the four known keys
            // above.
            default: Uts(app, govde, teknik, bugun, yenile); break;
        }

        return new SayfaIcerigi(govde) { AltBaslik = "Lot serbest bırakma, stabilite ve ÜBD / ÜTS uyumu" };
    }

    /// <summary>
    /// Release queue: lists up to 100 quarantined lots, oldest receipt first, with their missing
    /// preconditions and, where allowed, a release button.
    /// </summary>
    static void Serbest(Uygulama app, Panel govde, bool teknik, string bugun, Action yenile)
    {
        var lotlar = app.Listele("lot", new Kosul { ["durum"] = "karantina" }, "kabul_tarihi ASC", 100);
        var satirlar = new List<object[]>();
        foreach (var l in lotlar)
        {
            // An empty list means every release precondition is met; its entries are shown as
            // bullet lines in the "Eksikler" column.
            var eksikler = Fz.SerbestBirakmaEksikleri(app, l);
            // Takes the most recent non-stability analysis for the lot (highest id) to show its
            // number and decision.
            var analiz = app.Db.Satir("SELECT * FROM `kalite_analiz` WHERE `lot_id` = ? AND `analiz_turu` <> 'stabilite' ORDER BY `id` DESC LIMIT 1", l.Id);
            object eylem = null;
            // The button needs both an empty shortfall list and the teknik flag; when only the
            // shortfalls are clear, a badge saying technical approval is needed is shown instead,
            // and when shortfalls remain the action cell stays null.
            if (eksikler.Count == 0 && teknik)
            {
                // The click handler checks the permission again at click time, so the release does
                // not rely only on the flag read when the page was drawn; the lot is saved as
                // "onayli" and the page is refreshed only when Dene returns true.
                eylem = Ui.Buton("Serbest bırak", "basari", "onay",
                    () => { if (FzArayuz.Dene(app, () => { if (!Fz.Yetkili(app, "teknik_sorumlu")) { throw new Hata("Lotu yalnızca teknik sorumlu serbest bırakır."); } app.Kaydet("lot", new Kayit { ["durum"] = "onayli" }, l.Id); })) { app.Bildir("basari", app.GorunumAdi("lot", l.Id) + " serbest bırakıldı."); yenile(); } });
            }
            else if (eksikler.Count == 0)
            {
                eylem = Ui.Rozet("Teknik sorumlu onayı", "mavi");
            }

            // Row cells must stay in the same order as the eight columns declared below; raw and
            // packaging lots show their material name, every other lot type shows its product
            // name.
            satirlar.Add(
            [
                FzArayuz.Bag(l.Metin("lot_no"), "lot", l.Id),
                Ui.SecimRozeti(app, "lot", "lot_turu", l["lot_turu"]),
                l.Metin("lot_turu") is "hammadde" or "ambalaj" ? app.GorunumAdi("malzeme", l.Tam("malzeme_id")) : app.GorunumAdi("urun", l.Tam("urun_id")),
                Ui.IkiSatir(Tr.TarihBicim(l["kabul_tarihi"]), Tr.GunFarki(l["kabul_tarihi"], bugun).ToString(Inv) + " gündür"),
                Tr.SayiKisa(l["kalan_miktar"], 3) + " " + l.Metin("birim"),
                analiz == null ? FzArayuz.HataYazi("yok") : Ui.Yatay(6, Ui.Baglanti(analiz.Metin("no"), () => { if (Gezgin.Duzenle("kalite_analiz", analiz.Id)) { yenile(); } }), Ui.SecimRozeti(app, "kalite_analiz", "karar", analiz["karar"])),
                eksikler.Count == 0 ? Ui.Rozet("Ön şartlar tamam", "yesil") : Ui.Dikey(2, eksikler.Select(x => Ui.Yazi("• " + x, false, 12)).ToArray()),
                eylem,
            ]);
        }

        // The last column has no header because it holds the action button or badge; the table is
        // wrapped for a 1100-unit width.
        govde.Children.Add(Ui.Kart(Ui.GenisTablo(Ui.Tablo(
        [
            new TabloSutunu("Lot", false, "Auto", 0, false), new TabloSutunu("Tür"), new TabloSutunu("Malzeme / ürün", false, "1.6*", 160, true),
            new TabloSutunu("Kabul"), new TabloSutunu("Miktar", true), new TabloSutunu("QC"), new TabloSutunu("Eksikler", false, "2*", 220), new TabloSutunu(),
        ], satirlar, bos: "Karantinada lot yok."), 1100), "Serbest bırakma kuyruğu"));

        // The witness sample minimum in the hint text comes from the sector setting "sahit_adet",
        // defaulting to 2.
        govde.Children.Add(Ui.Ipucu("Ön şartlar: QC kararı \"Uygun\" ya da \"Şartlı\"; hammadde / ambalajda zorunluysa tedarikçi CoA; geçerlilik tarihi geçmemiş; mamulde ℮ kontrolü uygun, bulk parti onaylı ve en az " + app.SektorAyarTam("sahit_adet", 2).ToString(Inv) + " şahit numune."));
    }

    /// <summary>
    /// Lists up to 100 pending non-stability analyses, oldest sample first, and counts the
    /// parameters that still have no result.
    /// </summary>
    static void Qc(Uygulama app, Panel govde, string bugun, Action yenile)
    {
        // The subject column prefers the lot, falls back to the product and shows a dash when
        // neither id is set.
        var satirlar = app.Listele("kalite_analiz", new Kosul { ["karar"] = "beklemede", ["analiz_turu !="] = "stabilite" }, "numune_tarihi ASC", 100).Select(a =>
        {
            var kalemler = app.Kalemler("kalite_analiz", a.Id);
            // A line counts as open while its "uygun" value is "bekliyor"; e.g. 3 open out of 8
            // lines shows "3 / 8".
            int bekleyen = kalemler.Count(k => k.Metin("uygun") == "bekliyor");
            return new object[]
            {
                FzArayuz.Bag(a.Metin("no"), "kalite_analiz", a.Id),
                Ui.SecimRozeti(app, "kalite_analiz", "analiz_turu", a["analiz_turu"]),
                !a.Bos("lot_id") ? app.GorunumAdi("lot", a.Tam("lot_id")) : !a.Bos("urun_id") ? app.GorunumAdi("urun", a.Tam("urun_id")) : "—",
                Tr.TarihBicim(a["numune_tarihi"]),
                Tr.GunFarki(a["numune_tarihi"], bugun).ToString(Inv),
                bekleyen.ToString(Inv) + " / " + kalemler.Count.ToString(Inv),
                a.Tam("oos_var") == 1 ? Ui.Rozet("OOS", "kirmizi") : null,
                Ui.Buton("Sonuç gir", "ikincil", "duzenle", () => { if (Gezgin.Duzenle("kalite_analiz", a.Id)) { yenile(); } }),
            };
        }).ToList();
        govde.Children.Add(Ui.Kart(Ui.GenisTablo(Ui.Tablo(
        [
            new TabloSutunu("Analiz", false, "Auto", 0, false), new TabloSutunu("Tür"), new TabloSutunu("Lot / ürün", false, "2*", 180), new TabloSutunu("Numune"),
            new TabloSutunu("Bekleyen gün", true), new TabloSutunu("Sonuçsuz parametre", true), new TabloSutunu(), new TabloSutunu(),
        ], satirlar, bos: "Kararı bekleyen analiz yok."), 950), "QC kararı bekleyen analizler"));
    }

    /// <summary>
    /// Lists pending stability check points planned up to 30 days ahead, including overdue ones,
    /// grouped so each time point appears as one row.
    /// </summary>
    static void Stabilite(Uygulama app, Panel govde, string bugun, Action yenile)
    {
        string ufuk = Tr.TarihEkle(bugun, 30, "day");
        var noktalar = new List<(Kayit Kalem, List<string> Parametreler)>();
        // Maps a grouping key to its index in noktalar, so rows keep the date order returned by
        // the query while duplicates are merged.
        var noktaSirasi = new Dictionary<string, int>(StringComparer.Ordinal);
        foreach (var k in app.Db.Satirlar("SELECT k.*, a.`no`, a.`formul_id`, a.`urun_id` FROM `kalite_analiz_kalem` k JOIN `kalite_analiz` a ON a.`id` = k.`kalite_analiz_id` WHERE a.`analiz_turu` = 'stabilite' AND a.`karar` = 'beklemede' AND k.`uygun` = 'bekliyor' AND k.`planlanan_tarih` <= ? ORDER BY k.`planlanan_tarih`, k.`id`", ufuk))
        {
            // A check point is one analysis, one planned date and one storage condition; e.g. pH
            // and viscosity lines of the same analysis on the same date and condition become a
            // single row listing "pH, viskozite".
            string anahtar = k.Metin("kalite_analiz_id") + "|" + k.Metin("planlanan_tarih") + "|" + k.Metin("kosul");
            if (!noktaSirasi.TryGetValue(anahtar, out int i))
            {
                // The chained assignment records the new index and also sets i for the Add below;
                // the first line seen supplies the row's analysis, date and condition details.
                noktaSirasi[anahtar] = i = noktalar.Count;
                noktalar.Add((k, new List<string>()));
            }

            noktalar[i].Parametreler.Add(k.Metin("parametre"));
        }

        var satirlar = noktalar.Select(x =>
        {
            var k = x.Kalem;
            // Days from today to the planned date: 0 shows "bugün", a positive value such as 5
            // shows "5 gün", and a negative value such as -3 shows as the error text "3 gün
            // gecikti".
            int kalan = Tr.GunFarki(bugun, k["planlanan_tarih"]);
            // The formula label is shown only when the analysis has a formula; the product name is
            // added only when urun_id is set.
            var f = Fz.Satir(app, "formul", k["formul_id"]);
            // Captured as a plain value so the link handler opens the right analysis for each row.
            long analizId = k.Tam("kalite_analiz_id");
            return new object[]
            {
                Tr.TarihBicim(k["planlanan_tarih"]),
                kalan >= 0 ? (kalan == 0 ? "bugün" : kalan.ToString(Inv) + " gün") : FzArayuz.HataYazi((-kalan).ToString(Inv) + " gün gecikti"),
                Ui.Baglanti(k.Metin("no"), () => { if (Gezgin.Duzenle("kalite_analiz", analizId)) { yenile(); } }),
                (f != null ? Fz.FormulEtiketi(f) + " · " : string.Empty) + (!k.Bos("urun_id") ? app.GorunumAdi("urun", k.Tam("urun_id")) : string.Empty),
                Fz.KosulAdi(k.Metin("kosul")),
                k.Tam("kontrol_ay").ToString(Inv) + ". ay",
                string.Join(", ", x.Parametreler),
            };
        }).ToList();
        govde.Children.Add(Ui.Kart(Ui.GenisTablo(Ui.Tablo(
        [
            new TabloSutunu("Planlanan", false, "Auto", 0, false), new TabloSutunu("Kalan"), new TabloSutunu("Çalışma"), new TabloSutunu("Formül / ürün", false, "2*", 200),
            new TabloSutunu("Koşul"), new TabloSutunu("Nokta"), new TabloSutunu("Parametreler", false, "2*", 200, true),
        ], satirlar, bos: "30 gün içinde stabilite kontrol noktası yok."), 1000), "Stabilite kontrol noktaları (30 gün)"));
        // Both deviation limits come from sector settings, with defaults 0.5 pH units and 20
        // percent viscosity.
        govde.Children.Add(Ui.Ipucu("pH " + Tr.SayiKisa(app.SektorAyar("stabilite_ph_sapma", 0.5m), 2) + " birimden, viskozite %" + Tr.SayiKisa(app.SektorAyar("stabilite_visk_sapma_yuzde", 20), 4) + "'den fazla 0. aydan saparsa sonuç kendiliğinden \"uygun değil\" olur. 40 °C 3. ay noktaları uygunsa ÜBD stabilite belgesi taslak olarak işaretlenir."));
    }

    /// <summary>
    /// Shows ÜBD / ÜTS readiness for each active product in name order, then shipped deliveries
    /// still waiting for their ÜTS notification, with a bulk mark action.
    /// </summary>
    static void Uts(Uygulama app, Panel govde, bool teknik, string bugun, Action yenile)
    {
        var satirlar = new List<object[]>();
        foreach (var u in app.Listele("urun", new Kosul { ["aktif"] = 1 }, "ad ASC"))
        {
            // Uses the newest product file that is not archived; a product with no such file gets
            // an "ÜBD aç" button instead of a progress link.
            var dosya = app.Db.Satir("SELECT * FROM `urun_dosyasi` WHERE `urun_id` = ? AND `durum` <> 'arsiv' ORDER BY `id` DESC LIMIT 1", u.Id);
            int eksik = 0;
            if (dosya != null)
            {
                foreach (var k in app.Kalemler("urun_dosyasi", dosya.Id))
                {
                    // A mandatory item counts as missing when its status is not "tamam" or when
                    // its validity date is set and earlier than today. The ordinal string
                    // comparison orders dates correctly only while both values share a year-first
                    // format.
                    if (k.Tam("zorunlu") == 1 && (k.Metin("durum") != "tamam" || (!k.Bos("gecerlilik_tarihi") && string.CompareOrdinal(k.Metin("gecerlilik_tarihi"), bugun) < 0)))
                    {
                        eksik++;
                    }
                }
            }

            var formul = Fz.Satir(app, "formul", u["aktif_formul_id"]);
            // Any ÜTS status other than "bildirildi" marks the product's shipments as locked in
            // the last column.
            bool gonderilmedi = u.Metin("uts_durum") != "bildirildi";
            // Copied into a local so the "ÜBD aç" handler creates the file for this row's product.
            long urunId = u.Id;
            satirlar.Add(
            [
                FzArayuz.Bag(u.Metin("ad"), "urun", u.Id),
                u.Metin("marka"),
                formul == null ? FzArayuz.HataYazi("yok") : Fz.FormulEtiketi(formul),
                dosya == null ? Ui.Buton("ÜBD aç", "hayalet", "ekle", () => { if (Gezgin.YeniKayit("urun_dosyasi", new { urun_id = urunId }) != null) { yenile(); } })
                              : Ui.Yatay(6, FzArayuz.Bag("%" + Tr.SayiKisa(dosya["tamamlanma_yuzde"], 1), "urun_dosyasi", dosya.Id), Ui.SecimRozeti(app, "urun_dosyasi", "durum", dosya["durum"])),
                eksik.ToString(Inv),
                Ui.Dikey(2, Ui.SecimRozeti(app, "urun", "uts_durum", u["uts_durum"]), u.Bos("uts_urun_no") ? null : Ui.Yazi(u.Metin("uts_urun_no"), true, 11.5)),
                gonderilmedi ? Ui.Rozet("Sevk kilitli", "kirmizi") : Ui.Rozet("Sevk edilebilir", "yesil"),
            ]);
        }

        // The card's header button exports the ÜTS product draft for all active products,
        // independent of what the table shows.
        govde.Children.Add(Ui.Kart(Ui.GenisTablo(Ui.Tablo(
        [
            new TabloSutunu("Ürün", false, "2*", 220), new TabloSutunu("Marka"), new TabloSutunu("Aktif formül"), new TabloSutunu("ÜBD"),
            new TabloSutunu("Eksik belge", true), new TabloSutunu("ÜTS"), new TabloSutunu("Sevk"),
        ], satirlar, bos: "Kayıt bulunamadı."), 1000), "Ürün bazında ÜBD / ÜTS hazırlığı", Ui.Buton("ÜTS ürün taslağı (Excel)", "hayalet", "indir", () => UtsTaslagi(app))));

        // Only shipments already dispatched whose ÜTS notification is still pending, up to 100 and
        // oldest first.
        var bekleyenSevkiyatlar = app.Listele("sevkiyat", new Kosul { ["durum"] = "sevk_edildi", ["uts_verme_durumu"] = "bekliyor" }, "sevk_tarihi ASC", 100);
        var secimler = new List<CheckBox>();
        var sevkSatirlar = bekleyenSevkiyatlar.Select(s =>
        {
            // The shipment id is stored in Tag so the bulk action can read it back; every checkbox
            // is also collected in secimler.
            var cb = new CheckBox { IsChecked = false, VerticalAlignment = VerticalAlignment.Center, Tag = s.Id, ToolTip = "Seç" };
            secimler.Add(cb);
            // Line items are joined into one text, e.g. two products become "A × 10, B × 5".
            string kalemler = string.Join(", ", app.Kalemler("sevkiyat", s.Id).Select(k => app.GorunumAdi("urun", k.Tam("urun_id")) + " × " + k.Tam("adet").ToString(Inv)));
            return new object[] { cb, FzArayuz.Bag(s.Metin("no"), "sevkiyat", s.Id), Tr.TarihBicim(s["sevk_tarihi"]), app.GorunumAdi("cari", s.Tam("cari_id")), kalemler, Tr.GunFarki(s["sevk_tarihi"], bugun).ToString(Inv) };
        }).ToList();

        var altSatir = Ui.Dikey(10,
            Ui.GenisTablo(Ui.Tablo(
            [
                new TabloSutunu(string.Empty, false, "34"), new TabloSutunu("İrsaliye"), new TabloSutunu("Sevk"), new TabloSutunu("Alıcı", false, "1.6*", 170),
                new TabloSutunu("Kalemler", false, "2*", 200, true), new TabloSutunu("Bekleyen gün", true),
            ], sevkSatirlar, bos: "ÜTS verme bildirimi bekleyen sevkiyat yok."), 900));
        // The bulk button is added only when at least one pending shipment is listed.
        if (sevkSatirlar.Count > 0)
        {
            altSatir.Children.Add(Ui.Buton("Seçilenleri \"ÜTS'ye bildirildi\" olarak işaretle", "ikincil", "onay", () =>
            {
                // The cast works because every Tag holds the long id set when the checkbox was
                // created.
                var idler = secimler.Where(c => c.IsChecked == true).Select(c => (long)c.Tag).ToList();
                // With nothing ticked the user gets a warning and no save is attempted.
                if (idler.Count == 0)
                {
                    app.Bildir("uyari", "İşaretlemek için en az bir sevkiyat seçin.");
                    return;
                }

                if (FzArayuz.Dene(app, () =>
                {
                    // Allowed when the user has write permission on sevkiyat or the teknik flag
                    // read at draw time is true.
                    if (!app.Kimlik.Izin("sevkiyat", "yaz") && !teknik)
                    {
                        throw new Hata("Sevkiyat kaydında değişiklik yetkiniz yok.");
                    }

                    // Every selected shipment is updated inside a single app.Db.Islem call; the
                    // success message and refresh follow only when Dene returns true.
                    app.Db.Islem(() => { foreach (long sid in idler) { app.Kaydet("sevkiyat", new Kayit { ["uts_verme_durumu"] = "bildirildi" }, sid); } });
                }))
                {
                    app.Bildir("basari", idler.Count.ToString(Inv) + " sevkiyatın ÜTS verme bildirimi yapıldı olarak işaretlendi.");
                    yenile();
                }
            }));
        }

        // The export button is shown only when pending shipments exist.
        govde.Children.Add(Ui.Kart(altSatir, "ÜTS verme bildirimi bekleyen sevkiyatlar", bekleyenSevkiyatlar.Count > 0 ? Ui.Buton("Verme listesi (Excel)", "hayalet", "indir", () => VermeListesi(app)) : null));
        govde.Children.Add(Ui.Ipucu("ÜTS'ye doğrudan bağlantı yoktur: liste ve dosya, ÜTS ekranına giriş / toplu yükleme için hazırlanır. Bildirim ÜTS'de yapıldıktan sonra burada işaretlenir."));
    }

    /// <summary>
    /// Exports every active product, one row per product, whose 17 cells follow the order of
    /// sutunlar.
    /// </summary>
    static void UtsTaslagi(Uygulama app)
    {
        string[] sutunlar = ["Ürün adı", "Marka", "Kategori", "Kullanım tipi", "Hedef kullanıcı", "Nominal miktar", "Birim", "GTIN", "Sorumlu kişi", "Sorumlu kişi ÜTS no", "Etiket sorumlu kişi adresi", "INCI listesi", "Etiket uyarıları", "Aktif formül", "ÜBD tamamlanma %", "ÜTS durumu", "ÜTS ürün no"];
        var satirlar = new List<IReadOnlyList<object>>();
        foreach (var u in app.Listele("urun", new Kosul { ["aktif"] = 1 }, "ad ASC"))
        {
            // When the product has no responsible-person record, the name falls back to the
            // "firma_adi" setting and the two other responsible-person cells stay empty.
            var cari = Fz.Satir(app, "cari", u["sorumlu_kisi_id"]);
            var f = Fz.Satir(app, "formul", u["aktif_formul_id"]);
            satirlar.Add(
            [
                u.Metin("ad"), u.Metin("marka"), Fz.SecimAdi(app, "urun", "kategori", u["kategori"]), Fz.SecimAdi(app, "urun", "kullanim_tipi", u["kullanim_tipi"]),
                Fz.SecimAdi(app, "urun", "hedef_kullanici", u["hedef_kullanici"]), Tr.SayiKisa(u["nominal_miktar"], 2), u.Metin("nominal_birim"), u.Metin("gtin"),
                cari?.Metin("unvan") ?? app.Ayar("firma_adi", string.Empty), cari?.Metin("uts_firma_no") ?? string.Empty, cari?.Metin("sorumlu_kisi_etiket_adresi") ?? string.Empty,
                u.Metin("inci_listesi"), u.Metin("etiket_uyarilari"),
                f != null ? Fz.FormulEtiketi(f) : string.Empty, Tr.SayiKisa(u["ubd_tamamlanma"], 1), Fz.SecimAdi(app, "urun", "uts_durum", u["uts_durum"]), u.Metin("uts_urun_no"),
            ]);
        }

        // The file name ends with today's date string, so each day's export gets its own name.
        DisaAktar.Tablo(app, "uts-urun-taslagi-" + Tr.Bugun(), "ÜTS ürün taslağı", sutunlar, satirlar);
    }

    /// <summary>
    /// Exports the pending ÜTS notifications as one row per shipment line item, so a shipment with
    /// three items yields three rows.
    /// </summary>
    static void VermeListesi(Uygulama app)
    {
        string[] sutunlar = ["İrsaliye no", "e-İrsaliye no", "Sevk tarihi", "Alıcı", "Alıcı VKN/TCKN", "Ürün", "GTIN", "ÜTS ürün no", "Lot / parti", "SKT", "Adet"];
        var satirlar = new List<IReadOnlyList<object>>();
        // Uses the same filter as the on-screen list but with no 100-row limit, so the file can
        // hold more shipments than the table shows.
        foreach (var s in app.Listele("sevkiyat", new Kosul { ["durum"] = "sevk_edildi", ["uts_verme_durumu"] = "bekliyor" }, "sevk_tarihi ASC"))
        {
            var cari = Fz.Satir(app, "cari", s["cari_id"]);
            foreach (var k in app.Kalemler("sevkiyat", s.Id))
            {
                var u = Fz.Satir(app, "urun", k["urun_id"]);
                var l = Fz.Satir(app, "lot", k["lot_id"]);
                // Missing customer, product or lot records leave their cells empty instead of
                // stopping the export; the quantity is written as a number.
                satirlar.Add([s.Metin("no"), s.Metin("e_irsaliye_no"), Tr.TarihBicim(s["sevk_tarihi"]), cari?.Metin("unvan") ?? string.Empty, cari?.Metin("vkn_tckn") ?? string.Empty,
                    u?.Metin("ad") ?? string.Empty, u?.Metin("gtin") ?? string.Empty, u?.Metin("uts_urun_no") ?? string.Empty, l?.Metin("lot_no") ?? string.Empty, Tr.TarihBicim(l?["skt"]), k.Tam("adet")]);
            }
        }

        DisaAktar.Tablo(app, "uts-verme-bildirimi-" + Tr.Bugun(), "ÜTS verme bildirimi", sutunlar, satirlar);
    }
}
