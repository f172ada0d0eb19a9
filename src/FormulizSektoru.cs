/*
 * Sets up the cosmetics-production sector: brand metadata, home-screen text, per-entity behaviour
 * hooks and demo screen scenarios. `Davranislar` registers everything on the supplied `Davranis`
 * object, keyed by entity name ("cari", "malzeme", "formul", "lot" and so on). The hooks are
 * virtual columns, before/after save and delete hooks, detail panels, row colours, list filters,
 * document conditions, reports and pages. Most hook bodies delegate to `Fz` for rules and stock
 * recalculation, and to `FzArayuz` or `FzBelgeler` for rendering. `EkranSenaryolari` looks up demo
 * records with SQL and yields a screen scenario only for those it finds.
 */
using CY.Arayuz;
using CY.Veri;

namespace Formuliz {
    public sealed class FormulizSektoru : ArayuzSektoru {
        /// <summary>
        /// Each `GirisMaddeleri` entry is a key before the pipe and display text after it; the
        /// first key repeats the `Ikon` value.
        /// </summary>
        public override Marka Marka { get; } = new Marka {
            Ad = "Formüliz", AsciiAd = "Formuliz", UrunKodu = "FRM",
            Sektor = "Kozmetik ve Kişisel Bakım Ürünü Üreticileri (Fason ve Marka Sahipleri)",
            Slogan = "Formülden müşteriye: INCI, lot, parti ve ÜBD/ÜTS tek zincirde",
            Renk = "#8a2a5c", Ikon = "laboratuvar", Surum = "1.0.0",
            GirisMaddeleri = new[] {
                "laboratuvar|Formül masası: INCI açılımı, Ek-2/3/4/5/6, alerjen ve MoS ön hesabı",
                "kilit|Karantina, kalibrasyon ve temizlik kilidi; FEFO lot ve ikinci kişi tartımı",
                "olcu|Dolumda ℮ net miktar (TNE, T1/T2) ve ambalaj mutabakatı",
                "harita|Hammadde lotundan müşteriye ileri ve geri izlenebilirlik, geri çağırma",
                "kalkan|ÜBD tamamlanma, ÜTS sevk kilidi, stabilite ve ISO 22716 GMP kayıtları"
            }
        };

        public override string GirisBasligi { get { return "Formülden müşteriye: INCI, lot, parti ve ÜBD/ÜTS tek zincirde."; } }
        public override string SektorSatiri { get { return "Kozmetik üretimi ve fason tesis programı"; } }
        public override string FirmaEtiketi { get { return "Firma"; } }
        public override string FirmaOrnegi { get { return "Örn. Lavanta Kozmetik Fason Üretim A.Ş."; } }
        public override string DemoFirmaAdi { get { return "Lavanta Kozmetik Fason Üretim San. ve Tic. A.Ş."; } }

