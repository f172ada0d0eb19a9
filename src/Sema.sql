-- Formuliz şeması (SQLite). Dosya çekirdeğin başında tek parça çalıştırılır; yapı pragmalardan okunur.
-- Her tablo: id, damgalar (olusturma, guncelleme, olusturan_id), sonra kendi kolonları.
-- Bağlantı kolonlarında REFERENCES yok (döngüsel bağlar var); yalnız kalem tablolarının ana anahtarı
-- "REFERENCES ana(id) ON DELETE CASCADE" taşır: kalem tablosu böyle tanınır.
-- Tarih 'yyyy-MM-dd', tarih-saat 'yyyy-MM-dd HH:mm:ss' metin.

CREATE TABLE cari (id INTEGER PRIMARY KEY AUTOINCREMENT, olusturma TEXT, guncelleme TEXT, olusturan_id INTEGER,
  unvan TEXT NOT NULL, tur TEXT, yetkili_kisi TEXT, eposta TEXT, telefon TEXT, vkn_tckn TEXT, vergi_dairesi TEXT,
  il TEXT, ilce TEXT, adres TEXT, aktif INTEGER DEFAULT 1, sorumlu_kisi_mi INTEGER, uts_firma_no TEXT,
  sorumlu_kisi_etiket_adresi TEXT, fason_sozlesme_no TEXT, fason_sozlesme_bitis TEXT, izinli_fire_yuzde NUMERIC,
  vade_gun INTEGER, tedarikci_onay_durumu TEXT, tedarikci_degerlendirme TEXT, notlar TEXT);

CREATE TABLE malzeme (id INTEGER PRIMARY KEY AUTOINCREMENT, olusturma TEXT, guncelleme TEXT, olusturan_id INTEGER,
  kod TEXT, ad TEXT NOT NULL, malzeme_turu TEXT, inci_adi TEXT, cas_no TEXT, fonksiyon TEXT, birim TEXT,
  birim_fiyat NUMERIC, doviz TEXT DEFAULT 'try', tedarikci_id INTEGER, min_stok NUMERIC, tedarik_suresi_gun INTEGER,
  retest_ay INTEGER, coa_zorunlu INTEGER, spesifikasyon TEXT, tartim_toleransi_yuzde NUMERIC, kritik_malzeme INTEGER,
  aktif INTEGER DEFAULT 1, bilesen_toplam NUMERIC);

CREATE TABLE malzeme_bilesen (id INTEGER PRIMARY KEY AUTOINCREMENT, olusturma TEXT, guncelleme TEXT, olusturan_id INTEGER,
  malzeme_id INTEGER REFERENCES malzeme(id) ON DELETE CASCADE, inci_adi TEXT, cas_no TEXT, oran_yuzde NUMERIC, nano INTEGER);

CREATE TABLE urun (id INTEGER PRIMARY KEY AUTOINCREMENT, olusturma TEXT, guncelleme TEXT, olusturan_id INTEGER,
  kod TEXT, ad TEXT NOT NULL, marka TEXT, kategori TEXT, kullanim_tipi TEXT DEFAULT 'durulanmayan',
  uygulama_bolgesi TEXT DEFAULT 'genel', hedef_kullanici TEXT DEFAULT 'yetiskin', sprey INTEGER, mos_urun_tipi TEXT,
  nominal_miktar NUMERIC, nominal_birim TEXT DEFAULT 'ml', yogunluk_g_ml NUMERIC, qn_g NUMERIC, fazla_dolum_yuzde NUMERIC,
  hedef_dolum_g NUMERIC GENERATED ALWAYS AS (ROUND(qn_g * (1 + COALESCE(fazla_dolum_yuzde, 0) / 100.0), 3)), gtin TEXT, raf_omru_ay INTEGER, pao_ay INTEGER, etiket_tarih_turu TEXT,
  mikrobiyoloji_kategori INTEGER, iddialar TEXT, birim_iscilik_dk NUMERIC, satis_fiyati NUMERIC, marka_sahibi_id INTEGER,
  sorumlu_kisi_id INTEGER, aktif_formul_id INTEGER, inci_listesi TEXT, etiket_uyarilari TEXT, inci_kaynak TEXT,
  uts_durum TEXT DEFAULT 'bildirilmedi', uts_urun_no TEXT, uts_bildirim_tarihi TEXT, aktif INTEGER DEFAULT 1);

CREATE TABLE urun_ambalaj (id INTEGER PRIMARY KEY AUTOINCREMENT, olusturma TEXT, guncelleme TEXT, olusturan_id INTEGER,
  urun_id INTEGER REFERENCES urun(id) ON DELETE CASCADE, malzeme_id INTEGER, adet_birim NUMERIC, fire_yuzde NUMERIC,
  musteri_saglar INTEGER, basili INTEGER);

CREATE TABLE formul (id INTEGER PRIMARY KEY AUTOINCREMENT, olusturma TEXT, guncelleme TEXT, olusturan_id INTEGER,
  kod TEXT, versiyon INTEGER, ad TEXT, urun_id INTEGER, cari_id INTEGER, numune_no TEXT, durum TEXT DEFAULT 'taslak',
  standart_parti_kg NUMERIC, ph_min NUMERIC, ph_max NUMERIC, visk_min NUMERIC, visk_max NUMERIC, gorunum TEXT,
  renk_tanim TEXT, koku TEXT, proses_talimati TEXT, degisiklik_aciklamasi TEXT, musteri_geri_bildirim TEXT,
  hazirlayan INTEGER, onaylayan INTEGER, onay_tarihi TEXT, toplam_yuzde NUMERIC,
  mevzuat_sonucu TEXT DEFAULT 'kontrol_edilmedi', mevzuat_tarihi TEXT, mevzuat_ozet TEXT, su_iceriyor INTEGER,
  uyari_kabul_gerekcesi TEXT, onceki_versiyon_id INTEGER, degisiklik_kaydi_id INTEGER);

