// Stand-in for the absent CY framework (data core, CY.Veri), written from its callers in src/.
using System.Collections;
using System.Globalization;
using System.Text;
using Microsoft.Data.Sqlite;

namespace CY.Veri;

/// <summary>A record keyed by column name; a missing key reads as null.</summary>
public class Kayit : Dictionary<string, object?> {
    public new object? this[string alan] { get => TryGetValue(alan, out var v) ? v : null; set => base[alan] = value; }
    public long Id => Tam("id");
    public string Metin(string alan) => Cevir.Metin(this[alan]);
    public string? MetinVeyaNull(string alan) => Cevir.NullVeyaBos(this[alan]) ? null : Metin(alan);
    public long Tam(string alan) => Cevir.Tam(this[alan]);
    public long? TamVeyaNull(string alan) => Cevir.NullVeyaBos(this[alan]) ? null : Tam(alan);
    public decimal Ondalik(string alan) => Cevir.Ondalik(this[alan]);
    public decimal? OndalikVeyaNull(string alan) => Cevir.NullVeyaBos(this[alan]) ? null : Ondalik(alan);
    public bool Bos(string alan) => Cevir.Bos(this[alan]);
    public Kayit Kopya() { var k = new Kayit(); foreach (var kv in this) k[kv.Key] = kv.Value; return k; }
    public Kayit Birlestir(Kayit diger) { foreach (var kv in diger) this[kv.Key] = kv.Value; return this; }
    public Kayit Sec(params string[] alanlar) { var k = new Kayit(); foreach (var a in alanlar) if (ContainsKey(a)) k[a] = this[a]; return k; }
}

/// <summary>A list filter: "alan" equals, "alan !=", "alan like", an array means IN, ":kullanici" the signed-in user.</summary>
public class Kosul : Dictionary<string, object?> {
    public static Kosul operator +(Kosul a, Kosul b) {
        var k = new Kosul();
        foreach (var kv in a) k[kv.Key] = kv.Value;
        foreach (var kv in b) k[kv.Key] = kv.Value;
        return k;
    }
}

public class KaydetSecenek {
    public bool Sessiz { get; set; }
    public bool Denetim { get; set; } = true;
    public static KaydetSecenek SessizSecenek => new() { Sessiz = true };
}

public class Hata : Exception { public Hata(string mesaj) : base(mesaj) { } }

public class DogrulamaHatasi : Exception {
    public DogrulamaHatasi(IReadOnlyDictionary<string, string> hatalar) : base(string.Join(" ", hatalar.Values)) { Hatalar = hatalar; }
    public IReadOnlyDictionary<string, string> Hatalar { get; }
}

/// <summary>The signed-in user; with no session every check passes.</summary>
public class Kimlik {
    public Kayit? Kullanici { get; private set; }
    public long KullaniciId => Kullanici?.Id ?? 0;
    public bool Yonetici => Kullanici != null && Kullanici.Tam("yonetici") == 1;
    public string Rol => Kullanici?.Metin("rol") ?? "";
    public bool Izin(string tablo, string islem) => Kullanici is null || Yonetici || islem == "oku" || Rol.Length > 0;
    public bool RolIzinli(params string[] roller) => Kullanici is null || Yonetici || roller.Contains(Rol);
    public void Ac(Kayit kullanici) => Kullanici = kullanici;
    public void Kapat() => Kullanici = null;
}

/// <summary>One SQLite connection; "?" placeholders, list arguments spread for IN, nested transactions.</summary>
public class Veritabani {
    private readonly SqliteConnection bag;
    private SqliteTransaction? islem;
    private int derinlik;
    private readonly Dictionary<string, List<string>> kolonlar = new();

