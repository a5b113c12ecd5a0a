/*
 * Lays out tiled copies of two background pieces under two offset parents, then moves both parents
 * together along y. SetBgWidth builds the copies once; SetOffsetY and EnableScroll(true) compute
 * targetPos from an area index, and EnableScroll(false) snaps both layers to it. Update moves the
 * layers only while scrolling is enabled.
 */
using UnityEngine;

public class DynamicBackground_2 : DynamicBackground {

    public Transform offsetBg_1;
    public Transform offsetBg_2;
    public float scrollDownSpeed;

    private Vector3 targetPos;
    
    public override void SetBgWidth(float width, int groupNum)
    {
        // The loops start at 1, so each layer gets copyLimit - 1 copies, e.g. groupNum 3 gives 5
        // copies (i = 1..5).
        int copyLimit = groupNum * 2;
        for (int i = 1; i < copyLimit; ++i)
        {
            Transform bgCopy = GameObject.Instantiate(bg_2);
            bgCopy.SetParent(offsetBg_2, false);
            // Each copy steps 720 in x and 125 in y, e.g. i = 1 gives (360, -208, 1) and i = 2
            // gives (1080, -83, 1).
            bgCopy.localPosition = new Vector3(720 * i - 320 - 40, 125 * i - 308 - 25, 1f);
        }

        for (int i = 1; i < copyLimit; ++i)
        {
            Transform bgCopy = GameObject.Instantiate(bg_1);
            bgCopy.SetParent(offsetBg_1, false);
            // Same x step, but y steps by 118, e.g. i = 1 gives (360, -715, 1).
            bgCopy.localPosition = new Vector3(720 * i - 320 - 40, 118 * i - 158 - 675, 1f);
        }
    }

    public override void EnableScroll(bool isEnable, int areaPosIndex = 0)
    {
        isEnableScroll = isEnable;

        if (isEnableScroll)
        {
            // One index unit equals 2 * scrollDownSpeed, e.g. speed 10 and index 3 give y = 60.
            targetPos = new Vector3(0f, scrollDownSpeed * 2 * areaPosIndex, 0f);
        }
        else
        {
            // Stopping jumps to the last computed target; if none was computed yet, targetPos is
            // still (0, 0, 0).
            offsetBg_1.localPosition = targetPos;
            offsetBg_2.localPosition = targetPos;
        }
    }

    public override void SetOffsetY(int areaPosIndex)
    {
        targetPos = new Vector3(0f, scrollDownSpeed * 2 * areaPosIndex, 0f);

        offsetBg_1.localPosition = targetPos;
        offsetBg_2.localPosition = targetPos;
    }

    public override void RevertOffsetY()
    {
        // Subtracts 4 * scrollDownSpeed, the distance of two area index units.
        Vector3 revertPos = new Vector3(0f, scrollDownSpeed * 4, 0f);
        offsetBg_1.localPosition -= revertPos;
        offsetBg_2.localPosition -= revertPos;
    }

    protected override void Update()
    {
        if (isEnableScroll)
        {
            // Scaled by deltaTime so the speed is per second, not per frame.
            Vector3 scroll = new Vector3(0f, scrollDownSpeed * Time.deltaTime, 0f);
            offsetBg_1.localPosition += scroll;
            offsetBg_2.localPosition += scroll;
        }
    }
}