CREATE TABLE formul_kalem (id INTEGER PRIMARY KEY AUTOINCREMENT, olusturma TEXT, guncelleme TEXT, olusturan_id INTEGER,
  formul_id INTEGER REFERENCES formul(id) ON DELETE CASCADE, faz TEXT, malzeme_id INTEGER,
  miktar_turu TEXT DEFAULT 'yuzde', yuzde NUMERIC, ekleme_talimati TEXT);

CREATE TABLE madde_kisit (id INTEGER PRIMARY KEY AUTOINCREMENT, olusturma TEXT, guncelleme TEXT, olusturan_id INTEGER,
  inci_adi TEXT, cas_no TEXT, ek_no TEXT, uygulama TEXT, max_yuzde NUMERIC, sira_no TEXT, noael_mg_kg NUMERIC,
  dap_yuzde NUMERIC, diger_kosullar TEXT, etiket_uyarisi TEXT, alerjen_esik_durulanmayan NUMERIC,
  alerjen_esik_durulanan NUMERIC, kaynak_mevzuat TEXT, paket_surumu TEXT, aktif INTEGER DEFAULT 1);

CREATE TABLE lot (id INTEGER PRIMARY KEY AUTOINCREMENT, olusturma TEXT, guncelleme TEXT, olusturan_id INTEGER,
  lot_no TEXT, lot_turu TEXT DEFAULT 'hammadde', malzeme_id INTEGER, urun_id INTEGER, tedarikci_id INTEGER,
  tedarikci_lot_no TEXT, irsaliye_no TEXT, kabul_tarihi TEXT, giris_miktari NUMERIC, kalan_miktar NUMERIC, birim TEXT,
  durum TEXT DEFAULT 'karantina', durum_nedeni TEXT, skt TEXT, retest_tarihi TEXT, gecerlilik_tarihi TEXT,
  sahip TEXT DEFAULT 'firma', sahip_cari_id INTEGER, coa_geldi INTEGER, ambalaj_saglam INTEGER, depo_yeri TEXT,
  uretim_emri_id INTEGER, dolum_emri_id INTEGER, sahit_adet INTEGER, sahit_saklama_bitis TEXT, serbest_birakan INTEGER,
  serbest_birakma_zamani TEXT);

CREATE TABLE lot_hareket (id INTEGER PRIMARY KEY AUTOINCREMENT, olusturma TEXT, guncelleme TEXT, olusturan_id INTEGER,
  lot_id INTEGER, tarih_saat TEXT, tur TEXT, miktar NUMERIC, kaynak_varlik TEXT, kaynak_id INTEGER, aciklama TEXT);

CREATE TABLE ekipman (id INTEGER PRIMARY KEY AUTOINCREMENT, olusturma TEXT, guncelleme TEXT, olusturan_id INTEGER,
  ad TEXT, tur TEXT, durum TEXT DEFAULT 'aktif', kapasite_kg NUMERIC, konum TEXT, marka_model TEXT, seri_no TEXT,
  okunabilirlik_g NUMERIC, seri_port_ayari TEXT, kalibrasyon_gerekli INTEGER, kalibrasyon_periyot_ay INTEGER,
  son_kalibrasyon TEXT, sonraki_kalibrasyon TEXT, temiz_bekleme_saat INTEGER, temizlik_durumu TEXT DEFAULT 'kirli',
  son_temizlik TEXT, temizlik_gecerlilik TEXT, son_urun_id INTEGER);

CREATE TABLE gmp_kayit (id INTEGER PRIMARY KEY AUTOINCREMENT, olusturma TEXT, guncelleme TEXT, olusturan_id INTEGER,
  no TEXT, tur TEXT, tarih_saat TEXT, baslik TEXT, aciklama TEXT, ekipman_id INTEGER, olcum TEXT, sonuc TEXT,
  sorumlu INTEGER, temizlik_turu TEXT, durum TEXT DEFAULT 'devam', kok_neden TEXT, duzeltici_faaliyet TEXT, termin TEXT,
  sonraki_tarih TEXT, ilgili_emir_id INTEGER, ilgili_lot_id INTEGER, ilgili_formul_id INTEGER, sure_dakika INTEGER,
  onaylayan INTEGER, onay_zamani TEXT);

CREATE TABLE uretim_emri (id INTEGER PRIMARY KEY AUTOINCREMENT, olusturma TEXT, guncelleme TEXT, olusturan_id INTEGER,
  parti_no TEXT, emir_turu TEXT DEFAULT 'ticari', siparis_id INTEGER, urun_id INTEGER, formul_id INTEGER,
  parti_kg NUMERIC, planlanan_tarih TEXT, kazan_id INTEGER, terazi_id INTEGER, operator INTEGER,
  durum TEXT DEFAULT 'planlandi', baslama_zamani TEXT, bitis_zamani TEXT, gerceklesen_bulk_kg NUMERIC,
  ph_sonuc NUMERIC, proses_notu TEXT, bulk_lot_id INTEGER, sapma_kaydi_id INTEGER, toplam_tartilan_kg NUMERIC,
  verim_yuzde NUMERIC);

CREATE TABLE uretim_tartim (id INTEGER PRIMARY KEY AUTOINCREMENT, olusturma TEXT, guncelleme TEXT, olusturan_id INTEGER,
  uretim_emri_id INTEGER REFERENCES uretim_emri(id) ON DELETE CASCADE, sira INTEGER, faz TEXT, malzeme_id INTEGER,
  teorik_kg NUMERIC, lot_id INTEGER, tartilan_kg NUMERIC, tartan INTEGER, kontrol_eden INTEGER, tartim_zamani TEXT,
  tolerans_yuzde NUMERIC, tolerans_disi INTEGER);

