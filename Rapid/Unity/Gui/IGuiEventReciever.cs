/*
 * Callbacks that GUI controls send for clicks, text submits and scroll-list snaps.
 */
namespace Rapid.Unity.Gui
{
	public interface IGuiEventReciever : Rapid.IObject
	{
		void OnClick(IGuiClickable sender, WorldPointer pointer);
		void OnSubmit(TextInput sender);
		void OnSnap(ScrollList sender);
	}
}
