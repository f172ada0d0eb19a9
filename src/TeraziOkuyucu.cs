/*
 * Reads one weight from an electronic scale over a Windows serial port through direct kernel32
 * calls. Oku gets the port and baud rate from the settings text through AyarCoz. When no port is
 * named, it takes the first entry of Portlar, which is read from the registry and sorted. It then
 * opens the device, sets it to 8 data bits, no parity and one stop bit, and polls ReadFile until a
 * deadline. Each chunk is decoded as ASCII and appended to a buffer, and the whole buffer is
 * re-parsed by MetindenKg after every read. The first value it can parse is returned; otherwise
 * the exception message depends on whether any bytes arrived.
 */
using System.Globalization;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Win32;
using Microsoft.Win32.SafeHandles;

namespace Formuliz;

/// <summary>
/// Seri port (COM) üzerinden elektronik tartıdan ağırlık okur. Port ve hız ayardan alınır; port
/// verilmemişse bilgisayardaki ilk seri port kullanılır. Tartının gönderdiği akıştaki ilk kg/g
/// değeri döndürülür.
/// </summary>
public static class TeraziOkuyucu
{
    // "3.280 kg", "3280 g", " 3.280kg" gibi birimli değerler. Önce birimli desen denenir.
    private static readonly Regex BirimliDesen = new(@"([-+]?\d+(?:[.,]\d+)?)\s*(kg|g)\b", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);

    // Birimsiz, satır sonuyla biten ondalıklı sayı (örn. "3,280\r\n").
    private static readonly Regex SatirDesen = new(@"([-+]?\d+[.,]\d+)\s*[\r\n]", RegexOptions.CultureInvariant);

    // Ayar metnindeki port adı (COM1 … COM999).
    private static readonly Regex PortDesen = new(@"\bCOM\d{1,3}\b", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);