CREATE TABLE dolum_emri (id INTEGER PRIMARY KEY AUTOINCREMENT, olusturma TEXT, guncelleme TEXT, olusturan_id INTEGER,
  no TEXT, bulk_lot_id INTEGER, urun_id INTEGER, uretim_emri_id INTEGER, siparis_id INTEGER, planlanan_adet INTEGER,
  dolum_tarihi TEXT, dolum_hatti_id INTEGER, operator INTEGER, durum TEXT DEFAULT 'planlandi', hat_temiz INTEGER,
  ilk_urun_kontrol INTEGER, baslama_zamani TEXT, gereken_bulk_kg NUMERIC, dara_g NUMERIC, net_olcumler TEXT,
  dolulan_adet INTEGER, fire_adet INTEGER, numune_adet INTEGER, sahit_adet INTEGER, kullanilan_bulk_kg NUMERIC,
  qn_g NUMERIC, tne_g NUMERIC, numune_n INTEGER, ortalama_net NUMERIC, t1_hata INTEGER, t2_hata INTEGER,
  net_sonuc TEXT DEFAULT 'kontrol_edilmedi', fazla_dolum_maliyet NUMERIC, dolum_verim_yuzde NUMERIC,
  mamul_lot_id INTEGER, notlar TEXT);

CREATE TABLE dolum_sarf (id INTEGER PRIMARY KEY AUTOINCREMENT, olusturma TEXT, guncelleme TEXT, olusturan_id INTEGER,
  dolum_emri_id INTEGER REFERENCES dolum_emri(id) ON DELETE CASCADE, malzeme_id INTEGER, teorik_adet INTEGER,
  basili INTEGER, lot_id INTEGER, verilen_adet INTEGER, kullanilan_adet INTEGER, fire_adet INTEGER, iade_adet INTEGER,
  mutabakat_farki INTEGER GENERATED ALWAYS AS (COALESCE(verilen_adet, 0) - COALESCE(kullanilan_adet, 0) - COALESCE(fire_adet, 0) - COALESCE(iade_adet, 0)));

CREATE TABLE kalite_analiz (id INTEGER PRIMARY KEY AUTOINCREMENT, olusturma TEXT, guncelleme TEXT, olusturan_id INTEGER,
  no TEXT, analiz_turu TEXT, lot_id INTEGER, urun_id INTEGER, formul_id INTEGER, numune_tarihi TEXT, analiz_tarihi TEXT,
  karar TEXT DEFAULT 'beklemede', karar_veren INTEGER, karar_zamani TEXT, oos_var INTEGER, stabilite_baslangic TEXT,
  sonraki_kontrol TEXT, analist INTEGER, dis_laboratuvar_id INTEGER, rapor_no TEXT, aciklama TEXT);

CREATE TABLE kalite_analiz_kalem (id INTEGER PRIMARY KEY AUTOINCREMENT, olusturma TEXT, guncelleme TEXT, olusturan_id INTEGER,
  kalite_analiz_id INTEGER REFERENCES kalite_analiz(id) ON DELETE CASCADE, sira INTEGER, parametre TEXT, birim TEXT,
  spec_min NUMERIC, spec_max NUMERIC, spec_metin TEXT, sonuc_sayi NUMERIC, sonuc_metin TEXT, uygun TEXT DEFAULT 'bekliyor',
  kosul TEXT DEFAULT 'yok', kontrol_ay INTEGER, planlanan_tarih TEXT);

CREATE TABLE urun_dosyasi (id INTEGER PRIMARY KEY AUTOINCREMENT, olusturma TEXT, guncelleme TEXT, olusturan_id INTEGER,
  urun_id INTEGER, formul_id INTEGER, sorumlu_kisi_id INTEGER, durum TEXT DEFAULT 'hazirlaniyor', tamamlanma_yuzde NUMERIC,
  en_dusuk_mos NUMERIC, son_gozden_gecirme TEXT, sonraki_gozden_gecirme TEXT, uts_bildirim_no TEXT,
  uts_bildirim_tarihi TEXT, guncelleme_nedeni TEXT, guvenlilik_degerlendirici_id INTEGER, guvenlilik_rapor_no TEXT,
  guvenlilik_rapor_tarihi TEXT);

CREATE TABLE urun_dosyasi_belge (id INTEGER PRIMARY KEY AUTOINCREMENT, olusturma TEXT, guncelleme TEXT, olusturan_id INTEGER,
  urun_dosyasi_id INTEGER REFERENCES urun_dosyasi(id) ON DELETE CASCADE, belge_turu TEXT, zorunlu INTEGER,
  durum TEXT DEFAULT 'yok', kaynak_kayit TEXT, belge_tarihi TEXT, gecerlilik_tarihi TEXT);

CREATE TABLE siparis (id INTEGER PRIMARY KEY AUTOINCREMENT, olusturma TEXT, guncelleme TEXT, olusturan_id INTEGER,
  no TEXT, cari_id INTEGER, tarih TEXT, termin_tarihi TEXT, teklif_gecerlilik TEXT, durum TEXT DEFAULT 'teklif',
  kaybedilme_nedeni TEXT, musteri_siparis_no TEXT, odeme_kosulu TEXT, kdv_orani NUMERIC, kurulum_maliyeti NUMERIC,
  emanet_malzeme INTEGER, yonetici_onayi INTEGER, onaylayan INTEGER, maliyet_toplam NUMERIC, kar_yuzde NUMERIC,
  toplam_adet INTEGER, ara_toplam NUMERIC, kdv_tutar NUMERIC GENERATED ALWAYS AS (ROUND(COALESCE(ara_toplam, 0) * COALESCE(kdv_orani, 0) / 100.0, 2)),
  genel_toplam NUMERIC GENERATED ALWAYS AS (ROUND(COALESCE(ara_toplam, 0) + kdv_tutar, 2)), notlar TEXT);

CREATE TABLE siparis_kalem (id INTEGER PRIMARY KEY AUTOINCREMENT, olusturma TEXT, guncelleme TEXT, olusturan_id INTEGER,
  siparis_id INTEGER REFERENCES siparis(id) ON DELETE CASCADE, urun_id INTEGER, adet INTEGER, birim_fiyat NUMERIC,
  tutar NUMERIC GENERATED ALWAYS AS (ROUND(COALESCE(adet, 0) * COALESCE(birim_fiyat, 0), 2)), birim_maliyet NUMERIC, maliyet_tutar NUMERIC, kar_yuzde NUMERIC, sevk_edilen INTEGER, kalan INTEGER);

