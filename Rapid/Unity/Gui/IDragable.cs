namespace Rapid.Unity.Gui
{
	/// <summary>
	/// A control that the pointer can drag: ScrollList and Dragable.
	/// </summary>
	public interface IDragable
	{
		bool IsDragging{ get;}
		void StartDrag();
		void ReleaseDrag();
		void Drag();
	}
}
