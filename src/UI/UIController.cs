/*
 * Gives each listed element its own tooltip manipulator, all sharing one tooltip instance that
 * they show and close.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;

namespace VirtualGreenPlanner.UI
{
	public class UIController : MonoBehaviour
    {
		public void AddTooltipManipulators(Tooltip tooltip, List<VisualElement> tooltipList)
		{
			foreach (VisualElement vE in tooltipList)
			{
				vE.AddManipulator(new TooltipManipulator(tooltip));
			}
		}
	}
}
