/*
 * A puzzle phrase held as 20 letter slots, a matching array of prefilled flags and a list of
 * hints. It can be built from a string, from an XMLNode through CreateFromXml, or through
 * XmlSerializer via ReadXml. WriteXml stores the letters and flags as strings, with the flags
 * written as '0' or '1', and joins the hints with tabs. Enumerating it yields the letter array.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

[Serializable]
public class Phrase : IEnumerable, IXmlSerializable, IEnumerable<char>
{
	public char[] letters = new char[20];
	public bool[] prefilled = new bool[20];
	public List<string> hints = new List<string>();

	private const char c_hintDelimiter = '\t';

	public Phrase() { }

	public Phrase(string phrase)
	{
		// The text is uppercased, then cut or padded to 20 slots, e.g. "cat" gives C, A, T and 17
		// spaces; the prefilled flags stay false.
		phrase = phrase.ToUpper();

		for (int i = 0; i < 20; i++)
		{
			if (i < phrase.Length)
			{
				letters[i] = phrase[i];
			}
			else
			{
				letters[i] = ' ';
			}
		}
	}

	IEnumerator<char> IEnumerable< char >.GetEnumerator()
	{
		return ((IEnumerable<char>)letters).GetEnumerator();
	}

	public static Phrase CreateFromXml(XMLNode node)
	{
		string letters = node.GetValue("Letters>0>_text");
		string prefilled = node.GetValue("Prefilled>0>_text");
		string hints = node.GetValue("Hints>0>_text");

		// Missing letters or prefilled text yields null; missing hints just leave the list empty.
		if (letters == null || prefilled == null)
		{
			return null;
		}

		letters = letters.Trim();
		prefilled = prefilled.Trim();

		var phrase = new Phrase();

		for (int i = 0; i < phrase.letters.Length; ++i)
		{
			phrase.letters[i] = i < letters.Length ? letters[i] : ' ';
		}

		for (int i = 0; i < phrase.prefilled.Length; ++i)
		{
			var isPrefilled = false;
			if (i < prefilled.Length)
			{
				// Only '1' marks a slot prefilled; any other character, or a position past the
				// string's end, leaves it false.
				isPrefilled = prefilled[i] == '1';
			}

			phrase.prefilled[i] = isPrefilled;
		}

		if (!string.IsNullOrEmpty(hints))
		{
			// Empty entries are dropped, so consecutive tabs produce no blank hints.
			phrase.hints = hints.Split(new char[] { c_hintDelimiter }, StringSplitOptions.RemoveEmptyEntries).ToList();
		}

		return phrase;
	}

	public override string ToString()
	{
		// Removes the padding spaces from both ends.
		return new string(letters.ToArray()).Trim();
	}

	public IEnumerator GetEnumerator()
	{
		return letters.GetEnumerator();
	}

	#region IXmlSerializable
	public XmlSchema GetSchema()
	{
		return null;
	}

	public void ReadXml(XmlReader reader)
	{
		reader.Read();
		string tempLetters = reader.ReadElementString("Letters");
		// The array takes the stored string's length, so it is not held to 20 slots here.
		letters = tempLetters.ToCharArray();
		string tempPrefilleds = reader.ReadElementString("Prefilled");
		// Any character other than '0' reads as true, which is looser than the '1' check in
		// CreateFromXml.
		prefilled = tempPrefilleds.Select(b => b == '0' ? false : true).ToArray();
		string tempHints = reader.ReadElementString("Hints");
		hints = tempHints.Split(new char[] { c_hintDelimiter }, StringSplitOptions.RemoveEmptyEntries).ToList();
		reader.ReadEndElement();

		return;
	}

	public void WriteXml(XmlWriter writer)
	{
		string phrase = new string(letters);
		writer.WriteElementString("Letters", phrase);
		char[] charPrefilled = prefilled.Select(b => (b == false ? '0' : '1')).ToArray();
		writer.WriteElementString("Prefilled", new string(charPrefilled));
		// Hints are joined with tabs, the same delimiter ReadXml splits on.
		writer.WriteElementString( "Hints", string.Join(new string(c_hintDelimiter, 1), hints.ToArray()) );
	}
	#endregion
}
