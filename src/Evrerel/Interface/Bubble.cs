/*
 * Wraps a child SpriteText named Text, found in Awake, and exposes its string as Text; Awake must
 * run before Text is used.
 */
using UnityEngine;

namespace Evrerel.Interface
{
    public class Bubble : Control
    {
        private SpriteText _text;

        public override void Awake()
        {
            base.Awake();
            _text = GetChild<SpriteText>("Text");
        }

        public string Text
        {
            get
            {
                return _text.Text;
            }
            set
            {
                _text.Text = value;
            }
        }
    }
}
