/*
 * Static helpers for a production system. They cover name lookups, rounding, text normalisation
 * and GTIN-13 check digits, plus row reads and writes that fill audit stamps. On top of these sit
 * lot tracing, recall blocking, material requirements planning and reconciliation of
 * customer-supplied stock. Forward tracing (IzIleri) runs staged passes from production orders to
 * bulk lots, fill orders, finished lots and shipments, and GeriCagirmaBlokla blocks the lots that
 * a forward trace returns. Mrp gathers open order quantities per product, nets them against
 * finished and bulk stock, and breaks the rest down through formulas and packaging into dated
 * material needs.
 */
using System.Data;
using System.Text;
using CY.Veri;

namespace Formuliz;

/// <summary>Sabit veriler ve ortak yardımcılar</summary>
public static partial class Fz
{
    /// <summary>
    /// Returns tur itself when the matching entry's name is null.
    /// </summary>
    public static string UbdBelgeAdi(string tur) => UbdBelgeleri.FirstOrDefault(x => x.tur == tur).ad ?? tur;

    public static string KosulAdi(string? k)
    {
        // A null key gives an empty string, and a key missing from KosulAdlari is returned
        // unchanged.
        if (k is null) return string.Empty;
        return KosulAdlari.TryGetValue(k, out var ad) ? ad : k;
    }

    /// <summary>
    /// Midpoint values round away from zero: 2.345 at 2 places gives 2.35 and -2.345 gives -2.35,
    /// where banker's rounding would give 2.34 and -2.34.
    /// </summary>
    public static decimal Yuvarla(decimal x, int basamak) => Math.Round(x, basamak, MidpointRounding.AwayFromZero);

    /// <summary>
    /// Null is treated as empty. Whatever NormDeseni matches is removed before upper-casing, so the
    /// result can be an empty string.
    /// </summary>
    public static string Norm(string? inci) => NormDeseni.Replace(inci ?? "", "").ToUpperInvariant();

    /// <summary>
    /// Expects at least 12 characters and treats each as a digit without checking them. Callers
    /// such as GtinGecerli do that check first.
    /// </summary>
    public static int GtinKontrolHanesi(string ilk12)
    {
        int toplam = 0;
        // Weights alternate 1,3 from the first digit. For 400638133393 the weighted sum is 89.
        for (int i = 0; i < 12; i++) toplam += (ilk12[i] - '0') * (i % 2 == 0 ? 1 : 3);
        // The outer % 10 turns a sum that is a multiple of 10 into check digit 0 instead of 10. A
        // sum of 89 gives (10 - 9) % 10 = 1.
        return (10 - toplam % 10) % 10;
    }

    public static bool GtinGecerli(string g)
        => g.Length == 13 && g.All(char.IsAsciiDigit) && GtinKontrolHanesi(g[..12]) == g[12] - '0';

    /// <summary>
    /// For example, 400638133393 becomes 4006381333931.
    /// </summary>
    public static string GtinTamamla(string ilk12) => ilk12 + GtinKontrolHanesi(ilk12).ToString(Inv);

    /// <summary>
    /// An empty id returns null without a query. The table name goes through Q and the id is passed
    /// as an integer parameter.
    /// </summary>
    public static CY.Veri.Kayit? Satir(CY.Veri.Uygulama app, string tablo, object? id)
        => CY.Veri.Cevir.Bos(id) ? null : app.Db.Satir($"SELECT * FROM {app.Db.Q(tablo)} WHERE `id` = ?", CY.Veri.Cevir.Tam(id));

    /// <summary>Tarihe <paramref name="ay"/> ay ekler.</summary>
    public static string AyEkle(object? tarih, int ay) => CY.Veri.Tr.TarihEkle(Gun(tarih), ay, "month");

    /// <summary>Tarih-saat alanını "YYYY-MM-DD" biçimine indirger.</summary>
    public static string Gun(object? s)
    {
        // Strings shorter than 10 characters are returned whole, so a value that is already a date
        // stays as it is.
        var t = CY.Veri.Cevir.Metin(s);
        return t.Length < 10 ? t : t[..10];
    }

    /// <summary>
    /// Null gives an empty string, and any other value is converted and trimmed.
    /// </summary>
    public static string Metin(object? d) => d is null ? "" : Cevir.Metin(d).Trim();

    /// <summary>
    /// A null record and a null field both give varsayilan.
    /// </summary>
    public static string Ms(Kayit? k, string alan, string varsayilan = "") => k?.MetinVeyaNull(alan) ?? varsayilan;

