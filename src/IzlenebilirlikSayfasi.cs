/*
 * Renders a traceability page for one lot. It works out the lot from the page parameters, then
 * builds a summary and forward-trace tables, and for bulk or finished lots a backward trace of the
 * weighed and packaging inputs. If no lot can be resolved, it shows a search bar and a list of
 * recent bulk and finished lots instead. Every navigation goes through LotAc or LotAra, which
 * rewrite the page parameters and call Yenile, so Ciz runs again from scratch each time. Users
 * with the teknik_sorumlu permission also get a stock-block action and a mock recall drill form.
 * Both handlers re-check that permission when clicked and reload the page after success.
 */
using System.Diagnostics;
using System.Globalization;
using CY.Arayuz;
using CY.Veri;

// İzlenebilirlik. Bir lot seç, iki yönde izi çıkar: ileri (lot → parti → mamul → müşteri)
// ve geri (mamul → bulk → hammadde ve ambalaj lotları).
// Geri çağırma tatbikatı: süre girilir, sonuç gmp_kayit'a (tur=mock_recall) yazılır.
namespace Formuliz
{
    public static class IzlenebilirlikSayfasi
    {
        /// <summary>
        /// Invariant culture keeps counts and ids written into page parameters, hints and records
        /// free of the UI culture's formatting.
        /// </summary>
        private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        /// <summary>
        /// Returns the normalized text as a whole number only when it is numeric, otherwise 0.
        /// Missing, empty or malformed parameters all become 0, which Ciz treats as "no lot
        /// selected".
        /// </summary>
        static long Sayi(string s) { return Cevir.SayisalMi(Fz.Metin(s)) ? Cevir.Tam(Fz.Metin(s)) : 0; }

        public static object Ciz(Uygulama app, SayfaBaglami b)
        {
            int odak = 1;
            // Parametre: lot= (Excel aktarımları ?v=lot&id= de gelir). q= doğrudan numara.
            long lotId = Sayi(b.Al("lot"));
            // Resolution order: lot= is used first. Only when it yields 0 and v is exactly "lot"
            // is id= read instead.
            if (lotId == 0 && Fz.Metin(b.Al("v")) == "lot")
                lotId = Sayi(b.Al("id"));
            string qNo = Fz.Metin(b.Al("q"));
            // The text search runs only when neither parameter produced an id. It first looks for
            // an exact match on the lot number or the supplier lot number, taking the highest id.
            // Only if that finds nothing does it fall back to a substring match. For example, q =
            // "A12" picks a lot numbered "A12" before any "XA123".
            if (lotId == 0 && qNo.Length > 0)
            {
                // db.DegerTam: tek satır/tek sütun sorgu yardımcısı (boşsa 0).
                lotId = app.Db.DegerTam(
                    "SELECT `id` FROM `lot` WHERE `lot_no` = ? OR `tedarikci_lot_no` = ? ORDER BY `id` DESC LIMIT 1", qNo, qNo);
                if (lotId == 0)
                    lotId = app.Db.DegerTam(
                        "SELECT `id` FROM `lot` WHERE `lot_no` LIKE ? ORDER BY `id` DESC LIMIT 1", "%" + qNo + "%");
            }
            // Read once, at render time, and used only to decide whether the block and drill cards
            // are shown at all. The click handlers check the permission again.
            bool teknik = Fz.Yetkili(app, "teknik_sorumlu");

            var ara = Ui.Metin(null, qNo, "Lot no, parti no ya da tedarikçi lot no");
            ara.Width = 340;
            // Pressing Enter in the search box behaves the same as the button, so both paths go
            // through LotAra.
            ara.Kutu.KeyDown += (s, e) => { if (e.Key == System.Windows.Input.Key.Enter) LotAra(b, ara); };
            var aramaSatiri = Ui.Kart(Ui.Yatay(8, ara,
                Ui.Buton("İz çıkar", "ana", "harita", () => LotAra(b, ara))));

