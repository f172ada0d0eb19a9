/*
 * Checks the HTML of the "uretim-foyu", "coa" and "fason-teklif" documents written for demo
 * records. Each test picks a record by its status and writes the document through Oku. It then
 * looks for exact fragments built with the same Tr formatting calls, so a formatting change on
 * either side breaks the match.
 */
using CY.Belge;
using CY.Veri;

namespace Formuliz.Tests;

/// <summary>The three documents, written through BelgeServisi.Yaz on demo records.</summary>
public class BelgeTestleri {
    /// <summary>
    /// Yaz returns a path on success and null when the document is refused; the NotNull check makes
    /// a refusal fail here rather than as a file-read error.
    /// </summary>
    private static string Oku(Uygulama app, string tablo, long id, string belge) {
        var yol = BelgeServisi.Yaz(app, tablo, id, belge);
        Assert.NotNull(yol);
        return File.ReadAllText(yol);
    }

    [Fact]
    public void UretimFoyuPartiNoVeTartimlariTasir() {
        var app = Ortam.Demo();
        var e = app.Listele("uretim_emri", new Kosul { ["durum"] = "tamamlandi" }).First();
        var html = Oku(app, "uretim_emri", e.Id, "uretim-foyu");
        Assert.Contains("<h1>Üretim Kayıt Föyü</h1>", html);
        Assert.Contains("<b>" + e.Metin("parti_no") + "</b>", html);
        var kalemler = app.Kalemler("uretim_emri", e.Id);
        Assert.NotEmpty(kalemler);
        // Each weighed quantity must appear in a right-aligned cell with three decimals, formatted
        // exactly as Tr.SayiBicim does it.
        foreach (var s in kalemler) Assert.Contains("<td class=\"sag\">" + Tr.SayiBicim(s["tartilan_kg"], 3) + "</td>", html);
        Assert.Contains("%" + Tr.SayiKisa(e["verim_yuzde"], 1), html);
    }

    [Fact]
    public void CoaYalnizUygunVeyaSartliAnalizeBasilir() {
        var app = Ortam.Demo();
        var red = app.Listele("kalite_analiz", new Kosul { ["karar"] = "uygun_degil" }).First();
        // A rejected analysis gets no certificate: Yaz returns null instead of a path.
        Assert.Null(BelgeServisi.Yaz(app, "kalite_analiz", red.Id, "coa"));
        // The analysis needs both a lot and result lines, since the certificate prints the lot
        // number and one row per parameter.
        var a = app.Listele("kalite_analiz", new Kosul { ["karar"] = "uygun" }).First(x => !x.Bos("lot_id") && app.Kalemler("kalite_analiz", x.Id).Count > 0);
        var html = Oku(app, "kalite_analiz", a.Id, "coa");
        Assert.Contains("<b>" + Fz.Satir(app, "lot", a["lot_id"])!.Metin("lot_no") + "</b>", html);
        foreach (var s in app.Kalemler("kalite_analiz", a.Id)) Assert.Contains(BelgeYaziciMetni(s.Metin("parametre")), html);
        Assert.Contains("<b>UYGUN</b>", html);
    }

    [Fact]
    public void FasonTeklifKarAltSinirindaOnaysizYalnizUyariyiGosterir() {
        var app = Ortam.Demo();
        // A quote under 20 % margin without manager approval shows only the info box and leaves
        // out the product and price section.
        var t = app.Listele("siparis", new Kosul { ["durum"] = "teklif" }).First(x => x.Ondalik("kar_yuzde") < 20m);
        var html = Oku(app, "siparis", t.Id, "fason-teklif");
        Assert.Contains("class=\"bilgi\"", html);
        Assert.DoesNotContain("Ürün ve fiyatlar", html);

        // Setting yonetici_onayi to 1 and re-reading the order makes the same document drop the
        // warning and print line amounts, totals and the total in words.
        app.Kaydet("siparis", new Kayit { ["yonetici_onayi"] = 1 }, t.Id);
        t = app.Getir("siparis", t.Id)!;
        html = Oku(app, "siparis", t.Id, "fason-teklif");
        Assert.DoesNotContain("class=\"bilgi\"", html);
        foreach (var k in app.Kalemler("siparis", t.Id)) Assert.Contains(Tr.ParaBicim(k["tutar"], "₺"), html);
        Assert.True(t.Ondalik("genel_toplam") > 0);
        Assert.Contains(Tr.ParaBicim(t["ara_toplam"], "₺"), html);
        Assert.Contains(Tr.ParaBicim(t["kdv_tutar"], "₺"), html);
        Assert.Contains("<td>" + Tr.ParaBicim(t["genel_toplam"], "₺") + "</td>", html);
        Assert.Contains("Yalnız " + Tr.Yaziyla(t.Ondalik("genel_toplam")), html);
    }

    /// <summary>
    /// Escapes only &amp;, &lt; and &gt;; &amp; goes first so the entities inserted for &lt; and
    /// &gt; are not escaped a second time.
    /// </summary>
    private static string BelgeYaziciMetni(string s) => s.Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;");
}
