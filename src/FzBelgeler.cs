/*
 * Builds three printable documents by reading one record and its linked rows through Uygulama and
 * writing sections to a BelgeYazici: a batch production record, a certificate of analysis and a
 * contract-manufacturing quote. Each public method looks up related rows with Fz.Satir and
 * tolerates missing ones by falling back to empty text or a dash. Numbers and dates are formatted
 * with Veri.Tr, and line items go through BelgeServisi.TabloYaz. The methods share no state beyond
 * the invariant culture field. The order of calls on the writer is the order of sections on the
 * page.
 */
using System.Globalization;

using CY.Belge;

using CY.Veri;

using Veri = CY.Veri;

namespace Formuliz;

/// <summary>Formuliz çıktı belgeleri: parti kayıt fişi, CoA ve fason teklif kâğıtları.</summary>
public static class FzBelgeler
{
    /// <summary>
    /// Used for row numbers and month counts so they print as plain digits regardless of the
    /// current culture.
    /// </summary>
    private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

    /// <summary>
    /// Escapes text for the writer's markup; null is turned into an empty string first, so the call
    /// always receives a string.
    /// </summary>
    private static string K(string s) => BelgeBicim.Kacis(s ?? string.Empty);

    /// <summary>Parti kayıt fişi: maddeler, faz tartımları (teorik/tartılan/tolerans), proses talimatı ve kaydı, verim ve imza satırı.</summary>
    public static void UretimFoyu(BelgeYazici b, Kayit e, Uygulama app)
    {
        // Any of these lookups can yield null, so every later use goes through ?. or an explicit
        // null check.
        var f = Fz.Satir(app, "formul", e["formul_id"]);
        var urun = Fz.Satir(app, "urun", e["urun_id"]);
        var siparis = Fz.Satir(app, "siparis", e["siparis_id"]);
        var terazi = Fz.Satir(app, "ekipman", e["terazi_id"]);
        // Maps a user id to a display name and returns empty text for an empty id, so unsigned
        // fields print blank instead of failing.
        string Kul(object id) => Veri.Cevir.Bos(id) ? string.Empty : app.KullaniciAdi(Veri.Cevir.Tam(id));
        b.IkiSutun(sol =>
        {
            sol.Kutu("Parti", k => k.TanimTablosu(
            [
                new("Parti no", "**" + K(e.Metin("parti_no")) + "**"), new("Ürün", urun?.Metin("ad") ?? string.Empty),
                new("Formül", f != null ? Fz.FormulEtiketi(f) + " · " + f.Metin("ad") + " (" + Fz.SecimAdi(app, "formul", "durum", f["durum"]) + ")" : string.Empty),
                new("Emir türü", Fz.SecimAdi(app, "uretim_emri", "emir_turu", e["emir_turu"])),
                new("Sipariş", siparis != null ? siparis.Metin("no") + " · " + app.GorunumAdi("cari", siparis.Tam("cari_id")) : "—"),
                new("Parti büyüklüğü", Veri.Tr.SayiKisa(e["parti_kg"], 1) + " kg")
            ]));
        }, sag =>
        {
            // The scale row gets the next calibration date appended only when the scale exists and
            // that field is filled.
            sag.Kutu("Ekipman ve zaman", k => k.TanimTablosu(
            [
                new("Kazan", app.GorunumAdi("ekipman", e.Tam("kazan_id"))),
                new("Terazi", (terazi?.Metin("ad") ?? "—") + (terazi != null && !terazi.Bos("sonraki_kalibrasyon") ? " (kalibrasyon " + Veri.Tr.TarihBicim(terazi["sonraki_kalibrasyon"]) + "'e kadar)" : string.Empty)),
                new("Planlanan", Veri.Tr.TarihBicim(e["planlanan_tarih"])),
                new("Başlama / bitiş", Veri.Tr.TarihSaatBicim(e["baslama_zamani"]) + " – " + Veri.Tr.TarihSaatBicim(e["bitis_zamani"])),
                new("Operatör", Kul(e["operator"])), new("Durum", Fz.SecimAdi(app, "uretim_emri", "durum", e["durum"]))
            ]));
        });
        b.Bolum("Tartım kaydı");
        // One row per order line item. Measured weight is shown only when it is above zero, so
        // unweighed lines stay blank. The tolerance cell gets ± and the percentage when a
        // tolerance is set, plus a trailing " !" when tolerans_disi is 1.
        var rows = app.Kalemler("uretim_emri", e.Id).Select(s =>
        {
            var m = Fz.Satir(app, "malzeme", s["malzeme_id"]);
            return (IReadOnlyList<string>)new[]
            {
                s.Tam("sira").ToString(Inv), s.Metin("faz"), (m?.Metin("kod") ?? string.Empty) + " " + (m?.Metin("ad") ?? string.Empty),
                s.Bos("lot_id") ? string.Empty : app.GorunumAdi("lot", s.Tam("lot_id")),
                Veri.Tr.SayiBicim(s["teorik_kg"], 3),
                s.Ondalik("tartilan_kg") > 0m ? Veri.Tr.SayiBicim(s["tartilan_kg"], 3) : string.Empty,
                (s["tolerans_yuzde"] != null ? "±" + Veri.Tr.SayiKisa(s["tolerans_yuzde"], 2) : string.Empty) + (s.Tam("tolerans_disi") == 1 ? " !" : string.Empty),
                Kul(s["tartan"]), Kul(s["kontrol_eden"]), Veri.Tr.TarihSaatBicim(s["tartim_zamani"])
            };
        }).ToList();
        // The last array passes column indices 0, 4, 5 and 6, which are the row number and the
        // three numeric columns.
        BelgeServisi.TabloYaz(b, ["#", "Faz", "Malzeme", "Lot", "Teorik kg", "Tartılan kg", "Tol. %", "Tartan", "Kontrol", "Zaman"], rows, [0, 4, 5, 6]);
        // Carriage returns are removed so CRLF text splits cleanly on LF. Each piece is trimmed
        // and blanks are dropped, so "Karıştır\r\n\r\n Isıt " becomes two steps.
        var prosesAdimlari = (f?.Metin("proses_talimati") ?? string.Empty).Replace("\r", string.Empty, StringComparison.Ordinal).Split('\n')
            .Select(x => x.Trim()).Where(x => x.Length > 0).ToList();
        // The whole section, heading included, is skipped when the formula has no instruction
        // lines.
        if (prosesAdimlari.Count > 0)
        {
            b.Bolum("Proses talimatı");
            // Steps are numbered from 1, and the time and initials cells are runs of spaces that
            // leave room to write by hand.
            BelgeServisi.TabloYaz(b, ["#", "Adım", "Saat", "Paraf"],
                prosesAdimlari.Select((a, i) => (IReadOnlyList<string>)[(i + 1).ToString(Inv), a, "            ", "              "]), [0], null, 26f);
        }
        // The process note prints only when it holds more than whitespace.
        if (!string.IsNullOrWhiteSpace(e.Metin("proses_notu")))
        {
            b.UzunMetin("Proses kaydı", e.Metin("proses_notu"));
        }
        // Bulk, yield and pH print blank when their field is null. The pH specification range is
        // appended whenever the formula has ph_min.
        b.Kutu("Sonuç", k => k.TanimTablosu(
        [
            new("Toplam tartılan", Veri.Tr.SayiKisa(e["toplam_tartilan_kg"], 3) + " kg"),
            new("Gerçekleşen bulk", e["gerceklesen_bulk_kg"] != null ? Veri.Tr.SayiKisa(e["gerceklesen_bulk_kg"], 3) + " kg" : string.Empty),
            new("Verim", e["verim_yuzde"] != null ? "%" + Veri.Tr.SayiKisa(e["verim_yuzde"], 1) : string.Empty),
            new("Proses pH", (e["ph_sonuc"] != null ? Veri.Tr.SayiKisa(e["ph_sonuc"], 2) : string.Empty) + (f != null && f["ph_min"] != null ? " (spesifikasyon " + Veri.Tr.SayiKisa(f["ph_min"], 2) + "–" + Veri.Tr.SayiKisa(f["ph_max"], 2) + ")" : string.Empty)),
            new("Bulk lot", e.Bos("bulk_lot_id") ? string.Empty : app.GorunumAdi("lot", e.Tam("bulk_lot_id"))),
            new("Sapma kaydı", e.Bos("sapma_kaydi_id") ? "Yok" : app.GorunumAdi("gmp_kayit", e.Tam("sapma_kaydi_id")))
        ]));
        // The operator line is prefilled with the operator's name; the reviewer line is left
        // without a name.
        b.Imzalar(new Imza("Üretim operatörü", Kul(e["operator"])), new Imza("Teknik sorumlu (parti kaydı gözden geçirme)"));
    }

