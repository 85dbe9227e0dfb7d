/*
 * A grab bag of static game utilities, plus one scene object that runs coroutines for static
 * callers. Most static methods are stateless array, list, string, math, transform and screen-space
 * routines. Work that needs timing, such as delays, pops, bounces, item-get animations and icon
 * shooting, runs on the instance returned by I(), which is found in the scene or created on
 * demand. UI placement goes from screen points through canvas-scaler conversions into StayOnScreen
 * and back to world space. State kept between calls is the singleton, a shared string builder, two
 * scratch vectors for StayOnScreen, a lazily built bouncer Animation and a logged list.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using Prime31.ZestKit;
using UnityEngine.AI;
using TMPro;
using UnityEngine.UI;
using System.Globalization;

/// <summary>
/// Derives from MonoBehaviour so it can host coroutines; static members reach a live instance
/// through I() when they need one.
/// </summary>
public class HelperMonkey : MonoBehaviour
{
    /// <summary>
    /// Measures elapsed unscaled time from construction, so setting Time.timeScale to zero does not
    /// freeze it.
    /// </summary>
    public class Timeout {
        float began;
        public Timeout() {
            began = Time.unscaledTime;
        }
        /// <summary>
        /// True once strictly more than `time` seconds have passed; built at 10.0 and asked at 12.5
        /// with 2, it returns true.
        /// </summary>
        public bool TimedOut(float time) {
            return Time.unscaledTime - began > time;
        }
    }
    /// <summary>
    /// Predicate used by GetFromArray and FilterFromArray, which call it only for non-null
    /// elements.
    /// </summary>
    public delegate bool ArrayFilter<T>(T obj);
    /// <summary>
    /// Three-state flag whose sign carries the answer: True is positive, False negative and Unknown
    /// zero, so a default-initialised value reads as Unknown.
    /// </summary>
    public enum GreyBool {
        Unknown = 0,
        False = -1,
        True = 1
    }
    // Helper Monkey! Does lots of helpful stuff.
    public static HelperMonkey instance = null;
    /// <summary>
    /// Returns the cached instance, else the first one found in the scene, else a new GameObject
    /// named HelperMonkey carrying a fresh component. The `!instance` test uses Unity's object
    /// truthiness, so a destroyed instance is replaced as well.
    /// </summary>
    public static HelperMonkey I() {
        if(!instance) {
            instance = GameObject.FindObjectOfType<HelperMonkey>();
        }
        if(!instance) {
            instance = new GameObject().AddComponent<HelperMonkey>();
            instance.gameObject.name = "HelperMonkey";
        }
        return instance;
    }
    /// <summary>
    /// Builds a slash-separated path by recursing up through the parents, so Leaf under Child under
    /// Root gives "Root/Child/Leaf".
    /// </summary>
    public static string FullPathToGameObject(GameObject go) {
        if(go.transform.parent != null) 
        return FullPathToGameObject(go.transform.parent.gameObject) + "/" + go.name;
        else return go.name;
    }
    /// <summary>
    /// Reads and writes the system copy buffer through GUIUtility.
    /// </summary>
    public static string Clipboard {
        get {
            return GUIUtility.systemCopyBuffer;
        }
        set {
            GUIUtility.systemCopyBuffer = value;
        }
    }
    /// <summary>
    /// Case-insensitive substring search. Every direct child is checked before any subtree is
    /// entered, so "door" returns a direct child "FrontDoor" ahead of a deeper "Door". Returns null
    /// when nothing matches.
    /// </summary>
    public static Transform FindInChildren(Transform parent, string name) {
        name = name.ToLower();
        for(int i = 0; i < parent.childCount; i++) {
            if(parent.GetChild(i).name.ToLower().Contains(name)) {
                return parent.GetChild(i);
            }
        }
        // Reached only when no direct child matched; each child's subtree is then searched
        // depth-first in child order, and the recursive call is repeated to return the hit it
        // found.
        for(int i = 0; i < parent.childCount; i++) {
            Transform child = parent.GetChild(i);
            if(FindInChildren(child, name) != null) {
                return FindInChildren(child, name);
            }
        }
        return null;
    }
    /// <summary>
    /// Runs p after v seconds of real time, unaffected by Time.timeScale. The coroutine belongs to
    /// this component, so deactivating or destroying its GameObject stops it.
    /// </summary>
    public void DoThisInXSeconds(float v, Action p)
    {
        StartCoroutine(DoThisInXSecounds_Routine(v, p));
    }
    IEnumerator DoThisInXSecounds_Routine(float v, Action p)
    {
        yield return new WaitForSecondsRealtime(v);
        p?.Invoke();
    }
    /// <summary>
    /// Defers the action to the next frame; a null action is ignored.
    /// </summary>
    public void WaitOneFrameAndThen(Action action)
    {
        StartCoroutine(WaitOneFrameAndThen_R(action));
    }
    IEnumerator WaitOneFrameAndThen_R(Action action)
    {
        yield return null;
        action?.Invoke();
    }
    /// <summary>
    /// Edit distance between s and t, found with the full dynamic-programming table. d[k,l] holds
    /// the fewest one-cost inserts, deletes or substitutions needed to turn the first k chars of s
    /// into the first l chars of t. "kitten" and "sitting" give 3. With removeNewlines set, \n and
    /// \r are stripped from both strings first.
    /// </summary>
    public static int LevensteinDistance(string s, string t, bool removeNewlines = false)
    {
        if(removeNewlines) {
            s = s.Replace("\n","");
            s = s.Replace("\r","");
            t = t.Replace("\n","");
            t = t.Replace("\r","");
            
        }
        Debug.Log(s);
        Debug.Log(t);

        int n = s.Length;
        int m = t.Length;
        int[,] d = new int[n+1, m+1];

        // An empty side costs the full length of the other, so "" against "abc" gives 3 without
        // building the table.
        if(n==0){return m;}
        if(m==0){return n;}
        // First column and first row: turning k chars into nothing takes k deletions, and turning
        // nothing into l chars takes l inserts.
        int i = 0;
        while(i <= n)
        {
            d[i, 0] = i++;
        }
        int j = 0;
        while(j <= m)
        {
            d[0, j] = j++;
        }

        for(int k = 1; k <= n; k++)
        {
            for(int l = 1; l <= m; l++)
            {
                // Cost is zero when the chars match. The min picks a delete (cell above), an
                // insert (cell to the left) or a match or substitution (diagonal cell).
                int cost =(t[l-1] == s[k-1]) ? 0 : 1;
                d[k,l] = Math.Min( Math.Min(d[k-1,l]+1, d[k,l-1]+1), d[k-1, l-1] + cost);
            }
        }

        return d[n, m];
    }

    //filterDelegate gets checked for everything in the array, one by one
    public static T GetFromArray<T>(T[] arr, ArrayFilter<T> filterDelegate, Action ifNone = null)
    {
        // Returns the first non-null element the filter accepts. If none is accepted, ifNone runs
        // and default(T) is returned, which is null for reference types.
        for(int i = 0; i < arr.Length; i++)
        {
            if(arr[i] != null && filterDelegate(arr[i]))
            {
                return arr[i];
            }
        }
        if(ifNone != null)
            ifNone();
        return default(T);
    }
    /// <summary>
    /// Makes two passes over arr. The first counts accepted non-null elements so the result is
    /// sized exactly; the second copies them in their original order. filterDelegate therefore runs
    /// twice per non-null element and must give the same answer both times.
    /// </summary>
    public static T[] FilterFromArray<T>(T[] arr, ArrayFilter<T> filterDelegate)
    {
        int filterAmt = 0;
        for(int i =0; i < arr.Length; i++)
        {
            if(arr[i] != null && filterDelegate(arr[i]))
            {
                filterAmt++;
            }
        }
        T[] returner = new T[filterAmt];
        filterAmt = 0;
        for(int i =0; i < arr.Length; i++)
        {
            if(arr[i] != null && filterDelegate(arr[i]))
            {
                returner[filterAmt] = arr[i];
                filterAmt++;
            }
        }
        return returner;
    }

    /// <summary>
    /// Reparents through the parent setter, which keeps the world pose, then resets local position
    /// and rotation so the object snaps onto hk's origin. Scale is reset to one only when andScale
    /// is set.
    /// </summary>
    internal static void ZeroParent(Transform transform, Transform hk, bool andScale = false)
    {
        transform.parent = hk;
        transform.localPosition = Vector3.zero;
        transform.localRotation = Quaternion.identity;
        if(andScale) transform.localScale = Vector3.one;
    }
    //removes carriage returns, or a single leading or trailing whitespace char
    public static string FormatAndTrimString(string src, Action actionIfChanged)
    {
        // Makes at most one kind of change per call and calls actionIfChanged only when it does.
        // If any \r is present, every \r is removed and the method returns at once. Otherwise one
        // leading space or tab is cut, or else one trailing newline, carriage return or space. "
        // ab " becomes "ab ", and a second call would give "ab". The empty-string check keeps
        // src[0] in range.
        if(src == "") return src;
        if(src.Contains("\r")) {
            if(actionIfChanged != null) actionIfChanged();
            return src.Replace("\r", "");
            
        }
        char first = src[0];
        char last = src[src.Length-1];
        if(first == ' ' || first == '\t'){
            if(actionIfChanged != null) actionIfChanged();
            return src.Substring(1);
        }
        if(last == '\n' || last =='\r' || last == ' ') {
            if(actionIfChanged != null) actionIfChanged();
            return src.Substring(0, src.Length-1);
        }
        return src;
    }
    /// <summary>
    /// Unions the world bounds of every MeshRenderer under obj, seeding from the first one. With no
    /// renderers the result is a 0.1-sized cube at the world origin, not at obj.
    /// </summary>
    internal static Bounds CalculateMergedBounds(GameObject obj)
    {
        Bounds b = new Bounds(Vector3.zero, Vector3.one * 0.1f);
        MeshRenderer[] rn = obj.GetComponentsInChildren<MeshRenderer>();
        for(int i =0; i < rn.Length;i++)
        {
            if(i == 0) {
                b = rn[i].bounds;
            }
            else {
                b.Encapsulate(rn[i].bounds);
            }
        }
        return b;
    }
    /// <summary>
    /// Returns the value after src in Enum.GetValues order, wrapping from the last value to the
    /// first. Throws ArgumentException when T is not an enum, because the struct constraint alone
    /// allows any value type.
    /// </summary>
    public static T NextEnum<T>(T src) where T : struct
    {
        if (!typeof(T).IsEnum) 
            throw new ArgumentException(String.Format("Argument {0} is not an Enum", typeof(T).FullName));

        T[] Arr = (T[])Enum.GetValues(src.GetType());
        int j = Array.IndexOf<T>(Arr, src) + 1;
        return (Arr.Length==j) ? Arr[0] : Arr[j];            
    }

    /// <summary>
    /// Loops because List.Remove drops only the first match, so every occurrence goes.
    /// </summary>
    public static void RemoveAllOfString(List<string> list, string str) 
    {
        while(list.Contains(str)) {
            list.Remove(str);
        } 
    }
    /// <summary>
    /// Given number `value` that is between `from1` and `to1`,
    /// remap it into the equivalent between `from2` and to2`.
    /// https://forum.unity.com/threads/re-map-a-number-from-one-range-to-another.119437/
    /// </summary>
    public static float Remap(float value, float from1, float to1, float from2, float to2)
    {
        // A linear map followed by a clamp: 5 in 0..10 mapped to 0..100 gives 50, and 15 would
        // give 150, which is clamped to 100.
        return Mathf.Clamp((value - from1) / (to1 - from1) * (to2 - from2) + from2, from2, to2);
    }
    public static float RemapUnclamped(float value, float from1, float to1, float from2, float to2)
    {
        // The same formula without the clamp, so 15 in 0..10 mapped to 0..100 returns 150.
        return (value - from1) / (to1 - from1) * (to2 - from2) + from2;
    }
    public static int RemapInt(float value, float from1, float to1, float from2, float to2)
    {
        // Rounds the clamped remap with Mathf.RoundToInt, which sends halves to the even
        // neighbour, so 2.5 gives 2.
        return Mathf.RoundToInt(Remap(value, from1, to1, from2, to2));
    }
    public static bool PercentBasedChance(float percentChance, float outOf = 100f)
    {
        // Draws a float in 0..outOf and succeeds when it is at most percentChance. 25 out of 100
        // succeeds about a quarter of the time, and a chance at or above outOf always succeeds.
        if(UnityEngine.Random.Range(0f, outOf) <= percentChance) {
            return true;
        }
        else {
            return false;
        }
    }
    public static int CycleNumber(int i, int length)
    {
        // C# % keeps the sign of i, so negatives are shifted up: -1 with length 5 gives -1, plus
        // 5, which is 4. An input of 7 gives 2.
        int returner = i % length;
        if(returner  < 0) {
            returner += length;
        }
        return returner;
    }

    /// <summary>
    /// Drops the chars that char.IsPunctuation flags and keeps spaces and symbols, so "hi, you!"
    /// becomes "hi you". Each kept char makes a new string by concatenation.
    /// </summary>
    internal static string StripPunctuation(string text)
    {
        string stringBldr = "";
        for(int i = 0; i < text.Length; i++)
        {
            char c = text[i];
            if(!char.IsPunctuation(c)) {
                stringBldr += c;
            }
        }
        return stringBldr;
    }
    public static void GoodsExchange(CollectableItem itm, PurchaseHook.Currency currency, Vector3 worldPosition, bool reverse = false)
    {
        // Static entry point that runs the exchange animation on the singleton.
        I().StartCoroutine(I().GoodsExchangeRoutine(itm, currency, worldPosition, reverse));
    }
    /// <summary>
    /// Sends three currency icons 0.1 s apart in scaled time, from one unit above the player to
    /// worldPosition. After a further 0.1 s of real time, it sends the item's icon back from
    /// worldPosition to the player. Setting reverse swaps both directions.
    /// </summary>
    IEnumerator GoodsExchangeRoutine(CollectableItem itm, PurchaseHook.Currency currency, Vector3 worldPosition, bool reverse = false)
    {
        for(int i = 0; i < 3; i++)
        {
            InventoryIconShooter shooter = ShootInventoryItem();

            if(!reverse)
                shooter.SetPositions(Player.instance.transform.position + Vector3.up, true, worldPosition, true);
            else
                shooter.SetPositions(worldPosition, true, Player.instance.transform.position + Vector3.up, true);
            
            Sprite s = null;
            // Each named token currency uses its own library sprite, and candies and baubles
            // resolve through CurrencyToToken. Gummies, and any currency not listed, fall to the
            // default branch and use the item named "GummiesItem".
            switch(currency)
            {
                case PurchaseHook.Currency.frunbunsToken: s = ItemLibrary.Get().frunbunsToken.Sprite; break;
                case PurchaseHook.Currency.mimpinsToken: s = ItemLibrary.Get().mimpinsToken.Sprite; break;
                case PurchaseHook.Currency.peaksnubsToken: s = ItemLibrary.Get().peaksnubsToken.Sprite; break;
                case PurchaseHook.Currency.mossproutsToken: s = ItemLibrary.Get().mossproutsToken.Sprite; break;
                case PurchaseHook.Currency.gember: s = ItemLibrary.Get().gember.Sprite; break;
                case PurchaseHook.Currency.candies: case PurchaseHook.Currency.baubles: s = ItemLibrary.Get().CurrencyToToken(currency).Sprite; break;
                case PurchaseHook.Currency.arcadeTickets: s = ItemLibrary.Get().arcadeTicket.Sprite; break;
                case PurchaseHook.Currency.gummies: default: s = FullItemLibrary.Get().GetItem("GummiesItem").Sprite; break;
            }
            shooter.Go_New(s, false);
            
            yield return new WaitForSeconds(0.1f);
        }
        yield return new WaitForSecondsRealtime(0.1f);
        InventoryIconShooter shooter2 = ShootInventoryItem();
        if(!reverse)
            shooter2.SetPositions(worldPosition, true, Player.instance.transform.position + Vector3.up, true);
        else
            shooter2.SetPositions(Player.instance.transform.position + Vector3.up, true, worldPosition, true);        
        shooter2.Go_New(itm.Sprite, false);
        
    }
    internal static T AddOrGetComponent<T>(Component to) where T : Component
    {
        // Returns the existing T on the component's GameObject, or adds one if there is none; a
        // null component gives null.
        if (to != null)
        {
            T ret = to.gameObject.GetComponent<T>();
            if (ret == null)
                ret = to.gameObject.AddComponent<T>();
            return ret;
        }
        return null;
    }
    public static void SafeForEach<T>(List<T> list, Action<T> action)
    {
        // Skips a null list and null entries. Count is read on every pass, so items that action
        // appends are also visited.
        if(list != null) {
            for(int x = 0; x < list.Count; x++) {
                if(list[x] != null) {
                    action(list[x]);
                }
            }
        }
    }
    public static void SafeForEach<T>(T[] arr, Action<T> action)
    {
        // Array form of the loop above; a null array does nothing.
        if(arr != null) {
            for(int x = 0; x < arr.Length; x++) {
                if(arr[x] != null) {
                    action(arr[x]);
                }
            }
        }
    }

    public static string DiscardRichText(string src)
    {
        // Keeps only the text outside tags. <, >, [ and ] all become one separator, and the
        // even-indexed pieces are kept, so "a<b>c</b>d" splits into a, b, c, /b, d and returns
        // "acd". This relies on each tag having one opening and one closing mark. Text with no "<"
        // is returned as it is, even if it holds square brackets.
        if(!src.Contains("<")) return src;
        string[] strs = src
            .Replace("<", "@")
            .Replace(">", "@")
            .Replace("[", "@")
            .Replace("]", "@")
            .Split("@"[0]);
            string returner = "";
            for(int i = 0; i < strs.Length; i++) {
                if(i % 2 == 0) {
                    returner += strs[i];
                }
            }
        return returner;
    }
    public static string CamelCaseString(string str, bool allowSymbols = false)
    {
        // Removes spaces, capitalises the char after each space and lowercases the rest, so "Hello
        // big World" gives "helloBigWorld". Non-alphanumeric chars are dropped unless allowSymbols
        // is set. Null returns null.
        if(str == null) return null;
        List<char> chars = new List<char>();
        bool nextLetterUpper = false;
        for(int i = 0; i < str.Length; i++)
        {
            char ch = str[i];
            if(ch == ' ') {
                nextLetterUpper = true;
            }
            else if(char.IsLetterOrDigit(ch) || allowSymbols) {
                chars.Add(nextLetterUpper ? char.ToUpper(ch) : char.ToLower(ch));
                nextLetterUpper = false;
            }
        }

        return new string(chars.ToArray());
    }
    public static string URLString(string str)
    {
        // Lowercases letters and digits, turns each space into "%20" and drops everything else, so
        // "Big Tree!" gives "big%20tree".
        List<char> chars = new List<char>();
        for(int i = 0; i < str.Length; i++)
        {
            char ch = str[i];
            if(ch == ' ') {
                chars.Add('%');
                chars.Add('2');
                chars.Add('0');
            }
            else if(char.IsLetterOrDigit(ch)) {
                chars.Add(char.ToLower(ch));
            }
        }
        return new string(chars.ToArray());
    }
    public static string RemovePunctuation(string str)
    {
        // Unlike StripPunctuation, replaces every char that is not a letter or digit, spaces
        // included, with a space, so the length is kept: "a-b!" gives "a b ".
        char[] ch = str.ToCharArray();
        for(int i =0; i < ch.Length; i++)
        {
            if(!char.IsLetterOrDigit(ch[i])) {
                ch[i] = ' ';
            }
        }
        return new string(ch);
    }
    public static Color HexToColor_Alpha(uint x, float alpha)
    {
        // Same as HexToColor, but the alpha is replaced by the given value.
        Color c = HexToColor(x);
        c.a = alpha;
        return c;
    }
    public static Color HexToColor(uint x)
    {
        // Reads x as 0xRRGGBB: bits 16..23 are red, 8..15 green and 0..7 blue, each divided by
        // 255. Alpha is always 1 and the top byte is ignored. 0xFF8000 gives (1, 0.502, 0, 1).
        return new Color(
            ((x >> 16) & 0xFF)  / 255.0f,
            ((x >> 8) & 0xFF)   / 255.0f,
            ((x) & 0xFF)        / 255.0f,
            1.0f);
    }
    public static bool OutOfRange(int i, int length)
    {
        // True when i is negative or at or past length, so a length of 3 accepts only 0..2.
        if(i > length-1 || i < 0) {
            return true;
        }
        return false;
    }
    public static T SafeFetch<T>(int i, T[] arr, T fallback)
    {
        // Returns fallback when arr is null or i is out of range, and arr[i] otherwise.
        if(arr == null){
            return fallback;
        }
        if(OutOfRange(i, arr.Length)) {
            return fallback;
        } 
        return arr[i];
    }

    internal static float SmallestNumber(float[] v, bool absolute = false)
    {
        // The first element always seeds the result (i == 0 forces the take), so an empty array
        // returns 0. With absolute set, the comparison uses magnitudes but the signed value is
        // returned: {-3, 2} gives -3 normally and 2 with absolute.
        float smallest = 0;
        if(!absolute) {
            for(int i = 0; i < v.Length; i++) {
                if(v[i] < smallest || i == 0) {
                    smallest = v[i];
                }
            }
        }
        else {
            for(int i = 0; i < v.Length; i++) {
                if(Mathf.Abs(v[i]) < Mathf.Abs(smallest) || i == 0) {
                    smallest = v[i];
                }
            }
        }
        return smallest;
    }
    public static float BiggestNumber(float[] v, bool absolute = false)
    {
        // Mirror of SmallestNumber: {-5, 2} gives 2 normally and -5 with absolute.
        float biggest = 0;
        if(!absolute) {
            for(int i = 0; i < v.Length; i++) {
                if(v[i] > biggest || i == 0) {
                    biggest = v[i];
                }
            }
        }
        else {
            for(int i = 0; i < v.Length; i++) {
                if(Mathf.Abs(v[i]) > Mathf.Abs(biggest) || i == 0) {
                    biggest = v[i];
                }
            }
        }
        return biggest;
    }
    public static T SafeFetch<T>(int i, T[] arr)
    {
        // A null array or an out-of-range index gives default(T).
        if(arr == null){
            return default(T);
        }
        if(OutOfRange(i, arr.Length)) {
            return default(T);
        } 
        return arr[i];
    }
    public static T SafeFetch_List<T>(int i, List<T> arr)
    {
        // List version with the same rules.
        if(arr == null){
            return default(T);
        }
        if(OutOfRange(i, arr.Count)) {
            return default(T);
        } 
        return arr[i];
    }
    public static List<T> MergeLists<T>(List<T> a, List<T> b)
    {
        // Builds a new list holding a's items, then b's. Either input may be null and is then
        // skipped, so two nulls give an empty list.
        List<T> returner = new List<T>();
        if(a != null) 
            for(int x = 0; x < a.Count; x++){
                returner.Add(a[x]);
            }
        if(b != null)
            for(int x = 0; x < b.Count; x++){
                returner.Add(b[x]);
            }
        return returner;
    }
    public void PopThis(Transform t, bool hardSetSize = false, float hardSetSizeTo = 1f)
    {
        // Pops t using the three per-axis curves, size and duration from GraphicsLibrary. With
        // hardSetSize, the pop settles on a uniform scale of hardSetSizeTo instead of t's current
        // scale.
        StartCoroutine(PopThisRoutine(t, 
        GraphicsLibrary.Get().pop[0], 
        GraphicsLibrary.Get().pop[1], 
        GraphicsLibrary.Get().pop[2], 
        GraphicsLibrary.Get().popSize, 
        GraphicsLibrary.Get().popDuration,
        hardSetSize,
        hardSetSizeTo));
    }
    /// <summary>
    /// Each frame, samples the curves at the elapsed fraction of duration in unscaled time,
    /// multiplies the result by the base scale and by size, and adds it to the base. A curve value
    /// of 0 therefore leaves the base unchanged, and a base of 1, size 0.5 and curve value 0.4 give
    /// 1.2. The base scale is restored exactly at the end.
    /// </summary>
    IEnumerator PopThisRoutine(Transform t, AnimationCurve x, AnimationCurve y, AnimationCurve z, float size, float duration, bool overrideOriginalSize, float overrideOriginalSizeTo)
    {
        Vector3 originalScale = t.localScale;
        if(overrideOriginalSize) {
            originalScale = Vector3.one * overrideOriginalSizeTo;
        }
        float timeStarted = Time.unscaledTime;
        while(Time.unscaledTime < timeStarted + duration)
        {
            float percent = (Time.unscaledTime - timeStarted ) / duration;
            Vector3 scaleThis = new Vector3(x.Evaluate(percent), y.Evaluate(percent), z.Evaluate(percent));
            scaleThis.Scale(originalScale);
            scaleThis *= size;

                t.localScale = originalScale + scaleThis;
            

            yield return null;
        }
        t.localScale = originalScale;
    }
    public void Bounce(AnimationClip clip,Animation bouncer, Transform target)
    {
        // Ignores the call while the bouncer is already playing, so overlapping bounces on the
        // shared bouncer are dropped, not queued. The target's current y scale is taken as its
        // rest size.
        if(bouncer.isPlaying) return;
        bouncer.clip = clip;
        StartCoroutine(BounceRoutine(target.transform.localScale.y, bouncer, target));
    }
    /// <summary>
    /// While the clip plays, copies the bouncer's own animated scale onto the target each frame,
    /// times the rest size. Afterwards the target gets a uniform rest scale. Ends early, without
    /// error, if the target is destroyed.
    /// </summary>
    IEnumerator BounceRoutine(float normalScale, Animation bouncer, Transform target)
    {
        bouncer.Play();
        Vector3 newScale = new Vector3(0, 0, 0);
        while(bouncer.isPlaying && target != null)
        {
            newScale = bouncer.transform.localScale * normalScale;
            target.localScale = newScale;
            yield return null;
        }
        if(target != null) {
            target.localScale = Vector3.one * normalScale;
        }
    }
    public static void ZeroTransform(Transform t)
    {
        // Resets local position, rotation and scale to their identity values.
        t.localPosition = Vector3.zero;
        t.localRotation = Quaternion.identity;
        t.localScale = Vector3.one;
    }

    public static void DestroyAnyChildrenNamed(string name, Transform parent)
    {
        // Matching children are gathered before any Destroy call, so the child indices read in the
        // first loop are not affected. Only direct children whose name matches exactly are
        // removed.
        Transform[] trs = new Transform[parent.childCount];
        for(int i = 0; i < parent.childCount; i++)
        {
            if(parent.GetChild(i).gameObject.name == name) {
                trs[i] = parent.GetChild(i);
            }
        }
        for(int i = 0; i < trs.Length; i++)
        {
            if(trs[i] != null) {
                GameObject.Destroy(trs[i].gameObject);
            }
        }
    }
    public static void DestroyAnyChildren(Transform parent)
    {
        // Same two-step pattern, applied to every direct child.
        Transform[] trs = new Transform[parent.childCount];
        for(int i = 0; i < parent.childCount; i++)
        {
                trs[i] = parent.GetChild(i);
        }
        for(int i = 0; i < trs.Length; i++)
        {
            if(trs[i] != null) {
                GameObject.Destroy(trs[i].gameObject);
            }
        }
    }
    public static bool ArrayContains<T>(T[] arr, T obj) where T : UnityEngine.Object {
        // Compares with Unity's ==; a null array counts as empty.
        for(int i = 0; i < (arr == null ? 0 : arr.Length); i++)
        {
            if(arr[i] == obj) return true;
        }
        return false;
    }
    public static bool ArrayContains(string[] arr, string item) {
        // Compares with string ==, which checks content.
        for(int i = 0; i < arr.Length; i++)
        {
            if(arr[i] == item) return true;
        }
        return false;
    }
    public static bool ArrayContains(int[] arr, int item) {
        for(int i = 0; i < arr.Length; i++)
        {
            if(arr[i] == item) return true;
        }
        return false;
    }
    public static Vector3 ClampMagnitude(Vector3 src, float maximumMagnitude)
    {
        // Keeps the direction and clamps the length to 0..maximumMagnitude, so (3,4,0) with a
        // maximum of 2.5 becomes (1.5,2,0). A zero vector stays zero.
        Vector3 normalized = src.normalized;
        float magnitude = Mathf.Clamp(src.magnitude, 0, maximumMagnitude);
        return normalized * magnitude;
    }
    public static Vector3 ClampMagnitude(Vector3 src, float min, float max)
    {
        // Clamps the length into min..max. A zero vector has no direction and stays zero even when
        // min is positive.
        Vector3 normalized = src.normalized;
        float magnitude = Mathf.Clamp(src.magnitude, min, max);
        return normalized * magnitude;
    }


    //Helper Monkeys "does jobs" either queues the jobs, or runs coroutines
    public void PlayerAnimateGet(Mesh m, int number, float speed)
    {
        // Queues one get-animation of mesh m per unit, so number 3 queues three plops in a row on
        // the player's animator.
        for(int i = 0; i < number; i++) {
            Player.instance.animateItemGet.QueueAnimateItem(m, speed,
            AudioLibrary.Get().playerGetMoneyPlop);
        }
    }
    public void PlayerAnimateGet(InventoryCell[] c, float speed)
    {
        // Queues one batch per inventory cell, using the cell's template mesh and amount.
        for(int i = 0; i < c.Length; i++) {
            PlayerAnimateGet(c[i].template.mesh, c[i].amt, speed);
        }
    }
    //debugger
    public List<CollectableItem> loggedList;
    /// <summary>
    /// Stores a reference to the list, not a copy, so later changes to the list show in loggedList.
    /// </summary>
    public void LogList(List<CollectableItem> list)
    {
        loggedList = list;
    }
    public static void DestroyComponentInChildren<T>(GameObject g) where T : Component
    {
        // Destroys only the first T found on g or its children; Destroy takes effect at the end of
        // the frame.
        T component = g.GetComponentInChildren<T>();
        if(component != null) {
            Destroy(component);
        }
    }
    public static void DestroyComponentsInChildren<T>(GameObject g) where T : Component
    {
        // Destroys every T on g and on its descendants.
        T[] component = g.GetComponentsInChildren<T>();
        foreach(T item in component) {
            Destroy(item);
        }
    }

    public void CollectableItemGetAnimateOn(NPCController npc, Mesh m)
    {
        // Reuses an item-get animator already under the NPC, or builds one under its hips at local
        // (0, 0.5, 0.5) with 0.4 scale. The mesh is then queued with the NPC plop sound.
        var getter = npc.GetComponentInChildren<InventoryItemGetAnimatey>();
        
        if(getter == null)
        {
            GameObject newg = new GameObject("animatey");
            newg.transform.SetParent(npc.hips, false);
            newg.transform.localPosition = new Vector3(0, 0.5f,0.5f);
            newg.transform.localScale = Vector3.one * 0.4f;
            newg.transform.localRotation = Quaternion.identity;
            getter = newg.AddComponent<InventoryItemGetAnimatey>();   
        }
        
        getter.QueueAnimateItem(m, 1f, AudioLibrary.Get().npcGetItemPlop);
    }
    public Transform FindTransform(string n)
    {
        // Looks the name up with GameObject.Find, which sees only active objects; logs a warning
        // and returns null when nothing is found.
        Debug.Log("looking for transfrom " + n);
        var gm = GameObject.Find(n);
        if(gm == null)
        {
            Debug.LogWarning("could not find " + n);
            return null;
        }
        return gm.transform;
    }
    public bool FindDownwardPositionOnPath(Vector3 pos, int maxIterations, out Vector3 hitPos, float rayWidth = 0.1f)
    {
        // Instance wrapper over the static version.
        return FindDownwardPositionOnPath_S(pos, maxIterations, out hitPos, rayWidth);
    }
    public static bool FindDownwardPositionOnPath_S(Vector3 pos, int maxIterations, out Vector3 hitPos, float rayWidth = 0.1f)
    {
        // Walks down from pos, sampling the NavMesh within rayWidth at each height and stepping
        // down 0.9 × rayWidth so successive sample ranges overlap. With y 5, rayWidth 0.1 and 10
        // iterations, the heights run 5, 4.91, down to 4.19. The first hit wins; if none is found,
        // hitPos is zero and false is returned.
        float width = rayWidth;
        float currHeight = pos.y;
        hitPos = Vector3.zero;
        for(int i = 0; i < maxIterations; i++)
        {
            NavMeshHit hit;
            if(NavMesh.SamplePosition(new Vector3(pos.x, currHeight, pos.z), out hit, width, NavMesh.AllAreas)) 
            {
                hitPos = hit.position;
                return true;
            }
            currHeight -= rayWidth * 0.9f;
        }
        return false;
    }
    public static Vector3 GetClosestPathablePosition(Vector3 pos, float distance)
    {
        // Snaps pos to the nearest NavMesh point within distance, or returns pos unchanged when
        // there is none.
        NavMeshHit hit;
        Vector3 realPosition = pos;
        if(NavMesh.SamplePosition(pos, out hit, distance, NavMesh.AllAreas))
        {
            realPosition = hit.position;
        }
        return realPosition;
    }

    public static Transform CopyTransform(Transform from, bool pos=true, bool rot=true, bool scale = true)
    {
        // Creates a new root GameObject with the source's world position and rotation. The
        // source's localScale becomes the root's scale, which matches the source's world scale
        // only when it has no scaled parents.
        Transform newT = new GameObject("copyOfTransform_" + from.gameObject.name).transform;
        if(pos)
            newT.position = from.position;
        if(rot)
            newT.rotation = from.rotation;
        if(scale)
            newT.localScale = from.localScale;
        return newT;    
    }


    //Recursively changes layers to requested layer
    public static void SetLayer(GameObject go, int newLayer)
    {
        // Applies to go and to every descendant, inactive ones included.
        go.layer = newLayer;
        int childCount = go.transform.childCount;
        for(int x = 0; x < childCount; x++) 
        {
            SetLayer(go.transform.GetChild(x).gameObject, newLayer);
        }
    }
    
    //Rendering helpers
    public static List<Renderer> AddRenderers(List<Renderer> list, GameObject rootObject)
    {
        // Appends the Renderers on rootObject and its active descendants, then returns the same
        // list it was given.
        Renderer[] rends = rootObject.GetComponentsInChildren<Renderer>();
        for(int i = 0; i < rends.Length; i++)
        {
            list.Add(rends[i]);
        }
        return list;
    }
    /// <summary>
    /// Wraps obj in a new parent placed at the centre of its merged mesh bounds. The parent setter
    /// keeps the world pose, so obj does not move, and rotating or scaling the returned pivot now
    /// turns obj about its visual centre.
    /// </summary>
    public static GameObject FakeCenterPivot(GameObject obj)
    {
        //create a new game object
        Transform pivot = new GameObject("centerPivot").transform;
        Bounds msh = CalculateMergedBounds(obj);
        pivot.position = msh.center;
        obj.transform.parent = pivot;
        return pivot.gameObject;
    }
    /// <summary>
    /// Like FakeCenterPivot, but the pivot sits at the bottom centre of the bounds. With
    /// andReposition, the pivot is then moved to obj's old position, so the base of the mesh rests
    /// where obj's origin was.
    /// </summary>
    public static GameObject FakeBasePivot(GameObject obj, bool andReposition)
    {
        Vector3 originalPos = obj.transform.position;
        //create a new game object
        Transform pivot = new GameObject("basePivot").transform;
        Bounds msh = CalculateMergedBounds(obj);
        pivot.position = new Vector3(msh.center.x, msh.min.y, msh.center.z);
        obj.transform.parent = pivot;
        if(andReposition)
            pivot.position = originalPos;
        return pivot.gameObject;
    }
    public static GameObject MakeMesh_CustomMaterial(Mesh mesh, Material mat)
    {
        // Gives a GameObject a MeshFilter and MeshRenderer that share mesh and mat. A null mesh
        // returns a bare, unnamed GameObject with neither component.
        GameObject returner = new GameObject();
        if(mesh == null){
            return returner;
        }
        returner.name = mesh.name;
        MeshFilter filter = returner.AddComponent<MeshFilter>();
        filter.sharedMesh = mesh;
        MeshRenderer rend = returner.AddComponent<MeshRenderer>();
        rend.sharedMaterial = mat;
        return returner;
    }
    public static GameObject MakeMesh(Mesh mesh, Material matToUse = null)
    {
        // Falls back to the biggerSwatch material from GraphicsLibrary.
        if(matToUse == null)
            matToUse = GraphicsLibrary.Get().biggerSwatch;
        return MakeMesh_CustomMaterial(mesh, matToUse);
    }
    public static GameObject MakeMesh_OldSwatch(Mesh mesh)
    {
        // Uses the standardSwatch material instead of the default.
        Material matToUse = GraphicsLibrary.Get().standardSwatch;
        return MakeMesh_CustomMaterial(mesh, matToUse);
    }
    public static GameObject MakeForSaleMesh(CollectableItem item)
    {
        // Uses the for-sale mesh, with replacementTexture when the item asks for one.
        if(!item.useReplacementTexture) {
            return MakeMesh(item.forSaleMesh);
        } 
        return MakeMesh(item.forSaleMesh, item.replacementTexture);
    }
    public static GameObject MakeItemMesh(CollectableItem item)
    {
        if(!item.useReplacementTexture) {
            return MakeMesh(item.mesh);
        } 
        return MakeMesh(item.mesh, item.replacementTexture);
    }
    public static GameObject MakeMesh(Mesh mesh, Texture2D tex, Material matToUse = null)
    {
        if(matToUse == null)
            matToUse = GraphicsLibrary.Get().biggerSwatch;

        // Clones the material before setting its texture so the shared swatch is left unchanged;
        // each call creates one new material instance.
        matToUse = GameObject.Instantiate(matToUse);
        matToUse.mainTexture = tex;

        return MakeMesh_CustomMaterial(mesh, matToUse);
    }
    public void SpriteSizeClamped(Image img, int size)
    {
        // Sets the sprite's native size, then clamps width and height separately: a 300×100 sprite
        // with size 128 becomes 128×100.
        img.SetNativeSize();
        RectTransform rTransform = img.rectTransform;
        Vector2 delta = rTransform.sizeDelta;
        if(delta.x > size) {
            delta.x = size;
        }
        if(delta.y > size) {
            delta.y = size;
        }
        rTransform.sizeDelta = delta;
    }
    public void RenderItemAndQuantity(CollectableItem itm, int amt, Transform root, int spriteSize)
    {
        // Expects children named "sprite", "amt" and "itemName" under root; an amt of 3 shows as
        // "3x".
        Image img = root.Find("sprite").GetComponent<Image>();
        root.Find("amt").GetComponent<TMP_Text>().text = amt.ToString() + "x";
        root.Find("itemName").GetComponent<TMP_Text>().text = itm.DisplayName().ToString();
        img.sprite = itm.Sprite;
        SpriteSizeClamped(img, spriteSize);
        
    }
    public static float FlattenedDistance(Vector3 a, Vector3 b)
    {
        // Measures distance on the XZ plane only, so (0,5,0) and (3,0,4) are 5 apart.
        Vector3 a2 = new Vector3(a.x, 0, a.z);
        Vector3 b2 = new Vector3(b.x, 0, b.z);
        return Vector3.Distance(a2,b2);
    }
    public static void SetText(string n, Transform root, string txt)
    {
        TMP_Text text = null;
        // Tries root.Find for a direct child or path first, then any TMP_Text descendant whose
        // GameObject name equals n. If neither is found, it logs and returns without changing
        // anything.
        Transform ch = root.Find(n);
        if(ch == null) {
            TMP_Text[] texts = root.GetComponentsInChildren<TMP_Text>();
            for(int i = 0; i < texts.Length; i++)
            {
                if(texts[i].gameObject.name == n)
                {
                    text = texts[i];
                    break;
                }
            }
        }
        else {
            text = ch.GetComponent<TMP_Text>();
        }
        if(text == null) {
            Debug.Log("could not find " + n);
            return;
        }
        text.text = txt;
    }
    public static void SetSprite(string n, Transform root, Sprite sprite, int size)
    {
        Image img = null;
        // Same lookup as SetText, but for an Image; the sprite is then set and clamped to size
        // through the singleton.
        Transform ch = root.Find(n);
        if(ch == null) {
            Image[] texts = root.GetComponentsInChildren<Image>();
            for(int i = 0; i < texts.Length; i++)
            {
                if(texts[i].gameObject.name == n)
                {
                    img = texts[i];
                    break;
                }
            }
        }
        else {
            img = ch.GetComponent<Image>();
        }
        img.sprite = sprite;
        I().SpriteSizeClamped(img, size);
    }
    public void RepeatTimedInstantiate(GameObject obj, int repetitions, float time)
    {
        // Spawns repetitions copies of obj, each 0.2 units higher than the last, with `time`
        // scaled seconds between them.
        StartCoroutine(RepeatTimedInstantiateRoutine(obj, repetitions, time));
    }
    public IEnumerator RepeatTimedInstantiateRoutine(GameObject obj, int repetitions, float time)
    {
        for(int i = 0; i < repetitions; i++)
        {
            Instantiate(obj, obj.transform.position + Vector3.up * 0.2f * i, obj.transform.rotation);
            yield return new WaitForSeconds(time);
        }
    }
    public static Quaternion GetRandomRotation(bool x, bool y, bool z)
    {
        // Each chosen axis gets a random angle of 0..360 degrees; the other axes stay at 0.
        Vector3 rotation = new Vector3();
        if(x)
            rotation.x = UnityEngine.Random.Range(0f, 360f);
        if(y)
            rotation.y = UnityEngine.Random.Range(0f, 360f);
        if(z)
            rotation.z = UnityEngine.Random.Range(0f, 360f);
        return Quaternion.Euler(rotation);
    }
    public static Vector3 GetRandomVector3(bool x, bool y, bool z)
    {
        // Each chosen component is uniform in -1..1; the result is not normalised.
        Vector3 rotation = new Vector3();
        if(x)
            rotation.x = UnityEngine.Random.Range(-1f, 1f);
        if(y)
            rotation.y = UnityEngine.Random.Range(-1f, 1f);
        if(z)
            rotation.z = UnityEngine.Random.Range(-1f, 1f);
        return rotation;
    }
    public static int RandomIndexFromArray<T>(T[] array)
    {
        // Returns -1 for an empty array, otherwise a random valid index.
        if(array.Length == 0) return -1;
        return UnityEngine.Random.Range(0,array.Length);
    }
    public static T RandomFromArray<T>(T[] array)
    {
        // Returns default(T) for an empty array.
        if(array.Length == 0) return default(T);
        return array[UnityEngine.Random.Range(0, array.Length)];
    }
    public static T[] RandomizeBuiltinArray<T>(T[] arr, bool copyFirst)
    {
        // With copyFirst, a copy is shuffled and arr is left as it is; otherwise arr is shuffled
        // in place and returned.
        if(copyFirst) {
            T[] arr2 = DuplicateArray(arr);
            RandomizeBuiltinArray(arr2);
            return arr2;
        }
        else {
            RandomizeBuiltinArray(arr);
            return arr;
        }
    }
    public static void RandomizeBuiltinArray<T>(T[] arr)
    {
        // Zero or one element leaves nothing to shuffle.
        if(arr.Length <= 1) return;
        if(arr.Length == 2) if(PercentBasedChance(50, 100)) return;
        // Random.Range with ints excludes its maximum, so j is in 0..i and slot i may stay in
        // place. With two elements j is kept at 0 so the coin flip above decides the order.
        for(var i = arr.Length - 1; i > 0; i--) {
            var j = UnityEngine.Random.Range(0, arr.Length == 2 ? i : i + 1);
            var tmp = arr[i];
            arr[i] = arr[j];
            arr[j] = tmp;
        }
    }
    public static void RandomizeList<T>(List<T> list)
    {
        // The same in-place shuffle as RandomizeBuiltinArray. With two items, a coin flip decides
        // whether they swap.
        if(list.Count <= 1) return;
        if(list.Count == 2) if(PercentBasedChance(50, 100)) return;
        for(var i = list.Count - 1; i > 0; i--) {
            var j = UnityEngine.Random.Range(0, list.Count == 2 ? i : i + 1);
            var tmp = list[i];
            list[i] = list[j];
            list[j] = tmp;
        }
    }
    public static T[] DuplicateArray<T>(T[] arr)
    {
        // Shallow copy: the new array holds the same element references.
        T[] returner = new T[arr.Length];
        for(int i = 0; i < arr.Length; i++)
        {
            returner[i] = arr[i];
        }
        return returner;
    }
    //DONT USE ANYTHING BEFORE THIS. 
    public static T[] NewPushToArray<T>(T[] arr, T item)
    {
        
        // Returns a new array one longer, with item at the end; arr is not modified and must not
        // be null.
        T[] returnArr = new T[arr.Length+1];
        for(int i = 0; i < arr.Length; i ++)
        {
            returnArr[i] = arr[i];
        }
        returnArr[returnArr.Length-1] = item;
        return returnArr;
    }
    //DONT USE ANYTHING BEFORE THIS. 
    public static T[] RemoveFromArray<T>(T[] arr, int index)
    {
        // Returns a new array without the element at index, with later elements shifting down:
        // {a,b,c} with index 1 gives {a,c}. index must be a valid position. Null and empty inputs
        // come back as they are.
        if(arr == null) {
            return null;
        }
        if(arr.Length == 0) {
            return arr;
        }
        T[] returner = new T[arr.Length-1];
        int index2 = 0;
        for(int i = 0; i < arr.Length; i++)
        {
            if(i != index)
            {
                returner[index2] = arr[i];
                index2++;
            }
        }
        return returner;
    }
    //Works with any list types. Needs to RETURN, so assignment is required, i.e:
    // myList = HelperMonkey.ResizeList(myList, x_length)
    public static List<T> ResizeList<T>(List<T> srcList, int desiredLength)
    {
        // A null or empty list is replaced by a new list of desiredLength default values.
        if(srcList == null || srcList.Count == 0) {
            return ArrayToList(new T[desiredLength]);
        }
        if(srcList.Count == desiredLength) {
            return srcList;
        }
        // Otherwise srcList itself is changed: with a count of 5, a desiredLength of 3 removes the
        // last two items and 7 appends two defaults.
        int diff = desiredLength - srcList.Count;
        if(diff < 0) {
            diff = 0-diff;
            for(int i = 0; i < diff; i++) {
               srcList.RemoveAt(srcList.Count-1); 
            }
            return srcList;
        }
        else {
            for(int i = 0; i < diff; i++) {
               srcList.Add(default(T)); 
            }
        }
        return srcList;
    }
    //works on any array types: this is the generic/T version of the above
    //also needs reassignment to be of any use.
    public static T[] ResizeArray<T>(T[] arr, int desiredLength)
    {
        // A null or empty array gives a fresh array of default values, and a matching length
        // returns arr itself.
        if(arr == null || arr.Length == 0) {
            return new T[desiredLength];
        }
        if(arr.Length == desiredLength) {
            return arr;
        }
        // Otherwise trims from or pads at the end of a list copy and returns a new array, so arr
        // is unchanged.
        List<T> tempList = ArrayToList(arr);
        int diff = desiredLength - arr.Length;
        if(diff < 0) {
            diff = 0-diff;
            for(int i = 0; i < diff; i++) {
               tempList.RemoveAt(tempList.Count-1); 
            }
            return tempList.ToArray();
        }
        else {
            for(int i = 0; i < diff; i++) {
               tempList.Add(default(T)); 
            }
        }
        return tempList.ToArray();
    }
    //UnityEngine.Object only version, removes object references by assignment
    //DONT USE ANYTHING BEFORE THIS.Does not work for non-unity C# objects
    public static T[] RemoveFromArray<T>(T[] arr, T obj) where T : UnityEngine.Object
    {
        // Removes only the first element equal to obj under Unity's ==, using the index overload.
        // Returns null, not arr, when obj is absent, so assigning the result back would clear the
        // array reference.
        for(int i = 0; i < arr.Length; i++)
        {
            if(arr[i] == obj){
                Debug.Log("found index:" + i);
                return RemoveFromArray(arr, i);
            }
        }
        Debug.Log("returned null");
        return null;
    }
    public static int CountInstancesOfItemInList<T>(UnityEngine.Object item , List<T> list) {
        // Counts elements that are the same Unity object as item. Elements that are not
        // UnityEngine.Object become null in the comparison.
        int number = 0;
        for(int i = 0; i < list.Count; i++)
        {
            if(item == list[i] as UnityEngine.Object) {
                number ++;
            }
        }
        return number;
    }
    /// <summary>
    /// Scratch builder shared by every call; it is cleared at the start of each call and its result
    /// copied out with ToString.
    /// </summary>
    static System.Text.StringBuilder prettyListSb = new System.Text.StringBuilder();
    //Array of string => "cow, sterols, and poops"
    public static string ElementsToPrettyList(string[] objs)
    {
        // Two items are joined with " and " and no comma. Three or more get commas, with "and "
        // before the last, so {"a","b","c"} gives "a, b, and c".
        prettyListSb.Length = 0;
        if(objs.Length == 0) return "";
        if(objs.Length == 1) return objs[0];
        if(objs.Length == 2) {
            prettyListSb.Append(objs[0]).Append(" and ").Append(objs[1]);
            return prettyListSb.ToString();
        }
        for(int i = 0; i < objs.Length; i ++)
        {
            string obj = objs[i];
            if(i != 0) prettyListSb.Append(", ");
            if(i == objs.Length - 1) prettyListSb.Append("and ");
            prettyListSb.Append(obj);
        }
        return prettyListSb.ToString();
    }
    public static List<T> ClearDuplicates<T>(List<T> list)
    {
        // Keeps the first occurrence of each value in original order. It tests with List.Contains,
        // which uses Equals, so the cost grows with the square of the count.
        List<T> returner = new List<T>();
        for(int i = 0; i < list.Count; i ++)
        {
            if(!returner.Contains(list[i]))
                returner.Add(list[i]);
        }
        return returner;
    }
    public static T[] ClearDuplicates<T>(T[] array) {
        // Array form of ClearDuplicates that returns a new array.
        return ClearDuplicates(ArrayToList(array)).ToArray();
    }
    public static T[] ClearDuplicatesAndRemoveNull<T>(T[] array)
    {
        // Nulls are removed walking backwards, so RemoveAt never shifts an item that has not been
        // visited yet; duplicates are removed after that.
        List<T> listReturner = ArrayToList(array);
        for(int i = listReturner.Count-1; i >= 0; i--)
        {
            if(listReturner[i] == null) {
                listReturner.RemoveAt(i);
            }
        }
        listReturner = ClearDuplicates(listReturner);
        return listReturner.ToArray();
    }
    public static List<T> ArrayToList<T>(T[] array)
    {
        // Null in gives null out; otherwise a new list in the same order.
        if(array == null) {
            return null;
        }
        List<T> returner = new List<T>();
        for(int i = 0; i < array.Length; i++)
        {
            returner.Add(array[i]);
        }
        return returner;
    }
    //returns a reversed copy of the array
    public static T[] GetReverse<T>(T[] array)
    {
        var flipfloop = ArrayToList(array);
        flipfloop.Reverse();
        return flipfloop.ToArray();
    }
    
    public static List<T> ClearNulls<T>(List<T> list) where T : UnityEngine.Object {
        // Returns a new list without nulls. Unity's == also treats destroyed objects as null, so
        // they are dropped too.
        if(list == null) return null;
        List<T> returner = new List<T>();
        for(int i = 0; i < list.Count; i++)
        {
            if(list[i] != null) {
                returner.Add(list[i]);
            }
        }
        return returner;
    }
    //Vectors
    public static Vector3 GetRandomVector3OfMagnitude(float radius)
    {
        // Picks a random direction in the XZ plane and scales it to exactly radius; y is always 0.
        Vector3 rTr = Vector3.zero;
        rTr.x = UnityEngine.Random.Range(-1f,1f);
        rTr.z = UnityEngine.Random.Range(-1f,1f);
        rTr = Vector3.Normalize(rTr);
        rTr *= radius;
        return rTr;
    }
    public static Vector3 GetRandomPositionInsideRadius(Vector3 center, float radius)
    {
        // Picks a random flat direction and a distance uniform in 0..radius around center, keeping
        // center's height.
        Vector3 randomInsideUnitCircle = GetRandomVector3(true, false, true);
        randomInsideUnitCircle.Normalize();
        return center + (randomInsideUnitCircle * UnityEngine.Random.Range(0, radius));
    }
    public static Vector3 GetRandomPositionInsideRadii(Transform root)
    {
        // would use child count over 2 but someone can place single
        //  and uneven numbers, don't want this to break if that
        //  unforseen situation occurs,
        Transform child = root.GetChild(UnityEngine.Random.Range(0,root.childCount));
        // The radius is half the child's world x scale, so a child scaled to 4 covers a radius of
        // 2.
        return GetRandomPositionInsideRadius(child.position, child.lossyScale.x*0.5f);
    }
    public static Vector3 GetRandomPositionInsideRadii(NumberLibrary.Radius[] radii)
    {
        // Picks one radius entry at random, then a point inside it.
        NumberLibrary.Radius radii_inst = radii[UnityEngine.Random.Range(0, radii.Length)];
        return GetRandomPositionInsideRadius(radii_inst.position, radii_inst.radius);
    }
    public static bool PositionIsInsideRadii(NumberLibrary.Radius[] radii, Vector3 position)
    {
        // True when any entry contains position, so an empty array gives false.
        for(int i = 0; i < radii.Length; i++) {
            if(radii[i].PositionIsContained(position)) {
                return true;
            }
        }
        return false;
    }
    static GameObject DrawPrimitive(PrimitiveType prim, Vector3 position, Color col, float size = 1f, float autoDestroyIn = -1f)
    {
        // Creates an empty GameObject at position with uniform scale size. A positive
        // autoDestroyIn schedules its destruction on the singleton; the default of -1 keeps it.
        GameObject go = new GameObject();
        go.transform.position = position;
        go.transform.localScale = Vector3.one * size;
        if(autoDestroyIn > 0) {
            HelperMonkey.I().DestroyThisIn(go, autoDestroyIn);
        }
        return go;
    }
    public static GameObject DrawSphere(Vector3 position, Color col, float size = 1f, float autoDestroyIn = -1f)
    {
        return DrawPrimitive(PrimitiveType.Sphere, position, col, size ,autoDestroyIn);
    }
    public static GameObject DrawCube(Vector3 position, Color col, float size = 1f, float autoDestroyIn = -1f)
    {
        return DrawPrimitive(PrimitiveType.Cube, position, col, size, autoDestroyIn);
    }
    public void DestroyThisIn(GameObject go, float seconds)
    {
        // Destroys go after the given number of scaled seconds, so a timeScale of zero holds the
        // destruction back until time runs again.
        StartCoroutine(DestroyRoutine(go, seconds));
    }
    IEnumerator DestroyRoutine(GameObject go, float wait)
    {
        yield return new WaitForSeconds(wait);
        Destroy(go);
    }
    public static bool PositionIsOnScreen(Vector3 position)
    {
        // Projects through Camera.main, where a negative z means the point is behind the camera.
        // Points exactly on an edge count as on screen.
        Vector3 screenPos = Camera.main.WorldToScreenPoint(position);

        if(screenPos.z < 0) return false;
        if(screenPos.x > Screen.width || screenPos.x < 0) return false;
        if(screenPos.y > Screen.height || screenPos.y < 0) return false;

        return true;
    }
    public static bool PositionIsOnScreenWithRadius(Vector3 position, float radius)
    {
        // Tests two opposite corners of a cube of half-size radius around position. Returns false
        // only when both corners are behind the camera, or both are off screen horizontally, or
        // both are off screen vertically.
        Vector3 outerScreenPos_Pos = Camera.main.WorldToScreenPoint(position + new Vector3(radius,radius,radius));
        Vector3 outerScreenPos_Neg = Camera.main.WorldToScreenPoint(position - new Vector3(radius, radius,radius));
        
        if(outerScreenPos_Pos.z < 0 && outerScreenPos_Neg.z < 0) return false;
        if(outerScreenPos_Pos.x > Screen.width || outerScreenPos_Pos.x < 0) {
            if(outerScreenPos_Neg.x > Screen.width || outerScreenPos_Neg.x < 0)
            return false;
        }
        if(outerScreenPos_Pos.y > Screen.height || outerScreenPos_Pos.y < 0) 
        {
            if(outerScreenPos_Neg.y > Screen.height || outerScreenPos_Neg.y < 0)
            return false;
        }
        return true;
    }

    public static Vector2 SreenPointToScaledScreenPoint(Vector3 screenPosition, CanvasScaler canvasScaler)
    {
        // Divides by the canvas scale factor, a blend of the width and height ratios weighted by
        // matchWidthOrHeight. With a 3840×2160 screen, a 1920×1080 reference and a match of 0.5,
        // the factor is 2, so (1000, 500) becomes (500, 250). A null scaler returns the point
        // unchanged.
        if(canvasScaler == null) return screenPosition;
 
        float resX = canvasScaler.referenceResolution.x;
        float resY = canvasScaler.referenceResolution.y;
        float canvasMatch = canvasScaler.matchWidthOrHeight;
        float calcMagic = (Screen.width / resX) * (1-canvasMatch) + (Screen.height / resY) * canvasMatch;
        return new Vector2(screenPosition.x / calcMagic, screenPosition.y / calcMagic);

    }
    public static Vector2 ScaledScreenPointToScreenPoint(Vector3 screenPosition, CanvasScaler canvasScaler)
    {
        // Inverse of SreenPointToScaledScreenPoint: multiplies by the same factor, so (500, 250)
        // goes back to (1000, 500).
        if(canvasScaler == null) return screenPosition;
        float resX = canvasScaler.referenceResolution.x;
        float resY = canvasScaler.referenceResolution.y;
        float canvasMatch = canvasScaler.matchWidthOrHeight;
        float calcMagic = (Screen.width / resX) * (1-canvasMatch) + (Screen.height / resY) * canvasMatch;
        return new Vector2(screenPosition.x * calcMagic, screenPosition.y * calcMagic);

    }
    public static Vector2 GetAnchoredScreenPosition(RectTransform rTr, Vector2 screenPosition, float resX = 1920, float resY = 1080)
    {
#pragma warning disable CS0618
        // Works out to screenPosition minus resX·anchorMin.x and resY·anchorMin.y, giving an
        // offset from the anchor: with anchorMin (0.5, 0.5), the point (960, 540) becomes (0, 0).
        return new Vector3(
            (resX * (1 - rTr.anchorMin.x)) - resX + screenPosition.x,
            (resY * (1 - rTr.anchorMin.y)) - resY + screenPosition.y); 
#pragma warning restore CS0618
    }
    public static Vector2 ReferenceResPointToScaledScreenPoint(Vector3 referencedScreenPoint, Canvas canvas, CanvasScaler canvasScaler, RectTransform anchoredRectTr = null)
    {
        //This is how much of the screen is applied.
        Vector2 scaledScreenPixelSize = SreenPointToScaledScreenPoint(new Vector2(canvas.pixelRect.width, canvas.pixelRect.height), canvasScaler); // for x, this is in screenWidth
        Vector2 trueSize = canvasScaler.referenceResolution; //x is trueSize for x, y is true size for y
        Vector2 percentageOfScreen = ((Vector2)referencedScreenPoint/trueSize);
        Vector2 m_vector2;
        m_vector2.x = scaledScreenPixelSize.x * percentageOfScreen.x;
        m_vector2.y = scaledScreenPixelSize.y * percentageOfScreen.y;
        Vector3 returner = m_vector2;
        if(anchoredRectTr != null) returner = GetAnchoredScreenPosition(anchoredRectTr, m_vector2);
        return returner;  
    }
    public static void GetPercentOfScreen(out Vector2 result, Vector2 percent, CanvasScaler canvasScaler = null)
    {   
        // Treats percent as a 0..1 fraction of the screen, or of the reference resolution when a
        // scaler is given, so 0.1 of 1920 is 192.
        if(canvasScaler == null) {
            result.x = Screen.width * percent.x;
            result.y = Screen.height * percent.y;
        }
        else {
            Vector2 trueRes = canvasScaler.referenceResolution;
            result.x = trueRes.x * percent.x;
            result.y = trueRes.y * percent.y;
        }
    }
    //Public API
    /// <summary>
    /// sizingRectTr should not be a child of the parent rect tr. 
    /// sizingRectTr is an invisible component to get a bound for the parentRectTr to wrap things
    /// </summary>
    public static void StayOnScreen(Canvas canvas, CanvasScaler canvasScaler, RectTransform parentRectTr, RectTransform sizingRectTr, Vector2 targetScreenPoint )
    {
        // Shortcut with no offset, padding or extra size.
        StayOnScreen(canvas, canvasScaler, parentRectTr, sizingRectTr, targetScreenPoint, Vector2.zero, Vector2.zero);
    }
    public static void StayOnScreen(Canvas canvas, CanvasScaler canvasScaler, RectTransform parentRectTr, RectTransform sizingRectTr, Vector2 targetScreenPoint, Vector2 offset, Vector2 screenEdgePadding)
    {
        StayOnScreen(canvas, canvasScaler, parentRectTr, sizingRectTr, targetScreenPoint, offset, screenEdgePadding, Vector2.zero);
    }
    /// <summary>
    /// Scratch outputs for GetPercentOfScreen, reused by every StayOnScreen call.
    /// </summary>
    static Vector2 paddingPercent = Vector2.zero;
    static Vector2 offsetPercent = Vector2.zero;
    /// <summary>
    /// Moves parentRectTr to targetScreenPoint while keeping the extent of sizingRectTr inside the
    /// canvas. Extents are measured from the sizing rect's pivot in parentRectTr space and scaled,
    /// and the target is clamped in scaled canvas units. The result is converted back to screen
    /// pixels, then to world space through the canvas camera. A null sizingRectTr leaves everything
    /// unchanged.
    /// </summary>
    public static void StayOnScreen(Canvas canvas, CanvasScaler canvasScaler, RectTransform parentRectTr, RectTransform sizingRectTr, Vector2 targetScreenPoint, Vector2 offset, Vector2 screenEdgePadding, Vector2 additonalSizePadding, bool clamp = true, bool dontOverlapTargetPos = false)
    {
        if(sizingRectTr == null) {return;}
        // Offset of the sizing rect inside parentRectTr; it shifts each extent below.
        Vector3 pivot = parentRectTr.InverseTransformPoint(sizingRectTr.position); //this works.

        // Distance from the parent's origin to each side of the sizing rect. A width of 200, pivot
        // x of 0.5 and offset of 0 give 100 to the right and 100 to the left, each widened by
        // additonalSizePadding.
        float sizingRight   = sizingRectTr.sizeDelta.x * (1-sizingRectTr.pivot.x) + pivot.x + additonalSizePadding.x;
        float sizingLeft    = sizingRectTr.sizeDelta.x * (sizingRectTr.pivot.x) - (pivot.x) + additonalSizePadding.x;
        float sizingUp      = sizingRectTr.sizeDelta.y * (1-sizingRectTr.pivot.y) + pivot.y + additonalSizePadding.y;
        float sizingDown    = sizingRectTr.sizeDelta.y * (sizingRectTr.pivot.y) - (pivot.y) + additonalSizePadding.y;

        // Ratio of the sizing rect's world scale to the canvas scale. It is applied so the extents
        // are in canvas units even when the rect sits under scaled parents.
        Vector2 parentScale = new Vector3(sizingRectTr.lossyScale.x / canvas.transform.localScale.x, sizingRectTr.lossyScale.y / canvas.transform.localScale.y);
        sizingRight *= parentScale.x;
        sizingUp    *= parentScale.y;
        sizingLeft  *= parentScale.x;
        sizingDown  *= parentScale.y;

        // Padding and offset arrive as screen fractions and are converted to units here.
        GetPercentOfScreen(out paddingPercent, screenEdgePadding, canvasScaler);
        GetPercentOfScreen(out offsetPercent, offset, canvasScaler);

        targetScreenPoint += offsetPercent;
        //Right and bottom are only negative
        Vector2 screenSizeScaled = SreenPointToScaledScreenPoint(new Vector2(canvas.pixelRect.width, canvas.pixelRect.height), canvasScaler);
        Vector3 targetProbablyOutOfBounds = SreenPointToScaledScreenPoint(targetScreenPoint, canvasScaler);

        Vector3 returner = targetProbablyOutOfBounds;
        
        // Allowed range for the target: it may come no closer to an edge than the rect's extent
        // plus the padding on that side.
        float bound_right   = screenSizeScaled.x - sizingRight - paddingPercent.x;
        float bound_left    = sizingLeft + paddingPercent.x;
        float bound_up      = screenSizeScaled.y - sizingUp - paddingPercent.y;
        float bound_bottom  = sizingDown + paddingPercent.y;
        if(clamp) {
            returner.x = Mathf.Clamp(targetProbablyOutOfBounds.x, bound_left, bound_right);
            returner.y = Mathf.Clamp(targetProbablyOutOfBounds.y, bound_bottom, bound_up);
        }
        // While the clamped rect still covers the original target, it is shifted by its full
        // height down, then up, then by its full width left, then right. Each shift is re-clamped
        // without padding, and after four shifts the loop stops wherever the rect is.
        if(dontOverlapTargetPos) {
            //Try down, Up, Left, Right, then give up
            int tried = 0;
            while(targetProbablyOutOfBounds.y <= returner.y + sizingUp && targetProbablyOutOfBounds.y >= returner.y - sizingDown &&
                targetProbablyOutOfBounds.x <= returner.x + sizingRight && targetProbablyOutOfBounds.x >= returner.x - sizingLeft) 
            {
                if(tried > 3) {
                    break;
                }
                if(tried == 0) {
                    returner.y -= sizingUp + sizingDown;
                }
                if(tried == 1) {
                    returner.y += sizingUp + sizingDown;
                }
                if(tried == 2) {
                    returner.x -= sizingRight + sizingLeft;
                }
                if(tried == 3) {
                    returner.x += sizingRight + sizingLeft;
                }
                tried ++;
                if(clamp) {
                    bound_right   = screenSizeScaled.x - sizingRight ;
                    bound_left    = sizingLeft ;
                    bound_up      = screenSizeScaled.y - sizingUp ;
                    bound_bottom  = sizingDown ;
                    returner.x = Mathf.Clamp(returner.x, bound_left, bound_right);
                    returner.y = Mathf.Clamp(returner.y, bound_bottom, bound_up);
                }
            }   
        }
        // Converts back to raw screen pixels, then to world space with the canvas camera, which
        // must exist. Zeroing z keeps the rect in the canvas plane.
        Vector3 newReturner = ScaledScreenPointToScreenPoint(returner, canvasScaler);
        parentRectTr.position = canvas.worldCamera.ScreenToWorldPoint(newReturner);
        Vector3 test = parentRectTr.anchoredPosition3D;
        test.z = 0;
        parentRectTr.anchoredPosition3D = test;
    }
    
    public static string DayToString(int day)
    {
        // Maps day % 7 to a short weekday label, with 0 as Monday, passing TextObject a key and a
        // default label. Negative days give a negative remainder and return "err".
        switch(day % 7)
        {
            case 0: return TextObject.Create("UI_HUD/dayOfWeek_mon", "Mon").ToString();
            case 1: return TextObject.Create("UI_HUD/dayOfWeek_tue", "Tue").ToString();
            case 2: return TextObject.Create("UI_HUD/dayOfWeek_wed", "Wed").ToString();
            case 3: return TextObject.Create("UI_HUD/dayOfWeek_thu", "Thu").ToString();
            case 4: return TextObject.Create("UI_HUD/dayOfWeek_fri", "Fri").ToString();
            case 5: return TextObject.Create("UI_HUD/dayOfWeek_sat", "Sat").ToString();
            case 6: return TextObject.Create("UI_HUD/dayOfWeek_sun", "Sun").ToString();
            default: return "err";
        }
    }
    public static string DayToString_Long(int day)
    {
        // Long-name version with the same mapping and the same "err" case.
        switch(day % 7)
        {
            case 0: return TextObject.Create("UI_HUD/dayOfWeek_monday", "Monday").ToString();
            case 1: return TextObject.Create("UI_HUD/dayOfWeek_tuesday", "Tuesday").ToString();
            case 2: return TextObject.Create("UI_HUD/dayOfWeek_wednesday", "Wednesday").ToString();
            case 3: return TextObject.Create("UI_HUD/dayOfWeek_thursday", "Thursday").ToString();
            case 4: return TextObject.Create("UI_HUD/dayOfWeek_friday", "Friday").ToString();
            case 5: return TextObject.Create("UI_HUD/dayOfWeek_saturday", "Saturday").ToString();
            case 6: return TextObject.Create("UI_HUD/dayOfWeek_sunday", "Sunday").ToString();
            default: return "err";
        }
    }

    static int ToNext10(int value2)
    {
        // Rounds up to a multiple of ten: 803 gives 810, and 800 stays 800.
        return Mathf.CeilToInt((float)value2/10f) * 10;
    }

    /// <summary>
    /// Formats a minute count as a 12-hour clock, so 810 gives "01:30 pm". Values above 1440 are
    /// reduced by 1440 once, and round moves the time up to the next ten minutes. Exactly 1440
    /// becomes "00:00 am"; hour 12 shows as "12 pm" and hour 0 as "00".
    /// </summary>
    public static string ConvertTicksToReadableTime(int gameTime, bool round = false) {
        int time = gameTime;
        string xm;
        if(time > 1440) {
            time -= 1440;
        }
        if(round) {
            time = ToNext10(time);
        }
        if(time == 1440) {
            time = 0;
        }
        int hour = Mathf.FloorToInt((float)(time / 60));
        int min = time % 60;
        xm = " am";
        if(hour >=12) {
            xm = " pm";
        }
        if(hour > 12) {
            hour -= 12;
        }
        return hour.ToString("00") + ":" + min.ToString("00") + xm;


    }
    public static void ShootInventoryItem(bool reverse, Sprite img, Vector3 worldPosition)
    {
        // Spawns a fresh icon with a fixed speed pair and sends it toward or from worldPosition,
        // with no screen position.
        InventoryIconShooter shooter = ShootInventoryItem();
        shooter.SetSpeed(1000, 300);
        shooter.GoWorldPosition(img, worldPosition, false, Vector3.zero, reverse);
    }
    public static void ShootInventoryItem(bool reverse, Sprite img, Vector3 worldPosition, Vector3 screenPosition)
    {
        // Same as the overload above, but with an explicit screenPosition and the prefab's own
        // speed.
        GameObject g = Instantiate(DataLibrary.Get().inventoryIconForShooting);
        InventoryIconShooter icon = g.GetComponent<InventoryIconShooter>();
        icon.GoWorldPosition(img, worldPosition, true, screenPosition, reverse);
    }
    public static InventoryIconShooter ShootInventoryItem()
    {
        // Spawns an unconfigured icon; callers set its positions and launch it.
        return GameObject.Instantiate(DataLibrary.Get().inventoryIconForShooting).GetComponent<InventoryIconShooter>();
    }
    public static float SafeFloatParse(string s, float defaultValue)
    {
        // Parses with the invariant culture, so "1.5" reads the same under every locale. A failed
        // parse, such as null or "abc", is logged and gives defaultValue. A NaN or infinite result
        // is also logged and replaced by defaultValue.
        float returner = defaultValue;
        try
        {
            returner = float.Parse(s, CultureInfo.InvariantCulture);
        }
        catch{
            Debug.LogError("Could not parse string " + s);
            returner =  defaultValue;
            
        }
        if(float.IsNaN(returner) || float.IsInfinity(returner))
        {
           Debug.LogError(string.Format("Float parse fail: {0} current cultureInfo: {1}",
               s==null ? "<null>" : (s=="" ? "<empty>" : s),
               CultureInfo.CurrentUICulture));
           returner = defaultValue;
        }
        return returner;
    }
    public static NeighbourAwareProperties[] PushToArray(NeighbourAwareProperties[] arr, NeighbourAwareProperties item)
    {
        // Returns a new array one longer with item last; arr must not be null.
        NeighbourAwareProperties[] items = new NeighbourAwareProperties[arr.Length+1];
        for(int i = 0; i < arr.Length; i ++)
        {
            items[i] = arr[i];
        }
        items[items.Length-1] = item;
        return items;
    }
    public static GameObject[] PushToArray(GameObject[] arr, GameObject item)
    {
        GameObject[] items = new GameObject[arr.Length+1];
        for(int i = 0; i < arr.Length; i ++)
        {
            items[i] = arr[i];
        }
        items[items.Length-1] = item;
        return items;
    }
    public static OobletStats[] PushToArray(OobletStats[] arr, OobletStats item)
    {
        // Unlike the other overloads, a null array gives a one-element array.
        if(arr == null) {
            return new OobletStats[]{item};
        }
        OobletStats[] items = new OobletStats[arr.Length+1];
        for(int i = 0; i < arr.Length; i ++)
        {
            items[i] = arr[i];
        }
        items[items.Length-1] = item;
        return items;
    }
    public static int[] PushToArray(int[] arr, int item)
    {
        int[] items = new int[arr.Length+1];
        for(int i = 0; i < arr.Length; i ++)
        {
            items[i] = arr[i];
        }
        items[items.Length-1] = item;
        return items;
    }
    public void GummiesGet_Player()
    {
        // Shows the gummies mesh, with its own material, above the player's head at 0.4 starting
        // scale and a 0.6 s hold.
        GameObject msh = HelperMonkey.MakeMesh_CustomMaterial(GraphicsLibrary.Get().gummiesMesh, GraphicsLibrary.Get().justForGummies);
        StartCoroutine(MeshItemGet_Routine(msh, Player.instance.head, 0.4f, 0.6f));
    }
    public void NewItemGet_Player(OobletsItem itm, int variation)
    {
        // Plays the item-get above the player's head. The NPC version uses the neck and the ooblet
        // versions use the point from FindTop; the battle version uses the larger, longer settings
        // of NewItemGetBattle_Routine.
        StartCoroutine(NewItemGet_Routine(itm, Player.instance.head, variation));        
    }
    public void NewItemGet_NPC(OobletsItem itm, NPCController npc, int variationIfApplicable = 0)
    {
        StartCoroutine(NewItemGet_Routine(itm, npc.neck, variationIfApplicable));
    }
    public void NewItemGet_Ooblet(OobletsItem itm, OobletController ooblet)
    {
        StartCoroutine(NewItemGet_Routine(itm, ooblet.FindTop(), 0));
    }
    public void NewItemGet_OobletBattle(OobletsItem itm, OobletController ooblet)
    {
        StartCoroutine(NewItemGetBattle_Routine(itm, ooblet.FindTop(), 0));
    }

    public void MaxBoundsMesh(GameObject mesh, float max)
    {
        // Scales the mesh uniformly so its bounds diagonal equals max, using the renderer's
        // current world bounds. A diagonal of 2 at scale 1 with a max of 1 gives a scale of 0.5.
        Bounds boundsMesh = mesh.GetComponent<MeshRenderer>().bounds;
                
        float divided = boundsMesh.size.magnitude;
        mesh.transform.localScale = Vector3.one * (1/divided) * max;
    }
    IEnumerator FollowCharacterHead(GameObject mesh, Transform target)
    {
        // Moves the mesh toward one unit above the target each frame, by about ten times deltaTime
        // of the remaining gap; the loop ends once the mesh is destroyed.
        while(mesh != null)
        {
            mesh.transform.position = Vector3.Lerp(mesh.transform.position, 
            target.position + Vector3.up, Time.deltaTime * 10);
            yield return null;
        }
    }
    public GameObject DrawItemMesh(OobletsItem itm, int variation, bool allowSparkle = false)
    {
        GameObject returner = null;

        // Picks the mesh setup in order: replacement texture, then replacement material, otherwise
        // the default swatch. Sparkle is added only when allowed and when the item is precious or
        // rare.
        if(itm.useReplacementTexture)
        {
            returner = MakeMesh(itm.GetMesh(variation), itm.GetTexture());
        }
        else if (itm.useReplacementMaterial)
        {
            returner = MakeMesh_CustomMaterial(itm.GetMesh(variation), itm.replacementMaterial);
        }
        else {
            returner = MakeMesh(itm.GetMesh(variation));
        }

        if(itm.PreciousOrRare() && allowSparkle) {
            StaticPickup.SparkleItem(returner, itm);
        }
        return returner;
    }
    IEnumerator MeshItemGet_Routine(GameObject msh, Transform target, float scaleFactor = 0.4f, float holdTime = 0.6f)
    {
        // Runs the full get animation: follow the target, size to headItemScale, spin, and grow
        // from scaleFactor to full size with a 0.25 s BackOut tween. Then bounce with clip 2, hold
        // for holdTime scaled seconds, spawn a poof, shrink to zero over 0.15 s and destroy, which
        // also ends the follow coroutine.
        StartCoroutine(FollowCharacterHead(msh,target));
        

        //mesh sizing
        MaxBoundsMesh(msh,NumberLibrary.Get().headItemScale);

        //start animating here
        Vector3 ourPreviousScale= msh.transform.localScale;
        msh.AddComponent<SpinAThing>().speed = -120;
        
        msh.transform.position = target.position + Vector3.up;
        msh.transform.localScale = ourPreviousScale * scaleFactor;
        var tween = msh.transform.ZKlocalScaleTo(ourPreviousScale, 0.25f).setEaseType(EaseType.BackOut);
        tween.start();
        while(tween.isRunning())
        {
            yield return null;
        };
        BounceObject(2,msh.transform);
        yield return new WaitForSeconds(holdTime);
        Instantiate(GraphicsLibrary.Get().getPoof, msh.transform.position, Quaternion.identity);
        tween = msh.transform.ZKlocalScaleTo(Vector3.zero, 0.15f).setEaseType(EaseType.SineIn);
        tween.start();
        while(tween.isRunning())
        {
            yield return null;
        };
        
        Destroy(msh);
    }
    IEnumerator NewItemGet_Routine(OobletsItem itm, Transform target, int variation)
    {
        GameObject msh = DrawItemMesh(itm, variation);
        // Yields on the nested routine, so this coroutine finishes only once the mesh is gone.
        yield return StartCoroutine(MeshItemGet_Routine(msh, target));
    }
    IEnumerator NewItemGetBattle_Routine(OobletsItem itm, Transform target, int variation)
    {
        GameObject msh = DrawItemMesh(itm, variation);
        yield return StartCoroutine(MeshItemGet_Routine(msh, target, 0.8f, 1.5f));
    }

    /// <summary>
    /// A single Animation, built on first use and shared by every BounceObject call, so only one
    /// bounce runs at a time.
    /// </summary>
    Animation bouncer;
    public void BounceObject(int clip, Transform bouncethis)
    {
        if(bouncer == null) {
            bouncer = Instantiate(OobletLibrary.Get().rootBouncer).GetComponent<Animation>();
        }
        // clip indexes OobletLibrary's clip array.
        I().Bounce(OobletLibrary.Get().clips[clip],bouncer, bouncethis);
    }
    public static Bounds GetRotatedBounds (Transform tr, Vector3 center, Vector2 rectangleSize, float height) 
    {
        // Builds a world-space, axis-aligned box around a rotated box given in tr's local space.
        // The eight corners of a rectangleSize.x by height by rectangleSize.y box centred at
        // center are transformed by tr's matrix and encapsulated, starting from a zero-size box at
        // the first corner.
        Matrix4x4 trMatrix = tr.localToWorldMatrix;

        Bounds returner = new Bounds(trMatrix.MultiplyPoint3x4(center + (new Vector3(-rectangleSize.x,-height,-rectangleSize.y) * 0.5f)), Vector3.zero);
        returner.Encapsulate(trMatrix.MultiplyPoint3x4(center + (new Vector3(rectangleSize.x,-height,-rectangleSize.y) * 0.5f)));
        returner.Encapsulate(trMatrix.MultiplyPoint3x4(center + (new Vector3(rectangleSize.x,-height,rectangleSize.y) * 0.5f)));
        returner.Encapsulate(trMatrix.MultiplyPoint3x4(center + (new Vector3(-rectangleSize.x,-height,rectangleSize.y) * 0.5f)));
        returner.Encapsulate(trMatrix.MultiplyPoint3x4(center + (new Vector3(-rectangleSize.x,height,-rectangleSize.y) * 0.5f)));
        returner.Encapsulate(trMatrix.MultiplyPoint3x4(center + (new Vector3(rectangleSize.x,height,-rectangleSize.y) * 0.5f)));
        returner.Encapsulate(trMatrix.MultiplyPoint3x4(center + (new Vector3(rectangleSize.x,height,rectangleSize.y) * 0.5f)));
        returner.Encapsulate(trMatrix.MultiplyPoint3x4(center + (new Vector3(-rectangleSize.x,height,rectangleSize.y) * 0.5f)));

        return returner;
    }
}