CREATE TABLE sevkiyat (id INTEGER PRIMARY KEY AUTOINCREMENT, olusturma TEXT, guncelleme TEXT, olusturan_id INTEGER,
  no TEXT, cari_id INTEGER, siparis_id INTEGER, sevk_tarihi TEXT, durum TEXT DEFAULT 'hazirlaniyor',
  uts_verme_durumu TEXT DEFAULT 'gerekmiyor', uts_uyari_gerekcesi TEXT, e_irsaliye_no TEXT, tasiyici TEXT,
  arac_plaka TEXT, sofor TEXT, coa_eklendi INTEGER, teslim_adresi TEXT, fatura_no TEXT);

CREATE TABLE sevkiyat_kalem (id INTEGER PRIMARY KEY AUTOINCREMENT, olusturma TEXT, guncelleme TEXT, olusturan_id INTEGER,
  sevkiyat_id INTEGER REFERENCES sevkiyat(id) ON DELETE CASCADE, urun_id INTEGER, lot_id INTEGER, adet INTEGER,
  koli_adet INTEGER);

CREATE TABLE sikayet (id INTEGER PRIMARY KEY AUTOINCREMENT, olusturma TEXT, guncelleme TEXT, olusturan_id INTEGER,
  kayit_turu TEXT, bildiren_turu TEXT, ogrenme_tarihi TEXT, cari_id INTEGER, urun_id INTEGER, lot_id INTEGER,
  aciklama TEXT, ciddiyet TEXT, sahit_incelendi INTEGER, inceleme_sonucu TEXT, capa_id INTEGER, durum TEXT DEFAULT 'acik',
  tuketici_ad TEXT, tuketici_telefon TEXT, kvkk_aydinlatma INTEGER, kok_neden TEXT, musteriye_yanit TEXT,
  kapanis_tarihi TEXT, titck_son_tarih TEXT, titck_bildirim_tarihi TEXT, sorumlu INTEGER);

-- Seçim etiketleri (Goster, SecimRozeti, açılır listeler); sira = listedeki yer.
CREATE TABLE secim (tablo TEXT, alan TEXT, deger TEXT, ad TEXT, renk TEXT, sira INTEGER);

INSERT INTO secim VALUES
('cari','tur','marka_sahibi','Marka sahibi',NULL,1), ('cari','tur','fason_musteri','Fason müşteri',NULL,2),
('cari','tur','distributor','Distribütör',NULL,3), ('cari','tur','hammadde_tedarikci','Hammadde tedarikçisi',NULL,4),
('cari','tur','ambalaj_tedarikci','Ambalaj tedarikçisi',NULL,5), ('cari','tur','dis_laboratuvar','Dış laboratuvar',NULL,6),
('cari','tur','guvenlilik_degerlendirici','Güvenlilik değerlendiricisi',NULL,7),
('cari','tedarikci_onay_durumu','onayli','Onaylı','yesil',1), ('cari','tedarikci_onay_durumu','sartli','Şartlı onay','sari',2),
('cari','tedarikci_onay_durumu','onaysiz','Onaysız','turuncu',3), ('cari','tedarikci_onay_durumu','bloke','Bloke','kirmizi',4);

INSERT INTO secim VALUES
('malzeme','malzeme_turu','hammadde','Hammadde',NULL,1), ('malzeme','malzeme_turu','parfum_esans','Parfüm / esans',NULL,2),
('malzeme','malzeme_turu','aktif_madde','Aktif madde',NULL,3), ('malzeme','malzeme_turu','koruyucu','Koruyucu',NULL,4),
('malzeme','malzeme_turu','renklendirici','Renklendirici',NULL,5), ('malzeme','malzeme_turu','uv_filtre','UV filtre',NULL,6),
('malzeme','malzeme_turu','su','Su',NULL,7), ('malzeme','malzeme_turu','ambalaj_birincil','Birincil ambalaj',NULL,8),
('malzeme','malzeme_turu','ambalaj_ikincil','İkincil ambalaj',NULL,9), ('malzeme','malzeme_turu','etiket','Etiket',NULL,10),
('malzeme','birim','kg','kg',NULL,1), ('malzeme','birim','adet','adet',NULL,2),
('malzeme','doviz','try','TL',NULL,1), ('malzeme','doviz','usd','USD',NULL,2), ('malzeme','doviz','eur','EUR',NULL,3);

INSERT INTO secim VALUES
('urun','kategori','cilt_bakim','Cilt bakım',NULL,1), ('urun','kategori','sac_bakim','Saç bakım',NULL,2),
('urun','kategori','bebek_cocuk','Bebek / çocuk',NULL,3), ('urun','kategori','vucut_temizlik','Vücut temizlik',NULL,4),
('urun','kategori','agiz_dis','Ağız ve diş bakımı',NULL,5),
('urun','kullanim_tipi','durulanan','Durulanan',NULL,1), ('urun','kullanim_tipi','durulanmayan','Durulanmayan',NULL,2),
('urun','uygulama_bolgesi','genel','Genel',NULL,1), ('urun','uygulama_bolgesi','vucut','Vücut',NULL,2),
('urun','uygulama_bolgesi','yuz','Yüz',NULL,3), ('urun','uygulama_bolgesi','sac','Saç',NULL,4),
('urun','uygulama_bolgesi','el','El',NULL,5), ('urun','uygulama_bolgesi','goz_cevresi','Göz çevresi',NULL,6),
('urun','uygulama_bolgesi','dudak','Dudak',NULL,7), ('urun','uygulama_bolgesi','agiz','Ağız',NULL,8),
('urun','hedef_kullanici','yetiskin','Yetişkin',NULL,1), ('urun','hedef_kullanici','cocuk_3_yas_alti','3 yaş altı',NULL,2),
('urun','mos_urun_tipi','vucut_losyonu','Vücut losyonu',NULL,1), ('urun','mos_urun_tipi','yuz_kremi','Yüz kremi',NULL,2),
('urun','mos_urun_tipi','el_kremi','El kremi',NULL,3), ('urun','mos_urun_tipi','sampuan','Şampuan',NULL,4),
('urun','mos_urun_tipi','sac_kremi','Saç kremi',NULL,5), ('urun','mos_urun_tipi','dus_jeli','Duş jeli',NULL,6),
('urun','mos_urun_tipi','sivi_sabun','Sıvı el sabunu',NULL,7), ('urun','mos_urun_tipi','deodorant','Deodorant (roll-on)',NULL,8),
('urun','mos_urun_tipi','ruj','Ruj / dudak ürünü',NULL,9), ('urun','mos_urun_tipi','dis_macunu','Diş macunu (yetişkin)',NULL,10),
('urun','nominal_birim','ml','ml',NULL,1), ('urun','nominal_birim','g','g',NULL,2),
('urun','etiket_tarih_turu','SKT','SKT',NULL,1), ('urun','etiket_tarih_turu','PAO','PAO',NULL,2),
('urun','mikrobiyoloji_kategori','1','Kategori 1 (≤100 kob/g)',NULL,1), ('urun','mikrobiyoloji_kategori','2','Kategori 2',NULL,2),
('urun','uts_durum','bildirilmedi','Bildirilmedi','sari',1), ('urun','uts_durum','hazirlaniyor','Hazırlanıyor','mavi',2),
('urun','uts_durum','bildirildi','Bildirildi','yesil',3), ('urun','uts_durum','guncelleme_gerekli','Güncelleme gerekli','kirmizi',4);

