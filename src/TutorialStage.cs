/*
 * Loads one tutorial stage's conditions and actions from the tutorial_conditions and
 * tutorial_actions tables of text.db under the streaming path, keyed by tutorial and stage ID, and
 * then evaluates and runs them. ReadAllConditionsFromDatabase builds a condition per row, links
 * And/Or conditions to the conditions their parameters name, and picks the base condition.
 * TestConditions evaluates that base condition into a fresh TutorialStageContainer.
 * ReadAllActionsFromDatabase fills the action list that TakeAction and UndoActions walk. Both
 * readers must run before testing or acting, or the base condition stays null and the action list
 * stays empty.
 */
using System;
using System.Collections.Generic;

internal class TutorialStage
{

    /// <summary>
    /// ID of the condition row to adopt as m_baseCondition when conditions are read; only a row
    /// whose tutorial_condition_id equals it is picked.
    /// </summary>
    private int m_baseConditionID = -1;

    /// <summary>
    /// Root of the condition tree tested by TestConditions; null until
    /// ReadAllConditionsFromDatabase finds a row with the matching ID, and left as it was if no row
    /// matches.
    /// </summary>
    internal TutorialStageCondition m_baseCondition;

    internal List<TutorialAction> m_actions = new List<TutorialAction>();

    private bool m_canStart;
    private bool m_canSkipTo;

    private bool m_complete;

    private int m_quantity = -1;

    private int m_stageID = -1;
    /// <summary>
    /// Holds the signpostID constructor argument, is exposed as SignpostID, and is used as
    /// tutorial_id in both queries.
    /// </summary>
    private int m_tutorialtID = -1;

    internal TutorialStage(int signpostID, int baseConditionID, int stageID, bool canStart, bool canSkip)
    {
        this.m_baseConditionID = baseConditionID;
        this.m_tutorialtID = signpostID;
        this.m_stageID = stageID;
        this.m_canSkipTo = canSkip;
        this.m_canStart = canStart;
    }

    internal int StageID
    {
        get
        {
            return this.m_stageID;
        }
    }

    internal int SignpostID
    {
        get
        {
            return this.m_tutorialtID;
        }
    }

    internal List<TutorialAction> Actions
    {
        get
        {
            return this.m_actions;
        }
    }

    internal int Quantity
    {
        get
        {
            return this.m_quantity;
        }
    }

    internal bool CanStart
    {
        get
        {
            return this.m_canStart;
        }

        set
        {
            this.m_canStart = value;
        }
    }

    internal bool CanSkipTo
    {
        get
        {
            return this.m_canSkipTo;
        }

        set
        {
            this.m_canSkipTo = value;
        }
    }

    internal bool Complete
    {
        get
        {
            return this.m_complete;
        }

        set
        {
            this.m_complete = value;
        }
    }

