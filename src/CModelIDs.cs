/*
 * Holds the appearance IDs for one character model (an ID for each equipment piece, plus face,
 * skin, hair, face accessory, creature skin, race and gender) and turns them into a list of
 * CBodyPartData for building that model. SetAppearance copies the body IDs from appearance data.
 * SetEquipment picks IDs from the inventory: it chooses between normal and fashion items, then
 * writes -1 to any body part that another item blocks. SetUpMeshDataForIDs first runs
 * CheckHiddenItems to read hide flags from the equipment templates. It then appends one body part
 * per visible piece, keeping only the template components that match the current gender and race.
 * Every template, colour and skin texture comes from the CModelIDTemplateManager given to the
 * constructor, and the static overloads build the same parts from explicit values through a
 * controller's manager.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// An ID of -1 means the part is left out, because the Add...Mesh methods build only when the ID is
/// 0 or more. The exceptions are the helmet and the creature skin, which are built only when their
/// ID is above 0.
/// </summary>
class CModelIDs
{
    // IDs
    bool m_showHelmet = false;
    int m_torso = 0;
    int m_hands = 0;
    int m_legs = 0;
    int m_feet = 0;	
    int m_helmet = 0;
    int m_weapon = 0;
    int m_offhand = 0;
    /// <summary>
    /// The rig ID is not used to build any body part; GetRig passes it to the template manager's
    /// getRigForID.
    /// </summary>
    int m_rigID = 0;				// model
    int m_face = 0;					// model
    int m_skin = 0;					// skin texture
    int m_skinColour = 0;           // tint applied to skin
    int m_hair = 0;
    int m_hairColour = 0;			// tint applied to hair
    int m_faceAccessory = 0;               // beard or glasses etc
    int m_faceAccessoryColour = 0;         // tint applied to acc
    /// <summary>
    /// -1 by default. AddCreatureSkinMesh builds only when the value is above 0, so both -1 and 0
    /// mean no creature skin.
    /// </summary>
    int m_creatureSkin = -1;        // for creatures only
    /// <summary>
    /// Only SetEquipment and SetMiscID write this and GetMiscID reads it. The copy constructor does
    /// not copy it, SetDefaultIDs does not reset it, and no Add...Mesh method builds a part from
    /// it.
    /// </summary>
    int m_misc = 0;
    int m_creatureSkinColour = -1;  // for creatures only
    RACE_TYPE m_race = RACE_TYPE.RACE_TYPE_HIGHLANDER;
    GENDER m_gender = GENDER.GENDER_MALE;

    //bools used to mean hide a part of the model
    //if a template is found containing component
    //it is omitted from the final build
    bool m_currentIDsRemoveHead = false;        //be it sallet, face mask or helmet
    /// <summary>
    /// CheckHiddenItems recomputes these three flags at the start of every SetUpMeshDataForIDs
    /// call, so a value set anywhere else is overwritten before the next build reads it.
    /// </summary>
    bool m_currentIDsRemoveBeard = false;       //false wiskers, braids
    bool m_currentIDsKeepHair = true; //False heathergraves
    /// <summary>
    /// This manager supplies every template, colour, skin texture and rig lookup made by the
    /// instance methods, so it must be non-null before SetUpMeshDataForIDs or GetRig is called.
    /// </summary>
    CModelIDTemplateManager m_ModelIDTemplateManager;


    // constructors
    internal CModelIDs(CModelIDTemplateManager modelIDTemplateManager)
    {
        m_ModelIDTemplateManager = modelIDTemplateManager;
        // Starts from the default state: ID 0 for each piece, no creature skin, a male highlander,
        // and the helmet shown.
        this.SetDefaultIDs();
    }

    /// <summary>
    /// Copies the slot, appearance, rig and creature IDs from sourceIDs, plus its race and gender.
    /// m_misc stays at its field default of 0. m_showHelmet is set to true whatever the source
    /// holds.
    /// </summary>
    internal CModelIDs(CModelIDTemplateManager modelIDTemplateManager, CModelIDs sourceIDs)
    {
        m_ModelIDTemplateManager = modelIDTemplateManager;
        this.m_torso = sourceIDs.GetTorsoID();
        this.m_hands = sourceIDs.GetHandsID();
        this.m_legs = sourceIDs.GetLegsID();
        this.m_feet = sourceIDs.GetFeetID();
        this.m_weapon = sourceIDs.GetWeaponID();
        this.m_offhand = sourceIDs.GetOffhandID();
        this.m_face = sourceIDs.GetFaceID();
        this.m_skin = sourceIDs.GetSkinID();
        this.m_skinColour = sourceIDs.GetSkinColourID();
        this.m_hair = sourceIDs.GetHairID();
        this.m_hairColour = sourceIDs.GetHairColourID();
        this.m_faceAccessory = sourceIDs.GetFaceAccessoryID();
        this.m_faceAccessoryColour = sourceIDs.GetFaceAccessoryColourID();
        this.m_helmet = sourceIDs.GetHelmetID();
        this.m_rigID = sourceIDs.GetRigID();
        this.m_creatureSkin = sourceIDs.GetCreatureSkinID();
        this.m_creatureSkinColour = sourceIDs.GetCreatureSkinColour();

        // Race and gender are read straight from the source's private fields, since both objects
        // are the same class.
        this.m_gender = sourceIDs.m_gender;
        this.m_race = sourceIDs.m_race;
        this.m_showHelmet = true;
    }

    // Method that will create all parts needed to build
    // the current IDs
    internal List<CBodyPartData> SetUpMeshDataForIDs()
    {
        // The order of the list follows the calls below: face, torso, gloves, leggings, boots,
        // helmet, hair, weapon, offhand, face accessory, creature skin. A part is skipped when its
        // ID is negative or its template lookup returns null.
        List<CBodyPartData> theList = new List<CBodyPartData>();

        if (theList == null)
        {
            CUtilities.logDebug("The list failed to create");
            return null;
        }

        // This must run before the flags are read on the next lines, because it rebuilds them from
        // the current weapon, helmet, armour and offhand templates.
        this.CheckHiddenItems();

        bool lRemoveHead = m_currentIDsRemoveHead;
        bool lRemoveBeard = m_currentIDsRemoveBeard;
        //and keepHair

        if (!lRemoveHead)
        {
            // The face is skipped when any checked equipment template has m_removeHead set.
            this.AddFaceMesh(theList);
        }

        this.AddTorsoMesh(theList);
        this.AddGlovesMesh(theList);
        this.AddLeggingsMesh(theList);
        this.AddBootsMesh(theList);

        // Hair can be dropped in two ways: the helmet template returns m_keepHair false, or
        // CheckHiddenItems found any checked template with m_keepHair false. Either one is enough.
        // For example, with a helmet whose template keeps hair but a torso whose template does
        // not, keepHair ends false and no hair is built.
        bool keepHair = true;
        // The test is "above 0", so helmet ID 0 builds nothing, unlike the other slots, which
        // build at ID 0.
        if (m_showHelmet && m_helmet > 0)
        {
            keepHair = this.AddHelmetMesh(theList);
        }

        if (!m_currentIDsKeepHair)
        {
            keepHair = false;
        }

        if (keepHair)
        {
            this.AddHairMesh(theList);            
        }
        
        this.AddWeaponMesh(theList);
        // The offhand is built by AddProtectiveMesh, which builds the ID held in m_offhand.
        this.AddProtectiveMesh(theList);
              
        //face beard, glasses
        if (!lRemoveBeard)
        {
            // The beard and glasses part is skipped when any checked template has m_removeBeard
            // set.
            AddFaceAccessory(theList);
        }

        // The creature skin goes last, after every other part.
        this.AddCreatureSkinMesh(theList); 
        return theList;
    }

    // other methods
    internal void SetDefaultIDs()
    {
        // Slot and appearance IDs go to 0 rather than -1, so templates with ID 0 are built for
        // each of these parts. The helmet is the exception, since it needs an ID above 0. m_misc
        // is not touched here.
        this.m_torso = 0;
        this.m_hands = 0;
        this.m_legs = 0;
        this.m_feet = 0;
        this.m_weapon = 0;
        this.m_offhand = 0;
        this.m_face = 0;
        this.m_skin = 0;
        this.m_skinColour = 0;
        this.m_hair = 0;
        this.m_hairColour = 0;
        this.m_faceAccessory = 0;
        this.m_faceAccessoryColour = 0;
        this.m_helmet = 0;
        // Creature skin and its colour go back to -1, which means no creature part.
        this.m_creatureSkin = -1;
        this.m_creatureSkinColour = -1;

        this.m_rigID = 0;
        this.m_gender = GENDER.GENDER_MALE;
        this.m_race = RACE_TYPE.RACE_TYPE_HIGHLANDER;
        // The helmet is shown by default, though ID 0 still builds nothing.
        this.m_showHelmet = true;
    }


    // getters to be used internally
    internal int GetTorsoID()
    {
        return (this.m_torso);
    }
    internal int GetHandsID()
    {
        return (this.m_hands);
    }
    internal int GetLegsID()
    {
        return (this.m_legs);
    }
    internal int GetFeetID()
    {
        return (this.m_feet);
    }
    internal int GetWeaponID()
    {
        return (this.m_weapon);
    }
    internal int GetOffhandID()
    {
        return (this.m_offhand);
    }
    internal int GetRigID()
    {
        return (this.m_rigID);
    }
    internal RACE_TYPE GetRaceID()
    {
        return (this.m_race);
    }
    internal GENDER GetGender()
    {
        return (this.m_gender);
    }
    internal int GetFaceID()
    {
        return (this.m_face);
    }
    internal int GetSkinID()
    {
        return (this.m_skin);
    }
    internal int GetSkinColourID()
    {
        return (this.m_skinColour);
    }
    internal int GetHairID()
    {
        return (this.m_hair);
    }
    internal int GetHairColourID()
    {
        return (this.m_hairColour);
    }
    internal int GetFaceAccessoryID()
    {
        return (this.m_faceAccessory);
    }
    internal int GetFaceAccessoryColourID()
    {
        return (this.m_faceAccessoryColour);
    }
    internal int GetCreatureSkinID()
    {
        return (this.m_creatureSkin);
    }
    internal int GetHelmetID()
    {
        return (this.m_helmet);
    }
    internal int GetCreatureSkinColour()
    {
        return (this.m_creatureSkinColour);
       
    }
    internal int GetMiscID()
    {
        return (this.m_misc);
    }

    // setters
    internal void SetTorsoID(int newVal)
    {
        this.m_torso = newVal;
    }
    internal void SetHandsID(int newVal)
    {
        this.m_hands = newVal;
    }
    /// <summary>
    /// This is the setter behind m_legs; GetLegsID reads the same field.
    /// </summary>
    internal void SetLeggingsID(int newVal)
    {
        this.m_legs = newVal;
    }
    internal void SetFeetID(int newVal)
    {
        this.m_feet = newVal;
    }
    internal void SetWeaponID(int newVal)
    {
        this.m_weapon = newVal;
    }
    internal void SetOffhandID(int newVal)
    {
        this.m_offhand = newVal;
    }
    internal void SetRigID(int newVal)
    {
        this.m_rigID = newVal;
    }
    internal void SetFaceID(int newVal)
    {
        this.m_face = newVal;
    }
    internal void SetSkinID(int newVal)
    {
        this.m_skin = newVal;
    }
    internal void SetSkinColourID(int newVal)
    {
        this.m_skinColour = newVal;
    }
    internal void SetHairID(int newVal)
    {
        this.m_hair = newVal;
    }
    /// <summary>
    /// This is the setter behind m_hairColour; GetHairColourID reads the same field.
    /// </summary>
    internal void SetHairTintID(int newVal)
    {
        this.m_hairColour = newVal;
    }
    internal void SetFaceAccessoryID(int newVal)
    {
        this.m_faceAccessory = newVal;
    }
    internal void SetFaceAccessoryColourID(int newVal)
    {
        this.m_faceAccessoryColour = newVal;
    }
    internal void SetCreatureSkinID(int newVal)
    {
        // A value of 0 or below builds no creature skin (see AddCreatureSkinMesh).
        this.m_creatureSkin = newVal;
    }
    internal void SetHelmetID(int newVal)
    {
        // The helmet is built only when this value is above 0 and m_showHelmet is true.
        this.m_helmet = newVal;
    }
    /// <summary>
    /// Maps an HW_CHARACTER_SLOT_IDS value to its setter. Only torso, face, legs, hands, hair,
    /// feet, weapon and offhand are handled. Any other slot value, such as HW_SLOT_IDS_HELMET,
    /// falls to default and changes nothing.
    /// </summary>
    internal void SetIDForSlot(int slot, int newID)
    {
        switch ((int)slot)
        {
            case ((int)HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_TORSO):
                {
                    SetTorsoID(newID);
                    break;
                }
            case ((int)HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_FACE):
                {
                    SetFaceID(newID);
                    break;
                }
            case ((int)HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_LEGS):
                {
                    SetLeggingsID(newID);
                    break;
                }
            case ((int)HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_HANDS):
                {
                    SetHandsID(newID);
                    break;
                }
            case ((int)HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_HAIR):
                {
                    SetHairID(newID);
                    break;
                }
            case ((int)HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_FEET):
                {
                    SetFeetID(newID);
                    break;
                }
            case ((int)HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_WEAPON):
                {
                    SetWeaponID(newID);
                    break;
                }
            case ((int)HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_OFFHAND):
                {
                    SetOffhandID(newID);
                    break;
                }
            default:
                {
                    break;
                }
        }
    }
    /// <summary>
    /// The read-side match of SetIDForSlot for the same eight slots. An unhandled slot returns -1,
    /// the same value MakeBlank and SetEquipment store for a part that is not built.
    /// </summary>
    internal int GetIDForSlot(int slot)
    {
        switch (slot)
        {
            case (int)HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_TORSO:
                {
                    return GetTorsoID();
                }
            case (int)HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_FACE:
                {
                    return GetFaceID();
                }
            case (int)HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_LEGS:
                {
                    return GetLegsID();
                }
            case (int)HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_HANDS:
                {
                    return GetHandsID();
                }
            case (int)HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_HAIR:
                {
                    return GetHairID();
                }
            case (int)HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_FEET:
                {
                    return GetFeetID();
                }
            case (int)HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_WEAPON:
                {
                    return GetWeaponID();
                }
            case (int)HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_OFFHAND:
                {
                    return GetOffhandID();
                }
            default: break;
        }
        return -1;
    }


    internal void SetGender(GENDER gender)
    {
        m_gender = gender;
    }

    internal void SetRace(RACE_TYPE race)
    {
        m_race = race;
    }

    /// <summary>
    /// Writes -1 to the thirteen slot and appearance IDs, so every Add...Mesh method that checks
    /// them builds nothing. The helmet, rig, creature skin, misc, race, gender and helmet flag keep
    /// their current values.
    /// </summary>
    internal void MakeBlank()
    {
        this.m_torso = -1;
        this.m_hands = -1;
        this.m_legs = -1;
        this.m_feet = -1;
        this.m_weapon = -1;
        this.m_offhand = -1;
        this.m_face = -1;
        this.m_skin = -1;
        this.m_skinColour = -1;
        this.m_hair = -1;
        this.m_hairColour = -1;
        this.m_faceAccessory = -1;
        this.m_faceAccessoryColour = -1;
    }

    /// <summary>
    /// Copies only the body appearance (rig, face, skin, hair, face accessory, creature skin and
    /// their tints) plus race and gender. The equipment IDs are left as they are; SetEquipment sets
    /// those.
    /// </summary>
    internal void SetAppearance(CCharacterAppearanceData newAppearance, CController controller)
    {
        this.SetRigID(newAppearance.GetRigID());
        this.SetFaceID(newAppearance.GetFaceID());
        this.SetSkinID(newAppearance.GetSkinID());
        this.SetSkinColourID(newAppearance.GetSkinColourID());
        this.SetHairID(newAppearance.GetHairID());
        this.SetHairTintID(newAppearance.GetHairColour());
        this.SetFaceAccessoryID(newAppearance.GetFaceAccessoryID());
        this.SetFaceAccessoryColourID(newAppearance.GetFaceAccessoryColourID());
        this.SetCreatureSkinID(newAppearance.GetCreatureSkinID());
        this.SetCreatureSkinColour(newAppearance.GetCreatureSkinColourID());
        // Race and gender feed the component filters in every Add method, so changing them changes
        // which template components are built.
        m_race = newAppearance.GetRaceID();
        m_gender = newAppearance.GetGender();
    }

    //the current list of hidden slots is added to the vector
    //represents all body part that are currently blocked
    private void AddItemsBlockSlotsToVector(CItem item, List<int> inVector)
    {
        // Appends each slot in the item template's m_blockedSlots to inVector, skipping any
        // already present. For example, a list of {3} and a template blocking {3, 5} gives {3, 5}.
        // A null item or null template adds nothing.
        if (item != null)
        {
            CItemTemplate theTemplate = item.m_itemTemplate;
            if (theTemplate != null)
            {
                for (int i = 0; i < theTemplate.m_blockedSlots.Count; ++i)
                {
                    // This is a linear duplicate check, so each slot number appears in the list at
                    // most once.
                    if (!ContainsIntInVector(inVector, theTemplate.m_blockedSlots[i]))
                    {
                        inVector.Add(theTemplate.m_blockedSlots[i]);
                    }
                }
            }
        }
    }
    

    internal void SetEquipment(CCharacterData charData, CController controller)
    {
        // m_EquipedItems is indexed by EQUIP_SLOT values cast to int, and each slot can hold null
        // when nothing is equipped.
        CInventory inventory = charData.GetInventory();

        //we construct a vector containing the list of body part that are invisible
        //due to the currently equipped items, our equipped items will eather exclude
        //fashion or blank a body part when adding, based on conflicts with 
        //this blocked set
        List<int> lCurrentEquipBlockedSlotsVec = new List<int>();
        // Collects the blocked slots of the normal armour pieces chosen below. They join the main
        // blocked set only after all five armour slots are decided, so one armour piece's blocks
        // never decide another armour slot's conflict check.
        List<int> lAlreadyEquiped = new List<int>();

        // This relies on the fashion slots being contiguous in EQUIP_SLOT, from SLOT_FASHION_HEAD
        // through SLOT_FASHION_HANDS. Every equipped fashion item's blocked slots seed the set
        // before any real equipment is judged.
        for (int i = (int)CInventory.EQUIP_SLOT.SLOT_FASHION_HEAD; i <= (int)CInventory.EQUIP_SLOT.SLOT_FASHION_HANDS; ++i)
        {
            CItem item = inventory.m_EquipedItems[i];
            AddItemsBlockSlotsToVector(item, lCurrentEquipBlockedSlotsVec);
        }

        // TEST block code, This gets a list of items blocked slots
        // we then check if each fashion slot that represents this body part is also blocked
        // if this check is true that we add the item passed to the blank list 
        // the blankList is then sent to the controller to have things removed from the characters
        if (!EquipmentConflictsWithFashion(lCurrentEquipBlockedSlotsVec, (int)CInventory.EQUIP_SLOT.SLOT_WEAPON, inventory))
        {
            // The weapon has no fashion counterpart, so it conflicts only when its slot is empty
            // or one of its blocked slots is already in the set. Its own blocked slots are added
            // at once, so they can then make the offhand or misc checks below conflict. Reordering
            // these three blocks changes the result.
            SetWeaponID(charData.GetInventory().getWeaponTemplateID());
            AddItemsBlockSlotsToVector(inventory.m_EquipedItems[(int)CInventory.EQUIP_SLOT.SLOT_WEAPON], lCurrentEquipBlockedSlotsVec);
        }
        else
        {
            // On a conflict or an empty slot, the weapon takes the default appearance ID that
            // CInventory returns for SLOT_MISC.
            SetWeaponID(CInventory.GetDefaultAppIDForSlot(CInventory.EQUIP_SLOT.SLOT_MISC));
        }

        // This check already sees the blocked slots from the fashion items and from a weapon
        // accepted above.
        if (!EquipmentConflictsWithFashion(lCurrentEquipBlockedSlotsVec, (int)CInventory.EQUIP_SLOT.SLOT_OFFHAND, inventory))
        {
            SetOffhandID(charData.GetInventory().getOffHandTemplateID());
            AddItemsBlockSlotsToVector(inventory.m_EquipedItems[(int)CInventory.EQUIP_SLOT.SLOT_OFFHAND], lCurrentEquipBlockedSlotsVec);
        }
        else
        {
            // This is the same fallback used for the weapon: the SLOT_MISC default from
            // CInventory.
            SetOffhandID(CInventory.GetDefaultAppIDForSlot(CInventory.EQUIP_SLOT.SLOT_MISC));
        }

        // This check sees the slots blocked by fashion, the weapon and the offhand.
        if (!EquipmentConflictsWithFashion(lCurrentEquipBlockedSlotsVec, (int)CInventory.EQUIP_SLOT.SLOT_MISC, inventory))
        {
            SetMiscID(charData.GetInventory().getMiscTemplateID());
            AddItemsBlockSlotsToVector(inventory.m_EquipedItems[(int)CInventory.EQUIP_SLOT.SLOT_MISC], lCurrentEquipBlockedSlotsVec);
        }
        else
        {
            SetMiscID(CInventory.GetDefaultAppIDForSlot(CInventory.EQUIP_SLOT.SLOT_MISC));
        }

        // With fashion hidden, each armour slot shows the real item. The fashion template ID is
        // used instead when the matching fashion slot holds an item, when the armour slot is
        // empty, or when one of the armour's blocked slots is already in the set.
        if (!charData.GetAppearance().GetShowFashion())
        {
            // Both branches take the helmet visibility from the appearance data, which
            // SetUpMeshDataForIDs and CheckHiddenItems then test.
            SetShowHelmet(charData.GetAppearance().GetShowHeadGear());

            if (!EquipmentConflictsWithFashion(lCurrentEquipBlockedSlotsVec, (int)CInventory.EQUIP_SLOT.SLOT_HEAD, inventory))
            {
                SetHelmetID(inventory.getEquipmentTemplateID((int)CInventory.EQUIP_SLOT.SLOT_HEAD));
                // The chosen armour's blocked slots go into lAlreadyEquiped, not the live set, so
                // the four later armour checks are judged only against fashion, weapon, offhand
                // and misc blocks.
                AddItemsBlockSlotsToVector(inventory.m_EquipedItems[(int)CInventory.EQUIP_SLOT.SLOT_HEAD], lAlreadyEquiped);
            }
            else
            {
                // The fallback reads the template ID of whatever occupies the fashion head slot.
                SetHelmetID(inventory.getEquipmentTemplateID((int)CInventory.EQUIP_SLOT.SLOT_FASHION_HEAD));
            }
            if (!EquipmentConflictsWithFashion(lCurrentEquipBlockedSlotsVec, (int)CInventory.EQUIP_SLOT.SLOT_HANDS, inventory))
            {
                SetHandsID(inventory.getEquipmentTemplateID((int)CInventory.EQUIP_SLOT.SLOT_HANDS));
                AddItemsBlockSlotsToVector(inventory.m_EquipedItems[(int)CInventory.EQUIP_SLOT.SLOT_HANDS], lAlreadyEquiped);
            }
            else
            {
                SetHandsID(inventory.getEquipmentTemplateID((int)CInventory.EQUIP_SLOT.SLOT_FASHION_HANDS));
            }
            if (!EquipmentConflictsWithFashion(lCurrentEquipBlockedSlotsVec, (int)CInventory.EQUIP_SLOT.SLOT_TORSO, inventory))
            {
                SetTorsoID(inventory.getEquipmentTemplateID((int)CInventory.EQUIP_SLOT.SLOT_TORSO));
                AddItemsBlockSlotsToVector(inventory.m_EquipedItems[(int)CInventory.EQUIP_SLOT.SLOT_TORSO], lAlreadyEquiped);
            }
            else
            {
                SetTorsoID(inventory.getEquipmentTemplateID((int)CInventory.EQUIP_SLOT.SLOT_FASHION_TORSO));
            }
            if (!EquipmentConflictsWithFashion(lCurrentEquipBlockedSlotsVec, (int)CInventory.EQUIP_SLOT.SLOT_LEGS, inventory))
            {
                SetLeggingsID(inventory.getEquipmentTemplateID((int)CInventory.EQUIP_SLOT.SLOT_LEGS));
                AddItemsBlockSlotsToVector(inventory.m_EquipedItems[(int)CInventory.EQUIP_SLOT.SLOT_LEGS], lAlreadyEquiped);
            }
            else
            {
                SetLeggingsID(inventory.getEquipmentTemplateID((int)CInventory.EQUIP_SLOT.SLOT_FASHION_LEGS));
            }
            if (!EquipmentConflictsWithFashion(lCurrentEquipBlockedSlotsVec, (int)CInventory.EQUIP_SLOT.SLOT_FEET, inventory))
            {
                SetFeetID(inventory.getEquipmentTemplateID((int)CInventory.EQUIP_SLOT.SLOT_FEET));
                AddItemsBlockSlotsToVector(inventory.m_EquipedItems[(int)CInventory.EQUIP_SLOT.SLOT_FEET], lAlreadyEquiped);
            }
            else
            {
                SetFeetID(inventory.getEquipmentTemplateID((int)CInventory.EQUIP_SLOT.SLOT_FASHION_FEET));
            }
        }
        else
        {
            // With fashion shown, all five armour IDs come straight from the fashion slots with no
            // conflict checks. The weapon, offhand and misc IDs were already chosen above.
            SetShowHelmet(charData.GetAppearance().GetShowHeadGear());
            SetHelmetID(charData.GetInventory().getEquipmentTemplateID((int)CInventory.EQUIP_SLOT.SLOT_FASHION_HEAD));
            SetHandsID(charData.GetInventory().getEquipmentTemplateID((int)CInventory.EQUIP_SLOT.SLOT_FASHION_HANDS));
            SetLeggingsID(charData.GetInventory().getEquipmentTemplateID((int)CInventory.EQUIP_SLOT.SLOT_FASHION_LEGS));
            SetFeetID(charData.GetInventory().getEquipmentTemplateID((int)CInventory.EQUIP_SLOT.SLOT_FASHION_FEET));
            SetTorsoID(charData.GetInventory().getEquipmentTemplateID((int)CInventory.EQUIP_SLOT.SLOT_FASHION_TORSO));
        }
        
        // The armour blocks are merged only now, so they take part in the blanking pass below.
        for (int i = (int)0; i < lAlreadyEquiped.Count; i++)
        {
            if (!ContainsIntInVector(lCurrentEquipBlockedSlotsVec, lAlreadyEquiped[i]))
            {
                lCurrentEquipBlockedSlotsVec.Add(lAlreadyEquiped[i]);
            }
        }

        // Each blocked value goes through GetEquipSlotEquivalent, so a fashion slot and its normal
        // slot blank the same ID. For example, SLOT_FASHION_TORSO maps to SLOT_TORSO,
        // SetTorsoID(-1) runs, and AddTorsoMesh then skips the torso. Values with no mapping pass
        // through unchanged and are compared as they are.
        for (int i = (int)0; i < lCurrentEquipBlockedSlotsVec.Count; i++)
        {
            CInventory.EQUIP_SLOT theEquivEquipSlot = (CInventory.EQUIP_SLOT)GetEquipSlotEquivalent(lCurrentEquipBlockedSlotsVec[i]);

            // Only non-negative slot values are acted on. SLOT_WEAPON has no branch below, so a
            // blocked weapon slot leaves m_weapon as it was chosen above.
            if ((int)theEquivEquipSlot >= 0)
            {//this body part IS blocked from showing, we clear down the models override ID
                //so that the default is used
                if (theEquivEquipSlot == CInventory.EQUIP_SLOT.SLOT_TORSO)
                {
                    SetTorsoID(-1);
                }
                if (theEquivEquipSlot == CInventory.EQUIP_SLOT.SLOT_LEGS)
                {
                    SetLeggingsID(-1);
                }
                if (theEquivEquipSlot == CInventory.EQUIP_SLOT.SLOT_HEAD)
                {
                    SetHelmetID(-1);
                }
                if (theEquivEquipSlot == CInventory.EQUIP_SLOT.SLOT_HANDS)
                {
                    SetHandsID(-1);
                }
                if (theEquivEquipSlot == CInventory.EQUIP_SLOT.SLOT_FEET)
                {
                    SetFeetID(-1);
                }
                if (theEquivEquipSlot == CInventory.EQUIP_SLOT.SLOT_MISC)
                {
                    // A blocked misc slot sets m_misc to -1, which only GetMiscID will report.
                    SetMiscID(-1);
                }
                if (theEquivEquipSlot == CInventory.EQUIP_SLOT.SLOT_OFFHAND)
                {
                    // A blocked offhand is written as -1 here, but the special case below can
                    // still give it an ID afterwards.
                    SetOffhandID(-1);
                }
                if (theEquivEquipSlot == CInventory.EQUIP_SLOT.SLOT_FEET)
                {
                    SetFeetID(-1);
                }
            }            
        }

        //THE SPECIAL OH ITEM CASE
        //if we are a 1h and the offhand slot is blank then we dress
        //for dual wield.
        if (controller != null)
        {
            // This runs after the blanking pass, so it can replace an offhand -1 written above. It
            // needs a non-null controller and m_masterItemsManager, an equipped weapon, an empty
            // offhand slot and a weapon template subtype of 11. If template 15038 is not found,
            // nothing changes.
            CItem weapon = charData.GetInventory().m_EquipedItems[(int)CInventory.EQUIP_SLOT.SLOT_WEAPON];
            CItem offHand = charData.GetInventory().m_EquipedItems[(int)CInventory.EQUIP_SLOT.SLOT_OFFHAND];
            // The && order matters: the weapon is tested for null before its template is read, and
            // the template before its subtype.
            if (weapon != null && offHand == null && weapon.m_itemTemplate != null && weapon.m_itemTemplate.m_subtype == 11 && controller.m_masterItemsManager != null)
            {
                CItemTemplate templateForOffHand = controller.m_masterItemsManager.GetItemTemplateForID(15038);
                if (templateForOffHand != null)
                {
                    this.SetOffhandID(templateForOffHand.GetModelID());
                }
            }
        }
    }

    //mapping functions
    private int GetFashEquivalent(int equipSlot)
    {
        // Maps the five armour slots to their fashion counterparts. Every other slot, including
        // weapon, offhand, misc and the fashion slots themselves, returns -1.
        if (equipSlot == (int)CInventory.EQUIP_SLOT.SLOT_HANDS)
            return (int)CInventory.EQUIP_SLOT.SLOT_FASHION_HANDS;
        if (equipSlot == (int)CInventory.EQUIP_SLOT.SLOT_HEAD)
            return (int)CInventory.EQUIP_SLOT.SLOT_FASHION_HEAD;
        if (equipSlot == (int)CInventory.EQUIP_SLOT.SLOT_FEET)
            return (int)CInventory.EQUIP_SLOT.SLOT_FASHION_FEET;
        if (equipSlot == (int)CInventory.EQUIP_SLOT.SLOT_LEGS)
            return (int)CInventory.EQUIP_SLOT.SLOT_FASHION_LEGS;
        if (equipSlot == (int)CInventory.EQUIP_SLOT.SLOT_TORSO)
            return (int)CInventory.EQUIP_SLOT.SLOT_FASHION_TORSO;

        return (-1);
    }

    /// <summary>
    /// The inverse of GetFashEquivalent for the five fashion slots. Any other value is returned
    /// unchanged, so a non-negative input never gives -1 here.
    /// </summary>
    private int GetEquipSlotEquivalent(int equipSlot)
    {
        if (equipSlot == (int)CInventory.EQUIP_SLOT.SLOT_FASHION_HANDS)
            return (int)CInventory.EQUIP_SLOT.SLOT_HANDS;
        if (equipSlot == (int)CInventory.EQUIP_SLOT.SLOT_FASHION_HEAD)
            return (int)CInventory.EQUIP_SLOT.SLOT_HEAD;
        if (equipSlot == (int)CInventory.EQUIP_SLOT.SLOT_FASHION_FEET)
            return (int)CInventory.EQUIP_SLOT.SLOT_FEET;
        if (equipSlot == (int)CInventory.EQUIP_SLOT.SLOT_FASHION_LEGS)
            return (int)CInventory.EQUIP_SLOT.SLOT_LEGS;
        if (equipSlot == (int)CInventory.EQUIP_SLOT.SLOT_FASHION_TORSO)
            return (int)CInventory.EQUIP_SLOT.SLOT_TORSO;

        return equipSlot;
    }

    /// <summary>
    /// This is a plain linear search; an empty list always returns false.
    /// </summary>
    private bool ContainsIntInVector(List<int> inVector, int searchInt)
    {
        for (int i = (int)0; i < inVector.Count; ++i)
        {
            if (inVector[i] == searchInt)
            {
                return (true);
            }
        }
        return (false);
    }

    internal void ClearDownBLockedSlots(CCharacterData charData)
    {
        CInventory inventory = charData.GetInventory();
    }

    // Getters and setters

    public CRigNameHolder GetRig()
    {
        // Looks up the rig in the template manager by the current m_rigID.
        return m_ModelIDTemplateManager.getRigForID(m_rigID);
    }

    public void SetShowHelmet(bool newVal)
    {
        this.m_showHelmet = newVal;
    }
    public bool GetShowHelmet()
    {
        return (this.m_showHelmet);
    }
    public void SetMiscID(int newVal)
    {
        // SetEquipment calls this with a template ID, a default ID or -1.
        this.m_misc = newVal;
    }

    public void SetCreatureSkinColour(int newVal)
    {
        // AddCreatureSkin passes this value to getCreatureSkinColour.
        this.m_creatureSkinColour = newVal;
    }

    //if we find one body part in the list passed that matches what this slot occupies, across both sets
    //we return true even if the other part is void, because this slot is blocked.
    //can also be called to see if the char or appearance overlap to prevent equipment occupying slots
    //that fashion occupies.
    private bool ContainsBodySlotInVector(List<int> inVector, int searchInt)
    {
        // Both forms of a body part are tested. For SLOT_LEGS the two values are SLOT_FASHION_LEGS
        // and SLOT_LEGS, so a list holding either one matches. For SLOT_FASHION_LEGS they are -1
        // and SLOT_LEGS. For an unmapped slot such as the weapon they are -1 and the slot itself.
        int theFashionEquivalent = GetFashEquivalent(searchInt);
        int theNormalEquivalent = GetEquipSlotEquivalent(searchInt);
        for (int i = (int)0; i < inVector.Count; ++i)
        {
            if (inVector[i] == theFashionEquivalent || inVector[i] == theNormalEquivalent)
            {
                return (true);
            }
        }
        return (false);
    }

    /// <summary>
    /// Returns true, meaning the caller should use its fallback ID, in three cases: the matching
    /// fashion slot holds an item, the equipment slot is empty, or any of the item's blocked slots
    /// matches the list through ContainsBodySlotInVector. An equipped item whose template is null,
    /// with no fashion item in its counterpart slot, returns false.
    /// </summary>
    private bool EquipmentConflictsWithFashion(List<int> fashionBlockedSlots, int equipmentSlot, CInventory inv)
    {
        //first we check if this is blocked by the presence of its
        //fashion equivalent
        CItem equipItem = inv.m_EquipedItems[equipmentSlot];

        int theFashionEquivalent = GetFashEquivalent(equipmentSlot);
        // Weapon, offhand and misc map to -1, so for those slots the fashion occupancy check is
        // skipped.
        if (theFashionEquivalent >= 0)
        {
            CItem theFashionEquivalentItem = inv.m_EquipedItems[theFashionEquivalent];
            if (theFashionEquivalentItem != null)
            {
                //the fashion is occupying this slot, we leave this item blank and dont specify
                //another template override.
                return (true);
            }
        }
        
        if (equipItem != null)
        {
            CItemTemplate theTemplate = equipItem.m_itemTemplate;
            if (theTemplate != null)
            {
                //we check if the fashion vector contains a blocked slot for this item
                //this is because the body part needs to be blocked by character fashion
                //to be overriden externally here.
                for (int i = 0; i < theTemplate.m_blockedSlots.Count; ++i)
                {
                    if (ContainsBodySlotInVector(fashionBlockedSlots, theTemplate.m_blockedSlots[i]))
                    {
                        return (true);
                    }
                }
            }
        }
        else
        {
            // An empty slot counts as a conflict, so SetEquipment falls back to the fashion or
            // default ID rather than reading a template from an empty slot.
            return (true);
        }
        return (false);
    }

    //will return a mesh data for the face
    private void AddFaceMesh(List<CBodyPartData> theList)
    {
        //this is the first time we load the character, or we have updated for example due to a weapon change, or head gear change
        if (m_face >= 0)
        {
            // The face is built from m_face, tinted with the skin colour.
            AddFace(theList, m_face);
        }
    }

    //will return a mesh data for the represented torso
    private void AddTorsoMesh(List<CBodyPartData> theList)
    {
        if (m_torso >= 0)
        {
            // Torso, gloves, leggings and boots go through AddItemAboveSkin, keyed by their
            // HW_CHARACTER_SLOT_IDS value, so skin underlay textures can show through.
            AddItemAboveSkin(theList, HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_TORSO, m_torso);
        }
    }

    // adds the mesh and textures for the hands piece
    private void AddGlovesMesh(List<CBodyPartData> theList)
    {
        if (m_hands >= 0)
        {
            AddItemAboveSkin(theList, HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_HANDS, m_hands);
        }
    }

    // adds the mesh and textures for the legs piece
    private void AddLeggingsMesh(List<CBodyPartData> theList)
    {
        if (m_legs >= 0)
        {
            AddItemAboveSkin(theList, HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_LEGS, m_legs);
        }
    }

    // adds the mesh and textures for the boots piece
    private void AddBootsMesh(List<CBodyPartData> theList)
    {
        if (m_feet >= 0)
        {
            AddItemAboveSkin(theList, HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_FEET, m_feet);
        }
    }

    // adds the mesh and textures for the hair component
    private void AddHairMesh(List<CBodyPartData> theList)
    {
        if (m_hair >= 0)
        {
            // The hair is tinted by AddHair with m_hairColour.
            AddHair(theList, m_hair);
        }
    }
    
    // adds the mesh and textures for the helmet/hat/headgear component
    private bool AddHelmetMesh(List<CBodyPartData> theList)
    {
        bool keepHair = true;
        if (m_helmet >= 0)
        {
            // The helmet template's m_keepHair decides this. The result stays true when m_helmet
            // is negative or the template is missing.
            keepHair = AddHelmet(theList, m_helmet);
        }
        return keepHair;
    }

    // adds the mesh and textures for the weapon component
    private void AddWeaponMesh(List<CBodyPartData> theList)
    {
        if (m_weapon >= 0)
        {
            // The weapon goes through the same skin-aware path as the armour, keyed by
            // HW_SLOT_IDS_WEAPON.
            AddItemAboveSkin(theList, HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_WEAPON, m_weapon);
        }
    }
    private void AddCreatureSkinMesh(List<CBodyPartData> theList)
    {
        // Unlike the other parts, the creature skin requires an ID above 0, so ID 0 builds
        // nothing.
        if (m_creatureSkin > 0)
        {
            AddCreatureSkin(theList, m_creatureSkin);
        }
    }
    // adds the mesh and textures for the protective component
    private void AddProtectiveMesh(List<CBodyPartData> theList)
    {
        if (m_offhand >= 0)
        {
            // This builds the offhand from m_offhand under the HW_SLOT_IDS_OFFHAND key.
            AddItemAboveSkin(theList, HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_OFFHAND, m_offhand);
        }
    }

    //adds Face accessory mesh and textures
    private void AddFaceAccessory(List<CBodyPartData> theList)
    {
        // Every matching component is tinted with one colour from
        // getFaceAccessoryColor(m_faceAccessoryColour) and tagged with the fixed value 53 instead
        // of an enum slot. The body part joins the list before its components are filtered, so a
        // template where no component matches gender and race still adds an empty body part.
        if (m_faceAccessory >= 0)
        {
            CBodyPartData newBodyPart = null;
            CModelIDTemplate theTemplate = null;
            Color theColour = Color.white;

            if (m_faceAccessory >= 0)
            {
                theTemplate = m_ModelIDTemplateManager.getFaceAccessoryTemplate(this.m_faceAccessory);
                theColour = m_ModelIDTemplateManager.getFaceAccessoryColor(m_faceAccessoryColour);

                if (theTemplate == null)
                {
                    return;
                }
                newBodyPart = new CBodyPartData(theTemplate);
                theList.Add(newBodyPart);
                CMeshData theMeshData = null;

                //grab the relavent components and add to the body part guy
                for (int i = (int)0; i < theTemplate.m_components.Count; ++i)
                {
                    CModelIDComponent theComponent = theTemplate.m_components[i];
                    //gender filter
                    if (theComponent.m_gender == GENDER.GENDER_UNIVERSAL || theComponent.m_gender == m_gender)
                    {
                        //race filter
                        if (theComponent.m_race_id == RACE_TYPE.RACE_TYPE_UNIVERSAL || theComponent.m_race_id == m_race)
                        {						
                            //first tex is the model tex passing 1, c is a tint for the texture when construct is added
                            theMeshData = new CMeshData(theComponent.getMeshName(), theComponent.getTextureName(), theComponent.getTexture2Name(), 53, theComponent.m_shaderSpecification, theColour, theComponent.m_alphaCutoff);
                            newBodyPart.AddMeshData(theMeshData);
                            theMeshData.SetRange((int)theComponent.m_Range);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Works like the instance version, except that the template comes through
    /// controller.m_ModelIDTemplateManager and gender and race are passed in. No tint is looked up,
    /// so every component is Color.white. The controller must be non-null whenever faceAccessory is
    /// 0 or more.
    /// </summary>
    internal static void AddFaceAccessory(List<CBodyPartData> theList, int faceAccessory, CController controller, HW_CHARACTER_SLOT_IDS slotID, GENDER gender, RACE_TYPE race)
    {
        if (faceAccessory >= 0)
        {
            CBodyPartData newBodyPart = null;
            CModelIDTemplate theTemplate = null;
            Color theColour = Color.white;

            if (faceAccessory >= 0)
            {
                theTemplate = controller.m_ModelIDTemplateManager.getFaceAccessoryTemplate(faceAccessory);
                
                if (theTemplate == null)
                {
                    return;
                }
                newBodyPart = new CBodyPartData(theTemplate);
                theList.Add(newBodyPart);
                CMeshData theMeshData = null;

                //grab the relavent components and add to the body part guy
                for (int i = (int)0; i < theTemplate.m_components.Count; ++i)
                {
                    CModelIDComponent theComponent = theTemplate.m_components[i];
                    //gender filter
                    if (theComponent.m_gender == GENDER.GENDER_UNIVERSAL || theComponent.m_gender == gender)
                    {
                        //race filter
                        if (theComponent.m_race_id == RACE_TYPE.RACE_TYPE_UNIVERSAL || theComponent.m_race_id == race)
                        {
                            //first tex is the model tex passing 1, c is a tint for the texture when construct is added
                            theMeshData = new CMeshData(theComponent.getMeshName(), theComponent.getTextureName(), theComponent.getTexture2Name(), 53, theComponent.m_shaderSpecification, theColour, theComponent.m_alphaCutoff);
                            newBodyPart.AddMeshData(theMeshData);
                            theMeshData.SetRange((int)theComponent.m_Range);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// itemID only decides whether to build; the template is fetched with m_face. The tint is the
    /// skin colour when m_skinColour is 0 or above, otherwise white. Components are tagged with
    /// HW_SLOT_IDS_FACE, and the body part is added even if no component passes the filters.
    /// </summary>
    private void AddFace(List<CBodyPartData> theList, int itemID)
    {
        CModelIDTemplate modelIDTemplate = null;
        Color theColour = Color.white;
        CBodyPartData newBodyPart = null;

        if (itemID >= 0)
        {
            modelIDTemplate = m_ModelIDTemplateManager.getFaceTemplate(this.m_face);
            if (modelIDTemplate == null)
            {
                return;
            }

            if (m_skinColour > -1)
            {
                theColour = m_ModelIDTemplateManager.getSkinColour(m_skinColour);
            }
            newBodyPart = new CBodyPartData(modelIDTemplate);
            theList.Add(newBodyPart);
            CMeshData theMeshData = null;

            //grab the relavent components and add to the body part guy
            for (int i = (int)0; i < modelIDTemplate.m_components.Count; ++i)
            {
                CModelIDComponent theComponent = modelIDTemplate.m_components[i];
                //gender filter
                if (theComponent.m_gender == GENDER.GENDER_UNIVERSAL || theComponent.m_gender == m_gender)
                {
                    //race filter
                    if (theComponent.m_race_id == RACE_TYPE.RACE_TYPE_UNIVERSAL || theComponent.m_race_id == m_race)
                    {
                        //first tex is the model tex passing 1, c is a tint for the texture when construct is added
                        theMeshData = new CMeshData(theComponent.getMeshName(), theComponent.getTextureName(), theComponent.getTexture2Name(), (int)HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_FACE, theComponent.m_shaderSpecification, theColour, theComponent.m_alphaCutoff);
                        newBodyPart.AddMeshData(theMeshData);
                        theMeshData.SetRange((int)theComponent.m_Range);
                    }
                }
            }
        }
    }

    /// <summary>
    /// This static version fetches the template by itemID through the controller's manager and
    /// filters by the given gender and race. No skin tint is applied, so components stay white.
    /// </summary>
    internal static void AddFace(List<CBodyPartData> theList, int itemID, CController controller, HW_CHARACTER_SLOT_IDS slotID, GENDER gender, RACE_TYPE race)
    {
        CModelIDTemplate modelIDTemplate = null;
        Color theColour = Color.white;
        CBodyPartData newBodyPart = null;

        if (itemID >= 0)
        {
            modelIDTemplate = controller.m_ModelIDTemplateManager.getFaceTemplate(itemID);
            if (modelIDTemplate == null)
            {
                return;
            }
            newBodyPart = new CBodyPartData(modelIDTemplate);
            theList.Add(newBodyPart);
            CMeshData theMeshData = null;

            //grab the relavent components and add to the body part guy
            for (int i = (int)0; i < modelIDTemplate.m_components.Count; ++i)
            {
                CModelIDComponent theComponent = modelIDTemplate.m_components[i];
                //gender filter
                if (theComponent.m_gender == GENDER.GENDER_UNIVERSAL || theComponent.m_gender == gender)
                {
                    //race filter
                    if (theComponent.m_race_id == RACE_TYPE.RACE_TYPE_UNIVERSAL || theComponent.m_race_id == race)
                    {
                        //first tex is the model tex passing 1, c is a tint for the texture when construct is added
                        theMeshData = new CMeshData(theComponent.getMeshName(), theComponent.getTextureName(), theComponent.getTexture2Name(), (int)HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_FACE, theComponent.m_shaderSpecification, theColour, theComponent.m_alphaCutoff);
                        newBodyPart.AddMeshData(theMeshData);
                        theMeshData.SetRange((int)theComponent.m_Range);
                    }
                }
            }
        }
    }

    // The primary function to build a body Part. This looks up a ID in a template from an equipment slot (weapon/helm/head/torso, etc)
    // it then builds a body part and adds mesh datas for each component. This component represents a mesh and between 1 and 3 textures.
    private void AddItemAboveSkin(List<CBodyPartData> theList, HW_CHARACTER_SLOT_IDS slotID, int itemID)
    {
        // Fetches the equipment template for slotID and itemID, and a skin texture for slotID,
        // m_skin, m_gender and m_race. The skin texture is requested before the null check on the
        // template. A found template always adds a body part, even if no component passes the
        // filters.
        CModelIDTemplate modelIDTemplate = null;
        string skinTexture = null;
        CMeshData meshData = null;
        Color theColour = Color.white;
        CBodyPartData newBodyPart = null;

        if (itemID >= 0)
        {
            modelIDTemplate = m_ModelIDTemplateManager.getEquipmentTemplate((int)slotID, itemID);
            skinTexture = m_ModelIDTemplateManager.getSkinTexture((int)slotID, m_skin, m_gender, m_race);

            if (modelIDTemplate == null)
            {
                return;
            }

            newBodyPart = new CBodyPartData(modelIDTemplate);
            theList.Add(newBodyPart);

            // theColour is only used by skin-underlay components in the branch below; other
            // components use their own m_tex1Colour colour.
            if (m_skinColour > -1)
            {
                theColour = m_ModelIDTemplateManager.getSkinColour(m_skinColour);
            }

            // With no skin texture for this slot, every matching component keeps its own two
            // textures, and m_skinUnderlay is ignored.
            if (skinTexture == null)
            {
                for (int j = (int)0; j < modelIDTemplate.m_components.Count; ++j)
				{
					CModelIDComponent theComponent = modelIDTemplate.m_components[j];
					//gender filter
					if (theComponent.m_gender == GENDER.GENDER_UNIVERSAL || theComponent.m_gender == m_gender)
					{
						//race filter
						if (theComponent.m_race_id == RACE_TYPE.RACE_TYPE_UNIVERSAL || theComponent.m_race_id == m_race)
                        {
                            Color componentColour = m_ModelIDTemplateManager.getComponentColour(theComponent.m_tex1Colour);
                            meshData = new CMeshData(theComponent.getMeshName(), theComponent.getTextureName(), theComponent.getTexture2Name(), (int)slotID, theComponent.m_shaderSpecification, componentColour, theComponent.m_alphaCutoff);
                            newBodyPart.AddMeshData(meshData);
                            meshData.SetRange((int)theComponent.m_Range);
                        }
                    }
				}                
            }
            else
            {
                for (int j = (int)0; j < modelIDTemplate.m_components.Count; ++j)
                {
                    CModelIDComponent theComponent = modelIDTemplate.m_components[j];
                    //gender filter
                    if (theComponent.m_gender == GENDER.GENDER_UNIVERSAL || theComponent.m_gender == m_gender)
                    {
                        //race filter
                        if (theComponent.m_race_id == RACE_TYPE.RACE_TYPE_UNIVERSAL || theComponent.m_race_id == m_race)
                        {
                            // With a skin texture present, only components flagged m_skinUnderlay
                            // are changed.
                            if (!theComponent.m_skinUnderlay)
                            {
                                Color componentColour = m_ModelIDTemplateManager.getComponentColour(theComponent.m_tex1Colour);
                                meshData = new CMeshData(theComponent.getMeshName(), theComponent.getTextureName(), theComponent.getTexture2Name(), (int)slotID, theComponent.m_shaderSpecification, componentColour, theComponent.m_alphaCutoff);
                            }
                            else
                            {
                                // For an underlay component, the skin texture becomes the first
                                // texture, the component's own first texture moves to second, and
                                // its second texture is dropped. The tint is the skin colour. For
                                // example, a torso piece whose slot has a skin texture is drawn as
                                // skin with the armour texture layered as texture 2.
                                meshData = new CMeshData(theComponent.getMeshName(), skinTexture, theComponent.getTextureName(), (int)slotID, theComponent.m_shaderSpecification, theColour, theComponent.m_alphaCutoff);
                            }
                            newBodyPart.AddMeshData(meshData);
                            meshData.SetRange((int)theComponent.m_Range);
                        }
                    }
                }                
            }
        }
    }

    // this version is used for huntingpartymemebers, we need to diconnect from the 'character model'
    internal static void AddItemAboveSkin(List<CBodyPartData> theList, CController controller, HW_CHARACTER_SLOT_IDS slotID, int itemID, int skin, GENDER gender, RACE_TYPE race)
    {
        // Works like the instance version, with skin, gender and race passed in instead of read
        // from fields. theColour is never looked up here, so underlay components are tinted white
        // rather than with a skin colour.
        CModelIDTemplate modelIDTemplate = null;
        string skinTexture = null;
        CMeshData meshData = null;
        Color theColour = Color.white;
        CBodyPartData newBodyPart = null;

        if (itemID >= 0)
        {
            modelIDTemplate = controller.m_ModelIDTemplateManager.getEquipmentTemplate((int)slotID, itemID);
            skinTexture = controller.m_ModelIDTemplateManager.getSkinTexture((int)slotID, skin, gender, race);

            if (modelIDTemplate == null)
            {
                return;
            }

            newBodyPart = new CBodyPartData(modelIDTemplate);
            theList.Add(newBodyPart);

            if (skinTexture == null)
            {
                for (int j = (int)0; j < modelIDTemplate.m_components.Count; ++j)
                {
                    CModelIDComponent theComponent = modelIDTemplate.m_components[j];
                    //gender filter
                    if (theComponent.m_gender == GENDER.GENDER_UNIVERSAL || theComponent.m_gender == gender)
                    {
                        //race filter
                        if (theComponent.m_race_id == RACE_TYPE.RACE_TYPE_UNIVERSAL || theComponent.m_race_id == race)
                        {
                            Color componentColour = controller.m_ModelIDTemplateManager.getComponentColour(theComponent.m_tex1Colour);
                            meshData = new CMeshData(theComponent.getMeshName(), theComponent.getTextureName(), theComponent.getTexture2Name(), (int)slotID, theComponent.m_shaderSpecification, componentColour, theComponent.m_alphaCutoff);
                            newBodyPart.AddMeshData(meshData);
                            meshData.SetRange((int)theComponent.m_Range);
                        }
                    }
                }
            }
            else
            {
                for (int j = (int)0; j < modelIDTemplate.m_components.Count; ++j)
                {
                    CModelIDComponent theComponent = modelIDTemplate.m_components[j];
                    //gender filter
                    if (theComponent.m_gender == GENDER.GENDER_UNIVERSAL || theComponent.m_gender == gender)
                    {
                        //race filter
                        if (theComponent.m_race_id == RACE_TYPE.RACE_TYPE_UNIVERSAL || theComponent.m_race_id == race)
                        {
                            if (!theComponent.m_skinUnderlay)
                            {
                                Color componentColour = controller.m_ModelIDTemplateManager.getComponentColour(theComponent.m_tex1Colour);
                                meshData = new CMeshData(theComponent.getMeshName(), theComponent.getTextureName(), theComponent.getTexture2Name(), (int)slotID, theComponent.m_shaderSpecification, componentColour, theComponent.m_alphaCutoff);
                            }
                            else
                            {
                                meshData = new CMeshData(theComponent.getMeshName(), skinTexture, theComponent.getTextureName(), (int)slotID, theComponent.m_shaderSpecification, theColour, theComponent.m_alphaCutoff);
                            }
                            newBodyPart.AddMeshData(meshData);
                            meshData.SetRange((int)theComponent.m_Range);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Tints every matching hair component with getFaceAccessoryColor(m_hairColour), so hair colour
    /// IDs index the same colour lookup as face accessory colours. Components are tagged
    /// HW_SLOT_IDS_HAIR.
    /// </summary>
    private void AddHair(List<CBodyPartData> theList, int itemID)
    {
        CModelIDTemplate modelIDTemplate = null;
        CBodyPartData newBodyPart = null;
        Color theColour = Color.white;

        if (itemID >= 0)
        {
            modelIDTemplate = m_ModelIDTemplateManager.getHairTemplate(itemID);
            theColour = m_ModelIDTemplateManager.getFaceAccessoryColor(m_hairColour);

            if (modelIDTemplate == null)
            {
                return;
            }

            newBodyPart = new CBodyPartData(modelIDTemplate);
            theList.Add(newBodyPart);

            for (int j = (int)0; j < modelIDTemplate.m_components.Count; ++j)
            {
                CModelIDComponent theComponent = modelIDTemplate.m_components[j];
                //gender filter
                if (theComponent.m_gender == GENDER.GENDER_UNIVERSAL || theComponent.m_gender == m_gender)
                {
                    //race filter
                    if (theComponent.m_race_id == RACE_TYPE.RACE_TYPE_UNIVERSAL || theComponent.m_race_id == m_race)
                    {
						CMeshData theMeshData = new CMeshData(theComponent.getMeshName(), theComponent.getTextureName(), theComponent.getTexture2Name(), (int)HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_HAIR, theComponent.m_shaderSpecification, theColour, theComponent.m_alphaCutoff);
                        newBodyPart.AddMeshData(theMeshData);
                        theMeshData.SetRange((int)theComponent.m_Range);
                    }
                }
            }
        }
    }

    /// <summary>
    /// This static version takes the template from the controller's manager and leaves every
    /// component white, since no hair colour is passed in.
    /// </summary>
    internal static void AddHair(List<CBodyPartData> theList, int itemID, CController controller, HW_CHARACTER_SLOT_IDS slotID, GENDER gender, RACE_TYPE race)
    {
        CModelIDTemplate modelIDTemplate = null;
        CBodyPartData newBodyPart = null;
        Color theColour = Color.white;

        if (itemID >= 0)
        {
            modelIDTemplate = controller.m_ModelIDTemplateManager.getHairTemplate(itemID);
            if (modelIDTemplate == null)
            {
                return;
            }

            newBodyPart = new CBodyPartData(modelIDTemplate);
            theList.Add(newBodyPart);

            for (int j = (int)0; j < modelIDTemplate.m_components.Count; ++j)
            {
                CModelIDComponent theComponent = modelIDTemplate.m_components[j];
                //gender filter
                if (theComponent.m_gender == GENDER.GENDER_UNIVERSAL || theComponent.m_gender == gender)
                {
                    //race filter
                    if (theComponent.m_race_id == RACE_TYPE.RACE_TYPE_UNIVERSAL || theComponent.m_race_id == race)
                    {
                        CMeshData theMeshData = new CMeshData(theComponent.getMeshName(), theComponent.getTextureName(), theComponent.getTexture2Name(), (int)HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_HAIR, theComponent.m_shaderSpecification, theColour, theComponent.m_alphaCutoff);
                        newBodyPart.AddMeshData(theMeshData);
                        theMeshData.SetRange((int)theComponent.m_Range);
                    }
                }
            }
        }
    }
    /// <summary>
    /// The colour comes from getCreatureSkinColour(m_creatureSkinColour), and components are tagged
    /// with the fixed value 57. AddCreatureSkinMesh only calls this with an ID above 0.
    /// </summary>
    private void AddCreatureSkin(List<CBodyPartData> theList, int itemID)
    {
        CModelIDTemplate modelIDTemplate = null;
        CBodyPartData newBodyPart = null;
        Color theColour = Color.white;

        if (itemID >= 0)
        {
            modelIDTemplate = m_ModelIDTemplateManager.getCreatureSkinTemplate(itemID);
            theColour = m_ModelIDTemplateManager.getCreatureSkinColour(m_creatureSkinColour);

            if (modelIDTemplate == null)
            {
                return;
            }

            newBodyPart = new CBodyPartData(modelIDTemplate);
            theList.Add(newBodyPart);

            for (int j = (int)0; j < modelIDTemplate.m_components.Count; ++j)
            {
                CModelIDComponent theComponent = modelIDTemplate.m_components[j];
                //gender filter
                if (theComponent.m_gender == GENDER.GENDER_UNIVERSAL || theComponent.m_gender == m_gender)
                {
                    //race filter
                    if (theComponent.m_race_id == RACE_TYPE.RACE_TYPE_UNIVERSAL || theComponent.m_race_id == m_race)
                    {
                        //first tex is the model tex passing 1, c is a tint for the texture when construct is added
                        CMeshData theMeshData = new CMeshData(theComponent.getMeshName(), theComponent.getTextureName(), theComponent.getTexture2Name(), 57, theComponent.m_shaderSpecification, theColour, theComponent.m_alphaCutoff);
                        newBodyPart.AddMeshData(theMeshData);
                        theMeshData.SetRange((int)theComponent.m_Range);
                    }
                }
            }
        }
    }

    /// <summary>
    /// The template is keyed by EQUIP_SLOT.SLOT_HEAD as an int, the same key
    /// CheckTemplateHidesItems uses. AddItemAboveSkin instead keys by HW_CHARACTER_SLOT_IDS values.
    /// Components are tagged HW_SLOT_IDS_HELMET.
    /// </summary>
    private bool AddHelmet(List<CBodyPartData> theList, int itemID)
    {
        CModelIDTemplate modelIDTemplate = null;
        CBodyPartData newBodyPart = null;

        bool keepHair = true;

        if (itemID >= 0)
        {
            modelIDTemplate = m_ModelIDTemplateManager.getEquipmentTemplate((int)CInventory.EQUIP_SLOT.SLOT_HEAD, itemID);
            // This tint applies only to skin-underlay helmet components and comes from the face
            // accessory colour lookup with m_hairColour.
            Color theColour = m_ModelIDTemplateManager.getFaceAccessoryColor(m_hairColour);

            if (modelIDTemplate == null)
            {
                // A missing template builds nothing and leaves hair shown.
                return true;
            }

            keepHair = modelIDTemplate.m_keepHair;
                        
            newBodyPart = new CBodyPartData(modelIDTemplate);
            theList.Add(newBodyPart);

            for (int j = (int)0; j < modelIDTemplate.m_components.Count; ++j)
            {
                CModelIDComponent theComponent = modelIDTemplate.m_components[j];
                //gender filter
                if (theComponent.m_gender == GENDER.GENDER_UNIVERSAL || theComponent.m_gender == m_gender)
                {
                    //race filter
                    if (theComponent.m_race_id == RACE_TYPE.RACE_TYPE_UNIVERSAL || theComponent.m_race_id == m_race)
                    {
                        //if this piece uses the texture2 slot as a reskinnable base then we pass colour
                        CMeshData theMeshData;

                        // An underlay component keeps only its first texture, with an empty second
                        // texture, and takes the hair-colour tint. Other components use both
                        // textures and their own m_tex1Colour colour.
                        if (theComponent.m_skinUnderlay)
                        {
                            theMeshData = new CMeshData(theComponent.getMeshName(), theComponent.getTextureName(), string.Empty, (int)HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_HELMET, theComponent.m_shaderSpecification, theColour, theComponent.m_alphaCutoff);
                        }
                        else
                        {
                            Color componentColour = m_ModelIDTemplateManager.getComponentColour(theComponent.m_tex1Colour);
                            theMeshData = new CMeshData(theComponent.getMeshName(), theComponent.getTextureName(), theComponent.getTexture2Name(), (int)HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_HELMET, theComponent.m_shaderSpecification, componentColour, theComponent.m_alphaCutoff);
                        }
                                                
                        newBodyPart.AddMeshData(theMeshData);
                        theMeshData.SetRange((int)theComponent.m_Range);
                    }
                }
            }
        }
        return keepHair;
    }

    //this function looks at the templates of the currently equipped items to see if they
    //trigger a flag to remove, say the head or beard,.
    //hair is another message as it is only removed when a sallet is worn
    private void CheckHiddenItems()
    {
        // The flags are reset on every call, so a hide flag from an earlier set of IDs does not
        // survive a change of equipment.
        m_currentIDsKeepHair = true;
        m_currentIDsRemoveHead = false;
        m_currentIDsRemoveBeard = false;
        // The weapon is always checked. The helmet is checked only under the same condition
        // SetUpMeshDataForIDs uses to build it, so a hidden helmet cannot hide the head, beard or
        // hair. Hair, face and face accessory IDs are never checked.
        CheckTemplateHidesItems(m_weapon, CInventory.EQUIP_SLOT.SLOT_WEAPON);
        if (m_showHelmet && m_helmet > 0)
            CheckTemplateHidesItems(m_helmet, CInventory.EQUIP_SLOT.SLOT_HEAD);
        CheckTemplateHidesItems(m_torso, CInventory.EQUIP_SLOT.SLOT_TORSO);
        CheckTemplateHidesItems(m_legs, CInventory.EQUIP_SLOT.SLOT_LEGS);
        CheckTemplateHidesItems(m_feet, CInventory.EQUIP_SLOT.SLOT_FEET);
        CheckTemplateHidesItems(m_offhand, CInventory.EQUIP_SLOT.SLOT_OFFHAND);
        CheckTemplateHidesItems(m_hands, CInventory.EQUIP_SLOT.SLOT_HANDS);
    }

    /// <summary>
    /// One template setting a flag is enough, and no template can clear a flag within the same
    /// CheckHiddenItems pass. The ID is passed to the manager even when it is -1; a null template
    /// changes nothing.
    /// </summary>
    private void CheckTemplateHidesItems(int itemID, CInventory.EQUIP_SLOT slotID)
    {
        CModelIDTemplate modelIDTemplate = null;
        modelIDTemplate = m_ModelIDTemplateManager.getEquipmentTemplate((int)slotID, itemID);
        if (modelIDTemplate == null)
        {
            return;
        }

        if (!modelIDTemplate.m_keepHair)
        {
            m_currentIDsKeepHair = false;
        }

        if (modelIDTemplate.m_removeHead)
        {
            m_currentIDsRemoveHead = true;
        }
        
        if (modelIDTemplate.m_removeBeard)
        {
            m_currentIDsRemoveBeard = true;
        }       
    }
}
