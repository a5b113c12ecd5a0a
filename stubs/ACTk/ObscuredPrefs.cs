// Stand-in for Anti-Cheat Toolkit's ObscuredPrefs (CodeStage.AntiCheat.ObscuredTypes): the string helpers pass text through unchanged (an empty value decrypts to null).
using UnityEngine;

namespace CodeStage.AntiCheat.ObscuredTypes
{
    public static class ObscuredPrefs
    {
        public static string EncryptStringValue(string key, string value)
        {
            return value;
        }

        // An empty value cannot be decrypted: null, as the toolkit answers for unreadable data.
        public static string DecryptStringValue(string key, string encryptedInput)
        {
            return string.IsNullOrEmpty(encryptedInput) ? null : encryptedInput;
        }

        public static void DeleteAll()
        {
            PlayerPrefs.DeleteAll();
        }
    }
}
