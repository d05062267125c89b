using System.Collections.Generic;
using UnityEngine;

/// <summary>
//  This class is responsible for managing all the various UI views within a Unity AppState.
/// </summary>
public class BaseAppController : MonoBehaviour
{
    public string CopyrightNotice;
    public string GuiSkinPath = "UI/Skin/GiraffeSkin";
    public string LayoutValuesPath = "UI/Skin/LayoutValues";

    private UWindow mWidgetManager;
    private GUISkin mResolvedSkin;
    private float lastHeight;
    private float lastWidth;
    protected LayoutMargins mLayoutSizes = null;
    private bool _uiEnabled;
    private FontManager _fontMgr;

    
    private List<GiraffeScreen> mScreenList = null;
    protected GiraffeScreen mCurrentActiveScreen = null;
    private List<GiraffeScreen> mCurrentActiveScreens = new List<GiraffeScreen>();
    private GiraffeScreen mDefaultScreen = null;

    private float lastTwoFingerDrag;

    public bool DumpWidgetDisplayInformation = false;
    
    private static BaseAppController mActiveAppState = null;
    
    public bool UIEnabled
    {
        get
        {
            return _uiEnabled; 
        }
        set
        {
            if (_uiEnabled != value)
            {
                _uiEnabled = value;
            
                if (value == true)
                {
                    if (mActiveAppState != null)
                    {
                        mActiveAppState.UIEnabled = false;
                    }
                    
                    mActiveAppState = this;
                }
                else
                {
                    if (mActiveAppState == this)
                    {
                        mActiveAppState = null;
                    }
                }
                
            }
            OnUIEnabledChange();
        }
    }
    
    public FontManager FontMgr
    {
        get
        {
            return _fontMgr;
        }
    }
    
    void DumpDebugWidgetInformation(GameObject parent, UWidget w)
    {
        GameObject goForW = new GameObject();
        goForW.transform.parent = parent.transform;
        DebugWidgetComponent dbgComponent = goForW.AddComponent<DebugWidgetComponent>();
        dbgComponent.SetInformation(w);
        

        foreach (UWidget child in w.Children())
        {
            DumpDebugWidgetInformation(goForW, child);
        }
    }
    
    public string DetermineDeviceName()
    {
        return string.Empty + SystemInfo.deviceModel;
    }

    public LayoutMargins DefaultLayoutSizes()
    {
        GameObject mainGui = UnityExtensions.FindImmediateChildWithName(this.gameObject, "LayoutValues");
        
        if (mainGui == null)
        {
            // Load in the GUI from file
            GameObject layoutRef = ResourceLocator.FindResource<GameObject>(LayoutValuesPath);
            mainGui = Instantiate(layoutRef) as GameObject;
            mainGui.name = "LayoutValues";
            mainGui.transform.parent = this.transform;
        }       
        
       
        LayoutMargins result = null;
        
        if (mainGui != null)
        {
            LayoutValues values = mainGui.GetComponent<LayoutValues>();
            if (values != null)
            {
                result = values.GetDefaultLayoutMargins();
            }
        }
        
        
        if (result == null) 
        {
            result = new LayoutMargins();
            result.ButtonHeight = 112;
            result.ButtonWidth = 112;
            result.HorizontalMargin = 16;
            result.VerticalMargin = 16;
            result.HorizontalSpacing = 12;
            result.VerticalSpacing = 12;
        }
            
       // Scale the values above to the current screen height
        float betweenIphoneAndIpad = 640;
        
        if (ScreenHelper.AspectRatio() < 1.4f)
        {
            betweenIphoneAndIpad = 768;
        }
        
        result.ScaleForHeight(betweenIphoneAndIpad, ScreenHelper.Height());
        
        
        
        if (result.dividerImage == null)
        {
            result.dividerImage = ResourceLocator.FindResource<Texture2D>("UI/Line");
        }
      
        return result;
    }
    
    
    public UWidget TopWindow()
    {
        return mWidgetManager;
    }
    
    public GiraffeScreen ActiveScreen()
    {
        return mCurrentActiveScreen;
    }

    private bool CanInteract()
    {
        return (UIEnabled == true && Time.time > mWidgetManager.LastButtonPressedTime);
    }
    
    public GameObject FindChildWithName(GameObject root, string name)
    {
        if (root.name == name)
        {
            return root;
        }
        
        foreach (Transform child in root.transform)
        {
            GameObject go = FindChildWithName(child.gameObject, name);
            if (go != null)
            {
                return go;
            }
        }
        
        return null;
    }

    protected BaseAppController GetAppState(string AppStateName)
    {
        GameObject go = GameObject.Find(AppStateName);
        if (go != null)
        {
            return go.GetComponent<BaseAppController>();
        }
        else
        {
            return null;
        }
    }
    
