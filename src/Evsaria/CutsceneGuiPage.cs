using UnityEngine;
using Lanviria;

namespace Evsaria {
	/// <summary>
	/// One page of a cinematic; it must be a direct child of a CutsceneGuiCinematic, or Finished
	/// does nothing.
	/// </summary>
	public class CutsceneGuiPage : MonoBehaviour
	{
		//	PRIVATES
		private CutsceneGuiCinematic m_ParentCinematic;
		
		//	METHODS
		void Start()
		{
			//	cache our parent cinematic
			m_ParentCinematic = transform.parent.GetComponent<CutsceneGuiCinematic>();
		}

		public void Trigger()
		{
			//		start all presentation effects on this page
			PresentationEffect.TriggerAll( gameObject );
		}
		
		/// <summary>
		/// The gob_ argument is unused. The page only forwards completion to the parent cinematic.
		/// </summary>
		public void Finished( GameObject gob_ )
		{
			if ( m_ParentCinematic != null ) {
				m_ParentCinematic.PageFinished();
			}
		}
	}
}
