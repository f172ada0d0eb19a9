/*
 * Save hooks for product information files (ÜBD), shipments, complaints, lots and manual stock
 * movements. Each `...Once` method checks and fills the incoming record `k` against its stored
 * state `eski` (null on create) and throws `Hata` to reject the save; each `...Sonra` method
 * writes follow-up rows once the record has an id. Lot stock is a ledger in `lot_hareket`:
 * `HareketYaz` appends signed movements, and `LotYenile` sums them into `kalan_miktar` and
 * switches between `onayli` and `tukendi`. `LotSonra` and `SevkSonra` each follow a write with
 * that refresh, while `LotOnce`, `SevkOnce` and `HareketOnce` check quantities against the stored
 * `kalan_miktar`. `LotOnce` calls `LotNoUret` and `LotDurumDenetle`, and the latter relies on
 * `SerbestBirakmaEksikleri` for the release checklist.
 */
using CY.Veri;

namespace Formuliz;

/// <summary>
/// Formuliz kayıt kancaları: ÜBD, sevkiyat, şikâyet, lot ve stok hareketi için kayıt öncesi denetimler
/// (onay kilidi, stok bütünlüğü, ÜTS kilidi, SKT, doluluk) ve kayıt sonrası işlemler (ÜBD belge iskeleti,
/// lot numarası, stok defteri).
/// </summary>
public static partial class Fz
{
    // --- ÜBD (ÜRÜN BİLGİ DOSYASI) -------------------------------------------------------------------

    /// <summary>ÜBD kayıt öncesi: boş formül / sorumlu kişi ürün kartından doldurulur; tamamlanma yüzdesi
    /// belgelerden hesaplanır; durum tutarlılığı ("Güncelleme gerekli" durumunu teknik sorumlu kapatır);
    /// en düşük MoS; sonraki gözden geçirme tarihi; dosya tamamlanmadan işlenen ÜTS numarasına uyarı.</summary>
    public static Kayit UbdOnce(Kayit k, Kayit? eski, Uygulama app, List<Kayit>? kalemler)
    {
        // The product card fills the formula and the responsible person only when the record
        // leaves them blank. An empty value on the card is copied as null, so a user-entered value
        // is never overwritten here.
        var ur = Satir(app, "urun", k["urun_id"]);
        if (k.Bos("formul_id") && ur != null) k["formul_id"] = ur.Bos("aktif_formul_id") ? null : ur["aktif_formul_id"];
        if (k.Bos("sorumlu_kisi_id") && ur != null) k["sorumlu_kisi_id"] = ur.Bos("sorumlu_kisi_id") ? null : ur["sorumlu_kisi_id"];

        // Document rows come from `kalemler` when they are submitted in the same save, otherwise
        // they are re-read for an existing file. A brand-new file with no submitted rows gets an
        // empty list, which leads to status `hazirlaniyor` below.
        var evraklar = kalemler ?? (eski != null ? app.Kalemler("urun_dosyasi", eski.Id) : new List<Kayit>());
        var yuzde = UbdYuzde(evraklar);
        k["tamamlanma_yuzde"] = yuzde;
        var eskiDurum = eski?.MetinVeyaNull("durum");
        var durum = Ms(k, "durum", "hazirlaniyor");
        // The status is recomputed unless the file is archived or is staying in
        // `guncelleme_gerekli`. For example, if the old status is `guncelleme_gerekli` and the
        // user picks `tamam`, the branch below runs, requires the `teknik_sorumlu` role and then
        // sets the status from the percentage.
        if (durum != "arsiv" && !(eskiDurum == "guncelleme_gerekli" && durum == "guncelleme_gerekli"))
        {
            if (eskiDurum == "guncelleme_gerekli")
            {
                if (!Yetkili(app, "teknik_sorumlu"))
                    throw new Hata("\"Güncelleme gerekli\" durumunu teknik sorumlu kapatır.");
                // The user's chosen status is overwritten. A percentage of 100 or more gives
                // `tamam`, and anything lower, such as 80, gives `eksik`.
                k["durum"] = yuzde >= 100 ? "tamam" : "eksik";
            }
            else k["durum"] = evraklar.Count == 0 ? "hazirlaniyor" : yuzde >= 100 ? "tamam" : "eksik";
        }

        // The lowest MoS is set only when the formula row resolves. It is rounded to one decimal,
        // and it is cleared to null when the regulation result carries no lowest MoS.
        var f = Satir(app, "formul", k["formul_id"]);
        if (f != null)
            k["en_dusuk_mos"] = Mevzuat(app, FormulSatirlari(app, f.Id), ur).EnDusukMos is { } mos ? Yuvarla(mos, 1) : null;

        // The next review is the last review shifted by the month count from the sector setting
        // `ubd_gozden_gecirme_ay` (12 is passed as the fallback). Without a last review date, the
        // next review is cleared.
        k["sonraki_gozden_gecirme"] = k.Bos("son_gozden_gecirme")
            ? (object?)null
            : AyEkle(k["son_gozden_gecirme"], (int)app.SektorAyarTam("ubd_gozden_gecirme_ay", 12));
        // This is a non-blocking warning. It fires only when the ÜTS number is non-empty, differs
        // from the stored one and the recomputed status is not `tamam`, so it appears once per
        // entry or change and not on every save.
        if (Metin(k["uts_bildirim_no"]).Length > 0 && Metin(k["uts_bildirim_no"]) != Metin(eski?["uts_bildirim_no"])
            && k.Metin("durum") != "tamam")
            app.Bildir("uyari", "ÜBD tamamlanmadan (%" + CY.Veri.Tr.SayiKisa(yuzde, 1) + ") ÜTS bildirimi işaretlendi; eksik belgeleri tamamlayın.");
        return k;
    }

