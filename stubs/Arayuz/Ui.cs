// Stand-in for the absent CY framework (the widget factory and input types, CY.Arayuz), written from its callers in src/.
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using CY.Veri;

namespace CY.Arayuz;

public enum AlanGenisligi { Tam, Yarim }

public record SecimOgesi(string Deger, string Ad) {
    public override string ToString() => Ad;
}

/// <summary>A table column; "Başlık:sag" is a right-aligned column.</summary>
public record TabloSutunu(string Baslik = "", bool Sag = false, string Genislik = "Auto", double MinGenislik = 0, bool Sar = false) {
    public static implicit operator TabloSutunu(string s) => s.EndsWith(":sag", StringComparison.Ordinal) ? new(s[..^4], true) : new(s);
}

/// <summary>A stack that keeps <see cref="Aralik"/> between its children, also those added later.</summary>
public class Yigin : StackPanel {
    public double Aralik { get; set; }
    protected override void OnVisualChildrenChanged(DependencyObject? eklenen, DependencyObject? silinen) {
        base.OnVisualChildrenChanged(eklenen, silinen);
        if (eklenen is not FrameworkElement f) return;
        bool yatay = Orientation == Orientation.Horizontal;
        if (yatay && f.VerticalAlignment == VerticalAlignment.Stretch) f.VerticalAlignment = VerticalAlignment.Center;
        if (Children.IndexOf(f) > 0 && f.Margin == new Thickness()) f.Margin = yatay ? new Thickness(Aralik, 0, 0, 0) : new Thickness(0, Aralik, 0, 0);
    }
}

public class TabloGorunumu : Border { }

public class SecimAlani : Yigin {
    internal readonly ComboBox Kutu = new() { MinWidth = 120 };
    /// <summary>The selected option's value; null when nothing (or the placeholder) is selected.</summary>
    public string? SeciliDeger {
        get => Kutu.SelectedItem is SecimOgesi { Deger.Length: > 0 } s ? s.Deger : null;
        set => Kutu.SelectedItem = Kutu.Items.OfType<SecimOgesi>().FirstOrDefault(o => o.Deger == (value ?? ""));
    }
}

public class SayiAlani : Yigin {
    public TextBox Kutu { get; } = new() { MinWidth = 70, HorizontalContentAlignment = HorizontalAlignment.Right };
    internal int Basamak;
    private bool sabit = true;
    /// <summary>true pads the value to the given decimals; false drops trailing zeros.</summary>
    public bool SabitBasamak { get => sabit; set { var d = Deger; sabit = value; Deger = d; } }
    public decimal? Deger {
        get => Tr.SayiCoz(Kutu.Text);
        set => Kutu.Text = value is decimal v ? Ui.SayiYaz(v, Basamak, sabit) : "";
    }
}

public class MetinAlani : Yigin {
    public TextBox Kutu { get; } = new();
    public string? Deger { get => Kutu.Text; set => Kutu.Text = value ?? ""; }
}

public class OnayAlani : CheckBox {
    public bool Deger { get => IsChecked == true; set => IsChecked = value; }
}

/// <summary>A grid of equal-width cells; the column count follows the width and the minimum cell width.</summary>
internal sealed class IzgaraPaneli : Panel {
    internal int Sutun; internal double Aralik, MinGenislik; internal bool Dengeli;
    private int sut = 1;
    private double[] yukseklik = Array.Empty<double>();

