// Stand-in for the absent CY framework (the record view and the edit form, CY.Arayuz), written from its callers in src/.
using System.Data;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using CY.Belge;
using CY.Veri;

namespace CY.Arayuz;

/// <summary>A record in its own window: fields with Sanal values, the DetayEk extras, lines, documents, edit and delete.</summary>
internal static class KayitGorunumu {
    internal static void Ac(Uygulama app, string tablo, long id) {
        var sahne = new Sahne();
        var w = new Window { Title = Pencere.Baslik(tablo), Content = sahne, Width = 1100, Height = 820, WindowStartupLocation = WindowStartupLocation.CenterScreen };
        w.Closed += (_, _) => Sahne.Acik.Remove(sahne);
        sahne.Goster(Pencere.Baslik(tablo), tablo, id, () => Ciz(app, tablo, id, w));
        w.Show();
    }

    private static SayfaIcerigi Ciz(Uygulama app, string tablo, long id, Window w) {
        var k = app.Getir(tablo, id);
        if (k == null) return new SayfaIcerigi(Ui.Bos("Kayıt bulunamadı; silinmiş olabilir.", "uyari"));
        var ciftler = k.Keys.Where(a => a != "id").Select(a =>
            new KeyValuePair<string, object>(Pencere.Baslik(a), Pencere.Deger(app, tablo, a, k[a], app.Secenekler(tablo, a).Count > 0))).ToList();
        var govde = Ui.Dikey(16, Ui.Kart(Ui.TanimListesi(ciftler, 3)));
        if (app.Davranis.DetayEkleri.TryGetValue(tablo, out var ekler))
            foreach (var ek in ekler) if (ek(k, app) is UIElement e) govde.Children.Add(Ui.Kart(e));
        if (app.KalemTablosu(tablo) is string kt)
            govde.Children.Add(Ui.Kart(Ui.GenisTablo(Pencere.KayitTablosu(app, kt, app.Kalemler(tablo, id), false), 900), "Satırlar"));
        var s = new SayfaIcerigi(govde, app.GorunumAdi(tablo, id)) { AltBaslik = Pencere.Baslik(tablo) };
        foreach (var b in BelgeServisi.Belgeler(app, tablo, k)) s.Aksiyonlar.Add(Ui.Buton(BelgeServisi.Baslik(b), "ikincil", "yazdir", () => Gezgin.Yazdir(tablo, id, b)));
        s.Aksiyonlar.Add(Ui.Buton("Düzenle", "ana", "duzenle", () => Gezgin.Duzenle(tablo, id)));
        s.Aksiyonlar.Add(Ui.Buton("Sil", "tehlike", null, () => Sil(app, tablo, id, w)));
        return s;
    }

    /// <summary>Deletes after a question; a SilOnce refusal (Hata) is shown and the record stays.</summary>
    private static void Sil(Uygulama app, string tablo, long id, Window w) {
        if (!Ileti.Sor(app.GorunumAdi(tablo, id) + " silinsin mi?", "Kaydı sil", "Sil", "Vazgeç")) return;
        try { app.Sil(tablo, id); }
        catch (Hata h) { MessageBox.Show(w, h.Message, "Silinemedi", MessageBoxButton.OK, MessageBoxImage.Warning); return; }
        KayitIslemleri.Duyur(tablo, 0);
        w.Close();
    }
}

/// <summary>The edit form of a record, also the new-record form: one field per column (computed ones read-only), a grid for the lines.</summary>
internal static class DuzenlemeFormu {
    private static readonly string[] UzunAlanlar = { "not", "aciklama", "talimat", "liste", "uyari", "gerekce", "olcum", "adres", "ozet" };

