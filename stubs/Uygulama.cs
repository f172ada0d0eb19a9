// Stand-in for the absent CY framework (the application object, CY.Veri.Uygulama), written from its callers in src/.
using System.Globalization;
using System.Security.Cryptography;

namespace CY.Veri;

/// <summary>The application: database, schema, session, behaviours and the save pipeline.</summary>
public class Uygulama {
    // The framework's own tables: users, settings and the audit trail.
    private const string CerceveSemasi = @"
CREATE TABLE IF NOT EXISTS kullanici (id INTEGER PRIMARY KEY AUTOINCREMENT, ad TEXT, eposta TEXT UNIQUE, sifre TEXT, rol TEXT, yonetici INTEGER DEFAULT 0, aktif INTEGER DEFAULT 1);
CREATE TABLE IF NOT EXISTS ayar (anahtar TEXT PRIMARY KEY, deger TEXT);
CREATE TABLE IF NOT EXISTS islem_kaydi (id INTEGER PRIMARY KEY AUTOINCREMENT, zaman TEXT, kullanici_id INTEGER, islem TEXT, tablo TEXT, kayit_id INTEGER, aciklama TEXT);";
    private static readonly string[] CerceveTablolari = { "kullanici", "ayar", "islem_kaydi", "secim", "alan_turu", "ayar_tanimi", "sqlite_sequence" };
    private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

    private readonly Dictionary<string, (string Ebeveyn, string Alan)> kalemTablolari = new();
    private readonly Dictionary<(string, string), string> alanTurleri = new();
    private int sessiz;

    public Uygulama(string veritabaniYolu, string sema) {
        Db = new Veritabani(veritabaniYolu);
        if (Db.DegerTam("SELECT COUNT(*) FROM sqlite_master WHERE name = 'secim'") == 0) Db.Betik(sema);
        Db.Betik(CerceveSemasi);
        Tablolar = Db.Satirlar("SELECT name FROM sqlite_master WHERE type = 'table' ORDER BY rowid").Select(k => k.Metin("name")).Where(t => !CerceveTablolari.Contains(t)).ToList();
        foreach (var t in Tablolar)
            foreach (var fk in Db.Satirlar("SELECT `table`, `from` FROM pragma_foreign_key_list(?) WHERE on_delete = 'CASCADE'", t))
                kalemTablolari[t] = (fk.Metin("table"), fk.Metin("from"));
        foreach (var a in Db.Satirlar("SELECT tablo, alan, tur FROM alan_turu")) alanTurleri[(a.Metin("tablo"), a.Metin("alan"))] = a.Metin("tur");
    }

    public Veritabani Db { get; }
    public Kimlik Kimlik { get; } = new();
    public Davranis Davranis { get; } = new();
    public IReadOnlyList<string> Tablolar { get; }
    /// <summary>Shows a notice in the window; null (as in --test) keeps notices silent.</summary>
    public Action<string, string>? BildirimHedefi { get; set; }

    // ------------------------------------------------------------------ schema

    /// <summary>
    /// The table's columns with their types, "TARIH" or "ZAMAN" where the schema's alan_turu declares a date or a date
    /// and time; Hesaplanan marks a generated column, which no form writes.
    /// </summary>
    public IReadOnlyList<(string Ad, string Tur, bool Hesaplanan)> Kolonlar(string tablo)
        => Db.Satirlar("SELECT name, type, hidden FROM pragma_table_xinfo(?)", tablo).Select(k => (k.Metin("name"),
            alanTurleri.GetValueOrDefault((tablo, k.Metin("name"))) is { } t && t is "tarih" or "zaman" ? t.ToUpperInvariant() : k.Metin("type").ToUpperInvariant(),
            k.Tam("hidden") > 0)).ToList();

    /// <summary>The table a link column points at: the one alan_turu declares ("kullanici": the users), else the one an "x_id" names.</summary>
    public string? BagliTablo(string tablo, string alan)
        => alanTurleri.TryGetValue((tablo, alan), out var t) ? (t is "tarih" or "zaman" ? null : t)
            : alan.EndsWith("_id", StringComparison.Ordinal) && Tablolar.Contains(alan[..^3]) ? alan[..^3] : null;

    public string? KalemTablosu(string tablo) => kalemTablolari.FirstOrDefault(x => x.Value.Ebeveyn == tablo).Key;

    public IReadOnlyList<(string Deger, string Ad, string? Renk)> Secenekler(string tablo, string alan)
        => Db.Satirlar("SELECT deger, ad, renk FROM secim WHERE tablo = ? AND alan = ? ORDER BY sira, rowid", tablo, alan)
            .Select(k => (k.Metin("deger"), k.Metin("ad"), k.MetinVeyaNull("renk"))).ToList();

