/*
 * Enforces the lifecycle rules for formula, equipment and GMP records, and blocks production
 * weighing when a rule is broken. FormulOnce runs on a formula before it is stored. It locks the
 * rows and status of frozen or archived formulas, recomputes the total and regulatory fields, and
 * checks every precondition for freezing. FormulSonra runs afterwards: it writes back resolved qs
 * percentages, and on a fresh freeze of a formula linked to a product it calls
 * FormulDondurZinciri. That call makes the formula the product's active one, relinks product files
 * and archives the previous frozen formula. EkipmanOnce derives the due times that EkipmanKilit
 * later compares with a reference time, and GmpSonra updates equipment from new cleaning or
 * calibration records; TartimDenetle walks weighing rows in order and throws at the first failing
 * row.
 */
using CY.Veri;

namespace Formuliz
{
    public static partial class Fz
    {
        // ===================== Çekirdek olay çengelleri =====================

        public static Kayit FormulOnce(Kayit k, Kayit eski, Uygulama app, List<Kayit> kalemler)
        {
            // eski is null for a new record, so eskiDurum is null too and the locked branch below
            // is skipped.
            var eskiDurum = eski?.MetinVeyaNull("durum");
            var yeniDurum = Ms(k, "durum", "taslak");
            if (eskiDurum == "dondurulmus" || eskiDurum == "arsiv")
            {
                // When kalemler is null the rows are not being edited and the signature check is
                // skipped; otherwise the incoming rows, after QsCoz, must give the same signature
                // over FormulImzaAlanlari as the stored rows of eski.
                if (kalemler != null && KalemImza(QsCoz(kalemler).satirlar, FormulImzaAlanlari) != KalemImza(FormulSatirlari(app, eski.Id), FormulImzaAlanlari))
                    throw new Hata("Dondurulmuş / arşivlenmiş formülün satırları değiştirilemez. " +
                        "Değişiklik için formül masasından \"Yeni versiyon\" açın.");
                // From dondurulmus the only allowed target statuses are dondurulmus and arsiv;
                // from arsiv only arsiv is allowed.
                if (eskiDurum == "dondurulmus" && yeniDurum != "dondurulmus" && yeniDurum != "arsiv")
                    throw new Hata("Dondurulmuş formül yalnızca arşive alınabilir; yeni çalışma için yeni versiyon açın.");
                if (eskiDurum == "arsiv" && yeniDurum != "arsiv")
                    throw new Hata("Arşivdeki formül yeniden açılamaz; yeni versiyon oluşturun.");
                // A locked formula returns here, so toplam_yuzde, the regulatory fields and the
                // freeze checks below are not recomputed for it.
                return k;
            }
            // Rows come from the save request when given, otherwise from the stored rows of an
            // existing formula, otherwise an empty list for a new formula.
            var (satirlar, toplam) = QsCoz(kalemler ?? (eski != null ? app.Kalemler("formul", eski.Id) : new List<Kayit>()));
            k["toplam_yuzde"] = toplam;
            // Only a new formula with an empty versiyon gets 1; later versions get their number
            // from FormulYeniVersiyon.
            if (eski == null && k.Bos("versiyon")) k["versiyon"] = 1L;
            var urun = k.Bos("urun_id") ? null : Satir(app, "urun", k["urun_id"]);
            var mev = Mevzuat(app, satirlar, urun);
            k["mevzuat_sonucu"] = mev.Sonuc;
            k["mevzuat_tarihi"] = Tr.Simdi();
            // Each problem becomes one line prefixed by its severity, so one uygunsuz and one
            // warning give two newline-joined lines; an empty summary is stored as null rather
            // than an empty string.
            var ozet = string.Join("\n", mev.Sorunlar.Select(s => (s.tur == "uygunsuz" ? "UYGUNSUZ — " : "Uyarı — ") + s.metin));
            k["mevzuat_ozet"] = ozet.Length > 0 ? ozet : null;
            var incHarita = InciHarita(mev);
            // su_iceriyor is 1 when the INCI map has an AQUA or a WATER key, otherwise 0.
            k["su_iceriyor"] = incHarita.ContainsKey("AQUA") || incHarita.ContainsKey("WATER") ? 1L : 0L;

            // The total must be within 0.001 of 100 before customer approval or freezing, so
            // 99.9995 passes and 99.998 fails; other statuses accept any total.
            if ((yeniDurum == "musteri_onayli" || yeniDurum == "dondurulmus") && Math.Abs(toplam - 100m) > 0.001m)
                throw new Hata("Formül toplamı %" + Tr.SayiKisa(toplam, 4) + "; müşteri onayı ve dondurma için tam %100 olmalı.");

            if (yeniDurum == "dondurulmus")
            {
                if (!Yetkili(app, "teknik_sorumlu"))
                    throw new Hata("Formülü yalnızca teknik sorumlu dondurabilir (Ar-Ge dondurma talebi için durumu \"Müşteri onaylı\" yapar).");
                // Only the first uygunsuz problem's text is quoted in the error.
                if (mev.Sonuc == "uygunsuz")
                {
                    var neden = mev.Sorunlar.FirstOrDefault(s => s.tur == "uygunsuz").metin ?? "";
                    throw new Hata("Mevzuat kontrolü UYGUNSUZ olan formül dondurulamaz: " + neden);
                }
                // A warning result blocks freezing only when uyari_kabul_gerekcesi is empty.
                if (mev.Sonuc == "uyari" && Metin(k["uyari_kabul_gerekcesi"]).Length == 0)
                    throw new Hata("Mevzuat uyarısı var; dondurmak için teknik sorumlu \"Uyarı kabul gerekçesi\" yazmalı.");
                // When this formula follows a frozen or archived version, it can be frozen only if
                // it links a gmp_kayit of type degisiklik_kontrol; a missing link and a record of
                // another type both fail.
                var oncekiF = k.Bos("onceki_versiyon_id") ? null : Satir(app, "formul", k["onceki_versiyon_id"]);
                if (oncekiF != null && (oncekiF.Metin("durum") == "dondurulmus" || oncekiF.Metin("durum") == "arsiv"))
                {
                    var d = k.Bos("degisiklik_kaydi_id") ? null : Satir(app, "gmp_kayit", k["degisiklik_kaydi_id"]);
                    if (d == null || d.Metin("tur") != "degisiklik_kontrol")
                        throw new Hata("Dondurulmuş bir formülün yeni versiyonu, değişiklik kontrol kaydı (GMP › Değişiklik kontrolü) bağlanmadan dondurulamaz.");
                }
                // The approver and date are stamped only on the freeze path, after every check
                // above has passed.
                k["onaylayan"] = Uid(app);
                k["onay_tarihi"] = Tr.Bugun();
            }
            return k;
        }

