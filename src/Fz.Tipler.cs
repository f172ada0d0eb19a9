namespace Formuliz;

using System.Collections.Generic;
using System.Linq;
using CY.Veri;

/// <summary>Formuliz kütüphanesi</summary>
public static partial class Fz
{
    /// <summary>Geri izlemede bir lotun tek girdisi: kaynak, lot, miktar, birim, kişi ve kontrol.</summary>
    public sealed record IzGirdisi(
        string Kaynak,
        long LotId,
        decimal Miktar,
        string Birim,
        long? Kisi,
        long? Kontrol);

    /// <summary>Geri izleme sonucu: lot, girdileri ve bağlı dolum, emir ve bulk kayıtları.</summary>
    public sealed class GeriIz
    {
        /// <summary>
        /// Lot and Girdiler always start as non-null empty objects, while Dolum, Emir and Bulk stay
        /// null until assigned.
        /// </summary>
        public Kayit Lot = new();
        public List<IzGirdisi> Girdiler = new();
        public Kayit Dolum;
        public Kayit Emir;
        public Kayit Bulk;
    }

    /// <summary>MRP ürün özeti: talep, mamul, üretilecek miktar ve bulk ihtiyacı.</summary>
    public sealed record MrpUrun(
        Kayit Urun,
        long Talep,
        decimal Mamul,
        long Uretilecek,
        decimal BulkGerek,
        decimal BulkVar,
        decimal BulkNet,
        string Termin);

    /// <summary>MRP malzeme özeti: brüt ihtiyaç, stok ve net ihtiyaç.</summary>
    public sealed record MrpMalzeme(
        Kayit Malzeme,
        decimal Brut,
        decimal Stok,
        decimal Net,
        bool MinAlti,
        bool Emanet,
        List<long> Cariler,
        string SonSiparis);

    /// <summary>MRP hesap sonucu.</summary>
    public sealed record MrpSonucu(
        List<MrpUrun> Urunler,
        List<MrpMalzeme> Malzemeler,
        List<string> Notlar);

    private sealed class Talep
    {
        public long Adet;
        /// <summary>
        /// Starts empty rather than null, so string use needs no null check.
        /// </summary>
        public string Termin = string.Empty;
        /// <summary>
        /// The readonly field keeps the list instance fixed; callers add to it rather than replace
        /// it.
        /// </summary>
        public readonly List<long> Cariler = new();
    }

    private sealed class Ihtiyac
    {
        public decimal Brut;
        public string Termin = string.Empty;
        /// <summary>
        /// Same rule as Talep.Cariler: the list instance is fixed and only its contents change.
        /// </summary>
        public readonly List<long> Cariler = new();
        public bool Emanet;
    }

    // Cari ve malzeme başına emanet hareketlerinin özeti.
    public sealed class EmanetSatiri
    {
        public long CariId;
        public long MalzemeId;
        public decimal Giris;
        public decimal Tuketim;
        public decimal Fire;
        public decimal Iade;
        public decimal Diger;
        public decimal Kalan;
        public decimal FireOrani;
        public decimal Izinli;
        public bool Asim;
    }

    /// <summary>Ölçüm davranış bağlamı — çağıranlar tarafından okunan bayraklar.</summary>
    public sealed record Baglam(string Kullanim, string Bolge, string Hedef, bool Sprey);

    /// <summary>Bir bileşeni (Inci) ve Cas numarasını ele alan tek madde satırı.</summary>
    public sealed class Madde
    {
        public decimal C;
        public decimal ParfumC;
        public decimal DigerC;
        public bool Nano;
        public bool Renk;
        public bool Alerjen;
        /// <summary>
        /// Null here means no value was given, which is distinct from zero.
        /// </summary>
        public decimal? Esik;
        public decimal? Max;
        public decimal? Noael;

        public string Anahtar = string.Empty;
        public string Inci = string.Empty;
        public string Cas = string.Empty;

        /// <summary>
        /// When no entry matches, FirstOrDefault returns the default tuple, whose Adi is null, so
        /// the lookup falls back to the given ek itself.
        /// </summary>
        public string EkAdi(string ek) =>
            Ek.FirstOrDefault(x => x.Ek == ek).Adi ?? ek;
        public readonly List<string> Kaynak = new();
        public List<Kayit> Kisitlar = new();
        /// <summary>
        /// Every new line starts with the status "uygun" until code changes it.
        /// </summary>
        public string Durum = "uygun";
        public readonly List<string> Notlar = new();
        /// <summary>
        /// Read by EkAdi; entries are not checked for duplicates, so the first matching Ek wins.
        /// </summary>
        public readonly List<(string Ek, string Adi)> Ek = new();
    }

}
