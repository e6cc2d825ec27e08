/*
 * Contracts for GUI elements that can be clicked, hovered over, or selected and deselected.
 */
namespace Rapid.Unity.Gui
{
	public interface IGuiClickable
	{
		string Name{ get;}
		void OnInput();
		void OnClick();
	}
	public interface IGuiHoverable
	{
		bool IsOver{ get;}
		void OnHover();
		void OnLeave();
	}

	public interface ISelectable
	{
		bool Selected
		{get;}
		void Select();
		void Deselect();
	}
}
