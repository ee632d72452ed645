/*
 * Records the outcome of a stage's conditions sorted into five categories (time, position, death,
 * selection and camera), each split into a passed set and a failed set.
 * TutorialStage.TestConditions creates the container and stores the overall PassLevel, and
 * AddConditions files conditions into the sets. Each event method re-tests only its own category
 * and returns true as soon as any condition's result has flipped, meaning a failed condition now
 * passes or a passed one now fails.
 */
using System;
using System.Collections.Generic;

internal class TutorialStageContainer
{

    /// <summary>
    /// Passed and failed sets per category are filled only by AddConditions and read by the
    /// matching event method: a condition in a failed set is checked for a pass, one in a passed
    /// set for a fail.
    /// </summary>
    private List<TutorialStageCondition> m_failedPositionConditions = new List<TutorialStageCondition>();
    private List<TutorialStageCondition> m_passedPositionConditions = new List<TutorialStageCondition>();

    private List<TutorialStageCondition> m_failedTimeConditions = new List<TutorialStageCondition>();
    private List<TutorialStageCondition> m_passedTimeConditions = new List<TutorialStageCondition>();

    private List<TutorialStageCondition> m_failedDeathConditions = new List<TutorialStageCondition>();
    private List<TutorialStageCondition> m_passedDeathConditions = new List<TutorialStageCondition>();

    private List<TutorialStageCondition> m_failedSelectConditions = new List<TutorialStageCondition>();
    private List<TutorialStageCondition> m_passedSelectConditions = new List<TutorialStageCondition>();

    private List<TutorialStageCondition> m_failedCameraConditions = new List<TutorialStageCondition>();
    private List<TutorialStageCondition> m_passedCameraConditions = new List<TutorialStageCondition>();

    /// <summary>
    /// Starts as FailsCondition, which is what a stage with no base condition reports.
    /// </summary>
    private TutorialStageCondition.PassType m_passLevel = TutorialStageCondition.PassType.FailsCondition;

    /// <summary>
    /// Stage this container describes; the temporary containers made by the event methods share it.
    /// </summary>
    private TutorialStage m_signpost;

    internal TutorialStageContainer(TutorialStage signpost)
    {
        this.m_signpost = signpost;
    }

    internal TutorialStageCondition.PassType PassLevel
    {
        get
        {
            return this.m_passLevel;
        }

        set
        {
            this.m_passLevel = value;
        }
    }

    internal TutorialStage BaseSignpost
    {
        get
        {
            return this.m_signpost;
        }
    }

    /// <summary>
    /// Files each condition into the passed or failed set of its category, chosen by the passed
    /// flag. No duplicate check is made, so a condition added twice sits in its set twice and is
    /// tested twice.
    /// </summary>
    internal void AddConditions(List<TutorialStageCondition> conditionslist, bool passed)
    {
        List<TutorialStageCondition> timeConditionsList = null;
        List<TutorialStageCondition> positionConditionList = null;
        List<TutorialStageCondition> deathConditionList = null;
        List<TutorialStageCondition> selectConditionList = null;
        List<TutorialStageCondition> cameraConditionList = null;

        if (passed == true)
        {
            timeConditionsList = this.m_passedTimeConditions;
            positionConditionList = this.m_passedPositionConditions;
            deathConditionList = this.m_passedDeathConditions;
            selectConditionList = this.m_passedSelectConditions;
            cameraConditionList = this.m_passedCameraConditions;
        }
        else
        {
            timeConditionsList = this.m_failedTimeConditions;
            positionConditionList = this.m_failedPositionConditions;
            deathConditionList = this.m_failedDeathConditions;
            selectConditionList = this.m_failedSelectConditions;
            cameraConditionList = this.m_failedCameraConditions;
        }

        for (int i = 0; i < conditionslist.Count; i++)
        {
            TutorialStageCondition condition = conditionslist[i];
            // Types with no case here, And and Or among them, are not filed and so are never
            // re-tested by any event method.
            switch (condition.Type)
            {
                case TutorialStageCondition.ConditionType.TimeSinceEvent:
                    timeConditionsList.Add(condition);
                    break;
                // HasCastSkill shares the time sets, so TimeUpdated re-tests it.
                case TutorialStageCondition.ConditionType.HasCastSkill:
                    timeConditionsList.Add(condition);
                    break;
                case TutorialStageCondition.ConditionType.CharacterIsDead:
                    deathConditionList.Add(condition);
                    break;
                case TutorialStageCondition.ConditionType.TargetSelected:
                    selectConditionList.Add(condition);
                    break;
                // Attacking a target is filed with selection, so CharacterSelectionChanged
                // re-tests it.
                case TutorialStageCondition.ConditionType.PlayerIsAttackingTarget:
                    selectConditionList.Add(condition);
                    break;
                // Both camera drag axes share one pair of sets.
                case TutorialStageCondition.ConditionType.CamDragYOver:
                    cameraConditionList.Add(condition);
                    break;
                case TutorialStageCondition.ConditionType.CamDragXOver:
                    cameraConditionList.Add(condition);
                    break;
                case TutorialStageCondition.ConditionType.InRangeOfPosition:
                    positionConditionList.Add(condition);
                    break;

            }
        }
    }