    public string Goster(string tablo, string alan, object? deger)
        => Db.DegerMetin("SELECT ad FROM secim WHERE tablo = ? AND alan = ? AND deger = ?", tablo, alan, Cevir.Metin(deger)) ?? Cevir.Metin(deger);

    /// <summary>The defaults a new record gets: the schema's DEFAULTs, then Davranis.Varsayilan.</summary>
    public Kayit Varsayilanlar(string tablo) {
        var k = new Kayit();
        foreach (var s in Db.Satirlar("SELECT name, dflt_value FROM pragma_table_info(?) WHERE dflt_value IS NOT NULL", tablo)) {
            string d = s.Metin("dflt_value");
            k[s.Metin("name")] = d.StartsWith('\'') ? d[1..^1].Replace("''", "'")
                : long.TryParse(d, Inv, out var l) ? l : decimal.TryParse(d, NumberStyles.Float, Inv, out var m) ? m : null;
        }
        if (Davranis.Varsayilanlar.TryGetValue(tablo, out var l2)) foreach (var v in l2) k[v.Alan] = v.Deger(this);
        return k;
    }

    // ------------------------------------------------------------------ records

    private Kayit? Satir(string tablo, long id) => Db.Satir($"SELECT * FROM {Db.Q(tablo)} WHERE `id` = ?", id);

    public Kayit? Getir(string tablo, long id) {
        var k = Satir(tablo, id);
        return k is null ? null : SanalDoldur(tablo, k);
    }

    private Kayit SanalDoldur(string tablo, Kayit k) {
        if (Davranis.Sanallar.TryGetValue(tablo, out var l)) foreach (var s in l) k[s.Alan] = s.Hesap(k, this);
        return k;
    }

    public List<Kayit> Kalemler(string tablo, long id) {
        var kt = KalemTablosu(tablo);
        if (kt is null) return new List<Kayit>();
        string sira = Db.Kolonlar(kt).Contains("sira") ? "`sira`, `id`" : "`id`";
        return Db.Satirlar($"SELECT * FROM {Db.Q(kt)} WHERE {Db.Q(kalemTablolari[kt].Alan)} = ? ORDER BY {sira}", id);
    }

    private (string Sql, List<object?> Degerler) Nerede(Kosul? kosul) {
        var parcalar = new List<string>();
        var degerler = new List<object?>();
        foreach (var kv in kosul ?? new Kosul()) {
            var p = kv.Key.Split(' ', 2);
            string alan = Db.Q(p[0]), op = p.Length > 1 ? p[1].ToUpperInvariant() : "=";
            object? v = kv.Value is ":kullanici" ? Kimlik.KullaniciId : kv.Value;
            if (v is System.Collections.IEnumerable e && v is not string) {
                var l = e.Cast<object?>().ToList();
                parcalar.Add($"{alan} {(op == "!=" ? "NOT IN" : "IN")} ({string.Join(",", l.Select(_ => "?").DefaultIfEmpty("NULL"))})");
                degerler.AddRange(l);
            } else if (v is null) parcalar.Add($"{alan} IS {(op == "!=" ? "NOT " : "")}NULL");
            else { parcalar.Add($"{alan} {op} ?"); degerler.Add(v); }
        }
        return (parcalar.Count == 0 ? "" : " WHERE " + string.Join(" AND ", parcalar), degerler);
    }

    /// <summary>Rows of a table with the table's ListeKosul applied and its Sanal values filled in.</summary>
    public List<Kayit> Listele(string tablo, Kosul? kosul = null, string? sira = null, int limit = 0) {
        if (Davranis.ListeKosullari.TryGetValue(tablo, out var lk) && lk(this) is { } ek) kosul = (kosul ?? new Kosul()) + ek;
        var (nerede, degerler) = Nerede(kosul);
        string sql = $"SELECT * FROM {Db.Q(tablo)}{nerede} ORDER BY {(string.IsNullOrWhiteSpace(sira) ? "`id` DESC" : sira)}" + (limit > 0 ? " LIMIT " + limit : "");
        return Db.Satirlar(sql, degerler).Select(k => SanalDoldur(tablo, k)).ToList();
    }

    public long Say(string tablo, Kosul? kosul = null) {
        var (nerede, degerler) = Nerede(kosul);
        return Db.DegerTam($"SELECT COUNT(*) FROM {Db.Q(tablo)}{nerede}", degerler);
    }