    protected override Size MeasureOverride(Size alan) {
        int n = InternalChildren.Count;
        double enAz = Math.Max(MinGenislik, Sutun > 0 ? 0 : 200);
        double gen = double.IsInfinity(alan.Width) ? (Sutun > 0 ? Sutun : Math.Max(1, n)) * (Math.Max(enAz, 200) + Aralik) : alan.Width;
        sut = Sutun > 0 ? Sutun : Math.Min(Math.Max(1, n), Math.Max(1, (int)((gen + Aralik) / (enAz + Aralik))));
        while (sut > 1 && (gen - (sut - 1) * Aralik) / sut < enAz) sut--;
        double hucre = Math.Max(0, (gen - (sut - 1) * Aralik) / sut);
        yukseklik = new double[(n + sut - 1) / sut];
        for (int i = 0; i < n; i++) {
            InternalChildren[i].Measure(new Size(hucre, double.PositiveInfinity));
            yukseklik[i / sut] = Math.Max(yukseklik[i / sut], InternalChildren[i].DesiredSize.Height);
        }
        if (Dengeli && yukseklik.Length > 0) Array.Fill(yukseklik, yukseklik.Max());
        return new Size(gen, yukseklik.Sum() + Math.Max(0, yukseklik.Length - 1) * Aralik);
    }

    protected override Size ArrangeOverride(Size alan) {
        double hucre = Math.Max(0, (alan.Width - (sut - 1) * Aralik) / sut), y = 0;
        for (int i = 0; i < InternalChildren.Count; i++) {
            if (i > 0 && i % sut == 0) y += yukseklik[i / sut - 1] + Aralik;
            InternalChildren[i].Arrange(new Rect(i % sut * (hucre + Aralik), y, hucre, yukseklik[i / sut]));
        }
        return alan;
    }
}

/// <summary>The widget factory the pages build their screens with.</summary>
public static class Ui {
    private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
    /// <summary>The brand colour behind "ana"; set by the window at start.</summary>
    internal static string AnaRenk = "#444444";
    internal static readonly Brush Cizgi = new SolidColorBrush(Color.FromRgb(0xdd, 0xe1, 0xe6));
    internal static readonly Brush Zemin = new SolidColorBrush(Color.FromRgb(0xf4, 0xf5, 0xf7));
    private static readonly Dictionary<string, string> Renkler = new() {
        ["kirmizi"] = "#c0392b", ["sari"] = "#b7950b", ["gri"] = "#6c757d", ["yesil"] = "#1e8449", ["mavi"] = "#2471a3",
        ["mor"] = "#7d3c98", ["turuncu"] = "#d35400", ["pembe"] = "#c2185b", ["turkuaz"] = "#138d75",
    };
    private static readonly Dictionary<string, string> Ikonlar =
        ("laboratuvar ⚗|kilit 🔒|olcu ℮|harita 🗺|kalkan 🛡|sepet 🛒|kamyon 🚚|kutu 📦|etiket 🏷|belge 📄|takvim 📅|kullanici 👤|kullanicilar 👥|"
         + "terazi ⚖|yuzde %|para ₺|liste ☰|uyari ⚠|fabrika 🏭|alet 🔧|saat ⏱|hedef ◎|depo 🏬|baret ⛑|damla 💧|geri ←|goz 👁|duzenle ✎|"
         + "ekle +|indir ⭳|kopyala ⧉|hesap ∑|ileri →|kaydet 💾|onay ✓|yazdir 🖨|sertifika 🎓")
        .Split('|').Select(x => x.Split(' ')).ToDictionary(x => x[0], x => x[1]);
    private static readonly ControlTemplate BaglantiSablonu = new(typeof(Button)) { VisualTree = new FrameworkElementFactory(typeof(ContentPresenter)) };

    internal static Color Renk(string? ad) => (Color)ColorConverter.ConvertFromString(
        ad == "ana" ? AnaRenk : ad != null && Renkler.TryGetValue(ad, out var h) ? h : ad is ['#', ..] ? ad : Renkler["gri"]);
    internal static SolidColorBrush Firca(string? ad, byte alfa = 255) { var c = Renk(ad); c.A = alfa; return new SolidColorBrush(c); }
    internal static string Ikon(string? ad) => ad != null && Ikonlar.TryGetValue(ad, out var i) ? i : "";
    private static string TurRengi(string tur) => tur switch { "hata" => "kirmizi", "basari" => "yesil", "bilgi" => "mavi", _ => "sari" };
    /// <summary>A number as the inputs show it: decimal comma, no grouping.</summary>
    internal static string SayiYaz(decimal v, int basamak, bool sabit = false)
        => Math.Round(v, basamak).ToString(sabit ? "F" + basamak : "0" + (basamak > 0 ? "." + new string('#', basamak) : ""), Inv).Replace('.', ',');

