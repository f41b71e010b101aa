/*
 * Collects balls that enter its trigger and can display an exit reward. When exit rewards are
 * populated, a bucket with a positive m_ExitTier spawns a reward prefab chosen by the style of the
 * first reward in its exit slot and parents it to the reward socket. Collecting a ball hides the
 * reward, and a game reset shows it again. Every ball that enters raises the collected event, and
 * game-ender buckets also raise the scored event.
 */
using UnityEngine;

namespace Evsaria
{
	public class CollectorBucket : Toy
	{
		public static new event ToyEventHandler< EventArgsBallCollectorBucket > CollectorBucketScoredEvent;
		public static new event ToyEventHandler< EventArgsBallCollectorBucket > CollectorBucketCollectedBallEvent;

		/// <summary>
		/// Returns m_Score here; it is virtual, so a derived bucket can report another value.
		/// </summary>
		public virtual int score { get { return m_Score; } }
		
		[SerializeField]
		protected int m_Score = -9999;
		
		[SerializeField]
		private bool m_IsGameEnder;
		
		[SerializeField]
		private int m_ExitTier = -1;
		[SerializeField]
		private int m_ExitIndex = -1;
		public bool isGameEnder { get { return m_IsGameEnder; } }
		public int exitTier { get { return m_ExitTier; } }
		public int exitIndex { get { return m_ExitIndex; } }
		
		[SerializeField]
		private GameObject m_RewardSocket;
		public GameObject rewardSocket { get { return m_RewardSocket; } }
		private GameObject m_RewardGob;
		
		[SerializeField]
		private GameObject m_PrefabCollectEffect;
		
		#region Functionality
		protected override void Start()
		{
			base.Start();
		}
		
		protected override void OnEnable()
		{
			base.OnEnable();
			Game.ResetEvent += HandleGameResetEvent;
			Game.PopulatedExitRewardsEvent += HandlePopulatedExitRewardsEvent;
		}
		
		protected override void OnDisable()
		{
			base.OnDisable();
			Game.ResetEvent -= HandleGameResetEvent;
			Game.PopulatedExitRewardsEvent -= HandlePopulatedExitRewardsEvent;
		}
		
		private void HandlePopulatedExitRewardsEvent( System.EventArgs args_ )
		{
			// Buckets with tier 0 or the default -1 spawn no reward.
			if( m_ExitTier > 0 ) {
				// Cleared first, so a style without a matching case leaves no reward referenced.
				m_RewardGob = null;
				// m_ExitIndex is one-based: index 1 reads exitRewards[0], and only that slot's
				// first reward picks the prefab.
				switch( Game.instance.exitRewards[m_ExitIndex - 1][0].style ) {
				case ExitReward.Style.Energy:
					m_RewardGob = Instantiate( Game.instance.prefabExitRewardEnergy, Vector3.zero, Quaternion.identity ) as GameObject;
					break;
				case ExitReward.Style.Coin:
					m_RewardGob = Instantiate( Game.instance.prefabExitRewardCoin, Vector3.zero, Quaternion.identity ) as GameObject;
					break;
				case ExitReward.Style.Fire:
					m_RewardGob = Instantiate( Game.instance.prefabExitRewardFire, Vector3.zero, Quaternion.identity ) as GameObject;
					break;
				case ExitReward.Style.Teleport:
					m_RewardGob = Instantiate( Game.instance.prefabExitRewardTeleport, Vector3.zero, Quaternion.identity ) as GameObject;
					break;
				case ExitReward.Style.Vacuum:
					m_RewardGob = Instantiate( Game.instance.prefabExitRewardVacuum, Vector3.zero, Quaternion.identity ) as GameObject;
					break;
				}
				
				if( m_RewardGob != null ) {
					Lanviria.Helpers.Reparent( m_RewardGob.transform, m_RewardSocket.transform );
				}
			}
		}
		
		private void HandleGameResetEvent( System.EventArgs args_ )
		{
			if( m_RewardGob != null ) {
				m_RewardGob.SetActive( true );
			}
		}
		
		private void OnTriggerEnter2D( Collider2D other_ )
		{
			// Also finds a Ball on a child of the entering collider's object.
			Ball ball = other_.GetComponentInChildren< Ball >();
			if( ball != null ) {
				TriggerCollectEffects();
				
				if( m_RewardGob != null ) {
					m_RewardGob.SetActive( false );
				}
				
				// The collected event is raised before the scored event, so handlers always see
				// the collection first.
				SafeSendEvent< EventArgsBallCollectorBucket >( CollectorBucketCollectedBallEvent, new EventArgsBallCollectorBucket( ball, this ) );
				
				if( m_IsGameEnder ) {
					SafeSendEvent< EventArgsBallCollectorBucket >( CollectorBucketScoredEvent, new EventArgsBallCollectorBucket( ball, this ) );
				}
			}
		}
		
		private void TriggerCollectEffects()
		{
			// Particles spawn only for buckets that do not end the game, and they are parented to
			// the bucket so they move with it.
			if( ! m_IsGameEnder ) {
				if( m_PrefabCollectEffect != null ) {
					GameObject particles = Instantiate( m_PrefabCollectEffect, transform.position, transform.rotation ) as GameObject;
					if( particles != null ) {
						particles.transform.parent = transform;
					}
				}
			}
		}
		#endregion
	}
}
