/*
 * Checks start-up: the entry point with "--test" must return 0 and end its captured output with "7
 * passed, 0 failed", and rerunning every start-up hook must not load madde_kisit rows a second
 * time.
 */
using CY.Arayuz;

namespace Formuliz.Tests;

public class BaslatTestleri {
    [Fact]
    public void TestAnahtariSemayiDemoyuVeYediOzTestiCalistirir() {
        var cikti = new StringWriter();
        var eski = Console.Out;
        Console.SetOut(cikti);
        int sonuc;
        // The finally block restores the real console even if Main throws, so later tests still
        // write to it.
        try { sonuc = Giris.Main(["--test"]); } finally { Console.SetOut(eski); }
        Assert.True(sonuc == 0, cikti.ToString());
        Assert.EndsWith("7 passed, 0 failed", cikti.ToString().TrimEnd());
    }

    [Fact]
    public void BaslangicMevzuatPaketiniBirKezYukler() {
        var app = Baslat.UygulamaOlustur(new FormulizSektoru(), ":memory:");
        long ilk = app.Say("madde_kisit");
        Assert.True(ilk > 0);
        foreach (var b in app.Davranis.Baslangiclar) b(app);
        Assert.Equal(ilk, app.Say("madde_kisit"));
    }
}