    /// <summary>ÜBD kaydından sonra: belge satırı yoksa şablondan açılır ve yüzde/durum yazılır; ÜTS numarası
    /// işlenmiş ya da değişmişse ürün kartına işlenir + işlem kaydı.</summary>
    public static void UbdSonra(Kayit k, Kayit? eski, Uygulama app)
    {
        var id = k.Id;
        // The template is inserted only when the file has no document rows. This covers a new
        // file, whose rows did not exist when `UbdOnce` ran. Existing rows are never regenerated.
        if (app.Kalemler("urun_dosyasi", id).Count == 0)
        {
            var urun = Satir(app, "urun", k["urun_id"]);
            var f = Satir(app, "formul", k["formul_id"]);
            foreach (var satir in UbdSablonu(urun, f))
            {
                satir["urun_dosyasi_id"] = id;
                KalemEkle(app, "urun_dosyasi_belge", satir);
            }
            // The percentage is recomputed from the freshly inserted rows, because `UbdOnce` saw
            // an empty list. The file is rewritten with it, and `arsiv` is kept if it was already
            // set.
            var yuzde = UbdYuzde(app.Kalemler("urun_dosyasi", id));
            Guncelle(app, "urun_dosyasi", new() { ["tamamlanma_yuzde"] = yuzde,
                                                  ["durum"] = k.Metin("durum") == "arsiv" ? "arsiv" : yuzde >= 100 ? "tamam" : "eksik" }, id);
        }

        var no = Metin(k["uts_bildirim_no"]);
        // The product card is updated when a number is present and either the number or the date
        // changed. The update is skipped for `guncelleme_gerekli` and `arsiv` files, and a missing
        // date falls back to today.
        if (no.Length > 0 && (no != Metin(eski?["uts_bildirim_no"]) || k.MetinVeyaNull("uts_bildirim_tarihi") != eski?.MetinVeyaNull("uts_bildirim_tarihi"))
            && k.Metin("durum") != "guncelleme_gerekli" && k.Metin("durum") != "arsiv")
        {
            var urunId = k.Tam("urun_id");
            Guncelle(app, "urun", new() { ["uts_durum"] = "bildirildi", ["uts_urun_no"] = no,
                ["uts_bildirim_tarihi"] = k.MetinVeyaNull("uts_bildirim_tarihi") ?? CY.Veri.Tr.Bugun() }, urunId);
            app.KayitEkle("guncelle", "urun", urunId, "ÜTS bildirimi işlendi: " + no);
        }
    }

    // --- SEVKİYAT -----------------------------------------------------------------------------------

