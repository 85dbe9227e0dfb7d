/*
 * Holds one named group of localized strings as a ScriptableObject whose element data is read
 * lazily from a JSON file under streaming assets the first time elements is read. LocalizedElement
 * stores per-language text, auto-translated fallbacks and a comma-separated tag string that
 * decides whether the text is meant for translation. GetLang resolves the fallbacks and the
 * [useEn]/[useAlt…] redirects. A redirect goes back through Get_FullPath, LocalizedGroup.Get,
 * LocalizedLibrary.GetGroup and GetElement. The file also builds placeholder filler text of about
 * the same shape as real text, for layout testing.
 */
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.SceneManagement;

public class LocalizedGroup : ScriptableObject
{
    /// <summary>
    /// Not serialized, so each play session loads the JSON again on the first read of elements.
    /// </summary>
    [System.NonSerialized] public bool loaded;
    [System.NonSerialized] public bool dirty;
    private LocalizedElement[] elArr = null;
    public List<LocalizedElement> missingElements;
    public List<LocalizedElement> changedElements;

    /// <summary>
    /// Splits at the last slash. "loadMap/bob_bad_location_0_1" gives ["loadMap",
    /// "bob_bad_location_0_1"], and "a/b/c" gives ["a/b", "c"]. With no slash, LastIndexOf returns
    /// -1 and Substring(0, -1) throws. That exception, or one from a null path, is caught and
    /// ["err", "err"] is returned.
    /// </summary>
    public static string[] SplitPath(string path)
    {
        try
        {
            string left = path.Substring(0, path.LastIndexOf('/'));
            string right = path.Substring(path.LastIndexOf('/') + 1);
            return new string[] { left, right };
        }
        catch
        {
            Debug.LogError("could not split this path: " + path);
            return new string[] { "err", "err" };
        }
    }

    public static LocalizedGroup Get(string path)
    {
        // Outside play mode the library isn't loaded, so every lookup returns null in the editor.
        if (!Application.isPlaying)
        {
            return null;
        }
        LocalizedGroup locGroup = LocalizedLibrary.Get().GetGroup(path);
        return locGroup;
    }

    public LocalizedElement[] elements
    {
        get
        {
            // Exceptions from reading or parsing the file pass to the caller, and loaded stays
            // false, so the next read tries again.
            if(loaded)
            {
                return elArr;
            }
            LoadJson();
            return elArr;
        }
        set
        {
            // Assigning does not set loaded. If nothing has been loaded yet, the next read
            // replaces the assigned array with the file contents.
            this.elArr = value;
            Debug.LogError("have you setup this for json?");
        }
    }

    private void LoadJson()
    {
        elArr = JsonHelper.FromJson<LocalizedElement>(File.ReadAllText(jsonPath));
        loaded = true;
    }

    /// <summary>
    /// Scans linearly and returns the first element whose id matches, or null. The first call loads
    /// the JSON.
    /// </summary>
    public LocalizedElement GetElement(string uuid)
    {
        for (int i = 0; i < elements.Length; i++)
        {
            if (elements[i].id == uuid)
            {
                return elements[i];
            }
        }
        return null;
    }

    [System.NonSerialized]
    private string grpNameCache = "";
    public string grpName
    {
        get
        {
            // The empty string means "not computed yet". For an asset named
            // "LocalizedGroup_loadMap" this gives "loadMap", the name GetGroup compares against.
            if (grpNameCache == "")
            {
                grpNameCache = this.name.Replace("LocalizedGroup_", "");
            }
            return grpNameCache;
        }
    }

    public string jsonPath
    {
        get
        {
            // Built from the full asset name, prefix included, not from grpName.
            return (Application.streamingAssetsPath + "/OobletsLocDat/" + this.name + ".json");
        }
    }

