/*
 * Runs the program's jobs end to end on demo data through the Uygulama and Fz calls the pages use.
 * It covers weighing and closing a production order, closing a filling order, tracing lots both
 * ways with a recall block, marking shipments in uts_verme_durumu, the MRP, consignment and cost
 * reports, order totals, save-time rules and screen scenarios. Most tests read the stored rows
 * back and recompute the expected figure from the same inputs, so a changed formula or rounding
 * step shows as an exact mismatch. Each test builds its own Ortam.Demo application.
 */
using CY.Veri;

namespace Formuliz.Tests;

/// <summary>The program's jobs, run through the calls the workshop, traceability and quality pages make.</summary>
public class IsTestleri {
    /// <summary>
    /// Any user id will do; it is recorded as kontrol_eden on weighing lines whose material
    /// Fz.MalzemeKritik marks as critical.
    /// </summary>
    private static long Kullanici(Uygulama app) => app.Kullanicilar(false).Keys.First();

    /// <summary>
    /// Returns the first row of the query; the null-forgiving operator only silences the compiler,
    /// so a missing row fails later at first use.
    /// </summary>
    private static Kayit Tek(Uygulama app, string sql, params object?[] p) => app.Db.Satir(sql, p)!;

    // The quality desk's path for a quarantined bulk: results entered, "uygun" decision, release.
    private static void BulkSerbestBirak(Uygulama app, long lotId) {
        // Takes the lot's analysis with the highest id, which is the one the batch or filling
        // close opened.
        long qc = app.Db.DegerTam("SELECT `id` FROM `kalite_analiz` WHERE `lot_id` = ? ORDER BY `id` DESC LIMIT 1", lotId);
        var satirlar = app.Kalemler("kalite_analiz", qc);
        // Lines with a spec limit get the midpoint of min and max as their result, e.g. min 5.0
        // and max 6.0 give 5.5; lines without limits are marked uygun directly.
        foreach (var s in satirlar)
            if (s["spec_min"] != null || s["spec_max"] != null) s["sonuc_sayi"] = (s.Ondalik("spec_min") + s.Ondalik("spec_max")) / 2;
            else s["uygun"] = "uygun";
        // The decision is saved together with the edited result lines, and only after that is the
        // lot set to onayli.
        app.Kaydet("kalite_analiz", new Kayit { ["karar"] = "uygun" }, qc, satirlar);
        app.Kaydet("lot", new Kayit { ["durum"] = "onayli" }, lotId);
    }

