/*
 * Builds the shop-floor page for production operators from the page parameters v and id. Ciz
 * either lists open production and filling orders as cards or, once an order is chosen, checks
 * that it exists and that the operator may open it, then hands over to UretimEkrani or
 * DolumEkrani. Both screens receive the shared Calistir callback, which runs a save inside a
 * database transaction, announces the changed order and lots, and redraws the page; each button
 * that changes data goes through it. The durum field of the order decides which panels are drawn
 * and which actions are offered.
 */
using System.Windows;
using CY.Arayuz;
using CY.Veri;

namespace Formuliz;

/// <summary>Atölye sayfası: operatöre atanmış açık üretim ve dolum emirleri; üretim emrinde FEFO lotlu tartım, tolerans/sapma, terazi okuma, proses talimatı ve parti kapanışı; dolum emrinde hat hazırlığı, ℮ net miktar kontrolü, sayımlar ve ambalaj mutabakatı.</summary>
public static class AtolyeSayfasi
{
    /// <summary>
    /// Ids and counts are turned into text with the invariant culture so that option values compare
    /// equal to the strings stored on rows, such as lot_id and kontrol_eden.
    /// </summary>
    private static readonly System.Globalization.CultureInfo Inv = System.Globalization.CultureInfo.InvariantCulture;

    /// <summary>
    /// Returns 0 for anything that is not numeric, so a missing or malformed id parameter becomes 0
    /// and Ciz falls back to the list of open orders instead of failing.
    /// </summary>
    private static long Sayi(string s)
    {
        return Cevir.SayisalMi(Fz.Metin(s)) ? Cevir.Tam(Fz.Metin(s)) : 0;
    }

    /// <summary>
    /// Reads the view name v and the record id from the page parameters. An unknown view or an id
    /// of 0 gives the card list. Otherwise it loads the order, rejects it when it is missing or
    /// assigned to another operator, builds the shared back buttons, the Calistir save wrapper and
    /// the lock banner, and passes them to the production or filling screen.
    /// </summary>
    public static object? Ciz(Uygulama app, SayfaBaglami b)
    {
        string v = Fz.Metin(b.Al("v"));
        long id = Sayi(b.Al("id"));
        long? uid = Fz.Uid(app);
        bool operatorMu = app.Kimlik.Rol == "uretim";

        // Any v other than the two order tables, or a zero id, shows the overview, so clearing the
        // parameters is enough to return here.
        if (!(v == "uretim_emri" || v == "dolum_emri") || id == 0)
        {
            // Users in the uretim role only see orders whose operator is their own id; a null id
            // becomes 0 through GetValueOrDefault. Other roles get an empty filter and see every
            // operator's orders.
            Kosul f = operatorMu ? new() { ["operator"] = uid.GetValueOrDefault() } : new();
            var kartlar = new List<UIElement>();
            // The operator filter is combined with the open states of a production order; at most
            // 30 orders are listed, earliest planned date first.
            foreach (var emir in app.Listele("uretim_emri", f + new Kosul { ["durum"] = new[] { "planlandi", "tartimda", "uretimde" } }, "planlanan_tarih ASC", 30))
            {
                // The id is copied into a local so that each card's button closure navigates to
                // its own order.
                long eid = emir.Id;
                kartlar.Add(Ui.Kart(Ui.Dikey(8,
                    Ui.Kalin(app.GorunumAdi("urun", emir.Tam("urun_id"))),
                    Ui.Yazi($"{Tr.SayiKisa(emir["parti_kg"], 1)} kg · {Tr.TarihBicim(emir["planlanan_tarih"])}", false, 13),
                    Ui.Yazi(app.GorunumAdi("ekipman", emir.Tam("kazan_id")), true, 13),
                    Ui.SecimRozeti(app, "uretim_emri", "durum", emir["durum"]),
                    Ui.Buton("Tartım / üretim", "ana", "terazi", () => ArayuzUzantilari.Git(b, "atolye", new { v = "uretim_emri", id = eid }))), $"Parti {emir.Metin("parti_no")}"));
            }
            // Filling orders use the same operator filter but their own open states and the
            // filling date, also capped at 30.
            foreach (var dolum in app.Listele("dolum_emri", f + new Kosul { ["durum"] = new[] { "planlandi", "dolumda" } }, "dolum_tarihi ASC", 30))
            {
                long did = dolum.Id;
                kartlar.Add(Ui.Kart(Ui.Dikey(8,
                    Ui.Kalin(app.GorunumAdi("urun", dolum.Tam("urun_id"))),
                    Ui.Yazi($"{Tr.SayiBicim(dolum["planlanan_adet"], 0)} adet · {Tr.TarihBicim(dolum["dolum_tarihi"])}", false, 13),
                    Ui.Yazi($"Bulk: {app.GorunumAdi("lot", dolum.Tam("bulk_lot_id"))}", true, 13),
                    Ui.SecimRozeti(app, "dolum_emri", "durum", dolum["durum"]),
                    Ui.Buton("Dolum", "ana", "damla", () => ArayuzUzantilari.Git(b, "atolye", new { v = "dolum_emri", id = did }))), $"Dolum {dolum.Metin("no")}"));
            }
            // With no cards at all the page shows a single empty-state card instead of an empty
            // grid.
            UIElement liste = kartlar.Count > 0 ? Ui.Izgara(kartlar) : Ui.Kart(Ui.Bos("Size atanmış açık üretim ya da dolum emri yok.", "baret"));
            return new SayfaIcerigi(liste, null)
            {
                AltBaslik = "Açık parti ve dolum emirleri"
            };
        }

