/*
 * Registers behaviour tests that drive the application's save path, app.Kaydet, against demo
 * records and freshly created ones, then check that each business rule either takes effect or
 * blocks the save. Each test gets an Uygulama, reads results back through Fz.Satir, app.Kalemler
 * and app.Db, and records outcomes with app.Dogrula. HataBekle is the shared helper for the
 * blocked cases: it expects the action to throw and matches a fragment of the error text. The
 * tests look demo rows up by exact name and modify them, so they depend on the demo data being
 * present.
 */
using CY.Veri;

namespace Formuliz;

/// <summary>
/// FormuliZ kural sınamaları — her biri bir mevzuat / veri bütünlüğü kuralının uygulandığını doğrular.
/// </summary>
public static class FzTestler {
    /// <summary>
    /// Runs fn and expects it to throw. A DogrulamaHatasi is judged by all values of its Hatalar
    /// joined with spaces, any other Hata by its Message. The match is an ordinal, case-sensitive
    /// substring test, so icerik must be spelled exactly as the rule text, e.g. "UYGUNSUZ" in
    /// capitals. The DogrulamaHatasi clause is listed first, so if that type derives from Hata, its
    /// collected messages are the ones checked. Exceptions of other types are not caught here.
    /// </summary>
    private static void HataBekle(Uygulama app, Action fn, string icerik, string aciklama) {
        try {
            fn();
        } catch (DogrulamaHatasi e) {
            string m = string.Join(" ", e.Hatalar.Values);
            app.Dogrula(m.Contains(icerik), aciklama + " — beklenmeyen mesaj: " + m);
            return;
        } catch (Hata e) {
            app.Dogrula(e.Message.Contains(icerik), aciklama + " — beklenmeyen mesaj: " + e.Message);
            return;
        }
        // Reached only when fn returned normally, meaning the rule did not block the operation, so
        // this is recorded as a failed check.
        app.Dogrula(false, aciklama + " — işlem engellenmedi.");
    }

    /// <summary>
    /// Resolves a material id by exact match on malzeme.ad; the names passed below must match the
    /// demo data character for character.
    /// </summary>
    private static long Malzeme(Uygulama app, string ad)
        => app.Db.DegerTam("SELECT `id` FROM `malzeme` WHERE `ad` = ?", ad);

    /// <summary>
    /// Same exact-name lookup, for products in urun.
    /// </summary>
    private static long UrunId(Uygulama app, string ad)
        => app.Db.DegerTam("SELECT `id` FROM `urun` WHERE `ad` = ?", ad);

