/*
 * Static helpers for slash-separated paths, folder creation, escaping URL bytes and MD5 digests of
 * a string or a file as lowercase hex.
 */
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;

public static partial class Util
{
    // "a/b/../c" -> "a/c"
    public static string RemoveUpFolder(string path)
    {
        List<string> parts = new List<string>();
        foreach (string p in path.Split('/'))
        {
            int n = parts.Count;
            // A ".." is kept when nothing precedes it, when it follows another kept "..", or when
            // it follows an empty segment, so "/.." stays as it is and "a/../../b" gives "../b".
            if (p == ".." && n > 0 && parts[n - 1] != ".." && parts[n - 1] != "")
                parts.RemoveAt(n - 1);
            else
                parts.Add(p);
        }
        return string.Join("/", parts);
    }

    public static void MakeFolder(string dir)
    {
        Directory.CreateDirectory(dir);
    }

    // escapes what may not stand in a URL (spaces, non-ASCII), keeps its structure
    public static string UrlEncode(string url)
    {
        StringBuilder sb = new StringBuilder();
        foreach (byte b in Encoding.UTF8.GetBytes(url))
        {
            char c = (char)b;
            // Works on UTF-8 bytes, so a non-ASCII character becomes one %XX per byte: "é" gives
            // "%C3%A9". A % is kept, so text that is already escaped is not escaped twice.
            if (b < 128 && (char.IsLetterOrDigit(c) || "-_.~:/?#[]@!$&'()*+,;=%".IndexOf(c) >= 0))
                sb.Append(c);
            else
                sb.AppendFormat("%{0:X2}", b);
        }
        return sb.ToString();
    }

    public static string md5(string text)
    {
        using (MD5 m = MD5.Create())
            return Hex(m.ComputeHash(Encoding.UTF8.GetBytes(text)));
    }

    public static string md5file(string path)
    {
        using (MD5 m = MD5.Create())
        using (FileStream fs = File.OpenRead(path))
            return Hex(m.ComputeHash(fs));
    }

    private static string Hex(byte[] hash)
    {
        // Two lowercase hex digits per byte, so a 16-byte MD5 digest gives 32 characters.
        StringBuilder sb = new StringBuilder(hash.Length * 2);
        foreach (byte b in hash)
            sb.Append(b.ToString("x2"));
        return sb.ToString();
    }
}
