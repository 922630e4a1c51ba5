// Stand-in for the SecPlayerPrefs plug-in, written for this project: each value is kept through PlayerPrefs,
// AES-encrypted under a hashed key name, so the saved file holds no plain values.
using System;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

namespace SecPlayerPrefs {
    public static class SecurePlayerPrefs {
        static readonly byte[] key = SHA256.HashData(Encoding.UTF8.GetBytes("busgame.secure-prefs.v1/7f3c91d2"));

        static string Name(string name) =>
            "sp_" + Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes("name:" + name))).Substring(0, 32);

        public static bool HasKey(string name) => PlayerPrefs.HasKey(Name(name));

        public static void SetString(string name, string value) {
            using Aes aes = Aes.Create();
            aes.Key = key;
            aes.GenerateIV();
            byte[] plain = Encoding.UTF8.GetBytes(value);
            byte[] cipher = aes.EncryptCbc(plain, aes.IV);
            byte[] data = new byte[aes.IV.Length + cipher.Length];
            aes.IV.CopyTo(data, 0);
            cipher.CopyTo(data, aes.IV.Length);
            PlayerPrefs.SetString(Name(name), Convert.ToBase64String(data));
        }

        public static string GetString(string name) {
            string stored = PlayerPrefs.GetString(Name(name), "");
            if (string.IsNullOrEmpty(stored))
                return "";
            byte[] data = Convert.FromBase64String(stored);
            using Aes aes = Aes.Create();
            aes.Key = key;
            return Encoding.UTF8.GetString(aes.DecryptCbc(data.AsSpan(16), data.AsSpan(0, 16)));
        }

        public static void SetInt(string name, int value) => SetString(name, value.ToString(System.Globalization.CultureInfo.InvariantCulture));

        public static int GetInt(string name) =>
            int.TryParse(GetString(name), System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out int v) ? v : 0;

        public static void SetBool(string name, bool value) => SetString(name, value ? "1" : "0");

        public static bool GetBool(string name) => GetString(name) == "1";
    }
}