    // ------------------------------------------------------------------ Hesap yardımcıları

    /// <summary>İki durumdan daha kötü olanı <paramref name="mevcut"/> içine yazar.</summary>
    public static void DurumKotu(ref string mevcut, string yeni)
    {
        // Statuses not found in DurumSirasi rank 0, so an unknown new status never replaces a
        // known one.
        var yeniSira = DurumSirasi.TryGetValue(yeni, out var a) ? a : 0;
        var mevcutSira = DurumSirasi.TryGetValue(mevcut, out var b) ? b : 0;
        // Only a strictly higher rank replaces, so on a tie the current status stays.
        if (yeniSira > mevcutSira) mevcut = yeni;
    }

    public static long KalemEkle(CY.Veri.Uygulama app, string tablo, Kayit veri)
    {
        veri = veri.Kopya();
        var simdi = Tr.Simdi();
        // Each stamp is filled only when the caller did not set it. A caller can therefore pass
        // its own creation time or creator.
        if (!veri.ContainsKey("olusturma")) veri["olusturma"] = simdi;
        if (!veri.ContainsKey("guncelleme")) veri["guncelleme"] = simdi;
        // With no signed-in user, Uid yields null, so olusturan_id is stored as null.
        if (!veri.ContainsKey("olusturan_id")) veri["olusturan_id"] = Uid(app);
        return app.Db.Ekle(tablo, veri);
    }

    public static void Guncelle(CY.Veri.Uygulama app, string tablo, Kayit veri, long id)
    {
        veri = veri.Kopya();
        // Only guncelleme is stamped here. The creation fields stay as they are on update.
        if (!veri.ContainsKey("guncelleme")) veri["guncelleme"] = Tr.Simdi();
        app.Db.Guncelle(tablo, veri, id);
    }

    /// <summary>Kalem kümesinin belirli alanlardaki değerlerinden bir imza dizesi üretir; sayısal değerler 4 basamağa yuvarlanır.</summary>
    public static string KalemImza(IEnumerable<CY.Veri.Kayit> satirlar, IReadOnlyList<string> alanlar)
    {
        // The signature follows row order and then field order, so the same rows in another order
        // give a different string.
        var imza = new StringBuilder();
        foreach (var s in satirlar)
        {
            imza.Append('[');
            foreach (var a in alanlar)
            {
                var v = s[a];
                // Numbers are cut to 4 places with trailing zeros dropped: 1.23456 gives "1.2346"
                // and 2.50 gives "2.5". Two rows could give, for example, "[2.5|abc|][1|x|]".
                imza.Append(CY.Veri.Cevir.SayisalMi(v) ? Yuvarla(CY.Veri.Cevir.Ondalik(v), 4).ToString("0.####", Inv) : CY.Veri.Cevir.Metin(v)).Append('|');
            }
            imza.Append(']');
        }
        return imza.ToString();
    }

    public static decimal Kur(CY.Veri.Uygulama app, string doviz)
        => doviz switch
        {
            "usd" => app.SektorAyarOndalik("kur_usd", 1),
            "eur" => app.SektorAyarOndalik("kur_eur", 1),
            _ => 1m
        };

    public static decimal MalzemeTl(CY.Veri.Uygulama app, Kayit m)
        => Yuvarla(m.Ondalik("birim_fiyat") * Kur(app, Ms(m, "doviz", "try")), 4);

    public static string SecimAdi(CY.Veri.Uygulama app, string v, string alan, object? deger) => app.Goster(v, alan, deger);

    /// <summary>Oturum yoksa ya da kullanıcı yöneticiyse veya rolü verilenlerden biriyse yetkilidir.</summary>
    public static bool Yetkili(CY.Veri.Uygulama app, params string[] roller)
        => app.Kimlik.Kullanici is null || app.Kimlik.Yonetici || roller.Contains(app.Kimlik.Rol);

    /// <summary>
    /// Admins and calls with no session also pass, through Yetkili.
    /// </summary>
    public static bool MaliyetGorur(CY.Veri.Uygulama app) => Yetkili(app, "teknik_sorumlu", "arge", "satis");

    public static long? Uid(CY.Veri.Uygulama app) => app.Kimlik.Kullanici is null ? null : app.Kimlik.KullaniciId;