    /// <summary>Sevkiyat kayıt öncesi: sevk edilmiş irsaliye geri alınamaz ve kalemleri değiştirilemez; iptalde
    /// denetim atlanır; müşteri–sipariş uyumu ve satır kilitleri (mamul lot / ürün uyumu / serbest bırakma / SKT /
    /// kalan miktar aşımı) + ÜTS kilidi (kilit kapalıysa gerekçeyle sevk); sevkte ÜTS verme takibi.</summary>
    public static Kayit SevkOnce(Kayit k, Kayit? eski, Uygulama app, List<Kayit>? kalemler)
    {
        var durum = Ms(k, "durum", "hazirlaniyor");
        // A shipped document is locked. Its status may not move away from `sevk_edildi`, and
        // submitted rows must match the stored rows on the `SevkImzaAlanlari` signature. When
        // `kalemler` is null, no rows were submitted and the comparison is skipped. The early
        // return bypasses every check below.
        if (eski?.MetinVeyaNull("durum") == "sevk_edildi")
        {
            if (durum != "sevk_edildi")
                throw new Hata("Sevk edilmiş irsaliye geri alınamaz / iptal edilemez; iade için şikâyet ve stok hareketi kaydı açın.");
            if (kalemler != null && KalemImza(kalemler, SevkImzaAlanlari) != KalemImza(app.Kalemler("sevkiyat", eski!.Id), SevkImzaAlanlari))
                throw new Hata("Sevk edilmiş irsaliyenin kalemleri değiştirilemez.");
            return k;
        }
        // Cancelling an unshipped document skips all row checks, so a draft with invalid lots can
        // still be cancelled.
        if (durum == "iptal") return k; // iptalde kalem denetimi atlanır

        // The linked order must belong to the same customer. An order id that resolves to no row
        // passes this check.
        if (!k.Bos("siparis_id") && Satir(app, "siparis", k["siparis_id"]) is { } sipKayit && sipKayit.Tam("cari_id") != k.Tam("cari_id"))
            throw new Hata("Seçilen sipariş başka bir müşteriye ait.");

        // `uts_kilit_engelle` (true by default) makes an unreported product a hard block. When it
        // is false, the shipment proceeds in warning mode, but only with a written reason.
        var utsKilit = app.SektorAyarBool("uts_kilit_engelle", true);
        // `lotToplam` sums quantities per lot across rows, so rows sharing a lot are checked
        // together. With `kalan` at 100 and rows of 60 and 50, the second row reaches 110 and
        // throws.
        var lotToplam = new Dictionary<long, long>();
        var satirlar = kalemler ?? (eski != null ? app.Kalemler("sevkiyat", eski.Id) : new List<Kayit>());
        for (var i = 0; i < satirlar.Count; i++)
        {
            var s = satirlar[i];
            var satirAd = (i + 1).ToString(Inv) + ". satır";
            var lot = Satir(app, "lot", s["lot_id"]);
            var urun = Satir(app, "urun", s["urun_id"]);
            // The checks run in this order: finished-goods lot, product match, released status,
            // expiry, quantity and ÜTS. The first failing check throws with its 1-based row label.
            if (lot == null || lot.Metin("lot_turu") != "mamul")
                throw new Hata(satirAd + ": seçilen lot mamul lot değil.");
            var lotNo = lot.Metin("lot_no");
            if (urun == null || lot.Tam("urun_id") != urun.Id)
                throw new Hata(satirAd + ": lot " + lotNo + " başka bir ürüne ait.");
            if (lot.Metin("durum") != "onayli")
                throw new Hata(satirAd + ": lot " + lotNo + " serbest bırakılmamış (" + SecimAdi(app, "lot", "durum", lot["durum"]) + "); yalnızca onaylı mamul lot sevk edilir.");
            // Expiry is compared as ordinal text against the ship date, so both must be in the
            // same sortable date form. An expiry equal to the ship date passes, because only a
            // strictly earlier date fails.
            if (!lot.Bos("skt") && string.CompareOrdinal(lot.Metin("skt"), Gun(k["sevk_tarihi"])) < 0)
                throw new Hata(satirAd + ": lot " + lotNo + " SKT'si geçmiş.");
            lotToplam[lot.Id] = lotToplam.GetValueOrDefault(lot.Id) + s.Tam("adet");
            // The 0.0005 tolerance absorbs decimal rounding before the remaining quantity is
            // treated as exceeded.
            if (lotToplam[lot.Id] > lot.Ondalik("kalan_miktar") + 0.0005m)
                throw new Hata(satirAd + ": lot " + lotNo + " kalanı " + CY.Veri.Tr.SayiKisa(lot["kalan_miktar"], 4) + " adet; sevk miktarı bunu aşıyor.");
            // In warning mode, the notice is raised once per row, so an unreported product on two
            // rows gives two notices.
            if (urun.Metin("uts_durum") != "bildirildi")
            {
                var uyari = "ÜTS sevk kilidi: " + urun.Metin("ad") + " ÜTS durumu «" + SecimAdi(app, "urun", "uts_durum", urun["uts_durum"]) + "»";
                if (utsKilit)
                    throw new Hata(uyari + ". Ürün ÜTS'ye bildirilmeden (ya da formül değişikliği sonrası güncellenmeden) sevk edilemez.");
                if (Metin(k["uts_uyari_gerekcesi"]).Length == 0)
                    throw new Hata(uyari + "; uyarı modunda sevk için gerekçe yazılmalı.");
                app.Bildir("uyari", uyari + " — gerekçeyle sevk edildi, işlem kaydına yazıldı.");
            }
        }
        // When the document is shipped and `uts_verme_durumu` is `gerekmiyor`, the value becomes
        // `bekliyor` if `uts_verme_takip` is on. Any other value the record already carries is
        // kept.
        if (durum == "sevk_edildi" && Ms(k, "uts_verme_durumu", "gerekmiyor") == "gerekmiyor")
            k["uts_verme_durumu"] = app.SektorAyarBool("uts_verme_takip", true) ? "bekliyor" : "gerekmiyor";
        return k;
    }

    /// <summary>Sevkiyat kaydı sonrası: sevk edildiği kayıtta sevk edilen lotlardan stok çıkar
    /// (HareketYaz+LotYenile); sipariş kalemlerindeki sevk edilen miktar yenilenir; ÜTS uyarısıyla sevk işlem kaydına yazılır.</summary>
    public static void SevkSonra(Kayit k, Kayit? eski, Uygulama app)
    {
        // Stock is deducted only on the transition into `sevk_edildi`. Re-saving a shipped
        // document, which `SevkOnce` allows only with unchanged rows, does not deduct a second
        // time.
        if (k.Metin("durum") == "sevk_edildi" && eski?.Metin("durum") != "sevk_edildi")
        {
            foreach (var s in app.Kalemler("sevkiyat", k.Id))
            {
                // Each row writes a negative `sevk` movement stamped 16:00 on the ship date, with
                // the document number and the customer's display name. `LotYenile` then refreshes
                // `kalan_miktar` and can mark the lot `tukendi`.
                HareketYaz(app, s.Tam("lot_id"), "sevk", -s.Tam("adet"), "sevkiyat", k.Id, k.Metin("no") + " — " + app.GorunumAdi("cari", k.Tam("cari_id")), Gun(k["sevk_tarihi"]) + " 16:00:00");
                LotYenile(app, s.Tam("lot_id"));
            }
            // The order's shipped quantities are recomputed only when the shipment is linked to an
            // order.
            if (!k.Bos("siparis_id")) SiparisSevkYenile(app, k.Tam("siparis_id"));
            // The reason accepted in ÜTS warning mode is written to the audit log with the
            // document number.
            if (!k.Bos("uts_uyari_gerekcesi") && Metin(k["uts_uyari_gerekcesi"]).Length > 0)
                app.KayitEkle("uts_uyari_sevk", "sevkiyat", k.Id, k.Metin("no") + " ÜTS uyarısıyla sevk edildi: " + Metin(k["uts_uyari_gerekcesi"]));
        }
    }