    protected BaseAppController SetAppStateEnabled(string AppStateName, bool enabled)
    {
        BaseAppController appState = GetAppState(AppStateName);
        if (appState != null)
        {
            appState.UIEnabled = enabled;
        }
        else
        {
            UnityGate.DebugLog("Unable to find app state:" + AppStateName);
        }
        
       
        return appState;
    }

    protected void DisableAllScreens()
    {
        foreach (GiraffeScreen screen in mScreenList)
        {
            screen.Deactivate ();
        }
        
        mCurrentActiveScreen = null;
    }

    void ActivateCurrentScreen(GiraffeScreen screen)
    {
        DisableAllScreens ();
        // Main Screen UI
        screen.Activate ();
        mCurrentActiveScreen = screen;
        if (screen.name != string.Empty)
        {
            UnityGate.LogAnalyticsCheckpoint("PANEL:" + screen.name);
        }
        else
        { 
            UnityGate.LogAnalyticsCheckpoint("PANEL:" + screen.GetType().ToString());
        }
    }

    public void PushActiveScreen(GiraffeScreen screen)
    {
        mCurrentActiveScreens.Add(screen);
        ActivateCurrentScreen(screen);
    }
    
    public int ActiveScreenDepth()
    {
        return mCurrentActiveScreens.Count;
    }

    public void PopActiveScreen()
    {
        if (mCurrentActiveScreens.Count > 0)
        {
            mCurrentActiveScreens.RemoveAt (mCurrentActiveScreens.Count - 1);
        }
        
        if (mCurrentActiveScreens.Count == 0)
        {
            GoToDefaultScreen ();
        }
        else
        {
            ActivateCurrentScreen(mCurrentActiveScreens[mCurrentActiveScreens.Count - 1]);
        }

    }
    
    public void SetActiveScreen(GiraffeScreen screen)
    {
        mCurrentActiveScreens.Clear();
        PushActiveScreen(screen);
    }

    public void AddScreen(GiraffeScreen screen)
    {
        if (mScreenList == null)
        {
            mScreenList = new List<GiraffeScreen>();
        }
        mScreenList.Add (screen);

        if (mDefaultScreen == null)
        {
            mDefaultScreen = screen;
        }
    }

    public void SetDefaultScreen(GiraffeScreen screen)
    {
        mDefaultScreen = screen;
    }
    
    public GiraffeScreen GetDefaultScreen()
    {
        return mDefaultScreen;
    }

    public void GoToDefaultScreen()
    {
        SetActiveScreen(mDefaultScreen);
    }
    
    protected virtual void OnUIEnabledChange()
    {
        UnityGate.DebugLog("Disabling Camera:" + gameObject.name + "(" + UIEnabled + ")");
        GameObject mainCamera = FindChildWithName(this.gameObject, "Main Camera");
        mainCamera.SetActive(UIEnabled);
    }

    public void FingerGestures_OnTap(Vector2 fingerPos)
    {
        if (!CanInteract())
        {
            return;
        }

        if (!mWidgetManager.DispatchTap(fingerPos))
        {
            if (mCurrentActiveScreen != null && mCurrentActiveScreen.GetEventController() != null)
            {
                mCurrentActiveScreen.GetEventController().OnTap(fingerPos);
            }
        }
    }

    void FingerGestures_OnSwipe(Vector2 startPos, FingerGestures.SwipeDirection direction, float velocity)
    {
        if (!CanInteract())
        {   
            return;
        }

        if (!mWidgetManager.DispatchSwipe(startPos, direction, velocity))
        {
            if (mCurrentActiveScreen != null && mCurrentActiveScreen.GetEventController() != null)
            {
                mCurrentActiveScreen.GetEventController().OnSwipe(startPos, direction, velocity);
            }
        }
    }


    void FingerGestures_OnDragBegin(Vector2 fingerPos, Vector2 startPos)
    {
        if (!CanInteract())
        {
            return;
        }

        mWidgetManager.DispatchDragBegin(fingerPos, startPos);

        if (!mWidgetManager.HasDragHandler())
        {
            if (mCurrentActiveScreen != null && mCurrentActiveScreen.GetEventController() != null)
            {
                mCurrentActiveScreen.GetEventController().OnDragBegin(fingerPos, startPos);
            }
        }   
    }
    