    [Fact]
    public void UretimEmriTartimdanPartiKapanisinaGider() {
        var app = Ortam.Demo();
        var e = app.Listele("uretim_emri", new Kosul { ["durum"] = "planlandi" }).First();
        // The demo's planned batch waits for its kettle, which today's batch left dirty: clean it first.
        app.Kaydet("gmp_kayit", new Kayit { ["tur"] = "temizlik", ["ekipman_id"] = e["kazan_id"], ["baslik"] = "Kazan temizliği", ["sonuc"] = "uygun", ["tarih_saat"] = Tr.Simdi() });
        // After the cleaning record the kettle must report no locks, or the weighing below could
        // not start.
        Assert.Empty(Fz.EkipmanKilit(app, Fz.Satir(app, "ekipman", e["kazan_id"])));

        var satirlar = app.Kalemler("uretim_emri", e.Id);
        foreach (var s in satirlar) {
            Assert.False(s.Bos("lot_id"));
            // Weighing exactly the theoretical amount keeps the total predictable for the yield
            // check at the end.
            s["tartilan_kg"] = s["teorik_kg"];
            s["tartim_zamani"] = Tr.Simdi();
            if (Fz.MalzemeKritik(app, Fz.Satir(app, "malzeme", s["malzeme_id"])!)) s["kontrol_eden"] = Kullanici(app);
        }
        // Saving status tartimda with the lines is what turns the kettle to kullanimda, as
        // asserted next.
        app.Kaydet("uretim_emri", new Kayit { ["durum"] = "tartimda" }, e.Id, satirlar);
        Assert.Equal("kullanimda", Fz.Satir(app, "ekipman", e["kazan_id"])!.Metin("temizlik_durumu"));
        app.Kaydet("uretim_emri", new Kayit { ["durum"] = "uretimde" }, e.Id, app.Kalemler("uretim_emri", e.Id));
        // Bulk is 99 % of the weighed mass rounded to one decimal, e.g. 100 kg weighed gives 99.0
        // kg and an expected yield of 99.00 %.
        decimal tartilan = satirlar.Sum(s => s.Ondalik("tartilan_kg")), bulkKg = Fz.Yuvarla(tartilan * 0.99m, 1);
        app.Kaydet("uretim_emri", new Kayit { ["durum"] = "tamamlandi", ["gerceklesen_bulk_kg"] = bulkKg, ["ph_sonuc"] = 5.6m, ["proses_notu"] = "Faz A 75 °C" }, e.Id);

        e = Fz.Satir(app, "uretim_emri", e.Id)!;
        var bulk = Fz.Satir(app, "lot", e["bulk_lot_id"])!;
        Assert.Equal(("bulk", "karantina", bulkKg), (bulk.Metin("lot_turu"), bulk.Metin("durum"), bulk.Ondalik("kalan_miktar")));
        // Each weighing line's lot must hold tartim_tuketim movements for this order that add up
        // to minus the weighed amount.
        foreach (var s in satirlar)
            Assert.Equal(-s.Ondalik("tartilan_kg"), app.Db.DegerOndalik("SELECT SUM(`miktar`) FROM `lot_hareket` WHERE `lot_id` = ? AND `tur` = 'tartim_tuketim' AND `kaynak_id` = ?", s["lot_id"], e.Id));
        var qc = Tek(app, "SELECT * FROM `kalite_analiz` WHERE `lot_id` = ?", bulk.Id);
        Assert.Equal(("bulk", "beklemede"), (qc.Metin("analiz_turu"), qc.Metin("karar")));
        Assert.NotEmpty(app.Kalemler("kalite_analiz", qc.Id));
        Assert.Equal(tartilan, e.Ondalik("toplam_tartilan_kg"));
        // Yield is bulk over weighed mass times 100, rounded to 2 decimals, and the order also
        // stores the weighed total.
        Assert.Equal(Fz.Yuvarla(bulkKg / tartilan * 100m, 2), e.Ondalik("verim_yuzde"));
    }