    // ------------------------------------------------------------------ text

    public static TextBlock Yazi(string metin, bool soluk = false, double boyut = 13, bool kalin = false, bool sar = false) {
        var t = new TextBlock { Text = metin, FontSize = boyut, FontWeight = kalin ? FontWeights.SemiBold : FontWeights.Normal,
            TextWrapping = sar ? TextWrapping.Wrap : TextWrapping.NoWrap };
        if (soluk) t.Foreground = Brushes.DimGray;
        return t;
    }

    public static TextBlock Kalin(string metin) => Yazi(metin, false, 13, true);

    /// <summary>Rich text: each part is a string or a (metin, kalin) tuple.</summary>
    public static TextBlock ZenginYazi(params object[] parcalar) {
        var t = Yazi("", false, 13, false, true);
        foreach (var p in parcalar)
            t.Inlines.Add(p is ValueTuple<string, bool> k ? new Run(k.Item1) { FontWeight = k.Item2 ? FontWeights.SemiBold : FontWeights.Normal } : new Run(Cevir.Metin(p)));
        return t;
    }

    public static TextBlock UstBaslik(string metin) => Yazi(metin, false, 13.5, true, true);

    public static UIElement Ipucu(string metin) => Yazi(metin, true, 12, false, true);

    /// <summary>Two lines; altFirca is a brush resource key for the second line.</summary>
    public static UIElement IkiSatir(string ust, string? alt, bool kalin = false, string? altFirca = null) {
        var a = alt == null ? null : Yazi(alt, altFirca == null, 11.5);
        if (a != null && altFirca != null) a.SetResourceReference(TextBlock.ForegroundProperty, altFirca);
        return Dikey(1, Yazi(ust, false, 13, kalin), a);
    }

    // ------------------------------------------------------------------ layout

    public static Yigin Dikey(double aralik, params UIElement?[] ogeler) => YiginKur(Orientation.Vertical, aralik, ogeler);
    public static Yigin Yatay(double aralik, params UIElement?[] ogeler) => YiginKur(Orientation.Horizontal, aralik, ogeler);

    private static Yigin YiginKur(Orientation yon, double aralik, UIElement?[] ogeler) {
        var y = new Yigin { Orientation = yon, Aralik = aralik };
        foreach (var e in ogeler) if (e != null) y.Children.Add(e);
        return y;
    }

    public static Panel Izgara(IEnumerable<UIElement> ogeler, int sutun = 0, double aralik = 16, double minGenislik = 0)
        => IzgaraKur(ogeler, sutun, aralik, minGenislik, false);

    /// <summary>Like Izgara, with every row as tall as the tallest cell.</summary>
    public static Panel DengeliIzgara(IEnumerable<UIElement> ogeler, int sutun = 0, double aralik = 16, double minGenislik = 0)
        => IzgaraKur(ogeler, sutun, aralik, minGenislik, true);

    private static Panel IzgaraKur(IEnumerable<UIElement> ogeler, int sutun, double aralik, double minGenislik, bool dengeli) {
        var p = new IzgaraPaneli { Sutun = sutun, Aralik = aralik, MinGenislik = minGenislik, Dengeli = dengeli };
        foreach (var e in ogeler) p.Children.Add(e);
        return p;
    }

