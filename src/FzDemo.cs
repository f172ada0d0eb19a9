/*
 * Fills an application with a reproducible demo data set for a contract cosmetics producer, all
 * from the single entry point Yukle. Yukle seeds the shared random stream, then builds records in
 * dependency order, because later records store the ids that earlier calls return. Parties,
 * equipment, materials, products and formulas come first. Then come material receipts with QC and
 * release, product files, orders, production and filling chains, stability and other analyses,
 * stock movements, GMP records, a second formula version and complaints. Most local helpers wrap
 * app.Kaydet and merge default fields through Ek, so a value the caller supplies always wins over
 * a default. Every draw from Veri.Demo consumes the seeded stream, so adding, removing or moving a
 * call changes every random value generated after it.
 */
global using static Formuliz.Fz;
using CY.Veri;
using Veri = CY.Veri;

namespace Formuliz;

/// <summary>
/// Formuliz demo verisi: örnek bir fason kozmetik üreticisi için cariler, ekipman, malzemeler, ürünler, formüller,
/// siparişler, üretim ve dolum emirleri, sevkiyatlar, kalite analizleri, GMP kayıtları ve şikâyetler.
/// Sayılar <see cref="Veri.Demo"/>'nun tohumlu rastgelesiyle kurulur; aynı demo aynı verilerle yüklenir.
/// </summary>
public static class FzDemo
{
    /// <summary>
    /// Invariant culture makes ToString write '.' as the decimal separator on any machine locale.
    /// Virgul and the lot, waybill and batch number builders rely on this, Virgul before swapping
    /// the point for a comma.
    /// </summary>
    static readonly System.Globalization.CultureInfo Inv = System.Globalization.CultureInfo.InvariantCulture;
    /// <summary>
    /// Shared save option passed to every app.Kaydet call in this class, so all demo writes use the
    /// same SessizSecenek mode.
    /// </summary>
    static readonly KaydetSecenek S = KaydetSecenek.SessizSecenek;

    /// <summary>
    /// Merges defaults into v in place and returns the same instance. A key from ek is copied only
    /// when v lacks it, so values already in v take precedence. For example, Ek({aktif=0},
    /// {aktif=1, telefon=x}) keeps aktif 0 and adds telefon. When calls are nested, the innermost
    /// caller's values win.
    /// </summary>
    static Kayit Ek(Kayit v, Kayit ek)
    {
        foreach (var kv in ek)
            if (!v.ContainsKey(kv.Key)) v[kv.Key] = kv.Value;
        return v;
    }

    /// <summary>
    /// Rounds x to basamak decimals through Yuvarla and formats it with exactly that many fixed
    /// decimals in invariant culture. The point is then replaced with a comma, so Virgul(12.5m, 2)
    /// formats "12.50" and returns "12,50". Dol uses it to write gross fill weights.
    /// </summary>
    static string Virgul(decimal x, int basamak) =>
        Yuvarla(x, basamak).ToString("0." + new string('0', basamak), Inv).Replace('.', ',');