    /// <summary>
    /// Registers seven scenarios with d.Test. Inside each, later steps build on the state left by
    /// earlier ones, so reordering steps can make a save hit a different rule first.
    /// </summary>
    public static void Kaydet(Davranis d) {
        d.Test("Teraziden oku: seri port ayarı ve ağırlık satırı çözümü (kg / g / satır sonu)", app => {
            (string port, int hiz) a = TeraziOkuyucu.AyarCoz("COM3 9600");
            // Each assignment to a inside the condition reuses the tuple; because &&
            // short-circuits, a later AyarCoz call runs only when the earlier comparisons passed.
            // Lower-case com4 is expected back upper-cased, and ':' as well as a space must
            // separate port and speed.
            app.Dogrula(a.port == "COM3" && a.hiz == 9600
                        && (a = TeraziOkuyucu.AyarCoz("com4:19200")).port == "COM4" && a.hiz == 19200,
                "Port ve hız ayardan çözülmeli");
            // With no port, or with null input, the port is expected to be null and the speed to
            // fall back to 9600.
            app.Dogrula((a = TeraziOkuyucu.AyarCoz("9600")).port == null && a.hiz == 9600
                        && (a = TeraziOkuyucu.AyarCoz(null)).port == null && a.hiz == 9600,
                "Port yazılmamışsa port boş, hız 9600 olmalı");
            // A weight line may carry leading status fields and a decimal comma; "12,345 kg" must
            // read as 12.345.
            app.Dogrula(TeraziOkuyucu.MetindenKg("ST,GS,+  12,345 kg\r\n") == 12.345m, "\"12,345 kg\" 12,345 kg okunmalı");
            // Grams are divided by 1000: 850.4 g gives 0.8504 kg.
            app.Dogrula(TeraziOkuyucu.MetindenKg("N      850.4 g\r\n") == 0.8504m, "Gram değeri kg'a çevrilmeli");
            // A bare number with a sign and leading zeros counts as kilograms: +0001.250 gives
            // 1.25.
            app.Dogrula(TeraziOkuyucu.MetindenKg("+0001.250\r\n") == 1.25m, "Birimsiz ondalık satır kg sayılmalı");
            // A line with no number must yield null, not zero.
            app.Dogrula(TeraziOkuyucu.MetindenKg("OL") == null, "Ağırlık içermeyen satır çözülmemeli");
        });

        d.Test("Formül masası: INCI açılımı, alerjen, Ek-5 sınırı ve 3 yaş altı Ek-2 kontrolü", app => {
            // Uses the demo lotion; its aktif_formul_id must already be set, because the mevzuat
            // calculation below reads that formula.
            Kayit urun = Fz.Satir(app, "urun", UrunId(app, "Lavanta Bahçesi Vücut Losyonu 250 ml"));
            app.Dogrula(urun.Tam("aktif_formul_id") > 0, "Losyonun aktif (dondurulmuş) formülü olmalı.");
            string inci = urun.Metin("inci_listesi");
            // Water must be the first entry. The trailing ", " in the prefix makes sure Aqua is a
            // whole entry rather than the start of a longer name.
            app.Dogrula(inci.StartsWith("Aqua, ", StringComparison.Ordinal), "Etiket INCI listesi en yüksek oranlı \"Aqua\" ile başlamalı: " + inci);
            app.Dogrula(inci.Contains("Linalool") && inci.Contains("Parfum"),
                "Eşiği aşan parfüm alerjeni (Linalool) ayrıca, kalan parfüm \"Parfum\" olarak yazılmalı.");
            app.Dogrula(inci.Contains("Cetearyl Olivate"), "Karışım hammadde (Olivem 1000) INCI bileşenlerine açılmalı.");
            // %90 etkili maddeli koruyucu kabulünde fenoksietanol üründe %0,72 olmalı (0,8 g/100 g × %90).
            var sonuc = Fz.FormulMevzuat(app, Fz.Satir(app, "formul", urun["aktif_formul_id"]));
            // phen stays null when the result has no PHENOXYETHANOL entry, and the message then
            // reports "yok".
            Fz.Madde phen = sonuc.Maddeler.FirstOrDefault(x => x.Anahtar == "PHENOXYETHANOL");
            app.Dogrula(phen != null && Math.Abs(phen.C - 0.8m * 0.90m) < 0.0001m,
                "Fenoksietanol üründe %0,72 olmalı (0,8 × %90), bulunan: " + (phen == null ? "yok" : Tr.SayiKisa(phen.C, 6)));

            // Builds a throwaway draft formula for the same product: water as q.s. plus 1.5% of
            // the preservative blend. With the 90% factor, that gives 1.5 × 0.9 = 1.35%
            // phenoxyethanol, above the 1% limit named in the check.
            long suRo = Malzeme(app, "Arıtılmış su (RO + UV)");
            long pe = Malzeme(app, "Koruyucu PE 9010 (fenoksietanol + etilheksilgliserin)");
            // The third argument is null here and a row id in later calls on the same table; the
            // tests use this to create a record and then update it.
            long formId = app.Kaydet("formul", new Kayit {
                ["ad"] = "Test — yüksek koruyucu", ["urun_id"] = urun.Id, ["durum"] = "taslak"
            }, null, new[] {
                new Kayit { ["faz"] = "A", ["malzeme_id"] = suRo, ["miktar_turu"] = "qs" },
                new Kayit { ["faz"] = "C", ["malzeme_id"] = pe, ["miktar_turu"] = "yuzde", ["yuzde"] = 1.5m }
            });
            Kayit yuksekFormul = Fz.Satir(app, "formul", formId);
            // The verdict is read back from the stored row, so the rule must write mevzuat_sonucu
            // during the save itself.
            app.Dogrula(yuksekFormul.Metin("mevzuat_sonucu") == "uygunsuz",
                "Fenoksietanol %1,35 > %1 olduğunda sonuç UYGUNSUZ olmalı, bulunan: " + yuksekFormul.Metin("mevzuat_sonucu"));
            // The q.s. line takes the remainder: 100 − 1.5 = 98.5% water, which makes the stored
            // total 100.
            app.Dogrula(Math.Abs(yuksekFormul.Ondalik("toplam_yuzde") - 100m) < 0.0001m, "q.s. satırı toplamı %100'e tamamlamalı.");
            // Only the status field is sent. Freezing must be refused while the formula is
            // uygunsuz, and the error must contain UYGUNSUZ in capitals.
            HataBekle(app, () => app.Kaydet("formul", new Kayit { ["durum"] = "dondurulmus" }, formId),
                "UYGUNSUZ", "Uygunsuz formül dondurulamamalı");

            // 3 yaş altı tüketiciye ürün: salisilik asit Ek-2 sözlüğünde yazar.
            long pisikId = app.Db.DegerTam("SELECT `id` FROM `formul` WHERE `ad` LIKE ? ORDER BY `id` LIMIT 1", "Pişik%");
            Kayit pisik = Fz.Satir(app, "formul", pisikId);
            // The null check guards the reads that follow. The summary must name Salicylic Acid,
            // not merely mark the formula uygunsuz.
            app.Dogrula(pisik != null && pisik.Metin("mevzuat_sonucu") == "uygunsuz"
                        && pisik.Metin("mevzuat_ozet").Contains("Salicylic Acid"),
                        "3 yaş altı üründe salisilik asit Ek-2 uyarısıyla UYGUNSUZ olmalı.");
        });

        d.Test("Dondurulmuş formülün INCI değiştiren yeni versiyonu ÜBD ve ÜTS'yi \"güncelleme gerekli\" yapar ve sevkiyatı kilitler", app => {
            long su = Malzeme(app, "Arıtılmış su (RO + UV)");
            long gli = Malzeme(app, "Gliserin %99,5 (bitkisel)");
            long niasin = Malzeme(app, "Niasinamid (B3 vitamini)");
            // A new product starts with no formulas, so v1 and v2 below are its only versions.
            long urun = app.Kaydet("urun", new Kayit {
                ["ad"] = "Test serumu 30 ml", ["kullanim_tipi"] = "durulanmayan", ["nominal_miktar"] = 30,
                ["nominal_birim"] = "ml", ["raf_omru_ay"] = 24, ["aktif"] = 1
            }, null, new List<Kayit>());
            // v1 is saved directly in the dondurulmus state; the next check expects that same save
            // to make it the product's active formula.
            long v1 = app.Kaydet("formul", new Kayit { ["ad"] = "Test serumu", ["urun_id"] = urun, ["durum"] = "dondurulmus" }, null, new[] {
                new Kayit { ["faz"] = "A", ["malzeme_id"] = su, ["miktar_turu"] = "qs" },
                new Kayit { ["faz"] = "A", ["malzeme_id"] = gli, ["miktar_turu"] = "yuzde", ["yuzde"] = 5 }
            });
            app.Dogrula(Fz.Satir(app, "urun", urun).Tam("aktif_formul_id") == v1, "Dondurulan formül ürünün aktif formülü olmalı.");

            // ÜBD'yi tamamla.
            long ubd = app.Kaydet("urun_dosyasi", new Kayit { ["urun_id"] = urun });
            List<Kayit> belgeler = app.Kalemler("urun_dosyasi", ubd);
            // Every document line is marked complete and saved together with a ÜTS number and
            // date. This reaches the tamam/bildirildi state that the later INCI change must push
            // back to guncelleme_gerekli, so it has to come first.
            belgeler.ForEach(b => b["durum"] = "tamam");
            app.Kaydet("urun_dosyasi",
                new Kayit { ["uts_bildirim_no"] = "TEST-UTS-1", ["uts_bildirim_tarihi"] = Tr.Bugun() },
                ubd, belgeler);
            app.Dogrula(Fz.Satir(app, "urun_dosyasi", ubd).Metin("durum") == "tamam", "Tüm zorunlu belgeler tamamken ÜBD \"tamam\" olmalı.");
            app.Dogrula(Fz.Satir(app, "urun", urun).Metin("uts_durum") == "bildirildi", "ÜTS numarası girilince ürün \"bildirildi\" olmalı.");

            // Dondurulmuş formüle yeni satır yazılamaz.
            HataBekle(app, () => app.Kaydet("formul",
                new Kayit { ["ad"] = "Test serumu değişti" }, v1,
                new[] {
                    new Kayit { ["faz"] = "A", ["malzeme_id"] = su, ["miktar_turu"] = "qs" },
                    new Kayit { ["faz"] = "A", ["malzeme_id"] = gli, ["miktar_turu"] = "yuzde", ["yuzde"] = 6 }
                }),
                "değiştirilemez", "Dondurulmuş formülün satırları değiştirilememeli");

            // Yeni versiyon: INCI bileşeni DEĞİŞEN değişiklik (niasinamid ekleme).
            long v2 = Fz.FormulYeniVersiyon(app, Fz.Satir(app, "formul", v1));
            // v2's lines are read back and extended with 2% niacinamide. Adding an ingredient
            // changes the INCI list, which is the case that must trigger the downstream status
            // changes.
            List<Kayit> v2Satirlari = app.Kalemler("formul", v2);
            v2Satirlari.Add(new Kayit { ["faz"] = "A", ["malzeme_id"] = niasin, ["miktar_turu"] = "yuzde", ["yuzde"] = 2 });
            // Freezing v2 without a degisiklik_kaydi_id must fail with text containing "değişiklik
            // kontrol".
            HataBekle(app, () => app.Kaydet("formul", new Kayit { ["durum"] = "dondurulmus" }, v2, v2Satirlari),
                "değişiklik kontrol", "Değişiklik kontrol kaydı olmadan yeni versiyon dondurulamamalı");

            // The change-control record is left in state devam; the freeze below only needs its id
            // linked.
            long dkId = app.Kaydet("gmp_kayit", new Kayit {
                ["tur"] = "degisiklik_kontrol", ["baslik"] = "Test: niasinamid eklenmesi", ["durum"] = "devam"
            });
            // The same extended lines are resent with the freeze, so v2 is frozen with niacinamide
            // included.
            app.Kaydet("formul", new Kayit { ["durum"] = "dondurulmus", ["degisiklik_kaydi_id"] = dkId }, v2, v2Satirlari);
            Kayit guncelUrun = Fz.Satir(app, "urun", urun);
            app.Dogrula(guncelUrun.Tam("aktif_formul_id") == v2, "Yeni versiyon aktif formül olmalı.");
            app.Dogrula(guncelUrun.Metin("uts_durum") == "guncelleme_gerekli",
                "INCI değişince ÜTS durumu \"güncelleme gerekli\" olmalı, bulunan: " + guncelUrun.Metin("uts_durum"));
            app.Dogrula(guncelUrun.Metin("inci_listesi").Contains("Niacinamide"), "Etiket INCI listesi yeni versiyondan yenilenmeli.");
            app.Dogrula(Fz.Satir(app, "urun_dosyasi", ubd).Metin("durum") == "guncelleme_gerekli", "ÜBD \"güncelleme gerekli\" olmalı.");
            // Once v2 becomes active, the earlier frozen version is expected to move to arsiv.
            app.Dogrula(Fz.Satir(app, "formul", v1).Metin("durum") == "arsiv", "Önceki dondurulmuş versiyon arşive alınmalı.");

            // Demo verisi: yeni versiyonu dondurulmuş ama ÜTS güncellemesi bekleyen duş jeli.
            // Onaylı lotu olan ürün — ÜTS kilidi özellikle sevk kaydını kesmelidir.
            Kayit dus = Fz.Satir(app, "urun", UrunId(app, "Nehir Duş Jeli Biberiye & Okaliptüs 400 ml"));
            // Picks the oldest approved finished-goods lot with stock left. If none exists, lot is
            // null, the check below fails, and the shipment line is sent with a null lot_id.
            Kayit lot = app.Db.Satir("SELECT * FROM `lot` WHERE `urun_id` = ? AND `lot_turu` = 'mamul' "
                + "AND `durum` = 'onayli' AND `kalan_miktar` > 0 ORDER BY `id` LIMIT 1", dus.Id);
            app.Dogrula(dus.Metin("uts_durum") == "guncelleme_gerekli" && lot != null,
                "Demo duş jeli ÜTS güncelleme gerekli durumda ve onaylı stoğu olmalı.");
            // The shipment is saved straight as sevk_edildi for 5 units from an approved, stocked
            // lot, so the only rule left to block it is the ÜTS lock.
            HataBekle(app, () => app.Kaydet("sevkiyat", new Kayit {
                ["cari_id"] = dus.Tam("marka_sahibi_id"), ["sevk_tarihi"] = Tr.Bugun(), ["durum"] = "sevk_edildi"
            }, null, new[] { new Kayit { ["urun_id"] = dus.Id, ["lot_id"] = lot?.Id, ["adet"] = 5 } }),
                "ÜTS sevk kilidi", "ÜTS güncellenmemiş ürün sevk edilmemeli");
        });

        d.Test("Ekipman kilidi, karantina lotu ve dondurulmamış formül üretimi engeller", app => {
            Kayit urun = Fz.Satir(app, "urun", UrunId(app, "Nehir Biberiyeli Şampuan 400 ml"));
            long kazan = app.Db.DegerTam("SELECT `id` FROM `ekipman` WHERE `tur` = 'kazan' AND `ad` LIKE ?", "%150 L%");
            long terazi = app.Db.DegerTam("SELECT `id` FROM `ekipman` WHERE `tur` = 'terazi' AND `ad` LIKE ?", "Hassas%");
            // Marks the 150 L vessel dirty through app.Db.Guncelle rather than app.Kaydet,
            // creating the state the equipment lock must detect.
            app.Db.Guncelle("ekipman", new Kayit { ["temizlik_durumu"] = "kirli" }, kazan);

            // A commercial 20 kg order on the active formula; its weighing lines are expected to
            // be generated from the formula during this save.
            long emir = app.Kaydet("uretim_emri", new Kayit {
                ["urun_id"] = urun.Id, ["formul_id"] = urun["aktif_formul_id"], ["parti_kg"] = 20,
                ["planlanan_tarih"] = Tr.Bugun(), ["kazan_id"] = kazan, ["terazi_id"] = terazi, ["emir_turu"] = "ticari"
            });
            List<Kayit> satirlar = app.Kalemler("uretim_emri", emir);
            app.Dogrula(satirlar.Count == 9, "Tartım satırları formülden oluşmalı (9 satır), bulunan: " + satirlar.Count);
            long sles = Malzeme(app, "SLES %70 (sodyum lauret sülfat)");
            // SLES is expected at 14%, so the theoretical weight is 20 × 0.14 = 2.8 kg. The index
            // is kept so that line can be edited later.
            int iSles = satirlar.FindIndex(r => r.Tam("malzeme_id") == sles);
            app.Dogrula(iSles >= 0 && Math.Abs(satirlar[iSles].Ondalik("teorik_kg") - 2.8m) < 0.001m,
                "SLES teorik tartımı 20 kg × %14 = 2,8 kg olmalı.");

            // With the vessel dirty, moving to tartimda must fail on the equipment lock.
            HataBekle(app, () => app.Kaydet("uretim_emri", new Kayit { ["durum"] = "tartimda" }, emir),
                "Ekipman kilidi", "Kirli kazanla üretim başlatılamamalı");

            // Kazan temizleme kaydıyla serbest bırakılır; sonra karantina lot kilidi denenir.
            app.Kaydet("gmp_kayit", new Kayit {
                ["tur"] = "temizlik", ["ekipman_id"] = kazan, ["baslik"] = "Test temizliği", ["sonuc"] = "uygun", ["tarih_saat"] = Tr.Simdi()
            });
            // The cleaning record must come first, because while the vessel is locked the next
            // save would fail on the equipment lock and never reach the lot check. This takes the
            // newest quarantined SLES lot.
            long karantinaLot = app.Db.DegerTam("SELECT `id` FROM `lot` WHERE `malzeme_id` = ? AND `durum` = 'karantina' "
                                                + "ORDER BY `id` DESC LIMIT 1", sles);
            app.Dogrula(karantinaLot > 0, "Demo verisinde karantinada SLES lotu olmalı.");
            // Puts the quarantined lot on the SLES line with the full 2.8 kg weighed, so the lot
            // status is the only remaining reason to block.
            satirlar[iSles]["lot_id"] = karantinaLot;
            satirlar[iSles]["tartilan_kg"] = 2.8m;
            HataBekle(app, () => app.Kaydet("uretim_emri", new Kayit { ["durum"] = "tartimda" }, emir, satirlar),
                "yalnızca onaylı lot", "Karantinadaki lot tartılamamalı");

            // El kremi formülü henüz dondurulmamış — ticari emir açılmamalı.
            Kayit el = Fz.Satir(app, "urun", UrunId(app, "Aura Onarıcı El Kremi 75 ml"));
            // Takes the hand cream's newest formula, which the demo data keeps unfrozen.
            long fEl = app.Db.DegerTam("SELECT `id` FROM `formul` WHERE `urun_id` = ? ORDER BY `id` DESC LIMIT 1", el.Id);
            // No terazi_id is given. The expected error is the frozen-formula rule for commercial
            // orders.
            HataBekle(app, () => app.Kaydet("uretim_emri", new Kayit {
                ["urun_id"] = el.Id, ["formul_id"] = fEl, ["parti_kg"] = 10,
                ["planlanan_tarih"] = Tr.Bugun(), ["kazan_id"] = kazan, ["emir_turu"] = "ticari"
            }), "dondurulmuş formülden", "Ticari emir dondurulmamış formülden açılamamalı");
            // Ar-Ge (numune) emrinde dondurulmamış formül serbest.
            long arge = app.Kaydet("uretim_emri", new Kayit {
                ["urun_id"] = el.Id, ["formul_id"] = fEl, ["parti_kg"] = 5,
                ["planlanan_tarih"] = Tr.Bugun(), ["kazan_id"] = kazan, ["emir_turu"] = "arge_numune"
            });
            // Same product and formula as the refused order; only emir_turu differs, so this
            // isolates the exemption for arge_numune.
            app.Dogrula(arge > 0, "Ar-Ge / numune emri dondurulmamış formülden açılabilmeli.");
        });

        d.Test("℮ net miktar: TNE tablosu, T1/T2 hataları ve ortalama kuralı", app => {
            // Checks single entries of the TNE table. 49 g and 100 g both expecting 4.5 shows the
            // value is not a fixed percentage of the input.
            app.Dogrula(Fz.Tne(247.5m) == 9m && Fz.Tne(49m) == 4.5m && Fz.Tne(408m) == 12.3m && Fz.Tne(100m) == 4.5m,
                "TNE: 247,5 g → 9; 49 g → 4,5; 408 g → 12,3; 100 g → 4,5 olmalı.");
            // Qn is 247.5 g and TNE is 9, so Qn − TNE = 238.5 and Qn − 2·TNE = 229.5. Readings are
            // gross weights that lose the 21.0 tare.
            var urunX = new Kayit { ["qn_g"] = 247.5m };
            string hepsi270 = string.Join(" ", Enumerable.Repeat("270,0", 20));
            // 270 − 21 = 249 g net for every sample, all above 247.5, so the mean is 249 and the
            // result uygun. The final 1 is the argument the later message calls the acceptance
            // number.
            Fz.NetMiktar tamam = Fz.NetMiktarHesapla(app, urunX, hepsi270, 21.0m, 1);
            app.Dogrula(tamam.Sonuc == "uygun" && tamam.N == 20 && tamam.Ortalama.HasValue
                        && Math.Abs(tamam.Ortalama.Value - 249.0m) < 0.001m,
                "Tüm numuneler Qn üstündeyken uygun olmalı.");
            // Two samples at 258 − 21 = 237 g fall below 238.5, one more than allowed. The rest
            // net 251 g, so the mean (18×251+2×237)/20 = 249.6 stays above Qn and only the count
            // decides.
            string iki258 = string.Join(" ", Enumerable.Repeat("272,0", 18).Concat(new[] { "258,0", "258,0" }));
            app.Dogrula(Fz.NetMiktarHesapla(app, urunX, iki258, 21.0m, 1).Sonuc == "uygunsuz",
                "Qn−TNE altında 2 numune (kabul 1) uygunsuz olmalı.");
            // 245 − 21 = 224 g is below 229.5, so T2 counts one. The mean (19×254+224)/20 = 252.5
            // is above Qn, so that single sample alone must fail the batch.
            string tek245 = string.Join(" ", Enumerable.Repeat("275,0", 19).Concat(new[] { "245,0" }));
            Fz.NetMiktar tekVeAsiri = Fz.NetMiktarHesapla(app, urunX, tek245, 21.0m, 1);
            app.Dogrula(tekVeAsiri.T2 == 1 && tekVeAsiri.Sonuc == "uygunsuz", "Qn−2TNE altında tek numune bile uygunsuz yapmalı.");
            // Every sample nets 267 − 21 = 246 g: none is below 238.5, but the mean 246 is below
            // 247.5, so only the mean rule applies.
            string ort = string.Join(" ", Enumerable.Repeat("267,0", 20));
            app.Dogrula(Fz.NetMiktarHesapla(app, urunX, ort, 21.0m, 1).Sonuc == "uygunsuz",
                "Ortalama Qn altındaysa uygunsuz olmalı.");

            // Demo verisindeki losyon dolumu gerçek verilerle de tutarlı.
            long losyon = UrunId(app, "Lavanta Bahçesi Vücut Losyonu 250 ml");
            // Reads the stored results of the oldest completed demo filling: it must be uygun,
            // with n = 20 and tne_g 9.
            Kayit dolum = app.Db.Satir("SELECT * FROM `dolum_emri` WHERE `urun_id` = ? AND `durum` = 'tamamlandi' "
                + "ORDER BY `id` LIMIT 1", losyon);
            app.Dogrula(dolum != null && dolum.Metin("net_sonuc") == "uygun" && dolum.Tam("numune_n") == 20
                        && Math.Abs(dolum.Ondalik("tne_g") - 9.0m) < 0.001m,
                        "Demo losyon dolumu ℮ kontrolü uygun ve n = 20 olmalı.");
        });

        d.Test("Mamul lot serbest bırakma: QC kararı, OOS ve şahit numune ön şartları", app => {
            long losyon = UrunId(app, "Lavanta Bahçesi Vücut Losyonu 250 ml");
            // Newest quarantined finished-goods lot of the lotion; the steps below assume it
            // exists.
            Kayit lot = app.Db.Satir("SELECT * FROM `lot` WHERE `urun_id` = ? AND `lot_turu` = 'mamul' "
                + "AND `durum` = 'karantina' ORDER BY `id` DESC LIMIT 1", losyon);
            app.Dogrula(lot != null, "Demo verisinde karantinada losyon mamul lotu olmalı.");
            // One entry of the returned string list must mention QC kararı while no decision
            // exists.
            var eksik = Fz.SerbestBirakmaEksikleri(app, lot);
            app.Dogrula(eksik.Any(e => e.Contains("QC kararı")), "QC kararı beklenirken eksik listesinde görünmeli.");
            // QC kararı yokken lot serbest bırakılamaz.
            HataBekle(app, () => app.Kaydet("lot", new Kayit { ["durum"] = "onayli" }, lot.Id),
                "serbest bırakılamaz", "QC kararı olmadan mamul lot serbest bırakılamamalı");

            // Newest analysis for the lot. Its lines are edited in memory and sent back together
            // with the decision.
            long qcId = app.Db.DegerTam("SELECT `id` FROM `kalite_analiz` WHERE `lot_id` = ? ORDER BY `id` DESC LIMIT 1", lot.Id);
            List<Kayit> satirlar = app.Kalemler("kalite_analiz", qcId);
            // Fills results: pH gets 7.4, lines with a spec_max get 10, and other lines still
            // bekliyor become uygun. The test relies on 7.4 being outside the demo pH
            // specification, making pH the one OOS line.
            foreach (Kayit s in satirlar) {
                if (s.Metin("parametre") == "pH") s["sonuc_sayi"] = 7.4m;
                else if (s["spec_max"] != null) s["sonuc_sayi"] = 10;
                else s["uygun"] = s.Metin("uygun") == "bekliyor" ? "uygun" : s["uygun"];
            }
            // OOS sonucu varken "uygun" kararı verilemez.
            HataBekle(app, () => app.Kaydet("kalite_analiz", new Kayit { ["karar"] = "uygun" }, qcId, satirlar),
                "OOS", "Spesifikasyon dışı sonuçla \"Uygun\" kararı verilememeli");
            // Spesifikasyon dışı sonuç geri alınırsa karar verilebilir.
            satirlar.First(s => s.Metin("parametre") == "pH")["sonuc_sayi"] = 5.5m;
            // After pH is changed to 5.5, the same lines are resent. The test expects this value
            // to be in spec and the uygun decision to be accepted.
            app.Kaydet("kalite_analiz", new Kayit { ["karar"] = "uygun" }, qcId, satirlar);
            // With QC decided, the retained-sample count is written directly: 1 is expected to
            // fall short and 2 to suffice, so each prerequisite is met in turn.
            app.Db.Guncelle("lot", new Kayit { ["sahit_adet"] = 1 }, lot.Id);
            HataBekle(app, () => app.Kaydet("lot", new Kayit { ["durum"] = "onayli" }, lot.Id),
                "şahit numune", "Şahit numune eksikken serbest bırakılamamalı");
            app.Db.Guncelle("lot", new Kayit { ["sahit_adet"] = 2 }, lot.Id);
            // With all prerequisites met, the status change that failed twice must now go through.
            app.Kaydet("lot", new Kayit { ["durum"] = "onayli" }, lot.Id);
            app.Dogrula(Fz.Satir(app, "lot", lot.Id).Metin("durum") == "onayli", "Ön şartlar tamamlanınca lot onaylı olmalı.");
        });

        d.Test("Teklif kâr alt sınırı yönetici onayı ister; CİE bildirim süresi işler", app => {
            // Demo el kremi teklifi min. kâr %20 altında fiyatlandırılmış.
            long elKremi = UrunId(app, "Aura Onarıcı El Kremi 75 ml");
            // Joins orders to their lines to find the oldest offer containing the hand cream.
            Kayit teklif = app.Db.Satir("SELECT s.* FROM `siparis` s JOIN `siparis_kalem` k ON k.`siparis_id` = s.`id` "
                + "WHERE k.`urun_id` = ? AND s.`durum` = 'teklif' ORDER BY s.`id` LIMIT 1", elKremi);
            // The floor comes from the sector setting min_kar_yuzde, with 20 passed as the
            // default.
            app.Dogrula(teklif != null && teklif.Ondalik("kar_yuzde") < app.SektorAyarOndalik("min_kar_yuzde", 20),
                "Demo el kremi teklifi kâr alt sınırının altında olmalı.");
            // Without yonetici_onayi, the change to onaylandi must fail; the next save repeats it
            // with the flag set to 1.
            HataBekle(app, () => app.Kaydet("siparis", new Kayit { ["durum"] = "onaylandi" }, teklif.Id),
                "yönetici onayı", "Düşük kârlı teklif onaysız siparişe dönüşmemeli");
            app.Kaydet("siparis", new Kayit { ["durum"] = "onaylandi", ["yonetici_onayi"] = 1 }, teklif.Id);
            app.Dogrula(Fz.Satir(app, "siparis", teklif.Id).Metin("durum") == "onaylandi", "Yönetici onayıyla siparişe dönüşmeli.");
            // Reads the first line of the order; after approval it must carry a birim_maliyet
            // above zero.
            Kayit kalem = Fz.Satir(app, "siparis_kalem", app.Db.DegerTam("SELECT `id` FROM `siparis_kalem` WHERE `siparis_id` = ? LIMIT 1", teklif.Id));
            app.Dogrula(kalem != null && kalem.Ondalik("birim_maliyet") > 0, "Sipariş kalemine güncel birim maliyet yazılmalı.");

            // CİE: öğrenme tarihi + 20 gün (sektör varsayılanı).
            long sikayetId = app.Kaydet("sikayet", new Kayit {
                ["kayit_turu"] = "ciddi_istenmeyen_etki", ["ogrenme_tarihi"] = Tr.Bugun(),
                ["aciklama"] = "Test: ciddi istenmeyen etki", ["ciddiyet"] = "ciddi"
            });
            Kayit s = Fz.Satir(app, "sikayet", sikayetId);
            // The deadline is compared as text with Tr.TarihEkle on today plus cie_bildirim_gun
            // days, default 20. The stored value must therefore use the same format that helper
            // returns.
            app.Dogrula(s.Metin("titck_son_tarih") == Tr.TarihEkle(Tr.Bugun(), (int)app.SektorAyarTam("cie_bildirim_gun", 20), "day"),
                "TİTCK son bildirim tarihi öğrenme + 20 gün olmalı.");
            // Closing a serious record with only a root cause must fail, and the expected text
            // names CAPA.
            HataBekle(app, () => app.Kaydet("sikayet", new Kayit { ["durum"] = "kapandi", ["kok_neden"] = "Test" }, sikayetId),
                "CAPA", "Ciddi kayıt CAPA ve TİTCK bildirimi olmadan kapanmamalı");
        });
    }
}
