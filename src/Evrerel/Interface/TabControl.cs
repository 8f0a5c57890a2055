using UnityEngine;
using System.Collections.Generic;
namespace Evrerel.Interface
{
	// Tab Control class - implements behavior logic of a Tab Control widget
	public class TabControl : Control
	{		
		// delegate triggered when a control tab has been clicked
		public delegate void OnSelectedDelegate(TabControl who, CheckBox sender);
		public OnSelectedDelegate OnElementSelected;
		public OnSelectedDelegate OnElementDown;
		// a dictionary of elements
		public Dictionary<string, CheckBox> elements = new Dictionary<string, CheckBox>();
		// tab control element currently selected
		public string Selected = null;


		#region Awake

		public override void Awake()
		{
			base.Awake();
			// fill in the dictionary of elements from child objects
			foreach (Transform t in transform)
			{
				if (t == null || t.gameObject == null)
				{
					continue;
				}
				CheckBox s = t.gameObject.GetComponent<CheckBox>();
				if (s == null)
				{
					continue;
				}
				s.OnButtonDown = OnButtonDown;
				s.OnButtonClick = OnButtonClick;
				// Children sharing a name overwrite each other, so only the last one stays in the
				// collection.
				elements[s.name] = s;
			}
		}//Awake()

		/// <summary>
		/// Runs after Awake has collected the children, so a name set in Selected before then can
		/// now be applied.
		/// </summary>
		public virtual void Start()
		{
			// activate selected element - once elements were collected 
			if (Selected != null)
			{
				SelectElement(Selected);
			}
		}//Start()

		#endregion Awake

		#region Add Element

		// add an element to the tab control collection and set it up based on control settings
		public void AddElement(CheckBox element) 
		{
			if (element == null)
			{
				return;
			}
			element.OnButtonDown = OnButtonDown;
			element.OnButtonClick = OnButtonClick;
			elements[element.name] = element;

			// if no element is selected yet, select the element
			if(GetSelected() == null)
			{
				// The first element added to a control with no valid selection becomes selected.
				SelectElement(element);
			}
		}
		public void AddElement(CheckBox element, bool addToHierarchy) 
		{
			if (addToHierarchy)
				element.transform.parent = this.transform;
			AddElement(element);
		}
		#endregion Add Element

		#region Select Element

		// select an element
		public void SelectElement(CheckBox element)
		{
			if (element == null)
			{
				return;
			}
			// remember who is selected, mostly for the case when the layout (and/or client update code) is requested before the clients
			this.Selected = element.name;
			if (!elements.ContainsValue(element))
			{
				return;
			}
			// unselect all other elements
			foreach (CheckBox el in this.elements.Values)
			{
				// SetOn is called on every element, turning on the chosen one and off all the
				// rest.
				el.SetOn(element == el);
			}

		}//SelectElement()
			
		
		// select an element by element's name
		public void SelectElement(string elementName)
		{
			// remember who is selected, mostly for the case when the layout (and/or client update code) is requested before the clients
			this.Selected = elementName;
			if (!elements.ContainsKey(elementName))
			{
				return;
			}
			// unselect all other elements
			foreach (CheckBox el in this.elements.Values)
			{
				el.SetOn(elementName == el.name);
			}
		}//SelectElement()

		#endregion Select Element

		#region Query Selected State

		// get which element is selected
		public CheckBox GetSelected()
		{
			if (Selected == null || !elements.ContainsKey(Selected))
			{
				return null;
			}
			return elements[Selected];
		}//GetSelected()

		#endregion Query Selected State

		#region Events

		// handle the selected event from the inner button
		private void OnButtonDown(Button sender)
		{
			if (OnElementDown != null)
			{
				OnElementDown(this, (CheckBox)sender);
			}
		}
		
		private void OnButtonClick(Button sender)
		{
			// Selection happens before the handler runs, so OnElementSelected already sees the new
			// selection.
			SelectElement((CheckBox) sender);
			if (OnElementSelected != null)
			{
				OnElementSelected(this, (CheckBox) sender);
			}
		}

		#endregion Events	
	}//class TabControl
}//namespace Evrerel.Interface