    /// <summary>
    /// Builds the placeholders for a SQL IN list: 3 gives "?,?,?". Zero or a negative count still
    /// gives one "?", so the list is never empty.
    /// </summary>
    public static string In(int adet) => string.Join(",", Enumerable.Repeat("?", Math.Max(1, adet)));

    // ------------------------------------------------------------------ İzlenebilirlik

    private static void Ekle(List<long> liste, long id)
    {
        // A linear duplicate check that keeps the order of first insertion.
        if (!liste.Contains(id)) liste.Add(id);
    }

    public static IleriIz? IzIleri(CY.Veri.Uygulama app, long lotId)
    {
        var k = Satir(app, "lot", lotId);
        if (k is null) return null;
        var iz = new IleriIz { Lot = k };

        var tur = k.Metin("lot_turu");
        // For a raw-material or packaging lot, the trace starts from the production orders that
        // weighed more than 0 kg of it and the fill orders that consumed it.
        if (tur is "hammadde" or "ambalaj")
        {
            foreach (var e in app.Db.KolonTam("SELECT DISTINCT `uretim_emri_id` FROM `uretim_tartim` WHERE `lot_id` = ? AND `tartilan_kg` > 0", lotId)) Ekle(iz.Emirler, e);
            foreach (var d in app.Db.KolonTam("SELECT DISTINCT `dolum_emri_id` FROM `dolum_sarf` WHERE `lot_id` = ?", lotId)) Ekle(iz.Dolumlar, d);
        }
        else if (tur == "bulk")
        {
            Ekle(iz.Bulklar, lotId);
            if (!k.Bos("uretim_emri_id")) Ekle(iz.Emirler, k.Tam("uretim_emri_id"));
        }
        else
        {
            // Any lot type other than raw material, packaging or bulk is taken as a finished lot
            // and starts the trace at the end of the chain.
            Ekle(iz.Mamuller, lotId);
        }

        // The stages run in a fixed order: orders to bulk lots, bulk lots to fill orders, fill
        // orders to finished lots. Each stage reads the list the stage before it filled, so
        // changing this order would drop links.
        foreach (var e in iz.Emirler.ToList())
        {
            var emir = Satir(app, "uretim_emri", e);
            if (emir is not null && !emir.Bos("bulk_lot_id")) Ekle(iz.Bulklar, emir.Tam("bulk_lot_id"));
        }
        foreach (var b in iz.Bulklar.ToList())
        {
            foreach (var d in app.Db.KolonTam("SELECT `id` FROM `dolum_emri` WHERE `bulk_lot_id` = ?", b))
                Ekle(iz.Dolumlar, d);
        }
        foreach (var d in iz.Dolumlar.ToList())
        {
            var dolum = Satir(app, "dolum_emri", d);
            if (dolum is not null && !dolum.Bos("mamul_lot_id")) Ekle(iz.Mamuller, dolum.Tam("mamul_lot_id"));
        }

        if (iz.Mamuller.Count > 0)
        {
            var mamulIdler = iz.Mamuller.Cast<object?>().ToList();
            // Only shipments with status sevk_edildi count, in ship-date order.
            iz.Sevkler = app.Db.Satirlar(
                "SELECT sk.*, s.`no` AS sevk_no, s.`cari_id`, s.`sevk_tarihi` FROM `sevkiyat_kalem` sk " +
                "JOIN `sevkiyat` s ON s.`id` = sk.`sevkiyat_id` WHERE sk.`lot_id` IN (" + In(mamulIdler.Count) + ") AND s.`durum` = 'sevk_edildi' ORDER BY s.`sevk_tarihi`", mamulIdler);
            foreach (var s in iz.Sevkler)
            {
                iz.Piyasadaki += s.Tam("adet");
                var c = s.Tam("cari_id");
                // Units are merged per customer: shipments of 100 and 50 to the same cari become
                // one entry of 150.
                var i = iz.Musteriler.FindIndex(x => x.CariId == c);
                if (i < 0) iz.Musteriler.Add((c, s.Tam("adet")));
                else iz.Musteriler[i] = (c, iz.Musteriler[i].Adet + s.Tam("adet"));
            }

            // COALESCE makes Stokta 0 when none of these lots has any stock left.
            iz.Stokta = app.Db.DegerOndalik("SELECT COALESCE(SUM(`kalan_miktar`),0) FROM `lot` WHERE `id` IN (" + In(mamulIdler.Count) + ")", mamulIdler);
        }

        return iz;
    }

