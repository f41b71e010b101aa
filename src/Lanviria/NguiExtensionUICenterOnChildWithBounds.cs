using UnityEngine;

namespace Lanviria
{
	public class NguiExtensionUICenterOnChildWithBounds : UICenterOnChild
	{
		/// <summary>
		/// Centres the scroll view on target, but the spring target is first constrained so the
		/// clip rectangle stays inside the content bounds. When exactly one axis flag is set, the
		/// other axis offset is zeroed.
		/// </summary>
		public void CenterOn(Transform target,bool isBoundW,bool isBoundH)
		{
			if (target != null && this.mScrollView != null && this.mScrollView.panel != null)
			{
				this.mCenteredObject = target.gameObject;
				UIPanel panel = this.mScrollView.panel;
				Vector4 finalClipRegion = panel.finalClipRegion;
				Vector3 localPosition = this.mCenteredObject.transform.localPosition;
				Bounds endBounds = NGUIMath.CalculateRelativeWidgetBounds(panel.transform);
				Bounds b = new Bounds(localPosition, new Vector3(finalClipRegion.z, finalClipRegion.w));
				// ConstrainRect returns the shift that pulls the clip-sized rect back inside the
				// content; adding it keeps the panel from scrolling past the ends.
				Vector3 b2 = NGUIMath.ConstrainRect(b.min, b.max, endBounds.min, endBounds.max);
				Vector3 vector = localPosition + b2;
				if(isBoundW && !isBoundH)
				{
					vector =new Vector3(vector.x,0,vector.z);
				}
				else if(!isBoundW && isBoundH)
				{
					vector =new Vector3(0,vector.y,vector.z);
				}
				// The panel moves opposite to the item, hence the negated offset.
				SpringPanel.Begin(this.mScrollView.panel.cachedGameObject, -vector, 8f).onFinished = onFinished;
			}
			else
			{
				// An invalid call clears the centred object, so callers must check it before use.
				this.mCenteredObject = null;
			}
		}
	}
}
