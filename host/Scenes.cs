using UnityEngine;

/// <summary>The scenes and prefabs the game loads by name, with only the objects, components and inspector
/// values its code looks up. Engine scenes are not rebuilt; missing art is a blank placeholder.</summary>
static class Scenes
{
    public const string Copyright = "Copyright (c) the makers of this story app";

    public static void Register()
    {
        Engine.RegisterScene("HomeScreen", BuildHome);
        Resources.RegisterPrefab("UI/ResourceLocator", () => new GameObject("ResourceLocator").AddComponent<ResourceLocator>().gameObject);
    }

    /// <summary>Builds the tree inactive and switches it on at the end, so every object exists before the
    /// first Awake, as when Unity loads a scene.</summary>
    static GameObject Root(string name)
    {
        GameObject g = new GameObject(name);
        g.SetActive(false);
        return g;
    }
    static GameObject Child(GameObject parent, string name)
    {
        GameObject g = new GameObject(name);
        g.transform.parent = parent.transform;
        return g;
    }
    static Camera MainCamera(GameObject parent)
    {
        GameObject g = Child(parent, "Main Camera");
        g.tag = "MainCamera";
        return g.AddComponent<Camera>();
    }

    static void BuildHome()
    {
        if (GameObject.Find("FingerGestures") == null)
        {
            GameObject fg = new GameObject("FingerGestures");
            fg.AddComponent<FingerGestures>();
            Object.DontDestroyOnLoad(fg);
        }
        if (GameObject.Find(Device.Phone.GateObject) == null)
        {
            GameObject gate = new GameObject(Device.Phone.GateObject);
            gate.AddComponent<UnityGate>().copyShader = Shader.Find("Hidden/Copy");
            Object.DontDestroyOnLoad(gate);
        }

        GameObject home = Root("HomeScreen");
        MainCamera(home);
        Child(home, "LayoutValues").AddComponent<LayoutValues>();
        GiraffeHomeAppState state = home.AddComponent<GiraffeHomeAppState>();
        state.CreateScene = "Backdrop";
        state.CopyrightNotice = Copyright;
        home.SetActive(true);
    }
}