    public static GeriIz? IzGeri(CY.Veri.Uygulama app, long lotId)
    {
        var k = Satir(app, "lot", lotId);
        if (k is null) return null;

        Kayit? e = null, u = null;
        if (k.Metin("lot_turu") == "mamul")
        {
            // Uses the lot's own dolum_emri_id if it has one, else looks up the fill order whose
            // mamul_lot_id points to this lot.
            var dolumId = !k.Bos("dolum_emri_id") ? k.Tam("dolum_emri_id") : app.Db.DegerTam("SELECT `id` FROM `dolum_emri` WHERE `mamul_lot_id` = ?", lotId);
            e = Satir(app, "dolum_emri", dolumId);
            u = e is not null ? Satir(app, "uretim_emri", e["uretim_emri_id"]) : null;
        }
        else if (k.Metin("lot_turu") == "bulk")
        {
            // For lot types other than mamul and bulk, both e and u stay null, so Girdiler comes
            // back empty.
            u = Satir(app, "uretim_emri", k["uretim_emri_id"]);
        }

        var girdiler = new List<IzGirdisi>();
        if (u is not null)
        {
            // Weighed inputs are in kg and carry who weighed and who checked. They are sorted by
            // sira, then id.
            foreach (var t in app.Db.Satirlar("SELECT * FROM `uretim_tartim` WHERE `uretim_emri_id` = ? AND `lot_id` IS NOT NULL ORDER BY `sira`, `id`", u.Id))
                girdiler.Add(new("tartim", t.Tam("lot_id"), t.Ondalik("tartilan_kg"), "kg", t.TamVeyaNull("tartan"), t.TamVeyaNull("kontrol_eden")));
        }
        if (e is not null)
        {
            // Filling consumptions are in units and carry no people.
            foreach (var s in app.Db.Satirlar("SELECT * FROM `dolum_sarf` WHERE `dolum_emri_id` = ? AND `lot_id` IS NOT NULL", e.Id))
                girdiler.Add(new("sarf", s.Tam("lot_id"), s.Ondalik("kullanilan_adet"), "adet", null, null));
        }
        var bulkKayit = u is not null && !u.Bos("bulk_lot_id") ? Satir(app, "lot", u["bulk_lot_id"]) : null;

        return new GeriIz
        {
            Lot = k, Dolum = e, Emir = u, Bulk = bulkKayit, Girdiler = girdiler
        };
    }

    /// <summary>İzdeki mamul ve bulk lotlarını ve izin başladığı lotu, onaylı ya da karantinadaysa bloke eder; bloke edilen lot sayısını döner.</summary>
    public static int GeriCagirmaBlokla(CY.Veri.Uygulama app, IleriIz iz, string neden)
    {
        // Distinct keeps a lot that appears in several lists, or that is also the start lot, from
        // being handled twice.
        var ids = iz.Mamuller.Concat(iz.Bulklar).Append(iz.Lot.Id).Distinct().ToList();
        var sayi = 0;
        foreach (var id in ids)
        {
            var lot = Satir(app, "lot", id);
            // Lots in any other status are skipped, so lots already blocked are neither counted
            // nor logged again.
            if (lot is null || lot.Metin("durum") is not ("onayli" or "karantina")) continue;
            Guncelle(app, "lot", new() { ["durum"] = "bloke", ["durum_nedeni"] = neden }, id);
            app.KayitEkle("guncelle", "lot", id, $"{lot.Metin("lot_no")} bloke: {neden}");
            sayi++;
        }
        return sayi;
    }

    // ------------------------------------------------------------------- Malzeme ihtiyaç planlaması

