/*
 * Builds the formula desk page. It works out which formula to show from the page parameters, and
 * when there is none it shows a picker and a list of in-progress formulas. For a chosen formula it
 * runs the regulatory evaluation once with Fz.Mevzuat. That one result then feeds the summary, the
 * INCI breakdown, the label text, the MoS table, the version comparison and the Excel export.
 * Every navigation goes through the local Git helper, which rewrites the f, k and parti parameters
 * and calls b.Yenile, so each change, including batch scaling and picking a version, redraws the
 * whole page. Write actions go through Uygula, which checks permission, runs the operation,
 * announces the change and reopens the resulting formula.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using CY.Arayuz;
using CY.Veri;

namespace Formuliz;

/// <summary>Formüller: seçim, mevzuat uyarıları, INCI açılımı, parti ölçekleme, versiyon karşılaştırma.</summary>
public static class FormulMasasiSayfasi
{
    /// <summary>
    /// Ids and batch sizes are written into page parameters with the invariant culture so they
    /// parse back the same way whatever the user's locale is.
    /// </summary>
    static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

    /// <summary>
    /// Any value that Cevir does not report as numeric becomes 0, so a missing or malformed
    /// parameter behaves like "not given"; 0 means "no record" throughout this page.
    /// </summary>
    static long Sayi(string s) => Cevir.SayisalMi(Fz.Metin(s)) ? Cevir.Tam(Fz.Metin(s)) : 0;

    public static object Ciz(Uygulama app, SayfaBaglami b)
    {
        string v = Fz.Metin(b.Al("v"));
        long id = Sayi(b.Al("id"));

        // "v=formul" doğrudan formülü, "v=urun" ürünün aktif (yoksa en son) formülünü açar.
        long f = Sayi(b.Al("f"));
        // An explicit f parameter always wins; only when it is 0 do v and id decide. For example,
        // f=0, v=urun, id=7 opens product 7's aktif_formul_id.
        if (f == 0 && v == "formul") f = id;
        else if (f == 0 && v == "urun" && id != 0)
        {
            f = Fz.Satir(app, "urun", id)?.Tam("aktif_formul_id") ?? 0L;
            // When the product has no active formula, the query picks its newest formula that is
            // not cancelled or archived, highest versiyon first and then highest id.
            if (f == 0) f = app.Db.DegerTam("SELECT `id` FROM `formul` WHERE `urun_id` = ? AND `durum` NOT IN ('iptal','arsiv') ORDER BY `versiyon` DESC, `id` DESC LIMIT 1", id);
        }
        Kayit? formul = f != 0 ? Fz.Satir(app, "formul", f) : null;

        // The three permission flags are read once per render and captured by the closures below.
        // maliyet shows the cost columns and tile, teknik allows freezing, and yazabilir allows
        // edits.
        bool maliyet = Fz.MaliyetGorur(app);
        bool teknik = Fz.Yetkili(app, "teknik_sorumlu");
        bool yazabilir = app.Kimlik.Izin("formul", "yaz");

        // The parameters are cleared first, so v and id are dropped and the page is addressed by f
        // from then on. A parti or k that the caller does not pass is lost, which resets the batch
        // size and the comparison target.
        void Git(long formulId, long karsilastir = 0, string? parti = null)
        {
            b.Parametreler.Clear();
            if (formulId != 0) b.Parametreler["f"] = formulId.ToString(Inv);
            if (karsilastir != 0) b.Parametreler["k"] = karsilastir.ToString(Inv);
            if (!string.IsNullOrEmpty(parti)) b.Parametreler["parti"] = parti;
            b.Yenile();
        }

        // The picker lists up to 300 formulas that are not cancelled, ordered by code and then
        // newest version first, with the current formula preselected.
        SecimAlani secim = Ui.Secim(null, app.Listele("formul", new() { ["durum !="] = "iptal" }, "kod ASC, versiyon DESC", 300).Select(g => new SecimOgesi(g.Id.ToString(Inv), Fz.FormulEtiketi(g) + " · " + g.Metin("ad") + " (" + Fz.SecimAdi(app, "formul", "durum", g["durum"]) + ")")).ToList(), formul?.Id.ToString(Inv), "Formül seçin…", false);
        secim.Width = 460;
        Button ac = Ui.Buton("Aç", ikon: "laboratuvar", onTik: () => Git(Cevir.Tam(secim.SeciliDeger)));
        Border arama = Ui.Kart(Ui.Yatay(8, secim, ac));

        // Empty state: no formula was resolved, so the page shows the picker, a short working list
        // and an optional "new formula" action.
        if (formul == null)
        {
            // Up to 40 formulas in working or frozen states, most recently updated first; clicking
            // a row or its label link opens that formula.
            List<Kayit> calisilan = app.Listele("formul", new() { ["durum"] = new[] { "taslak", "numune", "musteri_onayli", "dondurulmus" } }, "guncelleme DESC", 40);
            TabloGorunumu tablo = Ui.Tablo(new[] { new TabloSutunu("Formül"), new TabloSutunu("Ad", false, "2*"), new TabloSutunu("Ürün", false, "2*"), new TabloSutunu("Durum"), new TabloSutunu("Mevzuat"), new TabloSutunu("Toplam %", true) },
                calisilan.Select(x => new object?[] { Ui.Baglanti(Fz.FormulEtiketi(x), () => Git(x.Id)), x.Metin("ad"), x.Bos("urun_id") ? "—" : app.GorunumAdi("urun", x.Tam("urun_id")), Ui.SecimRozeti(app, "formul", "durum", x["durum"]), Ui.SecimRozeti(app, "formul", "mevzuat_sonucu", x["mevzuat_sonucu"]), Tr.SayiKisa(x["toplam_yuzde"], 4) }).ToList(),
                onTik: i => Git(calisilan[i].Id), bos: "Henüz formül yok.");
            SayfaIcerigi bos = new(Ui.Dikey(16, arama, Ui.Kart(tablo, baslik: "Çalışılan formüller")));
            // The new formula is opened only when YeniKayit returns an id; a null result leaves
            // the page as it is.
            if (yazabilir) bos.Aksiyonlar.Add(Ui.Buton("Yeni formül", "ana", ikon: "ekle", onTik: () => { long? y = Gezgin.YeniKayit("formul"); if (y is { } yeni) Git(yeni); }));
            return bos;
        }

        Kayit? urun = formul.Bos("urun_id") ? null : Fz.Satir(app, "urun", formul["urun_id"]);
        List<Kayit> satirlar = Fz.FormulSatirlari(app, formul.Id);
        // The product may be null here. The product field below tells the user that an unlinked
        // formula is treated as leave-on.
        Fz.MevzuatSonucu m = Fz.Mevzuat(app, satirlar, urun);
        string etiketAdi = Fz.FormulEtiketi(formul);
        string durum = formul.Metin("durum");

        Yigin govde = Ui.Dikey(16, arama);

        // --- özet ---
        string sonucRenk = m.Sonuc switch { "uygun" => "yesil", "uyari" => "sari", "uygunsuz" => "kirmizi", _ => "gri" };
        // Summary tiles. The MoS tile turns red only when a lowest MoS exists and is below 100; a
        // null value compares false, so it shows a dash in turquoise.
        List<UIElement> ozet = new()
        {
            Ui.Istatistik("INCI sayısı", m.Maddeler.Count.ToString(Inv), "liste", "mavi"),
            Ui.Istatistik("Etiketlenecek alerjen", m.Alerjenler.Count.ToString(Inv), "uyari", m.Alerjenler.Count > 0 ? "sari" : "gri"),
            Ui.Istatistik("Bulgu", m.Sorunlar.Count.ToString(Inv), "kalkan", m.Sonuc == "uygunsuz" ? "kirmizi" : m.Sorunlar.Count > 0 ? "sari" : "yesil"),
            Ui.Istatistik("En düşük MoS", m.EnDusukMos is { } enDusuk ? Tr.SayiBicim(enDusuk, 0) : "—", "terazi", m.EnDusukMos < 100 ? "kirmizi" : "turkuaz", "Ön hesap"),
        };
        if (maliyet) ozet.Add(Ui.Istatistik("Kg maliyeti", Tr.ParaBicim(Fz.FormulKgMaliyet(app, formul.Id), "₺"), "para", "turuncu", "Güncel kurla"));
        // The grid column count follows the tile count: 5 when the cost tile was added, otherwise
        // 4.
        govde.Children.Add(Ui.Izgara(ozet, maliyet ? 5 : 4, 16, 170));

        // The total must be 100 within 0.001 percentage points: 99.9995 passes, while 99.998 is
        // shown as an error.
        bool toplamHatali = Math.Abs(m.Toplam - 100m) > 0.001m;
        TextBlock baslikYazi = Ui.ZenginYazi((etiketAdi, true), " · " + formul.Metin("ad") + (formul.Bos("numune_no") ? string.Empty : " (numune " + formul.Metin("numune_no") + ")"));
        UIElement urunYazi = urun == null ? Ui.Yazi("Bağlı ürün yok — durulanmayan kabul edildi", true) : Ui.Baglanti(urun.Metin("ad"), () => Gezgin.Ac("urun", urun.Id));
        // The MoS product type name is added only when the product's mos_urun_tipi is a key in
        // Fz.Sccs; other values add nothing.
        string baglam = Fz.BaglamMetni(m.Baglam) + (urun != null && !urun.Bos("mos_urun_tipi") && Fz.Sccs.TryGetValue(urun.Metin("mos_urun_tipi"), out var tip) ? " · MoS tipi: " + tip.Ad : string.Empty);
        UIElement tanim = FzArayuz.Tanim(2, new (string, object)[]
        {
            ("Formül", baslikYazi),
            ("Ürün", urunYazi),
            ("Durum", Ui.Yatay(6, Ui.SecimRozeti(app, "formul", "durum", formul["durum"]), Ui.Rozet("Mevzuat: " + Fz.SecimAdi(app, "formul", "mevzuat_sonucu", m.Sonuc), sonucRenk, true))),
            ("Kontrol bağlamı", baglam),
            ("Formül toplamı", toplamHatali ? FzArayuz.HataYazi("%" + Tr.SayiKisa(m.Toplam, 4)) : "%" + Tr.SayiKisa(m.Toplam, 4)),
            ("Challenge testi", !formul.Bos("su_iceriyor") ? "Gerekli (su içerir — ISO 11930)" : "Su içermiyor"),
        });
        Yigin ozetKart = Ui.Dikey(10, tanim);
        // Each finding becomes a banner: level "uygunsuz" is shown as an error, and any other
        // level as a warning.
        foreach ((string seviye, string mesaj) in m.Sorunlar) ozetKart.Children.Add(Ui.Uyari((seviye == "uygunsuz" ? "UYGUNSUZ — " : "Uyarı — ") + mesaj, seviye == "uygunsuz" ? "hata" : "uyari"));
        govde.Children.Add(Ui.Kart(ozetKart, "Formül ve mevzuat özeti"));

        // --- işlemler ---
        void Uygula(Func<long> islem, string basari)
        {
            // Permission is checked again when the action runs, not only when its button is built.
            if (!yazabilir) { app.Bildir("hata", "Formül üzerinde değişiklik yetkiniz yok."); return; }
            long hedef = 0;
            // If Dene reports failure, nothing is announced and the page is not redrawn. hedef
            // holds the operation's returned id, and 0 means stay on the current formula.
            if (!FzArayuz.Dene(app, () => hedef = islem())) return;
            app.Bildir("basari", basari);
            // Both formul and urun changes are announced, because label writing and freezing also
            // affect the product record.
            KayitIslemleri.Duyur("formul", 0);
            KayitIslemleri.Duyur("urun", 0);
            // Git is called without parti, so the batch scale goes back to its default after any
            // action.
            Git(hedef != 0 ? hedef : formul.Id);
        }

        List<UIElement> aksiyon = new();
        // Editing is not offered for frozen or archived formulas.
        if (yazabilir && durum != "dondurulmus" && durum != "arsiv")
            aksiyon.Add(Ui.Buton("Formülü düzenle", "ikincil", ikon: "duzenle", onTik: () => { if (Gezgin.Duzenle("formul", formul.Id)) Git(formul.Id); }));
        aksiyon.Add(Ui.Buton("INCI tablosu (Excel)", "hayalet", ikon: "indir", onTik: () => InciAktar(app, formul, m)));

        Yigin islemler = Ui.Dikey(12);
        if (yazabilir && durum != "iptal")
        {
            Yigin satir = Ui.Yatay(8, Ui.Buton("Yeni versiyon aç", "ikincil", ikon: "kopyala", onTik: () => Uygula(() => Fz.FormulYeniVersiyon(app, formul), "Yeni versiyon açıldı (taslak). Satırları düzenleyip kaydedin; mevzuat kontrolü her kayıtta çalışır.")));
            // Writing the label is offered only when the product has no active formula or its
            // active formula is this one.
            if (urun != null && (urun.Tam("aktif_formul_id") == 0 || urun.Tam("aktif_formul_id") == formul.Id))
                satir.Children.Add(Ui.Buton("INCI listesini ürün kartına yaz", "hayalet", ikon: "etiket", onTik: () => Uygula(() =>
                {
                    // Inside a database transaction, a false result from FormulEtiketYaz throws
                    // Hata, which Uygula's Dene handles. The lambda returns 0, so the current
                    // formula reopens.
                    app.Db.Islem(() =>
                    {
                        if (!Fz.FormulEtiketYaz(app, formul)) throw new Hata("Ürünün başka bir aktif (dondurulmuş) formülü var ya da formül bir ürüne bağlı değil.");
                    });
                    return 0;
                }, "Etiket INCI listesi ve uyarılar ürün kartına yazıldı.")));
            islemler.Children.Add(satir);
        }
        // The freeze section appears only for a technical lead with write permission whose formula
        // is in taslak, numune or musteri_onayli status.
        if (teknik && yazabilir && (durum == "taslak" || durum == "numune" || durum == "musteri_onayli"))
        {
            List<(UIElement, AlanGenisligi)> alanlar = new();
            MetinAlani? gerekce = null;
            SecimAlani? degisiklik = null;
            // The justification field appears only when the overall result is a warning.
            if (m.Sonuc == "uyari")
            {
                gerekce = Ui.UzunMetin("Uyarı kabul gerekçesi (zorunlu)", formul.Metin("uyari_kabul_gerekcesi"));
                alanlar.Add((gerekce, AlanGenisligi.Tam));
            }
            // The change-control picker appears only for formulas that derive from a previous
            // version, and it offers the 30 latest change-control records.
            if (!formul.Bos("onceki_versiyon_id"))
            {
                List<Kayit> kontroller = app.Listele("gmp_kayit", new() { ["tur"] = "degisiklik_kontrol" }, "tarih_saat DESC", 30);
                degisiklik = Ui.Secim("Değişiklik kontrol kaydı", kontroller.Select(g => new SecimOgesi(g.Id.ToString(Inv), g.Metin("no") + " · " + Tr.Kisalt(g.Metin("baslik"), 60))), formul.Bos("degisiklik_kaydi_id") ? null : formul.Metin("degisiklik_kaydi_id"), "Seçiniz…", false);
                alanlar.Add((degisiklik, AlanGenisligi.Yarim));
            }
            if (alanlar.Count > 0) islemler.Children.Add(Ui.Form(alanlar.ToArray()));
            bool uygunsuz = m.Sonuc == "uygunsuz";
            Button dondur = Ui.Buton("Formülü dondur (ticari üretime aç)", uygunsuz ? "tehlike" : "basari", ikon: "kilit", onTik: () =>
            {
                if (!teknik) { app.Bildir("hata", "Formülü yalnızca teknik sorumlu dondurabilir."); return; }
                // The field values are read at click time, before Uygula runs, so the save uses
                // what the user has typed.
                string gerekceMetni = Fz.Metin(gerekce?.Deger);
                long dkId = Cevir.Tam(degisiklik?.SeciliDeger);
                Uygula(() =>
                {
                    // An empty justification or an unselected change record keeps the stored value
                    // instead of blanking it.
                    app.Kaydet("formul", new Kayit { ["durum"] = "dondurulmus", ["uyari_kabul_gerekcesi"] = gerekceMetni.Length > 0 ? gerekceMetni : formul["uyari_kabul_gerekcesi"], ["degisiklik_kaydi_id"] = dkId != 0 ? dkId : formul["degisiklik_kaydi_id"] }, formul.Id);
                    return 0;
                }, etiketAdi + " donduruldu; ürünün aktif formülü, INCI listesi ve etiket uyarıları güncellendi.");
            });
            dondur.HorizontalAlignment = HorizontalAlignment.Left;
            // A nonconforming formula gets the danger style but a disabled button, so it cannot be
            // frozen from here.
            if (uygunsuz) { dondur.IsEnabled = false; dondur.ToolTip = "Uygunsuz formül dondurulamaz"; }
            islemler.Children.Add(dondur);
        }
        // The actions card is added only when at least one action block was built.
        if (islemler.Children.Count > 0) govde.Children.Add(Ui.Kart(islemler, "İşlemler"));

        // --- parti ölçekleme ---
        decimal? parti = Tr.SayiCoz(Fz.Metin(b.Al("parti")));
        // The batch size is the parti parameter when it is positive, else standart_parti_kg when
        // that is positive, else 100. For example, with no parti and a standard of 250 kg, a 12.5%
        // line needs 31.25 kg.
        decimal olcek = parti is > 0m ? parti.Value : (formul.Ondalik("standart_parti_kg") > 0m ? formul.Ondalik("standart_parti_kg") : 100);
        List<object[]> tabloSatirlari = new();
        decimal toplam = 0, toplamMaliyet = 0;
        foreach (Kayit s in satirlar)
        {
            Kayit? malzeme = Fz.Satir(app, "malzeme", s["malzeme_id"]);
            // q.s. lines are scaled from their stored percentage like every other line.
            decimal kg = olcek * s.Ondalik("yuzde") / 100m;
            toplam += kg;
            // A missing material is priced at 0, so it adds nothing to the cost total.
            decimal tl = malzeme != null ? Fz.MalzemeTl(app, malzeme) : 0;
            toplamMaliyet += kg * tl;
            UIElement malzemeHucre = Ui.Yazi("—", true);
            if (malzeme != null)
            {
                Button bag = FzArayuz.Bag(malzeme.Metin("kod") + " " + malzeme.Metin("ad"), "malzeme", malzeme.Id);
                malzemeHucre = Fz.MalzemeKritik(app, malzeme) ? Ui.Yatay(6, bag, Ui.Rozet("Kritik", "turuncu", true)) : bag;
            }
            // The cell order must match the columns at 192; the two cost cells are added under the
            // same maliyet condition as the cost columns at 196.
            List<object> hucreler = new() { s.Metin("faz"), malzemeHucre, malzeme?.Metin("fonksiyon") ?? string.Empty, ((s.Metin("miktar_turu") == "qs") ? "q.s. " : string.Empty) + Tr.SayiKisa(s["yuzde"], 4), Tr.SayiBicim(kg, 3), s.Metin("ekleme_talimati") };
            if (maliyet)
            {
                hucreler.Add(Tr.ParaBicim(tl, "₺"));
                hucreler.Add(Tr.ParaBicim(kg * tl, "₺"));
            }
            tabloSatirlari.Add(hucreler.ToArray());
        }
        List<TabloSutunu> sutunlar = new() { new TabloSutunu("Faz"), new TabloSutunu("Malzeme", false, "2.4*", 220), new TabloSutunu("Fonksiyon", false, "1.2*", 100), new TabloSutunu("%", true), new TabloSutunu("Kg", true), new TabloSutunu("Not", false, "1.4*", 110, true) };
        // The footer's percent total comes from the evaluation (m.Toplam), and the kg total from
        // the loop above. The nulls keep each value under its column.
        List<object?> altSatir = new() { null, Ui.Kalin("Toplam"), null, Sag(Ui.Kalin(Tr.SayiKisa(m.Toplam, 4))), Sag(Ui.Kalin(Tr.SayiBicim(toplam, 3))), null };
        if (maliyet)
        {
            sutunlar.Add(new TabloSutunu("TL/kg", true));
            sutunlar.Add(new TabloSutunu("Tutar", true));
            altSatir.Add(null);
            altSatir.Add(Sag(Ui.Kalin(Tr.ParaBicim(toplamMaliyet, "₺"))));
        }

        // The box opens showing the scale that is currently applied.
        SayiAlani partiKutu = Ui.Sayi(null, olcek, 3, "kg", false);
        partiKutu.SabitBasamak = false; partiKutu.Width = 150;
        // Scaling keeps the current comparison target k. An empty or non-positive entry drops
        // parti, so the default scale applies.
        void Olcekle() => Git(formul.Id, Sayi(b.Al("k")), partiKutu.Deger is > 0m ? partiKutu.Deger.Value.ToString(Inv) : null);
        partiKutu.Kutu.KeyDown += (_, e) => { if (e.Key == Key.Enter) Olcekle(); };
        TextBlock etiket = Ui.Yazi("Parti", false, 13, true, false); etiket.VerticalAlignment = VerticalAlignment.Center;
        govde.Children.Add(Ui.Kart(Ui.Dikey(10, Ui.Yatay(8, etiket, partiKutu, Ui.Buton("Ölçekle", "hayalet", ikon: "hesap", onTik: Olcekle)),
            Ui.Tablo(sutunlar, tabloSatirlari, altSatir, null, "Kayıt bulunamadı.", true, null, true)), "Formül satırları ve " + Tr.SayiKisa(olcek, 3) + " kg parti ölçeği"));

        // --- INCI açılımı ---
        Dictionary<string, string> ekRenkleri = new() { ["ek2_yasakli"] = "kirmizi", ["ek3_kisitli"] = "turuncu", ["ek4_renklendirici"] = "pembe", ["ek5_koruyucu"] = "mavi", ["ek6_uv_filtre"] = "mor", ["alerjen_parfum"] = "sari", ["ic_politika"] = "gri" };
        // INCI rows follow the order of m.Maddeler; the card title says this is descending
        // concentration.
        List<object[]> inciSatir = m.Maddeler.Select(md =>
        {
            WrapPanel ek = new();
            // Each list membership becomes a badge coloured by its key, and unknown keys are grey.
            foreach ((string anahtar, string ekAdi) in md.Ek) { Border r = Ui.Rozet(ekAdi, ekRenkleri.TryGetValue(anahtar, out string? renk) ? renk : "gri", true); r.Margin = new Thickness(0, 1, 4, 1); ek.Children.Add(r); }
            if (md.Alerjen) ek.Children.Add(Ui.Rozet("Etikette beyan", "sari", true));
            string durumMetin = md.Durum switch { "uygun" => "Uygun", "uyari" => "Uyarı", "uygunsuz" => "Uygunsuz", _ => md.Durum };
            string durumRenk = md.Durum switch { "uygun" => "yesil", "uyari" => "sari", "uygunsuz" => "kirmizi", _ => "gri" };
            // The limit column shows the maximum when there is one, otherwise the threshold,
            // otherwise nothing.
            return new object[] { md.Inci + (md.Nano ? " (nano)" : string.Empty), md.Cas, Tr.SayiBicim(md.C, 4),
                string.Join(" + ", md.Kaynak), ek, Ui.Rozet(durumMetin, durumRenk, true),
                md.Max is { } max ? "%" + Tr.SayiKisa(max, 4) : (md.Esik is { } esik ? "eşik %" + Tr.SayiKisa(esik, 4) : string.Empty), string.Join("; ", md.Notlar) };
        }).ToList();
        govde.Children.Add(Ui.Kart(Ui.GenisTablo(Ui.Tablo(new[] { new TabloSutunu("INCI", false, "1.6*", 170), new TabloSutunu("CAS"), new TabloSutunu("Üründe %", true), new TabloSutunu("Kaynak malzeme", false, "1.6*", 150, true), new TabloSutunu("Listeler", false, "1.3*", 130), new TabloSutunu("Sonuç"), new TabloSutunu("Sınır"), new TabloSutunu("Not", false, "1.6*", 150, true) }, inciSatir, null, null, "Formülde satır yok.", true, null, false), 1100), "INCI açılımı (azalan konsantrasyon)"));

        // --- etiket metni ---
        Yigin etiketKart = Ui.Dikey(10);
        // The hint says "Aroma" for the agiz_dis product category and "Parfum" for every other
        // case, including no product.
        etiketKart.Children.Add(Ui.Ipucu("Etiket INCI listesi (azalan sıra; parfüm bileşenleri \"" + (urun?.Metin("kategori") == "agiz_dis" ? "Aroma" : "Parfum") + "\", eşiği aşan alerjenler ayrıca; renklendiriciler sonda)"));
        MetinAlani inci = Ui.UzunMetin(null, m.InciListesi); inci.Kutu.IsReadOnly = true;
        etiketKart.Children.Add(inci);
        if (m.EtiketUyarilari.Count > 0) { etiketKart.Children.Add(Ui.UstBaslik("Etikete taşınacak uyarılar")); foreach (string uy in m.EtiketUyarilari) etiketKart.Children.Add(Ui.Yazi("• " + uy)); }
        else etiketKart.Children.Add(Ui.Yazi("Ek listelerden gelen zorunlu etiket uyarısı yok.", true));
        if (m.Alerjenler.Count > 0) etiketKart.Children.Add(Ui.ZenginYazi(("Beyan edilecek alerjenler: ", true), string.Join(", ", m.Alerjenler) + " (" + (m.Baglam.Kullanim == "durulanan" ? "%0,01" : "%0,001") + " eşiği)"));
        // Trimmed texts are compared; the notice appears only when the product card holds a
        // non-empty list that differs from this version's.
        if (urun != null && !urun.Bos("inci_listesi") && urun.Metin("inci_listesi").Trim() != m.InciListesi.Trim()) etiketKart.Children.Add(Ui.Uyari("Ürün kartındaki INCI listesi bu versiyondan farklı (" + urun.Metin("inci_kaynak") + ").", "bilgi"));
        govde.Children.Add(Ui.Kart(etiketKart, "Etiket metni"));

        // --- MoS ön hesabı ---
        if (m.Sccs != null && m.Mos.Count > 0)
        {
            // A MoS below 100 is shown in the error style, and any other value in the OK style.
            List<object[]> mos = m.Mos.Select(x => new object[] { x.Inci, Tr.SayiBicim(x.C, 4), Tr.SayiKisa(x.Noael, 2), Tr.SayiKisa(x.Dap, 1), Tr.SayiBicim(x.Sed, 4),
                x.Mos < 100 ? Sag(FzArayuz.HataYazi(Tr.SayiBicim(x.Mos.Value, 0))) : Sag(FzArayuz.OkYazi(Tr.SayiBicim(x.Mos.GetValueOrDefault(), 0))) }).ToList();
            Border kart = Ui.Kart(Ui.Dikey(10, Ui.Tablo(new[] { new TabloSutunu("INCI", false, "2*"), "Üründe %:sag", "NOAEL (mg/kg/gün):sag", "DAp %:sag", "SED (mg/kg/gün):sag", "MoS:sag" }, mos, null, null, "Kayıt bulunamadı.", true, null, true),
                Ui.Ipucu("SED = günlük kullanım (" + Tr.SayiKisa(m.Sccs.Gunluk, 3) + " g) × kalıcılık (" + Tr.SayiKisa(m.Sccs.Kalicilik, 2) + ") × konsantrasyon × DAp / 60 kg. MoS = NOAEL / SED (≥ 100 beklenir). Ön hesaptır; nihai değerlendirme güvenlilik değerlendiricisine aittir.")), "MoS ön hesabı — " + m.Sccs.Ad);
            govde.Children.Add(kart);
        }

        // --- versiyon karşılaştırma ---
        List<Kayit> eski = app.Listele("formul", new() { ["kod"] = formul["kod"], ["id !="] = formul.Id }, "versiyon DESC");
        // Comparison is possible only when other formulas share this code.
        if (eski.Count > 0)
        {
            long karsilastirId = Sayi(b.Al("k"));
            // With no k parameter, the comparison target is the previous version when one is
            // recorded, otherwise the other formula with the highest version.
            if (karsilastirId == 0) karsilastirId = !formul.Bos("onceki_versiyon_id") ? formul.Tam("onceki_versiyon_id") : eski[0].Id;
            Kayit? kayit = Fz.Satir(app, "formul", karsilastirId);
            // The batch size is passed on so that switching versions does not reset the scale.
            string? partiMetni = parti?.ToString(Inv);
            Border surumler = Ui.Segment(eski.Select(x => (Ad: Fz.FormulEtiketi(x) + " · " + Fz.SecimAdi(app, "formul", "durum", x["durum"]), Secili: x.Id == karsilastirId, Tik: (Action)(() => Git(formul.Id, x.Id, partiMetni)))));
            // When the target is missing or has a different code, the whole section, including the
            // version selector, is left out.
            if (kayit != null && kayit.Metin("kod") == formul.Metin("kod"))
            {
                Fz.MevzuatSonucu m0 = Fz.FormulMevzuat(app, kayit);
                Dictionary<string, decimal> h0 = Fz.InciHarita(m0), h1 = Fz.InciHarita(m);
                List<(string Anahtar, string Inci)> tumInci = new();
                // Union of INCI keys: the old version's items first, then items that appear only
                // in the new one. A repeated key keeps its first position but takes the latest
                // INCI name.
                foreach (Fz.Madde md in m0.Maddeler.Concat(m.Maddeler))
                { int sira = tumInci.FindIndex(x => x.Anahtar == md.Anahtar); if (sira < 0) tumInci.Add((md.Anahtar, md.Inci)); else tumInci[sira] = (md.Anahtar, md.Inci); }
                List<object[]> karsilastirmaSatirlari = tumInci.Select(x =>
                {
                    // A side that lacks the key counts as 0 in the difference.
                    decimal? onceki = h0.TryGetValue(x.Anahtar, out decimal va) ? va : null, yeni = h1.TryGetValue(x.Anahtar, out decimal vb) ? vb : null;
                    decimal fark = yeni.GetValueOrDefault() - onceki.GetValueOrDefault();
                    // A change of at most 0.0001 shows as "same" and at most 0.1 in bold; anything
                    // larger is red. For example, 0.50 to 0.65 gives +0.15, which is red.
                    FrameworkElement degisim = onceki is null ? Ui.Rozet("Yeni", "yesil", true)
                        : yeni is null ? Ui.Rozet("Çıkarıldı", "kirmizi", true)
                        : Math.Abs(fark) <= 0.0001m ? Sag(Ui.Yazi("aynı", true, 13, false, false))
                        : Math.Abs(fark) <= 0.1m ? Sag(Ui.Kalin((fark > 0m ? "+" : string.Empty) + Tr.SayiBicim(fark, 4)))
                        : Sag(FzArayuz.HataYazi((fark > 0m ? "+" : string.Empty) + Tr.SayiBicim(fark, 4)));
                    return new object[] { x.Inci, onceki != null ? Tr.SayiBicim(onceki.Value, 4) : "—", yeni != null ? Tr.SayiBicim(yeni.Value, 4) : "—", degisim };
                }).ToList();
                Border uyari = Fz.InciDegisti(h0, h1)
                    ? Ui.Uyari("INCI bileşimi değişiyor (yeni / çıkan madde ya da %0,1'den büyük fark): bu versiyon dondurulunca ürün bilgi dosyası ve ÜTS bildirimi \"güncelleme gerekli\" olur, ÜTS güncellenene kadar sevkiyat kilitlenir.", "uyari")
                    : Ui.Uyari("INCI bileşimi pratikte aynı (fark ≤ %0,1): ÜBD/ÜTS güncellemesi gerekmez.", "basari");
                govde.Children.Add(Ui.Kart(Ui.Dikey(10, surumler, uyari, Ui.Tablo(new[] { new TabloSutunu("INCI", false, "2*"), new TabloSutunu(Fz.FormulEtiketi(kayit) + " %", true), new TabloSutunu(etiketAdi + " %", true), new TabloSutunu("Fark", true) }, karsilastirmaSatirlari, null, null, "Kayıt bulunamadı.", true, null, false)), "Versiyon karşılaştırma"));
            }
        }

        // The package version comes from the newest active madde_kisit row, or an empty string
        // when there is none.
        string paket = app.Db.DegerMetin("SELECT `paket_surumu` FROM `madde_kisit` WHERE `aktif` = 1 ORDER BY `id` DESC LIMIT 1") ?? string.Empty;
        govde.Children.Add(Ui.Ipucu("Kontroller formül masasındaki mevzuat madde listesinden (paket: " + paket + ") çalışır. Program karar vermez, uyarır: güvenlilik değerlendirmesi yetkili değerlendiriciye aittir."));
        SayfaIcerigi icerik = new(govde) { AltBaslik = etiketAdi + " · " + formul.Metin("ad") };
        icerik.Aksiyonlar.AddRange(aksiyon);
        return icerik;
    }

    /// <summary>
    /// Right-aligns a cell or footer element.
    /// </summary>
    static FrameworkElement Sag(FrameworkElement e) => FzArayuz.Sag(e);

    /// <summary>INCI listesi ve değerlendirmenin tablo olarak dışa aktarımı.</summary>
    static void InciAktar(Uygulama app, Kayit f, Fz.MevzuatSonucu m)
    {
        // The column order matches the cells built per item below.
        string[] sutun = new[] { "INCI", "CAS", "Üründe %", "Kaynak malzemeler", "Listeler", "Durum", "Not" };
        List<IReadOnlyList<object?>> satirlar = new();
        // Percentages use four invariant decimals with the dot swapped for a decimal comma, so 1.5
        // becomes "1,5000".
        foreach (Fz.Madde md in m.Maddeler)
            satirlar.Add(new object?[] { md.Inci, md.Cas, md.C.ToString("0.0000", Inv).Replace('.', ','), string.Join(" + ", md.Kaynak), string.Join(", ", md.Ek.Select(x => x.Adi)), md.Durum, string.Join("; ", md.Notlar) });
        // An empty row separates the item rows from the final row that carries the label INCI
        // list.
        satirlar.Add(new object?[] { null, null, null, null, null, null, null });
        satirlar.Add(new object?[] { "Etiket INCI listesi", m.InciListesi, null, null, null, null, null });
        // Spaces in the formula label become hyphens in the export name, prefixed with "inci-".
        DisaAktar.Tablo(app, "inci-" + Fz.FormulEtiketi(f).Replace(' ', '-'), "INCI açılımı", sutun, satirlar);
    }
}