    public static Border Kart(UIElement icerik, string? baslik = null, UIElement? aksiyon = null) {
        var ic = Dikey(12);
        if (baslik != null || aksiyon != null) {
            var ust = new DockPanel();
            if (aksiyon != null) { DockPanel.SetDock(aksiyon, Dock.Right); ust.Children.Add(aksiyon); }
            ust.Children.Add(Yazi(baslik ?? "", false, 15, true, true));
            ic.Children.Add(ust);
        }
        ic.Children.Add(icerik);
        return new Border { Child = ic, Background = Brushes.White, BorderBrush = Cizgi, BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(6), Padding = new Thickness(16) };
    }

    public static UIElement Bolum(string baslik, UIElement icerik) => Dikey(8, UstBaslik(baslik), icerik);

    public static UIElement Bos(string mesaj, string ikon, UIElement? aksiyon = null) {
        var y = Dikey(10, Yazi(Ikon(ikon), true, 30), Yazi(mesaj, true, 14, false, true), aksiyon);
        y.Margin = new Thickness(0, 24, 0, 24);
        foreach (var c in y.Children.OfType<FrameworkElement>()) c.HorizontalAlignment = HorizontalAlignment.Center;
        return y;
    }

    public static Border Istatistik(string baslik, string deger, string ikon, string renk, string? alt = null, Action? onTik = null) {
        var simge = Yazi(Ikon(ikon), false, 22);
        simge.Foreground = Firca(renk);
        simge.Margin = new Thickness(0, 0, 12, 0);
        var d = new DockPanel();
        DockPanel.SetDock(simge, Dock.Left);
        d.Children.Add(simge);
        d.Children.Add(Dikey(2, Yazi(baslik, true, 12, false, true), Yazi(deger, false, 20, true, true), alt == null ? null : Yazi(alt, true, 11.5, false, true)));
        var b = new Border { Child = d, Background = Brushes.White, BorderBrush = Firca(renk), BorderThickness = new Thickness(4, 1, 1, 1),
            CornerRadius = new CornerRadius(6), Padding = new Thickness(14, 12, 14, 12) };
        if (onTik != null) { b.Cursor = Cursors.Hand; b.MouseLeftButtonUp += (_, _) => onTik(); }
        return b;
    }

    // ------------------------------------------------------------------ badges and notices

    public static Border Rozet(string metin, string renk, bool kucuk = false) => new() {
        Child = new TextBlock { Text = metin, FontSize = kucuk ? 11 : 12, FontWeight = FontWeights.SemiBold, Foreground = Firca(renk) },
        Background = Firca(renk, 34), CornerRadius = new CornerRadius(9), Padding = kucuk ? new Thickness(6, 0, 6, 1) : new Thickness(8, 2, 8, 2),
        HorizontalAlignment = HorizontalAlignment.Left, VerticalAlignment = VerticalAlignment.Center,
    };

    /// <summary>A choice value's label and colour, from the schema's choice list.</summary>
    public static Border SecimRozeti(Uygulama app, string tablo, string alan, object? deger) {
        if (Cevir.NullVeyaBos(deger)) return Rozet("—", "gri");
        var s = app.Secenekler(tablo, alan).FirstOrDefault(x => x.Deger == Cevir.Metin(deger));
        return Rozet(s.Ad ?? Cevir.Metin(deger), s.Renk ?? "gri");
    }

    public static Border Uyari(string metin, string tur) {
        string r = TurRengi(tur);
        return new Border { Child = Yazi(metin, false, 13, false, true), Background = Firca(r, 30), BorderBrush = Firca(r),
            BorderThickness = new Thickness(4, 0, 0, 0), Padding = new Thickness(12, 8, 12, 8) };
    }

    public static Border Segment(IEnumerable<(string Ad, bool Secili, Action Tik)> ogeler) {
        var y = Yatay(4);
        foreach (var o in ogeler) y.Children.Add(Buton(o.Ad, o.Secili ? "ana" : "hayalet", null, o.Tik));
        return new Border { Child = y, Background = Firca("gri", 28), CornerRadius = new CornerRadius(6), Padding = new Thickness(4),
            HorizontalAlignment = HorizontalAlignment.Left };
    }

