/*
 * Turns the first touch, or the left mouse button when no touches exist off mobile, into per-frame
 * down, stay and up flags plus tap, double-tap and swipe results. Each Update clears the frame
 * flags, polls input, rescales thresholds to the screen width, classifies taps, filters touches
 * that began on NGUI's UI layers, and finally classifies swipes. Tap and swipe results carry
 * across frames, but the is-properties report them only on a touch-up frame. Touches off the UI
 * are also tested against 2D colliders, which callers read through touchHits and IsGobInTouchHits.
 */
using UnityEngine;

using Lanviria;

public class InputController : MonoBehaviour
{
    private static InputController m_Instance;
    public static InputController instance
    {
        get
        {
            if (m_Instance == null)
            {
                // Created on first access when none is held; Awake leaves m_Instance unset, so
                // this getter is the only place it is assigned.
                m_Instance = new GameObject("InputController").AddComponent<InputController>();
            }
            return m_Instance;
        }
    }

    private bool m_IsEnabled = true;
    public bool isEnabled
    {
        get { return m_IsEnabled; }
        set { m_IsEnabled = value; }
    }

    private int m_TouchCount;
    public int touchCount
    {
        get { return m_TouchCount; }
    }

    private bool m_IsTouchDown;
    public bool isTouchDown
    {
        get { return m_IsTouchDown; }
    }

    private bool m_IsTouchStay;
    public bool isTouchStay
    {
        get { return m_IsTouchStay; }
    }

    private bool m_IsTouchUp;
    public bool isTouchUp
    {
        get { return m_IsTouchUp; }
    }

    private Vector3 m_TouchPos;
    public Vector3 touchPos
    {
        get { return m_TouchPos; }
    }

    // Tap Logic
    private Vector3 m_TouchDownPos;
    private Vector3 m_PrevTouchDownPos;
    private Vector3 m_TouchUpPos;
    private float m_TouchUpTime;
    private float m_PrevTouchUpTime;
    private bool m_DidDoubleTap;
    private bool m_DidSingleTap;
    /// <summary>
    /// Squared threshold, 5% of screen width; on a 1000 px wide screen a tap may travel under 50
    /// px, compared as 2500. Set each frame from the current screen width.
    /// </summary>
    private float m_TapVectorSqrMagnitue;
    private float m_MaxTapDuration = 0.5f;

    // Swipe Logic
    private bool m_DidSwipe;
    /// <summary>
    /// These results persist after the touch-up frame, so each property gates on m_IsTouchUp and
    /// reports its result for one frame only.
    /// </summary>
    public bool isSingleTap { get { return m_IsTouchUp && m_DidSingleTap; } }
    public bool isDoubleTap { get { return m_IsTouchUp && m_DidDoubleTap; } }
    public bool isSwipe { get { return m_IsTouchUp && m_DidSwipe; } }

    /// <summary>
    /// Squared swipe threshold of 10% of screen width: on a 1000 px wide screen the touch must
    /// travel more than 100 px, compared as 10000.
    /// </summary>
    private float m_SwipeVectorSqrMagnitude;
    /// <summary>
    /// Blocks swipe detection until a frame with no touch; it is set when a touch starts on the UI
    /// or by ResetSwipe.
    /// </summary>
    private bool m_SwipeInvalid;

    // Touch hits from Physics2D.OverlapPointNonAlloc
    private Collider2D[] m_TouchHits = new Collider2D[10];
    public Collider2D[] touchHits { get { return m_TouchHits; } }

    private int m_NumTouchHits;
    public int numTouchHits { get { return m_NumTouchHits; } }

    // ignore input related to touch OnUi
    private bool m_DidTouchDownOnUi;

    void Awake()
    {
    }

