using UnityEngine;

/// <summary>The Performer framework's cube test: a GameObject holding Performer and CubeTest, and the prefabs its
/// factories load by path (the "cast" and "activities" roots CubeTest names).</summary>
static class CubeTestScene
{
    public static void Register()
    {
        Engine.RegisterScene("CubeTest", Build);
        Resources.RegisterPrefab("cast/cube", () => new GameObject("cube").AddComponent<CubeState>().gameObject);
        Resources.RegisterPrefab("activities/Translate", () => new GameObject("Translate").AddComponent<TranslateActivity>().gameObject);
    }

    static void Build()
    {
        GameObject test = new GameObject("CubeTest");
        test.AddComponent<Performer>();
        test.AddComponent<CubeTest>();
    }
}