        // The row is loaded from the table named by v, which at this point is uretim_emri or
        // dolum_emri.
        Kayit? e = Fz.Satir(app, v, id);
        // The back button clears all parameters and refreshes, which lands on the card list
        // because v and id are gone.
        if (e == null)
            return Ui.Kart(Ui.Bos("Emir bulunamadı.", "baret", Ui.Buton("Açık işler", "ikincil", "geri", () => { b.Parametreler.Clear(); b.Yenile(); })));
        // An unassigned order (empty operator) is open to any operator; an assigned one is refused
        // unless it matches the user id. A null user id never matches, so such an operator is
        // refused on every assigned order.
        if (operatorMu && !e.Bos("operator") && e.Tam("operator") != uid)
            return Ui.Kart(Ui.Bos("Bu emir başka bir operatöre atanmış.", "kilit",
                Ui.Buton("Açık işler", "ikincil", "geri", () => { b.Parametreler.Clear(); b.Yenile(); })));

        // Writing is allowed either by a write permission on the order table or by the role
        // permission for uretim; the screens still limit editing further by order state.
        bool yazabilir = app.Kimlik.Izin(v, "yaz") || app.Kimlik.RolIzinli("uretim");
        UIElement[] aksiyonlar =
        {
            Ui.Buton("Açık işler", "hayalet", "geri", () => { b.Parametreler.Clear(); b.Yenile(); }),
            Ui.Buton("Kayıt detayı", "hayalet", "goz", () => Gezgin.Ac(v, id))
        };

        // Every save goes through here: the action runs inside app.Db.Islem, wrapped by
        // FzArayuz.Dene, and when Dene returns false nothing else happens. On success the user is
        // notified, the order and the lot table (id 0) are announced as changed so other views can
        // reload, and only then is this page redrawn from fresh data.
        void Calistir(Action islem, string basari)
        {
            if (!FzArayuz.Dene(app, () => app.Db.Islem(islem))) return;
            app.Bildir("basari", basari);
            KayitIslemleri.Duyur(v, id);
            KayitIslemleri.Duyur("lot", 0);
            b.Yenile();
        }

        // Turns the list of lock reasons from Fz.EkipmanKilit into one banner: reasons joined with
        // "; " as an error, or a success banner when the list is empty.
        Func<List<string>, UIElement> kilitUyarisi = kilit => kilit.Count > 0
            ? Ui.Uyari("Ekipman kilidi: " + string.Join("; ", kilit) + ". Temizlik / kalibrasyon kaydı girilmeden başlatılamaz.", "hata")
            : Ui.Uyari("Ekipman kullanıma uygun.", "basari");

        // Only the two table names reach this point, so anything that is not uretim_emri is a
        // filling order.
        if (v == "uretim_emri")
            return UretimEkrani(app, b, e, yazabilir, uid, aksiyonlar, Calistir, kilitUyarisi);
        return DolumEkrani(app, b, e, yazabilir, aksiyonlar, Calistir, kilitUyarisi);
    }

    // Teraziden okuyan düğme: okuma arka planda ve zaman aşımlı yapılır, UI donmaz — sonuç Dispatcher üzerinden sayı
    // alanını doldurur, hata bildirim olarak gösterilir.
    private static System.Windows.Controls.Button TeraziDugmesi(string seriPortAyari, SayiAlani kg)
    {
        // The variable is declared first and assigned afterwards so the click handler can refer to
        // its own button to disable and re-enable it.
        System.Windows.Controls.Button? dugme = null;
        dugme = Ui.Buton("Teraziden oku", "hayalet", "terazi", () =>
        {
            // Disabling the button stops a second read from starting while the first is still
            // waiting on the serial port.
            dugme!.IsEnabled = false;
            // The read runs on a pool thread with 4000 passed as the timeout; any exception is
            // turned into a null weight plus the exception message, so the continuation never
            // meets a faulted task.
            Task.Run(() =>
            {
                try { var (okunan, port) = TeraziOkuyucu.Oku(seriPortAyari, 4000); return ((decimal?)okunan, port + " üzerinden okundu: " + Tr.SayiKisa(okunan, 3) + " kg"); }
                catch (Exception ex) { return (null, ex.Message); }
            }).ContinueWith(t => dugme!.Dispatcher.BeginInvoke(() =>
            {
                // Re-enabled on both outcomes. This runs through the button's Dispatcher because
                // WPF controls may only be touched on their own thread.
                dugme.IsEnabled = true;
                var (okunan, mesaj) = t.Result;
                // Only a successful read overwrites the kg field; on failure the value already
                // typed stays and the message invites manual entry.
                if (okunan.HasValue) { kg.Deger = okunan.Value; Gezgin.Bildir("basari", mesaj); }
                else Gezgin.Bildir("hata", "Terazi okunamadı: " + mesaj + " Değeri elle girebilirsiniz.");
            }), TaskScheduler.Default);
        }, "Terazinin seri port çıkışından ağırlığı okur (ayar: " + seriPortAyari + ")");
        return dugme;
    }

    /// <summary>
    /// Holds one ingredient row together with its editors; Kontrol is null unless the material is
    /// critical and needs a second person.
    /// </summary>
    private sealed record TartimGirdisi(Kayit Satir, SecimAlani Lot, SayiAlani Kg, SecimAlani? Kontrol);