    /// <summary>
    /// The returned SafeFileHandle is disposed by the using in Oku, which closes the port on every
    /// exit path, including the exceptions.
    /// </summary>
    [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
    private static extern SafeFileHandle CreateFileW(string lpFileName, uint dwDesiredAccess, uint dwShareMode,
        IntPtr lpSecurityAttributes, uint dwCreationDisposition, uint dwFlagsAndAttributes, IntPtr hTemplateFile);

    [DllImport("kernel32.dll", SetLastError = true)]
    private static extern bool GetCommState(SafeFileHandle hFile, ref Dcb lpDcb);

    [DllImport("kernel32.dll", SetLastError = true)]
    private static extern bool SetCommState(SafeFileHandle hFile, ref Dcb lpDcb);

    [DllImport("kernel32.dll", SetLastError = true)]
    private static extern bool SetCommTimeouts(SafeFileHandle hFile, ref CommTimeouts lpCommTimeouts);

    [DllImport("kernel32.dll", SetLastError = true)]
    private static extern bool ReadFile(SafeFileHandle hFile, byte[] lpBuffer, uint nNumberOfBytesToRead,
        out uint lpNumberOfBytesRead, IntPtr lpOverlapped);

    // SetCommTimeouts/SetCommState için unmanaged yapılar.
    [StructLayout(LayoutKind.Sequential)]
    private struct CommTimeouts
    {
        /// <summary>
        /// Field order must match the Win32 COMMTIMEOUTS layout exactly, because the struct is
        /// marshalled by ref with sequential layout.
        /// </summary>
        public uint ReadIntervalTimeout, ReadTotalTimeoutMultiplier, ReadTotalTimeoutConstant,
                    WriteTotalTimeoutMultiplier, WriteTotalTimeoutConstant;
    }

    /// <summary>
    /// This mirrors the Win32 DCB. Its bitfields are packed into the single Flags uint, and
    /// DcbLength must hold the marshalled size before GetCommState is called.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    private struct Dcb
    {
        public uint DcbLength, BaudRate, Flags;
        public ushort Reserved, XonLim, XoffLim;
        public byte ByteSize, Parity, StopBits;
        public sbyte XonChar, XoffChar, ErrorChar, EofChar, EvtChar;
        public ushort Reserved1;
    }

    /// <summary>
    /// These are the Win32 GENERIC_READ, GENERIC_WRITE and OPEN_EXISTING values passed to
    /// CreateFileW.
    /// </summary>
    private const uint GenericRead  = 0x80000000, GenericWrite = 0x40000000, OpenExisting = 3;

    /// <summary>
    /// Example: "COM3 19200" gives ("COM3", 19200), and "com5" alone gives ("COM5", 9600). For
    /// "COM4 8 115200", the 8 is skipped as out of range and the baud rate is 115200.
    /// </summary>
    public static (string? Port, int BaudRate) AyarCoz(string ayar)
    {
        string a = ayar ?? string.Empty;
        Match m = PortDesen.Match(a);
        string? port = m.Success ? m.Value.ToUpperInvariant() : null;
        // The port text is removed before the baud search so its digits are not read as a rate;
        // otherwise "COM999" would give a baud rate of 999.
        string kalan = m.Success ? a.Remove(m.Index, m.Length) : a;
        int baud = 9600;
        // NumberStyles.None rejects signs, and numbers that overflow int fail TryParse and are
        // skipped; only the first number in range is used.
        foreach (Match hm in Regex.Matches(kalan, @"\d+"))
            if (int.TryParse(hm.Value, NumberStyles.None, CultureInfo.InvariantCulture, out int x) && x >= 300 && x <= 921600)
            { baud = x; break; }
        return (port, baud);
    }

    public static decimal? MetindenKg(string? metin)
    {
        // The whole text is searched for a unit value first, so "3,280\r\n1.000 kg" yields 1.000,
        // not 3.280.
        Match m = BirimliDesen.Match(metin); if (!m.Success) m = SatirDesen.Match(metin);
        if (!m.Success) return null;
        // The comma is always treated as a decimal separator, never a thousands separator, so
        // "3,280" parses as 3.28.
        if (!decimal.TryParse(m.Groups[1].Value.Replace(',', '.'), NumberStyles.Float,
            CultureInfo.InvariantCulture, out decimal deger)) return null;
        // Only BirimliDesen has a second group; values matched by SatirDesen have no unit and are
        // taken as kg. Example: "3280 g" becomes 3.28.
        if (m.Groups.Count > 2 && m.Groups[2].Success &&
            m.Groups[2].Value.Equals("g", StringComparison.OrdinalIgnoreCase))
            deger /= 1000m;
        // The result is rounded to four decimals, which keeps the scale's 0.1 g. For example 1234.5 g
        // becomes 1.2345.
        return Math.Round(deger, 4, MidpointRounding.AwayFromZero);
    }

    /// <summary>
    /// Any exception while reading the registry yields an empty list, which Oku reports as no port
    /// found. Sorting by length, then by name, puts COM2 before COM10.
    /// </summary>
    public static List<string> Portlar()
    {
        var portlar = new List<string>();
        try
        {
            using RegistryKey? anahtar = Registry.LocalMachine.OpenSubKey(@"HARDWARE\DEVICEMAP\SERIALCOMM");
            if (anahtar is not null)
                foreach (string deger in anahtar.GetValueNames())
                    if (anahtar.GetValue(deger) is string ad && ad.Length > 0)
                        portlar.Add(ad);
        }
        catch (Exception)
        {
        }

        return portlar.Distinct(StringComparer.OrdinalIgnoreCase).OrderBy(p => p.Length).ThenBy(p => p, StringComparer.OrdinalIgnoreCase)
                       .ToList();
    }

    /// <summary>
    /// Ağırlığı okur ve okunan portun adını da döndürür. Süre içinde çözülebilir bir değer gelmezse
    /// hata fırlatır.
    /// </summary>
    public static (decimal Kg, string Port) Oku(string seriPortAyari, int sureMs = 4000)
    {
        (string? ad, int baud) = AyarCoz(seriPortAyari);
        if (ad is null)
        {
            List<string> portlar = Portlar();
            if (portlar.Count == 0)
                throw new InvalidOperationException(
                    "Bilgisayarda seri port (COM) bulunamadı. Terazi kablosunu takın ya da değeri elle girin.");
            ad = portlar[0];
        }

        using SafeFileHandle dosya = CreateFileW(@"\\.\" + ad, GenericRead | GenericWrite, 0u,
            IntPtr.Zero, OpenExisting, 0u, IntPtr.Zero);
        // Share mode 0 opens the port exclusively, so opening fails if another program holds it;
        // the message comes from the last Win32 error.
        if (dosya.IsInvalid)
            throw new InvalidOperationException(ad + " açılamadı: " +
                new System.ComponentModel.Win32Exception(Marshal.GetLastWin32Error()).Message);

        Dcb dcb = new() { DcbLength = (uint)Marshal.SizeOf<Dcb>() };
        if (!GetCommState(dosya, ref dcb))
            throw new InvalidOperationException(ad + " bir seri port değil ya da ayarları okunamadı.");

        // Only these fields are overwritten; the rest of the DCB keeps the values GetCommState
        // read.
        dcb.BaudRate = (uint)baud;
        dcb.ByteSize = 8;                                                                  // 8 veri biti
        dcb.Parity = 0;                                                                    // NOPARITY
        dcb.StopBits = 0;                                                                  // ONESTOPBIT
        dcb.Flags = 0x00000011;                                                            // fBinary=1, fDtrControl=01
        if (!SetCommState(dosya, ref dcb))
            throw new InvalidOperationException(ad + " " + baud.ToString(CultureInfo.InvariantCulture) +
                " baud ile ayarlanamadı.");

        // The total multiplier is 0, so each ReadFile returns after at most about 250 ms, possibly
        // with no bytes. This lets the loop recheck the deadline.
        CommTimeouts tz = new() { ReadIntervalTimeout = 50, ReadTotalTimeoutConstant = 250 };
        SetCommTimeouts(dosya, ref tz);

        byte[] tampon = new byte[256];
        var sb = new StringBuilder();
        // A read that starts just before the deadline can run past it by up to one read timeout.
        DateTime son = DateTime.UtcNow.AddMilliseconds(sureMs);

        while (DateTime.UtcNow < son)
        {
            if (!ReadFile(dosya, tampon, (uint)tampon.Length, out uint okunan, IntPtr.Zero))
                throw new InvalidOperationException(ad + " okunamadı: " +
                    new System.ComponentModel.Win32Exception(Marshal.GetLastWin32Error()).Message);
            // Zero bytes means the read timed out with no data, so the loop only continues if time
            // remains.
            if (okunan == 0) continue;
            // Encoding.ASCII replaces bytes above 127 with '?'.
            sb.Append(Encoding.ASCII.GetString(tampon, 0, (int)okunan));
            if (sb.Length > 4000)
                sb.Remove(0, sb.Length - 2000);                                            // tampon sınırsız büyümesin

            // Because the whole buffer is re-parsed, a value split across two reads is found once
            // its rest arrives. The first match in the buffer wins, which may be an older reading
            // than the latest one.
            decimal? kg = MetindenKg(sb.ToString());
            if (kg.HasValue)
                return (kg.Value, ad);
        }

        // sureMs / 1000 is integer division, so 4000 shows as 4 and 1500 as 1.
        throw new InvalidOperationException(sb.Length == 0
            ? ad + " üzerinden " + (sureMs / 1000).ToString(CultureInfo.InvariantCulture) +
              " saniye içinde veri gelmedi (terazinin sürekli gönderim / yazdır ayarını ve hızı kontrol edin)."
            : "Teraziden gelen veri çözülemedi: " + sb.ToString().Trim().Replace('\r', ' ').Replace('\n', ' '));
    }
}
