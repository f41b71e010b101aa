/*
 * Brings up the journey screen. Awake registers this component as the shared instance, switches on
 * Main, activates each child panel and restores normal time. Start then begins the journey music
 * and announces completion through the static LoadingCompleteEvent. Other components reach the
 * camera, map and energy panel through the instance's getters.
 */
using System;

using UnityEngine;

namespace Evsaria {
	public class JourneyGui : MonoBehaviour {
	    public delegate void JourneyGuiEventHandler<T>(T args_);
	    /// <summary>
	    /// Static, so listeners subscribe without holding the screen; Start raises it with
	    /// EventArgs.Empty.
	    /// </summary>
	    public static event JourneyGuiEventHandler<EventArgs> LoadingCompleteEvent;
	    
	    [SerializeField]
		UICamera				m_NguiCamera;
		
		[SerializeField]
	    JourneyGuiMap			m_JourneyGuiMap;
	    
	    [SerializeField]
	    JourneyGuiObjective m_JourneyGuiObjective;
	    
	    [SerializeField]
	    JourneyGuiGate      m_JourneyGuiGate;
	    
	    [SerializeField]
	    JourneyGuiMail      m_JourneyGuiMail;
	    
	    [SerializeField]
	    JourneyGuiAnnoucementBonus m_JourneyGuiAnnoucementBonus;
	    
	    [SerializeField]
	    GameObject             m_FriendBarOrigin;
	    
	    [SerializeField]
	    UniversalGuiFriendBar       m_UniversalGuiFriendBar;
    	
    	[SerializeField]
    	UniversalGuiCoins           m_UniversalGuiCoins;
    	
    	[SerializeField]
    	UniversalGuiCoinStore       m_UniversalGuiCoinStore;
    	
    	[SerializeField]
    	UniversalGuiEnergy          m_UniversalGuiEnergy;
    	
    	[SerializeField]
    	UniversalGuiSettings        m_UniversalGuiSettings;



	    private static JourneyGui m_Instance;
	    /// <summary>
	    /// m_Instance is a UnityEngine.Object, so Unity's overloaded equality also makes this false
	    /// once the registered component has been destroyed.
	    /// </summary>
	    public static bool isInstanceValid
	    {
	        get
	        {
	            return (m_Instance != null);
	        }
	    }

		public static JourneyGui instance 
		{
		    get 
		    {
		        return m_Instance;
		    }
		}

	    public UICamera nguiCamera
	    {
	        get
	        {
	            return m_NguiCamera;
	        }
	    }

        public JourneyGuiMap journeyGuiMap
        {
            get
            {
                return m_JourneyGuiMap;
            }
        }
        
        public UniversalGuiEnergy universalGuiEnergy
        {
            get
            {
                return m_UniversalGuiEnergy;
            }
        }

	    /// <summary>
	    /// The event arrives as a delegate value, so the null check and the call use the same
	    /// subscriber list; with no subscribers nothing happens.
	    /// </summary>
	    protected void SafeSendEvent<T>(JourneyGuiEventHandler<T> event_, T args_)
	    {
	        if (event_ != null)
	        {
	            event_(args_);
	        }		    
	    }

		private void Awake() 
		{
		    m_Instance = this;
		    Main.instance.enabled = true;
            m_JourneyGuiObjective.gameObject.SetActive(true);
            m_JourneyGuiGate.gameObject.SetActive(true);
            m_JourneyGuiMail.gameObject.SetActive(true);
            // Activating this panel runs its OnEnable, which subscribes it to progression-loaded
            // events.
            m_JourneyGuiAnnoucementBonus.gameObject.SetActive(true);
            m_FriendBarOrigin.SetActive(true);
            m_UniversalGuiFriendBar.gameObject.SetActive(true);
            m_UniversalGuiCoins.gameObject.SetActive(true);
            m_UniversalGuiCoinStore.gameObject.SetActive(true);
            m_UniversalGuiEnergy.gameObject.SetActive(true);
            m_UniversalGuiSettings.gameObject.SetActive(true);
            // Restores normal game speed, so WaitForSeconds and other scaled-time logic on this
            // screen run in real time.
            Time.timeScale = 1.0f;
		}

	    private void Start()
	    {
	        // Checked first so an already playing track is not asked to play again.
	        if (!AudioController.IsPlaying("journey_70s"))
	        {
	            AudioController.PlayMusic("journey_70s");
	        }
            Main.instance.EnableMusicLowPassAudioFilter(false);
	        SafeSendEvent(LoadingCompleteEvent, EventArgs.Empty);
	    }		
	}
}