        /// <summary>
        /// Runs after the formula is stored, so its rows are read back by k.Id.
        /// </summary>
        public static void FormulSonra(Kayit k, Kayit eski, Uygulama app)
        {
            var kalemler = app.Kalemler("formul", k.Id);
            // Any Hata raised while resolving or updating qs rows is swallowed, so a row problem
            // here never stops the freeze chain below.
            try
            {
                var (satirlar, _) = QsCoz(kalemler);
                // Rows are paired by index i, so satirlar must keep the order and count of
                // kalemler; a qs row is rewritten only when its percentage differs from the stored
                // one by more than 0.00001.
                for (int i = 0; i < satirlar.Count; i++)
                    if (satirlar[i].Metin("miktar_turu") == "qs" && Math.Abs(satirlar[i].Ondalik("yuzde") - kalemler[i].Ondalik("yuzde")) > 0.00001m)
                        Guncelle(app, "formul_kalem", new Kayit { ["yuzde"] = satirlar[i]["yuzde"] }, satirlar[i].Id); // QS birleşiği kalemine toplam-100 hesaplı yüzde
            }
            catch (Hata) { }
            // Dondurma geçişi (zincir): aktif formül + INCI/uyarı + bağlı ürünler + ÜTS + eski formülün arşivi.
            if (k.Metin("durum") == "dondurulmus" && eski?.Metin("durum") != "dondurulmus" && !k.Bos("urun_id"))
                FormulDondurZinciri(app, k);
        }

