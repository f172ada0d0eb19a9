/*
 * Declares result types nested in the partial static class Fz: immutable records for cost and
 * per-row figures, and mutable classes whose lists start empty and whose Sonuc string starts as
 * "kontrol_edilmedi".
 */
namespace Formuliz
{
	public static partial class Fz
	{
		public sealed record SiparisHesabi(decimal Maliyet, decimal Ara, decimal Kar, List<decimal> Birimler);
		public sealed record UrunMaliyeti(decimal KgMaliyet, decimal Bulk, decimal Ambalaj, decimal Iscilik,
											decimal Genel, decimal Toplam, long FormulId, string Not);
		public sealed record MosSatiri(string Inci, decimal C, decimal Noael, decimal Dap, decimal Sed, decimal? Mos);

		public sealed class MevzuatSonucu
		{
			public List<Madde> Maddeler = new();
			public List<(string tur, string metin)> Sorunlar = new();
			/// <summary>
			/// EnDusukMos is nullable, so it stays null until some code assigns a value.
			/// </summary>
			public decimal? EnDusukMos; public decimal Toplam; public string Sonuc = "kontrol_edilmedi";
			public string InciListesi = string.Empty;
			public SccsTipi Sccs;
			public List<string> EtiketUyarilari = new(); public List<string> Alerjenler = new();
			public List<MosSatiri> Mos = new(); public Baglam Baglam = new("durulanmayan", "genel", "yetiskin", false);
		}
		public sealed class NetMiktar
		{
			public List<decimal> Netler = new();
			/// <summary>
			/// Ortalama is likewise null until assigned.
			/// </summary>
			public decimal Qn; public decimal TneDegeri; public int N; public decimal? Ortalama;
			public int T1, T2; public bool Asiri; public string Sonuc = "kontrol_edilmedi";
		}
		/// <summary>
		/// This record is private, so only code inside Fz can use it; it pairs one CY.Veri.Kayit
		/// with a list of further Kayit values.
		/// </summary>
		private sealed record AcikMalzeme(CY.Veri.Kayit Kayit, List<CY.Veri.Kayit> Bilesenler);
	}
}