    /// <summary>
    /// Saves a record: merge over the stored row, defaults on insert, KaydetOnce hooks, write with
    /// stamps and numbers, lines, re-read, KaydetSonra hooks and the audit entry, in one transaction.
    /// </summary>
    public long Kaydet(string tablo, Kayit veri, long? id = null, IEnumerable<Kayit>? kalemler = null, KaydetSecenek? secenek = null) {
        secenek ??= new KaydetSecenek();
        long sonuc = 0;
        if (secenek.Sessiz) sessiz++;
        try {
            Db.Islem(() => {
                var eski = id is > 0 ? Satir(tablo, id.Value) ?? throw new Hata("Kayıt bulunamadı.") : null;
                var k = eski?.Kopya() ?? Varsayilanlar(tablo);
                k.Birlestir(veri);
                k.Remove("id");
                if (eski != null) k["id"] = eski.Id;
                var kl = kalemler?.ToList();
                if (Davranis.KaydetOnceler.TryGetValue(tablo, out var onceler))
                    foreach (var once in onceler) k = once(k, eski, this, kl);
                Dogrula(tablo, k);
                k["guncelleme"] = Tr.Simdi();
                if (eski is null) {
                    k["olusturma"] = Tr.Simdi();
                    k["olusturan_id"] = Olusturan(Kimlik);
                    foreach (var alan in new[] { "no", "kod", "parti_no" })
                        if (Db.Kolonlar(tablo).Contains(alan) && k.Bos(alan)) k[alan] = Numara(tablo, alan);
                    sonuc = Db.Ekle(tablo, k);
                } else {
                    sonuc = eski.Id;
                    Db.Guncelle(tablo, k, sonuc);
                }
                if (kl != null) KalemleriYaz(tablo, sonuc, kl);
                var yeni = Satir(tablo, sonuc)!;
                if (Davranis.KaydetSonralar.TryGetValue(tablo, out var sonralar))
                    foreach (var sonra in sonralar) sonra(yeni, eski, this, kl);
                if (secenek.Denetim) KayitEkle(eski is null ? "ekle" : "guncelle", tablo, sonuc, "");
            });
        } finally {
            if (secenek.Sessiz) sessiz--;
        }
        return sonuc;
    }

    private static long? Olusturan(Kimlik kimlik) => kimlik.Kullanici is null ? null : kimlik.KullaniciId;

    /// <summary>Columns declared NOT NULL without a default must be filled.</summary>
    private void Dogrula(string tablo, Kayit k) {
        var hatalar = new Dictionary<string, string>();
        foreach (var s in Db.Satirlar("SELECT name FROM pragma_table_info(?) WHERE `notnull` = 1 AND dflt_value IS NULL AND pk = 0", tablo))
            if (Cevir.NullVeyaBos(k[s.Metin("name")])) hatalar[s.Metin("name")] = s.Metin("name") + " alanı zorunludur.";
        if (hatalar.Count > 0) throw new DogrulamaHatasi(hatalar);
    }

    /// <summary>Makes the stored lines equal to the given ones.</summary>
    private void KalemleriYaz(string tablo, long id, List<Kayit> kalemler) {
        var kt = KalemTablosu(tablo) ?? throw new Hata(tablo + " tablosunun kalemi yok.");
        string fk = kalemTablolari[kt].Alan;
        var mevcut = Db.KolonTam($"SELECT `id` FROM {Db.Q(kt)} WHERE {Db.Q(fk)} = ?", id);
        var kalan = new HashSet<long>();
        foreach (var kalem in kalemler) {
            var s = kalem.Kopya();
            s[fk] = id;
            s["guncelleme"] = Tr.Simdi();
            if (mevcut.Contains(kalem.Id)) { Db.Guncelle(kt, s, kalem.Id); kalan.Add(kalem.Id); }
            else {
                s["olusturma"] = Tr.Simdi();
                s["olusturan_id"] = Olusturan(Kimlik);
                kalem["id"] = Db.Ekle(kt, s);
            }
        }
        foreach (var m in mevcut.Where(m => !kalan.Contains(m))) Db.SilId(kt, m);
    }

    /// <summary>The next record number of a table: a prefix of its own (a one-word table's first three letters, else the words' initials), the year and a running number.</summary>
    private string Numara(string tablo, string alan) {
        string onek = alan == "parti_no" ? "B-" + Saat.Bugun.ToString("yyyyMM", Inv) + "-"
            : (tablo.Contains('_') ? string.Concat(tablo.Split('_').Select(p => char.ToUpperInvariant(p[0]))) : tablo[..Math.Min(3, tablo.Length)].ToUpperInvariant())
              + (alan == "no" ? "-" + Saat.Bugun.Year + "-" : "-");
        long n = Say(tablo, new Kosul { [alan + " like"] = onek + "%" }) + 1;
        while (Say(tablo, new Kosul { [alan] = onek + n.ToString("000", Inv) }) > 0) n++;
        return onek + n.ToString("000", Inv);
    }