    // --- ŞİKÂYET / İSTENMEYEN ETKİ ------------------------------------------------------------------

    /// <summary>Şikâyet kayıt öncesi: TİTCK son tarih otomatik; lot–ürün uyumu; kapanış için kök neden, yüksek/ciddi
    /// kayıtlarda CAPA bağlı olmalı, ciddi istenmeyen etki bildirilmiş olmalı; kapanışta kapanış tarihi boşsa bugün.</summary>
    public static Kayit SikayetOnce(Kayit k, Kayit? eski, Uygulama app)
    {
        // The deadline is recomputed on every save. It applies only to `ciddi_istenmeyen_etki`
        // records with a learning date, adding `cie_bildirim_gun` days (20 as the fallback); every
        // other record has it cleared.
        k["titck_son_tarih"] = k.Metin("kayit_turu") == "ciddi_istenmeyen_etki" && !k.Bos("ogrenme_tarihi")
            ? CY.Veri.Tr.TarihEkle(k["ogrenme_tarihi"], (int)app.SektorAyarTam("cie_bildirim_gun", 20), "day") : null;
        // The lot–product check runs only when the lot, the product and the lot's own product are
        // all set.
        if (!k.Bos("lot_id") && !k.Bos("urun_id") && Satir(app, "lot", k["lot_id"]) is { } lot && !lot.Bos("urun_id")
            && lot.Tam("urun_id") != k.Tam("urun_id"))
            throw new Hata("Seçilen lot başka bir ürüne ait.");
        if (k.Metin("durum") == "kapandi")
        {
            // The closing rules apply only on the transition into `kapandi`, so re-saving an
            // already closed record skips them.
            if (eski?.Metin("durum") != "kapandi")
            {
                if (Metin(k["kok_neden"]).Length == 0) throw new Hata("Kayıt kapatılırken kök neden yazılmalıdır.");
                if (k.Metin("ciddiyet") is "yuksek" or "ciddi" && k.Bos("capa_id"))
                    throw new Hata("Yüksek / ciddi kayıtlar CAPA kaydı bağlanmadan kapatılamaz.");
                if (k.Metin("kayit_turu") == "ciddi_istenmeyen_etki" && k.Bos("titck_bildirim_tarihi"))
                    throw new Hata("Ciddi istenmeyen etki TİTCK'ya bildirilmeden (bildirim tarihi) kapatılamaz.");
                // A closing date the user entered is kept; only a blank one becomes today.
                if (k.Bos("kapanis_tarihi")) k["kapanis_tarihi"] = CY.Veri.Tr.Bugun();
            }
        }
        return k;
    }

    /// <summary>Aynı lot için 3+ açık kayıtta seri sorun uyarısı (lot bağlandığında ya da değiştiğinde).</summary>
    public static void SikayetSonra(Kayit k, Kayit? eski, Uygulama app)
    {
        // The check runs when a lot is set and differs from the stored one; a new record counts as
        // lot 0. It runs after the save, so the count includes this record: this one plus two
        // other open records gives 3 and raises the warning.
        if (!k.Bos("lot_id") && (eski?.Tam("lot_id") ?? 0) != k.Tam("lot_id"))
        {
            var acik = app.Say("sikayet", new() { ["lot_id"] = k.Tam("lot_id"), ["durum !="] = "kapandi" });
            if (acik >= 3) app.Bildir("uyari", "Olası seri sorun: aynı lot için " + acik.ToString(Inv) + " açık kayıt var. İzlenebilirlik ekranından etkilenen sevkiyatları inceleyin.");
        }
    }

    // --- LOT ----------------------------------------------------------------------------------------

