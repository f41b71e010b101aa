/*
 * Spawns a text label from a prefab at a position, pins it to a fixed depth and destroys it after
 * a set time.
 */
using UnityEngine;

public class PointsDisplay : MonoBehaviour 
{
	[SerializeField]
	float m_DisplayDuration = 1.0f;
	[SerializeField]
	float m_ZValue = -8.0f;

	float m_DisplayTimer;

	TextMesh m_TextMesh = null;

	public static void MakePointsDisplay ( 
		UnityEngine.Vector3 pos_, 
		string text_
	)
	{
		GameObject pointsDisplay = (GameObject)Instantiate(  
			Resources.Load("Prefabs/PointsDisplay"),
			pos_,
			Quaternion.identity
		);

		PointsDisplay pointsDisplayComponent = pointsDisplay.GetComponent<PointsDisplay>();
		// Awake has already run during Instantiate, so m_TextMesh is set by this point.
		pointsDisplayComponent.Text = text_;
	}

	void Awake()
	{
		// Keeps the spawn x and y but replaces z with m_ZValue.
		transform.position = new Vector3 (
			transform.position.x,
			transform.position.y,
			m_ZValue
		);

		m_TextMesh = GetComponent<TextMesh>();
	}

	void Start() 
	{
		m_DisplayTimer = m_DisplayDuration;

	}
	
	void Update() 
	{
		// With a duration of 1.0, the object is destroyed on the first frame after one second has
		// passed.
		m_DisplayTimer -= Time.deltaTime;
		if( m_DisplayTimer <= 0.0f )
		{
			Destroy( gameObject );
		}
	}

	public string Text
	{
		get 
		{
			if( m_TextMesh != null )
				return m_TextMesh.text;
			else
				return null;
		}

		set
		{
			if( m_TextMesh != null )
				m_TextMesh.text = value;
		}
	}

}
