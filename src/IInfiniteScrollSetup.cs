using UnityEngine;

/// <summary>
/// Implemented by components next to a ZalvanoInfiniteScroll that fill its rows. OnUpdateItem gets
/// each row as it is created (row index, row object); OnPostSetupItems runs once all exist.
/// </summary>
public interface IInfiniteScrollSetup
{
    void OnPostSetupItems();
    void OnUpdateItem(int rowIndex, GameObject row);
}
