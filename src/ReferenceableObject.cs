/*
 * Gives assets a string UUID as their identity: equality compares UUIDs instead of references, and
 * helpers extract the UUID's digits, its letters or its first digit for IDs and seeds.
 */
using UnityEngine;

public class ReferenceableObject : ScriptableObject
{
    public string referenceUUID;
    public long newnessDate;
    public bool legacyUnusedAsset;

    public int idWithoutLetters
    {
        get
        {
            // Collects digits in order until seven are held, then parses them, so
            // "a1b2c3d4e5f6g7h8" gives 1234567; throws when the UUID has no digits.
            string digits = "";
            for (int i = 0; i < referenceUUID.Length; i++)
            {
                if (digits.Length > 6)
                    break;

                char ch = referenceUUID[i];
                if (char.IsNumber(ch))
                    digits += ch.ToString();
            }
            return int.Parse(digits);
        }
    }

    public string idWithoutNumbers
    {
        get
        {
            string letters = "";
            for (int i = 0; i < referenceUUID.Length; i++)
            {
                char ch = referenceUUID[i];
                if (char.IsLetter(ch))
                    letters += ch.ToString();
            }
            return letters;
        }
    }

    internal int SeedFromUuid()
    {
        // Returns the first digit as 0 to 9, or -1 when none exists.
        int seed = -1;
        for (int i = 0; i < referenceUUID.Length; i++)
        {
            if (int.TryParse(referenceUUID[i].ToString(), out seed))
                return seed;
        }
        return -1;
    }

    public static bool operator ==(ReferenceableObject lhs, ReferenceableObject rhs)
    {
        // Casting to object avoids recursing into this operator; a null side compares as an empty
        // UUID.
        string left = (object)lhs == null ? "" : lhs.referenceUUID;
        string right = (object)rhs == null ? "" : rhs.referenceUUID;
        return left == right;
    }

    public static bool operator !=(ReferenceableObject lhs, ReferenceableObject rhs)
    {
        return !(lhs == rhs);
    }

    public override bool Equals(object other)
    {
        return this == (ReferenceableObject)other;
    }
}
