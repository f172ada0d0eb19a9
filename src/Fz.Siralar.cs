/*
 * Ranks check states from kontrol_edilmedi at -1 up to uygunsuz at 2, and lists the shipment
 * fields used for signatures.
 */
namespace Formuliz;

public static partial class Fz
{
    private static readonly Dictionary<string, int> DurumSirasi = new()
    {
        ["kontrol_edilmedi"] = -1, ["uygun"] = 0, ["uyari"] = 1, ["uygunsuz"] = 2,
    };

    private static readonly string[] SevkImzaAlanlari = { "urun_id", "lot_id", "adet" };
}