    /// <summary>
    /// Re-tests the time sets. Results go into a throwaway container rather than this one. Failed
    /// conditions are checked first, and the first flip ends both loops. Example: failed [A],
    /// passed [B]; if A returns PassesCondition the result is true and B is never evaluated; if A
    /// returns CurrentFail and B returns CompleteFail the result is true; if A fails and B passes
    /// the result is false.
    /// </summary>
    internal bool TimeUpdated(CController controller)
    {
        bool retVal = false;
        TutorialStageContainer tempContainer = new TutorialStageContainer(this.m_signpost);
        for (int i = 0; i < this.m_failedTimeConditions.Count && retVal == false; i++)
        {
            TutorialStageCondition condition = this.m_failedTimeConditions[i];
            TutorialStageCondition.PassType pass = condition.PassesConditions(controller, tempContainer, false);
            // CurrentPass, PassesCondition and CompletePass all count as passing; any other result
            // leaves the condition counted as failed.
            if (pass == TutorialStageCondition.PassType.CurrentPass || pass == TutorialStageCondition.PassType.PassesCondition || pass == TutorialStageCondition.PassType.CompletePass)
            {
                retVal = true;
            }
        }
        for (int i = 0; i < this.m_passedTimeConditions.Count && retVal == false; i++)
        {
            TutorialStageCondition condition = this.m_passedTimeConditions[i];
            TutorialStageCondition.PassType pass = condition.PassesConditions(controller, tempContainer, false);
            // CurrentFail, FailsCondition and CompleteFail all count as failing; any other result
            // means the condition still holds.
            if (pass == TutorialStageCondition.PassType.CurrentFail || pass == TutorialStageCondition.PassType.FailsCondition || pass == TutorialStageCondition.PassType.CompleteFail)
            {
                retVal = true;
            }
        }

        // With both sets empty the result is false.
        return retVal;
    }

    /// <summary>
    /// Same check as TimeUpdated over the position sets, which hold InRangeOfPosition conditions.
    /// </summary>
    internal bool PositionUpdated(CController controller)
    {
        bool retVal = false;
        TutorialStageContainer tempContainer = new TutorialStageContainer(this.m_signpost);
        for (int i = 0; i < this.m_failedPositionConditions.Count && retVal == false; i++)
        {
            TutorialStageCondition condition = this.m_failedPositionConditions[i];
            TutorialStageCondition.PassType pass = condition.PassesConditions(controller, tempContainer, false);
            if (pass == TutorialStageCondition.PassType.CurrentPass || pass == TutorialStageCondition.PassType.PassesCondition || pass == TutorialStageCondition.PassType.CompletePass)
            {
                retVal = true;
            }
        }
        for (int i = 0; i < this.m_passedPositionConditions.Count && retVal == false; i++)
        {
            TutorialStageCondition condition = this.m_passedPositionConditions[i];
            TutorialStageCondition.PassType pass = condition.PassesConditions(controller, tempContainer, false);
            if (pass == TutorialStageCondition.PassType.CurrentFail || pass == TutorialStageCondition.PassType.FailsCondition || pass == TutorialStageCondition.PassType.CompleteFail)
            {
                retVal = true;
            }
        }

        return retVal;
    }

