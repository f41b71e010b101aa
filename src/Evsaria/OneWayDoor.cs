/*
 * A flipper used as a door. A ball entering its trigger sets isFlipping false and plays the open
 * sound. After m_OpenDuration seconds the flipping state returns and the close sound plays.
 */
using UnityEngine;
using System.Collections;

namespace Evsaria
{
///! @addtogroup PlayerToy
///! @{
public class OneWayDoor : Flipper
{
    [SerializeField]
    private string m_SfxOpen;
    [SerializeField]
    private string m_SfxClose;

    [SerializeField]
    private float m_OpenDuration = 2f;

    protected override void Start()
    {
	    base.Start();
	
	    // Right-side doors mirror the collider center, e.g. (0.3, 0.1) becomes (-0.3, 0.1).
	    if (!m_IsLeftSide)
	    {
		    BoxCollider2D bc = GetComponent<BoxCollider2D>();
		    bc.center = new Vector2(-bc.center.x, bc.center.y);
	    }
        m_FlipperPaddle.isFlipping = true;
    }

    /// <summary>
    /// Empty, so the base Flipper's per-frame logic never runs here.
    /// </summary>
    protected override void Update() { }

    protected virtual void OnTriggerEnter2D(Collider2D other_)
    {
	    if(other_.tag == "Ball") 
	    {
		    m_FlipperPaddle.isFlipping = false;
		    new PoolableReference<AudioObject>(AudioController.Play(m_SfxOpen));
		    StartCoroutine(WaitUntilFinished(m_OpenDuration));
	    }
    }

    IEnumerator WaitUntilFinished(float delay_)
    {
	    // Waits in game time before restoring the flipping state.
	    yield return new WaitForSeconds(delay_);
	    m_FlipperPaddle.isFlipping = true;
	    new PoolableReference<AudioObject>(AudioController.Play(m_SfxClose));
    }
}

}
///! @}
