// Stand-in for Anti-Cheat Toolkit's ObscuredPrefs (CodeStage.AntiCheat.ObscuredTypes): the string helpers pass text through unchanged.
using UnityEngine;

namespace CodeStage.AntiCheat.ObscuredTypes
{
    public static class ObscuredPrefs
    {
        public static string EncryptStringValue(string key, string value)
        {
            return value;
        }

        public static string DecryptStringValue(string key, string encryptedInput)
        {
            return encryptedInput;
        }

        public static void DeleteAll()
        {
            PlayerPrefs.DeleteAll();
        }
    }
}
