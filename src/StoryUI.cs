using UnityEngine;

/// <summary>
/// Holds no logic of its own; the main story screen runs on ZalvanoUIBase behaviour.
/// </summary>
public class StoryUI : ZalvanoUIBase {
}
