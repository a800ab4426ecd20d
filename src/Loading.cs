/*
 * Shows a loading screen while Unity loads a scene asynchronously, then waits for a tap before
 * removing itself. A static LoadScene or LoadMission call records the request in static fields and
 * creates a GameObject with this component. Awake and Start then build the hint list, instantiate
 * the screen prefab and slide two background panels in. The StartBackMove coroutine picks a hint,
 * switches to the "Loading" scene and hands StartLoading to Singleton.GC as a callback;
 * StartLoading starts the async load, whose progress Update shows on the bar. Loading ends only
 * when the async operation is done and the loaded level has called IAmLoadedLevelAndIAmReady;
 * FinishLoading then arms tap input, DoTap slides the panels out, and WaitAndDestroy runs the
 * post-loading delegate and destroys the object, with OnDestroy unloading the screen's textures.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Loading : MonoBehaviour
{
    /// <summary>
    /// StartBackMove invokes the pre-loading delegate right before it switches to the "Loading"
    /// scene. WaitAndDestroy invokes the post-loading delegate just before this object is
    /// destroyed.
    /// </summary>
    public delegate void PreLoadingEndDelegate();
    public delegate void PostLoadingEndDelegate();
    
    const string DEFAULT_PREFAB_NAME = "LoadingScreenDefault";

    /// <summary>
    /// LoadMission sets this after LoadScene has cleared it, so it stays null for plain LoadScene
    /// calls. Update uses it to decide whether LevelRoot.InitializationProgress counts toward the
    /// bar.
    /// </summary>
    static LevelBuilderUtility.LevelDescription _levelDescription = null;
    public static LevelBuilderUtility.LevelDescription LevelDescription
    {
        get { return _levelDescription; }
    }

    static float _startLoadingTimestamp;
    static float _endLoadingTimestamp;
    /// <summary>
    /// Clamped at zero because, while a new load is running, _startLoadingTimestamp is newer than
    /// the previous end time and the raw difference would be negative.
    /// </summary>
    public static float LastLoadingTime
    {
        get { return Mathf.Max(0f, _endLoadingTimestamp - _startLoadingTimestamp); }
    }
    
    /// <summary>
    /// Awake reads this to choose scoring tips over facts. It must be set before the component is
    /// added, because AddComponent runs Awake at once.
    /// </summary>
    static bool _loadEndless = false;

    static string _sceneName = null;
    static bool _move = false;
    static string _loadingScreenPrefabName = string.Empty;
    /// <summary>
    /// LoadScene clears this, and only IAmLoadedLevelAndIAmReady sets it. Update will not finish
    /// loading until it is true, even when the async operation is done.
    /// </summary>
    static bool _loadedLevelReady = false;
    /// <summary>
    /// When non-empty, InfoLabel shows this text instead of a hint, and the right panel stays
    /// hidden. WaitAndDestroy resets it to empty.
    /// </summary>
    static string _loadedMessage = string.Empty;

    AsyncOperation _loading;
    float _loadingTime;
    SimpleSpriteAutoSized _progressBar;
    SimpleSpriteAutoSized _indicatorBar;
    SimpleSpriteAutoSized _backLeft;
    SimpleSpriteAutoSized _backRight;
    Transform _fotoOffset;
    MapsScreen_HideableElement _backLeftHE;
    MapsScreen_HideableElement _backRightHE;
    /// <summary>
    /// InitializeProgressBar reads the bar sprite's width once. Update places the indicator at a
    /// local x of progress times this width.
    /// </summary>
    float _progressBarFullWidth;
    SpriteText _tapLabel;
    SpriteText _infoLabel;
    SpriteText _factoidLabel;
    SpriteText _shadowFactoidLabel;
    UIButton _shadow;
    bool _loadingCompleted;
    bool _isWatingForInput;
    /// <summary>
    /// FinishLoading sets this to 2, and Update counts it down once per frame while waiting. Taps
    /// in the first two frames after loading ends are therefore ignored.
    /// </summary>
    int _updateBeforeTakingInput;
    List<string> _factoids;
    GameObject _loadingScreenGameObject;

    /// <summary>
    /// Both delegates start as no-op lambdas, so they can be called when nobody has subscribed. Set
    /// replaces the chain and Add appends to it. Passing null to Set leaves a null, which the call
    /// sites check for.
    /// </summary>
    PreLoadingEndDelegate _preloadingEndDelegate = new PreLoadingEndDelegate(()=> { return; });
    PostLoadingEndDelegate _postloadingEndDelegate = new PostLoadingEndDelegate(() => { return; });
    public void SetPreLoadingEndDelegate(PreLoadingEndDelegate preloadingDelegate)
    {
        _preloadingEndDelegate = preloadingDelegate;
    }
    public void AddPreLoadingEndDelegate(PreLoadingEndDelegate preloadingDelegate)
    {
        _preloadingEndDelegate += preloadingDelegate;
    }
    public void SetPostLoadingEndDelegate(PostLoadingEndDelegate postloadingDelegate)
    {
        _postloadingEndDelegate = postloadingDelegate;
    }
    public void AddPostLoadingEndDelegate(PostLoadingEndDelegate postloadingDelegate)
    {
        _postloadingEndDelegate += postloadingDelegate;
    }

    /// <summary>
    /// Uses the default prefab and no hint message.
    /// </summary>
    public static Loading LoadScene(string sceneName, bool move)
    {
        return LoadScene(sceneName, DEFAULT_PREFAB_NAME, move, HintMessageType.None);
    }
    static HintMessageType _hintType = HintMessageType.None;
    /// <summary>
    /// Only records the request in static fields and creates the component; the instance's Start,
    /// StartBackMove and Update drive the actual loading later. The new component is returned so
    /// the caller can attach delegates.
    /// </summary>
    public static Loading LoadScene(string sceneName, string loadingScreenPrefabName, bool move, HintMessageType hintType)
    {
        TimeManager.RunSlomoEffectImmediately(1.0f);
        GameMessenger.Send(GameMessenger.Messages.SlomoRun, 1);

        _loadedLevelReady = false;
        _hintType = hintType;
        _sceneName = sceneName;
        // An empty name falls back to LoadingScreenDefault. Any other name is used as the prefab
        // file name under Prefabs/Loading.
        _loadingScreenPrefabName = (loadingScreenPrefabName == string.Empty) ? DEFAULT_PREFAB_NAME : loadingScreenPrefabName;
        _levelDescription = null;
        _startLoadingTimestamp = Time.time;
        Singleton.SoundManager.StopSounds(1);
        _move = move;

        // For the "maps" scene, the endless flag follows whether the level being left is
        // mapEndless. For other scenes the flag keeps its earlier value, which LoadMission sets
        // beforehand. Those scenes only decide the seasonal reload: true for the mapEndless and
        // EventVillage1 missions, false otherwise.
        if (sceneName.Equals("maps"))
            _loadEndless = LevelRoot.LoadedLevelDescription != null && LevelRoot.LoadedLevelDescription.levelName.Equals("mapEndless");
        else if (LevelBuilderUtility.GetMissionNameFromSceneName(_sceneName).Equals("mapEndless") || LevelBuilderUtility.GetMissionNameFromSceneName(_sceneName).Equals("EventVillage1"))
            Singleton.SeasonalContentReload(true);
        else
            Singleton.SeasonalContentReload(false);
        

        // AddComponent runs Awake immediately on this active object, so every static set above is
        // already in place when Awake reads it. Start runs later, before the component's first
        // Update.
        GameObject loadingGameObject = new GameObject("LoadingScreen");
        return loadingGameObject.AddComponent<Loading>();
    }
    public static Loading LoadMission(LevelBuilderUtility.LevelDescription levelDescription, string loadingScreenPrefabName, bool move, HintMessageType hintType)
    {
        // _loadEndless is set before LoadScene because Awake, which runs inside LoadScene, reads
        // it. _levelDescription is set after, because LoadScene clears it; it is only read later,
        // from Update and DoTap.
        Input.multiTouchEnabled = true;
        _loadEndless = levelDescription != null && levelDescription.levelName.Equals("mapEndless");
        Loading instance = LoadScene(levelDescription.scenePath, loadingScreenPrefabName, move, hintType);
        _levelDescription = levelDescription;
        _loadedMessage = string.Empty;
        return instance;
    }
    /// <summary>
    /// Same as the overload above, except that message is shown in InfoLabel instead of a hint.
    /// </summary>
    public static Loading LoadMission(LevelBuilderUtility.LevelDescription levelDescription, string loadingScreenPrefabName, string message, bool move, HintMessageType hintType)
    {
        Input.multiTouchEnabled = true;
        _loadEndless = levelDescription != null && levelDescription.levelName.Equals("mapEndless");
        Loading instance = LoadScene(levelDescription.scenePath, loadingScreenPrefabName, move, hintType);
        _levelDescription = levelDescription;
        _loadedMessage = message;
        return instance;
    }
    /// <summary>
    /// Awake sets this field, and Exist reports whether any Loading instance has been assigned to
    /// it.
    /// </summary>
    static Loading _instance = null;
    public static bool Exist
    {
        get { return (_instance != null); }
    }

    void Awake()
    {
        // The hint pool is built from localized strings on every screen. Endless loads get the 15
        // scoring tips, other loads the 35 facts and hints. Unlocking the bureau group adds 17
        // reward, general and challenge tips, so a non-endless load with the bureau unlocked has
        // 52 entries.
        string[] smallfacts = new string[] 
        {
            Zenmetor.Localization.Strings.GetString("FACTOID1"),
            Zenmetor.Localization.Strings.GetString("FACTOID2"),
            Zenmetor.Localization.Strings.GetString("FACTOID3"),
            Zenmetor.Localization.Strings.GetString("FACTOID4"),
            Zenmetor.Localization.Strings.GetString("FACTOID5"),
            Zenmetor.Localization.Strings.GetString("FACTOID6"),
            Zenmetor.Localization.Strings.GetString("FACTOID7"),
            Zenmetor.Localization.Strings.GetString("FACTOID8"),
            Zenmetor.Localization.Strings.GetString("FACTOID9"),
            Zenmetor.Localization.Strings.GetString("FACTOID10"),
            Zenmetor.Localization.Strings.GetString("FACTOID11"),
            Zenmetor.Localization.Strings.GetString("FACTOID12"),
            Zenmetor.Localization.Strings.GetString("FACTOID13"),
            Zenmetor.Localization.Strings.GetString("FACTOID14"),
            Zenmetor.Localization.Strings.GetString("FACTOID15"),
            Zenmetor.Localization.Strings.GetString("FACTOID16"),
            Zenmetor.Localization.Strings.GetString("FACTOID17"),
            Zenmetor.Localization.Strings.GetString("FACTOID18"),
            Zenmetor.Localization.Strings.GetString("FACTOID19"),
            Zenmetor.Localization.Strings.GetString("FACTOID20"),
            Zenmetor.Localization.Strings.GetString("HINT1"),
            Zenmetor.Localization.Strings.GetString("HINT2"),
            Zenmetor.Localization.Strings.GetString("HINT3"),
            Zenmetor.Localization.Strings.GetString("HINT4"),
            Zenmetor.Localization.Strings.GetString("HINT5"),
            Zenmetor.Localization.Strings.GetString("HINT6"),
            Zenmetor.Localization.Strings.GetString("HINT7"),
            Zenmetor.Localization.Strings.GetString("HINT8"),
            Zenmetor.Localization.Strings.GetString("HINT9"),
            Zenmetor.Localization.Strings.GetString("HINT10"),
            Zenmetor.Localization.Strings.GetString("HINT11"),
            Zenmetor.Localization.Strings.GetString("HINT12"),
            Zenmetor.Localization.Strings.GetString("HINT13"),
            Zenmetor.Localization.Strings.GetString("HINT14"),
            Zenmetor.Localization.Strings.GetString("HINT15")
        };
        string[] scoringtips = new string[] 
        {
            Zenmetor.Localization.Strings.GetString("SCORINGTIP1"),
            Zenmetor.Localization.Strings.GetString("SCORINGTIP2"),
            Zenmetor.Localization.Strings.GetString("SCORINGTIP3"),
            Zenmetor.Localization.Strings.GetString("SCORINGTIP4"),
            Zenmetor.Localization.Strings.GetString("SCORINGTIP5"),
            Zenmetor.Localization.Strings.GetString("SCORINGTIP6"),
            Zenmetor.Localization.Strings.GetString("SCORINGTIP7"),
            Zenmetor.Localization.Strings.GetString("SCORINGTIP8"),
            Zenmetor.Localization.Strings.GetString("SCORINGTIP9"),
            Zenmetor.Localization.Strings.GetString("SCORINGTIP10"),
            Zenmetor.Localization.Strings.GetString("SCORINGTIP11"),
            Zenmetor.Localization.Strings.GetString("SCORINGTIP12"),
            Zenmetor.Localization.Strings.GetString("SCORINGTIP13"),
            Zenmetor.Localization.Strings.GetString("SCORINGTIP14"),
            Zenmetor.Localization.Strings.GetString("SCORINGTIP15")
        };
        string[] rewardtips = new string[] 
        {
            Zenmetor.Localization.Strings.GetString("REWARDTIP1"),
            Zenmetor.Localization.Strings.GetString("REWARDTIP2"),
            Zenmetor.Localization.Strings.GetString("REWARDTIP3"),
            Zenmetor.Localization.Strings.GetString("REWARDTIP4"),
            Zenmetor.Localization.Strings.GetString("REWARDTIP5"),
            Zenmetor.Localization.Strings.GetString("REWARDTIP6")
        };
        string[] generaltips = new string[] 
        {
            Zenmetor.Localization.Strings.GetString("GENERALTIP1"),
            Zenmetor.Localization.Strings.GetString("GENERALTIP2"),
            Zenmetor.Localization.Strings.GetString("GENERALTIP3"),
            Zenmetor.Localization.Strings.GetString("GENERALTIP4"),
            Zenmetor.Localization.Strings.GetString("GENERALTIP5"),
            Zenmetor.Localization.Strings.GetString("GENERALTIP6"),
            Zenmetor.Localization.Strings.GetString("GENERALTIP7")
        };
        string[] challengetips = new string[] 
        {
            Zenmetor.Localization.Strings.GetString("CHALLENGETIP1"),
            Zenmetor.Localization.Strings.GetString("CHALLENGETIP2"),
            Zenmetor.Localization.Strings.GetString("CHALLENGETIP3"),
            Zenmetor.Localization.Strings.GetString("CHALLENGETIP4")
        };
        _factoids = new List<string>();
        if (_loadEndless)
        {
            foreach (string endlesstip in scoringtips)
            {
                _factoids.Add(endlesstip);
            }
        }
        else
        {
            foreach (string factoid in smallfacts)
            {
                _factoids.Add(factoid);
            }
        }
        if (Singleton.ShopData.IsBureauGroupUnlocked())
        {
            foreach (string bureautip in rewardtips)
            {
                _factoids.Add(bureautip);
            }
            foreach (string bureautip in generaltips)
            {
                _factoids.Add(bureautip);
            }
            foreach (string bureautip in challengetips)
            {
                _factoids.Add(bureautip);
            }
        }
        
        _instance = this;
        // The prefab is parented under this object, so it survives scene loads with it through
        // DoNotDestroyOnLoad in Start. OnDestroy destroys it explicitly.
        _loadingScreenGameObject = Utils.LoadAndInstantiateAssetByPath("Assets/Resources/Prefabs/Loading/" + _loadingScreenPrefabName + ".prefab");
        if (_loadingScreenGameObject != null)
        {
            _loadingScreenGameObject.transform.parent = this.transform;
        }
        // Inactive children are included, so every placement is bound to the UI camera before it
        // is first shown.
        EZScreenPlacement[] placement = GetComponentsInChildren<EZScreenPlacement>(true);
        foreach (EZScreenPlacement p in placement)
        {
            p.renderCamera = Singleton.UI.UICamera;
        }

        // Taps anywhere reach OnInput through the UI manager, as well as through the Shadow
        // button's own input delegate set in Start. OnDestroy removes the listener by passing an
        // equal delegate.
        UIManager.instance.AddMouseTouchPtrListener(new UIManager.PointerInfoDelegate(OnInput));

        // Drops every existing messenger subscription. A receiver of NeedTapOnLoading, which
        // Update sends, must subscribe after this point.
        GameMessenger.UnsubscribeAll();
    }

    void Start()
    {
        // Keeps the screen alive across the switch to the "Loading" scene and then to the target
        // scene. It is removed only by WaitAndDestroy.
        DontDestroyOnLoad(this);

        InitializeProgressBar();
        _tapLabel = Utils.FindComponent<SpriteText>(transform, "TapLabel");
        _tapLabel.Hide(true);
        _loading = null;
        
        _shadow = Utils.FindTransform(this.transform, "Shadow").GetComponent<UIButton>();
        _shadow.SetInputDelegate(OnInput);
        // The Shadow button is registered under the TapButton mapping, so the controller buttons
        // in _mappingInfo act as a tap. The element goes into the static list that
        // OnMappingActiveElements returns.
        BaseControlledElement be = ControllerManager.GetControlledElementFromObject("TapButton", _shadow, _mappingInfo);
        if (be != null)
        {
            _controlledElements.Add(be);
        }
 
        _backLeft = Utils.FindTransform(this.transform, "BackgroundLeft").GetComponent<SimpleSpriteAutoSized>();
        _backRight = Utils.FindTransform(this.transform, "BackgroundRight").GetComponent<SimpleSpriteAutoSized>();

        _fotoOffset = Utils.FindTransform(_backRight.transform, "offsetFoto");
        OneTimePrizeInfo osi = Singleton.GetCurrentSeasonInfo();
        if (osi != null)
        {
            GameObject osiPrefab = Utils.LoadAndInstantiateAssetByPath(osi.prefab);
            if (osiPrefab != null)
            {
                osiPrefab.transform.parent = _fotoOffset;
                // Shifts the seasonal prefab left by half the panel height, scaled by the screen
                // aspect. With a 16:9 screen and a panel height of 2, the local x is about -1.78.
                osiPrefab.transform.localPosition = (Vector3.left * Screen.width / Screen.height) * _backRight.height / 2;
            }
        }

        _backLeftHE = _backLeft.GetComponent<MapsScreen_HideableElement>();
        _backRightHE = _backRight.GetComponent<MapsScreen_HideableElement>();

        Vector3 backLeftHiden = _backLeft.transform.position;
        Vector3 backLeftVisible = _backLeft.transform.position;
        Vector3 backRightHiden = _backRight.transform.position;
        Vector3 backRightVisible = _backRight.transform.position;

        // Hidden and visible x are measured from the screen edges in world units. With the left
        // edge at x -10 and a panel width of 4, the left panel is hidden at -16 and visible at -8.
        // The right panel mirrors this from the right edge.
        Vector3 screeenpoint = Singleton.UI.UICamera.ScreenToWorldPoint(Vector3.zero);
        backLeftHiden.x = screeenpoint.x - _backLeft.width * 3 / 2;
        backLeftVisible.x = screeenpoint.x + _backLeft.width / 2;
        screeenpoint = Singleton.UI.UICamera.ScreenToWorldPoint(new Vector3(Singleton.UI.UICamera.pixelWidth, 0, 0));
        backRightHiden.x = screeenpoint.x + _backRight.width * 3 / 2;
        backRightVisible.x = screeenpoint.x - _backRight.width / 2;

        // With move set, the panels start off screen behind a fully transparent shadow so they can
        // slide in. Otherwise they start in place behind an opaque shadow.
        if (_move)
        {
            _backLeft.transform.position = backLeftHiden;
            _backRight.transform.position = backRightHiden;
            _shadow.Color = new Color(0, 0, 0, 0);
        }
        else
        {
            _backLeft.transform.position = backLeftVisible;
            _backRight.transform.position = backRightVisible;
            _shadow.Color = new Color(0, 0, 0, 1);
        }

        _backLeftHE.HiddenPosition = backLeftHiden;
        _backLeftHE.VisiblePosition = backLeftVisible;
        _backRightHE.HiddenPosition = backRightHiden;
        _backRightHE.VisiblePosition = backRightVisible;

        // With a message, InfoLabel shows it and the right panel is put back off screen and never
        // shown. Without one, the right panel slides in with the left.
        if (_loadedMessage != string.Empty)
        {
            _infoLabel = Utils.FindComponent<SpriteText>(transform, "InfoLabel");
            if (_infoLabel != null && _loadedMessage != string.Empty)
            {
                _infoLabel.Text = _loadedMessage;
            }

            _backRight.transform.position = backRightHiden;
        }
        else
        {
            _backRightHE.Show();
        }
        

        _backLeftHE.Show();

        
        StartCoroutine("StartBackMove");
    }
    /// <summary>
    /// Fades the shadow toward opaque while either panel moves, then sets the hint text, invokes
    /// the pre-loading delegate and switches to the "Loading" scene. The level load itself begins
    /// in StartLoading, which is handed to Singleton.GC as a callback once that scene has loaded.
    /// </summary>
    IEnumerator StartBackMove()
    {
            while (_backLeftHE.InMoving || _backRightHE.InMoving)
            {
                // Each frame the alpha closes a fraction deltaTime * Speed of the remaining gap to
                // 1. It therefore approaches full opacity rather than jumping to it.
                _shadow.Color = new Color(0, 0, 0, Mathf.Lerp(_shadow.Color.a, 1, Time.deltaTime * _backLeftHE.Speed));
                yield return null;
            }
        
        // Any BriefView in the scene is removed before the scene switch.
        BriefView brief = FindObjectOfType(typeof(BriefView)) as BriefView;
        if (brief != null)
        {
            Destroy(brief.gameObject);
            brief = null;
        }

        if (_loadedMessage == string.Empty)
        {
            _factoidLabel = Utils.FindComponent<SpriteText>(transform, "FactoidLabel");
            _shadowFactoidLabel = Utils.FindComponent<SpriteText>(transform, "ShadowFactoidLabel");
            if (_factoidLabel != null)
            {
                string text = string.Empty;
                // None and any value not listed leave the label empty. Factoid picks uniformly
                // from _factoids; the upper bound of Random.Range is exclusive, so the index stays
                // in range.
                switch (_hintType)
                {
                    case HintMessageType.None:
                        {
                            text = string.Empty;
                            break;
                        }
                    case HintMessageType.Factoid:
                        {
                            int randomIndex = UnityEngine.Random.Range(0, _factoids.Count);
                            text = _factoids[randomIndex];
                            break;
                        }
                    case HintMessageType.DeathFromBullet:
                        {
                            text = Zenmetor.Localization.Strings.GetString("HintDeathFromBullet");
                            break;
                        }
                    case HintMessageType.DeathFromGrenade:
                        {
                            text = Zenmetor.Localization.Strings.GetString("HintDeathFromGrenade");
                            break;
                        }
                    case HintMessageType.DeathFromMine:
                        {
                            text = Zenmetor.Localization.Strings.GetString("HintDeathFromMine");
                            break;
                        }
                    case HintMessageType.DeathFromPlane:
                        {
                            text = Zenmetor.Localization.Strings.GetString("HintDeathFromPlane");
                            break;
                        }

                        case HintMessageType.DeathFromTank:
                        {
                            text = Zenmetor.Localization.Strings.GetString("HintDeathFromTank");
                            break;
                        }

                        case HintMessageType.SkippedPlanes:
                        {
                            text = Zenmetor.Localization.Strings.GetString("HintSkippedPlanes");
                            break;
                        }
                }

                _factoidLabel.Text = text;
                if (_shadowFactoidLabel != null)
                {
                    _shadowFactoidLabel.Text = text;
                }
            }
        }

        // The bar and indicator, hidden since InitializeProgressBar, appear only now that the
        // panels have arrived.
        _progressBar.gameObject.SetActive(true);
        _indicatorBar.gameObject.SetActive(true);

        if (_preloadingEndDelegate != null)
        {
            _preloadingEndDelegate();
        }

        Singleton.SoundManager.StopSounds(0);
        // The switch to the intermediate "Loading" scene must finish before the target load
        // starts, so the loop yields until isLoadingLevel clears.
        Application.LoadLevel("Loading");
        while (Application.isLoadingLevel == true)
        {
            yield return null;
        }

        Singleton.GC(StartLoading);
    }

    /// <summary>
    /// Runs after the "Loading" scene is in place. It unloads the UI atlas textures that no
    /// material still uses, resets the state Update relies on, and starts the async load of the
    /// requested scene.
    /// </summary>
    void StartLoading()
    {
        bool isGUIMaterialInScene = false;
        bool isMapButtonsAtlasInScene = false;
        // A texture named "guimaterial" or "mapbuttonsatlas" is unloaded only when no non-hidden
        // material still uses it; every material is scanned for both.
        UnityEngine.Object[] allObjects = FindObjectsOfTypeIncludingAssets(typeof(UnityEngine.Object));
        foreach (UnityEngine.Object o in allObjects)
        {
            UnityEngine.Material m = o as UnityEngine.Material;
            if (m != null && m.shader != null && m.shader.name.Contains("Hidden/"))
            {
                continue;
            }
            if (m != null && m.HasProperty("_MainTex") && m.mainTexture != null && m.mainTexture.name.ToLower() == "guimaterial")
            {
                isGUIMaterialInScene = true;
            }
            if (m != null && m.HasProperty("_MainTex") && m.mainTexture != null && m.mainTexture.name.ToLower() == "mapbuttonsatlas")
            {
                isMapButtonsAtlasInScene = true;
            }
        }
        if (isGUIMaterialInScene == false)
        {
            foreach (UnityEngine.Object o in allObjects)
            {
                Texture2D t = o as Texture2D;
                if (t != null && t.name.ToLower() == "guimaterial")
                {
                    Resources.UnloadAsset(o);
                }
            }
        }
        if (isMapButtonsAtlasInScene == false)
        {
            foreach (UnityEngine.Object o in allObjects)
            {
                Texture2D t = o as Texture2D;
                if (t != null && t.name.ToLower() == "mapbuttonsatlas")
                {
                    Resources.UnloadAsset(o);
                }
            }
        }
        _isWatingForInput = false;
        _updateBeforeTakingInput = 0;
        _loadingCompleted = false;
        // _loadingTime restarts at zero so the time-based part of the progress curve starts fresh.
        // It keeps running after FinishLoading, where it drives the tap label fade.
        _loadingTime = 0;
        _loading = Application.LoadLevelAsync(_sceneName);
    }
    /// <summary>
    /// The loaded level calls this once its own setup is finished. Update ends loading only after
    /// this call has been made and the async operation is done.
    /// </summary>
    public static void IAmLoadedLevelAndIAmReady()
    {
        _loadedLevelReady = true;
    }
    /// <summary>
    /// Runs through Singleton.GC once loading completes. It records the end time for
    /// LastLoadingTime, shows the tap label and arms input after a two-frame delay. Clearing
    /// _loading switches Update over to the tap label fade.
    /// </summary>
    void FinishLoading()
    {
        _endLoadingTimestamp = Time.time;
        _tapLabel.Hide(false);

        _isWatingForInput = true;
        _updateBeforeTakingInput = 2;

        _loading = null;

        

        // Reports a tutorial analytics step; only the first matching condition is reported.
        if (TutorialHelper.IsFirstMission)
        {
            GameAnalytics.TutorialStepT("First_Mission_Loaded");
            GameAnalyticsKontagent.ToutorialStepCompleted("First_Mission_Loaded");
        }
        else if (TutorialHelper.IsSecondMission)
        {
            GameAnalytics.TutorialStepT("Second_Mission_Loaded");
            GameAnalyticsKontagent.ToutorialStepCompleted("Second_Mission_Loaded");
        }
        else if (TutorialHelper.IsForcingPurchase)
        {
            GameAnalytics.TutorialStepT("First_Map_Loading_Completed");
            GameAnalyticsKontagent.ToutorialStepCompleted("First_Map_Loading_Completed");
        }
    }

    /// <summary>
    /// Starts the bar at zero percent with the indicator at local x 0. Both stay hidden until
    /// StartBackMove shows them.
    /// </summary>
    private void InitializeProgressBar()
    {
        _progressBar = Utils.FindComponent<SimpleSpriteAutoSized>(transform, "ProgressBar");
        _indicatorBar = Utils.FindComponent<SimpleSpriteAutoSized>(transform, "Indicator");
        _progressBar.renderer.material.SetFloat("_Percent", 0.0f);
        _progressBarFullWidth = _progressBar.width;
        _indicatorBar.transform.localPosition = new Vector3(0, _indicatorBar.transform.localPosition.y, _indicatorBar.transform.localPosition.z);
        _progressBar.gameObject.SetActive(false);
        _indicatorBar.gameObject.SetActive(false);
    }

    /// <summary>
    /// This ref overload is the UIManager pointer listener; the by-value overload below is the
    /// Shadow button's input delegate. Both forward press, release, tap and release-off to DoTap,
    /// which ignores input until loading has finished.
    /// </summary>
    void OnInput(ref POINTER_INFO ptr)
    {
        switch (ptr.evt)
        {
            case POINTER_INFO.INPUT_EVENT.PRESS:
            case POINTER_INFO.INPUT_EVENT.RELEASE:
            case POINTER_INFO.INPUT_EVENT.TAP:
            case POINTER_INFO.INPUT_EVENT.RELEASE_OFF:
                {
                    DoTap();
                    break;
                }
        }
    }
    void OnInput(POINTER_INFO ptr)
    {
        switch (ptr.evt)
        {
            case POINTER_INFO.INPUT_EVENT.PRESS:
            case POINTER_INFO.INPUT_EVENT.RELEASE:
            case POINTER_INFO.INPUT_EVENT.TAP:
            case POINTER_INFO.INPUT_EVENT.RELEASE_OFF:
                {
                    DoTap();
                    break;
                }
        }
    }

    /// <summary>
    /// Acts only once, because clearing _isWatingForInput turns later taps into no-ops. It marks
    /// gameplay as started, slides both panels out, removes the text labels and reports tutorial
    /// analytics before starting WaitAndDestroy.
    /// </summary>
    void DoTap()
    {
        if (_isWatingForInput && _updateBeforeTakingInput <= 0)
        {
            _isWatingForInput = false;
            _tapLabel.Hide(true);
            if (GameplayRoot.Exists())
                GameplayRoot.IsGameplayStarted = true;

            // Dividing by 3 also slows the shadow fade in WaitAndDestroy, which is scaled by
            // _backLeftHE.Speed.
            _backLeftHE.Speed /= 3;
            _backRightHE.Speed /= 3;


                _backLeftHE.Hide();
                _backRightHE.Hide();
            

            if (_infoLabel != null)
            {
                Destroy(_infoLabel.gameObject);
            }
            if (_factoidLabel != null)
            {
                Destroy(_factoidLabel.gameObject);
            }
            if (_shadowFactoidLabel != null)
            {
                Destroy(_shadowFactoidLabel.gameObject);
            }

            if (TutorialHelper.IsFirstMission)
            {
                GameAnalytics.TutorialStepT("First_Mission_Started");
                GameAnalyticsKontagent.ToutorialStepCompleted("First_Mission_Started");
            }
            else if (TutorialHelper.IsSecondMission)
            {
                GameAnalytics.TutorialStepT("Second_Mission_Started");
                GameAnalyticsKontagent.ToutorialStepCompleted("Second_Mission_Started");
            }
            else if (TutorialHelper.IsNextMission)
            {
                if (_levelDescription != null)
                {
                    GameAnalytics.TutorialStepT("Next_Mission_Started_NN", _levelDescription.levelName);
                    GameAnalyticsKontagent.ToutorialStepCompleted("Next_Mission_Started_NN");
                }
            }
            else if (TutorialHelper.IsForcingPurchase)
            {
                GameAnalytics.TutorialStepT("Open_LevelUp_popup");
                GameAnalyticsKontagent.ToutorialStepCompleted("Open_LevelUp_popup");
            }

            StartCoroutine("WaitAndDestroy");
        }
    }
    /// <summary>
    /// Waits until each panel has either stopped or passed halfway, fading the shadow toward
    /// transparent at four times the fade-in rate. It then resets the message and hint for the next
    /// load, invokes the post-loading delegate and destroys the screen.
    /// </summary>
    IEnumerator WaitAndDestroy()
    {
        while ((_backLeftHE.InMoving && !_backLeftHE.HalfWay) || (_backRightHE.InMoving && !_backRightHE.HalfWay))
        {
            _shadow.Color = new Color(0, 0, 0, Mathf.Lerp(_shadow.Color.a, 0, Time.deltaTime * 4 * _backLeftHE.Speed)); 
            yield return null;
        }

        _loadedMessage = string.Empty;
        _hintType = HintMessageType.None;
        if (_postloadingEndDelegate != null)
        {
            _postloadingEndDelegate();
        }
        Destroy(this.gameObject);
    }

    void Update()
    {
        // While the time scale is zero or less, real frame time is used, so the progress curve and
        // the tap fade keep moving during a pause.
        _loadingTime += (TimeManager.TimeScale > 0) ? TimeManager.DeltaTimeScaled : Singleton.RealTimeDelta;
        if (_isWatingForInput && _updateBeforeTakingInput > 0)
        {
            _updateBeforeTakingInput -= 1;
        }
        if (_loading != null)
        {
            // Pushes the real progress toward 1 as time passes, reaching 1 after 30 seconds. With
            // progress 0.5 after 15 seconds, 0.5^0.8 is about 0.574, so ltp is about 0.787; from
            // 30 seconds on, ltp is 1.
            float ltp = _loading.progress + (1.0f - _loading.progress) * Mathf.Pow(Mathf.Min(1.0f, _loadingTime / 30.0f), 0.8f);
            float p;
            // For a mission, half the bar is the scene load and half is the level's
            // initialization. With ltp 0.787 and InitializationProgress 0.2, p is about 0.49.
            if (_levelDescription != null)
                p = 0.5f * ltp + 0.5f * LevelRoot.InitializationProgress;
            else
                p = ltp;
            if (_progressBar != null)
                _progressBar.renderer.material.SetFloat("_Percent", p);
            if (_indicatorBar != null)
                _indicatorBar.transform.localPosition = new Vector3(p * _progressBarFullWidth, _indicatorBar.transform.localPosition.y, _indicatorBar.transform.localPosition.z);
            // _loadingCompleted stops this block from running again in the frames before
            // FinishLoading clears _loading.
            if (_loading.isDone && _loadedLevelReady == true && _loadingCompleted == false)
            {
                _indicatorBar.gameObject.SetActive(false);
                _progressBar.gameObject.SetActive(false);
                _loadingCompleted = true;
                Singleton.GC(FinishLoading);
                GameMessenger.Send(GameMessenger.Messages.NeedTapOnLoading, this);
            }
        }
        else
        {
            // After loading, _loading is null and the tap label pulses with a period of 1 second.
            _tapLabel.Color = CalculateFadeAlpha(0.5f);
        }
    }
    /// <summary>
    /// The tap label alpha is a triangle wave with period 2 * fadeTime. With fadeTime 0.5 and
    /// _loadingTime 1.2: di = 2, dt = 0.2, alpha = 0.4 rising; at 1.7 di = 3 and alpha falls to
    /// 0.6.
    /// </summary>
    Color CalculateFadeAlpha(float fadeTime)
    {
        float da = 1.0f / fadeTime;
        int di = (int)(Mathf.Floor(_loadingTime * da));
        float dt = _loadingTime - fadeTime * di;
        float alpha = dt * da;
        return new Color(1.0f, 1.0f, 1.0f, (di % 2 == 0) ? alpha : 1.0f - alpha);
    }

    /// <summary>
    /// Maps six controller buttons, on press, to TapButton. Start uses this list to bind the Shadow
    /// button, so any of these buttons acts as a tap.
    /// </summary>
    private List<ControllerManager.MappingInfo> _mappingInfo = new List<ControllerManager.MappingInfo>()
    {
        new ControllerManager.MappingInfo(ControlledActions.ActionType.A, ControlledActions.ActionState.Down, "TapButton", "TapButton"),
        new ControllerManager.MappingInfo(ControlledActions.ActionType.B, ControlledActions.ActionState.Down, "TapButton", "TapButton"),
        new ControllerManager.MappingInfo(ControlledActions.ActionType.X, ControlledActions.ActionState.Down, "TapButton", "TapButton"),
        new ControllerManager.MappingInfo(ControlledActions.ActionType.Y, ControlledActions.ActionState.Down, "TapButton", "TapButton"),
        new ControllerManager.MappingInfo(ControlledActions.ActionType.RightShoulder, ControlledActions.ActionState.Down, "TapButton", "TapButton"),
        new ControllerManager.MappingInfo(ControlledActions.ActionType.LeftShoulder, ControlledActions.ActionState.Down, "TapButton", "TapButton")
    };
    /// <summary>
    /// Static so OnMappingActiveElements can return it without an instance. Start adds to it and
    /// OnDestroy clears it.
    /// </summary>
    static List<BaseControlledElement> _controlledElements = new List<BaseControlledElement>();

    /// <summary>
    /// Undoes Awake and Start. It clears the controller elements, removes the pointer listener and
    /// destroys the screen prefab. It then unloads the materials and textures used by the panels,
    /// the bar and the indicator, and drops the references and both delegates.
    /// </summary>
    void OnDestroy()
    {
        _controlledElements.Clear();
        UIManager.instance.RemoveMouseTouchPtrListener(new UIManager.PointerInfoDelegate(OnInput));

        gameObject.SetActive(false);
        if (_loadingScreenGameObject != null)
        {
            Destroy(_loadingScreenGameObject);
        }
        UnityEngine.Object[] allObjects = FindObjectsOfTypeIncludingAssets(typeof(UnityEngine.Object));
        foreach (UnityEngine.Object o in allObjects)
        {
            UnityEngine.Material m = o as UnityEngine.Material;
            if (m != null && m.shader != null && m.shader.name.Contains("Hidden/"))
            {
                continue;
            }
            // Unloads materials that share a texture with either panel or the indicator.
            // Hidden-shader materials are skipped, as in StartLoading.
            if (m != null && m.HasProperty("_MainTex") && m.mainTexture != null 
                && (m.mainTexture == _backLeft.renderer.material.mainTexture
                || m.mainTexture == _backRight.renderer.material.mainTexture
                || m.mainTexture == _indicatorBar.renderer.material.mainTexture))
            {
                Resources.UnloadAsset(m); 
            }
        }
        if (_backLeft != null)
        {
            DestroyObject(_backLeft.renderer.material);
            Destroy(_backLeft.gameObject);
            Resources.UnloadAsset(_backLeft.renderer.material.mainTexture);
        }

        if (_backRight != null)
        {
            DestroyObject(_backRight.renderer.material);
            Destroy(_backRight.gameObject);
            Resources.UnloadAsset(_backRight.renderer.material.mainTexture);
        }
        if (_indicatorBar != null)
        {
            DestroyObject(_indicatorBar.renderer.material);
            Destroy(_indicatorBar.gameObject);
            Resources.UnloadAsset(_indicatorBar.renderer.material.mainTexture);
        }
        if (_progressBar != null)
        {
            DestroyObject(_progressBar.renderer.material);
            Destroy(_progressBar.gameObject);
            Resources.UnloadAsset(_progressBar.renderer.material.mainTexture);
        }


        _indicatorBar = null;
        _progressBar = null;
        _backLeft = null;
        _backRight = null;
        _backLeftHE = null;
        _backRightHE = null;

        if (_tapLabel != null)
            Destroy(_tapLabel);
        _tapLabel = null;
        if (_infoLabel != null)
            Destroy(_infoLabel);
        _infoLabel = null;
        if (_factoidLabel != null)
            Destroy(_factoidLabel);
        _factoidLabel = null;
        if (_shadow != null)
            Destroy(_shadow);
        _shadow = null;

        _preloadingEndDelegate = null;
        _postloadingEndDelegate = null;
    }

    //** OneExit Controller Supporting

    static public List<BaseControlledElement> OnMappingActiveElements()
    {
        // Returns a copy, so callers can change the list without touching _controlledElements.
        List<BaseControlledElement> activeElements = new List<BaseControlledElement>();
        activeElements.AddRange(_controlledElements);
        return activeElements;
    }
}