    /// <summary>Label/value pairs in sutun columns; a value is text or a UIElement.</summary>
    public static UIElement TanimListesi(IEnumerable<KeyValuePair<string, object>> ciftler, int sutun) {
        var g = new UniformGrid { Columns = Math.Max(1, sutun) };
        foreach (var kv in ciftler) {
            var h = Dikey(2, Yazi(kv.Key, true, 12), kv.Value as UIElement ?? Yazi(Cevir.Metin(kv.Value), false, 13, false, true));
            h.Margin = new Thickness(0, 0, 16, 10);
            g.Children.Add(h);
        }
        return g;
    }

    // ------------------------------------------------------------------ buttons

    /// <summary>tur: ana, ikincil, hayalet, basari, tehlike.</summary>
    public static Button Buton(string metin, string tur = "ikincil", string? ikon = null, Action? onTik = null, string? ipucu = null) {
        var b = new Button { Content = Ikon(ikon).Length > 0 ? Yatay(6, Yazi(Ikon(ikon)), Yazi(metin)) : metin, Padding = new Thickness(12, 5, 12, 5),
            ToolTip = ipucu, HorizontalAlignment = HorizontalAlignment.Left };
        if (tur is "ana" or "basari" or "tehlike") {
            b.Background = Firca(tur == "ana" ? "ana" : tur == "basari" ? "yesil" : "kirmizi");
            b.Foreground = Brushes.White;
            b.BorderThickness = new Thickness(0);
        } else if (tur == "hayalet") {
            b.Background = Brushes.Transparent;
            b.BorderThickness = new Thickness(0);
        }
        if (onTik != null) b.Click += (_, _) => onTik();
        return b;
    }

    public static Button Baglanti(string metin, Action onTik) {
        var b = new Button { Content = new TextBlock { Text = metin, TextDecorations = TextDecorations.Underline, Foreground = Firca("ana") },
            Template = BaglantiSablonu, Cursor = Cursors.Hand, HorizontalAlignment = HorizontalAlignment.Left };
        b.Click += (_, _) => onTik();
        return b;
    }

    // ------------------------------------------------------------------ tables

    /// <summary>
    /// A data table; a cell is text or a UIElement. onTik gets the clicked row's index, bos is the
    /// empty-table text; baslikSatiri shows the header, anahtar is kept in Tag, sikisik is compact.
    /// </summary>
    public static TabloGorunumu Tablo(IEnumerable<TabloSutunu> sutunlar, IEnumerable<IEnumerable<object?>> satirlar, IEnumerable<object?>? altSatir = null,
        Action<int>? onTik = null, string? bos = null, bool baslikSatiri = true, object? anahtar = null, bool sikisik = false)
        => TabloKur(sutunlar.ToList(), satirlar.Select(s => s.ToList()).ToList(), altSatir?.ToList(), onTik, bos, baslikSatiri, anahtar, sikisik, null);

