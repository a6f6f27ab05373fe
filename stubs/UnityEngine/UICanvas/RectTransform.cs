// Stands in for UnityEngine.RectTransform: anchors, pivot, size and anchored position worked out against the parent's rect; leaves out driven properties and layout callbacks.
namespace UnityEngine
{
	public sealed class RectTransform : Transform
	{
		public enum Axis
		{
			Horizontal,
			Vertical
		}

		Vector2 anchorMinValue = new Vector2(0.5f, 0.5f);
		Vector2 anchorMaxValue = new Vector2(0.5f, 0.5f);
		Vector2 pivotValue = new Vector2(0.5f, 0.5f);

		public Vector2 sizeDelta { get; set; } = new Vector2(100f, 100f);

		/// <summary>The pivot's position relative to the anchor reference point, kept when anchors or pivot change.</summary>
		public Vector2 anchoredPosition
		{
			get => (Vector2)localPosition - AnchorReference;
			set
			{
				var p = AnchorReference + value;
				localPosition = new Vector3(p.x, p.y, localPosition.z);
			}
		}

		public Vector2 anchorMin
		{
			get => anchorMinValue;
			set
			{
				var p = anchoredPosition;
				anchorMinValue = value;
				anchoredPosition = p;
			}
		}

		public Vector2 anchorMax
		{
			get => anchorMaxValue;
			set
			{
				var p = anchoredPosition;
				anchorMaxValue = value;
				anchoredPosition = p;
			}
		}

		public Vector2 pivot
		{
			get => pivotValue;
			set
			{
				var p = anchoredPosition;
				pivotValue = value;
				anchoredPosition = p;
			}
		}

		/// <summary>The rect in local space: the parent's size between the anchors plus sizeDelta, placed around the pivot.</summary>
		public Rect rect
		{
			get
			{
				var size = Vector2.Scale(ParentRect.size, anchorMaxValue - anchorMinValue) + sizeDelta;
				return new Rect(-pivotValue.x * size.x, -pivotValue.y * size.y, size.x, size.y);
			}
		}

		public Vector2 offsetMin
		{
			get => anchoredPosition - Vector2.Scale(sizeDelta, pivotValue);
			set
			{
				var offset = value - offsetMin;
				sizeDelta -= offset;
				anchoredPosition += Vector2.Scale(offset, Vector2.one - pivotValue);
			}
		}

		public Vector2 offsetMax
		{
			get => anchoredPosition + Vector2.Scale(sizeDelta, Vector2.one - pivotValue);
			set
			{
				var offset = value - offsetMax;
				sizeDelta += offset;
				anchoredPosition += Vector2.Scale(offset, pivotValue);
			}
		}

		Rect ParentRect => parent is RectTransform p ? p.rect : Rect.zero;

		Vector2 AnchorReference => ParentRect.min + Vector2.Scale(ParentRect.size, anchorMinValue + Vector2.Scale(anchorMaxValue - anchorMinValue, pivotValue));

		public void SetSizeWithCurrentAnchors(Axis axis, float size)
		{
			int i = (int)axis;
			var delta = sizeDelta;
			delta[i] = size - ParentRect.size[i] * (anchorMaxValue[i] - anchorMinValue[i]);
			sizeDelta = delta;
		}

		/// <summary>Fills the array with the rect's corners in world space: bottom left, top left, top right, bottom right.</summary>
		public void GetWorldCorners(Vector3[] fourCornersArray)
		{
			var r = rect;
			fourCornersArray[0] = TransformPoint(new Vector3(r.xMin, r.yMin));
			fourCornersArray[1] = TransformPoint(new Vector3(r.xMin, r.yMax));
			fourCornersArray[2] = TransformPoint(new Vector3(r.xMax, r.yMax));
			fourCornersArray[3] = TransformPoint(new Vector3(r.xMax, r.yMin));
		}
	}
}