    /// <summary>
    /// Draws the production order: header figures, the lock banner while planned, the weighing
    /// table with FEFO lot choice, tolerance and deviation, the numbered process steps, then either
    /// the batch closing form or the result card depending on durum. Weighing saves send the order
    /// header plus every ingredient row through app.Kaydet in one call.
    /// </summary>
    private static object UretimEkrani(Uygulama app, SayfaBaglami b, Kayit e, bool yazabilir, long? uid,
        UIElement[] aksiyonlar, Action<Action, string> calistir, Func<List<string>, UIElement> kilitUyarisi)
    {
        long id = e.Id;
        Kayit? siparis = Fz.Satir(app, "siparis", e["siparis_id"]);
        long? cari = siparis?.Tam("cari_id");
        Kayit? terazi = Fz.Satir(app, "ekipman", e["terazi_id"]);
        var kalemler = app.Kalemler("uretim_emri", id);
        string d = e.Metin("durum");
        // Equipment locks are checked only while the order is still planned, and combine the
        // kettle's and the scale's reasons; in later states the list stays empty.
        List<string> kilit = d == "planlandi"
            ? Fz.EkipmanKilit(app, Fz.Satir(app, "ekipman", e["kazan_id"])).Concat(Fz.EkipmanKilit(app, terazi)).ToList()
            : new();

        // Unknown states fall back to grey like planlandi.
        string durumRenk = d switch
        {
            "planlandi" => "gri",
            "tartimda" => "sari",
            "uretimde" => "turuncu",
            "tamamlandi" => "yesil",
            "iptal" => "kirmizi",
            _ => "gri"
        };

        var govde = Ui.Dikey(16,
            Ui.DengeliIzgara(new UIElement[]
            {
                Ui.Istatistik("Ürün", app.GorunumAdi("urun", e.Tam("urun_id")), "etiket", "ana", Fz.FormulEtiketi(Fz.Satir(app, "formul", e["formul_id"]))),
                Ui.Istatistik("Parti", Tr.SayiKisa(e["parti_kg"], 1) + " kg", "fabrika", "turuncu", Tr.TarihBicim(e["planlanan_tarih"])),
                Ui.Istatistik("Kazan / terazi", app.GorunumAdi("ekipman", e.Tam("kazan_id")), "alet", "mavi", terazi?.Metin("ad") ?? "Terazi seçilmedi"),
                Ui.Istatistik("Durum", Fz.SecimAdi(app, "uretim_emri", "durum", e["durum"]), "saat", durumRenk, siparis?.Metin("no"))
            }));
        if (d == "planlandi") govde.Children.Add(kilitUyarisi.Invoke(kilit));
        // Weights can be entered only with write permission and only before production starts,
        // that is in planlandi or tartimda; every other case draws the read-only table.
        bool tartimYazar = yazabilir && (d == "planlandi" || d == "tartimda");

        var kullanicilar = app.Kullanicilar(false);
        var girdiler = new List<TartimGirdisi>();
        var satirlar = new List<object[]>();
        int tartilanSayisi = 0;
        foreach (var s in kalemler)
        {
            Kayit? malzeme = Fz.Satir(app, "malzeme", s["malzeme_id"]);
            // A critical material needs a second person to confirm the weighing, which adds the
            // Kontrol eden picker.
            bool kritik = malzeme != null && Fz.MalzemeKritik(app, malzeme);
            decimal teorik = s.Ondalik("teorik_kg");
            // Tolerance is a percentage from the material and the scale for this theoretical
            // amount, shown as ±value% and compared with the deviation below.
            decimal tolerans = Fz.Tolerans(malzeme, terazi, teorik);
            // A weight of zero or less counts as not weighed, so a stored 0 shows as pending.
            bool tartimli = s.Ondalik("tartilan_kg") > 0;
            if (tartimli) tartilanSayisi++;
            // Deviation in percent of the theoretical amount: teorik 10 kg and tartilan 10.2 kg
            // give (10.2 − 10) / 10 × 100 = +2%. It stays null when nothing is weighed or teorik
            // is 0, which avoids dividing by zero.
            decimal? sapma = tartimli && teorik > 0 ? (s.Ondalik("tartilan_kg") - teorik) / teorik * 100m : null;

            object lotHucre;
            object kgHucre;
            object kontrolHucre;
            if (tartimYazar)
            {
                // Lots are offered in the order Fz.FefoLotlar returns, for the planned date and
                // the order's customer, with a flag that is true when emir_turu is ticari (or
                // empty). Each label shows lot number, remaining kg, expiry if any and an emanet
                // mark for customer-owned stock.
                var secenekler = Fz.FefoLotlar(app, s.Tam("malzeme_id"), e.Metin("planlanan_tarih"), cari, Fz.Ms(e, "emir_turu", "ticari") == "ticari")
                    .Select(l => new SecimOgesi(l.Id.ToString(Inv),
                        l.Metin("lot_no") + " · " + Tr.SayiKisa(l["kalan_miktar"], 3) + " kg"
                        + (l.Bos("gecerlilik_tarihi") ? "" : " · " + Tr.TarihBicim(l["gecerlilik_tarihi"]))
                        + (l.Metin("sahip") == "musteri_emaneti" ? " · emanet" : "")))
                    .ToList();
                // A lot already saved on the row but no longer offered is appended with "(uygun
                // değil)" so the picker can still show the stored choice instead of silently
                // dropping it.
                if (!s.Bos("lot_id") && secenekler.All(x => x.Deger != s.Metin("lot_id")))
                    secenekler.Add(new SecimOgesi(s.Metin("lot_id"), app.GorunumAdi("lot", s.Tam("lot_id")) + " (uygun değil)"));
                var lotAlani = Ui.Secim(null, secenekler, s.Bos("lot_id") ? null : s.Metin("lot_id"), "Lot okutun / seçin");
                lotAlani.MinWidth = 220;
                // The kg field is prefilled only for weighed rows, with three decimals, so an
                // unweighed row starts empty rather than at 0.
                var kgAlani = Ui.Sayi(null, tartimli ? s.Ondalik("tartilan_kg") : null, 3, null, false);
                kgAlani.SabitBasamak = false;
                kgAlani.Width = 110;
                SecimAlani? kontrolAlani = null;
                if (kritik)
                {
                    // The person who weighed, or the current user when the row is not weighed yet,
                    // is left out of the second-person list so the checker is always someone else.
                    long haric = !s.Bos("tartan") ? s.Tam("tartan") : uid.GetValueOrDefault();
                    kontrolAlani = Ui.Secim(null,
                        kullanicilar.Where(x => x.Key != haric).Select(x => new SecimOgesi(x.Key.ToString(Inv), x.Value)),
                        s.Bos("kontrol_eden") ? null : s.Metin("kontrol_eden"), "İkinci kişi");
                    kontrolAlani.Width = 140;
                }
                girdiler.Add(new TartimGirdisi(s, lotAlani, kgAlani, kontrolAlani));
                lotHucre = lotAlani;
                // The read-from-scale button appears only when the scale has a non-blank serial
                // port setting; otherwise only manual entry is possible.
                kgHucre = terazi == null || terazi.Metin("seri_port_ayari").Trim().Length <= 0
                    ? kgAlani
                    : Ui.Yatay(6, kgAlani, TeraziDugmesi(terazi.Metin("seri_port_ayari"), kgAlani));
                kontrolHucre = kontrolAlani != null ? kontrolAlani : Ui.Yazi("—", true, 13);
            }
            else
            {
                lotHucre = !s.Bos("lot_id") ? app.GorunumAdi("lot", s.Tam("lot_id")) : "—";
                kgHucre = tartimli ? Tr.SayiKisa(s["tartilan_kg"], 3) : "—";
                // In read-only mode a critical row without a checker is flagged as gerekli; a
                // non-critical one just shows a dash.
                if (!s.Bos("kontrol_eden"))
                    kontrolHucre = app.KullaniciAdi(s.Tam("kontrol_eden"));
                else if (kritik)
                    kontrolHucre = FzArayuz.HataYazi("gerekli");
                else
                    kontrolHucre = "—";
            }

            string ad = (malzeme?.Metin("kod") ?? "") + " " + (malzeme?.Metin("ad") ?? "");
            object malzemeHucre = kritik ? Ui.Yatay(6, Ui.Yazi(ad, false, 13), Ui.Rozet("Kritik", "turuncu")) : ad;
            string toleransMetin = "±" + Tr.SayiKisa(tolerans, 2) + "%";
            string? sapmaMetin = sapma.HasValue ? (sapma.Value >= 0 ? "+" : "") + Tr.SayiKisa(sapma.Value, 2) + "%" : null;
            // The cell turns red only when the absolute deviation exceeds the tolerance by more
            // than 1e-9, so a deviation exactly on the limit still counts as OK: with ±2%, 2.00%
            // is green and 2.01% is red.
            var sapmaHucre = Ui.IkiSatir(toleransMetin, sapmaMetin, false,
                sapma.HasValue && Math.Abs(sapma.Value) > tolerans + 0.000000001m ? "DangerBrush" : "OkBrush");
            object durumHucre = tartimli
                ? Ui.Dikey(2, Ui.Rozet("Tartıldı", "yesil"), s.Bos("tartan") ? null! : Ui.Yazi(app.KullaniciAdi(s.Tam("tartan")), true, 11.5))
                : Ui.Rozet("Bekliyor", "gri");

            // The cell order here must match the column order of the table defined below.
            satirlar.Add(new object[] { s.Tam("sira").ToString(Inv), s.Metin("faz"), malzemeHucre, FzArayuz.Sag(Ui.Kalin(Tr.SayiBicim(teorik, 3))), lotHucre, kgHucre, sapmaHucre, kontrolHucre, durumHucre });
        }
        var tablo = Ui.GenisTablo(Ui.Tablo(
            new TabloSutunu[]
            {
                new("#", false, "Auto", 0, false),
                new("Faz", false, "Auto", 0, false),
                new("Malzeme", false, "2*", 200, true),
                new("Teorik kg", true, "Auto", 0, false),
                new("Lot (FEFO)", false, "2*", 230, false),
                new("Tartılan kg", false, "Auto", 0, false),
                new("Tolerans / sapma", false, "Auto", 0, false),
                new("Kontrol eden", false, "1.2*", 150, false),
                new("Durum", false, "Auto", 0, false)
            },
            satirlar, null, null, "Tartım satırı yok."), 1150);

        // Counts weighed rows against all rows, for example 3 / 5 satır tartıldı.
        var alt = Ui.Dikey(10,
            Ui.ZenginYazi(new object[] { (tartilanSayisi.ToString(Inv) + " / " + kalemler.Count.ToString(Inv), true), " satır tartıldı." }),
            tablo);

        // Builds the rows to save from copies of the loaded rows, so the originals stay unchanged
        // if the save fails. With tartimli the selected lot is written (0 becomes null), and the
        // checker is written only for critical rows.
        List<Kayit> TartimVerisi(bool tartimli)
        {
            var liste = new List<Kayit>();
            foreach (var g in girdiler)
            {
                var k = g.Satir.Kopya();
                if (tartimli)
                {
                    long lotId = Cevir.Tam(g.Lot?.SeciliDeger);
                    k["lot_id"] = lotId != 0 ? lotId : null;
                    decimal? okunan = g.Kg?.Deger;
                    // The weight, the weigher and the weighing time change only when the entered
                    // value differs from the stored one by more than 1e-7, so saving again keeps
                    // the original weigher and time. An empty field leaves the stored weight as it
                    // was.
                    if (okunan.HasValue && Math.Abs(okunan.Value - k.Ondalik("tartilan_kg")) > 0.0000001m)
                    {
                        k["tartilan_kg"] = okunan.Value;
                        k["tartan"] = uid;
                        k["tartim_zamani"] = Tr.Simdi();
                    }
                    if (g.Kontrol != null)
                    {
                        long kontrolEdenId = Cevir.Tam(g.Kontrol.SeciliDeger);
                        k["kontrol_eden"] = kontrolEdenId != 0 ? kontrolEdenId : null;
                    }
                }
                liste.Add(k);
            }
            return liste;
        }

        if (tartimYazar)
        {
            var hareket = Ui.Yatay(8);
            // A planned order gets only the start button; saving it moves the order to tartimda
            // and stores whatever rows were already filled in.
            if (d == "planlandi")
            {
                var bastir = Ui.Buton("Tartıma başla", "ana", "terazi", () => calistir(() =>
                {
                    app.Kaydet("uretim_emri", new Kayit { ["durum"] = "tartimda" }, e.Id, TartimVerisi(true));
                }, "Tartım başladı; kazan \"kullanımda\" olarak işaretlendi."));
                // The start button stays disabled while any kettle or scale lock reason exists.
                bastir.IsEnabled = kilit.Count == 0;
                hareket.Children.Add(bastir);
            }
            else
            {
                // Saves entered weights while keeping the order in tartimda.
                hareket.Children.Add(Ui.Buton("Tartımları kaydet", "ikincil", "kaydet", () => calistir(() =>
                {
                    app.Kaydet("uretim_emri", new Kayit { ["durum"] = "tartimda" }, e.Id, TartimVerisi(true));
                }, "Tartımlar kaydedildi.")));
                hareket.Children.Add(Ui.Buton("Tüm tartımlar tamam — üretime geç", "basari", "ileri", () => calistir(() =>
                {
                    // Rows are saved on this transition too; the save hook (TartimDenetle) refuses it
                    // while a line is not weighed.
                    app.Kaydet("uretim_emri", new Kayit { ["durum"] = "uretimde" }, e.Id, TartimVerisi(true));
                }, "Tüm tartımlar tamam; üretime geçildi.")));
            }
            alt.Children.Add(hareket);
        }
        govde.Children.Add(Ui.Kart(alt, "Tartım"));

        // The process instructions are split into lines, carriage returns removed, each line
        // trimmed and blank ones dropped. The resulting checkboxes are numbered from 1 and their
        // ticks are not written anywhere by this method.
        var talimat = (Fz.Satir(app, "formul", e["formul_id"])?.Metin("proses_talimati") ?? "").Replace("\r", "").Split('\n').Select(x => x.Trim()).Where(x => x.Length > 0).ToList();
        if (talimat.Count > 0)
        {
            var liste = Ui.Dikey(6);
            for (int i = 0; i < talimat.Count; i++)
                liste.Children.Add(new System.Windows.Controls.CheckBox { Content = new System.Windows.Controls.TextBlock { Text = (i + 1).ToString(Inv) + ". " + talimat[i], TextWrapping = System.Windows.TextWrapping.Wrap } });
            govde.Children.Add(Ui.Kart(liste, "Proses talimatı"));
        }

        // The closing form is offered only in uretimde with write permission; after closing, the
        // tamamlandi branch shows the result instead.
        if (d == "uretimde" && yazabilir)
        {
            var bulkKg = Ui.Sayi("Gerçekleşen bulk (kg)", e.OndalikVeyaNull("gerceklesen_bulk_kg"), 3, null, true);
            bulkKg.SabitBasamak = false;
            var ph = Ui.Sayi("Proses pH", e.OndalikVeyaNull("ph_sonuc"), 2, null, false);
            ph.SabitBasamak = false;
            var proses = Ui.UzunMetin("Proses kaydı (adım, sıcaklık, süre, rpm, saat)", e.Metin("proses_notu"), null, false);
            var kapat = Ui.Buton("Partiyi kapat", "basari", "onay", () =>
            {
                // The note is read at click time; an empty note keeps the stored proses_notu
                // rather than clearing it.
                string not = Fz.Metin(proses.Deger);
                calistir(() =>
                {
                    // Closing sends only the header fields, with no ingredient rows, and sets the
                    // order to tamamlandi.
                    app.Kaydet("uretim_emri", new Kayit
                    {
                        ["durum"] = "tamamlandi",
                        ["gerceklesen_bulk_kg"] = bulkKg.Deger,
                        ["ph_sonuc"] = ph.Deger,
                        ["proses_notu"] = not.Length > 0 ? not : e["proses_notu"]
                    }, e.Id);
                }, "Parti kapatıldı: tartım tüketimleri yazıldı, bulk lot karantinada açıldı ve bulk QC kaydı oluştu.");
            });
            govde.Children.Add(Ui.Kart(Ui.Dikey(12, Ui.Form((bulkKg, AlanGenisligi.Yarim), (ph, AlanGenisligi.Yarim), (proses, AlanGenisligi.Tam)), kapat), "Parti kapanışı"));
        }
        else if (d == "tamamlandi")
        {
            // The bulk lot's current status is read with a parameterised query on the lot table so
            // the badge reflects the lot itself, not the order.
            UIElement bulk = Ui.Yazi("—", false, 13);
            if (!e.Bos("bulk_lot_id"))
            {
                long lotId = e.Tam("bulk_lot_id");
                bulk = Ui.Yatay(6,
                    FzArayuz.Bag(app.GorunumAdi("lot", lotId), "lot", lotId),
                    Ui.SecimRozeti(app, "lot", "durum", app.Db.DegerMetin("SELECT `durum` FROM `lot` WHERE `id` = ?", lotId)));
            }
            govde.Children.Add(Ui.Kart(Ui.Dikey(10,
                FzArayuz.Tanim(3,
                    ("Gerçekleşen bulk", Tr.SayiKisa(e["gerceklesen_bulk_kg"], 3) + " kg"),
                    ("Verim", "%" + Tr.SayiKisa(e["verim_yuzde"], 1)),
                    ("Bulk lot", bulk)),
                Ui.Buton("Üretim kayıt föyü", "ikincil", "yazdir", () => Gezgin.Yazdir("uretim_emri", id, "uretim-foyu"))), "Sonuç"));
        }
        // The subtitle states that percentages and costs are not shown on this page.
        var icerik = new SayfaIcerigi(govde, "Atölye — parti " + e.Metin("parti_no"))
        {
            AltBaslik = "Tartım ve üretim (yüzde ve maliyet gösterilmez)"
        };
        icerik.Aksiyonlar.AddRange(aksiyonlar);
        return icerik;
    }

