/*
 * Keeps a stretchable sliced-sprite bar's collider, end caps and glow sized to the sprite, in the
 * editor as well as in play. Start sizes the collider and glow, and in edit mode only it records
 * the top cap's offset from the sprite's edge. Each edit-mode Update then repositions both caps
 * symmetrically and resizes everything again.
 */
using UnityEngine;

namespace Evsaria
{
	[ExecuteInEditMode]
	public class Dogbone : Toy
	{
		protected tk2dSlicedSprite m_SlicedSprite;
		[SerializeField]
		protected BoxCollider2D m_BoxCollider;

		[SerializeField]
		protected GameObject m_CapTopGob;
		[SerializeField]
		protected GameObject m_CapBottomGob;
		protected float m_CapYOffset;

		[SerializeField]
		protected tk2dSlicedSprite m_GlowSlicedSprite;
		[SerializeField]
		protected float m_GlowHeightOverhang = 50;

		#region Functionality
		protected virtual void ResizeMiddleCollider()
		{
			// Collider size is twice the sprite's world dimensions; e.g. a 1 by 3 sprite gives a 2
			// by 6 box.
			m_BoxCollider.size = m_SlicedSprite.dimensionsInWorldUnits * 2;
		}
		
		protected override void Start()
		{
			base.Start();
			
			m_SlicedSprite = GetComponent< tk2dSlicedSprite >();
			ResizeMiddleCollider();
			
			if( ! Application.isPlaying ) {
				m_CapYOffset = m_CapTopGob.transform.localPosition.y - m_SlicedSprite.dimensionsInWorldUnits.y;
			}
			
			// The glow keeps its width and is made m_GlowHeightOverhang taller than the sprite.
			m_GlowSlicedSprite.dimensions = new Vector2( m_GlowSlicedSprite.dimensions.x, m_SlicedSprite.dimensions.y + m_GlowHeightOverhang );
		}
		
		protected virtual void Update()
		{	
			if( ! Application.isPlaying ) {
				ResizeMiddleCollider();
				float offset = m_SlicedSprite.dimensionsInWorldUnits.y + m_CapYOffset;
				m_CapTopGob.transform.localPosition = new Vector3(
					m_CapTopGob.transform.localPosition.x,
					offset,
					m_CapTopGob.transform.localPosition.z );
				m_CapBottomGob.transform.localPosition = new Vector3(
					m_CapBottomGob.transform.localPosition.x,
					-offset,
					m_CapBottomGob.transform.localPosition.z );
				
				m_GlowSlicedSprite.dimensions = new Vector2( m_GlowSlicedSprite.dimensions.x, m_SlicedSprite.dimensions.y + m_GlowHeightOverhang );
			}
		}
		#endregion
	}
}
