/*
 * Turns menu descriptions made of nested dictionaries and lists into menu items and shows them in
 * a sectioned scrolling list. MenuUtils.CreateItem maps each item dictionary's "type" to an
 * IMenuItem and gives the CustomCreator hook the first chance. NewMenuList.Init builds the
 * sections once and initializes every item under the list's transform. The base ListControl then
 * asks for counts, heights, headers and controls, while Open and Update are passed on to each
 * item. Controls belong to their items and are hidden rather than destroyed. An item whose Space
 * is negative stretches to fill the leftover screen height.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Evrerel.Interface.Menu
{
    public class MenuUtils
	{
        /// <summary>
        /// Optional hook that is tried before the built-in types; if it returns null, the switch
        /// below handles the type.
        /// </summary>
        public static System.Func<string, Dictionary<string, object>, IMenuItem> CustomCreator;

        public static string GetString(Dictionary<string, object> dict, string key)
        {
            // Values that are not strings come back as null.
            return dict.GetOrElse(key, null) as string;
        }

        public static bool GetBool(Dictionary<string, object> dict, string key)
        {
            bool value;
            try
            {
                // A null value converts to false; a string such as "true" converts normally, while
                // one that cannot be parsed throws and also gives false.
                value = System.Convert.ToBoolean(dict.GetOrElse(key, null));
            }
            catch 
            {
                value = false;
            }
        
            return value;
        }

        public static IMenuItem CreateItem(Dictionary<string, object> dict)
        {
            string type = GetString(dict, "type");

            IMenuItem item = null;

            if (CustomCreator != null)
            {
                item = CustomCreator(type, dict);
                if (item != null)
                {
                    return item;
                }
            }

            // A null or unknown type reaches default and throws, so every item dictionary needs a
            // known "type".
            switch (type)
            {
                case "item":
                    item = new SimpleMenuItem(
                        GetString(dict, "text"),
                        GetString(dict, "textColorTag"),
                        GetString(dict, "icon"),
                        GetString(dict, "button"),
                        GetString(dict, "action"),
                        GetString(dict, "parameter")
                    );
                    break;
                case "rateItem":
                    item = new RateMenuItem(
                        GetString(dict, "text"),
                        GetString(dict, "textColorTag")
                    );
                    break;
                case "appItem":
                    {
                        int index = 0;
                        // Convert.ToInt32 turns a null string into 0, so a missing "index" selects
                        // app 0 instead of dropping the item.
                        try
                        {
                            // A bad index or unknown app drops the item by returning null, which
                            // the list's Init then leaves out.
                            index = System.Convert.ToInt32(GetString(dict, "index"));
                        }
                        catch (System.Exception)
                        {
                            return null;
                        }

                        var app = OurApps.GetApp(index);

                        if (app == null)
                        {
                            return null;
                        }

                        // App items reuse SimpleMenuItem with the "OpenMarket" action and the
                        // app's open parameter.
                        item = new SimpleMenuItem(
                            app.title,
                            null,
                            app.icon,
                            null,
                            "OpenMarket",
                            app.openParameter
                        );
                        break;
                    }
                case "copyright":
                    item = new CopyrightMenuItem(
                        GetString(dict, "text")
                    );
                    break;
                case "switcher":
                    item = new SwitcherMenuItem(
                        GetString(dict, "text"),
                        GetString(dict, "name"),
                        GetString(dict, "comment")
                    );
                    break;
                case "tabControl":
                    item = new TabControlMenuItem(
                        GetString(dict, "name")
                    );
                    break;
                case "slider":
                    item = new SliderMenuItem(
                        GetString(dict, "name")
                    );
                    break;
				case "location":
					item = new LocationMenuItem();
					break;
				case "link":
					item = new LinkItem(
						GetString(dict, "name"),
						GetString(dict, "beforeLink"),
						GetString(dict, "link"),
						GetString(dict, "afterLink"),
						GetString(dict, "url")
					);
					break;
				case "text":
					item = new TextItem(
						GetString(dict, "name"),
						GetString(dict, "text")
					);
					break;
				case "web":
					item = new WebItem(
						GetString(dict, "url"),
						GetString(dict, "name"),
						GetBool(dict, "local"),
						GetBool(dict, "request")
					);
					break;
                default:
                    throw new System.InvalidOperationException(string.Format("Unknown item type '{0}' in menu descriprion", type));
            }

            return item;
        }
	}

	public class NewMenuList : ListControl
	{
        private const float         BIG_ITEM_HEIGHT             = 80;
        /// <summary>
        /// Height of a named section header; unnamed sections get none.
        /// </summary>
        private const float         HEADER_HEIGHT               = 28;
        
        private IMenuController     _controller     = null;
		private IMenuBuilder        _builder        = null;
        private ListDescription     _description    = null;
        
		public void Init(string listName, List<object> sections, IMenuController controller, IMenuBuilder builder)
		{
			_controller = controller;
            // Orientation changes alter the screen height and so the leftover space given to
            // stretching items.
            _controller.OrientationChanged += UpdateScrollability;
            
            _builder    = builder;
            List<SectionDescription>    descriptionSections;

            // The FAQ list ignores the sections argument and takes its content from FAQProvider,
            // with discreteMagnet turned off.
            if (listName == "HELP_FAQ")
            {
                descriptionSections = FAQProvider.CreateFAQ(controller, builder, this.transform);
                discreteMagnet = false;
            }
            else
            {
                descriptionSections = new List<SectionDescription>();
                
                foreach (var section in sections)
                {
                    Dictionary<string, object>  dict    = section as Dictionary<string, object>;
                    // Each section must be a dictionary with a string "name" and a list "items";
                    // anything else leaves dict or items null.
                    string                      name    = dict["name"] as string;
                    List<object>                items   = dict["items"] as List<object>;
                    
                    List<IMenuItem>             itemList        = new List<IMenuItem>();
                    SectionDescription          description     = new SectionDescription(name, itemList);
                    
                    foreach (var item in items)
                    {
                        IMenuItem i = MenuUtils.CreateItem(item as Dictionary<string, object>);
                        // Items that CreateItem drops with null are skipped; a section can end up
                        // empty and is still added.
                        if (i == null) continue;
                        i.Init(controller, builder, this.transform);
                        itemList.Add(i);
                    }
                    
                    descriptionSections.Add(description);
                }
            }
            
            _description = new ListDescription(listName, descriptionSections);
		}

		public void Open()
		{
            // Each item's Open runs every time the list opens, whatever its enabled state.
            for (int i = 0; i != _description.SectionsCount; ++i)
            {
                SectionDescription s = _description[i];
                for (int j = 0; j != s.ItemsCount; ++j)
                {
                    s.Items[j].Open();
                }
            }
		}
        
		public override void Update()
		{
            // The base update runs first, then every item updates on every frame, even items that
            // have no visible control.
            base.Update();
			for (int i = 0; i != _description.SectionsCount; ++i)
            {
                SectionDescription s = _description[i];
                for (int j = 0; j != s.ItemsCount; ++j)
                {
                    s.Items[j].Update(_controller);
                }
            }
		}
		
		public override int SectionCount()
		{
			return _description.SectionsCount;
		}
		
		public override int ItemCount(int section)
		{
			return GetSection(section).ItemsCount;
		}
		
		public override bool WillItemDestroy(Control control, int section, int index)
		{
			// Controls belong to their items and CreateItem hands the same control out again, so
			// here it is only hidden and false is returned.
			control.SetActive(false);
			return false;
		}
		
		public override float GetHeaderSpace(int section)
		{
			// Matches CreateHeader, which builds no header for an unnamed section.
			return string.IsNullOrEmpty(GetSection(section).Name) ? 0 : HEADER_HEIGHT;
		}

   		public override float GetItemSpace(int section, int index)
	    {
	        return GetItemSpace(section, index, true);
	    }

        private float GetItemSpace(int section, int index, bool considerLeftover)
        {
            IMenuItem item  = GetItem(section, index);

            // The enabled flag must be set before Space is read, because some items return 0 when
            // disabled.
            item.IsEnabled  = _controller.IsItemEnabled(item.Name);

            float space     = item.Space;
            if (space < 0)
            {
                // Negative Space means stretch: 48 plus the unused screen height when the whole
                // list fits. E.g. with 568 screen units and a list Height of 400, SpaceLeft is 168
                // and the item gets 216.
                space = 48 + ((considerLeftover && FitsInHeight) ? SpaceLeft : 0);
            }

            return space; 
        }
	    
        private void UpdateScrollability()
        {
            // Scrolls to the top and recomputes offsets so that stretched heights match the new
            // screen height.
            ScrollToItem(0, 0, false);
            CalculateOffsets();
        }

        private float SpaceLeft
        {
            get
            {
                // Screen height in design units (pixels divided by PixelScale, floored) minus the
                // list's full content height.
                return Mathf.Floor(Screen.height / Utils.PixelScale()) - Height;
            }
        }
        
        private bool FitsInHeight
        {
            get
            {
                return SpaceLeft >= 0;
            }
        }
        
        private float Height
        {
            get
            {
                // Adds the borders, every header and every item measured with considerLeftover
                // false, which keeps SpaceLeft from calling itself through GetItemSpace without
                // end; stretching items count as 48 here.
                float height = BorderMin.y + BorderMax.y;

                for (int i = 0; i < _description.SectionsCount; ++i)
                {
                    height += GetHeaderSpace(i);
                    for (int j = 0; j < _description[i].ItemsCount; ++j)
                    {
                        height += GetItemSpace(i, j, false);
                    }
                }
                return height;
            }
        }

		public override Control CreateItem(int section, int index)
		{
			IMenuItem item  = GetItem(section, index);

	        bool isEnabled  = _controller.IsItemEnabled(item.Name);

            // Disabled items get no control, except switchers, whose control is still returned but
            // left inactive.
            if (!isEnabled && !(item is SwitcherMenuItem)) {
                return null;
            }

            item.IsEnabled = isEnabled;
			
			Control control = item.Control;
            control.SetActive(isEnabled);

            control.transform.parent = this.transform;

            // The last row of a section drops its separator line.
            if (IsLastItemInSection(section, index))
            {
                ListItem listItem = control as ListItem;
                if (listItem != null)
                {
                    listItem.HasSeparator = false;
                }
            }

            // Refreshes the item's content, then applies style colors and font sizes to the
            // control's whole tree.
            item.Update(_controller);

            UIUtils.ChangeStyleRecursively(control.transform, Styles.Instance.ColorByKey, Styles.Instance.FontSizeByKey);
            
            return control;
		}

		public override Control CreateHeader(int section)
		{
            string title = GetSection(section).Name;
            
            if (string.IsNullOrEmpty(title)) {
            	return null;
            }
            
			Control header = _builder.Create<Control>("Header", null, true);

			SpriteText sprite = header.GetChild<SpriteText>("title");
			// Section names are localization keys, and %%APP_NAME%% is replaced with the
			// application's product name.
			sprite.Text = title.Localize().Replace("%%APP_NAME%%", Application.productName);

            UIUtils.ChangeStyleRecursively(header.transform, Styles.Instance.ColorByKey, Styles.Instance.FontSizeByKey);

			return header;
		}
		
		private IMenuItem GetItem(int section, int index)
		{
              return GetSection(section)[index];            
		}
        
        private SectionDescription GetSection(int index)
        {
            return _description[index];
        }
	}
}