    /// <summary>Lot numarası üretimi: B-yyMM-### (bulk) / {ürün kodu}-yyMMdd-## (mamul) / L-yyMMdd-### (ham/ambalaj).
    /// Çakışmaya karşı artırılır.</summary>
    public static string LotNoUret(Uygulama app, Kayit lot)
    {
        // The date comes from `kabul_tarihi` and falls back to the current time when that cannot
        // be parsed.
        var tarih = CY.Veri.Cevir.Tarih(Gun(lot["kabul_tarihi"])) ?? CY.Veri.Saat.Simdi;
        string onek;
        int hane;
        // Lot type selects the prefix and the digit count. A finished-goods lot without a product
        // code uses `UR`.
        switch (Ms(lot, "lot_turu", "hammadde"))
        {
            case "bulk":
                onek = "B-" + tarih.ToString("yyMM", Inv) + "-"; hane = 3; break;
            case "mamul":
                onek = (Satir(app, "urun", lot["urun_id"])?.MetinVeyaNull("kod") ?? "UR") + "-" + tarih.ToString("yyMMdd", Inv) + "-"; hane = 2; break;
            default:
                onek = "L-" + tarih.ToString("yyMMdd", Inv) + "-"; hane = 3; break;
        }
        // The counter starts at the number of lots already matching the prefix plus one. With 4
        // matches it first tries `005`; if that number exists, for example because older lots were
        // deleted, it keeps incrementing until a free number is found.
        var sayac = app.Say("lot", new() { ["lot_no like"] = onek + "%" }) + 1;
        string no;
        // The `D` format pads to `hane` digits. Values beyond that width, such as 1000 with three
        // digits, simply grow longer.
        do { no = onek + sayac.ToString("D" + hane, Inv); sayac++; }
        while (app.Say("lot", new() { ["lot_no"] = no }) > 0);
        return no;
    }

    /// <summary>Lot kayıt öncesi: lot türüne göre malzeme/ürün doluluğu; müşteri emaneti için emanet sahibi;
    /// lot no üret (boşsa); yeni lotta karantina + kalan = giriş + retest tarihi + tedarikçi onayı + kısa ömürlü kabul
    /// uyarısı; geçerlilik tarihi; durum değişiminde LotDurumDenetle ve giriş miktarı düşürme denetimi.</summary>
    public static Kayit LotOnce(Kayit k, Kayit? eski, Uygulama app)
    {
        var tur = Ms(k, "lot_turu", "hammadde");
        var ham = tur is "hammadde" or "ambalaj";
        if (ham && k.Bos("malzeme_id")) throw new Hata("Hammadde / ambalaj lotunda malzeme seçilmelidir.");
        if (!ham && k.Bos("urun_id")) throw new Hata("Bulk ve mamul lotlarda ürün seçilmelidir.");
        // `sahip_cari_id` is cleared for any owner other than a customer consignment, so no stale
        // owner survives a change of ownership.
        if (Ms(k, "sahip", "firma") == "musteri_emaneti") { if (k.Bos("sahip_cari_id")) throw new Hata("Müşteri emaneti lotta emanet sahibi cari seçilmelidir."); }
        else k["sahip_cari_id"] = null;
        if (Metin(k["lot_no"]).Length == 0) k["lot_no"] = LotNoUret(app, k);

        var m = ham ? Satir(app, "malzeme", k["malzeme_id"]) : null;
        // On creation the status is forced to `karantina`, whatever was submitted, and
        // `kalan_miktar` starts equal to `giris_miktari`.
        if (eski == null)
        {
            k["durum"] = "karantina";
            k["kalan_miktar"] = k.Ondalik("giris_miktari");
            // The retest date is derived only if it is blank, the material defines `retest_ay` and
            // an acceptance date exists.
            if (m != null && k.Bos("retest_tarihi") && m.Tam("retest_ay") > 0 && !k.Bos("kabul_tarihi"))
                k["retest_tarihi"] = AyEkle(k["kabul_tarihi"], (int)m.Tam("retest_ay"));
            // A `bloke` supplier stops the receipt, while an `onaysiz` supplier only produces a
            // warning.
            if (ham && !k.Bos("tedarikci_id") && Satir(app, "cari", k["tedarikci_id"]) is { } ted)
            {
                if (ted.Metin("tedarikci_onay_durumu") == "bloke")
                    throw new Hata("Tedarikçi «" + ted.Metin("unvan") + "» bloke durumda; mal kabul yapılamaz.");
                if (ted.Metin("tedarikci_onay_durumu") == "onaysiz")
                    app.Bildir("uyari", "Tedarikçi «" + ted.Metin("unvan") + "» onaysız; kabul kaydedildi, tedarikçi değerlendirmesi gerekir.");
            }
            // This warning does not block. With 90 days configured, an expiry 60 days from today
            // triggers it.
            var asgari = (int)app.SektorAyarTam("min_kalan_omur_gun", 90);
            if (ham && !k.Bos("skt") && string.CompareOrdinal(k.Metin("skt"), CY.Veri.Tr.TarihEkle(CY.Veri.Tr.Bugun(), asgari, "day")) < 0)
                app.Bildir("uyari", "Kısa ömürlü teslim: SKT " + CY.Veri.Tr.TarihBicim(k["skt"]) + " (asgari kalan ömür " + asgari.ToString(Inv) + " gün).");
        }

        if (ham)
        {
            // Raw and packaging lots take the earlier of expiry and retest, compared as ordinal
            // text. Finished lots take the expiry. Bulk lots keep any given value, otherwise
            // acceptance plus `bulk_bekleme_gun` days (30 as the fallback).
            var adaylar = new[] { k.MetinVeyaNull("skt"), k.MetinVeyaNull("retest_tarihi") }.Where(x => x != null).Select(x => x!).ToList();
            k["gecerlilik_tarihi"] = adaylar.Count > 0 ? adaylar.Min(StringComparer.Ordinal)! : null;
        }
        else if (tur == "mamul") k["gecerlilik_tarihi"] = k.MetinVeyaNull("skt");
        else if (k.Bos("gecerlilik_tarihi") && !k.Bos("kabul_tarihi"))
            k["gecerlilik_tarihi"] = CY.Veri.Tr.TarihEkle(k["kabul_tarihi"], (int)app.SektorAyarTam("bulk_bekleme_gun", 30), "day");

        // New lots never reach `LotDurumDenetle`, because their status was forced to `karantina`
        // above.
        if (eski != null && k.Metin("durum") != eski.Metin("durum")) k = LotDurumDenetle(app, k, eski);
        // Consumption equals the old input minus the old remaining quantity. With input 100 and
        // remaining 30, 70 was consumed, so a new input of 60 throws while 70 passes. `LotSonra`
        // then adjusts the opening movement.
        if (eski != null && Math.Abs(k.Ondalik("giris_miktari") - eski.Ondalik("giris_miktari")) > 0.0005m)
        {
            var tuketilen = eski.Ondalik("giris_miktari") - eski.Ondalik("kalan_miktar");
            if (k.Ondalik("giris_miktari") < tuketilen - 0.0005m)
                throw new Hata("Giriş miktarı, lottan tüketilen miktarın (" + CY.Veri.Tr.SayiKisa(tuketilen, 3) + ") altına indirilemez.");
        }
        return k;
    }