INSERT INTO secim VALUES
('formul','durum','taslak','Taslak',NULL,1), ('formul','durum','numune','Numune','mavi',2),
('formul','durum','musteri_onayli','Müşteri onaylı','mor',3), ('formul','durum','dondurulmus','Dondurulmuş','yesil',4),
('formul','durum','arsiv','Arşiv','gri',5), ('formul','durum','iptal','İptal','gri',6),
('formul','mevzuat_sonucu','kontrol_edilmedi','Kontrol edilmedi','gri',1), ('formul','mevzuat_sonucu','uygun','Uygun','yesil',2),
('formul','mevzuat_sonucu','uyari','Uyarı','sari',3), ('formul','mevzuat_sonucu','uygunsuz','Uygunsuz','kirmizi',4),
('formul_kalem','miktar_turu','yuzde','Yüzde',NULL,1), ('formul_kalem','miktar_turu','qs','q.s.',NULL,2),
('madde_kisit','ek_no','ek2_yasakli','Ek-2 (yasaklı)','kirmizi',1), ('madde_kisit','ek_no','ek3_kisitli','Ek-3 (kısıtlı)','sari',2),
('madde_kisit','ek_no','ek4_renklendirici','Ek-4 (renklendirici)',NULL,3), ('madde_kisit','ek_no','ek5_koruyucu','Ek-5 (koruyucu)',NULL,4),
('madde_kisit','ek_no','ek6_uv_filtre','Ek-6 (UV filtre)',NULL,5), ('madde_kisit','ek_no','alerjen_parfum','Parfüm alerjeni',NULL,6),
('madde_kisit','ek_no','ic_politika','İç politika',NULL,7),
('madde_kisit','uygulama','tumu','Tümü',NULL,1), ('madde_kisit','uygulama','durulanan','Durulanan',NULL,2),
('madde_kisit','uygulama','durulanmayan','Durulanmayan',NULL,3), ('madde_kisit','uygulama','cocuk_3_yas_alti','3 yaş altı',NULL,4),
('madde_kisit','uygulama','goz_cevresi','Göz çevresi',NULL,5), ('madde_kisit','uygulama','dudak_agiz','Dudak / ağız',NULL,6),
('madde_kisit','uygulama','sprey','Sprey',NULL,7);

INSERT INTO secim VALUES
('lot','lot_turu','hammadde','Hammadde','mavi',1), ('lot','lot_turu','ambalaj','Ambalaj','mor',2),
('lot','lot_turu','bulk','Bulk','turuncu',3), ('lot','lot_turu','mamul','Mamul',NULL,4),
('lot','birim','kg','kg',NULL,1), ('lot','birim','adet','adet',NULL,2),
('lot','durum','karantina','Karantina','sari',1), ('lot','durum','onayli','Onaylı','yesil',2),
('lot','durum','ret','Ret','kirmizi',3), ('lot','durum','bloke','Bloke','kirmizi',4),
('lot','durum','tukendi','Tükendi','gri',5), ('lot','durum','imha','İmha','gri',6),
('lot','sahip','firma','Firma malı',NULL,1), ('lot','sahip','musteri_emaneti','Müşteri emaneti','mor',2),
('lot_hareket','tur','giris','Giriş','yesil',1), ('lot_hareket','tur','tartim_tuketim','Tartım tüketimi',NULL,2),
('lot_hareket','tur','dolum_tuketim','Dolum tüketimi',NULL,3), ('lot_hareket','tur','sevk','Sevk',NULL,4),
('lot_hareket','tur','sayim_duzeltme','Sayım düzeltmesi',NULL,5), ('lot_hareket','tur','fire','Fire',NULL,6),
('lot_hareket','tur','iade_musteriye','Müşteriye iade',NULL,7), ('lot_hareket','tur','iade_tedarikciye','Tedarikçiye iade',NULL,8),
('lot_hareket','tur','imha','İmha',NULL,9),
('lot_hareket','kaynak_varlik','lot','Lot',NULL,1), ('lot_hareket','kaynak_varlik','uretim_emri','Üretim emri',NULL,2),
('lot_hareket','kaynak_varlik','dolum_emri','Dolum emri',NULL,3), ('lot_hareket','kaynak_varlik','sevkiyat','Sevkiyat',NULL,4),
('lot_hareket','kaynak_varlik','elle','Elle',NULL,5);

