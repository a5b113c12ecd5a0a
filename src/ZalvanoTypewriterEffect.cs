/*
 * Reveals the text already set on the attached Text component a step at a time. StartEffect
 * captures that text, records where the first color tag opens and closes, and runs Update. Update
 * then lengthens the shown prefix by one step each time charsPerSecond allows, appending a closing
 * tag while inside the color span so the markup stays whole. FinishEffect shows the full text at
 * once. Both paths end in OnFinish, which runs the callback once and stops further updates.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

/// <summary>
/// 實現漸變顯示Text
/// 這個效果就放Final在公版當中
/// </summary>
public class ZalvanoTypewriterEffect : MonoBehaviour
{
	public int charsPerSecond = 30;
	private Text textComp;
	private string fullText;
	private float _timeToNextChar;
	private float _delay;
	private int _currentOffset;
	private bool isEnable;
	private Action onFinishCallback;

	private int colorStartIndex;
	private int colorEndIndex;
	private string colorText;
	
	private void Awake()
	{
		textComp = GetComponent<Text>();
	}

	/// <summary>
	/// 初始化開始資料
	/// </summary>
	/// <param name="callback"> 打字完成的callback </param>
	public void StartEffect(Action callback = null)
	{
		onFinishCallback = callback;
		fullText = textComp.text;

		colorStartIndex = fullText.IndexOf("<color=");
		colorEndIndex = fullText.IndexOf("</color>");

		_timeToNextChar = 0;
		_delay = 1.0f / charsPerSecond;
		_currentOffset = 0;
		isEnable = true;

		Update();
	}

	public void FinishEffect()
	{
		textComp.text = fullText;
		OnFinish();
	}

	/// <summary>
	/// 漸變字串
	/// </summary>
	void Update()
	{
		if (!isEnable)
		{
			// 還沒被啟用前
			return;
		}

		if (_currentOffset <= fullText.Length && Time.time >= _timeToNextChar)
		{
			// 資料顯示結束
			if (_currentOffset >= fullText.Length)
			{
				OnFinish();
				return;
			}

			if (_timeToNextChar == 0)
				_timeToNextChar = Time.time + _delay;
			else
				_timeToNextChar += _delay;

			// 跳過顏色文字
			if (_currentOffset == colorStartIndex)
				_currentOffset += 15;
			else if (_currentOffset == colorEndIndex)
				_currentOffset += 8;
			else
				_currentOffset += 1;

			textComp.text = fullText.Substring(0, _currentOffset);

			// close color tag
			if (_currentOffset > colorStartIndex && _currentOffset <= colorEndIndex)
				textComp.text += "</color>";
		}
	}

	void OnFinish()
	{
		if (onFinishCallback != null)
		{
			onFinishCallback();
			onFinishCallback = null;
		}
		isEnable = false;
	}
}
