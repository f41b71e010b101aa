using UnityEngine;
using Lanviria;

namespace Evsaria
{
	/// <summary>
	/// Ball power-up that, while its visuals are active, collects or demolishes every pin within
	/// m_Radius of the ball each frame for m_Duration.
	/// </summary>
	public class BallModifierVacuum : BallModifier
	{
		private static readonly string TAG = typeof( BallModifierVacuum ).Name;

		//	SERIALIZABLES
		[SerializeField] private float m_Radius = 3.0f;

		//	PRIVATES
		private Collider2D[] m_PinColliders = new Collider2D[3];	//	fills up to length you give it, so just give it some array to fill up with pins that are around it

		protected override void Awake()
		{
			base.Awake();

			//	set the style so CollectionBallModifier script know what this is
			m_Style = BallModifier.Style.Vacuum;

			//	visuals need to be off at first
			m_VisualsGob.SetActive( false );
		}

		protected void Start()
		{

		}

		public override bool Trigger()
		{
			Lanviria.Helpers.Log( TAG + ": Triggered" );

			//	turn on any visuals (vacuum and suction just snap on)
			m_VisualsGob.SetActive( true );

			//	start counting down till its done
			StartCoroutine( WaitUntilFinished( m_Duration ) );

			return base.Trigger();
		}

		protected override void Finished()
		{
			Lanviria.Helpers.Log( TAG + ": Finished" );

			//	turn off any visuals
			m_VisualsGob.SetActive( false );

			//	end it
			base.Finished();
		}

		private void Update()
		{
			// Visuals being active is the sole on/off flag: Trigger turns them on and Finished
			// turns them off.
			if ( m_VisualsGob.activeSelf ) {
				//	Grab a Physics Collider2D that is attached to any other pins at all - use the 'Pin' layer. Thats why all pins are on this layer
				//	find things to interact with
				int count = Physics2D.OverlapCircleNonAlloc( transform.position, m_Radius, m_PinColliders, 1 << LayerMask.NameToLayer( "Pin" ) );

				//	if we found anything, see if that thing has a PinShellSpec script on it
				if ( count > 0 ) {
					PinShellSpec pinShellSpec = null;
					Pin normalPin = null;

					for ( int i = 0; i < count; ++i ) {
						//	if so, then we've found a pin to Demolish
						pinShellSpec = m_PinColliders[i].GetComponent<PinShellSpec>();
						if ( pinShellSpec != null ) {
							pinShellSpec.Demolish( m_Ball );
						} else {
							normalPin = m_PinColliders[i].GetComponent<Pin>();
							if ( normalPin != null ) {
								normalPin.Collect( false );	//	because this is a ball modifier, don't track it for streak factor
							}
						}
					}
				}
			}
		}
	}
}