    void FingerGestures_OnDragMove(Vector2 fingerPos, Vector2 delta)
    {
        if (!CanInteract())
        {
            return;
        }

        // Ignore drag move events very, very close to the end of the two finger drag
        if (Time.time - lastTwoFingerDrag < 0.250f)
        {
            return;
        }

        if (mWidgetManager.HasDragHandler())
        {
            mWidgetManager.DispatchDragMove(fingerPos, delta);
        } 
        else if (mCurrentActiveScreen != null && mCurrentActiveScreen.GetEventController() != null)
        {
            mCurrentActiveScreen.GetEventController().OnDragMove(fingerPos, delta);
        }
    }

    void FingerGestures_OnDragEnd(Vector2 fingerPos)
    {
        if (!CanInteract())
        {
            return;
        }

        if (mWidgetManager.HasDragHandler())
        {
            mWidgetManager.DispatchDragEnd();
        }
        else if (mCurrentActiveScreen != null && mCurrentActiveScreen.GetEventController() != null)
        {
            mCurrentActiveScreen.GetEventController().OnDragEnd(fingerPos);
        }
    }

    void FingerGestures_OnPinchBegin(Vector2 fingerPos1, Vector2 fingerPos2)
    {
        if (!CanInteract())
        {
            return;
        }

        if (mCurrentActiveScreen != null && mCurrentActiveScreen.GetEventController() != null)
        {
            mCurrentActiveScreen.GetEventController().OnPinchBegin(fingerPos1, fingerPos2);
        }
    }

    void FingerGestures_OnPinchMove(Vector2 fingerPos1, Vector2 fingerPos2, float delta)
    {
        if (!CanInteract())
        {
            return;
        }

        if (mCurrentActiveScreen != null && mCurrentActiveScreen.GetEventController() != null)
        {
            mCurrentActiveScreen.GetEventController().OnPinchMove(fingerPos1, fingerPos2, delta);
        }
    }

    void FingerGestures_OnRotationMove(Vector2 fingerPos1, Vector2 fingerPos2, float rotationAngleDelta)
    {
        if (!CanInteract())
        {
            return;
        }

        if (mCurrentActiveScreen != null && mCurrentActiveScreen.GetEventController() != null)
        {
            mCurrentActiveScreen.GetEventController().OnRotationMove(fingerPos1, fingerPos2, rotationAngleDelta);
        }
    }

    void FingerGestures_OnTwoFingerSwipe(Vector2 startPos, FingerGestures.SwipeDirection direction, float velocity) 
    {
        if (!CanInteract())
        {
            return;
        }

        if (mCurrentActiveScreen != null && mCurrentActiveScreen.GetEventController() != null)
        {
            mCurrentActiveScreen.GetEventController().OnTwoFingerSwipe(startPos, direction, velocity);
        }
    }

    void FingerGestures_OnTwoFingerDragBegin(Vector2 fingerPos, Vector2 startPos)
    {
            // Give a little relaxation time when we end up interacting.
            lastTwoFingerDrag = Time.time;
    }
    
    void FingerGestures_OnTwoFingerDragMove(Vector2 fingerPos, Vector2 delta)
    {
        if (!CanInteract())
        {
            return;
        }

        if (mCurrentActiveScreen != null && mCurrentActiveScreen.GetEventController() != null)
        {
            mCurrentActiveScreen.GetEventController().OnTwoFingerDragMove(fingerPos, delta);
        }
    }
    
    void FingerGestures_OnTwoFingerDragEnd(Vector2 fingerPos) 
    {
        // Let the screen to relax a little from a two finger drag.
        lastTwoFingerDrag = Time.time;
    }
    
    void Start()
    {
        lastTwoFingerDrag = 0;
        InternalStart();
    }

    void Update()
    {
        if (!this.UIEnabled)
        {
            return;
        }
        
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            Application.Quit();
        }
        
        if (mCurrentActiveScreen != null && mCurrentActiveScreen.GetEventController() != null)
        {
            mCurrentActiveScreen.GetEventController().Update();
        }
         
        TimeUpdated.UpdateTime();  
        InternalUpdate();
        
        if (DumpWidgetDisplayInformation == true)
        {
            GameObject oldTree = FindChildWithName(this.gameObject, mWidgetManager.name);
            if (oldTree != null)
            {
                DestroyImmediate(oldTree);
            }
            DumpDebugWidgetInformation(this.gameObject, mWidgetManager);
            DumpWidgetDisplayInformation = false;
        }