    public static MrpSonucu Mrp(CY.Veri.Uygulama app)
    {
        var talepler = new Dictionary<long, Talep>();
        var urunSirasi = new List<long>();
        // Orders come in ascending due date, so the first order seen for a product sets its first
        // due date.
        foreach (var s in app.Listele("siparis", new() { ["durum"] = new string[] { "onaylandi", "uretimde", "kismi_sevk" } }, "termin_tarihi ASC"))
        foreach (var k in app.Kalemler("siparis", s.Id))
        {
            // Only the unshipped part counts, and fully shipped lines are skipped.
            var adet = k.Tam("adet") - k.Tam("sevk_edilen");
            if (adet <= 0) continue;
            var urunId = k.Tam("urun_id");
            if (!talepler.TryGetValue(urunId, out var t)) { talepler[urunId] = t = new Talep { Termin = s.MetinVeyaNull("termin_tarihi") ?? Tr.Bugun() }; urunSirasi.Add(urunId); }
            t.Adet += adet;
            if (!t.Cariler.Contains(s.Tam("cari_id"))) t.Cariler.Add(s.Tam("cari_id"));
            // The comparison is an ordinal string compare, which orders dates stored as
            // "YYYY-MM-DD" correctly. It keeps the earliest due date per product.
            if (!s.Bos("termin_tarihi") && string.CompareOrdinal(s.Metin("termin_tarihi"), t.Termin) < 0) t.Termin = s.Metin("termin_tarihi");
        }

        var urunler = new List<MrpUrun>();
        var ihtiyac = new Dictionary<long, Ihtiyac>();
        var ihtiyacSirasi = new List<long>();
        // Creates a need on first use and records its order, which fixes the order of the material
        // list before sorting.
        Ihtiyac IhtiyacAl(long mid, string termin)
        {
            if (!ihtiyac.TryGetValue(mid, out var i)) { ihtiyac[mid] = i = new Ihtiyac { Termin = termin }; ihtiyacSirasi.Add(mid); }
            return i;
        }
        var notlar = new List<string>();
        var brFire = app.SektorAyarOndalik("bulk_kayip_yuzde", 2);
        var dolFire = app.SektorAyarOndalik("dolum_kayip_yuzde", 1.5m);

        foreach (var urunId in urunSirasi)
        {
            var t = talepler[urunId];
            var urun = Satir(app, "urun", urunId); if (urun is null) continue;

            var mamulStok = app.Db.DegerOndalik("SELECT COALESCE(SUM(`kalan_miktar`),0) FROM `lot` WHERE `urun_id` = ? AND `lot_turu` = 'mamul' AND `durum` IN ('onayli','karantina')", urunId);
            // Stock is truncated to whole units. For a demand of 1000 with 0 stock, 1000 units are
            // to be made.
            var uretilecek = Math.Max(0L, t.Adet - (long)decimal.Truncate(mamulStok));
            // At 50 g per unit and 1.5% filling loss, 1000 units need 50 × 1.015 = 50.75 kg of
            // bulk.
            var mamulKg = uretilecek * urun.Ondalik("hedef_dolum_g") / 1000 * (1 + dolFire / 100);
            var bulkStok = app.Db.DegerOndalik("SELECT COALESCE(SUM(`kalan_miktar`),0) FROM `lot` WHERE `urun_id` = ? AND `lot_turu` = 'bulk' AND `durum` IN ('onayli','karantina')", urunId);
            // With 20 kg of bulk in stock, 30.75 kg is left to produce. The result never goes
            // below 0.
            var bulkUret = Math.Max(0, mamulKg - bulkStok);
            urunler.Add(new(urun, t.Adet, mamulStok, uretilecek, mamulKg, bulkStok, bulkUret, t.Termin!));

            if (urun.Bos("aktif_formul_id")) notlar.Add($"{urun.Metin("ad")}: dondurulmuş formül yok, hammadde ihtiyacı hesaplanamadı.");
            else if (bulkUret > 0)
                foreach (var s in FormulSatirlari(app, urun.Tam("aktif_formul_id")))
                {
                    var i = IhtiyacAl(s.Tam("malzeme_id"), t.Termin!);
                    // A formula line of 10% at a 2% bulk loss adds 30.75 × 1.02 × 0.10 = 3.1365 to
                    // that material.
                    i.Brut += bulkUret * (1 + brFire / 100) * s.Ondalik("yuzde") / 100;
                    i.Termin = EnErken(i.Termin!, t.Termin!);
                }
            static string EnErken(string a, string b) => string.CompareOrdinal(a, b) > 0 ? b : a;

            // Packaging is needed only when finished units are to be made, even when bulk is
            // short.
            if (uretilecek <= 0) continue;
            foreach (var s in app.Db.Satirlar("SELECT * FROM `urun_ambalaj` WHERE `urun_id` = ?", urunId))
            {
                var f = IhtiyacAl(s.Tam("malzeme_id"), t.Termin!);
                // 1000 units at 1 per unit with 2% loss add 1020.
                f.Brut += uretilecek * s.Ondalik("adet_birim") * (1 + s.Ondalik("fire_yuzde") / 100);
                f.Termin = EnErken(f.Termin!, t.Termin!);
                // Packaging the customer supplies marks the need as customer-supplied and gathers
                // the ordering customers whose stock may cover it.
                if (s.Tam("musteri_saglar") != 1) continue;
                f.Emanet = true;
                foreach (var c in t.Cariler) if (!f.Cariler.Contains(c)) f.Cariler.Add(c);
            }
        }

        var malzemeler = new List<MrpMalzeme>();
        foreach (var mid in ihtiyacSirasi)
        {
            var i = ihtiyac[mid];
            var m = Satir(app, "malzeme", mid); if (m is null) continue;
            decimal mevcut = 0;
            // A lot counts when it has no expiry or does not expire before the need date. A
            // customer-owned lot counts only if its owner is one of the customers for this need.
            foreach (var x in app.Db.Satirlar("SELECT * FROM `lot` WHERE `malzeme_id` = ? AND `durum` IN ('onayli','karantina') AND `kalan_miktar` > 0", mid))
                if ((x.Bos("gecerlilik_tarihi") || string.CompareOrdinal(x.Metin("gecerlilik_tarihi"), i.Termin) >= 0)
                    && (x.Metin("sahip") != "musteri_emaneti" || i.Cariler.Contains(x.Tam("sahip_cari_id")))) mevcut += x.Ondalik("kalan_miktar");
            var net = i.Brut - mevcut;
            var min = m.Ondalik("min_stok");
            // The min-stock flag is raised when what is left after the need would fall below
            // min_stok. The order-by date is the need date minus the lead time plus 3 days, so a
            // 10-day lead time gives 13 days earlier.
            malzemeler.Add(new(m, i.Brut, mevcut, Math.Max(0, net), min > 0 && mevcut - i.Brut < min, i.Emanet, [.. i.Cariler], CY.Veri.Tr.TarihEkle(i.Termin!, -((int)m.Tam("tedarik_suresi_gun") + 3), "day")));
        }

        // Materials with a shortage come first, then the rest by name in ordinal order.
        malzemeler = malzemeler.OrderByDescending(x => x.Net > 0).ThenBy(x => x.Malzeme.Metin("ad"), StringComparer.Ordinal).ToList();
        return new MrpSonucu(urunler, malzemeler, notlar);
    }

