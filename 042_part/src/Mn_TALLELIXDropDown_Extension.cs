using System;
using TMPro;
using UnityEngine;
using UnityEngine.Events;

public class Mn_TALLELIXDropDown_Extension : MonoBehaviour
{
    [Serializable]
    public class StringEvent : UnityEvent<string> { }
    [SerializeField]
    public StringEvent onValueChanged = new StringEvent();

    private TMP_Dropdown dropdown;

    void Awake()
    {
        if (dropdown == null)
        {
            dropdown = GetComponent<TMP_Dropdown>();
        }

        dropdown.onValueChanged
            .AddListener(HandleDropdownChange);
    }

    private void HandleDropdownChange(int index)
    {
        // Indices outside the option list raise no event.
        if (index >= 0 && index < dropdown.options.Count)
        {
            onValueChanged.Invoke(dropdown.options[index].text);
        }
    }

    public void SetChoice(string choice)
    {
        // With duplicate option texts, the first match wins; an unmatched choice gives -1 and
        // changes nothing.
        int index = dropdown.options
            .FindIndex(option =>
                option.text == choice
            );

        if (index != -1)
        {
            dropdown.SetValueWithoutNotify(index);
            dropdown.RefreshShownValue();

            onValueChanged.Invoke(dropdown.options[index].text);
        }
    }
}
