using System.Collections.Generic;
using Infrastructure;

namespace RalsaNo
{
	/// <summary>
	/// Debug tool: removes every object in the clicked tile or dragged rectangle, with no checks
	/// and no refund.
	/// </summary>
	public class DeleteObjInputMode : GridDragInputMode
	{
		public DeleteObjInputMode(InputManager inputManager) : base(inputManager)
		{
		}

		protected override void PerformAction(GridPosition startPos, GridPosition endPos)
		{
			var objects = new HashSet<MapObject>();
			MapUtils.IterateSquareGrid(map, startPos, endPos, (x, y) => objects.UnionWith(map.ObjectsManager.GetObjectsInTile(x, y)));
			foreach (var obj in objects)
			{
				map.RemoveMapObject(obj);
			}
		}
	}
}
