// Stand-in for the absent CY framework (conversions, Turkish formatting, clock, demo data), written from its callers in src/.
using System.Globalization;

namespace CY.Veri;

/// <summary>Value conversions: null reads as "" or 0.</summary>
public static class Cevir {
    private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

    public static bool Bos(object? v) => NullVeyaBos(v) || (SayisalMi(v) && v is not string && Ondalik(v) == 0m);
    public static bool NullVeyaBos(object? v) => v is null or DBNull || (v is string s && s.Length == 0);
    public static bool SayisalMi(object? v) => v is long or int or short or byte or decimal or double or float
        || (v is string s && decimal.TryParse(s, NumberStyles.Float, Inv, out _));

    public static long Tam(object? v) => v switch {
        null or DBNull => 0,
        long l => l,
        int i => i,
        bool b => b ? 1 : 0,
        string s => long.TryParse(s, NumberStyles.Integer, Inv, out var l) ? l : (long)Ondalik(s),
        _ => (long)Ondalik(v)
    };

    public static decimal Ondalik(object? v) => v switch {
        null or DBNull => 0m,
        decimal d => d,
        double d => double.IsFinite(d) ? Convert.ToDecimal(d) : 0m,
        float f => Convert.ToDecimal(f),
        long or int or short or byte => Convert.ToDecimal(v),
        bool b => b ? 1m : 0m,
        string s => decimal.TryParse(s, NumberStyles.Float, Inv, out var d) ? d : Tr.SayiCoz(s) ?? 0m,
        _ => 0m
    };

    public static string Metin(object? v) => v switch {
        null or DBNull => "",
        string s => s,
        double d => Convert.ToDecimal(d).ToString(Inv),
        DateTime t => t.ToString(t.TimeOfDay == TimeSpan.Zero ? "yyyy-MM-dd" : "yyyy-MM-dd HH:mm:ss", Inv),
        IFormattable f => f.ToString(null, Inv),
        _ => v.ToString() ?? ""
    };

    /// <summary>Parses "yyyy-MM-dd" or "yyyy-MM-dd HH:mm:ss".</summary>
    public static DateTime? Tarih(object? v) => v is DateTime t ? t
        : DateTime.TryParseExact(Metin(v).Trim(), new[] { "yyyy-MM-dd", "yyyy-MM-dd HH:mm:ss", "yyyy-MM-dd HH:mm", "yyyy-MM-ddTHH:mm:ss" }, Inv, DateTimeStyles.None, out var d) ? d : null;
}

/// <summary>The clock the program reads.</summary>
public static class Saat {
    public static DateTime Simdi => DateTime.Now;
    public static DateTime Bugun => DateTime.Today;
}

/// <summary>Turkish number and date texts; stored dates are "yyyy-MM-dd[ HH:mm:ss]".</summary>
public static class Tr {
    private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
    private static readonly CultureInfo Tur = CultureInfo.GetCultureInfo("tr-TR");

    public static string Simdi() => Saat.Simdi.ToString("yyyy-MM-dd HH:mm:ss", Inv);
    public static string Bugun() => Saat.Bugun.ToString("yyyy-MM-dd", Inv);

    /// <summary>Adds days ("day") or months ("month") to a date and gives "yyyy-MM-dd".</summary>
    public static string TarihEkle(object? tarih, int miktar, string birim) {
        var t = Cevir.Tarih(tarih) ?? Saat.Bugun;
        return (birim is "month" or "ay" ? t.AddMonths(miktar) : birim is "year" or "yil" ? t.AddYears(miktar) : t.AddDays(miktar)).ToString("yyyy-MM-dd", Inv);
    }

    /// <summary>Whole days from bas to bit: positive ahead, zero today, negative overdue.</summary>
    public static int GunFarki(object? bas, object? bit)
        => (int)((Cevir.Tarih(bit) ?? Saat.Bugun).Date - (Cevir.Tarih(bas) ?? Saat.Bugun).Date).TotalDays;

    public static string TarihBicim(object? tarih) => Cevir.Tarih(tarih)?.ToString("dd.MM.yyyy", Inv) ?? Cevir.Metin(tarih);
    public static string TarihSaatBicim(object? tarih) => Cevir.Tarih(tarih)?.ToString("dd.MM.yyyy HH:mm", Inv) ?? Cevir.Metin(tarih);

    /// <summary>Reads a stored date or a typed one ("05.03.2026", "05.03.2026 10:00"); null when it is not a date.</summary>
    public static DateTime? TarihCoz(string? metin)
        => Cevir.Tarih(metin) ?? (DateTime.TryParseExact(metin?.Trim(), new[] { "dd.MM.yyyy", "d.M.yyyy", "d.M.yyyy H:mm", "d.M.yyyy H:mm:ss" }, Inv, DateTimeStyles.None, out var d) ? d : null);