    /// <summary>Durum değişimi denetimi: "Tükendi" elle verilmez; yalnızca teknik sorumlu; serbest bırakma → kontrol
    /// listesi (her eksik ayrı belirtilir); ret/bloke/imha için neden.</summary>
    public static Kayit LotDurumDenetle(Uygulama app, Kayit k, Kayit eski)
    {
        var yeni = k.Metin("durum");
        // `tukendi` is reserved for `LotYenile`, and any other status change needs the
        // `teknik_sorumlu` role.
        if (yeni == "tukendi") throw new Hata("\"Tükendi\" durumu stok sıfırlanınca kendiliğinden verilir.");
        if (!Yetkili(app, "teknik_sorumlu"))
            throw new Hata("Lot durumunu yalnızca teknik sorumlu değiştirebilir (serbest bırakma, ret, blokaj).");
        if (yeni == "onayli")
        {
            // A copy carries the stored id so the checklist can look up analyses by lot id,
            // leaving `k` itself unchanged.
            var kopya = k.Kopya();
            kopya["id"] = eski.Id;
            var eksikler = SerbestBirakmaEksikleri(app, kopya);
            if (eksikler.Count > 0)
                throw new Hata("Lot serbest bırakılamaz: " + string.Join("; ", eksikler) + ".");
            // The releaser is the current user. The release time is stamped now unless the user
            // supplied a time that differs from the stored one.
            k["serbest_birakan"] = Uid(app);
            if (k.Bos("serbest_birakma_zamani") || k.Metin("serbest_birakma_zamani") == eski.Metin("serbest_birakma_zamani"))
                k["serbest_birakma_zamani"] = CY.Veri.Tr.Simdi();
        }
        if (yeni is "ret" or "bloke" or "imha" && Metin(k["durum_nedeni"]).Length == 0)
            throw new Hata("Ret / blokaj / imha için neden yazılmalıdır.");
        return k;
    }

    /// <summary>Serbest bırakma kontrol listesi: QC kararı, CoA, geçerlilik tarihi; mamulde dolum emri, net miktar,
    /// bulk parti onayı ve şahit numune.</summary>
    public static List<string> SerbestBirakmaEksikleri(Uygulama app, Kayit lot)
    {
        var eksik = new List<string>();
        // The newest non-stability analysis by id decides QC. A lot without an id, or with id 0,
        // counts as having no analysis.
        var analiz = lot.ContainsKey("id") && lot.Id != 0 ? app.Db.Satir(
            "SELECT * FROM `kalite_analiz` WHERE `lot_id` = ? AND `analiz_turu` <> 'stabilite' ORDER BY `id` DESC LIMIT 1", lot.Id) : null;
        if (analiz == null) eksik.Add("kalite kontrol analizi yok");
        else if (analiz.Metin("karar") is not ("uygun" or "sartli")) eksik.Add("QC kararı \"" + SecimAdi(app, "kalite_analiz", "karar", analiz["karar"]) + "\" (" + analiz.Metin("no") + ")");
        var tur = Ms(lot, "lot_turu", "hammadde");
        if (tur is "hammadde" or "ambalaj")
        {
            var mal = Satir(app, "malzeme", lot["malzeme_id"]);
            // CoA is required only when the material flags `coa_zorunlu` as 1 and the lot's
            // `coa_geldi` is not 1.
            if (mal?.Tam("coa_zorunlu") == 1 && lot.Tam("coa_geldi") != 1) eksik.Add("tedarikçi CoA belgesi gelmedi");
        }
        // Bulk lots skip the expiry check. For other lots, a validity date strictly before today
        // is listed.
        if (tur != "bulk" && !lot.Bos("gecerlilik_tarihi") && string.CompareOrdinal(lot.Metin("gecerlilik_tarihi"), CY.Veri.Tr.Bugun()) < 0)
            eksik.Add("geçerlilik tarihi geçmiş (" + CY.Veri.Tr.TarihBicim(lot["gecerlilik_tarihi"]) + ")");
        if (tur == "mamul")
        {
            var dolum = Satir(app, "dolum_emri", lot["dolum_emri_id"]);
            if (dolum == null) eksik.Add("dolum emri bağlı değil");
            else
            {
                // An `uygunsuz` net result is reported as such, and every other non-`uygun` value
                // is reported as not done.
                if (dolum.Metin("net_sonuc") != "uygun") eksik.Add("net miktar (℮) kontrolü " + (dolum.Metin("net_sonuc") == "uygunsuz" ? "UYGUNSUZ" : "yapılmadı"));
                // The bulk lot must be `onayli` or already `tukendi`. A fill order whose bulk lot
                // does not resolve passes this check.
                if (Satir(app, "lot", dolum["bulk_lot_id"]) is { } bulk && bulk.Metin("durum") is not ("onayli" or "tukendi")) eksik.Add("bulk parti onaylı değil");
            }
            var sahit = app.SektorAyarTam("sahit_adet", 2);
            // The lot must hold at least `sahit_adet` retained samples (2 as the fallback).
            if (lot.Tam("sahit_adet") < sahit) eksik.Add("şahit numune en az " + sahit.ToString(Inv) + " adet olmalı");
        }
        // An empty list permits release. Otherwise `LotDurumDenetle` joins every item into one
        // message.
        return eksik;
    }

