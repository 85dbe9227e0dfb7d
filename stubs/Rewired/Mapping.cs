// Stand-in for Rewired's action and category data (InputAction, InputCategory, ReInput.mapping), written from how src/ calls them.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace Rewired
{
    public class InputAction
    {
        public int id { get; internal set; }
        public string name { get; internal set; }
        public string descriptiveName { get; internal set; }
        public string positiveDescriptiveName { get; internal set; }
        public string negativeDescriptiveName { get; internal set; }
        public InputActionType type { get; internal set; }
        internal int categoryId { get; set; }
    }

    public class InputCategory
    {
        public int id { get; internal set; }
        public string name { get; internal set; }
        public string descriptiveName { get; internal set; }
        public string tag { get; internal set; }
    }

    public static partial class ReInput
    {
        /// <summary>
        /// The actions and categories of the input data. They start as the fields that carry
        /// Rewired.Dev.ActionIdFieldInfo in the loaded assemblies (src/RewiredConsts): field name =
        /// action name, friendlyName = descriptive name, categoryName = category. The host may
        /// refine an action with DefineAction (stand-in only).
        /// </summary>
        public sealed class MappingHelper
        {
            readonly List<InputAction> actions = new List<InputAction>();
            readonly List<InputCategory> categories = new List<InputCategory>();
            readonly HashSet<Assembly> scannedAssemblies = new HashSet<Assembly>();
            int assemblyCount;

            /// <summary>
            /// Rewired takes its actions and categories from the data set up in its own editor;
            /// this stub builds them by reflection instead, and rescans only when the count of
            /// loaded assemblies changes, so constants in an assembly loaded later show up on the
            /// next lookup.
            /// </summary>
            void EnsureScanned()
            {
                Assembly[] loaded = AppDomain.CurrentDomain.GetAssemblies();
                if (loaded.Length == assemblyCount) return;
                assemblyCount = loaded.Length;
                foreach (Assembly asm in loaded)
                {
                    if (!scannedAssemblies.Add(asm) || asm.IsDynamic) continue;
                    string asmName = asm.GetName().Name ?? "";
                    if (asmName.StartsWith("System") || asmName.StartsWith("Microsoft") || asmName == "netstandard" || asmName == "mscorlib") continue;
                    Type[] types;
                    try { types = asm.GetTypes(); }
                    catch (ReflectionTypeLoadException e) { types = Array.FindAll(e.Types, t => t != null); }
                    catch { continue; }
                    foreach (Type t in types)
                    {
                        FieldInfo[] fields;
                        try { fields = t.GetFields(BindingFlags.Public | BindingFlags.Static | BindingFlags.DeclaredOnly); }
                        catch { continue; }
                        foreach (FieldInfo f in fields)
                        {
                            if (!f.IsLiteral || f.FieldType != typeof(int)) continue;
                            Dev.ActionIdFieldInfoAttribute info;
                            try { info = f.GetCustomAttribute<Dev.ActionIdFieldInfoAttribute>(); }
                            catch { continue; }
                            if (info == null) continue;
                            int id = (int)f.GetRawConstantValue();
                            if (FindAction(id) != null) continue;
                            DeclareCategory(t, info.categoryName);
                            // Every scanned action becomes a Button, whereas Rewired keeps each
                            // action's own type, so an axis action here is only an Axis after
                            // DefineAction sets it.
                            AddAction(id, f.Name, InputActionType.Button, info.categoryName, info.friendlyName);
                        }
                    }
                }
            }

            InputAction FindAction(int id)
            {
                for (int i = 0; i < actions.Count; i++) if (actions[i].id == id) return actions[i];
                return null;
            }

            static string Sanitize(string text)
            {
                var sb = new System.Text.StringBuilder();
                foreach (char c in text) sb.Append(char.IsLetterOrDigit(c) ? c : '_');
                return sb.ToString();
            }

            /// <summary>
            /// The exported constants file lists the map categories beside the actions (a static
            /// class "Category" of int ids, named by the category's name). An action's
            /// categoryName is the category's descriptive name: it matches the constant whose name
            /// is the sanitized text, or else the one that begins its first word or is one of its
            /// words ("Developer Controls" → Dev, "UI Navigation" → Navigation).
            /// </summary>
            void DeclareCategory(Type actionsClass, string descriptive)
            {
                if (string.IsNullOrEmpty(descriptive)) return;
                foreach (InputCategory c in categories) if (c.descriptiveName == descriptive) return;
                Type holder = actionsClass.DeclaringType;
                Type categoryClass = holder != null
                    ? holder.GetNestedType("Category")
                    : actionsClass.Assembly.GetType(string.IsNullOrEmpty(actionsClass.Namespace) ? "Category" : actionsClass.Namespace + ".Category");
                if (categoryClass == null) return;
                string sanitized = Sanitize(descriptive);
                string[] words = descriptive.Split(' ');
                FieldInfo match = null;
                foreach (FieldInfo f in categoryClass.GetFields(BindingFlags.Public | BindingFlags.Static))
                {
                    if (!f.IsLiteral || f.FieldType != typeof(int)) continue;
                    if (f.Name == sanitized) { match = f; break; }
                    if (match == null && (words[0].StartsWith(f.Name, StringComparison.Ordinal) || Array.IndexOf(words, f.Name) >= 0)) match = f;
                }
                if (match == null) return;
                string name = match.Name == sanitized ? descriptive : match.Name;
                categories.Add(new InputCategory { id = (int)match.GetRawConstantValue(), name = name, descriptiveName = descriptive, tag = string.Empty });
            }

            InputCategory GetOrAddCategory(string descriptive)
            {
                // An unknown name makes a new category here, with an id one above the highest so
                // far, whereas Rewired only has the categories defined in its input data.
                if (string.IsNullOrEmpty(descriptive)) descriptive = "Default";
                foreach (InputCategory c in categories) if (c.descriptiveName == descriptive || c.name == descriptive) return c;
                int id = 0;
                foreach (InputCategory c in categories) if (c.id >= id) id = c.id + 1;
                var cat = new InputCategory { id = id, name = descriptive, descriptiveName = descriptive, tag = string.Empty };
                categories.Add(cat);
                return cat;
            }

            InputAction AddAction(int id, string name, InputActionType type, string categoryName, string descriptiveName)
            {
                InputCategory cat = GetOrAddCategory(categoryName);
                var a = FindAction(id);
                if (a == null) { a = new InputAction(); actions.Add(a); }
                a.id = id;
                a.name = name;
                a.type = type;
                a.categoryId = cat.id;
                a.descriptiveName = string.IsNullOrEmpty(descriptiveName) ? name : descriptiveName;
                a.positiveDescriptiveName = a.descriptiveName + " +";
                a.negativeDescriptiveName = a.descriptiveName + " -";
                return a;
            }

            /// <summary>Stand-in only: adds or replaces an action of the input data.</summary>
            public InputAction DefineAction(int id, string name, InputActionType type, string categoryName, string descriptiveName = null)
            {
                EnsureScanned();
                return AddAction(id, name, type, categoryName, descriptiveName);
            }

            public IList<InputCategory> ActionCategories { get { EnsureScanned(); return categories.AsReadOnly(); } }

            public InputAction GetAction(int actionId) { EnsureScanned(); return FindAction(actionId); }

            public InputAction GetAction(string actionName)
            {
                EnsureScanned();
                foreach (InputAction a in actions) if (a.name == actionName) return a;
                return null;
            }

            public InputCategory GetActionCategory(string categoryName)
            {
                EnsureScanned();
                foreach (InputCategory c in categories) if (c.name == categoryName) return c;
                foreach (InputCategory c in categories) if (c.descriptiveName == categoryName) return c;
                return null;
            }

            public IEnumerable<InputAction> ActionsInCategory(string categoryName)
            {
                EnsureScanned();
                InputCategory cat = GetActionCategory(categoryName);
                if (cat == null) yield break;
                foreach (InputAction a in actions.ToArray()) if (a.categoryId == cat.id) yield return a;
            }
        }
    }
}