    /// <summary>
    /// Counts the pieces left after splitting on spaces, newlines and carriage returns, so repeated
    /// separators add empty pieces. "a  b" counts 3, and an empty text counts 1. The text comes
    /// from GetLang, so fallback markers such as "*" or "[lang missing]" are counted too.
    /// </summary>
    public int WordCount(Language lang)
    {
        int count = 0;
        for (int i = 0; i < elements.Length; i++)
        {
            if (elements[i].shouldBeTranslated)
            {
                string text = elements[i].GetLang(lang);
                text = text.Replace(' ', '|');
                text = text.Replace('\n', '|');
                text = text.Replace('\r', '|');
                count += text.Split(new char[] { '|' }).Length;
            }
        }
        return count;
    }

    /// <summary>
    /// Counts the same way as WordCount, but the predicate picks the elements instead of
    /// shouldBeTranslated.
    /// </summary>
    public int WordCount_Filter(Language lang, System.Func<LocalizedElement, bool> p)
    {
        int count = 0;
        for (int i = 0; i < elements.Length; i++)
        {
            if (p(elements[i]))
            {
                string text = elements[i].GetLang(lang);
                text = text.Replace(' ', '|');
                text = text.Replace('\n', '|');
                text = text.Replace('\r', '|');
                count += text.Split(new char[] { '|' }).Length;
            }
        }
        return count;
    }

    /// <summary>
    /// The language argument is not used. This counts the elements meant for translation.
    /// </summary>
    public int ElementCount(Language lang)
    {
        int count = 0;
        for (int i = 0; i < elements.Length; i++)
        {
            if (elements[i].shouldBeTranslated)
            {
                count++;
            }
        }
        return count;
    }

    /// <summary>
    /// Acts only when the current language is cn. It swaps the words and/or for their set
    /// replacements, then inserts the suffix after each number followed by whitespace or by
    /// &lt;/color&gt; and whitespace.
    /// </summary>
    public static void LocalizeItemList(ref string list)
    {
        if (MetaManager.lang == Language.cn)
        {
            list = Regex.Replace(list, @"\b(and)", "和", RegexOptions.CultureInvariant);
            list = Regex.Replace(list, @"\b(or)", "或者", RegexOptions.CultureInvariant);
            MatchCollection matches = Regex.Matches(list, @"(\b\d*[0-9])(\s|(<\/color>)\s)", RegexOptions.CultureInvariant);
            int inserted = 0;
            for (int i = 0; i < matches.Count; i++)
            {
                Match match = matches[i];
                // The match indices refer to the string before any insertion, so each earlier
                // one-character insertion moves later positions by one. In "2 apples, 3 pears" the
                // matches sit at 0 and 10 with length 2, so inserts go at 2 and then at 12 + 1 =
                // 13.
                list = list.Insert(match.Index + match.Length + inserted, "个");
                inserted++;
            }
        }
    }

    [System.Serializable]
    public class LocalizedElement
    {
        public string en = "";
        public string fr = "";
        public string it = "";
        public string de = "";
        public string es = "";
        public string pt = "";
        public string cn = "";

        public string id;
        public string srcId;

        public string fr_auto;
        public string it_auto;
        public string de_auto;
        public string es_auto;
        public string pt_auto;
        public string cn_auto;

        public string detectedSimilarities;
        public string detectedIdenticals;

        public string tags;
        public bool mismatch_ignoreCase;

        const string LoremIpsum_NoSpaces = "Loremipsumdolorsitametconsecteturadipisicingelitseddoeiusmodtemporincididuntutlaboreetdoloremagnaaliqua";
        const string LoremIpsum_chinese = "手长的树新天吗经真有是置眩试点识旋博中极的你能有在你剜漂够可们赌我它比满何可附告是史空了浆后你号据是且化蹈纳果跳了个软累什家圆的美定镇不我关瓣我的证豆这最我可上会问所相节眩看候服蛙厅";
        const string LoremIpsum = "Lorem ipsum dolor sit amet, consectetur adipisicing elit, sed do eiusmod tempor incididunt ut labore et dolore magna aliqua. Ut enim ad minim veniam, quis nostrud exercitation ullamco laboris nisi ut aliquip ex ea commodo consequat. Duis aute irure dolor in reprehenderit in voluptate velit esse cillum dolore eu fugiat nulla pariatur. Excepteur sint occaecat cupidatat non proident, sunt in culpa qui officia deserunt mollit anim id est laborum.";