    /// <summary>Tablo with a row colour (kirmizi, sari, …) per row index; used by the table lists.</summary>
    internal static TabloGorunumu TabloKur(List<TabloSutunu> sut, List<List<object?>> satirlar, List<object?>? alt, Action<int>? onTik,
        string? bos, bool baslikSatiri, object? anahtar, bool sikisik, Func<int, string?>? satirRengi) {
        var g = new Grid();
        foreach (var s in sut) g.ColumnDefinitions.Add(new ColumnDefinition { Width = Uzunluk(s.Genislik), MinWidth = s.MinGenislik });
        var bosluk = sikisik ? new Thickness(6, 3, 6, 3) : new Thickness(8, 6, 8, 6);
        int no = 0;
        void Satir(IList<object?> hucreler, Brush zemin, bool kalin, Action? tik) {
            g.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            var parcalar = new List<FrameworkElement> { new Border { Background = zemin, BorderBrush = Cizgi, BorderThickness = new Thickness(0, 0, 0, 1) } };
            Grid.SetColumnSpan(parcalar[0], Math.Max(1, sut.Count));
            for (int i = 0; i < hucreler.Count && i < sut.Count; i++) {
                if (hucreler[i] is not { } h) continue;
                var e = h as UIElement ?? Yazi(Cevir.Metin(h), false, sikisik ? 12.5 : 13, kalin, sut[i].Sar);
                if (sut[i].Sag && e is FrameworkElement fe && fe.HorizontalAlignment == HorizontalAlignment.Stretch) fe.HorizontalAlignment = HorizontalAlignment.Right;
                var c = new Border { Child = e, Padding = bosluk, VerticalAlignment = VerticalAlignment.Center };
                Grid.SetColumn(c, i);
                parcalar.Add(c);
            }
            foreach (var p in parcalar) {
                Grid.SetRow(p, no);
                if (tik != null) { p.Cursor = Cursors.Hand; p.MouseLeftButtonUp += (_, _) => tik(); }
                g.Children.Add(p);
            }
            no++;
        }
        if (baslikSatiri) Satir(sut.Select(s => (object?)s.Baslik).ToList(), Firca("gri", 22), true, null);
        for (int i = 0; i < satirlar.Count; i++) {
            int n = i;
            string? renk = satirRengi?.Invoke(i);
            Satir(satirlar[i], renk != null ? Firca(renk, 40) : i % 2 == 1 ? Firca("gri", 10) : Brushes.Transparent, false, onTik == null ? null : () => onTik(n));
        }
        if (satirlar.Count == 0) {
            Satir(new object?[] { Yazi(bos ?? "Kayıt bulunamadı.", true, 13, false, true) }, Brushes.Transparent, false, null);
            Grid.SetColumnSpan(g.Children[g.Children.Count - 1], Math.Max(1, sut.Count));
        }
        if (alt != null) Satir(alt, Firca("gri", 22), true, null);
        return new TabloGorunumu { Child = g, Tag = anahtar, Background = Brushes.White, BorderBrush = Cizgi, BorderThickness = new Thickness(1) };
    }

    private static GridLength Uzunluk(string s) => s == "Auto" ? GridLength.Auto
        : s.EndsWith('*') ? new GridLength(s.Length == 1 ? 1 : double.Parse(s[..^1], Inv), GridUnitType.Star)
        : new GridLength(double.Parse(s, Inv));

    /// <summary>Scrolls the table sideways below minGenislik; above it the table fills the width.</summary>
    public static FrameworkElement GenisTablo(UIElement tablo, double minGenislik) {
        var sv = new ScrollViewer { Content = tablo, HorizontalScrollBarVisibility = ScrollBarVisibility.Auto, VerticalScrollBarVisibility = ScrollBarVisibility.Disabled };
        if (tablo is FrameworkElement f) sv.SizeChanged += (_, e) => f.Width = Math.Max(minGenislik, e.NewSize.Width);
        // The wheel goes on to the page's own scroller.
        sv.PreviewMouseWheel += (_, e) => {
            e.Handled = true;
            (VisualTreeHelper.GetParent(sv) as UIElement)?.RaiseEvent(new MouseWheelEventArgs(e.MouseDevice, e.Timestamp, e.Delta) { RoutedEvent = UIElement.MouseWheelEvent });
        };
        return sv;
    }

    // ------------------------------------------------------------------ inputs

    private static T Etiketle<T>(T alan, string? etiket, UIElement kontrol) where T : Yigin {
        alan.Aralik = 4;
        if (etiket != null) alan.Children.Add(Yazi(etiket, true, 12));
        alan.Children.Add(kontrol);
        return alan;
    }

    /// <summary>A drop-down; yerTutucu is an empty first option, aranabilir lets the user type to search.</summary>
    public static SecimAlani Secim(string? etiket, IEnumerable<SecimOgesi> secenekler, string? secili, string? yerTutucu = null, bool aranabilir = false) {
        var a = new SecimAlani();
        a.Kutu.IsEditable = aranabilir;
        if (yerTutucu != null) a.Kutu.Items.Add(new SecimOgesi("", yerTutucu));
        foreach (var s in secenekler) a.Kutu.Items.Add(s);
        a.SeciliDeger = secili;
        return Etiketle(a, etiket, a.Kutu);
    }

