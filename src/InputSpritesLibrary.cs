/*
 * Maps Rewired controller elements to glyph sprites for on-screen prompts. Each ControllerEntry
 * lists hardware GUIDs and per-element GlyphEntry sprites. The static lookups resolve an action to
 * player 0's element map for the given controller, find the entry whose GUIDs contain the
 * controller's hardwareTypeGuid, and read the sprite by element id and axis range. Controllers
 * without a matching entry fall back to the first entry, reached through the controller's first
 * template. The asset is reached via DataLibrary, and AddControllerToLibrary and
 * CreateGenericController grow its entry array at runtime.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using Rewired;

public class InputSpritesLibrary : ScriptableObject
{

    [SerializeField]
    public ControllerEntry[] controllerEntries;
    /// <summary>
    /// One known controller layout; lookups find it by any of its GUIDs, and ignore makes the
    /// static sprite lookup skip it.
    /// </summary>
    [System.Serializable]
    public class ControllerEntry
    {
        public string name;
        public string[] guids;
        public GlyphEntry[] glyphs;
        public bool ignore;

        /// <summary>
        /// Returns the first glyph whose element id matches, resolved for the axis range; returns
        /// null if the glyph array is unset, and errorSprite when no id matches.
        /// </summary>
        public Sprite GetGlyph(int elementIdentifierId, AxisRange axisRange)
        {
            if (glyphs == null) return null;
            for (int i = 0; i < glyphs.Length; i++)
            {
                if (glyphs[i] == null) continue;
                if (glyphs[i].elementIdentifierId == elementIdentifierId)
                {
                    return glyphs[i].GetGlyph(axisRange, name);
                }
            }
            return Get().errorSprite;
        }

        /// <summary>
        /// Matches by element name instead of id, as used by GetSpriteDirect; the first name match
        /// wins.
        /// </summary>
        public Sprite GetGlyphDirect(string elementName, AxisRange axisRange)
        {
            for (int i = 0; i < glyphs.Length; i++)
            {
                if (glyphs[i] == null) continue;
                if (glyphs[i].elementName != elementName) continue;
                return glyphs[i].GetGlyph(axisRange, name);
            }
            return Get().errorSprite;
        }

        public GlyphEntry GetGlyphEntry(int elementIdentifierId, AxisRange axisRange)
        {
            if (glyphs == null) return null;
            for (int i = 0; i < glyphs.Length; i++)
            {
                if (glyphs[i] == null) continue;
                if (glyphs[i].elementIdentifierId == elementIdentifierId)
                {
                    return glyphs[i];
                }
            }
            return null;
        }

        /// <summary>
        /// Compares the search string exactly against each stored GUID; expects guids to be set.
        /// </summary>
        public bool ContainsGUID(string searchGuid)
        {
            for (int i = 0; i < guids.Length; i++)
            {
                if (guids[i].Equals(searchGuid))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Returns a new array rather than changing guids, so callers must assign the result; for
        /// example, ["a"] plus "b" gives ["a","b"], and an unset guids array gives just ["b"].
        /// </summary>
        public string[] AddGuid(string newGuid)
        {
            if (guids == null) return new string[] { newGuid };
            string[] newGuids = new string[guids.Length + 1];
            guids.CopyTo(newGuids, 0);
            newGuids[guids.Length] = newGuid;
            return newGuids;
        }
    }

    [System.Serializable]
    public class GlyphEntry
    {
        public string elementName;
        public string visualName;
        public int elementIdentifierId;
        public Sprite glyph;
        public Sprite glyphPos, glyphNeg;

        /// <summary>
        /// Full always uses glyph, while Positive and Negative prefer their directional sprite and
        /// fall back to glyph; a null result is logged and replaced by missingSprite, so unfilled
        /// entries still show something.
        /// </summary>
        public Sprite GetGlyph(AxisRange axisRange, string controllerName)
        {
            Sprite retVal = null;

            switch (axisRange)
            {
                case AxisRange.Full:
                    retVal = glyph;
                    break;

                case AxisRange.Positive:
                    retVal = glyphPos != null ? glyphPos : glyph;
                    break;

                case AxisRange.Negative:
                    retVal = glyphNeg != null ? glyphNeg : glyph;
                    break;
            }
            if (retVal == null)
            {
                Debug.Log("<color=red>Missing element " + elementName + " on " + controllerName + "</color>");
                return Get().missingSprite;
            }
            return retVal;
        }
    }

    [Header("Mouse Sprites")]
    public Sprite leftClickSprite;
    public Sprite rightClickSprite;

    [Header("Warning Sprites")]
    public Sprite errorSprite;
    public Sprite missingSprite;

    [Header("Keyboard Sprite Generation")]
    public GameObject textPrefab;
    public Sprite[] emptyKeySprites;

    public static Sprite GetErrorSprite()
    {
        return Get().errorSprite;
    }

    public static Sprite GetClickSprite(bool isLeftClick)
    {
        return isLeftClick ? Get().leftClickSprite : Get().rightClickSprite;
    }

    public static InputSpritesLibrary Get()
    {
        return DataLibrary.Get().inputSpritesLibrary;
    }

    /// <summary>
    /// Resolves the action to an element map on player 0's maps for this controller, then to a
    /// sprite. Failures before the entry lookup return errorSprite, while failures on the template
    /// path return null.
    /// </summary>
    public static Sprite GetGlyph(Controller controller, InputAction action, AxisRange axisRange)
    {
        //Gets a sprite for a specified controller and action
        if (controller == null || action == null) return Get().errorSprite;

        ActionElementMap map = null;
        // Buttons and full-axis requests take the first map for the action; half-axis requests
        // scan all maps for one whose axis contribution matches the wanted pole.
        if(action.type == InputActionType.Button || axisRange == AxisRange.Full)
        {
            map = ReInput.players.GetPlayer(0).controllers.maps.GetFirstElementMapWithAction(controller, action.id, true);
        }
        else
        {
            //Selecting the right item
            List<ActionElementMap> mapByActionId = new List<ActionElementMap>();
            ReInput.players.GetPlayer(0).controllers.maps.GetElementMapsWithAction(controller, action.id, true, mapByActionId);
            foreach (ActionElementMap a in mapByActionId)
            {
                // Only reached for non-Full ranges, so anything other than Positive means the
                // negative pole.
                Pole p = axisRange == AxisRange.Positive ? Pole.Positive : Pole.Negative;
                if(a.axisContribution == p){
                    map = a;
                    break;
                }
            }
        }
        

        if(map == null)
        {
            return Get().errorSprite;
        }

       

        ControllerEntry controllerEntry = null;
        for (int i = 0; i < Get().controllerEntries.Length; i++)
        {
            // Ignored entries are skipped here, so their GUIDs fall through to the template path.
            if (Get().controllerEntries[i].ignore) continue;
            if (Get().controllerEntries[i].ContainsGUID(controller.hardwareTypeGuid.ToString()))
            {
                controllerEntry = Get().controllerEntries[i];
                break;
            }
        }

        if(controllerEntry != null)
        {
            // Uses the map's own element id and axis range, not the requested range.
            return controllerEntry.GetGlyph(map.elementIdentifierId, map.axisRange);
        }
        else
        {
            // With no matching entry, the first library entry is used with template element ids
            // instead of hardware ids.
            controllerEntry = Get().controllerEntries[0];
            if (controller.templateCount == 0) return null;
            IControllerTemplate template = controller.Templates[0];
            // Only a template with this hard-coded type GUID is accepted; any other template gives
            // null.
            if (template.typeGuid.ToString() != "83b427e4-086f-47f3-bb06-be266abd1ca5") return null;

            List<ControllerTemplateElementTarget> targets = new List<ControllerTemplateElementTarget>();
            if (template.GetElementTargets(map, targets) == 0) return null;

            ControllerTemplateElementTarget target = targets[0];

            // Takes only the first target the template maps the element to.
            return controllerEntry.GetGlyph(target.element.id, target.axisRange);
        }
    }

    /// <summary>
    /// Linear search by exact name; the first match is returned through the out parameter.
    /// </summary>
    public static bool GetControllerEntryByName(string controllerName, out ControllerEntry controller)
    {
        for (int i = 0; i < Get().controllerEntries.Length; i++)
        {
            ControllerEntry c = Get().controllerEntries[i];
            if (c.name == controllerName)
            {
                controller = c;
                return true;
            }
        }
        controller = null;
        return false;
    }

    public static Sprite GetSpriteDirect(string controllerName, string elementName, AxisRange axisRange = AxisRange.Full)
    {
        ControllerEntry controller = null;
        if (!GetControllerEntryByName(controllerName, out controller))
        {
            return Get().errorSprite;
        }

        return controller.GetGlyphDirect(elementName, axisRange);
    }

    /// <summary>
    /// Does nothing if any entry, ignored or not, already holds the controller's hardware GUID.
    /// Otherwise it appends an entry with one GUID and a glyph per element that carries an id and
    /// name but no sprites, so its lookups return missingSprite until sprites are set. The asset's
    /// array is replaced, not edited in place.
    /// </summary>
    public static void AddControllerToLibrary(Controller gottenController)
    {

        List<ControllerEntry> newControllerEntries = new List<ControllerEntry>(Get().controllerEntries);
        foreach(ControllerEntry e in newControllerEntries)
        {
            if(e.ContainsGUID(gottenController.hardwareTypeGuid.ToString()))
            {
                return;
            }
        }

        //Not found, append the gotc onto the library
        ControllerEntry newEntry = new ControllerEntry();
        newEntry.name = gottenController.name;
        newEntry.guids = newEntry.AddGuid(gottenController.hardwareTypeGuid.ToString());

        List<GlyphEntry> glyphs = new List<GlyphEntry>();
        foreach(Controller.Element e in gottenController.Elements)
        {
            GlyphEntry g = new GlyphEntry();
            g.elementIdentifierId = e.id;
            g.elementName = e.elementIdentifier.name;
            glyphs.Add(g);
        }

        newEntry.glyphs = glyphs.ToArray();

        newControllerEntries.Add(newEntry);
        Get().controllerEntries = newControllerEntries.ToArray();
    }

    /// <summary>
    /// Uses the same map and entry resolution as GetGlyph, but returns the GlyphEntry itself,
    /// returns null on every failure, and does not skip ignored entries.
    /// </summary>
    public static GlyphEntry GetActionGlyphEntry(Controller controller, InputAction action, AxisRange axisRange)
    {
        if (controller == null || action == null) return null;
        ActionElementMap map = null;

        if (action.type == InputActionType.Button || axisRange == AxisRange.Full)
        {
            map = ReInput.players.GetPlayer(0).controllers.maps.GetFirstElementMapWithAction(controller, action.id, true);
        }
        else
        {
            //Selecting the right item
            List<ActionElementMap> mapByActionId = new List<ActionElementMap>();
            ReInput.players.GetPlayer(0).controllers.maps.GetElementMapsWithAction(controller, action.id, true, mapByActionId);
            foreach (ActionElementMap a in mapByActionId)
            {
                Pole p = axisRange == AxisRange.Positive ? Pole.Positive : Pole.Negative;
                if (a.axisContribution == p)
                {
                    map = a;
                    break;
                }
            }
        }
        if (map == null)
        {
            return null;
        }

        ControllerEntry controllerEntry = null;
        for (int i = 0; i < Get().controllerEntries.Length; i++)
        {
            ControllerEntry ce = Get().controllerEntries[i];
            if (ce.ContainsGUID(controller.hardwareTypeGuid.ToString()))
            {
                controllerEntry = Get().controllerEntries[i];
                break;
            }
        }
        if (controllerEntry != null)
        {
            return controllerEntry.GetGlyphEntry(map.elementIdentifierId, map.axisRange);
        }
        else
        {
            controllerEntry = Get().controllerEntries[0];
            if (controller.templateCount == 0) return null;
            IControllerTemplate template = controller.Templates[0];
            if (template.typeGuid.ToString() != "83b427e4-086f-47f3-bb06-be266abd1ca5") return null;

            List<ControllerTemplateElementTarget> targets = new List<ControllerTemplateElementTarget>();
            if (template.GetElementTargets(map, targets) == 0) return null;

            ControllerTemplateElementTarget target = targets[0];
            return controllerEntry.GetGlyphEntry(target.element.id, target.axisRange);
        }
    }

    /// <summary>
    /// Works like AddControllerToLibrary but is keyed by the first template's type GUID rather than
    /// the hardware GUID, is named Generic Controller, and names glyphs by template descriptive
    /// names; controllers without templates are left out.
    /// </summary>
    void CreateGenericController(Joystick gottenController)
    {
        if (gottenController.templateCount == 0) return;
        IControllerTemplate template = gottenController.Templates[0];

        List<ControllerEntry> newControllerEntries = new List<ControllerEntry>(Get().controllerEntries);
        foreach (ControllerEntry e in newControllerEntries)
        {
            if (e.ContainsGUID(template.typeGuid.ToString()))
            {
                return;
            }
        }

        ControllerEntry newEntry = new ControllerEntry();
        newEntry.name = "Generic Controller";
        newEntry.guids = newEntry.AddGuid(template.typeGuid.ToString());

        List<GlyphEntry> glyphs = new List<GlyphEntry>();
        foreach (IControllerTemplateElement e in template.elements)
        {
            GlyphEntry g = new GlyphEntry();
            g.elementIdentifierId = e.id;
            g.elementName = e.descriptiveName;
            glyphs.Add(g);
        }

        newEntry.glyphs = glyphs.ToArray();


        newControllerEntries.Add(newEntry);
        Get().controllerEntries = newControllerEntries.ToArray();
    }
}
