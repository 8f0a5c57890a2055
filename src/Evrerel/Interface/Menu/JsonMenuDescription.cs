/*
 * Menu description read from a text file with Utils.LoadTextFromStreamingAssets when it is
 * constructed. DJson is null if the text's top level is not a JSON object.
 */
using System.Collections.Generic;
using MiniJSON;
using UnityEngine;

namespace Evrerel.Interface.Menu
{
    public class JsonMenuDescription : IMenuDescription
    {
        private readonly Dictionary<string, object> _djson;

        public JsonMenuDescription(string path)
        {
            var data = Utils.LoadTextFromStreamingAssets(path);
            _djson = Json.Deserialize(data) as Dictionary<string, object>;
        }

        public Dictionary<string, object> DJson
        {
            get { return _djson; }
        }

    }
}