            // Both cases fall into the list view below: an id of 0, and an id whose row does not
            // load.
            Kayit lot = lotId != 0 ? Fz.Satir(app, "lot", lotId) : null;
            if (lot == null)
            {
                // Only mamul and bulk lots are listed, newest acceptance date first, capped at 15
                // rows.
                var son = app.Listele("lot", new Kosul { ["lot_turu"] = new[] { "mamul", "bulk" } },
                    "kabul_tarihi DESC", 15).ToList();
                var satirlar = son.Select(l => new object[] {
                    Ui.Baglanti(l.Metin("lot_no"), () => LotAc(b, l.Id)),
                    Ui.SecimRozeti(app, "lot", "lot_turu", l["lot_turu"]),
                    app.GorunumAdi("urun", l.Tam("urun_id")),
                    Tr.TarihBicim(l["kabul_tarihi"]),
                    Tr.SayiKisa(l["kalan_miktar"], 3) + " " + l.Metin("birim"),
                    Ui.SecimRozeti(app, "lot", "durum", l["durum"]) }).ToList();
                var sayfaDisi = Ui.Dikey(16, aramaSatiri);
                // The "not found" warning appears only when a search text was given and resolved
                // to nothing. A plain visit shows just the list.
                if (qNo.Length > 0)
                    sayfaDisi.Children.Add(Ui.Uyari("«" + qNo + "» için lot bulunamadı.", "uyari"));
                // The row-click handler indexes into son, so satirlar must keep the same order and
                // length as son.
                sayfaDisi.Children.Add(Ui.Kart(Ui.Tablo(new TabloSutunu[] {
                    new TabloSutunu("Lot"), new TabloSutunu("Tür"),
                    new TabloSutunu("Ürün", false, "2*"), new TabloSutunu("Tarih"),
                    new TabloSutunu("Kalan", true), new TabloSutunu("Durum") },
                    satirlar, null, i => LotAc(b, son[i].Id), "Henüz bulk / mamul lot yok.", true, null, true),
                    "Son bulk ve mamul lotlar"));
                return new SayfaIcerigi(sayfaDisi, null) { AltBaslik = "Bir lot seçin ya da numarasını okutun" };
            }

            // The stopwatch times only the two trace calls, not the rendering. The milliseconds
            // are shown in the summary hint and also written into the drill record's description.
            var sw = Stopwatch.StartNew();
            Fz.IleriIz ileri = Fz.IzIleri(app, lot.Id);
            string lotTuru = lot.Metin("lot_turu");
            // The backward trace is computed only for mamul and bulk lots. For any other type geri
            // stays null and the whole backward card is skipped.
            Fz.GeriIz geri = (lotTuru == "mamul" || lotTuru == "bulk") ? Fz.IzGeri(app, lot.Id) : null;
            sw.Stop();
            decimal sureMs = (decimal)sw.Elapsed.TotalMilliseconds;
            // Target minutes come from a sector setting, defaulting to 240 when it is unset. The
            // value is shown in the hint and used to grade a saved drill.
            long hedefDk = app.SektorAyarTam("mock_recall_hedef_dk", 240L);

