// Stand-in for the community XML parser's node: a Hashtable of child lists, read by paths such as
// "Name>0>_text" (child name, index in its list, and "_text" for the element's text).
using System.Collections;

public class XMLNode : Hashtable
{
    public string GetValue(string path)
    {
        object node = this;
        foreach (string part in path.Split('>'))
        {
            int index;
            if (node is Hashtable table) node = table[part];
            else if (node is IList list && int.TryParse(part, out index) && index < list.Count) node = list[index];
            else return null;
        }
        return node as string;
    }
}