    /// <summary>
    /// Creates an integer count field with no decimals; a null or empty value leaves it blank, and
    /// a width is set only when a positive one is given.
    /// </summary>
    private static SayiAlani Adet(string? etiket, object? deger, double genislik = 0)
    {
        var s = Ui.Sayi(etiket, Cevir.NullVeyaBos(deger) ? null : Cevir.Ondalik(deger), 0, null, false);
        if (genislik > 0) s.Width = genislik;
        return s;
    }

    /// <summary>
    /// Rounds a count to a whole number with halves away from zero: 2.5 gives 3, −2.5 gives −3, and
    /// an empty field stays null.
    /// </summary>
    private static long? TamYuvarla(decimal? d) => d.HasValue ? (long)Math.Round(d.Value, 0, MidpointRounding.AwayFromZero) : null;

    /// <summary>
    /// Holds one packaging row with its lot picker and the issued, used, scrap and returned count
    /// fields.
    /// </summary>
    private sealed record SarfGirdisi(Kayit Satir, SecimAlani Lot, SayiAlani Ver, SayiAlani Kul, SayiAlani Fire, SayiAlani Iade);

    /// <summary>
    /// Draws the filling order: header figures, and while planned the lock and bulk-approval
    /// warnings with the line-clearance start. While filling it shows the ℮ net-quantity inputs,
    /// counts and the packaging reconciliation table, saved together by KapanisKaydet; once
    /// completed it shows the result card.
    /// </summary>
    private static object DolumEkrani(Uygulama app, SayfaBaglami b, Kayit e, bool yazabilir, UIElement[] aksiyonlar,
        Action<Action, string> calistir, Func<List<string>, UIElement> kilitUyarisi)
    {
        long id = e.Id;
        Kayit? urun = Fz.Satir(app, "urun", e["urun_id"]);
        Kayit? bulk = Fz.Satir(app, "lot", e["bulk_lot_id"]);
        var kalemler = app.Kalemler("dolum_emri", id);
        Kayit? siparis = Fz.Satir(app, "siparis", e["siparis_id"]);
        string d = e.Metin("durum");
        // Only the filling line is checked for locks, and only while the order is planned.
        List<string> kilit = d == "planlandi" ? Fz.EkipmanKilit(app, Fz.Satir(app, "ekipman", e["dolum_hatti_id"])) : new();
        string netSonuc = e.Metin("net_sonuc");

        var govde = Ui.Dikey(16,
            Ui.DengeliIzgara(new UIElement[]
            {
                Ui.Istatistik("Ürün", urun?.Metin("ad") ?? "—", "etiket", "ana", "Qn " + Tr.SayiKisa(urun?["qn_g"] ?? 0, 2) + " g · hedef " + Tr.SayiKisa(urun?["hedef_dolum_g"] ?? 0, 2) + " g"),
                Ui.Istatistik("Planlanan", Tr.SayiBicim(e["planlanan_adet"], 0) + " adet", "hedef", "turuncu", "Gereken bulk " + Tr.SayiKisa(e["gereken_bulk_kg"], 1) + " kg"),
                Ui.Istatistik("Bulk parti", bulk?.Metin("lot_no") ?? "—", "kutu", bulk?.Metin("durum") == "onayli" ? "yesil" : "kirmizi", bulk != null ? Fz.SecimAdi(app, "lot", "durum", bulk["durum"]) + " · kalan " + Tr.SayiKisa(bulk["kalan_miktar"], 1) + " kg" : null),
                Ui.Istatistik("℮ sonucu", Fz.SecimAdi(app, "dolum_emri", "net_sonuc", e["net_sonuc"]), "olcu", netSonuc == "uygun" ? "yesil" : netSonuc == "uygunsuz" ? "kirmizi" : "gri", "n = " + e.Tam("numune_n").ToString(Inv) + " · ort. " + (e["ortalama_net"] != null ? Tr.SayiKisa(e["ortalama_net"], 2) + " g" : "—"))
            }));
        if (d == "planlandi")
        {
            govde.Children.Add(kilitUyarisi.Invoke(kilit));
            // This warning does not disable the start button; in this code only equipment locks do
            // that.
            if (bulk != null && bulk.Metin("durum") != "onayli")
                govde.Children.Add(Ui.Uyari("Bulk parti onaylı değil (" + Fz.SecimAdi(app, "lot", "durum", bulk["durum"]) + "): bulk QC kararı ve teknik sorumlu serbest bırakması beklenmeden dolum başlatılamaz.", "uyari"));
            if (yazabilir)
            {
                // The line-clearance checkbox starts ticked when hat_temiz is stored as 1, and its
                // state is saved as 1 or 0 together with the move to dolumda.
                var hat = Ui.OnayKutusu("Hat temizliği yapıldı, önceki ürünün ambalaj / etiketi hattan kaldırıldı (line clearance)", e.Tam("hat_temiz") == 1);
                var bastir = Ui.Buton("Dolumu başlat", "ana", "ileri", () => calistir(() =>
                {
                    app.Kaydet("dolum_emri", new Kayit { ["durum"] = "dolumda", ["hat_temiz"] = hat.Deger ? 1 : 0 }, id);
                }, "Dolum başladı."));
                bastir.IsEnabled = kilit.Count == 0;
                govde.Children.Add(Ui.Kart(Ui.Dikey(12, hat, bastir), "Hat hazırlığı"));
            }
        }
        if (d == "dolumda" && yazabilir)
        {
            var ilkUrun = Ui.OnayKutusu("İlk ürün kontrolü: lot no, SKT/PAO baskısı, etiket konumu, kapak torku uygun", e.Tam("ilk_urun_kontrol") == 1);
            var daraAlani = Ui.Sayi("Ambalaj darası (g)", e.OndalikVeyaNull("dara_g"), 2, null, false);
            daraAlani.SabitBasamak = false;
            // Gross sample weights are stored as the raw text typed; the ℮ figures shown below
            // come from the saved order fields, so they change only after a save and redraw.
            var olcumlerAlani = Ui.UzunMetin("Numune brüt ağırlıkları (g) — boşlukla ayırın, n = 20 önerilir", e.Metin("net_olcumler"), null, false);
            var olcum = Ui.Dikey(10, ilkUrun, Ui.Form((daraAlani, AlanGenisligi.Yarim), (olcumlerAlani, AlanGenisligi.Tam)));
            // The ℮ summary appears only once a sample count has been stored, and shows in green
            // only when net_sonuc is uygun.
            if (e.Tam("numune_n") > 0)
                olcum.Children.Add(Ui.Uyari("℮: n = " + e.Tam("numune_n").ToString(Inv) + ", ortalama net " + Tr.SayiKisa(e["ortalama_net"], 2) + " g (Qn " + Tr.SayiKisa(e["qn_g"], 2) + " g, TNE " + Tr.SayiKisa(e["tne_g"], 1) + " g) · Qn−TNE altı: " + e.Tam("t1_hata").ToString(Inv) + " · Qn−2TNE altı: " + e.Tam("t2_hata").ToString(Inv) + " → " + Fz.SecimAdi(app, "dolum_emri", "net_sonuc", e["net_sonuc"]),
                    netSonuc == "uygun" ? "basari" : "hata"));
            govde.Children.Add(Ui.Kart(olcum, "℮ net miktar kontrolü"));

            var dolulanAlani = Adet("Dolulan (sağlam) adet", e["dolulan_adet"]);
            var fireAlani = Adet("Fire adet", e["fire_adet"]);
            var numuneAlani = Adet("QC numune", e["numune_adet"]);
            var sahitAlani = Adet("Şahit numune", e["sahit_adet"]);
            var kullanilanBulkAlani = Ui.Sayi("Kullanılan bulk (kg)", e.OndalikVeyaNull("kullanilan_bulk_kg"), 3, null, false);
            kullanilanBulkAlani.SabitBasamak = false;
            govde.Children.Add(Ui.Kart(Ui.Form((dolulanAlani, AlanGenisligi.Yarim), (fireAlani, AlanGenisligi.Yarim), (numuneAlani, AlanGenisligi.Yarim), (sahitAlani, AlanGenisligi.Yarim), (kullanilanBulkAlani, AlanGenisligi.Yarim)), "Sayımlar"));

            var girdiler = new List<SarfGirdisi>();
            var satirlar = new List<object[]>();
            foreach (var s in kalemler)
            {
                Kayit? amb = Fz.Satir(app, "malzeme", s["malzeme_id"]);
                // Packaging lots come from FEFO for the filling date and the customer of the
                // linked order, if any, with the flag always true here.
                var secenekler = Fz.FefoLotlar(app, s.Tam("malzeme_id"), e.Metin("dolum_tarihi"), siparis?.Tam("cari_id"), true)
                    .Select(l => new SecimOgesi(l.Id.ToString(Inv),
                        l.Metin("lot_no") + " · " + Tr.SayiKisa(l["kalan_miktar"], 4) + " adet" + (l.Metin("sahip") == "musteri_emaneti" ? " · emanet" : "")))
                    .ToList();
                // A stored lot that is no longer offered is appended so the picker keeps showing
                // it.
                if (!s.Bos("lot_id") && secenekler.All(x => x.Deger != s.Metin("lot_id")))
                    secenekler.Add(new SecimOgesi(s.Metin("lot_id"), app.GorunumAdi("lot", s.Tam("lot_id"))));
                var lotAlani = Ui.Secim(null, secenekler, s.Bos("lot_id") ? null : s.Metin("lot_id"), "Lot");
                lotAlani.MinWidth = 200;
                // The issued count defaults to the theoretical count when nothing has been issued
                // yet.
                var g = new SarfGirdisi(s, lotAlani,
                    Adet(null, s["verilen_adet"] ?? s["teorik_adet"], 80),
                    Adet(null, s["kullanilan_adet"], 80),
                    Adet(null, s["fire_adet"], 70),
                    Adet(null, s["iade_adet"], 70));
                girdiler.Add(g);

                string ad = amb?.Metin("ad") ?? "";
                object adHucre = s.Tam("basili") == 1 ? Ui.Yatay(6, Ui.Yazi(ad, false, 13), Ui.Rozet("Basılı", "mor")) : ad;
                // The difference shown is the stored mutabakat_farki, not one computed from the
                // fields being edited, so it updates only after a save; any non-zero value is
                // drawn as an error.
                long fark = s.Tam("mutabakat_farki");
                object farkHucre = fark != 0
                    ? FzArayuz.Sag(FzArayuz.HataYazi(fark.ToString(Inv)))
                    : FzArayuz.Sag(FzArayuz.OkYazi("0"));
                // The cell order must match the columns of the packaging table below.
                satirlar.Add(new object[] { adHucre, lotAlani, Tr.SayiBicim(s["teorik_adet"], 0), g.Ver, g.Kul, g.Fire, g.Iade, farkHucre });
            }
            govde.Children.Add(Ui.Kart(Ui.Dikey(10,
                Ui.GenisTablo(Ui.Tablo(
                    new TabloSutunu[]
                    {
                        new("Ambalaj", false, "2*", 200, true),
                        new("Lot", false, "2*", 210, false),
                        new("Teorik", true, "Auto", 0, false),
                        new("Verilen", false, "Auto", 0, false),
                        new("Kullanılan", false, "Auto", 0, false),
                        new("Fire", false, "Auto", 0, false),
                        new("İade", false, "Auto", 0, false),
                        new("Fark", true, "Auto", 0, false)
                    },
                    satirlar, null, null, "Ürünün ambalaj reçetesi yok."), 1000),
                Ui.Ipucu("Basılı malzemede (etiket, kutu) fark sıfır olmalı; diğerlerinde verilen miktarın %0,5'i aşılamaz.")),
                "Ambalaj sarfı ve mutabakat"));

            // Both buttons save the same header and packaging rows; only durum differs, dolumda to
            // keep working or tamamlandi to close. All counts are rounded with TamYuvarla, and
            // everything is sent in one app.Kaydet call through calistir.
            void KapanisKaydet(bool kapat)
            {
                // Blank measurement text is saved as null rather than as an empty string.
                string olcumler = Fz.Metin(olcumlerAlani.Deger);
                var veri = new Kayit
                {
                    ["durum"] = kapat ? "tamamlandi" : "dolumda",
                    ["ilk_urun_kontrol"] = ilkUrun.Deger ? 1 : 0,
                    ["dara_g"] = daraAlani.Deger,
                    ["net_olcumler"] = olcumler.Length > 0 ? olcumler : null,
                    ["dolulan_adet"] = TamYuvarla(dolulanAlani.Deger),
                    ["fire_adet"] = TamYuvarla(fireAlani.Deger),
                    ["numune_adet"] = TamYuvarla(numuneAlani.Deger),
                    ["sahit_adet"] = TamYuvarla(sahitAlani.Deger),
                    ["kullanilan_bulk_kg"] = kullanilanBulkAlani.Deger
                };
                // Each packaging row is saved from a copy of the loaded row with the selected lot
                // (0 becomes null) and the four rounded counts.
                var kalemler = girdiler.Select(g =>
                {
                    var v = g.Satir.Kopya();
                    long lotId = Cevir.Tam(g.Lot.SeciliDeger);
                    v["lot_id"] = lotId != 0 ? lotId : null;
                    v["verilen_adet"] = TamYuvarla(g.Ver.Deger);
                    v["kullanilan_adet"] = TamYuvarla(g.Kul.Deger);
                    v["fire_adet"] = TamYuvarla(g.Fire.Deger);
                    v["iade_adet"] = TamYuvarla(g.Iade.Deger);
                    return v;
                }).ToList();
                calistir(() => app.Kaydet("dolum_emri", veri, id, kalemler), kapat
                    ? "Dolum kapatıldı: mamul lot karantinada açıldı, bulk ve ambalaj tüketimleri yazıldı, mamul QC kaydı oluştu."
                    : "Dolum bilgileri kaydedildi; ℮ değerlendirmesi güncellendi.");
            }

            govde.Children.Add(Ui.Yatay(8,
                Ui.Buton("Kaydet ve ℮ değerlendir", "ikincil", "kaydet", () => KapanisKaydet(false)),
                Ui.Buton("Dolumu kapat", "basari", "onay", () => KapanisKaydet(true))));
        }
        else if (d == "tamamlandi")
        {
            // A completed order links to the finished-goods lot when one is set, otherwise it
            // shows a dash.
            UIElement mamulLot = Ui.Yazi("—", false, 13);
            if (!e.Bos("mamul_lot_id"))
            {
                long lotId = e.Tam("mamul_lot_id");
                mamulLot = FzArayuz.Bag(app.GorunumAdi("lot", lotId), "lot", lotId);
            }
            // Filling yield shows a dash when it is null, and over-fill cost falls back to 0 ₺.
            govde.Children.Add(Ui.Kart(FzArayuz.Tanim(2, ("Dolulan / fire / numune", Tr.SayiBicim(e["dolulan_adet"], 0) + " / " + Tr.SayiBicim(e["fire_adet"], 0) + " / " + Tr.SayiBicim(e["numune_adet"], 0)),
                    ("Dolum verimi", e["dolum_verim_yuzde"] != null ? "%" + Tr.SayiKisa(e["dolum_verim_yuzde"], 1) : "—"),
                    ("Fazla dolum maliyeti", Tr.ParaBicim(e["fazla_dolum_maliyet"] ?? 0m, "₺")), ("Mamul lot", mamulLot)), "Sonuç"));
        }
        var icerik = new SayfaIcerigi(govde, "Atölye — dolum " + e.Metin("no"))
        {
            AltBaslik = urun?.Metin("ad") ?? ""
        };
        icerik.Aksiyonlar.AddRange(aksiyonlar);
        return icerik;
    }
}
