using UnityEngine;
using System.Text;

/// <summary>
/// Shows an averaged frame rate in the top-right corner; it lives on Main's object and survives
/// scene loads.
/// </summary>
public class FpsDisplay : MonoBehaviour
{
	//	statics
	static private FpsDisplay m_Instance = null;

    //	properties
    public float updateInterval = 0.5F;
	/// <summary>
	/// Created lazily on first access by adding the component to Main's game object.
	/// </summary>
	public static FpsDisplay instance
	{
		get {
			if ( m_Instance == null ) {
				GameObject mainGob = Main.instance.gameObject;
				if ( mainGob != null ) {
					m_Instance = mainGob.AddComponent<FpsDisplay>();
				} else {
					Lanviria.Helpers.LogError( "No 'Main' Gob found" );
				}
			}

			return m_Instance;
		}
	}
	public Color textColor { get { return m_TextStyle.normal.textColor; } set { m_TextStyle.normal.textColor = value; } }

    //	PRIVATES
    private float accum = 0; //	FPS accumulated over the interval
    private int frames = 0; //	Frames drawn over the interval
    private float timeleft; // Left time for current interval
    private float fps = 0;
	private Rect m_Rect = new Rect();
	private GUIStyle m_TextStyle = new GUIStyle();
	private StringBuilder m_StringBuilder = new StringBuilder( 10 );

    // Use this for initialization
    void Awake()
    {
		//	make persistant
		DontDestroyOnLoad( this );

		//	setup look
		m_TextStyle.normal.textColor = Color.white;
		m_TextStyle.fontSize = 20;

		//	set a pretty standard rectange to draw FPS into
		m_Rect = new Rect( Screen.width - 100f, 40f, 80f, 22f );
    }

    void Start()
    {
		timeleft = updateInterval;
		m_StringBuilder.Append( "FPS " );
	}

    void Update()
    {
        timeleft -= Time.unscaledDeltaTime;
        // 1 / unscaledDeltaTime is an instantaneous fps that a paused time scale does not stop.
        // For example, a frame of 0.02 seconds adds 50.
        accum += 1.0F / Time.unscaledDeltaTime;
        ++frames;

        // Interval ended - update GUI text and start new interval
        if ( timeleft <= 0.0 )
        {
            // Mean of the per-frame rates over the interval, not frames divided by elapsed time.
            fps = accum / frames;

			timeleft = updateInterval;
			accum = 0.0F;
			frames = 0;

			// Truncating to length 4 keeps the "FPS " prefix added in Start and drops the old
			// number, so no new string is built.
			m_StringBuilder.Length = 4;
			m_StringBuilder.AppendFormat( "{0:F2}", fps );

        }
    }

    void OnGUI()
    {
        GUI.Label( m_Rect , m_StringBuilder.ToString(), m_TextStyle );
    }
}
