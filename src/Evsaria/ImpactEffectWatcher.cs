/*
 * Fires the PresentationEffect on this same object on the first contact of each collision with a
 * Ball-tagged collider.
 */
using UnityEngine;
using Lanviria;

namespace Evsaria
{
///! @addtogroup PlayerToy
///! @{
public class ImpactEffectWatcher : MonoBehaviour
{
	private PresentationEffect m_ImpactFx;
	//-------------------------------------------------------------------------
	void Start()
	{
		m_ImpactFx = GetComponent<PresentationEffect>();
	}
	
	//-------------------------------------------------------------------------
	void OnCollisionEnter2D(Collision2D collision_)
	{
		if(collision_.collider.tag == "Ball"){
			m_ImpactFx.Trigger();
		}
	}
}
///! @}
}
