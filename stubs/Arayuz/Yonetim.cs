// Stand-in for the absent CY framework (its own screens: users, settings and the audit trail; CY.Arayuz), written from its callers in src/.
using System.Windows;
using System.Windows.Controls;
using CY.Veri;

namespace CY.Arayuz;

/// <summary>The framework's own screens in the main window.</summary>
internal static class Yonetim {
    /// <summary>The users with their role and active flag; a new user; a user set inactive, or active again.</summary>
    internal static SayfaIcerigi Kullanicilar(Uygulama app) {
        var tablo = Ui.Tablo(new TabloSutunu[] { "Ad", "E-posta", "Rol", "Durum", "" },
            app.Db.Satirlar("SELECT * FROM kullanici ORDER BY ad").Select(k => new object?[] {
                k.Metin("ad"), k.Metin("eposta"), Ui.SecimRozeti(app, "kullanici", "rol", k["rol"]),
                Ui.Rozet(k.Bos("aktif") ? "Pasif" : "Aktif", k.Bos("aktif") ? "gri" : "yesil"),
                k.Id == app.Kimlik.KullaniciId ? null : Ui.Buton(k.Bos("aktif") ? "Etkinleştir" : "Pasif yap", "ikincil", null, () => {
                    app.Db.Sorgu("UPDATE kullanici SET aktif = ? WHERE id = ?", k.Bos("aktif") ? 1 : 0, k.Id);
                    KayitIslemleri.Duyur("kullanici", 0);
                }) }));
        var ad = Ui.Metin("Ad soyad", null);
        var eposta = Ui.Metin("E-posta", null);
        var sifre = new PasswordBox();
        var rol = Ui.Secim("Rol", app.Secenekler("kullanici", "rol").Select(r => new SecimOgesi(r.Deger, r.Ad)), null, "—");
        var ekle = Ui.Buton("Kullanıcı ekle", "ana", "ekle", () => {
            if (string.IsNullOrWhiteSpace(ad.Deger) || string.IsNullOrWhiteSpace(eposta.Deger) || sifre.Password.Length == 0 || rol.SeciliDeger == null)
                throw new Hata("Ad, e-posta, şifre ve rol gerekli.");
            if (app.Db.DegerTam("SELECT COUNT(*) FROM kullanici WHERE eposta = ?", eposta.Deger.Trim()) > 0) throw new Hata("Bu e-postayla bir kullanıcı var.");
            app.KullaniciOlustur(ad.Deger.Trim(), eposta.Deger.Trim(), sifre.Password, rol.SeciliDeger, null, null);
            KayitIslemleri.Duyur("kullanici", 0);
        });
        var form = Ui.Form((ad, AlanGenisligi.Yarim), (eposta, AlanGenisligi.Yarim), (Ui.Dikey(4, Ui.Yazi("Şifre", true, 12), sifre), AlanGenisligi.Yarim),
            (rol, AlanGenisligi.Yarim), (ekle, AlanGenisligi.Tam));
        return new SayfaIcerigi(Ui.Dikey(16, Ui.Kart(tablo), Ui.Kart(form, "Yeni kullanıcı")), "Kullanıcılar");
    }

    /// <summary>The settings the sector reads (the schema's ayar_tanimi), each with its meaning; saved with AyarYaz.</summary>
    internal static SayfaIcerigi Ayarlar(Uygulama app) {
        var alanlar = app.Db.Satirlar("SELECT anahtar, varsayilan, aciklama FROM ayar_tanimi ORDER BY rowid").Select(t => {
            var m = Ui.Metin(t.Metin("anahtar"), app.Ayar(t.Metin("anahtar"), t.Metin("varsayilan")));
            m.Children.Add(Ui.Ipucu(t.Metin("aciklama")));
            return (Tanim: t, Alan: m);
        }).ToList();
        var s = new SayfaIcerigi(Ui.Kart(Ui.Form(alanlar.Select(a => ((UIElement)a.Alan, AlanGenisligi.Yarim)).ToArray())), "Ayarlar");
        s.Aksiyonlar.Add(Ui.Buton("Kaydet", "ana", "kaydet", () => {
            foreach (var (t, m) in alanlar)
                if (m.Deger != app.Ayar(t.Metin("anahtar"), t.Metin("varsayilan"))) app.AyarYaz(t.Metin("anahtar"), m.Deger?.Trim());
            app.Bildir("basari", "Ayarlar kaydedildi.");
        }));
        return s;
    }

    /// <summary>The audit trail, newest first: time, user, the action's name, table, record and explanation.</summary>
    internal static SayfaIcerigi IslemKaydi(Uygulama app) {
        var tablo = Ui.Tablo(new TabloSutunu[] { "Zaman", "Kullanıcı", "İşlem", "Tablo", "Kayıt", new("Açıklama", false, "*", 240, true) },
            app.Db.Satirlar("SELECT * FROM islem_kaydi ORDER BY id DESC LIMIT 500").Select(k => new object?[] {
                Tr.TarihSaatBicim(k["zaman"]), app.KullaniciAdi(k.TamVeyaNull("kullanici_id")),
                app.Davranis.IslemAdlari.GetValueOrDefault(k.Metin("islem"), k.Metin("islem")), Pencere.Baslik(k.Metin("tablo")),
                Ui.Baglanti(app.GorunumAdi(k.Metin("tablo"), k.Tam("kayit_id")), () => Gezgin.Ac(k.Metin("tablo"), k.Tam("kayit_id"))), k.Metin("aciklama") }),
            null, null, "İşlem kaydı yok.");
        return new SayfaIcerigi(Ui.Kart(Ui.GenisTablo(tablo, 1000)), "İşlem kaydı") { AltBaslik = "Son 500 işlem" };
    }
}
