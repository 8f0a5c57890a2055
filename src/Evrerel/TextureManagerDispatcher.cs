/*
 * Receives plugin messages as space-separated numbers and forwards them to QLoader's static
 * callbacks.
 */
using UnityEngine;
using System;

namespace Evrerel
{
    public class TextureManagerDispatcher : MonoBehaviour
    {

        public void LoadedTextureCallback(string msg)
        {
            int sync = Convert.ToInt16(msg.Split()[0]);
			QLoader.OnTextureLoadedStatic(sync!=0);
        }

        public void ReadTextureDataCallback(string msg)
        {
            int width = Convert.ToInt16(msg.Split()[0]);
            int height = Convert.ToInt16(msg.Split()[1]);
            int format = Convert.ToInt16(msg.Split()[2]);
            // The tokens are width, height, format and result. "1024 1024 23 0" forwards a 1024 by
            // 1024 ETC_RGB4 load, and any nonzero result drops the message.
            int result = Convert.ToInt16(msg.Split()[3]);
            if (result == 0)
            {
                QLoader.OnDataLoadedStatic(width, height, format);
            }
        }
    }
}
