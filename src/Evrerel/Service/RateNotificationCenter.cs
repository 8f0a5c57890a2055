/*
 * Decides whether a rate prompt may be shown, based on persisted usage counters and on rules that
 * are cached locally and refreshed from a server. The constructor restores the saved state and
 * rule type, counts this launch, loads the cached rules file, starts a download of newer rules and
 * saves the state. Callers ask AvailableToShow or TryShow with a location identifier, report
 * opened content through ShowContent, and report the user's answer through ChangeState.
 * ChangeState selects which rule applies next and restarts the counters since the last show. The
 * state and the active rule type are stored as JSON under Utils.persistentDataPath.
 */
using MiniJSON;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Evrerel.Network;

namespace Evrerel.Service
{
    public class RateNotificationCenter
    {
        #region model
        public enum UserActionType
        {
            /// <summary>
            /// These values mirror RuleType, so ChangeState can cast a user action straight to the
            /// rule that should apply next.
            /// </summary>
            Ignore = RuleType.Ignore,
            Like = RuleType.Like,
            Feedback = RuleType.Feedback,
            NoFeedback = RuleType.NoFeedback,
        }

        enum RuleType
        {
            None,
            Update,
            Ignore,
            Like,
            Feedback,
            NoFeedback,
        }

        enum ConditionType
        {
            TimeAfterUpdate,
            TimeAfterLastShow,
            LaunchAfterUpdateCount,
            LaunchAfterLastShow,
            OpenContentCount,
            IsNewVersion,
        }

        /// <summary>
        /// Maps each condition kind to a number. In the state, the time kinds hold a day number,
        /// counted in whole days since 0001-01-01. In a rule, they hold a threshold in days.
        /// </summary>
        class Condition : Dictionary<ConditionType, long> { }

        class Rule
        {
            /// <summary>
            /// A rule passes when any one of these conditions passes, and a condition passes only
            /// when every key it contains passes.
            /// </summary>
            public Condition[] conditions;
            public string[] whereToShow;
        };
        #endregion

        #region rateNotificationCenter
        public string ActiveRuleString { get { return activeRuleType.ToString(); } }

        public bool? filteringEnabled { get; private set; }

        public RateNotificationCenter(string applicationIdentifier, string serverURL)
        {
            // Load runs first so the download callback and the save below work on the restored
            // state and rules.
            Load();

            RequestNewRules(applicationIdentifier, serverURL);

            Debug.Log(string.Format("RateNotificationCenter.activeRule: {0} state: {1}", activeRuleType,
                currentState.Aggregate(string.Empty, (result, next) => string.Format("{0}\n{1} : {2}", result, next.Key, next.Value))));

            Save();
        }

        static Condition CreateNowCondition()
        {
            Condition nowCondition = new Condition();

            // The ticks of UtcNow turned into a TimeSpan give whole days since 0001-01-01, which
            // is the unit every time condition uses.
            var dayCount = new TimeSpan(DateTime.UtcNow.Ticks).Days;
            foreach (ConditionType type in Enum.GetValues(typeof(ConditionType)))
            {
                nowCondition[type] = 0;
            }
            nowCondition[ConditionType.TimeAfterUpdate] = dayCount;
            nowCondition[ConditionType.TimeAfterLastShow] = dayCount;
            // A state with nothing saved counts as a fresh version: the update and last-show times
            // are today, and all launch and open counters start at 0.
            nowCondition[ConditionType.IsNewVersion] = 1;

            return nowCondition;
        }

        public void ShowContent()
        {
            ++currentState[ConditionType.OpenContentCount];
            Save();
        }

        public bool AvailableToShow()
        {
            // The result is computed once and cached, so later changes to counters or rules do not
            // affect it until ChangeState sets it again.
            if (!_availableToShow.HasValue)
            {
                _availableToShow = false;
                Rule rule;
                if (rules.TryGetValue(activeRuleType, out rule))
                {
                    _availableToShow = CheckRule(currentState, rule);
                }
            }

            return _availableToShow.Value;
        }

        public bool AvailableToShow(string identifier)
        {
            if (!AvailableToShow())
            {
                return false;
            }

            // The indexer cannot miss here: a true result needs this key to be found, and
            // LoadRules only adds or replaces keys.
            var rule = rules[activeRuleType];

            return rule.whereToShow.Any(x => x == identifier);
        }

        public bool TryShow(string identifier, Action action)
        {
            if (action != null && AvailableToShow(identifier))
            {
                action();
                return true;
            }

            return false;
        }

        public void ChangeState(UserActionType type)
        {
            // Only Ignore, Like, Feedback and NoFeedback can come in this way, so Update never
            // follows from a user action.
            var activeType = (RuleType)type;

            Debug.Log(string.Format("RateNotificationCenter.ChangeState: from: {0} to: {1}", activeRuleType, activeType));

            activeRuleType = activeType;

            // Starts the since-last-show counters over from today. Clearing IsNewVersion means
            // conditions that require IsNewVersion 1 fail until the next version launch.
            currentState[ConditionType.OpenContentCount] = 0;
            currentState[ConditionType.LaunchAfterLastShow] = 0;
            currentState[ConditionType.TimeAfterLastShow] = new TimeSpan(DateTime.UtcNow.Ticks).Days;
            currentState[ConditionType.IsNewVersion] = 0;

            Save();

            // Setting the cache to false, not null, makes every later AvailableToShow call on this
            // instance return false.
            _availableToShow = false;
        }
        #endregion

