/*
 * Holds editor-side settings for saving one class's fields: the per-field choices, a template text
 * asset, the class name and type, and extra declaration text.
 */
using UnityEngine;

public class TestSavingSingleObject : ScriptableObject
{
    [System.Serializable]
    public class SaveFieldHelper
    {
        public enum HolderType { single, list, array };
        public enum SaveType { value, saveReference, saveObject, enumInt }

        public string fieldName;
        public bool doSave;
        public bool decided;
        public string overrideSaveName;
        public string type;
        public HolderType holderType;
        public SaveType saveType;
    }

    public SaveFieldHelper[] fields;    
    public TextAsset saveTemplate;
    public string className;
    public string classType;
    [TextArea]
    public string supplementalDeclarations; //declare constants and stuff...but also MonoBehaviours?IE
}