INSERT INTO secim VALUES
('ekipman','tur','kazan','Kazan',NULL,1), ('ekipman','tur','terazi','Terazi',NULL,2),
('ekipman','tur','dolum_makinesi','Dolum makinesi',NULL,3), ('ekipman','tur','ph_metre','pH metre',NULL,4),
('ekipman','tur','viskozimetre','Viskozimetre',NULL,5), ('ekipman','tur','stabilite_kabini','Stabilite kabini',NULL,6),
('ekipman','tur','su_aritma','Su arıtma',NULL,7),
('ekipman','durum','aktif','Aktif','yesil',1), ('ekipman','durum','bloke','Bloke','kirmizi',2), ('ekipman','durum','hurda','Hurda','gri',3),
('ekipman','temizlik_durumu','temiz','Temiz','yesil',1), ('ekipman','temizlik_durumu','kirli','Kirli','sari',2),
('ekipman','temizlik_durumu','kullanimda','Kullanımda','mavi',3),
('gmp_kayit','tur','temizlik','Temizlik',NULL,1), ('gmp_kayit','tur','kalibrasyon','Kalibrasyon',NULL,2),
('gmp_kayit','tur','bakim','Bakım',NULL,3), ('gmp_kayit','tur','egitim','Eğitim',NULL,4),
('gmp_kayit','tur','sapma','Sapma',NULL,5), ('gmp_kayit','tur','capa','CAPA',NULL,6),
('gmp_kayit','tur','degisiklik_kontrol','Değişiklik kontrolü',NULL,7), ('gmp_kayit','tur','mock_recall','Geri çağırma tatbikatı',NULL,8),
('gmp_kayit','tur','ic_denetim','İç denetim',NULL,9),
('gmp_kayit','sonuc','uygun','Uygun','yesil',1), ('gmp_kayit','sonuc','uygun_degil','Uygun değil','kirmizi',2),
('gmp_kayit','temizlik_turu','tam','Tam temizlik',NULL,1),
('gmp_kayit','durum','devam','Devam ediyor','sari',1), ('gmp_kayit','durum','kapandi','Kapandı','gri',2);

INSERT INTO secim VALUES
('uretim_emri','emir_turu','ticari','Ticari',NULL,1), ('uretim_emri','emir_turu','arge_numune','Ar-Ge / numune','mor',2),
('uretim_emri','durum','planlandi','Planlandı','mavi',1), ('uretim_emri','durum','tartimda','Tartımda','sari',2),
('uretim_emri','durum','uretimde','Üretimde','sari',3), ('uretim_emri','durum','tamamlandi','Tamamlandı','yesil',4),
('uretim_emri','durum','iptal','İptal','gri',5),
('dolum_emri','durum','planlandi','Planlandı','mavi',1), ('dolum_emri','durum','dolumda','Dolumda','sari',2),
('dolum_emri','durum','tamamlandi','Tamamlandı','yesil',3), ('dolum_emri','durum','iptal','İptal','gri',4),
('dolum_emri','net_sonuc','kontrol_edilmedi','Kontrol edilmedi','gri',1), ('dolum_emri','net_sonuc','uygun','Uygun','yesil',2),
('dolum_emri','net_sonuc','uygunsuz','Uygunsuz','kirmizi',3);

INSERT INTO secim VALUES
('kalite_analiz','analiz_turu','hammadde_giris','Hammadde giriş',NULL,1), ('kalite_analiz','analiz_turu','ambalaj_giris','Ambalaj giriş',NULL,2),
('kalite_analiz','analiz_turu','bulk','Bulk',NULL,3), ('kalite_analiz','analiz_turu','mamul','Mamul',NULL,4),
('kalite_analiz','analiz_turu','stabilite','Stabilite','mavi',5), ('kalite_analiz','analiz_turu','su','Su',NULL,6),
('kalite_analiz','analiz_turu','mikrobiyoloji','Mikrobiyoloji',NULL,7),
('kalite_analiz','karar','beklemede','Beklemede','sari',1), ('kalite_analiz','karar','uygun','Uygun','yesil',2),
('kalite_analiz','karar','uygun_degil','Uygun değil','kirmizi',3), ('kalite_analiz','karar','sartli','Şartlı','turuncu',4),
('kalite_analiz_kalem','uygun','bekliyor','Bekliyor','sari',1), ('kalite_analiz_kalem','uygun','uygun','Uygun','yesil',2),
('kalite_analiz_kalem','uygun','uygun_degil','Uygun değil','kirmizi',3),
('kalite_analiz_kalem','kosul','yok','—',NULL,1), ('kalite_analiz_kalem','kosul','c4','4 °C',NULL,2),
('kalite_analiz_kalem','kosul','c25','25 °C / %60 BN',NULL,3), ('kalite_analiz_kalem','kosul','c40','40 °C / %75 BN',NULL,4),
('kalite_analiz_kalem','kosul','donma','Donma-çözünme (3 döngü)',NULL,5);

