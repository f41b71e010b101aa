/*
 * Child collider that passes every physics step of contact to the parent Flypaper's CheckStuck;
 * the parent must have a Flypaper.
 */
using UnityEngine;

namespace Evsaria
{
///! @addtogroup PlayerToy
///! @{
public class FlypaperCore : MonoBehaviour
{
	private Flypaper m_Flypaper;
	//-------------------------------------------------------------------------
	private void Start()
	{
		m_Flypaper = transform.parent.GetComponent<Flypaper>();
	}
	
	//-------------------------------------------------------------------------
	protected void OnCollisionStay2D(Collision2D collision_)
	{
		m_Flypaper.CheckStuck(collision_.collider);
	}
}
///! @}
}
