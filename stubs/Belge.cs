// Stand-in for the absent CY framework (documents: CY.Belge), written from its callers in src/.
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using CY.Veri;

namespace CY.Belge;

public record Imza(string Unvan, string? Ad = null);

public static class BelgeBicim {
    /// <summary>User text: `\` and `*` get a backslash, so **…** in it stays literal; the writer turns them back.</summary>
    public static string Kacis(string metin) => metin.Replace("\\", "\\\\").Replace("*", "\\*");
}

/// <summary>Writes one document as an HTML page; every text goes through Metin (HTML-encoded, **bold**, line ends).</summary>
public class BelgeYazici {
    private readonly StringBuilder sb = new();
    private readonly string baslik, firma;

    internal BelgeYazici(string baslik, string firma) { this.baslik = baslik; this.firma = firma; }

    internal static string Metin(string? s) {
        var h = (s ?? "").Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;").Replace("\"", "&quot;")
            .Replace("\\\\", "\u0001").Replace("\\*", "\u0002");
        h = Regex.Replace(h, @"\*\*(.+?)\*\*", "<b>$1</b>", RegexOptions.Singleline);
        return h.Replace("\u0002", "*").Replace("\u0001", "\\").Replace("\r", "").Replace("\n", "<br>");
    }

    internal BelgeYazici Yaz(string html) { sb.Append(html); return this; }

    public void IkiSutun(Action<BelgeYazici> sol, Action<BelgeYazici> sag) {
        sb.Append("<div class=\"iki\"><div>"); sol(this);
        sb.Append("</div><div>"); sag(this); sb.Append("</div></div>\n");
    }

    public void Kutu(string baslik, Action<BelgeYazici> icerik) {
        sb.Append("<div class=\"kutu\"><h3>").Append(Metin(baslik)).Append("</h3>"); icerik(this); sb.Append("</div>\n");
    }

    public void TanimTablosu(IEnumerable<(string Etiket, string Deger)> satirlar) => Ciftler("tanim", satirlar);

    public void Toplamlar(IEnumerable<(string Etiket, string Deger)> satirlar) => Ciftler("toplam", satirlar);

    private void Ciftler(string sinif, IEnumerable<(string Etiket, string Deger)> satirlar) {
        sb.Append("<table class=\"").Append(sinif).Append("\">");
        foreach (var (e, d) in satirlar) sb.Append("<tr><th>").Append(Metin(e)).Append("</th><td>").Append(Metin(d)).Append("</td></tr>");
        sb.Append("</table>\n");
    }

    public void Bolum(string baslik) => sb.Append("<h2>").Append(Metin(baslik)).Append("</h2>\n");

    public void UzunMetin(string baslik, string metin) =>
        sb.Append("<h3>").Append(Metin(baslik)).Append("</h3><p>").Append(Metin(metin)).Append("</p>\n");

    public void Not(string metin) => sb.Append("<p class=\"not\">").Append(Metin(metin)).Append("</p>\n");

    public void BilgiKutusu(string metin) => sb.Append("<div class=\"bilgi\">").Append(Metin(metin)).Append("</div>\n");

    public void Imzalar(params Imza[] imzalar) {
        sb.Append("<table class=\"imzalar\"><tr>");
        foreach (var i in imzalar) sb.Append("<td><div class=\"cizgi\"></div>").Append(Metin(i.Unvan)).Append("<br><b>").Append(Metin(i.Ad)).Append("</b></td>");
        sb.Append("</tr></table>\n");
    }

    internal string Html() => "<!DOCTYPE html>\n<html lang=\"tr\"><head><meta charset=\"utf-8\"><title>" + Metin(baslik) + "</title><style>\n"
        + "@page{size:A4;margin:12mm} body{font:10pt Arial,sans-serif;color:#222;margin:12mm} @media print{body{margin:0}}\n"
        + ".ust{display:flex;justify-content:space-between;align-items:baseline;border-bottom:2px solid #222;margin-bottom:10px}\n"
        + "h1{font-size:16pt;margin:0 0 6px} .firma{font-weight:bold;color:#555} h2{font-size:12pt;border-bottom:1px solid #999;margin:14px 0 6px} h3{font-size:10pt;margin:0 0 4px}\n"
        + "table{border-collapse:collapse;width:100%} th{text-align:left} tr{break-inside:avoid}\n"
        + ".veri th,.veri td{border:1px solid #999;padding:3px 5px;vertical-align:top} .veri th{background:#eee} .veri .sag{text-align:right}\n"
        + ".tanim th{font-weight:normal;color:#555;width:38%;padding:2px 6px 2px 0;vertical-align:top}\n"
        + ".iki{display:flex;gap:10px} .iki>div{flex:1} .kutu{border:1px solid #999;padding:6px 8px;margin:6px 0;break-inside:avoid}\n"
        + ".bilgi{border:1px solid #c90;background:#fff6d8;padding:8px;margin:6px 0} .not{font-size:8.5pt;color:#555}\n"
        + ".toplam{width:45%;margin:8px 0 8px auto} .toplam td{text-align:right;padding:2px 6px} .toplam tr:last-child{font-weight:bold;border-top:1px solid #222}\n"
        + ".imzalar{margin-top:30px;break-inside:avoid} .imzalar td{width:1%;padding:0 12px;vertical-align:top} .cizgi{height:45px;border-bottom:1px solid #222;margin-bottom:4px}\n"
        + "</style></head><body>\n<div class=\"ust\"><h1>" + Metin(baslik) + "</h1><div class=\"firma\">" + Metin(firma) + "</div></div>\n"
        + sb + "</body></html>\n";
}

