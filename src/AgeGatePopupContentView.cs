/*
 * Builds a birth-date picker. Start fills the month and year dropdowns with a "-" placeholder at
 * index 0 and reports through the callback given to Present whether both dropdowns hold a real
 * choice. It also sends link clicks in the privacy text to the privacy page, and GetBirthDate
 * turns the two selected indices back into a date.
 */
using System;
using System.Globalization;
using System.Collections.Generic;

using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class AgeGatePopupContentView : MonoBehaviour
{
    public TextMeshProUGUI _PrivacyPolicy;
    public TextMeshProUGUI _FrameTitle;
    public Dropdown _MonthDropDown;
    public Dropdown _YearDropDown;

    /// <summary>
    /// Read once in Start; the year list and GetBirthDate both derive years from it, so they stay
    /// consistent.
    /// </summary>
    int m_CurrentYear;

    TextLinkHandler m_LinkHandler;
    Action<bool> m_EnableCallback;

    void Start()
    {
        List<string> months = new List<string>();
        months.Add("-");
        for (int x = 1; x <= 12; x++)
        {
            months.Add(CultureInfo.CurrentCulture.DateTimeFormat.GetAbbreviatedMonthName(x).LocalizedString());
        }

        _MonthDropDown.AddOptions(months);
        _MonthDropDown.captionText.text = "month".LocalizedString();

        _MonthDropDown.onValueChanged.AddListener((index) =>
        {
            // Present must have set m_EnableCallback before the user changes either dropdown,
            // since both listeners invoke it.
            m_EnableCallback(_MonthDropDown.value > 0 && _YearDropDown.value > 0);
        });

        m_CurrentYear = DateTime.Now.Year;
        List<string> years = new List<string>();
        years.Add("-");
        // Adds 100 years, newest first, so index i maps to year m_CurrentYear - i; index 1 is last
        // year.
        for (int x = m_CurrentYear-1; x >= m_CurrentYear-100; x--)
        {
            years.Add(x.ToString());
        }

        _YearDropDown.AddOptions(years);
        _YearDropDown.captionText.text = "year".LocalizedString();

        _YearDropDown.onValueChanged.AddListener((index) =>
        {
            m_EnableCallback(_MonthDropDown.value > 0 && _YearDropDown.value > 0);
        });

        _PrivacyPolicy.text = "privacy_policy_text".LocalizedString();
        _FrameTitle.text = "privacy_policy_question".LocalizedString();

        m_LinkHandler = _PrivacyPolicy.GetComponent<TextLinkHandler>();
        m_LinkHandler.OnLinkClicked += LinkSelected;
    }

    void OnDestroy()
    {
        m_LinkHandler.OnLinkClicked -= LinkSelected;
    }

    public void Present(Action<bool> enableCallback)
    {
        m_EnableCallback = enableCallback;
    }

    void LinkSelected(string ID)
    {
        Magic.Wand.OpenPrivacy(Config.KilooPrivacyPolicy);
    }

    public DateTime GetBirthDate()
    {
        // Relies on "-" at index 0 in both lists: the month index equals the calendar month, and
        // the year index i gives m_CurrentYear - i. The result is only meaningful once the enable
        // callback has reported true.
        return new DateTime(m_CurrentYear - _YearDropDown.value, _MonthDropDown.value, 1);
    }
}
