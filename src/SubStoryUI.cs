using UnityEngine;

/// <summary>
/// Holds no logic of its own; the sub-story screen runs on ZalvanoUIBase behaviour.
/// </summary>
public class SubStoryUI : ZalvanoUIBase {
}
