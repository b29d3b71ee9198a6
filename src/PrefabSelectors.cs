/*
 * Chooses a prefab name for each kind of game object, using selector rules read from a
 * "PrefabSelectors" XML file. ReadDescriptionXml builds one list of selectors per target name. The
 * factory turns each selector's conjunction into an Or or And selector, and each condition row is
 * added to that selector. Each GetXxxPrefab method passes its target and a context object (an
 * item, quest, portal, the current level, or null) to GetPrefabByTarget. GetPrefabByTarget returns
 * the first matching selector's prefab. If nothing matches, it falls back to the first selector
 * under the "any" target.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Xml;
using A2m.Server;

/*
 * NOTE: This file should not be modified after generation.  If changes are required, please update the schema and regenerate.
 */


															public static class PrefabSelectorsSelectorFactory
			{
				/// <summary>
				/// Conjunctions are compared with ==, so matching is exact and case-sensitive: "or"
				/// or " OR" falls through to the exception.
				/// </summary>
				private const string CONJUNCTION_AND = "AND";
				private const string CONJUNCTION_OR = "OR";

				public static IPrefabSelectorsSelector GetSelector(string conjunction, string prefabName)
				{
						if (conjunction == CONJUNCTION_OR)
						{
								return new PrefabSelectorsSelectorOr(prefabName);
						}
						else if (conjunction == CONJUNCTION_AND)
						{
								return new PrefabSelectorsSelectorAnd(prefabName);
						}
						else
						{
								// Any other conjunction, including null, throws here.
								// ReadDescriptionXml does not catch this, so the rest of the file
								// stops loading; targets already read stay in the map.
								throw new ArgumentException(string.Format("Invalid PrefabSelector conjunction '{0}' for prefab '{1}'",
																																conjunction, prefabName));
						}
				}
			}

			public class PrefabSelectorsSelectorOr : PrefabSelectorsSelectorAbstract
			{
				public PrefabSelectorsSelectorOr(string prefabName) : base(prefabName) {	}

				/// <summary>
				/// A selector with no conditions matches every object, including null, so it acts
				/// as a catch-all. Otherwise the conditions are kept as lists in
				/// _conditions.Values, and the selector matches as soon as any one list passes
				/// EvaluateConditionTypeSet.
				/// </summary>
				public override bool Matches(object obj)
			{
								if (_conditions.Count == 0)
								{
										return true;
								}

								foreach (List<IPrefabSelectorsCondition> conditionTypeSet in _conditions.Values)
								{
										if (EvaluateConditionTypeSet(obj, conditionTypeSet))
										{
												return true;
										}
								}

								return false;
			}
	}

			public class PrefabSelectorsXML : BundledXML
			{
				#region CONSTANTS

											public const string TARGET_DEFAULT = "any";
									public const string TARGET_AVATAR = "avatar";
									public const string TARGET_EMOTE = "emote";
									public const string TARGET_HUD = "hud";
									public const string TARGET_ITEM = "item";
									public const string TARGET_MAP = "map";
									public const string TARGET_MINIGAME_LIMITER = "minigame limiter";
									public const string TARGET_QUEST = "quest";
									public const string TARGET_REVIVE = "revive";
									public const string TARGET_TRAIL = "trail";
												#endregion
				/// <summary>
				/// Target name of the most recent GetPrefabByTarget call; it is set even when that
				/// target has no selectors.
				/// </summary>
				private string _lastTarget;
				/// <summary>
				/// Maps each target name to its selectors in XML order; GetPrefabByTarget returns
				/// the first one that matches.
				/// </summary>
				private Dictionary<string, List<IPrefabSelectorsSelector>> _targetSelectorMap =
						new Dictionary<string, List<IPrefabSelectorsSelector>>();

						protected override void Awake()
				{
								_rootXmlName = "PrefabSelectors";
								_hasLocalizationDict = false;
								GameFlow.PrefabSelectorsXML = this;
								base.Awake();
						}

						private void OnEnable()
				{
						GameFlow.PrefabSelectorsXML = this;
				}
				private void OnApplicationQuit()
				{
						GameFlow.PrefabXML = null;
				}

												public string GetLastTarget()
				{
						return _lastTarget;
				}

				public override void ReadDescriptionXml(string filestr)
				{
						XmlDocument doc = new XmlDocument();
						// A null XmlResolver stops the parser from fetching external DTDs or
						// entities referenced by the file.
						doc.XmlResolver = null;
						XmlElement subChild = null;

						doc.LoadXml(filestr);
						// GetElementsByTagName searches all descendants, so target elements are
						// found at any depth. A repeated target name replaces the earlier list
						// instead of adding to it.
						foreach (XmlNode targetNode in doc.GetElementsByTagName("target"))
					{
								// If the target, conjunction, prefab, type or value attribute is
								// missing, the indexer returns null and the .Value access throws.
								string target = targetNode.Attributes["target"].Value;
								_targetSelectorMap[target] = new List<IPrefabSelectorsSelector>();
								subChild = targetNode as XmlElement;
								foreach (XmlNode selectorNode in subChild.GetElementsByTagName("selector"))
								{
										string conjunction = selectorNode.Attributes["conjunction"].Value;
										string prefabName = selectorNode.Attributes["prefab"].Value;
										IPrefabSelectorsSelector selector = PrefabSelectorsSelectorFactory.GetSelector(conjunction, prefabName);
										subChild = selectorNode as XmlElement;
										foreach (XmlNode conditionNode in subChild.GetElementsByTagName("condition"))
										{
												string type = conditionNode.Attributes["type"].Value;
												string value = conditionNode.Attributes["value"].Value;
												// Condition elements at any depth under the selector
												// are added in document order.
												selector.AddCondition(PrefabSelectorsConditionFactor.GetCondition(target, type, value));
										}
										_targetSelectorMap[target].Add(selector);
								}
						}
					}


														/********** Additional Functions ********/
							public string GetDefaultPrefab()
							{
									// The default prefab is the first selector under the "any"
									// target, and its conditions are never checked. The method
									// returns null with a warning when that target is missing or
									// has no selectors.
									if (_targetSelectorMap.ContainsKey(TARGET_DEFAULT) && _targetSelectorMap[TARGET_DEFAULT].Count > 0)
									{
											IPrefabSelectorsSelector defSelector = _targetSelectorMap[TARGET_DEFAULT][0];
											if (Debug.isDebugBuild)
											{
													Debug.Log("Default selector found: " + defSelector.GetPrefabName());
											}
											return defSelector.GetPrefabName();
									}

									Debug.LogWarning("Default selector missing");
									return null;
							}

											public string GetAvatarPrefab()
							{
								return GetPrefabByTarget(TARGET_AVATAR, null);
							}
			public string GetEmotePrefab()
							{
								return GetPrefabByTarget(TARGET_EMOTE, null);
							}
			public string GetHudPrefab()
							{
								return GetPrefabByTarget(TARGET_HUD, GetCurrentLevel());
							}
			public string GetItemPrefab(ItemDescription itemDescription, bool isFromInventory)
							{
								// This item exists only for matching. Its first constructor
								// argument is 1 when it is shown from the inventory and 0
								// otherwise; the other two are fixed at 1.
								Item item = new Item(isFromInventory ? 1 : 0, 1, 1, itemDescription);
								return GetPrefabByTarget(TARGET_ITEM, item);
							}
			public string GetMapPrefab()
							{
								return GetPrefabByTarget(TARGET_MAP, null);
							}
			public string GetMinigameLimiterPrefab()
							{
								return GetPrefabByTarget(TARGET_MINIGAME_LIMITER, GetCurrentLevel());
							}
			public string GetQuestPrefab(QuestDescription questDescription)
							{
								return GetPrefabByTarget(TARGET_QUEST, questDescription);
							}
			public string GetRevivePrefab()
							{
								return GetPrefabByTarget(TARGET_REVIVE, null);
							}
			public string GetTrailPrefab(A2m.Server.PortalInfos portal)
							{
								return GetPrefabByTarget(TARGET_TRAIL, portal);
							}
												#region CLIENT-SIDE HELPER METHODS
							/// <summary>
							/// An unknown target logs the known targets and falls back to
							/// GetDefaultPrefab. Otherwise selectors are tried in XML order and the
							/// first whose Matches returns true wins; if none match, the default is
							/// used again. Example: hud selectors [A with a failing condition, B
							/// with no conditions] give B's prefab.
							/// </summary>
							private string GetPrefabByTarget(string target, object obj)
							{
									_lastTarget = target;

									if (!_targetSelectorMap.ContainsKey(target))
									{
											string validTargets = string.Join(", ", new List<string>(_targetSelectorMap.Keys).ToArray());
											Debug.Log(string.Format("Trying to get prefab for target {0}, but no selectors exist.  Valid targets: {1}", target, validTargets));
											return GetDefaultPrefab();
									}

									List<IPrefabSelectorsSelector> selectorList = _targetSelectorMap[target];
									foreach (IPrefabSelectorsSelector selector in selectorList)
									{
											if (selector.Matches(obj))
											{
													Debug.Log(string.Format("Found selector with prefab name {0} for target {1}.", selector.GetPrefabName(), target));
													return selector.GetPrefabName();
											}
									}

									Debug.Log(string.Format("No prefab found for target {0} object {1}, using default.", target, obj));
									return GetDefaultPrefab();
							}

						/// <summary>
						/// HUD and minigame-limiter selectors are matched against this level info
						/// rather than an object passed in by the caller.
						/// </summary>
						private WorldGraphDefines.LevelInfo GetCurrentLevel()
						{
								return GameFlow.InfoLevel;
						}
						#endregion
			}
