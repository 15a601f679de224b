using System.Collections.Generic;
using UnityEngine;

/// This class handles the familynames file resource and transforms the content
/// to a string of list to query random names.
public class NamesFetcher
{
    private List<string> namesList;

    /// Parsing the listed names is an easy way to encapsulate this class
    public NamesFetcher(TextAsset fileWithNames) 
    {
        namesList = new List<string>();

        if (fileWithNames)
        {
            // Splits on newline and trims carriage returns, so both LF and CRLF files work; a
            // trailing newline adds an empty last entry.
            foreach (string line in fileWithNames.text.Split('\n'))
                namesList.Add(line.Trim('\r'));
        }
    }

    /// Easy encapsulation of the extended value list
    public List<string> getList() { return namesList; }
}
