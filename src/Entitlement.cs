/*
 * Defines keyed entitlements serialized with Json.NET, where the base class holds the key and an
 * unlocked flag and subclasses add their descriptive fields. A keyed entitlement starts unlocked
 * when Store.Enabled is false. Unlock only ever sets the flag to true. Because the flag is
 * JsonIgnore, it is not written out with the entitlement.
 */
using Newtonsoft.Json;

public class Entitlement
{
    string	mUniqueKey;
    bool    mIsUnlocked;

	/// <summary>
	/// Parameterless construction leaves the key null and the entitlement locked; the subclasses'
	/// public parameterless constructors chain to this one.
	/// </summary>
	protected Entitlement()
	{
	}

	protected Entitlement( string key )
	{
        mUniqueKey = key;
        mIsUnlocked = !Store.Enabled;
	}

    [JsonProperty("key")]
    public string Key
    {
        get { return mUniqueKey; }
        set { mUniqueKey = value; }
    }

    [JsonIgnore]
    public bool IsUnlocked
    {
        get { return mIsUnlocked; }
    }

    public void Unlock()
    {
        mIsUnlocked = true;
    }
    
    /// <summary>
    /// An overload rather than an override of object.Equals. The base version is false for every
    /// argument, itself included, and only CharacterPartEntitlement overrides it.
    /// </summary>
    virtual public bool Equals(Entitlement other)
    {
        return false; 
    }

    /// <summary>
    /// The base and the entitlements that do not override this return an empty key name.
    /// </summary>
    virtual public string GetKeyName()
    {
        return string.Empty;
    }
}

public class FeatureEntitlement : Entitlement
{
    public const string TYPE = "feature";

    string mName;

    public FeatureEntitlement()
    {
    }

    public FeatureEntitlement( string key, string name)
        :base(key)
    {
        mName = name;
    }

    [JsonProperty("name")]
    public string Name
    {
        get { return mName; }
        set { mName = value; }
    }
}

public class BackgroundEntitlement : Entitlement
{
    public const string TYPE = "background";

    public BackgroundEntitlement()
    {
    }

    public BackgroundEntitlement( string key)
        :base(key)
    {
    }
}

public class CharacterPartEntitlement : Entitlement
{
    public const string TYPE = "characterpart";

    string mSourceModel;
    string mBodypart;
    string mOption;
    string mColor;
    bool mHotspot;

    public CharacterPartEntitlement()
    {
    }

    public CharacterPartEntitlement(string key, string source, string bodypart, string option, string color, bool hotspot)
        :base(key)
    {
        mSourceModel = source;
        mBodypart = bodypart;
        mOption = option;
        mColor = color;
        mHotspot = hotspot;
    }

    [JsonProperty("source")]
    public string SourceModel
    {
        get { return mSourceModel; }
        set { mSourceModel = value; }
    }

    [JsonProperty("bodypart")]
    public string Bodypart
    {
        get { return mBodypart; }
        set { mBodypart = value; }
    }

    [JsonProperty("option")]
    public string Option
    {
        get { return mOption; }
        set { mOption = value; }
    }

    [JsonProperty("color")]
    public string Color
    {
        get { return mColor; }
        set { mColor = value; }
    }

    /// <summary>
    /// Not serialized, but still compared in Equals.
    /// </summary>
    [JsonIgnore]
    public bool Hotspot
    {
        get { return mHotspot; }
        set { mHotspot = value; }
    }

    /// <summary>
    /// Requires an exact runtime type match and compares every field except the key. A null other
    /// throws NullReferenceException at GetType.
    /// </summary>
    public override bool Equals(Entitlement other)
    {
        if (this.GetType() == other.GetType())
        {
            CharacterPartEntitlement cp = other as CharacterPartEntitlement;
            return (mSourceModel == cp.mSourceModel &&
                    mBodypart == cp.mBodypart &&
                    mOption == cp.mOption &&
                    mColor == cp.mColor &&
                    mHotspot == cp.mHotspot);
        }
        return false;
    }

    /// <summary>
    /// Joins four fields with dots, e.g. "m.head.hat.red"; null parts become empty, giving
    /// "m..hat.red".
    /// </summary>
    public override string GetKeyName()
    {
        return SourceModel + "." + Bodypart + "." + Option + "." + Color;
    }

}