public static class BelgeServisi {
    /// <summary>Which table each document belongs to, and its title (src/ declares neither).</summary>
    private static readonly Dictionary<string, (string Tablo, string Baslik)> Tanimlar = new() {
        ["uretim-foyu"] = ("uretim_emri", "Üretim Kayıt Föyü"),
        ["coa"] = ("kalite_analiz", "Analiz Sertifikası (CoA)"),
        ["fason-teklif"] = ("siparis", "Fason Üretim Teklifi"),
    };

    internal static string Baslik(string belge) => Tanimlar.TryGetValue(belge, out var t) ? t.Baslik : belge;

    /// <summary>The documents registered for the table that their BelgeKosulu allows for k (no condition = allowed).</summary>
    public static IEnumerable<string> Belgeler(Uygulama app, string tablo, Kayit k) =>
        app.Davranis.BelgeYazicilar.Keys.Where(b => Tanimlar.TryGetValue(b, out var t) && t.Tablo == tablo
            && (!app.Davranis.BelgeKosullari.TryGetValue(b, out var kosul) || kosul(k, app))).ToList();

    /// <summary>Writes the document to "&lt;belge&gt;-&lt;id&gt;.html" in the temp folder and returns its path; null when not offered for the record.</summary>
    public static string? Yaz(Uygulama app, string tablo, long id, string belge) {
        var k = app.Getir(tablo, id);
        if (k == null || !Belgeler(app, tablo, k).Contains(belge)) return null;
        var b = new BelgeYazici(Baslik(belge), app.Ayar("firma_adi", ""));
        app.Davranis.BelgeYazicilar[belge](b, k, app);
        var yol = Path.Combine(Path.GetTempPath(), belge + "-" + id + ".html");
        File.WriteAllText(yol, b.Html(), Encoding.UTF8);
        return yol;
    }

    public static void TabloYaz(BelgeYazici b, IReadOnlyList<string> basliklar, IEnumerable<IReadOnlyList<string>> satirlar,
        IEnumerable<int>? sayisalSutunlar = null, object? p5 = null, float? satirYuksekligi = null) {
        var sag = new HashSet<int>(sayisalSutunlar ?? []);
        string Hucre(string etiket, int i, string s) => "<" + etiket + (sag.Contains(i) ? " class=\"sag\">" : ">") + BelgeYazici.Metin(s) + "</" + etiket + ">";
        var tr = satirYuksekligi is float h ? "<tr style=\"height:" + h.ToString(CultureInfo.InvariantCulture) + "px\">" : "<tr>";
        var sb = new StringBuilder("<table class=\"veri\"><thead><tr>");
        for (int i = 0; i < basliklar.Count; i++) sb.Append(Hucre("th", i, basliklar[i]));
        sb.Append("</tr></thead><tbody>");
        foreach (var satir in satirlar) {
            sb.Append(tr);
            for (int i = 0; i < satir.Count; i++) sb.Append(Hucre("td", i, satir[i]));
            sb.Append("</tr>");
        }
        b.Yaz(sb.Append("</tbody></table>\n").ToString());
    }
}