        mWidgetManager.OnUpdate();
    }

    void OnGUI()
    {
        if (!this.UIEnabled)
        {
            return;
        }
        
        if (ScreenHelper.Height() != lastHeight || ScreenHelper.Width() != lastWidth)
        {
            RecreateUI();
            lastHeight = ScreenHelper.Height();
            lastWidth = ScreenHelper.Width();
        }
        
        mWidgetManager.skin = mResolvedSkin;


        if (Event.current.type == EventType.MouseDown)
        {
            mWidgetManager.MouseDown = true;
        }
        else if (Event.current.type == EventType.MouseUp)
        {
            mWidgetManager.MouseDown = false;
        }
        
        mWidgetManager.OnDisplay();
        InternalOnGUI();
        
        if (Event.current.type == EventType.MouseUp)
        {
            Event.current.mousePosition = new Vector3(-1000, -1000, 0);
        }
    }

    void OnEnable()
    {
#if UNITY_EDITOR
        if(!Application.isPlaying)
            return;
#endif
        FingerGestures.OnTap                += FingerGestures_OnTap;
        FingerGestures.OnSwipe              += FingerGestures_OnSwipe;
        FingerGestures.OnDragBegin          += FingerGestures_OnDragBegin;
        FingerGestures.OnDragMove           += FingerGestures_OnDragMove;
        FingerGestures.OnDragEnd            += FingerGestures_OnDragEnd;
        FingerGestures.OnPinchBegin         += FingerGestures_OnPinchBegin;
        FingerGestures.OnPinchMove          += FingerGestures_OnPinchMove;
        FingerGestures.OnRotationMove       += FingerGestures_OnRotationMove;
        FingerGestures.OnTwoFingerSwipe     += FingerGestures_OnTwoFingerSwipe;
        FingerGestures.OnTwoFingerDragBegin += FingerGestures_OnTwoFingerDragBegin;
        FingerGestures.OnTwoFingerDragMove  += FingerGestures_OnTwoFingerDragMove;
        FingerGestures.OnTwoFingerDragEnd   += FingerGestures_OnTwoFingerDragEnd;
        
        CreateTopLevelWindow();
        InternalOnEnable();
        
        // If the active app state isn't set then set it to this one.
        if (mActiveAppState == null)
        {
            UIEnabled = true;
        }

        lastHeight = ScreenHelper.Height();
        lastWidth = ScreenHelper.Width();
    }
    
    void OnDisable()
    {
#if UNITY_EDITOR
        if(!Application.isPlaying)
            return;
#endif
        FingerGestures.OnTap                -= FingerGestures_OnTap;
        FingerGestures.OnSwipe              -= FingerGestures_OnSwipe;
        FingerGestures.OnDragBegin          -= FingerGestures_OnDragBegin;
        FingerGestures.OnDragMove           -= FingerGestures_OnDragMove;
        FingerGestures.OnDragEnd            -= FingerGestures_OnDragEnd;
        FingerGestures.OnPinchBegin         -= FingerGestures_OnPinchBegin;
        FingerGestures.OnPinchMove          -= FingerGestures_OnPinchMove;
        FingerGestures.OnRotationMove       -= FingerGestures_OnRotationMove;
        FingerGestures.OnTwoFingerSwipe     -= FingerGestures_OnTwoFingerSwipe;
        FingerGestures.OnTwoFingerDragBegin -= FingerGestures_OnTwoFingerDragBegin;
        FingerGestures.OnTwoFingerDragMove  -= FingerGestures_OnTwoFingerDragMove;
        FingerGestures.OnTwoFingerDragEnd   -= FingerGestures_OnTwoFingerDragEnd;
                
        InternalOnDisable();
    }
    
    virtual protected void InternalOnGUI()
    {
    }

    virtual protected void InternalUpdate()
    {
    }

    virtual protected void InternalStart()
    {
    }

    virtual protected void InternalOnEnable()
    {
    }
    
    virtual protected void InternalOnDisable()
    {
    }
        
    virtual protected void RecreateUserInterface()
    {
   
    }
          
    void OverrideGUIFonts()
    {
        _fontMgr = new FontManager();
        _fontMgr.AssignDefaultFonts(mResolvedSkin, DefaultLayoutSizes());
        mWidgetManager.FontMgr = _fontMgr;
    }
    
    void RecreateUI()
    {
        CreateTopLevelWindow();
        mCurrentActiveScreens = new List<GiraffeScreen>();
        mScreenList.Clear();
        mScreenList = null;
        mDefaultScreen = null;
        mCurrentActiveScreen = null;
        RecreateUserInterface();
    }

    void CreateTopLevelWindow()
    {
        mResolvedSkin = ResourceLocator.FindResource<GUISkin>(GuiSkinPath);
        
        // Create the LAUNCHER WINDOW
        mWidgetManager = new UWindow();
        mWidgetManager.rect = Camera.main.pixelRect;
        mWidgetManager.skin = mResolvedSkin;
        
        // Setup the layout
        mLayoutSizes = DefaultLayoutSizes();
        mWidgetManager.Layout = mLayoutSizes;
        OverrideGUIFonts();
    }
}