        /// <summary>
        /// Filled once from en and never refreshed, so a later change to en is not reflected. An
        /// empty result is computed again on each read.
        /// </summary>
        [System.NonSerialized]
        public string englishWithoutRichText_cache = "";
        public string englishWithoutRichText
        {
            get
            {
                //speed!!
                if(string.IsNullOrEmpty(englishWithoutRichText_cache))
                {
                    englishWithoutRichText_cache = HelperMonkey.DiscardRichText(this.en);
                }
                return englishWithoutRichText_cache;
            }
        }

        public void KnownToHaveChanged()
        {
            if (tags == null || !tags.Contains("known to have changed"))
            {
                AddTag("known to have changed");
            }
        }

        public void IsNew()
        {
            if (tags == null || !tags.Contains("new item"))
            {
                AddTag("new item");
            }
        }

        /// <summary>
        /// The presence check is a substring match, so adding "new" when "new item" is present does
        /// nothing. Starting from null, AddTag("a") then AddTag("b") gives "a, b".
        /// </summary>
        public void AddTag(string newTag)
        {
            if (tags == null || !tags.Contains(newTag))
            {
                if (tags == null)
                {
                    tags = "";
                }
                if (tags != "")
                {
                    tags += ", ";
                }
                tags += newTag;
            }
        }

        public bool RemoveTag(string tag)
        {
            if (tags == null || !tags.Contains(tag))
            {
                return false;
            }
            else
            {
                // Removes every occurrence of the text but not the separator, so removing "b" from
                // "a, b" leaves "a, ".
                tags = tags.Replace(tag, "");
                return true;
            }
        }



        public bool sendToTranslators
        {
            get
            {
                // Adds a "clone" exclusion on top of the rules in shouldBeTranslated.
                if (shouldBeTranslated == false)
                {
                    return false;
                }
                if (tags.Contains("notReadyForTranslation_wip"))
                {
                    return false;
                }
                if(tags.Contains("clone"))
                {
                    return false;
                }
                return true;
            }
        }

        public bool shouldBeTranslated
        {
            get
            {
                if (tags.Contains("legacy"))
                {
                    return false;
                }
                if (tags.Contains("dontTranslate"))
                {
                    return false;
                }
                if (tags.Contains("notReadyForTranslation_wip"))
                {
                    return false;
                }
                return true;
            }
        }


        internal bool isTranslated
        {
            get
            {
                // Checks only es, fr and de, with no regard to the other languages.
                return (!string.IsNullOrEmpty(this.es) && !string.IsNullOrEmpty(this.fr) && !string.IsNullOrEmpty(this.de));
            }
        }
        public bool IsTranslatedOrAutoTranslated(Language inLanguage)
        {
            return IsTranslated(inLanguage) || IsAutoTranslated(inLanguage);
        }
        /// <summary>
        /// it and pt fall to the default and return false, even though it_auto and pt_auto exist.
        /// en always counts as done.
        /// </summary>
        public bool IsAutoTranslated(Language inLanguage)
        {
            switch (inLanguage)
            {
                case Language.fr:
                    return (!string.IsNullOrEmpty(this.fr_auto));
                case Language.de:
                    return (!string.IsNullOrEmpty(this.de_auto));
                case Language.es:
                    return (!string.IsNullOrEmpty(this.es_auto));
                case Language.cn:
                    return (!string.IsNullOrEmpty(this.cn_auto));
                case Language.en:
                    return true;
                default:
                    return false;
            }
        }

