/*
 * Caps Application.targetFrameRate at one of four levels (60, 30, 15, 8 fps) based on user
 * activity, so the app renders less while idle or unfocused. Input is sampled in FixedUpdate and
 * Update, and focus changes arrive through OnApplicationFocus. Every level change goes through
 * SetSaving, which also refreshes the optional on-screen label. Shared state is the current level
 * plus timestamps for the idle and scroll timeouts, and entering Normal restarts the idle timer. A
 * PowerSaving setting other than Auto keeps the cap at Full and leaves the manager inactive.
 */
using UnityEngine;
using UnityEngine.UI;
using BreakFast;

public class FpsSavingManager : MonoBehaviour
{
    /// <summary>
    /// Set by the first instance to wake; later instances leave it unchanged.
    /// </summary>
    public static FpsSavingManager Instance;
    [SerializeField]
    Text SavingModeText;

    private bool _isActive = false;
    /// <summary>
    /// Each write re-reads the PowerSaving setting. Under Auto, true selects Normal and false
    /// selects Full. Any other value forces Full and stores false, so reading the property back can
    /// differ from what was written.
    /// </summary>
    public bool IsActive { get=> _isActive;
        set { _isActive = value; 
            if(SettingsManager.Instance.GetSetting(SettingEnum.SectionType.Advanced,SettingEnum.KeyType.PowerSaving,SettngsConstants.Auto)== SettngsConstants.Auto)
             {
                if (!_isActive)
                {
                    SetSaving(FpsType.Full);
                    SetDebugText("DISABLE");
                }
                else
                {
                    SetSaving(FpsType.Normal);
                }
            }
            else
            {
                SetSaving(FpsType.Full);
                SetDebugText("DISABLE");
                _isActive = false;
                
            }

        }
    }

    /// <summary>
    /// While false, mouse movement does not wake the Saving level.
    /// </summary>
    bool _isFocus=false;
    private FpsType _savingType;
    private double _idleTime = 0;
    private double _mouseWheelTime = 0;
    Vector3 _mousePosition;
    bool _isMouseDown = false,_isMouseWheelAction=false;
    /// <summary>
    /// Each value is also its frame-rate cap, cast to int in SetSaving.
    /// </summary>
    enum FpsType
    {
        Full=60,
        TextInput=30,
        Normal=15,
        Saving=8
    }

    void Awake()
    {
        if (Instance == null)
            Instance = this;
    }

    void Start()
    {
        // Runs the setter, which consults the setting; the lines after it reset input flags and
        // timestamps before Normal is applied.
        IsActive = true;
        _isMouseDown = false;
        _isMouseWheelAction = false;
        _mousePosition = new Vector2();
        _idleTime = Time.realtimeSinceStartup;
        _mouseWheelTime = Time.realtimeSinceStartup;
        if (_isActive)
            SetSaving(FpsType.Normal);
    }

    private void Update()
    {
        if (_isActive)
        {
            // The level check means SetSaving runs only once per switch into TextInput, not on
            // every frame that has a GUI change.
            if (_savingType != FpsType.TextInput && GUI.changed)
            {
                SetSaving(FpsType.TextInput);
            }
            if (_savingType != FpsType.TextInput && FileBrowser.IsOpening)
            {
                SetSaving(FpsType.TextInput);
            }
        }
    }

    void FixedUpdate()
    {
        if (_isActive)
        {
            var currentTime = Time.realtimeSinceStartup;
            // Saving wakes to Normal only when the mouse has moved since its position was recorded
            // and the window has focus.
            if (_savingType == FpsType.Saving && _mousePosition != Input.mousePosition&&_isFocus)
            {
                _mousePosition = Input.mousePosition;
                SetSaving(FpsType.Normal);
            }
            else if (_savingType == FpsType.Normal && currentTime - _idleTime > 5d)
            {
                // Reached after more than 5 s in Normal, counted from the _idleTime stamp: Normal
                // entered at t = 10 s drops to Saving once the time passes 15 s. The mouse
                // position is recorded so the branch above can detect the next movement.
                _mousePosition = Input.mousePosition;
                SetSaving(FpsType.Saving);
            }

            // The _isMouseDown flag raises the cap to Full once per press, and the matching
            // release returns it to Normal.
            if (Input.GetMouseButtonDown(0) && !_isMouseDown)
            {
                _isMouseDown = true;
                _isMouseWheelAction = false;
                SetSaving(FpsType.Full);
            }
            if (Input.GetMouseButtonUp(0) && _isMouseDown)
            {
                _isMouseDown = false;
                SetSaving(FpsType.Normal);
            }

            // Scrolling or holding an arrow key raises the cap to Full once. The else branch
            // returns to Normal on a frame with no scroll, no held button and more than 1.5 s
            // since the action began: an action starting at t = 20 s can fall back after t = 21.5
            // s.
            if ((Input.mouseScrollDelta.y != 0 || Input.GetKey(KeyCode.UpArrow) || Input.GetKey(KeyCode.DownArrow)) && !_isMouseWheelAction)
            {
                _isMouseWheelAction = true;
                _mouseWheelTime = Time.realtimeSinceStartup;
                SetSaving(FpsType.Full);
            }
            else if (Input.mouseScrollDelta.y == 0 && _isMouseWheelAction && !_isMouseDown && currentTime - _mouseWheelTime > 1.5)
            {
                _isMouseWheelAction = false;
                SetSaving(FpsType.Normal);
            }

            // While a file drag is reported, RequestFull runs each fixed step, which keeps
            // restarting the 1.5 s timeout.
            if(NativePluginAPI.HasFileDragging())
            {
                RequestFull();
            }
        }
    }

    /// <summary>
    /// Reuses the scroll flag and timestamp, so the scroll timeout in FixedUpdate later returns the
    /// cap to Normal.
    /// </summary>
    public void RequestFull()
    {
        _isMouseWheelAction = true;
        _mouseWheelTime = Time.realtimeSinceStartup;
        SetSaving(FpsType.Full);
    }
    /// <summary>
    /// Gaining focus selects Normal and losing it selects Saving, but only while active; the focus
    /// flag is stored either way.
    /// </summary>
    void OnApplicationFocus(bool isFocus)
    {
        _isFocus = isFocus;
        if (_isActive)
        {
            if (isFocus)
            {
                SetSaving(FpsType.Normal);
            }
            else
            {
                SetSaving(FpsType.Saving);
            }
        }
    }

    /// <summary>
    /// Stores the level before applying the cap. Normal also restarts the idle timer that
    /// FixedUpdate measures against.
    /// </summary>
    void SetSaving(FpsType savingType)
    {
        _savingType = savingType;
        switch (_savingType)
        {
            case FpsType.Saving:
                Application.targetFrameRate = (int)FpsType.Saving;
                SetDebugText("SAVING");
                break;
            case FpsType.Normal:
                _idleTime = Time.realtimeSinceStartup;
                Application.targetFrameRate = (int)FpsType.Normal;
                SetDebugText("NORMAL");
                break;
            case FpsType.TextInput:
                Application.targetFrameRate = (int)FpsType.TextInput;
                SetDebugText("TEXT INPUT");
                break;
            case FpsType.Full:
                Application.targetFrameRate = (int)FpsType.Full;
                SetDebugText("FULL");
                break;
        }

    }
    /// <summary>
    /// Called after targetFrameRate is set, so the label shows the new cap; with no label assigned
    /// it does nothing.
    /// </summary>
    void SetDebugText(string text)
    {
        
        if(SavingModeText)
        {
            SavingModeText.text = $"Saving Mode : {text} Max FPS = {Application.targetFrameRate}";
        }
    }
}