    [Fact]
    public void DolumEmriKapanistaMamulLotVeMutabakatFarkiYazar() {
        var app = Ortam.Demo();
        var d = app.Listele("dolum_emri", new Kosul { ["durum"] = "planlandi" }).First();
        // Releases the filling order's bulk lot through the quality path before filling starts
        // with a clean line.
        BulkSerbestBirak(app, d.Tam("bulk_lot_id"));
        app.Kaydet("dolum_emri", new Kayit { ["durum"] = "dolumda", ["hat_temiz"] = 1 }, d.Id);

        var urun = Fz.Satir(app, "urun", d["urun_id"])!;
        // Every net reading is the product's qn_g plus 0.5 g, and each gross reading is that plus
        // the 30 g tare.
        decimal dara = 30m, net = urun.Ondalik("qn_g") + 0.5m;
        long dolulan = 250; // the customer's bottles in stock cover only part of the planned count
        var satirlar = app.Kalemler("dolum_emri", d.Id);
        foreach (var s in satirlar) {
            // Each packaging line uses the fill count times the product's per-unit quantity for
            // that material, rounded up. With 1 per unit that is 250, issued 262 with 2 scrap and
            // 10 returned, so the line balances.
            long kul = (long)Math.Ceiling(dolulan * app.Db.DegerOndalik("SELECT `adet_birim` FROM `urun_ambalaj` WHERE `urun_id` = ? AND `malzeme_id` = ?", urun.Id, s["malzeme_id"]));
            (s["verilen_adet"], s["kullanilan_adet"], s["fire_adet"], s["iade_adet"]) = (kul + 12, kul, 2L, 10L);
        }
        // One unprinted line is a unit short on return: an allowed difference that must be stored.
        var basilmamis = satirlar.First(s => s.Tam("basili") != 1);
        // Issued 262, used 250, scrap 2 and now 9 returned leaves 1 unit unaccounted; that 1 is
        // the mutabakat_farki expected on this line, and 0 elsewhere.
        basilmamis["iade_adet"] = basilmamis.Tam("iade_adet") - 1;
        app.Kaydet("dolum_emri", new Kayit {
            ["durum"] = "tamamlandi", ["ilk_urun_kontrol"] = 1, ["dara_g"] = dara,
            ["net_olcumler"] = string.Join(" ", Enumerable.Repeat((dara + net).ToString(System.Globalization.CultureInfo.InvariantCulture), 20)),
            ["dolulan_adet"] = dolulan, ["fire_adet"] = 5L, ["numune_adet"] = 8L, ["sahit_adet"] = 2L,
            ["kullanilan_bulk_kg"] = Fz.Yuvarla((dolulan + 8) * net / 1000m + 0.5m, 1),
        }, d.Id, satirlar);

        d = Fz.Satir(app, "dolum_emri", d.Id)!;
        Assert.Equal("uygun", d.Metin("net_sonuc"));
        var mamul = Fz.Satir(app, "lot", d["mamul_lot_id"])!;
        Assert.Equal(("mamul", "karantina", dolulan), (mamul.Metin("lot_turu"), mamul.Metin("durum"), mamul.Tam("kalan_miktar")));
        // The bulk lot's dolum_tuketim movements must add up to minus the bulk used stored on the
        // order.
        Assert.Equal(-d.Ondalik("kullanilan_bulk_kg"), app.Db.DegerOndalik("SELECT SUM(`miktar`) FROM `lot_hareket` WHERE `lot_id` = ? AND `tur` = 'dolum_tuketim'", d["bulk_lot_id"]));
        Assert.Equal("mamul", Tek(app, "SELECT * FROM `kalite_analiz` WHERE `lot_id` = ?", mamul.Id).Metin("analiz_turu"));
        foreach (var s in app.Kalemler("dolum_emri", d.Id)) {
            Assert.Equal(s.Id == basilmamis.Id ? 1L : 0L, s.Tam("mutabakat_farki"));
            // Checked apart from the value so that a balanced line holds a stored 0 rather than an
            // empty column.
            Assert.NotNull(s["mutabakat_farki"]);
            Assert.Equal(-s.Tam("kullanilan_adet"), app.Db.DegerTam("SELECT SUM(`miktar`) FROM `lot_hareket` WHERE `lot_id` = ? AND `kaynak_id` = ? AND `tur` = 'dolum_tuketim'", s["lot_id"], d.Id));
        }
    }

    [Fact]
    public void IzlenebilirlikIleriGeriVeGeriCagirmaBlokaji() {
        var app = Ortam.Demo();
        // Takes the shipment line of the lowest shipment id, with the customer id joined in from
        // the header.
        var sevk = Tek(app, "SELECT sk.*, s.`cari_id` FROM `sevkiyat_kalem` sk JOIN `sevkiyat` s ON s.`id` = sk.`sevkiyat_id` ORDER BY s.`id` LIMIT 1");
        // The backward trace from the shipped lot must reach its filling, the production order
        // behind it, one tartim input per weighing line and at least one sarf input.
        var geri = Fz.IzGeri(app, sevk.Tam("lot_id"))!;
        Assert.NotNull(geri.Dolum);
        Assert.Equal(geri.Dolum["uretim_emri_id"], geri.Emir.Id);
        Assert.Equal(app.Kalemler("uretim_emri", geri.Emir.Id).Count, geri.Girdiler.Count(g => g.Kaynak == "tartim"));
        Assert.Contains(geri.Girdiler, g => g.Kaynak == "sarf");
        long hammadde = geri.Girdiler.First(g => g.Kaynak == "tartim").LotId;

        // The forward trace from one weighed raw-material lot must reach the same order, bulk,
        // finished lot, shipment and customer; Piyasadaki must equal the units on the traced
        // shipments.
        var ileri = Fz.IzIleri(app, hammadde)!;
        Assert.Contains(geri.Emir.Id, ileri.Emirler);
        Assert.Contains(geri.Emir.Tam("bulk_lot_id"), ileri.Bulklar);
        Assert.Contains(sevk.Tam("lot_id"), ileri.Mamuller);
        Assert.Contains(ileri.Sevkler, s => s.Id == sevk.Id);
        Assert.Contains(ileri.Musteriler, m => m.CariId == sevk.Tam("cari_id") && m.Adet >= sevk.Tam("adet"));
        Assert.Equal(ileri.Sevkler.Sum(s => s.Tam("adet")), ileri.Piyasadaki);

        // Only lots in onayli or karantina count as open; the number GeriCagirmaBlokla returns
        // inside Db.Islem must equal that count, and each of them ends up bloke with the given
        // reason.
        var ids = ileri.Mamuller.Concat(ileri.Bulklar).Append(hammadde).Distinct().ToList();
        var acik = ids.Where(id => Fz.Satir(app, "lot", id)!.Metin("durum") is "onayli" or "karantina").ToList();
        int n = 0;
        app.Db.Islem(() => n = Fz.GeriCagirmaBlokla(app, ileri, "CİE incelemesi"));
        Assert.Equal(acik.Count, n);
        Assert.True(n > 0);
        foreach (var id in acik) Assert.Equal(("bloke", "CİE incelemesi"), (Fz.Satir(app, "lot", id)!.Metin("durum"), Fz.Satir(app, "lot", id)!.Metin("durum_nedeni")));
    }

