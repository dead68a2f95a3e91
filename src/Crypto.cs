using System;
using System.Security.Cryptography;
using System.Text;

/// <summary>
/// Symmetric encryption of the GameData file: AES with a random IV stored before the cipher text,
/// the whole as Base64.
/// </summary>
public static class Crypto
{
    // 端末内ファイルの暗号鍵
    private static readonly byte[] key = SHA256.HashData(Encoding.UTF8.GetBytes("GameData.Crypto"));

    /// <summary>
    /// 文字列を暗号化する
    /// </summary>
    public static string Encrypt(string plainText) {
        using (var aes = Aes.Create()) {
            aes.Key = key;
            byte[] cipher = aes.EncryptCbc(Encoding.UTF8.GetBytes(plainText), aes.IV);
            byte[] data = new byte[aes.IV.Length + cipher.Length];
            aes.IV.CopyTo(data, 0);
            cipher.CopyTo(data, aes.IV.Length);
            return Convert.ToBase64String(data);
        }
    }

    /// <summary>
    /// 暗号文を復号する。この鍵の暗号文でなければ例外になる
    /// </summary>
    public static string Decrypt(string encryptedText) {
        byte[] data = Convert.FromBase64String(encryptedText);
        using (var aes = Aes.Create()) {
            aes.Key = key;
            return Encoding.UTF8.GetString(aes.DecryptCbc(data.AsSpan(16), data.AsSpan(0, 16)));
        }
    }
}
