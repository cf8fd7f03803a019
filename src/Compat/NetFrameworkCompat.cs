using System.Runtime.CompilerServices;
using System.Security.Cryptography;

namespace CallaRio;

/// <summary>
/// Members of newer .NET that the code calls and .NET Framework 4.8 lacks.
/// </summary>
internal static class NetFrameworkCompat
{
    extension(ArgumentNullException)
    {
        // CallerArgumentExpression fills paramName with the caller's argument text, so the
        // exception names the argument.
        public static void ThrowIfNull(object? argument, [CallerArgumentExpression(nameof(argument))] string? paramName = null)
        {
            if (argument is null)
            {
                throw new ArgumentNullException(paramName);
            }
        }
    }

    extension(double)
    {
        public static bool IsFinite(double d) => !double.IsNaN(d) && !double.IsInfinity(d);
    }

    extension(Array)
    {
        public static void Fill<T>(T[] array, T value)
        {
            for (var i = 0; i < array.Length; i++)
            {
                array[i] = value;
            }
        }
    }

    extension(string text)
    {
        public string Replace(string oldValue, string? newValue, StringComparison comparison)
        {
            var result = new System.Text.StringBuilder();
            var start = 0;
            int index;
            // Scanning resumes after each match, so replaced text is never rescanned. Example:
            // "aaa" with "aa" replaced by "b" matches at 0, appends "b" and sets start to 2, finds
            // no more matches, then appends the remaining "a", giving "ba".
            while ((index = text.IndexOf(oldValue, start, comparison)) >= 0)
            {
                result.Append(text, start, index - start).Append(newValue);
                start = index + oldValue.Length;
            }

            return result.Append(text, start, text.Length - start).ToString();
        }
    }

    extension(Control control)
    {
        /// <summary>
        /// The DPI of the control's display, for Control.DeviceDpi, which Mono's WinForms lacks.
        /// </summary>
        public int ScreenDpi
        {
            get
            {
                // The horizontal DPI is rounded to an integer, for example 96 at 100% scaling or
                // 144 at 150%.
                using var graphics = control.CreateGraphics();
                return (int)Math.Round(graphics.DpiX);
            }
        }
    }

    extension(RSA rsa)
    {
        /// <summary>
        /// Reads an RSA public key from PEM: "PUBLIC KEY" (SubjectPublicKeyInfo) or "RSA PUBLIC KEY".
        /// </summary>
        public void ImportFromPem(string pem)
        {
            // Trimming also drops the '\r' of CRLF lines, and lines starting with "-----" are the
            // BEGIN and END armor, so only the base64 body is left.
            var body = string.Concat(pem.Split('\n').Select(l => l.Trim()).Where(l => l.Length > 0 && !l.StartsWith("-----")));
            var der = Convert.FromBase64String(body);
            var position = 0;
            ReadHeader(der, ref position, 0x30);
            // In an "RSA PUBLIC KEY" the outer SEQUENCE opens directly on the modulus INTEGER (tag
            // 0x02), while a SubjectPublicKeyInfo opens on a nested algorithm SEQUENCE.
            if (der[position] == 0x30)
            {
                // SubjectPublicKeyInfo: skip the algorithm, then open the BIT STRING.
                var algorithm = ReadHeader(der, ref position, 0x30);
                position += algorithm;
                ReadHeader(der, ref position, 0x03);
                // Skips the BIT STRING's first content byte, its count of unused bits.
                position++;
                ReadHeader(der, ref position, 0x30);
            }

            var modulus = ReadInteger(der, ref position);
            var exponent = ReadInteger(der, ref position);
            rsa.ImportParameters(new RSAParameters { Modulus = modulus, Exponent = exponent });
        }
    }

    private static int ReadHeader(byte[] der, ref int position, byte tag)
    {
        if (der[position++] != tag)
        {
            throw new CryptographicException("Invalid PEM key.");
        }

        // Below 0x80 the byte is the length itself. Otherwise its low seven bits count the
        // big-endian length bytes that follow, so 0x82 0x01 0x0A gives 0x010A = 266.
        int length = der[position++];
        if (length >= 0x80)
        {
            var count = length & 0x7F;
            length = 0;
            for (var i = 0; i < count; i++)
            {
                length = (length << 8) | der[position++];
            }
        }

        return length;
    }

    private static byte[] ReadInteger(byte[] der, ref int position)
    {
        var length = ReadHeader(der, ref position, 0x02);
        var start = position;
        position += length;
        // A DER integer whose top bit is set carries a leading zero byte. Stripping it gives
        // RSAParameters the unsigned magnitude, and at least one byte is always kept.
        while (length > 1 && der[start] == 0)
        {
            start++;
            length--;
        }

        return der.Skip(start).Take(length).ToArray();
    }
}