    /// <summary>Deletes a record: SilOnce hooks may refuse with a Hata; SilSonra gets the deleted row.</summary>
    public void Sil(string tablo, long id) {
        Db.Islem(() => {
            var k = Satir(tablo, id) ?? throw new Hata("Kayıt bulunamadı.");
            if (Davranis.SilOnceler.TryGetValue(tablo, out var onceler)) foreach (var once in onceler) once(k, this);
            Db.SilId(tablo, id);
            if (Davranis.SilSonralar.TryGetValue(tablo, out var sonralar)) foreach (var sonra in sonralar) sonra(k, this);
            KayitEkle("sil", tablo, id, GorunumAdi(tablo, id));
        });
    }

    public void KayitEkle(string islem, string tablo, long id, string aciklama)
        => Db.Ekle("islem_kaydi", new Kayit { ["zaman"] = Tr.Simdi(), ["kullanici_id"] = Olusturan(Kimlik), ["islem"] = islem, ["tablo"] = tablo, ["kayit_id"] = id, ["aciklama"] = aciklama });

    /// <summary>Display name of a record: its number or code and its name.</summary>
    public string GorunumAdi(string tablo, long id) {
        if (id == 0) return "";
        var k = Satir(tablo, id);
        if (k is null) return "#" + id;
        var parcalar = new[] { "lot_no", "no", "kod", "parti_no" }.Select(k.MetinVeyaNull).Where(x => x != null).Take(1)
            .Concat(new[] { "unvan", "ad", "baslik" }.Select(k.MetinVeyaNull).Where(x => x != null).Take(1)).ToList();
        return parcalar.Count == 0 ? "#" + id : string.Join(" · ", parcalar);
    }

    // ------------------------------------------------------------------ notices and tests

    public void Bildir(string tur, string mesaj) { if (sessiz == 0) BildirimHedefi?.Invoke(tur, mesaj); }

    /// <summary>Failures of the running self-test.</summary>
    public List<string> Hatalar { get; } = new();
    public void Dogrula(bool kosul, string aciklama) { if (!kosul) Hatalar.Add(aciklama); }

    // ------------------------------------------------------------------ settings

    public object? SektorAyar(string anahtar, object? varsayilan = null)
        => Db.DegerMetin("SELECT deger FROM ayar WHERE anahtar = ?", anahtar) ?? varsayilan;
    public decimal SektorAyarOndalik(string anahtar, decimal varsayilan) => Tr.SayiCoz(SektorAyar(anahtar)?.ToString()) ?? varsayilan;
    public long SektorAyarTam(string anahtar, long varsayilan) => Cevir.SayisalMi(SektorAyar(anahtar)) ? Cevir.Tam(SektorAyar(anahtar)) : varsayilan;
    public bool SektorAyarBool(string anahtar, bool varsayilan)
        => SektorAyar(anahtar) is string s ? s is "1" or "true" or "evet" : varsayilan;
    public string Ayar(string anahtar, string varsayilan) => SektorAyar(anahtar)?.ToString() ?? varsayilan;
    public void AyarYaz(string anahtar, object? deger)
        => Db.Sorgu("INSERT INTO ayar (anahtar, deger) VALUES (?, ?) ON CONFLICT(anahtar) DO UPDATE SET deger = excluded.deger", anahtar, Cevir.Metin(deger));

    // ------------------------------------------------------------------ users

    public long KullaniciOlustur(string ad, string eposta, string sifre, string rol, string? p5, string? p6)
        => Db.Ekle("kullanici", new Kayit { ["ad"] = ad, ["eposta"] = eposta, ["sifre"] = Ozet(sifre, RandomNumberGenerator.GetBytes(16)), ["rol"] = rol, ["yonetici"] = rol == "yonetici" ? 1 : 0 });

    private static string Ozet(string sifre, byte[] tuz)
        => Convert.ToBase64String(tuz) + ":" + Convert.ToBase64String(Rfc2898DeriveBytes.Pbkdf2(sifre, tuz, 100_000, HashAlgorithmName.SHA256, 32));

    /// <summary>Checks a user's password and opens the session for that user.</summary>
    public bool GirisYap(string eposta, string sifre) {
        var k = Db.Satir("SELECT * FROM kullanici WHERE eposta = ? AND aktif = 1", eposta.Trim());
        if (k is null || Ozet(sifre, Convert.FromBase64String(k.Metin("sifre").Split(':')[0])) != k.Metin("sifre")) return false;
        Kimlik.Ac(k);
        return true;
    }

    public string KullaniciAdi(long? id) => id is null ? "" : Db.DegerMetin("SELECT ad FROM kullanici WHERE id = ?", id) ?? "";

    public Dictionary<long, string> Kullanicilar(bool pasiflerDahil)
        => Db.Satirlar("SELECT id, ad FROM kullanici" + (pasiflerDahil ? "" : " WHERE aktif = 1") + " ORDER BY ad").ToDictionary(k => k.Id, k => k.Metin("ad"));
}
