/*
 * Builds hidden instances of the OK, OK/Cancel and rating prefabs, then shows them on request or
 * when a server-driven trigger fires. A trigger fires once at Start with the tag "launch" and
 * again each time the panel manager closes a panel, using that panel's NotificationTag. For each
 * trigger the rate center is asked first, and the server notification center only if no rating
 * prompt was shown. Rating answers are logged to Flurry. Low ratings can open a feedback email,
 * and waitRateFeedback carries that pending state until the sharing callback reports the outcome
 * back to the rate center.
 */
using UnityEngine;
using System;
using System.Linq;
using System.Collections.Generic;

using Evrerel.Service;

namespace Evrerel.Interface {
	public class AlertManager : Singleton<AlertManager> {        
        [SerializeField]
        private PanelManager _panelManager;

        [SerializeField]
        private Alert _okPrefab;

		[SerializeField]
		private Alert _okCancelPrefab;
        
		[SerializeField]
		private Rate _ratePrefab;

        /// <summary>
        /// Created in Start from the prefabs; each stays null if its prefab field is unassigned.
        /// </summary>
        public Alert Ok                 { get; private set; }
		public Alert OkCancel			{ get; private set; }
        public Alert RateView           { get; private set; }

        [SerializeField]
		public Transform _parentTransform;

        /// <summary>
        /// Polled by IsAnyOpened and IsAnyAnimating.
        /// </summary>
        private List<Alert> _panelList = new List<Alert>();

        private ServerNotificationCenter _notificationCenter;
		private RateNotificationCenter _rateCenter;

		protected AlertManager() {}

        void Start() {
            Ok					= LoadAlert(_okPrefab);
			OkCancel			= LoadAlert(_okCancelPrefab);
            RateView			= LoadAlert(_ratePrefab);

			_panelList 			= new List<Alert> { Ok, OkCancel, RateView };
			_panelList.RemoveAll(alert => alert == null);
            
			// Both centers must exist before the first ShowServerAlert below, which reads
			// _rateCenter immediately.
			_notificationCenter	= new ServerNotificationCenter(appIdentifier.ApplicationIdentifier, "http://couchdb.example/evrerel-notifications");
			_rateCenter			= new RateNotificationCenter(appIdentifier.ApplicationIdentifier, "http://couchdb.example/evrerel-rate");
            
			ShowServerAlert("launch");
			_panelManager.OnPanelDidClose += x => ShowServerAlert(x.NotificationTag);

			Sharing.Instance.onSharingFinished += HandleOnSharingFinished;
        }

		/// <summary>
		/// When set and returning true, suppresses both the rating prompt and server notices for
		/// every trigger.
		/// </summary>
		public System.Func<bool> IgnoreAlert;
		public AppIdentifier appIdentifier;

		void HandleOnSharingFinished (Sharing.SharingMode mode, Sharing.SharingResult result)
		{
			// Only an email share started by the low-rating flow counts; the flag is cleared first
			// so later, unrelated emails are ignored.
			if(waitRateFeedback && mode == Sharing.SharingMode.Email)
			{
				waitRateFeedback = false;
				// Only Success is treated as feedback sent; any other result is recorded as
				// NoFeedback.
				var isFeedback = Sharing.SharingResult.Success == result;
				FlurryAgent.Instance.logEvent ("RateView - Finished", new Dictionary<string, string>(){
					{"Value", isFeedback ? "Feedback" : "NoFeedback"}
				});

				if (isFeedback)
					_rateCenter.ChangeState (RateNotificationCenter.UserActionType.Feedback);
				else
					_rateCenter.ChangeState (RateNotificationCenter.UserActionType.NoFeedback);
			}
		}

        /// <param name="id">
        /// launch
        /// purchase
        /// share
        /// </param>
        private void ShowServerAlert(string id) {
			if(null != IgnoreAlert && IgnoreAlert())
				return;

			// The rating prompt takes priority: for a tag such as "purchase", a server notice is
			// tried only if the rate center declined.
			if(_rateCenter.TryShow(id, ShowRate)) {
				FlurryAgent.Instance.logEvent ("RateView - Show", new Dictionary<string, string>(){
					{"Place", id}
				});
			} else if(_notificationCenter.TryShowAlert(id, TryShowServerAlertHandler)) {
				FlurryAgent.Instance.logEvent ("ServerNotificaion - Show", new Dictionary<string, string>(){
					{"Place", id}
				});
			}
		}

