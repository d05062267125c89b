/*
 * Developer screen with a button that switches to a gesture test screen and a button that renders
 * thumbnail images of the active character's store parts. Test screens are registered through
 * AddTestScreen, which fills two parallel lists so that a clicked button's name can be mapped back
 * to its screen. Thumbnail generation runs as a coroutine on the app state. For each body part it
 * picks one entitlement per option by a preferred-colour order, applies it with a temporary
 * material, shows only the relevant geometry and turns on the matching camera rig. It then
 * attaches a ThumbGenEffectD that writes a PNG under Resources/Actors and waits two frames before
 * moving on.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class DevScreen : GiraffeMainAppScreen {
    /// <summary>
    /// Parallel to subScreensNames: index i in each list belongs to the same button, so both lists
    /// must be appended together.
    /// </summary>
    List<GiraffeScreen> subScreens = new List<GiraffeScreen>();
    List<string> subScreensNames = new List<string>();

    public DevScreen(UWidget parent, LayoutMargins l, GiraffeAppState appState)
        : base(parent, l, appState, UWidget.Orientation.Vertical) {
        // Buttons stack downward from the top-right slot, and each helper returns the rect for the
        // next button.
        Rect r = Layout.TopRightButtonRect(rect);
        r = AddTestScreen(new GestureTestScreen(parent, Layout, appState), "Gestures", r);

        UButton b = new UButton(this, "Generate\nThumbnails");
        b.rect = r;
        b.OnClick += GenerateThumbnailsClicked;
        r = Layout.NextVertical(r);

        AutoLoadButtonsIcons();
    }

    /// <summary>
    /// Creates the button, registers the screen with the app state and records both under
    /// buttonName. That name becomes the button's widget name, which SubScreenButtonClicked uses
    /// for lookup, and the label shows it in upper case. Returns the rect one slot below.
    /// </summary>
    Rect AddTestScreen(GiraffeScreen screen, string buttonName, Rect buttonRect) {
        UButton b = new UButton(this, buttonName.ToUpper());
        b.rect = buttonRect;
        b.OnClick += SubScreenButtonClicked;
        b.name = buttonName;
        subScreens.Add(screen);
        subScreensNames.Add(buttonName);
        mAppState.AddScreen(screen);
        return Layout.NextVertical(buttonRect);
    }

    void SubScreenButtonClicked() {
        UWidget widget = UWidget.sender();
        // FindIndex returns the first matching name, or -1 when none matches, which falls through
        // to the log branch.
        int idx = subScreensNames.FindIndex(name => name == widget.name);
        if (idx >= 0 && idx < subScreens.Count) {
            UnityGate.DebugLog("Switching to Screen: " + subScreens[idx].GetType());
            mAppState.SetActiveScreen(subScreens[idx]);
        }
        else {
            UnityGate.DebugLog("No Screen found for button " + widget.name);
        }
    }

    /// <summary>
    /// Depth-first walk over every descendant of root; root's own renderer is not touched. Each
    /// SkinnedMeshRenderer found gets a one-element material array, which replaces all of its
    /// previous materials.
    /// </summary>
    void SetMaterialRecursively(Transform root, Material material) {
        foreach (Transform child in root) {
            SkinnedMeshRenderer smr = child.GetComponent<SkinnedMeshRenderer>();
            if (smr != null) {
                smr.materials = new Material[1] { material };
            }
            SetMaterialRecursively(child, material);
        }
    }

    /// <summary>
    /// Same traversal as SetMaterialRecursively, but it enables or disables both skinned and plain
    /// mesh renderers; root's own renderers keep their state.
    /// </summary>
    void SetRendererRecursively(Transform root, bool flag) {
        foreach (Transform child in root) {
            SkinnedMeshRenderer smr = child.GetComponent<SkinnedMeshRenderer>();
            if (smr != null) {
                smr.enabled = flag;
            }
            MeshRenderer mr = child.GetComponent<MeshRenderer>();
            if (mr != null) {
                mr.enabled = flag;
            }
            SetRendererRecursively(child, flag);
        }
    }

    void GenerateThumbnailsClicked() {
        // The generation waits across frames, so it runs as a coroutine hosted by the app state.
        mAppState.StartCoroutine(DoGenerateThumbnailsClicked());
    }

    IEnumerator DoGenerateThumbnailsClicked() {
        var characterGo = GetStage().GetActiveCharacter();
        var characterCustomizer = characterGo.GetComponent<CharacterCustomizer>();
        var material = new Material(Shader.Find("Masked/Mask"));
        material.name = "tmpBodyPartsMat";
        material.SetColor("_Color", new Color(0.7f, 0.7f, 0.7f, 1.0f));

        var eyesCtrl = characterGo.GetComponent<EyesController>();
        // The eye controller stays disabled for the rest of the run; nothing here turns it back
        // on.
        eyesCtrl.enabled = false;

        // The character is placed at its parent's origin at four times unit scale before its
        // camera rigs are instantiated.
        characterGo.transform.localPosition = new Vector3(0f, 0f, 0f);
        characterGo.transform.localScale = new Vector3(4f, 4f, 4f);

        // Camera rigs come from the prefab at Actors/<character name>/cameras. The code below
        // expects each child of it to be named after a body part and to have a child named camera.
        var camerasPrefab = Resources.Load("Actors/" + characterGo.name + "/cameras") as GameObject;
        var cameras = Object.Instantiate(camerasPrefab) as GameObject;
        cameras.name = characterGo.name + "_cameras";

        var entitlements = new List<Entitlement>();
        foreach (var entitlement in Store.AllEntitlements) {
            entitlements.Add(entitlement.Value);
        }
        var colors = new List<string>();
        // Maps each body part to its colour preference order; when several entitlements share an
        // option, the one whose colour has the lower index wins.
        var partNameColorDic = new Dictionary<string, List<string>>();
        var part = "hair";
        colors = new List<string>();
        colors.Clear();
        colors.Add("brown");
        partNameColorDic.Add(part, colors);

        part = "shirt";
        colors = new List<string>();
        colors.Clear();
        colors.Add("white");
        colors.Add("gray");
        colors.Add("brown");
        partNameColorDic.Add(part, colors);

        part = "pants";
        colors = new List<string>();
        colors.Clear();
        colors.Add("white");
        colors.Add("grey");
        colors.Add("brown");
        partNameColorDic.Add(part, colors);

        part = "shoes";
        colors = new List<string>();
        colors.Clear();
        colors.Add("brown");
        colors.Add("gray");
        partNameColorDic.Add(part, colors);

        var debugString = string.Empty;
        foreach (var partNameColorKvp in partNameColorDic) {
            debugString += partNameColorKvp.Key + "\n";

            var targetEntitlementsDic = new Dictionary<string, CharacterPartEntitlement>();
            // Entitlements of this character's model for the current part; several may share an
            // Option and differ only in Color.
            var filteredEntitlements = Store.FilterEntitlementsBySource(entitlements, characterGo.name, partNameColorKvp.Key);
            foreach (var filteredEntitlement in filteredEntitlements) {
                var filteredEntitlementAsPart = filteredEntitlement as CharacterPartEntitlement;
                string filteredEntitlementOption = filteredEntitlementAsPart.Option;
                // The first sighting of an option reserves its slot with null, which the test
                // below treats as index -1, so that entitlement is taken.
                if (!targetEntitlementsDic.ContainsKey(filteredEntitlementOption)) {
                    targetEntitlementsDic.Add(filteredEntitlementOption, null);
                }

                int filteredEntitlementColorIndex = partNameColorKvp.Value.IndexOf(filteredEntitlementAsPart.Color);
                var targetEntitlementColorIndex = -1;
                if (targetEntitlementsDic.ContainsKey(filteredEntitlementOption)) {
                    var partEnt = targetEntitlementsDic[filteredEntitlementOption];
                    if (partEnt != null) {
                        targetEntitlementColorIndex = partNameColorKvp.Value.IndexOf(partEnt.Color);
                    }
                }

                // An entitlement takes the slot when it is empty or the current colour is unlisted
                // (-1), or when its own colour is listed earlier. For shirts ordered white, gray,
                // brown: a brown one is taken first, a later white one replaces it (0 < 2), and a
                // gray one after that does not (1 > 0).
                if (targetEntitlementColorIndex == -1 || (targetEntitlementColorIndex > filteredEntitlementColorIndex && filteredEntitlementColorIndex != -1)) {
                    if (targetEntitlementsDic[filteredEntitlementOption] != null) {
                        // Debug lines are written only when an existing choice is replaced.
                        debugString += ".targetEnt = " + targetEntitlementsDic[filteredEntitlementOption].Color + "(" + targetEntitlementColorIndex + ")\n";
                        debugString += ".filteredEnt = " + filteredEntitlementAsPart.Color + "(" + filteredEntitlementColorIndex + ")[WINNER for " + filteredEntitlementOption + "]\n\n";
                    }
                    targetEntitlementsDic[filteredEntitlementOption] = filteredEntitlementAsPart;
                }
            }

            foreach (var entitlementKvp in targetEntitlementsDic) {
                // By this point every slot holds an entitlement, because each reserved null was
                // filled on the same iteration that created it.
                debugString += "[" + entitlementKvp.Key + "] == " + entitlementKvp.Value.GetKeyName() + "\n";

                // Hair gets a Diffuse material in the same grey; every other part gets a fresh
                // Masked/Mask material with no colour set.
                if (entitlementKvp.Value.Bodypart == "hair") {
                    material = new Material(Shader.Find("Diffuse"));
                    material.name = "tmpBodyPartsMat";
                    material.SetColor("_Color", new Color(0.7f, 0.7f, 0.7f, 1.0f));
                }
                else {
                    material = new Material(Shader.Find("Masked/Mask"));
                    material.name = "tmpBodyPartsMat";
                }
                SetMaterialRecursively(characterGo.transform, material);

                characterCustomizer.ApplyEntitlement(entitlementKvp.Value);
                // Under geometry_gr, the child named after this body part is rendered and other
                // groups are hidden. The exceptions are that a sop-f pants shot also keeps the
                // shirt visible, and a sop-m shirt shot also keeps the pants visible.
                foreach (Transform child in characterGo.transform.FindChild("geometry_gr")) {
                    if (child.name != entitlementKvp.Value.Bodypart) {
                        if (entitlementKvp.Value.SourceModel == "sop-f" &&
                            entitlementKvp.Value.Bodypart == "pants" &&
                            child.name == "shirt") {
                            SetRendererRecursively(child, true);
                        }
                        else if (entitlementKvp.Value.SourceModel == "sop-m" &&
                                    entitlementKvp.Value.Bodypart == "shirt" &&
                                    child.name == "pants") {
                            SetRendererRecursively(child, true);
                        }
                        else {
                            SetRendererRecursively(child, false);
                        }
                    }
                    else {
                        SetRendererRecursively(child, true);
                        // Skinned meshes two levels below the shown part get a SetRenderQueue
                        // component, added if absent, set to 3020.
                        foreach (Transform grandChild in child) {
                            foreach (Transform meshChild in grandChild) {
                                var smr = meshChild.gameObject.GetComponent<SkinnedMeshRenderer>();
                                if (smr != null) {
                                    var srq = meshChild.gameObject.GetComponent<SetRenderQueue>();
                                    srq = srq != null ? srq : meshChild.gameObject.AddComponent<SetRenderQueue>();
                                    srq.SetRenderQueueValue(3020);
                                }
                            }
                        }
                    }
                }

                foreach (Transform child in cameras.transform) {
                    // SET CHILD (Camera Rigs) TO BE HIDDEN BY DEFAULT
                    child.gameObject.SetActive(false);
                }


                // Only the rig named after the current body part is switched back on, and its
                // camera child receives the capture effect.
                var actorPartGroup = cameras.transform.FindChild(entitlementKvp.Value.Bodypart);
                var actorPartCamera = actorPartGroup.FindChild("camera");
                actorPartGroup.gameObject.SetActive(true);

                // Example: source model M, body part shirt and option x give
                // <dataPath>/Resources/Actors/M/shirt/x.thumb.png.
                string filePath = Application.dataPath +
                            "/Resources/Actors/" + entitlementKvp.Value.SourceModel + "/" + entitlementKvp.Value.Bodypart +
                                "/" + entitlementKvp.Value.Option + ".thumb.png";
                var tge = actorPartCamera.gameObject.GetComponent<ThumbGenEffectD>();
                // Any effect left from the previous part is destroyed immediately and a fresh one
                // is added, so each capture starts from its own settings.
                if (tge != null) { Object.DestroyImmediate(tge); }
                tge = actorPartCamera.gameObject.AddComponent<ThumbGenEffectD>();
                tge.snapshotFilePath = filePath;
                tge.doTakeSnapshot = true;
                tge.doProcessRender = true;
                tge.doProcessRenderOnce = true;
                tge.maskTexture = ResourceLocator.FindResource<Texture2D>("UI/tg.swatch.under");

                foreach (Transform child in characterGo.transform.FindChild("geometry_gr")) {
                    // RESET VISIBILITY OF CHARACTER
                    child.gameObject.SetActive(true);
                }

                // The coroutine pauses for two frames here, so each entitlement's setup stays in
                // place across two rendered frames before the next one changes it.
                yield return new WaitForEndOfFrame();
                yield return new WaitForEndOfFrame();
            }
        }
        // The accumulated selection log is printed once, after every part has been processed.
        UnityGate.DebugLog(debugString);
    }
}
