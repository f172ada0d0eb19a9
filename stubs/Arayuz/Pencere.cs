// Stand-in for the absent CY framework (the windows: start, sign-in, main window, screenshots; CY.Arayuz), written from its callers in src/.
using System.Globalization;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using CY.Veri;

namespace CY.Arayuz;

/// <summary>The window side's entry: the program's windows, and the screenshots of the screen scenarios.</summary>
internal static class Pencere {
    /// <summary>Start window, sign-in, then the main window until it is closed.</summary>
    public static int Ac(ArayuzSektoru sektor) {
        var uyg = new Application { ShutdownMode = ShutdownMode.OnExplicitShutdown };
        Hazirla(sektor, uyg);
        var app = Baslangic(sektor);
        if (app == null || !Giris(sektor, app)) return 0;
        var ana = new AnaPencere(sektor, app);
        uyg.MainWindow = ana;
        uyg.ShutdownMode = ShutdownMode.OnMainWindowClose;
        return uyg.Run(ana);
    }

    /// <summary>A fresh demo database; each scenario's page drawn off-screen and saved as DIR/&lt;Ad&gt;.png.</summary>
    public static int Ekran(ArayuzSektoru sektor, string dizin) {
        var uyg = new Application { ShutdownMode = ShutdownMode.OnExplicitShutdown };
        Hazirla(sektor, uyg);
        var app = Baslat.UygulamaOlustur(sektor, Path.Combine(Path.GetTempPath(), sektor.Marka.AsciiAd + "-ekran-" + Guid.NewGuid().ToString("N") + ".db"));
        DemoYukle(sektor, app);
        Gezgin.App = app;
        Directory.CreateDirectory(dizin);
        foreach (var s in sektor.EkranSenaryolari(app).ToList()) {
            string ad = s.Hedef.StartsWith("s:", StringComparison.Ordinal) ? s.Hedef[2..] : s.Hedef;
            var sahne = new Sahne();
            sahne.Goster(Baslik(ad), null, 0, sahne.Sayfa(app, app.Davranis.Sayfalar[ad], SayfaBaglami.Oku(s.Parametreler)));
            var w = new Window { Content = sahne, Width = 1400, Height = 900, Left = -20000, Top = -20000, WindowStyle = WindowStyle.None,
                ResizeMode = ResizeMode.NoResize, ShowInTaskbar = false, ShowActivated = false };
            w.Show();
            w.UpdateLayout();
            Dispatcher.CurrentDispatcher.Invoke(() => { }, DispatcherPriority.ContextIdle);
            var resim = new RenderTargetBitmap(1400, 900, 96, 96, PixelFormats.Pbgra32);
            resim.Render(sahne);
            var png = new PngBitmapEncoder();
            png.Frames.Add(BitmapFrame.Create(resim));
            using (var f = File.Create(Path.Combine(dizin, s.Ad + ".png"))) png.Save(f);
            w.Close();
            Sahne.Acik.Remove(sahne);
        }
        return 0;
    }

    /// <summary>Brand colour, the brush keys the code names, and errors from clicks shown as notices.</summary>
    private static void Hazirla(ArayuzSektoru sektor, Application uyg) {
        Ui.AnaRenk = sektor.Marka.Renk;
        uyg.Resources["DangerBrush"] = Ui.Firca("kirmizi");
        uyg.Resources["OkBrush"] = Ui.Firca("yesil");
        uyg.DispatcherUnhandledException += (_, e) => { e.Handled = true; Gezgin.Bildir("hata", Gezgin.HataMetni(e.Exception)); };
    }

    // ------------------------------------------------------------------ start and sign-in