            // ---- Lot özeti ----
            bool malzemeLotu = (lotTuru == "hammadde" || lotTuru == "ambalaj");
            // For hammadde and ambalaj lots the second row shows the material name; for every
            // other type it shows the product.
            var ozetSatirlari = new List<(string, object)>
            {
                ("Lot", Ui.Yatay(6, Ui.Kalin(lot.Metin("lot_no")),
                    Ui.SecimRozeti(app, "lot", "lot_turu", lot["lot_turu"]),
                    Ui.SecimRozeti(app, "lot", "durum", lot["durum"]))),
                (malzemeLotu ? "Malzeme" : "Ürün",
                    malzemeLotu ? app.GorunumAdi("malzeme", lot.Tam("malzeme_id")) : app.GorunumAdi("urun", lot.Tam("urun_id"))),
                ("Kabul / üretim", Tr.TarihBicim(lot["kabul_tarihi"]) + " · giriş "
                    + Tr.SayiKisa(lot["giris_miktari"], 3) + " " + lot.Metin("birim") + " · kalan "
                    + Tr.SayiKisa(lot["kalan_miktar"], 3)),
            };
            // The supplier row is added only when tedarikci_id is set. The supplier's own lot
            // number is appended only when present.
            if (!lot.Bos("tedarikci_id"))
                ozetSatirlari.Add(("Tedarikçi", app.GorunumAdi("cari", lot.Tam("tedarikci_id"))
                    + (lot.Bos("tedarikci_lot_no") ? "" : " · tedarikçi lot " + lot.Metin("tedarikci_lot_no"))));
            // Lots owned by a customer get a badge plus the owning account's name.
            if (lot.Metin("sahip") == "musteri_emaneti")
                ozetSatirlari.Add(("Sahiplik", Ui.Yatay(6, Ui.Rozet("Emanet", "mor", true),
                    Ui.Yazi(app.GorunumAdi("cari", lot.Tam("sahip_cari_id"))))));
            var ozet = Ui.Dikey(10, FzArayuz.Tanim(2, ozetSatirlari.ToArray()),
                Ui.Ipucu("İz " + Tr.SayiKisa(sureMs, 1) + " ms'de çıkarıldı (tatbikat hedefi " + hedefDk.ToString(Inv) + " dk)."));

            var govde = Ui.Dikey(16, aramaSatiri, Ui.Kart(ozet, "Seçilen lot",
                Ui.Buton("Lot kaydı", "hayalet", "goz", () => Gezgin.Ac("lot", lot.Id))));