    /// <summary>Lot kayıt sonrası: yeni lotta stok defteri açılış kaydı (ham/ambalajda giriş analizi açılır); giriş
    /// miktarı değiştiyse açılış hareketi güncellenir; kalan yenilenir.</summary>
    public static void LotSonra(Kayit k, Kayit? eski, Uygulama app)
    {
        var id = k.Id;
        if (eski == null)
        {
            // A new lot gets an opening `giris` movement for its full input, stamped 08:00 on the
            // acceptance date. Without an acceptance date the time is null, so `HareketYaz` stamps
            // the current time.
            HareketYaz(app, id, "giris", k.Ondalik("giris_miktari"), "lot", id, "Lot açılışı (" + SecimAdi(app, "lot", "lot_turu", k["lot_turu"]) + ")", k.Bos("kabul_tarihi") ? null : Gun(k["kabul_tarihi"]) + " 08:00:00");
            if (k.Metin("lot_turu") is "hammadde" or "ambalaj") GirisAnaliziAc(app, k);
        }
        else if (Math.Abs(k.Ondalik("giris_miktari") - eski.Ondalik("giris_miktari")) > 0.0005m)
        {
            // The earliest `giris` movement is treated as the opening entry. Its quantity is
            // overwritten rather than corrected with a new movement, and nothing changes if no
            // such movement exists.
            var hareketId = app.Db.DegerTam(
                "SELECT `id` FROM `lot_hareket` WHERE `lot_id` = ? AND `tur` = 'giris' ORDER BY `id` LIMIT 1", id);
            if (hareketId != 0) Guncelle(app, "lot_hareket", new() { ["miktar"] = k.Ondalik("giris_miktari") }, hareketId);
        }
        // The ledger is always re-summed, so `kalan_miktar` reflects any changed opening quantity.
        LotYenile(app, id);
    }

    /// <summary>Lot silme öncesi: hareket görmüş ya da kalite kararı verilmiş lot silinmez (izlenebilirlik);
    /// bekleyen analizler ve açılış hareketi silinir.</summary>
    public static void LotSilOnce(Kayit k, Uygulama app)
    {
        var id = k.Id;
        // Any movement other than the opening `giris` blocks deletion.
        if (app.Db.DegerTam("SELECT COUNT(*) FROM `lot_hareket` WHERE `lot_id` = ? AND `tur` <> 'giris'", id) > 0)
            throw new Hata("Hareket görmüş lot silinemez (izlenebilirlik kaydı). Gerekirse imha / iade hareketi girin.");
        foreach (var analiz in app.Db.Satirlar("SELECT * FROM `kalite_analiz` WHERE `lot_id` = ?", id))
        {
            // A decided analysis blocks deletion, while pending analyses are removed together with
            // their item rows.
            if (analiz.Metin("karar") != "beklemede") throw new Hata("Kalite kararı verilmiş lot silinemez (" + analiz.Metin("no") + ").");
            app.Db.Sorgu("DELETE FROM `kalite_analiz_kalem` WHERE `kalite_analiz_id` = ?", analiz.Id);
            app.Db.SilId("kalite_analiz", analiz.Id);
        }
        // By this point only opening movements can remain, and they are removed so no ledger rows
        // outlive the lot.
        app.Db.Sorgu("DELETE FROM `lot_hareket` WHERE `lot_id` = ?", id);
    }

