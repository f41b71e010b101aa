using UnityEngine;
using System.Collections;
using Lanviria;

//	A container for many pages for a supercut
namespace Evsaria {
	/// <summary>
	/// Plays its pages in order with music; finishing the last page ends the whole cutscene
	/// viewing.
	/// </summary>
	public class CutsceneGuiCinematic : MonoBehaviour
	{
		//	statics
		private static readonly string TAG = typeof( CutsceneGuiCinematic ).Name;

		//	properties
		public string associatedLevelName { get { return m_AssociatedLevelName; } }

		//	SERIALIZABLES
		[SerializeField] private string m_AssociatedLevelName = null;		//	i connect this to a certain level to show just before loading that level
		[SerializeField] private CutsceneGuiPage[] m_Pages = null;			//	the actual effect to show on all pages of the single cinematic 
		[SerializeField] private string m_MusicName = null;

		//	PRIVATES
		private int m_CurrPage = -1;
		[SerializeField] private float m_ExtraTimeAfterAnimationFinishes = 1f; // store how long we need to wait to make sure last effect finsihed since HaltAll().

		//	METHODS
		private void Start()
		{
			//	hide all but first page
			for ( int i = m_Pages.Length - 1; i > 0; i-- ) {
				NGUITools.SetActive( m_Pages[i].gameObject, false );
			}
		}

		//	starts the cinematic from its first page
		public void Trigger()
		{
			if ( m_Pages.Length > 0 ) {
				m_CurrPage = 0; //	first index of our array of pages to view

				//	start the first page
				m_Pages[m_CurrPage].Trigger();

				//	music control
				AudioController.PlayMusic( m_MusicName );
				AudioController.GetCurrentMusic().FadeIn( 0.5f );
			} else {
				Lanviria.Helpers.LogWarning( TAG + ": No pages in cutscene " + name );
			}
		}

		/// <summary>
		/// On the last page the end delay is zeroed so a skip ends at once. Halting the page's
		/// effects is expected to lead to PageFinished through the page's Finished callback.
		/// </summary>
		public void NextPage()
		{
			// done ?
			if (m_CurrPage >= m_Pages.Length - 1) {
				m_ExtraTimeAfterAnimationFinishes = 0f; // do not wait.
			}

			//	if our page is still active, the player clicked on it and should skip it over - this assumes only 1 PresentationEffect is attached for this whole cinematic
			if ( m_Pages[m_CurrPage].gameObject.activeSelf ) {
				Lanviria.PresentationEffect.HaltAll( m_Pages[m_CurrPage].gameObject );
			}
		}

		/// <summary>
		/// Advances one page. After the last page it hides the buttons and fades the music over the
		/// same delay it waits before reporting completion.
		/// </summary>
		public void PageFinished()
		{
			//	either go to next cutscene or end this whole thing
			if ( m_CurrPage < m_Pages.Length - 1 ) {
				m_CurrPage++;
				m_Pages[m_CurrPage].Trigger();
			} else {
				// the last line of our narration is finishing, but we need to wait a little bit
				// to make sure the last effect of our page is finished since we used HaltAll().
				CutsceneGui.instance.ShowButtons( false );
				AudioController.GetCurrentMusic().FadeOut(m_ExtraTimeAfterAnimationFinishes);
				StartCoroutine(WaitUntilFinished( m_ExtraTimeAfterAnimationFinishes ));
			}
		}

		private IEnumerator WaitUntilFinished(float delay_)
		{
			yield return new WaitForSeconds( delay_ );
			CutsceneGui.instance.FinishViewing( true );
		}
	}
}