        /// <summary>Dondurulan formülü ürüne aktif formül olarak bağlar, INCI listesini/etiket uyarılarını yeniler; aktif formül
        /// değiştiyse bağlı ÜBD'leri yeni formüle bağlar, INCI bileşimi değiştiyse bunları güncelleme gerekli yapar; ÜTS'de bildirilmiş
        /// ya da hazırlanan ürün ÜTS güncellemesine alınır, eski dondurulmuş formül arşive alınır.</summary>
        public static void FormulDondurZinciri(Uygulama app, Kayit f)
        {
            // Nothing changes when the product row cannot be found.
            var urun = Satir(app, "urun", f["urun_id"]);
            if (urun == null) return;
            // The regulatory results are recomputed from the stored rows of f against the product.
            var mev = Mevzuat(app, FormulSatirlari(app, f.Id), urun);
            var etUy = string.Join("\n", mev.EtiketUyarilari);
            var dg = new Kayit
            {
                ["aktif_formul_id"] = f.Id,
                ["inci_listesi"] = mev.InciListesi,
                ["etiket_uyarilari"] = etUy.Length > 0 ? etUy : null,
                ["inci_kaynak"] = FormulEtiketi(f) + " · " + Tr.TarihBicim(Tr.Bugun()),
            };
            // oncekiId is 0 when the product had no active formula; in that case no product file
            // is relinked and nothing is archived, and only the product fields are written.
            long oncekiId = urun.Tam("aktif_formul_id");
            if (oncekiId != 0 && oncekiId != f.Id)
            {
                var onceki = Satir(app, "formul", oncekiId);
                // A previous formula that cannot be found counts as a changed INCI composition.
                bool inciDegisti = onceki == null || InciDegisti(InciHarita(FormulMevzuat(app, onceki)), InciHarita(mev));
                // Every product file that is not archived is pointed at f; its status moves to
                // guncelleme_gerekli only when the INCI composition changed.
                foreach (var ub in app.Listele("urun_dosyasi", new Kosul { ["urun_id"] = urun.Id, ["durum !="] = "arsiv" }))
                {
                    var up = new Kayit { ["formul_id"] = f.Id };
                    if (inciDegisti)
                    {
                        up["durum"] = "guncelleme_gerekli";
                        up["guncelleme_nedeni"] = "Formül " + FormulEtiketi(f) + " dondu; INCI bileşimi değişti (" + Tr.TarihBicim(Tr.Bugun()) + ").";
                    }
                    Guncelle(app, "urun_dosyasi", up, ub.Id);
                }
                // The UTS status is reset only when it was bildirildi or hazirlaniyor; the new
                // value is put into dg and written with the product update at the end.
                if (inciDegisti && new[] { "bildirildi", "hazirlaniyor" }.Contains(urun.Metin("uts_durum")))
                {
                    dg["uts_durum"] = "guncelleme_gerekli";
                    app.Bildir("uyari", urun.Metin("ad") + ": INCI bileşimi değişti; ÜBD ve ÜTS bildirimi \"güncelleme gerekli\" durumuna alındı. ÜTS güncellenene kadar sevkiyat kilitlidir.");
                }
                // Only a previous formula that was itself frozen is archived; a previous formula
                // in any other status is left as it is.
                if (onceki != null && onceki.Metin("durum") == "dondurulmus")
                {
                    Guncelle(app, "formul", new Kayit { ["durum"] = "arsiv" }, oncekiId);
                    app.KayitEkle("guncelle", "formul", oncekiId, FormulEtiketi(onceki) + " arşive alındı (yerine " + FormulEtiketi(f) + ")");
                }
            }
            // The product is updated last, so aktif_formul_id still held the old id while the
            // block above used it.
            Guncelle(app, "urun", dg, urun.Id);
            app.KayitEkle("guncelle", "urun", urun.Id, "Aktif formül " + FormulEtiketi(f) + "; INCI listesi ve etiket uyarıları yenilendi");
        }

        /// <summary>Ürünün aktif formülü bu formülse (ya da ürünün aktif formülü yoksa) formülün INCI listesini ve etiket uyarılarını
        /// ürüne yazar ve true döner; aksi halde hiçbir şey yazmadan false döner.</summary>
        public static bool FormulEtiketYaz(Uygulama app, Kayit f)
        {
            var urun = f.Bos("urun_id") ? null : Satir(app, "urun", f["urun_id"]);
            // Returns false without writing when the formula has no product, the product is
            // missing, or another formula is active; an active id of 0 accepts the write.
            if (urun == null || (urun.Tam("aktif_formul_id") != 0 && urun.Tam("aktif_formul_id") != f.Id))
                return false;
            var mev = FormulMevzuat(app, f);
            var etUy = string.Join("\n", mev.EtiketUyarilari);
            // Unlike FormulDondurZinciri, this does not set aktif_formul_id or touch product
            // files.
            Guncelle(app, "urun", new Kayit
            {
                ["inci_listesi"] = mev.InciListesi,
                ["etiket_uyarilari"] = etUy.Length > 0 ? etUy : null,
                ["inci_kaynak"] = FormulEtiketi(f) + " · " + Tr.TarihBicim(Tr.Bugun()),
            }, urun.Id);
            return true;
        }