        /// <summary>
        /// Every lambda receives the current record `k` and the application `app`. Save hooks also
        /// get the previous record `eski` and the line items `kalemler`, and `KaydetOnce` hooks
        /// return the record to save. A `SilOnce` hook blocks a delete by throwing `Hata`. A
        /// row-colour hook returning null leaves the default colour.
        /// </summary>
        public override void Davranislar(Davranis d) {
            // Cari: emanetteki lot sayısı; bloke kırmızı
            d.Sanal("cari", "emanet_lot", (k, app) => app.Db.DegerTam(
                "SELECT COUNT(*) FROM `lot` WHERE `sahip_cari_id` = ? AND `sahip` = 'musteri_emaneti' AND `kalan_miktar` > 0", k.Id));
            d.DetayEk("cari", (k, app) => FzArayuz.CariOzeti(k, app));
            // The "bloke" check comes first, so a blocked supplier shows red even when inactive;
            // otherwise an empty or zero `aktif` gives grey.
            d.SatirRengi("cari", (k, app) => k.Metin("tedarikci_onay_durumu") == "bloke" ? "kirmizi" : k.Bos("aktif") ? "gri" : null);
            // Malzeme: maliyet ve stok (onaylı ve karantina), bileşen toplamı kontrolü
            d.Sanal("malzeme", "birim_maliyet_tl", (k, app) =>
                Fz.Yetkili(app, "teknik_sorumlu", "arge", "depo", "satis") ? Fz.MalzemeTl(app, k) : null);
            // `COALESCE` turns "no matching lots" into 0 instead of null. Only "onayli" lots count
            // here and only "karantina" lots on the next query, so lots in any other state fall in
            // neither total.
            d.Sanal("malzeme", "stok_onayli", (k, app) => app.Db.DegerOndalik(
                "SELECT COALESCE(SUM(`kalan_miktar`),0) FROM `lot` WHERE `malzeme_id` = ? AND `durum` = 'onayli'", k.Id));
            d.Sanal("malzeme", "stok_karantina", (k, app) => app.Db.DegerOndalik(
                "SELECT COALESCE(SUM(`kalan_miktar`),0) FROM `lot` WHERE `malzeme_id` = ? AND `durum` = 'karantina'", k.Id));
            // When `kalemler` is null the stored `bilesen_toplam` is left as it was. An empty list
            // sets it to 0 but raises no warning because of the `Count > 0` check. The 0.5
            // tolerance lets 99.6 pass while 99.4 warns. The warning never stops the save; `k` is
            // always returned.
            d.KaydetOnce("malzeme", (k, eski, app, kalemler) => {
                if (kalemler != null) k["bilesen_toplam"] = kalemler.Sum(x => x.Ondalik("oran_yuzde"));
                if (kalemler != null && kalemler.Count > 0 && Math.Abs(k.Ondalik("bilesen_toplam") - 100m) > 0.5m)
                    app.Bildir("uyari", "Bileşen oranları toplamı %" + Tr.SayiKisa(k["bilesen_toplam"], 4) + "; tedarikçi bileşim belgesinden kontrol edin (100 olmalı).");
                return k;
            });
            d.DetayEk("malzeme", (k, app) => FzArayuz.MalzemeLotlari(k, app));
            // Only approved stock is compared. With `min_stok` 50, 40 approved and 100 in
            // quarantine, the row turns yellow. A `min_stok` of 0 or less disables the check.
            d.SatirRengi("malzeme", (k, app) => k.Ondalik("min_stok") > 0m && k.Ondalik("stok_onayli") < k.Ondalik("min_stok") ? "sari" : null);
            // Ürün: maliyet, ÜBD tamamlanma, ÜTS durumu
            d.Sanal("urun", "birim_maliyet", (k, app) => !Fz.MaliyetGorur(app) || k.Id == 0 ? null : Fz.UrunMaliyet(app, k).Toplam);
            // Takes the highest completion among the product's non-archived product files, or 0
            // when it has none.
            d.Sanal("urun", "ubd_tamamlanma", (k, app) => app.Db.DegerOndalik(
                "SELECT COALESCE(MAX(`tamamlanma_yuzde`),0) FROM `urun_dosyasi` WHERE `urun_id` = ? AND `durum` <> 'arsiv'", k.Id));
            d.KaydetOnce("urun", (k, eski, app, kalemler) => Fz.UrunOnce(k, eski, app));
            d.DetayEk("urun", (k, app) => FzArayuz.UrunOzeti(k, app));
            // Only active products are flagged yellow for a missing or outdated ÜTS notification.
            // Inactive products go grey whatever their ÜTS state.
            d.SatirRengi("urun", (k, app) => {
                string utsDurum = k.Metin("uts_durum");
                if ((utsDurum == "bildirilmedi" || utsDurum == "guncelleme_gerekli") && !k.Bos("aktif")) return "sari";
                return k.Bos("aktif") ? "gri" : null;
            });
            // Formül: kg maliyet, silme kilidi, mevzuat sonucu
            d.Sanal("formul", "kg_maliyet", (k, app) => !Fz.MaliyetGorur(app) || k.Id == 0 ? null : Fz.FormulKgMaliyet(app, k.Id));
            d.KaydetOnce("formul", (k, eski, app, kalemler) => Fz.FormulOnce(k, eski, app, kalemler));
            d.KaydetSonra("formul", (k, eski, app, kalemler) => Fz.FormulSonra(k, eski, app));
            // Frozen and archived formulas cannot be deleted; draft or cancelled ones pass this
            // hook.
            d.SilOnce("formul", (k, app) => {
                string durum = k.Metin("durum");
                if (durum == "dondurulmus" || durum == "arsiv")
                    throw new Hata("Dondurulmuş / arşivlenmiş formül silinemez (ÜBD ve parti kayıtlarının kaynağıdır).");
            });
            d.DetayEk("formul", (k, app) => FzArayuz.FormulOzeti(k, app));
            // Non-compliance is checked first, so a frozen formula with an "uygunsuz" regulatory
            // result shows red, not green.
            d.SatirRengi("formul", (k, app) => k.Metin("mevzuat_sonucu") == "uygunsuz" ? "kirmizi"
                : k.Metin("durum") == "dondurulmus" ? "yesil" : k.Metin("durum") is "arsiv" or "iptal" ? "gri" : null);
            // Siparişler: maliyet ve termin gecikmesi
            d.KaydetOnce("siparis", (k, eski, app, kalemler) => Fz.SiparisOnce(k, eski, app, kalemler));
            d.KaydetSonra("siparis", (k, eski, app, kalemler) => Fz.SiparisSonra(k, eski, app));
            d.DetayEk("siparis", (k, app) => FzArayuz.SiparisMaliyeti(k, app));
            // Open orders past their due date turn red. The date check is an ordinal string
            // comparison, so it relies on `termin_tarihi` and `Tr.Bugun()` sharing the same
            // sortable text format. Orders with an empty due date are never flagged.
            d.SatirRengi("siparis", (k, app) => {
                string durum = k.Metin("durum");
                if ((durum == "onaylandi" || durum == "uretimde" || durum == "kismi_sevk") && !k.Bos("termin_tarihi") && string.CompareOrdinal(k.Metin("termin_tarihi"), Tr.Bugun()) < 0)
                    return "kirmizi";
                return durum is "kaybedildi" or "iptal" or "kapandi" ? "gri" : null;
            });
            // Lot ve stok hareketleri
            d.KaydetOnce("lot", (k, eski, app, kalemler) => Fz.LotOnce(k, eski, app));
            d.KaydetSonra("lot", (k, eski, app, kalemler) => Fz.LotSonra(k, eski, app));
            d.SilOnce("lot", (k, app) => Fz.LotSilOnce(k, app));
            d.DetayEk("lot", (k, app) => FzArayuz.LotOzeti(k, app));
            // Order of precedence: rejected or blocked red, quarantine yellow, depleted or
            // destroyed grey, then expired red. "bulk" lots are exempt from the expiry check.
            d.SatirRengi("lot", (k, app) => k.Metin("durum") is "ret" or "bloke" ? "kirmizi"
                : k.Metin("durum") == "karantina" ? "sari" : k.Metin("durum") is "tukendi" or "imha" ? "gri"
                : (!k.Bos("gecerlilik_tarihi") && string.CompareOrdinal(k.Metin("gecerlilik_tarihi"), Tr.Bugun()) < 0 && k.Metin("lot_turu") != "bulk") ? "kirmizi" : null);
            // Movement saves and deletes both end in `Fz.LotYenile` for the movement's lot, so the
            // lot's figures follow every change to its movements.
            d.KaydetOnce("lot_hareket", (k, eski, app, kalemler) => Fz.HareketOnce(k, eski, app));
            d.KaydetSonra("lot_hareket", (k, eski, app, kalemler) => Fz.LotYenile(app, k.Tam("lot_id")));
            // The source check runs first, so system-generated movements are refused even for
            // users `Fz.Yetkili` accepts. Manual ones additionally need that authorisation.
            d.SilOnce("lot_hareket", (k, app) => {
                if (k.Metin("kaynak_varlik") != "elle") throw new Hata("Sistem stok hareketleri silinemez (izlenebilirlik).");
                if (!Fz.Yetkili(app)) throw new Hata("Elle girilen stok hareketini yalnızca yönetici silebilir.");
            });
            d.SilSonra("lot_hareket", (k, app) => Fz.LotYenile(app, k.Tam("lot_id")));
            // Outgoing (negative) movements keep the default colour; zero and positive quantities
            // show green.
            d.SatirRengi("lot_hareket", (k, app) => k.Ondalik("miktar") < 0 ? null : "yesil");
            // Ekipman kilidi ve GMP kayıtları
            d.Sanal("ekipman", "kullanima_uygun", (k, app) => Fz.EkipmanKilit(app, k, null).Count <= 0 ? 1L : 0L);
            d.KaydetOnce("ekipman", (k, eski, app, kalemler) => Fz.EkipmanOnce(k));
            d.DetayEk("ekipman", (k, app) => FzArayuz.EkipmanKilidi(k, app));
            // Non-active equipment is grey. Active kettles, scales and filling machines with an
            // empty or zero `kullanima_uygun` are yellow; other types are not flagged.
            d.SatirRengi("ekipman", (k, app) => k.Metin("durum") != "aktif" ? "gri" : k.Bos("kullanima_uygun") && k.Metin("tur") is "kazan" or "terazi" or "dolum_makinesi" ? "sari" : null);
            d.KaydetOnce("gmp_kayit", (k, eski, app, kalemler) => Fz.GmpOnce(k, eski, app));
            d.KaydetSonra("gmp_kayit", (k, eski, app, kalemler) => Fz.GmpSonra(k, eski, app));
            d.SilOnce("gmp_kayit", (k, app) => { if (!Fz.Yetkili(app)) throw new Hata("GMP kayıtlarını yalnızca yönetici silebilir."); });
            // Open deviations and CAPAs are red. Otherwise a "uygun_degil" result gives yellow.
            d.SatirRengi("gmp_kayit", (k, app) => (k.Metin("tur") is "sapma" or "capa") && k.Metin("durum") != "kapandi" ? "kirmizi"
                : k.Metin("sonuc") == "uygun_degil" ? "sari" : null);
            // Üretim emirleri: silme kilidi, üretim rolüne liste süzgeci
            d.KaydetOnce("uretim_emri", (k, eski, app, kalemler) => Fz.UretimOnce(k, eski, app, kalemler));
            d.KaydetSonra("uretim_emri", (k, eski, app, kalemler) => Fz.UretimSonra(k, eski, app));
            // Only orders not yet in weighing, production or completion can be deleted; the
            // message directs users to cancel instead.
            d.SilOnce("uretim_emri", (k, app) => {
                if (k.Metin("durum") is "tartimda" or "uretimde" or "tamamlandi")
                    throw new Hata("Başlamış ya da tamamlanmış üretim emri silinemez; iptal edin.");
            });
            // For the "uretim" role, production order lists are narrowed by the condition from
            // `SadeceUretim`; other roles see the full list.
            d.ListeKosul("uretim_emri", (app) => SadeceUretim(app));
            d.DetayEk("uretim_emri", (k, app) => FzArayuz.UretimAtolye(k, app));
            d.SatirRengi("uretim_emri", (k, app) => k.Metin("durum") == "iptal" ? "gri"
                : (k.Metin("durum") == "planlandi" && string.CompareOrdinal(k.Metin("planlanan_tarih"), Tr.Bugun()) < 0) ? "kirmizi"
                : k.Metin("durum") is "tartimda" or "uretimde" ? "sari" : null);
            // Dolum emirleri: şahit adedi, silme kilidi, net miktar sonucu
            d.Varsayilan("dolum_emri", "sahit_adet", (app) => app.SektorAyarTam("sahit_adet", 2));
            d.KaydetOnce("dolum_emri", (k, eski, app, kalemler) => Fz.DolumOnce(k, eski, app, kalemler));
            d.KaydetSonra("dolum_emri", (k, eski, app, kalemler) => Fz.DolumSonra(k, eski, app));
            d.SilOnce("dolum_emri", (k, app) => { if (k.Metin("durum") == "tamamlandi") throw new Hata("Tamamlanmış dolum silinemez."); });
            d.ListeKosul("dolum_emri", (app) => SadeceUretim(app));
            d.DetayEk("dolum_emri", (k, app) => FzArayuz.DolumOzeti(k, app));
            d.SatirRengi("dolum_emri", (k, app) => k.Metin("net_sonuc") == "uygunsuz" ? "kirmizi"
                : k.Metin("durum") == "dolumda" ? "sari" : k.Metin("durum") == "iptal" ? "gri" : null);
            // Kalite analizi: karar ve OOS
            d.KaydetOnce("kalite_analiz", (k, eski, app, kalemler) => Fz.QcOnce(k, eski, app, kalemler));
            d.KaydetSonra("kalite_analiz", (k, eski, app, kalemler) => Fz.QcSonra(k, eski, app));
            // Only analyses still "beklemede" can be deleted; any recorded decision locks the
            // record.
            d.SilOnce("kalite_analiz", (k, app) => { if (k.Metin("karar") != "beklemede") throw new Hata("Karar verilmiş analiz silinemez (lot serbest bırakma kaydıdır)."); });
            // A set `oos_var` flag makes the row red even when the decision is "uygun".
            d.SatirRengi("kalite_analiz", (k, app) => k.Metin("karar") == "uygun_degil" || !k.Bos("oos_var") ? "kirmizi"
                : k.Metin("karar") == "beklemede" ? "sari" : null);
            // Ürün dosyası: durum ve tamamlanma
            d.KaydetOnce("urun_dosyasi", (k, eski, app, kalemler) => Fz.UbdOnce(k, eski, app, kalemler));
            d.KaydetSonra("urun_dosyasi", (k, eski, app, kalemler) => Fz.UbdSonra(k, eski, app));
            d.DetayEk("urun_dosyasi", (k, app) => FzArayuz.UbdTamamlanma(k, app));
            d.SatirRengi("urun_dosyasi", (k, app) => k.Metin("durum") == "guncelleme_gerekli" ? "kirmizi" : k.Metin("durum") == "eksik" ? "sari" : null);
            // Sevkiyat: ÜTS bildirimi ve silme kilidi
            d.KaydetOnce("sevkiyat", (k, eski, app, kalemler) => Fz.SevkOnce(k, eski, app, kalemler));
            d.KaydetSonra("sevkiyat", (k, eski, app, kalemler) => Fz.SevkSonra(k, eski, app));
            d.SilOnce("sevkiyat", (k, app) => { if (k.Metin("durum") == "sevk_edildi") throw new Hata("Sevk edilmiş irsaliye silinemez (izlenebilirlik kaydı)."); });
            // A pending ÜTS notification (yellow) is checked before cancellation (grey).
            d.SatirRengi("sevkiyat", (k, app) => k.Metin("uts_verme_durumu") == "bekliyor" ? "sari" : k.Metin("durum") == "iptal" ? "gri" : null);
            // Şikayet takibi
            d.KaydetOnce("sikayet", (k, eski, app, kalemler) => Fz.SikayetOnce(k, eski, app));
            d.KaydetSonra("sikayet", (k, eski, app, kalemler) => Fz.SikayetSonra(k, eski, app));
            d.DetayEk("sikayet", (k, app) => FzArayuz.SikayetTakibi(k, app));
            // Open serious undesirable-effect records are red; every closed complaint is grey.
            d.SatirRengi("sikayet", (k, app) => k.Metin("kayit_turu") == "ciddi_istenmeyen_etki" && k.Metin("durum") != "kapandi" ? "kirmizi"
                : k.Metin("durum") == "kapandi" ? "gri" : null);
            d.PanoOzel(6, (app) => FzArayuz.PanoEkipman(app));
            d.Rapor("malzeme-ihtiyaci", (app, b) => FzArayuz.RaporMrp(app));
            d.Rapor("emanet-mutabakat", (app, b) => FzArayuz.RaporEmanet(app));
            d.Rapor("urun-maliyet", (app, b) => FzArayuz.RaporMaliyet(app));
            // The CoA document is offered only for "uygun" or "sartli" decisions, and the
            // contract-manufacturing quote only in "teklif" or "onaylandi" states. The production
            // sheet has no condition registered here.
            d.BelgeKosulu("coa", (k, app) => k.Metin("karar") is "uygun" or "sartli");
            d.BelgeKosulu("fason-teklif", (k, app) => k.Metin("durum") is "teklif" or "onaylandi");
            d.BelgeYaz("uretim-foyu", FzBelgeler.UretimFoyu);
            d.BelgeYaz("coa", FzBelgeler.Coa);
            d.BelgeYaz("fason-teklif", FzBelgeler.FasonTeklif);
            d.Sayfa("formul-masasi", (app, b) => FormulMasasiSayfasi.Ciz(app, b));
            d.Sayfa("atolye", (app, b) => AtolyeSayfasi.Ciz(app, b));
            d.Sayfa("izlenebilirlik", (app, b) => IzlenebilirlikSayfasi.Ciz(app, b));
            d.Sayfa("kalite-masasi", (app, b) => KaliteMasasiSayfasi.Ciz(app, b));
            d.IslemAdi("uts_uyari_sevk", "ÜTS uyarısıyla sevk");
            // `Fz.MevzuatPaketiYukle` is registered as the start-up action; `FzDemo.Yukle` is
            // registered separately as the demo loader.
            d.Baslangic((app) => Fz.MevzuatPaketiYukle(app));
            d.Demo((app) => FzDemo.Yukle(app));
            // Tests are registered on the same `Davranis` object as the hooks above.
            FzTestler.Kaydet(d);
        }

