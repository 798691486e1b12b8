/*
 * Lets the player edit their name in a popup: Present loads the saved name and wires input
 * checking, and Dismiss unhooks it and saves the edited name.
 */
using UnityEngine;
using UnityEngine.UI;

public class NamePopupContentView : MonoBehaviour
{
	public InputField textField;

	TitlePopupButton doneButton;

	public void Present(TitlePopupButton button)
	{
		doneButton = button;
		textField.text = GameManager.Player.Name;
		textField.onValueChanged.AddListener(ValueChanged);
		// Runs once by hand so the done button already matches the loaded name.
		ValueChanged(textField.text);
	}

	public void Dismiss()
	{
		textField.onValueChanged.RemoveListener(ValueChanged);
		GameManager.Player.Name = textField.text;
		GameManager.PlayerManager.Save();
	}

	void ValueChanged(string str)
	{
		doneButton.button.interactable = str.Length > 0;
	}
}
