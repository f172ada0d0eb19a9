/*
 * Entry point that passes a new FormulizSektoru and the command-line arguments to Baslat.Calistir.
 */
using CY.Arayuz;

namespace Formuliz {

    public static class Giris {

        /// <summary>
        /// Makes the main thread a single-threaded COM apartment.
        /// </summary>
        [STAThread]
        public static int Main(string[] args) {
            // The process exit code is whatever Calistir returns.
            return Baslat.Calistir(new FormulizSektoru(), args);
        }
    }
}