    /// <summary>Kozmetik uygunluk sertifikası: lot, analiz sonuçları, karar, imzalar.</summary>
    public static void Coa(BelgeYazici b, Kayit a, Uygulama app)
    {
        var lot = Fz.Satir(app, "lot", a["lot_id"]);
        // The product comes from the analysis itself, otherwise from the lot's product. When the
        // lot is missing too, id 0 is looked up.
        var urun = Fz.Satir(app, "urun", a.Bos("urun_id") ? (lot?.Tam("urun_id") ?? 0L) : a.Tam("urun_id"));
        // The material is only looked up when the lot has one; it serves as the name fallback for
        // lots without a product.
        var malzeme = lot != null && !lot.Bos("malzeme_id") ? Fz.Satir(app, "malzeme", lot["malzeme_id"]) : null;
        var f = Fz.Satir(app, "formul", a["formul_id"]);
        // Stability analyses change both which items are listed and how each parameter is
        // labelled.
        bool stabilite = a.Metin("analiz_turu") == "stabilite";
        var urunCift = new List<(string, string)>
        {
            // Name fallback order is product, then material, then a dash.
            new("Ürün / malzeme", "**" + K(urun?.Metin("ad") ?? malzeme?.Metin("ad") ?? "—") + "**")
        };
        if (urun != null)
        {
            urunCift.Add(new("Marka", urun.Metin("marka")));
            urunCift.Add(new("Nominal miktar", Veri.Tr.SayiKisa(urun["nominal_miktar"], 2) + " " + urun.Metin("nominal_birim") + " ℮"));
            if (!urun.Bos("gtin"))
            {
                urunCift.Add(new("GTIN", urun.Metin("gtin")));
            }
        }
        if (f != null)
        {
            urunCift.Add(new("Formül", Fz.FormulEtiketi(f)));
        }
        // Expiry uses the lot's skt and falls back to gecerlilik_tarihi when skt is null. A
        // PAO-labelled product with pao_ay 12 gets " · PAO 12M" appended.
        string skt = Veri.Tr.TarihBicim(lot?["skt"] ?? lot?["gecerlilik_tarihi"])
            + (urun != null && urun.Metin("etiket_tarih_turu") == "PAO" && !urun.Bos("pao_ay") ? " · PAO " + urun.Tam("pao_ay").ToString(Inv) + "M" : string.Empty);
        b.IkiSutun(sol => sol.Kutu("Ürün", k => k.TanimTablosu(urunCift)), sag => sag.Kutu("Lot", k => k.TanimTablosu(
        [
            new("Lot / parti no", "**" + K(lot?.Metin("lot_no") ?? "—") + "**"),
            new("Üretim / kabul tarihi", Veri.Tr.TarihBicim(lot?["kabul_tarihi"])),
            new("Son kullanma", skt),
            new("Miktar", lot != null ? Veri.Tr.SayiKisa(lot["giris_miktari"], 3) + " " + lot.Metin("birim") : string.Empty),
            new("Analiz no / türü", a.Metin("no") + " · " + Fz.SecimAdi(app, "kalite_analiz", "analiz_turu", a["analiz_turu"])),
            new("Numune / analiz", Veri.Tr.TarihBicim(a["numune_tarihi"]) + " / " + Veri.Tr.TarihBicim(a["analiz_tarihi"]))
        ])));
        b.Bolum("Analiz sonuçları");
        var rows = new List<IReadOnlyList<string>>();
        foreach (var s in app.Kalemler("kalite_analiz", a.Id))
        {
            // For stability analyses, items whose result is still pending are left off the
            // certificate.
            if (stabilite && s.Metin("uygun") == "bekliyor")
            {
                continue;
            }
            var min = s["spec_min"];
            var max = s["spec_max"];
            // Free-text specification wins. Otherwise "min – max" is built and trimmed of spaces
            // and dashes, so an empty side leaves no dangling separator, and both sides null give
            // empty text.
            var spec = !s.Bos("spec_metin") ? s.Metin("spec_metin") : ((min != null ? Veri.Tr.SayiKisa(min, 3) : string.Empty) + " – " + (max != null ? Veri.Tr.SayiKisa(max, 3) : string.Empty)).Trim(' ', '–');
            // One-sided limits are rewritten as comparisons: min null and max 100 gives "≤ 100",
            // and the branch below handles a lower limit only.
            if (min == null && max != null && s.Bos("spec_metin"))
            {
                spec = "≤ " + Veri.Tr.SayiKisa(max, 3);
            }
            else if (min != null && max == null && s.Bos("spec_metin"))
            {
                spec = "≥ " + Veri.Tr.SayiKisa(min, 3);
            }
            // A numeric result is preferred over the text result.
            var sonuc = s["sonuc_sayi"] != null ? Veri.Tr.SayiKisa(s["sonuc_sayi"], 3) : s.Metin("sonuc_metin");
            // Stability rows get a second line with the storage condition and the control month,
            // such as "<condition>, 3. ay".
            var parametre = s.Metin("parametre") + (stabilite ? "\n" + Fz.KosulAdi(s.Metin("kosul")) + ", " + s.Tam("kontrol_ay").ToString(Inv) + ". ay" : string.Empty);
            rows.Add(new[] { parametre, s.Metin("birim"), spec, sonuc, Fz.SecimAdi(app, "kalite_analiz_kalem", "uygun", s["uygun"]) });
        }
        BelgeServisi.TabloYaz(b, ["Parametre", "Birim", "Spesifikasyon", "Sonuç", "Değerlendirme"], rows, [3]);
        var karar = new List<(string, string)>
        {
            // The decision label is uppercased with Turkish casing rules.
            new("Sonuç", "**" + Veri.Tr.TrBuyuk(Fz.SecimAdi(app, "kalite_analiz", "karar", a["karar"])) + "**"),
            new("Karar veren", (a.Bos("karar_veren") ? string.Empty : app.KullaniciAdi(a.Tam("karar_veren"))) + " · " + Veri.Tr.TarihSaatBicim(a["karar_zamani"]))
        };
        // The external lab line is added only when a lab is linked, and it pairs the lab name with
        // its report number.
        if (!a.Bos("dis_laboratuvar_id"))
        {
            karar.Add(new("Dış laboratuvar", app.GorunumAdi("cari", a.Tam("dis_laboratuvar_id")) + " · rapor " + a.Metin("rapor_no")));
        }
        if (!a.Bos("aciklama"))
        {
            karar.Add(new("Açıklama", K(a.Metin("aciklama"))));
        }
        b.Kutu("Karar", k => k.TanimTablosu(karar));
        b.Not("Bu sertifika yalnızca yukarıda belirtilen lot için geçerlidir. Ürün ISO 22716 İyi Üretim Uygulamaları kapsamında üretilmiştir.");
        // The quality control signature carries the analyst's name when one is set, otherwise
        // none.
        b.Imzalar(new Imza("Kalite kontrol", !a.Bos("analist") ? app.KullaniciAdi(a.Tam("analist")) : null), new Imza("Teknik sorumlu"));
    }