INSERT INTO secim VALUES
('urun_dosyasi','durum','hazirlaniyor','Hazırlanıyor','mavi',1), ('urun_dosyasi','durum','eksik','Eksik','sari',2),
('urun_dosyasi','durum','tamam','Tamam','yesil',3), ('urun_dosyasi','durum','guncelleme_gerekli','Güncelleme gerekli','kirmizi',4),
('urun_dosyasi','durum','arsiv','Arşiv','gri',5),
('urun_dosyasi_belge','belge_turu','urun_tanimi','Ürün tanımı ve sorumlu kişi bilgisi',NULL,1),
('urun_dosyasi_belge','belge_turu','kantitatif_formul','Kalitatif ve kantitatif formül',NULL,2),
('urun_dosyasi_belge','belge_turu','hammadde_spesifikasyon_gbf','Hammadde spesifikasyonları ve GBF',NULL,3),
('urun_dosyasi_belge','belge_turu','guvenlilik_raporu_a','Güvenlilik raporu — Bölüm A',NULL,4),
('urun_dosyasi_belge','belge_turu','guvenlilik_raporu_b','Güvenlilik raporu — Bölüm B (değerlendirme)',NULL,5),
('urun_dosyasi_belge','belge_turu','uretim_yontemi_gmp','Üretim yöntemi ve ISO 22716 beyanı',NULL,6),
('urun_dosyasi_belge','belge_turu','stabilite_raporu','Stabilite raporu',NULL,7),
('urun_dosyasi_belge','belge_turu','mikrobiyoloji','Mikrobiyolojik kalite (ISO 17516)',NULL,8),
('urun_dosyasi_belge','belge_turu','challenge_testi','Koruyucu etkinlik testi (ISO 11930)',NULL,9),
('urun_dosyasi_belge','belge_turu','ambalaj_uyumluluk','Ambalaj uyumluluğu',NULL,10),
('urun_dosyasi_belge','belge_turu','etiket_metni','Etiket metni ve görseli',NULL,11),
('urun_dosyasi_belge','belge_turu','iddia_kaniti','Ürün iddialarının kanıtı',NULL,12),
('urun_dosyasi_belge','belge_turu','hayvan_deneyi_beyani','Hayvan deneyi beyanı',NULL,13),
('urun_dosyasi_belge','belge_turu','istenmeyen_etki_verisi','İstenmeyen etki verileri',NULL,14),
('urun_dosyasi_belge','belge_turu','dermatolojik_test','Dermatolojik test (isteğe bağlı)',NULL,15),
('urun_dosyasi_belge','durum','yok','Yok','kirmizi',1), ('urun_dosyasi_belge','durum','taslak','Taslak','sari',2),
('urun_dosyasi_belge','durum','tamam','Tamam','yesil',3);

INSERT INTO secim VALUES
('siparis','durum','teklif','Teklif','mavi',1), ('siparis','durum','onaylandi','Onaylandı','yesil',2),
('siparis','durum','uretimde','Üretimde','sari',3), ('siparis','durum','kismi_sevk','Kısmi sevk','turuncu',4),
('siparis','durum','sevk_edildi','Sevk edildi','yesil',5), ('siparis','durum','kapandi','Kapandı','gri',6),
('siparis','durum','kaybedildi','Kaybedildi','gri',7), ('siparis','durum','iptal','İptal','gri',8),
('siparis','kaybedilme_nedeni','fiyat','Fiyat',NULL,1),
('sevkiyat','durum','hazirlaniyor','Hazırlanıyor','sari',1), ('sevkiyat','durum','sevk_edildi','Sevk edildi','yesil',2),
('sevkiyat','durum','iptal','İptal','gri',3),
('sevkiyat','uts_verme_durumu','gerekmiyor','Gerekmiyor','gri',1), ('sevkiyat','uts_verme_durumu','bekliyor','Bekliyor','sari',2),
('sevkiyat','uts_verme_durumu','bildirildi','ÜTS''ye bildirildi','yesil',3);

INSERT INTO secim VALUES
('sikayet','kayit_turu','kalite_sikayeti','Kalite şikâyeti',NULL,1), ('sikayet','kayit_turu','istenmeyen_etki','İstenmeyen etki','sari',2),
('sikayet','kayit_turu','ciddi_istenmeyen_etki','Ciddi istenmeyen etki','kirmizi',3),
('sikayet','bildiren_turu','distributor','Distribütör',NULL,1), ('sikayet','bildiren_turu','tuketici','Tüketici',NULL,2),
('sikayet','bildiren_turu','musteri','Müşteri',NULL,3),
('sikayet','ciddiyet','dusuk','Düşük',NULL,1), ('sikayet','ciddiyet','orta','Orta','sari',2),
('sikayet','ciddiyet','yuksek','Yüksek','turuncu',3), ('sikayet','ciddiyet','ciddi','Ciddi','kirmizi',4),
('sikayet','durum','acik','Açık','sari',1), ('sikayet','durum','inceleniyor','İnceleniyor','sari',2),
('sikayet','durum','capa','CAPA','turuncu',3), ('sikayet','durum','kapandi','Kapandı','gri',4);

INSERT INTO secim VALUES
('kullanici','rol','yonetici','Yönetici','mor',1), ('kullanici','rol','teknik_sorumlu','Teknik sorumlu',NULL,2),
('kullanici','rol','arge','Ar-Ge',NULL,3), ('kullanici','rol','kalite','Kalite',NULL,4), ('kullanici','rol','uretim','Üretim',NULL,5),
('kullanici','rol','depo','Depo',NULL,6), ('kullanici','rol','satis','Satış',NULL,7);

-- Alan türleri (form ve görünümler): 'tarih' = 'yyyy-MM-dd', 'zaman' = 'yyyy-MM-dd HH:mm:ss'; başka bir değer bağın
-- gittiği tablodur ('kullanici' = kullanıcılar). "<tablo>_id" adlı bağlar burada yazılmadan tanınır.
CREATE TABLE alan_turu (tablo TEXT, alan TEXT, tur TEXT);

INSERT INTO alan_turu VALUES
('malzeme','tedarikci_id','cari'), ('lot','tedarikci_id','cari'), ('lot','sahip_cari_id','cari'), ('urun','marka_sahibi_id','cari'),
('urun','sorumlu_kisi_id','cari'), ('urun_dosyasi','sorumlu_kisi_id','cari'), ('urun_dosyasi','guvenlilik_degerlendirici_id','cari'),
('kalite_analiz','dis_laboratuvar_id','cari'), ('uretim_emri','kazan_id','ekipman'), ('uretim_emri','terazi_id','ekipman'),
('dolum_emri','dolum_hatti_id','ekipman'), ('uretim_emri','bulk_lot_id','lot'), ('dolum_emri','bulk_lot_id','lot'),
('dolum_emri','mamul_lot_id','lot'), ('gmp_kayit','ilgili_lot_id','lot'), ('urun','aktif_formul_id','formul'),
('formul','onceki_versiyon_id','formul'), ('gmp_kayit','ilgili_formul_id','formul'), ('formul','degisiklik_kaydi_id','gmp_kayit'),
('uretim_emri','sapma_kaydi_id','gmp_kayit'), ('sikayet','capa_id','gmp_kayit'), ('gmp_kayit','ilgili_emir_id','uretim_emri'),
('ekipman','son_urun_id','urun'),
('uretim_emri','operator','kullanici'), ('dolum_emri','operator','kullanici'), ('uretim_tartim','tartan','kullanici'),
('uretim_tartim','kontrol_eden','kullanici'), ('formul','hazirlayan','kullanici'), ('formul','onaylayan','kullanici'),
('siparis','onaylayan','kullanici'), ('gmp_kayit','onaylayan','kullanici'), ('lot','serbest_birakan','kullanici'),
('gmp_kayit','sorumlu','kullanici'), ('sikayet','sorumlu','kullanici'), ('kalite_analiz','karar_veren','kullanici'),
('kalite_analiz','analist','kullanici');

