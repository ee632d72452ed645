// Stand-in for the game's servers (not a rebuilt server): one player character and the stats it is sent with.
namespace StandInServer
{
	public class Character
	{
		/// <summary>Slots of the one hot-bar set that a new character gets (the HUD lays them out four a column).</summary>
		public const int HudSlots = 8;

		public uint Id;
		public int WorldId;
		public Account Owner;
		public string Name;

		// appearance, as CharacterCreate sends it
		public int Race;
		public int Face;
		public int Skin;
		public int SkinColour;
		public int Hair;
		public int HairColour;
		public int FaceAccessory;
		public int FaceAccessoryColour;
		public float Scale;
		public byte Gender;
		public bool ShowHeadgear = true;
		public bool ShowFashion = true;

		/// <summary>CLASS_TYPE: 1 warrior, 2 druid, 3 mage, 4 ranger, 5 rogue.</summary>
		public int Class;
		public int Level = 1;
		public float Experience;
		public int Coins;

		public int Zone;
		public float X;
		public float Y;
		public float Z;
		public float Direction;

		// base attributes, from the class
		public int Vitality;
		public int Strength;
		public int Focus;
		public int Dexterity;

		public int Health;
		public int Energy;

		/// <summary>The hot-bar: ICON_TYPE and id of each slot (0 and -1 for an empty one, as the client sends it).</summary>
		public readonly int[] HudSlotTypes = new int[HudSlots];
		public readonly int[] HudSlotIds = new int[HudSlots];

		/// <summary>The skills it knows (ids of the client's TextFiles/skills_list.txt), at level 0 (the first) unless bought higher (Belongings.SkillLevels).</summary>
		public readonly System.Collections.Generic.List<int> Skills = new System.Collections.Generic.List<int>();

		/// <summary>The skill a new character of every class starts with, on the first slot of its hot-bar.</summary>
		public const int FirstSkill = 1;
		/// <summary>ICON_TYPE.SKILL of the client: a hot-bar slot holding a skill.</summary>
		public const int SkillSlot = 1;

		public const float AttackRange = 1.0f;
		public const int AttackSpeed = 1000;
		public const float MaxSpeed = 5.0f;
		public const int SoloBankLimit = 40;

		public int MaxHealth
		{
			get { return 50 + 10 * Vitality + 10 * (Level - 1); }
		}

		public int MaxEnergy
		{
			get { return 20 + 10 * Focus; }
		}

		public int Attack
		{
			get { return 2 * Strength + Dexterity; }
		}

		public int Defence
		{
			get { return Vitality + Dexterity; }
		}

		public int WeaponDamage
		{
			get { return 1 + Strength / 2; }
		}

		/// <summary>Base vitality, strength, focus and dexterity of each class (index CLASS_TYPE).</summary>
		private static readonly int[][] s_classAttributes = {
			new[] { 10, 10, 10, 10 },	// undefined
			new[] { 12, 12, 5, 8 },		// warrior
			new[] { 10, 7, 12, 8 },		// druid
			new[] { 8, 5, 15, 9 },		// mage
			new[] { 9, 8, 7, 13 },		// ranger
			new[] { 9, 9, 6, 13 },		// rogue
		};

		public static bool IsClass(int classType)
		{
			return classType >= 1 && classType < s_classAttributes.Length;
		}

		/// <summary>A new character of its class: base attributes, full health and energy, its first skill on the hot-bar, at the start point.</summary>
		public void SetUpNew(int zone, float x, float y, float z)
		{
			int[] a = s_classAttributes[IsClass(Class) ? Class : 0];
			Vitality = a[0];
			Strength = a[1];
			Focus = a[2];
			Dexterity = a[3];
			Health = MaxHealth;
			Energy = MaxEnergy;
			Zone = zone;
			X = x;
			Y = y;
			Z = z;
			for (int i = 0; i < HudSlots; ++i) {
				HudSlotTypes[i] = 0;
				HudSlotIds[i] = -1;
			}
			Skills.Add(FirstSkill);
			HudSlotTypes[0] = SkillSlot;
			HudSlotIds[0] = FirstSkill;
		}
	}
}