            // ---- İleri iz ----
            var sayilar = new System.Windows.UIElement[] { Ui.Istatistik("Bulk parti", ileri.Bulklar.Count.ToString(Inv), "fabrika", "turuncu"),
                Ui.Istatistik("Mamul lot", ileri.Mamuller.Count.ToString(Inv), "kutu", "mavi"),
                Ui.Istatistik("Müşteri", ileri.Musteriler.Count.ToString(Inv), "kullanicilar", "mor"),
                Ui.Istatistik("Piyasadaki adet", Tr.SayiBicim(ileri.Piyasadaki, 0), "kamyon", ileri.Piyasadaki > 0 ? "kirmizi" : "gri"),
                Ui.Istatistik("Stoktaki adet", Tr.SayiBicim(ileri.Stokta, 0), "depo", "yesil") };
            // Five stat tiles in one grid. The in-market count tile turns red whenever it is above
            // zero.
            govde.Children.Add(Ui.Izgara(sayilar, 5, 16, 170));
            var icerik = Ui.Dikey(12);
            var emirSatirlari = new List<object[]>();
            // Each production order is loaded one by one. An id whose row does not load is skipped
            // rather than shown as an empty row.
            foreach (long eid in ileri.Emirler)
            {
                Kayit em = Fz.Satir(app, "uretim_emri", eid);
                if (em == null) continue;
                emirSatirlari.Add(new object[] { FzArayuz.Bag(em.Metin("parti_no"), "uretim_emri", eid),
                    app.GorunumAdi("urun", em.Tam("urun_id")),
                    Tr.TarihBicim(em["planlanan_tarih"]), Ui.SecimRozeti(app, "uretim_emri", "durum", em["durum"]),
                    em.Bos("bulk_lot_id") ? "—" : LotBaglantisi(app, b, em.Tam("bulk_lot_id")) });
            }
            // The parties table is added only when at least one order loaded. The finished-lot and
            // shipment tables below are always added and fall back to their empty-state text.
            if (emirSatirlari.Count > 0)
            {
                icerik.Children.Add(Ui.UstBaslik("Kullanıldığı partiler"));
                icerik.Children.Add(Ui.Tablo(new TabloSutunu[] { new TabloSutunu("Parti"), new TabloSutunu("Ürün", false, "2*"),
                    new TabloSutunu("Tarih"), new TabloSutunu("Durum"),
                    new TabloSutunu("Bulk lot") },
                    emirSatirlari, null, null, "Kayıt bulunamadı.", true, null, true));
            }
            var mamulSatirlari = new List<object[]>();
            // Same skip rule as the orders: finished-lot ids whose row is missing produce no row.
            foreach (long mid in ileri.Mamuller)
            {
                Kayit ml = Fz.Satir(app, "lot", mid);
                if (ml == null) continue;
                mamulSatirlari.Add(new object[] { LotBaglantisi(app, b, mid), app.GorunumAdi("urun", ml.Tam("urun_id")),
                    Tr.TarihBicim(ml["kabul_tarihi"]), Tr.TarihBicim(ml["skt"]),
                    Tr.SayiBicim(ml["giris_miktari"], 0), Tr.SayiBicim(ml["kalan_miktar"], 0), Ui.SecimRozeti(app, "lot", "durum", ml["durum"]) });
            }
            icerik.Children.Add(Ui.UstBaslik("Mamul lotlar"));
            icerik.Children.Add(Ui.Tablo(new TabloSutunu[] { new TabloSutunu("Mamul lot"), new TabloSutunu("Ürün", false, "2*"),
                new TabloSutunu("Dolum"), new TabloSutunu("SKT"),
                "Giriş:sag", "Kalan:sag", new TabloSutunu("Durum") },
                mamulSatirlari, null, null, "Bu lottan henüz mamul üretilmedi.", true, null, true));
            // One row per entry in ileri.Sevkler, linking both to the shipment record and to the
            // shipped lot's own trace.
            var sevkSatirlari = ileri.Sevkler.Select(s => new object[] {
                FzArayuz.Bag(s.Metin("sevk_no"), "sevkiyat", s.Tam("sevkiyat_id")),
                Tr.TarihBicim(s["sevk_tarihi"]),
                app.GorunumAdi("cari", s.Tam("cari_id")),
                LotBaglantisi(app, b, s.Tam("lot_id")),
                Tr.SayiBicim(s["adet"], 0) }).ToList();
            icerik.Children.Add(Ui.UstBaslik("Sevkiyatlar"));
            icerik.Children.Add(Ui.Tablo(new TabloSutunu[] { new TabloSutunu("İrsaliye"), new TabloSutunu("Tarih"),
                new TabloSutunu("Müşteri", false, "2*"), new TabloSutunu("Lot"),
                "Adet:sag" },
                sevkSatirlari, null, null, "Sevk edilmiş ürün yok.", true, null, true));
            // The customer table is built only when there are customers. Each entry supplies an
            // account id and a unit count.
            if (ileri.Musteriler.Count > 0)
            {
                // A missing cari row shows as empty cells instead of failing.
                var musteriSatirlari = ileri.Musteriler.Select(x =>
                {
                    Kayit cari = Fz.Satir(app, "cari", x.CariId);
                    return new object[] { cari?.Metin("unvan") ?? "", cari?.Metin("yetkili_kisi") ?? "",
                        Tr.TelefonBicim(cari?.Metin("telefon")), cari?.Metin("eposta") ?? "", FzArayuz.Sag(Ui.Kalin(Tr.SayiBicim(x.Adet, 0))) };
                }).ToList();
                icerik.Children.Add(Ui.UstBaslik("Etkilenen müşteriler"));
                icerik.Children.Add(Ui.Tablo(new TabloSutunu[] { new TabloSutunu("Müşteri", false, "2*"), new TabloSutunu("Yetkili", false, "1.2*"),
                    new TabloSutunu("Telefon"), new TabloSutunu("E-posta", false, "1.5*"), "Adet:sag" },
                    musteriSatirlari, null, null, "Kayıt bulunamadı.", true, null, true));
            }
            // The Excel export is offered only when there is at least one shipment, because
            // MusteriListesi writes one row per shipment.
            var aksiyon = ileri.Sevkler.Count > 0
                ? Ui.Buton("Müşteri listesi (Excel)", "hayalet", "indir",
                    () => MusteriListesi(app, lot, ileri))
                : null;
            govde.Children.Add(Ui.Kart(icerik, "İleri iz (lot → parti → mamul → müşteri)", aksiyon));

