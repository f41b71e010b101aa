/*
 * Draws a predicted ballistic path as a Vectrosity line. PlotTrajectory samples positions under
 * Physics2D.gravity at even time steps, turns them into a spline and redraws it. isShowing toggles
 * the line, and the point buffers are sized once in Awake from m_TrajectorySegmentsCount, so that
 * count must not change afterwards.
 */
using UnityEngine;

namespace Evsaria
{
	/// <summary>
	/// Control a dotted line path of a trajectory..
	/// </summary>
	public class TrajectoryLine : MonoBehaviour
	{
		//
		// Members..
		//

		public bool				isShowing	{ set { m_TrajectoryLine.active = value; } }


		//
		// Protected fields..
		//

		protected Vectrosity.VectorLine		m_TrajectoryLine;


		//
		// Editor fields..
		//

		[SerializeField]
		private Material					m_TrajectoryMaterial;

		[SerializeField]
		private int							m_TrajectorySegmentsCount	= 15;

		/// <summary>
		/// Not serialized; this is the fixed width before screen scaling.
		/// </summary>
		private float						m_TrajectoryThickness		= 12;

		[SerializeField]
		private float						m_TrajectoryDuration		= 1.75f;


		//
		// Regular fields..
		//

		private Vector3[]					m_TrajectoryPoints;


		//
		// Unity methods..
		//

		private void Awake()
		{
			m_TrajectoryPoints = new Vector3[ m_TrajectorySegmentsCount ];
			m_TrajectoryLine = new Vectrosity.VectorLine( "TrajectoryLine", new Vector3[ m_TrajectorySegmentsCount ], m_TrajectoryMaterial, m_TrajectoryThickness, Vectrosity.LineType.Continuous );
			m_TrajectoryLine.joins = Vectrosity.Joins.Weld;
			m_TrajectoryLine.continuousTexture = true;
		}


		//
		// Public methods..
		//
		
		public void PlotTrajectory( Vector3 startPos_, Vector3 startVelocity_ )
		{
			// With the defaults, 1.75 / 15 gives 0.1167 s per point, so points 0 to 14 cover 0 to
			// about 1.63 s.
			float _timeDelta = m_TrajectoryDuration / m_TrajectorySegmentsCount;

			m_TrajectoryPoints[ 0 ] = startPos_;
			int i = 1;
			for ( i = 1; i < m_TrajectorySegmentsCount; i++ )
			{
				float _time = _timeDelta * i;
				if ( _time > m_TrajectoryDuration )
				{
					break;
				}
				m_TrajectoryPoints[i] = PlotTrajectoryAtTime( startPos_, startVelocity_, _time );
			}

			m_TrajectoryLine.MakeSpline( m_TrajectoryPoints, m_TrajectorySegmentsCount - 1 );
			// The width is scaled by the ratio of the current screen height to the authored screen
			// height, so the line keeps its on-screen proportion.
			float _screenScaler = Screen.height / EvsariaHelpers.authoredScreenHeight;
			m_TrajectoryLine.lineWidth = _screenScaler * m_TrajectoryThickness;
			m_TrajectoryLine.drawStart = 0;
			// After a full loop i equals the segment count, so drawing ends at index count - 1.
			m_TrajectoryLine.drawEnd = i - 1;
			m_TrajectoryLine.Draw3D();
		}

		private Vector3 PlotTrajectoryAtTime( Vector3 start_, Vector3 startVelocity_, float time_ )
		{
			// This is p = p0 + v·t + ½·g·t². Gravity's Z is zeroed, so Z changes only by the
			// starting velocity's Z.
			return ( start_ + startVelocity_ * time_ + new Vector3( Physics2D.gravity.x, Physics2D.gravity.y, 0.0f ) * time_ * time_ * 0.5f );
		}
	}
}