    [Fact]
    public void SevkiyatlarUtsyeBildirildiIsaretlenir() {
        var app = Ortam.Demo();
        var bekleyen = app.Listele("sevkiyat", new Kosul { ["durum"] = "sevk_edildi", ["uts_verme_durumu"] = "bekliyor" });
        Assert.NotEmpty(bekleyen);
        var idler = bekleyen.Select(s => s.Id).ToList();
        // Finished-lot stock is captured before the re-save so the test can show it stays the
        // same.
        decimal stok = app.Db.DegerOndalik("SELECT SUM(`kalan_miktar`) FROM `lot` WHERE `lot_turu` = 'mamul'");
        app.Db.Islem(() => { foreach (long sid in idler) app.Kaydet("sevkiyat", new Kayit { ["uts_verme_durumu"] = "bildirildi" }, sid); });
        Assert.Empty(app.Listele("sevkiyat", new Kosul { ["durum"] = "sevk_edildi", ["uts_verme_durumu"] = "bekliyor" }));
        Assert.All(idler, id => Assert.Equal(("sevk_edildi", "bildirildi"), (Fz.Satir(app, "sevkiyat", id)!.Metin("durum"), Fz.Satir(app, "sevkiyat", id)!.Metin("uts_verme_durumu"))));
        // Re-saving a shipped note books no second stock movement.
        Assert.Equal(stok, app.Db.DegerOndalik("SELECT SUM(`kalan_miktar`) FROM `lot` WHERE `lot_turu` = 'mamul'"));
    }