        #region private filds
        Condition currentState = CreateNowCondition();
        Dictionary<RuleType, Rule> rules = new Dictionary<RuleType, Rule>();
        /// <summary>
        /// Update is the starting rule when no saved state gives a rule type.
        /// </summary>
        RuleType activeRuleType = RuleType.Update;

        bool? _availableToShow;

        readonly string rulesFileName = "RateRules.json";
        readonly string currentStateFileName = "RateState.json";
        #endregion

        #region private methods
        bool CheckRule(Condition state, Rule rule)
        {
            return rule.conditions.Any(x => CheckCondition(state, x));
        }

        bool CheckCondition(Condition state, Condition condition)
        {
            var result = true;
            var dayCount = new TimeSpan(DateTime.UtcNow.Ticks).Days;
            long result_value;
            if (condition.TryGetValue(ConditionType.TimeAfterUpdate, out result_value))
            {
                // Day numbers are compared with a threshold: with the update stored on day 738000
                // and a threshold of 3, this passes from day 738004 on.
                result &= state[ConditionType.TimeAfterUpdate] + result_value < dayCount;
            }
            if (condition.TryGetValue(ConditionType.TimeAfterLastShow, out result_value))
            {
                result &= state[ConditionType.TimeAfterLastShow] + result_value < dayCount;
            }
            if (condition.TryGetValue(ConditionType.LaunchAfterUpdateCount, out result_value))
            {
                // Count comparisons are strict: a threshold of 2 needs at least 3.
                result &= state[ConditionType.LaunchAfterUpdateCount] > result_value;
            }
            if (condition.TryGetValue(ConditionType.LaunchAfterLastShow, out result_value))
            {
                result &= state[ConditionType.LaunchAfterLastShow] > result_value;
            }
            if (condition.TryGetValue(ConditionType.OpenContentCount, out result_value))
            {
                result &= state[ConditionType.OpenContentCount] > result_value;
            }
            if (condition.TryGetValue(ConditionType.IsNewVersion, out result_value))
            {
                // The state keys are always present here, because currentState comes from
                // CreateNowCondition or from ParseCondition with defaults.
                result &= state[ConditionType.IsNewVersion] == result_value;
            }

            return result;
        }

        private void Load()
        {
            // The saved state must be loaded before UpdateState, so this launch is added to the
            // stored counters and not to fresh ones.
            LoadState();

            UpdateState();

            LoadRules();
        }

        void LoadState()
        {
            var fullPath = Path.Combine(Utils.persistentDataPath, currentStateFileName);

            if (!File.Exists(fullPath))
            {
                PrintError("LoadState", "File not exist");
                return;
            }

            var fileText = Utils.ReadAllText(fullPath);

            if (string.IsNullOrEmpty(fileText))
            {
                PrintError("LoadState", "Can't load file");
                return;
            }

            var json = Json.Deserialize(fileText) as Dictionary<string, object>;
            if (json == null)
            {
                PrintError("LoadState", "Can't parce file");
                return;
            }

            try
            {
                // A missing "ruleType" key throws and is caught below. A name that matches no
                // RuleType yields the default None, which keeps the default rule and state.
                var typeName = json["ruleType"] as string;
                var type = Enum.GetValues(typeof(RuleType))
                    .Cast<RuleType>()
                    .Where(x => Enum.GetName(typeof(RuleType), x) == typeName)
                    .FirstOrDefault();

                if (type == RuleType.None)
                {
                    return;
                }

                activeRuleType = type;

                var state = json["state"] as Dictionary<string, object>;
                // With false, keys missing from the file keep the values from CreateNowCondition.
                currentState = ParseCondition(state, false);
            }
            catch (Exception e)
            {
                PrintError("LoadState", e.Message);
            }
        }

        void UpdateState()
        {
            ++currentState[ConditionType.LaunchAfterUpdateCount];
            ++currentState[ConditionType.LaunchAfterLastShow];

            // On the first launch of a new version, the update-based counters restart: this launch
            // counts as 1, and today becomes the update day. LaunchAfterLastShow keeps counting.
            if (Versions.IsNewVersionLaunch)
            {
                currentState[ConditionType.LaunchAfterUpdateCount] = 1;
                currentState[ConditionType.TimeAfterUpdate] = new TimeSpan(DateTime.UtcNow.Ticks).Days;
                currentState[ConditionType.IsNewVersion] = 1;
            }
        }

