/*
 * Restyles UI in two ways. ColorizeRecursively and ChangeFontRecursively walk every Colored or
 * SpriteText component under a transform, inactive ones included, and look up a color or font size
 * from each component's tag through a caller-supplied function; components with an empty tag are
 * left as they are. ColorizeHrefs rewrites rich text so that the content of each <a ...> link is
 * wrapped in a color tag whose color is looked up under the "HrefColor" key.
 */
using System.Text;
using System;
using Evrerel.Interface;
using UnityEngine;

namespace Evrerel.Interface {
	public class UIUtils {
		private static readonly string HREF_COLOR_TAG = "HrefColor"; 

		public static void ColorizeRecursively(Transform transform, Func<string, Color> colorByKey) {
			if(null == transform) {
				return;
			}
			var coloreds = transform.GetComponentsInChildren<Colored>(true);
			foreach(var colored in coloreds) {
				if(colored != null && !String.IsNullOrEmpty(colored.colorTag)) {
					colored.color = colorByKey(colored.colorTag);
				}
			}
		}

		public static void ChangeFontRecursively(Transform transform, Func<string, int> fontSizeByKey) {
			if(null == transform) {
				return;
			}
			var texts = transform.GetComponentsInChildren<SpriteText>(true);
			foreach(var text in texts) {
				if(text != null && !String.IsNullOrEmpty(text.characterSizeTag)) {
					text.BaseCharacterSize = fontSizeByKey(text.characterSizeTag);
				}
			}
		}
		public static void ChangeStyleRecursively(Transform transform, Func<string, Color> colorByKey, Func<string, int> fontSizeByKey) {
			ColorizeRecursively(transform, colorByKey);
			ChangeFontRecursively(transform, fontSizeByKey);
		}

		/// <summary>
		/// Scans forward from start and handles whichever comes first, the next "&lt;a " or the
		/// next "&lt;/a&gt;". An opening tag is copied through its "&gt;" and followed by the color
		/// tag. A closing tag is preceded by "&lt;/color&gt;". For example, x&lt;a h&gt;y&lt;/a&gt;
		/// becomes x&lt;a h&gt;&lt;color=#...&gt;y&lt;/color&gt;&lt;/a&gt;.
		/// </summary>
		public static string ColorizeHrefs(string text, Func<string, Color> colorByKey) {
			if(text == null) {
				return null;
			}
			var c = colorByKey(HREF_COLOR_TAG);
			// Each channel is scaled to 0..255 and written as two lowercase hex digits, so a
			// channel of 1.0 gives "ff" and 0.5 gives "7f".
			var colorStr = "<color=#" + 
				((int)(c.r * 255)).ToString("x2") + 
				((int)(c.g * 255)).ToString("x2") + 
					((int)(c.b * 255)).ToString("x2") + 
					((int)(c.a * 255)).ToString("x2") + ">";
			

			var start = 0;
			var builder = new StringBuilder();
			var startTag = "<a ";
			var endTag1 = ">";
			var endTag2 = "</a>";
			while(start < text.Length) {
				var nextTag = text.IndexOf(startTag, start);
				if(nextTag < 0) {
					nextTag = text.Length;
				}
				var endTag = text.IndexOf(endTag2, start);
				if(endTag < 0) {
					endTag = text.Length;
				}
				if(nextTag < endTag) {
					var endingIndex = text.IndexOf(endTag1, nextTag);
					// An "<a " with no later ">" ends the scan, and the rest of the text is copied
					// unchanged.
					if(endingIndex < 0) {
						//uncorrect href
						builder.Append(text.Substring(start));
						start = text.Length;
					} else {
						builder.Append(text.Substring(start, endingIndex - start + endTag1.Length));
						builder.Append(colorStr);
					
						start = endingIndex + endTag1.Length;
					}
				} else if(endTag < nextTag) {
					builder.Append(text.Substring(start, endTag - start));
					builder.Append("</color>");
					builder.Append(endTag2);
					start = endTag + endTag2.Length;
				} else { //nextTag == text.Length == endTag
					builder.Append(text.Substring(start));
					start = text.Length;
				}
			}

			return builder.ToString();
		}


	}
}