    [Fact]
    public void RaporlarMrpEmanetVeMaliyetRakamlariniVerir() {
        var app = Ortam.Demo();
        var mrp = Fz.Mrp(app);
        var u = mrp.Urunler.First(x => x.Uretilecek > 0);
        Assert.True(u.BulkGerek > 0);
        // Bulk needed is units to produce × target fill grams / 1000, plus 1.5 %; e.g. 1000 units
        // at 200 g give 203 kg.
        Assert.Equal(u.Uretilecek * u.Urun.Ondalik("hedef_dolum_g") / 1000m * 1.015m, u.BulkGerek);
        Assert.Contains(mrp.Malzemeler, m => m.Brut > 0 && m.Malzeme.Metin("malzeme_turu") != "ambalaj");

        var emanet = Fz.EmanetMutabakat(app);
        Assert.NotEmpty(emanet);
        Assert.Contains(emanet, r => r.Tuketim > 0);
        foreach (var r in emanet) {
            // Remaining consignment stock per customer and material must equal the sum over such
            // lots, and Asim is true exactly when the scrap rate exceeds the allowed one.
            Assert.Equal(app.Db.DegerOndalik("SELECT COALESCE(SUM(`kalan_miktar`),0) FROM `lot` WHERE `sahip` = 'musteri_emaneti' AND `sahip_cari_id` = ? AND `malzeme_id` = ?", r.CariId, r.MalzemeId), r.Kalan);
            Assert.Equal(r.FireOrani > r.Izinli, r.Asim);
        }

        var urun = Fz.Satir(app, "urun", app.Db.DegerTam("SELECT `id` FROM `urun` WHERE `aktif_formul_id` IS NOT NULL ORDER BY `id` LIMIT 1"))!;
        var m = Fz.UrunMaliyet(app, urun);
        Assert.True(m.Bulk > 0);
        // Bulk cost per unit is cost per kg × fill grams / 1000 plus 2 %, rounded to 4 decimals,
        // e.g. 50 per kg at 200 g gives 10.2; the total must match the four parts to 3 decimals.
        Assert.Equal(Fz.Yuvarla(m.KgMaliyet * urun.Ondalik("hedef_dolum_g") / 1000m * 1.02m, 4), m.Bulk);
        Assert.Equal(m.Toplam, m.Bulk + m.Ambalaj + m.Iscilik + m.Genel, 3);
    }

    [Fact]
    public void SiparisKarVeToplamlariKayittaSaklanir() {
        var app = Ortam.Demo();
        var urunler = app.Listele("urun", new Kosul { ["aktif_formul_id !="] = null }).Take(2).ToList();
        // 500 units at 40 and 1000 units at 41 give a subtotal of 61 000 over 1500 units.
        var kalemler = urunler.Select((u, i) => new Kayit { ["urun_id"] = u.Id, ["adet"] = 500L * (i + 1), ["birim_fiyat"] = 40m + i }).ToList();
        long id = app.Kaydet("siparis", new Kayit { ["cari_id"] = app.Db.DegerTam("SELECT `id` FROM `cari` LIMIT 1"), ["tarih"] = Tr.Bugun(), ["durum"] = "teklif", ["kdv_orani"] = 20, ["kurulum_maliyeti"] = 1000m }, null, kalemler);

        decimal Maliyet() => kalemler.Sum(k => k.Ondalik("adet") * Fz.UrunMaliyet(app, urunler.First(u => u.Id == k.Tam("urun_id"))).Toplam);
        decimal ara = kalemler.Sum(k => k.Ondalik("adet") * k.Ondalik("birim_fiyat"));
        var s = Fz.Satir(app, "siparis", id)!;
        // Margin is subtotal over (product cost + setup cost) minus 1, in percent, e.g. 61 000
        // over 50 000 gives 22.00; 20 % VAT on 61 000 gives 12 200 and a total of 73 200.
        Assert.Equal(Fz.Yuvarla((ara / (Maliyet() + 1000m) - 1) * 100, 2), s.Ondalik("kar_yuzde"));
        Assert.Equal((ara, Fz.Yuvarla(ara * 0.2m, 2), Fz.Yuvarla(ara * 1.2m, 2), 1500L),
            (s.Ondalik("ara_toplam"), s.Ondalik("kdv_tutar"), s.Ondalik("genel_toplam"), s.Tam("toplam_adet")));
        Assert.All(app.Kalemler("siparis", id), k => Assert.Equal(k.Ondalik("adet") * k.Ondalik("birim_fiyat"), k.Ondalik("tutar")));

        // A header-only save (no lines sent) recomputes from the stored lines.
        app.Kaydet("siparis", new Kayit { ["kurulum_maliyeti"] = 3000m }, id);
        s = Fz.Satir(app, "siparis", id)!;
        Assert.Equal(Fz.Yuvarla((ara / (Maliyet() + 3000m) - 1) * 100, 2), s.Ondalik("kar_yuzde"));
        Assert.Equal((ara, 1500L), (s.Ondalik("ara_toplam"), s.Tam("toplam_adet")));

        // A line whose quantity and price change, at the same product cost, gets its cost amount and margin anew.
        var satirlar = app.Kalemler("siparis", id);
        (satirlar[0]["adet"], satirlar[0]["birim_fiyat"]) = (800L, 55m);
        // The empty header with edited lines keeps the line's unit cost, so maliyet_tutar becomes
        // 800 × unit cost and the line margin becomes 55 over unit cost minus 1.
        app.Kaydet("siparis", new Kayit(), id, satirlar);
        var k0 = app.Kalemler("siparis", id)[0];
        decimal birim = k0.Ondalik("birim_maliyet");
        Assert.Equal((Fz.Yuvarla(birim * 800m, 2), Fz.Yuvarla((55m / birim - 1) * 100, 2)), (k0.Ondalik("maliyet_tutar"), k0.Ondalik("kar_yuzde")));
    }