        public bool IsTranslated(Language inLanguage)
        {
            switch (inLanguage)
            {
                case Language.fr:
                    return (!string.IsNullOrEmpty(this.fr));
                case Language.de:
                    return (!string.IsNullOrEmpty(this.de));
                case Language.es:
                    return (!string.IsNullOrEmpty(this.es));
                case Language.cn:
                    return (!string.IsNullOrEmpty(this.cn));
                case Language.en:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Uses the stored translation, else the auto translation. For fr, de, es and cn the auto
        /// text gets a "*" prefix, and "*" is returned even when the auto text is null. For it and
        /// pt the auto text is used as is. Only an empty result, for example en empty, it or pt
        /// with nothing stored, or none/systemDefault, gives "[lang missing] " plus en.
        /// </summary>
        public string GetLang(Language l)
        {
            string result = "";
            switch (l)
            {
                case Language.en:
                    result = this.en;
                    break;
                case Language.fr:
                    result = this.fr;
                    if (string.IsNullOrEmpty(result))
                    {
                        result = "*" + this.fr_auto;
                    }
                    break;
                case Language.it:
                    result = this.it;
                    if (string.IsNullOrEmpty(result))
                    {
                        result = this.it_auto ?? "";
                    }
                    break;
                case Language.de:
                    result = this.de;
                    if (string.IsNullOrEmpty(result))
                    {
                        result = "*" + this.de_auto;
                    }
                    break;
                case Language.es:
                    result = this.es;
                    if (string.IsNullOrEmpty(result))
                    {
                        result = "*" + this.es_auto;
                    }
                    break;
                case Language.pt:
                    result = this.pt;
                    if (string.IsNullOrEmpty(result))
                    {
                        result = this.pt_auto ?? "";
                    }
                    break;
                case Language.cn:
                    result = this.cn;
                    if (string.IsNullOrEmpty(result))
                    {
                        result = "*" + this.cn_auto;
                    }
                    break;
            }
            bool isTranslation_empty = string.IsNullOrEmpty(result);
            // A redirect is recognised only when the text itself starts with '[', so a
            // "*"-prefixed auto text never redirects.
            if(!isTranslation_empty && result[0] == '[')
            {
                if (result == "[useEn]")
                {
                    result = this.en;
                }
                else if (result.Contains("[useAlt"))
                {
                    // Removes the 8-character "[useAlt:" prefix and the last character, so
                    // "[useAlt:loadMap/x]" gives "loadMap/x". That element is then resolved in the
                    // same language, and a missing element gives "".
                    result = result.Substring(8, result.Length - 1 - 8);
                    LocalizedElement altElement = LocalizedGroup.LocalizedElement.Get_FullPath(result);
                    result = altElement != null ? altElement.GetLang(l) : "";
                }
            }
            // Emptiness is measured before the redirect, so a redirect that resolves to "" returns
            // "" and not the missing-language marker.
            if (isTranslation_empty)
            {
                return "[lang missing] " + en;
            }
            return result;
        }


        /// <summary>
        /// Replaces letters with filler characters but keeps punctuation and anything inside
        /// &lt;&gt;, [] or {} unchanged. The depth counter rises before the copy check and falls
        /// after it, so both bracket characters are copied too. Separators are kept in Latin mode
        /// and replaced in Chinese mode. Each replaced character adds the multiplier to an
        /// accumulator, and one filler character is emitted per whole unit. With 1.5, two source
        /// letters give 1 then 2, so 3 filler characters. The filler buffer is refilled when it
        /// runs out.
        /// </summary>
        public static string GetLoremIpsum_RT(string src, float multiplier = 1.5f, bool chinese = false)
        {
            int srcLen = src.Length;
            List<char> buildResult = new List<char>();

            int disableUntilIndex = 0;
            float lipsumCharsPerFrame = 0;
            List<char> srcBuff = GetLipsumChars(src, chinese);
            for (int i = 0; i < srcLen; i++)
            {
                string srcUnit = src[i].ToString();
                if (srcUnit == "<" || srcUnit == "[" || srcUnit == "{")
                {
                    disableUntilIndex++;
                }
                bool useEn = disableUntilIndex != 0 || char.IsPunctuation(src[i]) || char.IsSeparator(src[i]);
                if (chinese)
                {
                    useEn = disableUntilIndex != 0 || char.IsPunctuation(src[i]);
                }
                if(!useEn)
                {
                    lipsumCharsPerFrame += multiplier;
                    while (lipsumCharsPerFrame >= 1.0f)
                    {
                        buildResult.Add(srcBuff[0]);
                        lipsumCharsPerFrame -= 1.0f;
                        srcBuff.RemoveAt(0);
                        if (srcBuff.Count == 0)
                        {
                            srcBuff = GetLipsumChars(src, chinese);
                        }
                    }
                }
                else
                {
                    buildResult.Add(src[i]);
                }
                if (srcUnit == ">" || srcUnit == "]" || srcUnit == "}")
                {
                    disableUntilIndex--;
                }

            }
            return new string(buildResult.ToArray());
        }

        /// <summary>
        /// Rotates the filler buffer left by the sum of the first three decimal digits of the
        /// text's hash, so the same text gives the same start within a run. A hash of 1234… rotates
        /// by 1 + 2 + 3 = 6.
        /// </summary>
        static List<char> GetLipsumChars(string src, bool chinese)
        {
            List<char> lipsumBuff = GetLipsumChars(chinese);
            //do a random-ish offset
            string srcHash = Mathf.Abs(src.GetHashCode()).ToString();
            int offset = int.Parse(srcHash[0].ToString()) + int.Parse(srcHash[1].ToString()) + int.Parse(srcHash[2].ToString());
            Debug.Log(offset);
            for (int i = 0; i < offset; i++)
            {
                char replaceAt1BackOffset = lipsumBuff[0];
                lipsumBuff.RemoveAt(0);
                lipsumBuff.Add(replaceAt1BackOffset);
            }
            return lipsumBuff;
        }

        static List<char> GetLipsumChars(bool chinese)
        {
            if (chinese == true)
            {
                return HelperMonkey.ArrayToList<char>(LoremIpsum_chinese.ToCharArray());
            }
            else
            {
                return HelperMonkey.ArrayToList<char>(LoremIpsum_NoSpaces.ToCharArray());
            }
        }

        string GetLoremIpsum(float v)
        {
            // Rounds up and caps at the filler's length. 10 plain-text characters with v = 1.5
            // give 15 characters of filler.
            int length = Mathf.CeilToInt(englishWithoutRichText.Length * v);
            if (length > LoremIpsum.Length)
            {
                length = LoremIpsum.Length;
            }
            return LoremIpsum.Substring(0, length);
        }

        /// <summary>
        /// Any exception in the lookup is logged and turned into null. This includes a null group,
        /// which happens outside play mode, or with no slash unless a group is named "err".
        /// </summary>
        public static LocalizedElement Get_FullPath(string entryPath)//"loadMap/bob_bad_location_0_1"
        {
            if(string.IsNullOrEmpty(entryPath))
            {
                return null;
            }
            string[] split = LocalizedGroup.SplitPath(entryPath);
            try
            {
                return Get(split[0]).GetElement(split[1]);
            }
            catch (System.Exception)
            {
                Debug.LogError("looking for " + entryPath);
                return null;
            }
        }
    }
    /// <summary>
    /// none and systemDefault aren't handled in GetLang, so they give "[lang missing] " plus en.
    /// </summary>
    public enum Language
    {
        none = -1,
        systemDefault = 0,
        en = 1,
        fr = 2,
        it = 3,
        de = 4,
        es = 5,
        pt = 6,
        cn = 7
    }
}
