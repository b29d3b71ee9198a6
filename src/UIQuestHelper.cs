/*
 * Decides whether a quest or an objective is premium. A quest is premium when any objective's
 * level, as found in the world graph, has a use sub-condition marked premium.
 */
using System.Collections.Generic;
using UnityEngine;

public static class UIQuestHelper
{
    public static bool IsQuestPremium(QuestDescription quest)
    {
        if (quest != null)
        {
            foreach (KeyValuePair<int, ObjectiveDescription> kvPair in quest.Objectives)
            {
                if (IsObjectivePremium(kvPair.Value))
                    return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Returns false when the level is invalid, no sub-condition data is loaded, or the level has
    /// no matching sub-condition.
    /// </summary>
    public static bool IsObjectivePremium(ObjectiveDescription Objective)
    {
        WorldGraphDefines.LevelInfo levelInfo = GameFlow.WorldGraph.GetInfoLevel(Objective.LevelId);
        UseSubConditionInfoXML.UseSubConditionInfo levelSubCondition = GameFlow.UseSubConditionInfoXML != null ? GameFlow.UseSubConditionInfoXML.GetUseSubConditionInfo(levelInfo.UseconditionID) : null;
        return levelInfo.IsValid() && levelSubCondition != null && levelSubCondition.IsPremiumCondition();
    }
}