    [Fact]
    public void KayitKurallariGtinBilesenToplamiVeArsivFormulluEmirIptali() {
        var app = Ortam.Demo();
        // GTIN: a wrong check digit and a bare 12-digit code are refused; a completed one is stored without spaces.
        Kayit Urun(string gtin) => new() { ["ad"] = "GTIN ürünü " + gtin, ["nominal_miktar"] = 100, ["nominal_birim"] = "ml", ["raf_omru_ay"] = 24, ["aktif"] = 1, ["gtin"] = gtin };
        // GtinTamamla appends the check digit to the 12 digits; raising that digit by one, with 9
        // wrapping to 0, gives a code that must be refused.
        string tam = Fz.GtinTamamla("869000000012");
        string yanlis = tam[..12] + ((tam[12] - '0' + 1) % 10);
        Assert.Contains("GTIN-13", Assert.Throws<Hata>(() => app.Kaydet("urun", Urun(yanlis))).Message);
        Assert.Throws<Hata>(() => app.Kaydet("urun", Urun("869000000012")));
        // The code is sent with a space after the first three digits and must be stored without
        // it.
        long uid = app.Kaydet("urun", Urun(tam[..3] + " " + tam[3..]));
        Assert.Equal(tam, Fz.Satir(app, "urun", uid)!.Metin("gtin"));
        // Renaming alone still saves, so the duplicate check does not count the record's own code,
        // while a new active product with the same code is refused.
        app.Kaydet("urun", new Kayit { ["ad"] = "GTIN ürünü (yeni ad)" }, uid);
        Assert.Contains("başka bir aktif", Assert.Throws<Hata>(() => app.Kaydet("urun", Urun(tam))).Message);

        // Component total: 100 % saves quietly, 90 % warns; the total is stored either way.
        var uyarilar = new List<string>();
        // Collects only uyari notices and is cleared after the component checks so later saves
        // here report nothing.
        app.BildirimHedefi = (tur, mesaj) => { if (tur == "uyari") uyarilar.Add(mesaj); };
        List<Kayit> Bilesen(params decimal[] oranlar) => oranlar.Select((o, i) => new Kayit { ["inci_adi"] = "Bilesen " + i, ["oran_yuzde"] = o }).ToList();
        long m = app.Kaydet("malzeme", new Kayit { ["ad"] = "Karışım hammadde", ["malzeme_turu"] = "hammadde", ["birim"] = "kg" }, null, Bilesen(60, 40));
        Assert.Empty(uyarilar);
        Assert.Equal(100m, Fz.Satir(app, "malzeme", m)!.Ondalik("bilesen_toplam"));
        // Lines of 50 and 40 make 90 %, which warns yet is still stored.
        app.Kaydet("malzeme", new Kayit(), m, Bilesen(50, 40));
        Assert.Contains(uyarilar, u => u.Contains("%90"));
        Assert.Equal(90m, Fz.Satir(app, "malzeme", m)!.Ondalik("bilesen_toplam"));
        app.BildirimHedefi = null;

        // A lot received without a receipt date opens its stock ledger at the time of saving.
        long lot = app.Kaydet("lot", new Kayit { ["lot_turu"] = "hammadde", ["malzeme_id"] = m, ["giris_miktari"] = 25m, ["birim"] = "kg" });
        string acilis = app.Db.DegerMetin("SELECT `tarih_saat` FROM `lot_hareket` WHERE `lot_id` = ? AND `tur` = 'giris'", lot)!;
        // Only the date prefix is compared, since the movement also stores a time.
        Assert.StartsWith(Tr.Bugun(), acilis);

        // An open order whose formula was archived by freezing a newer version can still be cancelled.
        var e = app.Listele("uretim_emri", new Kosul { ["durum"] = "planlandi" }).First();
        // Freezing the new version with a change-control record moves the order's old formula to
        // arsiv; the old order can still be cancelled, but a new order on that formula is refused.
        long v2 = Fz.FormulYeniVersiyon(app, Fz.Satir(app, "formul", e["formul_id"])!);
        long degisiklik = app.Kaydet("gmp_kayit", new Kayit { ["tur"] = "degisiklik_kontrol", ["baslik"] = "Yeni versiyon", ["durum"] = "devam" });
        app.Kaydet("formul", new Kayit { ["durum"] = "dondurulmus", ["degisiklik_kaydi_id"] = degisiklik }, v2);
        Assert.Equal("arsiv", Fz.Satir(app, "formul", e["formul_id"])!.Metin("durum"));
        app.Kaydet("uretim_emri", new Kayit { ["durum"] = "iptal" }, e.Id);
        Assert.Equal("iptal", Fz.Satir(app, "uretim_emri", e.Id)!.Metin("durum"));
        var yeni = new Kayit { ["urun_id"] = e["urun_id"], ["formul_id"] = e["formul_id"], ["parti_kg"] = 50, ["planlanan_tarih"] = Tr.Bugun(), ["kazan_id"] = e["kazan_id"], ["emir_turu"] = "ticari" };
        Assert.Contains("dondurulmuş formülden", Assert.Throws<Hata>(() => app.Kaydet("uretim_emri", yeni)).Message);
    }

