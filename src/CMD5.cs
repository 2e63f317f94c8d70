/*
 * Computes MD5 digests of a string, a byte range or a whole file and returns each one as 32
 * lowercase hex characters. A static holder also keeps a shared string field, initially empty.
 */
using System.Text;

public static class CMD5Global
{
    public static string HWKey = "";
}

public class CMD5
{
    public CMD5() { }

    /// <summary>
    /// The string is hashed as its UTF-8 bytes, so equal text always gives the same digest.
    /// </summary>
    public string Generate(string input)
    {
        System.Security.Cryptography.MD5 md5 = System.Security.Cryptography.MD5.Create();
        byte[] inputBytes = System.Text.Encoding.UTF8.GetBytes(input);
        byte[] hash = md5.ComputeHash(inputBytes);

        // step 2, convert byte array to hex string
        StringBuilder sb = new StringBuilder();
        for (int i = 0; i < hash.Length; i++)
        {
            sb.Append(hash[i].ToString("x2"));
        }
        return sb.ToString();
    }

    /// <summary>
    /// Hashes only the first length bytes of input.
    /// </summary>
    public string Generate(byte[] input, int length)
    {
        byte[] hash = System.Security.Cryptography.MD5.Create().ComputeHash(input, 0, length);

        StringBuilder sb = new StringBuilder();
        for (int i = 0; i < hash.Length; i++)
        {
            sb.Append(hash[i].ToString("x2"));
        }
        return sb.ToString();
    }

    /// <summary>
    /// Hashes the file by reading it as a stream, so the whole file is never held in memory at
    /// once.
    /// </summary>
    public string GenerateFileHash(string Filename)
    {
        System.Security.Cryptography.MD5 md5 = System.Security.Cryptography.MD5.Create();
        using System.IO.Stream stream = System.IO.File.OpenRead(Filename);
        byte[] hash = md5.ComputeHash(stream);
        stream.Close();

        StringBuilder sb = new StringBuilder();
        for (int i = 0; i < hash.Length; i++)
        {
            sb.Append(hash[i].ToString("x2"));
        }
        return sb.ToString();
    }
}
