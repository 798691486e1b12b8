/*
 * A tab bar in which each entry pairs a button, a menu object and a label. Selecting an index
 * shows only that menu, tints its label white and the others gray, and slides an indicator under
 * it. Awake wires each button to SelectedSegmentIndex, which clamps the value and then plays a tab
 * sound and raises OnSegmentIndexSelected. Start applies the initial index, so the event also
 * fires once at startup.
 */
using System;
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using DG.Tweening;

public class SegmentedControl : MonoBehaviour
{
	private int _selectedSegmentIndex;
	public SegmentedControlEntry[] entries;
	public RectTransform segmentedIndicator;

	public float indicatorOffset = 45;
	public float entryWidth = 136;

    public event SegmentedControlEvent OnSegmentIndexSelected;

	public int SelectedSegmentIndex
	{
		get
		{
			return _selectedSegmentIndex;
		}
		set
		{
			int i = 0;
			// Clamping keeps the index in range; 5 with three entries selects 2.
			i = Mathf.Clamp(value, 0, entries.Length - 1);
			_selectedSegmentIndex = i;
			SelectSegmentIndex(i);
		}
	}

	[Serializable]
	public struct SegmentedControlEntry
	{
		public GameObject menu;
		public Button button;
		public TextMeshProUGUI text;
	}

    public delegate void SegmentedControlEvent(SegmentedControl segmentedControl);

    void Awake()
    {
        SetupButtons();
    }

    void Start()
    {
        SelectedSegmentIndex = _selectedSegmentIndex;
    }

    private void SelectSegmentIndex(int segmentIndex)
    {
	    for (var i = 0; i < entries.Length; i++)
        {
	        var segment = entries[i];
            segment.menu.SetActive(i == segmentIndex);
            segment.text.color = (i == segmentIndex ? Color.white : Color.gray);

	        if (i == segmentIndex)
	        {
		        var from = segmentedIndicator.anchoredPosition;
		        var to = segmentedIndicator.anchoredPosition;
		        // The indicator's x is the offset plus the entry width times the index. With the
		        // defaults, index 2 lands at 45 + 136 × 2 = 317.
		        to.x = indicatorOffset + entryWidth * i;

		        LeanTween.value(segmentedIndicator.gameObject, updatedAnchoredPos =>
		        {
			        segmentedIndicator.anchoredPosition = updatedAnchoredPos;
		        }, from, to, 0.25f).setEaseOutQuint();
	        }
        }

	    GameManager.Sound.Play(Sound.UI_TabSelected, true);
	    
        if (OnSegmentIndexSelected != null)
        {
            OnSegmentIndexSelected(this);
        }
    }

    private void SetupButtons()
    {
        for (var i = 0; i < entries.Length; i++)
        {
			// Copying the loop variable gives each listener its own index, since a for-loop
			// variable is shared across iterations.
			var index = i;
			var entry = entries[i];
            entry.button.onClick.AddListener(() => SelectedSegmentIndex = index);
            entry.menu.SetActive(i == index);
        }
    }
}