        /// <summary>Yeni versiyon: durumdan bağımsız, aynı kodla bir sonraki versiyon numarasıyla taslak açar; satırlar kopyalanır (QS satırlarının yüzdesi boş bırakılır).</summary>
        public static long FormulYeniVersiyon(Uygulama app, Kayit f)
        {
            // The maximum is taken over every version with the same kod, so copying v2 while v5
            // exists gives v6 rather than a duplicate v3.
            long maxV = app.Db.DegerTam("SELECT MAX(`versiyon`) FROM `formul` WHERE `kod` = ?", f["kod"]);
            // Rows are copied without their ids, and qs rows get a null yuzde so the old computed
            // percentage is not carried over.
            var satirlar = app.Kalemler("formul", f.Id).Select(s => new Kayit
            {
                ["faz"] = s["faz"],
                ["malzeme_id"] = s["malzeme_id"],
                ["miktar_turu"] = s["miktar_turu"],
                ["yuzde"] = s.Metin("miktar_turu") == "qs" ? null : s["yuzde"],
                ["ekleme_talimati"] = s["ekleme_talimati"],
            }).ToList();
            // Only the listed header fields are copied; status, approval, regulatory and change
            // fields start fresh below.
            var y = f.Sec(new[] { "kod", "ad", "urun_id", "cari_id", "standart_parti_kg", "ph_min", "ph_max", "visk_min", "visk_max", "gorunum", "renk_tanim", "koku", "proses_talimati" });
            // Math.Max with f's own versiyon keeps the new number above f even when the query
            // returns a lower value.
            y["versiyon"] = Math.Max(maxV, f.Tam("versiyon")) + 1;
            y["durum"] = "taslak";
            y["onceki_versiyon_id"] = f.Id;
            y["hazirlayan"] = Uid(app);
            y["degisiklik_aciklamasi"] = null;
            // A null id saves the copy as a new formula with the copied rows, using the silent
            // save option; the long that Kaydet returns is passed on.
            return app.Kaydet("formul", y, null, satirlar, KaydetSecenek.SessizSecenek);
        }

        // ===================== Ekipman & Kalibrasyon & Temizlik =====================

        public static Kayit EkipmanOnce(Kayit k)
        {
            // The next calibration is set only when calibration is required, a last date exists
            // and the period is positive; a 6 month period adds six months to son_kalibrasyon.
            // Otherwise it is null, which EkipmanKilit reports as no record.
            k["sonraki_kalibrasyon"] = k.Tam("kalibrasyon_gerekli") == 1 && !k.Bos("son_kalibrasyon") && k.Tam("kalibrasyon_periyot_ay") > 0
                ? AyEkle(k["son_kalibrasyon"], (int)k.Tam("kalibrasyon_periyot_ay")) : null;
            var tarih = k.Bos("son_temizlik") ? null : Cevir.Tarih(k["son_temizlik"]);
            // An empty temiz_bekleme_saat means 72 hours, and values below 1 are raised to 1; with
            // 24, cleaning stays valid 24 hours after son_temizlik.
            long bekleme = k.Bos("temiz_bekleme_saat") ? 72 : Math.Max(1L, k.Tam("temiz_bekleme_saat"));
            // Stored as an invariant-culture yyyy-MM-dd HH:mm:ss string, because EkipmanKilit
            // compares it with a timestamp by ordinal string order.
            k["temizlik_gecerlilik"] = tarih != null ? tarih.Value.AddHours(bekleme).ToString("yyyy-MM-dd HH:mm:ss", Inv) : null;
            return k;
        }