        /// <summary>
        /// Returns null, meaning no filter, for any role other than "uretim". For that role it
        /// returns a `Kosul` whose "operator" entry holds the ":kullanici" value as written.
        /// </summary>
        private static Kosul SadeceUretim(Uygulama app) {
            if (app.Kimlik.Rol != "uretim") return null;
            var k = new Kosul(); k["operator"] = ":kullanici"; return k;
        }

        /// <summary>
        /// Runs lazily as an iterator, so each query executes only when the caller enumerates that
        /// far. A result of 0 is treated as "not found" and skips that scenario. The last three
        /// kalite-masasi scenarios need no lookup and are always yielded.
        /// </summary>
        public override IEnumerable<EkranSenaryosu> EkranSenaryolari(Uygulama app) {
            long formulId = app.Db.DegerTam("SELECT `aktif_formul_id` FROM `urun` WHERE `ad` = ?", "Lavanta Bahçesi Vücut Losyonu 250 ml");
            if (formulId != 0) yield return new EkranSenaryosu("sayfa-formul-masasi-losyon", "s:formul-masasi", new { f = formulId });
            // `LIKE` with a trailing `%` matches names by prefix; ordering by id picks the
            // earliest match.
            long pisik = app.Db.DegerTam("SELECT `id` FROM `formul` WHERE `ad` LIKE ? ORDER BY `id` LIMIT 1", "Pişik%");
            if (pisik != 0) yield return new EkranSenaryosu("sayfa-formul-masasi-uygunsuz", "s:formul-masasi", new { f = pisik });
            // `MAX(id)` picks the most recently created matching formula.
            long dusId = app.Db.DegerTam("SELECT MAX(`id`) FROM `formul` WHERE `ad` LIKE ?", "Duş jeli%");
            if (dusId != 0) yield return new EkranSenaryosu("sayfa-formul-masasi-versiyon", "s:formul-masasi", new { f = dusId });
            // `ORDER BY id DESC` picks the newest production order in weighing; the next query
            // does the same for planned orders.
            long tartimda = app.Db.DegerTam("SELECT `id` FROM `uretim_emri` WHERE `durum` = 'tartimda' ORDER BY `id` DESC LIMIT 1");
            if (tartimda != 0) yield return new EkranSenaryosu("sayfa-atolye-tartim", "s:atolye", new { v = "uretim_emri", id = tartimda });
            long planli = app.Db.DegerTam("SELECT `id` FROM `uretim_emri` WHERE `durum` = 'planlandi' ORDER BY `id` DESC LIMIT 1");
            if (planli != 0) yield return new EkranSenaryosu("sayfa-atolye-planli", "s:atolye", new { v = "uretim_emri", id = planli });
            long dolumId = app.Db.DegerTam("SELECT `id` FROM `dolum_emri` WHERE `durum` = 'tamamlandi' ORDER BY `id` DESC LIMIT 1");
            if (dolumId != 0) yield return new EkranSenaryosu("sayfa-atolye-dolum", "s:atolye", new { v = "dolum_emri", id = dolumId });
            // Picks the lot used in the most positive weighings, breaking ties by the lowest
            // `lot_id`.
            long lotTartim = app.Db.DegerTam("SELECT `lot_id` FROM `uretim_tartim` WHERE `lot_id` IS NOT NULL AND `tartilan_kg` > 0 GROUP BY `lot_id` ORDER BY COUNT(*) DESC, `lot_id` LIMIT 1");
            if (lotTartim != 0) yield return new EkranSenaryosu("sayfa-izlenebilirlik-ileri", "s:izlenebilirlik", new { lot = lotTartim });
            // Picks a lot from the shipped dispatch with the latest `sevk_tarihi`.
            long sevkLot = app.Db.DegerTam("SELECT sk.`lot_id` FROM `sevkiyat_kalem` sk JOIN `sevkiyat` s ON s.`id` = sk.`sevkiyat_id` WHERE s.`durum` = 'sevk_edildi' ORDER BY s.`sevk_tarihi` DESC LIMIT 1");
            if (sevkLot != 0) yield return new EkranSenaryosu("sayfa-izlenebilirlik-geri", "s:izlenebilirlik", new { lot = sevkLot });
            yield return new EkranSenaryosu("sayfa-kalite-masasi-qc", "s:kalite-masasi", new { sek = "qc" });
            yield return new EkranSenaryosu("sayfa-kalite-masasi-stabilite", "s:kalite-masasi", new { sek = "stabilite" });
            yield return new EkranSenaryosu("sayfa-kalite-masasi-uts", "s:kalite-masasi", new { sek = "uts" });
        }
    }
}