    private void PollTouch()
    {
        m_TouchCount = Input.touchCount;
        if (m_TouchCount >= 1)
        {
            int index = 0;
            // Only the first touch is read; extra fingers only raise touchCount, and tap, swipe
            // and hit classification all require exactly one.
            Touch touch = Input.GetTouch(index);

            m_IsTouchDown = (touch.phase == TouchPhase.Began);
            m_IsTouchStay = (touch.phase == TouchPhase.Moved) || (touch.phase == TouchPhase.Stationary);
            m_IsTouchUp = (touch.phase == TouchPhase.Ended) || (touch.phase == TouchPhase.Canceled);

            m_TouchPos = touch.position;
        }
    }

    private void PollMouse()
    {
        int buttonIndex = 0;
        m_IsTouchDown = Input.GetMouseButtonDown(buttonIndex);
        m_IsTouchStay = Input.GetMouseButton(buttonIndex);
        m_IsTouchUp = Input.GetMouseButtonUp(buttonIndex);
        // Reports one touch only while the left button is pressed, held or released this frame;
        // otherwise touchCount is 0, which lifts the swipe block.
        m_TouchCount = (m_IsTouchDown || m_IsTouchStay || m_IsTouchUp) ? 1 : 0;

        if (m_TouchCount > 0)
        {
            m_TouchPos = Input.mousePosition;
        }
    }

    void Update()
    {
        // Frame flags are cleared first, so with input disabled every frame flag reads false and
        // touchCount is 0.
        Clear();
 
        if (!m_IsEnabled)
            return;

        if (Application.platform == RuntimePlatform.Android ||
            Application.platform == RuntimePlatform.IPhonePlayer)
        {
            PollTouch();
        }
        else if (Input.touchCount > 0)
        {
            PollTouch();
        }
        else
        {
            PollMouse();
        }
        // The screen's width may change (resolution, orientation), so the thresholds follow it.
        m_TapVectorSqrMagnitue = Screen.width * 0.05f * Screen.width * 0.05f;
        m_SwipeVectorSqrMagnitude = Screen.width * 0.1f * Screen.width * 0.1f;
        // Runs on the raw phases, before the UI filter below can clear them, so a touch that
        // starts on the UI still updates the stored tap positions and times.
        UpdateTap();

        // ignore input related to touch OnUi
        if ((m_TouchCount == 1) && !UICamera.inputHasFocus)
        {
            // A touch counts as in-game when nothing is hovered or the hovered object lies outside
            // all three UI layers.
            if ((UICamera.hoveredObject == null) ||
                ((UICamera.hoveredObject.layer != LayerMask.NameToLayer("UI")) &&
                 (UICamera.hoveredObject.layer != LayerMask.NameToLayer("UIPopupMessage")) &&
                 (UICamera.hoveredObject.layer != LayerMask.NameToLayer("UIPopupLoading"))))
            {
                // If we started our touch on the ui and is still down,
                // we don't want to reset the m_DidTouchDownOnUi flag until the touch is up
                if (m_IsTouchDown)
                {
                    m_DidTouchDownOnUi = false;
                }

                if (Camera.main != null)
                {
                    // Fills up to 10 colliders at the touch point without allocating; numTouchHits
                    // says how many entries are current.
                    m_NumTouchHits = Physics2D.OverlapPointNonAlloc(Camera.main.ScreenToWorldPoint(m_TouchPos), m_TouchHits);
                }
            }
            else
            {
                if (m_IsTouchDown)
                {
                    // We started our touch on the ui camera,
                    // so we want to invalidate our touch and ignore 
                    // if we end up swiping over gameobjects on the game layers.
                    m_DidTouchDownOnUi = true;
                    m_SwipeInvalid = true;
                    m_IsTouchDown = false;
                }
            }


            // While the flag stays set, stay and up are suppressed until a touch begins off the
            // UI.
            if (m_DidTouchDownOnUi)
            {
                m_IsTouchStay = false;
                m_IsTouchUp = false;
            }
        }
        UpdateSwipe();
    }

    private void Clear()
    {
        m_IsTouchDown = false;
        m_IsTouchStay = false;
        m_IsTouchUp = false;
        m_TouchCount = 0;
        m_TouchPos = Helpers.INVALID_VECTOR3;
        ClearTouchHits();
    }