        /// <summary>Birim üretim/tartımda ekipman geçerlilik denetimi; her sorun için bir neden döner. Boş liste = tahsise/üretime uygun.</summary>
        public static List<string> EkipmanKilit(Uygulama app, Kayit e, string refZaman = null)
        {
            var neden = new List<string>();
            // A null equipment gives an empty list, which callers read as usable.
            if (e == null) return neden;
            var zaman = string.IsNullOrEmpty(refZaman) ? Tr.Simdi() : refZaman;
            string ad = e.Metin("ad");
            if (e.Metin("durum") != "aktif") neden.Add(ad + ": ekipman " + SecimAdi(app, "ekipman", "durum", e["durum"]));
            // A missing due date fails; otherwise the due date is compared with Gun(zaman) by
            // ordinal string order, so a due date equal to it passes and only an earlier one
            // fails.
            if (e.Tam("kalibrasyon_gerekli") == 1 && (e.Bos("sonraki_kalibrasyon") || string.CompareOrdinal(e.Metin("sonraki_kalibrasyon"), Gun(zaman)) < 0))
                neden.Add(ad + ": kalibrasyon " + (e.Bos("sonraki_kalibrasyon") ? "kaydı yok" : "süresi geçmiş (" + Tr.TarihBicim(e["sonraki_kalibrasyon"]) + ")"));
            var tur = e.Metin("tur");
            // Cleaning is checked only for kazan and dolum_makinesi. A unit that is not temiz
            // reports only its state, and the validity window is checked only when the state is
            // temiz.
            if (tur == "kazan" || tur == "dolum_makinesi")
            {
                if (e.Metin("temizlik_durumu") != "temiz") neden.Add(ad + ": temiz değil (" + SecimAdi(app, "ekipman", "temizlik_durumu", e["temizlik_durumu"]) + ")");
                else if (e.Bos("temizlik_gecerlilik") || string.CompareOrdinal(e.Metin("temizlik_gecerlilik"), zaman) < 0)
                    neden.Add(ad + ": temiz bekleme süresi dolmuş; yeniden temizlik kaydı gerekir");
            }
            return neden;
        }

        public static Kayit GmpOnce(Kayit k, Kayit eski, Uygulama app)
        {
            var tur = k.Metin("tur");
            // New temizlik, kalibrasyon, bakim and egitim records are forced to kapandi whatever
            // status was requested.
            if (eski == null && (tur == "temizlik" || tur == "kalibrasyon" || tur == "bakim" || tur == "egitim"))
                k["durum"] = "kapandi"; // iz kaydı olarak kapalı doğar
            // The checks apply only on the move into kapandi for sapma, capa and
            // degisiklik_kontrol; saving an already closed record again skips them.
            if (k.Metin("durum") == "kapandi" && eski?.Metin("durum") != "kapandi" && (tur == "sapma" || tur == "capa" || tur == "degisiklik_kontrol"))
            {
                if ((tur == "sapma" || tur == "capa") && Metin(k["kok_neden"]).Length == 0)
                    throw new Hata("Sapma / CAPA kapatılırken kök neden yazılmalıdır.");
                if (!Yetkili(app, "teknik_sorumlu"))
                    throw new Hata("Sapma, CAPA ve değişiklik kontrol kayıtlarını teknik sorumlu kapatır.");
                k["onaylayan"] = Uid(app);
                k["onay_zamani"] = Tr.Simdi();
            }
            return k;
        }

        public static void GmpSonra(Kayit k, Kayit eski, Uygulama app)
        {
            // Only newly created records that carry an ekipman_id update equipment; edits to
            // existing records do nothing here.
            if (eski != null || k.Bos("ekipman_id")) return;
            var e = Satir(app, "ekipman", k["ekipman_id"]);
            if (e == null) return;
            // Only a temizlik with the result uygun marks the equipment clean; other cleaning
            // results leave it unchanged.
            if (k.Metin("tur") == "temizlik" && k.Metin("sonuc") == "uygun")
                app.Kaydet("ekipman", new Kayit { ["temizlik_durumu"] = "temiz", ["son_temizlik"] = k["tarih_saat"] }, e.Id, null, KaydetSecenek.SessizSecenek);
            else if (k.Metin("tur") == "kalibrasyon")
            {
                // A failed calibration sets bloke and leaves son_kalibrasyon as it was. Any other
                // result records the date and turns bloke back to aktif, while every other status
                // is kept.
                var g = k.Metin("sonuc") == "uygun_degil"
                    ? new Kayit { ["durum"] = "bloke" }
                    : new Kayit { ["son_kalibrasyon"] = Gun(k["tarih_saat"]), ["durum"] = e.Metin("durum") == "bloke" ? "aktif" : e["durum"] };
                app.Kaydet("ekipman", g, e.Id, null, KaydetSecenek.SessizSecenek);
            }
        }

        // ===================== Üretim tartım denetimleri =====================