    /// <summary>A number input; enAz/enCok bound the value on leaving the box, odak > 0 focuses it when shown.</summary>
    public static SayiAlani Sayi(string? etiket, decimal? deger, int basamak, string? birim = null, bool zorunlu = false,
        decimal? enAz = null, decimal? enCok = null, int odak = 0) {
        var a = new SayiAlani { Basamak = basamak, Deger = deger };
        a.Kutu.LostFocus += (_, _) => { var d = a.Deger; if (d < enAz) d = enAz; if (d > enCok) d = enCok; a.Deger = d; };
        if (odak > 0) a.Kutu.Loaded += (_, _) => a.Kutu.Focus();
        var d = new DockPanel();
        if (birim != null) {
            var b = Yazi(birim, true);
            b.Margin = new Thickness(6, 0, 0, 0);
            b.VerticalAlignment = VerticalAlignment.Center;
            DockPanel.SetDock(b, Dock.Right);
            d.Children.Add(b);
        }
        d.Children.Add(a.Kutu);
        return Etiketle(a, etiket == null ? null : etiket + (zorunlu ? " *" : ""), d);
    }

    public static MetinAlani Metin(string? etiket, string? deger, string? yerTutucu = null) {
        var a = new MetinAlani { Deger = deger };
        return Etiketle(a, etiket, YerTutucu(a.Kutu, yerTutucu));
    }

    public static MetinAlani UzunMetin(string? etiket, string? deger, string? yerTutucu = null, bool zorunlu = false) {
        var a = new MetinAlani { Deger = deger };
        a.Kutu.AcceptsReturn = true;
        a.Kutu.TextWrapping = TextWrapping.Wrap;
        a.Kutu.MinHeight = 70;
        a.Kutu.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
        return Etiketle(a, etiket == null ? null : etiket + (zorunlu ? " *" : ""), YerTutucu(a.Kutu, yerTutucu));
    }

    private static UIElement YerTutucu(TextBox kutu, string? yerTutucu) {
        if (yerTutucu == null) return kutu;
        var ipucu = Yazi(yerTutucu, true);
        ipucu.IsHitTestVisible = false;
        ipucu.Margin = new Thickness(5, 3, 0, 0);
        void Goster() => ipucu.Visibility = kutu.Text.Length == 0 ? Visibility.Visible : Visibility.Collapsed;
        kutu.TextChanged += (_, _) => Goster();
        Goster();
        return new Grid { Children = { kutu, ipucu } };
    }

    public static OnayAlani OnayKutusu(string etiket, bool deger)
        => new() { Content = new TextBlock { Text = etiket, TextWrapping = TextWrapping.Wrap }, Deger = deger };

    /// <summary>Fields in two columns: a Tam field takes a whole row, two Yarim fields share one.</summary>
    public static UIElement Form(params (UIElement Alan, AlanGenisligi Genislik)[] alanlar) {
        var g = new Grid();
        g.ColumnDefinitions.Add(new ColumnDefinition());
        g.ColumnDefinitions.Add(new ColumnDefinition());
        int satir = -1, sutun = 2;
        foreach (var (alan, genislik) in alanlar) {
            bool tam = genislik == AlanGenisligi.Tam;
            if (tam || sutun == 2) { g.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto }); satir++; sutun = 0; }
            Grid.SetRow(alan, satir);
            Grid.SetColumn(alan, sutun);
            if (tam) { Grid.SetColumnSpan(alan, 2); sutun = 2; } else sutun++;
            if (alan is FrameworkElement f) f.Margin = new Thickness(0, 0, 12, 10);
            g.Children.Add(alan);
        }
        return g;
    }
}
