/*
 * Attaches hover behavior to a UI element: entering the element shows the shared tooltip anchored
 * to it, and a mouse-out event closes it again.
 */
using UnityEngine;
using UnityEngine.UIElements;

namespace VirtualGreenPlanner.UI
{
	public class TooltipManipulator : Manipulator
	{
		private Tooltip tooltip;
		
		public TooltipManipulator(Tooltip tooltip)
		{
			this.tooltip = tooltip;
		}

		/// <summary>
		/// The unregister method must pass the same handlers and phase, or the callbacks stay
		/// attached.
		/// </summary>
		protected override void RegisterCallbacksOnTarget()
		{
			target.RegisterCallback<MouseEnterEvent>(MouseIn, TrickleDown.NoTrickleDown);
			target.RegisterCallback<MouseOutEvent>(MouseOut, TrickleDown.NoTrickleDown);
		}
		
		protected override void UnregisterCallbacksFromTarget()
		{
			target.UnregisterCallback<MouseEnterEvent>(MouseIn, TrickleDown.NoTrickleDown);
			target.UnregisterCallback<MouseOutEvent>(MouseOut, TrickleDown.NoTrickleDown);
		}


		private void MouseIn(MouseEnterEvent e)
		{
			tooltip.Show(target);
		}

		private void MouseOut(MouseOutEvent e)
		{
			tooltip.Close();
		}
	}

}
