using UnityEngine;

/// <summary>The character prefabs "Actors/&lt;name&gt;" with the rig the game's code finds.</summary>
static class Actors
{
    public static readonly string[] Names = { "sop-f", "sop-m" };

    public static void Register()
    {
    }
}
