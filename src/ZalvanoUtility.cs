/*
 * Helper functions for Unity objects: an asset-bundle folder per platform, recursive layer and
 * sprite sorting-order setters, and a null test that also catches destroyed Unity objects.
 */
using System;
using UnityEngine;
using UnityEngine.SceneManagement;

public static class ZalvanoUtility
{
    public static string GetAssetBundlePath(RuntimePlatform platform)
    {
        string path = "/AssetBundleOutput/{0}/";
        switch (platform)
        {
            case RuntimePlatform.Android:
                // The enum name fills the placeholder, so Android gives
                // "/AssetBundleOutput/Android/".
                return string.Format(path, RuntimePlatform.Android);
            case RuntimePlatform.IPhonePlayer:
                return string.Format(path, RuntimePlatform.IPhonePlayer);
            case RuntimePlatform.WindowsPlayer:
                return string.Format(path, RuntimePlatform.WindowsPlayer);
            case RuntimePlatform.OSXPlayer:
                return string.Format(path, RuntimePlatform.OSXPlayer);
            case RuntimePlatform.OSXWebPlayer:
            case RuntimePlatform.WindowsWebPlayer:
                return string.Format(path, "WebPlayer");
            case RuntimePlatform.WebGLPlayer:
                return string.Format(path, RuntimePlatform.WebGLPlayer);
            case RuntimePlatform.OSXEditor:
            case RuntimePlatform.WindowsEditor:
                // The editor on both OSX and Windows reads the Android bundles.
                return string.Format(path, RuntimePlatform.Android);
            default:
                Debug.LogError("AssetBundlePath: No mapping platform=" + platform);
                // An unmapped platform gets "/AssetBundleOutput//" after the error is logged.
                return string.Format(path, string.Empty);
        }
    }

    public static void SetAllGameObjectLayer(this GameObject go, int layer)
    {
        if (go == null)
        {
            return;
        }

        go.layer = layer;

        Transform parent = go.transform;
        int count = parent.childCount;
        for (int i = 0; i < count; i++)
        {
            Transform child = parent.GetChild(i);
            // Recurses depth-first, so every descendant gets the layer, not only direct children.
            SetAllGameObjectLayer(child.gameObject, layer);
        }
    }

    public static void SetAllSpriteSortingOrder(SpriteRenderer sr, int sortingOrder)
    {
        if (sr == null)
        {
            return;
        }

        sr.sortingOrder = sortingOrder;

        Transform parent = sr.transform;
        int count = parent.childCount;
        for (int i = 0; i < count; i++)
        {
            Transform child = parent.GetChild(i);
            // A child without a SpriteRenderer passes null and ends the recursion there, so its
            // own children keep their order.
            SetAllSpriteSortingOrder(child.GetComponent<SpriteRenderer>(), sortingOrder);
        }
    }

    public static bool IsNullOrDestroyed(this System.Object value)
    {
        // A destroyed Unity object is not a null reference but compares equal to null through
        // UnityEngine.Object's == operator, so the second check is needed to catch it.
        return value == null || (value is UnityEngine.Object o && o == null);
    }
}