            // ---- Geri iz ----
            if (geri != null)
            {
                // One row per input of the backward trace. Kaynak "tartim" is labelled Tartım and
                // any other value Ambalaj.
                var iz = geri.Girdiler.Select(x =>
                {
                    Kayit malz = Fz.Satir(app, "lot", x.LotId);
                    // Joins the weigher and the checker with " / ", then trims spaces and slashes
                    // from both ends. With only a checker, " / X" becomes "X"; with neither, the
                    // cell is empty.
                    string kisiler = ((x.Kisi.HasValue ? app.KullaniciAdi(x.Kisi)
                        : "") + (x.Kontrol.HasValue ? " / " + app.KullaniciAdi(x.Kontrol) : "")).Trim(' ', '/');
                    // If the input lot's row is missing, the material lookup uses id 0, the
                    // supplier shows "—", the supplier lot is empty and the status cell is null.
                    return new object[] { x.Kaynak == "tartim" ? "Tartım" : "Ambalaj",
                        LotBaglantisi(app, b, x.LotId),
                        app.GorunumAdi("malzeme", malz?.Tam("malzeme_id") ?? 0L),
                        malz != null && !malz.Bos("tedarikci_id") ? app.GorunumAdi("cari", malz.Tam("tedarikci_id")) : "—",
                        malz?.Metin("tedarikci_lot_no") ?? "",
                        Tr.SayiKisa(x.Miktar, 3) + " " + x.Birim, kisiler,
                        malz != null ? Ui.SecimRozeti(app, "lot", "durum", malz["durum"]) : null };
                }).ToList();
                var geriIcerik = Ui.Dikey(12);
                // Dolum ve bulk parti, kullanılan malzemeyle (aşağıdaki tablo) aynı iz üzerinde → tek kart.
                var bag = new List<(string, object)>();
                // The fill-order and bulk-batch rows appear only when the trace returned those
                // records. If neither did, the definition block is omitted and only the table
                // remains.
                if (geri.Dolum is Kayit d)
                    bag.Add(("Dolum", Ui.Yatay(6, FzArayuz.Bag(d.Metin("no"), "dolum_emri", d.Id),
                        Ui.Yazi(" · " + Tr.TarihBicim(d["dolum_tarihi"]) + (d.Bos("dolum_hatti_id") ? ""
                            : " · " + app.GorunumAdi("ekipman", d.Tam("dolum_hatti_id"))) + " · ℮ "),
                        Ui.SecimRozeti(app, "dolum_emri", "net_sonuc", d["net_sonuc"]))));
                if (geri.Emir is Kayit em)
                    bag.Add(("Bulk parti", Ui.Yatay(6, FzArayuz.Bag(em.Metin("parti_no"), "uretim_emri", em.Id),
                        Ui.Yazi(" · " + Fz.FormulEtiketi(Fz.Satir(app, "formul", em["formul_id"]))
                            + " · " + app.GorunumAdi("ekipman", em.Tam("kazan_id")) + " · operatör "
                            + app.KullaniciAdi(em.TamVeyaNull("operator")), false, 13, false, true))));
                if (bag.Count > 0) geriIcerik.Children.Add(FzArayuz.Tanim(1, bag.ToArray()));
                // The input table sits inside a wide-table wrapper given 1050 as its width. It
                // shows its own empty-state text when there are no inputs.
                geriIcerik.Children.Add(Ui.GenisTablo(Ui.Tablo(new TabloSutunu[] {
                    new TabloSutunu("Kaynak"), new TabloSutunu("Lot"),
                    new TabloSutunu("Malzeme", false, "2*", 180),
                    new TabloSutunu("Tedarikçi", false, "1.5*", 150), new TabloSutunu("Tedarikçi lot"),
                    new TabloSutunu("Miktar", true),
                    new TabloSutunu("Tartan / kontrol", false, "1.2*", 130), new TabloSutunu("Lot durumu") },
                    iz, null, null, "Bağlı tartım / ambalaj kaydı yok.", true, null, false),
                    1050));
                govde.Children.Add(Ui.Kart(geriIcerik, "Geri iz (mamul → bulk → hammadde ve ambalaj lotları)"));
            }

