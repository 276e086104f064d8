using System;

namespace BradeZo.Dispatch
{
    // Marks for the DPStruct properties that Tools.DPStruct collects by reflection
    // (GetFullPropertyList, GetPartPropertyList, GetUpdatePropertyList, GetOCKeyPropertyList,
    // GetUpdateKey3 for KeyLength).

    /// <summary>
    /// Saved with the full record.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class Full_PROPERTYAttribute : Attribute { }

    /// <summary>
    /// Saved with the partial record.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class Part_PROPERTYAttribute : Attribute { }

    /// <summary>
    /// Written when a record is updated.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class Update_PROPERTYAttribute : Attribute { }

    /// <summary>
    /// Part of the key that identifies a record of an observable collection.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class OCKey_PROPERTYAttribute : Attribute { }

    /// <summary>
    /// Length of a key column (char(KeyLength) in the SQL); -1 keeps the plain string type.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class KeyLengthAttribute : Attribute
    {
        public int KeyLength { get; }
        public KeyLengthAttribute(int keyLength)
        {
            KeyLength = keyLength;
        }
    }
}