	#region Alert menagement
		/// <summary>
		/// Returns null for an unassigned prefab; the copy keeps its local layout under
		/// _parentTransform and stays inactive until opened.
		/// </summary>
		private Alert LoadAlert(Alert prefab) {
			if(prefab == null) return null;
			Alert obj = Instantiate(prefab.gameObject).GetComponent<Alert>();
			obj.transform.SetParent(_parentTransform, false);
			obj.gameObject.SetActive(false);
			
			//set style
			UIUtils.ChangeStyleRecursively(obj.transform, Styles.Instance.ColorByKey, Styles.Instance.FontSizeByKey);
			
			return obj;
		}
	#endregion

		public bool ShowAlertOkCancel(string title, string text, Action<string> onAlert = null) {
			return ShowAlert(title, text, Localization.Localize("OK"), Localization.Localize("Cancel"), onAlert);
		}

		public bool ShowAlertOk(string title, string text, Action<string> onAlert = null) {
			return ShowAlert(title, text, Localization.Localize("OK"), null, onAlert);
		}

		/// <summary>
		/// Callback handed to the notification center; ShouldShowServerAlert can veto a notice per
		/// identifier, and null allows all.
		/// </summary>
		void TryShowServerAlertHandler(string identifier, string title, string text, string okTitle, string cancelTitle, Action<string> who) {
			if(null == ShouldShowServerAlert || ShouldShowServerAlert(identifier))
			{
				ShowAlert(title, text, okTitle, cancelTitle, who);
			}
		}

		public System.Func<string, bool> ShouldShowServerAlert;	

		/// <summary>
		/// True as soon as any managed alert reports IsOpened.
		/// </summary>
		public bool IsAnyOpened {
			get {
				for(int i = 0; i != _panelList.Count(); ++i) {
					if(_panelList[i].IsOpened)
						return true;
				}
			
				return false;
			}
		}

		public bool IsAnyAnimating {
			get {
				for(int i = 0; i != _panelList.Count(); ++i) {
					if(_panelList[i].IsAnimating)
						return true;
				}
				
				return false;
			}
		}

		public bool IsAlertOpened		{ get; private set; }
        
        /// <param name="onAlert">Cancel or Ok</param>
        public bool ShowAlert(string title, string text, string okTitle, string cancelTitle, Action<string> onAlert) {
			// While IsAlertOpened is true nothing is shown and the caller gets false.
			if(IsAlertOpened)
				return false;
            
			// A null cancelTitle selects the single-button alert; any other value, even empty,
			// selects OK/Cancel.
			var alert = cancelTitle == null ? Ok : OkCancel;
			alert.Title 		= title;
			alert.Text 			= text;
			alert.OkTitle 		= okTitle;
			alert.CancelTitle 	= cancelTitle;
            
			// The same instance is reused, so this replaces any earlier callback; the alert is
			// closed before the caller's handler receives the button result.
			alert.OnAlert 		= who => { 
				CloseAlert(alert);				
				onAlert.Raise(who); 
			};
			
			OpenAlert(alert);
            return true;
		}

		void OpenAlert(Alert alert) {
			IsAlertOpened = true;
			alert.Open();
		}
        
		void CloseAlert(Alert alert) {
			IsAlertOpened = false;
			alert.Close();
		}
        #region Rate feature
        /// <summary>
        /// Fills %APP_NAME% with the product name and routes the chosen star count to
        /// RateResultWithValue(int), which filters by default.
        /// </summary>
        public void ShowRate() {
            ShowRate(Localization.Localize("HELP_RATE"),
                     Localization.Localize("RATE_MESSAGE_PATTERN").Replace("%APP_NAME%", Application.productName),
                     Localization.Localize("SUBMIT"),
                     Localization.Localize("NoThanks"),
                     RateResultWithValue);
        }

        public void RateResultWithValue(int rating) {
			RateResultWithValue(rating, true);
		}

		/// <summary>
		/// Set when the feedback email is opened and consumed by HandleOnSharingFinished.
		/// </summary>
		bool waitRateFeedback = false;