    private static string Klasor(ArayuzSektoru sektor)
        => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), sektor.Marka.AsciiAd);

    /// <summary>One database file per company, named after it.</summary>
    private static string DosyaYolu(ArayuzSektoru sektor, string firma) {
        const string tr = "çğıöşüÇĞİÖŞÜ", en = "cgiosuCGIOSU";
        string ad = new string(firma.Select(c => tr.IndexOf(c) is int i and >= 0 ? en[i] : c).ToArray()).ToLowerInvariant();
        ad = Regex.Replace(ad, "[^a-z0-9]+", "-").Trim('-');
        return Path.Combine(Klasor(sektor), (ad.Length > 0 ? ad : "firma") + ".db");
    }

    private static UIElement Madde(string ikon, string metin) {
        var simge = Ui.Yazi(Ui.Ikon(ikon), false, 16);
        simge.Foreground = Ui.Firca("ana");
        simge.Margin = new Thickness(0, 0, 10, 0);
        DockPanel.SetDock(simge, Dock.Left);
        return new DockPanel { Children = { simge, Ui.Yazi(metin, false, 13, false, true) } };
    }

    /// <summary>The start window: a new company with its first administrator, the demo, or a company saved before.</summary>
    private static Uygulama? Baslangic(ArayuzSektoru sektor) {
        var m = sektor.Marka;
        Uygulama? app = null;
        var w = new Window { Title = m.Ad + " " + m.Surum, Width = 1040, Height = 720, WindowStartupLocation = WindowStartupLocation.CenterScreen, Background = Ui.Zemin };
        var hata = Ui.Uyari("", "hata");
        hata.Visibility = Visibility.Collapsed;
        void Dene(Func<Uygulama> ac) {
            Mouse.OverrideCursor = Cursors.Wait;
            try { app = ac(); w.DialogResult = true; }
            catch (Exception e) { ((TextBlock)hata.Child).Text = Gezgin.HataMetni(e); hata.Visibility = Visibility.Visible; }
            finally { Mouse.OverrideCursor = null; }
        }
        var adYazi = Ui.Yazi(Ui.Ikon(m.Ikon) + " " + m.Ad, false, 34, true);
        adYazi.Foreground = Ui.Firca("ana");
        var sol = Ui.Dikey(14, adYazi, Ui.Yazi(m.Slogan, false, 15, false, true), Ui.Yazi(m.Sektor, true, 13, false, true),
            Ui.Yazi(sektor.GirisBasligi, false, 17, true, true), Ui.Yazi(sektor.SektorSatiri, true, 13, false, true),
            Ui.Dikey(10, m.GirisMaddeleri.Select(x => x.Split('|', 2)).Select(p => Madde(p[0], p.Length > 1 ? p[1] : "")).ToArray()));

        var firma = Ui.Metin(sektor.FirmaEtiketi, null, sektor.FirmaOrnegi);
        var yonetici = Ui.Metin("Yönetici adı soyadı", null);
        var eposta = Ui.Metin("Yönetici e-postası", null);
        var sifre = new PasswordBox();
        var sag = Ui.Dikey(16, hata,
            Ui.Kart(Ui.Dikey(10, firma, yonetici, eposta, Ui.Dikey(4, Ui.Yazi("Şifre", true, 12), sifre),
                Ui.Buton("Firmayı oluştur", "ana", "ekle", () => Dene(() => YeniFirma(sektor, firma.Deger, yonetici.Deger, eposta.Deger, sifre.Password)))), "Yeni firma"),
            Ui.Kart(Ui.Dikey(10, Ui.Yazi(sektor.DemoFirmaAdi, false, 13, true, true), Ui.Ipucu("Örnek kayıtlarla dolu bir firma yeniden kurulur; yüklenmesi biraz sürebilir."),
                Ui.Buton("Demo firmayı aç", "ikincil", "ileri", () => Dene(() => DemoAc(sektor)))), "Demo"));
        var kayitli = Directory.Exists(Klasor(sektor)) ? Directory.GetFiles(Klasor(sektor), "*.db") : Array.Empty<string>();
        if (kayitli.Length > 0) {
            var secim = Ui.Secim(null, kayitli.Select(f => new SecimOgesi(f, Path.GetFileNameWithoutExtension(f))), kayitli[0]);
            sag.Children.Add(Ui.Kart(Ui.Dikey(10, secim, Ui.Buton("Aç", "ikincil", "ileri",
                () => Dene(() => Baslat.UygulamaOlustur(sektor, secim.SeciliDeger ?? throw new Hata("Bir firma seçin."))))), "Kayıtlı firma"));
        }
        w.Content = new ScrollViewer { Content = Ui.Izgara(new UIElement[] { sol, sag }, 2, 40, 320), Padding = new Thickness(36),
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto };
        return w.ShowDialog() == true ? app : null;
    }

    private static Uygulama YeniFirma(ArayuzSektoru sektor, string? firma, string? ad, string? eposta, string sifre) {
        if (string.IsNullOrWhiteSpace(firma) || string.IsNullOrWhiteSpace(ad) || string.IsNullOrWhiteSpace(eposta) || sifre.Length == 0)
            throw new Hata(sektor.FirmaEtiketi + ", yönetici adı, e-posta ve şifre gerekli.");
        string yol = DosyaYolu(sektor, firma);
        if (File.Exists(yol)) throw new Hata("Bu adla bir firma zaten var; kayıtlı firmalardan açın.");
        Directory.CreateDirectory(Klasor(sektor));
        var app = Baslat.UygulamaOlustur(sektor, yol);
        app.AyarYaz("firma_adi", firma.Trim());
        app.KullaniciOlustur(ad.Trim(), eposta.Trim(), sifre, "yonetici", null, null);
        return app;
    }

    /// <summary>The demo company is built afresh each time (its dates follow today).</summary>
    private static Uygulama DemoAc(ArayuzSektoru sektor) {
        string yol = DosyaYolu(sektor, sektor.DemoFirmaAdi);
        Directory.CreateDirectory(Klasor(sektor));
        if (File.Exists(yol)) File.Delete(yol);
        var app = Baslat.UygulamaOlustur(sektor, yol);
        DemoYukle(sektor, app);
        return app;
    }

    private static void DemoYukle(ArayuzSektoru sektor, Uygulama app) {
        app.AyarYaz("firma_adi", sektor.DemoFirmaAdi);
        foreach (var d in app.Davranis.Demolar) d(app);
    }

    /// <summary>Sign-in against the company's users; true once signed in.</summary>
    private static bool Giris(ArayuzSektoru sektor, Uygulama app) {
        var w = new Window { Title = sektor.Marka.Ad + " — giriş", Width = 440, SizeToContent = SizeToContent.Height, ResizeMode = ResizeMode.NoResize,
            WindowStartupLocation = WindowStartupLocation.CenterScreen, Background = Ui.Zemin };
        var eposta = Ui.Metin("E-posta", null);
        var sifre = new PasswordBox();
        var hata = Ui.Uyari("E-posta ya da şifre hatalı.", "hata");
        hata.Visibility = Visibility.Collapsed;
        var gir = Ui.Buton("Giriş", "ana", "ileri", () => {
            if (app.GirisYap(eposta.Deger ?? "", sifre.Password)) w.DialogResult = true;
            else hata.Visibility = Visibility.Visible;
        });
        gir.IsDefault = true;
        var govde = Ui.Dikey(12, Ui.Yazi(app.Ayar("firma_adi", sektor.Marka.Ad), false, 16, true, true), hata, eposta,
            Ui.Dikey(4, Ui.Yazi("Şifre", true, 12), sifre), gir);
        govde.Margin = new Thickness(24);
        w.Content = govde;
        w.Loaded += (_, _) => eposta.Kutu.Focus();
        return w.ShowDialog() == true;
    }

    // ------------------------------------------------------------------ shared by the views

    /// <summary>A key ("uretim_emri", "malzeme-ihtiyaci") as a heading.</summary>
    internal static string Baslik(string anahtar) {
        var s = anahtar.Replace('_', ' ').Replace('-', ' ');
        return s.Length == 0 ? s : char.ToUpperInvariant(s[0]) + s[1..];
    }

    /// <summary>The id and the audit stamps, which no form edits.</summary>
    internal static bool Gizli(string alan) => alan is "id" or "olusturma" or "guncelleme" or "olusturan_id";

    /// <summary>A record's or a user's display name.</summary>
    internal static string Ad(Uygulama app, string tablo, long id) => tablo == "kullanici" ? app.KullaniciAdi(id) : app.GorunumAdi(tablo, id);

    /// <summary>A stored value for display: a choice badge, a link's record (or user) name, a number or text.</summary>
    internal static object Deger(Uygulama app, string tablo, string alan, object? v, bool secimli) {
        if (Cevir.NullVeyaBos(v)) return "—";
        if (secimli) return Ui.SecimRozeti(app, tablo, alan, v);
        if (app.BagliTablo(tablo, alan) is { } hedef && Cevir.Tam(v) is var id and not 0)
            return hedef == "kullanici" ? app.KullaniciAdi(id) : Ui.Baglanti(Ad(app, hedef, id), () => Gezgin.Ac(hedef, id));
        return v is decimal or double ? Tr.SayiKisa(v, 4) : Cevir.Metin(v);
    }

    /// <summary>Rows as a table: the first stored columns, the computed ones and the Sanal values; a click opens the record.</summary>
    internal static TabloGorunumu KayitTablosu(Uygulama app, string tablo, List<Kayit> satirlar, bool renkli) {
        var kolonlar = app.Kolonlar(tablo);
        var alanlar = kolonlar.Where(k => !k.Hesaplanan && !Gizli(k.Ad)).Take(8).Concat(kolonlar.Where(k => k.Hesaplanan)).Select(k => k.Ad)
            .Concat(app.Davranis.Sanallar.TryGetValue(tablo, out var l) ? l.Select(x => x.Alan) : Enumerable.Empty<string>()).ToList();
        var secimli = alanlar.ToDictionary(a => a, a => app.Secenekler(tablo, a).Count > 0);
        var renk = renkli && app.Davranis.SatirRenkleri.TryGetValue(tablo, out var r) ? r : null;
        return Ui.TabloKur(alanlar.Select(a => new TabloSutunu(Baslik(a), satirlar.Any(k => k[a] is decimal or double or long) && !a.EndsWith("_id", StringComparison.Ordinal))).ToList(),
            satirlar.Select(k => alanlar.Select(a => (object?)Deger(app, tablo, a, k[a], secimli[a])).ToList()).ToList(), null,
            i => Gezgin.Ac(tablo, satirlar[i].Id), "Kayıt yok.", true, null, true, renk == null ? null : i => renk(satirlar[i], app));
    }

    /// <summary>The list of a table: rows from Listele (ListeKosul, Sanal values), coloured by SatirRengi.</summary>
    internal static SayfaIcerigi Liste(Uygulama app, string tablo) {
        var satirlar = app.Listele(tablo, null, null, 500);
        var s = new SayfaIcerigi(Ui.GenisTablo(KayitTablosu(app, tablo, satirlar, true), 1000), Baslik(tablo)) {
            AltBaslik = satirlar.Count == 500 ? "Son 500 kayıt" : satirlar.Count.ToString(CultureInfo.InvariantCulture) + " kayıt",
        };
        s.Aksiyonlar.Add(Ui.Buton("Yeni kayıt", "ana", "ekle", () => { if (Gezgin.YeniKayit(tablo) is long id) Gezgin.Ac(tablo, id); }));
        return s;
    }
}