            // ---- Geri çağırma tatbikatı (yetki) ----
            if (teknik)
            {
                var neden = Ui.Metin("Blokaj / geri çağırma nedeni", null, "Ör. CİE SK-2026-003 incelemesi");
                // Click flow: permission, then a non-empty reason, then a confirmation dialog.
                // Declining the dialog returns from the inner action without blocking anything.
                var blokla = Ui.Buton("Etkilenen lotları bloke et", "tehlike", "kilit", () =>
                {
                    int n = 0;
                    if (!FzArayuz.Dene(app, () =>
                    {
                        if (!Fz.Yetkili(app, "teknik_sorumlu")) throw new Hata("Blokaj ve tatbikat kaydını yalnızca teknik sorumlu yapar.");
                        string sebep = Fz.Metin(neden.Deger);
                        if (sebep.Length == 0) throw new Hata("Blokaj nedeni yazılmalıdır.");
                        if (!Ileti.Sor("Bu lot ve ileri izdeki onaylı / karantinadaki bulk ve mamul lotlar bloke edilecek. Emin misiniz?", "Stok blokajı", "Bloke et", "Vazgeç")) return;
                        // The blocking call runs inside app.Db.Islem. The count it returns decides
                        // between the success message and the "nothing to block" message.
                        app.Db.Islem(() => n = Fz.GeriCagirmaBlokla(app, ileri, sebep));
                        app.Bildir(n > 0 ? "basari" : "bilgi",
                            n > 0 ? n.ToString(Inv) + " lot bloke edildi. Piyasadaki ürünler için müşteri listesini (Excel) alıp geri çağırma kaydı açın."
                                : "Bloke edilecek onaylı / karantinadaki lot yok.");
                    })) return;
                    // Reached only when Dene returns true. Lot changes are announced and the same
                    // lot is reopened so the new statuses show.
                    KayitIslemleri.Duyur("lot", 0);
                    LotAc(b, lot.Id);
                });
                var dakika = Ui.Sayi("Tatbikat süresi (dk)", null, 0, "dk", false, null, null, odak);
                var kaydet = Ui.Buton("Tatbikatı kaydet", "ikincil", "sertifika", () =>
                {
                    // An empty duration field becomes 0, and any fraction is dropped by the cast.
                    long dk = (long)(dakika.Deger ?? 0);
                    if (!FzArayuz.Dene(app, () =>
                    {
                        if (!Fz.Yetkili(app, "teknik_sorumlu")) throw new Hata("Blokaj ve tatbikat kaydını yalnızca teknik sorumlu yapar.");
                        // The result is "uygun" only when 0 < dk <= hedefDk. With a 240-minute
                        // target, 180 gives uygun, while 0 or 300 give uygun_degil. The
                        // description uses the counts and timing captured at render time, not
                        // values re-queried on click.
                        app.Kaydet("gmp_kayit", new Kayit
                        {
                            ["tur"] = "mock_recall",
                            ["tarih_saat"] = Tr.Simdi(),
                            ["ilgili_lot_id"] = lot.Id,
                            ["baslik"] = "Geri çağırma tatbikatı — " + lot.Metin("lot_no"),
                            ["sure_dakika"] = dk,
                            ["aciklama"] = ileri.Mamuller.Count.ToString(Inv) + " mamul lot, " + ileri.Musteriler.Count.ToString(Inv) + " müşteri, piyasada "
                                + ileri.Piyasadaki.ToString(Inv) + " adet, stokta " + Tr.SayiKisa(ileri.Stokta, 4) + " adet; ekran iz süresi "
                                + Tr.SayiKisa(sureMs, 0) + " ms.",
                            ["sonuc"] = (dk > 0 && dk <= hedefDk) ? "uygun" : "uygun_degil",
                            ["durum"] = "kapandi",
                            ["sorumlu"] = Fz.Uid(app)
                        });
                        app.Bildir("basari", "Tatbikat kaydedildi (" + dk.ToString(Inv) + " dk; hedef " + hedefDk.ToString(Inv) + " dk).");
                    })) return;
                    KayitIslemleri.Duyur("gmp_kayit", 0);
                    LotAc(b, lot.Id);
                });
                // The block card and the drill card are placed side by side in a two-column grid.
                govde.Children.Add(Ui.Izgara(new System.Windows.UIElement[] {
                    Ui.Kart(Ui.Dikey(12, neden, blokla, Ui.Ipucu("Bu lot ve ileri izdeki onaylı / karantinadaki bulk ve mamul lotlar \"Bloke\" olur; sevk ve dolum durur.")), "Stok blokajı"),
                    Ui.Kart(Ui.Dikey(12, dakika, kaydet), "Geri çağırma tatbikatı (mock recall)") }, 2, 16, 320));
            }