    public void ClearTouchHits()
    {
        m_NumTouchHits = 0;
    }

    public bool IsGobInTouchHits(GameObject gob_)
    {
        if (m_NumTouchHits > 0)
        {
            // Only the first m_NumTouchHits entries are read; later slots may hold colliders from
            // earlier frames.
            for (int i = 0; i < m_NumTouchHits; i++)
            {
                if (m_TouchHits[i].gameObject == gob_)
                {
                    return true;
                }
            }
        }
        return false;
    }

    public Vector3 GetVectorFromTouchDownToTouchUp()
    {
        // Without a touch-up this frame there is no finished gesture, so the invalid marker is
        // returned.
        if (!m_IsTouchUp)
            return Helpers.INVALID_VECTOR3;

        return m_TouchUpPos - m_TouchDownPos;
    }

    public void UpdateTap()
    {
        if (m_IsTouchDown)
        {
            // The previous touch-down is kept so a second tap can be measured against the start of
            // the first.
            m_PrevTouchDownPos = m_TouchDownPos;
            m_TouchDownPos = m_TouchPos;
        }
        else if (m_IsTouchUp)
        {
            m_TouchUpPos = m_TouchPos;
            m_PrevTouchUpTime = m_TouchUpTime;
            m_TouchUpTime = Time.time;
        }

        if ((m_TouchCount == 1) && m_IsTouchUp)
        {
            Vector3 touchDownToTouchUp = GetVectorFromTouchDownToTouchUp();
            if (touchDownToTouchUp.sqrMagnitude < m_TapVectorSqrMagnitue)
            {
                // did a tap, check for single or double
                if (m_DidSingleTap)
                {
                    float touchUpToTouchUp = m_TouchUpTime - m_PrevTouchUpTime;
                    if (touchUpToTouchUp < m_MaxTapDuration)
                    {
                        Vector3 touchUpToTouchDown = m_TouchUpPos - m_PrevTouchDownPos;
                        if (touchUpToTouchDown.sqrMagnitude < m_TapVectorSqrMagnitue)
                        {
                            // double
                            m_DidSingleTap = false;
                            m_DidDoubleTap = true;
                        }
                        else
                        {
                            // single
                            m_DidSingleTap = true;
                            m_DidDoubleTap = false;
                        }                        
                    }
                    else
                    {
                        // single
                        m_DidSingleTap = true;
                        m_DidDoubleTap = false;
                    }
                }
                else
                {
                    // single
                    m_DidSingleTap = true;
                    m_DidDoubleTap = false;
                }
            }
            else
            {
                // A touch that moved too far counts as neither kind of tap, which also breaks any
                // double-tap sequence.
                m_DidSingleTap = false;
                m_DidDoubleTap = false;
            }
        }
    }

    /// <summary>
    /// Since we lag a frame (frame time) for clearing Double Tap, add a way to immediately clear on popup overlay state.
    /// </summary>
    public void ResetDoubleTap()
    {
        m_DidSingleTap = false;
        m_DidDoubleTap = false;
    }

    private void UpdateSwipe()
    {
        m_DidSwipe = false;

        if (m_TouchCount == 0)
        {
            // Releasing all touches lifts the swipe block for the next gesture.
            m_SwipeInvalid = false;
        }
        else if ((m_TouchCount == 1) && m_IsTouchUp && !m_SwipeInvalid)
        {
            Vector3 touchDownToTouchUp = GetVectorFromTouchDownToTouchUp();
            if (touchDownToTouchUp.sqrMagnitude > m_SwipeVectorSqrMagnitude)
            {
                m_DidSwipe = true;
            }
        }
    }

    /// <summary>
    /// Since we lag a frame (frame time) for clearing swipe, add a way to immediately clear on popup overlay state.
    /// </summary>
    public void ResetSwipe()
    {
        m_SwipeInvalid = true;
        m_DidSwipe = false;        
    }

}
