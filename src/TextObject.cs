/*
 * Pairs display text with a localization address and resolves it for MetaManager.lang. Create
 * builds the instances for the error properties, Quick, QuickObj and CreateArray, which supply
 * generated or indexed addresses. ToString does the lookup that SetText, the format overloads and
 * the implicit string conversion all rely on. Nothing is cached, so each conversion repeats the
 * lookup for the current language.
 */
using static LocalizedGroup;
using System;
using TMPro;
using UnityEngine;
[Serializable]
public class TextObject
{
	//This is where we store the text as written in the editor
	public string text;
	//This is the identifier to cross-reference in the language data tables
	public string address;
	//Do not localize this object - like if it is only .text and .name
	public bool dontLocalize;
	public string tags;

	/// <summary>
	/// Each access builds a new instance, so no caller shares one.
	/// </summary>
	public static TextObject error { get {
			return Create("UI_General/generalError", "error");
		} }
	public static TextObject unacceptable { get {
			return Create("UI_General/unacceptableError", "unacceptable!");
		} }

	public static void LocalizeStrings() {
	}

	public static implicit operator string(TextObject m) {
		// A null reference converts to the literal "null" rather than throwing.
		if(m == null) {
			return "null";
		}

		return m.ToString();
	}

	public override string ToString() {
		string returnString;
		var resultLanguage = MetaManager.lang;
		// For English the stored text itself is the result, so no lookup happens.
		if(resultLanguage == LocalizedGroup.Language.en) {
			return text;
		}
		if(dontLocalize || string.IsNullOrEmpty(address)) {
			return text;
		}
		// Any exception from the lookup or from GetLang is logged with the address, and the stored
		// text is returned instead.
		try {
			returnString = LocalizedElement.Get_FullPath(address).GetLang(resultLanguage);
		} catch {
			Debug.LogError("couldn't find " + address);
			return text;
		}
		return returnString;
	}

	internal void SetText(Component[] components) {
		foreach(var component in components) {
			SetText(component);
		}
	}

	internal void SetText(GameObject obj) {
		var components = obj.GetComponents<Component>();
		SetText(components);
	}

	/// <summary>
	/// TMP_Text is tried first, then ContainedText; any other component type is left unchanged.
	/// </summary>
	internal void SetText(Component component) {
		var t = component as TMP_Text;
		if(t != null) {
			t.text = ToString();
			return;
		}
		var tt = component as ContainedText;
		if(tt != null) {
			tt.text = ToString();
			return;
		}
	}

	public string ToString(string[] arguments) {
		// The resolved string is the format pattern, so a translation must keep the same {0}-style
		// placeholders; e.g. "{0} left" with argument 3 gives "3 left".
		var str = ToString();
		return string.Format(str, arguments);
	}

	public string ToString(string argument1) {
		return ToString(new string[] { argument1 });
	}

	public string ToString(int argument1) {
		return ToString(new string[] { argument1.ToString() });
	}

	internal bool IsTranslated(LocalizedGroup.Language lang) {
		if(!ExistsInLocDatabase()) {
			return false;
		}
		var element = LocalizedElement.Get_FullPath(address);
		return element.IsTranslated(lang);
	}

	/// <summary>
	/// A dontLocalize object counts as absent, and so does a lookup that throws or yields null.
	/// </summary>
	internal bool ExistsInLocDatabase() {
		if(dontLocalize) {
			return false;
		}
		try {
			var element = LocalizedElement.Get_FullPath(address);
			return element != null;
		} catch {
			return false;
		}
	}

	//This is what new localization folks should use
	public static string Quick(string text, string addressLocation = "UI_Misc", int maxLengthOfAddress = 20) {
		// With localization off the raw text comes back directly and no TextObject is built.
		if(!LocalizedLibrary.localizationTurnedOn) {
			return text;
		}

		// Quick uses the legacy address form, not the camel-case one that QuickObj generates.
		return QuickObj_Legacy(text, addressLocation, maxLengthOfAddress).ToString();
	}

	public static TextObject QuickObj(string text, string addressLocation = "UI_Misc", int maxLengthOfAddress = 20, string fieldSuffix = "", string tags = "") {
		// The suffix is prepended after truncation, so it does not count against
		// maxLengthOfAddress: a 25-character token with max 20 and suffix "btn" gives a
		// 23-character token.
		string addressToken = fieldSuffix + GeneratedAddress_CamelCase(text, maxLengthOfAddress);
		addressLocation += "/" + addressToken;
		return Create(addressLocation, text, tags);
	}
	public static TextObject QuickObj_Legacy(string text, string addressLocation = "UI_Misc", int maxLengthOfAddress = 20) {
		string addressToken = GeneratedAddress(text, maxLengthOfAddress);
		addressLocation += "/" + addressToken;
		return Create(addressLocation, text);
	}

	public static string GeneratedAddress(string srcText, int maxLengthOfAddress = -1) {
		string addressToken = HelperMonkey.StripPunctuation(srcText);
		// A limit of -1 turns truncation off; a token longer than any other limit keeps only its
		// first maxLengthOfAddress characters.
		if(maxLengthOfAddress != -1 && addressToken.Length > maxLengthOfAddress) {
			addressToken = addressToken.Substring(0, maxLengthOfAddress);
		}
		return addressToken;
	}

	public static string GeneratedAddress_CamelCase(string srcText, int maxLengthOfAddress = -1) {
		string addressToken = HelperMonkey.CamelCaseString(srcText, false);
		if(maxLengthOfAddress != -1 && addressToken.Length > maxLengthOfAddress) {
			addressToken = addressToken.Substring(0, maxLengthOfAddress);
		}
		return addressToken;
	}

	public static TextObject Create(string address, string text, string tags = "") {
		var t = new TextObject();
		t.text = text;
		t.tags = tags;
		// Null or empty text marks the object unlocalized and leaves address null, so ToString
		// returns the text as given.
		if(string.IsNullOrEmpty(text)) {
			t.dontLocalize = true;
		} else {
			t.address = address;
		}
		return t;
	}

	public static TextObjectArray CreateArray(string address, string[] texts, string[] names = null) {
		var t = new TextObjectArray();
		t.array = new TextObject[texts.Length];
		for(int i = 0; i < texts.Length; i++) {
			// Without names the index is appended directly ("base" + 2 gives "base2"); with names
			// an underscore and names[i] are appended, so names needs at least texts.Length
			// entries.
			if(names == null) {
				t.array[i] = Create(address + i, texts[i]);
			} else {
				t.array[i] = Create(address + "_" + names[i], texts[i]);
			}
		}
		return t;
	}
}
public class TextObjectArray
{
	public TextObject[] array;

	public string[] ToStrings() {
		string[] strings = new string[array.Length];
		for(int i = 0; i < strings.Length; i++) {
			strings[i] = array[i].ToString();
		}
		return strings;
	}
}