        public void RateResultWithValue(int rating, bool filtering)
		{
			Debug.Log ("RateResultWithValue: " + rating);

			// A value from the rate center overrides the caller's filtering flag.
			if(_rateCenter.filteringEnabled != null)
				filtering = _rateCenter.filteringEnabled.Value;

			FlurryAgent.Instance.logEvent ("RateView - Rating", new Dictionary<string, string>(){ { "Rating", rating.ToString()}});
			//statistics
			switch (rating) 
			{
				// E.g. 5 stars logs "Like", opens the store page for the bundle id and records
				// Like.
				case 4: case 5://4 or 5 stars
					FlurryAgent.Instance.logEvent ("RateView - Result", new Dictionary<string, string>(){ { "Value", "Like"}});
					Market.OpenMarket (Versions.BundleId, promoToNewUser: false, promoTitle: null, promoMessage: null);
					_rateCenter.ChangeState (RateNotificationCenter.UserActionType.Like);
					break;
				case 1: case 2: case 3://less than four!
					FlurryAgent.Instance.logEvent ("RateView - Result", new Dictionary<string, string> {{"Value", "Dislike"}});        
					// With filtering, 1 to 3 stars opens a feedback email instead of the store;
					// without it, the store opens and NoFeedback is recorded at once.
					if (filtering) 
					{
						waitRateFeedback = true;

						var mailSubject = Localization.Localize("RATE_MAIL_SUBJECT");
						mailSubject 	= mailSubject.Replace("%%APPNAME%%", Application.productName);
						// Rating 2 puts "2/5" into both subject and body.
						mailSubject 	= mailSubject.Replace ("%%VALUE%%", rating + "/5");

						var body 		= Localization.Localize("RATE_MAIL_BODY");
						body			= body.Replace ("%%VALUE%%", rating + "/5");
						// Device details are appended after three line breaks.
						body 			+= "\n\n\n" + Device.GetDeviceDescription ();
                        
						Sharing.Instance.ShareEmail(body, null, mailSubject, "support@support.example");
					} 
					else 
					{
						Market.OpenMarket (Versions.BundleId, promoToNewUser:false, promoTitle:null, promoMessage:null);
						_rateCenter.ChangeState (RateNotificationCenter.UserActionType.NoFeedback);
					}
					break;
				// Any value outside 1 to 5, such as 0, is logged and recorded as Ignore.
				default: 
					FlurryAgent.Instance.logEvent ("RateView - Result", new Dictionary<string, string> { {"Value", "Ignore"}});        
					_rateCenter.ChangeState (RateNotificationCenter.UserActionType.Ignore);
					break;
			}
		}
        /// <summary>
        /// Overload that reports a UserActionType through OnSubmit; fails when RateView is missing
        /// or is not a Rate.
        /// </summary>
        public bool ShowRate(string title, string text, string submitTitle, string cancelTitle, Action<RateNotificationCenter.UserActionType> onSubmit)
        {
			if (IsAlertOpened) return false;
            
			var alert = RateView as Rate;
			if(alert == null)
			{
				Debug.Log("Can't show rate");
				return false;
			}
			
			alert.Title 		= title;
			alert.Text 			= text;
			alert.CancelTitle 	= cancelTitle;
			alert.OkTitle 		= submitTitle;
			
			alert.OnSubmit = x => { 
				CloseAlert(alert);				
				onSubmit.Raise(x);
			};
			
			OpenAlert(alert);
			return true;
        }
        /// <summary>
        /// Overload that reports the numeric rating through OnSubmitWithValue; otherwise identical
        /// to the one above.
        /// </summary>
        public bool ShowRate(string title, string text, string submitTitle, string cancelTitle, Action<int> onSubmit)
        {
			if (IsAlertOpened) return false;
            
			var alert = RateView as Rate;
			if(alert == null)
			{
				Debug.Log("Can't show rate");
				return false;
			}
			
			alert.Title 		= title;
			alert.Text 			= text;
			alert.CancelTitle 	= cancelTitle;
			alert.OkTitle 		= submitTitle;
			
			alert.OnSubmitWithValue = x => { 
				CloseAlert(alert);				
				onSubmit.Raise(x);
			};
			
			OpenAlert(alert);
			return true;
        }

	#endregion

		public RateNotificationCenter RateCenter {
			get { return _rateCenter; }
		}
    }
}
