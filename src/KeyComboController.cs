using System;
using UnityEngine;

[Serializable]
public class KeyComboAction
{
	/// <summary>
	/// The name raised on completion; a TouchButton of this name presses the combo's keys too.
	/// </summary>
	public string Action;
	public KeyCode[] Keys;
	/// <summary>
	/// The most seconds allowed between two presses.
	/// </summary>
	public float MaxDelay = 0.3f;
}

/// <summary>
/// Raises KeyComboComplete when the keys of a combo are pressed in order, each within MaxDelay of
/// the one before.
/// </summary>
public class KeyComboController : MonoBehaviourExt
{
	public KeyComboAction[] Combos = new KeyComboAction[0];

	public delegate void KeyComboCompleteCallback(KeyComboAction action);
	public event KeyComboCompleteCallback KeyComboComplete;

	private int[][] handles;
	private int[] progress;
	private float[] lastPressTime;

	void Start()
	{
		handles = new int[Combos.Length][];
		progress = new int[Combos.Length];
		lastPressTime = new float[Combos.Length];

		for (int idx = 0; idx < Combos.Length; ++idx)
		{
			KeyCode[] keys = Combos[idx].Keys;
			handles[idx] = new int[keys.Length];
			for (int key = 0; key < keys.Length; ++key)
				handles[idx][key] = VirtualInput.GetButtonHandle(Combos[idx].Action, keys[key]);
		}
	}

	void Update()
	{
		for (int idx = 0; idx < Combos.Length; ++idx)
		{
			KeyComboAction combo = Combos[idx];

			// Too late for the next key: start over, so this press may begin the combo again.
			if (progress[idx] > 0 && Time.time - lastPressTime[idx] > combo.MaxDelay)
				progress[idx] = 0;

			if (!VirtualInput.GetButtonDown(handles[idx][progress[idx]]))
				continue;

			lastPressTime[idx] = Time.time;
			if (++progress[idx] == handles[idx].Length)
			{
				progress[idx] = 0;
				if (KeyComboComplete != null)
					KeyComboComplete(combo);
			}
		}
	}
}
