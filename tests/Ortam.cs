using CY.Arayuz;
using CY.Veri;

namespace Formuliz.Tests;

/// <summary>A fresh application joined as Giris.Main joins it, with the demo company loaded.</summary>
public static class Ortam {
    public static Uygulama Demo() {
        var app = Baslat.UygulamaOlustur(new FormulizSektoru(), ":memory:");
        foreach (var d in app.Davranis.Demolar) d(app);
        return app;
    }
}