    [Fact]
    public void EkranSenaryolariSayfaninOkuduguKayitlariAdlandirir() {
        var app = Ortam.Demo();
        // Each scenario's parameters must name a record its target page can load; targets other
        // than the three pages must point to the qc, stabilite or uts section.
        var senaryolar = new FormulizSektoru().EkranSenaryolari(app).ToList();
        Assert.Equal(11, senaryolar.Count);
        foreach (var s in senaryolar) {
            var b = new CY.Arayuz.SayfaBaglami(app, CY.Arayuz.SayfaBaglami.Oku(s.Parametreler));
            switch (s.Hedef) {
                case "s:formul-masasi": Assert.NotNull(Fz.Satir(app, "formul", b.Al("f"))); break;
                case "s:atolye": Assert.NotNull(Fz.Satir(app, b.Al("v"), b.Al("id"))); break;
                case "s:izlenebilirlik": Assert.NotNull(Fz.Satir(app, "lot", b.Al("lot"))); break;
                default: Assert.Contains(b.Al("sek"), new[] { "qc", "stabilite", "uts" }); break;
            }
        }
    }

    [Fact]
    public void ListeSanalDegerleriVeSatirRenkleriniVerir() {
        var app = Ortam.Demo();
        // stok_onayli is computed at list time as the remaining quantity over approved lots of
        // that material.
        foreach (var m in app.Listele("malzeme"))
            Assert.Equal(app.Db.DegerOndalik("SELECT COALESCE(SUM(`kalan_miktar`),0) FROM `lot` WHERE `malzeme_id` = ? AND `durum` = 'onayli'", m.Id), m.Ondalik("stok_onayli"));
        // The lot row colour is sari for karantina and kirmizi for ret and bloke; at least one
        // active piece of equipment must report kullanima_uygun.
        var renk = app.Davranis.SatirRenkleri["lot"];
        Assert.All(app.Listele("lot", new Kosul { ["durum"] = "karantina" }), l => Assert.Equal("sari", renk(l, app)));
        Assert.All(app.Listele("lot", new Kosul { ["durum"] = new[] { "ret", "bloke" } }), l => Assert.Equal("kirmizi", renk(l, app)));
        Assert.NotEmpty(app.Listele("ekipman", new Kosul { ["durum"] = "aktif" }).Where(e => e.Tam("kullanima_uygun") == 1));
    }
}
