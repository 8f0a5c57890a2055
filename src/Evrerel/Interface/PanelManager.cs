/*
 * Loads UI panel prefabs from Resources on demand, using a path registered for each panel type,
 * and keeps one cached instance per type. A type must be registered before its first GetPanel,
 * Open or Close. That first call instantiates the prefab under the parent transform, restyled and
 * hidden. Each loaded panel's open and close events are re-raised through the manager's own
 * events. An orientation change re-sizes every panel that is not closed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

namespace Evrerel.Interface
{
	public class PanelManager : MonoBehaviour
	{
		/// <summary>
		/// Every loaded panel is reparented under this transform.
		/// </summary>
		[SerializeField]
		private Transform _parentTransform;

		public Orientation orientation;

		private float screenWidth;
		private float screenHeight;

		public event Action<Panel> OnPanelLoaded;

		public event Action<Panel> OnPanelWillOpen;
		public event Action<Panel> OnPanelDidOpen;

		public event Action<Panel> OnPanelWillClose;
		public event Action<Panel> OnPanelDidClose;

		public event Action<object, float, Panel> OpenCloseProgressChanged;

		Dictionary<Type, string> _panelsPaths = new Dictionary<Type, string>();
		Dictionary<Type, Panel> _panels = new Dictionary<Type, Panel>();
		List<Panel> _panelList = new List<Panel>();

		#region Unity events

		void Awake()
		{
			orientation.OrientationChanged += UpdatePanels;
		}

		void OnDestroy()
		{
			orientation.OrientationChanged -= UpdatePanels;
		}

		#endregion

		#region Methods

		/// <summary>
		/// Dictionary.Add throws if the same panel type is registered twice.
		/// </summary>
		public void RegisterPanel<T>(string path) where T : Panel
		{
			_panelsPaths.Add(typeof(T), path);
		}

		/// <summary>
		/// Returns the cached instance for T. When none exists and load is true, it loads one and
		/// records it in both the dictionary and the list, so later calls reuse it. With load
		/// false, an unloaded panel yields null.
		/// </summary>
		public T GetPanel<T>(bool load = true) where T : Panel
		{
			var key = typeof(T);
			Panel result = _panels.GetOrElse(key, null);
			if (result == null)
			{
				if (load)
				{
					result = LoadPanel<T>();
					_panels[key] = result;
					_panelList.Add(result);
				}
			}
			return result as T;
		}

		/// <summary>
		/// Throws KeyNotFoundException if T was never registered. The path is relative to
		/// Prefabs/Interface in Resources, and its last segment becomes the object name, so
		/// "Menus/Settings" gives "Settings".
		/// </summary>
		private T LoadPanel<T>() where T : Panel
		{
			var path = _panelsPaths[typeof(T)];
			var obj = Instantiate(Resources.Load<GameObject>("Prefabs/Interface/" + path));
			var result = obj.GetComponent<T>();
			result.name = Path.GetFileName(path);
			result.gameObject.transform.parent = _parentTransform;

			UIUtils.ChangeStyleRecursively(result.transform, Styles.Instance.ColorByKey, Styles.Instance.FontSizeByKey);
			// Deactivated so the panel stays hidden until it is opened.
			result.gameObject.SetActive(false);

			OnPanelLoaded.Raise(result);

			result.OnWillOpen += arg0 => OnPanelWillOpen.Raise(arg0);
			result.OnDidOpen += arg0 => OnPanelDidOpen.Raise(arg0);
			result.OnWillClose += arg0 => OnPanelWillClose.Raise(arg0);
			result.OnDidClose += arg0 => OnPanelDidClose.Raise(arg0);

			return result;
		}

		public IEnumerable<Panel> Panels
		{
			get { return _panels.Values; }
		}

		#endregion

		#region MonoBehaviour

		void Update()
		{
		}

		#endregion

		#region Public

		public void Open<T>() where T : Panel
		{
			T panel = GetPanel<T>();
			panel.Open();
		}

		public void Close<T>() where T : Panel
		{
			T panel = GetPanel<T>();
			panel.Close();
		}

		public void CloseAll()
		{
			foreach (var panel in Panels)
			{
				panel.Close();
			}
		}

		public bool IsOpen<T>() where T : Panel
		{
			// Passes false so that a state query never loads a panel that has not been used.
			var panel = GetPanel<T>(false);
			return panel != null && panel.IsOpened;
		}

		public bool IsAnyOpened
		{
			get
			{				
				for (int i = 0; i != _panelList.Count(); ++i)
				{
					if (_panelList[i].IsOpened)
						return true;
				}
				return false;
			}
		}

		public bool IsAnyAnimating
		{
			get
			{				
				for (int i = 0; i != _panelList.Count(); ++i)
				{
					if (_panelList[i].IsAnimating)
						return true;
				}
				return false;
			}
		}

		/// <summary>
		/// Compares exact runtime types, so a subclass of T counts as another panel.
		/// </summary>
		public bool IsAnyOpenExceptOne<T>() where T : Panel
		{
			for (int i = 0; i != _panelList.Count(); ++i)
			{
				if (_panelList[i].IsOpened && _panelList[i].GetType() != typeof(T))
					return true;
			}
			return false;
		}

		public bool IsAnyOpeningExceptOne<T>() where T : Panel
		{
			for (int i = 0; i != _panelList.Count(); ++i)
			{
				if (_panelList[i].IsOpening && _panelList[i].GetType() != typeof(T))
					return true;
			}
			return false;
		}

		protected virtual void OnOpenCloseProgressChanged(float openCloseProgress, Panel panel)
		{
			var evt = OpenCloseProgressChanged;
			if (evt != null)
				evt(this, openCloseProgress, panel);
		}

		#endregion

		/// <summary>
		/// Runs on every orientation change and skips closed panels.
		/// </summary>
		public void UpdatePanels()
		{
			foreach (var panel in Panels)
			{
				if (!panel.IsClosed)
				{
					panel.InitSize();
				}
			}
		}
	}
}
