using UnityEngine;

namespace Lanviria
{
	/// <summary>
	/// Sits on a UILabel and counts its number from one value to another over a duration, shown
	/// with thousands separators; current is the value shown now.
	/// </summary>
	public class NguiExtensionNumberAnimator : MonoBehaviour
	{
		private UILabel	m_Label;
		private float	m_From;
		private float	m_To;
		private float	m_Duration;
		private float	m_Timer;
		private float	m_Current;
		private bool	m_IsAnimating;

		public float current { get { return m_Current; } }

		public void Trigger(float from_, float to_, float duration_)
		{
			m_From = from_;
			m_To = to_;
			m_Duration = duration_;
			m_Timer = 0.0f;
			m_IsAnimating = true;
			SetCurrent((duration_ > 0.0f) ? from_ : to_);
		}

		private void Awake()
		{
			m_Label = GetComponent<UILabel>();
		}

		private void Update()
		{
			if (m_IsAnimating)
			{
				m_Timer += Time.deltaTime;
				float t = (m_Duration > 0.0f) ? Mathf.Clamp01(m_Timer / m_Duration) : 1.0f;
				SetCurrent(Mathf.Lerp(m_From, m_To, t));
				m_IsAnimating = (t < 1.0f);
			}
		}

		private void SetCurrent(float value_)
		{
			m_Current = value_;
			if (m_Label != null)
			{
				m_Label.text = string.Format("{0:#,###0}", (int)value_);
			}
		}
	}
}