    // ------------------------------------------------------------------- Müşteri emanet mutabakatı

    public static List<EmanetSatiri> EmanetMutabakat(CY.Veri.Uygulama app)
    {
        // Movement totals are taken per customer, material and movement type, across
        // customer-owned lots only.
        var satirlar = app.Db.Satirlar("SELECT l.`sahip_cari_id`, l.`malzeme_id`, h.`tur`, SUM(h.`miktar`) AS toplam FROM `lot_hareket` h " +
            "JOIN `lot` l ON l.`id` = h.`lot_id` WHERE l.`sahip` = 'musteri_emaneti' GROUP BY l.`sahip_cari_id`, l.`malzeme_id`, h.`tur`");

        var liste = new List<EmanetSatiri>();
        foreach (var d in satirlar)
        {
            var cariId = d.Tam("sahip_cari_id"); var malzemeId = d.Tam("malzeme_id");
            // Grouped rows are merged into one entry per customer-material pair.
            var r = liste.FirstOrDefault(e => e.CariId == cariId && e.MalzemeId == malzemeId);
            if (r is null) liste.Add(r = new() { CariId = cariId, MalzemeId = malzemeId });
            var toplam = d.Ondalik("toplam");
            switch (d.Metin("tur"))
            {
                case "giris": r.Giris += toplam; break;
                case "tartim_tuketim":
                // These types are negated, so a movement sum of -40 is counted as 40 consumed.
                case "dolum_tuketim": r.Tuketim += -toplam; break;
                case "fire":
                case "imha": r.Fire += -toplam; break;
                case "iade_musteriye": r.Iade += -toplam; break;
                // Types not listed are added as they are, with their sign.
                default: r.Diger += toplam; break;
            }
        }
        foreach (var r in liste)
        {
            var cari = Satir(app, "cari", r.CariId);
            r.Kalan = r.Giris - r.Tuketim - r.Fire - r.Iade + r.Diger;
            // Consumption of 90 and waste of 10 give 10 / 100 × 100 = 10.00. With no consumption
            // or waste the rate is 0.
            r.FireOrani = r.Tuketim + r.Fire > 0 ? Yuvarla(r.Fire / (r.Tuketim + r.Fire) * 100, 2) : 0;
            // A missing customer record allows 0%, so any waste counts as over the limit.
            r.Izinli = cari?.Ondalik("izinli_fire_yuzde") ?? 0;
            r.Asim = r.FireOrani > r.Izinli;
        }
        return liste;
    }
}
