// Stand-in for the absent CY framework (page content, navigation, refresh, dialogs and export, CY.Arayuz), written from its callers in src/.
using System.Diagnostics;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using CY.Belge;
using CY.Veri;

namespace CY.Arayuz;

/// <summary>What a page returns: its content, title, subtitle and header buttons.</summary>
public class SayfaIcerigi {
    public SayfaIcerigi(UIElement icerik, string? baslik = null) { Icerik = icerik; Baslik = baslik; }
    public UIElement Icerik { get; }
    public string? Baslik { get; }
    public string? AltBaslik { get; set; }
    public List<UIElement> Aksiyonlar { get; } = new();

    /// <summary>A Sayfa/Rapor callback's result (SayfaIcerigi or a bare UIElement) as page content.</summary>
    internal static SayfaIcerigi Olarak(object? sonuc) => sonuc switch {
        SayfaIcerigi s => s,
        UIElement e => new SayfaIcerigi(e),
        _ => new SayfaIcerigi(Ui.Bos("Bu sayfanın gösterecek içeriği yok.", "uyari")),
    };
}

/// <summary>
/// An open view (a page, report, dashboard, table list or record) with its header and scroller.
/// Tablo null means the view may show any table; Id 0 means the whole table.
/// </summary>
internal sealed class Sahne : DockPanel {
    internal static readonly List<Sahne> Acik = new();
    private static long sayac;

    private readonly TextBlock baslik = Ui.Yazi("", false, 21, true, true), alt = Ui.Yazi("", true, 13, false, true);
    private readonly Yigin aksiyonlar = Ui.Yatay(8);
    private readonly ScrollViewer kaydirma = new() { VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
        HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled, Padding = new Thickness(20, 12, 20, 20) };
    private Func<SayfaIcerigi>? ciz;
    private string varsayilanBaslik = "";
    private string? tablo;
    private long id, cizimNo;

    internal Sahne() {
        Background = Ui.Zemin;
        var ust = new DockPanel { Margin = new Thickness(20, 16, 20, 4) };
        DockPanel.SetDock(aksiyonlar, Dock.Right);
        aksiyonlar.VerticalAlignment = VerticalAlignment.Top;
        ust.Children.Add(aksiyonlar);
        ust.Children.Add(Ui.Dikey(2, baslik, alt));
        SetDock(ust, Dock.Top);
        Children.Add(ust);
        Children.Add(kaydirma);
        Acik.Add(this);
    }

    internal void Goster(string varsayilan, string? tablo, long id, Func<SayfaIcerigi> ciz) {
        varsayilanBaslik = varsayilan; this.tablo = tablo; this.id = id; this.ciz = ciz;
        Ciz();
        kaydirma.ScrollToTop();
    }

    internal void Ciz() {
        if (ciz == null) return;
        cizimNo = ++sayac;
        var s = ciz();
        baslik.Text = s.Baslik ?? varsayilanBaslik;
        alt.Text = s.AltBaslik ?? "";
        alt.Visibility = string.IsNullOrEmpty(s.AltBaslik) ? Visibility.Collapsed : Visibility.Visible;
        aksiyonlar.Children.Clear();
        foreach (var a in s.Aksiyonlar) aksiyonlar.Children.Add(a);
        kaydirma.Content = s.Icerik;
    }

    /// <summary>A page context whose Yenile redraws this view while it still shows that page.</summary>
    internal Func<SayfaIcerigi> Sayfa(Uygulama app, Func<Uygulama, SayfaBaglami, object?> sayfa, Dictionary<string, string> parametreler) {
        var b = new SayfaBaglami(app, parametreler);
        Func<SayfaIcerigi> f = () => SayfaIcerigi.Olarak(sayfa(app, b));
        b.YenileIslemi = () => { if (ciz == f) Ciz(); };
        return f;
    }

    /// <summary>Redraws, once the current handler is done, the views that show the table and were not redrawn since.</summary>
    internal static void Duyur(string tablo, long id) {
        long no = ++sayac;
        (Application.Current?.Dispatcher ?? Dispatcher.CurrentDispatcher).InvokeAsync(() => {
            foreach (var s in Acik.ToList())
                if (s.cizimNo < no && (s.tablo == null || s.tablo == tablo && (id == 0 || s.id == 0 || s.id == id))) s.Ciz();
        }, DispatcherPriority.Background);
    }
}

public static class ArayuzUzantilari {
    /// <summary>Opens a page with anonymous-object parameters.</summary>
    public static void Git(this SayfaBaglami b, string sayfa, object? parametreler) => Gezgin.Sayfa(sayfa, parametreler);
}

