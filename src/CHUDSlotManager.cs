/*
 * Keeps an ordered list of slot sets and a cursor to the current one. Sets are appended with an ID
 * and capacity, found by ID or index, and stepped through with nextSet and previousSet, which
 * clamp at the ends rather than wrap. CheckSlotsStillValid hands the inventory and the game to
 * every set in list order.
 */
using System.Collections.Generic;
using System.Linq;

internal class CHUDSlotManager {
    private int m_currentSetIndex;
    private List<CSlotSet> m_slotSets = new List<CSlotSet>();
    private bool bShowExtraSlots;
    private CGame m_game;
    private int m_numExtra;
    private bool bSkillsChanged;
    private bool bItemsChanged;
    private bool bExtrasChanged;

    public CHUDSlotManager(CGame game) {
        m_game = game;
        m_numExtra = 0;
        m_currentSetIndex = 0;
        bSkillsChanged = false;
        bItemsChanged = false;
        bExtrasChanged = false;
    }

    //extra slots to be appended to each skillset
    internal int NumExtra {
        get {
            return m_numExtra;
        }
        set {
            m_numExtra = value;
        }
    }


    private void SetCurrentSlotSet(int newSetIndex) {
        // Out-of-range indices are ignored and the current set stays as it was.
        if(newSetIndex >= 0 && newSetIndex < m_slotSets.Count) {
            m_currentSetIndex = newSetIndex;
        }
    }

    internal CSlotSet GetCurrentSet() {
        if(m_currentSetIndex >= 0 && m_currentSetIndex < m_slotSets.Count) {
            return m_slotSets[m_currentSetIndex];
        }
        return null;
    }

    internal int setCount() {
        return m_slotSets.Count;
    }
    
    internal CSlotSet nextSet() {
        m_currentSetIndex++;
        // With three sets at index 2, nextSet moves to 3 and clamps back to 2, returning the last
        // set again; on an empty list the clamp gives -1 and the indexer throws, so at least one
        // set must exist.
        if(m_currentSetIndex >= setCount()) {
            m_currentSetIndex = setCount() - 1;
        }
        return m_slotSets[m_currentSetIndex];
    }
    
    internal CSlotSet previousSet() {
        m_currentSetIndex--;
        // Clamps at the first set; needs a non-empty list just as nextSet does.
        if(m_currentSetIndex < 0) {
            m_currentSetIndex = 0;
        }
        return m_slotSets[m_currentSetIndex];
    }
    
    internal CSlotSet GetSetFromID(int setID) {
        for (int i = 0; i < m_slotSets.Count; i++) {
            CSlotSet slotSet = m_slotSets[i];
            // Returns the first set with the ID; AddSetWithIDAndCapacity does not reject duplicate
            // IDs, so later sets sharing an ID are never found here.
            if (slotSet.GetSetID() == setID){
                return slotSet;
            }
        }
        return null;
    }

    internal CSlotSet AddSetWithIDAndCapacity(int setID, int setCapacity)  {
        CSlotSet newSet = new CSlotSet(setID);
        m_slotSets.Add(newSet);
        newSet.SetCapacity(setCapacity);
        return newSet;
    }

    internal CSlotSet GetSetFromIndex(int setNum) {
        if (setNum >= 0 && setNum < m_slotSets.Count) {
            return m_slotSets[setNum];
        }
        return null;
    }

    internal void CheckSlotsStillValid(CInventory inv) {
        for (int i = 0; i < m_slotSets.Count; i++) {
            CSlotSet slotSet = m_slotSets[i];
            slotSet.CheckSlotsStillValid(inv, m_game);
        }
    }
}