/// <summary>The main window: navigation on the left, notices on top, the current view.</summary>
internal sealed class AnaPencere : Window {
    private readonly Uygulama app;
    private readonly Sahne sahne = new();
    private readonly Yigin bildirimler = Ui.Dikey(6);

    internal AnaPencere(ArayuzSektoru sektor, Uygulama app) {
        this.app = app;
        Gezgin.App = app;
        Gezgin.Pencere = this;
        app.BildirimHedefi = Bildir;
        string firma = app.Ayar("firma_adi", "");
        Title = sektor.Marka.Ad + " — " + firma;
        Width = 1440;
        Height = 920;
        WindowStartupLocation = WindowStartupLocation.CenterScreen;

        var ad = Ui.Yazi(sektor.Marka.Ad, false, 20, true);
        ad.Foreground = Ui.Firca("ana");
        var nav = Ui.Dikey(2, ad, Ui.Yazi(firma, true, 12, false, true),
            Ui.Yazi(app.KullaniciAdi(app.Kimlik.KullaniciId) + " · " + (app.Kimlik.Yonetici ? "yönetici" : app.Kimlik.Rol), true, 12, false, true));
        void Bag(string metin, string? ikon, Action ac) {
            var b = Ui.Buton(metin, "hayalet", ikon, ac);
            b.HorizontalAlignment = HorizontalAlignment.Stretch;
            b.HorizontalContentAlignment = HorizontalAlignment.Left;
            nav.Children.Add(b);
        }
        void Grup(string baslik) { var t = Ui.UstBaslik(baslik); t.Margin = new Thickness(8, 16, 0, 4); nav.Children.Add(t); }
        Grup("Genel");
        Bag("Pano", "hedef", Pano);
        Grup("Sayfalar");
        foreach (var s in app.Davranis.Sayfalar.Keys) Bag(Pencere.Baslik(s), null, () => SayfaAc(s, new()));
        Grup("Raporlar");
        foreach (var r in app.Davranis.Raporlar.Keys) Bag(Pencere.Baslik(r), null, () => RaporAc(r));
        Grup("Kayıtlar");
        foreach (var t in app.Tablolar) Bag(Pencere.Baslik(t), null, () => Liste(t));
        Grup("Yönetim");
        if (app.Kimlik.Yonetici) {
            Bag("Kullanıcılar", "kullanicilar", () => Yonet("Kullanıcılar", Yonetim.Kullanicilar));
            Bag("Ayarlar", "alet", () => Yonet("Ayarlar", Yonetim.Ayarlar));
        }
        Bag("İşlem kaydı", "liste", () => Yonet("İşlem kaydı", Yonetim.IslemKaydi));

        var sol = new ScrollViewer { Content = nav, Width = 250, Padding = new Thickness(12), Background = Brushes.White,
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto };
        DockPanel.SetDock(sol, Dock.Left);
        bildirimler.Margin = new Thickness(20, 8, 20, 0);
        DockPanel.SetDock(bildirimler, Dock.Top);
        Content = new DockPanel { Children = { sol, bildirimler, sahne } };
        Closed += (_, _) => { Sahne.Acik.Remove(sahne); Gezgin.Pencere = null; app.BildirimHedefi = null; };
        Pano();
    }