        /// <summary>Tartım tolerans bandı: malzeme tartım toleransı (varsayılan %1) ile terazi okunabilirliğinin iki katından türeyen toleranstan
        /// geniş olanı; sıfır teorik ağırlıkta okunabilirlik devreye girmez.</summary>
        public static decimal Tolerans(Kayit malzeme, Kayit terazi, decimal teorik)
        {
            // A missing material, a missing field or a stored 0 all mean a 1 percent tolerance.
            decimal tol = malzeme == null || malzeme["tartim_toleransi_yuzde"] == null ? 1m : malzeme.Ondalik("tartim_toleransi_yuzde");
            if (tol == 0m) tol = 1m;
            // The readability term is twice the readability in grams divided by the theoretical
            // weight in grams, as a percentage. With 0.1 g readability and 0.01 kg teorik it gives
            // 0.2 / 10 * 100 = 2, which replaces a 1 percent material tolerance.
            if (terazi != null && terazi.Ondalik("okunabilirlik_g") > 0 && teorik > 0)
                tol = Math.Max(tol, terazi.Ondalik("okunabilirlik_g") * 2m / (teorik * 1000m) * 100m);
            return Yuvarla(tol, 3);
        }

        /// <summary>Kritik malzeme tespiti: master üzerinde bayrak (kritikse) ya da INCI adı (bileşen satırı yoksa malzemenin INCI adı) mevzuat kısıt/koruyucu/UV
        /// listelerinden biriyle eşleşiyorsa ikinci kişi kontrolü zorunlu sayılır (risk temelli çift denetim).</summary>
        public static bool MalzemeKritik(Uygulama app, Kayit m)
        {
            // The explicit flag returns before any database lookup.
            if (m.Tam("kritik_malzeme") == 1) return true;
            // Component INCI names take precedence; the material's own INCI name is used only when
            // it has no component rows.
            var inciler = app.Db.Satirlar("SELECT `inci_adi` FROM `malzeme_bilesen` WHERE `malzeme_id` = ?", m.Id)
                .Select(b => Norm(b.Metin("inci_adi"))).ToList();
            if (inciler.Count == 0 && m.Metin("inci_adi").Trim().Length > 0) inciler.Add(Norm(m.Metin("inci_adi")));
            if (inciler.Count == 0) return false;
            // Both sides pass through Norm, and only active rows in the three listed annexes are
            // checked; the first match returns true.
            foreach (var kisit in app.Db.Satirlar("SELECT `inci_adi` FROM `madde_kisit` WHERE `aktif` = 1 AND `ek_no` IN ('ek3_kisitli','ek5_koruyucu','ek6_uv_filtre')"))
                if (inciler.Contains(Norm(kisit.Metin("inci_adi")))) return true;
            return false;
        }