            // The selected lot's number becomes the page subtitle.
            return new SayfaIcerigi(govde, null) { AltBaslik = lot.Metin("lot_no") };
        }

        // ----- Yardımcı -----

        /// <summary>Dışa aktarılan müşteri etki listesi (Excel) — ileri izden.</summary>
        static void MusteriListesi(Uygulama app, Kayit lot, Fz.IleriIz ileri)
        {
            // The column order must match the element order of each veri row below.
            var kolon = new[] { "İrsaliye", "Sevk tarihi", "Müşteri", "Telefon", "E-posta", "Ürün", "Mamul lot", "Adet" };
            var veri = ileri.Sevkler.Select(s =>
            {
                // The account is looked up per shipment, and a missing one yields empty cells.
                // Adet goes out as the raw whole number, unformatted.
                Kayit cari = Fz.Satir(app, "cari", s["cari_id"]);
                return new object[] { s.Metin("sevk_no"), Tr.TarihBicim(s["sevk_tarihi"]),
                    cari?.Metin("unvan") ?? "", cari?.Metin("telefon") ?? "", cari?.Metin("eposta") ?? "",
                    app.GorunumAdi("urun", s.Tam("urun_id")), app.GorunumAdi("lot", s.Tam("lot_id")), s.Tam("adet") };
            }).ToList();
            // The export name is built from the lot number, so each lot's list gets its own name.
            DisaAktar.Tablo(app, "geri-cagirma-" + lot.Metin("lot_no"), "Geri çağırma", kolon, veri);
        }

        /// <summary>Sayfayı verilen lotla yeniden çizer.</summary>
        static void LotAc(SayfaBaglami b, long lot)
        {
            // Clearing first leaves only lot= in place, so leftover q, v or id values do not
            // travel with the reload.
            b.Parametreler.Clear();
            b.Parametreler["lot"] = lot.ToString(Inv);
            b.Yenile();
        }

        /// <summary>Bir lotun etiketiyle, tıklanınca o lotun izini açan bağlantı.</summary>
        static System.Windows.Controls.Button LotBaglantisi(Uygulama app, SayfaBaglami b, long id)
        {
            // The label is the lot's display name. Clicking it reloads this page centred on that
            // lot.
            return Ui.Baglanti(app.GorunumAdi("lot", id), () => LotAc(b, id));
        }

        /// <summary>Arama metniyle sayfayı yeniden çizer.</summary>
        static void LotAra(SayfaBaglami b, MetinAlani ara)
        {
            // Only a non-empty search text is kept as q. An empty search therefore reloads into
            // the recent-lots list view.
            b.Parametreler.Clear();
            string metin = Fz.Metin(ara.Deger);
            if (metin.Length > 0) b.Parametreler["q"] = metin;
            b.Yenile();
        }
    }
}
