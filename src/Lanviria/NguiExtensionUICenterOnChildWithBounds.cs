/*
 * Springs a scroll view to center on a target, first shifting the target point so the panel's clip
 * area stays within its widgets' bounds; the two flags can limit the move to one axis.
 */
using UnityEngine;

namespace Lanviria
{
	public class NguiExtensionUICenterOnChildWithBounds : UICenterOnChild
	{
		public void CenterOn(Transform target,bool isBoundW,bool isBoundH)
		{
			if (target != null && this.mScrollView != null && this.mScrollView.panel != null)
			{
				this.mCenteredObject = target.gameObject;
				UIPanel panel = this.mScrollView.panel;
				Vector4 finalClipRegion = panel.finalClipRegion;
				Vector3 localPosition = this.mCenteredObject.transform.localPosition;
				Bounds endBounds = NGUIMath.CalculateRelativeWidgetBounds(panel.transform);
				Bounds clipBounds = new Bounds(localPosition, new Vector3(finalClipRegion.z, finalClipRegion.w));
				// The shift that moves a clip-sized rectangle around the target back inside the
				// content bounds, so centering never scrolls past the content.
				Vector3 constrainOffset = NGUIMath.ConstrainRect(clipBounds.min, clipBounds.max, endBounds.min, endBounds.max);
				Vector3 offset = localPosition + constrainOffset;
				// Only W set zeroes y, only H set zeroes x; both or neither keep both axes.
				if(isBoundW && !isBoundH)
				{
					offset =new Vector3(offset.x,0,offset.z);
				}
				else if(!isBoundW && isBoundH)
				{
					offset =new Vector3(0,offset.y,offset.z);
				}
				SpringPanel.Begin(this.mScrollView.panel.cachedGameObject, -offset, 8f).onFinished = onFinished;
			}
			else
			{
				this.mCenteredObject = null;
			}
		}
	}
}