INSERT INTO alan_turu VALUES
('cari','fason_sozlesme_bitis','tarih'), ('urun','uts_bildirim_tarihi','tarih'), ('formul','onay_tarihi','tarih'),
('formul','mevzuat_tarihi','zaman'), ('lot','kabul_tarihi','tarih'), ('lot','skt','tarih'), ('lot','retest_tarihi','tarih'),
('lot','gecerlilik_tarihi','tarih'), ('lot','sahit_saklama_bitis','tarih'), ('lot','serbest_birakma_zamani','zaman'),
('lot_hareket','tarih_saat','zaman'), ('ekipman','son_kalibrasyon','tarih'), ('ekipman','sonraki_kalibrasyon','tarih'),
('ekipman','son_temizlik','zaman'), ('ekipman','temizlik_gecerlilik','zaman'), ('gmp_kayit','tarih_saat','zaman'),
('gmp_kayit','termin','tarih'), ('gmp_kayit','sonraki_tarih','tarih'), ('gmp_kayit','onay_zamani','zaman'),
('uretim_emri','planlanan_tarih','tarih'), ('uretim_emri','baslama_zamani','zaman'), ('uretim_emri','bitis_zamani','zaman'),
('uretim_tartim','tartim_zamani','zaman'), ('dolum_emri','dolum_tarihi','tarih'), ('dolum_emri','baslama_zamani','zaman'),
('kalite_analiz','numune_tarihi','tarih'), ('kalite_analiz','analiz_tarihi','tarih'), ('kalite_analiz','karar_zamani','zaman'),
('kalite_analiz','stabilite_baslangic','tarih'), ('kalite_analiz','sonraki_kontrol','tarih'),
('kalite_analiz_kalem','planlanan_tarih','tarih'), ('urun_dosyasi','son_gozden_gecirme','tarih'),
('urun_dosyasi','sonraki_gozden_gecirme','tarih'), ('urun_dosyasi','uts_bildirim_tarihi','tarih'),
('urun_dosyasi','guvenlilik_rapor_tarihi','tarih'), ('urun_dosyasi_belge','belge_tarihi','tarih'),
('urun_dosyasi_belge','gecerlilik_tarihi','tarih'), ('siparis','tarih','tarih'), ('siparis','termin_tarihi','tarih'),
('siparis','teklif_gecerlilik','tarih'), ('sevkiyat','sevk_tarihi','tarih'), ('sikayet','ogrenme_tarihi','tarih'),
('sikayet','kapanis_tarihi','tarih'), ('sikayet','titck_son_tarih','tarih'), ('sikayet','titck_bildirim_tarihi','tarih');

-- Ayarlar ekranının anahtarları: programın okuduğu varsayılan ve ne işe yaradığı (değerler "ayar" tablosunda).
CREATE TABLE ayar_tanimi (anahtar TEXT, varsayilan TEXT, aciklama TEXT);

INSERT INTO ayar_tanimi VALUES
('firma_adi','','Firma adı: pencere başlığı ve belgeler'),
('kur_usd','1','USD kuru (TL): USD fiyatlı malzemeler maliyete bu kurla çevrilir'),
('kur_eur','1','EUR kuru (TL): EUR fiyatlı malzemeler maliyete bu kurla çevrilir'),
('dakika_maliyeti','9.5','İşçilik dakika maliyeti (TL)'),
('genel_gider_yuzde','15','Genel gider payı (üretim maliyetinin %)'),
('min_kar_yuzde','20','Asgari kâr marjı %: altındaki teklif yönetici onayı ister'),
('bulk_kayip_yuzde','2','Bulk üretim kaybı % (maliyet ve malzeme ihtiyacı)'),
('dolum_kayip_yuzde','1.5','Dolum kaybı % (gereken bulk, maliyet ve malzeme ihtiyacı)'),
('min_verim_yuzde','97','Asgari üretim verimi %: altında sapma uyarısı'),
('max_fazla_dolum_yuzde','3','Ortalama netin Qn''yi aşabileceği en çok %: üstü aşırı dolum'),
('net_miktar_kabul','1','℮ kontrolünde kabul edilen T1 hatalı ambalaj sayısı'),
('sahit_adet','2','Mamul lotunda ayrılacak şahit numune adedi'),
('bulk_bekleme_gun','30','Bulk lotun dolumu bekleyebileceği gün'),
('min_kalan_omur_gun','90','Hammadde kabulünde asgari kalan raf ömrü (gün)'),
('stabilite_ph_sapma','0.5','Stabilitede izin verilen pH sapması (birim)'),
('stabilite_visk_sapma_yuzde','20','Stabilitede izin verilen viskozite sapması %'),
('cie_bildirim_gun','20','Ciddi istenmeyen etkinin TİTCK''ya bildirim süresi (gün)'),
('ubd_gozden_gecirme_ay','12','Ürün bilgi dosyasının gözden geçirme aralığı (ay)'),
('mock_recall_hedef_dk','240','Geri çağırma tatbikatının hedef süresi (dakika)'),
('uts_kilit_engelle','1','1: ÜTS''ye bildirilmemiş ürün sevk edilmez; 0: gerekçeyle sevk edilir'),
('uts_verme_takip','1','1: sevk edilen ürünün ÜTS verme bildirimi izlenir');
