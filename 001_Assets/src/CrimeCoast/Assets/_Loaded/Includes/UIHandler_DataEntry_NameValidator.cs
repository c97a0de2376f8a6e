/*
 * Checks the typed name each frame and enables the create button only when the trimmed text passes
 * three checks. It must contain only valid characters, have at least two characters and contain no
 * vulgarity. Messages appear for invalid characters and vulgarity. Controls are located by id
 * under the owner container.
 */
using UnityEngine;
using Priralin;

public class UIHandler_DataEntry_NameValidator : UIControlHandler
{
    UIControl_Label inputLabel;
    UIControl_Label errorLabel;
    UIControl_Container button;

    void SetButtonEnabled( bool enabled )
    {
      // Uses the found container directly if it is itself a button, otherwise its first descendant
      // button.
      var b = (button as UIControl_Button) ?? button.FindControl<UIControl_Button>(true);

      if (b != null)
      {
          b.enabled = enabled;
      }
    }

	public override bool Update()
    {
        if (inputLabel == null)
        {
            var cont = owner as UIControl_Container;
            inputLabel = cont.FindControl<UIControl_Container>("inputText", true).FindControl<UIControl_Label>("input", true);
            errorLabel = cont.FindControl<UIControl_Label>("error", true);
            button = cont.FindControl<UIControl_Container>("createButton", true).FindControl<UIControl_Container>(true);
        }

        if (inputLabel == null || errorLabel == null || button == null)
        {
            DEDebug.LogError("UIHandler_DataEntry_NameValidator - unable to locate controls.");
            return false;
        }

        // The checks run in order: characters, then length, then vulgarity. A single character
        // therefore disables the button with no message unless it is an invalid character, which
        // shows the character error first.
        string input = inputLabel.text?.Trim();
        if (!DEGameState.AreAllCharactersValid(input))
        {
            errorLabel.text = "Sorry, text includes invalid characters";
            SetButtonEnabled( false );
        }
        else if (input == null || input.Length < 2)
        {
            errorLabel.text = string.Empty;
            SetButtonEnabled( false );
        }
        else if (DEVulgarityFilter.HasVulgarity(input))
        {
            errorLabel.text = "Invalid name";
            SetButtonEnabled( false );
        }
        else
        {
            errorLabel.text = string.Empty;
            SetButtonEnabled( true );
        }

        return true;
    }
}