    /// <summary>The saved record's id, or null when the form was closed without saving.</summary>
    internal static long? Ac(Uygulama app, string tablo, long? id, Dictionary<string, string>? varsayilan) {
        var k = id is long i ? app.Getir(tablo, i) ?? throw new Hata("Kayıt bulunamadı.") : app.Varsayilanlar(tablo);
        if (varsayilan != null) foreach (var (a, v) in varsayilan) k[a] = v;
        var okuyucular = new List<(string Ad, Func<object?> Oku)>();
        var alanlar = new List<(UIElement, AlanGenisligi)>();
        foreach (var (ad, tur, hesaplanan) in app.Kolonlar(tablo)) {
            if (Pencere.Gizli(ad)) continue;
            string etiket = Pencere.Baslik(ad);
            object? v = k[ad];
            if (hesaplanan) {
                var h = Ui.Metin(etiket, Pencere.Deger(app, tablo, ad, v, false) as string);
                h.Kutu.IsReadOnly = true;
                alanlar.Add((h, AlanGenisligi.Yarim));
            } else if (Secenekleri(app, tablo, ad, v) is { } secenekler) {
                var s = Ui.Secim(etiket, secenekler, Cevir.NullVeyaBos(v) ? null : Cevir.Metin(v), "—", secenekler.Count > 20);
                okuyucular.Add((ad, () => Donustur(s.SeciliDeger, tur, etiket)));
                alanlar.Add((s, AlanGenisligi.Yarim));
            } else if (tur is "TEXT" or "" or "TARIH" or "ZAMAN") {
                bool uzun = UzunAlanlar.Any(ad.Contains);
                var m = uzun ? Ui.UzunMetin(etiket, Cevir.Metin(v)) : Ui.Metin(etiket, Cevir.Metin(v), tur == "TARIH" ? "gg.aa.yyyy" : tur == "ZAMAN" ? "gg.aa.yyyy ss:dd" : null);
                okuyucular.Add((ad, () => tur is "TARIH" or "ZAMAN" ? Donustur(m.Deger, tur, etiket) : m.Deger is { Length: > 0 } d ? d : null));
                alanlar.Add((m, uzun ? AlanGenisligi.Tam : AlanGenisligi.Yarim));
            } else {
                var n = Ui.Sayi(etiket, Cevir.NullVeyaBos(v) ? null : Cevir.Ondalik(v), tur == "INTEGER" ? 0 : 6);
                n.SabitBasamak = false;
                okuyucular.Add((ad, () => tur == "INTEGER" && n.Deger is decimal d ? (long)Math.Round(d) : n.Deger));
                alanlar.Add((n, AlanGenisligi.Yarim));
            }
        }

        // The lines: a grid over a table of texts, kept with their ids so Kaydet updates, adds and removes them.
        string? kt = app.KalemTablosu(tablo);
        var kk = kt == null ? new List<(string Ad, string Tur, bool Hesaplanan)>() : app.Kolonlar(kt).Where(c => !Pencere.Gizli(c.Ad) && c.Ad != tablo + "_id").ToList();
        DataTable? dt = null;
        DataGrid? grid = null;
        if (kt != null) {
            dt = new DataTable();
            dt.Columns.Add("id");
            foreach (var c in kk) dt.Columns.Add(c.Ad);
            foreach (var r in id is long j ? app.Kalemler(tablo, j) : new List<Kayit>())
                dt.Rows.Add(new object?[] { r.Id.ToString(CultureInfo.InvariantCulture) }.Concat(kk.Select(c => (object?)Yaz(r[c.Ad]))).ToArray());
            grid = new DataGrid { ItemsSource = dt.DefaultView, AutoGenerateColumns = false, CanUserAddRows = true, CanUserDeleteRows = true,
                MinHeight = 140, MaxHeight = 380, HeadersVisibility = DataGridHeadersVisibility.Column };
            foreach (var c in kk)
                grid.Columns.Add(Secenekleri(app, kt, c.Ad, null) is { } s
                    ? new DataGridComboBoxColumn { Header = Pencere.Baslik(c.Ad), ItemsSource = s, SelectedValuePath = "Deger", DisplayMemberPath = "Ad", SelectedValueBinding = new Binding(c.Ad) }
                    : new DataGridTextColumn { Header = Pencere.Baslik(c.Ad), Binding = new Binding(c.Ad), IsReadOnly = c.Hesaplanan });
            alanlar.Add((Ui.Dikey(4, Ui.Yazi("Satırlar (silmek için satırı seçip Delete'e basın)", true, 12), grid), AlanGenisligi.Tam));
        }

        long? sonuc = null;
        var w = new Window { Title = Pencere.Baslik(tablo) + (id == null ? " — yeni kayıt" : " — düzenle"), Width = 920, Height = 780,
            Owner = Gezgin.EtkinPencere(), WindowStartupLocation = WindowStartupLocation.CenterOwner, Background = Ui.Zemin };
        var hata = Ui.Uyari("", "hata");
        hata.Visibility = Visibility.Collapsed;
        void Kaydet() {
            grid?.CommitEdit(DataGridEditingUnit.Row, true);
            var veri = new Kayit();
            if (varsayilan != null) foreach (var (a, v) in varsayilan) veri[a] = v;
            try {
                foreach (var (a, oku) in okuyucular) veri[a] = oku();
                var kalemler = dt?.Rows.Cast<DataRow>().Where(r => r.RowState != DataRowState.Deleted).Select(r => {
                    var x = new Kayit();
                    if (r["id"] is string rid && rid.Length > 0) x["id"] = Cevir.Tam(rid);
                    foreach (var c in kk.Where(c => !c.Hesaplanan)) x[c.Ad] = Donustur(r[c.Ad] as string, c.Tur, Pencere.Baslik(c.Ad));
                    return x;
                }).ToList();
                sonuc = app.Kaydet(tablo, veri, id, kalemler);
            } catch (Exception e) when (e is Hata or DogrulamaHatasi) {
                ((TextBlock)hata.Child).Text = Gezgin.HataMetni(e);
                hata.Visibility = Visibility.Visible;
                return;
            }
            KayitIslemleri.Duyur(tablo, sonuc.Value);
            w.DialogResult = true;
        }
        var butonlar = Ui.Yatay(8, Ui.Buton("Kaydet", "ana", "kaydet", Kaydet), Ui.Buton("Vazgeç", "ikincil", null, w.Close));
        butonlar.Margin = new Thickness(20, 10, 20, 16);
        hata.Margin = new Thickness(20, 10, 20, 0);
        DockPanel.SetDock(butonlar, Dock.Bottom);
        DockPanel.SetDock(hata, Dock.Bottom);
        w.Content = new DockPanel { Children = { butonlar, hata, new ScrollViewer { Content = Ui.Form(alanlar.ToArray()), Padding = new Thickness(20),
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto } } };
        return w.ShowDialog() == true ? sonuc : null;
    }

