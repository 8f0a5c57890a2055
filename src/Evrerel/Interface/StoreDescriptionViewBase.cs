/*
 * Shared base for store item description views. It holds the current item and bundle entries, the
 * common child controls, and movie playback. LoadMovie shows either an .ogv video from streaming
 * assets or a PNG still frame, each with its own material. Disabling the view stops and destroys
 * the playback components and detaches entry handlers through the virtual
 * ResetStoreEntryDelegates. Subclasses override that method and LoadData. FormatString expands a
 * %list% marker into the titles of the entry's children.
 */
using Evrerel;
using Evrerel.Interface;
using UnityEngine;
using System.Collections.Generic;
using System.IO;

/// BASE CLASS FOR ADDING NEW STORE DESCRIPTION VIEW

namespace Evrerel.Interface
{
    public class StoreDescriptionViewBase : Control
    {
        /// <summary>
        /// Playback components are added to itemImage's GameObject by LoadMovie and destroyed on
        /// reload or when the view is disabled.
        /// </summary>
        MMT.MobileMovieTexture movieTexture = null;
        MMT.MobileMovieManager movieManager = null;
        Material movieMaterial = null;
        [SerializeField]
        protected Sprite itemImage;
        protected Button removeButton;
        protected SpriteText itemDescription, buyBundleMessage;
        protected Sprite skeletonBackground;
        protected StoreEntry _se = null;
        protected StoreEntry _se_bundle = null;

        override public void Awake()
        {
            base.Awake();
            itemDescription = GetChild<SpriteText>("ItemDescription");
            buyBundleMessage = GetChild<SpriteText>("BuyBundleMessage");
            skeletonBackground = GetChild<Sprite>("SkeletonBackground");
        }

        public void LoadMovie()
        {
            // A movie left from the previous item is destroyed before the next one is set up.
            if (movieTexture != null)
            {
                // Cannot delete movie's material. Collection may be changed
                itemImage.material = null;
                GameObject.Destroy(movieTexture);
                movieTexture = null;
            }
            // The still-frame and the movie material differ, so each item picks its own.
            movieMaterial = null;

            var extension = ".ogv";
            var subpath = Path.Combine("Video", _se.VideoTag + extension);
            // The item has a movie only when streaming assets contain Video/<VideoTag>.ogv.
            // Otherwise a PNG from VideoFrames is used with a separate material.
            var hasMovie = Utils.IsFileExists(Path.Combine(Application.streamingAssetsPath, subpath));
            
            //Create new material
            if (null == movieMaterial)
            {
                if(!hasMovie){
                    movieMaterial = (Resources.Load("Materials/Interface/Store/DescriptionMovieUnity") as Material);
                }else{
                    movieMaterial = (Resources.Load("Materials/Interface/Store/DescriptionMovie") as Material);
                }
                
                // The material is applied to the sprite and, when one exists, to its renderer as
                // well.
                itemImage.material = movieMaterial;
                if (itemImage.GetComponent<Renderer>())
                {
                    itemImage.GetComponent<Renderer>().material = movieMaterial;
                }
            }
            if(!hasMovie){
                // The frame loads synchronously, so the texture is in place when LoadMovie
                // returns. If the file is missing, the material keeps whatever texture it had.
                LoadFrame(_se.VideoTag, delegate(Texture2D tex)
                {
                    movieMaterial.mainTexture = tex;
                });
            }else{
                // Create movie
                movieTexture = itemImage.gameObject.AddComponent<MMT.MobileMovieTexture>();
                movieManager = itemImage.gameObject.AddComponent<MMT.MobileMovieManager>();
                movieTexture.Path = subpath;
                movieTexture.PlayAutomatically = true;
                movieTexture.SeekKeyFrame = true;
                movieTexture.ScanDuration = false;
                movieTexture.LoopCount = -1;
                movieTexture.MovieMaterial = new Material[] { movieMaterial };
            }

        }
        
        private void LoadFrame(string name, System.Action<Texture2D> completion) {
            var subpath = Path.Combine("VideoFrames", name+".png");
            var path = Path.Combine(Application.streamingAssetsPath, subpath);
            
            // A missing frame logs an error and returns without calling completion.
            if(!Utils.IsFileExists(path)){
                Debug.LogError("VideoFrame "+path+" not found");
                return;
            }
            
            var www = new WWW(Utils.AddAssetBundlePrefix(path));
            
            // syncronous loading. wtf, but preferrable here...
            do{}while(!www.isDone);
            completion(www.texture);
        }

        public override void OnEnableImplEvrerel()
        {
            if (_se == null)
                return;
            try
            {
            }
            catch (System.Exception e)
            {
                Debug.Log("Movie play error " + e.StackTrace);
            }
        }

        public override void OnDisableImplEvrerel()
        {
            // Cannot delete movie's material. Collection may be changed
            itemImage.material = null;

            // Stops and destroys both playback components. The entry handlers are then cleared so
            // entries no longer call into the hidden view; LoadData attaches them again.
            if (null != movieTexture)
            {
                movieTexture.Stop();

                GameObject.Destroy(movieTexture);
                movieTexture = null;

                GameObject.Destroy(movieManager);
                movieManager = null;
            }

            movieTexture = null;
            movieMaterial = null;
            ResetStoreEntryDelegates(null, null);
        }

        public void OnRemoveClick(Button who)
        {
            Audio.PlayClick();
            // Needs a loaded entry; the remove button is bound only while _se is set.
            _se.Uninstall(true);
        }
        // ----------------------------------------------------------------------------
        protected virtual void ResetStoreEntryDelegates(StoreEntry newEntry, StoreEntry newBundleEntry)
        { }

        protected string FormatString(string description)
        {
            // Replaces %list% with the current entry's children, each preceded by a space and
            // separated by commas. Titles not in the Stored state are wrapped in an Aqua colour
            // tag. Children A (Stored) and B (not Stored) give " A, <color=Aqua>B</color>"; no
            // children gives an empty string.
            if (description.Contains("%list%"))
            {
                string str = string.Empty;
                List<int> entryChildren = StoreProvider.Instance.GetEntryChildren(_se);
                for (int i = 0; i < entryChildren.Count; i++)
                {
                    if (i != 0)
                        str += ",";
                    StoreEntry entryByIndex = StoreProvider.Instance.GetStoreEntryByIndex(entryChildren[i]);
                    string title = entryByIndex.title;
                    if (entryByIndex.State != StoreItemState.Stored)
                        title = "<color=Aqua>" + title + "</color>";
                    str = str + " " + title;
                }
                description = description.Replace("%list%", str);
            }
            return description;
        }

        /// <summary>
        /// Null when no entry is loaded.
        /// </summary>
        public string CurrentStoreEntryID { get { return _se != null ? _se.inappID : null; } }

        public virtual void LoadData(StoreEntry data)
        { }

        protected void UpdateRemove()
        {
            // Remove is offered only when all of these hold: the entry is not in the Stored state,
            // it has a nonzero LoadedSize, and the provider allows removal.
            bool removeEnabled = _se.State != StoreItemState.Stored && _se.LoadedSize != 0L && StoreProvider.Instance.RemoveEnabled;
            removeButton.SetActive(removeEnabled);
        }

    }
}
