/*
 * Builds two character prefabs, each a full rig, and registers a factory for each one and for each
 * part option under "Actors/" resource paths. The Models table drives all of it. Its bone lists
 * name transforms in the tree BuildActor makes, and its option strings give both the option prefab
 * names and the colours BuildOption turns into textures and palettes. BuildActor calls BuildOption
 * for each part's first option and binds that mesh to bones found by name. Register must run
 * before any of these paths are loaded.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>The character prefabs "Actors/&lt;name&gt;" with the rig the game's code finds: the components, the bones
/// under "master", "HeadCollider", the parts under "Container/dst:geometry_gr" with their option prefabs
/// "Actors/&lt;name&gt;/&lt;part&gt;/&lt;option&gt;", the skin palette and placeholder clips named as the code classifies them.</summary>
static class Actors
{
    /// <summary>
    /// The keys into Models; each name needs an entry there, or Register throws on the lookup. The
    /// story scene instantiates the first one.
    /// </summary>
    public static readonly string[] Names = { "sop-f", "sop-m" };

    /// <summary>
    /// The Unity layer index set on both the root and the head collider.
    /// </summary>
    public const int PickLayer = 8;
    /// <summary>
    /// Both the name of the head bone and the whole bone list of each hair part, which therefore
    /// binds to that one bone.
    /// </summary>
    const string Skull = "skullbase";
    /// <summary>
    /// Each mood gives a 4-second idle clip "idle-&lt;mood&gt;-01", so "neutral" yields the
    /// "idle-neutral-01" that BuildActor makes the default clip.
    /// </summary>
    static readonly string[] Moods = { "neutral", "joy", "sadness", "surprise", "anger", "fear", "disgust" };
    /// <summary>
    /// Each viseme becomes a 1-second clamped pose clip of exactly this name.
    /// </summary>
    static readonly string[] Visemes =
    {
        "Aa", "Ae_Ax_Ah", "Ao", "Aw", "Ay", "D_T_N", "Er", "Ey_Eh_Uh", "F_V", "H", "K_G_Ng", "L", "Ow", "Oy", "P_M_B",
        "R", "Sh_Ch_Jh_Zh", "S_Z", "Th_Dh", "W_Uw", "Y_Iy_Ih_Ix", "Silence"
    };
    /// <summary>
    /// These are added after the visemes, with the same 1-second clamped form.
    /// </summary>
    static readonly string[] FaceClips =
    {
        "LBrowDown", "LBrowUp", "RBrowDown", "RBrowUp", "LEyeClose", "REyeClose", "Blink",
        "EyesLookUp", "EyesLookDown", "EyesLookLeft", "EyesLookRight",
        "Anger", "Disgust", "Fear", "Joy", "Sadness", "Surprise"
    };
    /// <summary>
    /// Each entry is "clip:seconds", split at ':', so "gesture-joy-clap-01:2" becomes a 2-second
    /// clip; a name may hold no other ':'.
    /// </summary>
    static readonly string[] BodyClips =
    {
        "posture-crossarms-01:4", "posture-handsonhips-01:4",
        "gesture-conv-explain-01:2.5", "gesture-conv-point-01:2", "gesture-conv-shrug-01:2",
        "gesture-neutral-nod-01:1.5", "gesture-joy-clap-01:2", "gesture-joy-wave-01:2.5", "gesture-sadness-sigh-01:3",
        "gesture-surprise-gasp-01:2", "gesture-anger-fist-01:2", "gesture-fear-cower-01:2.5", "gesture-disgust-wave-01:2",
        "customize-hair-01:2", "customize-top-01:2.5", "customize-bottom-01:2.5", "customize-shoes-01:2"
    };
    /// <summary>Five skin tones, "r,g,b|r,g,b" (0-255) as CharacterPartCustomizer.ParsePalette reads them.</summary>
    static readonly string[] SkinPalette =
    {
        "255,224,196|234,192,160", "241,194,125|214,160,100", "224,172,105|190,140,80", "198,134,66|160,100,50", "141,85,36|110,65,25"
    };
    /// <summary>
    /// Colour name to "r,g,b" in 0-255; every colour named in Models is a key here, and a missing
    /// one would throw in BuildOption.
    /// </summary>
    static readonly Dictionary<string, string> Colors = new Dictionary<string, string>
    {
        { "plain", "200,200,200" }, { "brown", "110,70,40" }, { "black", "30,30,30" }, { "blonde", "220,190,120" },
        { "red", "180,30,30" }, { "white", "240,240,240" }, { "gray", "128,128,128" }, { "blue", "40,70,160" },
        { "green", "40,130,60" }, { "pink", "230,130,170" }, { "navy", "20,30,80" }, { "khaki", "190,170,120" },
        { "tan", "200,160,110" }, { "hazel", "140,110,50" }
    };
    /// <summary>Options that hold a child whose name ends in "hotspot" (a piece that can be shown or hidden).</summary>
    static readonly Dictionary<string, string> Hotspots = new Dictionary<string, string> { { "bob", "hairclip_hotspot" }, { "hoodie", "hood_hotspot" } };
    /// <summary>Options that narrow the clips a tag query finds while worn (CharacterPartCustomizer.AnimationFilters):
    /// in heels a walk is a heels walk.</summary>
    static readonly Dictionary<string, string> Filters = new Dictionary<string, string> { { "heels", "walk-heels" } };

    /// <summary>A body part: its options as "option:colour,colour" (the first option is the default), whether its
    /// meshes show skin (material slot 0 then takes the skin tone and slot 1 the cloth) and the bones they bind to.</summary>
    class Part
    {
        public string Name;
        public bool Skin;
        public string[] Bones;
        public string[] Options;
        /// <summary>
        /// The bone list comes in as one space-separated string so each Part fits on a line.
        /// </summary>
        public Part(string name, bool skin, string bones, params string[] options)
        {
            Name = name;
            Skin = skin;
            // Split on single spaces; each name must match a transform under "master", or the
            // lookup in BuildActor throws.
            Bones = bones.Split(' ');
            Options = options;
        }
        /// <summary>
        /// The text before the first ':', e.g. "bob:brown,black" gives "bob".
        /// </summary>
        public string OptionName(string option) { return option.Split(':')[0]; }
        /// <summary>
        /// The comma list after the ':', e.g. "bob:brown,black" gives ["brown", "black"]; an option
        /// without ':' would throw.
        /// </summary>
        public string[] ColorNames(string option) { return option.Split(':')[1].Split(','); }
    }

    /// <summary>
    /// Per model, the parts in the order their objects are created under the geometry group; each
    /// part's first option is its default.
    /// </summary>
    static readonly Dictionary<string, Part[]> Models = new Dictionary<string, Part[]>
    {
        { "sop-f", new[]
            {
                new Part("body", true, "body_locator sacroiliac vl5 vl1 vt12 vc7 skullbase", "f_body:plain"),
                new Part("hair", false, Skull, "bob:brown,black,blonde,red", "ponytail:brown,black,blonde", "curls:brown,black"),
                new Part("shirt", true, "sacroiliac vl5 vl1 vt12 vc7", "blouse:white,pink,blue", "tanktop:white,gray,red", "sweater:green,navy"),
                new Part("pants", false, "body_locator sacroiliac", "skirt:navy,red,black", "capris:khaki,white,blue", "leggings:black,gray"),
                new Part("shoes", false, "body_locator", "flats:black,red,tan", "heels:black,brown", "sandals:tan,brown"),
                new Part("eyes", false, "skullbase l_eyeball_joint r_eyeball_joint", "f_eyes:brown,blue,green,hazel"),
            } },
        { "sop-m", new[]
            {
                new Part("body", true, "body_locator sacroiliac vl5 vl1 vt12 vc7 skullbase", "m_body:plain"),
                new Part("hair", false, Skull, "crewcut:brown,black,blonde", "spiky:brown,black,red", "mohawk:black,red"),
                new Part("shirt", true, "sacroiliac vl5 vl1 vt12 vc7", "tshirt:white,gray,brown,blue", "hoodie:gray,green,red", "polo:navy,green"),
                new Part("pants", false, "body_locator sacroiliac", "jeans:blue,black,gray", "shorts:khaki,navy,brown", "cargo:khaki,green"),
                new Part("shoes", false, "body_locator", "sneakers:white,gray,red", "boots:brown,black", "loafers:brown,black"),
                new Part("eyes", false, "skullbase l_eyeball_joint r_eyeball_joint", "m_eyes:brown,blue,green,gray"),
            } },
    };

    /// <summary>
    /// Registers, for example, "Actors/sop-f" and "Actors/sop-f/hair/bob", one path per option with
    /// its colours left out.
    /// </summary>
    public static void Register()
    {
        foreach (string model in Names)
        {
            // Locals captured by the factories, which run later, so each factory builds its own
            // model, part and option.
            string name = model;
            Resources.RegisterPrefab("Actors/" + name, () => BuildActor(name));
            foreach (Part part in Models[name])
                foreach (string option in part.Options)
                {
                    Part p = part;
                    string o = option;
                    Resources.RegisterPrefab("Actors/" + name + "/" + p.Name + "/" + p.OptionName(o), () => BuildOption(name, p, o));
                }
        }
    }

    /// <summary>
    /// Makes a named object under parent at a local offset and returns it, so calls can nest to
    /// build a chain of bones.
    /// </summary>
    static GameObject Child(GameObject parent, string name, float x, float y, float z)
    {
        GameObject g = new GameObject(name);
        g.transform.parent = parent.transform;
        g.transform.localPosition = new Vector3(x, y, z);
        return g;
    }

    /// <summary>The character: root (pick layer, capsule for the camera orbit), bones, head collider, the parts
    /// with their default option loaded, and the clips.</summary>
    static GameObject BuildActor(string model)
    {
        GameObject root = new GameObject(model);
        root.layer = PickLayer;

        // The chain master/reference/body_locator/sacroiliac is the exact path the walk clips
        // animate.
        GameObject master = Child(root, "master", 0, 0, 0);
        GameObject locator = Child(Child(master, "reference", 0, 0, 0), "body_locator", 0, 0, 0);
        GameObject sacroiliac = Child(locator, "sacroiliac", 0, 0.95f, 0);
        GameObject vl5 = Child(sacroiliac, "vl5", 0, 0.1f, 0);
        // Heights add up: 0.95 + 0.1 + 0.15 + 0.15 + 0.2 + 0.1 puts the skull base 1.65 m above
        // the locator.
        GameObject skull = Child(Child(Child(Child(vl5, "vl1", 0, 0.15f, 0), "vt12", 0, 0.15f, 0), "vc7", 0, 0.2f, 0), Skull, 0, 0.1f, 0);
        GameObject eyes = Child(skull, "eyes_gr", 0, 0.08f, 0.08f);
        Child(eyes, "brow", 0, 0.04f, 0.02f);
        foreach (string side in new[] { "l_", "r_" })
        {
            // Left features sit at +0.03 and right at -0.03; the outer brow bones go out 1.6 times
            // as far, to ±0.048.
            float x = side == "l_" ? 0.03f : -0.03f;
            Child(eyes, side + "brow_a", x, 0.035f, 0.02f);
            Child(eyes, side + "brow_b", x * 1.6f, 0.03f, 0.015f);
            Child(eyes, side + "eye_lid_upper", x, 0.01f, 0.015f);
            Child(eyes, side + "eye_lid_lower", x, -0.01f, 0.015f);
            // The eyeball joints hang from the skull, not from eyes_gr, and the eyes part binds to
            // them by these names.
            Child(skull, side + "eyeball_joint", x, 0.08f, 0.07f);
        }
        Child(skull, "mouth_gr", 0, 0.02f, 0.09f);

        // The head collider is a child of the root, not of the skull, so it stays put when bones
        // move; at 1.675 m with radius 0.15 it spans about 1.525 to 1.825 m.
        GameObject head = Child(root, FaceBlender.HEAD_COLLIDER_NAME, 0, 1.675f, 0);
        head.layer = PickLayer;
        head.AddComponent<SphereCollider>().radius = 0.15f;

        GameObject geometry = Child(Child(root, "Container", 0, 0, 0), "dst:geometry_gr", 0, 0, 0);
        Dictionary<string, Transform> bones = new Dictionary<string, Transform>();
        // Gathers every transform under master by name; names are unique here because the per-side
        // bones carry l_ or r_.
        Collect(master.transform, bones);
        // For each part, the contents component lists its options by name, with default and
        // current set to the first. The default option's mesh is then bound to bones in the order
        // of Part.Bones, the same order BuildOption stores as MeshBoneNames.
        foreach (Part part in Models[model])
        {
            GameObject partObject = Child(geometry, part.Name, 0, 0, 0);
            CustomizationPartContents contents = partObject.AddComponent<CustomizationPartContents>();
            contents.optionsList = part.Options.Select(part.OptionName).ToList();
            contents.defaultSelection = contents.currentSelection = contents.optionsList[0];
            GameObject option = BuildOption(model, part, part.Options[0]);
            option.name = contents.currentSelection;
            option.transform.parent = partObject.transform;
            option.GetComponent<SkinnedMeshRenderer>().bones = part.Bones.Select(b => bones[b]).ToArray();
        }

        Animation animation = root.AddComponent<Animation>();
        // Seven 4-second mood idles plus a second 5-second neutral idle.
        foreach (string mood in Moods) Idle(animation, "idle-" + mood + "-01", 4);
        Idle(animation, "idle-neutral-02", 5);
        // The depth sets how far the root travels: 3, 3.2 and 2.8 give 2.5, 2.7 and 2.3 m.
        Walk(animation, "walk-normal-01", 3);
        Walk(animation, "walk-joy-01", 3.2f);
        Walk(animation, "walk-heels-01", 2.8f);
        foreach (string clip in BodyClips)
            AddClip(animation, clip.Split(':')[0], float.Parse(clip.Split(':')[1], System.Globalization.CultureInfo.InvariantCulture));
        // Face clips are poses: FaceBlender freezes them (speed 0) and picks the frame by activation, so they
        // hold at the end rather than stop.
        foreach (string clip in Visemes.Concat(FaceClips)) AddClip(animation, clip, 1).wrapMode = WrapMode.ClampForever;
        animation.clip = animation.GetClip("idle-neutral-01");

        CharacterCustomizer customizer = root.AddComponent<CharacterCustomizer>();
        // A per-model folder path ending in '/'.
        customizer.customizationPrefabPath = "Assets/Resources/Actors/" + model + "/";
        // Five tones; BuildOption makes one skin texture per tone, so the two counts stay equal.
        customizer.skinColorPalette = SkinPalette.ToList();
        root.AddComponent<CharacterAnimationController>();
        root.AddComponent<FaceBlender>();
        root.AddComponent<EyesController>();
        root.AddComponent<AudioSource>().playOnAwake = false;
        // Centred at 0.9 m with height 1.8, the capsule stands from the floor to 1.8 m, 0.25 m in
        // radius.
        CapsuleCollider capsule = root.AddComponent<CapsuleCollider>();
        capsule.center = new Vector3(0, 0.9f, 0);
        capsule.radius = 0.25f;
        capsule.height = 1.8f;
        return root;
    }

    /// <summary>
    /// Depth-first over the whole subtree, including the starting bone itself.
    /// </summary>
    static void Collect(Transform bone, Dictionary<string, Transform> bones)
    {
        bones[bone.name] = bone;
        foreach (Transform child in bone) Collect(child, bones);
    }

    /// <summary>An idle holds the head at its natural size, which FaceBlender scales over in LateUpdate.</summary>
    static void Idle(Animation animation, string name, float length)
    {
        AnimationClip clip = AddClip(animation, name, length);
        // Scale held at 1 on each axis from time 0 to the clip's end, on the path
        // FaceBlender.skullBase names.
        foreach (string axis in new[] { "x", "y", "z" })
            clip.SetCurve(FaceBlender.skullBase, typeof(Transform), "localScale." + axis, AnimationCurve.Linear(0, 1, length, 1));
    }

    /// <summary>A walk carries the body forward: its root bone travels the clip's depth less half a metre
    /// (as CharacterAnimationController reckons it), which EndWalk hands on to the character.</summary>
    static void Walk(Animation animation, string name, float depth)
    {
        // Every walk is 2.4 seconds long whatever its depth; the bounds are 0.5 wide, 1.8 high and
        // depth deep.
        AnimationClip clip = AddClip(animation, name, 2.4f);
        clip.localBounds = new Bounds(Vector3.zero, new Vector3(0.5f, 1.8f, depth));
        // The sacroiliac's z runs linearly from 0 to depth - 0.5, e.g. 0 to 2.5 m over 2.4 s for a
        // depth of 3.
        clip.SetCurve("master/reference/body_locator/sacroiliac", typeof(Transform), "localPosition.z", AnimationCurve.Linear(0, 0, clip.length, depth - 0.5f));
    }

    static AnimationClip AddClip(Animation animation, string name, float length)
    {
        AnimationClip clip = new AnimationClip(name, length);
        // The clip is stored under its own name, so GetClip finds it by that name.
        animation.AddClip(clip, name);
        return clip;
    }

    /// <summary>One option of a part: a skinned mesh with a material per slot (skin first when the part shows skin,
    /// then cloth), and its CharacterPartCustomizer with the cloth textures "&lt;name&gt;__&lt;colour&gt;__c", one palette per
    /// colour, the skin textures (one per skin tone) and the bone names RemapBones binds.</summary>
    static GameObject BuildOption(string model, Part part, string option)
    {
        // The option object carries the bare option name; its mesh is named like "sop-f_bob".
        string name = part.OptionName(option);
        GameObject g = new GameObject(name);
        SkinnedMeshRenderer mesh = g.AddComponent<SkinnedMeshRenderer>();
        mesh.sharedMesh = new Mesh { name = model + "_" + name };
        CharacterPartCustomizer customizer = g.AddComponent<CharacterPartCustomizer>();
        customizer.MeshBoneNames = part.Bones.ToList();
        foreach (string color in part.ColorNames(option))
        {
            // One cloth texture per colour, named like "sop-f_hair_bob__brown__c", in the order
            // the option lists its colours.
            customizer.ClothTextures.Add(new Texture2D(64, 64) { name = model + "_" + part.Name + "_" + name + "__" + color + "__c" });
            string rgb = Colors[color];
            // The dark shade is each channel times 7/10 in integer division: hazel 140,110,50
            // gives 98,77,35.
            string dark = string.Join(",", rgb.Split(',').Select(c => (int.Parse(c) * 7 / 10).ToString()));
            // Eyes get three shades, white first, e.g. "255,255,255|140,110,50|98,77,35"; other
            // parts get "base|dark".
            customizer.OptionColorsAsString.Add(part.Name == "eyes" ? "255,255,255|" + rgb + "|" + dark : rgb + "|" + dark);
        }
        List<Material> materials = new List<Material>();
        if (part.Skin)
        {
            // Skin textures are named like "sop-f_f_body_skin0" to "skin4"; slot 0 starts on tone
            // 0.
            for (int i = 0; i < SkinPalette.Length; i++)
                customizer.SkinTextures.Add(new Texture2D(64, 64) { name = model + "_" + name + "_skin" + i });
            materials.Add(new Material(Shader.Find("Diffuse")) { name = model + "_skin", mainTexture = customizer.SkinTextures[0] });
        }
        // The cloth material is always last, so it is slot 1 on skin parts and slot 0 otherwise,
        // and it starts on the first colour.
        materials.Add(new Material(Shader.Find("Diffuse")) { name = model + "_" + name, mainTexture = customizer.ClothTextures[0] });
        mesh.sharedMaterials = materials.ToArray();
        string hotspot, filter;
        if (Filters.TryGetValue(name, out filter)) customizer.AnimationFilters.Add(filter);
        // The hotspot child has its own empty skinned mesh and starts inactive.
        if (Hotspots.TryGetValue(name, out hotspot))
        {
            GameObject h = Child(g, hotspot, 0, 0, 0);
            h.AddComponent<SkinnedMeshRenderer>().sharedMesh = new Mesh { name = model + "_" + hotspot };
            h.SetActive(false);
        }
        return g;
    }
}