    /// <summary>A field's options: the schema's choice list, or the records (or users) a link column points at.</summary>
    private static List<SecimOgesi>? Secenekleri(Uygulama app, string tablo, string alan, object? deger) {
        var s = app.Secenekler(tablo, alan);
        if (s.Count > 0) return s.Select(x => new SecimOgesi(x.Deger, x.Ad)).ToList();
        if (app.BagliTablo(tablo, alan) is not { } hedef) return null;
        var idler = hedef == "kullanici" ? app.Kullanicilar(false).Keys.ToList() : app.Db.KolonTam($"SELECT `id` FROM {app.Db.Q(hedef)} ORDER BY `id` DESC LIMIT 1000");
        if (Cevir.Tam(deger) is var mevcut and not 0 && !idler.Contains(mevcut)) idler.Add(mevcut);
        return idler.Select(i => new SecimOgesi(i.ToString(CultureInfo.InvariantCulture), Pencere.Ad(app, hedef, i))).ToList();
    }

    /// <summary>A line value as the grid shows it (decimal comma).</summary>
    private static string Yaz(object? v) => v is decimal or double ? Ui.SayiYaz(Cevir.Ondalik(v), 6) : Cevir.Metin(v);

    /// <summary>An entered text as the column's type; empty is null; a date that cannot be read is refused.</summary>
    private static object? Donustur(string? s, string tur, string etiket) => string.IsNullOrWhiteSpace(s) ? null
        : tur is "TARIH" or "ZAMAN" ? Tr.TarihCoz(s)?.ToString(tur == "TARIH" ? "yyyy-MM-dd" : "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture)
            ?? throw new Hata(etiket + ": tarih okunamadı (gg.aa.yyyy" + (tur == "ZAMAN" ? " ss:dd" : "") + ").")
        : tur is "TEXT" or "" ? s : Tr.SayiCoz(s) is decimal d ? (tur == "INTEGER" ? (long)Math.Round(d) : d) : null;
}
