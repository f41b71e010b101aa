/*
 * Drives one node of a journey map and the spline path that belongs to it. The base class works
 * out the node's state from the user's progression, and subclasses define what each state shows.
 * While enabled, it listens to static Progression events: a load event re-reads the node's status,
 * and forward progress on this node's name plays the exposing sequence. Start configures the
 * spline, then in play mode runs Init and picks the first state. When a node enters Exposing, a
 * clone of its spline grows along the path, and the AnimateExtendingPathFinished hook lets the
 * subclass finish the transition.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Parse;
using Lanviria;

//----------------------------------------------------------------------------------------------------------------------------------

namespace Evsaria
{
	// --------------------------------------------------------------------------------------------------------------------------------

	[ExecuteInEditMode]
	public abstract class JourneyGuiMapNode : MonoBehaviour
	{
		//--------------------------------------------------------------------------------------------------------------------------------

		public enum State
		{
			/// <summary>
			/// Starting value of m_State, so the first ChangeState call to any real state differs
			/// from the current one and is applied.
			/// </summary>
			None,
			Locked,
			/// <summary>
			/// Transitional state while the path animates; subclasses leave it for Exposed once the
			/// animation and its delay end, or at once when there is no previous node.
			/// </summary>
			Exposing,
			Exposed,
			Unlocking,
			Unlocked,
		}

		//--------------------------------------------------------------------------------------------------------------------------------

		public enum Style
		{
			Level,
			Gate,
			Bonus,
		}

		//------------------------------------------------------------------------------------------------------------------------------------

		public delegate void JourneyGuiMapNodeEventHandler<T>( T args_ );

		//------------------------------------------------------------------------------------------------------------------------------------

		protected JourneyGuiMapNode.State m_State = JourneyGuiMapNode.State.None;
		/// <summary>
		/// Read only through the style property here.
		/// </summary>
		[SerializeField] protected JourneyGuiMapNode.Style m_Style;
		[SerializeField] protected UIButton m_Button = null;
		/// <summary>
		/// Key for finding this node's progression entry and for matching the last forward-progress
		/// entry; subclasses also take a level or bonus number from it.
		/// </summary>
		[SerializeField] protected string m_JourneyNodeName;
		[SerializeField] protected JourneyGuiMapNode m_PrevNode;
		[SerializeField] protected JourneyGuiMapNode m_NextNode;
		/// <summary>
		/// Start uses this with no null check, in edit mode as well as play mode.
		/// </summary>
		[SerializeField] protected CurvySpline m_CurvySpline;
		protected MeshRenderer m_CurvySplineMeshRenderer;
		protected SplinePathMeshBuilder m_CurvyMeshBuilder;
		/// <summary>
		/// Clone made by AnimateExtendingPath; the subclasses' DelayExposeButton destroys it.
		/// </summary>
		protected GameObject m_AnimatedCurvySplineGob;
		/// <summary>
		/// Set only by subclass ChangeState; subclass OnButtonClick ignores clicks while it is
		/// false.
		/// </summary>
		protected bool m_IsExposed = false;
		protected bool m_IsLocked = false;
		[SerializeField] protected Material m_LockedPathMaterial;
		[SerializeField] protected Material m_ExposedPathMaterial;
		/// <summary>
		/// At most one highlight exists at a time, because CreateHighlight returns early while this
		/// is set.
		/// </summary>
		protected GameObject m_HighlightGob = null;
		[SerializeField] protected GameObject m_PrefabHighlight;

		//------------------------------------------------------------------------------------------------------------------------------------

		public JourneyGuiMapNode.Style style
		{
			get { return m_Style; }
		}

		//------------------------------------------------------------------------------------------------------------------------------------

		public JourneyGuiMapNode prevNode
		{
			get { return m_PrevNode; }
		}

		//------------------------------------------------------------------------------------------------------------------------------------

		public JourneyGuiMapNode nextNode
		{
			get { return m_NextNode; }
		}

		//------------------------------------------------------------------------------------------------------------------------------------

		public string journeyNodeName
		{
			get { return m_JourneyNodeName; }
		}

		//------------------------------------------------------------------------------------------------------------------------------------

		protected void SafeSendEvent<T>( JourneyGuiMapNodeEventHandler<T> event_, T args_ )
		{
			// An event with no subscribers is null, so invoking it without this check would throw.
			if ( event_ != null )
			{
				event_( args_ );
			}
		}


		//------------------------------------------------------------------------------------------------------------------------------------
		// Hooking into NGUI's button click != Unity event system, so I didn't subscribe to OnClick for fear of incorrect behaviours.
		//------------------------------------------------------------------------------------------------------------------------------------
        public abstract void OnButtonClick( GameObject gob_ );


		//------------------------------------------------------------------------------------------------------------------------------------


        protected abstract void Init();

        //------------------------------------------------------------------------------------------------------------------------------------

        private void OnEnable()
        {
			// ExecuteInEditMode means these subscriptions also happen in the editor; the matching
			// removals in OnDisable stop disabled or destroyed nodes from receiving the static
			// events.
			Progression.LocalProgressionLoadedEvent += HandleProgressionLoadedEvent;
			Progression.ServerProgressionLoadedEvent += HandleProgressionLoadedEvent;
            Progression.MadeForwardProgressEvent += HandleProgressionMadeForwardProgressEvent;
		}

        //------------------------------------------------------------------------------------------------------------------------------------

		private void OnDisable()
		{
		    Progression.LocalProgressionLoadedEvent -= HandleProgressionLoadedEvent;
		    Progression.ServerProgressionLoadedEvent -= HandleProgressionLoadedEvent;
		    Progression.MadeForwardProgressEvent -= HandleProgressionMadeForwardProgressEvent;
		}

        //------------------------------------------------------------------------------------------------------------------------------------

		private void HandleProgressionLoadedEvent( EventArgsUserBoolString args_ )
		{
		    // Local and server loads share this handler, so whichever arrives last sets the node's
		    // displayed state.
		    SetStatusToProgression();
		}

        //------------------------------------------------------------------------------------------------------------------------------------

        private void HandleProgressionMadeForwardProgressEvent(EventArgsUser args_)
        {
            // Only the node whose name matches the latest level-or-gate entry reacts. For example,
            // if that entry is named like this node, it starts Exposing and every other node
            // ignores the event.
            if (Main.instance.user.progression.isLocalReady)
            {
                ProgressionJourneyEntry lastJourneyEntry = Main.instance.user.progression.lastLevelOrGateEntry;
                if (lastJourneyEntry != null && lastJourneyEntry.nodeName == m_JourneyNodeName)
                {
                    ChangeState(State.Exposing);
                }
            }
        }

		//------------------------------------------------------------------------------------------------------------------------------------

		protected void StartExposingEffects()
		{
			// With no previous node there is no path to grow, so the node skips the animation and
			// is exposed immediately.
			if( m_PrevNode != null )
			{
				// At speed 0.5 per second the animation parameter goes from 0 to 1 in about two
				// seconds; the delay is 0.
				StartCoroutine( AnimateExtendingPath( 0.5f, 0.0f ) );
			}
			else
			{
				ChangeState( State.Exposed );
			}
		}

		//------------------------------------------------------------------------------------------------------------------------------------

		private IEnumerator AnimateExtendingPath( float speed_, float delay_ )
		{
			yield return new WaitForSeconds( delay_ );

			// The clone draws the growing exposed path, while the original spline keeps the locked
			// material that Exposing applied.
			m_AnimatedCurvySplineGob = Instantiate( m_CurvySpline.gameObject ) as GameObject;
			m_AnimatedCurvySplineGob.name = "animatedSpline";
			m_AnimatedCurvySplineGob.transform.parent = m_CurvySpline.transform.parent;
			// The clone sits 0.05 along local z from the original so the two meshes do not occupy
			// the same depth.
			m_AnimatedCurvySplineGob.transform.localPosition = new Vector3( m_CurvySpline.transform.localPosition.x, m_CurvySpline.transform.localPosition.y, m_CurvySpline.transform.localPosition.z - 0.05f );
			m_AnimatedCurvySplineGob.transform.localRotation = m_CurvySpline.transform.localRotation;
			m_AnimatedCurvySplineGob.transform.localScale = m_CurvySpline.transform.localScale;
			m_AnimatedCurvySplineGob.GetComponent<MeshRenderer>().material = m_ExposedPathMaterial;
			SplinePathMeshBuilder animatedSplineBuilder = m_AnimatedCurvySplineGob.GetComponent<SplinePathMeshBuilder>();
			// Cloning leaves both MeshFilters pointing at one shared Mesh, so the original is
			// given its own copy here.
			MeshFilter meshFilter = m_CurvySpline.GetComponent<MeshFilter>();
			meshFilter.sharedMesh = Instantiate( meshFilter.sharedMesh ) as Mesh;
			float param = 0.0f;
			// The loop runs once per frame and ends once param reaches 1 or more; the last step
			// can overshoot slightly.
			while( param < 1.0f )
			{
				param += speed_ * Time.deltaTime;
				// Cosine ease-in-out: param 0 gives 0, param 0.5 gives 0.5, and param 1 gives 1,
				// so the path starts and ends slowly.
				float smoothParam = ( Mathf.Cos( param * Mathf.PI + Mathf.PI ) + 1.0f ) * 0.5f;
				// The start stays at 0 while the end grows, so the visible segment extends from
				// the spline's start. Refresh rebuilds the mesh for the new range.
				animatedSplineBuilder.FromTF = 0.0f;
				animatedSplineBuilder.ToTF = smoothParam;
				animatedSplineBuilder.Refresh();
				yield return new WaitForEndOfFrame();
			}

			// The base hook does nothing; Gate and Level override it to remove the clone and move
			// to Exposed.
			AnimateExtendingPathFinished();

			yield return null;
		}

        //------------------------------------------------------------------------------------------------------------------------------------

        protected virtual void AnimateExtendingPathFinished() { }

        //------------------------------------------------------------------------------------------------------------------------------------

        protected virtual void Start()
		{
			// The spline is built once and auto-refresh is turned off for it and its mesh builder,
			// so later changes only show after an explicit refresh.
			m_CurvySpline.RefreshImmediately();
			m_CurvySpline.AutoRefresh = false;  
			m_CurvySplineMeshRenderer = m_CurvySpline.GetComponent<MeshRenderer>();
			m_CurvyMeshBuilder = m_CurvySpline.GetComponent<SplinePathMeshBuilder>();
			m_CurvyMeshBuilder.AutoRefresh = false;

			// Init and progression lookups need the running game, so in the editor only the spline
			// setup above runs.
			if( Application.isPlaying )
			{
				Init();

					// If local progression is not ready yet, no state is set here; a later load
					// event calls SetStatusToProgression.
					if( Main.instance.user.progression.isLocalReady )
					{
						if( Main.instance.user.progression.hasMadeForwardProgress )
						{
                            ProgressionJourneyEntry lastJourneyEntry = Main.instance.user.progression.lastLevelOrGateEntry;
							// When the latest forward progress names this node, the exposing
							// animation plays instead of jumping straight to the stored state.
							if( lastJourneyEntry != null && lastJourneyEntry.nodeName == m_JourneyNodeName )
							{
								ChangeState( State.Exposing );
							}
							else
							{
								SetStatusToProgression();
							}
						}
						else
						{
							SetStatusToProgression();
						}
					}
			}
		}

        //------------------------------------------------------------------------------------------------------------------------------------

		public Vector3 GetPositionAlongPath( float param_ )
		{
			// The node's own world position is returned when there is no spline or its object is
			// inactive, which is the case for a hidden path.
			if( m_CurvySpline && m_CurvySpline.gameObject.activeSelf )
			{
				return m_CurvySpline.Interpolate( param_ );
			}
			return this.transform.position;
		}

		//------------------------------------------------------------------------------------------------------------------------------------

		public void DebugExpose()
		{
			// Jumps straight to Exposed without the path animation or the Exposing step.
			ChangeState( State.Exposed );
		}

		//------------------------------------------------------------------------------------------------------------------------------------


        protected abstract void SetStatusToProgression();


		//------------------------------------------------------------------------------------------------------------------------------------

        protected abstract bool ChangeState( JourneyGuiMapNode.State state_ );


		//------------------------------------------------------------------------------------------------------------------------------------

		protected void ExposePath( bool isEnabled_ )
		{
			// Only nodes with a previous node have their path shown. The material is the exposed
			// one when enabled and the locked one otherwise.
			if( m_PrevNode != null )
			{
				m_CurvySpline.gameObject.SetActive( true );
				m_CurvySplineMeshRenderer.material = ( isEnabled_ ) ? m_ExposedPathMaterial : m_LockedPathMaterial;
			}
		}

		//------------------------------------------------------------------------------------------------------------------------------------

		protected void CreateHighlight()
		{
		    // No highlight is created unless the user is fully logged in.
		    if (!Main.instance.user.isFullyLoggedIn)
		    {
		        return;
		    }
			if( m_HighlightGob != null )
			{
				return;
			}
			m_HighlightGob = Instantiate( m_PrefabHighlight ) as GameObject;
			m_HighlightGob.transform.parent = m_Button.transform;
			m_HighlightGob.transform.localScale = Vector3.one;
			m_HighlightGob.transform.rotation = Quaternion.identity;
			// The highlight is parented under the button with unit scale, offset by -20 on local
			// z.
			m_HighlightGob.transform.localPosition = new Vector3( 0f, 0f, -20f );
		}

		//------------------------------------------------------------------------------------------------------------------------------------

		protected void DestroyHighlight()
		{
			if( m_HighlightGob != null )
			{
				Destroy( m_HighlightGob );
			}
		}
	}
}
