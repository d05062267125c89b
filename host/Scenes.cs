using UnityEngine;

/// <summary>The scenes and prefabs the game loads by name, with only the objects, components and inspector
/// values its code looks up. Engine scenes are not rebuilt; missing art is a blank placeholder.</summary>
static class Scenes
{
    public const string Copyright = "Copyright (c) the makers of this story app";

    public static void Register()
    {
        Engine.RegisterScene("HomeScreen", BuildHome);
        Engine.RegisterScene("Backdrop", () => BuildBackdrop(false));
        Engine.RegisterScene("CharacterTester", BuildCharacterTester);
        CubeTestScene.Register();
        Actors.Register();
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

    /// <summary>The plug-in and the native bridge's objects, kept across scene loads.</summary>
    static void BuildPlugins()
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
    }

    static void BuildHome()
    {
        BuildPlugins();
        GameObject home = Root("HomeScreen");
        MainCamera(home);
        Child(home, "LayoutValues").AddComponent<LayoutValues>();
        GiraffeHomeAppState state = home.AddComponent<GiraffeHomeAppState>();
        state.CreateScene = "Backdrop";
        state.CopyrightNotice = Copyright;
        home.SetActive(true);
    }

    /// <summary>The 3D tester, started on its own: the story scene with CharacterTesterAppState and
    /// TwoDimensionInteractionOnly left false. Its state object keeps the name "Backdrop", which the native
    /// bridge's answers and the home scene look up.</summary>
    static void BuildCharacterTester()
    {
        BuildPlugins();
        BuildBackdrop(true);
    }

    /// <summary>The story scene: the story, the set, the services the story state needs enabled first, then
    /// the "Backdrop" state object with its camera, layout values and the first character.</summary>
    static void BuildBackdrop(bool tester)
    {
        new GameObject("ServerMessageController").AddComponent<ServerMessageController>();
        new GameObject("TTSCache").AddComponent<TTSCache>();

        GameObject story = Root("GiraffeStory");
        story.AddComponent<Story>();
        GameObject block = Child(story, "Block");
        block.AddComponent<StoryBlock>();
        // The speech does not hold up the mood and the gesture: they start with it, and the mood's gestures
        // fall within its length. The line a new story says is the story controller's default message, which
        // the keyboard clears before editing.
        TextEvent text = block.AddComponent<TextEvent>();
        text.Blocking = false;
        text.Text = "Hello there! Tap on the speech bubble to tell me what to say. You can type your text or record your own voice!";
        block.AddComponent<RecordedVoiceEvent>().Blocking = false;
        block.AddComponent<MoodControl>().Mood = "neutral";
        block.AddComponent<AnimationEvent>();
        story.SetActive(true);

        // The painted surface is a child of "Set": with camera support the set moves under the camera.
        GameObject set = Root("Set");
        GameObject surface = Child(set, "Surface");
        surface.AddComponent<MeshFilter>();
        surface.AddComponent<MeshRenderer>().material = new Material(Shader.Find("Mobile/Diffuse"));
        set.AddComponent<CameraTexture>().Surface = surface.transform;
        set.AddComponent<TextureSelector>().Surface = surface.transform;
        BrushCanvasEffect brush = set.AddComponent<BrushCanvasEffect>();
        brush.Surface = surface.transform;
        brush.drawShader = Shader.Find("Brush/Draw");
        brush.eraseShader = Shader.Find("Brush/Erase");
        brush.clearShader = Shader.Find("Brush/Clear");
        brush.backgroundShader = Shader.Find("Brush/Background");
        brush.brushTexture = new Texture2D(64, 64) { name = "brush" };
        set.SetActive(true);

        GameObject shadow = new GameObject("CharacterShadowPlane");
        // The floor the characters stand and are dragged on: its top face is y = 0.
        BoxCollider ground = new GameObject("Ground").AddComponent<BoxCollider>();
        ground.center = new Vector3(0, -0.05f, 0);
        ground.size = new Vector3(40, 0.1f, 40);
        VideoRecorderCamera();

        GameObject backdrop = Root("Backdrop");
        Camera cam = MainCamera(backdrop);
        cam.transform.position = new Vector3(0, 2.4f, -4);
        cam.transform.rotation = Quaternion.Euler(20, 0, 0);
        Child(backdrop, "LayoutValues").AddComponent<LayoutValues>();
        GameObject actor = (GameObject)Object.Instantiate(Resources.Load("Actors/" + Actors.Names[0]), backdrop.transform);
        actor.name = Actors.Names[0];
        actor.transform.rotation = Quaternion.Euler(0, 180, 0);
        actor.AddComponent<FollowedObject>().LockedObject = shadow;
        backdrop.AddComponent<AccelerometerInput>();
        CameraInteractor interactor = backdrop.AddComponent<CameraInteractor>();
        interactor.targetCamera = cam.gameObject;
        interactor.pinchSpeed = 0.01f; // a 200-pixel pinch moves the camera 2 m
        GiraffeAppState state = tester ? backdrop.AddComponent<CharacterTesterAppState>() : backdrop.AddComponent<GiraffeAppState>();
        state.HomeScreenSceneName = "HomeScreen";
        state.availableCharactersNames.AddRange(Actors.Names);
        state.selectionGizmo = Child(backdrop, "SelectionGizmo");
        state.TwoDimensionInteractionOnly = !tester;
        backdrop.SetActive(true);
    }

    /// <summary>The camera that records the story for export: it follows the main camera while recording and
    /// draws nothing otherwise; the post-roll still closes each video.</summary>
    static void VideoRecorderCamera()
    {
        Camera cam = new GameObject("VideoRecorder").AddComponent<Camera>();
        cam.clearFlags = CameraClearFlags.Nothing;
        cam.cullingMask = 0;
        VideoRecorder recorder = cam.gameObject.AddComponent<VideoRecorder>();
        recorder.exportShader = Shader.Find("Hidden/VideoExport");
        recorder.yuvShader = Shader.Find("Hidden/RGBToYUV");
        recorder.PostRollImagePath = "Splashes/PostRoll";
        recorder.PostRollTime = 2;
    }
}
