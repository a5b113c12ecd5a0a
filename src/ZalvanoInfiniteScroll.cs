using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// Window with a vertical list that shows any number of rows with a fixed set of row objects.
/// Setup clones itemPrototype instantiateItemCount times into the ScrollRect content, one
/// itemScale apart, and hands each to the IInfiniteScrollSetup components of this object. When the
/// content scrolls past a row, the row that left the top moves to the bottom (or back) and
/// onUpdateItem is invoked with its new row index, which may be past the end of the data.
/// </summary>
public class ZalvanoInfiniteScroll : ZalvanoUIBase
{
    [Serializable]
    public class OnItemPositionChange : UnityEvent<int, GameObject>
    {
    }

    [SerializeField]
    private RectTransform itemPrototype;

    [SerializeField]
    private int instantiateItemCount = 9;

    public OnItemPositionChange onUpdateItem = new OnItemPositionChange();

    private ScrollRect scrollRect;
    private LinkedList<RectTransform> itemList = new LinkedList<RectTransform>();
    private int currentItemNo;

    /// <summary>
    /// Height of one row, taken from the prototype.
    /// </summary>
    public float itemScale
    {
        get { return itemPrototype.sizeDelta.y; }
    }

    public void Setup()
    {
        scrollRect = GetComponentInChildren<ScrollRect>();
        RectTransform content = scrollRect.content;

        // A second Setup starts over with new rows.
        foreach (RectTransform oldItem in itemList)
        {
            Destroy(oldItem.gameObject);
        }
        itemList.Clear();
        onUpdateItem.RemoveAllListeners();
        currentItemNo = 0;
        content.anchoredPosition = Vector2.zero;

        List<IInfiniteScrollSetup> controllers = new List<IInfiniteScrollSetup>();
        foreach (MonoBehaviour behaviour in GetComponents<MonoBehaviour>())
        {
            if (behaviour is IInfiniteScrollSetup)
            {
                controllers.Add((IInfiniteScrollSetup)behaviour);
            }
        }

        itemPrototype.gameObject.SetActive(false);
        for (int i = 0; i < instantiateItemCount; i++)
        {
            RectTransform item = Instantiate(itemPrototype);
            item.SetParent(content, false);
            item.name = itemPrototype.name + i.ToString("00");
            item.anchoredPosition = new Vector2(0f, -itemScale * i);
            itemList.AddLast(item);
            item.gameObject.SetActive(true);

            foreach (IInfiniteScrollSetup controller in controllers)
            {
                controller.OnUpdateItem(i, item.gameObject);
            }
        }

        foreach (IInfiniteScrollSetup controller in controllers)
        {
            controller.OnPostSetupItems();
        }
    }

    private void Update()
    {
        if (itemList.Count == 0 || itemScale <= 0f)
        {
            return;
        }

        // One row is kept above the first visible one, so a short pull back shows no gap.
        int firstItemNo = Mathf.Max(0, (int)Math.Floor(scrollRect.content.anchoredPosition.y / itemScale) - 1);

        while (currentItemNo < firstItemNo)
        {
            RectTransform item = itemList.First.Value;
            itemList.RemoveFirst();
            itemList.AddLast(item);

            int itemNo = currentItemNo + itemList.Count;
            item.anchoredPosition = new Vector2(0f, -itemScale * itemNo);
            currentItemNo++;
            onUpdateItem.Invoke(itemNo, item.gameObject);
        }

        while (currentItemNo > firstItemNo)
        {
            RectTransform item = itemList.Last.Value;
            itemList.RemoveLast();
            itemList.AddFirst(item);

            currentItemNo--;
            item.anchoredPosition = new Vector2(0f, -itemScale * currentItemNo);
            onUpdateItem.Invoke(currentItemNo, item.gameObject);
        }
    }
}