/// <summary>Navigation in the main window; the window sets App and Pencere when it opens.</summary>
public static class Gezgin {
    internal static Uygulama? App;
    internal static AnaPencere? Pencere;
    private static Uygulama Uyg => App ?? throw new InvalidOperationException("Ana pencere açık değil.");

    public static void Ac(string tablo, long id) => KayitGorunumu.Ac(Uyg, tablo, id);

    /// <summary>The edit form; true when the user saved.</summary>
    public static bool Duzenle(string tablo, long id) => DuzenlemeFormu.Ac(Uyg, tablo, id, null) != null;

    /// <summary>The new-record form with optional defaults; the new id, or null when cancelled.</summary>
    public static long? YeniKayit(string tablo, object? varsayilanlar = null) => DuzenlemeFormu.Ac(Uyg, tablo, null, SayfaBaglami.Oku(varsayilanlar));

    /// <summary>Opens page "sayfa" (also written "s:sayfa") in the main window.</summary>
    public static void Sayfa(string sayfa, object? parametreler = null) {
        if (Pencere == null) throw new InvalidOperationException("Ana pencere açık değil.");
        Pencere.SayfaAc(sayfa.StartsWith("s:", StringComparison.Ordinal) ? sayfa[2..] : sayfa, SayfaBaglami.Oku(parametreler));
    }

    public static void Bildir(string tur, string mesaj) {
        if (Pencere != null) Pencere.Bildir(tur, mesaj);
        else MessageBox.Show(mesaj, tur);
    }

    /// <summary>Writes the document as HTML and opens it in the system's viewer.</summary>
    public static void Yazdir(string tablo, long id, string belge) {
        string? yol;
        try { yol = BelgeServisi.Yaz(Uyg, tablo, id, belge); }
        catch (Exception e) when (e is Hata or DogrulamaHatasi) { Bildir("hata", HataMetni(e)); return; }
        if (yol == null) { Bildir("uyari", "Bu belge bu kayıt için basılamaz."); return; }
        Process.Start(new ProcessStartInfo(yol) { UseShellExecute = true });
    }

    internal static string HataMetni(Exception e) => e is DogrulamaHatasi d ? string.Join(" ", d.Hatalar.Values) : e.Message;

    /// <summary>The window dialogs belong to: the active one, else the main window.</summary>
    internal static Window? EtkinPencere() => Application.Current?.Windows.OfType<Window>().FirstOrDefault(w => w.IsActive) ?? Pencere;
}

public static class KayitIslemleri {
    /// <summary>Records of the table changed (id 0: any of them): the open views showing them refresh.</summary>
    public static void Duyur(string tablo, long id) => Sahne.Duyur(tablo, id);
}

public static class Ileti {
    /// <summary>A yes/no question with the given button texts; true for yes.</summary>
    public static bool Sor(string soru, string baslik, string evet, string hayir) {
        var w = new Window { Title = baslik, SizeToContent = SizeToContent.WidthAndHeight, MaxWidth = 560, ResizeMode = ResizeMode.NoResize,
            Owner = Gezgin.EtkinPencere(), WindowStartupLocation = WindowStartupLocation.CenterOwner };
        var govde = Ui.Dikey(18, Ui.Yazi(soru, false, 13.5, false, true),
            Ui.Yatay(8, Ui.Buton(evet, "ana", null, () => w.DialogResult = true), Ui.Buton(hayir, "ikincil", null, w.Close)));
        govde.Margin = new Thickness(20);
        w.Content = govde;
        return w.ShowDialog() == true;
    }
}

public static class DisaAktar {
    /// <summary>Writes the rows as a CSV file Excel opens (UTF-8 with BOM, ';', quoted cells), asking where.</summary>
    public static void Tablo(Uygulama app, string dosyaAdi, string baslik, IReadOnlyList<string> sutunlar, IEnumerable<IReadOnlyList<object?>> satirlar) {
        var d = new Microsoft.Win32.SaveFileDialog { Title = baslik, FileName = dosyaAdi + ".csv", DefaultExt = ".csv", Filter = "Excel (CSV)|*.csv" };
        if (d.ShowDialog(Gezgin.EtkinPencere()) != true) return;
        static string Hucre(object? v) => "\"" + (v is decimal or double or float ? Cevir.Metin(v).Replace('.', ',') : Cevir.Metin(v)).Replace("\"", "\"\"") + "\"";
        var sb = new StringBuilder();
        sb.AppendLine(string.Join(";", sutunlar.Select(Hucre)));
        foreach (var s in satirlar) sb.AppendLine(string.Join(";", s.Select(Hucre)));
        File.WriteAllText(d.FileName, sb.ToString(), new UTF8Encoding(true));
        app.Bildir("basari", baslik + " kaydedildi: " + d.FileName);
    }
}
