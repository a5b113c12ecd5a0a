/*
 * Rolls and stores the player's realms from weighted tables. When no realm is pending,
 * OnRealmAcitve picks an interval, a star tier and a realm by three weighted rolls, then saves the
 * interval as a kill goal and appends the realm id. Kill events raise the counter. Once the goal
 * is met, CheckReachKillAmount stamps an expiry time, clears the interval, rolls the next realm
 * and opens the touch UI that leads to the realm list. Realm ids and expiry times in the player
 * data pair up by index, and expired pairs are removed together.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using MovementEffects;

public class RealmFinder : MonoBehaviour
{
	/// <summary>
	/// Cap on stored realm ids, which includes the one still waiting for its kill goal.
	/// </summary>
	private const int REALM_FOUND_MAX = 3;

	IntervalTable intervalTable;
	RealmTable realmTable;

	int nowAreaId = -1;
	public int selectIdx = -1;
	public int selectRealmAreaId = -1;
	public bool isChallenge = false;

	bool isNeedFindRealm
	{
		get {
			// 如果目前有區間資料 
			// 或是存了三個Realm 直接回傳 false
			if (ZalvanoPlayerData.instance.CurrentIntervalInfo[ 0 ] != -1)
				return false;

			if (ZalvanoPlayerData.instance.ListRealmId.Count >= REALM_FOUND_MAX)
				return false;

			return true;
		}
	}

	public void Setup()
	{
		intervalTable = TableManager.instance.GetLoadedTable<IntervalTable>( "interval" );
		realmTable = TableManager.instance.GetLoadedTable<RealmTable>( "realm" );

		EventManager.instance.RegisterEvent( EventManager.EventID.RealmCounter, new EventManager.EventCallBack( OnRealmCounter ) );
		EventManager.instance.RegisterEvent( EventManager.EventID.RealmUIOpen, new EventManager.EventCallBack( OnRealmUIOpen ) );
		EventManager.instance.RegisterEvent( EventManager.EventID.RealmUIClose, new EventManager.EventCallBack( OnRealmUIClose ) );
        EventManager.instance.RegisterEvent(EventManager.EventID.RealmClearTimeOver, new EventManager.EventCallBack(OnClearRealmTimeOver));

        if (ZalvanoPlayerData.instance.CurrentIntervalInfo[0] != -1)
        {
            Debug.Log( string.Format( "loading CurrentIntervalInfo... , IntervalId: {0} , KillAmount:{1}/{2} ", 
                ZalvanoPlayerData.instance.CurrentIntervalInfo[ 0 ]
                , ZalvanoPlayerData.instance.CurrentIntervalInfo[ 1 ]
                , ZalvanoPlayerData.instance.CurrentIntervalInfo[ 2 ]) );
        }
	}

	void OnDestroy()
	{
		EventManager.instance.UnRegisterEvent( EventManager.EventID.RealmCounter, new EventManager.EventCallBack( OnRealmCounter ) );
		EventManager.instance.UnRegisterEvent( EventManager.EventID.RealmUIOpen, new EventManager.EventCallBack( OnRealmUIOpen ) );
		EventManager.instance.UnRegisterEvent( EventManager.EventID.RealmUIClose, new EventManager.EventCallBack( OnRealmUIClose ) );
        EventManager.instance.UnRegisterEvent(EventManager.EventID.RealmClearTimeOver, new EventManager.EventCallBack(OnClearRealmTimeOver));
	}

	public void OnRealmAcitve(int p_areaId)
    {
        // With no realm selected, expired realms are pruned first so they free room under the cap
        // before the check below.
        if (ZalvanoPlayerData.instance.SelectRealmIdx == -1)
        {
            OnClearRealmTimeOver();
        }

        // 如果判斷不需要尋找 直接return
        if (!isNeedFindRealm)
            return;

        // 紀錄目前地區
        nowAreaId = p_areaId;

        List<IntervalData> intervalList = intervalTable.GetIntervalList( nowAreaId );
        if (intervalList.Count == 0)
            return;

        // 區間--------------------------

        int index = 0;
        int sum = 0;
        int allSum = 0;

        IntervalData intervalData = null;

        // 找出 total weight
        for (index = 0; index < intervalList.Count; ++index)
        {
            allSum += intervalList[index].intervalWeight;
        }
        // Integer Random.Range excludes its upper bound, so the roll runs from 1 to allSum. With
        // weights 2, 3 and 5, a roll of 4 passes the first entry (sum 2) and stops at the second
        // (sum 5).
        int randomWeight = Random.Range(1, allSum + 1);
        // 丟骰子找 區間
        for (index = 0; index < intervalList.Count; ++index)
        {
            sum += intervalList[index].intervalWeight;

            if (sum >= randomWeight)
            {
                intervalData = intervalList[index];
                break;
            }
        }

        // Realm 星級--------------------------

        int starIndex = 0;
        sum = 0;
        allSum = 0;
        for ( index = 0; index < intervalData.star.Length; ++index )
        {
            allSum += intervalData.star[ index ];
        }
        randomWeight = Random.Range(1, allSum + 1);
        for ( index = 0; index < intervalData.star.Length; ++index )
        {
            sum += intervalData.star[ index ];

            if ( sum >= randomWeight )
            {
                // Star tiers are 1-based, so the weight at index 0 gives star 1.
                starIndex = index + 1;
                break;
            }
        }

        // Realm 名稱-----------

        List<RealmData> realmList = realmTable.GetRealmDataList( starIndex );

        // Returning here leaves no interval or realm stored, so the next activation rolls again.
        if ( realmList.Count == 0 )
        {
            Debug.LogError( string.Format( "Star: {0} Realm Not exist!", starIndex ) );
            
            return;
        }

        int realmId = 0;
        sum = 0;
        allSum = 0;
        for ( index = 0; index < realmList.Count; ++index )
        {
            allSum += realmList[ index ].starWeight;
        }
        randomWeight = Random.Range(1, allSum + 1);
        for ( index = 0; index < realmList.Count; ++index )
        {
            sum += realmList[ index ].starWeight;

            if (sum >= randomWeight)
            {
                realmId = realmList[index].id;
                break;
            }
        }

        // 最後儲存
        SetCurrentInterval( intervalData );
        SetRealmId( realmId );
    }

    void SetCurrentInterval( IntervalData p_intervalData = null )
    {
        if ( p_intervalData == null )
        {
            SetPlayerIntervalInfo( new int[] { -1, -1, -1 } );
        }
        else
        {
            // The info layout is interval id, kills so far (starting at 0), and the kill goal
            // drawn from the interval table.
            SetPlayerIntervalInfo( new int[] { p_intervalData.id, 0, intervalTable.GetRandomCount( p_intervalData.id ) } );
        }
    }

	void SetPlayerIntervalInfo( int[] p_info )
	{
		int index = 0;
		// Copies element by element into the player's existing array, so p_info must have at least
		// as many entries as that array.
		for ( index = 0; index < ZalvanoPlayerData.instance.CurrentIntervalInfo.Length; ++ index )
		{
			ZalvanoPlayerData.instance.CurrentIntervalInfo[ index ] = p_info[ index ];
		}

		Debug.Log( string.Format( "Saveing CurrentIntervalInfo... IntervalId = {0} , KillAmount:{1}/{2} ", p_info[ 0 ] , p_info[ 1 ] , p_info[ 2 ] ) );
	}

	void SetRealmId( int p_id )
	{
		if ( ZalvanoPlayerData.instance.ListRealmId.Count >= REALM_FOUND_MAX )
		{
			Debug.LogError( string.Format( "Realm Reaches the Maximum value( {0} )", REALM_FOUND_MAX ) );

			SetCurrentInterval();
		}
		else
		{
			if ( realmTable.dicTableData.ContainsKey( p_id ) == true )
			{
				ZalvanoPlayerData.instance.ListRealmId.Add( p_id );

				Debug.Log( string.Format( "Saving Realm... , ID = {0} ", p_id ) );
			}
			else
			{
				Debug.LogError( string.Format( "Can't find Realm ID: {0} ", p_id ) );

				SetCurrentInterval();
			}
		}
	}

    /// <summary>
    /// Handles each RealmCounter event by counting one kill toward the current interval's goal.
    /// Kills are ignored while no interval is set.
    /// </summary>
    void OnRealmCounter(params object[] args)
    {
        if ( ZalvanoPlayerData.instance.CurrentIntervalInfo[ 0 ] == -1 )
            return;

        ZalvanoPlayerData.instance.CurrentIntervalInfo[ 1 ]++;
    }

	public bool CheckReachKillAmount()
	{
		if (ZalvanoPlayerData.instance.CurrentIntervalInfo[ 0 ] == -1)
			return false;

		// The debug flag from the define asset treats the goal as reached whatever the count.
		if ( ZalvanoPlayerData.instance.CurrentIntervalInfo[ 1 ] >= ZalvanoPlayerData.instance.CurrentIntervalInfo[ 2 ]
            || ZalvanoDefineScriptableObject.instance.RealmDebugReachAmount )
		{
			// 存下過期時間
			int realmId = ZalvanoPlayerData.instance.ListRealmId[ZalvanoPlayerData.instance.ListRealmId.Count - 1];
			// The newest realm id belongs to the interval just finished. Its table time is in
			// minutes, and UtcNow plus that many minutes is stored as Unix time, pairing with the
			// id at the same index.
			var timeRequested = ((double)realmTable.dicTableData[realmId].time);
			long remainTime = ZalvanoPlayerData.ToUnixTime( System.DateTime.UtcNow.AddMinutes( timeRequested ) );
			ZalvanoPlayerData.instance.ListRealmRemainTime.Add( remainTime );

			// 砍完之後要 清空區間資料
			SetCurrentInterval();

			// Clearing first lets the pending check pass, so a new interval and realm are rolled
			// at once for the last recorded area, unless three realms are already stored.
			OnRealmAcitve(nowAreaId);

            // 開放 按鈕事件
			UIManager.instance.OpenUI<RealmTouchUI>("UI/ui_realmTouch", ( RealmTouchUI ui ) =>
			{
                ZalvanoAnalyticsManager.LogRealm("trigger", realmId.ToString());

                Timing.RunCoroutine(OnOpenRealmTouchUI(ui));
			}, UIManager.TransferEffect.FADE, false );

			return true;
		}
		return false;
	}

	#region UI事件
	// 按下 開啟 或 查看 現象
	System.Collections.Generic.IEnumerator<float> OnOpenRealmTouchUI( RealmTouchUI ui )
	{
		// 等動畫撥完 關閉 空間
		while (ui.m_AnimEnd == false)
			yield return Timing.WaitForSeconds(0.1f);

        // OnRealmUIOpen casts this 0 to RealmUI.AnimatorState.
        EventManager.instance.SendEvent( EventManager.EventID.RealmUIOpen , 0 );

		yield return Timing.WaitForOneFrame;
	}

	void OnRealmUIOpen(params object[] args)
	{
		UIManager.instance.OpenUI<RealmUI>("UI/ui_realm", ( RealmUI ui ) =>
		{
			List<RealmData> realmList = new List<RealmData>();

			int index = 0;
			// Looping over the expiry list leaves out the trailing id of a realm whose goal is not
			// yet met, because only finished realms have an expiry time.
			for ( index = 0; index < ZalvanoPlayerData.instance.ListRealmRemainTime.Count; ++ index )
			{
				realmList.Add( realmTable.dicTableData[ ZalvanoPlayerData.instance.ListRealmId[ index ] ] );
			}

			// The last expiry index marks the most recently finished realm.
			ui.Setup( realmList , ZalvanoPlayerData.instance.ListRealmRemainTime.Count - 1 , (RealmUI.AnimatorState)args[0] );
		}, UIManager.TransferEffect.FADE, false );
	}

	public void OnRealmUIClose(params object[] args)
	{
		// args[0] tells whether the player chose to challenge. args[1] is read only in that case
		// and is an index into the stored realm ids.
		isChallenge = (bool)args[ 0 ] ;
		if (isChallenge == true)
		{
			selectIdx = (int)args[ 1 ];

			int id = ZalvanoPlayerData.instance.ListRealmId[ selectIdx ];

			selectRealmAreaId = realmTable.dicTableData[ id ].areaId;
		}
		else
		{
			EventManager.instance.SendEvent( EventManager.EventID.OnEnableRealmBtn, true );
		}

		// Sent on both paths, after the selection fields are set.
		EventManager.instance.SendEvent( EventManager.EventID.BattleJumpToRealmArea );
	}
	#endregion

    public void OnClearRealmTimeOver(params object[] args)
    {
        int index = 0;

        // Each realm keeps its own duration, so an expired one may sit behind a valid one; the
        // expired entries themselves are removed, walking backwards so removal skips nothing.
        for ( index = ZalvanoPlayerData.instance.ListRealmRemainTime.Count - 1; index >= 0; -- index)
        {
            if (ZalvanoPlayerData.instance.ListRealmRemainTime[index] < ZalvanoPlayerData.GetUnixTimeNow )
            {
                ZalvanoPlayerData.instance.ListRealmId.RemoveAt(index);
                ZalvanoPlayerData.instance.ListRealmRemainTime.RemoveAt( index );
            }
        }
    }
}