        void LoadRules()
        {
            var fullPath = Path.Combine(Utils.persistentDataPath, rulesFileName);

            if (!File.Exists(fullPath))
            {
                PrintError("LoadRules", "File not exist");
                return;
            }

            var fileText = Utils.ReadAllText(fullPath);

            if (string.IsNullOrEmpty(fileText))
            {
                PrintError("LoadRules", "Can't load file");
                return;
            }

            var json = Json.Deserialize(fileText) as Dictionary<string, object>;
            if (json == null)
            {
                PrintError("LoadRules", "Can't parce file");
                return;
            }

            try
            {
                // Every top-level key that names a RuleType becomes a rule, replacing any earlier
                // one. A non-object value such as "filtering" makes ParseRule return null and is
                // skipped.
                foreach (var item in json)
                {
                    var typeName = item.Key;
                    var rule = ParseRule(item.Value as Dictionary<string, object>);

                    if (rule != null)
                    {
                        var type = Enum.GetValues(typeof(RuleType))
                            .Cast<RuleType>()
                            .Where(x => Enum.GetName(typeof(RuleType), x) == typeName)
                            .FirstOrDefault();

                        if (type != RuleType.None)
                        {
                            rules[type] = rule;
                        }
                    }
                }

                object o = null;
                // Stays null when the rules file has no "filtering" key.
                filteringEnabled = null;
                if (json.TryGetValue("filtering", out o))
                {
                    filteringEnabled = Convert.ToBoolean(o);
                }
            }
            catch (Exception e)
            {
                // An exception stops the loop, but rules parsed before it stay in the dictionary.
                PrintError("LoadRules", e.Message);
            }
        }

        void Save()
        {
            SaveState();
        }

        void SaveState()
        {
            var rState = new Dictionary<string, long>();
            foreach (var item in currentState)
            {
                // Keys are written as enum names, which is the form ParseCondition looks up when
                // the state is read back.
                rState[Enum.GetName(typeof(ConditionType), item.Key)] = item.Value;
            }

            var json = new Dictionary<string, object>
            {
                { "ruleType", Enum.GetName(typeof(RuleType), activeRuleType) },
                { "state", rState },
            };

            var fileText = Json.Serialize(json);
            if (fileText == null)
            {
                PrintError("SateState", "Can't save state");
                return;
            }

            var fullPath = Path.Combine(Utils.persistentDataPath, currentStateFileName);
            Utils.WriteAllText(fullPath, fileText);
        }

        void RequestNewRules(string applicationIdentifier, string serverURL)
        {
            string fileName = "rate-rules-" + applicationIdentifier;
            // The download overwrites the same rules file that LoadRules reads, so a completed
            // download is picked up at once and also serves as the cache for the next start.
            var uri = new Uri(serverURL + "/" + fileName);
            var fullPath = Path.Combine(Utils.persistentDataPath, rulesFileName);

            DownloadFile.LoadWithEtag(uri, fullPath, status =>
            {
                if (status == DownloadFile.DownloadStatus.Complete)
                {
                    LoadRules();
                }
                else if (status == DownloadFile.DownloadStatus.NotModified)
                {
                    // The cached file is unchanged and its rules are already loaded.
                    return;
                }
                else
                {
                    PrintError("RequestNewRules", "can't load new rules");
                }

            }, false);
        }

        void PrintError(string name, string message)
        {
            Debug.LogError(string.Format("RateNotificationCenter.{0}: {1}", name, message));
        }

        Condition ParseCondition(Dictionary<string, object> json, bool ignoreFileds = true)
        {
            // For rules (true), the condition holds only the keys present in the JSON. For the
            // saved state (false), it starts from CreateNowCondition, so every key has a value.
            var condition = ignoreFileds ? new Condition() : CreateNowCondition();

            if (json == null)
            {
                return condition;
            }

            foreach (ConditionType type in Enum.GetValues(typeof(ConditionType)))
            {
                object value;
                if (json.TryGetValue(Enum.GetName(typeof(ConditionType), type), out value))
                {
                    // Only values boxed as long are taken. Any other value type leaves that key
                    // unset or at its default.
                    var vInt = value as long?;
                    if (vInt != null)
                    {
                        condition[type] = vInt.Value;
                    }
                }
            }

            return condition;
        }

        Rule ParseRule(Dictionary<string, object> json)
        {
            if (json == null)
            {
                return null;
            }

            // The indexer throws when the key is missing. The exception reaches the catch in
            // LoadRules, which ends rule loading.
            var whereToShow = json["whereToShow"] as List<object>;
            if (whereToShow == null)
            {
                PrintError("ParseRule", "Can't find whereToShow tag");
                return null;
            }

            var conditions = json["conditions"] as List<object>;
            if (conditions == null)
            {
                PrintError("ParseRule", "Can't find conditions");
                return null;
            }

            var rConditions = new List<Condition>();
            foreach (var item in conditions)
            {
                var dItem = item as Dictionary<string, object>;
                var cItem = ParseCondition(dItem);
                // Conditions with no recognised keys are dropped, because an empty condition would
                // always pass CheckCondition.
                if (cItem.Count > 0)
                {
                    rConditions.Add(cItem);
                }
            }

            var rule = new Rule();
            // Cast throws if any entry is not a string.
            rule.whereToShow = whereToShow.Cast<string>().ToArray();
            rule.conditions = rConditions.ToArray();

            return rule;
        }
        #endregion
    }
}