    /// <summary>At most <paramref name="basamak"/> decimals, trailing zeros dropped, decimal comma.</summary>
    public static string SayiKisa(object? deger, int basamak)
        => Math.Round(Cevir.Ondalik(deger), basamak, MidpointRounding.AwayFromZero).ToString("#,0." + new string('#', basamak), Tur);

    public static string SayiBicim(object? deger, int basamak)
        => Math.Round(Cevir.Ondalik(deger), basamak, MidpointRounding.AwayFromZero).ToString("N" + basamak, Tur);

    public static string ParaBicim(object? deger, string simge) => SayiBicim(deger, 2) + " " + simge;

    /// <summary>Reads a Turkish number ("1.234,5", "270,0", "99,5") or a plain one; null when unreadable.</summary>
    public static decimal? SayiCoz(string? metin) {
        var s = (metin ?? "").Trim().Replace(" ", "");
        if (s.Contains(',')) s = s.Replace(".", "").Replace(',', '.');
        return decimal.TryParse(s, NumberStyles.Float, Inv, out var d) ? d : null;
    }

    public static string Kisalt(string metin, int uzunluk) => metin.Length <= uzunluk ? metin : metin[..Math.Max(0, uzunluk - 1)] + "…";

    public static string TelefonBicim(string? telefon) {
        var r = new string((telefon ?? "").Where(char.IsAsciiDigit).ToArray());
        if (r.Length == 11 && r[0] == '0') r = r[1..];
        return r.Length == 10 ? $"0({r[..3]}) {r[3..6]} {r[6..8]} {r[8..]}" : telefon ?? "";
    }

    public static string TrBuyuk(string metin) => metin.ToUpper(Tur);

    private static readonly string[] Birler = { "", "bir", "iki", "üç", "dört", "beş", "altı", "yedi", "sekiz", "dokuz" };
    private static readonly string[] Onlar = { "", "on", "yirmi", "otuz", "kırk", "elli", "altmış", "yetmiş", "seksen", "doksan" };
    private static readonly string[] Buyukler = { "", "bin", "milyon", "milyar", "trilyon" };

    /// <summary>An amount in Turkish words: "bindokuzyüzelli TL otuz Kr".</summary>
    public static string Yaziyla(decimal tutar) {
        tutar = Math.Round(Math.Abs(tutar), 2, MidpointRounding.AwayFromZero);
        long lira = (long)tutar, kurus = (long)((tutar - lira) * 100);
        var s = (lira == 0 ? "sıfır" : Sayiyla(lira)) + " TL";
        return kurus > 0 ? s + " " + Sayiyla(kurus) + " Kr" : s;
    }

    private static string Sayiyla(long n) {
        var parca = new List<string>();
        for (int i = 0; n > 0; i++, n /= 1000) {
            int u = (int)(n % 1000);
            if (u == 0) continue;
            string y = (u / 100 > 1 ? Birler[u / 100] : "") + (u / 100 > 0 ? "yüz" : "") + Onlar[u % 100 / 10] + Birler[u % 10];
            parca.Insert(0, (i == 1 && u == 1 ? "" : y) + Buyukler[i]);
        }
        return string.Concat(parca);
    }
}

/// <summary>Seeded random demo values: the same seed gives the same values.</summary>
public static class Demo {
    [ThreadStatic] private static Random? rnd;
    private static readonly string[] Adlar = { "Ayşe", "Mehmet", "Fatma", "Ahmet", "Zeynep", "Mustafa", "Elif", "Emre", "Deniz", "Can" };
    private static readonly string[] Soyadlar = { "Yılmaz", "Kaya", "Demir", "Şahin", "Çelik", "Yıldız", "Aydın", "Öztürk", "Arslan", "Doğan" };

    public static void Tohum(int tohum) => rnd = new Random(tohum);
    private static Random Rnd => rnd ??= new Random(1);
    public static long Sayi(long enAz, long enCok) => Rnd.NextInt64(enAz, enCok + 1);
    public static string Vkn() => string.Concat(Enumerable.Range(0, 10).Select(_ => Rnd.Next(10)));
    public static string Telefon() => "05" + Rnd.Next(30, 60) + " " + Rnd.Next(100, 1000) + " " + Rnd.Next(10, 100) + " " + Rnd.Next(10, 100);
    public static string Plaka(string ilKodu) => ilKodu + " " + string.Concat(Enumerable.Range(0, 3).Select(_ => (char)('A' + Rnd.Next(26)))) + " " + Rnd.Next(100, 1000);
    public static string AdSoyad() => Adlar[Rnd.Next(Adlar.Length)] + " " + Soyadlar[Rnd.Next(Soyadlar.Length)];
}
