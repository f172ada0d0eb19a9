// Stand-in for the absent CY framework (the sector contract and the start, CY.Arayuz), written from its callers in src/.
using CY.Veri;

namespace CY.Arayuz;

/// <summary>A sector plugs its brand, texts, behaviours and screen scenarios into the framework.</summary>
public abstract class ArayuzSektoru {
    public abstract Marka Marka { get; }
    public virtual string GirisBasligi => Marka.Slogan;
    public virtual string SektorSatiri => Marka.Sektor;
    public virtual string FirmaEtiketi => "Firma";
    public virtual string FirmaOrnegi => "";
    public virtual string DemoFirmaAdi => "Demo";
    public virtual void Davranislar(Davranis d) { }
    public virtual IEnumerable<EkranSenaryosu> EkranSenaryolari(Uygulama app) => Array.Empty<EkranSenaryosu>();
}

public class Marka {
    public string Ad { get; set; } = "";
    public string AsciiAd { get; set; } = "";
    public string UrunKodu { get; set; } = "";
    public string Sektor { get; set; } = "";
    public string Slogan { get; set; } = "";
    public string Renk { get; set; } = "#444444";
    public string Ikon { get; set; } = "";
    public string Surum { get; set; } = "";
    public string[] GirisMaddeleri { get; set; } = Array.Empty<string>();
}

public record EkranSenaryosu(string Ad, string Hedef, object? Parametreler);

/// <summary>The context of a page or report: its parameters and a way to redraw it.</summary>
public class SayfaBaglami {
    public SayfaBaglami(Uygulama app, Dictionary<string, string> parametreler, Action? yenile = null) {
        App = app; Parametreler = parametreler; YenileIslemi = yenile;
    }
    public Uygulama App { get; }
    public Dictionary<string, string> Parametreler { get; }
    public Action? YenileIslemi { get; set; }
    public string Al(string anahtar, string varsayilan = "") => Parametreler.TryGetValue(anahtar, out var v) ? v : varsayilan;
    public void Yenile() => YenileIslemi?.Invoke();

    /// <summary>An anonymous object's properties as text parameters.</summary>
    public static Dictionary<string, string> Oku(object? nesne) {
        var d = new Dictionary<string, string>();
        if (nesne is IDictionary<string, string> s) foreach (var kv in s) d[kv.Key] = kv.Value;
        else if (nesne != null)
            foreach (var p in nesne.GetType().GetProperties()) d[p.Name] = Cevir.Metin(p.GetValue(nesne));
        return d;
    }
}

public static class Baslat {
    /// <summary>
    /// Starts the program: "--test" runs the self-tests on a fresh demo database and returns the
    /// number failed; "--ekran DIR" saves a picture per screen scenario; no argument opens the window.
    /// </summary>
    public static int Calistir(ArayuzSektoru sektor, string[] args) {
        if (args.Length > 0 && args[0] == "--test") return Testler(sektor);
        if (args.Length > 1 && args[0] == "--ekran") return Pencere.Ekran(sektor, args[1]);
        return Pencere.Ac(sektor);
    }

    /// <summary>The application for a sector on a database: schema, behaviours, start-up work.</summary>
    public static Uygulama UygulamaOlustur(ArayuzSektoru sektor, string veritabaniYolu) {
        using var s = sektor.GetType().Assembly.GetManifestResourceStream(
            sektor.GetType().Assembly.GetManifestResourceNames().First(n => n.EndsWith(".sql", StringComparison.Ordinal)))!;
        var app = new Uygulama(veritabaniYolu, new StreamReader(s).ReadToEnd());
        sektor.Davranislar(app.Davranis);
        foreach (var b in app.Davranis.Baslangiclar) b(app);
        return app;
    }

    /// <summary>Loads the demo into a fresh in-memory database, then runs every registered test.</summary>
    public static int Testler(ArayuzSektoru sektor) {
        var app = UygulamaOlustur(sektor, ":memory:");
        foreach (var d in app.Davranis.Demolar) d(app);
        int gecen = 0, kalan = 0;
        foreach (var (ad, govde) in app.Davranis.Testler) {
            app.Hatalar.Clear();
            try { govde(app); } catch (Exception e) { app.Hatalar.Add(e.GetType().Name + ": " + e.Message); }
            if (app.Hatalar.Count == 0) { gecen++; Console.WriteLine("GEÇTİ  " + ad); }
            else { kalan++; Console.WriteLine("KALDI  " + ad); foreach (var h in app.Hatalar) Console.WriteLine("       - " + h); }
        }
        Console.WriteLine($"{gecen} passed, {kalan} failed");
        return kalan;
    }
}
