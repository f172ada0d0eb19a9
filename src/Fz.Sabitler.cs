/*
 * Holds shared lookup tables: material type groups, annex keys and their display names,
 * product-type factors, required document types, stability condition schedules with their labels,
 * and a name-normalising pattern. PozitifListe values are keys of EkAdlari, and StabilitePlani
 * condition codes are keys of KosulAdlari, so the tables must be changed together. Everything is
 * static and readonly; the dictionaries are exposed as read-only interfaces.
 */
using System.Globalization;
using System.Text.RegularExpressions;

namespace Formuliz;

public static partial class Fz
{
    public static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

    public static readonly string[] HammaddeTurleri =
        { "hammadde", "parfum_esans", "aktif_madde", "koruyucu", "renklendirici", "uv_filtre", "su" };

    public static readonly string[] AmbalajTurleri = { "ambalaj_birincil", "ambalaj_ikincil", "etiket" };

    /// <summary>
    /// Maps three material types to annex keys; each value must exist in EkAdlari to get a display
    /// name.
    /// </summary>
    public static readonly IReadOnlyDictionary<string, string> PozitifListe = new Dictionary<string, string>
    {
        ["koruyucu"] = "ek5_koruyucu",
        ["renklendirici"] = "ek4_renklendirici",
        ["uv_filtre"] = "ek6_uv_filtre",
    };

    public static readonly IReadOnlyDictionary<string, string> EkAdlari = new Dictionary<string, string>
    {
        ["ek2_yasakli"] = "Ek-2 (yasaklı)",
        ["ek3_kisitli"] = "Ek-3 (kısıtlı)",
        ["ek4_renklendirici"] = "Ek-4 (renklendirici)",
        ["ek5_koruyucu"] = "Ek-5 (koruyucu)",
        ["ek6_uv_filtre"] = "Ek-6 (UV filtre)",
        ["alerjen_parfum"] = "Parfüm alerjeni",
        ["ic_politika"] = "İç politika",
    };

    /// <summary>
    /// Maps product-type keys to a display name and the two decimals Gunluk and Kalicilik. Entries
    /// are looked up by key.
    /// </summary>
    public static readonly IReadOnlyDictionary<string, SccsTipi> Sccs = new Dictionary<string, SccsTipi>
    {
        ["vucut_losyonu"] = new SccsTipi("Vücut losyonu", 7.82m, 1.0m),
        ["yuz_kremi"] = new SccsTipi("Yüz kremi", 1.54m, 1.0m),
        ["el_kremi"] = new SccsTipi("El kremi", 2.16m, 1.0m),
        ["sampuan"] = new SccsTipi("Şampuan", 10.46m, 0.01m),
        ["sac_kremi"] = new SccsTipi("Saç kremi", 3.92m, 0.01m),
        ["dus_jeli"] = new SccsTipi("Duş jeli", 18.67m, 0.01m),
        ["sivi_sabun"] = new SccsTipi("Sıvı el sabunu", 20.00m, 0.01m),
        ["deodorant"] = new SccsTipi("Deodorant (roll-on)", 1.50m, 1.0m),
        ["ruj"] = new SccsTipi("Ruj / dudak ürünü", 0.057m, 1.0m),
        ["dis_macunu"] = new SccsTipi("Diş macunu (yetişkin)", 2.75m, 0.05m),
    };

    /// <summary>
    /// Fifteen document type keys with their display titles, in display order.
    /// </summary>
    public static readonly (string tur, string ad)[] UbdBelgeleri =
    {
        ("urun_tanimi", "Ürün tanımı ve sorumlu kişi bilgisi"),
        ("kantitatif_formul", "Kalitatif ve kantitatif formül"),
        ("hammadde_spesifikasyon_gbf", "Hammadde spesifikasyonları ve GBF"),
        ("guvenlilik_raporu_a", "Güvenlilik raporu — Bölüm A"),
        ("guvenlilik_raporu_b", "Güvenlilik raporu — Bölüm B (değerlendirme)"),
        ("uretim_yontemi_gmp", "Üretim yöntemi ve ISO 22716 beyanı"),
        ("stabilite_raporu", "Stabilite raporu"),
        ("mikrobiyoloji", "Mikrobiyolojik kalite (ISO 17516)"),
        ("challenge_testi", "Koruyucu etkinlik testi (ISO 11930)"),
        ("ambalaj_uyumluluk", "Ambalaj uyumluluğu"),
        ("etiket_metni", "Etiket metni ve görseli"),
        ("iddia_kaniti", "Ürün iddialarının kanıtı"),
        ("hayvan_deneyi_beyani", "Hayvan deneyi beyanı"),
        ("istenmeyen_etki_verisi", "İstenmeyen etki verileri"),
        ("dermatolojik_test", "Dermatolojik test (isteğe bağlı)"),
    };

    /// <summary>
    /// Each condition code, which is also a key of KosulAdlari, is paired with its integer time
    /// points in ascending order.
    /// </summary>
    public static readonly (string, int[])[] StabilitePlani =
    {
        ("c25", new[] { 0, 1, 3, 6, 12 }),
        ("c4", new[] { 1, 3 }),
        ("c40", new[] { 1, 2, 3 }),
        ("donma", new[] { 1 }),
    };

    public static readonly IReadOnlyDictionary<string, string> KosulAdlari = new Dictionary<string, string>
    {
        ["yok"] = "—",
        ["c4"] = "4 °C",
        ["c25"] = "25 °C / %60 BN",
        ["c40"] = "40 °C / %75 BN",
        ["donma"] = "Donma-çözünme (3 döngü)",
    };

    private static readonly string[] FormulImzaAlanlari =
        { "faz", "malzeme_id", "miktar_turu", "yuzde" };
    /// <summary>
    /// Matches runs of any characters other than letters, digits and slash. The pattern is compiled
    /// once and reused.
    /// </summary>
    private static readonly Regex NormDeseni = new(@"[^\p{L}\p{N}/]+", RegexOptions.Compiled);

    public sealed record SccsTipi(string Ad, decimal Gunluk, decimal Kalicilik);
}