    /// <summary>Stok defteri toplamı → kalan; durum tutarlılığı (onaylı iken sıfırlanınca tükendi, tersi de).</summary>
    public static void LotYenile(Uygulama app, long lotId)
    {
        var lot = Satir(app, "lot", lotId);
        if (lot == null) return;
        // The remaining quantity is the ledger sum rounded to three decimals, and an empty ledger
        // gives 0.
        var kalan = Yuvarla(app.Db.DegerOndalik("SELECT COALESCE(SUM(`miktar`),0) FROM `lot_hareket` WHERE `lot_id` = ?", lotId), 3);
        var durum = lot.Metin("durum");
        // Only `onayli` and `tukendi` switch into each other. A quarantined or rejected lot at
        // zero keeps its status.
        if (kalan <= 0.0005m && durum == "onayli") durum = "tukendi";
        else if (kalan > 0.0005m && durum == "tukendi") durum = "onayli";
        // The row is written only when the quantity moved by more than 0.0001, the status changed
        // or the stored quantity is null, which avoids redundant updates.
        if (Math.Abs(lot.Ondalik("kalan_miktar") - kalan) > 0.0001m || durum != lot.Metin("durum") || lot["kalan_miktar"] == null)
            Guncelle(app, "lot", new() { ["kalan_miktar"] = kalan, ["durum"] = durum }, lotId);
    }

    /// <summary>Stok defterine hareket yaz.</summary>
    public static void HareketYaz(Uygulama app, long lotId, string tur, decimal miktar, string kaynakVarlik, long? kaynakId, string aciklama, string? zaman = null)
        => KalemEkle(app, "lot_hareket", new() { ["lot_id"] = lotId, ["tarih_saat"] = zaman ?? CY.Veri.Tr.Simdi(), ["tur"] = tur,
            ["miktar"] = Yuvarla(miktar, 3), ["kaynak_varlik"] = kaynakVarlik, ["kaynak_id"] = kaynakId, ["aciklama"] = aciklama });

    /// <summary>Elle stok hareketi: kayıtlı hareket değiştirilemez; yalnızca elle girilebilen türler kabul edilir;
    /// sayım düzeltmesi dışındakiler çıkış olarak yazılır; kalan eksiye düşemez; müşteriye iade yalnızca emanet lotta;
    /// gerekçe zorunlu.</summary>
    public static Kayit HareketOnce(Kayit k, Kayit? eski, Uygulama app)
    {
        if (eski != null)
        {
            // A saved movement may not change its lot, type, quantity or time. Values are compared
            // as text, with a numeric tolerance so `5` and `5.000` count as equal. Other fields,
            // such as the description, can still be edited.
            foreach (var alan in new[] { "lot_id", "tur", "miktar", "tarih_saat" })
            {
                var es = eski[alan]; var yn = k[alan];
                if (CY.Veri.Cevir.Metin(es) != CY.Veri.Cevir.Metin(yn)
                    && !(CY.Veri.Cevir.SayisalMi(es) && CY.Veri.Cevir.SayisalMi(yn) && Math.Abs(CY.Veri.Cevir.Ondalik(es) - CY.Veri.Cevir.Ondalik(yn)) < 0.0005m))
                    throw new Hata("Stok hareketi değiştirilemez (izlenebilirlik); hatalı kayıt için ters düzeltme hareketi girin.");
            }
            return k;
        }
        // New manual movements must use a type listed in `ElleHareket`.
        if (!ElleHareket.Contains(k.Metin("tur")))
            throw new Hata("Bu hareket türünü yalnızca sistem yazar (mal kabul, tartım, dolum, sevkiyat). Elle yalnızca sayım düzeltmesi, fire, iade ve imha girilir.");
        var miktar = k.Ondalik("miktar");
        if (Math.Abs(miktar) < 0.0005m) throw new Hata("Miktar sıfır olamaz.");
        // Every type except a count correction is forced negative, so a waste entry of 5 is stored
        // as −5. A count correction keeps the sign it was entered with.
        if (k.Metin("tur") != "sayim_duzeltme") miktar = -Math.Abs(miktar); // sayım düzeltmesi dışındaki hareketler çıkıştır
        k["miktar"] = miktar;
        var lot = Satir(app, "lot", k["lot_id"]) ?? throw new Hata("Lot bulunamadı.");
        // The remaining quantity plus this movement may not fall below zero beyond the tolerance.
        // With 3 remaining, a waste entry of 4 reaches −1 and throws.
        if (lot.Ondalik("kalan_miktar") + miktar < -0.0005m) throw new Hata("Lot " + lot.Metin("lot_no") + " kalanı " + CY.Veri.Tr.SayiKisa(lot["kalan_miktar"], 3) + " " + lot.Metin("birim") + "; bu hareketle eksiye düşer.");
        if (k.Metin("tur") == "iade_musteriye" && lot.Metin("sahip") != "musteri_emaneti")
            throw new Hata("Müşteriye iade yalnızca müşteri emaneti lotlarda yapılır.");
        if (Metin(k["aciklama"]).Length == 0) throw new Hata("Gerekçe (açıklama) yazılmalıdır.");
        // Manual movements are tagged with the source `elle` and have no source id.
        k["kaynak_varlik"] = "elle";
        k["kaynak_id"] = null;
        return k;
    }
}
