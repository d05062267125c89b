/*
 * A Unity component holding the ordered option names for one customization part, with the current
 * and default choices kept as names rather than indices. It steps to the next option with
 * wrap-around and resolves the default, falling back to the first option whenever a name is not
 * found.
 */
using UnityEngine;
using System.Collections.Generic;

// holds a list of options for eg, which hair to use

public class CustomizationPartContents : MonoBehaviour
{
    public List<string> optionsList;
    public string currentSelection;
    public string defaultSelection;

    public CustomizationPartContents()
    {
        optionsList = new List<string>();
        currentSelection = string.Empty;
        defaultSelection = string.Empty;
    }

    public string GetNextOptionName()
    {
        // take the index of the the current option, increment (mod), and return its name
        int currentIndex = 0;
        if (currentSelection != string.Empty && optionsList.Count > 0)
        {
            int index = optionsList.FindIndex(delegate(string s) { return s == currentSelection; });
            // A selection not in the list gives -1, which lands on option 0; with three options
            // and the last selected, (2 + 1) % 3 = 0 wraps to the first.
            currentIndex = (index +1) % optionsList.Count;
        }

        if (currentIndex < optionsList.Count)
        {
           return optionsList[currentIndex];
        }
        return string.Empty;
    }

    public string GetDefaultOption()
    {
        if (optionsList.Count == 0)
        {
            return string.Empty;
        }

        int index = 0;

        if (defaultSelection.Length > 0 )
        {   
            index = optionsList.FindIndex(delegate(string s) { return s == defaultSelection; });
        }

        // FindIndex returns -1 for an unknown default name, so this falls back to the first
        // option.
        if (index < 0 || index >= optionsList.Count)
        {
            index = 0;
        }
        return optionsList[index];
    }
}