    public Veritabani(string yol) {
        bag = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = yol, ForeignKeys = true }.ToString());
        bag.Open();
    }

    public string Q(string ad) => "`" + ad.Replace("`", "``") + "`";

    private SqliteCommand Komut(string sql, IEnumerable<object?> args) {
        var degerler = new List<object?>();
        foreach (var a in args)
            if (a is IEnumerable e && a is not string && a is not byte[]) foreach (var x in e) degerler.Add(x);
            else degerler.Add(a);
        var c = bag.CreateCommand();
        c.Transaction = islem;
        var sb = new StringBuilder();
        char tirnak = '\0';
        int n = 0;
        foreach (var ch in sql) {
            if (tirnak != '\0') { if (ch == tirnak) tirnak = '\0'; }
            else if (ch is '\'' or '"' or '`') tirnak = ch;
            else if (ch == '?') {
                sb.Append("$p").Append(n);
                c.Parameters.AddWithValue("$p" + n, Bagla(n < degerler.Count ? degerler[n] : null));
                n++;
                continue;
            }
            sb.Append(ch);
        }
        c.CommandText = sb.ToString();
        return c;
    }

    private static object Bagla(object? v) => v switch {
        null => DBNull.Value,
        decimal d => (double)d,
        bool b => b ? 1L : 0L,
        DateTime t => t.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture),
        Enum e => e.ToString(),
        _ => v
    };

    private List<Kayit> Oku(string sql, IEnumerable<object?> args) {
        using var c = Komut(sql, args);
        using var r = c.ExecuteReader();
        var liste = new List<Kayit>();
        while (r.Read()) {
            var k = new Kayit();
            for (int i = 0; i < r.FieldCount; i++) k[r.GetName(i)] = r.IsDBNull(i) ? null : r.GetValue(i);
            liste.Add(k);
        }
        return liste;
    }

    private object? Deger(string sql, IEnumerable<object?> args) {
        using var c = Komut(sql, args);
        var v = c.ExecuteScalar();
        return v is DBNull ? null : v;
    }

    public Kayit? Satir(string sql, params object?[] args) => Oku(sql, args).FirstOrDefault();
    public List<Kayit> Satirlar(string sql, params object?[] args) => Oku(sql, args);
    public List<Kayit> Satirlar(string sql, IEnumerable<object?> args) => Oku(sql, args);
    public List<long> KolonTam(string sql, params object?[] args) => Oku(sql, args).Select(k => Cevir.Tam(k.Values.FirstOrDefault())).ToList();
    public long DegerTam(string sql, params object?[] args) => Cevir.Tam(Deger(sql, args));
    public decimal DegerOndalik(string sql, params object?[] args) => Cevir.Ondalik(Deger(sql, args));
    public decimal DegerOndalik(string sql, IEnumerable<object?> args) => Cevir.Ondalik(Deger(sql, args));
    public string? DegerMetin(string sql, params object?[] args) { var v = Deger(sql, args); return v is null ? null : Cevir.Metin(v); }

    public int Sorgu(string sql, params object?[] args) { using var c = Komut(sql, args); return c.ExecuteNonQuery(); }

    /// <summary>The table's columns, read once from SQLite.</summary>
    public List<string> Kolonlar(string tablo) {
        if (!kolonlar.TryGetValue(tablo, out var l))
            kolonlar[tablo] = l = Satirlar("SELECT name FROM pragma_table_info(?)", tablo).Select(k => k.Metin("name")).ToList();
        return l;
    }

    /// <summary>Raw INSERT of the columns the table has; no hooks. Returns the new id.</summary>
    public long Ekle(string tablo, Kayit veri) {
        var alanlar = veri.Keys.Where(a => a != "id" && Kolonlar(tablo).Contains(a)).ToList();
        Sorgu(alanlar.Count == 0 ? $"INSERT INTO {Q(tablo)} DEFAULT VALUES"
            : $"INSERT INTO {Q(tablo)} ({string.Join(",", alanlar.Select(Q))}) VALUES ({string.Join(",", alanlar.Select(_ => "?"))})",
            alanlar.Select(a => veri[a]).ToArray());
        return DegerTam("SELECT last_insert_rowid()");
    }

    /// <summary>Raw UPDATE of the given columns only; no hooks.</summary>
    public void Guncelle(string tablo, Kayit veri, long id) {
        var alanlar = veri.Keys.Where(a => a != "id" && Kolonlar(tablo).Contains(a)).ToList();
        if (alanlar.Count == 0) return;
        Sorgu($"UPDATE {Q(tablo)} SET {string.Join(",", alanlar.Select(a => Q(a) + " = ?"))} WHERE `id` = ?",
            alanlar.Select(a => veri[a]).Append(id).ToArray());
    }

    public void SilId(string tablo, long id) => Sorgu($"DELETE FROM {Q(tablo)} WHERE `id` = ?", id);

    /// <summary>A transaction; an inner call joins the outer one as a savepoint.</summary>
    public void Islem(Action islem) {
        string nokta = "n" + derinlik;
        if (derinlik == 0) this.islem = bag.BeginTransaction(); else Sorgu("SAVEPOINT " + nokta);
        derinlik++;
        try {
            islem();
            derinlik--;
            if (derinlik == 0) { this.islem!.Commit(); this.islem = null; } else Sorgu("RELEASE " + nokta);
        } catch {
            derinlik--;
            if (derinlik == 0) { this.islem!.Rollback(); this.islem = null; } else { Sorgu("ROLLBACK TO " + nokta); Sorgu("RELEASE " + nokta); }
            throw;
        }
    }

    /// <summary>Runs a script of several statements (the schema).</summary>
    public void Betik(string sql) { using var c = bag.CreateCommand(); c.CommandText = sql; c.ExecuteNonQuery(); }
}