    /// <summary>The dashboard: the sector's panels, then a record count per table.</summary>
    private void Pano() => sahne.Goster("Pano", null, 0, () => {
        var y = Ui.Dikey(16);
        foreach (var p in app.Davranis.PanoOzeller.OrderBy(p => p.Sira)) if (p.Ciz(app) is UIElement e) y.Children.Add(Ui.Kart(e));
        y.Children.Add(Ui.Kart(Ui.Izgara(app.Tablolar.Select(t => (UIElement)Ui.Istatistik(Pencere.Baslik(t),
            app.Say(t).ToString(CultureInfo.InvariantCulture), "liste", "ana", null, () => Liste(t))), 0, 12, 190), "Kayıt sayıları"));
        return new SayfaIcerigi(y, "Pano") { AltBaslik = app.Ayar("firma_adi", "") };
    });

    internal void SayfaAc(string ad, Dictionary<string, string> parametreler) {
        if (!app.Davranis.Sayfalar.TryGetValue(ad, out var sayfa)) { Bildir("hata", "Sayfa bulunamadı: " + ad); return; }
        sahne.Goster(Pencere.Baslik(ad), null, 0, sahne.Sayfa(app, sayfa, parametreler));
        Activate();
    }

    private void RaporAc(string ad) => sahne.Goster(Pencere.Baslik(ad), null, 0, sahne.Sayfa(app, app.Davranis.Raporlar[ad], new()));

    private void Yonet(string baslik, Func<Uygulama, SayfaIcerigi> ciz) => sahne.Goster(baslik, null, 0, () => ciz(app));

    private void Liste(string tablo) => sahne.Goster(Pencere.Baslik(tablo), tablo, 0, () => Pencere.Liste(app, tablo));

    /// <summary>A notice banner on top; it goes away after a while or when clicked.</summary>
    internal void Bildir(string tur, string mesaj) {
        var b = Ui.Uyari(mesaj, tur);
        b.Cursor = Cursors.Hand;
        bildirimler.Children.Add(b);
        var t = new DispatcherTimer { Interval = TimeSpan.FromSeconds(tur == "hata" ? 12 : 6) };
        void Kapat() { t.Stop(); bildirimler.Children.Remove(b); }
        t.Tick += (_, _) => Kapat();
        b.MouseLeftButtonUp += (_, _) => Kapat();
        t.Start();
    }
}