    /// <summary>
    /// Same check over the death sets, which hold CharacterIsDead conditions.
    /// </summary>
    internal bool CharacterDied(CController controller)
    {
        bool retVal = false;
        TutorialStageContainer tempContainer = new TutorialStageContainer(this.m_signpost);
        for (int i = 0; i < this.m_failedDeathConditions.Count && retVal == false; i++)
        {
            TutorialStageCondition condition = this.m_failedDeathConditions[i];
            TutorialStageCondition.PassType pass = condition.PassesConditions(controller, tempContainer, false);
            if (pass == TutorialStageCondition.PassType.CurrentPass || pass == TutorialStageCondition.PassType.PassesCondition || pass == TutorialStageCondition.PassType.CompletePass)
            {
                retVal = true;
            }
        }
        for (int i = 0; i < this.m_passedDeathConditions.Count && retVal == false; i++)
        {
            TutorialStageCondition condition = this.m_passedDeathConditions[i];
            TutorialStageCondition.PassType pass = condition.PassesConditions(controller, tempContainer, false);
            if (pass == TutorialStageCondition.PassType.CurrentFail || pass == TutorialStageCondition.PassType.FailsCondition || pass == TutorialStageCondition.PassType.CompleteFail)
            {
                retVal = true;
            }
        }
        return retVal;
    }

    /// <summary>
    /// Same check over the selection sets, which hold TargetSelected and PlayerIsAttackingTarget
    /// conditions.
    /// </summary>
    internal bool CharacterSelectionChanged(CController controller)
    {
        bool retVal = false;
        TutorialStageContainer tempContainer = new TutorialStageContainer(this.m_signpost);
        for (int i = 0; i < this.m_failedSelectConditions.Count && retVal == false; i++)
        {
            TutorialStageCondition condition = this.m_failedSelectConditions[i];
            TutorialStageCondition.PassType pass = condition.PassesConditions(controller, tempContainer, false);
            if (pass == TutorialStageCondition.PassType.CurrentPass || pass == TutorialStageCondition.PassType.PassesCondition || pass == TutorialStageCondition.PassType.CompletePass)
            {
                retVal = true;
            }
        }
        for (int i = 0; i < this.m_passedSelectConditions.Count && retVal == false; i++)
        {
            TutorialStageCondition condition = this.m_passedSelectConditions[i];
            TutorialStageCondition.PassType pass = condition.PassesConditions(controller, tempContainer, false);
            if (pass == TutorialStageCondition.PassType.CurrentFail || pass == TutorialStageCondition.PassType.FailsCondition || pass == TutorialStageCondition.PassType.CompleteFail)
            {
                retVal = true;
            }
        }

        return retVal;
    }

    /// <summary>
    /// Same check over the camera sets, which hold CamDragXOver and CamDragYOver conditions.
    /// </summary>
    internal bool CharacterCameraChanged(CController controller)
    {
        bool retVal = false;
        TutorialStageContainer tempContainer = new TutorialStageContainer(this.m_signpost);
        for (int i = 0; i < this.m_failedCameraConditions.Count && retVal == false; i++)
        {
            TutorialStageCondition condition = this.m_failedCameraConditions[i];
            TutorialStageCondition.PassType pass = condition.PassesConditions(controller, tempContainer, false);
            if (pass == TutorialStageCondition.PassType.CurrentPass || pass == TutorialStageCondition.PassType.PassesCondition || pass == TutorialStageCondition.PassType.CompletePass)
            {
                retVal = true;
            }
        }
        for (int i = 0; i < this.m_passedCameraConditions.Count && retVal == false; i++)
        {
            TutorialStageCondition condition = this.m_passedCameraConditions[i];
            TutorialStageCondition.PassType pass = condition.PassesConditions(controller, tempContainer, false);
            if (pass == TutorialStageCondition.PassType.CurrentFail || pass == TutorialStageCondition.PassType.FailsCondition || pass == TutorialStageCondition.PassType.CompleteFail)
            {
                retVal = true;
            }
        }

        return retVal;
    }
}