/// <summary>The behaviour registry that the sector fills.</summary>
public class Davranis {
    public readonly Dictionary<string, List<(string Alan, Func<Kayit, Uygulama, object?> Hesap)>> Sanallar = new();
    public readonly Dictionary<string, List<(string Alan, Func<Uygulama, object?> Deger)>> Varsayilanlar = new();
    public readonly Dictionary<string, List<Func<Kayit, Kayit?, Uygulama, List<Kayit>?, Kayit>>> KaydetOnceler = new();
    public readonly Dictionary<string, List<Action<Kayit, Kayit?, Uygulama, List<Kayit>?>>> KaydetSonralar = new();
    public readonly Dictionary<string, List<Action<Kayit, Uygulama>>> SilOnceler = new(), SilSonralar = new();
    public readonly Dictionary<string, Func<Uygulama, Kosul?>> ListeKosullari = new();
    public readonly Dictionary<string, Func<Kayit, Uygulama, string?>> SatirRenkleri = new();
    public readonly Dictionary<string, List<Func<Kayit, Uygulama, object?>>> DetayEkleri = new();
    public readonly List<(int Sira, Func<Uygulama, object?> Ciz)> PanoOzeller = new();
    public readonly Dictionary<string, Func<Uygulama, CY.Arayuz.SayfaBaglami, object?>> Raporlar = new(), Sayfalar = new();
    public readonly Dictionary<string, Func<Kayit, Uygulama, bool>> BelgeKosullari = new();
    public readonly Dictionary<string, Action<CY.Belge.BelgeYazici, Kayit, Uygulama>> BelgeYazicilar = new();
    public readonly Dictionary<string, string> IslemAdlari = new();
    public readonly List<Action<Uygulama>> Baslangiclar = new(), Demolar = new();
    public readonly List<(string Ad, Action<Uygulama> Govde)> Testler = new();

    private static void Ekle<T>(Dictionary<string, List<T>> d, string tablo, T x) {
        if (!d.TryGetValue(tablo, out var l)) d[tablo] = l = new List<T>();
        l.Add(x);
    }

    public void Sanal(string tablo, string alan, Func<Kayit, Uygulama, object?> hesap) => Ekle(Sanallar, tablo, (alan, hesap));
    public void Varsayilan(string tablo, string alan, Func<Uygulama, object?> deger) => Ekle(Varsayilanlar, tablo, (alan, deger));
    public void KaydetOnce(string tablo, Func<Kayit, Kayit?, Uygulama, List<Kayit>?, Kayit> kanca) => Ekle(KaydetOnceler, tablo, kanca);
    public void KaydetSonra(string tablo, Action<Kayit, Kayit?, Uygulama, List<Kayit>?> kanca) => Ekle(KaydetSonralar, tablo, kanca);
    public void SilOnce(string tablo, Action<Kayit, Uygulama> kanca) => Ekle(SilOnceler, tablo, kanca);
    public void SilSonra(string tablo, Action<Kayit, Uygulama> kanca) => Ekle(SilSonralar, tablo, kanca);
    public void ListeKosul(string tablo, Func<Uygulama, Kosul?> kosul) => ListeKosullari[tablo] = kosul;
    public void SatirRengi(string tablo, Func<Kayit, Uygulama, string?> renk) => SatirRenkleri[tablo] = renk;
    public void DetayEk(string tablo, Func<Kayit, Uygulama, object?> ciz) => Ekle(DetayEkleri, tablo, ciz);
    public void PanoOzel(int sira, Func<Uygulama, object?> ciz) => PanoOzeller.Add((sira, ciz));
    public void Rapor(string ad, Func<Uygulama, CY.Arayuz.SayfaBaglami, object?> ciz) => Raporlar[ad] = ciz;
    public void Sayfa(string ad, Func<Uygulama, CY.Arayuz.SayfaBaglami, object?> ciz) => Sayfalar[ad] = ciz;
    public void BelgeKosulu(string belge, Func<Kayit, Uygulama, bool> kosul) => BelgeKosullari[belge] = kosul;
    public void BelgeYaz(string belge, Action<CY.Belge.BelgeYazici, Kayit, Uygulama> yaz) => BelgeYazicilar[belge] = yaz;
    public void IslemAdi(string islem, string ad) => IslemAdlari[islem] = ad;
    public void Baslangic(Action<Uygulama> islem) => Baslangiclar.Add(islem);
    public void Demo(Action<Uygulama> yukle) => Demolar.Add(yukle);
    public void Test(string ad, Action<Uygulama> govde) => Testler.Add((ad, govde));
}