        /// <summary>Bitirirken/üretimi başlatırken tartım kapısı: teorik/tartılan/tolerans/sapma-kayıt bağı/kritik çift denetimini, kullanılacak
        /// lotu (varlığı + malzeme eşleşmesi + onaylı + emanet + kalan + geçerlilik) denetler; ilk sorunu Hata olarak fırlatır.</summary>
        public static void TartimDenetle(Uygulama app, Kayit emir, IReadOnlyList<Kayit> satirlar, bool tamOlmali)
        {
            // An empty row list always fails, even when tamOlmali is false.
            if (satirlar.Count == 0) throw new Hata("Tartım satırı yok; emri kaydedin, satırlar formülden oluşur.");
            // musteri is null when the order is not found, and any consignment lot then fails
            // below.
            var musteri = Satir(app, "siparis", emir["siparis_id"])?.Tam("cari_id");
            var terazi = Satir(app, "ekipman", emir["terazi_id"]);
            // tuketim adds up the weighed kg per lot across rows, so two rows drawing on one lot
            // are checked against its remaining quantity together.
            var tuketim = new Dictionary<long, decimal>();
            for (int i = 0; i < satirlar.Count; i++)
            {
                var s = satirlar[i];
                // Row labels in messages are 1-based.
                string etk = (i + 1).ToString(Inv);
                var malzeme = Satir(app, "malzeme", s["malzeme_id"]);
                string ad = malzeme?.Metin("ad") ?? "#" + etk;
                decimal tartilan = s.Ondalik("tartilan_kg");
                // An unweighed row fails only when tamOlmali; otherwise it is skipped without lot,
                // tolerance or double-check checks.
                if (tartilan <= 0)
                {
                    if (tamOlmali) throw new Hata(etk + ". satır (" + ad + ") tartılmadı.");
                    continue;
                }
                var lot = Satir(app, "lot", s["lot_id"]) ?? throw new Hata(etk + ". satır (" + ad + "): lot seçilmedi / okutulmadı.");
                string lotNo = lot.Metin("lot_no");
                if (lot.Tam("malzeme_id") != s.Tam("malzeme_id"))
                    throw new Hata(etk + ". satır (" + ad + "): lot " + lotNo + " başka bir malzemeye ait (yanlış malzeme).");
                if (lot.Metin("durum") != "onayli")
                    throw new Hata(etk + ". satır (" + ad + "): lot " + lotNo + " kullanılamaz — durum: " + SecimAdi(app, "lot", "durum", lot["durum"]) + " (yalnızca onaylı lot tartılır).");
                // The expiry date is compared with the order's planned date, not with today, and a
                // lot without an expiry date passes.
                if (!lot.Bos("gecerlilik_tarihi") && string.CompareOrdinal(lot.Metin("gecerlilik_tarihi"), Gun(emir["planlanan_tarih"])) < 0)
                    throw new Hata(etk + ". satır (" + ad + "): lot " + lotNo + " geçerliliği " + Tr.TarihBicim(lot["gecerlilik_tarihi"]) + " tarihinde dolmuş.");
                if (lot.Metin("sahip") == "musteri_emaneti")
                {
                    // A consignment lot is accepted only when the order type resolves to ticari
                    // and the lot owner is the customer of the order's sales order.
                    if (Ms(emir, "emir_turu", "ticari") != "ticari")
                        throw new Hata(etk + ". satır (" + ad + "): Ar-Ge / numune emrinde müşteri emaneti malzeme kullanılamaz.");
                    if (musteri == null || lot.Tam("sahip_cari_id") != musteri.Value)
                        throw new Hata(etk + ". satır (" + ad + "): lot " + lotNo + " " + app.GorunumAdi("cari", lot.Tam("sahip_cari_id")) + " emanetidir; yalnızca o müşterinin siparişinde kullanılabilir.");
                }
                tuketim[lot.Id] = (tuketim.TryGetValue(lot.Id, out var t) ? t : 0m) + tartilan;
                // A 0.0005 kg margin applies: with 5 kg remaining, rows of 3 and 2.0004 kg pass
                // (5.0004) and rows of 3 and 2.001 kg fail.
                if (tuketim[lot.Id] > lot.Ondalik("kalan_miktar") + 0.0005m)
                    throw new Hata(etk + ". satır (" + ad + "): lot " + lotNo + " kalanı " + Tr.SayiKisa(lot["kalan_miktar"], 3) + " kg; tartım bu miktarı aşıyor.");
                var teorik = s.Ondalik("teorik_kg");
                // The tolerance is enforced only for a complete weighing with positive teorik, and
                // a sapma_kaydi_id on the order waives it for every row. With teorik 10 and
                // tartilan 10.15 the deviation is 1.5, which fails a 1 percent tolerance.
                if (tamOlmali && teorik > 0)
                {
                    var tol = Tolerans(malzeme, terazi, teorik);
                    decimal sapma = Math.Abs((tartilan - teorik) / teorik * 100m);
                    if (sapma > tol + Epsilon && emir.Bos("sapma_kaydi_id"))
                        throw new Hata(etk + ". satır (" + ad + ") tolerans dışı: sapma %" + Tr.SayiKisa(sapma, 2) + ", tolerans %" + Tr.SayiKisa(tol, 2) + ". Yeniden tartın ya da sapma kaydı bağlayın.");
                }
                // This check runs for partial weighings too. A critical material needs a
                // kontrol_eden, and that person must differ from tartan; when tartan is empty the
                // difference is not checked.
                if (malzeme != null && MalzemeKritik(app, malzeme))
                {
                    if (s.Bos("kontrol_eden"))
                        throw new Hata(etk + ". satır (" + ad + ") kritik malzeme: ikinci kişi kontrolü (kontrol eden) zorunlu.");
                    if (!s.Bos("tartan") && s.Tam("tartan") == s.Tam("kontrol_eden"))
                        throw new Hata(etk + ". satır (" + ad + "): kontrol eden kişi tartan kişiden farklı olmalı.");
                }
            }
        }
    }
}