    /// <summary>Kozmetik fason teklifi (proforma): müşteri, ürün ve fiyatlar (MOQ), koşullar.</summary>
    public static void FasonTeklif(BelgeYazici b, Kayit s, Uygulama app)
    {
        // The minimum profit margin comes from the sector setting and defaults to 20.
        var min = app.SektorAyarOndalik("min_kar_yuzde", 20m);
        // A quote below the minimum without manager approval renders only a warning box and
        // returns. With kar 15 and min 20 it is blocked unless yonetici_onayi is 1; a margin equal
        // to the minimum passes.
        if (s.Ondalik("kar_yuzde") < min && s.Tam("yonetici_onayi") != 1)
        {
            b.BilgiKutusu("Bu teklifin kârı %" + Veri.Tr.SayiKisa(s["kar_yuzde"], 1) + " (alt sınır %" + Veri.Tr.SayiKisa(min, 4) + "). Teklif belgesi yönetici onayı verilmeden basılamaz; teklif kaydında \"Düşük kâr yönetici onayı\" işaretlenmelidir.");
            return;
        }
        var c = Fz.Satir(app, "cari", s["cari_id"]);
        // Trimming spaces and slashes removes separators left by empty parts, so with only il set
        // to Ankara the result is "Ankara", and with nothing set it is empty.
        string adres = ((c?.Metin("adres") ?? string.Empty) + " " + (c?.Metin("ilce") ?? string.Empty) + " / " + (c?.Metin("il") ?? string.Empty)).Trim(' ', '/');
        // Validity falls back to the text "30 gün" and payment to a default phrase when those
        // fields are empty.
        b.IkiSutun(sol => sol.Kutu("Müşteri", k => k.TanimTablosu(
        [
            new("Ünvan", "**" + K(c?.Metin("unvan")) + "**"), new("Yetkili", c?.Metin("yetkili_kisi") ?? string.Empty),
            new("Adres", adres), new("VKN / TCKN", (c?.Metin("vkn_tckn") ?? string.Empty) + " · " + (c?.Metin("vergi_dairesi") ?? string.Empty))
        ])), sag => sag.Kutu("Teklif", k => k.TanimTablosu(
        [
            new("Teklif no", "**" + K(s.Metin("no")) + "**"), new("Tarih", Veri.Tr.TarihBicim(s["tarih"])),
            new("Geçerlilik", !s.Bos("teklif_gecerlilik") ? Veri.Tr.TarihBicim(s["teklif_gecerlilik"]) : "30 gün"),
            new("Ödeme", s.MetinVeyaNull("odeme_kosulu") ?? "Mutabakata göre")
        ])));
        b.Bolum("Ürün ve fiyatlar");
        // Quote lines are read from the "siparis" line items under this record's id.
        var rows = app.Kalemler("siparis", s.Id).Select(k =>
        {
            var urun = Fz.Satir(app, "urun", k["urun_id"]);
            // The product cell adds a second line with nominal amount, unit and category when the
            // product exists.
            var ad = (urun?.Metin("ad") ?? string.Empty) + (urun != null ? "\n" + Veri.Tr.SayiKisa(urun["nominal_miktar"], 2) + " " + urun.Metin("nominal_birim") + " · " + Fz.SecimAdi(app, "urun", "kategori", urun["kategori"]) : string.Empty);
            return (IReadOnlyList<string>)new[] { ad, Veri.Tr.SayiBicim(k["adet"], 0), Veri.Tr.ParaBicim(k["birim_fiyat"], "₺"), Veri.Tr.ParaBicim(k["tutar"], "₺") };
        }).ToList();
        BelgeServisi.TabloYaz(b, ["Ürün", "Adet (MOQ)", "Birim fiyat", "Tutar"], rows, [1, 2, 3]);
        // Totals and VAT come from stored record fields and are not recomputed from the lines
        // above.
        b.Toplamlar(
        [
            ("Ara toplam", Veri.Tr.ParaBicim(s["ara_toplam"], "₺")),
            ("KDV (%" + Veri.Tr.SayiKisa(s["kdv_orani"], 4) + ")", Veri.Tr.ParaBicim(s["kdv_tutar"], "₺")),
            ("Genel toplam", Veri.Tr.ParaBicim(s["genel_toplam"], "₺"))
        ]);
        // The grand total is also written out in words.
        b.Not("Yalnız " + Veri.Tr.Yaziyla(s.Ondalik("genel_toplam")) + ".");
        // The paragraph about customer-supplied packaging is included only when emanet_malzeme is
        // 1.
        string kosullar = "Fiyatlar onaylı numune formülü ve belirtilen ambalaj için geçerlidir; hammadde fiyatlarında %5'i aşan döviz değişiminde fiyat güncellenir.\n"
            + (s.Tam("emanet_malzeme") == 1 ? "Müşteri tarafından sağlanacak emanet ambalaj / etiket üretimden en geç 7 gün önce teslim edilmelidir; izinli emanet firesi sözleşmeye göredir.\n" : string.Empty)
            + "Termin, sipariş onayı ve emanet malzemenin teslimiyle başlar. Her lot için analiz sertifikası (CoA) ve şahit numune saklanır.\n"
            + "Ürün bilgi dosyası, güvenlilik değerlendirmesi ve ÜTS bildirimi sorumluluğu sözleşmede belirtilen sorumlu kişiye aittir.";
        // Record notes, when present, are appended on a new line after the fixed conditions.
        b.UzunMetin("Koşullar", kosullar + (s.Bos("notlar") ? string.Empty : "\n" + s.Metin("notlar")));
        // The issuer signature uses the company name setting, and the customer line uses the
        // customer's title.
        b.Imzalar(new Imza("Teklif veren", app.Ayar("firma_adi", string.Empty)), new Imza("Müşteri onayı", c?.Metin("unvan")));
    }
}