    /// <summary>
    /// Reads every condition row for this tutorial and stage in two passes: the first builds one
    /// condition per row, the second resolves And/Or children by ID. The second pass has to wait
    /// for the first because a logic condition may name a row that comes later in the result set.
    /// </summary>
    internal void ReadAllConditionsFromDatabase()
    {
        List<TutorialStageCondition> conditionsList = new List<TutorialStageCondition>();
        List<TutorialLogicCondition> logicConditionsList = new List<TutorialLogicCondition>();
        SQLiteDB db = new SQLiteDB();
        string signpostConditionDatabase = CUtilities.getStreamingPath() + "text.db";
        db.Open(signpostConditionDatabase);
        SQLiteQuery query = new SQLiteQuery(db, "select * from tutorial_conditions where tutorial_id = " + this.m_tutorialtID + " and tutorial_stage_id =" + this.m_stageID);
        while (query.Step())
        {
            int conditionID = query.GetInteger("tutorial_condition_id");
            // Only a stored 1 counts as inverted; any other value leaves the condition normal.
            bool inverted = query.GetInteger("inverted") == 1;
            string parameters = query.GetString("params");
            string conditionString = query.GetString("condition_string");
            DateTime parseDate = DateTime.Now;
            TutorialStageCondition.ConditionType conditionType = (TutorialStageCondition.ConditionType)query.GetInteger("condition_type_id");
            List<float> parameterList = new List<float>();
            // Parameters are semicolon separated floats in invariant culture, so '.' is the
            // decimal mark in every locale; empty pieces are dropped and unparsable pieces
            // skipped, so "1;2.5;;x" gives [1, 2.5].
            foreach (string param in parameters.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                float tempFloat = 0;
                if (float.TryParse(param, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out tempFloat))
                {
                    parameterList.Add(tempFloat);
                }
            }

            TutorialStageCondition c = null;
            // And/Or rows become logic conditions and are also kept aside so their children can be
            // linked once the whole result set has been read.
            if (conditionType == TutorialStageCondition.ConditionType.And || conditionType == TutorialStageCondition.ConditionType.Or)
            {
                TutorialLogicCondition logicCondition = new TutorialLogicCondition(conditionID, conditionType, inverted, parameterList);
                logicConditionsList.Add(logicCondition);
                c = logicCondition;
            }
            else
            {
                c = new TutorialStageCondition(conditionID, conditionType, inverted, parameterList);
                // TimeSinceEvent conditions get the moment of loading as their ParamDate.
                if (conditionType == TutorialStageCondition.ConditionType.TimeSinceEvent)
                    c.ParamDate = parseDate;
            }
            c.ConditionString = conditionString;
            conditionsList.Add(c);
            // If several rows share the base ID, the last one read wins.
            if (conditionID == this.m_baseConditionID)
                this.m_baseCondition = c;
        }
        query.Release();

        // Each logic parameter is a condition ID matched against every loaded condition, logic
        // ones included, so And/Or conditions can nest. The first match is used, and an ID with no
        // matching row is skipped without error.
        for (int i = 0; i < logicConditionsList.Count; i++)
        {
            TutorialLogicCondition tlc = logicConditionsList[i];
            for (int k = 0; k < tlc.Parameters.Count; k++)
            {
                float conditionID = tlc.Parameters[k];
                TutorialStageCondition tempCondition = null;
                for (int j = 0; j < conditionsList.Count && tempCondition == null; j++)
                {
                    TutorialStageCondition tempLogicCondition = conditionsList[j];
                    if (tempLogicCondition.ConditionID == conditionID)
                        tempCondition = tempLogicCondition;
                }
                if (tempCondition != null)
                    tlc.InternalConditions.Add(tempCondition);
            }
        }
        db.Close();
    }

    /// <summary>
    /// Replaces the action list rather than appending to it, so calling this again does not
    /// duplicate actions. Parameters go through float.Parse with invariant culture, so a
    /// non-numeric piece throws here instead of being skipped as in condition parsing.
    /// </summary>
    internal void ReadAllActionsFromDatabase()
    {
        this.m_actions = new List<TutorialAction>();
        SQLiteDB db = new SQLiteDB();
        string questActionDatabase = CUtilities.getStreamingPath() + "text.db";
        db.Open(questActionDatabase);
        SQLiteQuery query = new SQLiteQuery(db, "select * from tutorial_actions where tutorial_id = " + this.m_tutorialtID + " and tutorial_stage_id =" + this.m_stageID);
        while (query.Step())
        {
            int actionID = query.GetInteger("tutorial_action_id");
            string parameters = query.GetString("params");
            TutorialAction.ActionType actionType = (TutorialAction.ActionType)query.GetInteger("action_type_id");
            string message = query.GetString("message");
            List<float> parameterList = new List<float>();
            foreach (string param in parameters.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                float tempFloat = float.Parse(param, System.Globalization.CultureInfo.InvariantCulture);
                parameterList.Add(tempFloat);
            }

            TutorialAction a = new TutorialAction(this.m_tutorialtID, this.m_stageID, actionID, actionType, parameterList, message);
            this.m_actions.Add(a);
        }
        query.Release();
        db.Close();
    }

    /// <summary>
    /// Evaluates the base condition against a new container and stores the result as its PassLevel;
    /// with no base condition the container keeps its default FailsCondition.
    /// </summary>
    internal TutorialStageContainer TestConditions(CController controller)
    {
        TutorialStageContainer stageConditionContainer = new TutorialStageContainer(this);
        if (this.m_baseCondition != null)
        {
            TutorialStageCondition.PassType pass = this.m_baseCondition.PassesConditions(controller, stageConditionContainer, true);
            stageConditionContainer.PassLevel = pass;
        }
        return stageConditionContainer;
    }

    /// <summary>
    /// Undoes each action in list order, which is the order the rows were read.
    /// </summary>
    internal void UndoActions(CController controller)
    {
        for (int i = 0; i < this.m_actions.Count; i++)
        {
            TutorialAction a = this.m_actions[i];
            a.UndoAction(controller);
        }
    }

    /// <summary>
    /// Runs each action in list order.
    /// </summary>
    internal void TakeAction(CController controller, Tutorial signpostManager)
    {
        for (int i = 0; i < this.m_actions.Count; i++)
        {
            TutorialAction a = this.m_actions[i];
            a.TakeAction(controller);
        }
    }
}