    /// <summary>
    /// Builds the whole demo in one pass against app. The local functions below close over app, the
    /// kept user ids, bugun and the batch counter, so they only work inside this call and after
    /// those locals are set.
    /// </summary>
    public static void Yukle(Uygulama app)
    {
        // The seed is set before any random draw. Every Veri.Demo result (tax numbers, phones, lot
        // numbers, measurements) then repeats on each load, as long as the call order below stays
        // the same.
        Veri.Demo.Tohum(42);
        MevzuatPaketiYukle(app);
        // Today's date string anchors every relative date. Ed and Ee add day offsets to it, with
        // negative offsets placing records in the past, and Stabilite compares planned check dates
        // against it.
        string bugun = Veri.Tr.Bugun();

        app.AyarYaz("firma_adi", "Lavanta Kozmetik Fason Üretim San. ve Tic. A.Ş.");

        // Only the ids of users who appear in later records are kept. The technical user approves
        // formulas, releases lots and is the default responsible; the R&D user prepares formulas;
        // the quality user analyses and decides. The two production users weigh and check. The
        // last two accounts are created but never referenced.
        long uTek = app.KullaniciOlustur("Ecz. Selin Aydoğan", "teknik@demo.local", "Demo1234", "teknik_sorumlu", null, null);
        long uArge = app.KullaniciOlustur("Burak Tekin", "arge@demo.local", "Demo1234", "arge", null, null);
        long uKal = app.KullaniciOlustur("Merve Kaya", "kalite@demo.local", "Demo1234", "kalite", null, null);
        long uOp1 = app.KullaniciOlustur("Hasan Çelik", "uretim@demo.local", "Demo1234", "uretim", null, null);
        long uOp2 = app.KullaniciOlustur("Emre Yıldız", "uretim2@demo.local", "Demo1234", "uretim", null, null);
        app.KullaniciOlustur("Okan Demir", "depo@demo.local", "Demo1234", "depo", null, null);
        app.KullaniciOlustur("Zeynep Arslan", "satis@demo.local", "Demo1234", "satis", null, null);

        // Date n days from today as a plain date string; the "day" unit argument makes TarihEkle
        // count days. For example, Ed(-30) is thirty days back.
        string Ed(int n) => Veri.Tr.TarihEkle(bugun, n, "day");
        // Same offset as Ed with a space and a time appended, 09:00:00 unless given, for fields
        // that hold a date and time.
        string Ee(int n, string saat = "09:00:00") => Veri.Tr.TarihEkle(bugun, n, "day") + " " + saat;

        // Saves a party and returns its id. A generated tax number, a phone and aktif 1 are filled
        // in only where the caller left them out.
        long Cari(Kayit v) =>
            app.Kaydet("cari", Ek(v, new Kayit
            {
                ["vkn_tckn"] = Veri.Demo.Vkn(), ["telefon"] = Veri.Demo.Telefon(), ["aktif"] = 1,
            }), secenek: S);

        // Saves equipment with defaults: active state, calibration required, a 12-month period and
        // a 72-hour clean-hold time. Entries below override single values, such as the liquid
        // filler's 48-hour hold or the water system's calibration flag.
        long Ekipman(Kayit v) =>
            app.Kaydet("ekipman", Ek(v, new Kayit
            {
                ["durum"] = "aktif", ["kalibrasyon_gerekli"] = 1, ["kalibrasyon_periyot_ay"] = 12, ["temiz_bekleme_saat"] = 72,
            }), secenek: S);

        // Saves a material with kg units, 24-month retest and 14-day lead time as defaults. Each
        // optional bilesen tuple becomes a line row with name, CAS number and percentage, and an
        // empty CAS string is stored as null. A null or empty array sends no line rows at all.
        long Malzeme(Kayit v, (string inci, string cas, decimal oran)[]? bilesen = null)
        {
            var kalemler = bilesen != null && bilesen.Length > 0
                ? bilesen.Select(x => new Kayit
                {
                    ["inci_adi"] = x.inci, ["cas_no"] = x.cas.Length > 0 ? x.cas : null, ["oran_yuzde"] = x.oran,
                }).ToList()
                : null;
            return app.Kaydet("malzeme", Ek(v, new Kayit
            {
                ["birim"] = "kg", ["aktif"] = 1, ["retest_ay"] = 24, ["tedarik_suresi_gun"] = 14,
            }), null, kalemler, S);
        }

        // Packaging materials merge their own defaults first and then pass through Malzeme.
        // Because Ek keeps existing keys, birim ends as adet rather than kg, retest_ay as 0 and
        // lead time as 21 days, while aktif 1 still comes from Malzeme.
        long AmbalajMalzeme(Kayit v) =>
            Malzeme(Ek(v, new Kayit
            {
                ["birim"] = "adet", ["retest_ay"] = 0, ["coa_zorunlu"] = 0, ["tedarik_suresi_gun"] = 21,
                ["spesifikasyon"] = "Ölçü / görünüm;;;;Teknik resme uygun\nRenk;;;;Standart numuneye uygun",
            }));

        // Saves a product with one line row per packaging tuple: quantity per unit, scrap
        // percentage, and the customer-supplied and printed flags as given. An empty array saves
        // the product with no packaging rows.
        long Urun(Kayit v, (long malzeme, decimal adet, decimal fire, int musteriSaglar, int basili)[] ambalaj) =>
            app.Kaydet("urun", Ek(v, new Kayit { ["aktif"] = 1 }), null,
                ambalaj.Select(b => new Kayit
                {
                    ["malzeme_id"] = b.malzeme, ["adet_birim"] = b.adet, ["fire_yuzde"] = b.fire,
                    ["musteri_saglar"] = b.musteriSaglar, ["basili"] = b.basili,
                }).ToList(), S);

        // Saves a formula with the R&D user as preparer unless the caller sets one. A row with a
        // null percentage is stored with miktar_turu qs and a null yuzde; used here only for
        // water. Every other row is stored as yuzde with its given share.
        long Formul(Kayit v, (string faz, long malzeme, decimal? yuzde, string? talimat)[] satirlar)
        {
            var kalemler = satirlar.Select(x => new Kayit
            {
                ["faz"] = x.faz,
                ["malzeme_id"] = x.malzeme,
                ["miktar_turu"] = x.yuzde == null ? "qs" : "yuzde",
                ["yuzde"] = x.yuzde,
                ["ekleme_talimati"] = x.talimat,
            }).ToList();
            long id = app.Kaydet("formul", Ek(v, new Kayit { ["hazirlayan"] = uArge }), null, kalemler, S);
            // Only frozen formulas get an approver, the technical user, written through Guncelle
            // after the save. Sample and customer-approved formulas stay without one.
            if (v.Metin("durum") == "dondurulmus")
                Guncelle(app, "formul", new Kayit { ["onaylayan"] = uTek }, id);
            return id;
        }

        // ------------------------------------------------------------------ cariler
        long nehir = Cari(new Kayit
        {
            ["unvan"] = "Nehir Doğal Bakım Ürünleri Ltd. Şti.",
            ["tur"] = "marka_sahibi",
            ["yetkili_kisi"] = "Deniz Akın",
            ["eposta"] = "satinalma@markasahibi1.example",
            ["vergi_dairesi"] = "Kozyatağı",
            ["il"] = "İstanbul",
            ["ilce"] = "Ataşehir",
            ["adres"] = "Atatürk Mah. Ertuğrul Gazi Sk. No: 12",
            ["sorumlu_kisi_mi"] = 1,
            ["uts_firma_no"] = "24105871",
            ["sorumlu_kisi_etiket_adresi"] = "Nehir Doğal Bakım Ürünleri Ltd. Şti.\nAtatürk Mah. Ertuğrul Gazi Sk. No: 12 Ataşehir / İstanbul",
            ["fason_sozlesme_no"] = "FS-2025-014",
            ["fason_sozlesme_bitis"] = Ed(210),
            ["izinli_fire_yuzde"] = 2,
            ["vade_gun"] = 60,
        });
        // This party's contract end is only 20 days ahead, against 210 for the first brand owner.
        // Its allowed loss is 1.5 percent instead of 2, and its payment term is 45 days.
        long aura = Cari(new Kayit
        {
            ["unvan"] = "Aura Cosmetics Pazarlama A.Ş.",
            ["tur"] = "fason_musteri",
            ["yetkili_kisi"] = "Ece Karaca",
            ["eposta"] = "tedarik@fasonmusteri1.example",
            ["vergi_dairesi"] = "Beşiktaş",
            ["il"] = "İstanbul",
            ["ilce"] = "Beşiktaş",
            ["adres"] = "Levazım Mah. Koru Sk. No: 2 Kat: 5",
            ["sorumlu_kisi_mi"] = 1,
            ["uts_firma_no"] = "31877420",
            ["sorumlu_kisi_etiket_adresi"] = "Aura Cosmetics Pazarlama A.Ş.\nLevazım Mah. Koru Sk. No: 2 Beşiktaş / İstanbul",
            ["fason_sozlesme_no"] = "FS-2024-031",
            ["fason_sozlesme_bitis"] = Ed(20),
            ["izinli_fire_yuzde"] = 1.5m,
            ["vade_gun"] = 45,
        });
        long bebegim = Cari(new Kayit
        {
            ["unvan"] = "Bebeğim Organik Ürünler Ltd. Şti.",
            ["tur"] = "marka_sahibi",
            ["yetkili_kisi"] = "Gizem Uçar",
            ["eposta"] = "info@markasahibi2.example",
            ["vergi_dairesi"] = "Nilüfer",
            ["il"] = "Bursa",
            ["ilce"] = "Nilüfer",
            ["adres"] = "Odunluk Mah. Akademi Cad. No: 7",
            ["sorumlu_kisi_mi"] = 1,
            ["vade_gun"] = 30,
        });
        long ege = Cari(new Kayit
        {
            ["unvan"] = "Ege Eczane Deposu ve Dağıtım A.Ş.",
            ["tur"] = "distributor",
            ["yetkili_kisi"] = "Murat Erdem",
            ["eposta"] = "satinalma@distributor1.example",
            ["vergi_dairesi"] = "Karşıyaka",
            ["il"] = "İzmir",
            ["ilce"] = "Çiğli",
            ["adres"] = "Atatürk OSB 10003 Sk. No: 4",
            ["vade_gun"] = 60,
        });
        long marmara = Cari(new Kayit
        {
            ["unvan"] = "Marmara Kimya Hammadde Tic. A.Ş.",
            ["tur"] = "hammadde_tedarikci",
            ["yetkili_kisi"] = "Serkan Öz",
            ["eposta"] = "satis@tedarikci1.example",
            ["vergi_dairesi"] = "Gebze",
            ["il"] = "Kocaeli",
            ["ilce"] = "Gebze",
            ["adres"] = "GOSB 1600. Sk. No: 1604",
            ["tedarikci_onay_durumu"] = "onayli",
            ["tedarikci_degerlendirme"] = Ed(12),
            ["vade_gun"] = 30,
        });
        long esans = Cari(new Kayit
        {
            ["unvan"] = "Esans Dünyası Parfüm San. Ltd. Şti.",
            ["tur"] = "hammadde_tedarikci",
            ["yetkili_kisi"] = "Leyla Şen",
            ["eposta"] = "siparis@tedarikci2.example",
            ["il"] = "İstanbul",
            ["ilce"] = "Esenyurt",
            ["tedarikci_onay_durumu"] = "onayli",
            ["tedarikci_degerlendirme"] = Ed(140),
            ["vade_gun"] = 45,
        });
        long ambalaj = Cari(new Kayit
        {
            ["unvan"] = "Anadolu Ambalaj Plastik San. A.Ş.",
            ["tur"] = "ambalaj_tedarikci",
            ["yetkili_kisi"] = "Kemal Turan",
            ["eposta"] = "satis@tedarikci3.example",
            ["il"] = "Kocaeli",
            ["ilce"] = "Dilovası",
            ["tedarikci_onay_durumu"] = "onayli",
            ["tedarikci_degerlendirme"] = Ed(95),
            ["vade_gun"] = 60,
        });
        // This label supplier has a conditional approval status and a note requiring a proof check
        // on every batch, unlike the approved suppliers above.
        long etiket = Cari(new Kayit
        {
            ["unvan"] = "Renk Etiket ve Matbaacılık Ltd. Şti.",
            ["tur"] = "ambalaj_tedarikci",
            ["yetkili_kisi"] = "Hakan Yalçın",
            ["eposta"] = "baski@tedarikci4.example",
            ["il"] = "İstanbul",
            ["ilce"] = "Bağcılar",
            ["tedarikci_onay_durumu"] = "sartli",
            ["tedarikci_degerlendirme"] = Ed(40),
            ["notlar"] = "Şartlı onay: renk sapması nedeniyle her partide prova kontrolü.",
            ["vade_gun"] = 30,
        });
        // The blocked supplier is saved with aktif 0, which Ek keeps over Cari's default of 1. Its
        // id is not stored because no later record points to it.
        Cari(new Kayit
        {
            ["unvan"] = "Ucuz Kimya Ticaret Ltd. Şti.",
            ["tur"] = "hammadde_tedarikci",
            ["yetkili_kisi"] = "Ali Bayram",
            ["il"] = "İstanbul",
            ["ilce"] = "Tuzla",
            ["tedarikci_onay_durumu"] = "bloke",
            ["notlar"] = "CoA tutarsızlığı ve sahte analiz raporu şüphesi: bloke (2025 iç denetimi).",
            ["aktif"] = 0,
        });
        // Its id is used only by the outsourced microbiology analysis near the end.
        long disLab = Cari(new Kayit
        {
            ["unvan"] = "Mikrolab Analiz Laboratuvarları A.Ş.",
            ["tur"] = "dis_laboratuvar",
            ["yetkili_kisi"] = "Dr. Can Ertürk",
            ["eposta"] = "numune@laboratuvar1.example",
            ["il"] = "Kocaeli",
            ["ilce"] = "İzmit",
            ["notlar"] = "TÜRKAK akrediteli; ISO 11930 challenge testi ve ISO 17516 mikrobiyoloji.",
        });
        // Its id is written into every product file that Ubd creates, as the safety assessor.
        long degerlendirici = Cari(new Kayit
        {
            ["unvan"] = "Dr. Ayşe Korkmaz — Kozmetik Güvenlilik Değerlendirme",
            ["tur"] = "guvenlilik_degerlendirici",
            ["yetkili_kisi"] = "Dr. Ayşe Korkmaz",
            ["eposta"] = "degerlendirici@guvenlilik1.example",
            ["il"] = "Ankara",
            ["ilce"] = "Çankaya",
        });

        // ----------------------------------------------------------------- ekipman
        long kazan500 = Ekipman(new Kayit { ["ad"] = "Vakumlu homojenizatör kazan 500 L", ["tur"] = "kazan", ["kapasite_kg"] = 500,
            ["konum"] = "Üretim salonu 1", ["marka_model"] = "Koruma Disho V 500", ["seri_no"] = "KR-5007731" });
        long kazan150 = Ekipman(new Kayit { ["ad"] = "Vakumlu homojenizatör kazan 150 L", ["tur"] = "kazan", ["kapasite_kg"] = 150,
            ["konum"] = "Üretim salonu 1", ["marka_model"] = "Koruma Disho V 150", ["seri_no"] = "KR-1502214" });
        long teraziK = Ekipman(new Kayit { ["ad"] = "Platform terazi 600 kg", ["tur"] = "terazi", ["kapasite_kg"] = 600,
            ["okunabilirlik_g"] = 50, ["konum"] = "Tartım odası", ["marka_model"] = "Dini Argeo DFWL", ["seri_no"] = "DA-660318",
            ["seri_port_ayari"] = "9600" });
        long teraziH = Ekipman(new Kayit { ["ad"] = "Hassas terazi 6 kg", ["tur"] = "terazi", ["kapasite_kg"] = 6,
            ["okunabilirlik_g"] = 0.1m, ["konum"] = "Tartım odası", ["marka_model"] = "Sartorius Entris II", ["seri_no"] = "SR-38810274",
            ["seri_port_ayari"] = "9600" });
        // Overrides the 72-hour default clean-hold with 48 hours; every other default from Ekipman
        // still applies.
        long dolumL = Ekipman(new Kayit { ["ad"] = "Pistonlu dolum makinesi 100–1000 ml (sıvı hat)", ["tur"] = "dolum_makinesi",
            ["konum"] = "Dolum salonu", ["marka_model"] = "Akdolum PD-2", ["seri_no"] = "AK-2210", ["temiz_bekleme_saat"] = 48 });
        long dolumK = Ekipman(new Kayit { ["ad"] = "Krem dolum makinesi (airless / kavanoz)", ["tur"] = "dolum_makinesi",
            ["konum"] = "Dolum salonu", ["marka_model"] = "Akdolum KR-1", ["seri_no"] = "AK-1187" });
        long phMetre = Ekipman(new Kayit { ["ad"] = "pH metre", ["tur"] = "ph_metre", ["konum"] = "QC laboratuvarı",
            ["marka_model"] = "Mettler Toledo FiveEasy", ["seri_no"] = "MT-B732", ["kalibrasyon_periyot_ay"] = 12 });
        long visko = Ekipman(new Kayit { ["ad"] = "Brookfield viskozimetre DV2T", ["tur"] = "viskozimetre", ["konum"] = "QC laboratuvarı",
            ["marka_model"] = "Brookfield DV2T", ["seri_no"] = "BF-8821" });
        long kabin = Ekipman(new Kayit { ["ad"] = "Stabilite kabini 40 °C / %75 BN", ["tur"] = "stabilite_kabini", ["konum"] = "QC laboratuvarı",
            ["marka_model"] = "Nüve TK 252", ["seri_no"] = "NV-25190" });
        // Saved without keeping its id and with kalibrasyon_gerekli 0, so it gets no calibration
        // record below. Its cleaning state is set directly to clean.
        Ekipman(new Kayit { ["ad"] = "Ters ozmoz + UV su arıtma sistemi", ["tur"] = "su_aritma", ["konum"] = "Teknik oda",
            ["marka_model"] = "Aquamatik RO-500", ["kalibrasyon_gerekli"] = 0, ["temizlik_durumu"] = "temiz" });

        // Writes a passing calibration record for equipment e, dated gun days from today at 10:00,
        // with the quality user as responsible.
        void Kal(long e, int gun, string baslik, string olcum) =>
            app.Kaydet("gmp_kayit", new Kayit
            {
                ["tur"] = "kalibrasyon", ["tarih_saat"] = Ee(gun, "10:00:00"), ["ekipman_id"] = e, ["baslik"] = baslik,
                ["olcum"] = olcum, ["sonuc"] = "uygun", ["sorumlu"] = uKal,
                ["aciklama"] = "Akredite kalibrasyon laboratuvarı sertifikası dosyalandı.",
            }, secenek: S);
        // Writes a full cleaning record for equipment e at the given timestamp, signed by the
        // first production user. The title is built from the equipment name read back from the
        // database, and a missing name leaves the title starting at the separator.
        void Tem(long e, string zaman)
        {
            string ad = app.Db.DegerMetin("SELECT `ad` FROM `ekipman` WHERE `id` = ?", e) ?? string.Empty;
            app.Kaydet("gmp_kayit", new Kayit
            {
                ["tur"] = "temizlik", ["tarih_saat"] = zaman, ["ekipman_id"] = e, ["temizlik_turu"] = "tam",
                ["baslik"] = ad + " — tam temizlik + dezenfeksiyon",
                ["aciklama"] = "Sıcak su + alkali deterjan, arıtılmış su durulama, %70 etanol dezenfeksiyon; son durulama suyunda kalıntı yok.",
                ["sonuc"] = "uygun", ["sorumlu"] = uOp1,
            }, secenek: S);
        }

        // Production and filling equipment were calibrated about five to six months back. The pH
        // meter and viscometer sit at 355 and 372 days back against the 12-month default period,
        // so the viscometer is past a full year.
        Kal(kazan500, -170, "Kazan 500 L sıcaklık sensörü ve devir göstergesi kalibrasyonu", "Sapma +0,4 °C; ±1 °C içinde");
        Kal(kazan150, -168, "Kazan 150 L sıcaklık sensörü ve devir göstergesi kalibrasyonu", "Sapma −0,3 °C");
        Kal(teraziK, -160, "Platform terazi 600 kg kalibrasyonu (M1 ağırlıklar)", "100 / 300 / 600 kg: en büyük sapma 30 g");
        Kal(teraziH, -160, "Hassas terazi 6 kg kalibrasyonu (F1 ağırlıklar)", "1 / 3 / 6 kg: en büyük sapma 0,2 g");
        Kal(dolumL, -150, "Pistonlu dolum makinesi hacim doğrulaması", "250 ml ve 400 ml: ±0,6 %");
        Kal(dolumK, -150, "Krem dolum makinesi hacim doğrulaması", "50 ml: ±0,8 %");
        Kal(phMetre, -355, "pH metre 3 nokta kalibrasyon doğrulaması (pH 4 / 7 / 10)", "Eğim %98,7");
        Kal(visko, -372, "Viskozimetre kalibrasyonu (standart yağ 5000 cP)", "5000 cP: 5060 cP");
        Kal(kabin, -200, "Stabilite kabini sıcaklık / nem haritalaması", "40,2 °C · %74 BN");

        // ------------------------------------------------------------- malzemeler
        long su = Malzeme(new Kayit
        {
            ["ad"] = "Arıtılmış su (RO + UV)", ["malzeme_turu"] = "su", ["inci_adi"] = "Aqua", ["cas_no"] = "7732-18-5",
            ["fonksiyon"] = "Çözücü", ["birim_fiyat"] = 0.05m, ["doviz"] = "try", ["coa_zorunlu"] = 0, ["retest_ay"] = 0,
            ["spesifikasyon"] = "İletkenlik;µS/cm;;5\nToplam mikroorganizma;kob/ml;;100\nGörünüm;;;;Berrak, renksiz",
        });
        long gliserin = Malzeme(new Kayit
        {
            ["ad"] = "Gliserin %99,5 (bitkisel)", ["malzeme_turu"] = "hammadde", ["inci_adi"] = "Glycerin", ["cas_no"] = "56-81-5",
            ["fonksiyon"] = "Nemlendirici", ["tedarikci_id"] = marmara, ["birim_fiyat"] = 1.40m, ["doviz"] = "usd", ["min_stok"] = 50,
            ["spesifikasyon"] = "Görünüm;;;;Berrak, renksiz viskoz sıvı\nSaflık;%;99,5;\nYoğunluk (20 °C);g/ml;1,258;1,262",
        });
        long ksantan = Malzeme(new Kayit
        {
            ["ad"] = "Ksantan gam (kozmetik kalite)", ["malzeme_turu"] = "hammadde", ["inci_adi"] = "Xanthan Gum", ["cas_no"] = "11138-66-2",
            ["fonksiyon"] = "Kıvam verici", ["tedarikci_id"] = marmara, ["birim_fiyat"] = 9.5m, ["doviz"] = "usd",
            ["spesifikasyon"] = "Görünüm;;;;Krem-beyaz toz\nNem;%;;10",
        });
        // The material has no INCI name or CAS number of its own. Its identity comes from the two
        // component rows, whose empty CAS strings Malzeme stores as null.
        long olivem = Malzeme(new Kayit
        {
            ["ad"] = "Olivem 1000 (zeytin bazlı emülgatör)", ["malzeme_turu"] = "hammadde", ["fonksiyon"] = "Emülgatör",
            ["tedarikci_id"] = marmara, ["birim_fiyat"] = 18, ["doviz"] = "eur", ["tedarik_suresi_gun"] = 30,
            ["spesifikasyon"] = "Görünüm;;;;Beyaz pul\nErime noktası;°C;55;65",
        }, bilesen:
        [
            ("Cetearyl Olivate", "", 50m),
            ("Sorbitan Olivate", "", 50m),
        ]);
        long setAl = Malzeme(new Kayit
        {
            ["ad"] = "Setearil alkol (C16-18)", ["malzeme_turu"] = "hammadde", ["inci_adi"] = "Cetearyl Alcohol", ["cas_no"] = "67762-27-0",
            ["fonksiyon"] = "Kıvam verici", ["tedarikci_id"] = marmara, ["birim_fiyat"] = 2.8m, ["doviz"] = "usd",
            ["spesifikasyon"] = "Görünüm;;;;Spesifikasyona uygun\nKimlik (CoA ile);;;;Uygun",
        });
        long shea = Malzeme(new Kayit
        {
            ["ad"] = "Shea yağı (rafine)", ["malzeme_turu"] = "hammadde", ["inci_adi"] = "Butyrospermum Parkii Butter", ["cas_no"] = "194043-92-0",
            ["fonksiyon"] = "Yumuşatıcı", ["tedarikci_id"] = marmara, ["birim_fiyat"] = 6.5m, ["doviz"] = "usd", ["retest_ay"] = 18,
            ["spesifikasyon"] = "Görünüm;;;;Krem renkli katı yağ\nAsit değeri;mg KOH/g;;1\nPeroksit değeri;meq O2/kg;;5",
        });
        long badem = Malzeme(new Kayit
        {
            ["ad"] = "Tatlı badem yağı (soğuk sıkım)", ["malzeme_turu"] = "hammadde", ["inci_adi"] = "Prunus Amygdalus Dulcis Oil", ["cas_no"] = "8007-69-0",
            ["fonksiyon"] = "Yumuşatıcı", ["tedarikci_id"] = marmara, ["birim_fiyat"] = 5.2m, ["doviz"] = "usd", ["min_stok"] = 20, ["retest_ay"] = 12,
            ["spesifikasyon"] = "Görünüm;;;;Berrak sarımsı yağ\nPeroksit değeri;meq O2/kg;;5",
        });
        long kaplik = Malzeme(new Kayit
        {
            ["ad"] = "Kaprilik / kaprik trigliserit", ["malzeme_turu"] = "hammadde", ["inci_adi"] = "Caprylic/Capric Triglyceride", ["cas_no"] = "73398-61-5",
            ["fonksiyon"] = "Yumuşatıcı", ["tedarikci_id"] = marmara, ["birim_fiyat"] = 4.1m, ["doviz"] = "usd",
            ["spesifikasyon"] = "Görünüm;;;;Spesifikasyona uygun\nKimlik (CoA ile);;;;Uygun",
        });
        long nia = Malzeme(new Kayit
        {
            ["ad"] = "Niasinamid (B3 vitamini)", ["malzeme_turu"] = "aktif_madde", ["inci_adi"] = "Niacinamide", ["cas_no"] = "98-92-0",
            ["fonksiyon"] = "Aktif", ["tedarikci_id"] = marmara, ["birim_fiyat"] = 32, ["doviz"] = "usd", ["tedarik_suresi_gun"] = 21,
            ["spesifikasyon"] = "Görünüm;;;;Beyaz kristal toz\nSaflık (HPLC);%;99;",
        });
        long pantenol = Malzeme(new Kayit
        {
            ["ad"] = "D-Pantenol %75", ["malzeme_turu"] = "aktif_madde", ["fonksiyon"] = "Nemlendirici",
            ["tedarikci_id"] = marmara, ["birim_fiyat"] = 22, ["doviz"] = "usd",
            ["spesifikasyon"] = "Görünüm;;;;Berrak viskoz sıvı\nİçerik;%;74;76",
        }, bilesen:
        [
            ("Panthenol", "81-13-0", 75m),
            ("Aqua", "7732-18-5", 25m),
        ]);
        // Preservatives carry a weighing tolerance of 0.5 percent; the benzoate and sorbate
        // entries below use the same value.
        long koruyP = Malzeme(new Kayit
        {
            ["ad"] = "Koruyucu PE 9010 (fenoksietanol + etilheksilgliserin)", ["malzeme_turu"] = "koruyucu", ["fonksiyon"] = "Koruyucu",
            ["tedarikci_id"] = marmara, ["birim_fiyat"] = 14, ["doviz"] = "eur", ["tartim_toleransi_yuzde"] = 0.5m,
            ["spesifikasyon"] = "Görünüm;;;;Berrak sıvı\nFenoksietanol;%;89;91",
        }, bilesen:
        [
            ("Phenoxyethanol", "122-99-6", 90m),
            ("Ethylhexylglycerin", "70445-33-9", 10m),
        ]);
        long benzoat = Malzeme(new Kayit
        {
            ["ad"] = "Sodyum benzoat", ["malzeme_turu"] = "koruyucu", ["inci_adi"] = "Sodium Benzoate", ["cas_no"] = "532-32-1",
            ["fonksiyon"] = "Koruyucu", ["tedarikci_id"] = marmara, ["birim_fiyat"] = 2.4m, ["doviz"] = "usd", ["tartim_toleransi_yuzde"] = 0.5m,
            ["spesifikasyon"] = "Görünüm;;;;Beyaz granül\nSaflık;%;99;",
        });
        long sorbat = Malzeme(new Kayit
        {
            ["ad"] = "Potasyum sorbat (granül)", ["malzeme_turu"] = "koruyucu", ["inci_adi"] = "Potassium Sorbate", ["cas_no"] = "24634-61-5",
            ["fonksiyon"] = "Koruyucu", ["tedarikci_id"] = marmara, ["birim_fiyat"] = 6, ["doviz"] = "usd", ["tartim_toleransi_yuzde"] = 0.5m,
            ["spesifikasyon"] = "Görünüm;;;;Beyaz granül\nSaflık;%;99;",
        });
        long sles = Malzeme(new Kayit
        {
            ["ad"] = "SLES %70 (sodyum lauret sülfat)", ["malzeme_turu"] = "hammadde", ["fonksiyon"] = "Yüzey aktif",
            ["tedarikci_id"] = marmara, ["birim_fiyat"] = 1.9m, ["doviz"] = "usd", ["min_stok"] = 150,
            ["spesifikasyon"] = "Aktif madde;%;68;72\npH (%10 çözelti);;6,5;8,5\nGörünüm;;;;Beyaz-sarımsı pasta",
        }, bilesen:
        [
            ("Sodium Laureth Sulfate", "68585-34-2", 70m),
            ("Aqua", "7732-18-5", 30m),
        ]);
        long kapb = Malzeme(new Kayit
        {
            ["ad"] = "Kokamidopropil betain %30", ["malzeme_turu"] = "hammadde", ["fonksiyon"] = "Yüzey aktif",
            ["tedarikci_id"] = marmara, ["birim_fiyat"] = 1.6m, ["doviz"] = "usd",
            ["spesifikasyon"] = "Aktif madde;%;29;31\npH;;4,5;5,5",
        }, bilesen:
        [
            ("Cocamidopropyl Betaine", "61789-40-0", 30m),
            ("Aqua", "7732-18-5", 68m),
            ("Sodium Chloride", "7647-14-5", 2m),
        ]);
        long tuz = Malzeme(new Kayit
        {
            ["ad"] = "Sodyum klorür (farmasötik)", ["malzeme_turu"] = "hammadde", ["inci_adi"] = "Sodium Chloride", ["cas_no"] = "7647-14-5",
            ["fonksiyon"] = "Kıvam verici", ["tedarikci_id"] = marmara, ["birim_fiyat"] = 6, ["doviz"] = "try", ["retest_ay"] = 36,
            ["spesifikasyon"] = "Görünüm;;;;Spesifikasyona uygun\nKimlik (CoA ile);;;;Uygun",
        });
        long sitrik = Malzeme(new Kayit
        {
            ["ad"] = "Sitrik asit monohidrat", ["malzeme_turu"] = "hammadde", ["inci_adi"] = "Citric Acid", ["cas_no"] = "77-92-9",
            ["fonksiyon"] = "pH ayarlayıcı", ["tedarikci_id"] = marmara, ["birim_fiyat"] = 1.3m, ["doviz"] = "usd", ["retest_ay"] = 36,
            ["spesifikasyon"] = "Görünüm;;;;Spesifikasyona uygun\nKimlik (CoA ile);;;;Uygun",
        });
        // The component rows add up to 100 percent: 75.6 + 18 + 4 + 1.5 + 0.9.
        long parfLav = Malzeme(new Kayit
        {
            ["ad"] = "Parfüm — Lavanta Bahçesi P-2210", ["malzeme_turu"] = "parfum_esans", ["fonksiyon"] = "Parfüm",
            ["tedarikci_id"] = esans, ["birim_fiyat"] = 48, ["doviz"] = "eur", ["tedarik_suresi_gun"] = 28, ["retest_ay"] = 18,
            ["spesifikasyon"] = "Koku;;;;Standart numuneye uygun\nKırılma indisi (20 °C);;1,455;1,465\nYoğunluk (20 °C);g/ml;0,880;0,900",
        }, bilesen:
        [
            ("Parfum", "", 75.6m),
            ("Linalool", "78-70-6", 18m),
            ("Limonene", "5989-27-5", 4m),
            ("Geraniol", "106-24-1", 1.5m),
            ("Coumarin", "91-64-5", 0.9m),
        ]);
        // These component rows also total 100 percent: 80 + 12 + 5 + 1.5 + 1.5.
        long parfBib = Malzeme(new Kayit
        {
            ["ad"] = "Parfüm — Biberiye Ferahlığı P-1875", ["malzeme_turu"] = "parfum_esans", ["fonksiyon"] = "Parfüm",
            ["tedarikci_id"] = esans, ["birim_fiyat"] = 36, ["doviz"] = "eur", ["tedarik_suresi_gun"] = 28, ["retest_ay"] = 18,
            ["spesifikasyon"] = "Koku;;;;Standart numuneye uygun\nKırılma indisi (20 °C);;1,465;1,475",
        }, bilesen:
        [
            ("Parfum", "", 80m),
            ("Limonene", "5989-27-5", 12m),
            ("Linalool", "78-70-6", 5m),
            ("Citral", "5392-40-5", 1.5m),
            ("Eugenol", "97-53-0", 1.5m),
        ]);
        long zOks = Malzeme(new Kayit
        {
            ["ad"] = "Çinko oksit (USP)", ["malzeme_turu"] = "hammadde", ["inci_adi"] = "Zinc Oxide", ["cas_no"] = "1314-13-2",
            ["fonksiyon"] = "Koruyucu bariyer", ["tedarikci_id"] = marmara, ["birim_fiyat"] = 4.5m, ["doviz"] = "usd",
            ["spesifikasyon"] = "Görünüm;;;;Spesifikasyona uygun\nKimlik (CoA ile);;;;Uygun",
        });
        long salis = Malzeme(new Kayit
        {
            ["ad"] = "Salisilik asit", ["malzeme_turu"] = "aktif_madde", ["inci_adi"] = "Salicylic Acid", ["cas_no"] = "69-72-7",
            ["fonksiyon"] = "Aktif", ["tedarikci_id"] = marmara, ["birim_fiyat"] = 7, ["doviz"] = "usd",
            ["spesifikasyon"] = "Görünüm;;;;Spesifikasyona uygun\nKimlik (CoA ile);;;;Uygun",
        });

        // ambalaj
        long s250 = AmbalajMalzeme(new Kayit
        {
            ["ad"] = "250 ml HDPE şişe beyaz (24/410)", ["malzeme_turu"] = "ambalaj_birincil", ["tedarikci_id"] = ambalaj,
            ["birim_fiyat"] = 4.2m, ["doviz"] = "try", ["min_stok"] = 1000,
        });
        // The cap shares the bottle's supplier and its minimum stock of 1000. Like every
        // AmbalajMalzeme entry, it is counted in pieces.
        long ksk = AmbalajMalzeme(new Kayit
        {
            ["ad"] = "24/410 disk kapak beyaz", ["malzeme_turu"] = "ambalaj_birincil", ["tedarikci_id"] = ambalaj,
            ["birim_fiyat"] = 1.1m, ["doviz"] = "try", ["min_stok"] = 1000,
        });
        long etk = AmbalajMalzeme(new Kayit
        {
            ["ad"] = "Etiket — Lavanta Bahçesi vücut losyonu 250 ml", ["malzeme_turu"] = "etiket", ["tedarikci_id"] = etiket,
            ["birim_fiyat"] = 0.9m, ["doviz"] = "try",
            ["spesifikasyon"] = "Metin ve renk;;;;Onaylı baskı provasına uygun\nLot / SKT alanı;;;;Boş ve okunaklı",
        });
        // Zero price and no supplier: this bottle enters stock only as a customer-owned receipt
        // from the aura party. It is marked customer-supplied on the face cream's packaging rows.
        long tup = AmbalajMalzeme(new Kayit
        {
            ["ad"] = "50 ml airless şişe (Aura)", ["malzeme_turu"] = "ambalaj_birincil", ["birim_fiyat"] = 0, ["doviz"] = "try",
        }); // Müşteri sağlar
        long kkt = AmbalajMalzeme(new Kayit
        {
            ["ad"] = "Karton kutu — Aura Niasinamid 50 ml", ["malzeme_turu"] = "ambalaj_ikincil", ["tedarikci_id"] = etiket,
            ["birim_fiyat"] = 3.5m, ["doviz"] = "try",
            ["spesifikasyon"] = "Metin ve renk;;;;Onaylı baskı provasına uygun\nLot / SKT alanı;;;;Boş ve okunaklı",
        });
        long p400 = AmbalajMalzeme(new Kayit
        {
            ["ad"] = "400 ml PET şişe şeffaf (28/410)", ["malzeme_turu"] = "ambalaj_birincil", ["tedarikci_id"] = ambalaj,
            ["birim_fiyat"] = 6.8m, ["doviz"] = "try", ["min_stok"] = 1000,
        });
        long lpas = AmbalajMalzeme(new Kayit
        {
            ["ad"] = "28/410 losyon pompası beyaz", ["malzeme_turu"] = "ambalaj_birincil", ["tedarikci_id"] = ambalaj,
            ["birim_fiyat"] = 3.9m, ["doviz"] = "try", ["min_stok"] = 1000,
        });
        // Also zero-priced with no supplier on the material. It is received from the nehir party
        // as customer property and marked customer-supplied and printed on the shampoo's
        // packaging.
        long ets = AmbalajMalzeme(new Kayit
        {
            ["ad"] = "Etiket — Nehir biberiyeli şampuan 400 ml", ["malzeme_turu"] = "etiket",
            ["birim_fiyat"] = 0, ["doviz"] = "try",
            ["spesifikasyon"] = "Metin ve renk;;;;Onaylı baskı provasına uygun\nLot / SKT alanı;;;;Boş ve okunaklı",
        }); // Nehir tedarik eder
        long etd = AmbalajMalzeme(new Kayit
        {
            ["ad"] = "Etiket — Nehir duş jeli 400 ml", ["malzeme_turu"] = "etiket",
            ["birim_fiyat"] = 0, ["doviz"] = "try",
            ["spesifikasyon"] = "Metin ve renk;;;;Onaylı baskı provasına uygun\nLot / SKT alanı;;;;Boş ve okunaklı",
        });
        // The outer carton is consumed in fractions per unit, for example 0.042 per 250 ml bottle,
        // and its packaging rows carry zero scrap. Its per-unit amount is below one, so Dol also
        // adds no fixed scrap for it.
        long koli = AmbalajMalzeme(new Kayit
        {
            ["ad"] = "Koli — oluklu mukavva 5 katlı", ["malzeme_turu"] = "ambalaj_ikincil", ["tedarikci_id"] = ambalaj,
            ["birim_fiyat"] = 18, ["doviz"] = "try", ["min_stok"] = 200,
        });

        // ------------------------------------------------------------------ ürünler
        long u1 = Urun(new Kayit
        {
            ["ad"] = "Lavanta Bahçesi Vücut Losyonu 250 ml", ["marka"] = "Lavanta Bahçesi", ["kategori"] = "cilt_bakim",
            ["kullanim_tipi"] = "durulanmayan", ["uygulama_bolgesi"] = "vucut", ["hedef_kullanici"] = "yetiskin",
            ["mos_urun_tipi"] = "vucut_losyonu", ["nominal_miktar"] = 250, ["nominal_birim"] = "ml", ["yogunluk_g_ml"] = 0.99m,
            ["fazla_dolum_yuzde"] = 1, ["gtin"] = GtinTamamla("869123450001"), ["raf_omru_ay"] = 30, ["pao_ay"] = 12,
            ["iddialar"] = "Gün boyu nem sağlar.", ["birim_iscilik_dk"] = 0.25m,
        }, ambalaj:
        [
            (s250, 1m, 1m, 0, 0),
            (ksk, 1m, 1m, 0, 0),
            (etk, 1m, 1m, 0, 1),
            (koli, 0.042m, 0m, 0, 0),
        ]);
        // The packaging tuples mark the airless bottle as customer-supplied and the folding carton
        // as printed. The outer carton is consumed at 0.021 per unit.
        long u2 = Urun(new Kayit
        {
            ["ad"] = "Aura Niasinamid %4 Yüz Kremi 50 ml", ["marka"] = "Aura Skin", ["marka_sahibi_id"] = aura, ["sorumlu_kisi_id"] = aura,
            ["kategori"] = "cilt_bakim", ["kullanim_tipi"] = "durulanmayan", ["uygulama_bolgesi"] = "yuz", ["hedef_kullanici"] = "yetiskin",
            ["mos_urun_tipi"] = "yuz_kremi", ["nominal_miktar"] = 50, ["nominal_birim"] = "ml", ["yogunluk_g_ml"] = 0.98m,
            ["fazla_dolum_yuzde"] = 1, ["gtin"] = GtinTamamla("869456780012"), ["raf_omru_ay"] = 36, ["pao_ay"] = 12,
            ["iddialar"] = "Gözenek görünümünü azaltmaya yardımcı olur.", ["birim_iscilik_dk"] = 0.4m,
        }, ambalaj:
        [
            (tup, 1m, 1m, 1, 0), // müşteri sağlar
            (kkt, 1m, 1m, 0, 1),
            (koli, 0.021m, 0m, 0, 0),
        ]);
        long u3 = Urun(new Kayit
        {
            ["ad"] = "Nehir Biberiyeli Şampuan 400 ml", ["marka"] = "Nehir", ["marka_sahibi_id"] = nehir, ["sorumlu_kisi_id"] = nehir,
            ["kategori"] = "sac_bakim", ["kullanim_tipi"] = "durulanan", ["uygulama_bolgesi"] = "sac", ["hedef_kullanici"] = "yetiskin",
            ["mos_urun_tipi"] = "sampuan", ["nominal_miktar"] = 400, ["nominal_birim"] = "ml", ["yogunluk_g_ml"] = 1.02m,
            ["fazla_dolum_yuzde"] = 1, ["gtin"] = GtinTamamla("869789120034"), ["raf_omru_ay"] = 36, ["pao_ay"] = 12,
            ["birim_iscilik_dk"] = 0.3m,
        }, ambalaj:
        [
            (p400, 1m, 1m, 0, 0),
            (lpas, 1m, 1m, 0, 0),
            (ets, 1m, 1m, 1, 1),
            (koli, 0.084m, 0m, 0, 0),
        ]);
        // This product has no packaging rows, GTIN or density, and its notification status is in
        // preparation. It is left out of the price loop, and the only formula linked to it is a
        // sample.
        long u4 = Urun(new Kayit
        {
            ["ad"] = "Bebeğim Pişik Önleyici Krem 100 g", ["marka"] = "Bebeğim", ["marka_sahibi_id"] = bebegim, ["sorumlu_kisi_id"] = bebegim,
            ["kategori"] = "bebek_cocuk", ["kullanim_tipi"] = "durulanmayan", ["uygulama_bolgesi"] = "vucut", ["hedef_kullanici"] = "cocuk_3_yas_alti",
            ["nominal_miktar"] = 100, ["nominal_birim"] = "g", ["fazla_dolum_yuzde"] = 1, ["raf_omru_ay"] = 24, ["birim_iscilik_dk"] = 0.35m,
            ["uts_durum"] = "hazirlaniyor",
        }, ambalaj: []);
        long u5 = Urun(new Kayit
        {
            ["ad"] = "Nehir Duş Jeli Biberiye & Okaliptüs 400 ml", ["marka"] = "Nehir", ["marka_sahibi_id"] = nehir, ["sorumlu_kisi_id"] = nehir,
            ["kategori"] = "vucut_temizlik", ["kullanim_tipi"] = "durulanan", ["uygulama_bolgesi"] = "vucut", ["hedef_kullanici"] = "yetiskin",
            ["mos_urun_tipi"] = "dus_jeli", ["nominal_miktar"] = 400, ["nominal_birim"] = "ml", ["yogunluk_g_ml"] = 1.01m,
            ["fazla_dolum_yuzde"] = 1, ["gtin"] = GtinTamamla("869789120041"), ["raf_omru_ay"] = 36, ["pao_ay"] = 12, ["birim_iscilik_dk"] = 0.3m,
        }, ambalaj:
        [
            (p400, 1m, 1m, 0, 0),
            (lpas, 1m, 1m, 0, 0),
            (etd, 1m, 1m, 1, 1),
            (koli, 0.084m, 0m, 0, 0),
        ]);
        // Also saved without packaging rows. It is still priced in the loop below and quoted in an
        // order; its formula is customer-approved but not frozen.
        long u6 = Urun(new Kayit
        {
            ["ad"] = "Aura Onarıcı El Kremi 75 ml", ["marka"] = "Aura Skin", ["marka_sahibi_id"] = aura, ["sorumlu_kisi_id"] = aura,
            ["kategori"] = "cilt_bakim", ["kullanim_tipi"] = "durulanmayan", ["uygulama_bolgesi"] = "el", ["hedef_kullanici"] = "yetiskin",
            ["mos_urun_tipi"] = "el_kremi", ["nominal_miktar"] = 75, ["nominal_birim"] = "ml", ["yogunluk_g_ml"] = 0.98m,
            ["fazla_dolum_yuzde"] = 1, ["raf_omru_ay"] = 30, ["birim_iscilik_dk"] = 0.3m,
        }, ambalaj: []);

        // ------------------------------------------------------------------ formüller
        long fK1 = Formul(new Kayit
        {
            ["ad"] = "Lavanta vücut losyonu", ["urun_id"] = u1, ["durum"] = "dondurulmus", ["standart_parti_kg"] = 300,
            ["ph_min"] = 5.0m, ["ph_max"] = 6.0m, ["visk_min"] = 8000, ["visk_max"] = 15000,
            ["gorunum"] = "Beyaz, homojen losyon", ["renk_tanim"] = "Beyaz", ["koku"] = "Lavanta",
            ["proses_talimati"] = "Faz A: Suyu kazana alın, 75 °C'ye ısıtın; gliserin + ksantan ön karışımını dağıtın.\n"
             + "Faz B: Yağ fazını ayrı kapta 75 °C'de eritin.\n"
             + "B fazını A fazına homojenizatör 3000 rpm altında 5 dakikada ekleyin, 10 dakika homojenize edin.\n"
             + "Karıştırarak 40 °C'ye soğutun.\n"
             + "Faz C: Pantenol, koruyucu ve (varsa) parfümü ekleyin; sitrik asitle pH'ı spesifikasyona ayarlayın.\n"
             + "Numune alın (pH, viskozite, görünüm) ve bulk QC'ye bildirin.",
            ["degisiklik_aciklamasi"] = "İlk ticari versiyon.",
        },
        [
            ("A", su, null, null),
            ("A", gliserin, 4.0m, null),
            ("A", ksantan, 0.3m, "Gliserinle ön karışım"),
            ("B", olivem, 4.0m, "75 °C"),
            ("B", setAl, 2.0m, null),
            ("B", shea, 3.0m, null),
            ("B", badem, 4.0m, null),
            ("B", kaplik, 5.0m, null),
            ("C", pantenol, 0.5m, "40 °C altında"),
            ("C", koruyP, 0.8m, "40 °C altında"),
            ("C", parfLav, 0.5m, "35 °C altında"),
            ("C", sitrik, 0.05m, "pH ayarı"),
        ]);
        // Apart from the qs water row, the listed percentages total 24.65: 3 + 4 + 0.2 + 5 + 2.5 +
        // 6 + 2 + 1 + 0.9 + 0.05. Because it is frozen, Formul also sets its approver.
        long fK2 = Formul(new Kayit
        {
            ["ad"] = "Niasinamid %4 yüz kremi", ["urun_id"] = u2, ["cari_id"] = aura, ["numune_no"] = "NM-2025-118",
            ["durum"] = "dondurulmus", ["standart_parti_kg"] = 120,
            ["ph_min"] = 5.3m, ["ph_max"] = 6.3m, ["visk_min"] = 18000, ["visk_max"] = 30000,
            ["gorunum"] = "Beyaz, parlak krem", ["renk_tanim"] = "Beyaz", ["koku"] = "Parfümsüz (hammadde kokusu)",
            ["proses_talimati"] = "Faz A: Suyu kazana alın, 75 °C'ye ısıtın; gliserin + ksantan ön karışımını dağıtın.\n"
             + "Faz B: Yağ fazını ayrı kapta 75 °C'de eritin.\n"
             + "B fazını A fazına homojenizatör 3000 rpm altında 5 dakikada ekleyin, 10 dakika homojenize edin.\n"
             + "Karıştırarak 40 °C'ye soğutun.\n"
             + "Faz C: Pantenol, koruyucu ve (varsa) parfümü ekleyin; sitrik asitle pH'ı spesifikasyona ayarlayın.\n"
             + "Numune alın (pH, viskozite, görünüm) ve bulk QC'ye bildirin.",
            ["musteri_geri_bildirim"] = "Numune 3 onaylandı: kıvam ve emilim uygun.",
        },
        [
            ("A", su, null, null),
            ("A", gliserin, 3.0m, null),
            ("A", nia, 4.0m, null),
            ("A", ksantan, 0.2m, null),
            ("B", olivem, 5.0m, null),
            ("B", setAl, 2.5m, null),
            ("B", kaplik, 6.0m, null),
            ("B", shea, 2.0m, null),
            ("C", pantenol, 1.0m, null),
            ("C", koruyP, 0.9m, null),
            ("C", sitrik, 0.05m, null),
        ]);
        // The listed percentages total 23.4 besides the qs water. The salt row's addition note
        // ties its dose to viscosity, matching the process text.
        long fN1 = Formul(new Kayit
        {
            ["ad"] = "Biberiyeli şampuan", ["urun_id"] = u3, ["cari_id"] = nehir, ["numune_no"] = "NM-2025-087",
            ["durum"] = "dondurulmus", ["standart_parti_kg"] = 500,
            ["ph_min"] = 5.0m, ["ph_max"] = 6.0m, ["visk_min"] = 4000, ["visk_max"] = 8000,
            ["gorunum"] = "Berrak, hafif sarımsı jel", ["renk_tanim"] = "Açık sarı", ["koku"] = "Biberiye",
            ["proses_talimati"] = "Faz A: Suyun %80'ini kazana alın; SLES'i yavaş karıştırma (40 rpm) altında köpürtmeden çözün.\n"
             + "KAPB ve pantenolü ekleyin, 15 dakika karıştırın.\n"
             + "Faz B: Koruyucuları kalan suda çözüp ekleyin; parfümü ekleyin.\n"
             + "Faz C: Sitrik asitle pH'ı ayarlayın, ardından tuzla viskoziteyi ayarlayın (her 0,2 % tuzda viskozite ölçün).\n"
             + "Vakum altında 10 dakika havasını alın; numune alın ve bulk QC'ye bildirin.",
        },
        [
            ("A", su, null, null),
            ("A", sles, 14.0m, null),
            ("A", kapb, 6.0m, null),
            ("A", pantenol, 0.3m, null),
            ("B", benzoat, 0.4m, null),
            ("B", sorbat, 0.3m, null),
            ("B", parfBib, 0.6m, null),
            ("C", tuz, 1.5m, "Viskoziteye göre"),
            ("C", sitrik, 0.3m, "pH ayarı"),
        ]);
        // First, frozen version of the shower gel. Its id later feeds the change-control record
        // and FormulYeniVersiyon, from which the v2 rows are built.
        long fN2 = Formul(new Kayit
        {
            ["ad"] = "Duş jeli biberiye & okaliptüs", ["urun_id"] = u5, ["cari_id"] = nehir,
            ["durum"] = "dondurulmus", ["standart_parti_kg"] = 400,
            ["ph_min"] = 5.0m, ["ph_max"] = 6.0m, ["visk_min"] = 3000, ["visk_max"] = 7000,
            ["gorunum"] = "Berrak jel", ["renk_tanim"] = "Renksiz", ["koku"] = "Biberiye",
            ["proses_talimati"] = "Faz A: Suyun %80'ini kazana alın; SLES'i yavaş karıştırma (40 rpm) altında köpürtmeden çözün.\n"
             + "KAPB ve pantenolü ekleyin, 15 dakika karıştırın.\n"
             + "Faz B: Koruyucuları kalan suda çözüp ekleyin; parfümü ekleyin.\n"
             + "Faz C: Sitrik asitle pH'ı ayarlayın, ardından tuzla viskoziteyi ayarlayın (her 0,2 % tuzda viskozite ölçün).\n"
             + "Vakum altında 10 dakika havasını alın; numune alın ve bulk QC'ye bildirin.",
        },
        [
            ("A", su, null, null),
            ("A", sles, 12.0m, null),
            ("A", kapb, 8.0m, null),
            ("B", koruyP, 0.8m, null),
            ("B", parfBib, 0.8m, null),
            ("C", tuz, 1.2m, null),
            ("C", sitrik, 0.3m, null),
        ]);
        // Sample-stage formula whose id is not kept; with durum numune, Formul writes no approver.
        Formul(new Kayit
        {
            ["ad"] = "Pişik önleyici krem (numune 1)", ["urun_id"] = u4, ["cari_id"] = bebegim, ["numune_no"] = "NM-2026-041",
            ["durum"] = "numune", ["standart_parti_kg"] = 100,
            ["ph_min"] = 6.0m, ["ph_max"] = 7.5m,
            ["gorunum"] = "Beyaz, yoğun krem",
            ["musteri_geri_bildirim"] = "Müşteri antiseptik iddia istiyor; salisilik asit 3 yaş altında kullanılamaz — formül masası uyardı, numune 2 hazırlanacak.",
        },
        [
            ("A", su, null, null),
            ("A", gliserin, 5.0m, null),
            ("B", olivem, 4.0m, null),
            ("B", badem, 6.0m, null),
            ("B", shea, 5.0m, null),
            ("B", zOks, 10.0m, null),
            ("C", pantenol, 2.0m, null),
            ("C", salis, 0.3m, null),
            ("C", benzoat, 0.4m, null),
        ]);
        // Customer-approved rather than frozen, so no approver is written. Its id is used for the
        // second stability study.
        long fN4 = Formul(new Kayit
        {
            ["ad"] = "Onarıcı el kremi", ["urun_id"] = u6, ["cari_id"] = aura, ["numune_no"] = "NM-2026-052",
            ["durum"] = "musteri_onayli", ["standart_parti_kg"] = 150,
            ["ph_min"] = 5.0m, ["ph_max"] = 6.0m, ["visk_min"] = 15000, ["visk_max"] = 25000,
            ["gorunum"] = "Beyaz krem", ["koku"] = "Lavanta",
            ["musteri_geri_bildirim"] = "Numune 2 onaylandı (yapışkanlık giderildi). Dondurma için stabilite 1. ay sonucu bekleniyor.",
        },
        [
            ("A", su, null, null),
            ("A", gliserin, 5.0m, null),
            ("B", olivem, 4.0m, null),
            ("B", setAl, 2.0m, null),
            ("B", shea, 4.0m, null),
            ("B", kaplik, 5.0m, null),
            ("C", pantenol, 0.5m, null),
            ("C", koruyP, 0.8m, null),
            ("C", parfLav, 0.3m, null),
        ]);

        // ürün maliyet/fiyat özetleri
        foreach (var (uid, kat) in new[] { (u1, 1.55m), (u2, 1.5m), (u3, 1.45m), (u5, 1.45m), (u6, 1.4m) })
        {
            // Cost comes from UrunMaliyet on the product row just read with Satir. The sale price
            // is Toplam times the markup, rounded to one decimal and floored at 1, so a cost of
            // 20.00 with markup 1.55 gives 31.0.
            var maliyet = UrunMaliyet(app, Satir(app, "urun", uid));
            Guncelle(app, "urun", new Kayit { ["satis_fiyati"] = Math.Max(1m, Yuvarla(maliyet.Toplam * kat, 1)) }, uid);
        }

        // ------------------------------------------------------------ imza helperları
        void Qc(long qcId, string karar, string zaman, Dictionary<string, Kayit>? ozel = null)
        {
            // Completes an existing QC record. Its line rows are read, filled with plausible
            // results, and written back in one save together with the decision, analyst, decision
            // time and analysis date.
            var kalemler = app.Kalemler("kalite_analiz", qcId);
            for (var i = 0; i < kalemler.Count; i++)
            {
                var k = kalemler[i];
                string prm = k.Metin("parametre");
                var min = k["spec_min"];
                var max = k["spec_max"];
                // A parameter named in ozel replaces its row with a copy merged with the given
                // values, and no random number is drawn for that row. Uretim passes measured pH
                // and viscosity this way, and Giris passes a failing odour result.
                if (ozel != null && ozel.TryGetValue(prm, out var d))
                    kalemler[i] = k.Kopya().Birlestir(d);
                else if (min != null || max != null)
                {
                    decimal nokta;
                    // With both limits, a value between them is chosen. A zero lower limit gives
                    // 10 percent of the upper; otherwise the value is min + (max − min) × (0.35 +
                    // r/100), with r from Sayi(0, 30). For limits 5.0 and 6.0 with r = 10, that is
                    // 5.0 + 1.0 × 0.45 = 5.45.
                    if (min != null && max != null)
                        nokta = Cevir.Ondalik(min) == 0m
                            ? Cevir.Ondalik(max) * 0.1m
                            : Cevir.Ondalik(min) + (Cevir.Ondalik(max) - Cevir.Ondalik(min)) * (0.35m + Veri.Demo.Sayi(0, 30) / 100m);
                    else nokta = min != null
                            ? Cevir.Ondalik(min) + Math.Abs(Cevir.Ondalik(min)) * 0.003m
                            : Cevir.Ondalik(max) * (0.2m + Veri.Demo.Sayi(0, 20) / 100m);
                    // With only a lower limit, the value sits 0.3 percent above it, so 99 gives
                    // 99.297. With only an upper limit, it is 20 to 40 percent of it, so 10 gives
                    // 2 to 4. Every numeric result is rounded to three decimals.
                    k["sonuc_sayi"] = Yuvarla(nokta, 3);
                }
                else if (Ms(k, "uygun", "bekliyor") == "bekliyor")
                {
                    // Rows without numeric limits that are still pending get a textual pass. The
                    // result is Bulunmadı when the spec text contains bulunmamalı and Uygun
                    // otherwise; rows already decided are left untouched.
                    k["sonuc_metin"] = k.Metin("spec_metin").Contains("bulunmamalı", StringComparison.Ordinal) ? "Bulunmadı" : "Uygun";
                    k["uygun"] = "uygun";
                }
            }
            // The decision and the edited rows go into one Kaydet call on the same id. The decider
            // is then written separately through Guncelle, the pattern this method follows for
            // every approver, decider and releaser field.
            app.Kaydet("kalite_analiz", new Kayit { ["karar"] = karar, ["analist"] = uKal, ["karar_zamani"] = zaman, ["analiz_tarihi"] = Gun(zaman) },
                qcId, kalemler, S);
            Guncelle(app, "kalite_analiz", new Kayit { ["karar_veren"] = uKal }, qcId);
        }

        // Finds the newest QC record for a lot by highest id. Giris, Uretim and Dol call it right
        // after saving a lot without creating any QC record themselves.
        long QcLot(long lotId) => app.Db.DegerTam("SELECT `id` FROM `kalite_analiz` WHERE `lot_id` = ? ORDER BY `id` DESC LIMIT 1", lotId);

        // Releases a lot by setting it approved with the release time, then records the technical
        // user as releaser through Guncelle.
        void Serbest(long lotId, string zaman)
        {
            app.Kaydet("lot", new Kayit { ["durum"] = "onayli", ["serbest_birakma_zamani"] = zaman }, lotId, secenek: S);
            Guncelle(app, "lot", new Kayit { ["serbest_birakan"] = uTek }, lotId);
        }

        // Receives a material lot and optionally takes it through QC. With karar null it stays
        // awaiting QC; uygun decides and releases it a day later; any other decision is recorded
        // without release. The ek record overrides any default field, and ozel passes fixed
        // results to Qc.
        long Giris(long malzemeId, long? tedarikci, decimal miktar, int gun, Kayit? ek = null, string? karar = "uygun",
            Dictionary<string, Kayit>? ozel = null)
        {
            var malzeme = Satir(app, "malzeme", malzemeId);
            string tur = malzeme.Metin("malzeme_turu");
            // Membership of the material type in AmbalajTurleri decides the lot type and storage
            // place, and it suppresses the expiry date.
            bool ambalaj = AmbalajTurleri.Contains(tur);
            // Packaging goes to the packaging store, perfume to the flammables cabinet, water to
            // the RO tank, and everything else to store A. A lot whose karar is not uygun goes to
            // the quarantine shelf instead, including one still awaiting QC.
            string depo = ambalaj ? "Ambalaj deposu" : tur == "parfum_esans" ? "Yanıcı dolabı" : tur == "su" ? "Su sistemi (RO tankı)" : "Hammadde deposu A";
            string? tedLot = null;
            if (tedarikci != null)
            {
                // The supplier lot number is the first two ASCII letters of the material name,
                // upper-cased, plus a number drawn between 24000 and 26999. Letters outside A–Z,
                // such as ş or ı, are dropped first. The glycerin name gives GL, so a lot might
                // read GL25123.
                string kisa = System.Text.RegularExpressions.Regex.Replace(malzeme.Metin("ad"), "[^A-Za-z]", string.Empty);
                tedLot = (kisa.Length > 2 ? kisa[..2] : kisa).ToUpperInvariant() + Veri.Demo.Sayi(24000, 26999).ToString(Inv);
            }
            // Without a supplier, as for the in-house water lot, no supplier lot number or waybill
            // is set and the CoA flag is 0. Each supplied lot draws its own random waybill number.
            string? irs = tedarikci != null ? "IRS" + Veri.Demo.Sayi(100000, 999999).ToString(Inv) : null;
            // Expiry is acceptance plus 730 days for raw materials and null for packaging and
            // water. The badem receipt overrides it through ek with a date only 20 days ahead.
            long id = app.Kaydet("lot", Ek(ek ?? new Kayit(), new Kayit
            {
                ["lot_turu"] = ambalaj ? "ambalaj" : "hammadde",
                ["malzeme_id"] = malzemeId,
                ["tedarikci_id"] = tedarikci,
                ["kabul_tarihi"] = Ed(gun),
                ["giris_miktari"] = miktar,
                ["birim"] = malzeme["birim"],
                ["tedarikci_lot_no"] = tedLot,
                ["irsaliye_no"] = irs,
                ["coa_geldi"] = tedarikci != null ? 1 : 0,
                ["ambalaj_saglam"] = 1,
                ["depo_yeri"] = karar == "uygun" ? depo : "Karantina rafı",
                ["skt"] = ambalaj || tur == "su" ? null : Ed(gun + 730),
            }), secenek: S);
            // QC is decided the next day at 11:30, and a passing lot is released at 14:00 the same
            // day.
            if (karar != null)
            {
                Qc(QcLot(id), karar, Ee(gun + 1, "11:30:00"), ozel);
                if (karar == "uygun") Serbest(id, Ee(gun + 1, "14:00:00"));
            }
            return id;
        }

        // Creates a product file with the safety assessor, a report number from the file date's
        // year plus a random 100–399 suffix, and a review date of gozden days. It then completes
        // the mandatory documents not listed in eksikler. When utsNo is given, it stores the
        // notification number dated at gun.
        void Ubd(long urunId, int gun, string? utsNo, string[]? eksikler = null, int gozden = -200)
        {
            // If the date string cannot be parsed, the report year falls back to the current year.
            int yil = Veri.Tr.TarihCoz(Ed(gun))?.Year ?? Veri.Saat.Bugun.Year;
            long id = app.Kaydet("urun_dosyasi", new Kayit
            {
                ["urun_id"] = urunId,
                ["guvenlilik_degerlendirici_id"] = degerlendirici,
                ["guvenlilik_rapor_no"] = "GD-" + yil.ToString(Inv) + "-" + Veri.Demo.Sayi(100, 399).ToString(Inv),
                ["guvenlilik_rapor_tarihi"] = Ed(gun - 5),
                ["son_gozden_gecirme"] = Ed(gozden),
            }, secenek: S);

            // The document rows are read back after the first save, which passed none. They are
            // edited in place and written with the second save.
            var belgeler = app.Kalemler("urun_dosyasi", id);
            foreach (var b in belgeler)
            {
                // A mandatory row is completed when its type is not in eksikler. A null eksikler
                // counts as empty, so every mandatory document is completed.
                if (b.Tam("zorunlu") == 1 && !(eksikler ?? Array.Empty<string>()).Contains(b.Metin("belge_turu")))
                {
                    b["durum"] = "tamam";
                    // Document dates fall 5 to 40 days before the file date. A source reference is
                    // added only when empty and is chosen by document type; types not matched get
                    // null.
                    b["belge_tarihi"] = Ed(gun - (int)Veri.Demo.Sayi(5, 40));
                    if (b.Bos("kaynak_kayit"))
                        b["kaynak_kayit"] = b.Metin("belge_turu") switch
                        {
                            "mikrobiyoloji" or "challenge_testi" => "Mikrolab rapor MLB-" + Veri.Demo.Sayi(4000, 4999).ToString(Inv),
                            "stabilite_raporu" => "Hızlandırılmış stabilite 3 ay (40 °C)",
                            "guvenlilik_raporu_a" or "guvenlilik_raporu_b" => "Dr. Ayşe Korkmaz",
                            _ => null,
                        };
                }
            }
            // The second save carries the edited rows. A null utsNo saves an empty header, so only
            // the documents change, as for the sample-stage product.
            app.Kaydet("urun_dosyasi", utsNo != null
                ? new Kayit { ["uts_bildirim_no"] = utsNo, ["uts_bildirim_tarihi"] = Ed(gun) }
                : new Kayit(), id, belgeler, S);
        }

        // Saves an order with VAT rate 20, a 60-day payment term, and termin as a day offset or
        // null. Values in ek override these, such as the advance-payment terms on the aura orders.
        // Each tuple becomes a line row with product, quantity and unit price.
        long Siparis(long cariId, int gun, int? termin, string durum,
            (long urunId, long adet, decimal fiyat)[] kalemler, Kayit? ek = null)
            => app.Kaydet("siparis", Ek(ek ?? new Kayit(), new Kayit
            {
                ["cari_id"] = cariId, ["tarih"] = Ed(gun), ["termin_tarihi"] = termin == null ? null : Ed(termin.Value),
                ["durum"] = durum, ["kdv_orani"] = 20, ["odeme_kosulu"] = "60 gün vadeli",
            }), kalemler: kalemler.Select(k => new Kayit { ["urun_id"] = k.urunId, ["adet"] = k.adet, ["birim_fiyat"] = k.fiyat }).ToList(), secenek: S);

        // Unit price is the current product cost times kat, rounded to two decimals and never
        // below 0.5.
        decimal Fiyat(long urunId, decimal kat) =>
            Math.Max(0.5m, Yuvarla(UrunMaliyet(app, Satir(app, "urun", urunId)).Toplam * kat, 2));

        // Batch counter per yyyyMM, shared by every Uretim call. Numbers restart at 001 in each
        // month and rise in call order, so reordering the Uretim calls changes the batch numbers.
        var partiSira = new Dictionary<string, int>(StringComparer.Ordinal);

        // Creates a production order and advances it to the requested state. planlandi stops after
        // the header save, and tartimda weighs only the first tartilanSatir rows. tamamlandi
        // weighs every row, records yield, pH and notes, and with qc passes QC on the bulk lot and
        // releases it. Returns the order id and the bulk lot id, which is 0 unless the batch
        // completes.
        Parti Uretim(long urun, long formul, decimal kg, int gun, long kazan, long terazi, long? siparis, decimal verim = 0m,
            decimal ph = 0m, decimal visk = 0m, bool qc = false, string durum = "tamamlandi", int tartilanSatir = 3,
            string? temizlikSaat = null, string? baslama = null, string? bitis = null, string? not = null)
        {
            string tarih = Ed(gun);
            // A full cleaning of the vessel is logged before any started batch, at 07:15 unless
            // temizlikSaat is given. Planned batches get no cleaning record.
            if (durum != "planlandi") Tem(kazan, tarih + " " + (temizlikSaat ?? "07:15:00"));
            // Batch numbers read B-yyyyMM-nnn, so the second batch in a month gets suffix 002. The
            // month falls back to the current one if the date cannot be parsed.
            string yilAy = (Veri.Tr.TarihCoz(tarih) ?? Veri.Saat.Bugun).ToString("yyyyMM", Inv);
            partiSira[yilAy] = (partiSira.TryGetValue(yilAy, out int x) ? x : 0) + 1;
            long id = app.Kaydet("uretim_emri", new Kayit
            {
                ["parti_no"] = "B-" + yilAy + "-" + partiSira[yilAy].ToString("000", Inv),
                ["emir_turu"] = "ticari",
                ["siparis_id"] = siparis,
                ["urun_id"] = urun,
                ["formul_id"] = formul,
                ["parti_kg"] = kg,
                ["planlanan_tarih"] = tarih,
                ["kazan_id"] = kazan,
                ["terazi_id"] = terazi,
                ["operator"] = uOp1,
                ["durum"] = "planlandi",
            }, secenek: S);
            if (durum == "planlandi") return new Parti(id, 0);

            // The order's material rows are read back after the header-only save and filled with
            // weighing data before the next save writes them back.
            var kalemler = app.Kalemler("uretim_emri", id);
            // In the weighing state only rows with index below tartilanSatir are weighed; the
            // others keep no weighed amount, time or signatures.
            int tartilanN = durum == "tartimda" ? tartilanSatir : kalemler.Count;
            int dk = 35;
            for (int i = 0; i < kalemler.Count; i++)
            {
                if (i >= tartilanN) continue;
                var r = kalemler[i];
                decimal teo = r.Ondalik("teorik_kg");
                // Weighed mass differs from the theoretical mass by at most ±0.2 percent. With r
                // from Sayi(-20, 20) the factor is 1 + r/10000, so 12.000 kg with r = 15 becomes
                // 12.018 kg. A result that rounds to zero falls back to the theoretical value.
                decimal tart = Yuvarla(teo * (1m + Veri.Demo.Sayi(-20, 20) / 10_000m), 3);
                r["tartilan_kg"] = tart == 0m ? teo : tart;
                r["tartan"] = uOp1;
                r["kontrol_eden"] = uOp2;
                // Weighing times start at 07:35 and advance 4 minutes per row. Integer division
                // gives the hour, so dk 63 prints as 08:03.
                r["tartim_zamani"] = tarih + " " + (7 + dk / 60).ToString("00", Inv) + ":" + (dk % 60).ToString("00", Inv) + ":00";
                dk += 4;
            }
            string baslangic = tarih + " " + (baslama ?? "07:30:00");
            if (durum == "tartimda")
            {
                app.Kaydet("uretim_emri", new Kayit { ["durum"] = "tartimda", ["baslama_zamani"] = baslangic }, id, kalemler, S);
                return new Parti(id, 0);
            }
            // Bulk mass is the weighed total times verim, rounded to one decimal: 400 kg at 0.991
            // gives 396.4 kg. Leaving verim at its default of 0 records zero bulk.
            decimal tartilanKg = kalemler.Sum(r => r.Ondalik("tartilan_kg"));
            // Unless not is given, the process note is a fixed timeline ending with the pH written
            // with a comma decimal.
            app.Kaydet("uretim_emri", new Kayit
            {
                ["durum"] = "tamamlandi",
                ["baslama_zamani"] = baslangic,
                ["bitis_zamani"] = tarih + " " + (bitis ?? "14:40:00"),
                ["gerceklesen_bulk_kg"] = Yuvarla(tartilanKg * verim, 1),
                ["ph_sonuc"] = ph,
                ["proses_notu"] = not ?? ("08:10 Faz A 75 °C\n08:40 Faz B eklendi, homojenizasyon 3000 rpm 10 dk\n09:30 "
                    + "40 °C, Faz C eklendi\n10:05 pH " + ph.ToString(Inv).Replace('.', ',') + ", numune alındı"),
            }, id, kalemler, S);
            // The bulk lot id is read back from the order row after the completing save; this
            // method itself creates no bulk lot.
            long bl = app.Db.DegerTam("SELECT `bulk_lot_id` FROM `uretim_emri` WHERE `id` = ?", id);
            // With qc, the bulk QC uses the given pH and viscosity instead of random values; it is
            // decided at 16:30 and the lot released at 17:30. Without qc the bulk lot stays
            // unreleased, as for today's cream batch.
            if (qc)
            {
                Qc(QcLot(bl), "uygun", tarih + " 16:30:00",
                    new Dictionary<string, Kayit> { ["pH"] = new Kayit { ["sonuc_sayi"] = ph }, ["Viskozite"] = new Kayit { ["sonuc_sayi"] = visk } });
                Serbest(bl, tarih + " 17:30:00");
            }
            return new Parti(id, bl);
        }

        // Creates a filling order from a bulk lot and, unless planned, completes it. Completion
        // records 20 weight checks, packaging use per material and bulk consumed, and with qc
        // releases the finished lot. Returns the order id and the finished lot id, 0 for a planned
        // filling.
        Dolum Dol(long bulk, long urun, long? siparis, long planlanan, int gun, long hat, long dolulan = 0, long numune = 0,
            decimal dara = 0m, decimal ek0 = 0m, decimal ek1 = 0m, decimal kayip = 2m, long ambalajFire = 4,
            bool qc = false, string durum = "tamamlandi")
        {
            string tarih = Ed(gun);
            // The filling line is cleaned at 07:20 before any filling that runs. A planned filling
            // gets no cleaning record, which is why the cream line's cleaning is logged separately
            // below.
            if (durum != "planlandi") Tem(hat, tarih + " 07:20:00");
            long id = app.Kaydet("dolum_emri", new Kayit
            {
                ["bulk_lot_id"] = bulk, ["urun_id"] = urun, ["siparis_id"] = siparis, ["planlanan_adet"] = planlanan,
                ["dolum_tarihi"] = tarih, ["dolum_hatti_id"] = hat, ["operator"] = uOp1, ["sahit_adet"] = 2,
            }, secenek: S);
            if (durum == "planlandi") return new Dolum(id, 0);

            decimal qn = Satir(app, "urun", urun).Ondalik("qn_g");
            var olcumler = new List<string>();
            var netler = new List<decimal>();
            for (var i = 0; i < 20; i++)
            {
                // Each of the 20 nets is the product's qn_g plus r/100 grams, with r between
                // ek0×100 and ek1×100, rounded to 0.1 g. With ek0 0.8 and ek1 4.0 the overfill is
                // 0.8 to 4.0 g.
                decimal net = Yuvarla(qn + Veri.Demo.Sayi((long)(ek0 * 100), (long)(ek1 * 100)) / 100m, 1);
                netler.Add(net);
                // The stored readings are gross values, net plus the container tare dara, with a
                // comma decimal.
                olcumler.Add(Virgul(net + dara, 1));
            }
            decimal ortNet = netler.Sum() / netler.Count;
            // Units leaving the line are filled plus sampled units, and all packaging and bulk use
            // below is based on this count; the first shower gel chain gives 930 + 10 = 940.
            long cikan = dolulan + numune;

            // Ambalaj kullanımı (kalem başına adet/üründe) + fire
            var adetler = new Dictionary<long, decimal>();
            // Per-unit quantities come from the product's packaging rows; a filling row whose
            // material has none there counts as 1 per unit.
            foreach (var a in app.Db.Satirlar("SELECT * FROM `urun_ambalaj` WHERE `urun_id` = ?", urun))
                adetler[a.Tam("malzeme_id")] = a.Ondalik("adet_birim");
            var kalemler = app.Kalemler("dolum_emri", id);
            foreach (var kalem in kalemler)
            {
                decimal adetBir = adetler.TryGetValue(kalem.Tam("malzeme_id"), out var ab) ? ab : 1m;
                // Use is rounded up to whole pieces, and subtracting 0.0001 stops an exact integer
                // from rounding up. For 940 units, cartons at 0.084 give 78.96 → 79, while bottles
                // at 1 give 940.
                long kullanan = (long)Math.Ceiling(cikan * adetBir - 0.0001m);
                // The fixed scrap applies only to items used at least once per unit; fractional
                // items such as outer cartons get none.
                long fire = adetBir >= 1 ? ambalajFire : 0;
                // Issued quantity is the larger of the row's planned amount and use plus scrap,
                // and the rest is returned. With 950 planned, 940 used and 4 scrapped, 950 are
                // issued and 6 returned.
                long verilen = Math.Max(kalem.Tam("teorik_adet"), kullanan + fire);
                kalem["verilen_adet"] = verilen;
                kalem["kullanilan_adet"] = kullanan;
                kalem["fire_adet"] = fire;
                kalem["iade_adet"] = verilen - kullanan - fire;
            }

            // Bulk used is units out times the average net in kg, plus the fixed loss kayip. For
            // example, 940 × 250 g / 1000 + 4 = 239.0 kg. The header always records 6 scrapped and
            // 2 retained units, whatever ambalajFire is.
            var satir = new Kayit
            {
                ["durum"] = "tamamlandi", ["baslama_zamani"] = tarih + " 08:30:00", ["hat_temiz"] = 1, ["ilk_urun_kontrol"] = 1,
                ["dara_g"] = dara, ["net_olcumler"] = string.Join(" ", olcumler), ["dolulan_adet"] = dolulan, ["fire_adet"] = 6,
                ["numune_adet"] = numune, ["sahit_adet"] = 2, ["kullanilan_bulk_kg"] = Yuvarla(cikan * ortNet / 1000m + kayip, 1),
                ["notlar"] = "İlk ürün kontrolü: lot no ve SKT baskısı okunaklı, kapak torku uygun.",
            };
            app.Kaydet("dolum_emri", satir, id, kalemler, S);
            // The finished lot id is read back after the completing save. With qc, QC is decided
            // three days after filling at 15:00 and the lot released at 16:00; otherwise the lot
            // stays awaiting QC.
            long ml = app.Db.DegerTam("SELECT `mamul_lot_id` FROM `dolum_emri` WHERE `id` = ?", id);
            if (qc)
            {
                Qc(QcLot(ml), "uygun", Ed(gun + 3) + " 15:00:00");
                Serbest(ml, Ed(gun + 3) + " 16:00:00");
            }
            return new Dolum(id, ml);
        }

        // Saves a dispatched shipment with the given notification state and a generated plate,
        // driver and e-waybill number. Each tuple becomes a line row, and ek adds fields such as
        // delivery address and invoice number.
        void Evrak(long cariId, long? siparisId, int gun, (long urunId, long lotId, long adet, int adetKoli)[] kalemler,
            string verme, Kayit? ek = null)
        {
            string plaka = Veri.Demo.Plaka("41"), sofor = Veri.Demo.AdSoyad();
            string yil = (Veri.Tr.TarihCoz(Ed(gun)) ?? Veri.Saat.Bugun).Year.ToString(Inv);
            // The e-waybill number is LVK, the four-digit year of the shipping date, and a random
            // number up to 99999 zero-padded to nine digits.
            string eIrsaliyeNo = "LVK" + yil + Veri.Demo.Sayi(1, 99999).ToString(Inv).PadLeft(9, '0');
            // Carton count per row is quantity divided by units per carton, rounded up: 900 / 12 =
            // 75, 2000 / 48 = 41.67 → 42, and 800 / 12 = 66.67 → 67.
            app.Kaydet("sevkiyat", Ek(ek ?? new Kayit(), new Kayit
            {
                ["cari_id"] = cariId, ["siparis_id"] = siparisId, ["sevk_tarihi"] = Ed(gun), ["durum"] = "sevk_edildi",
                ["uts_verme_durumu"] = verme, ["tasiyici"] = "Anlaşmalı nakliye (Gebze Lojistik)", ["arac_plaka"] = plaka, ["sofor"] = sofor,
                ["coa_eklendi"] = 1, ["e_irsaliye_no"] = eIrsaliyeNo,
            }), kalemler: kalemler.Select(k => new Kayit { ["urun_id"] = k.urunId, ["lot_id"] = k.lotId, ["adet"] = k.adet,
                ["koli_adet"] = (long)Math.Ceiling((decimal)k.adet / k.adetKoli) }).ToList(), secenek: S);
        }

        // Creates a stability study for a formula and fills every check point due by today; later
        // check points stay empty.
        void Stabilite(long formulId, long urunId, int gun, decimal ph0, decimal v0)
        {
            long id = app.Kaydet("kalite_analiz", new Kayit
            {
                ["analiz_turu"] = "stabilite", ["urun_id"] = urunId, ["formul_id"] = formulId, ["numune_tarihi"] = Ed(gun),
                ["stabilite_baslangic"] = Ed(gun), ["analist"] = uKal,
                ["aciklama"] = "ICH benzeri plan: 25 °C, 4 °C, 40 °C ve donma-çözünme; satış ambalajında.",
            }, secenek: S);
            // The check-point rows are read back after the header save, and each is handled by its
            // parametre, kosul and kontrol_ay.
            var kalemler = app.Kalemler("kalite_analiz", id);
            foreach (var k in kalemler)
            {
                // Rows without a planned date are skipped, as are rows whose date sorts after
                // today in ordinal string comparison.
                if (k.Bos("planlanan_tarih") || string.CompareOrdinal(k.Metin("planlanan_tarih"), bugun) > 0) continue;
                long ay = k.Tam("kontrol_ay");
                bool c40 = k.Metin("kosul") == "c40";
                // pH at month 0 is ph0; later it drops by 0 to 0.25, plus 0.05 per month at c40,
                // so 5.82 at month 3 in c40 with r = 10 gives 5.57. Viscosity falls by 0 to 8
                // percent, plus 2 percent per month at c40, so 24000 at month 3 with r = 4 gives
                // 21600. Other parameters are recorded as unchanged and passing.
                if (k.Metin("parametre") == "pH")
                    k["sonuc_sayi"] = ay == 0 ? ph0 : Yuvarla(ph0 - Veri.Demo.Sayi(0, 25) / 100m - (c40 ? 0.05m * ay : 0m), 2);
                else if (k.Metin("parametre") == "Viskozite")
                    k["sonuc_sayi"] = ay == 0 ? v0 : Yuvarla(v0 * (1m - Veri.Demo.Sayi(0, 8) / 100m - (c40 ? 0.02m * ay : 0m)), 0);
                else
                {
                    k["sonuc_metin"] = "Değişim yok";
                    k["uygun"] = "uygun";
                }
            }
            // The analysis date is set to today when the filled rows are written back.
            app.Kaydet("kalite_analiz", new Kayit { ["analiz_tarihi"] = bugun }, id, kalemler, S);
        }

        // Writes a stock movement on a lot at 17:15 on the given day.
        void Hareket(long lot, string tur, decimal miktar, string aciklama, int gun) =>
            app.Kaydet("lot_hareket", new Kayit
            {
                ["lot_id"] = lot, ["tur"] = tur, ["miktar"] = miktar, ["aciklama"] = aciklama, ["tarih_saat"] = Ee(gun, "17:15:00"),
            }, secenek: S);

        // Saves a GMP record with the technical user as responsible unless the record names one.
        // It returns the id so that CAPA and change-control records can be linked later.
        long Gmp(Kayit v)
        {
            var k = new Kayit { ["sorumlu"] = uTek };
            return app.Kaydet("gmp_kayit", Ek(v, k), secenek: S);
        }

        // Complaints get the same default responsible; no id is returned because nothing links
        // back to them.
        void Sikayet(Kayit v)
        {
            var k = new Kayit { ["sorumlu"] = uTek };
            app.Kaydet("sikayet", Ek(v, k), secenek: S);
        }

        // ------------------------------------------------------------- hammadde girişleri
        long su1 = Giris(su, null, 20_000m, -140, ek: new Kayit { ["lot_no"] = "SU-RO-2026" });
        // Each receipt below passes QC and is released unless its karar or ek says otherwise. Only
        // the ids needed later by movements are kept.
        Giris(gliserin, marmara, 250m, -135);
        Giris(ksantan, marmara, 25m, -130);
        Giris(olivem, marmara, 50m, -130);
        Giris(setAl, marmara, 25m, -128);
        Giris(shea, marmara, 25m, -125);
        // Second shea lot: karar null skips QC, and ek sets the CoA flag to 0, so the lot sits on
        // the quarantine shelf awaiting QC.
        Giris(shea, marmara, 25m, -8, karar: null, ek: new Kayit { ["coa_geldi"] = 0 });   // CoA gelmedi, QC bekliyor
        // The ek expiry replaces the 730-day default with a date 20 days ahead.
        Giris(badem, marmara, 25m, -125, ek: new Kayit { ["skt"] = Ed(20) });
        Giris(kaplik, marmara, 50m, -125);
        Giris(nia, marmara, 10m, -120);
        Giris(pantenol, marmara, 20m, -128);
        Giris(koruyP, marmara, 25m, -130);
        Giris(benzoat, marmara, 25m, -130);
        Giris(sorbat, marmara, 25m, -130);
        long lSles = Giris(sles, marmara, 220m, -130);
        // Second SLES lot, also left in quarantine with no QC decision; its CoA flag keeps the
        // default 1.
        Giris(sles, marmara, 220m, -4, karar: null);                        // İkinci parti — QC bekliyor
        Giris(kapb, marmara, 200m, -130);
        Giris(tuz, marmara, 50m, -135);
        Giris(sitrik, marmara, 25m, -135);
        Giris(parfLav, esans, 10m, -120);
        long lPbib = Giris(parfBib, esans, 20m, -125);
        // A failing receipt: ozel gives the odour row a fixed failing text, the lot goes to
        // quarantine, and Serbest is not called.
        Giris(parfBib, esans, 10m, -15, karar: "uygun_degil", ozel: new Dictionary<string, Kayit>
        {
            // İkinci parti koku kontrolünde standart dışı kaldı
            ["Koku"] = new Kayit { ["sonuc_metin"] = "Standarttan farklı: yanık / odunsu not baskın", ["uygun"] = "uygun_degil" },
        });
        Giris(zOks, marmara, 25m, -30);
        Giris(salis, marmara, 5m, -30);
        Giris(s250, ambalaj, 3000m, -110);
        Giris(ksk, ambalaj, 3000m, -110);
        long lEtk = Giris(etk, etiket, 3000m, -100);
        // Customer-owned stock: ek marks the lot as property of the aura party, which is also
        // passed as the supplier.
        Giris(tup, aura, 2500m, -55, ek: new Kayit { ["sahip"] = "musteri_emaneti", ["sahip_cari_id"] = aura });
        Giris(kkt, etiket, 2500m, -55);
        Giris(p400, ambalaj, 3000m, -112);
        Giris(lpas, ambalaj, 3000m, -112);
        Giris(ets, nehir, 1500m, -35, ek: new Kayit { ["sahip"] = "musteri_emaneti", ["sahip_cari_id"] = nehir });
        // Kept for the later return movement of 50 labels. Like the other two customer-owned
        // receipts, it is marked through ek as the nehir party's property.
        long lEtd = Giris(etd, nehir, 1200m, -108, ek: new Kayit { ["sahip"] = "musteri_emaneti", ["sahip_cari_id"] = nehir });
        Giris(koli, ambalaj, 600m, -115);

        // ------------------------------------------------------------ ÜBD dosyaları
        Ubd(u5, -125, "KZM-2026-0" + Veri.Demo.Sayi(100000, 999999).ToString(Inv), eksikler: null, gozden: -320);
        // Each notification number is a fixed prefix plus six random digits. The order of these
        // calls decides which number each product draws.
        Ubd(u1, -90, "KZM-2026-0" + Veri.Demo.Sayi(100000, 999999).ToString(Inv), eksikler: null, gozden: -200);
        Ubd(u2, -58, "KZM-2026-0" + Veri.Demo.Sayi(100000, 999999).ToString(Inv), eksikler: null, gozden: -180);
        Ubd(u3, -45, "KZM-2026-0" + Veri.Demo.Sayi(100000, 999999).ToString(Inv), eksikler: null, gozden: -340);
        // Numune aşamasındaki ürün — bildirim hazırlanıyor, belgeler eksik
        Ubd(u4, -10, null, eksikler: ["kantitatif_formul", "guvenlilik_raporu_a", "guvenlilik_raporu_b", "stabilite_raporu",
            "mikrobiyoloji", "challenge_testi", "etiket_metni", "ambalaj_uyumluluk", "iddia_kaniti"], gozden: -10);

        // ------------------------------------------------------------------ siparişler
        long sNehir1 = Siparis(nehir, -110, termin: -85, "onaylandi",
            [(u5, 900, Fiyat(u5, 1.45m))],
            new Kayit { ["musteri_siparis_no"] = "NHR-PO-2026-071", ["emanet_malzeme"] = 1, ["kurulum_maliyeti"] = 1500 });
        // A lost order with a price reason; its id is not stored and no production uses it.
        Siparis(ege, -120, termin: -95, "kaybedildi", [(u1, 300, Fiyat(u1, 1.8m))],
            new Kayit { ["kaybedilme_nedeni"] = "fiyat", ["notlar"] = "Rakip fiyatı %18 daha düşük." });
        long sEge = Siparis(ege, -82, termin: -60, "onaylandi",
            [(u1, 600, Fiyat(u1, 1.5m))], new Kayit { ["musteri_siparis_no"] = "EGE-2026-1182" });
        // The ek payment term replaces the default 60-day term, because Ek keeps the caller's
        // value.
        long sAura = Siparis(aura, -60, termin: -35, "onaylandi",
            [(u2, 2200, Fiyat(u2, 1.45m))],
            new Kayit { ["musteri_siparis_no"] = "AUR-0915", ["emanet_malzeme"] = 1, ["kurulum_maliyeti"] = 2500,
                ["odeme_kosulu"] = "%50 avans, %50 sevkte" });
        long sNehir2 = Siparis(nehir, -40, termin: -10, "onaylandi",
            [(u3, 1100, Fiyat(u3, 1.45m))],
            new Kayit { ["musteri_siparis_no"] = "NHR-PO-2026-118", ["emanet_malzeme"] = 1, ["kurulum_maliyeti"] = 1500 });
        // Term dates of 15 days and later lie in the future, and the batches and fillings below
        // against these orders are only partly complete or planned.
        long sEge2 = Siparis(ege, -10, termin: 15, "onaylandi",
            [(u1, 1200, Fiyat(u1, 1.5m))], new Kayit { ["musteri_siparis_no"] = "EGE-2026-1460" });
        long sNehir3 = Siparis(nehir, -5, termin: 25, "onaylandi",
            [(u3, 1000, Fiyat(u3, 1.45m)), (u5, 800, Fiyat(u5, 1.45m))],
            new Kayit { ["musteri_siparis_no"] = "NHR-PO-2026-131", ["emanet_malzeme"] = 1, ["kurulum_maliyeti"] = 2000 });
        long sAura2 = Siparis(aura, -2, termin: 5, "onaylandi", [(u2, 1150, Fiyat(u2, 1.45m))],
            new Kayit { ["musteri_siparis_no"] = "AUR-0977", ["emanet_malzeme"] = 1, ["kurulum_maliyeti"] = 1200,
                ["odeme_kosulu"] = "%50 avans, %50 sevkte" });
        // Quotations carry a validity date and no term date; the hand cream quote is priced at
        // cost times 1.1.
        Siparis(aura, -6, termin: null, "teklif", [(u6, 5_000, Fiyat(u6, 1.1m))],
            new Kayit { ["teklif_gecerlilik"] = Ed(4), ["kurulum_maliyeti"] = 1800,
                ["notlar"] = "Tüp ambalajı müşteri sağlayacak. MOQ 5.000 adet." });
        // Uses a fixed unit price of 24.0 instead of a cost-based Fiyat value.
        Siparis(bebegim, -15, termin: null, "teklif", [(u4, 3_000, 24.0m)],
            new Kayit { ["teklif_gecerlilik"] = Ed(15), ["kurulum_maliyeti"] = 2500,
                ["notlar"] = "Formül numune aşamasında; fiyat numune 2 onayı sonrası kesinleşir." });

        // ------------------------------------------------------------------- üretim
        // 1 — Duş jeli ticari — Nehir
        var dNehirDus = Dol(Uretim(u5, fN2, 400m, -100, kazan500, teraziK, sNehir1, verim: 0.991m, ph: 5.5m, visk: 5200m, qc: true).Bulk,
            u5, sNehir1, 950, -98, dolumL, dolulan: 930, numune: 10, dara: 28.6m, ek0: 0.8m, ek1: 4.0m, kayip: 4m, qc: true);
        // Each chain nests Uretim inside Dol, so the filling starts from the bulk lot the batch
        // just produced. Evrak then ships part of the finished lot, here 900 of 930 filled units.
        Evrak(nehir, sNehir1, -92, [(u5, dNehirDus.Lot, 900, 12)], verme: "bildirildi", ek: new Kayit
        {
            ["teslim_adresi"] = "Nehir Doğal Bakım — Hadımköy depo, Arnavutköy / İstanbul", ["fatura_no"] = "LVK2026000412",
        });

        // 2 — Vücut losyonu ticari — Ege Eczane
        var pEge = Uretim(u1, fK1, 300m, -75, kazan500, teraziK, sEge, verim: 0.992m, ph: 5.6m, visk: 11200m, qc: true);
        // The lotion batch result is kept in pEge because the deviation record needs its order id
        // and the bulk disposal needs its bulk id.
        var dEge = Dol(pEge.Bulk, u1, sEge, 1180, -73, dolumL, dolulan: 1150, numune: 10,
            dara: 21.4m, ek0: 0.8m, ek1: 3.5m, kayip: 3m, qc: true);
        Evrak(ege, sEge, -70, [(u1, dEge.Lot, 600, 24)], verme: "bildirildi", ek: new Kayit
        {
            ["teslim_adresi"] = "Ege Eczane Deposu — Atatürk OSB, Çiğli / İzmir", ["fatura_no"] = "LVK2026000488",
        });

        // 3 — Niasinamid kremi ticari — Aura
        var dAura = Dol(Uretim(u2, fK2, 120m, -50, kazan150, teraziH, sAura, verim: 0.99m, ph: 5.8m, visk: 24500m, qc: true).Bulk,
            u2, sAura, 2250, -48, dolumK, dolulan: 2200, numune: 12, dara: 31.5m, ek0: 0.3m, ek1: 1.2m, kayip: 2m, ambalajFire: 15, qc: true);
        // The cream line uses ambalajFire 15 instead of the default 4, and a narrower overfill
        // range of 0.3 to 1.2 g.
        Evrak(aura, sAura, -40, [(u2, dAura.Lot, 2000, 48)], verme: "bildirildi", ek: new Kayit
        {
            ["teslim_adresi"] = "Aura Cosmetics — Hadımköy lojistik merkezi", ["fatura_no"] = "LVK2026000561",
        });

        // 4 — Şampuan ticari — Nehir (sevkiyat ÜTS bildirimi bekliyor)
        var dNehirSamp = Dol(Uretim(u3, fN1, 500m, -30, kazan500, teraziK, sNehir2, verim: 0.993m, ph: 5.4m, visk: 6100m, qc: true,
                not: "08:00 Su + SLES 40 rpm\n08:45 KAPB, pantenol\n09:20 Koruyucular ve parfüm\n09:50 pH 5,4 (sitrik asit 1,5 kg)\n10:20 Tuz ile viskozite 6100 cP\n10:50 Vakum 10 dk, numune alındı").Bulk,
            u3, sNehir2, 1180, -28, dolumL, dolulan: 1150, numune: 10, dara: 28.6m, ek0: 0.8m, ek1: 4.0m, kayip: 4m, qc: true);
        // Shipped with notification state bekliyor, unlike the earlier shipments marked
        // bildirildi.
        Evrak(nehir, sNehir2, -12, [(u3, dNehirSamp.Lot, 800, 12)], verme: "bekliyor", ek: new Kayit
        {
            ["teslim_adresi"] = "Nehir Doğal Bakım — Hadımköy depo, Arnavutköy / İstanbul",
        });

        // 5 — Vücut losyonu — Ege Eczane (mamul QC bekliyor)
        Dol(Uretim(u1, fK1, 150m, -3, kazan500, teraziK, sEge2, verim: 0.993m, ph: 5.5m, visk: 10800m, qc: true).Bulk,
            u1, sEge2, 590, -1, dolumL, dolulan: 575, numune: 8, dara: 21.4m, ek0: 0.8m, ek1: 3.0m, kayip: 1.2m, qc: false);

        // Bugünkü ve planlanan partiler
        var pAura2 = Uretim(u2, fK2, 60m, 0, kazan150, teraziH, sAura2, verim: 0.988m, ph: 5.9m, visk: 23800m,
            temizlikSaat: "06:30:00", baslama: "06:50:00", bitis: "11:30:00");
        // Today's shampoo batch stops in the weighing state with four rows weighed; its id is not
        // kept.
        Uretim(u3, fN1, 500m, 0, kazan500, teraziK, sNehir3, durum: "tartimda", tartilanSatir: 4,
            temizlikSaat: "06:45:00", baslama: "07:20:00");
        // A batch planned two days ahead: no cleaning and no weighing, and its result carries a
        // bulk id of 0.
        Uretim(u1, fK1, 150m, 2, kazan150, teraziK, sEge2, durum: "planlandi");
        // Dol logs no cleaning for a planned filling, so the cream line's cleaning is written here
        // for yesterday evening.
        Tem(dolumK, Ee(-1, "18:00:00"));
        // Planned filling of today's cream bulk, which was completed without qc and so was not
        // released.
        Dol(pAura2.Bulk, u2, sAura2, 1150, 1, dolumK, durum: "planlandi");

        // ------------------------------------------------------------------- stabilite
        Stabilite(fK2, u2, -95, 5.82m, 24_000m);
        // Started 28 days back; as in every study, only rows dated on or before today are filled.
        Stabilite(fN4, u6, -28, 5.55m, 19_500m);

        // ------------------------------------------------------------ su izleme analizleri
        foreach (int gun in new[] { -30, -2 })
        {
            // Conductivity is drawn from 1.4 to 2.3 and the count from 2 to 30. Both stay below
            // the row limits of 5 and 100, and the decision is fixed as uygun.
            decimal iletkenlik = 1.4m + Veri.Demo.Sayi(0, 9) / 10m;
            long mikro = Veri.Demo.Sayi(2, 30);
            // Water analyses are saved with their line rows supplied directly, so Qc and its
            // random results are not involved.
            long suQc = app.Kaydet("kalite_analiz", new Kayit
            {
                ["analiz_turu"] = "su", ["lot_id"] = su1, ["numune_tarihi"] = Ed(gun), ["analist"] = uKal,
                ["aciklama"] = "Aylık arıtılmış su izlemesi (kullanım noktası: üretim salonu vanası).",
            }, null, new List<Kayit>
            {
                new() { ["parametre"] = "İletkenlik", ["birim"] = "µS/cm", ["spec_max"] = 5, ["sonuc_sayi"] = iletkenlik },
                new() { ["parametre"] = "Toplam mikroorganizma", ["birim"] = "kob/ml", ["spec_max"] = 100, ["sonuc_sayi"] = mikro },
                new() { ["parametre"] = "Pseudomonas aeruginosa", ["spec_metin"] = "100 ml'de bulunmamalı", ["sonuc_metin"] = "Bulunmadı", ["uygun"] = "uygun" },
            }, S);
            // The decision is written two days after sampling; for the check taken two days back,
            // that means today at 10:00.
            app.Kaydet("kalite_analiz", new Kayit { ["karar"] = "uygun", ["karar_zamani"] = Ed(gun + 2) + " 10:00:00" }, suQc, null, S);
            Guncelle(app, "kalite_analiz", new Kayit { ["karar_veren"] = uKal }, suQc);
        }

        // ------------------------------------------------------------ dış laboratuvar analizi
        long mikroQc = app.Kaydet("kalite_analiz", new Kayit
        {
            ["analiz_turu"] = "mikrobiyoloji", ["urun_id"] = u2, ["formul_id"] = fK2, ["numune_tarihi"] = Ed(-70),
            ["dis_laboratuvar_id"] = disLab, ["rapor_no"] = "MLB-4471", ["analist"] = uKal,
            ["aciklama"] = "Koruyucu etkinlik testi (challenge) — dış laboratuvar.",
        }, null, new List<Kayit>
        {
            new() { ["parametre"] = "Koruyucu etkinlik (ISO 11930)", ["spec_metin"] = "A kriteri", ["sonuc_metin"] = "A kriteri sağlandı (28. gün)", ["uygun"] = "uygun" },
            new() { ["parametre"] = "Mikrobiyolojik kalite (ISO 17516)", ["birim"] = "kob/g", ["spec_min"] = 0, ["spec_max"] = 1000, ["sonuc_sayi"] = 10 },
        }, S);
        // Decided at 42 days back, 28 days after sampling. The technical user is recorded as
        // decider here, not the quality user.
        app.Kaydet("kalite_analiz", new Kayit { ["karar"] = "uygun", ["karar_zamani"] = Ed(-42) + " 09:00:00", ["analiz_tarihi"] = Ed(-42) },
            mikroQc, null, S);
        Guncelle(app, "kalite_analiz", new Kayit { ["karar_veren"] = uTek }, mikroQc);

        // ------------------------------------------------------------------- lot hareketleri
        Hareket(lSles, "sayim_duzeltme", 0.6m, "Çeyrek sonu sayımı: varil darası farkı (sayım tutanağı ST-2026-09).", -20);
        // A count correction on the first SLES lot and scrap on the lotion label lot, each with
        // its own day offset.
        Hareket(lEtk, "fire", 15m, "Etiket rulosu başında baskı hatası; fire tutanağı FT-2026-033.", -72);
        // Reads the remaining amount of the lotion bulk lot; disposal is written only if some is
        // left, so no movement is added once the filling has used it all.
        decimal kalanBulk = app.Db.DegerOndalik("SELECT `kalan_miktar` FROM `lot` WHERE `id` = ?", pEge.Bulk);
        if (kalanBulk > 0m)
            Hareket(pEge.Bulk, "imha", kalanBulk, "Bulk kullanım süresi (30 gün) doldu; imha tutanağı İT-2026-07.", -44);
        // Fifty customer-owned shower gel labels are returned, and a small spill is booked as
        // scrap on the first rosemary perfume lot.
        Hareket(lEtd, "iade_musteriye", 50m, "Fazla etiket Nehir'e iade edildi (irsaliye LVK-İ-0091).", -90);
        Hareket(lPbib, "fire", 0.15m, "Numune şişelerine dolum sırasında döküntü.", -60);

        // ------------------------------------------------------------------- GMP kayıtları
        Gmp(new Kayit
        {
            ["tur"] = "egitim", ["tarih_saat"] = Ee(-355, "13:30:00"),
            ["baslik"] = "Yıllık GMP ve kişisel hijyen eğitimi (ISO 22716 md. 3)",
            ["aciklama"] = "Katılımcılar: üretim, dolum, depo ve QC personeli (14 kişi). Sınav ortalaması 88.",
            ["sonuc"] = "uygun", ["sonraki_tarih"] = Ed(10),
        });
        Gmp(new Kayit
        {
            ["tur"] = "egitim", ["tarih_saat"] = Ee(-60, "14:00:00"),
            ["baslik"] = "Kimyasal döküntü müdahalesi ve yangın tatbikatı",
            ["sonuc"] = "uygun", ["sonraki_tarih"] = Ed(305),
        });
        // The record's own responsible user overrides Gmp's default, because Ek keeps existing
        // keys.
        Gmp(new Kayit
        {
            ["tur"] = "bakim", ["tarih_saat"] = Ee(-35, "16:00:00"), ["ekipman_id"] = dolumL,
            ["baslik"] = "Piston contalarının ve nozul O-ringlerinin değişimi",
            ["sonuc"] = "uygun", ["sorumlu"] = uOp2,
        });
        Gmp(new Kayit
        {
            ["tur"] = "bakim", ["tarih_saat"] = Ee(-18, "09:00:00"),
            ["baslik"] = "Haşere kontrolü (aylık) — yetkili firma ziyareti",
            ["aciklama"] = "Tüm istasyonlar kontrol edildi, aktivite yok.",
            ["sonuc"] = "uygun", ["sonraki_tarih"] = Ed(12),
        });
        // Links the deviation to the lotion production order and its finished lot. It stays in
        // progress with a term date already in the past.
        Gmp(new Kayit
        {
            ["tur"] = "sapma", ["tarih_saat"] = Ee(-73, "11:20:00"), ["ilgili_emir_id"] = pEge.Emir, ["ilgili_lot_id"] = dEge.Lot,
            ["baslik"] = "Dolumda 24/410 disk kapak tork değerlerinde sapma",
            ["aciklama"] = "Kapak tork ölçümlerinde 6 / 20 numune alt sınırın altında; hat durduruldu, kapak makinesi ayarlandı.",
            ["sonuc"] = "uygun_degil", ["durum"] = "devam", ["termin"] = Ed(-3),
        });
        // The CAPA id is stored on the first complaint below.
        long capa = Gmp(new Kayit
        {
            ["tur"] = "capa", ["tarih_saat"] = Ee(-60, "10:00:00"),
            ["baslik"] = "Kapak tedarikçisiyle tork spesifikasyonu revizyonu ve giriş kontrolüne tork testi eklenmesi",
            ["aciklama"] = "Sapma kaydı ve müşteri şikâyeti sonrası.",
            ["durum"] = "devam", ["termin"] = Ed(20),
        });
        Gmp(new Kayit
        {
            ["tur"] = "sapma", ["tarih_saat"] = Ee(-120, "09:40:00"), ["ekipman_id"] = kazan500,
            ["baslik"] = "Kazan 500 L sıcaklık göstergesinde 3 °C sapma",
            ["kok_neden"] = "Sensör kablosu bağlantısında oksitlenme.",
            ["duzeltici_faaliyet"] = "Bağlantı yenilendi, ara doğrulama yapıldı; aylık kontrol listesine eklendi.",
            ["durum"] = "kapandi",
        });
        Gmp(new Kayit
        {
            ["tur"] = "ic_denetim", ["tarih_saat"] = Ee(-45, "09:00:00"),
            ["baslik"] = "ISO 22716 iç denetimi — depo, tartım ve dolum alanları",
            ["aciklama"] = "2 minör bulgu: karantina rafı etiketlemesi, tartım odası sıcaklık kaydı.",
            ["duzeltici_faaliyet"] = "Raf etiketleri yenilendi; datalogger takıldı.",
            ["sonuc"] = "uygun", ["durum"] = "kapandi", ["sonraki_tarih"] = Ed(320),
        });
        Gmp(new Kayit
        {
            ["tur"] = "mock_recall", ["tarih_saat"] = Ee(-20, "10:00:00"), ["ilgili_lot_id"] = dEge.Lot,
            ["baslik"] = "Geri çağırma tatbikatı — vücut losyonu mamul lotu",
            ["aciklama"] = "Hammadde lotlarından müşteriye ileri iz ve geri iz İzlenebilirlik ekranından çıkarıldı; 1 müşteri, 600 adet piyasada, 550 adet stokta.",
            ["sure_dakika"] = 95,
            ["duzeltici_faaliyet"] = "Müşteri iletişim listesine yedek telefon alanı eklendi.",
            ["sonuc"] = "uygun", ["durum"] = "kapandi",
        });
        // This change-control id is linked to formula v2 below.
        long degisiklik = Gmp(new Kayit
        {
            ["tur"] = "degisiklik_kontrol", ["tarih_saat"] = Ee(-6, "15:00:00"), ["ilgili_formul_id"] = fN2,
            ["baslik"] = "Nehir duş jeli formül revizyonu v2: %2 gliserin eklenmesi, parfüm %0,8 → %1,0",
            ["aciklama"] = "Müşteri şikâyeti (koku zayıf) ve kuruluk geri bildirimi. Etki: INCI listesi, ÜBD (formül, güvenlilik raporu, etiket), ÜTS bildirimi.",
            ["durum"] = "devam", ["termin"] = Ed(14),
        });

        // ---------------------------------------------------------------- FORMÜL VERSİYONU v2
        long fN2v2 = FormulYeniVersiyon(app, Satir(app, "formul", fN2));
        // FormulYeniVersiyon creates a new formula record from the frozen shower gel. The rows of
        // that new id are read back, the perfume row is raised from 0.8 to 1.0 percent, and a 2
        // percent glycerin row is appended in phase A.
        var v2Kalemler = new List<Kayit>();
        foreach (var k in app.Kalemler("formul", fN2v2))
        {
            if (k.Tam("malzeme_id") == parfBib)
                k["yuzde"] = 1.0m;
            v2Kalemler.Add(k);
        }
        v2Kalemler.Add(new Kayit
        {
            ["faz"] = "A", ["malzeme_id"] = gliserin, ["miktar_turu"] = "yuzde", ["yuzde"] = 2.0m,
            ["ekleme_talimati"] = "SLES öncesi suya",
        });
        // One save freezes v2, writes its edited rows and links the change-control record. The
        // approver is then written through Guncelle, as for the other frozen formulas.
        app.Kaydet("formul", new Kayit
        {
            ["durum"] = "dondurulmus",
            ["degisiklik_kaydi_id"] = degisiklik,
            ["degisiklik_aciklamasi"] = "Gliserin %2 eklendi, parfüm %1,0. Değişiklik kontrol kaydına bağlı.",
            ["hazirlayan"] = uArge,
        }, fN2v2, v2Kalemler, S);
        Guncelle(app, "formul", new Kayit { ["onaylayan"] = uTek }, fN2v2);

        // ------------------------------------------------------------------- şikâyetler
        Sikayet(new Kayit
        {
            ["kayit_turu"] = "kalite_sikayeti", ["bildiren_turu"] = "distributor", ["ogrenme_tarihi"] = Ed(-25),
            ["cari_id"] = ege, ["urun_id"] = u1, ["lot_id"] = dEge.Lot,
            ["aciklama"] = "Bazı şişelerde kapak tam oturmuyor; taşıma sırasında 14 adette sızıntı.",
            ["ciddiyet"] = "orta", ["sahit_incelendi"] = 1,
            ["inceleme_sonucu"] = "Şahit numunelerde tork alt sınıra yakın; sapma kaydıyla ilişkili.",
            ["capa_id"] = capa, ["durum"] = "capa",
        });
        // Consumer-reported adverse effect on the shampoo's finished lot, with consumer contact
        // fields and the privacy-notice flag.
        Sikayet(new Kayit
        {
            ["kayit_turu"] = "istenmeyen_etki", ["bildiren_turu"] = "tuketici", ["ogrenme_tarihi"] = Ed(-9),
            ["urun_id"] = u3, ["lot_id"] = dNehirSamp.Lot, ["cari_id"] = nehir,
            ["aciklama"] = "Kullanımdan sonra saç derisinde hafif kaşıntı ve kızarıklık; 2 gün içinde geçmiş.",
            ["tuketici_ad"] = "A. K.", ["tuketici_telefon"] = Veri.Demo.Telefon(), ["kvkk_aydinlatma"] = 1,
            ["ciddiyet"] = "dusuk", ["durum"] = "inceleniyor",
        });
        // The serious case stays open with its investigation result recorded.
        Sikayet(new Kayit
        {
            ["kayit_turu"] = "ciddi_istenmeyen_etki", ["bildiren_turu"] = "musteri", ["ogrenme_tarihi"] = Ed(-16),
            ["cari_id"] = aura, ["urun_id"] = u2, ["lot_id"] = dAura.Lot,
            ["aciklama"] = "Tüketicide yüzde yaygın kızarıklık ve ödem; acil servise başvurmuş, antihistaminik tedavi almış.",
            ["tuketici_ad"] = "S. T.", ["kvkk_aydinlatma"] = 1, ["ciddiyet"] = "ciddi", ["sahit_incelendi"] = 1,
            ["inceleme_sonucu"] = "Şahit numune mikrobiyoloji ve pH uygun; güvenlilik değerlendiricisine bilgi verildi.",
            ["durum"] = "acik",
        });
        // Closed complaint whose recorded root cause and reply point to the v2 formula change made
        // above.
        Sikayet(new Kayit
        {
            ["kayit_turu"] = "kalite_sikayeti", ["bildiren_turu"] = "musteri", ["ogrenme_tarihi"] = Ed(-60),
            ["cari_id"] = nehir, ["urun_id"] = u5, ["lot_id"] = dNehirDus.Lot,
            ["aciklama"] = "Parfüm kokusu önceki partiye göre zayıf algılanıyor.",
            ["ciddiyet"] = "dusuk", ["sahit_incelendi"] = 1,
            ["inceleme_sonucu"] = "Parfüm dozajı formüle uygun (%0,8); algı farkı parfüm lot değişiminden.",
            ["kok_neden"] = "Parfüm tedarikçisinin yeni lotunda üst notalar zayıf; formül revizyonu talep edildi.",
            ["musteriye_yanit"] = "v2 formülde parfüm %1,0 olarak revize edilecek.",
            ["durum"] = "kapandi", ["kapanis_tarihi"] = Ed(-40),
        });
    }

    /// <summary>
    /// Result of Uretim: the production order id and the bulk lot id, which is 0 for planned or
    /// weighing batches.
    /// </summary>
    private sealed record Parti(long Emir, long Bulk);

    /// <summary>
    /// Result of Dol: the filling order id and the finished lot id, which is 0 for a planned
    /// filling.
    /// </summary>
    private sealed record Dolum(long Emir, long Lot);
}
